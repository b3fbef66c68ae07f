/*
 * Editor-created asset describing an enemy: its animation sprites, a NameLoc string and the card
 * reference linked to it.
 */
using Pelrimex.Engine;
using UnityEngine;

namespace Pelrimex.Data
{
    [CreateAssetMenu(fileName = "EnemyInfoData", menuName = "ScriptableObjects/EnemyInfoData", order = 1)]
    public class EnemyInfoData : ScriptableObject
    {
        public Sprite[] AnimatedSprite;

        public string NameLoc;

        public CardReference CardReference;
    }
}
