/*
 * Routes Addressables downloads to GitHub release assets once a manifest is available. On Start it
 * reports the override as off. When a connection exists, it downloads the platform manifest
 * through GitHubConfigManager, loads it, and installs an Addressables.WebRequestOverride that
 * rewrites each request's URL and headers from that manifest, then reports true. While offline, a
 * coroutine polls the connection channel every five seconds, and connection-change events from the
 * same channel can also start setup. isOverrided stops both paths once the override is installed.
 * A setup that ends with no local manifest reports false and leaves isOverrided clear, so a later
 * connection event starts it again.
 */
using System;
using System.Collections;
using GarviTec.Core.Events;
using GarviTec.Core.Utility;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace GarviTec.Core.GameData.Addressables
{
    using Addressables = UnityEngine.AddressableAssets.Addressables;

    public class GitHubWebRequestOverride : MonoBehaviour, ILoggable
    {
        [Header("Debug Settings")]
        [SerializeField] private bool _enableLogging;
        [SerializeField] private string _logTag = "Core:GitHubWebRequestOverride";
        private GitHubConfigManager gitHubManager;
        [Header("Broadcasting on")]
        [SerializeField] AddressablesDownloadEventChannelSO _assetDownloadChannelSO = default;
        [Header("Listening on")]
        [SerializeField] private InternetConnectionChannelSO internetConnectionChannelSO = default;
        /// <summary>
        /// Set only after the override is installed and never reset, so a later connection loss
        /// never reinstalls it.
        /// </summary>
        private bool isOverrided;
        /// <summary>
        /// Guards against starting more than one polling coroutine; cleared when the poll finds a
        /// connection, and on disable, which may stop the poll.
        /// </summary>
        private bool isWaitingForConnection = false;
        public string LogTag => _logTag;
        public bool EnableLogging => _enableLogging;

        void Start()
        {
            gitHubManager = new GitHubConfigManager(_enableLogging, _logTag);
            // Resets the channel to false before setup, so listeners and
            // IsWebRequestOverrideComplete start from a known state.
            _assetDownloadChannelSO.RaiseWebRequestOverrideChanged(false);
            // Setup starts immediately only when the channel reports a connection; otherwise the
            // polling path is taken.
            if (internetConnectionChannelSO != null && internetConnectionChannelSO.GetCurrentConnectionStatus())
            {
                GameLogger.Log("Connected on Start. Starting manifest.", this);
                StartCoroutine(InitializeManifestAndRegisterOverride());
            }
            else
            {
                GameLogger.LogWarning("No connection detected on Start. Waiting for connection.", this);
                WaitForConnection();
            }
        }
        private void OnEnable()
        {
            // Requires an assigned connection channel; unlike Start, this does not check for null.
            internetConnectionChannelSO.OnConnectionStatusChanged += HandleConnectionStatusChanged;
        }

        private void OnDisable()
        {
            internetConnectionChannelSO.OnConnectionStatusChanged -= HandleConnectionStatusChanged;
            // Clearing the flag lets a later WaitForConnection start a fresh poll after the
            // component is enabled again.
            isWaitingForConnection = false;
        }
        private void HandleConnectionStatusChanged(bool isConnected)
        {
            // A connection event that arrives while a poll is running is left to the poll, which
            // starts setup itself. Once the override is installed, reconnects do nothing.
            if (isConnected && !isOverrided && !isWaitingForConnection)
            {
                GameLogger.Log("Connected. Initializing Manifest.", this);
                StartCoroutine(InitializeManifestAndRegisterOverride());
            }
            else if (!isConnected)
            {
                // Any reported loss starts polling if none is running, even after the override is
                // installed; the poll then ends without running setup again.
                GameLogger.LogWarning("Connection Lost. Waiting for connection.", this);
                WaitForConnection();
            }
        }
        private void WaitForConnection()
        {
            if (!isWaitingForConnection)
            {
                
                isWaitingForConnection = true;
                StartCoroutine(CheckConnectionPeriodically());
            }
        }
        private IEnumerator CheckConnectionPeriodically()
        {
            
            // The status is checked at once and then every 5 seconds. If the connection returns
            // after 12 seconds, the check at 15 seconds sees it and setup starts then.
            while (!internetConnectionChannelSO.GetCurrentConnectionStatus())
            {
                GameLogger.Log("Waiting for connection...", this);
                yield return new WaitForSeconds(5f);
            }
            // Cleared before the isOverrided exit, so a later loss can start a new poll either
            // way.
            isWaitingForConnection = false;
            if (isOverrided)
                yield break;
            GameLogger.Log("Connected. Initializing Manifest.", this);
            StartCoroutine(InitializeManifestAndRegisterOverride());
        }

        private IEnumerator InitializeManifestAndRegisterOverride()
        {
            // Manifest download failures are only logged here; the check below uses whatever local
            // manifest the manager then holds.
            yield return DownloadAndProcessManifest();

            var localManifest = gitHubManager.GetLocalManifest();
            if (localManifest == null)
            {
                GameLogger.LogError("Local Manifesto local not found. Failed to register WebRequestOverride.", this);
                _assetDownloadChannelSO.RaiseWebRequestOverrideChanged(false);
                yield break;
            }

            // The lambda captures this manifest object, so a manifest loaded later does not change
            // the installed override. Addressables calls it for each web request it makes, and
            // assigning it replaces any earlier override.
            Addressables.WebRequestOverride = (request) =>
            {
                GameLogger.Log("WebRequestOverride activated to: " + request.url, this);
                EditWebRequestURL(request, localManifest);
            };
            _assetDownloadChannelSO.RaiseWebRequestOverrideChanged(true);
            isOverrided = true;
            GameLogger.Log("WebRequestOverride register done.", this);
        }

        private IEnumerator DownloadAndProcessManifest()
        {
            // The name is built from the manager's platform string; a platform "Android" would
            // give "Android_manifest.json".
            string manifestName = gitHubManager.Platform + "_manifest.json";
            string assetID = null;

            // GetAssetID reports through its callback; a null or empty ID ends this step before
            // any download.
            yield return gitHubManager.GetAssetID(manifestName, (value) => assetID = value);

            if (string.IsNullOrEmpty(assetID))
            {
                GameLogger.LogError($"Failure to get  asset ID  '{manifestName}' from Github.", this);
                yield break;
            }

            bool downloadSuccess = false;
            // DownloadAssetByID saves to LocalManifestPath, and LoadLocalManifest reads it only
            // when the download reports success.
            yield return gitHubManager.DownloadAssetByID(assetID, gitHubManager.LocalManifestPath, (success) => downloadSuccess = success);

            if (downloadSuccess)
            {
                GameLogger.Log($"saving Manifest on: {gitHubManager.LocalManifestPath}", this);
                gitHubManager.LoadLocalManifest();
            }
            else
            {
                GameLogger.LogError($"Failure to get the Manifest.", this);
            }
        }
        void EditWebRequestURL(UnityWebRequest request, GitHubConfigManager.Manifest localManifest)
        {
            if (localManifest == null)
            {
                GameLogger.LogError("Manifest not loaded. Ignoring overide.", this);
                return;
            }
            GameLogger.Log("EditWebRequestURL: " + request.url, null);

            // Only URLs with at least one placeholder are rewritten; any other request keeps its
            // URL and headers, and an error is logged.
            if (request.url.Contains(":RepoOwner:") || request.url.Contains(":RepoName:"))
            {
                string modifiedUrl = request.url.Replace(":RepoOwner:", gitHubManager.RepoOwner)
                                                .Replace(":RepoName:", gitHubManager.RepoName);

                GameLogger.Log("URL placeholders replaced: " + modifiedUrl, this);

                string bundleName = ExtractBundleName(modifiedUrl);
                // Backslashes after the last '/' become '/', so "sub\b.bundle" is looked up as
                // "sub/b.bundle"; manifest keys must use forward slashes.
                bundleName = bundleName.Replace("\\", "/");
                GameLogger.Log("Bundle normalized: " + bundleName, this);
                // Use Manifesto local to get asset ID
                if (localManifest.files.TryGetValue(bundleName, out var fileEntry))
                {
                    // The request is pointed at the release asset API endpoint for the manifest's
                    // id. With the octet-stream Accept header, the GitHub API returns the binary
                    // asset instead of its JSON description.
                    request.url = $"https://api.github.com/repos/{gitHubManager.RepoOwner}/{gitHubManager.RepoName}/releases/assets/{fileEntry.id}";
                    GameLogger.Log("Final URL set to: " + request.url, this);

                    request.SetRequestHeader("Authorization", "token " + gitHubManager.GitHubToken);
                    request.SetRequestHeader("Accept", "application/octet-stream");
                    GameLogger.Log("Headers added.", this);
                }
                else
                {
                    // A bundle missing from the manifest leaves the request with the
                    // placeholder-replaced URL discarded and the original URL untouched.
                    GameLogger.LogError($"File  '{bundleName}' not found on Manifest.", this);
                }
            }
            else
            {
                GameLogger.LogError("Wrong URL placeholders found. Can not edit it.", this);
            }
        }

        string ExtractBundleName(string url)
        {
            // With no '/', LastIndexOf gives -1, so the start is 0 and the whole URL is returned.
            int lastSlash = url.LastIndexOf('/') + 1;
            return url.Substring(lastSlash);
        }
    }

}
