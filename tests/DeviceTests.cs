/*
 * Tests the FPS controller, graphics settings, device data persistence and SaveManagerSO. Device
 * data and graphics settings save to save.json under PersistentData, keyed with a LinuxPlayer
 * suffix, load back from it, and save remotely through PlayFabServiceSO once logged in. The FPS
 * channel carries measured rates from FPSController to the device data and the on-screen text, and
 * SaveManagerSO saves and loads the registered saveables when its void channels are raised.
 */
using System.Collections.Generic;
using System.IO;
using GarviTec.Core.Events;
using GarviTec.Core.GameData;
using GarviTec.Core.SaveSystem;
using GarviTec.Core.Utility;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace GarviTec.Core.Tests
{
    public class FpsTests : PlayerTest
    {
        private readonly FPSEventChannelSO channel;
        private readonly DeviceDataSO device;
        private readonly List<int> published = new List<int>();

        public FpsTests()
        {
            channel = Host.Asset<FPSEventChannelSO>();
            // The device data takes its rates from the same channel the test subscribes to.
            device = Host.Asset<DeviceDataSO>(new { fpsEventChannel = channel, graphicsSettings = Host.Asset<GraphicsSettingsSO>() });
            channel.OnFPSUpdated += published.Add;
        }

        [Fact]
        public void PublishesAndShowsTheMeasuredRateAndTheDeviceKeepsItsFigures()
        {
            GameObject display = Inactive("FPS", typeof(CanvasGroup));
            var text = Host.Add<TextMeshProUGUI>(display);
            var group = display.GetComponent<CanvasGroup>();
            // The controller shares the display object with its text and group; 40 is the
            // threshold below which the text turns red.
            Host.Add<FPSController>(display, new { deviceDataSO = device, fpsEventChannel = channel, _fpsTextTMP = text, fpsCanvasGroup = group, lowFPSThreshold = 40 });
            display.SetActive(true);

            // Frames of 1/50 s measure 50 FPS, and the first rate is published within the 2 s
            // window.
            Host.RunUntil(() => published.Count == 1, 2f, 1f / 50);
            Assert.Equal("FPS: 50", text.text);
            // Frames of 1/25 s then give 25, under the threshold of 40, so the text turns red.
            Host.RunUntil(() => published.Count == 2, 2f, 1f / 25);
            Assert.Equal("FPS: 25", text.text);
            Assert.Equal(Color.red, text.color);
            // The device data tracks the current rate, the lowest and highest published rates and
            // an average from the same channel.
            Assert.Equal((25, 25, 50, 37), (device.currentFPS, device.lowestFPS, device.highestFPS, device.averageFPS));
            Assert.Equal(60, Application.targetFrameRate);

            Assert.Equal(1f, group.alpha);
            // Hiding the FPS display sets the group's alpha from 1 to 0.
            channel.OnDisplayFPSChanged(false);
            Assert.Equal(0f, group.alpha);
        }

        [Fact]
        public void TurnsTheLegacyTextRedBelowTheThresholdAndWhiteAgainAbove()
        {
            var text = Host.Add<UnityEngine.UI.Text>(Inactive("FPS"));
            Host.Add<FPSController>(text.gameObject, new { deviceDataSO = device, fpsEventChannel = channel, _fpsText = text, lowFPSThreshold = 30 });
            text.gameObject.SetActive(true);

            // 29 is below the threshold of 30 and turns the text red, while 30 itself counts as
            // not low and turns it white again.
            channel.UpdateFPS(29);
            Assert.Equal(Color.red, text.color);
            channel.UpdateFPS(30);
            Assert.Equal(Color.white, text.color);
        }
    }

    public class GraphicsTests : PlayerTest
    {
        [Fact]
        public void ListsTheScreensResolutionsAndAppliesTheSavedChoice()
        {
            // 1366x768 is 16:9, so the 16:9 list is offered and its index 2 matches the current
            // screen size.
            Screen.currentResolution = new Resolution { width = 1366, height = 768 };
            QualitySettings.names = new[] { "Low", "Medium", "High" };
            var graphics = Host.Asset<GraphicsSettingsSO>();
            Assert.Equal(graphics.Resolutions_16_9, graphics.AvailableResolutions);
            Assert.Equal(2, graphics.ResolutionIndex);
            Assert.Equal(QualitySettings.names, graphics.AvailableQualityLevels);

            // Index 4 of that list is 1920x1080, applied fullscreen together with quality level 1.
            graphics.ResolutionIndex = 4;
            graphics.QualityLevel = 1;
            graphics.SaveAndApply();
            Assert.Equal((1920, 1080, true), (Screen.width, Screen.height, Screen.fullScreen));
            Assert.Equal(1, QualitySettings.GetQualityLevel());

            // The screen is changed away first, so a new asset reading the saved choice must
            // restore 1920 through ApplySettings.
            Screen.SetResolution(800, 600, false);
            var nextSession = Host.Asset<GraphicsSettingsSO>();
            nextSession.ApplySettings();
            Assert.Equal((4, 1), (nextSession.ResolutionIndex, nextSession.QualityLevel));
            Assert.Equal(1920, Screen.width);

            // On a 4:3 screen the saved 1920x1080 is not listed: no resolution is chosen, and the
            // settings still save.
            Screen.currentResolution = new Resolution { width = 1024, height = 768 };
            var otherScreen = Host.Asset<GraphicsSettingsSO>();
            otherScreen.ApplySettings();
            Assert.Equal(-1, otherScreen.ResolutionIndex);
            otherScreen.SaveLocal();
            Assert.Equal(1, (int)JObject.Parse(File.ReadAllText(Path.Combine(PersistentData, "save.json")))["GraphicsSettings_LinuxPlayer"]["QualityLevel"]);
        }

        [Theory]
        [InlineData(1366, 768, "16:9")]
        [InlineData(1024, 768, "4:3")]
        [InlineData(2400, 1080, "20:9")]
        [InlineData(3440, 1440, "21:9")]
        [InlineData(1280, 1024, "5:4")]
        public void NamesTheAspectRatiosThatResolutionListsAreKeptFor(int width, int height, string label)
        {
            // 2400x1080 reduces exactly to 20:9, while 3440x1440 is about 2.39 and still labelled
            // 21:9 (about 2.33).
            Assert.Equal(label, GameBuildData.GetAspectRatio(width, height));
        }

        [Fact]
        public void AddsAScreenSizeMissingFromTheListInOrder()
        {
            // For this screen the default list of 10 sizes is offered, and 1440x900 is missing
            // from it.
            Screen.currentResolution = new Resolution { width = 1440, height = 900 };
            var graphics = Host.Asset<GraphicsSettingsSO>();

            // 1440x900 is inserted between 1366x768 and 1600x900 in width order, giving 11 entries
            // with the current size at index 5.
            Assert.Equal(new[] { "800x600", "1024x768", "1280x720", "1280x1024", "1366x768", "1440x900", "1600x900", "1680x1050", "1920x1080", "1920x1200", "2048x1152" }, graphics.AvailableResolutions);
            Assert.Equal(5, graphics.ResolutionIndex);
            // The inserted size goes only into AvailableResolutions; the default list keeps its 10
            // entries.
            Assert.Equal(10, graphics.Resolutions_Default.Length);
        }
    }

    public class SettingsPersistenceTests : PlayerTest
    {
        private DeviceDataSO Device(PlayFabServiceSO playFab = null)
        {
            return Host.Asset<DeviceDataSO>(new { fpsEventChannel = Host.Asset<FPSEventChannelSO>(), graphicsSettings = Host.Asset<GraphicsSettingsSO>(), _playFabService = playFab });
        }

        [Fact]
        public void CreatesItsEntryThenSavesAndRestoresItLocallyAndSavesItRemotely()
        {
            var playFab = Host.Asset<PlayFabServiceSO>();
            DeviceDataSO device = Device(playFab);
            // CreateConfig writes the device's entry, so HasConfig becomes true.
            device.CreateConfig();
            Assert.True(device.HasConfig());

            device.highestFPS = 120;
            device.SaveLocal();
            // Clearing the value first shows that LoadLocal really restores 120 from the file.
            device.highestFPS = 0;
            device.LoadLocal();
            Assert.Equal(120, device.highestFPS);

            playFab.Login();
            Host.RunUntil(() => playFab.IsLoggedIn, 1f);
            device.SaveRemote();
            Assert.True(Host.RunUntil(() => playFab.UserDataCache.ContainsKey("DeviceData_LinuxPlayer"), 1f));
            // The remote value is the entry serialized as JSON with a space after each colon.
            Assert.Contains("\"HighestFPS\": 120", playFab.UserDataCache["DeviceData_LinuxPlayer"]);
        }

        [Fact]
        public void HasNoConfigWithoutTheFileOrWithoutItsKey()
        {
            DeviceDataSO device = Device();
            Assert.False(device.HasConfig());

            // Saving the graphics settings creates save.json with only the graphics key, which is
            // not enough for the device's HasConfig.
            device.graphicsSettings.SaveLocal();
            Assert.True(device.graphicsSettings.HasConfig());
            Assert.False(device.HasConfig());
        }

        [Fact]
        public void SkipsTheRemoteSaveWhenNotLoggedIn()
        {
            var playFab = Host.Asset<PlayFabServiceSO>();
            // The service was never logged in, so SaveRemote logs a warning and nothing is
            // uploaded even after 0.5 s.
            Device(playFab).SaveRemote();

            Host.RunUntil(() => false, 0.5f);
            Assert.Empty(playFab.UserDataCache);
            Assert.True(Logged(LogType.Warning, "Remote save skipped"));
        }
    }

    public class SaveManagerTests : PlayerTest
    {
        private readonly VoidEventChannelSO saveChannel;
        private readonly VoidEventChannelSO loadChannel;
        private readonly SaveManagerSO manager;
        private readonly DeviceDataSO device;

        public SaveManagerTests()
        {
            saveChannel = Host.Asset<VoidEventChannelSO>();
            loadChannel = Host.Asset<VoidEventChannelSO>();
            manager = Host.Asset<SaveManagerSO>(new { _saveEventChannel = saveChannel, _loadEventChannel = loadChannel });
            device = Host.Asset<DeviceDataSO>(new { fpsEventChannel = Host.Asset<FPSEventChannelSO>(), graphicsSettings = Host.Asset<GraphicsSettingsSO>() });
            // The device data and its graphics settings are both registered, so one save event
            // writes both entries.
            manager.RegisterSaveable(device);
            manager.RegisterSaveable(device.graphicsSettings);
        }

        [Fact]
        public void SavesEveryRegisteredSaveableAndLoadsThemBack()
        {
            device.highestFPS = 90;
            device.graphicsSettings.QualityLevel = 2;
            // Raising the save channel saves each registered saveable to save.json.
            saveChannel.RaiseEvent(default);

            Assert.True(manager.HasSavedData());
            JObject saved = JObject.Parse(File.ReadAllText(Path.Combine(PersistentData, "save.json")));
            Assert.Equal(90, (int)saved["DeviceData_LinuxPlayer"]["HighestFPS"]);

            device.highestFPS = 0;
            device.graphicsSettings.QualityLevel = 0;
            // Raising the load channel restores both values from the file.
            loadChannel.RaiseEvent(default);
            Assert.Equal(90, device.highestFPS);
            Assert.Equal(2, device.graphicsSettings.QualityLevel);
        }

        [Fact]
        public void LoadingWithoutASaveFileChangesNothing()
        {
            device.highestFPS = 5;
            // With no save file, loading only warns and the value stays 5.
            loadChannel.RaiseEvent(default);

            Assert.False(manager.HasSavedData());
            Assert.Equal(5, device.highestFPS);
            Assert.True(Logged(LogType.Warning, "No save file found"));
        }
    }
}
