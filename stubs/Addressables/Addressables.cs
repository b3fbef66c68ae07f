// Stand-in for Unity's Addressables package (UnityEngine.AddressableAssets and UnityEngine.ResourceManagement;
// not rebuilt here): an AssetReference is a key that the program registers (Engine.RegisterAsset,
// Engine.RegisterSceneAsset); loading an asset or a scene, activating and unloading a scene finish over frames.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public partial class AssetReference
    {
        internal static readonly Dictionary<string, object> assets = new();
        internal static readonly Dictionary<string, int> sceneKeys = new();
        string key;

        public AssetReference(string key) { this.key = key; }

        public AsyncOperationHandle<T> LoadAssetAsync<T>()
        {
            if (!assets.TryGetValue(key, out var asset)) Debug.LogError($"InvalidKeyException: no asset registered under the key '{key}'");
            var op = new AsyncOperation(2, null) { result = asset is T ? asset : null };
            return new AsyncOperationHandle<T>(op);
        }

        // The scene is built when it is activated: at the end of loading, or by SceneInstance.ActivateAsync.
        public AsyncOperationHandle<SceneInstance> LoadSceneAsync(LoadSceneMode loadMode, bool activateOnLoad, int priority)
        {
            if (!sceneKeys.TryGetValue(key, out int index)) throw new ArgumentException($"No scene registered under the key '{key}'");
            var instance = new SceneInstance(new SceneData(index, Scenes.registered[index].name), loadMode);
            AsyncOperation op = null;
            op = new AsyncOperation(3, () =>
            {
                op.result = instance;
                if (activateOnLoad) instance.Activate();
            });
            return new AsyncOperationHandle<SceneInstance>(op);
        }

        /// <summary>
        /// Does nothing in this stub, whereas Addressables releases the asset this reference
        /// loaded.
        /// </summary>
        public void ReleaseAsset() { }
    }

    public static class Addressables
    {
        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(AsyncOperationHandle<SceneInstance> handle, bool autoReleaseHandle)
        {
            var instance = handle.Result;
            // The autoReleaseHandle argument is ignored here; in Addressables, true releases the
            // handle once the unload is done.
            var op = new AsyncOperation(2, () => { if (instance.Scene.data is { } s && Scenes.loaded.Contains(s)) Scenes.Unload(s); });
            op.result = instance;
            return new AsyncOperationHandle<SceneInstance>(op);
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public partial struct AsyncOperationHandle<TObject>
    {
        readonly AsyncOperation op;
        internal AsyncOperationHandle(AsyncOperation op) { this.op = op; }

        public bool IsDone => op == null || op.isDone;
        public float PercentComplete => op == null ? 1 : op.progress;
        public TObject Result => op != null && op.isDone && op.result is TObject r ? r : default;
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public partial struct SceneInstance
    {
        readonly SceneData data;
        readonly LoadSceneMode mode;
        readonly AsyncOperation[] activation;   // shared by the copies of this struct

        internal SceneInstance(SceneData data, LoadSceneMode mode)
        {
            this.data = data;
            this.mode = mode;
            activation = new AsyncOperation[1];
        }

        public Scene Scene => new Scene(data);

        // Builds the scene over a couple of frames; once it is activated, the operation is already done.
        public AsyncOperation ActivateAsync()
        {
            if (activation[0] != null) return activation[0];
            var self = this;
            return activation[0] = new AsyncOperation(2, self.Build);
        }

        internal void Activate()
        {
            if (activation[0] != null) return;
            activation[0] = AsyncOperation.Completed();
            Build();
        }

        void Build()
        {
            if (mode == LoadSceneMode.Single)
                foreach (var s in Scenes.loaded.ToArray()) Scenes.Unload(s);
            Scenes.Build(data.buildIndex, data);
        }
    }
}
