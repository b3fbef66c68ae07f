/*
 * Asset holding the ordered list of WorldData entries, creatable from the ScriptableObjects asset
 * menu.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pelrimex.Data
{
    [CreateAssetMenu(fileName = "WorldList", menuName = "ScriptableObjects/WorldList", order = 1)]
    public class WorldList : ScriptableObject
    {
        public List<WorldData> Worlds = new List<WorldData>();
    }
}
