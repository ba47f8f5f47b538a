// Stand-in for the PlayFab client SDK (PlayFabClientAPI) and the PlayFab service behind it. Login
// with a custom id gives a player id derived from that id; title data is read from the JSON file
// (an object of string values) that the setting (environment variable) PLAYFAB_TITLE_DATA names;
// user data is kept per player for the life of the process. A call other than login made before a
// login has succeeded fails. As in the SDK, the callbacks fire from the frame loop, a frame after
// the call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
    public class PlayFabError
    {
        public string ErrorMessage { get; set; }
    }

    public static class PlayFabClientAPI
    {
        private static readonly Dictionary<string, Dictionary<string, string>> UserData = new Dictionary<string, Dictionary<string, string>>();

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabHttp client = PlayFabHttp.Instance;
            if (string.IsNullOrEmpty(request.CustomId))
            {
                client.Fail(errorCallback, "Invalid input parameters");
                return;
            }
            string playFabId = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(request.CustomId)), 0, 8);
            if (!UserData.ContainsKey(playFabId) && !request.CreateAccount)
            {
                client.Fail(errorCallback, "User not found");
                return;
            }
            UserData.TryAdd(playFabId, new Dictionary<string, string>());
            client.Reply(() =>
            {
                client.playFabId = playFabId;
                resultCallback?.Invoke(new LoginResult { PlayFabId = playFabId });
            });
        }

        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabHttp client = PlayFabHttp.Instance;
            if (client.IsLoggedIn(errorCallback))
            {
                string path = Environment.GetEnvironmentVariable("PLAYFAB_TITLE_DATA");
                var data = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                    : new Dictionary<string, string>();
                client.Reply(() => resultCallback?.Invoke(new GetTitleDataResult { Data = data }));
            }
        }

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabHttp client = PlayFabHttp.Instance;
            if (client.IsLoggedIn(errorCallback))
            {
                UserData.TryGetValue(request.PlayFabId ?? client.playFabId, out Dictionary<string, string> data);
                var records = (data ?? new Dictionary<string, string>()).ToDictionary(kvp => kvp.Key, kvp => new UserDataRecord { Value = kvp.Value });
                client.Reply(() => resultCallback?.Invoke(new GetUserDataResult { Data = records }));
            }
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabHttp client = PlayFabHttp.Instance;
            if (client.IsLoggedIn(errorCallback))
            {
                Dictionary<string, string> data = UserData[client.playFabId];
                foreach (KeyValuePair<string, string> kvp in request.Data)
                {
                    data[kvp.Key] = kvp.Value;
                }
                client.Reply(() => resultCallback?.Invoke(new UpdateUserDataResult()));
            }
        }
    }

    /// <summary>
    /// The client's session and its queue of replies, run a frame after each call. It lives on a
    /// GameObject, as the SDK's does, so a new player (Host.Reset) starts logged out.
    /// </summary>
    internal sealed class PlayFabHttp : MonoBehaviour
    {
        private static PlayFabHttp instance;
        private readonly Queue<Action> replies = new Queue<Action>();

        internal string playFabId;

        internal static PlayFabHttp Instance
        {
            get
            {
                if (instance == null)
                {
                    var gameObject = new GameObject("PlayFabHttp");
                    DontDestroyOnLoad(gameObject);
                    instance = gameObject.AddComponent<PlayFabHttp>();
                }
                return instance;
            }
        }

        internal void Reply(Action reply)
        {
            replies.Enqueue(reply);
        }

        internal void Fail(Action<PlayFabError> errorCallback, string message)
        {
            Reply(() => errorCallback?.Invoke(new PlayFabError { ErrorMessage = message }));
        }

        internal bool IsLoggedIn(Action<PlayFabError> errorCallback)
        {
            if (playFabId == null)
            {
                Fail(errorCallback, "Must be logged in to call this method");
            }
            return playFabId != null;
        }

        private void Update()
        {
            for (int count = replies.Count; count > 0; count--)
            {
                replies.Dequeue()();
            }
        }
    }
}
