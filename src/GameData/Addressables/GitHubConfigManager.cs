/*
 * Reads repository settings from a GitHubConfig asset in Resources and uses them to call the
 * GitHub releases API. GetAssetID looks up an asset's numeric id in the release tagged with the
 * platform-prefixed game version. DownloadAssetByID fetches that asset's bytes and writes them to
 * disk, taking as input the id that GetAssetID's callback delivers. Separately, LoadLocalManifest
 * reads a per-platform JSON manifest from persistent data into memory for GetLocalManifest. The
 * class is not a MonoBehaviour, so its coroutines must be started by one.
 */
using Newtonsoft.Json;
using GarviTec.Core.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace GarviTec.Core.GameData.Addressables
{
    public class GitHubConfigManager
    {   
        /// <summary>
        /// Deserialized with Newtonsoft because it holds a dictionary, which JsonUtility cannot
        /// read.
        /// </summary>
        [Serializable]
        public class Manifest
        {
            public string platform;
            public Dictionary<string, FileEntry> files;

            [Serializable]
            public class FileEntry
            {
                public string hash;
                public long   size;
                public int    id;
            }
        }

        public string GitHubToken { get; private set; }
        public string RepoOwner { get; private set; }
        public string RepoName { get; private set; }
        public string Platform { get; private set; }
        public string GameVersion { get; private set; }
        public string LocalManifestPath { get; private set; }

        private Manifest localManifest;
        private bool enableDebug;
        private string debugTag;

        /// <summary>
        /// When the config asset is missing, the constructor logs and returns, leaving every
        /// property null.
        /// </summary>
        public GitHubConfigManager(bool debug = true, string tag = "GitHubConfigManager")
        {
            enableDebug = debug;
            debugTag = tag;


            var gitHubConfig = FindGitHubConfig();
            if(gitHubConfig == null)
            {
                LogError("GitHubConfig not found on Resources. GitHubConfig.asset Must exists on Ressources.");
                return;
            }
            GitHubToken = gitHubConfig.GitHubToken;
            RepoOwner = gitHubConfig.RepoOwner;
            RepoName = gitHubConfig.RepoName;
            Platform = GameBuildData.GetPlatform();
            // The release tag joins the platform and the build version with an underscore;
            // GetAssetID looks the release up by this tag.
            GameVersion = Platform + "_" + GameBuildData.GetGameVersion();
            // One manifest file per platform under Application.persistentDataPath.
            LocalManifestPath = Path.Combine(Application.persistentDataPath, Platform + "_manifest.json");

            Log($"Loaded config: RepoOwner: {RepoOwner}, RepoName: {RepoName}, Platform: {Platform}, GameVersion: {GameVersion}");
        }

        public Manifest GetLocalManifest()
        {
            return localManifest;
        }

        
        /// <summary>
        /// Leaves localManifest unchanged when the file is missing or parsing throws. A file that
        /// parses to null sets it to null, and a manifest whose files is null is kept but logged as
        /// invalid.
        /// </summary>
        public void LoadLocalManifest()
        {
            // Backslashes are turned into forward slashes before the existence check and the read.
            string absolutePath = Path.GetFullPath(LocalManifestPath).Replace("\\", "/");

            Log($"{absolutePath}");
            if (!File.Exists(absolutePath))
            {
                LogError($"Local Manifesto not found at: {absolutePath}");
                return;
            }

            try
            {
                var jsonText = File.ReadAllText(absolutePath);
                Log($"JSON content loaded: {jsonText}");
                
                localManifest = JsonConvert.DeserializeObject<Manifest>(jsonText);
                
                if (localManifest != null && localManifest.files != null)
                {
                    Log("Local Manifest loaded.");
                }
                else
                {
                    LogError("Loaded Manifesto is empty or invalid.");
                }
            }
            catch (Exception e)
            {
                LogError($"Manifest deserialization error: {e.Message}");
            }
        }

        /// <summary>
        /// The callback receives true only after the bytes are written. A failed request and an
        /// exception while writing the file both give false.
        /// </summary>
        public IEnumerator DownloadAssetByID(string assetID, string savePath, Action<bool> callback)
        {
            string downloadUrl = $"https://api.github.com/repos/{RepoOwner}/{RepoName}/releases/assets/{assetID}";
            Log($"Downloading  asset from: {downloadUrl}");

            using (UnityWebRequest request = UnityWebRequest.Get(downloadUrl))
            {
                request.SetRequestHeader("Authorization", $"token {GitHubToken}");
                // This Accept value makes the GitHub API return the asset's binary content instead
                // of its JSON description.
                request.SetRequestHeader("Accept", "application/octet-stream");
                yield return request.SendWebRequest();

                if (request.result == UnityWebRequest.Result.Success)
                {
                    try
                    {
                        string absolutePath = Path.GetFullPath(savePath).Replace("\\", "/");
                        // Creates any missing parent folders of the save path before writing.
                        Directory.CreateDirectory(Path.GetDirectoryName(absolutePath));
                        File.WriteAllBytes(absolutePath, request.downloadHandler.data);

                        Log($"Asset saved at: {absolutePath}");
                        callback?.Invoke(true);
                    }
                    catch (Exception ex)
                    {
                        LogError($"Erro saving asset: {ex.Message}");
                        callback?.Invoke(false);
                    }
                }
                else
                {
                    LogError($"Error on downloading asset: {request.error}");
                    callback?.Invoke(false);
                }
            }
        }

        /// <summary>
        /// Requests the release whose tag equals GameVersion and returns, as a string, the id of
        /// the first asset whose name matches exactly. Not found, a failed request and a parse
        /// error all give null.
        /// </summary>
        public IEnumerator GetAssetID(string assetName, Action<string> callback)
        {
            string releaseInfoUrl = $"https://api.github.com/repos/{RepoOwner}/{RepoName}/releases/tags/{GameVersion}";
            Log($"Getting Realease Info: {releaseInfoUrl}");

            using (UnityWebRequest request = UnityWebRequest.Get(releaseInfoUrl))
            {
                request.SetRequestHeader("Authorization", $"token {GitHubToken}");
                // The GitHub API rejects requests that have no User-Agent header.
                request.SetRequestHeader("User-Agent", "Unity-AddressableDownloader");
                yield return request.SendWebRequest();

                if (request.result == UnityWebRequest.Result.Success)
                {
                    try
                    {
                        // JsonUtility fills only the fields declared in GitHubRelease and ignores
                        // the rest of the reply.
                        var releaseData = JsonUtility.FromJson<GitHubRelease>(request.downloadHandler.text);

                        foreach (var asset in releaseData.assets)
                        {
                            if (asset.name == assetName)
                            {
                                Log($"Asset found: {asset.name}, ID: {asset.id}");
                                callback?.Invoke(asset.id.ToString());
                                // Leaving here skips the not-found callback, while the using block
                                // still disposes the request.
                                yield break;
                            }
                        }

                        LogError($"Asset '{assetName}' not found.");
                        callback?.Invoke(null);
                    }
                    catch (Exception ex)
                    {
                        LogError($"Release reply processing error: {ex.Message}");
                        callback?.Invoke(null);
                    }
                }
                else
                {
                    LogError($"Error in obtain realease info: {request.error}");
                    callback?.Invoke(null);
                }
            }
        }


        #region JSON Classes

        [Serializable]
        private class GitHubRelease
        {
            public string tag_name;
            public List<Asset> assets;

            [Serializable]
            public class Asset
            {
                public string name;
                public int id;
            }
        }

        #endregion

        /// <summary>
        /// Logs through Debug.LogError regardless of enableDebug, unlike the instance helpers.
        /// </summary>
        private static GitHubConfig FindGitHubConfig()
        {
            GitHubConfig gitHubConfig = Resources.Load<GitHubConfig>("GitHubConfig");
            if (gitHubConfig == null)
            {
                Debug.LogError("No GitHubConfig found in Resources folder. Please ensure it exists.");
            }
            return gitHubConfig;
        }

        /// <summary>
        /// Both helpers print nothing when debug is disabled, errors included.
        /// </summary>
        private void Log(string message)
        {
            if (enableDebug)
            {
                Debug.Log($"[{debugTag}] {message}");
            }
        }
        private void LogError(string message)
        {
            if (enableDebug)
            {
                Debug.LogError($"[{debugTag}] {message}");
            }
        }
    }
}
