using UnityEngine.Events;

namespace GarviTec.Core.Utility.Tweenables
{
    /// <summary>
    /// Eases a float from startValue to targetValue and hands each step to the changed callback.
    /// </summary>
    public struct FloatTween : ITweenValue
    {
        private UnityAction<float> m_OnChanged;
        private UnityAction m_OnFinish;

        public EasingEquations.EaseType easeType { get; set; }
        public float startValue { get; set; }
        public float targetValue { get; set; }
        public float duration { get; set; }
        public bool ignoreTimeScale { get; set; }

        public void AddOnChangedCallback(UnityAction<float> callback)
        {
            m_OnChanged += callback;
        }

        public void AddOnFinishCallback(UnityAction callback)
        {
            m_OnFinish += callback;
        }

        public void TweenValue(float percentage)
        {
            if (ValidTarget())
            {
                m_OnChanged(EasingEquations.Ease(easeType, startValue, targetValue, percentage));
            }
        }

        /// <summary>
        /// A tween with nothing to change is not run.
        /// </summary>
        public bool ValidTarget()
        {
            return m_OnChanged != null;
        }

        public void OnFinish()
        {
            m_OnFinish?.Invoke();
        }
    }
}
