/*
 * Simulates one round of a grid game: RunOnce plays the action sequence against enemies, bumpers
 * and mines built from the playfield, reports each step to an AnimationEvents recorder split into
 * segments and, unless the game is already over, returns a new Game for the next round. The round
 * runs in a fixed order: enemy premove, then each filled slot in turn (aim potion, aim move, the
 * action, explosion chains), then, if still undecided, a full enemy move, mine blasts and landing.
 * The nested local functions share the round's locals by capture (enemies, aim, walls, mines, the
 * ghost column map and the local state), so moving a call changes what later steps see.
 * MoveBeholder hands its spawn cell to LandEnemies through this instance's BeholderSpawn fields.
 * At the end hit enemies are dropped and reindexed, unlocked actions go back to the drawer and the
 * aim height is rounded to a whole number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static System.MathF;

namespace Pelrimex.Engine
{
    /// <summary>
    /// RunOnce builds new Inventory, Enemy and Bumper objects from this instance's data and returns
    /// a new Game; on this instance it writes only the BeholderSpawn fields.
    /// </summary>
    public class Game
    {
        /// <summary>
        /// Aim height taken away for each ghost knocked down, whether by an aim potion, an aim move
        /// or a magnet pull.
        /// </summary>
        public const int AimLostPerGhost = 2;

        /// <summary>
        /// RunOnce only simulates while this is Playing; in any other state it returns the same
        /// instance unchanged.
        /// </summary>
        public GameState State;

        public int World;

        public int Level;

        /// <summary>
        /// Slots are played in index order; Item1 of a slot marks a temporary action that is
        /// cleared from the sequence once used.
        /// </summary>
        public Inventory Sequence;

        /// <summary>
        /// At round end each used, unlocked sequence action is swapped into a matching empty slot
        /// here.
        /// </summary>
        public Inventory Drawer;

        public Playfield Playfield;

        /// <summary>
        /// Holds playfield indexes from Playfield.PosToIndex. ShootBomb stops a bomb that moves up
        /// into one of these cells or down out of one; sideways travel is not blocked.
        /// </summary>
        public readonly HashSet<int> Walls;

        /// <summary>
        /// Passed on to the next round only while a Familiar is still on the field; otherwise the
        /// next Game gets null.
        /// </summary>
        public readonly HashSet<int> LockedActions;

        /// <summary>
        /// CompareTo gives -1, 0 or 1, so the result is 3, 2 or 1. With Par 3: round 2 gives 2 -
        /// (-1) = 3 stars, round 4 gives 2, round 5 gives 1.
        /// </summary>
        public int Stars => 2 - RoundCounter.CompareTo(Par + 1);

        /// <summary>
        /// Each Game returned by RunOnce holds this plus one. Its parity also picks the side of the
        /// board where a beholder roc spawns.
        /// </summary>
        public int RoundCounter;

        /// <summary>
        /// Only read by Stars here, and copied to each following Game.
        /// </summary>
        public int Par;

        /// <summary>
        /// Sequence slot indexes whose actions stay in place at round end instead of going back to
        /// the drawer; null means no slot is locked.
        /// </summary>
        public HashSet<int> LockedSequences;

        /// <summary>
        /// Only handed on to the next Game; RunOnce does not read it.
        /// </summary>
        public int[] DrawerWidths;

        /// <summary>
        /// Written by MoveBeholder during a full enemy move and read by LandEnemies(true) later in
        /// the same run, so a roc spawns only after a move that found the spawn cell empty.
        /// </summary>
        public bool BeholderSpawn;

        /// <summary>
        /// Column 1 on even rounds and Playfield.Width on odd rounds; the row is one below the
        /// beholder after its step.
        /// </summary>
        public int BeholderSpawnX;

        public int BeholderSpawnY;

        /// <summary>
        /// Playfield is left null, and RunOnce reads Playfield.Enemies at once, so it has to be
        /// assigned before the first run. RoundCounter starts at zero.
        /// </summary>
        public Game(
            int world,
            int level,
            int sequenceSize,
            int drawerSize,
            HashSet<int> walls,
            HashSet<int> lockedActions)
        {
            World = world;
            Level = level;

            Sequence = new Inventory(sequenceSize);
            Drawer = new Inventory(drawerSize);
            Walls = walls;
            LockedActions = lockedActions;

            State = GameState.Playing;
        }

        /// <summary>
        /// Used by RunOnce to build the next round. Par, LockedSequences and DrawerWidths are not
        /// parameters and are set on the result right after construction.
        /// </summary>
        private Game(GameState state,
            int world,
            int level,
            Inventory sequence,
            Inventory drawer,
            Playfield playField,
            HashSet<int> walls,
            HashSet<int> lockedActions,
            int round)
        {
            State = state;
            World = world;
            Level = level;
            Sequence = sequence;
            Drawer = drawer;
            Playfield = playField;
            Walls = walls;
            LockedActions = lockedActions;
            RoundCounter = round;
        }

        /// <summary>
        /// The cast truncates toward zero, so for non-negative heights this rounds halves up: 2.5
        /// gives 3 and 2.49 gives 2.
        /// </summary>
        public static int RoundAim(float y) => (int)(y + 0.5f);

        /// <summary>
        /// referenceInventory is only passed to Drawer's FirstMatchingEmptySlot when used actions
        /// are put back. Everything is reported through anim, and the round's outcome is carried by
        /// the returned Game.
        /// </summary>
        public Game RunOnce(AnimationEvents anim, Inventory referenceInventory)
        {
            if (State != GameState.Playing)
            {
                return this;
            }

            // The outcome is tracked in this local, and State stays as it was on this instance.
            GameState state = State;

            anim.StartRound();
            anim.NewSegment();

            // Pause points are -2 at round start, the slot index before each played action and
            // Size + 1 at the end.
            anim.PausePoint(-2);
            Inventory seq = new Inventory(Sequence);
            Inventory drw = new Inventory(Drawer);
            Enemy[] enemies = new Enemy[Playfield.Enemies.Length];

            // Maps a column X to the indexes of the ghosts in it, so aim moves and potions check
            // only the aim column. A magnet pull along a row keeps this map current.
            var ghosts = new Dictionary<int, List<int>>();
            for (int i = 0; i < enemies.Length; i++)
            {
                enemies[i] = new Enemy(Playfield.Enemies[i]);
                if (enemies[i].Info.Id == TileId.Ghost)
                {
                    if (!ghosts.ContainsKey(enemies[i].X))
                    {
                        ghosts.Add(enemies[i].X, new List<int>());
                    }

                    ghosts[enemies[i].X].Add(i);
                }
            }

            Bumper[] bumpers = new Bumper[Playfield.Bumpers.Length];
            for (var i = 0; i < bumpers.Length; i++)
            {
                bumpers[i] = new Bumper(Playfield.Bumpers[i]);
            }

            // The copy lets the round add and blow up mines; the new set goes into the next
            // Playfield.
            var mines = new HashSet<(int, int)>(Playfield.Mines);

            // aimY stays a float through the round so potions can leave fractions; it is rounded
            // only when the next Playfield is built.
            float aimY = Playfield.AimY;
            // These locals are captured by the functions declared below.
            var aimX = Playfield.AimX;
            var leftWall = Playfield.LeftWall;
            var rightWall = Playfield.RightWall;
            // Gargoyles that land this round are appended here along with the wall updates they
            // cause.
            var fallenGargoyles = new List<int>(Playfield.FallenGargoyles);

            // Knocks down every ghost in the column at or below the given height that isn't
            // already hit, marks it hit and returns its enemy index; the callers subtract the aim
            // cost.
            List<int> DropGhosts(int aimX, int aimY)
            {
                var dropped = new List<int>();
                if (!ghosts.TryGetValue(aimX, out var range))
                {
                    return dropped;
                }

                foreach (var index in range)
                {
                    var ghost = enemies[index];
                    if (!ghost.WasHit && ghost.Y <= aimY)
                    {
                        ghost.WasHit = true;
                        dropped.Add(index);
                    }
                }

                return dropped;
            }

            // The anim and enemies parameters shadow the RunOnce locals; every call passes those
            // same locals. premove uses each enemy's PremoveVx only, while a full move first
            // charges dragons and moves the beholder, then steps by the next entry of MoveVx and
            // MoveVy.
            void MoveEnemies(AnimationEvents anim, Enemy[] enemies, bool premove, int? pausePoint)
            {
                if (!premove)
                {
                    ChargeDragons();
                    MoveBeholder();
                }

                var movedEnemies = new List<MovementSequence>();
                foreach (var enemy in enemies)
                {
                    bool ignoreDeath = false;
                    // Crabs move even when hit. Dragons and beholder parts are moved by
                    // ChargeDragons and MoveBeholder instead, so here they are always skipped.
                    if (enemy.Info.Id is TileId.Crab1 or TileId.Crab2 or TileId.DragonDrop or TileId.DragonLink or TileId.Beholder or TileId.BeholderEye)
                    {
                        ignoreDeath = true;
                        if (enemy.Info.Id is TileId.DragonDrop or TileId.DragonLink or TileId.Beholder)
                        {
                            continue;
                        }
                        if (enemy.Info.Id is TileId.BeholderEye)
                        {
                            continue;
                        }
                    }
                    else if (enemy.WasHit)
                    {
                        // Other enemies stop moving once hit.
                        continue;
                    }

                    int vx = 0;
                    var moveVx = enemy.Info.MoveVx;
                    int vy = 0;
                    var moveVy = enemy.Info.MoveVy;
                    // A premove never advances MovementIndex, so the following full move uses the
                    // same pattern entry.
                    if (premove)
                    {
                        vx = enemy.Info.PremoveVx;
                        vy = 0;
                    }
                    else
                    {
                        // Patterns cycle: with MoveVx = {1, 0, 2} and MovementIndex 4 the step is
                        // MoveVx[4 % 3] = 0. An empty pattern means no movement on that axis.
                        if (moveVx.Length == 1)
                        {
                            vx = moveVx[0];
                        }
                        else if (moveVx.Length > 0)
                        {
                            vx = moveVx[enemy.MovementIndex % moveVx.Length];
                        }

                        if (moveVy.Length == 1)
                        {
                            vy = moveVy[0];
                        }
                        else if (moveVy.Length > 0)
                        {
                            vy = moveVy[enemy.MovementIndex % moveVy.Length];
                        }

                        // Advanced only on full moves, and read back below to choose the facing.
                        enemy.MovementIndex++;
                    }

                    if (vx != 0 || vy != 0)
                    {
                        // Move along x
                        var newX = enemy.X;
                        var newFacingLeft = enemy.FacingLeft;
                        var moveSequence = new List<int>();
                        // A crab's facing comes from the sign of its step; for other enemies the
                        // sign is dropped and Playfield.MoveOne steps them the way they already
                        // face.
                        if (ignoreDeath)
                        {
                            // Crabs turn back at the end of their movement
                            newFacingLeft = vx < 0;
                        }

                        // Only the size of vx counts from here on: it is the number of single-tile
                        // steps.
                        if (vx < 0)
                        {
                            vx *= -1;
                        }

                        // MoveOne returns the next column and facing, so an enemy may turn around
                        // partway through a multi-tile move.
                        for (int i = 0; i < vx; i++)
                        {
                            (newX, newFacingLeft) = Playfield.MoveOne(newX, newFacingLeft);
                            moveSequence.Add(newX);
                        }
                        
                        // A move that is purely vertical still needs one x entry for the
                        // animation.
                        if (moveSequence.Count == 0)
                        {
                            moveSequence.Add(newX);
                        }

                        enemy.X = newX;
                        enemy.Y = enemy.Y + vy;
                        enemy.FacingLeft = newFacingLeft;
                        // Uses the already advanced MovementIndex, so this looks at the upcoming
                        // vertical step: with MoveVy = {1, -1} and index 0, the index is now 1,
                        // MoveVy[1] is -1, and the enemy ends facing down.
                        bool faceUpAtEnd = moveVy.Length == 0 || !(moveVy[enemy.MovementIndex % moveVy.Length] < 0);
                        movedEnemies.Add(new MovementSequence { EnemyIndex = enemy.IndexInEnemyArray, FacingLeftAtEnd = newFacingLeft, FacingUpAtEnd = faceUpAtEnd, XSequence = moveSequence, Y = enemy.Y });
                    }
                }

                anim.NewSegment();
                // A null pause point (used around a Wait action) moves enemies with no separate
                // signal segment.
                if (movedEnemies.Count > 0 && pausePoint != null)
                {
                    anim.SignalEnemyMove(premove);
                    anim.NewSegment();
                }

                anim.MoveEnemiesInOrder(movedEnemies);
            }

            // Dragons take RoundAim(aimY) one-tile steps in a row, each step moving every dragon
            // together; with aimY 3.4 that is three steps with charge 3, 2 and 1. Below 0.5 they
            // do not move.
            void ChargeDragons()
            {
                var dragonIndices = new List<int>();
                foreach (var enemy in enemies)
                {
                    if (enemy.Info.Id is TileId.DragonDrop or TileId.DragonLink)
                    {
                        dragonIndices.Add(enemy.IndexInEnemyArray);
                    }
                }

                int charge;
                // Counting down keeps charge equal to the number of steps left, which MakeSequence
                // uses for its delay.
                for (charge = RoundAim(aimY); charge > 0; charge--)
                {
                    var moveArgs = new List<MovementSequence>();
                    for (int i = 0; i < dragonIndices.Count; i++)
                    {
                        moveArgs.Add(MoveDragon(enemies[dragonIndices[i]], charge));
                    }

                    anim.MoveEnemiesInOrder(moveArgs);
                }

                anim.NewSegment();
            }

            // Moves one dragon one tile. Only Dragon bumpers steer dragons, and only the cell the
            // dragon stands on before stepping is checked, so a turn takes effect on this same
            // step.
            MovementSequence MoveDragon(Enemy dragon, int charge)
            {
                int dragonX = dragon.X;
                int dragonY = dragon.Y;

                // MovementIndex mod 4 selects the direction: 0 is +x, 1 is -y, 2 is -x and 3 is
                // +y. The formulas give (1,0), (0,-1), (-1,0) and (0,1), and the checks after
                // the deflection below turn a direction back into this index.
                int movementConfig = dragon.MovementIndex % 4;
                int dirX = (movementConfig + 1) % 2 * (1 - movementConfig);
                int dirY = (movementConfig + 2) % 2 * (movementConfig - 2);

                if (dirX == 0 && dirY == 0)
                {
                    throw new Exception($"No direction! x:{dirX}, y:{dirY}, index:{movementConfig}");
                }

                // Rebuilt on every call, mapping a playfield index to each bumper corner that
                // covers it.
                var bumping = new Dictionary<int, List<BumperData>>();
                var hitBouncers = new List<int>();
                for (int i = 0; i < bumpers.Length; i++)
                {
                    var b = bumpers[i];
                    if (b.Id == BumperId.Dragon)
                    {
                        var baseX = b.X;
                        var baseY = b.Y;
                        foreach (var (x, y, tile) in BumperCorners)
                        {
                            TrySetPosition(baseX + x, baseY + y, tile, i, false);
                        }
                    }
                }

                var fromDirection = BumperFromDirection(dirX, dirY);

                // Several corners can share a cell; each later one is tested against the direction
                // left by the previous turn.
                var index = Playfield.PosToIndex(dragonX, dragonY);
                if (bumping.TryGetValue(index, out var hitBumpers))
                {
                    for (int i = 0; i < hitBumpers.Count; i++)
                    {
                        var backRef = hitBumpers[i].BackRef;
                        hitBouncers.Add(backRef);
                        if (RotateWithBumper(hitBumpers[i].Tile, fromDirection, ref dirX, ref dirY))
                        {
                            fromDirection = BumperFromDirection(dirX, dirY);
                        }
                    }

                    // The new direction is saved back as MovementIndex so the next step keeps it.
                    if (dirX == 1 && dirY == 0)
                    {
                        dragon.MovementIndex = 0;
                    }
                    else if (dirX == 0 && dirY == -1)
                    {
                        dragon.MovementIndex = 1;
                    }
                    else if (dirX == -1 && dirY == 0)
                    {
                        dragon.MovementIndex = 2;
                    }
                    else if (dirX == 0 && dirY == 1)
                    {
                        dragon.MovementIndex = 3;
                    }
                    else
                    {
                        throw new Exception($"Invalid dragon direction! x:{dirX}, y:{dirY}");
                    }
                }

                return MakeSequence();

                // Cells for which PosToIndex gives a negative index are left out, so corners past
                // the board edge are ignored.
                void TrySetPosition(int x, int y, BumperTile tile, int backRef, bool breakIfBounced)
                {
                    var index = Playfield.PosToIndex(x, y);
                    if (index >= 0)
                    {
                        var data = new BumperData(tile, backRef, breakIfBounced);
                        if (bumping.TryGetValue(index, out var arr))
                        {
                            arr.Add(data);
                        }
                        else
                        {
                            bumping.Add(index, new List<BumperData> { data });
                        }
                    }
                }

                MovementSequence MakeSequence()
                {
                    // Every call from ChargeDragons has charge above zero, so the dragon always
                    // advances one tile.
                    if (charge > 0)
                    {
                        dragonX += dirX;
                        dragonY += dirY;
                    }

                    dragon.X = dragonX;
                    dragon.Y = dragonY;

                    // For positive aimY this is sqrt(aimY) / 4, but never below 1: aimY 4 gives 1,
                    // aimY 25 gives 1.25.
                    float chargeSpeed = Max(Pow(aimY, 1.5f) / aimY * 0.25f, 1);

                    return new MovementSequence
                    {
                        XSequence = new List<int> { dragonX },
                        Y = dragonY,
                        EnemyIndex = dragon.IndexInEnemyArray,
                        SpeedMultiplier = chargeSpeed,
                        ExtraDelay = ((1f / (chargeSpeed * 4)) * (aimY - charge)),
                    };
                }
            }
            
            // The beholder and all its eyes step one tile diagonally toward the aim together. If
            // any eye exists without a Beholder, index stays -1 and the enemies[index] lookup
            // below throws.
            void MoveBeholder()
            {
                // Cleared on every full move; only a move that reaches the end of this function
                // with a free cell sets it again.
                BeholderSpawn = false;
                int index = -1;
                var indices = new List<int>();
                foreach (var enemy in enemies)
                {
                    if (enemy.Info.Id == TileId.Beholder)
                    {
                        index = enemy.IndexInEnemyArray;
                    }
                    
                    if (enemy.Info.Id == TileId.Beholder || enemy.Info.Id == TileId.BeholderEye)
                    {
                        indices.Add(enemy.IndexInEnemyArray);
                    }
                }

                if (indices.Count == 0)
                {
                    // No beholder
                    return;
                }
                
                // Aims from the beholder tile's centre, half a tile right and half a tile down, so
                // a tie on either axis cannot happen with a whole-number aimX.
                var startX = enemies[index].X + 0.5f;
                var startY = enemies[index].Y - 0.5f;
                
                // aimX here is the RunOnce local declared before these local functions. It is
                // already assigned, because this function only runs after that point.
                var vx = Sign(aimX - startX);
                // Sign gives -1, 0 or 1 per axis. Beholder at (3, 10) with aim (6, 4.0): start
                // (3.5, 9.5) gives vx = 1 and vy = -1, so every part moves one tile diagonally.
                var vy = Sign(aimY - startY);
                var beholderMoves = new List<MovementSequence>();
                foreach (var i in indices)
                {
                    var newX = enemies[i].X + vx;
                    var newY = enemies[i].Y + vy;
                    
                    enemies[i].X = newX;
                    enemies[i].Y = newY;
                    var args = new MovementSequence
                    {
                        XSequence = new List<int> { newX },
                        Y = newY,
                        EnemyIndex = i,
                        SpeedMultiplier = 1f,
                        ExtraDelay = 0f,
                    };
                    beholderMoves.Add(args);
                }

                // With Width 8: even rounds give 1 and odd rounds give 8.
                BeholderSpawnX = (RoundCounter % 2) * (Playfield.Width - 1) + 1;
                BeholderSpawnY = enemies[index].Y - 1;

                BeholderSpawn = true;
                // Any enemy on the cell blocks the spawn, hit or not.
                for (int i = 0; i < enemies.Length; i++)
                {
                    if (enemies[i].X == BeholderSpawnX && enemies[i].Y == BeholderSpawnY)
                    {
                        BeholderSpawn = false;
                    }
                }
                
                anim.MoveEnemiesInOrder(beholderMoves);
                anim.NewSegment();
            }

            (int hitX, int hitY, bool hitVertical, bool isNotStuck, List<Enemy> hitPinheads) ShootBomb(int targetX, float targetY, ActionType bombType)
            {
                // Flies a bomb from (targetX, 0) upward for RoundAim(targetY) tiles, turning at
                // bumpers and shield mice and dragging pinheads along. The result is the final
                // cell, whether the last step was horizontal (vx non-zero), whether it stayed on
                // the board, and the pinheads it hit.
                int x = targetX;
                int y = 0;
                int vx = 0;
                int vy = 1;
                bool isNotStuck = true;
                anim.StartBombTravel(x, y, bombType);

                var bumping = new Dictionary<int, List<BumperData>>();
                var hitPinheads = new List<Enemy>();
                int remaining;

                // An unhit shield mouse acts as a single deflector on its own cell: backRef -1
                // marks it as not a bumper, and its tile depends on the way it faces.
                for (int i = 0; i < enemies.Length; i++)
                {
                    if (enemies[i].Info.Id == TileId.ShieldMouse && !enemies[i].WasHit)
                    {
                        var facing = enemies[i].FacingLeft ? BumperTile.RightDown : BumperTile.DownLeft;
                        TrySetPosition(enemies[i].X, enemies[i].Y, facing, -1, true);
                    }
                }
                
                // Built once per shot, so a blue bumper disabled in flight is skipped through the
                // Disabled check at hit time instead.
                for (int i = 0; i < bumpers.Length; i++)
                {
                    var b = bumpers[i];
                    if (b.Disabled)
                    {
                        continue;
                    }

                    if (b.Id is not BumperId.Dragon)
                    {
                        var baseX = b.X;
                        var baseY = b.Y;
                        foreach (var (cornerX, cornerY, tile) in BumperCorners)
                        {
                            TrySetPosition(baseX + cornerX, baseY + cornerY, tile, i, false);
                        }
                    }
                }

                // A zero or negative rounded target runs no step, leaving the start cell (targetX,
                // 0) as the result with isNotStuck true.
                for (remaining = RoundAim(targetY); remaining > 0; remaining--)
                {
                    var originalIndex = Playfield.PosToIndex(x, y);
                    // Read from the cell being left, so a bomb moving down through a wall stops as
                    // it tries to leave it.
                    var wasWall = Walls.Contains(originalIndex);
                    x += vx;
                    y += vy;
                    var fromDirection = BumperFromDirection(vx, vy);
                    var newIndex = Playfield.PosToIndex(x, y);
                    // Valid cells run from 1 to Width and 1 to Height; stepping onto 0 or past
                    // either size ends the shot.
                    if (x <= 0
                     || y <= 0
                     || x > Playfield.Width
                     || y > Playfield.Height
                     || (vy < 0 && wasWall)
                     || (vy > 0 && Walls.Contains(newIndex)))
                    {
                        anim.NewSegment();
                        // The poof is drawn halfway between the last good cell and the blocked
                        // one.
                        anim.BombPoof(x - (vx / 2f), y - (vy / 2f), newIndex);
                        isNotStuck = false;
                        MovePinheads(ref hitPinheads);
                        // The extra decrement counts the poof step, so the while loop after the
                        // travel only moves pinheads for the distance that is really left.
                        remaining--;
                        break;
                    }
                    else
                    {
                        anim.NewSegment();
                        // Pinheads hit on earlier steps ride one step ahead before new ones are
                        // collected on this cell.
                        MovePinheads(ref hitPinheads);
                    }

                    // Pinheads on the bomb's cell are marked hit at once, so later steps can't
                    // collect them again.
                    var groupPinheads = HitTileAt((x, y), true, TileId.Pinhead);
                    hitPinheads.AddRange(groupPinheads);
                    foreach (var enemy in groupPinheads)
                    {
                        anim.SpecialHitAnimation(enemy.IndexInEnemyArray);
                    }

                    var bouncedBumpers = new List<int>();
                    // On the last step bumpers are ignored, so the bomb stops on that cell instead
                    // of turning.
                    if (bumping.TryGetValue(newIndex, out var hitBumpers) && remaining != 1)
                    {
                        for (int j = 0; j < hitBumpers.Count; j++)
                        {
                            var backRef = hitBumpers[j].BackRef;
                            // Disabled bumpers let the bomb pass; mice have backRef -1 and are
                            // never skipped here.
                            if (backRef != -1 && bumpers[backRef].Disabled)
                            {
                                continue;
                            }

                            // Recorded for the animation even when the corner doesn't turn the
                            // bomb.
                            bouncedBumpers.Add(backRef);
                            if (RotateWithBumper(hitBumpers[j].Tile, fromDirection, ref vx, ref vy))
                            {
                                // Disable blue bumpers once they're hit
                                if (backRef != -1 && bumpers[backRef].Id == BumperId.Blue)
                                {
                                    anim.DisableBumper(backRef, true);
                                    bumpers[backRef].Disabled = true;
                                }

                                // A shield mouse deflects once and ends processing of this cell.
                                if (hitBumpers[j].BreakIfBounced)
                                {
                                    break;
                                }

                                // Updated so a second corner on the same cell turns the bomb again
                                // from its new heading.
                                fromDirection = BumperFromDirection(vx, vy);
                            }
                        }
                        
                        anim.DoBombTravel(x, y, bouncedBumpers);
                    }
                    else
                    {
                        anim.DoBombTravel(x, y, bouncedBumpers);
                    }
                }

                void TrySetPosition(int x, int y, BumperTile tile, int backRef, bool breakIfBounced)
                {
                    var index = Playfield.PosToIndex(x, y);
                    if (index >= 0)
                    {
                        var data = new BumperData(tile, backRef, breakIfBounced);
                        if (bumping.TryGetValue(index, out var arr))
                        {
                            arr.Add(data);
                        }
                        else
                        {
                            bumping.Add(index, new List<BumperData> { data });
                        }
                    }
                }

                // Each step moves a pinhead one tile along its facing and one row up.
                void MovePinheads(ref List<Enemy> pinheads)
                {
                    foreach (var pinhead in pinheads)
                    {
                        (pinhead.X, pinhead.FacingLeft) = Playfield.MoveOne(pinhead.X, pinhead.FacingLeft);
                        pinhead.Y += 1;
                        anim.MovePinhead(pinhead.IndexInEnemyArray, (pinhead.X, pinhead.Y), pinhead.FacingLeft);
                    }
                }

                anim.NewSegment();
                anim.EndBombTravel();

                // After a normal flight this is already 0; after a poof it holds the steps not
                // flown.
                while (remaining > 0)
                {
                    remaining--;
                    anim.NewSegment();
                    MovePinheads(ref hitPinheads);
                }
                
                // x and y are the blocked cell after a poof, which is why callers only explode
                // when isNotStuck is true.
                return (x, y, vx != 0, isNotStuck, hitPinheads);
            }

            // Resolves enemies that reach the ground in this order: rocs, crabs, dragons, tears,
            // then spawns and gargoyles. The first one in the aim column sets the loss. Spawns
            // join and gargoyles land only when endOfMovement is true.
            void LandEnemies(bool endOfMovement)
            {
                anim.NewSegment();
                var rocs = new List<Enemy>();
                var gargoyles = new List<Enemy>();
                var crabs = new List<Enemy>();
                var dragonLinks = new List<Enemy>();
                var beholderEyes = new List<Enemy>();
                var falling = new List<Enemy>();
                foreach (var enemy in enemies)
                {
                    // Ids not listed here take no part in landing.
                    switch (enemy.Info.Id)
                    {
                        case TileId.Starstrider:
                        case TileId.Ghost:
                        case TileId.DragonLink:
                        case TileId.Beholder:
                            continue;                                
                        case TileId.Roc:
                            rocs.Add(enemy);
                            continue;
                        case TileId.Gargoyle:
                            if (!enemy.WasHit)
                            {
                                continue;
                            }

                            gargoyles.Add(enemy);
                            continue;
                        case TileId.Crab1 or TileId.Crab2:
                            crabs.Add(enemy);
                            continue;
                        case TileId.DragonDrop:
                            dragonLinks.Add(enemy);
                            continue;
                        case TileId.BeholderEye:
                            beholderEyes.Add(enemy);
                            continue;
                        case TileId.BeholderTear:
                            falling.Add(enemy);
                            continue;

                    }
                }

                // Lower rocs land first, so with two rocs in the aim column the lower one decides
                // the loss.
                rocs.Sort((a, b) => a.Y.CompareTo(b.Y));
                foreach (var roc in rocs)
                {
                    if (roc.WasHit)
                    {
                        continue;
                    }

                    // Once state leaves Playing, no later landing counts as a loss; each still
                    // drops in the animation.
                    var loss = state == GameState.Playing && roc.X == aimX;
                    if (loss)
                    {
                        state = GameState.Lost;
                    }

                    anim.DropToGround(roc.IndexInEnemyArray, loss, false);
                }

                foreach (var crab in crabs)
                {
                    var vx = crab.Info.Id == TileId.Crab2 ? 1 : -1;
                    // A crab lands one tile off its column on odd MovementIndex: Crab1 at X 5 with
                    // index 3 lands at 4, Crab2 at 6; with an even index it lands at X.
                    var x = crab.X + (vx * (crab.MovementIndex % 2));
                    var loss = state == GameState.Playing && x == aimX;
                    if (loss)
                    {
                        state = GameState.Lost;
                    }

                    anim.DropToGround(crab.IndexInEnemyArray, loss, false);
                }
                
                // These drop whether hit or not; only the aim column check differs.
                foreach (var dragonLink in dragonLinks)
                {
                    var loss = state == GameState.Playing && dragonLink.X == aimX;
                    if (loss)
                    {
                        state = GameState.Lost;
                    }

                    anim.DropToGround(dragonLink.IndexInEnemyArray, loss, false);
                }

                foreach (var tear in falling)
                {
                    if (tear.WasHit)
                    {
                        continue;
                    }
                    
                    var loss = state == GameState.Playing && tear.X == aimX;
                    if (loss)
                    {
                        state = GameState.Lost;
                    }

                    anim.DropToGround(tear.IndexInEnemyArray, loss, false);
                    // Marking the tear hit removes it in the round-end filter, so each tear falls
                    // once.
                    tear.WasHit = true;
                }

                // A mid-sequence landing (Wait) stops here: no beholder roc, no new tears, no
                // gargoyle falls.
                if (!endOfMovement)
                {
                    return;
                }

                // The new roc appears only on boards taller than 15 rows. Its last argument is
                // true on odd rounds, when the spawn column is Width.
                if (BeholderSpawn && Playfield.Height > 15)
                {
                    enemies = enemies.Concat(new[] { new Enemy(enemies.Length, new TileInfo { Id = TileId.Roc, MoveVx = new[] { 1 } }, BeholderSpawnX, BeholderSpawnY, RoundCounter % 2 == 1) { SpawnAnimation = true } }).ToArray();
                }

                var fallingEnemies = new Enemy[beholderEyes.Count];
                for (var i = 0; i < beholderEyes.Count; i++)
                {
                    // Each beholder eye drops a new tear one tile below it at the round's final
                    // landing; the next round's game shows it.
                    fallingEnemies[i] = new Enemy(enemies.Length + i, new TileInfo { Id = TileId.BeholderTear, MoveVx = new int[0] }, beholderEyes[i].X, beholderEyes[i].Y - 1, false);
                }
                // The round-end filter and reindex work on this enlarged array.
                enemies = enemies.Concat(fallingEnemies).ToArray();

                if (gargoyles.Count > 0)
                {
                    anim.SignalGargoylesStartFalling();
                }

                // Only gargoyles already hit fall, lowest first.
                gargoyles.Sort((a, b) => a.Y.CompareTo(b.Y));
                foreach (var gargoyle in gargoyles)
                {
                    var loss = state == GameState.Playing && gargoyle.X == aimX;
                    // A gargoyle left of the aim narrows the left wall to its column and one to
                    // the right narrows the right wall; later aim moves must stay strictly between
                    // the two.
                    var fromLeft = gargoyle.X < aimX;
                    if (loss)
                    {
                        state = GameState.Lost;
                    }
                    else
                    {
                        if (fromLeft)
                        {
                            // With leftWall 2 and a gargoyle falling at X 4 left of the aim,
                            // leftWall becomes 4 and the aim can no longer go to 4 or lower.
                            if (leftWall < gargoyle.X)
                            {
                                leftWall = gargoyle.X;
                            }
                        }
                        else
                        {
                            if (rightWall > gargoyle.X)
                            {
                                rightWall = gargoyle.X;
                            }
                        }
                        fallenGargoyles.Add(gargoyle.X);
                    }

                    // The last argument is the gargoyle's facing on a loss, otherwise true when it
                    // fell right of the aim.
                    anim.DropToGround(gargoyle.IndexInEnemyArray, loss, loss ? gargoyle.FacingLeft : !fromLeft);
                }
            }
            
            // X hits the four diagonal neighbours and Plus the four orthogonal ones, neither
            // hitting the centre; any other type hits only the centre cell. Overlapping cells are
            // hit once because they collect in a set.
            List<Enemy> HitByExplosions(IEnumerable<Explosion> explosions)
            {
                var locations = new HashSet<(int, int)>();
                foreach (var exp in explosions)
                {
                    anim.Explosion(exp);
                    switch (exp.ExplosionType)
                    {
                        case ExplosionType.X:
                            locations.Add((exp.X - 1, exp.Y - 1));
                            locations.Add((exp.X - 1, exp.Y + 1));
                            locations.Add((exp.X + 1, exp.Y - 1));
                            locations.Add((exp.X + 1, exp.Y + 1));
                            break;
                        case ExplosionType.Plus:
                            locations.Add((exp.X - 1, exp.Y));
                            locations.Add((exp.X, exp.Y + 1));
                            locations.Add((exp.X + 1, exp.Y));
                            locations.Add((exp.X, exp.Y - 1));
                            break;
                        default:
                            locations.Add((exp.X, exp.Y));
                            break;
                    }
                    
                }
                // Returns unhit enemies on those cells without marking them; ApplyHits decides
                // what a hit does.
                return HitEnemiesAt(locations, false);
            }

            // OnHit may add the enemy to deathMovers and queue more explosions for the next pass
            // of ResolveExplosions.
            void ApplyHits(List<Enemy> hitEnemies, List<Enemy> deathMovers, List<Explosion> explosions)
            {
                if (hitEnemies == null || hitEnemies.Count == 0)
                {
                    return;
                }

                for (var i = 0; i < hitEnemies.Count; i++)
                {
                    hitEnemies[i].OnHit(anim, deathMovers, explosions);
                    // For a connected Balloner, or any BallonerTop, the partner at
                    // ConnectedToIndex goes down with it: it is marked hit and starts its own
                    // death move, unless it was hit by this same blast.
                    if (hitEnemies[i].ConnectedToIndex != -1 && hitEnemies[i].Info.Id == TileId.Balloner || hitEnemies[i].Info.Id == TileId.BallonerTop)
                    {
                        var e = enemies[hitEnemies[i].ConnectedToIndex];
                        if (!hitEnemies.Contains(e))
                        {
                            e.WasHit = true;
                            deathMovers.Add(e);
                        }
                    }
                }
            }

            // Runs chain reactions pass by pass: explosions hit enemies, hit enemies start death
            // moves, and death moves can set off further explosions, until nothing is left to
            // resolve.
            void ResolveExplosions(AnimationEvents anim, Enemy[] enemies, List<Explosion> explosions)
            {
                var deathMovers = new List<Enemy>();

                int sanity = 0;
                while (explosions.Count > 0 || deathMovers.Count > 0)
                {
                    // A pass limit stops a chain that never settles.
                    if (++sanity > 100)
                    {
                        throw new Exception($"At least 100 iterations in onDeath loop.\nExplosions: {explosions.Count}. Active Enemies: {deathMovers.Count}.");
                    }

                    var hitEnemies = HitByExplosions(explosions);

                    explosions.Clear(); // Make sure the rest of this function has a clean state to work with enemies

                    anim.NewSegment();
                    ApplyHits(hitEnemies, deathMovers, explosions);

                    var removals = new List<int>();
                    // Walks backward so RemoveAt doesn't skip the next mover.
                    for (var m = deathMovers.Count - 1; m >= 0; m--)
                    {
                        var (nextX, nextY) = (deathMovers[m].X, deathMovers[m].Y);
                        var facingLeft = deathMovers[m].FacingLeft;
                        var (distance, vy) = (deathMovers[m].Info.DeathVx, deathMovers[m].Info.DeathVy);
                        for (var i = 0; i < distance; i++)
                        {
                            (nextX, facingLeft) = Playfield.MoveOne(nextX, facingLeft);
                        }

                        nextY += vy;
                        deathMovers[m].X = nextX;
                        deathMovers[m].Y = nextY;
                        deathMovers[m].FacingLeft = facingLeft;
                        
                        anim.MoveEnemy(deathMovers[m].IndexInEnemyArray, (nextX, nextY), facingLeft);

                        // A mover with no death movement is removed at once; otherwise it would
                        // repeat the same place forever and hit the pass limit.
                        if (deathMovers[m].AfterDeathMove(anim, explosions, HitEnemiesAt) || (vy == 0 && distance == 0))
                        {
                            removals.Add(deathMovers[m].IndexInEnemyArray);
                            deathMovers.RemoveAt(m);
                        }
                    }

                    foreach (var index in removals)
                    {
                        anim.NewSegment();
                        var enemy = enemies[index];
                        // A Balloner that ends at row 0 or below lands, and loses the game if it
                        // lands in the aim column.
                        if (enemy.Info.Id == TileId.Balloner && enemy.Y <= 0)
                        {
                            var loss = state == GameState.Playing && enemy.X == aimX;
                            anim.DropToGround(index, loss, false);
                            if (loss)
                            {
                                state = GameState.Lost;
                            }
                        }
                        else
                        {
                            anim.DestroyEnemy(index);
                        }
                    }

                    // When only beetles were left and all are now hit, the board clears: beetles
                    // vanish and every other enemy gets a tiny explosion, which keeps the loop
                    // running one more pass to show them.
                    if (AllBeetlesDefeated(enemies) && state == GameState.Playing)
                    {
                        foreach (var enemy in enemies)
                        {
                            switch (enemy.Info.Id)
                            {
                                case TileId.Crab1:
                                case TileId.Crab2:
                                case TileId.DragonDrop:
                                case TileId.DragonLink:
                                case TileId.BeholderEye:
                                    anim.DestroyEnemy(enemy.IndexInEnemyArray);
                                    break;
                                default:
                                    explosions.Add(new Explosion(){ExplosionType = ExplosionType.Tiny, X = enemy.X, Y = enemy.Y});
                                    break;
                            }
                        }
                        state = GameState.Won;
                    }

                    anim.NewSegment();
                }
            }

            // Each unhit enemy standing on a mine sets it off as a tiny explosion; the mine is
            // removed so it fires once.
            List<Explosion> ExplodeMines()
            {
                anim.NewSegment();

                var enemiesOnMines = HitEnemiesAt(mines, false);

                var explosions = new List<Explosion>();
                foreach (var enemy in enemiesOnMines)
                {
                    // Remove returns false for a mine already used, so two enemies on one mine
                    // make only one explosion.
                    if (mines.Remove((enemy.X, enemy.Y)))
                    {
                        explosions.Add(new Explosion { ExplosionType = ExplosionType.Tiny, X = enemy.X, Y = enemy.Y });
                        anim.ExplodeMine((enemy.X, enemy.Y));
                    }
                }
                return explosions;
            }
            
            // Skips enemies already hit. Only the enemies found here are marked, and only when
            // setWasHit is true.
            List<Enemy> HitEnemiesAt(HashSet<(int x, int y)> positions, bool setWasHit)
            {
                var hit = new List<Enemy>();
                for (var i = 0; i < enemies.Length; i++)
                {
                    var enemy = enemies[i];
                    if (!enemy.WasHit)
                    {
                        var location = (enemy.X, enemy.Y);
                        if (positions.Contains(location))
                        {
                            hit.Add(enemy);
                            enemy.WasHit = enemy.WasHit || setWasHit;
                        }
                    }
                }

                return hit;
            }
            
            // Same as HitEnemiesAt but for one cell and one tile id; ShootBomb uses it so the bomb
            // only picks up pinheads.
            List<Enemy> HitTileAt((int x, int y) position, bool setWasHit, TileId tileId)
            {
                var hit = new List<Enemy>();
                for (var i = 0; i < enemies.Length; i++)
                {
                    var enemy = enemies[i];
                    if (!enemy.WasHit && enemy.Info.Id == tileId && enemy.X == position.x && enemy.Y == position.y)
                    {
                        hit.Add(enemy);
                        enemy.WasHit = enemy.WasHit || setWasHit;
                    }
                }

                return hit;
            }

            anim.NewSegment();
            // The first premove happens before any action, with a pause point so the move is
            // signalled.
            MoveEnemies(anim, enemies, true, -1);

            // Execute command sequence
            var playedCount = 0;
            // Each Loop slot restarts the sequence only once per round; on later passes it is
            // skipped.
            var loopedBefore = new HashSet<int>();
            for (int i = 0; i < seq.Size; i++)
            {
                // After a win or loss the remaining slots are skipped.
                if (state != GameState.Playing)
                {
                    continue;
                }

                var action = seq.Actions[i];
                if (action.Item2 is null)
                {
                    continue;
                }

                // Counts every played slot, so slots replayed after a Loop are counted again.
                playedCount++;

                anim.NewSegment();

                anim.PausePoint(i);

                anim.NewSegment();

                anim.SequenceIndex(i, playedCount, seq.Size, action.Item2.ActionType);

                anim.NewSegment();

                // A potion scales the aim height: aimY 4 with Potion 1 becomes 8. If two unhit
                // ghosts in the aim column stand at or below row 8, they drop and aimY ends at 4.
                if (action.Item2.Potion != 0)
                {
                    var oldY = aimY;
                    aimY *= (1 + action.Item2.Potion);
                    // The floor of 1 is applied before the ghost cost, so ghosts can still push
                    // aimY below 1.
                    aimY = Max(1, aimY);
                    var newY = aimY;
                    var dropped = DropGhosts(aimX, RoundAim(aimY));
                    aimY -= (dropped.Count * AimLostPerGhost);
                    var droppedItems = new List<(int enemyIndex, int y)>(dropped.Count);
                    for (int d = 0; d < dropped.Count; d++)
                    {
                        var ghost = enemies[dropped[d]];
                        droppedItems.Add((dropped[d], ghost.Y));
                    }

                    anim.AimTo(oldY, action.Item2.Potion, newY, droppedItems, aimY);
                }

                if (action.Item2.Move != 0)
                {
                    var lastX = aimX;

                    var sign = action.Item2.Move > 0 ? 1 : -1;
                    // Moves one column at a time so ghosts in each passed column are checked at
                    // the height left after earlier drops.
                    var steps = action.Item2.Move * sign;
                    var ghostsHit = new Dictionary<int, List<int>>();
                    for (int x = 0; x < steps; x++)
                    {
                        aimX += sign;
                        // Hitting a wall stops the move one column inside: from aimX 3 with Move
                        // -3 and leftWall 1, the aim reaches 2, the next step to 1 is clamped back
                        // to 2 and the move ends.
                        if (aimX <= leftWall)
                        {
                            aimX = leftWall + 1;
                            break;
                        }

                        if (aimX >= rightWall)
                        {
                            aimX = rightWall - 1;
                            break;
                        }
                        
                        var dropped = DropGhosts(aimX, RoundAim(aimY));
                        if (dropped.Count > 0)
                        {
                            // Each column appears once because the aim only moves one way within a
                            // move.
                            ghostsHit.Add(aimX, dropped);
                            aimY -= (AimLostPerGhost * dropped.Count);
                        }
                    }

                    anim.MoveTo(lastX, aimX, aimY, ghostsHit);
                }

                anim.NewSegment();

                var explosions = new List<Explosion>();
                var tinyEnemies = new List<Enemy>();
                switch (action.Item2.ActionType)
                {
                    case ActionType.Bomb_Bomb:
                        anim.Fire(action.Item2.ActionType);
                        anim.NewSegment();

                        // Each bomb type shoots the same way and differs only in what happens at
                        // the landing cell; a blocked shot explodes nothing.
                        var (resultX, resultY, _, isNotStuck, bombPinheads) = ShootBomb(aimX, aimY, action.Item2.ActionType);
                        tinyEnemies = bombPinheads;
                        if (isNotStuck)
                        {
                            explosions.Add(new Explosion{ExplosionType = ExplosionType.Tiny, X = resultX, Y = resultY});
                        }

                        break;
                    case ActionType.Bomb_Firework:
                        anim.Fire(action.Item2.ActionType);
                        anim.NewSegment();

                        var (fireworkX, fireworkY, _, isFireworkNotStuck, fireworkPinheads) = ShootBomb(aimX, aimY, action.Item2.ActionType);
                        tinyEnemies = fireworkPinheads;
                        if (isFireworkNotStuck)
                        {
                            // The Plus pattern hits the four neighbours of the landing cell but
                            // not the cell itself.
                            explosions.Add(new Explosion{ExplosionType = ExplosionType.Plus, X = fireworkX, Y = fireworkY});
                        }

                        break;
                    case ActionType.Bomb_Magnet:
                        anim.Fire(action.Item2.ActionType);
                        anim.NewSegment();
                        
                        // Pinheads collected in flight are blown up after the action, as for every
                        // bomb type.
                        var (magnetX, magnetY, magnetVertical, didMagnetHit, magnetPinheads) = ShootBomb(aimX, aimY, action.Item2.ActionType);
                        tinyEnemies = magnetPinheads;
                        if (didMagnetHit)
                        {
                            explosions.Add(new Explosion{ExplosionType = ExplosionType.Tiny, X = magnetX, Y = magnetY});
                            var magnetSequence = new List<(int enemyIndex, (int enemyX, int enemyY) destination, bool facingLeft, bool ghostHit)>();
                            // Unhit, unconnected enemies in line with the magnet move one tile
                            // toward it. An enemy one tile away is pulled onto the magnet cell,
                            // where the tiny explosion queued above hits it once ResolveExplosions
                            // runs.
                            for (int j = 0; j < enemies.Length; j++)
                            {
                                var enemy = enemies[j];
                                if (enemy.WasHit || enemy.ConnectedToIndex != -1)
                                {
                                    continue;
                                }
                                
                                // When the bomb's last step was horizontal, enemies in the
                                // magnet's column are pulled along y; otherwise enemies in its row
                                // are pulled along x. An enemy on the magnet cell itself isn't
                                // moved.
                                if (magnetVertical)
                                {
                                    if (magnetX != enemy.X || magnetY == enemy.Y)
                                    {
                                        continue;
                                    }
                                    
                                    // CompareTo gives the step toward the magnet: -1, 0 or 1.
                                    enemy.Y += magnetY.CompareTo(enemy.Y);
                                }
                                else
                                {
                                    if (magnetY != enemy.Y || magnetX == enemy.X)
                                    {
                                        continue;
                                    }

                                    var oldX = enemy.X;
                                    enemy.X += magnetX.CompareTo(enemy.X);
                                    // A ghost pulled along its row moves to its new column in the
                                    // ghosts map, so DropGhosts finds it there.
                                    if (enemy.Info.Id == TileId.Ghost)
                                    {
                                        ghosts[oldX].Remove(j);
                                        ghosts.TryAdd(enemy.X, new List<int>());
                                        ghosts[enemy.X].Add(j);
                                    }
                                }

                                var ghostHit = false;
                                // A ghost pulled into the aim column at or below the aim costs 2
                                // height and is marked hit, just as in DropGhosts.
                                if (enemy.Info.Id == TileId.Ghost && enemy.X == aimX && enemy.Y <= aimY)
                                {
                                    aimY -= AimLostPerGhost;
                                    ghostHit = true;
                                    enemy.WasHit = true;
                                }

                                magnetSequence.Add((j, (enemy.X, enemy.Y), enemy.FacingLeft, ghostHit));
                            }

                            anim.MagnetEnemies(magnetSequence);
                        }

                        break;
                    case ActionType.Bomb_Mine:
                        anim.Fire(action.Item2.ActionType);
                        anim.NewSegment();
                        var (mineX, mineY, _, isMineNotStuck, minePinheads) = ShootBomb(aimX, aimY, action.Item2.ActionType);
                        tinyEnemies = minePinheads;
                        if (isMineNotStuck)
                        {
                            var mine = (mineX, mineY);
                            // A mine is placed only on an empty mine cell; a second mine on the
                            // same cell adds nothing.
                            if (mines.Add(mine))
                            {
                                anim.PlaceMine(mine);
                            }
                        }

                        break;
                    // Flips every blue and red bumper, so a blue bumper disabled by a bounce
                    // earlier is turned back on.
                    case ActionType.Special_Remote:
                        for (int j = 0; j < bumpers.Length; j++)
                        {
                            var bumper = bumpers[j];
                            if (bumper.Id is BumperId.Blue or BumperId.Red)
                            {
                                bumper.Disabled = !bumper.Disabled;
                                anim.DisableBumper(j, bumper.Disabled);
                            }
                        }
                        
                        break;
                    case ActionType.Special_Wait:
                        // Wait plays a full enemy move and landing mid-sequence without gargoyle
                        // falls or new spawns, then the premove again.
                        MoveEnemies(anim, enemies, false, default);
                        LandEnemies(false);
                        MoveEnemies(anim, enemies, true, null);
                        anim.Log("Special_Wait");
                        break;
                    case ActionType.Special_Loop:
                        if (!loopedBefore.Contains(i))
                        {
                            anim.RaiseLoop(i);
                            loopedBefore.Add(i);
                            // The for loop's i++ makes this 0, so play restarts from the first
                            // slot with the aim and enemies as they are now.
                            i = -1;
                            continue;
                        }
                        else
                        {
                            // The Loop's own temporary removal is done here, because continue
                            // skips the general removal below; a temporary Loop is removed only on
                            // its second visit.
                            if (action.Item1)
                            {
                                seq.Actions[i] = default;
                                anim.HideItem(i);
                            }
                        }
                        continue;
                }

                // Every other played action is removed here if temporary; an empty slot is skipped
                // by later passes.
                if (action.Item1)
                {
                    // Remove used action by temporary item
                    seq.Actions[i] = default;
                    anim.HideItem(i);
                }

                anim.NewSegment();

                // Pinheads the bomb carried explode where they ended up, and are destroyed in the
                // animation before the chain is resolved.
                for (int j = 0; j < tinyEnemies.Count; j++)
                {
                    explosions.Add(new Explosion { ExplosionType = ExplosionType.Tiny, X = tinyEnemies[j].X, Y = tinyEnemies[j].Y });
                    anim.DestroyEnemy(tinyEnemies[j].IndexInEnemyArray);
                }

                ResolveExplosions(anim, enemies, explosions);
            }

            anim.NewSegment();

            // Only a round with no winner yet gets the final enemy move, mine blasts and landing.
            if (state == GameState.Playing)
            {
                anim.FinalSegment();
                // A non-null pause point makes this move signalled.
                MoveEnemies(anim, enemies, false, seq.Size);
                var explosions = ExplodeMines();
                if (explosions.Count > 0)
                {
                    ResolveExplosions(anim, enemies, explosions);
                }

                if (state == GameState.Playing)
                {
                    LandEnemies(true);
                }
            }

            var familiarOnField = false;

            // Hit enemies leave the board, except crabs, dragons and beholder parts, which stay
            // even when hit.
            enemies = enemies.Where(enemy => !enemy.WasHit || enemy.Info.Id == TileId.Crab1 || enemy.Info.Id == TileId.Crab2 || enemy.Info.Id == TileId.DragonDrop || enemy.Info.Id == TileId.DragonLink || enemy.Info.Id == TileId.Beholder || enemy.Info.Id == TileId.BeholderEye).ToArray();
            var indexRemapping = new Dictionary<int, int>();
            for (int i = 0; i < enemies.Length; i++)
            {
                // Old indexes map to their new positions so connections and the animation can be
                // updated.
                indexRemapping.Add(enemies[i].IndexInEnemyArray, i);
                enemies[i].IndexInEnemyArray = i;
                familiarOnField |= enemies[i].Info.Id == TileId.Familiar;
            }

            // Connected enemies must have indices reassigned
            for (int i = 0; i < enemies.Length; i++)
            {
                if (enemies[i].ConnectedToIndex != -1)
                {
                    // Connections point at indexes, so they are remapped to the shortened array.
                    enemies[i].ConnectedToIndex = indexRemapping[enemies[i].ConnectedToIndex];
                }
            }

            // Any unhit enemy left keeps the game going; hit enemies kept by the filter above
            // don't count.
            if (state == GameState.Playing)
            {
                var remaining = enemies.Where(enemy => !enemy.WasHit).ToArray();
                if (remaining.Length == 0)
                {
                    state = GameState.Won;
                    anim.WinGame();
                }
            }

            // Actions in unlocked slots go back to the drawer for the next round: each one is
            // swapped with the first empty drawer slot that matches it, leaving this slot empty.
            // An action with no such slot stays in the sequence.
            for (int i = 0; i < seq.Size; i++)
            {
                if (LockedSequences?.Contains(i) == true)
                {
                    continue;
                }
                var info = seq.Actions[i];
                if (info.Item2 is not null)
                {
                    // A negative result means no empty drawer slot matches this action.
                    var matchingEmptySlot = drw.FirstMatchingEmptySlot(referenceInventory, info);
                    if (matchingEmptySlot >= 0)
                    {
                        (drw.Actions[matchingEmptySlot], seq.Actions[i]) = (seq.Actions[i], drw.Actions[matchingEmptySlot]);
                    }
                }
            }

            var roundedY = RoundAim(aimY);
            if (state == GameState.Playing)
            {
                var reroundedAim = RoundAim(aimY * 100);
                // The rounding is animated only when aimY is not within about 0.005 of a whole
                // number: 3.4 gives 340 against 300, so it is shown, while 3.001 gives 300 and is
                // not.
                if (reroundedAim != roundedY * 100)
                {
                    anim.RoundAim(aimY, roundedY);
                    anim.Log($"Rounding from {aimY} to {roundedY} because {reroundedAim} != {roundedY * 100}");
                }
                anim.SignalEnd();
                anim.NewSegment();
                anim.PausePoint(seq.Size + 1);
            }

            anim.NewSegment();

            anim.RemapEnemies(indexRemapping, enemies.Length);
            anim.NewSegment();

            // The next Game gets the rounded aim height, the updated walls and fallen gargoyles,
            // and the outcome in state; RoundCounter moves up by one.
            var newRun = new Game(state, World, Level, seq, drw, new Playfield(Playfield.Width, Playfield.Height, enemies, bumpers, mines, aimX, roundedY) { LeftWall = leftWall, RightWall = rightWall, FallenGargoyles = fallenGargoyles.ToArray()}, Walls, familiarOnField ? LockedActions : null, RoundCounter + 1);
            newRun.Par = Par;
            newRun.LockedSequences = LockedSequences;
            newRun.DrawerWidths = DrawerWidths;
            return newRun;
        }

        /// <summary>
        /// A bumper covers a 2 by 2 block from its base cell (X, Y): each corner cell gets its own
        /// diagonal tile, and ShootBomb and MoveDragon register all four.
        /// </summary>
        static readonly (int, int, BumperTile)[] BumperCorners = { (0, 0, BumperTile.DownLeft), (1, 0, BumperTile.RightDown), (0, 1, BumperTile.LeftUp), (1, 1, BumperTile.UpRight) };

        /// <summary>
        /// The beetles here are crabs, dragons and beholder eyes. The result is true only when at
        /// least one exists, all of them are hit, and every other enemy is hit as well; the
        /// Beholder, which is never marked hit, falls with its eyes and does not count.
        /// </summary>
        internal static bool AllBeetlesDefeated(Enemy[] enemies)
        {
            var hasBeetle = false;
            var beetlesDead = true;
            var otherEnemyAlive = false;
            for (int i = 0; i < enemies.Length; i++)
            {
                switch (enemies[i].Info.Id)
                {
                    case TileId.Crab1 or TileId.Crab2 or TileId.DragonDrop or TileId.DragonLink or TileId.BeholderEye:
                        hasBeetle = true;
                        if (!enemies[i].WasHit)
                        {
                            beetlesDead = false;
                        }
                        break;
                    default:
                        if (!enemies[i].WasHit && enemies[i].Info.Id != TileId.Beholder)
                        {
                            otherEnemyAlive = true;
                        }
                        break;
                }
            }

            return hasBeetle && beetlesDead && !otherEnemyAlive;
        }
        
        /// <summary>
        /// Names the side a mover enters a cell from: moving in +x it enters from Left, in -x from
        /// Right, in +y from Down and otherwise from Up.
        /// </summary>
        public BumperTile BumperFromDirection(int vx, int vy)
        {
            if (vx != 0)
            {
                return vx > 0 ? BumperTile.Left : BumperTile.Right;
            }

            return vy > 0 ? BumperTile.Down : BumperTile.Up;
        }

        /// <summary>
        /// Treats the tile as a bit set of sides. If it holds the entry side, that side is cleared
        /// and the single side left becomes the exit, written into vx and vy; returns false and
        /// changes nothing when the entry side is missing.
        /// </summary>
        public bool RotateWithBumper(BumperTile bumperTile, BumperTile fromDirection, ref int vx, ref int vy)
        {
            if ((bumperTile & fromDirection) == 0)
            {
                // This diagonal doesn't even cover this space
                return false;
            }

            // Entering from Down through a tile made of the Down and Left sides leaves Left, so
            // the mover turns to vx = -1, vy = 0. A tile that doesn't leave exactly one side
            // throws.
            var direction = (BumperTile)((int)bumperTile & ~(int)fromDirection);
            switch (direction)
            {
                case BumperTile.Up:
                    vx = 0;
                    vy = 1;
                    break;
                case BumperTile.Right:
                    vx = 1;
                    vy = 0;
                    break;
                case BumperTile.Down:
                    vx = 0;
                    vy = -1;
                    break;
                case BumperTile.Left:
                    vx = -1;
                    vy = 0;
                    break;
                default:
                    throw new Exception($"Illegal bumper combination: {bumperTile} ^ {fromDirection} = {direction}");
            }

            return true;
        }
    }
}
