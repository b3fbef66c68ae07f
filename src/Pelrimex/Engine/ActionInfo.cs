/*
 * Serializable plain record: an action id and type, a float and an int.
 */
namespace Pelrimex.Engine
{
    using System;
    [Serializable]
    public class ActionInfo
    {
        public int Id;
        public ActionType ActionType;
        public float Potion;
        public int Move;
    }
}
