/*
 * Relays download events from an AddressablesDownloadEventChannelSO asset to UnityEvents wired in
 * the inspector, so scene objects can react to download start, progress, completion, failure and
 * web request override changes. OnEnable subscribes the Respond methods to the channel's delegates
 * and OnDisable removes them, so responses arrive only while the component is enabled. Each
 * Respond method forwards its argument unchanged, and progress is also sent as a percent string.
 */
using System;
using GarviTec.Core.Utility;
using UnityEngine;
using UnityEngine.Events;


namespace GarviTec.Core.Events
{
    [Serializable]
    public class AddressableDownloadEvent : UnityEvent<object>
    {
    }
    public class AddressableDownloadEventListener: MonoBehaviour, ILoggable
    {
        [Header("Debug Settings")]
        [SerializeField] private bool _enableLogging = true;
        [SerializeField] private string _logTag = "Core:Events:Download Listener";
        /// <summary>
        /// When left unassigned, OnEnable and OnDisable do nothing and no UnityEvent here is ever
        /// raised by a download.
        /// </summary>
        [SerializeField] AddressablesDownloadEventChannelSO _channel = default;

        public UnityEvent OnDownloadStarted;
        public UnityEvent<float> OnProgressUpdated;
        public UnityEvent<string> OnProgressUpdatedText;
        public UnityEvent OnDownloadCompleted;
        public UnityEvent<string> OnDownloadFailed;
        public UnityEvent<bool> OnWebRequestOverrideChanged;

        /// <summary>
        /// LogTag for Unity console Context.
        /// </summary>
        public string LogTag => _logTag;

        /// <summary>
        /// Controls the debug logging for this asset.
        /// </summary>
        public bool EnableLogging => _enableLogging;
        /// <summary>
        /// Subscribes only when a channel is assigned.
        /// </summary>
        void OnEnable()
        {
            if (_channel != null)
            {
                GameLogger.Log("Events susbribed",this);
                _channel.OnDownloadStarted += RespondToStart;
                _channel.OnProgressUpdated += RespondToProgress;
                _channel.OnDownloadCompleted += RespondToCompletion;
                _channel.OnDownloadFailed += RespondToFailure;
                _channel.OnWebRequestOverrideChanged += RespondToOverrideChange;
            }
        }

        /// <summary>
        /// Removes exactly the handlers OnEnable added, so the channel asset, which can outlive
        /// this component, stops calling into a disabled or destroyed listener.
        /// </summary>
        void OnDisable()
        {
            if (_channel != null)
            {
                _channel.OnDownloadStarted -= RespondToStart;
                _channel.OnProgressUpdated -= RespondToProgress;
                _channel.OnDownloadCompleted -= RespondToCompletion;
                _channel.OnDownloadFailed -= RespondToFailure;
                _channel.OnWebRequestOverrideChanged -= RespondToOverrideChange;
            }
        }
        public void RespondToStart()
        {
            OnDownloadStarted?.Invoke();
        }
        
        public void RespondToProgress(float progress)
        {
            OnProgressUpdated?.Invoke(progress);
            // The fraction is scaled to a two-digit, rounded percent: 0.5 gives "50%", 0.05 gives
            // "05%", 0.456 gives "46%" and 1 gives "100%".
            OnProgressUpdatedText?.Invoke(string.Format("{0:00}%",progress*100));
        }
        
        public void RespondToCompletion()
        {
            GameLogger.Log("Download Complete",this);
            OnDownloadCompleted?.Invoke();
        }
        
        public void RespondToFailure(string errorMessage)
        {
            // The message is logged with an "Error:" prefix but forwarded without it.
            GameLogger.Log("Error:" + errorMessage, this);
            OnDownloadFailed?.Invoke(errorMessage);
        }

        public void RespondToOverrideChange(bool state)
        {
            GameLogger.Log($"OverrideChange {state}",this);
            OnWebRequestOverrideChanged?.Invoke(state);
        }

    }

}
