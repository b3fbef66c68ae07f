/*
 * Runs the game's loading transitions on a MEC Timing instance. Each public entry point sets the
 * static Loading flag and starts a coroutine. That coroutine fades LoadingCanvas to opaque, loads
 * an Addressables scene and a world's data side by side, saves, then clears Loading and fades back
 * out. LoadScene swaps one additive scene for another and reports progress to LoadingCanvas.
 * LoadWorld holds at most one WorldData's addressable and caches its WorldDataA. Load requests
 * made while Loading is true are refused, but GetWorldDataA callbacks wait for it to clear.
 */
using System;
using System.Collections.Generic;
using Pelrimex.Data;
using MEC;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace Pelrimex {
    public class AddressableManager : MonoBehaviour {
        [SerializeField] private AssetReference _mainMenuScene;
        [SerializeField] private AssetReference _gameScene;
        [SerializeField] private Timing _timing;
        public Timing Timing => _timing;

        /// <summary>
        /// Reads -1 when no world's assets are held.
        /// </summary>
        public int LoadedWorldNumber => _loadedWorld ? _loadedWorld.WorldNumber : -1;

        private AssetReference _loadedReference;
        private AsyncOperationHandle<SceneInstance> _instanceOperation;
        /// <summary>
        /// Static counter used only to number fade log lines, so overlapping fades can be told
        /// apart.
        /// </summary>
        private static int _fadingId;
        private WorldData _loadedWorld;
        private WorldDataA _worldDataA;

        /// <summary>
        /// Cleared only at the end of the Do coroutines, so every load request is refused until the
        /// current one finishes.
        /// </summary>
        public static bool Loading { get; private set; }

        public CoroutineHandle LoadMainMenu() {
            // Returns a default handle rather than queuing the request.
            if (Loading) return default;
            Loading = true;

            return _timing.RunCoroutineOnInstance(DoLoadMainMenu());
        }
        
        public CoroutineHandle LoadLevel(int world, int level) {
            if (Loading) {
                Debug.LogWarning($"Tried to load {world}-{level}, but was already loading a level");
                return default;
            }
            Loading = true;

            SaveManager.Current.CurrentWorld = world;
            SaveManager.Current.CurrentLevel = level;

            // Both values are stored even when negative; a negative world makes LoadWorld release
            // the held world assets.
            if (world >= 0 || level >= 0) {
                Debug.Log($"Setting current world and level to {world}-{level}");
            } else {
                Debug.Log("Setting current world and level to -1");
            }

            return _timing.RunCoroutineOnInstance(DoLoadGameScene(world));
        }

        /// <summary>
        /// If a load is running, the callback waits for it. With data held, or on a normal boot,
        /// the callback runs at once, possibly with null. On a quick boot with nothing loaded,
        /// world 0 is loaded first.
        /// </summary>
        public void GetWorldDataA(Action<WorldDataA> callback) {
            if (Loading) {
                _timing.RunCoroutineOnInstance(GetWorldDataAAfterLoading(callback));
            } else {
                if (_worldDataA != null || !GlobalInitializer.QuickBoot) {
                    callback?.Invoke(_worldDataA);
                } else {
                    Loading = true;
                    // Loading is set before this starts, so the waiter started next sees it true
                    // and holds the callback until world 0 is in.
                    _timing.RunCoroutineOnInstance(DoLoadWorldOnly(0));
                    _timing.RunCoroutineOnInstance(GetWorldDataAAfterLoading(callback));
                    return;
                }
            }
        }

        private IEnumerator<float> GetWorldDataAAfterLoading(Action<WorldDataA> callback) {
            while (Loading) {
                // MEC treats negative infinity as a one-frame wait, so this polls once per frame.
                yield return float.NegativeInfinity;
            }
            callback(_worldDataA);
        }

        private IEnumerator<float> DoLoadMainMenu() {
            Debug.Log("Loading main menu scene");

            // The screen is covered before the scene swap so the swap is not seen.
            var fade = _timing.RunCoroutineOnInstance(StartFading(1f));
            if (Timing.IsValidAndRunning(fade)) {
                yield return Timing.WaitUntilDone(fade);
            }
            
            var load = _timing.RunCoroutineOnInstance(LoadScene(_mainMenuScene));
            // Passing -1 releases the world assets while the menu scene loads in parallel.
            var unload = _timing.RunCoroutineOnInstance(LoadWorld(-1));
            
            // The save runs while both loads are still in progress.
            GlobalManager.SaveManager.MaybeSaveGame();

            if (Timing.IsValidAndRunning(load)) {
                Debug.Log("Waiting until main menu scene is loaded");
                
                yield return Timing.WaitUntilDone(load);

                Debug.Log("Finished waiting until main menu scene is loaded");
            }

            if (Timing.IsValidAndRunning(unload)) {
                Debug.Log("Waiting until addressables are unloaded");
                yield return Timing.WaitUntilDone(unload);
                Debug.Log("Finished waiting until addressables are unloaded");
            }
            
            Debug.Log("Finished loading main menu scene");
            // Loading is cleared before the fade out, so waiting GetWorldDataA callbacks run while
            // the overlay still covers the screen.
            Loading = false;
            _timing.RunCoroutineOnInstance(StartFading(0f));
        }

        private IEnumerator<float> StartFading(float target) {
            int fadingId = _fadingId++;
            Debug.Log($"#{fadingId:000} Fading until {target}");
            
            var loadingCanvas = GlobalManager.LoadingCanvas;
            loadingCanvas.Target = target;
            loadingCanvas.gameObject.SetActive(true);

            // Skips one frame so the canvas's Update has run after activation before alpha is
            // compared.
            yield return float.NegativeInfinity;

            // The small tolerance ends the loop once MoveTowards lands on the target.
            while (Mathf.Abs(loadingCanvas.Target - loadingCanvas.Alpha) > 0.0001f) {
                yield return float.NegativeInfinity;
            }
            
            Debug.Log($"#{fadingId:000} Fading finished ({loadingCanvas.Alpha})");
        }

        private IEnumerator<float> DoLoadGameScene(int world) {
            Debug.Log($"Loading game scene for world {world}");
            
            var fadeToBlack = _timing.RunCoroutineOnInstance(StartFading(1f));
            while (Timing.IsValidAndRunning(fadeToBlack)) {
                yield return float.NegativeInfinity;
            }

            var load = _timing.RunCoroutineOnInstance(LoadScene(_gameScene));
            var loadWorldData = _timing.RunCoroutineOnInstance(LoadWorld(world));
            
            GlobalManager.SaveManager.MaybeSaveGame();
            
            if (Timing.IsValidAndRunning(load)) {
                yield return Timing.WaitUntilDone(load);
            }
            if (Timing.IsValidAndRunning(loadWorldData)) {
                yield return Timing.WaitUntilDone(loadWorldData);
            }
            
            Loading = false;
            _timing.RunCoroutineOnInstance(StartFading(0f));
        }

        /// <summary>
        /// Loads world data with no scene change or fade; only GetWorldDataA starts this, for quick
        /// boots.
        /// </summary>
        private IEnumerator<float> DoLoadWorldOnly(int world) {
            var loadWorld = _timing.RunCoroutineOnInstance(LoadWorld(world));
            yield return Timing.WaitUntilDone(loadWorld);
            Loading = false;
        }

        private IEnumerator<float> LoadScene(AssetReference sceneRef) {
            // Loading the scene that is already open does nothing, so no fade-hidden reload
            // happens.
            if (_loadedReference == sceneRef) {
                yield break;
            }
            
            if (_loadedReference == null) {
                if (GlobalInitializer.QuickBoot) {
                    // We were loaded via quickboot from within a scene
                    // In this case, the Addressable initializes a second copy of all in-scene preexisting objects
                    // We solve this problem by unloading everything else, and taking over the persistent scene
                    yield return Timing.WaitUntilDone(_timing.RunCoroutineOnInstance(UnloadAllExceptBootstrapper()));
                }
                
                Debug.Log("Loading main menu scene for the first time");
                
                // Loads additively without activating it (priority 100); activation is done below
                // so its progress can be shown.
                _instanceOperation = sceneRef.LoadSceneAsync(LoadSceneMode.Additive, false, 100);
            } else {
                Debug.Log("Unloading open scene and loading new scene");
                
                // Passing true lets Addressables release the old scene's handle once it is
                // unloaded.
                var unloadHandle = Addressables.UnloadSceneAsync(_instanceOperation, true);
                    
                // The new load starts before the unload finishes, so both overlap.
                _instanceOperation = sceneRef.LoadSceneAsync(LoadSceneMode.Additive, false, 100);
                while (!unloadHandle.IsDone && unloadHandle.PercentComplete < 1) {
                    // Progress bands are unload 0 to 0.5, load 0.5 to about 0.83, and activation
                    // about 0.83 to 1. For example, loading at 60% shows 0.6/3+0.5 = 0.7.
                    LoadingCanvas.Progress = unloadHandle.PercentComplete / 2;
                    LoadingCanvas.ProgressMessage = $"Unloading scene: {unloadHandle.PercentComplete * 100:0}%";
                    yield return float.NegativeInfinity;
                }

                Debug.Log("Finished unloading open scene");
            }

            _loadedReference = sceneRef;
            
            // On a first load no unload happened, so the bar jumps straight into the 0.5 band.
            while (!_instanceOperation.IsDone && _instanceOperation.PercentComplete < 1) {
                LoadingCanvas.Progress = _instanceOperation.PercentComplete / 3 + 0.5f;
                LoadingCanvas.ProgressMessage = $"Loading scene: {_instanceOperation.PercentComplete * 100:0}%";
                yield return float.NegativeInfinity;
            }
            Debug.Log("Finished loading scene, now activating");

            var scene = _instanceOperation.Result;

            var activateOp = scene.ActivateAsync();
            // A null activation operation skips straight to the isLoaded wait.
            while (activateOp != null && !activateOp.isDone && activateOp.progress < 1) {
                LoadingCanvas.Progress = activateOp.progress / 6 + 5f/6;
                LoadingCanvas.ProgressMessage = $"Activating scene: {activateOp.progress * 100:0}%";
                yield return float.NegativeInfinity;
            }

            Debug.Log("Finished activating scene");

            int frames = 0;
            // Activation can report done a few frames before Unity marks the scene loaded, and
            // SetActiveScene needs a loaded scene.
            while (!scene.Scene.isLoaded) {
                frames++;
                LoadingCanvas.ProgressMessage = $"Waiting for unity to catch up: {frames} frames";
                yield return float.NegativeInfinity;
            }
            
            if (frames > 0) {
                Debug.Log($"Had to wait {frames} extra frames for scene activation!");
            }
            
            // Making the new scene active makes it the default scene for objects created
            // afterwards.
            SceneManager.SetActiveScene(scene.Scene);
        }

        private IEnumerator<float> UnloadAllExceptBootstrapper() {
            var operations = new List<AsyncOperation>();
            for (int i = 0; i < SceneManager.sceneCount; i++) {
                var scene = SceneManager.GetSceneAt(i);
                if (scene.buildIndex == 0) continue;  // Don't unload the bootstrap scene itself
                // Unloads by build index; the operations are started together and awaited one by
                // one below.
                operations.Add(SceneManager.UnloadSceneAsync(scene.buildIndex));
            }

            foreach (var operation in operations) {
                if (!operation.isDone) {
                    yield return Timing.WaitUntilDone(operation);
                }
            }
        }

        private IEnumerator<float> LoadWorld(int world) {
            // A negative world releases the held asset and clears both caches, which is how
            // returning to the menu frees world data.
            if (world < 0) {
                if (_loadedWorld) {
                    _loadedWorld.Addressables.ReleaseAsset();
                }

                _loadedWorld = null;
                _worldDataA = null;
                Debug.Log($"Unloaded addressables");
                yield break;
            }
            if (_loadedWorld) {
                // Same world already loaded, just keep it
                if (world == _loadedWorld.WorldNumber) {
                    Debug.Log($"Addressables for world {world} already loaded");
                    yield break;
                }
                
                Debug.Log($"Unloading old world {_loadedWorld.WorldNumber} to load new one");
                // Another world loaded, unload
                _loadedWorld.Addressables.ReleaseAsset();
                _loadedWorld = null;
                _worldDataA = null;
            }

            Debug.Log($"Loading addressables for world {world}");

            // The world number indexes WorldList.Worlds directly, so it must be within that list's
            // range.
            _loadedWorld = GlobalManager.WorldList.Worlds[world];

            var loadOp = _loadedWorld.Addressables.LoadAssetAsync<WorldDataA>();
            while (!loadOp.IsDone) {
                yield return float.NegativeInfinity;
            }

            // Cached for LoadedWorldNumber and GetWorldDataA until the next world change or
            // unload.
            _worldDataA = loadOp.Result;
            Debug.Log($"Finished loading addressables for world {world}");
        }
    }
}
