/*
 * Drives a full-screen fade and a loading-percentage label from events on a fade channel asset. It
 * subscribes to the channel in OnEnable and unsubscribes in OnDisable. Fade requests are routed to
 * the fade-in and fade-out tweens inherited from TweenableBase. Progress updates are written as a
 * whole-number percentage to whichever text component is assigned.
 */
using GarviTec.Core.Events;
using GarviTec.Core.Utility;
using GarviTec.Core.Utility.Tweenables;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace GarviTec.Core.SceneManagement
{
    public class FadeController : TweenableBase, ILoggable
    {
        [SerializeField] private FadeChannelSO _fadeChannelSO;
        [SerializeField] private Image _imageComponent;
        [SerializeField] private GameObject _fadeGameObject;
        /// <summary>
        /// Passed to the base fade methods. It is activated when a fade-in starts and deactivated
        /// when a fade-out ends, unless a fade-in begins in the meantime.
        /// </summary>
        [SerializeField] private GameObject _logingObject;
        [SerializeField] private TMP_Text _progressTextTMP;
        [SerializeField] private Text _progressText;
        
        [Header("Logging")]
        [SerializeField] private bool _enableLogging = true;
        [SerializeField] private string _logTag = "FadeController";
        public string LogTag => _logTag;
        public bool EnableLogging => _enableLogging;
        
        #region Events
        
        /// <summary>
        /// The label is cleared before subscribing so that a re-enabled controller does not show
        /// the last percentage. Every subscription here must be matched in OnDisable, or the
        /// channel asset keeps calling a disabled controller.
        /// </summary>
        private void OnEnable()
        {
            GameLogger.Log("FadeController enabled. Subscribing to fade events...", this);
            ClearProgressText();
            _fadeChannelSO.OnEventRaised += InitiateFade;
            _fadeChannelSO.OnProgressUpdated += UpdateProgressText;
        }

        private void OnDisable()
        {
            GameLogger.Log("FadeController disabled. Unsubscribing from fade events...", this);
            _fadeChannelSO.OnEventRaised -= InitiateFade;
            _fadeChannelSO.OnProgressUpdated -= UpdateProgressText;
        }
        
        #endregion
        
        #region Fade Methods

        /// <summary>
        /// The fadeIn flag alone picks the direction: true goes to StartFadeIn and false goes to
        /// StartFadeOut.
        /// </summary>
        private void InitiateFade(bool fadeIn, float duration, Color desiredColor)
        {
            GameLogger.Log($"Initiating fade. FadeIn: {fadeIn}, Duration: {duration}, DesiredColor: {desiredColor}", this);
            if (fadeIn)
            {
                StartFadeIn(duration);
            }
            else
            {
                StartFadeOut(duration);
            }
        }
        
        private void StartFadeIn(float duration)
        {
            GameLogger.Log($"Starting fade-in {duration}...", this);
            // The one-argument call resolves to this private method and the two-argument call to
            // the protected base method. Clearing here keeps a fresh fade-in from showing a stale
            // percentage.
            ClearProgressText();
            StartFadeIn(duration, _logingObject);
        }

        private void StartFadeOut(float duration)
        {
            GameLogger.Log("Starting fade-out...", this);
            StartFadeOut(duration, _logingObject);
        }
        
        #endregion
        
        #region Progress Text Methods

        private void UpdateProgressText(float progress)
        {
            // The "0" format rounds to a whole number. For example, 0.456 becomes "46%". The value
            // is not clamped, so 1.2 would show "120%".
            string displayText = $"{progress * 100:0}%";
            
            // The TMP label takes priority. If both labels are assigned, only the TMP one changes.
            // If neither is assigned, only the log line runs.
            if (_progressTextTMP != null)
            {
                _progressTextTMP.text = displayText;
            }
            else if (_progressText != null)
            {
                _progressText.text = displayText;
            }
            
            GameLogger.Log("Updated progress text: " + displayText, this);
        }
        
        private void ClearProgressText()
        {
            string displayText = "";
            
            if (_progressTextTMP != null)
            {
                _progressTextTMP.text = displayText;
            }
            else if (_progressText != null)
            {
                _progressText.text = displayText;
            }
            
            GameLogger.Log("Progress text cleared.", this);
        }
        
        #endregion
    }
}
