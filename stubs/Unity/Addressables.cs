// Stand-in for the Addressables package. The content catalog is the JSON that a game's build makes,
// at Addressables.RuntimePath/catalog.json:
//   { "bundles": [ { "name", "url", "size", "labels": [...] } ],
//     "assets":  [ { "key", "bundle", "type", "name" } ] }     (no bundle: a local asset)
// A bundle is fetched by a UnityWebRequest to which Addressables.WebRequestOverride is applied, and
// its bytes are kept in the cache folder persistentDataPath/UnityCache. Its bytes are not read: an
// asset is made from its catalog entry (type and name), once per key while it is held.
// DownloadDependenciesAsync fetches one bundle a frame; the other operations finish at once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine.AddressableAssets.ResourceProviders;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    /// <summary>
    /// Only the fraction is kept; the Addressables DownloadStatus also gives total and downloaded
    /// bytes and IsDone.
    /// </summary>
    public struct DownloadStatus
    {
        public float Percent;
    }

    internal sealed class Operation
    {
        private readonly List<(Delegate key, Action call)> completed = new List<(Delegate, Action)>();

        internal AsyncOperationStatus status;
        internal object result;
        internal Exception exception;
        internal string debugName;
        internal float percent;

        internal bool IsDone => status != AsyncOperationStatus.None;

        internal void Complete(object value, Exception error)
        {
            result = value;
            exception = error;
            status = error == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            foreach ((Delegate _, Action call) in completed.ToArray())
            {
                call();
            }
            completed.Clear();
        }

        /// <summary>
        /// Runs the call at once when the operation is already done.
        /// </summary>
        internal void OnCompleted(Delegate key, Action call)
        {
            if (IsDone)
            {
                call();
            }
            else
            {
                completed.Add((key, call));
            }
        }

        internal void RemoveCompleted(Delegate key)
        {
            completed.RemoveAll(c => c.key == key);
        }
    }

    /// <summary>
    /// Yielding a handle waits until the operation is done.
    /// </summary>
    public struct AsyncOperationHandle : IEnumerator
    {
        internal readonly Operation op;

        internal AsyncOperationHandle(Operation op)
        {
            this.op = op;
        }

        public bool IsDone => op.IsDone;
        public AsyncOperationStatus Status => op.status;
        public Exception OperationException => op.exception;

        public DownloadStatus GetDownloadStatus()
        {
            return new DownloadStatus { Percent = op.percent };
        }

        object IEnumerator.Current => null;

        bool IEnumerator.MoveNext()
        {
            return !op.IsDone;
        }

        void IEnumerator.Reset()
        {
        }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        internal readonly Operation op;

        internal AsyncOperationHandle(Operation op)
        {
            this.op = op;
        }

        public AsyncOperationStatus Status => op.status;
        public Exception OperationException => op.exception;
        public TObject Result => op.result is TObject result ? result : default;
        public string DebugName => op.debugName;

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                AsyncOperationHandle<TObject> handle = this;
                op.OnCompleted(value, () => value(handle));
            }
            remove => op.RemoveCompleted(value);
        }

        object IEnumerator.Current => null;

        bool IEnumerator.MoveNext()
        {
            return !op.IsDone;
        }

        void IEnumerator.Reset()
        {
        }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        public Scene Scene { get; internal set; }
    }
}

namespace UnityEngine.AddressableAssets.ResourceProviders
{
    /// <summary>
    /// The content catalog of the game's build.
    /// </summary>
    internal sealed class ContentCatalog
    {
        public List<Bundle> bundles { get; set; } = new List<Bundle>();
        public List<Asset> assets { get; set; } = new List<Asset>();

        internal sealed class Bundle
        {
            public string name { get; set; }
            public string url { get; set; }
            public long size { get; set; }
            public List<string> labels { get; set; } = new List<string>();
        }

        internal sealed class Asset
        {
            public string key { get; set; }
            public string bundle { get; set; }
            public string type { get; set; }
            public string name { get; set; }
        }

        internal static ContentCatalog Load()
        {
            string path = Path.Combine(Addressables.RuntimePath, "catalog.json");
            if (!File.Exists(path))
            {
                Debug.LogError($"Content catalog not found at {path}");
                return new ContentCatalog();
            }
            return JsonConvert.DeserializeObject<ContentCatalog>(File.ReadAllText(path));
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key) : base($"No Location found for Key={key}")
        {
        }
    }

    public static class Addressables
    {
        /// <summary>
        /// Union is the only mode here, and the mode passed in is ignored; Addressables also has
        /// None, UseFirst and Intersection.
        /// </summary>
        public enum MergeMode
        {
            Union
        }

        private static ContentCatalog catalog;
        private static readonly Dictionary<string, (Object asset, int count)> loaded = new Dictionary<string, (Object, int)>();
        private static MonoBehaviour runner;

        public static Action<UnityWebRequest> WebRequestOverride { get; set; }

        public static string RuntimePath => Path.Combine(Application.streamingAssetsPath, "aa");

        private static ContentCatalog Catalog => catalog ??= ContentCatalog.Load();

        public static AsyncOperationHandle<long> GetDownloadSizeAsync(object key)
        {
            List<ContentCatalog.Bundle> bundles = BundlesFor(new[] { key });
            return Finished<long>(bundles?.Where(b => !IsCached(b)).Sum(b => b.size), bundles == null ? new InvalidKeyException(key) : null);
        }

        /// <summary>
        /// Fetches the bundles that carry any of the labels and are not cached, one a frame.
        /// </summary>
        public static AsyncOperationHandle DownloadDependenciesAsync(IEnumerable keys, MergeMode mode, bool autoReleaseHandle)
        {
            var op = new Operation { debugName = "DownloadDependencies" };
            List<ContentCatalog.Bundle> bundles = BundlesFor(keys.Cast<object>());
            if (bundles == null)
            {
                op.Complete(null, new InvalidKeyException(string.Join(", ", keys.Cast<object>())));
            }
            else
            {
                // autoReleaseHandle is ignored, so the handle stays valid, where Addressables
                // would release it once it completes.
                Runner.StartCoroutine(Download(op, bundles.Where(b => !IsCached(b)).ToList()));
            }
            return new AsyncOperationHandle(op);
        }

        public static AsyncOperationHandle<bool> ClearDependencyCacheAsync(IEnumerable keys, bool autoReleaseHandle)
        {
            foreach (ContentCatalog.Bundle bundle in BundlesFor(keys.Cast<object>()) ?? new List<ContentCatalog.Bundle>())
            {
                File.Delete(CachePath(bundle));
            }
            // autoReleaseHandle is ignored here as well.
            return Finished<bool>(true, null);
        }

        public static void Release<TObject>(TObject obj)
        {
            if (!ReleaseAsset(obj as Object))
            {
                Debug.LogError("Addressables.Release was called on an object that Addressables was not previously aware of. Thus nothing is being released");
            }
        }

        public static void Release(AsyncOperationHandle handle)
        {
            // A download handle's result is true, not an Object, so this releases nothing; in
            // Addressables it releases the bundles the download loaded.
            ReleaseAsset(handle.op.result as Object);
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            ReleaseAsset(handle.op.result as Object);
        }

        internal static bool ReleaseAsset(Object asset)
        {
            string key = loaded.FirstOrDefault(entry => ReferenceEquals(entry.Value.asset, asset)).Key;
            if (asset is null || key == null)
            {
                return false;
            }
            int count = loaded[key].count - 1;
            if (count > 0)
            {
                loaded[key] = (asset, count);
            }
            else
            {
                loaded.Remove(key);
                Object.Destroy(asset);
            }
            return true;
        }

        internal static AsyncOperationHandle<T> LoadAssetAsync<T>(string key)
        {
            Exception error = Locate(key, typeof(T).Name, out ContentCatalog.Asset asset, out string provider);
            Object result = error == null ? Acquire(key, typeof(T), asset.name) : null;
            return Finished<T>(result, error, $"{provider}<{typeof(T).Name}>({asset?.name ?? key})");
        }

        internal static AsyncOperationHandle<SceneInstance> LoadSceneAsync(string key, LoadSceneMode mode)
        {
            Exception error = Locate(key, "Scene", out ContentCatalog.Asset asset, out string provider);
            object result = error == null ? new SceneInstance { Scene = SceneManager.Load(asset.name, mode) } : null;
            return Finished<SceneInstance>(result, error, $"{provider}<Scene>({asset?.name ?? key})");
        }

        /// <summary>
        /// Finds the asset and makes its bundle available: none for a local asset, else the cached
        /// copy, else a download now (the "RemoteProvider").
        /// </summary>
        private static Exception Locate(string key, string type, out ContentCatalog.Asset asset, out string provider)
        {
            provider = "LocalProvider";
            asset = Catalog.assets.FirstOrDefault(a => a.key == key && a.type == type);
            if (asset == null)
            {
                return new InvalidKeyException(key);
            }
            if (string.IsNullOrEmpty(asset.bundle))
            {
                return null;
            }
            string bundleName = asset.bundle;
            ContentCatalog.Bundle bundle = Catalog.bundles.FirstOrDefault(b => b.name == bundleName);
            if (bundle == null)
            {
                return new InvalidKeyException(bundleName);
            }
            if (IsCached(bundle))
            {
                provider = "CacheProvider";
                return null;
            }
            provider = "RemoteProvider";
            string error = Fetch(bundle);
            return error == null ? null : new Exception(error);
        }

        private static Object Acquire(string key, Type type, string name)
        {
            loaded.TryGetValue(key, out (Object asset, int count) entry);
            if (entry.asset == null)
            {
                entry.asset = typeof(ScriptableObject).IsAssignableFrom(type)
                    ? Host.Asset(type, a => a.name = name)
                    : (Object)Activator.CreateInstance(type, true);
                entry.asset.name = name;
            }
            loaded[key] = (entry.asset, entry.count + 1);
            return entry.asset;
        }

        private static IEnumerator Download(Operation op, List<ContentCatalog.Bundle> bundles)
        {
            long total = bundles.Sum(b => b.size);
            long downloaded = 0;
            foreach (ContentCatalog.Bundle bundle in bundles)
            {
                yield return null;
                string error = Fetch(bundle);
                if (error != null)
                {
                    op.Complete(null, new Exception(error));
                    yield break;
                }
                downloaded += bundle.size;
                op.percent = total > 0 ? (float)downloaded / total : 1f;
            }
            op.percent = 1f;
            op.Complete(true, null);
        }

        /// <summary>
        /// Downloads the bundle into the cache; gives the error, or null.
        /// </summary>
        private static string Fetch(ContentCatalog.Bundle bundle)
        {
            using UnityWebRequest request = UnityWebRequest.Get(bundle.url);
            WebRequestOverride?.Invoke(request);
            request.SendWebRequest();
            if (request.result != UnityWebRequest.Result.Success)
            {
                return $"Unable to load asset bundle from : {bundle.url}\nUnityWebRequest result : {request.result} : {request.error}";
            }
            Directory.CreateDirectory(Path.GetDirectoryName(CachePath(bundle)));
            File.WriteAllBytes(CachePath(bundle), request.downloadHandler.data);
            return null;
        }

        /// <summary>
        /// The bundles that carry any of the labels; null when a label is on none.
        /// </summary>
        private static List<ContentCatalog.Bundle> BundlesFor(IEnumerable<object> labels)
        {
            var bundles = new List<ContentCatalog.Bundle>();
            foreach (string label in labels.Select(l => l?.ToString()))
            {
                List<ContentCatalog.Bundle> labelled = Catalog.bundles.Where(b => b.labels.Contains(label)).ToList();
                if (labelled.Count == 0)
                {
                    return null;
                }
                bundles.AddRange(labelled.Except(bundles));
            }
            return bundles;
        }

        private static string CachePath(ContentCatalog.Bundle bundle)
        {
            return Path.Combine(Application.persistentDataPath, "UnityCache", bundle.name);
        }

        private static bool IsCached(ContentCatalog.Bundle bundle)
        {
            return File.Exists(CachePath(bundle));
        }

        private static AsyncOperationHandle<T> Finished<T>(object result, Exception error, string debugName = null)
        {
            var op = new Operation { debugName = debugName ?? typeof(T).Name, percent = 1f };
            op.Complete(result, error);
            return new AsyncOperationHandle<T>(op);
        }

        private static MonoBehaviour Runner
        {
            get
            {
                if (runner == null)
                {
                    var gameObject = new GameObject("Addressables");
                    Object.DontDestroyOnLoad(gameObject);
                    runner = gameObject.AddComponent<ResourceManagerRunner>();
                }
                return runner;
            }
        }

        private sealed class ResourceManagerRunner : MonoBehaviour
        {
        }

        internal static void Reset()
        {
            catalog = null;
            loaded.Clear();
            runner = null;
            WebRequestOverride = null;
        }
    }

    [Serializable]
    public class AssetReference
    {
        private Operation operation;

        public AssetReference(string guid)
        {
            AssetGUID = guid;
        }

        public string AssetGUID { get; }
        public virtual object RuntimeKey => AssetGUID;

        public AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            // A second load overwrites the kept operation; Addressables refuses, with an error, to
            // load a reference that is already loaded.
            AsyncOperationHandle<TObject> handle = Addressables.LoadAssetAsync<TObject>(AssetGUID);
            operation = handle.op;
            return handle;
        }

        public AsyncOperationHandle<SceneInstance> LoadSceneAsync(LoadSceneMode loadMode, bool activateOnLoad = true, int priority = 100)
        {
            // activateOnLoad and priority are ignored, unlike in Addressables.
            AsyncOperationHandle<SceneInstance> handle = Addressables.LoadSceneAsync(AssetGUID, loadMode);
            operation = handle.op;
            return handle;
        }

        /// <summary>
        /// Releases what the last load gave; the asset is unloaded when nothing else holds it.
        /// </summary>
        public void ReleaseAsset()
        {
            if (operation == null)
            {
                Debug.LogWarning("Cannot release a null or unloaded asset.");
                return;
            }
            Addressables.ReleaseAsset(operation.result as Object);
            operation = null;
        }
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid)
        {
        }
    }
}
