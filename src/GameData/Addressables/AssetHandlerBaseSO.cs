/*
 * Loads every AssetReferenceT in the serialized array through Addressables, hands each loaded
 * asset to the subclass through OnAssetLoaded, and reports progress and completion as load
 * operations finish. Successful loads are recorded in a dictionary keyed by reference.
 * UnloadAssets releases those references and clears the record, and IsAssetLoaded answers from it.
 */
using System;
using System.Collections.Generic;
using GarviTec.Core.Utility;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace GarviTec.Core.GameData.Addressables
{
    /// <summary>
    /// Base class for managing Addressables asset loading in ScriptableObjects.
    /// </summary>
    public abstract class AssetHandlerBaseSO<T> : ScriptableObject, ISOLoggable where T : UnityEngine.Object
    {
        [Header("Logging")]
        [SerializeField] private string logTag = "Core:AssetHandlerBaseSO";
        [SerializeField] private bool enableLogging = true;

        [SerializeField] protected AssetReferenceT<T>[] assetReferences;

        public Action<float> OnProgressUpdated;

        /// <summary>
        /// Holds only references whose load succeeded; failed ones are released at once and never
        /// added.
        /// </summary>
        private readonly Dictionary<AssetReferenceT<T>, T> _loadedAssets = new();

        protected abstract void OnAssetLoaded(T asset);

        public string LogTag => logTag;
        public bool EnableLogging => enableLogging;
        /// <summary>
        /// onComplete fires once, after every load operation has finished, whether it succeeded or
        /// failed. With 4 references, progress reports 0.25, 0.5, 0.75 and then 1 in completion
        /// order. A null or empty array calls onComplete at once and reports no progress.
        /// </summary>
        public virtual void LoadAssets(Action onComplete = null)
        {
            // The total is captured before the loads start, and the closures below share it and
            // the counter.
            int assetsToLoad = assetReferences?.Length ?? 0;
            int loadedAssets = 0;

            if (assetReferences == null || assetReferences.Length == 0)
            {
                SOLogger.LogWarning("No asset references provided for loading.", this);
                onComplete?.Invoke();
                return;
            }

            foreach (var reference in assetReferences)
            {
                reference.LoadAssetAsync<T>().Completed += (AsyncOperationHandle<T> handle) =>
                {
                    if (handle.Status == AsyncOperationStatus.Succeeded)
                    {
                        _loadedAssets[reference] = handle.Result;
                        OnAssetLoaded(handle.Result);
                        SOLogger.Log($"Asset loaded: {handle.Result.name}", this);
                    }
                    else
                    {
                        SOLogger.LogError($"Failed to load asset: {reference.RuntimeKey}", this);
                        // Released at once, since UnloadAssets releases only loaded references.
                        reference.ReleaseAsset();
                    }

                    // Failures are counted too, so completion is still reached when some assets
                    // fail.
                    loadedAssets++;
                    OnProgressUpdated?.Invoke((float)loadedAssets / assetsToLoad);

                    if (loadedAssets == assetsToLoad)
                    {
                        // onComplete runs before the final log line.
                        onComplete?.Invoke();
                        SOLogger.Log("All assets loaded.", this);
                    }
                };
            }
        }

        public virtual void UnloadAssets()
        {
            foreach (var reference in _loadedAssets.Keys)
            {
                reference.ReleaseAsset();
                SOLogger.Log($"Asset released: {reference.RuntimeKey}", this);
            }

            // Cleared after releasing, so a second call releases nothing.
            _loadedAssets.Clear();
        }

        public bool IsAssetLoaded(AssetReferenceT<T> reference) =>
            _loadedAssets.ContainsKey(reference);

        public string GetAssetInfo() => $"Handler: {assetReferences.Length} assets";
    }
}
