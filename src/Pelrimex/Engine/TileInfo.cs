/*
 * Serializable per-tile data: an id, x and y step arrays, and a death velocity.
 */
namespace Pelrimex.Engine
{
    using System;
    [Serializable]
    public class TileInfo
    {
        public TileId Id;
        public int PremoveVx;
        public int[] MoveVx;
        public int[] MoveVy;
        public int DeathVx;
        public int DeathVy;

        public TileInfo()
        {
            // Only MoveVy gets an empty default; MoveVx stays null until it is assigned.
            this.MoveVy = new int[0];
        }
    }
}
