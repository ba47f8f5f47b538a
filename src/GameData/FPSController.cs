/*
 * Measures frame rate from a MonoBehaviour, shows it on screen and publishes it through an FPS
 * event channel. Awake applies a global target frame rate. Update counts frames over a fixed
 * interval, then sends the rounded average to the channel and writes it to the label. While
 * enabled, the component listens to the channel for display toggles, which show or hide the canvas
 * group, and for low-frame-rate signals, which turn the label red or white.
 */
using UnityEngine;
using TMPro;
using GarviTec.Core.Events;
using GarviTec.Core.Utility;

namespace GarviTec.Core.GameData
{
    public class FPSController : MonoBehaviour, ILoggable
    {
        [Header("Dependencies")]
        [SerializeField] private DeviceDataSO deviceDataSO;
        [SerializeField] private FPSEventChannelSO fpsEventChannel;

        [Header("UI")]
        [SerializeField] private TextMeshProUGUI _fpsTextTMP;
        [SerializeField] private UnityEngine.UI.Text _fpsText;
        [SerializeField] private CanvasGroup fpsCanvasGroup;

        [Header("Settings")]
        [SerializeField] private int globalTargetFPS = 60;
        [SerializeField] private int lowFPSThreshold = 30;
        [SerializeField] private float updateInterval = 1f;

        [Header("Mobile Settings")]
        [SerializeField] public int highBatteryFPS = 100;
        [SerializeField] public int mediumBatteryFPS = 75;
        [SerializeField] public int lowBatteryFPS = 50;
        [SerializeField] public int veryLowBatteryFPS = 30;
        [SerializeField] public int lowFPSThresholdMobile = 20;

        [Header("Logging")]
        [SerializeField] private bool enableLogging = true;

        private int lastTargetFPS = 0;
        private float elapsedTime = 0f;
        private int frameCount = 0;

        public bool EnableLogging => enableLogging;
        public string LogTag => "Core:GameData:FPSController";

        private void Awake()
        {
            // This runs before OnEnable and Start, so the target rate is in place before the first
            // measured frame.
            SetGlobalFrameRate();
        }

        private void Start()
        {
            if (fpsEventChannel == null)
            {
                GameLogger.LogError("FPSEventChannelSO is not assigned!", this);
                return;
            }

            elapsedTime = 0f;
            frameCount = 0;

            // Starting from the channel's current displayFPS makes the overlay match it before any
            // change event arrives.
            ToggleFPSDisplay(fpsEventChannel.displayFPS);
        }

        private void OnEnable()
        {
            if (fpsEventChannel == null)
                return;
            // The threshold is handed to the channel before subscribing, so the value used for
            // low-frame-rate signals comes from this component.
            fpsEventChannel.lowFPSThreshold = lowFPSThreshold;
            fpsEventChannel.OnDisplayFPSChanged += HandleDisplayFPSChanged;
            fpsEventChannel.OnLowFPS += HandleLowFPS;
        }

        private void OnDisable()
        {
            if (fpsEventChannel == null)
                return;
            fpsEventChannel.OnDisplayFPSChanged -= HandleDisplayFPSChanged;
            fpsEventChannel.OnLowFPS -= HandleLowFPS;
        }

        private void Update()
        {
            frameCount++;
            elapsedTime += Time.deltaTime;

            // Example: 58 frames over 1.02 seconds gives 56.86, which rounds to 57. Both counters
            // then restart for the next interval.
            if (elapsedTime >= updateInterval)
            {
                int fps = Mathf.RoundToInt(frameCount / elapsedTime);

                if (fpsEventChannel != null)
                    fpsEventChannel.UpdateFPS(fps);
                UpdateFPSUI(fps);

                frameCount = 0;
                elapsedTime = 0f;
            }
        }

        private void UpdateFPSUI(int fps)
        {
            // The TextMeshPro label wins when assigned; otherwise the legacy Text label is used.
            if (_fpsTextTMP != null)
                _fpsTextTMP.text = $"FPS: {fps}";
            else
                _fpsText.text = $"FPS: {fps}";
        }

        /// <summary>
        /// Red marks a low reading and white restores the normal look, on whichever label
        /// UpdateFPSUI writes to.
        /// </summary>
        private void HandleLowFPS(bool isLowFPS)
        {
            if (isLowFPS)
            {
                if (_fpsTextTMP != null)
                {
                    _fpsTextTMP.color = Color.red;
                }
                else
                {
                    _fpsText.color = Color.red;
                }
            }
            else
            {
                if (_fpsTextTMP != null)
                {
                    _fpsTextTMP.color = Color.white;
                }
                else
                {
                    _fpsText.color = Color.white;
                }
            }
            return;
        }

        private void HandleDisplayFPSChanged(bool isVisible)
        {
            ToggleFPSDisplay(isVisible);
        }

        public void ToggleFPSDisplay(bool isVisible)
        {
            if (fpsCanvasGroup != null)
            {
                // Alpha 0 hides the overlay without disabling it, and clearing interactable and
                // blocksRaycasts keeps the hidden panel from taking input.
                fpsCanvasGroup.alpha = isVisible ? 1f : 0f;
                fpsCanvasGroup.interactable = isVisible;
                fpsCanvasGroup.blocksRaycasts = isVisible;
                GameLogger.Log(LogTag + ": FPS display toggled to " + (isVisible ? "visible" : "hidden") + ".", this);
            }
        }
        
        private void SetGlobalFrameRate()
        {
            // A value of zero or less leaves Application.targetFrameRate as it was.
            if (globalTargetFPS > 0)
            {
                Application.targetFrameRate = globalTargetFPS;
                GameLogger.Log($"{LogTag}: Global Target FPS set to {globalTargetFPS}");
            }
        }
    }
}
