/*
 * Starts Addressables content downloads for the configured labels once two conditions hold: the
 * internet channel reports a connection, and the download channel reports its web request override
 * as complete. Start checks both at launch, and the two event handlers check again whenever either
 * status changes. Each of these paths leads into StartInitialDownloads, which blocks on a version
 * mismatch. DownloadAllDependencies then guards against overlapping runs and starts a coroutine
 * that sums the size of each label before downloading. Outcomes are reported through events raised
 * on the download channel: started, progress, complete, failed or outdated.
 */
using GarviTec.Core.Attributes;
using GarviTec.Core.Events;
using GarviTec.Core.Utility;
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceProviders;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace GarviTec.Core.GameData.Addressables
{
    using Addressables = UnityEngine.AddressableAssets.Addressables;


    /// <summary>
    /// Fields are wired in the Inspector. OnEnable and OnDisable dereference both channels without
    /// null checks, so both must be assigned even though Start tolerates a null channel.
    /// </summary>
    public class AddressableDownloadManager : MonoBehaviour, ILoggable
    {
        #region Channels
        [Header("Broadcasting on")]
        [SerializeField] private AddressablesDownloadEventChannelSO _assetDownloadChannelSO;
        [Header("Listening on")]
        [SerializeField] private InternetConnectionChannelSO internetConnectionChannelSO;
        #endregion

        #region Download Controls
        [Header("Game Config")]
        [SerializeField] public GameConfigSO GameConfig;

        [Header("Assets to Download")]
        [LabelsSelector]
        [SerializeField] private string[] labels; // Lista de groups no bundle

        [Header("Testing Options")]
        [SerializeField] private bool forceDownload = false;
        #endregion
        #region Internal Variables
        /// <summary>
        /// Set only in DownloadAllDependencies and cleared on every exit of the coroutine chain,
        /// which keeps a second call from starting an overlapping download.
        /// </summary>
        bool _isDownloading = false;
        /// <summary>
        /// True while the last known connection state is disconnected. It defaults to false, so an
        /// override event that arrives before any connection news is treated as connected.
        /// </summary>
        bool _isWaitingForConnection = false;
        /// <summary>
        /// Last known override status, recorded by the else branch of Start or by
        /// HandleOverrideStatusChanged. HandleConnectionStatusChanged needs it true to start
        /// downloads.
        /// </summary>
        bool _isOverrideComplete = false;
        #endregion
        #region Logging Setup
        [Header("Debug Settings")]
        [SerializeField] private bool _enableLogging = true;
        [SerializeField] private string _logTag = "Core:AddressableDownloadManager";
        public string LogTag => _logTag;
        public bool EnableLogging => _enableLogging;
        #endregion

        #region Monobehaviour callbacks
        private void Start()
        {
            GameLogger.Log("AddressableDownloadManager Started", this);

            if (forceDownload)
            {
                // The cache clear runs asynchronously, and Start continues without waiting for it
                // to complete.
                ForceClearCachedData();
            }

            // A missing connection channel counts as offline here, whereas DownloadAllDependencies
            // skips its connection check when the channel is null.
            bool hasInternet = internetConnectionChannelSO != null && internetConnectionChannelSO.GetCurrentConnectionStatus();
            bool isOverrideComplete = _assetDownloadChannelSO != null && _assetDownloadChannelSO.IsWebRequestOverrideComplete();

            GameLogger.Log($"hasInternet: {hasInternet}, isOverrideComplete: {isOverrideComplete}", this);


            if (hasInternet && isOverrideComplete)
            {
                GameLogger.Log("Connection detected and WebRequestOverride complete. Ready for downloads.", this);
                StartInitialDownloads();
            }
            else
            {
                GameLogger.LogWarning("Waiting for internet or WebRequestOverride completion.", this);
                // The flags are recorded only in this branch; when both conditions already hold,
                // they keep their default values.
                _isWaitingForConnection = !hasInternet;
                _isOverrideComplete = isOverrideComplete;
            }
        }

        /// <summary>
        /// Unity calls OnEnable before Start, so status events can reach the handlers before Start
        /// runs its own check.
        /// </summary>
        private void OnEnable()
        {
            // Subscribe to Internet Connection changes
            internetConnectionChannelSO.OnConnectionStatusChanged += HandleConnectionStatusChanged;

            // Subscribe to WebRequestOverride completion only
            _assetDownloadChannelSO.OnWebRequestOverrideChanged += HandleOverrideStatusChanged;
        }
        private void OnDisable()
        {
            // Unsubscribe from Internet Connection changes
            internetConnectionChannelSO.OnConnectionStatusChanged -= HandleConnectionStatusChanged;

            // Unsubscribe from WebRequestOverride completion
            _assetDownloadChannelSO.OnWebRequestOverrideChanged -= HandleOverrideStatusChanged;
        }
        #endregion
        #region Download Methods
        /// <summary>
        /// Releases each label, then clears the cached dependency bundles for all labels in one
        /// async call. The true argument releases the clear operation's handle automatically, so
        /// the callback only reads its status.
        /// </summary>
        private void ForceClearCachedData()
        {
            GameLogger.Log("Forcing local data clear for fresh downloads.", this);

            foreach (string label in labels)
            {                            
                Addressables.Release(label);               
                GameLogger.Log($"Released label: {label}", this);
                
            }

            Addressables.ClearDependencyCacheAsync(labels, true).Completed += (handle) =>
            {
                if (handle.Status == AsyncOperationStatus.Succeeded)
                    GameLogger.Log("Local data cleared successfully.", this);
                else
                    GameLogger.LogError("Error clearing local data: " + handle.OperationException?.Message, this);
            };
        }
        private void HandleConnectionStatusChanged(bool isConnected)
        {
            GameLogger.Log($"Connection status updated: {(isConnected ? "Connected" : "Disconnected")}", this);
            _isWaitingForConnection = !isConnected;

            // Downloading also needs the override flag, set by the check in Start and by
            // HandleOverrideStatusChanged.
            if (isConnected && _isOverrideComplete && !_isWaitingForConnection)
            {
                GameLogger.Log("Connection restored and override complete. Ready for downloads.", this);
                StartInitialDownloads();
            }
        }
        /// <summary>
        /// Public, so it can be called directly as well as through the channel event. A false value
        /// only clears the flag; it does not stop a download that is already running.
        /// </summary>
        public void HandleOverrideStatusChanged(bool isOverridden)
        {
            GameLogger.Log($"WebRequestOverride updated: {(isOverridden ? "Complete" : "Incomplete")}", this);
            _isOverrideComplete = isOverridden;

            if (isOverridden && !_isWaitingForConnection)
            {
                GameLogger.Log("Override complete and connection available. Ready for downloads.", this);
                StartInitialDownloads();
            }
        }
        private void StartInitialDownloads()
        {
            // Unless the config disables the check, any difference between the built and available
            // versions raises the outdated event and returns, so neither the label check nor the
            // download happens.
            if (!GameConfig.ignoreVersionCheck)
            {
                if(GameConfig.GameBuiltVersion != GameConfig.GameAvailableVersion)
                {
                    GameLogger.LogWarning($"Game {GameConfig.GameBuiltVersion} is outdated compared to {GameConfig.GameAvailableVersion}. Blocking downloads.", this);
                    _assetDownloadChannelSO.RaiseGameOutDated();
                    return;
                }              

            }

            // Null or empty labels count as nothing to download, so the completion event is raised
            // at once, the same event a finished download raises.
            if (labels == null || labels.Length == 0)
            {
                GameLogger.LogWarning("No Addressable labels provided. Skipping download.", this);
                _assetDownloadChannelSO.RaiseDownloadComplete();
                return;
            }              

            GameLogger.Log("Starting download for specific groups.", this);
            DownloadAllDependencies(labels);        
        }
        /// <summary>
        /// Checks each precondition again because callers may reach it by event or directly. A
        /// failed check returns without raising any event, so only a later status change triggers
        /// another attempt.
        /// </summary>
        public void DownloadAllDependencies(string[] labels)
        {
            if (_isDownloading)
            {
                GameLogger.LogWarning("Download is already in progress.", this);
                return;
            }

            if (internetConnectionChannelSO != null && !internetConnectionChannelSO.GetCurrentConnectionStatus())
            {
                GameLogger.LogWarning("No internet connection. Cannot start download.", this);
                return;
            }

            if (!_assetDownloadChannelSO.IsWebRequestOverrideComplete())
            {
                GameLogger.LogWarning("WebRequestOverride not initialized. Cannot start download.", this);
                return;
            }

            // Set before the coroutine starts; every exit path of CalculateAndDownload and
            // MonitorDownloadProgress clears it again.
            _isDownloading = true;
            GameLogger.Log("Starting download for groups: " + string.Join(", ", labels), this);
            StartCoroutine(CalculateAndDownload(labels));
        }
        /// <summary>
        /// Queries sizes one label at a time, waiting on each handle before starting the next, and
        /// stops at the first failed query.
        /// </summary>
        private IEnumerator CalculateAndDownload(string[] labels)
        {

            GameLogger.Log("Calculatting Download Size...", this);
            long totalDownloadSize = 0;

            foreach (string label in labels)
            {
                var downloadSizeHandle = Addressables.GetDownloadSizeAsync(label);
                yield return downloadSizeHandle;

                if (downloadSizeHandle.Status != AsyncOperationStatus.Succeeded)
                {
                    // The failure path releases the handle and clears the downloading flag before
                    // leaving, as the success path does.
                    _assetDownloadChannelSO.RaiseDownloadFailed("Erro ao calcular o tamanho do download para label: " + label);
                    Addressables.Release(downloadSizeHandle);
                    _isDownloading = false;
                    yield break;
                }

                // Sizes are in bytes, and dividing by 1048576 gives mebibytes, so 5242880 bytes
                // logs as 5 MB.
                GameLogger.Log($"Tamanho do download do lalbel {label}: {downloadSizeHandle.Result / 1048576f} MB", this);
                totalDownloadSize += downloadSizeHandle.Result;
                Addressables.Release(downloadSizeHandle);
            }     
            
            GameLogger.Log($"Tamanho total do download: {totalDownloadSize / 1048576f} MB", this);

            // A total of zero means every bundle is already cached, so the completion event is
            // raised without calling DownloadDependenciesAsync.
            if (totalDownloadSize > 0)
            {
                _assetDownloadChannelSO.RaiseDownloadStarted(totalDownloadSize);                               
                // Union merge downloads the bundles matched by any label. False disables
                // auto-release, so the handle stays valid for progress polling and is released by
                // hand afterwards.
                var downloadHandle = Addressables.DownloadDependenciesAsync(labels, Addressables.MergeMode.Union, false);
                // Yielding the nested enumerator runs MonitorDownloadProgress to its end before
                // the release below.
                yield return MonitorDownloadProgress(downloadHandle);

                Addressables.Release(downloadHandle); // Libera memória
            }
            else
            {
                GameLogger.Log("Nenhum asset para baixar.", this);
                _assetDownloadChannelSO.RaiseDownloadComplete();
                _isDownloading = false;
            }
        }

        /// <summary>
        /// Polls once per frame and publishes the downloaded fraction from GetDownloadStatus, which
        /// ranges from 0 to 1.
        /// </summary>
        private IEnumerator MonitorDownloadProgress(AsyncOperationHandle downloadHandle)
        {
            while (!downloadHandle.IsDone)
            {
                _assetDownloadChannelSO.RaiseProgressUpdated(downloadHandle.GetDownloadStatus().Percent);
                yield return null;
            }

            if (downloadHandle.Status == AsyncOperationStatus.Succeeded)
            {
                GameLogger.Log("All Addressables downloaded successfully.", this);

                // Progress is set to 1 explicitly because the last polled value can be below 1
                // when the handle finishes between frames.
                _assetDownloadChannelSO.RaiseProgressUpdated(1f);
                _assetDownloadChannelSO.RaiseDownloadComplete();
            }
            else
            {
                GameLogger.LogError("Failed to download Addressables.");
                // The message is null when the handle carries no exception.
                _assetDownloadChannelSO.RaiseDownloadFailed(downloadHandle.OperationException?.Message);
            }

            _isDownloading = false;
        }
        #endregion
    }
}
