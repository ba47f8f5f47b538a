/*
 * Tests how GitHubWebRequestOverride and AddressableDownloadManager fetch content over
 * AddressablesDownloadEventChannelSO. The override waits for an online status, downloads the
 * manifest of the release named after the platform and build version, and then installs
 * Addressables.WebRequestOverride, which rewrites placeholder bundle URLs listed in the manifest
 * to release-asset API URLs. The download manager waits for an online status and the installed
 * override, checks the game version, then downloads its labels and raises started, progress,
 * completed, failed or outdated events. Tests record these events in order and inspect the cache
 * folder under PersistentData.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarviTec.Core.Events;
using GarviTec.Core.GameData;
using GarviTec.Core.GameData.Addressables;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using Xunit;

namespace GarviTec.Core.Tests
{
    public class ManifestTests : ContentTest
    {
        private readonly InternetConnectionChannelSO connection;
        private readonly AddressablesDownloadEventChannelSO download;
        private readonly List<bool> overrideStates = new List<bool>();

        public ManifestTests()
        {
            connection = Host.Asset<InternetConnectionChannelSO>();
            download = Host.Asset<AddressablesDownloadEventChannelSO>();
            // Each reported override state is recorded, false while no override is installed.
            download.OnWebRequestOverrideChanged += overrideStates.Add;
        }

        private void StartOverride()
        {
            Host.Add<GitHubWebRequestOverride>(new GameObject("Override"), new { _assetDownloadChannelSO = download, internetConnectionChannelSO = connection });
        }

        [Fact]
        public void FetchesThePlatformManifestAndPointsBundleRequestsAtReleaseAssets()
        {
            // Being online before the override starts lets it fetch the manifest right away.
            connection.NotifyConnectionStatus(true);
            StartOverride();

            // IsWebRequestOverrideComplete itself is passed as the condition and polled each
            // frame.
            Assert.True(Host.RunUntil(download.IsWebRequestOverrideComplete, 1f));
            Assert.True(File.Exists(Path.Combine(PersistentData, "LinuxPlayer_manifest.json")));
            // The config supplies the owner and repository names that the rewritten URL must
            // contain.
            var config = new GitHubConfigManager(false);
            UnityWebRequest request = UnityWebRequest.Get(BundleUrl("core_assets_all.bundle"));
            // Calling the installed override rewrites request.url in place.
            Addressables.WebRequestOverride(request);
            Assert.Equal($"https://api.github.com/repos/{config.RepoOwner}/{config.RepoName}/releases/assets/7002", request.url);

            // The release server answers the bytes only to the token and the octet-stream Accept header.
            request.SendWebRequest();
            Assert.Equal("blank bundle: core assets\n", request.downloadHandler.text);
        }

        [Fact]
        public void WaitsForAConnectionBeforeFetchingTheManifest()
        {
            StartOverride();
            // Without a connection only the initial false is reported, even after a full second.
            Host.RunUntil(() => false, 1f);
            Assert.Equal(new[] { false }, overrideStates);

            connection.NotifyConnectionStatus(true);
            // Once online, the override installs within 6 s.
            Assert.True(Host.RunUntil(download.IsWebRequestOverrideComplete, 6f));
        }

        [Fact]
        public void InstallsNoOverrideWhenTheReleaseHasNoManifest()
        {
            // Version 9.9 names a release with no manifest, so the fetch fails and a second false
            // is reported.
            Application.version = "9.9";
            connection.NotifyConnectionStatus(true);
            StartOverride();

            Host.RunUntil(() => overrideStates.Count == 2, 1f);
            Assert.Equal(new[] { false, false }, overrideStates);
            // Nothing is installed, so Addressables has no request override.
            Assert.Null(Addressables.WebRequestOverride);
        }

        [Theory]
        [InlineData("https://cdn.example.com/core_assets_all.bundle")]
        [InlineData("https://github.com/:RepoOwner:/:RepoName:/releases/download/LinuxPlayer_1.0/extra_assets_all.bundle")]
        public void LeavesARequestWithoutPlaceholdersOrOutsideTheManifestAsItIs(string url)
        {
            // The override is installed first so the theory checks that it leaves these URLs
            // alone: the first has no placeholders, the second names a bundle missing from the
            // manifest.
            connection.NotifyConnectionStatus(true);
            StartOverride();
            Host.RunUntil(download.IsWebRequestOverrideComplete, 1f);

            UnityWebRequest request = UnityWebRequest.Get(url);
            Addressables.WebRequestOverride(request);
            Assert.Equal(url, request.url);
        }
    }

    public class DownloadTests : ContentTest
    {
        private readonly InternetConnectionChannelSO connection;
        private readonly AddressablesDownloadEventChannelSO download;
        private readonly GameConfigSO config;
        private readonly List<string> events = new List<string>();
        private readonly List<float> progress = new List<float>();

        public DownloadTests()
        {
            connection = Host.Asset<InternetConnectionChannelSO>();
            download = Host.Asset<AddressablesDownloadEventChannelSO>();
            // The available version matches the build, so downloads are not refused as outdated
            // unless a test changes it.
            config = Host.Asset<GameConfigSO>(new { GameAvailableVersion = Application.version });
            download.OnDownloadStarted += () => events.Add("started");
            download.OnProgressUpdated += progress.Add;
            download.OnDownloadCompleted += () => events.Add("completed");
            download.OnDownloadFailed += error => events.Add("failed: " + error);
            download.OnGameOutDated += () => events.Add("outdated");
        }

        private void StartOverride()
        {
            Host.Add<GitHubWebRequestOverride>(new GameObject("Override"), new { _assetDownloadChannelSO = download, internetConnectionChannelSO = connection });
        }

        private void StartDownloadManager(string label, bool forceDownload = false)
        {
            Host.Add<AddressableDownloadManager>(new GameObject("Download"), new { _assetDownloadChannelSO = download, internetConnectionChannelSO = connection, GameConfig = config, labels = new[] { label }, forceDownload });
        }

        /// <summary>
        /// Starts the override and the download manager, then reports online, as the connection
        /// manager does once logged in.
        /// </summary>
        private void Download(string label, bool forceDownload = false)
        {
            StartOverride();
            StartDownloadManager(label, forceDownload);
            // One frame lets both components start while still offline, so the online report is
            // what starts the download.
            Host.Frame(0.1f);
            connection.NotifyConnectionStatus(true);
            // Any event other than started ends the run: completed, failed or outdated.
            Host.RunUntil(() => events.Any(e => e != "started"), 10f);
        }

        private void Cache(string bundle, string content)
        {
            // Files written under UnityCache count as cached bundles for the download manager.
            Directory.CreateDirectory(Path.Combine(PersistentData, "UnityCache"));
            File.WriteAllText(Path.Combine(PersistentData, "UnityCache", bundle), content);
        }

        [Fact]
        public void DownloadsItsLabelsThroughTheOverrideWithRisingProgress()
        {
            Download("Core");

            Assert.Equal(new[] { "started", "completed" }, events);
            Assert.Equal(52f, download._totalSize);
            // Sorting must leave progress unchanged, so the values never fall; 0.5 appears along
            // the way and the last value is exactly 1.
            Assert.Equal(progress.OrderBy(p => p), progress);
            Assert.Contains(0.5f, progress);
            Assert.Equal(1f, progress.Last());
            Assert.True(IsCached("core_assets_all.bundle"));
            Assert.True(IsCached("core_scenes_all.bundle"));
        }

        [Fact]
        public void StartsOnceTheOverrideIsInstalledWhenAlreadyOnlineAtStart()
        {
            // Online arrives before either component starts, so the manager starts once the
            // override reports it is installed.
            connection.NotifyConnectionStatus(true);
            StartOverride();
            StartDownloadManager("Core");

            Host.RunUntil(() => events.Contains("completed"), 10f);
            Assert.Equal(new[] { "started", "completed" }, events);
        }

        [Fact]
        public void StartsWhenOnlineAgainWithTheOverrideInstalledBeforeStart()
        {
            connection.NotifyConnectionStatus(true);
            StartOverride();
            Host.RunUntil(download.IsWebRequestOverrideComplete, 1f);
            // The override is installed before the manager starts, so only the next online status
            // is needed to start the download.
            connection.NotifyConnectionStatus(false);
            StartDownloadManager("Core");
            Host.Frame(0.1f);

            connection.NotifyConnectionStatus(true);
            Assert.True(Host.RunUntil(() => events.Contains("completed"), 2f));
        }

        [Fact]
        public void ReportsTheGameOutdatedInsteadOfDownloading()
        {
            // 2.0 differs from Application.version, so the manager raises outdated and no started
            // event, and the cache stays empty.
            config.GameAvailableVersion = "2.0";
            Download("Core");

            Assert.Equal(new[] { "outdated" }, events);
            Assert.False(IsCached("core_assets_all.bundle"));
        }

        [Fact]
        public void ReportsTheFailureOfABundleThatTheManifestLacksOnTheChannelAndTheScreen()
        {
            // DownloadScreen listens on both channels and exposes its status and progress texts.
            var screen = new DownloadScreen(connection, download);
            Download("Extra");

            Assert.Equal("started", events[0]);
            // The Extra bundle is not in the manifest, so its URL keeps the :RepoOwner:
            // placeholder and the load fails with that URL in the message.
            Assert.StartsWith("failed: Unable to load asset bundle from : https://github.com/:RepoOwner:/", events[1]);
            Assert.StartsWith("Unable to load asset bundle", screen.Status.text);
            // On failure the progress text is cleared.
            Assert.Equal("", screen.Progress.text);
        }

        [Fact]
        public void CompletesWithoutDownloadingWhenEverythingIsCached()
        {
            Cache("core_assets_all.bundle", "cached");
            Cache("core_scenes_all.bundle", "cached");
            Download("Core");

            // With both Core bundles cached nothing is downloaded, so completed is raised without
            // started.
            Assert.Equal(new[] { "completed" }, events);
        }

        [Fact]
        public void ForceDownloadClearsTheCacheAndDownloadsAgain()
        {
            Cache("core_assets_all.bundle", "cached");
            Cache("core_scenes_all.bundle", "cached");
            Download("Core", forceDownload: true);

            Assert.Equal(new[] { "started", "completed" }, events);
            // The cached file now holds the downloaded bundle instead of "cached".
            Assert.Equal("blank bundle: core assets\n", File.ReadAllText(Path.Combine(PersistentData, "UnityCache", "core_assets_all.bundle")));
        }
    }
}
