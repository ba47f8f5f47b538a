/*
 * Tracks this device's name, operating system and running frame-rate statistics, and turns them
 * into JSON for the save system. Enabling the asset sets a per-platform save key, refreshes the
 * device details, clears the metrics and subscribes UpdateFPSData to the FPS event channel. From
 * then on, every reading published there updates the current, lowest, highest and average values.
 * GenerateJson and RestoreFromJson carry those values through the nested DeviceData class, which
 * Newtonsoft.Json serializes.
 */
using UnityEngine;
using GarviTec.Core.Utility;
using GarviTec.Core.SaveSystem;
using GarviTec.Core.Events;
using Newtonsoft.Json;

namespace GarviTec.Core.GameData
{
    [CreateAssetMenu(menuName = "GarviTec/Core/Game Data/Device Data", fileName = "NewDeviceData")]
    public class DeviceDataSO : SaveableSO
    {
        [Header("Save Key")]
        [SerializeField] public string __saveKey = "DeviceData";

        [Header("Device Information")]
        [Tooltip("The name of the device.")]
        public string deviceName;

        [Tooltip("The operating system of the device.")]
        public string operatingSystem;

        [Header("FPS Metrics")]
        [Tooltip("The current FPS of the device.")]
        public int currentFPS;

        [Tooltip("The lowest FPS recorded.")]
        public int lowestFPS;

        [Tooltip("The highest FPS recorded.")]
        public int highestFPS;

        [Tooltip("The Average of all FPS readings.")]
        public int averageFPS;
        /// <summary>
        /// The running sum and count of readings since the last reset feed the average and are
        /// neither saved nor restored.
        /// </summary>
        private int totalFPS = 0;

        [Tooltip("The number of FPS samples collected.")]
        private int fpsSampleCount = 0;

        [Tooltip("Reference to the FPS Event Channel.")]
        public FPSEventChannelSO fpsEventChannel;
        
        [Tooltip("Graphics Settings.")]
        public GraphicsSettingsSO graphicsSettings;

        /// <summary>
        /// The subscription only happens when the channel is assigned at enable time; a channel
        /// assigned later has no effect until the asset is enabled again.
        /// </summary>
        public void OnEnable()
        {
            _saveKey = __saveKey + "_" + GameBuildData.GetPlatform();
            deviceName = GameBuildData.GetDeviceName();
            operatingSystem = SystemInfo.operatingSystem;
            ResetFPSMetrics();
            if (fpsEventChannel != null)
                fpsEventChannel.OnFPSUpdated += UpdateFPSData;
        }

        private void OnDisable()
        {
            if (fpsEventChannel != null)
                fpsEventChannel.OnFPSUpdated -= UpdateFPSData;
        }
        
        /// <summary>
        /// Example: readings of 59 and then 60 give a total of 119 over 2 samples, so the integer
        /// average is 59, the lowest is 59 and the highest is 60.
        /// </summary>
        private void UpdateFPSData(int fps)
        {
            currentFPS = fps;

            totalFPS += fps;
            fpsSampleCount++;

            if (fps < lowestFPS)
            {
                lowestFPS = fps;
            }

            if (fps > highestFPS)
            {
                highestFPS = fps;
            }

            if (fpsSampleCount > 0)
            {
                averageFPS = totalFPS / fpsSampleCount;
            }
        }


        public override void SaveAndApply()
        {
        }

        public void ResetFPSMetrics()
        {
            currentFPS = 0;
            // Starting from the extreme int values lets the first reading become both the lowest
            // and the highest.
            lowestFPS = int.MaxValue;
            highestFPS = int.MinValue;
            totalFPS = 0;
            fpsSampleCount = 0;
        }

        public override string GenerateJson()
        {
            // Before any reading arrives, lowest and highest are written as int.MaxValue and
            // int.MinValue.
            var data = new DeviceData
            {
                DeviceName = deviceName,
                OperatingSystem = operatingSystem,
                CurrentFPS = currentFPS,
                LowestFPS = lowestFPS,
                HighestFPS = highestFPS,
                AverageFPS = averageFPS
            };

            return JsonConvert.SerializeObject(data, Formatting.Indented);
        }

        public override void RestoreFromJson(string json)
        {
            try
            {
                var data = JsonConvert.DeserializeObject<DeviceData>(json);

                // A null result, such as from the JSON literal null, or a record without a device
                // name leaves every field unchanged. Parse errors are caught below and logged
                // rather than thrown.
                if (data?.DeviceName != null)
                {
                    deviceName = data.DeviceName;
                    operatingSystem = data.OperatingSystem;
                    currentFPS = data.CurrentFPS;
                    lowestFPS = data.LowestFPS;
                    highestFPS = data.HighestFPS;
                    averageFPS = data.AverageFPS;

                    Debug.Log("DeviceData restored successfully."+ deviceName);
                }
                else
                {
                    Debug.LogWarning("Failed to restore DeviceData: JSON is invalid or empty.");
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError("Error restoring DeviceData: " + ex.Message);
            }
        }
        public class DeviceData
        {
            // Getter and Setter
            public string DeviceName { get; set; }
            public string OperatingSystem { get; set; }
            public int CurrentFPS { get; set; }
            public int LowestFPS { get; set; }
            public int HighestFPS { get; set; }
            public int AverageFPS { get; set; }
        }
    }
}
