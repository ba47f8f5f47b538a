/*
 * Keeps a start, a target and a curve, and on each TweenValue builds one Vector3 from three
 * separate EasingEquations.Ease calls on the same progress, which it passes to the callbacks.
 */
using UnityEngine;
using UnityEngine.Events;

namespace GarviTec.Core.Utility.Tweenables
{
    /// <summary>
    /// Eases a Vector3 from startValue to targetValue, each axis on the same curve.
    /// </summary>
    public struct Vector3Tween : ITweenValue
    {
        private UnityAction<Vector3> m_OnChanged;

        public EasingEquations.EaseType easeType { get; set; }
        public Vector3 startValue { get; set; }
        public Vector3 targetValue { get; set; }
        public float duration { get; set; }
        public bool ignoreTimeScale { get; set; }

        public void AddOnChangedCallback(UnityAction<Vector3> callback)
        {
            // The struct is a value type, so this callback is added only to this copy.
            m_OnChanged += callback;
        }

        public void TweenValue(float percentage)
        {
            if (ValidTarget())
            {
                // With EaseInOutBack, progress 0.5 gives exactly the midpoint on each axis: 0.5
                // doubles to 1, then becomes -1, and the formula gives start + (target - start) *
                // 0.5.
                m_OnChanged(new Vector3(
                    EasingEquations.Ease(easeType, startValue.x, targetValue.x, percentage),
                    EasingEquations.Ease(easeType, startValue.y, targetValue.y, percentage),
                    EasingEquations.Ease(easeType, startValue.z, targetValue.z, percentage)));
            }
        }

        public bool ValidTarget()
        {
            return m_OnChanged != null;
        }

        /// <summary>
        /// No finish callback can be added, so finishing does nothing here, unlike FloatTween.
        /// </summary>
        public void OnFinish()
        {
        }
    }
}
