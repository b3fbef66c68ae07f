using System;
using System.Linq;
using Pelrimex.Data;
using Pelrimex.UI.StoryMenu;
using UnityEngine;

namespace Pelrimex {
    /// <summary>
    /// Lives in the bootstrap scene, which stays loaded, and hands its managers to every other
    /// scene through statics.
    /// </summary>
    public class GlobalManager : MonoBehaviour {
        [SerializeField] private AddressableManager _addressableManager;
        [SerializeField] private PurchaseManager _purchaseManager;
        [SerializeField] private UnityGameServicesInitializer _unityGameServicesInitializer;
        [SerializeField] private WorldList _worldList;
        [SerializeField] private CardData _cardData;
        [SerializeField] private LoadingCanvas _loadingCanvas;
        [SerializeField] private Camera _camera;

        public static AddressableManager AddressableManager { get; private set; }
        public static SaveManager SaveManager { get; private set; }
        public static SettingsManager SettingsManager { get; private set; }
        public static PurchaseManager PurchaseManager { get; private set; }
        public static UnityGameServicesInitializer UnityGameServicesInitializer { get; private set; }
        public static WorldList WorldList { get; private set; }
        public static CardData CardData { get; private set; }
        public static LoadingCanvas LoadingCanvas { get; private set; }
        public static Camera Camera { get; private set; }

        private void Awake() {
            AddressableManager = _addressableManager;
            PurchaseManager = _purchaseManager;
            UnityGameServicesInitializer = _unityGameServicesInitializer;
            WorldList = _worldList;
            CardData = _cardData;
            LoadingCanvas = _loadingCanvas;
            Camera = _camera;
            SettingsManager = new SettingsManager();
            SaveManager = new SaveManager(_worldList);
        }

        /// <summary>
        /// A quickboot leaves the scene it started in running. Otherwise "--map" on the command
        /// line plays that map file as world -1, in test mode, and anything else opens the main menu.
        /// </summary>
        private void Start() {
            if (GlobalInitializer.QuickBoot) return;

            if (Environment.GetCommandLineArgs().Contains("--map")) {
                SaveManager.Current.InTest = true;
                AddressableManager.LoadLevel(-1, -1);
            } else {
                AddressableManager.LoadMainMenu();
            }
        }

        /// <summary>
        /// Keeps what changed since the last scene load, as a save happens only on a load.
        /// </summary>
        private void OnApplicationQuit() {
            SaveManager.MaybeSaveGame();
        }

        /// <summary>
        /// One entry of stars per unlocked level, 0 for a level not yet cleared.
        /// </summary>
        public static MenuWorldData GetMenuWorldData(int world) {
            var names = WorldList.Worlds[world].LevelNames;
            var save = SaveManager.Current.Worlds[world];
            var data = new MenuWorldData {
                World = world,
                TotalLevels = names.Length,
                LevelsCleared = save.Stars.Count,
                StarsCollected = save.Stars.Values.Sum(),
                StoryLevelsSeen = save.StoryLevelsSeen,
                Nudged = save.Nudged
            };
            for (int i = 0; i < save.LevelsUnlocked; i++) {
                data.UnlockedLevelsStars.Add(save.Stars.TryGetValue(names[i], out var stars) ? stars : 0);
            }
            return data;
        }
    }
}
