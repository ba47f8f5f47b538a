/*
 * Loads one AudioClip through a serialized Addressables reference when the component starts, logs
 * how the load ended, and plays the clip on an AudioSource added to the same GameObject. Start
 * checks the reference, LoadAddressable begins the asynchronous load, and HandleAddressableLoaded
 * receives the finished handle through the Completed event, so playback happens only after a
 * successful load. OnDestroy releases the asset through the same reference. Every log call passes
 * this component as the ILoggable, so its tag and enable flag come from the serialized fields.
 */
using GarviTec.Core.Utility;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace GarviTec.Core.GameData.Addressables
{
    public class AddressableTestDownload : MonoBehaviour, ILoggable
    {
        [Header("Debug Settings")]
        [SerializeField] private bool _enableLogging = true;
        [SerializeField] private string _logTag = "Core:GitHubWebRequestOverride";

        [Header("Addressable Settings")]
        [SerializeField] private AssetReference audioClipReference; // Referência do Addressable

        // Propriedades obrigatórias da interface ILoggable
        public string LogTag => _logTag;
        public bool EnableLogging => _enableLogging;

        private void Start()
        {
            if (audioClipReference == null)
            {
                GameLogger.LogError("Nenhuma referência Addressable foi atribuída no editor!", this);
                return;
            }

            GameLogger.Log("Tentando carregar o Addressable: " + audioClipReference.AssetGUID, this);
            LoadAddressable(audioClipReference);
        }

        private void LoadAddressable(AssetReference assetReference)
        {
            // The handler is attached to the returned operation and runs when the load finishes,
            // on success or on failure.
            assetReference.LoadAssetAsync<AudioClip>().Completed += HandleAddressableLoaded;
        }

        private void HandleAddressableLoaded(AsyncOperationHandle<AudioClip> handle)
        {
            // Any status other than Succeeded goes to the error branch, which logs the operation's
            // exception and plays nothing.
            if (handle.Status == AsyncOperationStatus.Succeeded)
            {
                GameLogger.Log("Addressable carregado com sucesso: " + handle.Result.name, this);

                // Debug.Log do caminho completo do recurso carregado
                GameLogger.Log("Caminho completo do recurso carregado (DebugName): " + handle.DebugName, this);

                // Verificar se o recurso foi carregado do Remote Load Path
                if (handle.DebugName.Contains("RemoteProvider"))
                {
                    // Chosen only when the handle's DebugName contains "RemoteProvider"; any other
                    // name falls through to the local-cache message.
                    GameLogger.Log("O recurso foi carregado do Remote Load Path configurado.", this);
                }
                else
                {
                    GameLogger.Log("O recurso foi carregado do cache local.", this);
                }

                PlayAudioClip(handle.Result);
            }
            else
            {
                GameLogger.LogError($"Erro ao carregar o Addressable: {handle.OperationException}", this);
            }
        }

        /// <summary>
        /// Each call adds a new AudioSource component to the GameObject and does not reuse an
        /// existing one.
        /// </summary>
        private void PlayAudioClip(AudioClip clip)
        {
            // Adiciona um componente AudioSource dinamicamente
            AudioSource audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.clip = clip;
            audioSource.Play();
            GameLogger.Log("Reproduzindo áudio...", this);
        }

        /// <summary>
        /// The release is attempted only when a reference was assigned, which is the same condition
        /// Start checks before loading.
        /// </summary>
        private void OnDestroy()
        {
            // Importante: liberar o Addressable quando não for mais necessário
            if (audioClipReference != null)
            {
                audioClipReference.ReleaseAsset();
                GameLogger.Log("Addressable liberado.", this);
            }
        }
    }
}
