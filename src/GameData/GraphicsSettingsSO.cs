/*
 * Keeps the chosen screen resolution and quality level, saves them as JSON and applies them to the
 * display. On enable it sets a per-platform save key, picks the resolution list that matches the
 * current screen's aspect ratio, makes sure the current resolution is in that list, and reads the
 * quality level names from QualitySettings. ResolutionIndex indexes into AvailableResolutions and
 * QualityLevel into QualitySettings.names. ApplySettings reloads the local save and checks both
 * indexes before using them. Resolutions are saved as text such as "1920x1080" rather than as an
 * index, so a save can be matched against whichever list the current screen produces.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GarviTec.Core.SaveSystem;
using Newtonsoft.Json;
using GarviTec.Core.Utility;

namespace GarviTec.Core.GameData
{
    [CreateAssetMenu(menuName = "GarviTec/Core/Game Data/Graphics Config",fileName = "NewGraphicsConfig")]
    public class GraphicsSettingsSO : SaveableSO
    {
        [Header("Resolution Settings")]
        
        [Tooltip("Resolutions for 16:9 aspect ratio.")]
        public string[] Resolutions_16_9 = {
            "1024x576", "1280x720", "1366x768", "1600x900", "1920x1080", "2048x1152"
        };

        [Tooltip("Resolutions for 4:3 aspect ratio.")]
        public string[] Resolutions_4_3 = {
            "1024x768", "1280x960", "1400x1050", "1600x1200", "1856x1392", "1920x1440"
        };

        [Tooltip("Resolutions for 20:9 aspect ratio.")]
        public string[] Resolutions_20_9 = {
            "1280x576", "1440x648", "1600x720", "1920x864", "2160x972", "2304x1032"
        };

        [Tooltip("Resolutions for 21:9 aspect ratio.")]
        public string[] Resolutions_21_9 = {
            "1280x540", "1600x675", "1920x800", "2048x858", "2560x1080", "3440x1440"
        };

        [Tooltip("Default resolutions when aspect ratio is unknown.")]
        public string[] Resolutions_Default = {
            "800x600", "1024x768", "1280x720", "1366x768", "1600x900",
            "1920x1080", "1280x1024", "1680x1050", "1920x1200", "2048x1152"
        };

        [Tooltip("Index of the resolution supported by the monitor.")]
        public int ResolutionIndex;

        /// <summary>
        /// This points at one of the preset arrays when the current resolution is listed there, or
        /// at a new sorted copy that includes it.
        /// </summary>
        [HideInInspector]
        public string[] AvailableResolutions;

        [Header("Quality Settings")]
        [Tooltip("Overall graphics quality level.")]
        public int QualityLevel;
        public string[] AvailableQualityLevels;

        [Header("Save Key")]
        [SerializeField] private string __saveKey = "GraphicsSettings";

        private string aspectRatio;

        private void OnEnable()
        {
            _saveKey = __saveKey + "_" + GameBuildData.GetPlatform();
            DetectCurrentResolution();
            FetchAvailableQualityLevels();
        }

        /// <summary>
        /// ResolutionIndex is only updated when HasConfig() reports false; with an existing config
        /// the index is left as it is.
        /// </summary>
        private void DetectCurrentResolution()
        {
            Resolution currentResolution = Screen.currentResolution;
            string currentRes = $"{currentResolution.width}x{currentResolution.height}";
            aspectRatio = GameBuildData.GetAspectRatio(currentResolution.width, currentResolution.height);
            switch (aspectRatio)
            {
                case "16:9":
                AvailableResolutions = Resolutions_16_9;
                break;
                case "4:3":
                AvailableResolutions = Resolutions_4_3;
                break;
                case "20:9":
                AvailableResolutions = Resolutions_20_9;
                break;
                case "21:9":
                AvailableResolutions = Resolutions_21_9;
                break;
                default:
                AvailableResolutions = Resolutions_Default;
                Debug.LogWarning("Unknown aspect ratio (" + aspectRatio + "), using default resolution list.");
                break;
            }
            
            // The match is on exact text, so the current resolution must appear in the list in the
            // same "WIDTHxHEIGHT" form to count as found.
            int currentIndex = System.Array.IndexOf(AvailableResolutions, currentRes);

            if (currentIndex >= 0)
            {
                if (!HasConfig())
                {
                    ResolutionIndex = currentIndex;
                }
                Debug.Log($"Detected resolution already exists in the list: {currentRes} (Index: {ResolutionIndex}, Aspect Ratio: {aspectRatio})");
                return;
            }

            // Working on a copy leaves the preset array untouched. Example: a 16:9 screen at
            // 2560x1440 is not in the 16:9 list, so it is added and sorted after 2048x1152, ending
            // at index 6.
            List<string> resolutionsList = new List<string>(AvailableResolutions);
            resolutionsList.Add(currentRes);

            // The comparison uses numbers rather than text, so "800x600" sorts before "1280x720"
            // even though "1" precedes "8" as text. Sorting reorders every entry, so on the
            // unsorted default list, existing positions can move.
            resolutionsList.Sort((a, b) => {
            string[] aParts = a.Split('x');
            string[] bParts = b.Split('x');

            int aWidth = int.Parse(aParts[0]);
            int aHeight = int.Parse(aParts[1]);
            int bWidth = int.Parse(bParts[0]);
            int bHeight = int.Parse(bParts[1]);

            int widthComparison = aWidth.CompareTo(bWidth);
            return widthComparison != 0 ? widthComparison : aHeight.CompareTo(bHeight);
            });

            AvailableResolutions = resolutionsList.ToArray();

            if (!HasConfig())
            {
                ResolutionIndex = resolutionsList.IndexOf(currentRes);
            }

            Debug.Log($"Detected resolution added and list sorted: {currentRes} (Index: {ResolutionIndex}, Aspect Ratio: {aspectRatio})");
        }

        public override void SaveAndApply()
        {
            // Saving runs first, and ApplySettings then begins with LoadLocal.
            SaveLocalAndRemote();
            ApplySettings();
        }
        private void FetchAvailableQualityLevels()
        {
            // This is rebuilt on every enable, so the names follow the project's current quality
            // levels.
            int qualityCount = QualitySettings.names.Length;
            AvailableQualityLevels = new string[qualityCount];
            for (int i = 0; i < qualityCount; i++)
            {
                AvailableQualityLevels[i] = QualitySettings.names[i];
            }
        }

        public void ApplySettings()
        {
            LoadLocal();
            if (AvailableResolutions == null || AvailableResolutions.Length == 0)
            {
                Debug.LogWarning("No resolutions available to apply.");
                return;
            }

            if (ResolutionIndex >= 0 && ResolutionIndex < AvailableResolutions.Length)
            {
                // Example: "1920 x 1080" splits into "1920 " and " 1080", and Trim lets both
                // parse. The third argument requests fullscreen.
                string[] resolution = AvailableResolutions[ResolutionIndex].Split('x');
                int width = int.Parse(resolution[0].Trim());
                int height = int.Parse(resolution[1].Trim());

                Screen.SetResolution(width, height, true);
                Debug.Log($"Resolution set to {width}x{height}");
            }
            else
            {
                Debug.LogWarning("Invalid ResolutionIndex. Using current screen resolution.");
            }

            // An out-of-range level, such as one restored from a save made with more quality
            // levels, is skipped with a warning.
            if (QualityLevel >= 0 && QualityLevel < QualitySettings.names.Length)
            {
                QualitySettings.SetQualityLevel(QualityLevel);
                Debug.Log("Graphics quality set to " + QualitySettings.names[QualityLevel]);
            }
            else
            {
                Debug.LogWarning("Invalid QualityLevel. Using default quality settings.");
            }
        }

        // Serialization and Deserialization for Saving and Loading
        public override string GenerateJson()
        {
            var data = new GraphicsSettings
            {
                Resolution = ResolutionIndex >= 0 ? AvailableResolutions[ResolutionIndex] : null,
                AspectRatio = aspectRatio,
                QualityLevel = QualityLevel
            };

            return JsonConvert.SerializeObject(data, Formatting.Indented);
        }

        public override void RestoreFromJson(string json)
        {
            try
            {  
                var data = JsonConvert.DeserializeObject<GraphicsSettings>(json);

                // Parse errors are caught and logged, leaving the current values in place.
                if (data != null)
                {
                    // A saved resolution missing from the current list gives -1, which
                    // ApplySettings then rejects and GenerateJson saves as no resolution.
                    ResolutionIndex = Array.IndexOf(AvailableResolutions, data.Resolution);
                    // QualityLevel is taken as stored; ApplySettings range-checks it later.
                    QualityLevel = data.QualityLevel;
                    Debug.Log($"Graphics settings restored. ResolutionIndex: {ResolutionIndex}, QualityLevel: {QualityLevel}");
                }
                else
                {
                    Debug.LogWarning("Failed to restore GraphicsSettings: JSON is invalid or empty.");
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("Error restoring GraphicsSettings: " + ex.Message);
            }
        }


        // Data structure for serialization
        [System.Serializable]
        public class GraphicsSettings
        {
            public string Resolution { get;  set;}
            public string AspectRatio { get; set; }
            public int QualityLevel { get; set; }
        }
    }
}
