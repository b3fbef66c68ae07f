/*
 * Slides this enemy visual straight down to a given height at a speed that follows the runtime
 * time scale, then deactivates it.
 */
using System;
using System.Collections.Generic;
using Pelrimex.Data;
using Pelrimex.Engine;
using MEC;
using UnityEngine;

namespace Pelrimex.Animations
{
    public class BalloonerVisual : BaseEnemyVisual
    {
        
        public IEnumerator<float> FallToGround(RuntimeData runtime, float endHeight)
        {
            // Speed is time scale divided by 0.25, so at scale 1 it falls 4 units per second. The
            // handler keeps speed current while the fall runs and is removed once the target
            // height is reached.
            var speed = runtime.TimeScale / 0.25f;
            Action<float> timeScaleChanged = (timescale) => { speed = timescale / 0.25f; };
            runtime.TimeScaleChanged += timeScaleChanged;
            var pos = transform.position;
            while (pos.y != endHeight)
            {
                transform.position = pos;
                yield return Timing.WaitForOneFrame;
                // MoveTowards never overshoots and lands exactly on endHeight, which is what lets
                // the exact inequality test end the loop.
                pos.y = Mathf.MoveTowards(pos.y, endHeight, speed * Time.deltaTime);
            }

            gameObject.SetActive(false);
            runtime.TimeScaleChanged -= timeScaleChanged;
            yield break;
        }
    }
}
