/*
 * A singleton that survives scene loads. On enable it makes sure device and graphics configuration
 * exist and applies the graphics settings. It then reacts to connection-status events from a
 * channel asset. When the channel reports online, it pushes device and graphics data to remote
 * storage. It also compares the built game version with the latest version read from title data,
 * and logs a mismatch unless version checks are ignored. When offline it only logs.
 */
using UnityEngine;
using GarviTec.Core.Events;
using GarviTec.Core.Utility;

namespace GarviTec.Core.GameData
{
    public class GameManager : MonoBehaviour , ILoggable
    {
        [Tooltip("Enable logging for GameManager.")]
        [SerializeField] private bool enableLogging = true;

        [Header("Listening on ConnectionChannel")]
        [SerializeField]
        private InternetConnectionChannelSO _connectionChannelSO;

        [Header("PlayFab Integration")]
        [SerializeField]
        private PlayFabServiceSO _playFabServiceSO;

        [Header("Game Internal Data")]
        [Tooltip("Game configuration settings.")]
        public GameConfigSO GameConfig;

        [Tooltip("Device data information.")]
        public DeviceDataSO DeviceData;


        /// <summary>
        /// Assigned in Awake by the first instance only.
        /// </summary>
        public static GameManager Instance { get; private set; }
        public string LogTag => "GameManager";
        public bool EnableLogging => enableLogging;

        private void OnEnable()
        {
            _connectionChannelSO.OnConnectionStatusChanged += HandleConnectionStatusChanged;

            DeviceData.CreateConfig();

            DeviceData.graphicsSettings.CreateConfig();
            DeviceData.graphicsSettings.ApplySettings();
        }
        private void OnDisable()
        {
            _connectionChannelSO.OnConnectionStatusChanged -= HandleConnectionStatusChanged;
        }
        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                GameLogger.LogWarning("Another GameManager instance exists. Destroying this instance.", this);
                // Destroy takes effect at the end of the frame, so this duplicate's OnEnable still
                // runs and subscribes; OnDisable removes that subscription when the object goes.
                Destroy(gameObject);
                return;
            }
            Instance = this;
            DontDestroyOnLoad(gameObject);
            GameLogger.Log("GameManager initialized.", this);
        }


        private void HandleConnectionStatusChanged(bool isConnected)
        {
            GameLogger.Log("Connection status updated: " + (isConnected ? "Connected" : "Disconnected"), this);
            
            if (!isConnected)
            {
                GameLogger.Log("Device is offline. No further actions will be taken.", this);
                return;
            }
            GameLogger.Log("Applying Device Setting.", this);
            DeviceData.SaveRemote();
            DeviceData.graphicsSettings.SaveRemote();

            // Re-read each time the device comes online, so a version published during the session
            // is picked up on the next reconnection.
            GameConfig.GameAvailableVersion = _playFabServiceSO.GetTitleDataValue("LatestGameVersion");
            // Compared by inequality only, so a local build newer than the published one also
            // counts as a mismatch.
            if (!GameConfig.ignoreVersionCheck && (GameConfig.GameBuiltVersion != GameConfig.GameAvailableVersion))
            {
                GameLogger.Log("Local: " + GameConfig.GameBuiltVersion + ", Available: "+ GameConfig.GameAvailableVersion, this);
                GameLogger.Log("Version mismatch detected. Triggered OnVersionMismatch callback.", this);
            }
            else
            {
                GameLogger.Log("Game version is up to date.", this);
            }
        }
    }
}
