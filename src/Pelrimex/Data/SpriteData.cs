/*
 * Asset that supplies the icon and background sprites for actions. GetSprite takes an action id as
 * groups of nine per category. GetBg chooses a background from the ActionType flags, and for
 * potions also from the Potion sign.
 */
using Pelrimex.Engine;
using UnityEngine;

namespace Pelrimex.Data
{
    [CreateAssetMenu(fileName = "SpriteData", menuName = "ScriptableObjects/SpriteData", order = 1)]
    public class SpriteData : ScriptableObject
    {
        public Sprite[] PositivePotions;
        public Sprite[] NegativePotions;
        public Sprite[] Move;
        public Sprite[] Bomb;
        public Sprite[] Special;
        public Sprite PotionPositiveBackground;
        public Sprite PotionNegativeBackground;
        public Sprite MoveBackground;
        public Sprite BombBackground;
        public Sprite SpecialBackground;

        public Sprite GetSprite(ActionInfo info)
        {
            // Ids run in groups of nine: Id 21 gives group 2 (Bomb) and index 3. Group 2 is Bomb
            // and group 3 is Move, and Id 45 or above returns null.
            int index = info.Id % 9;
            
            return (info.Id / 9) switch
            {
                0 => PositivePotions[index],
                1 => NegativePotions[index],
                2 => Bomb[index],
                3 => Move[index],
                4 => Special[index],
                _ => null,
            };
        }
        public Sprite GetBg(ActionInfo info)
        {
            // Flags are checked in the order Potion, Move, Bomb, Special, and the first one set
            // wins. A potion value of zero counts as positive.
            if ((info.ActionType & ActionType.Potion) != 0)
            {
                if(info.Potion >= 0)
                {
                    return PotionPositiveBackground;
                }
                else
                {
                    return PotionNegativeBackground;
                }
            }
            else if ((info.ActionType & ActionType.Move) != 0)
            {
                return MoveBackground;
            }
            else if ((info.ActionType & ActionType.Bomb) != 0)
            {
                return BombBackground;
            }
            else if ((info.ActionType & ActionType.Special) != 0)
            {
                return SpecialBackground;
            }
            return null;
        }
    }
}
