using System;
using System.Collections.Generic;
using Pelrimex.Data;

namespace Pelrimex {
    /// <summary>
    /// The player's progress. Current is loaded when the manager is made and written by
    /// MaybeSaveGame; levels are keyed by their names in the WorldList.
    /// </summary>
    public class SaveManager {
        public class SaveData {
            public WorldSaveData[] Worlds;
            public int CurrentWorld;
            public int CurrentLevel;
            /// <summary>
            /// Set while a map from a file is played; nothing is saved then.
            /// </summary>
            public bool InTest;
            public List<int> CardsSeen = new List<int>();
        }

        public class WorldSaveData {
            public Dictionary<string, int> Stars = new Dictionary<string, int>();
            public bool Nudged;
            public int LevelsUnlocked;
            /// <summary>
            /// The 1-based Level of each story entry seen.
            /// </summary>
            public List<int> StoryLevelsSeen = new List<int>();
        }

        public static SaveData Current { get; private set; }
        /// <summary>
        /// (level, world) of each level won.
        /// </summary>
        public static event Action<int, int> OnLevelComplete;

        private readonly WorldList _worldList;

        public SaveManager(WorldList worldList) {
            _worldList = worldList;
            Current = SaveDataLoader.Load() ?? NewSave();
        }

        /// <summary>
        /// A new save has every world locked but the first level of world 0.
        /// </summary>
        private SaveData NewSave() {
            var data = new SaveData { Worlds = new WorldSaveData[_worldList.Worlds.Count] };
            for (int i = 0; i < data.Worlds.Length; i++) {
                data.Worlds[i] = new WorldSaveData();
            }
            data.Worlds[0].LevelsUnlocked = 1;
            return data;
        }

        public void MaybeSaveGame() {
            if (!Current.InTest) {
                SaveDataLoader.Save(Current);
            }
        }

        public void SeeStory(int world, int level) {
            if (!Current.Worlds[world].StoryLevelsSeen.Contains(level)) {
                Current.Worlds[world].StoryLevelsSeen.Add(level);
            }
        }

        public void UnlockAllLevels() {
            for (int i = 0; i < Current.Worlds.Length; i++) {
                Current.Worlds[i].LevelsUnlocked = _worldList.Worlds[i].LevelNames.Length;
            }
        }

        public void ClearAllSavedata() {
            Current = NewSave();
            MaybeSaveGame();
        }

        public bool HasCompletedLevel(int world, int level) {
            return Current.Worlds[world].Stars.ContainsKey(_worldList.Worlds[world].LevelNames[level]);
        }

        /// <summary>
        /// Keeps the best stars of the level and unlocks the next level, or after a world's last
        /// level the first level of the next world.
        /// </summary>
        public void UpdateLevel(int world, int level, int stars) {
            var save = Current.Worlds[world];
            var names = _worldList.Worlds[world].LevelNames;
            if (!save.Stars.TryGetValue(names[level], out var best) || stars > best) {
                save.Stars[names[level]] = stars;
            }

            if (level + 1 < names.Length) {
                save.LevelsUnlocked = Math.Max(save.LevelsUnlocked, level + 2);
            } else if (world + 1 < Current.Worlds.Length) {
                Current.Worlds[world + 1].LevelsUnlocked = Math.Max(Current.Worlds[world + 1].LevelsUnlocked, 1);
            }

            OnLevelComplete?.Invoke(level, world);
        }

        /// <summary>
        /// Returns whether the card was seen before; markSeen false only asks.
        /// </summary>
        public bool ShowCardCheck(CardReference card, bool markSeen = true) {
            var seen = Current.CardsSeen.Contains(card);
            if (!seen && markSeen) {
                Current.CardsSeen.Add(card);
            }
            return seen;
        }

        /// <summary>
        /// Moves to the next level, or to the next world's first level. Every world after the
        /// first is paid, so without the purchase the last level of a world stays current.
        /// </summary>
        public void NextLevel() {
            if (Current.CurrentLevel + 1 < _worldList.Worlds[Current.CurrentWorld].LevelNames.Length) {
                Current.CurrentLevel++;
            } else if (Current.CurrentWorld + 1 < Current.Worlds.Length && PurchaseManager.HasPurchased) {
                Current.CurrentWorld++;
                Current.CurrentLevel = 0;
            }
        }
    }
}
