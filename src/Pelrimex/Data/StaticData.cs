/*
 * Asset holding the parsed action and enemy tile tables, plus two tile entries that
 * LevelLoader.LoadTilesets fills.
 */
using Pelrimex.Data;
using Pelrimex.Engine;
using UnityEngine;

namespace Pelrimex.Data
{
    [CreateAssetMenu(fileName = "Data", menuName = "ScriptableObjects/StaticData", order = 1)]
    public class StaticData : ScriptableObject
    {
        public ActionInfo[] Actions;
        public TileInfo[] Tiles;
        public TileInfo BallonerTop;
        public TileInfo BeholderEye;
    }
}
