/*
 * Abstract MonoBehaviour base that fades a CanvasGroup's alpha and tweens its RectTransform's
 * scale and position. Awake caches both components and binds two TweenRunners to this object as
 * coroutine hosts. StartFadeIn and StartFadeOut set the shared m_IsShowing flag and toggle input
 * on the CanvasGroup. A fade-out's finish callback reads that flag to decide whether to deactivate
 * objects. The object needs a CanvasGroup and a RectTransform.
 */
using UnityEngine;
using UnityEngine.Events;

namespace GarviTec.Core.Utility.Tweenables
{
    public abstract class TweenableBase : MonoBehaviour
    {
        [Tooltip("Easing equation type used to tween this widget.")]
        [SerializeField] private EasingEquations.EaseType m_EaseType = EasingEquations.EaseType.EaseInOutBack;
        /// <summary>
        /// Copied into each tween. The runner then advances by unscaled time, so fades keep running
        /// while the time scale is zero.
        /// </summary>
        [SerializeField] protected bool m_IgnoreTimeScale = true;
        [Tooltip("If true, deactivates the game object when it gets closed. This prevets Update() to be called every frame.")]
        [SerializeField] protected bool m_DeactivateOnClose = true;
        [Tooltip("If true, do not scale original position.")]
        [SerializeField] protected bool m_KeepOriginalScale = true;
        
        /// <summary>
        /// Written by StartFadeIn and StartFadeOut, and read when a fade-out finishes.
        /// </summary>
        protected bool m_IsShowing = false;

        private TweenRunner<FloatTween> m_AlphaTweenRunner;
        private TweenRunner<Vector3Tween> m_ScaleTweenRunner;
        protected RectTransform m_RectTransform;
        protected CanvasGroup m_CanvasGroup;

        /// <summary>
        /// Fetches the CanvasGroup lazily when Awake has not run yet. Only an alpha of exactly 1
        /// counts as visible, so 0.99 does not.
        /// </summary>
        public bool IsVisible
        {
            get 
            {
                if (m_CanvasGroup == null)
                {
                    m_CanvasGroup = GetComponent<CanvasGroup>();
                }
        
                return m_CanvasGroup.alpha == 1; 
            }
        }

        private void Awake()
        {
            // When the group starts with an alpha other than 1 and original scale is not kept, the
            // scale is zeroed so that StartFadeIn grows it from zero. The runners are bound to
            // this object, so their coroutines run on it.
            m_RectTransform = GetComponent<RectTransform>();
            m_CanvasGroup = GetComponent<CanvasGroup>();
            
            // Start off invisible
            if (!IsVisible && !m_KeepOriginalScale)
            {
                m_RectTransform.localScale = Vector3.zero;
            }
            
            if (m_AlphaTweenRunner == null)
            {
                m_AlphaTweenRunner = new TweenRunner<FloatTween>();
            }
            
            m_AlphaTweenRunner.Init(this);
            
            if (m_ScaleTweenRunner == null)
            {
                m_ScaleTweenRunner = new TweenRunner<Vector3Tween>();
            }
            
            m_ScaleTweenRunner.Init(this);
            
            // The flag is seeded from the starting alpha, so an initially opaque object counts as
            // showing.
            m_IsShowing = IsVisible;
        }

        protected void TweenCanvasGroupAlpha(float startValue, float targetValue, float duration, GameObject deactivateOnfinish = null)
        {
            FloatTween alphaTween = new FloatTween{ easeType = m_EaseType, duration = duration, startValue = startValue, targetValue = targetValue, ignoreTimeScale = m_IgnoreTimeScale };
            alphaTween.AddOnChangedCallback(value =>
            {
                m_CanvasGroup.alpha = value;
            });
            // Only a decreasing tween can deactivate anything. For example, a 0.8 → 0 fade-out
            // can, while a 0.3 → 1 fade-in never does.
            alphaTween.AddOnFinishCallback(() =>
            {
                // If we tweened to 0 and we should deactivate it, deactivate it when tween finishes
                if (alphaTween.startValue > alphaTween.targetValue)
                {
                    // The flag is read when the tween ends, not when it starts, so a fade-in
                    // started meanwhile keeps both objects active.
                    if (m_DeactivateOnClose && !m_IsShowing)
                    {
                        gameObject.SetActive(false);
                    }

                    // This object is deactivated independently of m_DeactivateOnClose.
                    if (deactivateOnfinish != null && !m_IsShowing)
                    {
                        deactivateOnfinish.SetActive(false);
                    }
                }
            });
            
            // Every alpha tween shares this runner, and the runner never cancels earlier tweens.
            // Overlapping fades therefore all write the alpha each frame until each one ends.
            m_AlphaTweenRunner.StartTween(alphaTween);
        }
        
        protected void TweenTransformScale(Vector3 startValue, Vector3 targetValue, float duration)
        {
            Vector3Tween scaleTween = new Vector3Tween{ easeType = m_EaseType, duration = duration, startValue = startValue, targetValue = targetValue, ignoreTimeScale = m_IgnoreTimeScale };
            scaleTween.AddOnChangedCallback(value =>
            {
                m_RectTransform.localScale = value;
            });
            
            m_ScaleTweenRunner.StartTween(scaleTween);
        }

        // De-activates and fades the GameObject and optionally de-activates it when it finishes.
        protected void StartFadeOut(float duration, GameObject _fadeObject)
        {
            m_IsShowing = false;
            // The fade starts from the current alpha, so a half-finished fade continues from where
            // it is.
            TweenCanvasGroupAlpha(m_CanvasGroup.alpha, 0, duration, _fadeObject);
            // Input is blocked as soon as the fade-out starts, not when it ends.
            m_CanvasGroup.interactable = false;
            m_CanvasGroup.blocksRaycasts = false;
        }
        
        // Fades the GameObject and activates it.
        protected void StartFadeIn(float duration, GameObject _fadeObject = null)
        {
            m_IsShowing = true;
            if (_fadeObject != null)
            {
                // The object is activated before the tween so that it is visible during the fade.
                _fadeObject.SetActive(true);
            }
            
            TweenCanvasGroupAlpha(m_CanvasGroup.alpha, 1, duration);
            // The start scale is capped at length 1.9. A zero scale grows from nothing. A (2,2,2)
            // scale has length of about 3.46, so it starts near (1.097,1.097,1.097) before easing
            // to one.
            TweenTransformScale(Vector3.ClampMagnitude(m_RectTransform.localScale, 1.9f), Vector3.one, duration);
            m_CanvasGroup.interactable = true;
            m_CanvasGroup.blocksRaycasts = true;
        }
        
        // Moves the TweenableBase out
        protected void TransformOut(float duration, float targetZ)
        {
            // Only z changes: x and y are kept, and z moves to targetZ.
            Vector3 currentPosition = m_RectTransform.localPosition;
            Vector3 targetPosition = new Vector3(currentPosition.x, currentPosition.y, targetZ);
            TweenTransformPosition(currentPosition, targetPosition, duration);
        }
        
        // Position tween
        protected void TweenTransformPosition(Vector3 startValue, Vector3 targetValue, float duration)
        {
            Vector3Tween tween = new Vector3Tween { easeType = m_EaseType, duration = duration, startValue = startValue, targetValue = targetValue, ignoreTimeScale = m_IgnoreTimeScale};
            
            tween.AddOnChangedCallback(value =>
            {
                m_RectTransform.localPosition = value;
            });

            // Position tweens use the scale runner and run alongside any scale tween as a separate
            // coroutine.
            m_ScaleTweenRunner.StartTween(tween);
        }
    }
}
