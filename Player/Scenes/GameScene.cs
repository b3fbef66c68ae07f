using System.IO;
using System.Linq;
using Pelrimex;
using Pelrimex.Data;
using UnityEngine;
using static Player.SceneKit;

namespace Player
{
    /// <summary>
    /// The Game scene (build index 2): GameManager and StepGameManager, the level's UI under
    /// UiManager (GameSceneUi.cs), the AnimationSequencer with its controllers, the player's cart and
    /// the effect prefabs (GameSceneAnimation.cs), InGameInfoManager, and the world background.
    /// </summary>
    public static partial class GameScene
    {
        public static void Build()
        {
            var gameObject = new GameObject("GameManager");
            var game = gameObject.AddComponent<GameManager>();
            var step = gameObject.AddComponent<StepGameManager>();
            var background = new GameObject("WorldBackground").transform;
            var ui = BuildUi(background, step);
            // The tilesets the editor's import reads into the StaticData asset, from the working
            // directory (the game's Levels/). Unity's serializer keeps an array field as an empty
            // array, never null: the asset holds an empty MoveVx wherever the loader left none.
            var folder = Directory.GetCurrentDirectory();
            var staticData = LevelLoader.LoadTilesets(Path.Combine(folder, "Actions.tsx"), Path.Combine(folder, "Enemies.tsx"));
            foreach (var tile in staticData.Tiles.Append(staticData.BallonerTop).Append(staticData.BeholderEye))
                tile.MoveVx ??= new int[0];
            var animation = BuildAnimation(ui, staticData);

            var info = new GameObject("InGameInfo").AddComponent<InGameInfoManager>();
            var darken = Child("Darken", info.transform);
            darken.AddComponent<SpriteRenderer>().sprite = Sprite("Darken");
            darken.SetActive(false);
            Set(info, "_uiManager", ui.Manager);
            Set(info, "_ghostMaterial", Material("Ghost"));
            Set(info, "_darken", darken);

            Set(step, "_uiManager", ui.Manager);
            Set(step, "_gameManager", game);
            Set(game, "_uiManager", ui.Manager);
            Set(game, "_animationSequencer", animation);
            Set(game, "_staticData", staticData);
            Set(game, "_inGameInfoManager", info);
            Set(game, "_stepGameManager", step);
            Set(game, "_levelSelect", ui.TestLevelSelect);
            Set(game, "_infoBar", ui.EnemyInfoBar);
            Set(game, "_bgParent", background);
        }

        /// <summary>Sets a [field: SerializeField] auto-property, which the scene file stores under its backing field.</summary>
        static void SetProperty(object component, string property, object value) => Set(component, $"<{property}>k__BackingField", value);
    }
}
