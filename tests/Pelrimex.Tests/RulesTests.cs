using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pelrimex.Data;
using Pelrimex.Engine;
using UnityEngine;
using Xunit;

namespace Pelrimex.Tests
{
    /// <summary>
    /// The shipped Tiled files read through LevelLoader, and rounds played through Game.RunOnce.
    /// </summary>
    public class RulesTests
    {
        static readonly string LevelsDir = PlayerRun.LevelsFolder;

        static StaticData Tilesets() =>
            LevelLoader.LoadTilesets(Path.Combine(LevelsDir, "Actions.tsx"), Path.Combine(LevelsDir, "Enemies.tsx"));

        static (LevelData, string) Load(string map, int levelNumber = 0) =>
            LevelLoader.LoadLevel(Path.Combine(LevelsDir, map), levelNumber);

        // Taps the drawer slots in order, as UiInventoryManager does: each piece goes to the first
        // empty unlocked sequence slot. Then one round is played, with the reference inventory
        // taken before the pieces were moved, as GameManager does, telling its events to anim.
        static Game PlayRound(Game game, AnimationEvents anim, params int[] drawerSlots)
        {
            var reference = new Inventory(game.Drawer);
            foreach (var slot in drawerSlots)
            {
                var to = game.Sequence.FirstEmptySlot(game.LockedSequences ?? new HashSet<int>());
                Inventory.Swap(game.Drawer, game.Sequence, slot, to);
            }
            return game.RunOnce(anim, reference);
        }

        [Fact]
        public void LoadTilesets_ReadsTheActionAndEnemyProperties()
        {
            var data = Tilesets();

            Assert.Equal(45, data.Actions.Length);
            var expected = new (int id, ActionType type, float potion, int move)[]
            {
                (0, ActionType.Potion, 1f, 0),
                (9, ActionType.Potion, -0.5f, 0),
                (18, ActionType.Bomb_Bomb, 0f, 0),
                (27, ActionType.Move, 0f, 1),
                (28, ActionType.Move, 0f, -1),
                (29, ActionType.Move, 0f, 2),
            };
            foreach (var (id, type, potion, move) in expected)
            {
                var action = data.Actions[id];
                Assert.Equal((id, type, potion, move), (action.Id, action.ActionType, action.Potion, action.Move));
            }
            Assert.Null(data.Actions[1]);

            Assert.Equal(23, data.Tiles.Length);
            Assert.All(Enumerable.Range(0, data.Tiles.Length), i => Assert.Equal((TileId)(i + 1), data.Tiles[i].Id));
            Assert.Equal(TileId.Roc, data.Tiles[6].Id);
            Assert.Equal(new[] { 1 }, data.Tiles[6].MoveVx);
            Assert.Equal(TileId.DeepOne, data.Tiles[5].Id);
            Assert.Equal(new[] { 0 }, data.Tiles[5].MoveVx);
            Assert.Equal(1, data.Tiles[5].DeathVy);
        }

        [Fact]
        public void LoadLevel_ReadsTheTestMap()
        {
            var (level, card) = Load("Testing/TestMap.tmx");

            Assert.Null(card);
            Assert.Equal((5, 5, "TestMap", 1, 0), (level.Width, level.Height, level.LevelName, level.Par, level.LevelNumber));
            Assert.Equal((3, 1), (level.AimStartPosition.x, level.AimStartPosition.y));
            Assert.Equal(3, level.SequenceSlots);
            Assert.Equal(new[] { 3 }, level.DrawerWidths);
            // Enemies are 1-based from the bottom row; drawer actions are 0-based from the bottom row.
            Assert.Equal(new[] { new LevelData.Data { X = 2, Y = 2, Index = 6 } }, level.Enemies);
            Assert.Equal(new[]
            {
                new LevelData.Data { X = 0, Y = 0, Index = 28 },
                new LevelData.Data { X = 1, Y = 0, Index = 0 },
                new LevelData.Data { X = 2, Y = 0, Index = 18 },
            }, level.Actions);
            Assert.Empty(level.Sequence);
            Assert.Empty(level.LockedActions);

            // An action placed in a row past the drawer's one row goes to its last empty slot.
            level.Actions[2].Y = 1;
            var game = level.CreateGame(Tilesets(), -1);
            Assert.Equal(ActionType.Bomb_Bomb, game.Drawer.Actions[2].Action.ActionType);
        }

        [Fact]
        public void LoadLevel_ReadsFlippedEnemiesPresetSequenceLockedSlotsAndCard()
        {
            var data = Tilesets();
            var (level, card) = Load("World1/Level1.tmx", 2);

            Assert.Null(card);
            Assert.Equal("0", Load("World0/Level3.tmx").Item2);
            Assert.Contains(new LevelData.Data { X = 3, Y = 3, Index = 6, Alt = true }, level.Enemies);
            Assert.Contains(new LevelData.Data { X = 3, Y = 1, Index = 5, Alt = false }, level.Enemies);
            Assert.Equal(new[] { 29 }, level.Sequence.Select(s => s.Index));
            Assert.Equal(new[] { new Vector2Int(0, 0) }, level.LockedActions);

            var game = level.CreateGame(data, 1);
            Assert.Equal((1, 1), (game.World, game.Level));
            Assert.Same(data.Actions[29], game.Sequence.Actions[0].Action);
            Assert.Equal(new[] { 0 }, game.LockedSequences);
            Assert.Equal(new[] { 0 }, game.LockedActions);
            Assert.Same(data.Actions[18], game.Drawer.Actions[1].Action);
            Assert.True(game.Playfield.Enemies.Single(e => e.Info.Id == TileId.Roc).FacingLeft);
        }

        [Theory]
        [InlineData(1, 3)]
        [InlineData(0, 2)]
        [InlineData(-1, 1)]
        public void TestMap_IsWonInOneRound_WhenItsDrawerActionsArePlaced(int par, int stars)
        {
            var (level, _) = Load("Testing/TestMap.tmx");
            level.Par = par;
            var game = level.CreateGame(Tilesets(), -1);

            var next = PlayRound(game, new AnimationEvents(), 0, 1, 2);

            Assert.Equal(GameState.Won, next.State);
            Assert.Equal(1, next.RoundCounter);
            Assert.Equal(stars, next.Stars);
            Assert.Empty(next.Playfield.Enemies);
            Assert.Equal(GameState.Playing, game.State);
        }

        [Fact]
        public void TestMap_IsLost_WhenItsDrawerActionsAreNotAllPlaced()
        {
            var (level, _) = Load("Testing/TestMap.tmx");
            var game = level.CreateGame(Tilesets(), -1);

            // The potion and the bomb without the move: the bomb misses the roc.
            var next = PlayRound(game, new AnimationEvents(), 1, 2);

            // The roc moves into the aim column at the end of the round and lands there.
            Assert.Equal(GameState.Lost, next.State);
            Assert.Same(next, next.RunOnce(new AnimationEvents(), new Inventory(next.Drawer)));
        }

        [Fact]
        public void RocAndGargoyleLandingInTheAimColumn_BreakTheCartOnce()
        {
            // The bomb hits the gargoyle in the aim column; the roc moves into it. Both land there.
            var (level, _) = Load("Testing/TestMap.tmx");
            level.Enemies = level.Enemies.Append(new LevelData.Data { X = 3, Y = 1, Index = 7 }).ToArray();
            var game = level.CreateGame(Tilesets(), -1);
            var drops = new List<(int enemy, bool breaksCart)>();
            var anim = new AnimationEvents();
            anim.OnDropToGround += (enemy, breaksCart, _) => drops.Add((enemy, breaksCart));

            var next = PlayRound(game, anim, 2);

            Assert.Equal(GameState.Lost, next.State);
            Assert.Equal(new[] { 0, 1 }, drops.Select(d => d.enemy).OrderBy(i => i));
            Assert.Single(drops, d => d.breaksCart);
        }

        [Fact]
        public void EveryEnemyDownWithTheLastCrab_WinsAtOnce_BeforeTheCrabsRockFalls()
        {
            // The bomb bursts a starfish at (2, 2); its X hits crab 1 above the aim column and a roc.
            var (level, _) = Load("Testing/TestMap.tmx");
            level.Enemies = new[]
            {
                new LevelData.Data { X = 2, Y = 2, Index = 1 }, new LevelData.Data { X = 3, Y = 3, Index = 14 },
                new LevelData.Data { X = 1, Y = 3, Index = 6 },
            };
            var data = Tilesets();
            foreach (var tile in data.Tiles) tile.MoveVx ??= new int[0];   // as the Game scene's asset holds it
            var drops = new List<int>();
            var anim = new AnimationEvents();
            anim.OnDropToGround += (enemy, _, _) => drops.Add(enemy);

            var next = PlayRound(level.CreateGame(data, -1), anim, 0, 1, 2);

            Assert.Equal(GameState.Won, next.State);
            Assert.Empty(drops);
        }

        [Fact]
        public void AGhostTheMagnetPullsAlongItsRow_CostsAimInItsNewColumn()
        {
            // The magnet lands at the aim (3, 3) and pulls the ghost from (5, 3) to (4, 3); the aim
            // then moves right into it.
            var (level, _) = Load("Testing/TestMap.tmx");
            level.AimStartPosition = new Vector2Int(3, 3);
            level.Enemies = new[] { new LevelData.Data { X = 5, Y = 3, Index = 18 } };
            level.Actions = new[] { new LevelData.Data { X = 0, Y = 0, Index = 21 }, new LevelData.Data { X = 1, Y = 0, Index = 27 } };

            var next = PlayRound(level.CreateGame(Tilesets(), -1), new AnimationEvents(), 0, 1);

            Assert.Equal((4, 1), (next.Playfield.AimX, next.Playfield.AimY));
            Assert.Empty(next.Playfield.Enemies);
        }

        [Fact]
        public void AWaitWithBeholderEyes_NamesOnlyShownEnemies_AndTheirTearsJoinAtTheRoundsEnd()
        {
            // A beholder on an 8x6 field with its four eyes; each round plays a wait, then a bomb.
            var (level, _) = Load("Testing/TestMap.tmx");
            (level.Width, level.Height) = (8, 6);
            level.Enemies = new[] { new LevelData.Data { X = 3, Y = 3, Index = 20 } };
            level.Actions = new[] { new LevelData.Data { X = 0, Y = 0, Index = 36 }, new LevelData.Data { X = 1, Y = 0, Index = 18 } };
            var game = level.CreateGame(Tilesets(), -1);
            var named = new List<int>();
            var anim = new AnimationEvents();
            anim.OnDropToGround += (enemy, _, _) => named.Add(enemy);
            anim.OnDestroyEnemy += named.Add;
            anim.OnMoveEnemy += (enemy, _, _) => named.Add(enemy);
            anim.OnSpecialHitAnimation += named.Add;

            // The scene shows the enemies a round's game holds; events name no others. The second
            // round's wait drops the tears that the first round's end added.
            for (var round = 0; round < 2; round++)
            {
                named.Clear();
                var shown = game.Playfield.Enemies.Length;
                game = PlayRound(game, anim, 0, 1);

                Assert.Equal(GameState.Playing, game.State);
                Assert.All(named, i => Assert.InRange(i, 0, shown - 1));
                var enemies = game.Playfield.Enemies;
                Assert.Equal(4, enemies.Count(e => e.Info.Id == TileId.BeholderEye));
                Assert.Equal(4, enemies.Count(e => e.Info.Id == TileId.BeholderTear));
            }
            Assert.Equal(4, named.Distinct().Count());
        }
    }
}
