/*
 * Loads the level set by the inspector values World and Level when invoked.
 */
using UnityEngine;

public class LoadGame : MonoBehaviour
{
    public int World;
    public int Level;

    public void Load() => Pelrimex.GlobalManager.AddressableManager.LoadLevel(World, Level);
}
