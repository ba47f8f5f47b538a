/*
 * Checks how InternetConnectionManager and PlayFabServiceSO report connectivity on
 * InternetConnectionChannelSO. Each test records every reported status in order, then changes
 * Application.internetReachability, the title data or the device identifier to steer the login and
 * the version check. A true status needs a network, a successful login and a LatestGameVersion
 * entry in the title data, and the manager keeps checking at an interval and reports again.
 * GameManagerTests share the same channel and service to check that settings are applied, saved
 * locally and then saved remotely once online.
 */
using System.Collections.Generic;
using System.IO;
using GarviTec.Core.Events;
using GarviTec.Core.GameData;
using GarviTec.Core.Network;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace GarviTec.Core.Tests
{
    public class ConnectionTests : PlayerTest
    {
        private readonly InternetConnectionChannelSO channel;
        private readonly PlayFabServiceSO playFab;
        private readonly List<bool> reported = new List<bool>();

        public ConnectionTests()
        {
            channel = Host.Asset<InternetConnectionChannelSO>();
            playFab = Host.Asset<PlayFabServiceSO>();
            // Every status is collected in the order raised, so tests can check both the values
            // and how many were reported.
            channel.OnConnectionStatusChanged += reported.Add;
        }

        private void StartConnectionManager()
        {
            Host.Add<InternetConnectionManager>(new GameObject("Connection"), new { connectionChannelSO = channel, playFabServiceSO = playFab });
        }

        [Fact]
        public void ReportsOnlineOnceLoggedInAndTheLatestVersionIsKnown()
        {
            StartConnectionManager();

            // The first report arrives within a second, and a single true shows that no false came
            // before it.
            Assert.True(Host.RunUntil(() => reported.Count > 0, 1f));
            Assert.Equal(new[] { true }, reported);
            Assert.True(playFab.IsLoggedIn);
            // By now the service has read LatestGameVersion into its title data, here equal to
            // Application.version.
            Assert.Equal(Application.version, playFab.GetTitleDataValue("LatestGameVersion"));
        }

        [Theory]
        [InlineData(NetworkReachability.NotReachable, "1.0")]
        [InlineData(NetworkReachability.ReachableViaLocalAreaNetwork, null)]
        public void ReportsOfflineWithoutANetworkOrWithoutTheLatestVersion(NetworkReachability reachability, string latestVersion)
        {
            Application.internetReachability = reachability;
            // A null version gives title data with no LatestGameVersion entry at all, rather than
            // an entry holding null.
            TitleData(latestVersion == null ? new object() : new { LatestGameVersion = latestVersion });
            StartConnectionManager();

            Host.RunUntil(() => reported.Count > 0, 1f);
            Assert.Equal(new[] { false }, reported);
        }

        [Fact]
        public void KeepsCheckingAfterLoginAndReportsTheNetworkLostAndBack()
        {
            StartConnectionManager();
            Host.RunUntil(() => reported.Count > 0, 1f);
            Application.internetReachability = NetworkReachability.NotReachable;

            // The lost network is reported within 6 s, which fits the 5 s check interval.
            Assert.True(Host.RunUntil(() => reported.Count > 1, 6f));
            Assert.Equal(new[] { true, false }, reported);

            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            // reported[^1] is the latest status, so this waits until the restored network is
            // reported as online.
            Assert.True(Host.RunUntil(() => reported[^1], 6f));
        }

        [Fact]
        public void StartsOfflineThenLogsInWhenTheNetworkComes()
        {
            Application.internetReachability = NetworkReachability.NotReachable;
            StartConnectionManager();
            Host.RunUntil(() => reported.Count > 0, 1f);

            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            // Login happens on a later check once the network returns, not only at start.
            Assert.True(Host.RunUntil(() => reported[^1], 6f));
            Assert.True(playFab.IsLoggedIn);
        }

        [Fact]
        public void ReportsOfflineAndTriesAgainEveryIntervalWhenTheLoginFails()
        {
            // An empty device identifier makes the login fail, which is logged as a Playfab login
            // error.
            SystemInfo.deviceUniqueIdentifier = "";
            StartConnectionManager();

            // At start, then after 5 s and 10 s.
            Host.RunUntil(() => false, 12f);
            // Three false reports fit in 12 s; a fourth attempt would only come at 15 s.
            Assert.Equal(3, reported.Count);
            Assert.All(reported, Assert.False);
            Assert.False(playFab.IsLoggedIn);
            Assert.True(Logged(LogType.Error, "Playfab login error"));
        }

        [Fact]
        public void DownloadAllPairsLogsInFirstAndKeepsTitleAndUserData()
        {
            // The first session logs in and stores Slot = 2 as user data; waiting on UserDataCache
            // makes sure the update has finished.
            playFab.Login(() => playFab.UpdateUserData(new Dictionary<string, string> { ["Slot"] = "2" }));
            Host.RunUntil(() => playFab.UserDataCache.Count > 0, 1f);

            // A fresh service asset acts as a later session that is not yet logged in.
            var nextSession = Host.Asset<PlayFabServiceSO>();
            Dictionary<string, string> titleData = null;
            // DownloadAllPairs logs in by itself, passes the title data to the callback and fills
            // UserDataCache with the user data stored earlier.
            nextSession.DownloadAllPairs(data => titleData = data);

            Assert.True(Host.RunUntil(() => titleData != null, 1f));
            Assert.True(nextSession.IsLoggedIn);
            Assert.Equal(Application.version, titleData["LatestGameVersion"]);
            Assert.Equal("2", nextSession.UserDataCache["Slot"]);
        }
    }

    public class GameManagerTests : PlayerTest
    {
        private readonly InternetConnectionChannelSO channel;
        private readonly PlayFabServiceSO playFab;
        private readonly GameConfigSO config;
        private readonly DeviceDataSO device;

        public GameManagerTests()
        {
            // The screen reports 1366x768, a 16:9 size, which the graphics settings pick up and
            // GameManager applies.
            Screen.currentResolution = new Resolution { width = 1366, height = 768 };
            channel = Host.Asset<InternetConnectionChannelSO>();
            playFab = Host.Asset<PlayFabServiceSO>();
            config = Host.Asset<GameConfigSO>();
            // Graphics settings and device data share one PlayFab service, so their remote saves
            // go through the same login.
            var graphics = Host.Asset<GraphicsSettingsSO>(new { _playFabService = playFab });
            device = Host.Asset<DeviceDataSO>(new { fpsEventChannel = Host.Asset<FPSEventChannelSO>(), graphicsSettings = graphics, _playFabService = playFab });
        }

        private GameManager StartGameManager()
        {
            return Host.Add<GameManager>(new GameObject("Game Manager"), new { _connectionChannelSO = channel, _playFabServiceSO = playFab, GameConfig = config, DeviceData = device });
        }

        [Fact]
        public void AppliesTheSettingsThenSavesThemRemotelyAndReadsTheLatestVersionWhenOnline()
        {
            TitleData(new { LatestGameVersion = "2.0" });
            StartGameManager();

            // Starting GameManager alone already writes both entries to save.json, keyed with the
            // LinuxPlayer suffix, and applies the resolution.
            JObject saved = JObject.Parse(File.ReadAllText(Path.Combine(PersistentData, "save.json")));
            Assert.Equal(SystemInfo.deviceName, (string)saved["DeviceData_LinuxPlayer"]["DeviceName"]);
            Assert.Equal("1366x768", (string)saved["GraphicsSettings_LinuxPlayer"]["Resolution"]);
            Assert.Equal(1366, Screen.width);

            Host.Add<InternetConnectionManager>(new GameObject("Connection"), new { connectionChannelSO = channel, playFabServiceSO = playFab });
            // Once the connection manager reports online, the two settings entries are saved
            // remotely.
            Assert.True(Host.RunUntil(() => playFab.UserDataCache.Count == 2, 1f));
            // The title's 2.0 differs from Application.version, so GameManager keeps it as the
            // available version and logs the mismatch.
            Assert.Equal("2.0", config.GameAvailableVersion);
            Assert.True(Logged(LogType.Log, "Version mismatch detected"));

            var nextSession = Host.Asset<PlayFabServiceSO>();
            nextSession.DownloadAllPairs(_ => { });
            Assert.True(Host.RunUntil(() => nextSession.UserDataCache.Count == 2, 1f));
            Assert.Contains("1366x768", nextSession.UserDataCache["GraphicsSettings_LinuxPlayer"]);
        }

        [Fact]
        public void ASecondGameManagerDestroysItself()
        {
            GameManager first = StartGameManager();
            // The second manager finds Instance already set and destroys itself; second == null
            // uses Unity's equality for destroyed objects, and the first stays as Instance.
            GameManager second = StartGameManager();

            Assert.Same(first, GameManager.Instance);
            Assert.True(second == null);
        }
    }
}
