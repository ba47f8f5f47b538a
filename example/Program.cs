// The start: does the engine's part for the startup scene, as its scene file and the player would.
// It serves the example's releases on loopback, sets the player settings, creates the scene's
// assets and objects with their serialized fields, then runs frames in real time until the startup
// sequence requests the menu.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using GarviTec.Core.Events;
using GarviTec.Core.GameData;
using GarviTec.Core.GameData.Addressables;
using GarviTec.Core.Network;
using GarviTec.Core.SceneManagement;
using GarviTec.Core.Utility.Management;
using GitHub;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// SHA-256 of the token that the release server accepts, the one that GitHubConfig holds.
        /// </summary>
        private const string TokenSha256 = "c7b2e4b0a6d7b092247852494ec53eb1c9866115080da5a3a9c24b6b19b6bdcd";
        /// <summary>
        /// The Addressables key of the managers scene, given to PersistentManagersSO as its scene
        /// reference.
        /// </summary>
        private const string ManagersSceneKey = "6d1f0e7a2c4b4e0f9a3b5c7d8e9f0a1b";
        /// <summary>
        /// Both the loader's _menuLoadChannel and the listener registered before the frame loop
        /// load this key; the menu request is only seen if both resolve to the same
        /// LoadEventChannelSO.
        /// </summary>
        private const string MenuChannelKey = "0b9c8d7e6f5a4b3c2d1e0f9a8b7c6d5e";
        /// <summary>
        /// Cap on real time for the frame loop; if no menu is requested by then, Main still prints
        /// the report and returns 1.
        /// </summary>
        private const double TimeLimitSeconds = 30;

        public static int Main()
        {
            // The folder of the executable, which holds the releases folder and TitleData.json.
            string data = AppContext.BaseDirectory;
            // A new temporary folder for each run, so files saved by an earlier run are not found.
            string persistentData = Directory.CreateTempSubdirectory("core-example-").FullName;
            // The using declaration closes the listener when Main returns; requests are answered
            // only when they carry the token whose hash is TokenSha256.
            using var server = new ReleaseServer(Path.Combine(data, "releases"), TokenSha256);
            // Set before any object is created, so every web request made during the frames sees
            // the GitHub API origin mapped onto the local server.
            Environment.SetEnvironmentVariable("UNITY_WEB_ORIGINS", "https://api.github.com=" + server.Origin);
            // Read by the PlayFab stub's GetTitleData after a login; if the file is missing, the
            // title data is empty.
            Environment.SetEnvironmentVariable("PLAYFAB_TITLE_DATA", Path.Combine(data, "TitleData.json"));

            // Player settings.
            Application.platform = RuntimePlatform.LinuxPlayer;
            Application.version = "1.0.0";
            // FileManager combines its file names with this path, so saves land in the temporary
            // folder.
            Application.persistentDataPath = persistentData;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            // If GetAspectRatio is given this size, 1366/768 ≈ 1.779 is within 0.07 of 16/9 ≈
            // 1.778, so it gives "16:9".
            Screen.currentResolution = new Resolution { width = 1366, height = 768 };
            QualitySettings.names = new[] { "Low", "Medium", "High" };
            // The table name and keys must match the LocalizedStrings given to the download
            // controller.
            LocalizationSettings.StringTables["Startup"] = new Dictionary<string, string>
            {
                ["Downloading"] = "Downloading game content...",
                ["NoInternet"] = "No internet connection.",
                ["UpToDate"] = "The game is up to date."
            };

            // The startup scene's assets.
            var connectionChannel = Host.Asset<InternetConnectionChannelSO>();
            var downloadChannel = Host.Asset<AddressablesDownloadEventChannelSO>();
            var fpsChannel = Host.Asset<FPSEventChannelSO>();
            var gameConfig = Host.Asset<GameConfigSO>();
            var playFab = Host.Asset<PlayFabServiceSO>();
            // The single playFab asset is passed to every asset and component that needs it, so
            // they share one service and one login.
            var graphics = Host.Asset<GraphicsSettingsSO>(new { _playFabService = playFab });
            var device = Host.Asset<DeviceDataSO>(new { fpsEventChannel = fpsChannel, graphicsSettings = graphics, _playFabService = playFab });
            var managersScene = Host.Asset<PersistentManagersSO>(new { sceneReference = new AssetReference(ManagersSceneKey) });
            var menu = Host.Asset<MenuSO>();
            // If the loader requests this asset, the report prints MainMenu.
            menu.name = "MainMenu";

            // The startup scene's objects.
            Host.Add<InternetConnectionManager>(new GameObject("Internet Connection"), new { connectionChannelSO = connectionChannel, playFabServiceSO = playFab });
            Host.Add<GameManager>(new GameObject("Game Manager"), new { _connectionChannelSO = connectionChannel, _playFabServiceSO = playFab, GameConfig = gameConfig, DeviceData = device });
            var fpsText = Host.Add<TextMeshProUGUI>(new GameObject("FPS"));
            Host.Add<FPSController>(fpsText.gameObject, new { deviceDataSO = device, fpsEventChannel = fpsChannel, _fpsTextTMP = fpsText });
            Host.Add<GitHubWebRequestOverride>(new GameObject("GitHub Web Request Override"), new { _enableLogging = true, _assetDownloadChannelSO = downloadChannel, internetConnectionChannelSO = connectionChannel });
            Host.Add<AddressableDownloadManager>(new GameObject("Addressable Download Manager"), new { _assetDownloadChannelSO = downloadChannel, internetConnectionChannelSO = connectionChannel, GameConfig = gameConfig, labels = new[] { "Core" } });

            // Starts hidden; the download controller gets it as _downloadGameObject.
            var progressPanel = new GameObject("Download Progress");
            progressPanel.SetActive(false);
            var statusText = Host.Add<TextMeshProUGUI>(new GameObject("Download Status"));
            var progressText = Host.Add<TextMeshProUGUI>(new GameObject("Download Progress Text"));
            var statusTranslation = Host.Add<LocalizeStringEvent>(statusText.gameObject);
            // LocalizeStringEvent only raises OnUpdateString, so this listener is what puts the
            // translated status into statusText, which the report prints.
            statusTranslation.OnUpdateString.AddListener(text => statusText.text = text);
            Host.Add<AddressablesDownloadController>(new GameObject("Download Screen"), new
            {
                _channel = downloadChannel,
                _connectionChannel = connectionChannel,
                _downloadGameObject = progressPanel,
                _downloadStatusText = statusText,
                _downloadProgressText = progressText,
                _text_translations_events = statusTranslation,
                _Downloading_Game_Translation = new LocalizedString("Startup", "Downloading"),
                _No_Internet_Translation = new LocalizedString("Startup", "NoInternet"),
                _Game_UpToDate_Translation = new LocalizedString("Startup", "UpToDate")
            });

            // Kept inactive so that the loader does not run Awake or OnEnable before the callback
            // listeners are registered.
            var loaderObject = new GameObject("Initialization Loader");
            loaderObject.SetActive(false);
            var loader = Host.Add<InitializationLoader>(loaderObject, new
            {
                _managersScene = managersScene,
                _menuToLoad = menu,
                _menuLoadChannel = new AssetReference(MenuChannelKey),
                _downloadChannel = downloadChannel,
                _waitForLogo = 1f,
                _waitForCallback = 0.5f
            });
            foreach (string callback in loader.Callbacks)
            {
                // The foreach variable is a new one on each pass, so each listener prints its own
                // callback name.
                loader.RegisterListener(callback, _ => Console.WriteLine($"== Startup callback: {callback}"));
            }
            // Activating the object now starts the loader, with every listener in place.
            loaderObject.SetActive(true);

            // The menu's loader, in the managers scene, listens on the same channel asset.
            GameSceneSO requestedMenu = null;
            // Result waits for the load to finish; the loading screen and fade flags are ignored,
            // and a non-null scene ends the frame loop.
            new AssetReference(MenuChannelKey).LoadAssetAsync<LoadEventChannelSO>().Result.OnLoadingRequested += (scene, showLoadingScreen, fadeScreen) => requestedMenu = scene;

            var clock = Stopwatch.StartNew();
            double lastFrame = 0;
            while (requestedMenu == null && clock.Elapsed.TotalSeconds < TimeLimitSeconds)
            {
                // Sleeps one frame at the target rate, or at 60 when none is set (0 or below),
                // e.g. 1/60 s ≈ 16.7 ms.
                Thread.Sleep(TimeSpan.FromSeconds(1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60)));
                double now = clock.Elapsed.TotalSeconds;
                // The delta is measured real time, sleep and frame work included; the first
                // frame's delta also covers the time since the stopwatch started.
                Host.Frame((float)(now - lastFrame));
                lastFrame = now;
            }

            Console.WriteLine();
            Console.WriteLine($"Download status:   {statusText.text}");
            // Line breaks are removed so the progress text fits on one line.
            Console.WriteLine($"Download progress: {progressText.text.Replace("\n", "")}");
            Console.WriteLine($"FPS text:          {fpsText.text}");
            Console.WriteLine($"Device FPS:        current {device.currentFPS}, lowest {device.lowestFPS}, highest {device.highestFPS}, average {device.averageFPS}");
            Console.WriteLine(requestedMenu != null ? $"Menu requested:    {requestedMenu.name}" : $"No menu requested within {TimeLimitSeconds} s.");
            // Deletes the temporary folder and everything saved in it.
            Directory.Delete(persistentData, true);
            return requestedMenu != null ? 0 : 1;
        }
    }
}
