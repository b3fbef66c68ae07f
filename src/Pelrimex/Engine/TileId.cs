/*
 * Tile kinds, numbered explicitly from 0 to 23 up to BeholderTear, with BallonerTop set apart at
 * 1001.
 */
namespace Pelrimex.Engine;

public enum TileId
{
    Empty = 0,
    Target = 1,
    Starfish = 2,
    PropellerStarfish = 3,
    Crossfish = 4,
    Wyvern = 5,
    DeepOne = 6,
    Roc = 7,
    Gargoyle = 8,
    Familiar = 9,
    Balloner = 10,
    ShieldMouse = 11,
    Rug = 12,
    Pinhead = 13,
    Frosty = 14,
    Crab1 = 15,
    Crab2 = 16,
    Starstrider = 17,
    DragonDrop = 18,
    Ghost = 19,
    DragonLink = 20,
    Beholder = 21,
    BeholderEye = 22,
    BeholderTear = 23,
    /// <summary>
    /// Coin is 24 and each later entry adds one, up to BeholderTeleU at 33; inserting an entry here
    /// shifts the values of all entries after it.
    /// </summary>
    Coin,
    Heart,
    Key,
    Chest,
    Sign,
    Npc,
    Flag,
    BeholderFlapBall,
    BeholderTeleD,
    BeholderTeleU,

    BallonerTop = 1001
}
