/*
 * A ScriptableObject channel that download code raises and listeners subscribe to. Each Raise
 * method invokes its matching UnityAction delegate, and does nothing beyond logging when no one is
 * subscribed. Every Raise method except progress also logs through SOLogger. The channel keeps two
 * values: the total size given to RaiseDownloadStarted, and the last web request override state,
 * which late subscribers can read through IsWebRequestOverrideComplete.
 */
using GarviTec.Core.Utility;
using UnityEngine;
using UnityEngine.Events;

namespace GarviTec.Core.Events
{
    [CreateAssetMenu(menuName = "GarviTec/Core/Events/Addressables/Addressables Download Event Channel")]
    public class AddressablesDownloadEventChannelSO : EventChannelSO<Void>, ISOLoggable
    {
        [Header("Debug Settings")]
        [SerializeField] private bool _enableLogging = true;
        [SerializeField] private string _logTag = "AddressablesDownloadEventChannelSO";
        [Header("Eventos de Download")]
        public UnityAction OnDownloadStarted; // Dispara o início do download
        public UnityAction<float> OnProgressUpdated; // Atualiza progresso
        public UnityAction OnDownloadCompleted; // Finalizou o download
        public UnityAction<string> OnDownloadFailed; // Falha no download
        public UnityAction OnGameOutDated; // Jogo está desatualizado
        /// <summary>
        /// Set only by RaiseDownloadStarted and never reset, so it keeps the size of the most
        /// recent started download.
        /// </summary>
        public float _totalSize;
        [Header("Eventos de Manifest Override")]
        public UnityAction<bool> OnWebRequestOverrideChanged; // Dispara quando o override de WebRequest for alterado (ativado ou desativado)
        /// <summary>
        /// False until RaiseWebRequestOverrideChanged is called, and then holds the last state
        /// raised.
        /// </summary>
        bool _isWebRequestOverrideComplete;
        public string LogTag => _logTag;
        public bool EnableLogging => _enableLogging;
        public void RaiseDownloadStarted(float size)
        {
            // Stored before invoking so OnDownloadStarted handlers can already read the new size.
            _totalSize = size;
            SOLogger.Log("Download started.", this);
            OnDownloadStarted?.Invoke();
        }

        public void RaiseProgressUpdated(float progress)
        {
            OnProgressUpdated?.Invoke(progress);
        }


        public void RaiseDownloadComplete()
        {
            SOLogger.Log("Game is Up to Date.", this);
            OnDownloadCompleted?.Invoke();
        }

        public void RaiseGameOutDated()
        {
            SOLogger.Log("Game is Out Dated.", this);
            OnGameOutDated?.Invoke();
        }

        public void RaiseDownloadFailed(string errorMessage)
        {
            // Failures are logged as errors, unlike the other raises, which log at normal level.
            SOLogger.LogError("Download failed: " + errorMessage, this);
            OnDownloadFailed?.Invoke(errorMessage);
        }

        public void RaiseWebRequestOverrideChanged(bool state)
        {
            SOLogger.Log($"WebRequestOverrideChanged {state}",this);
            // Saved before the delegate runs, so a handler that calls IsWebRequestOverrideComplete
            // sees the new state.
            _isWebRequestOverrideComplete = state;
            OnWebRequestOverrideChanged?.Invoke(state);
        }

        public bool IsWebRequestOverrideComplete()
        {
            return _isWebRequestOverrideComplete;
        }
    }
}
