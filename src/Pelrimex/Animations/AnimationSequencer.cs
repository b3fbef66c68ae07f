/*
 * Turns the engine's animation events into MEC coroutines and plays them in segments. Initialize
 * subscribes a handler to each AnimationEvents event. Most handlers wrap their work in a factory
 * for RegisterCoroutine, while some events go straight to the enemy, bumper or mine controllers.
 * Steps registered within one segment run side by side. A new-segment event makes StartNewSegment
 * fold them into one handle that later steps wait on, so segments play one after another. LoadGame
 * calls Abort to stop everything before the controllers rebuild visuals for a game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pelrimex.Data;
using Pelrimex.Engine;
using Pelrimex.Ui;
using MEC;
using UnityEngine;

namespace Pelrimex.Animations
{

    public class AnimationSequencer : MonoBehaviour
    {
        /// <summary>
        /// Handles stay in the list after they finish, so this only turns false once
        /// StartNewSegment or Abort empties the list and the previous segment's wait has ended.
        /// </summary>
        public bool Running => _currentCoroutines.Count > 0 || Timing.IsValidAndRunning(_previousCoroutine);

        private CoroutineHandle _previousCoroutine;
        /// <summary>
        /// Handles started in the segment being built. StartNewSegment hands this list to a segment
        /// coroutine and replaces it, so a list being waited on is never appended to afterwards.
        /// </summary>
        private List<CoroutineHandle> _currentCoroutines = new();

        [SerializeField] private EnemyAnimationController _enemyController;
        [SerializeField] private BumperAnimationController _bumperController;
        [SerializeField] private MineAnimationController _mineController;
        [SerializeField] private PlayerMovement _playerMovement;
        [SerializeField] private AnimateOneShotController _oneShotController;
        [SerializeField] private UiLogArea _uiLog;
        [SerializeField] private UiManager _uiManager;

        [SerializeField] private ParticleEmitterController _particleEmitterController;
        /// <summary>
        /// Assigned from outside. PausePoint passes it the pause index and queues the coroutine it
        /// returns, and skips the pause point while it is null.
        /// </summary>
        public Func<int, IEnumerator<float>> MaybePauseGame = null!;

        private RuntimeData _runtimeData = null!;
        private Game _game = null!;


        /// <summary>
        /// OnDestroy removes these same method groups; delegate removal matches by target and
        /// method, so the pairs cancel out.
        /// </summary>
        private void Awake()
        {
            _playerMovement.OnAimAnimated += _uiManager.SetAim;
            _playerMovement.OnHideAim += _uiManager.HideAim;
            _playerMovement.OnGhostHit += _enemyController.OnGhostHit;
        }

        /// <summary>
        /// With no arguments, Timing.KillCoroutines ends every coroutine on the MEC timing
        /// instance, not only those started here. That includes _previousCoroutine, so Running is
        /// false once the list is cleared.
        /// </summary>
        public void Abort()
        {
            if (!Running)
            {
                return;
            }

            Timing.KillCoroutines();
            _currentCoroutines.Clear();
        }

        private void OnDestroy()
        {
            _playerMovement.OnAimAnimated -= _uiManager.SetAim;
            _playerMovement.OnHideAim -= _uiManager.HideAim;
            _playerMovement.OnGhostHit -= _enemyController.OnGhostHit;
        }

        /// <summary>
        /// Run this once per AnimationEvents before events fire, because each call adds every
        /// handler again. Events bound to controller methods skip the sequencer, and those
        /// controllers decide themselves whether to queue through RegisterCoroutine, as
        /// DisableBumper does.
        /// </summary>
        public void Initialize(RuntimeData runtimeData, AnimationEvents anim)
        {
            _runtimeData = runtimeData;
            _enemyController.Initialize(runtimeData);
            _bumperController.Initialize(runtimeData);
            _oneShotController.Initialize(runtimeData);
            _particleEmitterController.Initialize(runtimeData);

            anim.OnNewSegment += StartNewSegment;
            anim.OnSequenceIndex += SequenceIndex;
            anim.OnHideItem += HideItem;
            anim.OnRaiseLoop += RaiseLoop;
            anim.OnMoveTo += MoveTo;
            anim.OnAimTo += AimTo;
            anim.OnFire += Fire;
            anim.OnExplosion += Explode;
            anim.OnWinGame += WinGame;
            anim.OnStartBombTravel += StartBombTravel;
            anim.OnDoBombTravel += DoBombTravel;
            anim.OnEndBombTravel += EndBombTravel;
            anim.OnBombPoof += BombPoof;
            anim.OnMagnetEnemies += DoMagBomb;
            anim.OnMoveEnemy += _enemyController.MoveEnemy;
            anim.OnMovePinhead += _enemyController.MovePinhead;
            anim.OnDestroyEnemy += _enemyController.DestroyEnemy;
            anim.OnSpecialHitAnimation += _enemyController.SpecialHitAnimation;
            anim.OnMoveEnemiesInOrder += _enemyController.MoveEnemiesInOrder;
            anim.OnRemapEnemies += _enemyController.RemapEnemies;
            anim.OnDropToGround += _enemyController.DropToGround;
            anim.OnStartRound += StartRound;
            anim.OnFinalSegment += FinalSegment;
            anim.OnRoundAim += RoundAim;
            anim.OnDisableBumper += _bumperController.DisableBumper;
            anim.OnPausePoint += PausePoint;
            anim.OnLog += Debug.Log;
            anim.OnSignalEnemyMove += SignalEnemyMove;
            anim.OnSignalEnd += SignalEnd;
            anim.OnPlaceMine += _mineController.AnimatePlaceMine;
            anim.OnExplodeMine += _mineController.AnimateExplodeMine;
            anim.OnSignalGargoylesStartFalling += SignalGargoylesStartFalling;
        }

        /// <summary>
        /// Stops in-flight animation first, then rebuilds enemy, bumper and mine visuals from the
        /// game and puts the aim at the playfield's stored aim position. A reset also idles the
        /// player and clears its effects.
        /// </summary>
        public void LoadGame(Game game, bool reset, Action<BaseEnemyVisual, Enemy> enemyClicked)
        {
            Abort();
            _game = game;
            _enemyController.UpdateEnemies(game, reset, enemyClicked);
            _bumperController.UpdateBumpers(game);
            _mineController.UpdateMines(game);
            _playerMovement.SetPos(new Vector2(game.Playfield.AimX, game.Playfield.AimY));

            if (reset)
            {
                _playerMovement.SetIdle();
                _playerMovement.ClearEffects();
            }
        }

        /// <summary>
        /// While the previous segment runs, the factory is not called yet: a wrapper waits for that
        /// segment and calls it then, so logging or sounds inside it happen in order. Otherwise the
        /// factory runs now, and a null result counts as an instant step that is not tracked. A
        /// wrapped step is always tracked, even if its factory later returns null.
        /// </summary>
        public void RegisterCoroutine(Func<IEnumerator<float>> func)
        {
            if (Timing.IsValidAndRunning(_previousCoroutine))
            {
                _currentCoroutines.Add(Timing.RunCoroutine(WaitThenCall(func)));
                return;
            }

            var coroutine = func();
            if (coroutine != null)
            {
                _currentCoroutines.Add(Timing.RunCoroutine(coroutine));
            }
        }

        /// <summary>
        /// The iterator body reads _previousCoroutine only once it starts running. It then waits
        /// for the step's own coroutine, so the wrapper's handle lasts as long as the real step.
        /// </summary>
        private IEnumerator<float> WaitThenCall(Func<IEnumerator<float>> func)
        {
            yield return Timing.WaitUntilDone(_previousCoroutine);
            var coroutine = func();
            if (coroutine != null)
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(coroutine));
            }
        }

        /// <summary>
        /// An empty segment is skipped, so _previousCoroutine keeps the last real segment. Example:
        /// steps A and B are registered and then this runs; the new handle ends only after A and B,
        /// and a step C registered next waits on it.
        /// </summary>
        private void StartNewSegment()
        {
            if (!_currentCoroutines.Any())
            {
                return;
            }

            _previousCoroutine = Timing.RunCoroutine(StartNewSegmentCoroutine(_currentCoroutines));
            _currentCoroutines = new();
        }

        /// <summary>
        /// Waiting on the handles one by one still ends with the slowest of them, because all were
        /// started before this runs; finished handles are skipped.
        /// </summary>
        private IEnumerator<float> StartNewSegmentCoroutine(List<CoroutineHandle> coroutines)
        {
            foreach (var coroutine in coroutines)
            {
                if (Timing.IsValidAndRunning(coroutine))
                {
                    yield return Timing.WaitUntilDone(coroutine);
                }
            }
        }

        /// <summary>
        /// A null return marks the sound as instant, so when it runs at once it adds no wait to its
        /// segment.
        /// </summary>
        public void ScheduleSound(SoundType soundType)
        {
            RegisterCoroutine(() =>
            {
                AudioManager.Play(soundType);
                return null!;
            });
        }

        private void StartRound()
        {
            RegisterCoroutine(() => { _uiLog.Anim_OnStartGame(); return null!; });
        }

        private void FinalSegment()
        {
            RegisterCoroutine(() =>
            {
                _uiLog.Anim_OnFinalSegment();
                return _uiManager.StartFinalSegment(_runtimeData);
            });
        }

        private void PausePoint(int index)
        {
            if (MaybePauseGame != null)
            {
                RegisterCoroutine(() => MaybePauseGame(index));
            }
        }

        private void SequenceIndex(int index, int slot, int count, ActionType type)
        {
            RegisterCoroutine(() =>
            {
                _uiLog.Anim_OnSequenceIndex(index, slot, count, type);
                return _uiManager.SetActiveIndex(_runtimeData, index, count);
            });
        }

        private void HideItem(int slot)
        {
            RegisterCoroutine(() => _uiManager.HideItem(_runtimeData, slot));
        }

        private void RaiseLoop(int slot)
        {
            RegisterCoroutine(() => _uiManager.RaiseLoop(_runtimeData, slot));
        }

        private void MoveTo(int from, int to, float y, Dictionary<int, List<int>> ghostsHit)
        {
            RegisterCoroutine(() =>
            {
                _uiLog.Anim_OnMoveTo(from, to);
                return _playerMovement.MoveTo(_runtimeData, to, y, ghostsHit);
            });
        }

        /// <summary>
        /// The path is chosen when the step starts, not when the event arrives. A time scale of 1
        /// or less uses AimToSlow; a scale of 2, for example, uses AimTo.
        /// </summary>
        private void AimTo(float from, float percent, float to, List<(int enemyIndex, int y)> ghostsHit, float finalY)
        {
            RegisterCoroutine(() =>
            {
                _uiLog.Anim_OnAimTo(from, percent, to);

                if (_runtimeData.TimeScale <= 1)
                {
                    return _playerMovement.AimToSlow(_runtimeData, from, to, ghostsHit, finalY);
                }
                else
                {
                    return _playerMovement.AimTo(_runtimeData, from, to, ghostsHit, finalY);
                }
            });
        }

        private void RoundAim(float from, int to)
        {
            RegisterCoroutine(() =>
            {
                _uiLog.Anim_OnRoundAim(from, to);
                return _playerMovement.AimToNoAnim(_runtimeData, from, to);
            });
        }

        private void Fire(ActionType actionType)
        {
            RegisterCoroutine(() => _playerMovement.ShootBomb(_runtimeData, actionType));
        }

        /// <summary>
        /// Both steps land in the same segment, so the sound starts together with the end-game
        /// animation.
        /// </summary>
        private void WinGame()
        {
            ScheduleSound(SoundType.WinGame);
            RegisterCoroutine(() => _playerMovement.EndGame(_runtimeData, true));
        }

        private void StartBombTravel(int x, int y, ActionType bombType)
        {
            RegisterCoroutine(() =>
                _playerMovement.StartMoveBomb(_runtimeData, x, y, bombType)
            );
        }

        private void DoBombTravel(int x, int y, List<int> hitBumpers)
        {
            RegisterCoroutine(() =>
                _playerMovement.MoveBomb(_runtimeData, x, y, hitBumpers)
            );
        }

        private void EndBombTravel()
        {
            RegisterCoroutine(() =>
            {
                _playerMovement.EndMoveBomb();
                return null!;
            });
        }

        /// <summary>
        /// Registered in one segment, so the player's magnet animation and the enemy movement play
        /// together.
        /// </summary>
        private void DoMagBomb(List<(int index, (int x, int y) pos, bool facingLeft, bool ghostHit)> movedEnemies)
        {
            RegisterCoroutine(() =>
                _playerMovement.MagnetBomb(_runtimeData)
            );
            RegisterCoroutine(() =>
                _enemyController.MagnetEnemies(movedEnemies)
            );
        }

        private void BombPoof(float x, float y, int hitWall)
        {
            ScheduleSound(SoundType.absorb);
            RegisterCoroutine(() => _playerMovement.BombPoof(_runtimeData, x, y, hitWall));
        }

        /// <summary>
        /// Chooses one-shot animations by explosion shape; a type not listed gets only the sound.
        /// Positions and angles are declared inside each loop body, so every lambda keeps its own
        /// values even when it is called later.
        /// </summary>
        private void Explode(Explosion explosion)
        {
            ScheduleSound(SoundType.Explosion);
            Vector2 pos = new (explosion.X, explosion.Y);
            var explosionAnimation = AnimateOneShotController.AnimationType.Explosion_Bomb;
            switch (explosion.ExplosionType)
            {
                case ExplosionType.Tiny:
                    RegisterCoroutine(() => _oneShotController.PlayOneShot(explosionAnimation, pos));
                    RegisterCoroutine(() => _particleEmitterController.EmitParticles(ParticleEmitterController.ParticleType.Bomb, pos));
                    break;
                case ExplosionType.X:
                    explosionAnimation = AnimateOneShotController.AnimationType.Explosion_Direction;
                    // dir starts at (1,1) and turns 90° clockwise each pass, giving offsets of
                    // length 1.5 (about 1.06 per axis) up-right, down-right, down-left and
                    // up-left, with rotations -45, -135, -225 and -315.
                    Vector2 dir = new Vector2(1, 1);
                    for (var i = 0; i < 4; i++)
                    {
                        Vector2 explosionPos = pos + dir.normalized * 1.5f;
                        float explosionRotation = -45 - i * 90;
                        RegisterCoroutine(() => _oneShotController.PlayOneShot(explosionAnimation, explosionPos, explosionRotation));
                        RegisterCoroutine(() => _particleEmitterController.EmitParticles(ParticleEmitterController.ParticleType.Bomb, explosionPos));
                        dir = new(dir.y, -dir.x);
                    }

                    break;
                case ExplosionType.Plus:
                    explosionAnimation = AnimateOneShotController.AnimationType.Explosion_Direction;
                    // This branch turns the same way from (0,1), giving unit offsets up, right,
                    // down and left with rotations 0, -90, -180 and -270.
                    Vector2 dir4 = new Vector2(0, 1);
                    for (var i = 0; i < 4; i++)
                    {
                        Vector2 explosionPos = pos + dir4;
                        float explosionRotation = -i * 90;
                        RegisterCoroutine(() => _oneShotController.PlayOneShot(explosionAnimation, explosionPos, explosionRotation));
                        RegisterCoroutine(() => _particleEmitterController.EmitParticles(ParticleEmitterController.ParticleType.Bomb, explosionPos));
                        dir4 = new(dir4.y, -dir4.x);
                    }

                    break;
            }
        }

        /// <summary>
        /// These signal steps only log, and the null return keeps them instant within their
        /// segment.
        /// </summary>
        private void SignalEnemyMove(bool hasted)
        {
            RegisterCoroutine(() =>
            {
                _uiLog.Anim_SignalEnemyMove(hasted);
                return null!;
            });
        }
        private void SignalGargoylesStartFalling()
        {
            RegisterCoroutine(() =>
            {
                _uiLog.Anim_SignalGargoylesStartFalling();
                return null!;
            });
        }
        private void SignalEnd()
        {
            RegisterCoroutine(() =>
            {
                _uiLog.Anim_SignalEnd();
                return null!;
            });
        }
    }
}
