/*
 * Wraps the PlayFab client API for one device: it logs in with the device's unique identifier and
 * caches title data and the player's user data in dictionaries. Every call reports back through
 * success and error callbacks, and error text comes from PlayFab's error message. DownloadAllPairs
 * logs in first when needed, then fills both caches one after the other. The getters answer from a
 * non-empty cache without another request, and GetTitleDataValue reads only the cache.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;

namespace GarviTec.Core.GameData
{

    [CreateAssetMenu(menuName = "GarviTec/Core/Game Data/PlayFab/PlayFab Service")]
    public class PlayFabServiceSO: ScriptableObject
    {
        [Header("Cached Data")]
        public string PlayFabId;
        public Dictionary<string, string> TitleDataCache = new Dictionary<string, string>();
        public Dictionary<string, string> UserDataCache = new Dictionary<string, string>();

        [Header("Login Status")]
        public bool IsLoggedIn = false;

        private void OnEnable()
        {
            // Clearing the flag on enable and disable means Login contacts the service again after
            // the asset is reloaded.
            IsLoggedIn = false;
        }

        private void OnDisable()
        {
            IsLoggedIn = false;
        }

        public void Login(Action onSuccess = null, Action<string> onError = null)
        {
            // When already logged in, success is reported at once with no request.
            if (IsLoggedIn)
            {
                onSuccess?.Invoke();
                return;
            }

            // Setting CreateAccount to true makes the first login from a device create its
            // account; later logins with the same identifier reach that account.
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest
            {
                CustomId = SystemInfo.deviceUniqueIdentifier,
                CreateAccount = true
            }, result =>
            {
                PlayFabId = result.PlayFabId;
                IsLoggedIn = true;
                onSuccess?.Invoke();
            }, error =>
            {
                IsLoggedIn = false;
                onError?.Invoke(error.ErrorMessage);
            });
        }

        public void DownloadAllPairs(Action<Dictionary<string, string>> onSuccess, Action<string> onError = null)
        {
            if (!IsLoggedIn)
            {
                Debug.LogWarning("Not logged in! Attempting login...");
                // Fetching waits for the login callback, and a failed login is reported through
                // onError without any fetch.
                Login(() =>
                {
                    FetchAllPairs(onSuccess, onError);
                }, error =>
                {
                    Debug.LogError("Cannot download pairs because login failed: " + error);
                    onError?.Invoke(error);
                });
                return;
            }

            FetchAllPairs(onSuccess, onError);
        }

        private void FetchAllPairs(Action<Dictionary<string, string>> onSuccess, Action<string> onError)
        {
            // Title data is fetched first, then user data; either failure stops the chain and
            // reports its error. Each copy loop reads a snapshot, because the data handed back is
            // the cache that it writes.
            GetTitleData(titleData =>
            {
                foreach (var kvp in new Dictionary<string, string>(titleData))
                {
                    TitleDataCache[kvp.Key] = kvp.Value;
                }

                GetUserData(userData =>
                {
                    foreach (var kvp in new Dictionary<string, string>(userData))
                    {
                        UserDataCache[kvp.Key] = kvp.Value;
                    }
                    // Callers receive only the title cache; user data stays in UserDataCache.
                    onSuccess?.Invoke(TitleDataCache);
                }, error =>
                {
                    onError?.Invoke(error);
                });
            }, error =>
            {
                onError?.Invoke(error);
            });
        }

        public void GetTitleData(Action<Dictionary<string, string>> onSuccess, Action<string> onError = null)
        {
            // Any cached entry counts as loaded, so an empty title data set on the server leads to
            // a new request on every call.
            if (TitleDataCache.Count > 0)
            {
                onSuccess?.Invoke(TitleDataCache);
                return;
            }

            PlayFabClientAPI.GetTitleData(new GetTitleDataRequest(), result =>
            {
                // The cache object is replaced rather than merged, and a missing result becomes an
                // empty dictionary.
                TitleDataCache = result.Data ?? new Dictionary<string, string>();
                onSuccess?.Invoke(TitleDataCache);
            }, error =>
            {
                onError?.Invoke(error.ErrorMessage);
            });
        }

        public void GetUserData(Action<Dictionary<string, string>> onSuccess, Action<string> onError = null)
        {
            if (UserDataCache.Count > 0)
            {
                onSuccess?.Invoke(UserDataCache);
                return;
            }

            PlayFabClientAPI.GetUserData(new GetUserDataRequest
            {
                PlayFabId = PlayFabId
            }, result =>
            {
                // Results are merged into the existing cache. Each record's Value holds the
                // string, so the cache keeps only values, not record metadata.
                if (result.Data != null)
                {
                    foreach (var kvp in result.Data)
                    {
                        UserDataCache[kvp.Key] = kvp.Value.Value;
                    }
                }
                onSuccess?.Invoke(UserDataCache);
            }, error =>
            {
                onError?.Invoke(error.ErrorMessage);
            });
        }

        public void UpdateUserData(Dictionary<string, string> data, Action onSuccess = null, Action<string> onError = null)
        {
            PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest
            {
                Data = data
            }, result =>
            {
                // The cache changes only after the server accepts the update, so a failed call
                // leaves the cached values as they were.
                foreach (var kvp in data)
                {
                    UserDataCache[kvp.Key] = kvp.Value;
                }
                onSuccess?.Invoke();
            }, error =>
            {
                onError?.Invoke(error.ErrorMessage);
            });
        }

        public string GetTitleDataValue(string key, string defaultValue = null)
        {
            // No network request is made: a key not yet downloaded gives defaultValue.
            if (TitleDataCache.TryGetValue(key, out string value))
                return value;

            return defaultValue;
        }
    }
}
