/*
 * Keeps one visual object per engine enemy, keyed by the enemy's index in the engine's enemy
 * array, and turns game events into animations. UpdateEnemies syncs that map with the playfield
 * through SpawnOrUpdate, and RemapEnemies rekeys it when indices shift. Most public methods look
 * up the visual at call time and register a closure with the shared sequencer instead of animating
 * right away; OnGhostHit, UpdateEnemies and the caller-run MagnetEnemies act directly. Awake must
 * build the prefab lookup before any spawn, and Initialize must supply RuntimeData before any
 * queued animation runs. Fallen gargoyles are plain props kept in a separate list and matched to
 * the playfield's list by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelrimex.Data;
using Pelrimex.Engine;
using PelriMex.Steam;
using MEC;
using UnityEngine;

namespace Pelrimex.Animations
{
    public class EnemyAnimationController : MonoBehaviour
    {
        /// <summary>
        /// Most methods below pass closures here rather than starting coroutines themselves, so
        /// values a closure needs are captured when it is registered.
        /// </summary>
        [SerializeField] private AnimationSequencer _sequencer;
        [SerializeField] private PlayerMovement _playerMovement;
        [SerializeField] private AnimateOneShotController _oneShotController;
        [SerializeField] private ParticleEmitterController _particleEmitterController;
        [SerializeField] private BumperAnimationController _bumperController;
           
        /// <summary>
        /// Awake indexes these by TileId, so two prefabs with the same TileId make ToDictionary
        /// throw.
        /// </summary>
        [SerializeField] private BaseEnemyVisual[] _enemyPrefabs;

        /// <summary>
        /// Keys are Enemy.IndexInEnemyArray values. Only SpawnOrUpdate, DoRemapEnemies and a reset
        /// remove keys, so the map must be remapped whenever the engine compacts its array.
        /// </summary>
        private Dictionary<int, BaseEnemyVisual> _spawnedEnemies = new Dictionary<int, BaseEnemyVisual>();
        private Dictionary<TileId, BaseEnemyVisual> _prefabDict;
        
        private RuntimeData _runtimeData;
        
        /// <summary>
        /// Entry i is the prop for Playfield.FallenGargoyles[i], since props are appended in spawn
        /// order and matched by index in UpdateEnemies.
        /// </summary>
        private List<GameObject> _fallenGargoyles = new List<GameObject>();
        /// <summary>
        /// SpawnGargoyle uses this prefab when the prop does not look left.
        /// </summary>
        [SerializeField] private GameObject _gargoyleWithLeftWing;
        /// <summary>
        /// SpawnGargoyle uses this prefab when the prop looks left.
        /// </summary>
        [SerializeField] private GameObject _gargoyleWithRightWing;

        private void Awake()
        {
            // Must run before SpawnOrUpdate, which indexes this map and throws
            // KeyNotFoundException for a tile with no prefab.
            _prefabDict = _enemyPrefabs.ToDictionary(enemy => enemy.TileId, enemy => enemy);
        }

        public void Initialize(RuntimeData runtimeData)
        {
            _runtimeData = runtimeData;
        }
        
        /// <summary>
        /// Reuses the visual under the enemy's index when its tile matches, correcting position and
        /// facing. Otherwise it destroys the stale visual and falls through to create a new one.
        /// For example, a visual at (3,4) for an enemy at (3,5) is snapped to (3,5), its flip is
        /// set, and it is returned.
        /// </summary>
        private BaseEnemyVisual SpawnOrUpdate(Enemy enemy)
        {
            TileId target = enemy.Info.Id;
            // Grid coordinates are used directly as world coordinates.
            Vector2 position = new Vector2(enemy.X, enemy.Y);
            int enemyId = enemy.IndexInEnemyArray;

            if (_spawnedEnemies.TryGetValue(enemyId, out BaseEnemyVisual existing))
            {
                if (existing.TileId != target)
                {
                    Debug.LogWarning($"Enemy #{enemyId} at {existing.transform.position} is tile {existing.TileId}, " +
                                     $"and not {target} at position {position}");
                    
                    // Unity destroys the object at frame end, but the key is removed now so the
                    // later Add does not hit a duplicate key.
                    Destroy(existing.gameObject);
                    _spawnedEnemies.Remove(enemyId);
                }
                else
                {
                    // The cast drops z, so only x and y are compared, with exact float equality.
                    if ((Vector2) existing.transform.position != position)
                    {
                        Debug.LogWarning($"Enemy {target} #{enemyId} is at {existing.transform.position} instead of {position}");
                        existing.transform.position = position;
                        if (existing.SpriteRenderer != null)
                            existing.SpriteRenderer.flipX = enemy.FacingLeft;
                        return existing;
                    }
            
                    if (existing.SpriteRenderer != null && existing.SpriteRenderer.flipX != enemy.FacingLeft)
                    {
                        var facing = enemy.FacingLeft ? "facing left" : "facing right";
                        Debug.LogWarning($"Enemy {target} #{enemyId} is not {facing}");
                        existing.SpriteRenderer.flipX = enemy.FacingLeft;
                        return existing;
                    }
            
                    return existing;
                }
            }

            // Only newly created visuals can get this effect; it starts immediately, half a unit
            // below the enemy, and is not queued.
            if (enemy.SpawnAnimation) 
            {
                Timing.RunCoroutine(_oneShotController.PlayOneShot(AnimateOneShotController.AnimationType.ChillTouch, position + Vector2.down * 0.5f));
            }

            // Parenting to this transform lets the reset loop in UpdateEnemies destroy it along
            // with the rest.
            var newEnemy = Instantiate(_prefabDict[target], transform);
            _spawnedEnemies.Add(enemyId, newEnemy);
                
                
            newEnemy.transform.position = position;
            newEnemy.name = $"{enemyId}: {target}";
                
            if (newEnemy.SpriteRenderer != null)
            {
                newEnemy.SpriteRenderer.flipX = enemy.FacingLeft;
            }

            return newEnemy;
        }

        /// <summary>
        /// Picks the hit reaction from the visual's concrete type. The lookup happens now, so an
        /// unknown index throws at call time, not when the sequencer reaches the closure.
        /// </summary>
        public void SpecialHitAnimation(int enemyIndex)
        {
            Debug.Log(enemyIndex);
            
            var visual = _spawnedEnemies[enemyIndex];

            if (visual is DeepOneVisual deepOne)
            {
                _sequencer.RegisterCoroutine(() =>
                {
                    deepOne.StartFalling();
                    return null;
                });
            }
            else if (visual is GargoyleVisual gargoyle)
            {
                _sequencer.RegisterCoroutine(() =>
                {
                    gargoyle.GargoyleFreeze();
                    return null;
                });
            }
            else if (visual is PinheadVisual pinhead)
            {
                _sequencer.RegisterCoroutine(() =>
                {
                    pinhead.StartFalling();
                    return null;
                });
            }
            else if (visual is CrabVisual crab)
            {
                _sequencer.RegisterCoroutine(() =>
                {
                    crab.DestroyEye();
                    return null;
                });
            }
            else if (visual is BeholderEyeVisual eye)
            {
                _sequencer.RegisterCoroutine(() =>
                {
                    eye.SetHit();
                    return null;
                });
            }
            else if (visual is DragonVisual dragon)
            {
                _sequencer.RegisterCoroutine(() =>
                {
                    dragon.SetHit();
                    return null;
                });
            }
            else
            {
                // Types not matched above get no animation, only this log.
                Debug.LogError($"Got OnHitAnimation on {enemyIndex} ({_spawnedEnemies[enemyIndex].TileId}");
            }
        }
        
        /// <summary>
        /// The rekey is queued, so it takes effect at its place in the sequence. Closures
        /// registered earlier already hold their visual and are unaffected.
        /// </summary>
        public void RemapEnemies(Dictionary<int, int> remap, int newSize)
        {
            _sequencer.RegisterCoroutine(() =>
            {
                DoRemapEnemies(remap, newSize);
                return null;
            });
        }

        /// <summary>
        /// remap maps old index to new index. Example: visuals at 0, 1, 2 with remap {0→0, 2→1}
        /// give {0: v0, 1: v2}, and v1 is destroyed. newSize is only a capacity hint; two old
        /// indices mapping to the same new index would throw on Add.
        /// </summary>
        private void DoRemapEnemies(Dictionary<int, int> remap, int newSize)
        {
            Dictionary<int, BaseEnemyVisual> newSpawned = new Dictionary<int, BaseEnemyVisual>(newSize);

            // Old indices with no visual are skipped silently.
            foreach (var (oldIndex, newIndex) in remap)
            {
                if (_spawnedEnemies.ContainsKey(oldIndex))
                    newSpawned.Add(newIndex, _spawnedEnemies[oldIndex]);
            }

            // Any visual whose old index is absent from remap is destroyed, because the enemy no
            // longer exists.
            foreach (var (index, toDestroy) in _spawnedEnemies)
            {
                if (!remap.ContainsKey(index))
                        Destroy(toDestroy.gameObject);
            }

            _spawnedEnemies = newSpawned;
        }

        /// <summary>
        /// Syncs visuals with game.Playfield and sets each visual's Enemy and click handler. Dragon
        /// parts, the Beholder and its eyes are linked only when reset is true, because the
        /// collecting branches all test reset.
        /// </summary>
        public void UpdateEnemies(Engine.Game game, bool reset, Action<BaseEnemyVisual, Enemy> onClick)
        {
            if (reset)
            {
                // Iterates backwards over children, which include gargoyle props. Destroy is
                // deferred, so the old objects linger until frame end, but both collections are
                // cleared and new visuals are separate objects.
                for (int i = transform.childCount - 1; i >= 0; i--)
                {
                    Destroy(transform.GetChild(i).gameObject);
                }

                _spawnedEnemies.Clear();
                _fallenGargoyles.Clear();
            }
            var dragonLinks = new List<Enemy>();
            var eyes = new List<Enemy>();
            int beholderIndex = -1;
            
            foreach (var enemy in game.Playfield.Enemies)
            {
                var visual = SpawnOrUpdate(enemy);

                if (reset && enemy.Info.Id == TileId.DragonLink)
                {
                    dragonLinks.Add(enemy);
                }
                else if (reset && enemy.Info.Id == TileId.Beholder)
                {
                    beholderIndex = enemy.IndexInEnemyArray;
                }
                
                else if(reset && enemy.Info.Id == TileId.BeholderEye)
                {
                    eyes.Add(enemy);
                }
                
                visual.OnClick = onClick;
                visual.Enemy = enemy;

                // Faces by the current step of the MoveVy cycle. Example: MoveVy {1, -1} with
                // MovementIndex 3 gives step 3 % 2 = 1, value -1, so the visual faces down. An
                // empty MoveVy faces up.
                if (visual is UpDownEnemyVisual upDown)
                {
                    int movementIndex = visual.Enemy.MovementIndex;
                    var moveVy = visual.Enemy.Info.MoveVy;
                    bool faceUp = moveVy.Length == 0 || moveVy[movementIndex % moveVy.Length] >= 0;
                    upDown.FaceUpDown(faceUp);
                }
            }
            
            // Existing props only have their x updated, keeping their y. Playfield entries beyond
            // the list spawn new props, while extra props stay untouched.
            for (int i = 0; i < game.Playfield.FallenGargoyles.Length; i++)
            {
                float x = game.Playfield.FallenGargoyles[i];

                if (i < _fallenGargoyles.Count)
                {
                    var pos = _fallenGargoyles[i].transform.position;
                    pos.x = x;
                    _fallenGargoyles[i].transform.position = pos;
                }
                else
                {
                    // A new prop faces the aim: it looks left only when the aim is to
                    // its left.
                    bool leftOfAim = game.Playfield.AimX >= x;
                    // When AimX equals x, leftOfAim is true, so the prop does not look left.
                    SpawnGargoyle(!leftOfAim, x);
                }
            }
            
            // Sorting by X ascending gives the leftmost link part 2, the next part 1 and the third
            // part 0.
            dragonLinks.Sort((a, b) => a.X.CompareTo(b.X));

            for (int i = 0; i < dragonLinks.Count; i++)
            {
                ((DragonVisual)_spawnedEnemies[dragonLinks[i].IndexInEnemyArray]).SetDragonPart(2 - i);
            }

            // Eyes are linked to the Beholder found in this pass, so a reset containing eyes
            // expects a Beholder on the playfield as well.
            BeholderVisual beholder = null;
            if (beholderIndex != -1)
            {
                beholder = (BeholderVisual) _spawnedEnemies[beholderIndex];
                beholder.SetPlayerMovement(_playerMovement);
            }

            for (int i = 0; i < eyes.Count; i++)
            {
                ((BeholderEyeVisual)_spawnedEnemies[eyes[i].IndexInEnemyArray]).SetBeholderBase(beholder.transform);
            }
        }

        /// <summary>
        /// Hides the visual instead of destroying it, so the key stays valid for later calls. Both
        /// steps run immediately, and the effect plays a quarter unit below the enemy.
        /// </summary>
        public void OnGhostHit(int id)
        {
            _spawnedEnemies[id].gameObject.SetActive(false);
            Timing.RunCoroutine(_oneShotController.PlayOneShot(AnimateOneShotController.AnimationType.ChillTouch, _spawnedEnemies[id].transform.position + Vector3.down * 0.25f));
        }
        
        /// <summary>
        /// The move starts when the sequencer reaches the closure and uses the TileMovement
        /// duration; MovePinhead differs only by using BombTileMovement.
        /// </summary>
        public void MoveEnemy(int index, (int x, int y) pos, bool faceLeftAtEnd)
        {
            var enemy = _spawnedEnemies[index];
            _sequencer.RegisterCoroutine(() => enemy.MoveTo(_runtimeData, new Vector3(pos.x, pos.y, 0), 
                faceLeftAtEnd, AnimationConstants.TileMovement));
        }
        
        public void MovePinhead(int index, (int x, int y) pos, bool faceLeftAtEnd)
        {
            var enemy = _spawnedEnemies[index];
            _sequencer.RegisterCoroutine(() => enemy.MoveTo(_runtimeData, new Vector3(pos.x, pos.y, 0), 
                faceLeftAtEnd, AnimationConstants.BombTileMovement));
        }

        /// <summary>
        /// Queues death particles first, if the visual has any, then the death animation. The key
        /// stays in _spawnedEnemies afterwards. Starfish and the boss-part types get their own
        /// deaths, and every other type calls DestroySelf.
        /// </summary>
        public void DestroyEnemy(int index)
        {
            var enemy = _spawnedEnemies[index];

            if (enemy.DeathParticles != ParticleEmitterController.ParticleType.None)
            {
                _sequencer.RegisterCoroutine(() => _particleEmitterController.EmitParticles(
                    enemy.DeathParticles, enemy.transform.position));
            }

            if (enemy is StarfishVisual star)
            {
                _sequencer.RegisterCoroutine(() => star.StarfishDeath(_runtimeData));
            }
            else if (enemy is BeholderEyeVisual or BeholderVisual or DragonVisual or CrabVisual)
            {
                _sequencer.RegisterCoroutine(() => enemy.BossDeath(_runtimeData, _oneShotController));
            }
            else
            {
                _sequencer.RegisterCoroutine(() => enemy.DestroySelf());
            }
        }

        /// <summary>
        /// Boss parts (puppets) move with zero delay and also queue bumper hits. All other
        /// movements are staggered by a delay that grows towards 3 seconds. Except yields distinct
        /// elements, so equal entries among the rest collapse to one.
        /// </summary>
        public void MoveEnemiesInOrder(List<MovementSequence> movements)
        {
            var puppets = movements
                .Where(movement => _spawnedEnemies[movement.EnemyIndex].TileId 
                                   is TileId.BeholderFlapBall or TileId.BeholderTeleD 
                                   or TileId.BeholderTeleU 
                                   or TileId.BeholderEye or TileId.Beholder 
                                   or TileId.DragonLink).ToList();

            for (int i = 0; i < puppets.Count; i++)
            {
                var movement = puppets[i];
                // Declared inside the loop so each closure captures its own value; a for-loop's i
                // is shared across iterations.
                float delay = 0;
                var enemy = _spawnedEnemies[puppets[i].EnemyIndex];
                _sequencer.RegisterCoroutine(() => enemy.AnimateSequence(_runtimeData, movement, delay));
                
                _sequencer.RegisterCoroutine(() => BumperHit(enemy, movement, delay));
            }

            movements = movements.Except(puppets).ToList();
            
            for (int i = 0; i < movements.Count; i++)
            {
                var movement = movements[i];
                // The delays are 3·(1 − 0.75^(i+1.1)): about 0.81 for i=0 and 1.36 for i=1. Each
                // gap is 0.75 of the previous one, so the delay never reaches 3.
                float delay = 3.000f - 3.000f * Mathf.Pow(0.75f, i + 1.1f);
                var enemy = _spawnedEnemies[movements[i].EnemyIndex];
                _sequencer.RegisterCoroutine(() => enemy.AnimateSequence(_runtimeData, movement, delay));
            }
        }
        
        /// <summary>
        /// Sends the fall to the coroutine for the visual's type. The final log runs even when no
        /// type matched.
        /// </summary>
        public void DropToGround(int index, bool destroyCart, bool faceLeftIfPossible)
        {
            BaseEnemyVisual enemy = _spawnedEnemies[index];
            if (enemy is RocVisual roc)
            {
                _sequencer.RegisterCoroutine(() => RocDropRock(roc, destroyCart));
            }
            else if (enemy is BalloonerVisual ballooner)
            {
                _sequencer.RegisterCoroutine(() => BalloonerFall(ballooner, destroyCart));
            }
            else if (enemy is GargoyleVisual gargoyle)
            {
                _sequencer.RegisterCoroutine(() => GargoyleFall(gargoyle, destroyCart, faceLeftIfPossible));
            }
            else if (enemy is CrabVisual crab)
            {
                _sequencer.RegisterCoroutine(() => CrabDropRock(crab, destroyCart));
            }
            else if (enemy is DragonVisual dragon)
            {
                _sequencer.RegisterCoroutine(() => DragonDropRock(dragon, destroyCart));
            }
            else if (enemy is BeholderTearVisual tear)
            {
                _sequencer.RegisterCoroutine(() => BeholderTearFall(tear, destroyCart));
            }
            else
            {
                Debug.LogError($"Missing drop to ground visual for enemy #{index} ({enemy.InfoData.NameLoc})");
            }

            string destroyString = destroyCart ? " and destroys cart" : "";
            Debug.Log($"Enemy #{index} drops rock{destroyString}.");
        }

        /// <summary>
        /// The landing height is the cauldron when the cart is destroyed and the ground otherwise.
        /// The drop cloud starts without waiting. After the rock falls, either the game ends or a
        /// small dust puff plays 0.8 above the landing point.
        /// </summary>
        private IEnumerator<float> RocDropRock(RocVisual roc, bool destroyCart)
        {
            float endY = destroyCart ? _playerMovement.CauldronHeight : _playerMovement.GroundHeight;
            Vector3 endPos = roc.DropFromLocation;
            endPos.y = endY;
            
            Timing.RunCoroutine(_oneShotController.PlayOneShot(AnimateOneShotController.AnimationType.DropCloud,
                roc.DropFromLocation + Vector3.down * 0.8f));
            
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(roc.RocDropRock(_runtimeData, endY)));

            if (destroyCart)
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(_playerMovement.EndGame(_runtimeData, false)));
            }
            else
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(_oneShotController.PlayOneShot(
                    AnimateOneShotController.AnimationType.DustSmall, endPos + Vector3.up * 0.8f)));
                      
            }
        }

        /// <summary>
        /// Same sequence as RocDropRock, driven by the crab's own drop animation.
        /// </summary>
        private IEnumerator<float> CrabDropRock(CrabVisual crab, bool destroyCart)
        {
            float endY = destroyCart ? _playerMovement.CauldronHeight : _playerMovement.GroundHeight;
            Vector3 endPos = crab.DropFromLocation;
            endPos.y = endY;
            
            Timing.RunCoroutine(_oneShotController.PlayOneShot(AnimateOneShotController.AnimationType.DropCloud,
                crab.DropFromLocation + Vector3.down * 0.8f));
            
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(crab.CrabDropRock(_runtimeData, endY)));

            if (destroyCart)
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(_playerMovement.EndGame(_runtimeData, false)));
            }
            else
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(_oneShotController.PlayOneShot(
                    AnimateOneShotController.AnimationType.DustSmall, endPos + Vector3.up * 0.8f)));
                      
            }
        }
        
        /// <summary>
        /// The rock animation is started but not awaited, so EndGame begins alongside it, and no
        /// dust plays on a miss.
        /// </summary>
        private IEnumerator<float> DragonDropRock(DragonVisual dragon, bool destroyCart)
        {
            float endY = destroyCart ? _playerMovement.CauldronHeight : _playerMovement.GroundHeight;
            Vector3 endPos = dragon.DropFromLocation;
            endPos.y = endY;
            
            Timing.RunCoroutine(_oneShotController.PlayOneShot(AnimateOneShotController.AnimationType.DropCloud,
                dragon.DropFromLocation + Vector3.down * 0.8f));
            
            // Rather fire and forget
            Timing.RunCoroutine(dragon.DragonDropRock(_runtimeData, endY));

            if (destroyCart)
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(_playerMovement.EndGame(_runtimeData, false)));
            }
        }
        
        /// <summary>
        /// The tear gets destroyCart itself, and only the game end is handled here.
        /// </summary>
        private IEnumerator<float> BeholderTearFall(BeholderTearVisual tear, bool destroyCart)
        {
            float endY = destroyCart ? _playerMovement.CauldronHeight : _playerMovement.GroundHeight;
            Vector3 endPos = tear.transform.position;
            endPos.y = endY;

            yield return Timing.WaitUntilDone(Timing.RunCoroutine(tear.BeholderTearFall(_runtimeData, endY, destroyCart)));

            if (destroyCart)
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(_playerMovement.EndGame(_runtimeData, false)));
            }
        }

        /// <summary>
        /// Waits delay plus ExtraDelay in game time, scaled by TimeScale, so TimeScale 2 halves the
        /// real wait. It yields float.NegativeInfinity, which MEC treats as one frame. Exits early
        /// on a null or empty list.
        /// </summary>
        private IEnumerator<float> BumperHit(BaseEnemyVisual visual, MovementSequence movement, float delay)
        {
            if (movement.HitBumpers == null)
                yield break;

            if (movement.HitBumpers.Count <= 0)
                yield break;

            float t = 0;
            while (t < delay + movement.ExtraDelay)
            {
                yield return float.NegativeInfinity;
                t += Time.deltaTime * _runtimeData.TimeScale;
            }
            
            // Plays once at a random rotation, even if every bumper id is negative.
            Timing.RunCoroutine(_oneShotController.PlayOneShot(AnimateOneShotController.AnimationType.BumperHit,
                visual.transform.position, UnityEngine.Random.Range(0f, 360f)));

            foreach (var bumper in movement.HitBumpers)
            {
                // Negative ids are skipped.
                if (bumper < 0)
                    continue;
                
                _bumperController.BumpBumperInstant(bumper);
            }
        }
        
        /// <summary>
        /// Runs as a caller-driven coroutine, not through the sequencer. After the wind-up, all
        /// moves start in parallel without being awaited. After 0.125 s the ghost hits apply, and
        /// another 0.125 s wait follows. Two ghost hits lower aim by 2 × AimLostPerGhost.
        /// </summary>
        public IEnumerator<float> MagnetEnemies(List<(int index, (int x, int y) pos, bool faceLeft, bool ghostHit)> movedEnemies)
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(
                AnimationConstants.WaitForSeconds(_runtimeData, AnimationConstants.MagnetWindUpTime)));

            foreach (var (index, (x, y), faceLeft, _) in movedEnemies)
            {
                Timing.RunCoroutine(_spawnedEnemies[index].MoveTo(_runtimeData, new Vector3(x, y, 0),
                    faceLeft, AnimationConstants.TileMovement));
            }
            
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(
                AnimationConstants.WaitForSeconds(_runtimeData, 0.125f)));
            
            for (int i = 0; i < movedEnemies.Count; i++)
            {
                if (movedEnemies[i].ghostHit)
                {
                    OnGhostHit(movedEnemies[i].index);
                    _playerMovement.AddAimInstant(-Game.AimLostPerGhost);
                }
            }

            yield return Timing.WaitUntilDone(Timing.RunCoroutine(
                AnimationConstants.WaitForSeconds(_runtimeData, 0.125f)));
        }
        
        /// <summary>
        /// After the fall, either the game ends or a white dust ring plays at the landing point.
        /// </summary>
        private IEnumerator<float> BalloonerFall(BalloonerVisual ballooner, bool destroyCart)
        {
            float endY = destroyCart ? _playerMovement.CauldronHeight : _playerMovement.GroundHeight;
            Vector3 endPos = ballooner.transform.position;
            endPos.y = endY;
            
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(ballooner.FallToGround(_runtimeData, endY)));

            if (destroyCart)
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(_playerMovement.EndGame(_runtimeData, false)));
            }
            else
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(_oneShotController.PlayOneShot(
                    AnimateOneShotController.AnimationType.DustRing_White, endPos)));
                      
            }
        }
        
        /// <summary>
        /// Gargoyles land GargoyleBottomOffset above the target height. On a miss, the falling
        /// visual is followed by a new prop at the landing x, which enters _fallenGargoyles.
        /// </summary>
        private IEnumerator<float> GargoyleFall(GargoyleVisual gargoyle, bool destroyCart, bool faceLeftAtEnd)
        {
            float endY = destroyCart ? _playerMovement.CauldronHeight : _playerMovement.GroundHeight;
            endY += GargoyleVisual.GargoyleBottomOffset;
            
            Vector3 endPos = gargoyle.transform.position;
            endPos.y = endY;
            
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(gargoyle.FallToGround(_runtimeData, endY, !destroyCart, faceLeftAtEnd)));

            if (destroyCart)
            {
                // The achievement unlocks only when a gargoyle destroys the cart.
                SteamManager.TryUnlockAchievement(SteamManager.Achievement.Gargoyle);
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(_playerMovement.EndGame(_runtimeData, false)));
            }
            else
            {
                SpawnGargoyle(faceLeftAtEnd, endPos.x);
                
                Timing.RunCoroutine(_oneShotController.PlayOneShot(AnimateOneShotController.AnimationType.DustLarge, 
                    endPos + Vector3.down * 0.5f));
            }
        }

        /// <summary>
        /// The prop's y comes from the player's transform plus the bottom offset, not from the
        /// fall's end height. Appending keeps the list order equal to spawn order.
        /// </summary>
        private void SpawnGargoyle(bool lookingLeft, float gargoyleXPos)
        {
            var newGargoyle = Instantiate(lookingLeft ? _gargoyleWithRightWing : _gargoyleWithLeftWing, transform);

            newGargoyle.transform.position = new Vector3(gargoyleXPos, 
                _playerMovement.transform.position.y + GargoyleVisual.GargoyleBottomOffset, 0);
            
            _fallenGargoyles.Add(newGargoyle);
        }

        private void SpawnEffectAnimation()
        {
            
        }
    }
}
