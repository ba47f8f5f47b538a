/*
 * Drives the fade, pool, event listener, volume and Addressables utility components through the
 * PlayerTest host and checks what each leaves behind. Most components are built on an inactive
 * object, given their fields through Host.Add, and only then activated, so they first run with
 * their references already set. Time passes through Host.RunUntil, and a condition of () => false
 * simply runs the whole given span. Assertions read back scene state, CanvasGroup values, text,
 * files under PersistentData and log lines found by Logged.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using GarviTec.Core.Events;
using GarviTec.Core.Factory;
using GarviTec.Core.GameData.Addressables.Utility;
using GarviTec.Core.Pool;
using GarviTec.Core.Rendering;
using GarviTec.Core.SceneManagement;
using GarviTec.Core.Utility.Tweenables;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Xunit;

namespace GarviTec.Core.Tests
{
    /// <summary>
    /// Covers the loading-screen fade driven by a FadeChannelSO, GenericFade scaling, and the end
    /// points of tween easing.
    /// </summary>
    public class FadeTests : PlayerTest
    {
        [Fact]
        public void FadesTheLoadingScreenOnTheFadeChannelAndShowsProgress()
        {
            var channel = Host.Asset<FadeChannelSO>();
            var loading = new GameObject("Loading");
            loading.SetActive(false);
            var progress = Host.Add<TextMeshProUGUI>(new GameObject("Progress"));
            // The fade object starts inactive at alpha 0, so the controller is wired before it
            // first runs and begins from a hidden screen.
            GameObject fade = Inactive("Fade", typeof(RectTransform), typeof(CanvasGroup));
            var group = fade.GetComponent<CanvasGroup>();
            group.alpha = 0f;
            Host.Add<FadeController>(fade, new { _fadeChannelSO = channel, _logingObject = loading, _progressTextTMP = progress });
            fade.SetActive(true);

            // Raising true with 0.5 s fades the screen in, and the loading object is shown at
            // once, before any time passes.
            channel.OnEventRaised(true, 0.5f, Color.white);
            Assert.True(loading.activeSelf);
            // 0.6 s covers the 0.5 s fade with a margin, so alpha has reached its end value of 1
            // and the screen accepts input.
            Host.RunUntil(() => false, 0.6f);
            Assert.Equal(1f, group.alpha);
            Assert.True(group.interactable);

            // 0.456 is shown as a whole percentage, rounded to 46 rather than cut to 45.
            channel.OnProgressUpdated(0.456f);
            Assert.Equal("46%", progress.text);

            // A fade-in started during a fade-out keeps the screen and the loading object shown.
            channel.OnEventRaised(false, 0.5f, Color.white);
            // Only 0.2 s of the 0.5 s fade-out pass, so the fade-out is interrupted part way.
            Host.RunUntil(() => false, 0.2f);
            channel.OnEventRaised(true, 0.5f, Color.white);
            Host.RunUntil(() => false, 0.6f);
            Assert.True(fade.activeSelf);
            Assert.True(loading.activeSelf);
            Assert.Equal(1f, group.alpha);

            // Input is blocked as soon as a fade-out starts, before alpha drops; once it ends,
            // both the fade object and the loading object are deactivated.
            channel.OnEventRaised(false, 0.5f, Color.white);
            Assert.False(group.interactable);
            Host.RunUntil(() => false, 0.6f);
            Assert.Equal(0f, group.alpha);
            Assert.False(loading.activeSelf);
            Assert.False(fade.activeSelf);
        }

        [Fact]
        public void GenericFadeGrowsAHiddenPanelFromNothing()
        {
            // With m_KeepOriginalScale false and the panel hidden at alpha 0, enabling it sets its
            // scale to zero, and FadeIn grows it back to one within the 0.5 s duration.
            GameObject panel = Inactive("Panel", typeof(RectTransform), typeof(CanvasGroup));
            panel.GetComponent<CanvasGroup>().alpha = 0f;
            var fade = Host.Add<GenericFade>(panel, new { fadeDuration = 0.5f, m_KeepOriginalScale = false });
            panel.SetActive(true);
            Assert.Equal(Vector3.zero, panel.transform.localScale);

            fade.FadeIn();
            Host.RunUntil(() => false, 0.6f);
            Assert.Equal(Vector3.one, panel.transform.localScale);
            Assert.True(fade.IsVisible);
        }

        /// <summary>
        /// EaseInOutBack overshoots between its ends, so only percentages 0 and 1 are checked: they
        /// give the start 2 and the target 5, compared to four decimal places.
        /// </summary>
        [Theory]
        [InlineData(0f, 2f)]
        [InlineData(1f, 5f)]
        public void EasingStartsOnTheStartValueAndEndsOnTheTarget(float percentage, float expected)
        {
            // Starting at NaN makes the assertion fail if the changed callback never runs.
            float value = float.NaN;
            var tween = new FloatTween { easeType = EasingEquations.EaseType.EaseInOutBack, startValue = 2f, targetValue = 5f };
            tween.AddOnChangedCallback(v => value = v);

            tween.TweenValue(percentage);
            Assert.Equal(expected, value, 4);
        }
    }

    /// <summary>
    /// Uses a pool of legacy Text components whose factory makes a new object on each call.
    /// </summary>
    public class PoolTests : PlayerTest
    {
        public class TextFactorySO : FactorySO<Text>
        {
            public override Text Create()
            {
                return new GameObject("Text").AddComponent<Text>();
            }
        }

        public class TextPoolSO : ComponentPoolSO<Text>
        {
            public TextFactorySO factory;

            /// <summary>
            /// The pool reads its factory through this property, so the serialized factory field
            /// decides what Request creates once the pool is empty.
            /// </summary>
            public override IFactory<Text> Factory => factory;
        }

        private readonly TextPoolSO pool;

        public PoolTests()
        {
            // Naming the pool "Texts" lets the tests recognise its root object by that name.
            pool = Host.Asset<TextPoolSO>(new { factory = Host.Asset<TextFactorySO>() });
            pool.name = "Texts";
        }

        [Fact]
        public void ReusesReturnedComponentsKeptInactiveUnderItsRoot()
        {
            // A requested member comes out active and parented under the pool's root.
            Text first = pool.Request();
            Assert.True(first.gameObject.activeSelf);
            Assert.Equal("Texts", first.transform.parent.name);

            // Moving the member elsewhere before Return shows that Return puts it back under the
            // root as well as deactivating it.
            first.transform.SetParent(new GameObject("Screen").transform);
            pool.Return(first);
            Assert.False(first.gameObject.activeSelf);
            Assert.Equal("Texts", first.transform.parent.name);
            // The returned member is handed out again; the next request finds the pool empty and
            // gets a new object from the factory.
            Assert.Same(first, pool.Request());
            Assert.NotSame(first, pool.Request());
        }

        [Fact]
        public void ItsRootGoesUnderTheGivenParentAndIsDestroyedWithItsMembers()
        {
            Transform parent = new GameObject("UI").transform;
            pool.SetParent(parent);
            Text member = pool.Request();
            pool.Return(member);
            // The member's parent is the pool root, and the root's parent is the transform given
            // to SetParent.
            Assert.Same(parent, member.transform.parent.parent);

            // Destroying the pool asset takes its root and members with it; member == null relies
            // on Unity's overloaded equality for destroyed objects.
            Object.Destroy(pool);
            Assert.True(member == null);
        }
    }

    public class ListenerTests : PlayerTest
    {
        [Fact]
        public void PassesRaisedValuesOnAsNumberAndTextWhileEnabled()
        {
            var channel = Host.Asset<EventChannelSO<int>>();
            var received = new List<string>();
            var asNumber = new UnityEvent<int>();
            asNumber.AddListener(value => received.Add("number " + value));
            var asText = new UnityEvent<string>();
            asText.AddListener(value => received.Add("text " + value));
            // The listener forwards each int to OnEventRaised and its text form to
            // OnEventRaisedToString.
            var listener = Host.Add<IntEventListener>(new GameObject("Listener"), new { _channel = channel, OnEventRaised = asNumber, OnEventRaisedToString = asText });

            channel.RaiseEvent(7);
            // Once the listener is disabled, 8 reaches neither event, so only the two entries for
            // 7 are recorded.
            listener.enabled = false;
            channel.RaiseEvent(8);
            Assert.Equal(new[] { "number 7", "text 7" }, received);
        }
    }

    public class VolumeTests : PlayerTest
    {
        [Fact]
        public void SwapsTheVolumesProfile()
        {
            var gameObject = new GameObject("Post Processing");
            var volume = Host.Add<Volume>(gameObject);
            var manager = Host.Add<VolumeProfileManager>(gameObject, new { volume });
            var profile = Host.Asset<VolumeProfile>();

            manager.SetVolumeProfile(profile);
            Assert.Same(profile, volume.sharedProfile);
        }

        [Fact]
        public void RefusesAMissingVolumeOrProfile()
        {
            var volume = Host.Add<Volume>(new GameObject("Post Processing"));
            var profile = Host.Asset<VolumeProfile>();
            volume.sharedProfile = profile;

            // Both calls fail early, the first with a null profile and the second with a manager
            // that has no volume, so the original profile stays and one error is logged for each.
            Host.Add<VolumeProfileManager>(volume.gameObject, new { volume }).SetVolumeProfile(null);
            Host.Add<VolumeProfileManager>(new GameObject("No Volume")).SetVolumeProfile(Host.Asset<VolumeProfile>());
            Assert.Same(profile, volume.sharedProfile);
            Assert.True(Logged(LogType.Error, "Provided VolumeProfile is null."));
            Assert.True(Logged(LogType.Error, "Volume component is not assigned."));
        }
    }

    public class AddressablesUtilityTests : PlayerTest
    {
        [Fact]
        public void CleansADirectoryButKeepsIt()
        {
            // The parent of the created nested folder is the ServerData directory, which then
            // holds a file and a non-empty subfolder.
            string directory = Directory.CreateDirectory(Path.Combine(PersistentData, "ServerData", "nested")).Parent.FullName;
            File.WriteAllText(Path.Combine(directory, "catalog.json"), "{}");
            File.WriteAllText(Path.Combine(directory, "nested", "old.bundle"), "");

            AddressablesUtility.CleanDirectory(directory);
            Assert.True(Directory.Exists(directory));
            // The file and the subfolder with its content are both removed, while the directory
            // itself remains.
            Assert.Empty(Directory.EnumerateFileSystemEntries(directory));
        }

        [Fact]
        public async Task RunsAPythonScriptAndLogsWhatItPrints()
        {
            string script = Path.Combine(PersistentData, "upload script.py");
            // More on stderr than a pipe holds, written before stdout.
            File.WriteAllText(script, "import sys\nsys.stderr.write('no token given' * 10000)\nprint('uploading ' + sys.argv[1])\n");

            // Running on a worker thread lets the 30 s race end the test if the run hangs on the
            // script's output.
            Task run = Task.Run(() => AddressablesUtility.RunPythonScript(script, "LinuxPlayer_1.0"));
            Assert.Same(run, await Task.WhenAny(run, Task.Delay(30000)));
            // stdout and stderr are logged under different prefixes and log types, and the
            // argument reaches the script as sys.argv[1].
            Assert.True(Logged(LogType.Log, "Python Script Output: uploading LinuxPlayer_1.0"));
            Assert.True(Logged(LogType.Error, "Python Script Error: no token given"));
        }

        [Fact]
        public void RefusesAMissingScript()
        {
            // A missing script path is reported with an error log.
            AddressablesUtility.RunPythonScript(Path.Combine(PersistentData, "missing.py"));
            Assert.True(Logged(LogType.Error, "Python script not found"));
        }
    }
}
