/*
 * Tracks device network reachability and reports online or offline on a channel asset. Online is
 * confirmed only when a PlayFab call succeeds. Start runs the first check. Until a login succeeds,
 * an online check logs in, while an offline check or a failed login schedules another check after
 * checkInterval. A successful login fetches title data, sets _isStarted and starts a coroutine
 * that repeats the check. After that, a check that finds the network back after a loss fetches
 * title data again.
 */
using System.Collections;
using UnityEngine;
using GarviTec.Core.Events;
using GarviTec.Core.GameData;
using GarviTec.Core.Utility;

namespace GarviTec.Core.Network
{
    public class InternetConnectionManager : MonoBehaviour, ILoggable
    {
        [SerializeField]
        private InternetConnectionChannelSO connectionChannelSO;

        /// <summary>
        /// Set only when a login succeeds; from then on the coroutine drives checks, so no Invoke
        /// retries or new logins are started.
        /// </summary>
        private bool _isStarted;
        /// <summary>
        /// Reachability from the previous check, kept so an offline-to-online change can be told
        /// apart from staying online.
        /// </summary>
        private bool _isConnected;

        [Header("PlayFab Integration")]
        [SerializeField]
        private PlayFabServiceSO playFabServiceSO;

        [Header("Connection Settings")]
        [SerializeField] private float checkInterval = 5f;

        [Header("Debug Settings")]
        [SerializeField] private bool _enableLogging = true;
        [SerializeField] private string _logTag = "Core:InternetConnectionManager";
        public string LogTag => _logTag;
        public bool EnableLogging => _enableLogging;

        private void Awake()
        {
            // Clearing the flag before Start's first check makes that check take the login path.
            playFabServiceSO.IsLoggedIn = false;
        }
        private void Start()
        {
            CheckAndNotifyConnection();
        }

        private void CheckAndNotifyConnection()
        {
            bool wasConnected = _isConnected;
            // Reachability only says whether a network route exists, not whether servers answer,
            // which is why online is reported only after a PlayFab call succeeds.
            _isConnected = Application.internetReachability != NetworkReachability.NotReachable;

            if (_isConnected)
            {
                // Example: in the first online check both flags are false, so it logs in. Later
                // checks that stay online have wasConnected true and report nothing. While a login
                // is pending, no further check is scheduled, so only one login runs at a time.
                if (!playFabServiceSO.IsLoggedIn && !_isStarted)
                {
                    PerformPlayFabLogin();
                }
                else if (!wasConnected)
                {
                    // The network is back after a loss: online is reported again from title data.
                    TestPlayFabTitleData();
                }
            }
            else
            {               
                // Offline is reported on every check that finds no network. Before the monitor
                // loop runs, the next check comes after checkInterval.
                connectionChannelSO.NotifyConnectionStatus(false);
                GameLogger.Log("No internet connection.", this);
                if (!_isStarted)
                {
                    Invoke(nameof(CheckAndNotifyConnection), checkInterval);
                }
            }
        }

        /// <summary>
        /// Loops until the coroutine is stopped with its GameObject being deactivated or destroyed.
        /// </summary>
        private IEnumerator MonitorConnection()
        {
            while (true)
            {
                CheckAndNotifyConnection();
                yield return new WaitForSeconds(checkInterval);
            }
        }
        private void PerformPlayFabLogin()
        {
            if (playFabServiceSO == null)
            {
                GameLogger.LogError("no PlayFabServiceSO!", this);
                return;
            }

            playFabServiceSO.Login(
                onSuccess: () =>
                {
                    TestPlayFabTitleData();
                    _isStarted = true;
                    GameLogger.Log("logged in PlayFab.", this);
                    // The polling loop starts only after a successful login. Before that, checks
                    // run from Start, and again after checkInterval while offline or after a
                    // login error.
                    StartCoroutine(MonitorConnection());
                },
                onError: (error) =>
                {
                    connectionChannelSO.NotifyConnectionStatus(false);
                    // Re-checks after checkInterval, so a failing login is not retried at once.
                    Invoke(nameof(CheckAndNotifyConnection), checkInterval);
                    GameLogger.LogError("Playfab login error: " + error + ". Changed to no internet connection.", this);

                }
            );
        }
        /// <summary>
        /// Title data doubles as a connectivity probe. Online is reported only if the call succeeds
        /// and the version key is present; a missing key or an error reports offline.
        /// </summary>
        private void TestPlayFabTitleData()
        {
            playFabServiceSO.GetTitleData(
                onSuccess: (titleData) =>
                {
                    if (titleData.TryGetValue("LatestGameVersion", out string latestGameVersion))
                    {
                        GameLogger.Log("Versão mais recente do jogo: " + latestGameVersion, this);
                        connectionChannelSO.NotifyConnectionStatus(true);
                    }
                    else
                    {
                        connectionChannelSO.NotifyConnectionStatus(false);
                        GameLogger.LogWarning("Chave 'LatestGameVersion' não encontrada no TitleData.", this);
                    }
                },
                onError: (error) =>
                {
                    connectionChannelSO.NotifyConnectionStatus(false);
                    GameLogger.LogError("Erro ao buscar TitleData: " + error, this);
                }
            );
        }

    }
}
