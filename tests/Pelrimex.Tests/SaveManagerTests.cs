/*
 * Tests SaveManager's star, unlock, next-level, card and save-file rules against a two-world list
 * with three and two levels. Each test instance points HOME at a new temporary directory in the
 * constructor, so every test starts without a save file; Dispose puts HOME back and deletes that
 * directory. Each test builds a SaveManager from the list, which sets the static
 * SaveManager.Current, and then checks the results through Current. HOME, Current, the static
 * OnLevelComplete event and the store flag are shared by the whole process, so these tests run one
 * at a time in the ProcessWideState collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AppStore;
using Pelrimex.Data;
using UnityEngine;
using Xunit;

namespace Pelrimex.Tests
{
    /// <summary>
    /// Tests that change process-wide state (the HOME variable, SaveManager.Current, the store)
    /// run in this collection, one at a time.
    /// </summary>
    [CollectionDefinition(nameof(ProcessWideState), DisableParallelization = true)]
    public class ProcessWideState { }

    /// <summary>
    /// SaveManager's rules, with the save file under a HOME of the test's own.
    /// </summary>
    [Collection(nameof(ProcessWideState))]
    public class SaveManagerTests : IDisposable
    {
        /// <summary>
        /// The HOME value before the test, restored in Dispose.
        /// </summary>
        readonly string _oldHome = Environment.GetEnvironmentVariable("HOME");
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own empty directory.
        /// </summary>
        readonly string _home = Directory.CreateTempSubdirectory("pelrimex-home-").FullName;
        readonly WorldList _worlds = ScriptableObject.CreateInstance<WorldList>();

        public SaveManagerTests()
        {
            Environment.SetEnvironmentVariable("HOME", _home);
            // The level counts matter: index 2 is world 0's last level and index 1 is world 1's
            // last.
            _worlds.Worlds.Add(World(0, "First", "Second", "Third"));
            _worlds.Worlds.Add(World(1, "Fourth", "Fifth"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HOME", _oldHome);
            Directory.Delete(_home, true);
        }

        /// <summary>
        /// Par holds one zero per level. Stars are stored under these names, as Stars["Second"]
        /// shows.
        /// </summary>
        static WorldData World(int number, params string[] names)
        {
            var world = ScriptableObject.CreateInstance<WorldData>();
            world.WorldNumber = number;
            world.LevelCount = names.Length;
            world.LevelNames = names;
            world.Par = new int[names.Length];
            return world;
        }

        static CardReference Card(int index)
        {
            var card = ScriptableObject.CreateInstance<CardReference>();
            card.CardIndex = index;
            return card;
        }

        [Fact]
        public void UpdateLevel_KeepsTheBestStarsUnderTheLevelName_AndRaisesOnLevelComplete()
        {
            var manager = new SaveManager(_worlds);
            var completed = new List<(int level, int world)>();
            // The handler is kept in a variable so the finally block can remove it. Left on the
            // static event, it would also record calls made by later tests.
            Action<int, int> onComplete = (level, world) => completed.Add((level, world));
            SaveManager.OnLevelComplete += onComplete;
            try
            {
                // The arguments are world, level and stars. The event reports them as level then
                // world, so this call records (1, 0).
                manager.UpdateLevel(0, 1, 2);
                // A lower score leaves the stored 2 in place.
                manager.UpdateLevel(0, 1, 1);
                Assert.Equal(2, SaveManager.Current.Worlds[0].Stars["Second"]);
                manager.UpdateLevel(0, 1, 3);
                Assert.Equal(3, SaveManager.Current.Worlds[0].Stars["Second"]);
            }
            finally
            {
                SaveManager.OnLevelComplete -= onComplete;
            }

            Assert.Single(SaveManager.Current.Worlds[0].Stars);
            Assert.True(manager.HasCompletedLevel(0, 1));
            Assert.False(manager.HasCompletedLevel(0, 0));
            // The event fires on every call, including the one that did not raise the score.
            Assert.Equal(new[] { (1, 0), (1, 0), (1, 0) }, completed);
        }

        [Fact]
        public void UpdateLevel_UnlocksTheNextLevel_AndAfterAWorldsLastLevelTheNextWorld()
        {
            var manager = new SaveManager(_worlds);
            var worlds = SaveManager.Current.Worlds;

            // Finishing level 0 opens level 1, so two levels of world 0 are open.
            manager.UpdateLevel(0, 0, 1);
            Assert.Equal((2, 0), (worlds[0].LevelsUnlocked, worlds[1].LevelsUnlocked));
            manager.UpdateLevel(0, 1, 1);
            // Replaying an earlier level does not lock what is already open.
            manager.UpdateLevel(0, 0, 3);
            Assert.Equal((3, 0), (worlds[0].LevelsUnlocked, worlds[1].LevelsUnlocked));

            // Finishing world 0's last level opens the first level of world 1.
            manager.UpdateLevel(0, 2, 1);
            Assert.Equal((3, 1), (worlds[0].LevelsUnlocked, worlds[1].LevelsUnlocked));

            // Finishing world 1's last level leaves its count at 2, because no world follows it.
            manager.UpdateLevel(1, 0, 1);
            manager.UpdateLevel(1, 1, 1);
            Assert.Equal((3, 2), (worlds[0].LevelsUnlocked, worlds[1].LevelsUnlocked));
        }

        [Fact]
        public void NextLevel_GoesToTheNextLevel_AndPastAWorldsEndOnlyWhenPurchased()
        {
            var manager = new SaveManager(_worlds);
            var save = SaveManager.Current;
            // TryRestore reads the store's purchased flag. Until SetPurchasedForTest is called,
            // that flag is false.
            var purchase = UnityEngine.Engine.CreatePrefab("PurchaseManager").AddComponent<PurchaseManager>();
            purchase.TryRestore();

            save.CurrentLevel = 1;
            manager.NextLevel();
            Assert.Equal((0, 2), (save.CurrentWorld, save.CurrentLevel));
            // At world 0's last level, with nothing purchased, NextLevel leaves the position where
            // it is.
            manager.NextLevel();
            Assert.Equal((0, 2), (save.CurrentWorld, save.CurrentLevel));

            try
            {
                Store.SetPurchasedForTest(true);
                // Once the flag is set, TryRestore has to run again so the PurchaseManager sees
                // the purchase.
                purchase.TryRestore();
                manager.NextLevel();
                Assert.Equal((1, 0), (save.CurrentWorld, save.CurrentLevel));
                manager.NextLevel();
                // The second call is made at world 1's last level with no world after it, so the
                // position stays at (1, 1).
                manager.NextLevel();
                Assert.Equal((1, 1), (save.CurrentWorld, save.CurrentLevel));
            }
            finally
            {
                // Clearing the flag and restoring again makes the following tests start
                // unpurchased.
                Store.SetPurchasedForTest(false);
                purchase.TryRestore();
            }
        }

        [Fact]
        public void ShowCardCheck_IsTrueOnlyForACardSeenBefore()
        {
            var manager = new SaveManager(_worlds);

            // With false as the second argument, the card is not recorded. The next call records
            // card 3 but still returns false, and the third call returns true.
            Assert.False(manager.ShowCardCheck(Card(3), false));
            Assert.False(manager.ShowCardCheck(Card(3)));
            Assert.True(manager.ShowCardCheck(Card(3)));
            Assert.False(manager.ShowCardCheck(Card(4)));
        }

        [Fact]
        public void MaybeSaveGame_WritesTheSaveFileUnderHome_AndANewManagerReadsItBack()
        {
            var manager = new SaveManager(_worlds);
            manager.UpdateLevel(0, 0, 3);
            manager.ShowCardCheck(Card(2));
            manager.SeeStory(0, 1);
            SaveManager.Current.CurrentLevel = 1;

            // While InTest is set, MaybeSaveGame writes nothing.
            SaveManager.Current.InTest = true;
            manager.MaybeSaveGame();
            Assert.False(File.Exists(SaveDataLoader.GetNativeSaveLocation()));

            SaveManager.Current.InTest = false;
            manager.MaybeSaveGame();
            // The file lands under HOME/.config/unity3d/Pelrimex and keeps the native save's file
            // name.
            Assert.True(File.Exists(Path.Combine(_home, ".config", "unity3d", "Pelrimex", Path.GetFileName(SaveDataLoader.GetNativeSaveLocation()))));

            var written = SaveManager.Current;
            // A new manager replaces Current with what it reads back from the file.
            new SaveManager(_worlds);
            var read = SaveManager.Current;
            Assert.NotSame(written, read);
            Assert.Equal(3, read.Worlds[0].Stars["First"]);
            Assert.Equal((2, 0), (read.Worlds[0].LevelsUnlocked, read.Worlds[1].LevelsUnlocked));
            Assert.Equal(new[] { 2 }, read.CardsSeen);
            Assert.Equal(new[] { 1 }, read.Worlds[0].StoryLevelsSeen);
            Assert.Equal((0, 1), (read.CurrentWorld, read.CurrentLevel));
        }
    }
}
