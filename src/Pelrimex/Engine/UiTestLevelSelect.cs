/*
 * When enabled, it reads the saved current world and, if that differs from the world it last built
 * for, rebuilds its child buttons. It creates four world buttons, then one smaller button per
 * level name of that world. A click raises LoadLevel with a world and level index, then
 * deactivates the object four parents up.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;
using Pelrimex.Data;

namespace Pelrimex.Engine
{
	public class UiTestLevelSelect : MonoBehaviour
	{
		[SerializeField] GameObject _buttonPrefab = null;
		public event Action<int, int> LoadLevel;

		/// <summary>
		/// -1 means no world has been built yet.
		/// </summary>
		int _loadedWorld = -1;


		void OnEnable()
		{
			int saveWorld = SaveManager.Current.CurrentWorld;

			//If the 'load' did nothing, don't reload level and world buttons
			if (saveWorld == _loadedWorld)
				return;

			WorldData worldData = GlobalManager.WorldList.Worlds[saveWorld];
			_loadedWorld = saveWorld;

			Initialize(worldData);
		}

		void Initialize(WorldData world)
		{
			//Clear
			for (int i = transform.childCount - 1; i >= 0; i--)
				Destroy(transform.GetChild(i).gameObject);

			//Recreate
			for (int i = 0; i < 4; i++)
			{
				GameObject buttonObj = Instantiate(_buttonPrefab, transform);
				TextMeshProUGUI text = buttonObj.GetComponentInChildren<TextMeshProUGUI>();
				Button button = buttonObj.GetComponentInChildren<Button>();
				// Copy of i, so each click closure keeps its own world number instead of sharing
				// the loop variable.
				int worldNumber = i;

				text.text = string.Format("World {0}", i);
				button.onClick.AddListener(() =>
				{
					LoadLevel?.Invoke(worldNumber, 0);
					transform.parent.parent.parent.parent.gameObject.SetActive(false);
				});
			}

			// The world buttons still exist when the world data is null.
			if (world == null) return;

			for (int i = 0; i < world.LevelNames.Length; i++)
			{
				int index = i;
				GameObject buttonObj = Instantiate(_buttonPrefab, transform);
				TextMeshProUGUI text = buttonObj.GetComponentInChildren<TextMeshProUGUI>();
				text.fontSize /= 2;
				Button button = buttonObj.GetComponentInChildren<Button>();
				string levelName = world.LevelNames[i];
				// An empty name falls back to its index, so an empty third entry shows "2".
				text.text = string.IsNullOrEmpty(levelName) ? i.ToString() : levelName;

				button.onClick.AddListener(() =>
				{
					LoadLevel?.Invoke(world.WorldNumber, index);
					transform.parent.parent.parent.parent.gameObject.SetActive(false);
				});
			}
		}
	}
}
