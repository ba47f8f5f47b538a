/*
 * Runs the boot sequence. OnEnable records the start time, fires the "OnDownloadStart" callback
 * and waits for the download channel to report completion. Each completion starts DelayedStart,
 * which pads the wait out to the logo time, then fires the remaining callbacks with pauses between
 * them. After that it loads the managers scene additively. When that load completes, the menu load
 * channel asset is loaded, the menu event is raised, the channel handle is released and the scene
 * at build index 0 is unloaded. Separate helpers play a clip and fade out all audio.
 */
using GarviTec.Core.Events;
using GarviTec.Core.Utility;
using GarviTec.Core.Utility.Management;
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace GarviTec.Core.SceneManagement
{
    public class InitializationLoader : CallbackHandler, ILoggable
    {
        [SerializeField] private GameSceneSO _managersScene;
        [SerializeField] private GameSceneSO _menuToLoad;
        [Header("Broadcasting on")] 
        [SerializeField] private AssetReference _menuLoadChannel;
        /// <summary>
        /// Kept only between OnMenuChannelLoaded and LoadMenuScene, so the asset can be used once
        /// and then released.
        /// </summary>
        private AsyncOperationHandle<LoadEventChannelSO> _menuLoadChannelHandle;

        [Header("Listening on")] 
        [SerializeField] private AddressablesDownloadEventChannelSO _downloadChannel;
        
        [Header("Logo Delay")]
        [SerializeField] private float _waitForLogo;
        
        [Header("Callback Delay")]
        [SerializeField] private float _waitForCallback;
        /// <summary>
        /// Set in OnEnable and read by DelayedStart, so time spent downloading counts toward the
        /// logo wait.
        /// </summary>
        private float _sceneStartTime;
        
        [Header("Debug")]
        [SerializeField] private bool _DontLoad;
        /// <summary>
        /// These are the names passed to Execute below. A new array is built on every read.
        /// </summary>
        public override string[] Callbacks => new string[] { "OnDownloadStart", "OnDownloadFinished", "OnLogoStart", "OnLogoFinished" };        
        [SerializeField] private bool _enableLogging = true;
        [SerializeField] private string _logTag = "Core:InitializationLoader";
        public string LogTag => _logTag;
        public bool EnableLogging => _enableLogging;
        
        void Start()
        {
        }

        #region Events

        private void OnEnable()
        {
            // The time is captured before the download wait begins. For example, a 1.2 s download
            // against a 3 s logo delay leaves 1.8 s to pad.
            _sceneStartTime = Time.time;
            GameLogger.Log("Starting InitializationLoader...", this);
            Execute("OnDownloadStart", new CallbackEventData());
            _downloadChannel.OnDownloadCompleted += HandleDownloadCompleted;
        }

        private void OnDisable()
        {
            _downloadChannel.OnDownloadCompleted -= HandleDownloadCompleted;
        }

        #endregion

        #region Download Handling

        /// <summary>
        /// Each call starts its own DelayedStart coroutine, so two completion events would run the
        /// whole sequence twice.
        /// </summary>
        public void HandleDownloadCompleted()
        {
            GameLogger.Log("Assets Download Complete.", this);
            StartCoroutine(DelayedStart());
        }

        #endregion

        #region Play Methods
        
        public void PlayMusic(AudioClip _Music)
        {
            GameLogger.Log("Play Music called...", this);
            if (_Music != null)
            {
                // PlayClipAtPoint plays from a temporary source at this object's position. The
                // global listener volume is then forced to full.
                AudioSource.PlayClipAtPoint(_Music, transform.position);
                AudioListener.volume = 1;
            }
        }
        
        public void FadeMusic(float _time)
        {
            GameLogger.Log("Fade Music called...", this);
            StartCoroutine(FadeOutMusic(_time));
        }
        
        /// <summary>
        /// Lerp runs from the current volume down to zero over fadeTime. For example, from 1 over 2
        /// s the volume is 0.5 after 1 s. Every AudioSource found is then stopped and the volume is
        /// restored to 1, so later sounds are audible. If fadeTime is zero or less, the loop is
        /// skipped and the sources stop at once.
        /// </summary>
        public IEnumerator FadeOutMusic(float fadeTime)
        {
            float startVolume = AudioListener.volume;
            float elapsedTime = 0;
            
            while (elapsedTime < fadeTime)
            {
                elapsedTime += Time.deltaTime;
                AudioListener.volume = Mathf.Lerp(startVolume, 0, elapsedTime / fadeTime);
                yield return null;
            }

            AudioListener.volume = 0;
            
            var sources = FindObjectsByType<AudioSource>(FindObjectsSortMode.None);
            for (int i = 0; i < sources.Length; ++i)
            {
                sources[i].Stop();
            }
            
            AudioListener.volume = 1;
            
            GameLogger.Log("Music fade out complete.", this);
        }

        #endregion

        #region Loading

        private IEnumerator DelayedStart()
        {
            float timeSinceSceneStart = Time.time - _sceneStartTime;
            // Scaled time is used here. If the download already took longer than _waitForLogo,
            // this value is negative and the loop below does not run.
            float remainingTime = _waitForLogo - timeSinceSceneStart;

            for (float t = 0; t < remainingTime; t += Time.deltaTime)
            {
                yield return null;
            }

            // The callbacks fire in a fixed order with pauses between them. After the padding
            // wait, _waitForLogo is waited a second time, in full, between "OnLogoStart" and
            // "OnLogoFinished".
            Execute("OnDownloadFinished", new CallbackEventData());
            yield return new WaitForSeconds(_waitForCallback);
            
            Execute("OnLogoStart", new CallbackEventData());
            yield return new WaitForSeconds(_waitForLogo);
            Execute("OnLogoFinished", new CallbackEventData());
            yield return new WaitForSeconds(_waitForCallback);
        
            // With this debug flag set, every callback still fires, but no scene or asset is
            // loaded.
            if (_DontLoad)
            {
                GameLogger.LogError("Dont Load Scene is enabled...", this);
                yield break;
            }

            // The managers scene is loaded additively, activated on load, with priority 100. Its
            // completion continues the chain.
            _managersScene.sceneReference.LoadSceneAsync(LoadSceneMode.Additive, true, 100)
                .Completed += OnManagersLoaded;
        }
        
        private void OnManagersLoaded(AsyncOperationHandle<SceneInstance> obj)
        {
            GameLogger.Log("Managers scene loaded. Loading menu event channel...", this);
            
            // The channel asset is requested only after the managers scene has finished loading.
            _menuLoadChannel.LoadAssetAsync<LoadEventChannelSO>().Completed += OnMenuChannelLoaded;
        }
        
        private void OnMenuChannelLoaded(AsyncOperationHandle<LoadEventChannelSO> obj)
        {
            _menuLoadChannelHandle = obj;
            
            GameLogger.Log("Menu event channel loaded.", this);
            
            LoadMenuScene();
        }
        
        private void LoadMenuScene()
        {
            GameLogger.Log("Raising event to load Main Menu...", this);
            
            // The handle is released right after raising, because the channel is used for this
            // single call. The scene at build index 0 is then unloaded and the listener volume is
            // reset to full.
            _menuLoadChannelHandle.Result.RaiseEvent(_menuToLoad, true, false);
            Addressables.Release(_menuLoadChannelHandle);
            
            GameLogger.Log("Running SceneManager.UnloadSceneAsync(0)", this);
            SceneManager.UnloadSceneAsync(0);
            AudioListener.volume = 1;
        }
        
        #endregion
    }
}
