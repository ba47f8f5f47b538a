/*
 * Drives the download screen from download-channel and connection-channel events. It swaps the
 * localized status message, shows the download panel when a download starts, renders progress in
 * bytes and percent, and shows error text. Completion and version mismatch are forwarded by name
 * through Execute to the callbacks listed in Callbacks.
 */
using GarviTec.Core.Events;
using GarviTec.Core.Utility;
using GarviTec.Core.Utility.Tweenables;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;

namespace GarviTec.Core.GameData.Addressables
{
    public class AddressablesDownloadController : CallbackHandler, ILoggable
    {
        [Header("Listening on")]
        [SerializeField] private AddressablesDownloadEventChannelSO _channel;
        [SerializeField] private InternetConnectionChannelSO _connectionChannel;
        [Header("UI Indicators")]
        [SerializeField] private GameObject _downloadGameObject;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private TMP_Text _downloadStatusText;
        [SerializeField] private TMP_Text _downloadProgressText;
        [Header("Status Messages Translations")]
        [SerializeField] private LocalizeStringEvent _text_translations_events;
        [SerializeField] private LocalizedString _Downloading_Game_Translation;
        [SerializeField] private LocalizedString _No_Internet_Translation;
        [SerializeField] private LocalizedString _Game_UpToDate_Translation;

        private TweenableBase _tweenable;
        /// <summary>
        /// Builds a new array on each access. The names must match the strings passed to Execute in
        /// FinishDownload and GameOutDated.
        /// </summary>
        public override string[] Callbacks => new[] { "OnVersionMismatch", "OnDownloadFinished" };

        [Header("Logging")]
        [SerializeField] private bool _enableLogging = true;
        [SerializeField] private string _logTag = "AddressablesDownloadController";

        public string LogTag
        {
            get { return _logTag; }
        }

        public bool EnableLogging
        {
            get { return _enableLogging; }
        }

        /// <summary>
        /// Subscribes without null checks, so both channels must be assigned before the component
        /// is enabled.
        /// </summary>
        private void OnEnable()
        {
            // Conectar aos eventos
            _connectionChannel.OnConnectionStatusChanged += HandleConnectionStatusChanged;
            _channel.OnDownloadStarted += InitiateDownload;
            _channel.OnProgressUpdated += UpdateProgress;
            _channel.OnDownloadCompleted += FinishDownload;
            _channel.OnDownloadFailed += DownloadFailed;
            _channel.OnGameOutDated += GameOutDated;
        }

        private void OnDisable()
        {
            _connectionChannel.OnConnectionStatusChanged -= HandleConnectionStatusChanged;
            // Desconectar dos eventos
            _channel.OnDownloadStarted -= InitiateDownload;
            _channel.OnProgressUpdated -= UpdateProgress;
            _channel.OnDownloadCompleted -= FinishDownload;
            _channel.OnDownloadFailed -= DownloadFailed;
            _channel.OnGameOutDated -= GameOutDated;
        }

        /// <summary>
        /// Only a disconnect changes the message. A reconnect leaves the no-internet text in place
        /// until another event, such as a download start, replaces it.
        /// </summary>
        private void HandleConnectionStatusChanged(bool isConnected)
        {
            if (!isConnected)
            {
                GameLogger.Log("No internet connection.", this);
                _text_translations_events.StringReference = _No_Internet_Translation;

            }
        }

        #region Download Handle Methods

        public void InitiateDownload()
        {
            _text_translations_events.StringReference = _Downloading_Game_Translation;
            _downloadGameObject.SetActive(true);

        }

        private void AnimateProgressText(string progressValue)
        {
            if (_downloadProgressText == null)
            {
                GameLogger.LogWarning("Download progress text is not assigned!", this);
                return;
            }

            _downloadProgressText.text = progressValue;

        }

        /// <summary>
        /// Turns a fraction from 0 to 1 into text by scaling the channel's _totalSize. For a
        /// _totalSize of 52428800 and progress of 0.25, the text reads 12.50 MB/50.00 MB and 25.0%.
        /// </summary>
        public void UpdateProgress(float currentProgress)
        {
            // Função auxiliar para formatar os bytes
            string FormatSize(float sizeInBytes)
            {
                if (sizeInBytes >= 1099511627776f) // TB
                {
                    return $"{sizeInBytes / 1099511627776f:F2} TB";
                }
                else if (sizeInBytes >= 1073741824f) // GB
                {
                    return $"{sizeInBytes / 1073741824f:F2} GB";
                }
                else if (sizeInBytes >= 1048576f) // MB
                {
                    return $"{sizeInBytes / 1048576f:F2} MB";
                }
                else if (sizeInBytes >= 1024f) // KB
                {
                    return $"{sizeInBytes / 1024f:F2} KB";
                }
                else
                {
                    return $"{sizeInBytes:F2} B";
                }
            }

            // Calcula o total e o baixado
            string totalFormatted = FormatSize(_channel._totalSize);
            string downloadedFormatted = FormatSize(_channel._totalSize * currentProgress);

            // Formata o texto de progresso
            string progressText = $"<size=90%>{downloadedFormatted}/{totalFormatted} \n <size=100%>{currentProgress * 100:F1}%";

            // Atualiza o texto animado
            AnimateProgressText(progressText);
        }

        public void FinishDownload()
        {
            // Only this handler null-checks the localize event; the others assume it is assigned.
            if (_text_translations_events != null)
            {
                _text_translations_events.StringReference = _Game_UpToDate_Translation;
            }
            Execute("OnDownloadFinished", new CallbackEventData());
        }

        #endregion
        public void GameOutDated()
        {
            // Both text fields are cleared before the mismatch callback runs.
            _downloadStatusText.text = "";
            _downloadProgressText.text = "";
            Execute("OnVersionMismatch", new CallbackEventData());

        }
        public void DownloadFailed(string error)
        {
            // Shows the raw message passed with the failure event, which may be null.
            _downloadStatusText.text = error;
            _downloadProgressText.text = "";
        }

    }

}
