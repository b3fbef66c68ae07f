/*
 * Fixed-size slots, each holding an optional action and a negative mark. The copy constructor
 * builds a new slot array, so the two inventories can be edited apart. Swap exchanges one slot
 * between two inventories, and the search methods find free slots.
 */
using System;
using System.Collections.Generic;

namespace Pelrimex.Engine;

public class Inventory
{
    public readonly int Size;
    public readonly (bool IsNegative, ActionInfo? Action)[] Actions;

    public Inventory(int size)
    {
        Size = size;
        Actions = new (bool IsNegative, ActionInfo? Action)[Size];
    }

    public Inventory(Inventory inventory)
    {
        Size = inventory.Size;
        Actions = new (bool IsNegative, ActionInfo? Action)[inventory.Actions.Length];
        Array.Copy(inventory.Actions, Actions, Actions.Length);
    }

    public static void Swap(Inventory a, Inventory b, int fromIndex, int toIndex)
    {
        var itemA = a.Actions[fromIndex];
        var itemB = b.Actions[toIndex];

        a.Actions[fromIndex] = itemB;
        b.Actions[toIndex] = itemA;
    }

    /// <summary>
    /// Scans from index 0 up and returns -1 when every unlocked slot is filled.
    /// </summary>
    public int FirstEmptySlot(HashSet<int> locked)
    {
        for (int i = 0; i < Size; i++)
        {
            if (locked.Contains(i)) continue;
            if (Actions[i].Action == null) return i;
        }

        return -1;
    }

    /// <summary>
    /// Scans from the last index down and returns the highest empty slot whose slot in the
    /// reference inventory has the same action and mark, or -1.
    /// </summary>
    public int FirstMatchingEmptySlot(Inventory referenceInventory, (bool IsNegative, ActionInfo? Action) toFit)
    {
        for (int i = Size - 1; i >= 0; i--)
        {
            if (Actions[i].Action != null) continue;
            var currItem = referenceInventory.Actions[i];
            if (currItem.IsNegative != toFit.IsNegative || currItem.Action != toFit.Action) continue;
            return i;
        }

        return -1;
    }
}
