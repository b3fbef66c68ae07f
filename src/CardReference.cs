/*
 * Asset holding one card index that converts implicitly to int; converting a null reference
 * throws.
 */
using UnityEngine;
using Pelrimex.Data;
using Pelrimex.Engine;

public class CardReference : ScriptableObject
{
    public int CardIndex;

    public static implicit operator int(CardReference reference) => reference.CardIndex;
}
