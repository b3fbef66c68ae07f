/*
 * Holds shared timing constants and coroutines that drive animations by scaled time. Each routine
 * reads RuntimeData.TimeScale and subscribes to TimeScaleChanged so that a speed change mid-run
 * takes effect. Any Animator passed in has its speed set to match and is reset to 1 when the
 * routine completes. The movement routines report progress from 0 to 1 through onFrame, finishing
 * with an exact 1.
 */
using System;
using System.Collections.Generic;
using Pelrimex.Data;
using UnityEngine;

namespace Pelrimex.Animations
{
    public static class AnimationConstants
    {
        /// <summary>
        /// Matches the signatures of TileMovement and BombTileMovement, so callers can pick either
        /// routine.
        /// </summary>
        public delegate IEnumerator<float> MovementRoutine(RuntimeData data, Action<float> onFrame, Animator animator = null);

        public const float TileMovementTime = 0.25f;
        /// <summary>
        /// 0.25 / 1.75 gives about 0.143 seconds, so bomb tiles move 1.75 times as fast as normal
        /// tiles.
        /// </summary>
        public const float BombTileMovementTime = TileMovementTime / 1.75f;
        
        public const float MagnetWindUpTime = 1.0f;
        public const float StarfishDeathTime = 1.0f;
        public const float LaserTime = 1.0f;

        public static IEnumerator<float> TileMovement(RuntimeData data, Action<float> onFrame, Animator animator)
        {
            var speed = data.TimeScale;
            if (animator)
            {
                animator.speed = speed;
            }
            
            // The argument is ignored and TimeScale is re-read instead. The same value also
            // updates the Animator so visuals and interpolation stay in step.
            void prepareSpeeds(float timescale)
            {
                speed = data.TimeScale;
                if (animator)
                {
                    animator.speed = speed;
                }
            }

            data.TimeScaleChanged += prepareSpeeds;
            float t = 0.0f;
            while (t <= 1.0f)
            {
                onFrame?.Invoke(t);
                yield return Single.NegativeInfinity;
                // Progress is measured in units of TileMovementTime. At TimeScale 1 and 60 fps,
                // each frame adds about 0.0167 / 0.25 ≈ 0.067, so the loop ends after about 15
                // frames. If TimeScale is 0, t stops advancing.
                t += Time.deltaTime * speed / TileMovementTime;
            }

            // The last in-loop value of t can be below 1, so this call guarantees onFrame ends
            // exactly at 1.
            onFrame?.Invoke(1.0f);
            // Unsubscribing here only happens when the routine runs to completion.
            data.TimeScaleChanged -= prepareSpeeds;

            if (animator)
            {
                animator.speed = 1.0f;
            }
        }

        public static IEnumerator<float> BombTileMovement(RuntimeData data, Action<float> onFrame, Animator animator = null)
        {
            var speed = data.TimeScale;
            if (animator)
            {
                animator.speed = speed;
            }
            
            void prepareSpeeds(float timescale)
            {
                speed = data.TimeScale;
                if (animator)
                {
                    animator.speed = speed;
                }
            }

            data.TimeScaleChanged += prepareSpeeds;
            float t = 0.0f;
            while (t <= 1.0f)
            {
                onFrame?.Invoke(t);
                yield return Single.NegativeInfinity;
                // The same loop as TileMovement, but it reaches 1 after BombTileMovementTime of
                // scaled time.
                t += Time.deltaTime * speed / BombTileMovementTime;
            }

            onFrame?.Invoke(1.0f);
            data.TimeScaleChanged -= prepareSpeeds;

            if (animator)
            {
                animator.speed = 1.0f;
            }
        }

        public static IEnumerator<float> WaitForSeconds(RuntimeData data, float seconds, Animator animator = null)
        {
            var speed = data.TimeScale;
            if (animator)
            {
                animator.speed = speed;
            }
            
            void prepareSpeeds(float timescale)
            {
                speed = data.TimeScale;
                if (animator)
                {
                    animator.speed = speed;
                }
            }

            data.TimeScaleChanged += prepareSpeeds;
            var t = 0.0f;
            // Time counts in scaled seconds. Even with seconds at 0 the loop yields at least once,
            // because t starts at 0, which satisfies the condition.
            while (t <= seconds)
            {
                yield return Single.NegativeInfinity;
                t += Time.deltaTime * speed;
            }

            data.TimeScaleChanged -= prepareSpeeds;

            if (animator)
            {
                animator.speed = 1.0f;
            }
        }

        /// <summary>
        /// timeMultiplier scales progress on top of TimeScale. For example, with a multiplier of 2,
        /// TimeScale 1 and seconds 1, t reaches 1 after about 0.5 real seconds. onFrame receives
        /// the fraction t / seconds.
        /// </summary>
        public static IEnumerator<float> IterateT(RuntimeData data, float timeMultiplier, float seconds, Action<float> onFrame, Animator animator = null)
        {
            var speed = timeMultiplier * data.TimeScale;

            if (animator)
            {
                animator.speed = speed;
            }
            
            void prepareSpeeds(float timescale)
            {
                speed = timeMultiplier * data.TimeScale;

                if (animator)
                {
                    animator.speed = speed;
                }
            }

            data.TimeScaleChanged += prepareSpeeds;
            var t = 0.0f;
            while (t <= seconds)
            {
                onFrame?.Invoke(t / seconds);
                yield return Single.NegativeInfinity;
                t += Time.deltaTime * speed;
            }

            onFrame?.Invoke(1.0f);
            data.TimeScaleChanged -= prepareSpeeds;

            if (animator)
            {
                animator.speed = 1.0f;
            }
        }
    }
}
