/*
 * Drives the player rig's visuals: the wagon, cal and bomba animator layers (0, 1 and 2), which
 * are always switched together, an aim marker with its line, and the bomb projectile. The MoveTo
 * and aim coroutines move the marker, send each new aim position through OnAimAnimated, and lower
 * it and raise OnGhostHit when it passes recorded ghosts. Awake must run before SetPos, which
 * restores the line bottom captured there. The bomb shown by StartMoveBomb is moved by MoveBomb or
 * BombPoof and hidden by BombPoof or EndMoveBomb.
 */
using System;
using System.Collections.Generic;
using Pelrimex.Data;
using Pelrimex.Engine;
using Pelrimex.Ui;
using MEC;
using UnityEngine;

namespace Pelrimex.Animations
{
    public class PlayerMovement : MonoBehaviour
    {
        private const float WalkingSpeed = 2f;
        private const float AimSpeed = 1f;

        /// <summary>
        /// Animator state hashes for one character, built by suffixing its name. For example, the
        /// name "Cal" gives Idle as the hash of "Cal_Idle". Being serializable, the values can be
        /// stored on the component instead of computed at runtime.
        /// </summary>
        [Serializable]
        public struct Hashes
        {
            public int Dying;
            public int Idle;
            public int Victory;
            public int Walk;
            public int WalkLeft;
            public int Bomb;

            public Hashes(string name)
            {
                Dying = Animator.StringToHash(name + "_Dying");
                Idle = Animator.StringToHash(name + "_Idle");
                Victory = Animator.StringToHash(name + "_Victory");
                Walk = Animator.StringToHash(name + "_Walk");
                WalkLeft = Animator.StringToHash(name + "_Walk_Left");
                Bomb = Animator.StringToHash(name + "_Bomb");
            }
        }

        [SerializeField] private Hashes _cal;
        [SerializeField] private Hashes _bomba;
        [SerializeField] private Hashes _wagon;
        [SerializeField] private int _potionPlusHash;
        [SerializeField] private int _potionMinusHash;
        [SerializeField] private Animator _animator;
        [SerializeField] private SpriteRenderer _calSprite;
        [SerializeField] private GameObject _aimParent;
        [SerializeField] private Transform _aim;
        [SerializeField] private LineRenderer _aimLine;
        [SerializeField] private LineRenderer _redOverlay;
        [SerializeField] private LineRenderer _greenOverlay;
        [SerializeField] private SpriteRenderer _greenRect;
        [SerializeField] private Transform _verticalBottom;
        [SerializeField] private Transform _verticalTop;
        [SerializeField] private BombVisual _bombVisual;
        [SerializeField] private MagBombVisual _magBomb;
        [SerializeField] private AnimateOneShotController _oneShotController;
        [SerializeField] private SpriteRenderer _heldBomb;
        [SerializeField] private Sprite[] _heldBombSprites;
        [SerializeField] private Transform _cauldronHeight;
        [SerializeField] private Transform _splashPosition;
        [SerializeField] private BumperAnimationController _bumperController;

        /// <summary>
        /// Bottom end of the aim line as placed in the scene. AimToSlow moves this end, and SetPos
        /// puts it back.
        /// </summary>
        private Vector3 _aimLineBottomDefault;

        public Vector2 Aim => _aim.position;
        public float CauldronHeight => _cauldronHeight.position.y;
        /// <summary>
        /// The rig's own y is treated as ground level.
        /// </summary>
        public float GroundHeight => this.transform.position.y;
        /// <summary>
        /// Receives the aim's world x and y after each change, including every interpolation step
        /// of the aim coroutines.
        /// </summary>
        public event Action<float, float> OnAimAnimated;
        public event System.Action OnHideAim;
        /// <summary>
        /// Receives the id of each ghost the aim passes, once per ghost.
        /// </summary>
        public event Action<int> OnGhostHit;


        private void Awake()
        {
            _aimLineBottomDefault = _aimLine.GetPosition(1);
        }

        /// <summary>
        /// Puts all three layers into their idle states with normal animator speed and an unflipped
        /// sprite, and shows the aim again.
        /// </summary>
        public void SetIdle()
        {
            _animator.speed = 1;

            _calSprite.flipX = false;

            _animator.Play(_wagon.Idle, 0);
            _animator.Play(_cal.Idle, 1);
            _animator.Play(_bomba.Idle, 2);
            _aimParent.SetActive(true);
        }

        public void ClearEffects()
        {
            _bombVisual.gameObject.SetActive(false);
        }


        public void DyingExplosion()
        {
            AudioManager.Play(SoundType.PlayerDying);
        }


        public void BombaGetBomb()
        {
            AudioManager.Play(SoundType.BiriBiriBell);
        }

        /// <summary>
        /// Walking left flips the cal sprite and picks the left-walk state on every layer, so the
        /// two always change together.
        /// </summary>
        private void SetWalking(bool left)
        {
            _calSprite.flipX = left;

            if (left)
            {
                _animator.Play(_wagon.WalkLeft, 0);
                _animator.Play(_cal.WalkLeft, 1);
                _animator.Play(_bomba.WalkLeft, 2);
            }
            else
            {
                _animator.Play(_wagon.Walk, 0);
                _animator.Play(_cal.Walk, 1);
                _animator.Play(_bomba.Walk, 2);
            }
        }


        private void SetVictory()
        {
            _animator.speed = 1;

            _calSprite.flipX = false;

            _animator.Play(_wagon.Victory, 0);
            _animator.Play(_cal.Victory, 1);
            _animator.Play(_bomba.Victory, 2);
        }


        private void SetDying()
        {
            AudioManager.Play(SoundType.BiriBiri);

            _calSprite.flipX = false;

            _animator.Play(_wagon.Dying, 0);
            _animator.Play(_cal.Dying, 1);
            _animator.Play(_bomba.Dying, 2);
        }


        /// <summary>
        /// Walks the rig horizontally to column toX while the aim rides along. ghostsHit maps a
        /// column to the ids of ghosts in it. The duration passed to IterateT is the distance
        /// walked, clamped to at least 1: going from x 3 to 5 gives 2, and from 3 to 3.4 gives 1.
        /// The walking sound stops and idle resumes when the walk ends.
        /// </summary>
        public IEnumerator<float> MoveTo(RuntimeData data, int toX, float y, Dictionary<int, List<int>> ghostsHit)
        {
            var dur = Mathf.Abs(toX - transform.position.x);
            if (dur < 1)
            {
                dur = 1;
            }

            var fromPos = transform.position;
            var toPos = new Vector3(toX, fromPos.y, fromPos.z);


            OnAimAnimated?.Invoke(_aim.position.x, _aim.position.y);

            AudioManager.Play(SoundType.Walking);

            // Seeded with the starting column, so ghosts in the column the walk starts from are
            // never counted.
            var lastX = Mathf.Round(_aim.position.x);
            // A move to the same x counts as walking right.
            SetWalking(toX < transform.position.x);
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(
                AnimationConstants.IterateT(data, WalkingSpeed, dur,
                    t =>
                    {
                        transform.position = Vector3.Lerp(fromPos, toPos, t);

                        var aimPos = _aim.position;

                        var column = Mathf.RoundToInt(aimPos.x);
                        // The aim is read after the rig moves. Ghosts are counted only on the step
                        // that enters a new column, so a column is not counted twice while the aim
                        // stays in it.
                        if (lastX != column && ghostsHit.TryGetValue(column, out var list))
                        {
                            // Each ghost in the column costs AimLostPerGhost, so two ghosts lower
                            // the aim by twice that amount. The list entries are kept, because a
                            // one-way walk cannot re-enter a column.
                            aimPos.y -= list.Count * Game.AimLostPerGhost;
                            foreach (var item in list)
                            {
                                OnGhostHit?.Invoke(item);
                            }
                        }

                        lastX = column;
                        _aim.position = aimPos;
                        // Index 0 of the aim line is the tip, set from the aim's local position so
                        // it stays on the marker.
                        _aimLine.SetPosition(0, _aim.localPosition);


                        OnAimAnimated?.Invoke(aimPos.x, aimPos.y);
                    }, _animator)));

            AudioManager.Stop(SoundType.Walking);

            SetIdle();

            OnAimAnimated?.Invoke(_aim.position.x, _aim.position.y);
        }

        /// <summary>
        /// Plays the potion state on the cal layer (plus when rising or level, minus when falling),
        /// waits 0.5, and animates the aim from fromY to toY while consuming passed ghosts from
        /// ghostsHit. It then snaps to finalY and waits 1. The caller's list loses every consumed
        /// entry. finalY overrides wherever the animation ended, so the caller's precomputed result
        /// decides the final position.
        /// </summary>
        public IEnumerator<float> AimTo(RuntimeData data, float fromY, float toY, List<(int id, int hitAt)> ghostsHit,
            float finalY)
        {
            AudioManager.Play(SoundType.AimStart);

            var fromPos = new Vector3(_aim.position.x, fromY, 0);
            var toPos = new Vector3(_aim.position.x, toY, 0);
            if (toY >= fromPos.y)
            {
                _animator.Play(_potionPlusHash, 1);
            }
            else
            {
                _animator.Play(_potionMinusHash, 1);
            }

            OnAimAnimated?.Invoke(_aim.position.x, _aim.position.y);

            yield return Timing.WaitUntilDone(Timing.RunCoroutine(AnimationConstants.WaitForSeconds(data, 0.5f, _animator)));


            var aimLostFromGhosts = 0;
            // Starts from the rounded fromY, so ghosts are checked only once the rounded aim
            // height changes.
            var prevY = Game.RoundAim(fromPos.y);
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(
                AnimationConstants.IterateT(data, AimSpeed, 0.5f,
                    t =>
                    {
                        // The aim is the straight interpolation minus the drop from ghosts
                        // consumed so far, so each ghost lowers the rest of the path.
                        _aim.position = Vector3.Lerp(fromPos, toPos, t) + Vector3.down * aimLostFromGhosts;

                        var aimY = Game.RoundAim(_aim.position.y);
                        if (aimY != prevY)
                        {
                            prevY = aimY;
                            // Iterating backwards keeps RemoveAt from skipping entries. Every
                            // ghost whose hitAt is at or below the new rounded height is consumed
                            // at once. Example: entries at 3 and 5 with the aim reaching 3 consume
                            // only the first, and the aim drops by AimLostPerGhost.
                            for (int j = ghostsHit.Count - 1; j >= 0; j--)
                            {
                                var (idx, at) = ghostsHit[j];
                                if (at <= aimY)
                                {
                                    aimLostFromGhosts += Game.AimLostPerGhost;
                                    ghostsHit.RemoveAt(j);

                                    OnGhostHit?.Invoke(idx);
                                }
                            }

                            // Recomputed with the new drop so the loss shows on the same frame.
                            _aim.position = Vector3.Lerp(fromPos, toPos, t) + Vector3.down * aimLostFromGhosts;
                        }

                        _aimLine.SetPosition(0, _aim.localPosition);
                        OnAimAnimated?.Invoke(_aim.position.x, _aim.position.y);
                    }, _animator)));


            toPos.y = finalY;
            _aim.position = toPos;
            OnAimAnimated?.Invoke(_aim.position.x, _aim.position.y);

            yield return Timing.WaitUntilDone(Timing.RunCoroutine(AnimationConstants.WaitForSeconds(data, 1, _animator)));
        }


        /// <summary>
        /// A plain half-unit interpolation of the aim from fromY to toY, with no sound, potion
        /// animation or ghost handling. It ends exactly on toY.
        /// </summary>
        public IEnumerator<float> AimToNoAnim(RuntimeData data, float fromY, float toY)
        {
            var fromPos = new Vector3(_aim.position.x, fromY, 0);
            var toPos = new Vector3(_aim.position.x, toY, 0);
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(AnimationConstants.IterateT(data, AimSpeed, 0.5f,
                t =>
                {
                    _aim.position = Vector3.Lerp(fromPos, toPos, t);
                    _aimLine.SetPosition(0, _aim.localPosition);
                    OnAimAnimated?.Invoke(_aim.position.x, _aim.position.y);
                }, _animator)));
            _aim.position = toPos;
            _aimLine.SetPosition(0, _aim.localPosition);
            OnAimAnimated?.Invoke(_aim.position.x, _aim.position.y);
        }

        /// <summary>
        /// A staged version of AimTo that first shows the change. The bottom marker grows, then an
        /// overlay (green when rising or level, red when falling) and the top marker extend by
        /// delta above the line's bottom. After the potion state and a wait, the aim moves with the
        /// same ghost handling as AimTo. Rising moves the aim while the line bottom climbs, then
        /// fades a green rect over the gained span. Falling jumps the line bottom up, then moves
        /// the aim down while the bottom returns. Every marker is then hidden, and the aim snaps to
        /// finalY.
        /// </summary>
        public IEnumerator<float> AimToSlow(RuntimeData data, float fromY, float toY, List<(int id, int hitAt)> ghostsHit,
            float finalY)
        {
            var fromPos = new Vector3(_aim.position.x, fromY, 0);
            var toPos = new Vector3(_aim.position.x, toY, 0);
            var aimBottom = _aimLine.GetPosition(1);
            var aimTip = _aimLine.GetPosition(0);


            LineRenderer overlay;
            float delta;
            var positive = toY >= fromPos.y;
            int hash;
            if (positive)
            {
                AudioManager.Play(SoundType.AimIncrease);
                overlay = _greenOverlay;
                // delta is always the size of the change, never negative. Its sign lives in
                // positive.
                delta = toY - fromPos.y;
                hash = _potionPlusHash;
            }
            else
            {
                AudioManager.Play(SoundType.AimDecrease);
                overlay = _redOverlay;
                hash = _potionMinusHash;
                delta = fromPos.y - toY;
            }

            // Both overlay ends start on the line bottom, so it begins with zero length.
            overlay.SetPosition(0, aimBottom);
            overlay.SetPosition(1, aimBottom);
            overlay.gameObject.SetActive(true);


            _verticalTop.position = aimBottom;


            _verticalBottom.localPosition = aimBottom;
            _verticalBottom.localScale = Vector3.zero;
            _verticalBottom.gameObject.SetActive(true);

            var prevY = Game.RoundAim(_aim.position.y);
            var aimLostFromGhosts = 0;
            // The bottom marker scales from nothing up to the top marker's current scale.
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(
                AnimationConstants.IterateT(data, AimSpeed, 0.3f,
                    t => { _verticalBottom.localScale = Vector3.Lerp(Vector3.zero, _verticalTop.localScale, t); },
                    _animator)));


            _verticalTop.gameObject.SetActive(true);

            yield return Timing.WaitUntilDone(Timing.RunCoroutine(
                AnimationConstants.IterateT(data, AimSpeed, 0.5f,
                    t =>
                    {
                        // Example: with delta 2, at t 0.5 the overlay end and top marker sit 1
                        // unit above the line bottom.
                        var pos = aimBottom + delta * t * Vector3.up;

                        overlay.SetPosition(1, pos);
                        _verticalTop.localPosition = pos;
                    }, _animator)));

            _animator.Play(hash, 1);

            yield return Timing.WaitUntilDone(Timing.RunCoroutine(AnimationConstants.WaitForSeconds(data, 0.5f, _animator)));

            OnAimAnimated?.Invoke(_aim.position.x, _aim.position.y);
            AudioManager.Play(SoundType.AimStart);

            AudioManager.Play(SoundType.Swipe);

            // For a falling aim this phase lasts only 0.01 and just moves the line bottom, so it
            // jumps up by delta almost at once. The aim itself moves in the last phase.
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(
                AnimationConstants.IterateT(data, AimSpeed, positive ? 0.5f : 0.01f,
                    t =>
                    {
                        if (positive)
                        {
                            _aim.position = Vector3.Lerp(fromPos, toPos, t) + Vector3.down * aimLostFromGhosts;

                            var aimY = Game.RoundAim(_aim.position.y);
                            if (aimY != prevY)
                            {
                                prevY = aimY;
                                for (int j = ghostsHit.Count - 1; j >= 0; j--)
                                {
                                    var (idx, at) = ghostsHit[j];
                                    if (at <= aimY)
                                    {
                                        aimLostFromGhosts += Game.AimLostPerGhost;
                                        ghostsHit.RemoveAt(j);

                                        OnGhostHit?.Invoke(idx);
                                    }
                                }

                                _aim.position = Vector3.Lerp(fromPos, toPos, t) + Vector3.down * aimLostFromGhosts;
                            }

                            _aimLine.SetPosition(0, _aim.localPosition);


                            OnAimAnimated?.Invoke(_aim.position.x, _aim.position.y);
                        }

                        // Raises the line bottom with t. For a rising aim this trails the tip up
                        // by the gained amount.
                        _aimLine.SetPosition(1, aimBottom + delta * t * Vector3.up);
                    }, _animator)));

            overlay.gameObject.SetActive(false);

            if (positive)
            {
                // The rect is 0.4 wide and delta tall, centred halfway up the span. Example: delta
                // 3 gives scale y 3 centred 1.5 above the bottom. The line bottom is then reset
                // because the rect now shows the span.
                _greenRect.transform.localScale = new Vector3(0.4f, delta, 1);
                _greenRect.transform.localPosition = aimBottom + delta * 0.5f * Vector3.up;

                var color = _greenRect.color;
                color.a = 1;
                _greenRect.color = color;
                _greenRect.gameObject.SetActive(true);


                _aimLine.SetPosition(1, aimBottom);
            }


            var vbotSprite = _verticalBottom.GetComponent<SpriteRenderer>();
            var vtopSprite = _verticalTop.GetComponent<SpriteRenderer>();
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(
                AnimationConstants.IterateT(data, AimSpeed, 0.5f,
                    t =>
                    {
                        if (!positive)
                        {
                            _aim.position = Vector3.Lerp(fromPos, toPos, t) + Vector3.down * aimLostFromGhosts;

                            var aimY = Game.RoundAim(_aim.position.y);
                            if (aimY != prevY)
                            {
                                prevY = aimY;
                                for (int j = ghostsHit.Count - 1; j >= 0; j--)
                                {
                                    var (idx, at) = ghostsHit[j];
                                    if (at <= aimY)
                                    {
                                        aimLostFromGhosts += Game.AimLostPerGhost;
                                        ghostsHit.RemoveAt(j);

                                        OnGhostHit?.Invoke(idx);
                                    }
                                }

                                _aim.position = Vector3.Lerp(fromPos, toPos, t) + Vector3.down * aimLostFromGhosts;
                            }

                            _aimLine.SetPosition(0, _aim.localPosition);

                            OnAimAnimated?.Invoke(_aim.position.x, _aim.position.y);
                            // For a falling aim the line bottom slides from delta above back down
                            // to its start as the aim descends.
                            _aimLine.SetPosition(1, aimBottom + delta * (1 - t) * Vector3.up);
                        }
                        else
                        {
                            var color = _greenRect.color;
                            color.a = 1 - t;
                            _greenRect.color = color;
                        }

                        // Both vertical markers fade from opaque to clear over this phase. Their
                        // colours are reset to white after they are hidden, so the next use starts
                        // opaque.
                        var color2 = new Color(1, 1, 1, 1 - t);
                        vtopSprite.color = color2;
                        vbotSprite.color = color2;
                    }, _animator)));
            _greenRect.gameObject.SetActive(false);
            _verticalBottom.gameObject.SetActive(false);
            _verticalTop.gameObject.SetActive(false);
            vtopSprite.color = Color.white;
            vbotSprite.color = Color.white;

            toPos.y = finalY;
            _aim.position = toPos;
            OnAimAnimated?.Invoke(_aim.position.x, _aim.position.y);

            yield return Timing.WaitUntilDone(Timing.RunCoroutine(AnimationConstants.WaitForSeconds(data, 1, _animator)));
        }


        /// <summary>
        /// Hides the aim and tells listeners. Victory switches to the victory states and returns at
        /// once. Defeat waits for the big splash one-shot at the splash point, then plays the dying
        /// states and waits 5 seconds.
        /// </summary>
        public IEnumerator<float> EndGame(RuntimeData data, bool victory)
        {
            _aimParent.SetActive(false);
            OnHideAim?.Invoke();

            if (victory)
            {
                SetVictory();
            }
            else
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(
                    _oneShotController.PlayOneShot(AnimateOneShotController.AnimationType.BigSplash,
                        _splashPosition.position)));
                SetDying();
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(AnimationConstants.WaitForSeconds(data, 5f, _animator)));
            }
        }


        /// <summary>
        /// Places the rig at pos.x, keeping its own y, and the aim at pos. Both end with z 0. It
        /// also resets both line ends and hides every overlay and marker that AimToSlow may have
        /// left on.
        /// </summary>
        public void SetPos(Vector2 pos)
        {
            transform.position = new Vector3(pos.x, transform.position.y);
            _aim.position = new Vector3(pos.x, pos.y);
            _aimLine.SetPosition(0, _aim.localPosition);
            _aimLine.SetPosition(1, _aimLineBottomDefault);
            _greenOverlay.gameObject.SetActive(false);
            _redOverlay.gameObject.SetActive(false);
            _verticalTop.gameObject.SetActive(false);
            _verticalBottom.gameObject.SetActive(false);
            _greenRect.gameObject.SetActive(false);

            OnAimAnimated?.Invoke(_aim.position.x, _aim.position.y);
        }

        public IEnumerator<float> ShootBomb(RuntimeData data, ActionType bombType)
        {
            // The sprite index is the bomb type's value shifted right by 8, minus 1. Example: 512
            // >> 8 = 2 gives index 1. A value below 256 would give index -1.
            _heldBomb.sprite = _heldBombSprites[((int) bombType >> 8) - 1];
            _animator.Play(_bomba.Bomb, 2);
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(AnimationConstants.WaitForSeconds(data, 2f, _animator)));
        }

        public void StartWagonBombAnimation()
        {
            _animator.Play(_wagon.Bomb, 0);
            AudioManager.Play(SoundType.CannonReload);
        }

        /// <summary>
        /// Shows the projectile with its type and the current time scale, upright and 0.5 above the
        /// rig. It finishes at once, as the bomb only moves in MoveBomb or BombPoof.
        /// </summary>
        public IEnumerator<float> StartMoveBomb(RuntimeData data, int x, int y, ActionType bombType)
        {
            _bombVisual.SetBomb(bombType, data.TimeScale);

            _bombVisual.transform.position = transform.position + Vector3.up * 0.5f;
            _bombVisual.transform.rotation = Quaternion.identity;
            _bombVisual.gameObject.SetActive(true);
            yield break;
        }

        public IEnumerator<float> MoveBomb(RuntimeData data, int x, int y, List<int> hitBumpers)
        {
            var fromPos = _bombVisual.transform.position;
            var toPos = new Vector3(x, y, fromPos.z);

            // SignedAngle from up makes the projectile's up axis face the target. Example: a
            // target straight to the right gives -90 degrees.
            var angle = Vector2.SignedAngle(Vector2.up, toPos - fromPos);
            _bombVisual.transform.rotation = Quaternion.Euler(0, 0, angle);

            yield return Timing.WaitUntilDone(Timing.RunCoroutine(
                AnimationConstants.BombTileMovement(data, t => { _bombVisual.transform.position = Vector3.Lerp(fromPos, toPos, t); })));

            // One bumper-hit effect at a random rotation is started without waiting for it.
            // Negative entries play a small sound instead of bumping a bumper.
            if (hitBumpers.Count > 0)
            {
                Timing.RunCoroutine(_oneShotController.PlayOneShot(AnimateOneShotController.AnimationType.BumperHit, _bombVisual.transform.position, UnityEngine.Random.Range(0f, 360f)));
                foreach (var bumper in hitBumpers)
                {
                    if (bumper < 0)
                    {
                        AudioManager.Play(SoundType.SoftSplode_Tiny);
                    }
                    else
                    {
                        _bumperController.BumpBumperInstant(bumper);
                    }
                }
            }
        }

        /// <summary>
        /// Flies the projectile from its current spot to (x, y) at a fixed speed, with the duration
        /// given as the distance. A hitWall of 0 or more bumps that wall. The projectile is then
        /// hidden, a dust ring starts without being awaited, and a wait follows.
        /// </summary>
        public IEnumerator<float> BombPoof(RuntimeData data, float x, float y, int hitWall)
        {
            var fromPos = _bombVisual.transform.position;
            var toPos = new Vector3(x, y, fromPos.z);

            var angle = Vector2.SignedAngle(Vector2.up, toPos - fromPos);
            _bombVisual.transform.rotation = Quaternion.Euler(0, 0, angle);

            var distance = Vector3.Distance(fromPos, toPos);

            yield return Timing.WaitUntilDone(Timing.RunCoroutine(AnimationConstants.IterateT(data, 6.9999995f, distance,
                        t => { _bombVisual.transform.position = Vector3.Lerp(fromPos, toPos, t); })));


            if (hitWall >= 0)
            {
                _bumperController.BumpWallInstant(hitWall);
            }

            _bombVisual.gameObject.SetActive(false);
            Timing.RunCoroutine(_oneShotController.PlayOneShot(AnimateOneShotController.AnimationType.DustRing_White, toPos));

            // The wait shrinks as distance grows. Distance 0.5 gives (1 - 0.5) / 0.25 = 2 seconds,
            // and distance 1 gives none.
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(AnimationConstants.WaitForSeconds(data, (1 - distance) / 0.25f)));
        }

        public void EndMoveBomb()
        {
            _bombVisual.gameObject.SetActive(false);
        }

        /// <summary>
        /// The magnet bomb takes the projectile's position and rotation, stays on for 1.25 seconds
        /// and is then switched off.
        /// </summary>
        public IEnumerator<float> MagnetBomb(RuntimeData data)
        {
            _magBomb.transform.position = _bombVisual.transform.position;
            _magBomb.transform.rotation = _bombVisual.transform.rotation;
            _magBomb.SetState(true);
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(AnimationConstants.WaitForSeconds(data, 1.25f)));
            _magBomb.SetState(false);
        }
        
        
        /// <summary>
        /// Shifts the aim by amount (a negative amount lowers it) and moves the line tip with it,
        /// without raising OnAimAnimated.
        /// </summary>
        public void AddAimInstant(float amount)
        {
            _aim.position += Vector3.up * amount;
            _aimLine.SetPosition(0, _aim.localPosition);
        }
    }
}
