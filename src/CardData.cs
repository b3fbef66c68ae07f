/*
 * Editor-created asset that holds an array of card prefabs.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CardData", menuName = "ScriptableObjects/CardData", order = 1)]
public class CardData : ScriptableObject
{
    public GameObject[] CardPrefabs;
}
