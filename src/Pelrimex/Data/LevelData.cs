/*
 * Turns an authored level asset into a runnable Game. CreateGame builds the enemy list from tile
 * data, then appends the extra parts some enemy types need. It builds the playfield with bumpers
 * and mines, and converts wall positions and locked drawer slots to flat indices. Finally it fills
 * the drawer and the sequence with their starting actions. Drawer rows are addressed through a
 * running sum of DrawerWidths, so each row's slots follow the previous row's in one flat array,
 * and bad slots are logged with Debug.LogError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelrimex.Engine;
using UnityEngine;

namespace Pelrimex.Data
{
    [CreateAssetMenu(fileName = "LevelData", menuName = "ScriptableObjects/LevelData", order = 1)]
    public class LevelData : ScriptableObject
    {
        /// <summary>
        /// Placement of one tile or action. For enemies, X and Y are the playfield position; for
        /// actions, X is the column within drawer row Y. Index selects from staticData.Tiles or
        /// staticData.Actions.
        /// </summary>
        [Serializable]
        public struct Data
        {
            public int X;
            public int Y;
            public int Index;
            /// <summary>
            /// For actions and sequence entries this becomes the tuple's first item; for enemies it
            /// is passed to the Enemy constructor.
            /// </summary>
            public bool Alt;
        }

        [Serializable]
        public struct BumperData
        {
            public int X;
            public int Y;
            public int Index;
        }

        public int Width;
        public int Height;
        public string LevelName;
        public int LevelNumber;
        public int Par;
        public Vector2Int AimStartPosition;
        public int SequenceSlots;
        /// <summary>
        /// Slot count per drawer row; their sum is the drawer size.
        /// </summary>
        public int[] DrawerWidths;
        public Data[] Enemies;
        public Data[] Actions;
        public Data[] Sequence;
        public BumperData[] Bumpers;
        public Vector2Int[] Walls;
        /// <summary>
        /// Each entry is the (column, drawer row) of a slot to lock.
        /// </summary>
        public Vector2Int[] LockedActions;
        public Vector2Int[] Mines;
        public List<CardReference> CardReferences;

        public Game CreateGame(StaticData staticData, int world)
        {
            var enemies = new List<Enemy>(Enemies.Length);

            // Each enemy's id is its list index, the same numbering that ConnectedToIndex uses.
            for (int i = 0; i < Enemies.Length; i++)
            {
                var data = Enemies[i];
                var info = staticData.Tiles[data.Index];
                enemies.Add(new Enemy(i, info, data.X, data.Y, data.Alt));
            }

            var bumpers = new List<Bumper>(Bumpers.Length);
            for (int i = 0; i < Bumpers.Length; i++)
            {
                bumpers.Add(new Bumper()
                {
                    Id = (BumperId)Bumpers[i].Index,
                    X = Bumpers[i].X,
                    Y = Bumpers[i].Y
                });
            }

            // Separate loop so this runs after all enemies are added to the list
            for (int i = 0; i < Enemies.Length; i++)
            {
                // Only the first Enemies.Length entries are visited, so balloons and eyes appended
                // below are never expanded again.
                if (enemies[i].Info.Id == TileId.Balloner)
                {
                    // A Balloner gains a top part one row above it, and each of the two stores the
                    // other's index in ConnectedToIndex.
                    var balloonIndex = enemies.Count;
                    var balloon = new Enemy(balloonIndex, staticData.BallonerTop, enemies[i].X, enemies[i].Y + 1, enemies[i].FacingLeft);
                    balloon.ConnectedToIndex = i;
                    enemies[i].ConnectedToIndex = balloonIndex;
                    enemies.Add(balloon);
                }
                else if (enemies[i].Info.Id == TileId.Beholder)
                {
                    // The Beholder is marked hit and gets four eye enemies appended. With the
                    // Beholder at (5,3), the eyes land at (3,3), (4,4), (7,4) and (8,3).
                    enemies[i].WasHit = true;
                    for (int j = 0; j < 4; j++)
                    {
                        var eyeIndex = enemies.Count;
                        int x = 0;
                        int y = 0;

                        // Offsetting the eye to the correct relative position on the Beholder
                        switch (j)
                        {
                            case 0: x = enemies[i].X - 2; y = enemies[i].Y; break;
                            case 1: x = enemies[i].X - 1; y = enemies[i].Y + 1; break;
                            case 2: x = enemies[i].X + 2; y = enemies[i].Y + 1; break;
                            case 3: x = enemies[i].X + 3; y = enemies[i].Y; break;
                        }

                        var eye = new Enemy(eyeIndex, staticData.BeholderEye, x, y, enemies[i].FacingLeft);
                        enemies.Add(eye);
                    }
                }
            }

            // A null Mines array gives an empty mine set.
            var playfield = new Playfield(
                Width,
                Height,
                enemies.ToArray(),
                bumpers.ToArray(),
                Mines?.Select(entry => (entry.x, entry.y))?.ToHashSet() ?? new HashSet<(int, int)>(),
                AimStartPosition.x,
                AimStartPosition.y);

            var walls = new HashSet<int>(Walls.Length);
            for (int i = 0; i < Walls.Length; i++)
            {
                walls.Add(playfield.PosToIndex(Walls[i].x, Walls[i].y));
            }

            // Prefix sums of the row widths: widths {3,4} give {0,3,7}, so row 1 starts at 3 and
            // the drawer holds 7 slots.
            var drawerIndices = new List<int>() { 0 };
            foreach (var width in DrawerWidths)
            {
                drawerIndices.Add(drawerIndices[drawerIndices.Count - 1] + width);
            }

            var lockedActions = new HashSet<int>(LockedActions.Length);
            foreach (var slot in LockedActions)
            {
                // A row past the last drawer takes the total as its base, which the next check
                // rejects. Slot (1,1) with {0,3,7} gives 3+1 = 4, inside row 1's range 3..6.
                var index = (slot.y < drawerIndices.Count ? drawerIndices[slot.y] : drawerIndices[drawerIndices.Count - 1]) + slot.x;

                if (index >= drawerIndices[drawerIndices.Count - 1] || index < 0 || index >= drawerIndices[slot.y + 1])
                {
                    // The coordinates in the message are shown one-based.
                    Debug.LogError(string.Format("Tried to lock slot not in actions (x: {0},y: {1} -> {2})", slot.x + 1, slot.y + 1, index));
                }
                else
                {
                    lockedActions.Add(index);
                }
            }

            // LevelNumber is one-based in the asset and passed zero-based; the drawer size is the
            // sum of all widths.
            var game = new Game(world, LevelNumber - 1, SequenceSlots, drawerIndices[drawerIndices.Count - 1], walls, lockedActions);

            game.Par = Par;

            game.Playfield = playfield;

            var gameActions = game.Drawer.Actions;
            foreach (var data in Actions)
            {
                var action = staticData.Actions[data.Index];
                var index = (data.Y < drawerIndices.Count ? drawerIndices[data.Y] : drawerIndices[drawerIndices.Count - 1]) + data.X;

                // A slot whose Item2 is null is empty. An occupied or out-of-range target falls
                // back to the highest empty slot, found by scanning down from the end.
                if (index >= gameActions.Length || gameActions[index].Item2 != null)
                {
                    // Put the action in the last unfilled slot
                    index = gameActions.Length - 1;
                    for (; index > 0; index--)
                    {
                        if (gameActions[index].Item2 == null)
                        {
                            break;
                        }
                    }
                }

                // Slot is outside this drawer, so fill the first empty slot. A row past the last
                // drawer ends at the total size, as above.
                if (index >= game.Drawer.Size || index < 0 || index >= (data.Y + 1 < drawerIndices.Count ? drawerIndices[data.Y + 1] : drawerIndices[drawerIndices.Count - 1]))
                {
                    Debug.LogError(string.Format("Action at {0},{1} is in an illegal slot (x: {2} y: {3} -> {4})", data.X, data.Y, data.X + 1, data.Y + 1, index));
                    index = game.Drawer.FirstEmptySlot(lockedActions);
                    // A negative result means there is no empty slot, and the action is dropped.
                    if (index < 0)
                    {
                        continue;
                    }
                }

                game.Drawer.Actions[index] = (data.Alt, action);
            }

            // Copies at most as many entries as the sequence holds, and every preset sequence
            // entry is locked.
            for (int i = 0; i < Sequence.Length && i < game.Sequence.Actions.Length; i++)
            {
                var actionIndex = Sequence[i].Index;
                var alt = Sequence[i].Alt;
                game.Sequence.Actions[i] = (alt, staticData.Actions[actionIndex]);

                // The set is created here only when it is still null.
                game.LockedSequences ??= new HashSet<int>();
                game.LockedSequences.Add(i);
            }

            // Copied so the game holds its own array rather than the asset's.
            game.DrawerWidths = new int[DrawerWidths.Length];
            Array.Copy(DrawerWidths, game.DrawerWidths, DrawerWidths.Length);

            return game;
        }
    }
}
