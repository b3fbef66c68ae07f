/*
 * Bridges the game's progress to Steam achievements and stats once the Steam client starts. Start
 * initializes the client, replays the current save through UnlockFromSaveFile, then subscribes
 * UnlockFromLevel so later completions unlock as they happen. Both paths send achievements through
 * TryUnlockAchievement, which does nothing until Initialized is set. The reset count lives in a
 * static field that is loaded from Steam, incremented in memory, and written back at 100 and on
 * quit.
 */
using System;
using System.Collections.Generic;
using Pelrimex;
using Steamworks;
using UnityEngine;

namespace PelriMex.Steam
{
    public class SteamManager : MonoBehaviour
    {
        /// <summary>
        /// Set only after SteamClient.Init returns without throwing, so a failed start leaves every
        /// achievement call and the quit sync inert.
        /// </summary>
        public static bool Initialized = false;

        private const uint SteamAppId = 0;

        static string StarStatKey = "STARS_COLLECTED";
        static string ResetStatKey = "RESETS_COUNT";
        /// <summary>
        /// Seeded from the Steam stat in UnlockFromSaveFile, so resets accumulate across sessions
        /// instead of restarting at zero.
        /// </summary>
        static int resets = 0;

        /// <summary>
        /// Achievement values without an entry here, such as Resets or the three Stars values, make
        /// the indexer in TryUnlockAchievement throw KeyNotFoundException.
        /// </summary>
        public static Dictionary<Achievement, string> AchievementAPIKeys = new Dictionary<Achievement, string>()
        {
            {Achievement.Prologue, "PROLOGUE" },
            {Achievement.Crab, "CRAB" },
            {Achievement.Dragon, "DRAGON" },
            {Achievement.Beholder, "BEHOLDER" },
            {Achievement.HardLevel, "HARD_LEVEL" },
            { Achievement.Gargoyle, "GARGOYLE_DEATH" }
        };

        private void Start()
        {
            try
            {
                SteamClient.Init(SteamAppId, true);
                Debug.Log("Initialized Steam!");
                Initialized = true;
                // The save is replayed before subscribing, so progress made before Steam was
                // available is still credited.
                UnlockFromSaveFile(SaveManager.Current);

                SaveManager.OnLevelComplete += UnlockFromLevel;
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
        }

        public enum Achievement
        {
            Prologue,
            Crab,
            Dragon,
            Beholder,
            HardLevel,
            Resets,
            Gargoyle,
            StarsSome,
            StarsMany,
            StarsAll
        }

        public static void UnlockFromSaveFile(SaveManager.SaveData data)
        {
            foreach (var a in SteamUserStats.Achievements)
            {
                Debug.Log($"{a.Name} ({a.State})");
            }

            Debug.Log("Trying to unlock from save file");
            int starCount = 0;
            for (int i = 0; i < data.Worlds.Length; i++)
            {
                Debug.Log("Checking world: " + i);

                // Expects save worlds to line up by index with WorldList.Worlds, and each world to
                // have at least one level.
                var levels = GlobalManager.WorldList.Worlds[i].LevelNames;
                string lastLevel = levels[levels.Length - 1];

                if (data.Worlds[i].Stars.ContainsKey(lastLevel))
                {
                    // Replays finishing the last level: in a 25-level world the index is 24, which
                    // selects that world's boss achievement in UnlockFromLevel.
                    UnlockFromLevel(levels.Length - 1, i);
                }

                if (i > 3 && data.Worlds[i].Stars.Count > 0)
                {
                    // Any star in a world above index 3 counts as a cleared hard level, and level
                    // 0 is passed only to reach that branch.
                    UnlockFromLevel(0, i);
                }

                foreach (var s in data.Worlds[i].Stars.Values)
                {
                    starCount += s;
                }
            }

            Steamworks.Data.Stat starStat = new Steamworks.Data.Stat(StarStatKey);
            int steamStarCount = starStat.GetInt();
            // The stat is only ever raised, so a smaller local total never lowers Steam's record.
            if (starCount > steamStarCount)
            {
                starStat.Set(starCount);
                SteamUserStats.StoreStats();
            }

            Steamworks.Data.Stat resetStat = new Steamworks.Data.Stat(ResetStatKey);
            resets = resetStat.GetInt();
            Debug.Log($"Fetched resets: {resets}");
        }

        public static void UnlockFromLevel(int level, int world)
        {
            Debug.Log($"Unlocking from level {level} at world {world}");
            // Level 14 of world 0 grants only Prologue; for example, level 24 of world 5 grants
            // both HardLevel and Dragon.
            if (level == 14 && world == 0)
            {
                TryUnlockAchievement(Achievement.Prologue);
            } else
            {
                if (world > 3)
                {
                    TryUnlockAchievement(Achievement.HardLevel);
                }

                if (level == 24)
                {
                    switch (world)
                    {
                        case 1:
                        case 4:
                            TryUnlockAchievement(Achievement.Crab);
                            break;
                        case 2:
                        case 5:
                            TryUnlockAchievement(Achievement.Dragon);
                            break;
                        case 3:
                        case 6:
                            TryUnlockAchievement(Achievement.Beholder);
                            break;
                    }
                }
            }
        }

        public static void OnReset()
        {
            resets++;
            Debug.Log($"Reset, currently at {resets}");
            // Steam is written only when exactly 100 is reached; other counts reach Steam through
            // the comparison in OnApplicationQuit.
            if (resets == 100)
            {
                Steamworks.Data.Stat resetStat = new Steamworks.Data.Stat(ResetStatKey);
                resetStat.Set(resets);
                SteamUserStats.StoreStats();
            }
        }

        public static void TryUnlockAchievement(Achievement achievement)
        {
            if (!Initialized) return;

            Steamworks.Data.Achievement steamAchievement = new Steamworks.Data.Achievement(AchievementAPIKeys[achievement]);
            Debug.Log($"Achievement status of {achievement}: {steamAchievement.State}");
            // The state is logged before Trigger so an already unlocked achievement can be told
            // apart in the log.
            steamAchievement.Trigger(true);
            Debug.Log("Unlocked steam achievement: " + AchievementAPIKeys[achievement]);
        }

        private void OnApplicationQuit()
        {
            // With no client there is no stat to read or store, and nothing to shut down.
            if (!Initialized) return;

            Steamworks.Data.Stat resetStat = new Steamworks.Data.Stat(ResetStatKey);
            int steamResetCount = resetStat.GetInt();
            // As with stars, only a higher local count replaces the stored stat.
            if (resets > steamResetCount)
            {
                resetStat.Set(resets);
                SteamUserStats.StoreStats();
            }

            SteamClient.Shutdown();
        }
    }
}
