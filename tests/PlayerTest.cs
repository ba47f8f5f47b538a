using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GitHub;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarviTec.Core.Tests
{
    /// <summary>
    /// Each test runs on a fresh player: the engine reset, a device of its own (so a PlayFab player
    /// of its own), its data in a new folder, its log kept.
    /// A test fails when an engine message threw.
    /// </summary>
    public abstract class PlayerTest : IDisposable
    {
        protected readonly string PersistentData = Directory.CreateTempSubdirectory("core-tests-").FullName;
        protected readonly List<(string message, LogType type)> Log = new List<(string, LogType)>();

        protected PlayerTest()
        {
            Host.Reset();
            Application.persistentDataPath = PersistentData;
            SystemInfo.deviceUniqueIdentifier = Guid.NewGuid().ToString("N");
            Application.platform = RuntimePlatform.LinuxPlayer;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Application.logMessageReceived += Record;
            Environment.SetEnvironmentVariable("PLAYFAB_TITLE_DATA", Path.Combine(PersistentData, "title-data.json"));
            TitleData(new { LatestGameVersion = Application.version });
        }

        public virtual void Dispose()
        {
            Application.logMessageReceived -= Record;
            try
            {
                Assert.DoesNotContain(Log, entry => entry.type == LogType.Exception);
            }
            finally
            {
                Host.Reset();
                Directory.Delete(PersistentData, true);
            }
        }

        protected bool Logged(LogType type, string text)
        {
            return Log.Any(entry => entry.type == type && entry.message.Contains(text));
        }

        protected void TitleData(object data)
        {
            File.WriteAllText(Environment.GetEnvironmentVariable("PLAYFAB_TITLE_DATA"), JsonConvert.SerializeObject(data));
        }

        /// <summary>
        /// A GameObject that stays inactive until the test's components are on it, as in a scene.
        /// </summary>
        protected static GameObject Inactive(string name, params Type[] components)
        {
            var gameObject = new GameObject(name, components);
            gameObject.SetActive(false);
            return gameObject;
        }

        private void Record(string message, string stackTrace, LogType type)
        {
            Log.Add((message, type));
        }
    }

    /// <summary>
    /// A player with content: tests/data's catalog, and its releases served on loopback in place of
    /// https://api.github.com, with the token that the shipped GitHubConfig holds.
    /// </summary>
    public abstract class ContentTest : PlayerTest
    {
        private const string TokenSha256 = "c7b2e4b0a6d7b092247852494ec53eb1c9866115080da5a3a9c24b6b19b6bdcd";
        private readonly ReleaseServer server;

        protected ContentTest()
        {
            string data = Path.Combine(AppContext.BaseDirectory, "data");
            server = new ReleaseServer(Path.Combine(data, "releases"), TokenSha256);
            Environment.SetEnvironmentVariable("UNITY_WEB_ORIGINS", "https://api.github.com=" + server.Origin);
            Application.streamingAssetsPath = Path.Combine(data, "StreamingAssets");
        }

        public override void Dispose()
        {
            server.Dispose();
            base.Dispose();
        }

        protected string BundleUrl(string bundle)
        {
            return "https://github.com/:RepoOwner:/:RepoName:/releases/download/LinuxPlayer_1.0/" + bundle;
        }

        protected bool IsCached(string bundle)
        {
            return File.Exists(Path.Combine(PersistentData, "UnityCache", bundle));
        }
    }
}
