/*
 * Two per-world assets. WorldData holds the world number, level count, per-level par values and
 * names, and an Addressables reference. WorldDataA holds background prefabs and the world's
 * LevelData list.
 */
using Pelrimex.Data;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Pelrimex.Data
{
    [CreateAssetMenu(fileName = "WorldData", menuName = "ScriptableObjects/WorldData", order = 1)]
    public class WorldData : ScriptableObject
    {
        // Info
        public int WorldNumber;
        public int LevelCount;

        // Content
        public AssetReference Addressables;

        public int[] Par;
        public string[] LevelNames;
    }

    [CreateAssetMenu(fileName = "LoadableWorldData", menuName = "ScriptableObjects/LoadableWorldData", order = 1)]
    public class WorldDataA : ScriptableObject
    {
        public GameObject[] Backgrounds;
        public List<LevelData> Levels = new List<LevelData>();
    }
}
