/*
 * Runs one level's play loop: on start, restart, level select or next level it gets world data (or
 * a map file named on the command line), builds a Game and hands it to the UI, info panel, step
 * controller and animation sequencer. Each play advances the Game one round through RunOnce and
 * keeps the state that round started from, so Replay can run it again. UI updates are queued on
 * the sequencer, and after playback PostRoundUpdate either sets up another round or ends the game.
 * Won levels are saved and reported with the restart count, round count and time spent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using Pelrimex.Ui;
using Pelrimex.Data;
using Pelrimex.Engine;
using Pelrimex.Animations;

using MEC;
using PelriMex.Steam;

namespace Pelrimex
{
	public class GameManager
		: MonoBehaviour
	{
		[SerializeField]
		private UiManager _uiManager;
		[SerializeField]
		private AnimationSequencer _animationSequencer;

		/// <summary>
		/// _game is the state the next play will run; _previousRound is the state the latest round
		/// started from, which Replay runs again.
		/// </summary>
		Game _game;
		Game _previousRound;
		/// <summary>
		/// Built from the game's Drawer when a level loads and passed unchanged to every RunOnce
		/// and UI load.
		/// </summary>
		Inventory _referenceInventory;

		// loaded from the editor
		[SerializeField]
		StaticData _staticData;
		[SerializeField]
		WorldDataA _loadedWorld;

		[SerializeField]
		InGameInfoManager _inGameInfoManager;
		[SerializeField]
		StepGameManager _stepGameManager;

		[SerializeField]
		UiTestLevelSelect _levelSelect;

		[SerializeField]
		UiEnemyInfoBar _infoBar;

		[SerializeField]
		Transform _bgParent;

		AnimationEvents _animationEvents = new AnimationEvents();
		RuntimeData _runtimeData = new RuntimeData();

		/// <summary>
		/// Both feed the completion analytics: a fresh load zeroes them, while a restart only
		/// increments _restarts and keeps the clock running.
		/// </summary>
		int _restarts = 0;
		float _timeInGame = 0;

		void Awake()
		{
			Setup();
		}
		private void Start()
		{
			// The first load counts as fresh, not as a restart.
			Timing.RunCoroutine(
				RestartCurrentLevel(false).CancelWith(gameObject)
			);
		}

		void Update()
		{
			_timeInGame += Time.deltaTime;
		}

		void PlayGame()
		{
			// While playback is running, the play button toggles step pausing instead of starting
			// another round.
			if (_animationSequencer.Running)
			{
				_stepGameManager.TogglePlayPause();
				return;
			}
			_stepGameManager.Clear();
			ActuallyRunGame();
		}

		public void Replay()
		{
			// Stops current playback and reruns the round from its starting state, which RunOnce
			// recomputes.
			_animationSequencer.Abort();
			_game = _previousRound;
			ActuallyRunGame(true);
		}

		/// <summary>
		/// The sequencer is loaded with the pre-round state and its UI update is queued before
		/// RunOnce replaces _game, so playback starts from where the round began. PostRoundUpdate
		/// is queued after that, so it runs once the round's animations finish.
		/// </summary>
		void ActuallyRunGame(bool reset = false)
		{
			_inGameInfoManager.HideInfo();
			_animationSequencer.LoadGame(_game, reset, _inGameInfoManager.ShowInfo);
			_animationSequencer.RegisterCoroutine(() => _uiManager.SetGameState(_runtimeData, true, _game));

			_previousRound = _game;
			_game = _game.RunOnce(_animationEvents, _referenceInventory);

			_animationSequencer.RegisterCoroutine(PostRoundUpdate);

			_animationEvents.NewSegment();

			// A negative world or level skips saving and analytics. This covers a map loaded from
			// file while the loaded world number is negative.
			if (_game.State == GameState.Won && _game.Level >= 0 && _game.World >= 0)
			{
				// Read before UpdateLevel, so analytics reports whether the level had been
				// completed before this win.
				var alreadyCompleted = GlobalManager.SaveManager.HasCompletedLevel(_game.World, _game.Level);
				GlobalManager.SaveManager.UpdateLevel(_game.World, _game.Level, _game.Stars);

				AnalyticsManager.LevelCompleted.Invoke(
					_game.Level,
					_game.World,
					_game.Stars,
					alreadyCompleted,
					_restarts,
					_game.RoundCounter,
					_timeInGame
				);
			}
		}

		/// <summary>
		/// Waits for the post-round UI update to finish. It then either reloads the new state for
		/// another round or shows the end screen.
		/// </summary>
		IEnumerator<float> PostRoundUpdate()
		{
			yield return Timing.WaitUntilDone(Timing.RunCoroutine(_uiManager.SetGameState(_runtimeData, false, _game)));

			if (_game.State == GameState.Playing)
			{
				_uiManager.LoadGame(_game, _referenceInventory, false, false);
				_animationSequencer.LoadGame(_game, false, _inGameInfoManager.ShowInfo);
				SettingsManager.SetShouldStopIdles(false);
			}
			else
			{
				_uiManager.EndGame(_game.State == GameState.Won);
			}

			_stepGameManager.Clear();
		}

		/// <summary>
		/// Runs from Awake, so the UI and level select handlers are wired before Start's first
		/// load.
		/// </summary>
		void Setup()
		{
			_uiManager.OnPlay += PlayGame;
			_uiManager.OnTimeSliderChanged += _runtimeData.SetTimeScale;
			_uiManager.TimeSliderSetFromScale(SettingsManager.TimeScale);
			SettingsManager.SetShouldStopIdles(false);

			_uiManager.OnNextLevel += () => {
				Timing.RunCoroutine(
					NextLevel().CancelWith(gameObject)
				);
			};
			_uiManager.OnRestartLevel += () => {
				Timing.RunCoroutine(
					RestartCurrentLevel(true).CancelWith(gameObject)
				);
			};

			_animationSequencer.Initialize(_runtimeData, _animationEvents);

			_levelSelect.LoadLevel += (world, level) =>
			{
				// Loads the world and level passed in by the event.
				GlobalManager.AddressableManager.LoadLevel(world, level);
				Timing.RunCoroutine(
					RestartCurrentLevel(false).CancelWith(gameObject)
				);
			};
		}

		IEnumerator<float> RestartCurrentLevel(bool restart)
		{
			if (restart)
			{
				_restarts++;
				SteamManager.OnReset();
			}
			else
			{
				_restarts = 0;
				_timeInGame = 0;
			}

			Debug.Log($"Running 'restart current level'\nRestart: {restart}\nRestarts: {_restarts}");
			WorldDataA worldData = null;
			var set = false;
			// The callback may run at once or later. The set flag lets the coroutine wait frame by
			// frame until the data arrives.
			GlobalManager.AddressableManager.GetWorldDataA((value) =>
			{
				worldData = value;
				set = true;
			});

			// Clears the previous level's backgrounds before a new one is added.
			for (int i = _bgParent.childCount - 1; i >= 0; i--)
			{
				Destroy(_bgParent.GetChild(i).gameObject);
			}

			if (!set)
			{
				Debug.Log("Waiting for addressables to load");
				while (!set)
				{
					yield return float.NegativeInfinity;
				}
			}

			var world = GlobalManager.AddressableManager.LoadedWorldNumber;
			var level  = SaveManager.Current.CurrentLevel;
			LevelData levelData;
			if (worldData != null && world >= 0)
			{
				Debug.Log($"Loading {world}-{level}");
				levelData = worldData.Levels[level];
				// Spreads the backgrounds evenly over the world's levels. For example, level 5 of
				// 10 with 4 backgrounds gives floor(0.5 * 4) = 2.
				var bgIndex = Mathf.FloorToInt((float)level / worldData.Levels.Count * worldData.Backgrounds.Length);
				while (bgIndex >= worldData.Backgrounds.Length)
				{
					bgIndex -= 3;
				}
				Instantiate(worldData.Backgrounds[bgIndex], _bgParent);
			}
			else
			{
				Debug.Log($"Loading level from file");
				levelData = LoadFromFile();
			}

			var game = levelData.CreateGame(_staticData, world);

			LoadGame(game, restart);

			GlobalManager.AddressableManager.Timing.RunCoroutineOnInstance(
				_uiManager.SetLandscapeLevelInfo(game).CancelWith(gameObject)
			);



			// Cards are skipped for world 0, level 0. The shared flag is cleared by a shown card's
			// callback, which resumes the coroutine.
			bool showingCard = false;
			// Read cards
			if (game.Level != 0 || game.World != 0)
			{
				for (int i = 0; i < levelData.CardReferences.Count; i++)
				{
					if (!GlobalManager.SaveManager.ShowCardCheck(levelData.CardReferences[i]))
					{
						showingCard = true;
						_infoBar.ShowCard(levelData.CardReferences[i],
							() => { showingCard = false; }
						);
					}
				}
				while (showingCard)
				{
					yield return float.NegativeInfinity;
				}
			}
			// The banner shows on restarts, and on fresh loads past level 3 or outside world 0.
			if (game.Level > 3 || game.World != 0 || restart)
			{
				GlobalManager.AddressableManager.Timing.RunCoroutineOnInstance(
					_uiManager.ShowBanner(game).CancelWith(gameObject)
				);
			}
		}

		/// <summary>
		/// Does nothing while addressables are loading. In test mode the save is not advanced, so
		/// the same level reloads.
		/// </summary>
		IEnumerator<float> NextLevel()
		{
			if (AddressableManager.Loading)
			{
				yield break;
			}

			if (!SaveManager.Current.InTest)
			{
				GlobalManager.SaveManager.NextLevel();
				var coroutine = GlobalManager.AddressableManager.LoadLevel(SaveManager.Current.CurrentWorld, SaveManager.Current.CurrentLevel);
				while (Timing.IsValidAndRunning(coroutine))
				{
					yield return float.NegativeInfinity;
				}
			}

			yield return Timing.WaitUntilDone(Timing.RunCoroutine(RestartCurrentLevel(false)));
		}

		/// <summary>
		/// Uses the argument after "--map", or Testing/TestMap.tmx under the working directory. The
		/// tilesets must be loaded from that directory before the map.
		/// </summary>
		private LevelData LoadFromFile()
		{
			var args = Environment.GetCommandLineArgs();
			var fileName = "";

			// Starting at 1 lets args[i - 1] be the flag. A trailing "--map" with no value leaves
			// the default map.
			for (int i = 1; i < args.Length; i++)
			{
				if (args[i - 1] == "--map")
				{
					fileName = args[i];
					Debug.Log($"Loading map at '{fileName}'");
					break;
				}
			}

			var basePath = Directory.GetCurrentDirectory();
			var actionTilesetPath = Path.Combine(basePath, "Actions.tsx");
			var enemyTilesetPath = Path.Combine(basePath, "Enemies.tsx");

			var mapPath = string.IsNullOrEmpty(fileName)
				? Path.Combine(basePath, "Testing", "TestMap.tmx")
				: fileName;

			LevelLoader.LoadTilesets(actionTilesetPath, enemyTilesetPath);
			return LevelLoader.LoadLevel(mapPath).Item1;
		}

		public void TimeSliderChanged(float timeScale)
		{
			_runtimeData.SetTimeScale(timeScale);
		}

		/// <summary>
		/// Setting _previousRound as well means a Replay before any play reruns the starting state.
		/// Tutorial mode covers world 0, levels 0 and 1.
		/// </summary>
		void LoadGame(Game game, bool restart)
		{
			_game = game;
			_previousRound = _game;
			_referenceInventory = new Inventory(_game.Drawer);

			_inGameInfoManager.LoadGame(_game);
			_stepGameManager.Initialize(_runtimeData, _game.World == 0 && _game.Level < 2);

			_uiManager.LoadGame(_game, _referenceInventory, true, restart);
			// The sequencer asks the step manager before each step and waits on the returned
			// coroutine.
			_animationSequencer.MaybePauseGame = (index) => _stepGameManager.MaybePause(index);

			_animationSequencer.LoadGame(_game, true, _inGameInfoManager.ShowInfo);
		}
	}
}
