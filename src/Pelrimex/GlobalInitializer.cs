/*
 * Runs before the first scene loads to find out whether the game began in the bootstrap scene
 * (build index 0). If not, it sets QuickBoot and, when the bootstrap scene is not already open,
 * loads it additively alongside the open scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Pelrimex {
    public static class GlobalInitializer {
        /// <summary>
        /// AddressableManager reads this to unload duplicate scenes and to load world 0 on demand.
        /// </summary>
        public static bool QuickBoot { get; private set; }
        
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void Initialize() {
            Debug.Log($"Default savefile is {SaveDataLoader.GetNativeSaveLocation()}");
            
            var activeScene = SceneManager.GetActiveScene();
            if (activeScene.buildIndex == 0) {
                Debug.Log("Game started regularly");
                return;
            }
            
            QuickBoot = true;
            
            for (int i = 0; i < SceneManager.sceneCount; i++) {
                var scene = SceneManager.GetSceneAt(i);
                if (scene.buildIndex == 0) {
                    Debug.Log("Quickboot with bootstrapper present");
                    return;
                }
            }

            Debug.Log("Quickboot without bootstrapper present");
            SceneManager.LoadScene(0, LoadSceneMode.Additive);
        }
    }
}
