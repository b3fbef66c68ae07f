using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Pelrimex.Audio;
using Pelrimex.Data;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Player
{
    /// <summary>
    /// The addressable content, as the editor's import would make it: the two scene references and
    /// one WorldDataA per `World{n}` folder of the working directory (the game's Levels/), plus
    /// the WorldList that GlobalManager holds.
    /// </summary>
    public static class Content
    {
        public static readonly AssetReference MainMenuScene = new AssetReference("Scenes/MainMenu");
        public static readonly AssetReference GameScene = new AssetReference("Scenes/Game");

        public static WorldList WorldList { get; private set; }

        /// <summary>The card prefabs (CardReference.CardIndex indexes them): Cards.Build adds them.</summary>
        public static CardData CardData { get; private set; }

        public static void Register()
        {
            Engine.RegisterSceneAsset("Scenes/MainMenu", 1);
            Engine.RegisterSceneAsset("Scenes/Game", 2);

            CardData = ScriptableObject.CreateInstance<CardData>();
            CardData.name = "CardData";

            WorldList = ScriptableObject.CreateInstance<WorldList>();
            WorldList.name = "WorldList";
            for (int n = 0; Directory.Exists($"World{n}"); n++)
            {
                var worldDataA = ScriptableObject.CreateInstance<WorldDataA>();
                worldDataA.name = $"World{n}";
                worldDataA.Backgrounds = new[] { Background(n) };
                // Maps are ordered by the number in their file name (Level2 before Level10).
                var files = Directory.GetFiles($"World{n}", "*.tmx").OrderBy(f => Regex.Replace(Path.GetFileName(f), @"\d+", m => m.Value.PadLeft(8, '0')), StringComparer.Ordinal);
                foreach (var file in files)
                {
                    var (level, card) = LevelLoader.LoadLevel(file, worldDataA.Levels.Count + 1);
                    level.name = Path.GetFileNameWithoutExtension(file);
                    level.CardReferences = new List<CardReference>();
                    if (card != null) level.CardReferences.Add(Card(card));
                    worldDataA.Levels.Add(level);
                }
                Engine.RegisterAsset($"Worlds/World{n}", worldDataA);

                var worldData = ScriptableObject.CreateInstance<WorldData>();
                worldData.name = $"World{n}";
                worldData.WorldNumber = n;
                worldData.LevelCount = worldDataA.Levels.Count;
                worldData.Addressables = new AssetReference($"Worlds/World{n}");
                worldData.Par = worldDataA.Levels.Select(l => l.Par).ToArray();
                worldData.LevelNames = worldDataA.Levels.Select(l => l.LevelName).ToArray();
                WorldList.Worlds.Add(worldData);
            }
            if (WorldList.Worlds.Count == 0)
                Debug.LogWarning($"No World0 folder in {Directory.GetCurrentDirectory()}: run the game from its Levels/ folder");
        }

        /// <summary>
        /// A world's background (a prefab that the Game scene instantiates): a blank sprite, and the
        /// world's track, unmuffled, played when the level's background comes in (PlayMusic).
        /// </summary>
        static GameObject Background(int world)
        {
            var prefab = Engine.CreatePrefab($"World{world} Background");
            prefab.AddComponent<SpriteRenderer>().sprite = SceneKit.Sprite();
            SceneKit.Music(prefab, world == 0 ? MusicManager.MusicType.Prologue : (MusicManager.MusicType)Math.Min((int)MusicManager.MusicType.WickedWoods1 + 3 * (world - 1), (int)MusicManager.MusicType.NecroRealm3));
            return prefab;
        }

        /// <summary>A map's Card property is the index of the card in CardData.CardPrefabs: that card's reference asset.</summary>
        static CardReference Card(string card) => Cards.References.First(reference => reference.CardIndex == int.Parse(card));
    }
}
