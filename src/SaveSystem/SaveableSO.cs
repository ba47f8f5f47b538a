using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace GarviTec.Core.SaveSystem
{
    /// <summary>
    /// Base for settings assets stored under _saveKey, in one shared local JSON file and as one
    /// PlayFab user-data entry. Subclasses supply the JSON form and restore from it.
    /// </summary>
    public abstract class SaveableSO : ScriptableObject, ISaveable
    {
        [field: Tooltip("Unique identifier for this saveable object.")]
        public string _saveKey { get; protected set; }

        [Header("PlayFab Service")]
        [SerializeField]
        public GarviTec.Core.GameData.PlayFabServiceSO _playFabService;

        [Header("Local Save File Name")]
        [SerializeField]
        private string _localSaveFileName = "save.json";

        public string SaveKey => _saveKey;

        public abstract string GenerateJson();
        public abstract void RestoreFromJson(string json);
        public abstract void SaveAndApply();

        /// <summary>
        /// The entry in the nested form that SaveLocal writes, so either side can read save.json.
        /// </summary>
        public object CaptureState()
        {
            return JsonConvert.DeserializeObject(GenerateJson());
        }

        public void RestoreState(object state)
        {
            RestoreFromJson(JsonConvert.SerializeObject(state));
        }

        /// <summary>
        /// Creates default configuration and persists it locally if none exists yet.
        /// Uses the save key as the key in the local JSON file.
        /// </summary>
        public void CreateConfig()
        {
            if (!HasConfig())
            {
                Debug.Log($"[{_saveKey}] Configuration not found. Creating a new one.");
                SaveLocal();
            }
            else
            {
                Debug.Log($"[{_saveKey}] Configuration already exists. Skipping creation.");
            }
        }

        /// <summary>
        /// Checks if the configuration file exists and if it contains data for this save key.
        /// </summary>
        /// <returns>True if configuration exists; otherwise, false.</returns>
        public bool HasConfig()
        {
            string configPath = $"{Application.persistentDataPath}/{_localSaveFileName}";
            if (!File.Exists(configPath))
            {
                Debug.LogWarning($"[{_saveKey}] Save file not found at {configPath}");
                return false;
            }
            try
            {
                string json = File.ReadAllText(configPath);
                // Only top-level keys are checked. A file that is not a JSON object throws here
                // and counts as having no config.
                var data = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                if (data != null && data.ContainsKey(_saveKey))
                {
                    Debug.Log($"[{_saveKey}] Configuration found in save file.");
                    return true;
                }
                Debug.LogWarning($"[{_saveKey}] Configuration not found in save file.");
                return false;
            }
            catch (Exception ex)
            {
                Debug.LogError($"[{_saveKey}] Error checking configuration: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Saves the current state to a local JSON file, using the save key as the key.
        /// </summary>
        public void SaveLocal()
        {
            string savePath = $"{Application.persistentDataPath}/{_localSaveFileName}";
            Dictionary<string, object> saveData;

            // When the file is missing, HasConfig returns false, so a missing file always starts
            // an empty dictionary.
            if (!File.Exists(savePath) && (!HasConfig()))
            {
                Debug.Log($"Creating Save File {savePath}");

                saveData = new Dictionary<string, object>();
            }
            else
            {
                Debug.Log($"Loading Save File {savePath}");

                // Read-modify-write keeps the other keys' entries in the file. A read or parse
                // failure here is not caught and reaches the caller.
                string existingJson = File.ReadAllText(savePath);
                saveData = JsonConvert.DeserializeObject<Dictionary<string, object>>(existingJson)
                           ?? new Dictionary<string, object>();
            }

            // Parsed back to an object so the entry nests as JSON rather than as an escaped
            // string, e.g. {"key": {"volume": 1}}.
            saveData[_saveKey] = JsonConvert.DeserializeObject(GenerateJson());

            string json = JsonConvert.SerializeObject(saveData, Formatting.Indented);
            File.WriteAllText(savePath, json);
            Debug.Log($"[{_saveKey}] Saved locally to {savePath}");
        }

        /// <summary>
        /// Saves the current state to the remote PlayFab service, using the save key as the key.
        /// </summary>
        public void SaveRemote()
        {
            if (_playFabService != null && _playFabService.IsLoggedIn)
            {
                string json = GenerateJson();
                // Remote data holds the raw JSON string per key, unlike the nested object written
                // locally.
                var data = new Dictionary<string, string> { { _saveKey, json } };
                // Completion is asynchronous: this method returns before the save finishes, and
                // failures are only logged.
                _playFabService.UpdateUserData(data, () =>
                {
                    Debug.Log($"[{_saveKey}] Saved to PlayFab.");
                }, (error) =>
                {
                    Debug.LogError($"[{_saveKey}] Failed to save to PlayFab: {error}");
                });
            }
            else
            {
                Debug.LogWarning($"[{_saveKey}{(_playFabService != null && _playFabService.IsLoggedIn)}] PlayFab service is not logged in. Remote save skipped.");
            }
        }

        /// <summary>
        /// Saves the current state both locally and remotely.
        /// </summary>
        public void SaveLocalAndRemote()
        {
            // The local write runs first and synchronously. If it throws, the remote save is not
            // attempted.
            SaveLocal();
            SaveRemote();
        }

        /// <summary>
        /// Loads the saved state from the local JSON file using the save key and applies it via RestoreFromJson.
        /// </summary>
        public void LoadLocal()
        {
            string path = $"{Application.persistentDataPath}/{_localSaveFileName}";
            if (File.Exists(path))
            {
                string json = File.ReadAllText(path);
                var data = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                if (data != null && data.TryGetValue(_saveKey, out var saveJson))
                {
                    // Re-serializes the nested entry so RestoreFromJson receives JSON text again.
                    RestoreFromJson(JsonConvert.SerializeObject(saveJson));
                    Debug.Log($"[{_saveKey}] Loaded from local file {path}");
                }
                else
                {
                    Debug.LogWarning($"[{_saveKey}] No data found for this key in the save file.");
                }
            }
            else
            {
                Debug.LogWarning($"[{_saveKey}] No local save file found.");
            }
        }
    }
}
