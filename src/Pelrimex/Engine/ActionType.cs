/*
 * Action kinds: a category flag in the low bits plus a subtype code from bit 8 up.
 */
using System;

namespace Pelrimex.Engine;

[Flags]
public enum ActionType
{
    None = 0,
    Potion = 1 << 1,   // 2
    Move = 1 << 2,     // 4
    Bomb = 1 << 3,     // 8
    Special = 1 << 4,  // 16
    
    Bomb_Bomb = Bomb | (1 << 8),      // 264
    Bomb_Firework = Bomb | (1 << 9),  // 520
    /// <summary>
    /// 3 &lt;&lt; 8 sets bits 8 and 9, so this value also contains the Bomb_Bomb and Bomb_Firework
    /// bits.
    /// </summary>
    Bomb_Magnet = Bomb | (3 << 8),    // 776
    Bomb_Mine = Bomb | (4 << 8),      // 1032

    Special_Wait = Special | (1 << 8),   // 272
    Special_Loop = Special | (1 << 9),   // 528
    Special_Remote = Special | (3 << 8) // 784
}
