/*
 * Tests for the download screen, the initialization loader and addressable asset handling, each
 * run on a fresh player from the base classes. DownloadScreen wires a download controller and an
 * event listener to shared channel assets, and the tests raise events on those channels and then
 * read the texts and callback lists it keeps. StartupTests and AddressableAssetTests derive from
 * ContentTest, so their releases come from the loopback server. Components are added to inactive
 * objects and activated last, so their fields are set before they start.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarviTec.Core.Events;
using GarviTec.Core.GameData.Addressables;
using GarviTec.Core.SceneManagement;
using GarviTec.Core.Utility.Management;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using Xunit;

namespace GarviTec.Core.Tests
{
    /// <summary>
    /// The download screen as a scene holds it: the controller with its status and progress texts
    /// (the status localized), and a listener passing the channel's progress text and failures on.
    /// </summary>
    public sealed class DownloadScreen
    {
        public readonly GameObject ProgressPanel = new GameObject("Progress Panel");
        public readonly TextMeshProUGUI Status = Host.Add<TextMeshProUGUI>(new GameObject("Status"));
        public readonly TextMeshProUGUI Progress = Host.Add<TextMeshProUGUI>(new GameObject("Progress"));
        public readonly AddressablesDownloadController Controller;
        public readonly List<string> Callbacks = new List<string>();
        public readonly List<string> ListenerTexts = new List<string>();

        public DownloadScreen(InternetConnectionChannelSO connection, AddressablesDownloadEventChannelSO download)
        {
            // Starts hidden so a test can see DownloadStarted bring the panel up.
            ProgressPanel.SetActive(false);
            var translation = Host.Add<LocalizeStringEvent>(Status.gameObject);
            // The localized status reaches the text only through this listener, which copies each
            // string the translation event produces into Status.text.
            translation.OnUpdateString.AddListener(text => Status.text = text);
            // The "UI" table keys match the LocalizedStrings given to the controller below, and
            // its values are the exact strings the tests compare against.
            LocalizationSettings.StringTables["UI"] = new Dictionary<string, string> { ["Downloading"] = "Downloading...", ["NoInternet"] = "Offline", ["UpToDate"] = "Up to date" };

            // The screen stays inactive while both components are added, so their fields are in
            // place before they subscribe to the channels.
            var screen = new GameObject("Download Screen");
            screen.SetActive(false);
            // The anonymous object's members carry the controller's field names, giving it the
            // channels, the panel, both texts and the three status translations.
            Controller = Host.Add<AddressablesDownloadController>(screen, new
            {
                _channel = download,
                _connectionChannel = connection,
                _downloadGameObject = ProgressPanel,
                _downloadStatusText = Status,
                _downloadProgressText = Progress,
                _text_translations_events = translation,
                _Downloading_Game_Translation = new LocalizedString("UI", "Downloading"),
                _No_Internet_Translation = new LocalizedString("UI", "NoInternet"),
                _Game_UpToDate_Translation = new LocalizedString("UI", "UpToDate")
            });
            // Each callback records its name, so a test can assert which callbacks fired and in
            // what order.
            Controller.RegisterListener("OnDownloadFinished", _ => Callbacks.Add("finished"));
            Controller.RegisterListener("OnVersionMismatch", _ => Callbacks.Add("mismatch"));
            var progressText = new UnityEvent<string>();
            progressText.AddListener(ListenerTexts.Add);
            var failure = new UnityEvent<string>();
            failure.AddListener(error => ListenerTexts.Add("failed: " + error));
            // The listener shares the download channel with the controller, so a single raised
            // event reaches both.
            Host.Add<AddressableDownloadEventListener>(screen, new { _channel = download, OnProgressUpdatedText = progressText, OnDownloadFailed = failure });
            screen.SetActive(true);
        }
    }

    public class DownloadScreenTests : PlayerTest
    {
        private readonly InternetConnectionChannelSO connection;
        private readonly AddressablesDownloadEventChannelSO download;
        private readonly DownloadScreen screen;

        public DownloadScreenTests()
        {
            // New channel assets for each test; the screen subscribes to exactly these.
            connection = Host.Asset<InternetConnectionChannelSO>();
            download = Host.Asset<AddressablesDownloadEventChannelSO>();
            screen = new DownloadScreen(connection, download);
        }

        [Fact]
        public void ShowsTheDownloadAndCallsBackWhenItFinishes()
        {
            // 2 * 1048576 bytes is 2 MB.
            download.RaiseDownloadStarted(2 * 1048576);
            Assert.True(screen.ProgressPanel.activeSelf);
            Assert.Equal("Downloading...", screen.Status.text);

            download.RaiseProgressUpdated(0.5f);
            // Half of 2,097,152 bytes is 1,048,576, shown as 1.00 MB of 2.00 MB with one decimal
            // of percent. The listener gets its own text, "50%", with no decimals.
            Assert.Equal("<size=90%>1.00 MB/2.00 MB \n <size=100%>50.0%", screen.Progress.text);
            Assert.Equal(new[] { "50%" }, screen.ListenerTexts);

            download.RaiseDownloadComplete();
            Assert.Equal("Up to date", screen.Status.text);
            Assert.Equal(new[] { "finished" }, screen.Callbacks);
        }

        [Fact]
        public void ClearsItsTextsAndCallsBackOnAVersionMismatch()
        {
            // 1536 bytes is 1.50 KB.
            download.RaiseDownloadStarted(1536);
            download.RaiseProgressUpdated(0.5f);
            // Half of 1536 is 768 bytes, which is under 1 KB and so is shown in B.
            Assert.StartsWith("<size=90%>768.00 B/1.50 KB", screen.Progress.text);

            download.RaiseGameOutDated();
            // A version mismatch clears the status and the progress text.
            Assert.Equal(("", ""), (screen.Status.text, screen.Progress.text));
            Assert.Equal(new[] { "mismatch" }, screen.Callbacks);
        }

        [Fact]
        public void PassesFailuresOnAndShowsALostConnection()
        {
            download.RaiseDownloadFailed("Unable to load asset bundle");
            // The "failed: " prefix comes from the test's own UnityEvent listener.
            Assert.Equal(new[] { "failed: Unable to load asset bundle" }, screen.ListenerTexts);

            // A lost connection switches the status to the NoInternet string, "Offline".
            connection.NotifyConnectionStatus(false);
            Assert.Equal("Offline", screen.Status.text);
        }

        [Fact]
        public void ARemovedCallbackIsNoLongerCalled()
        {
            // The same delegate instance is kept, because RemoveListener has to be given the one
            // that was registered.
            UnityAction<CallbackHandler.CallbackEventData> call = _ => screen.Callbacks.Add("removed");
            screen.Controller.RegisterListener("OnDownloadFinished", call);
            screen.Controller.RemoveListener("OnDownloadFinished", call);
            download.RaiseDownloadComplete();

            Assert.Equal(new[] { "finished" }, screen.Callbacks);
            // After the removal, only the screen's own OnDownloadFinished entry is left in
            // delegates.
            Assert.Single(screen.Controller.delegates, entry => entry.eventID == "OnDownloadFinished");
        }
    }

    public class StartupTests : ContentTest
    {
        private readonly AddressablesDownloadEventChannelSO download;
        private readonly InitializationLoader loader;
        private readonly List<string> calls = new List<string>();

        public StartupTests()
        {
            download = Host.Asset<AddressablesDownloadEventChannelSO>();
            // The managers scene is given by an asset reference. The menu's name is what the test
            // later checks on the requested scene.
            var managersScene = Host.Asset<PersistentManagersSO>(new { sceneReference = new AssetReference("managers") });
            var menu = Host.Asset<MenuSO>();
            menu.name = "MainMenu";
            GameObject loaderObject = Inactive("Initialization Loader");
            loader = Host.Add<InitializationLoader>(loaderObject, new { _managersScene = managersScene, _menuToLoad = menu, _menuLoadChannel = new AssetReference("load-menu"), _downloadChannel = download, _waitForLogo = 1f, _waitForCallback = 0.5f });
            // Registers one listener for each callback name the loader exposes, recording that
            // name, so calls holds the order they fired in.
            foreach (string callback in loader.Callbacks)
            {
                loader.RegisterListener(callback, _ => calls.Add(callback));
            }
            // The loader is activated only after every callback is registered, so none can fire
            // unrecorded.
            loaderObject.SetActive(true);
        }

        [Fact]
        public void CallsBackInOrderThenLoadsTheManagersSceneAndRequestsTheMenu()
        {
            // The download left the scenes' bundle in the cache.
            Directory.CreateDirectory(Path.Combine(PersistentData, "UnityCache"));
            // The file is empty; IsCached and this path look only at whether it exists.
            File.WriteAllText(Path.Combine(PersistentData, "UnityCache", "core_scenes_all.bundle"), "");
            GameSceneSO requested = null;
            float requestedAt = 0f;
            // Loads the same "load-menu" address the loader was given and subscribes to it,
            // capturing the requested scene and the time of the request.
            new AssetReference("load-menu").LoadAssetAsync<LoadEventChannelSO>().Result.OnLoadingRequested += (scene, showLoadingScreen, fadeScreen) =>
            {
                requested = scene;
                requestedAt = Time.time;
            };

            download.RaiseDownloadComplete();
            // Runs frames until the menu is requested, failing if that takes more than 5 seconds.
            Assert.True(Host.RunUntil(() => requested != null, 5f));
            Assert.Equal(new[] { "OnDownloadStart", "OnDownloadFinished", "OnLogoStart", "OnLogoFinished" }, calls);
            Assert.Equal("MainMenu", requested.name);
            // The request is expected between 2.9 and 3.3 seconds of Time.time, after the logo and
            // callback waits.
            Assert.InRange(requestedAt, 2.9f, 3.3f);
            Assert.True(SceneManager.GetSceneByName("PersistentManagers").isLoaded);
            // Unity's overloaded == makes a destroyed object compare equal to null, so this checks
            // that the loader is gone once it has done its work.
            Assert.True(loader == null);
        }

        [Fact]
        public void PlaysMusicAndFadesItOut()
        {
            loader.PlayMusic(new AudioClip());
            AudioSource music = Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None).Single();
            Assert.True(music.isPlaying);

            loader.FadeMusic(1f);
            // A condition that is never true makes RunUntil simply run for 0.5 s. Halfway through
            // a 1 s fade, the volume should lie strictly between its ends.
            Host.RunUntil(() => false, 0.5f);
            Assert.InRange(AudioListener.volume, 0.1f, 0.9f);
            Host.RunUntil(() => !music.isPlaying, 1f);
            Assert.False(music.isPlaying);
            // Once the music has stopped, the listener volume is back at 1.
            Assert.Equal(1f, AudioListener.volume);
        }
    }

    public class AddressableAssetTests : ContentTest
    {
        /// <summary>
        /// Records every clip handed to OnAssetLoaded, so the tests can see what loaded.
        /// </summary>
        public class ClipHandlerSO : AssetHandlerBaseSO<AudioClip>
        {
            public readonly List<AudioClip> Loaded = new List<AudioClip>();

            protected override void OnAssetLoaded(AudioClip asset)
            {
                Loaded.Add(asset);
            }
        }

        [Fact]
        public void PlaysAClipDownloadedThroughTheOverrideAndReleasesItWhenDestroyed()
        {
            var connection = Host.Asset<InternetConnectionChannelSO>();
            var download = Host.Asset<AddressablesDownloadEventChannelSO>();
            // The connection is reported as up before the override is created.
            connection.NotifyConnectionStatus(true);
            Host.Add<GitHubWebRequestOverride>(new GameObject("Override"), new { _assetDownloadChannelSO = download, internetConnectionChannelSO = connection });
            // Waits up to 1 s for the override to finish its setup before any asset loads.
            Host.RunUntil(download.IsWebRequestOverrideComplete, 1f);

            var player = Host.Add<AddressableTestDownload>(new GameObject("Player"), new { audioClipReference = new AssetReference("theme") });
            Host.Frame(0.1f);
            var source = player.GetComponent<AudioSource>();
            Assert.True(source.isPlaying);
            Assert.Equal("Theme", source.clip.name);
            Assert.True(Logged(LogType.Log, "Remote Load Path"));

            AudioClip clip = source.clip;
            Object.Destroy(player.gameObject);
            // Destroying the player releases its clip, which then compares equal to null.
            Assert.True(clip == null);
        }

        [Fact]
        public void LoadsItsReferencesWithProgressThenUnloadsThem()
        {
            var click = new AssetReferenceT<AudioClip>("click");
            var missing = new AssetReferenceT<AudioClip>("missing");
            // Two references: "click" loads and "missing" does not.
            var handler = Host.Asset<ClipHandlerSO>(new { assetReferences = new[] { click, missing } });
            var progress = new List<float>();
            handler.OnProgressUpdated += progress.Add;
            bool complete = false;

            handler.LoadAssets(() => complete = true);
            // Progress is reported once per reference, 1 of 2 giving 0.5 and 2 of 2 giving 1. The
            // failed load still counts, and completion still happens.
            Assert.Equal(new[] { 0.5f, 1f }, progress);
            Assert.True(complete);
            Assert.Equal("Click", handler.Loaded.Single().name);
            Assert.True(handler.IsAssetLoaded(click));
            Assert.False(handler.IsAssetLoaded(missing));
            Assert.True(Logged(LogType.Error, "Failed to load asset: missing"));

            handler.UnloadAssets();
            Assert.False(handler.IsAssetLoaded(click));
            // Loaded still holds the clip object, which compares equal to null after the unload.
            Assert.True(handler.Loaded.Single() == null);
        }

        [Fact]
        public void CompletesAtOnceWithoutReferences()
        {
            // A handler with no references completes inside the LoadAssets call.
            var handler = Host.Asset<ClipHandlerSO>();
            bool complete = false;

            handler.LoadAssets(() => complete = true);
            Assert.True(complete);
        }
    }
}
