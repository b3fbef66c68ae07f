/*
 * Plain data records: an enemy's planned movement along a row, and an explosion's shape and cell.
 */
using System.Collections.Generic;

namespace Pelrimex.Engine;

public struct MovementSequence
{
    public int EnemyIndex;

    public bool FacingLeftAtEnd;
    public bool FacingUpAtEnd;

    /// <summary>
    /// X positions in order, all on row Y.
    /// </summary>
    public List<int> XSequence;
    public int Y;
    public float SpeedMultiplier; // 1f is base speed
    public float ExtraDelay; // Extra seconds between steps
    public List<int> HitBumpers;
}

public struct Explosion
{
    public ExplosionType ExplosionType;
    public int X;
    public int Y;
}
