/*
 * A base visual for an enemy sprite: it holds the renderer and inspector data, passes mouse clicks
 * on with the engine Enemy it shows, and offers MEC coroutines that move it, play a scripted
 * movement sequence, hide it or play a boss death. AnimateSequence times itself with
 * Time.deltaTime scaled by RuntimeData.TimeScale. MoveTo and BossDeath instead hand timing to
 * helper routines that call back with progress t.
 */
using System;
using System.Collections.Generic;
using Pelrimex.Data;
using Pelrimex.Engine;
using MEC;
using UnityEngine;

namespace Pelrimex.Animations
{
    public class BaseEnemyVisual : MonoBehaviour
    {
        [field: SerializeField] public SpriteRenderer SpriteRenderer { get; private set; } = null!;
        [field: SerializeField] public TileId TileId { get; private set; }
        [field: SerializeField] public EnemyInfoData InfoData { get; private set; } = null!;
        [field: SerializeField] public ParticleEmitterController.ParticleType DeathParticles { get; private set; }
        /// <summary>
        /// Write-only from outside; OnMouseDown invokes it with this visual and the Enemy assigned
        /// to it.
        /// </summary>
        public Action<BaseEnemyVisual, Enemy> OnClick { private get; set; } = null!;
        [NonSerialized] public Enemy Enemy = null!;

        /// <summary>
        /// Unity calls this when the component is added or reset in the editor. The first
        /// BaseEnemyVisual on the object takes the child sprite renderer. Any later one copies the
        /// renderer, info data and tile id from that first one.
        /// </summary>
        protected void Reset()
        {
            var visual = GetComponent<BaseEnemyVisual>();

            if (visual == this)
            {
                this.SpriteRenderer = GetComponentInChildren<SpriteRenderer>();
            }
            else
            {
                this.SpriteRenderer = visual.SpriteRenderer;
                this.InfoData = visual.InfoData;
                this.TileId = visual.TileId;
            }
        }

        /// <summary>
        /// The routine reports progress t, which lerps from the current position while keeping the
        /// start depth. Afterwards the position is snapped to the target and the facing set, so the
        /// end state holds whatever t last reached.
        /// </summary>
        public IEnumerator<float> MoveTo(RuntimeData data, Vector3 endPosition, bool faceLeftAtEnd, AnimationConstants.MovementRoutine routine)
        {
            var startPosition = transform.position;
            endPosition.z = startPosition.z;
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(routine(data, t =>
            {
                transform.position = Vector3.Lerp(startPosition, endPosition, t);
            })));
            transform.position = endPosition;
            if (this.SpriteRenderer != null)
            {
                this.SpriteRenderer.flipX = faceLeftAtEnd;
            }
        }

        /// <summary>
        /// Only deactivates the object, so it can be shown again; overrides may animate first.
        /// </summary>
        public virtual IEnumerator<float> DestroySelf()
        {
            gameObject.SetActive(false);
            yield break;
        }

        /// <summary>
        /// Waits delay plus ExtraDelay in scaled time, then steps through the x values while y
        /// moves linearly to movement.Y over the whole run. The current x, rounded to the nearest
        /// integer, goes in front of XSequence, so n steps have n+1 points.
        /// </summary>
        public virtual IEnumerator<float> AnimateSequence(RuntimeData runtimeData, MovementSequence movement, float delay)
        {
            float timer = 0f;
            while (timer < delay + movement.ExtraDelay)
            {
                yield return float.NegativeInfinity;
                timer += Time.deltaTime * runtimeData.TimeScale;
            }

            var xSequence = movement.XSequence;
            int n = xSequence.Count;
            xSequence.Insert(0, Mathf.FloorToInt(transform.position.x + 0.5f));

            float fromY = transform.position.y;
            float speedMultiplier = movement.SpeedMultiplier == 0 ? 1 : movement.SpeedMultiplier;
            timer = 0f;
            while (timer < 1f)
            {
                // timer spans the whole sequence and each step gets 1/n of it. For example, n = 3
                // and timer 0.5 give index 1 and lerp 0.5, halfway between points 1 and 2. With n
                // = 0 the index equals n at once, and only the snap below runs.
                int index = Mathf.FloorToInt(timer * n);
                if (index == n)
                {
                    break;
                }
                float lerp = timer * n - index;
                var x = Mathf.Lerp(xSequence[index], xSequence[index + 1], lerp);
                var y = Mathf.Lerp(fromY, movement.Y, timer);
                transform.position = new Vector3(x, y);
                // Facing changes only on steps that move horizontally; steps that do not move in x
                // keep the last direction.
                if (xSequence[index + 1] != xSequence[index])
                {
                    if (this.SpriteRenderer != null)
                    {
                        this.SpriteRenderer.flipX = xSequence[index + 1] < xSequence[index];
                    }
                }
                yield return float.NegativeInfinity;
                // The whole sequence lasts TileMovementTime divided by the speed multiplier in
                // scaled time, whatever n is; a multiplier of 0 was turned into 1 above.
                timer += (speedMultiplier * Time.deltaTime * runtimeData.TimeScale) / AnimationConstants.TileMovementTime;
            }

            transform.position = new Vector3(xSequence[^1], movement.Y);
            if (this.SpriteRenderer != null)
            {
                this.SpriteRenderer.flipX = movement.FacingLeftAtEnd;
            }

            FaceUpDown(movement.FacingUpAtEnd);
        }

        /// <summary>
        /// Sets the game's time scale to 0.75 and leaves it there. t is eased out cubically to sink
        /// 2 units (t = 0.5 gives 0.875), while every child sprite fades linearly toward
        /// transparent black.
        /// </summary>
        public IEnumerator<float> BossDeath(RuntimeData runtimeData, AnimateOneShotController animateOneShotController)
        {
            runtimeData.SetTimeScale(0.75f);

            var startPosition = transform.position;
            var endPosition = transform.position + Vector3.down * 2;
            int explosionsAmount = 12;
            int explosionsCurrent = 0;
            var sprites = gameObject.GetComponentsInChildren<SpriteRenderer>();
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(AnimationConstants.IterateT(runtimeData, 0.4f, 2,t =>
            {
                var eased = 1 - Mathf.Pow(1 - t, 3);
                transform.position = Vector3.Lerp(startPosition, endPosition, eased);
                for (int i = 0; i < sprites.Length; i++)
                {
                    sprites[i].color = Color.Lerp(Color.white, new Color(0, 0, 0, 0), t);
                }

                // Starts at most one explosion per callback, whenever eased progress times 12
                // passes the count, until 12 have played. They are not waited on and land up to
                // 0.8 units from the sprite on each axis.
                if (eased * explosionsAmount > explosionsCurrent)
                {
                    explosionsCurrent++;
                    Timing.RunCoroutine(animateOneShotController.PlayOneShot(AnimateOneShotController.AnimationType.Explosion_Bomb, transform.position + new Vector3(UnityEngine.Random.Range(-0.8f, 0.8f), UnityEngine.Random.Range(-0.8f, 0.8f))));
                }
            })));
        }

        public virtual void FaceUpDown(bool up)
        {
        }

        private void OnMouseDown()
        {
            OnClick?.Invoke(this, this.Enemy);
        }
    }
}
