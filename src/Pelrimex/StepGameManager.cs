/*
 * Lets the player pause round playback at a step and step back. The animation sequencer calls
 * MaybePause with each next step index, and it yields frames while paused. TogglePlayPause and
 * PauseAfterNext arm a pause at the next step. When already paused, PauseBeforeCurrent aims at the
 * previous step, has GameManager replay the round and sets instant time so playback hurries there.
 * The three player controls do nothing in tutorial mode.
 */
using MEC;
using System.Collections.Generic;
using UnityEngine;
using Pelrimex.Data;
using Pelrimex.Ui;

namespace Pelrimex
{
	public class StepGameManager
		: MonoBehaviour
	{
		[SerializeField]
		private UiManager _uiManager;
		[SerializeField]
		private GameManager _gameManager;

		private bool _pauseNextTime = false;
		private int _pauseAtStep;
		private bool _isPaused = false;

		private RuntimeData _runtimeData;

		private int _currentRunStep;
		private int _previousRunStep;
		private bool _inTutorial;

		public void Initialize(RuntimeData runtimeData, bool tutorial)
		{
			_runtimeData = runtimeData;
			_inTutorial = tutorial;
		}

		/// <summary>
		/// When not armed, it only records the index as the target. When armed, steps below the
		/// target pass through, and the first step at or past it turns instant time off and waits.
		/// For example, paused at step 5 after step 4, stepping back sets the target to 4, replays
		/// steps 0 to 3 instantly, then stops at 4.
		/// </summary>
		public IEnumerator<float> MaybePause(int nextIndex)
		{
			_previousRunStep = _currentRunStep;
			_currentRunStep = nextIndex;
			if (!_pauseNextTime)
			{
				_pauseAtStep = nextIndex;
				yield break;
			}
			if (nextIndex < _pauseAtStep)
			{
				yield break;
			}
			_runtimeData.SetInstantTime(false);
			_pauseNextTime = false;
			_pauseAtStep = nextIndex;
			_isPaused = true;
			while(_isPaused)
			{
				yield return float.NegativeInfinity;
			}
		}

		public void TogglePlayPause()
		{
			if (_inTutorial)
			{
				return;
			}
			// Pressing play while paused resumes and disarms the pause. Otherwise each press arms
			// or disarms a pause at the next step.
			if (_isPaused)
			{
				_isPaused = false;
				_pauseNextTime = false;
			}
			else
			{
				_pauseNextTime = !_pauseNextTime;
			}
			_uiManager.ShowPlayButton(_pauseNextTime);
			_uiManager.ShowPauseBanner(_pauseNextTime);
		}

		public void PauseAfterNext()
		{
			if (_inTutorial)
			{
				return;
			}
			_isPaused = false;
			_pauseNextTime = true;
			_uiManager.ShowPlayButton(_pauseNextTime);
		}

		public void Clear()
		{
			_isPaused = false;
			_pauseNextTime = false;
			// With the target at -1000, an armed pause stops at the first step index not below it.
			_pauseAtStep = -1000;

			_currentRunStep = -1000;
			_previousRunStep = -1000;
		}

		public void PauseBeforeCurrent()
		{
			if (_inTutorial)
			{
				return;
			}
			// When not paused, stepping back just arms a pause at the next step.
			if (!_isPaused)
			{
				_pauseNextTime = true;
				_uiManager.ShowPlayButton(_pauseNextTime);
				return;
			}
			Debug.Log($"Currently at {_pauseAtStep} ({_currentRunStep}), moving to {_previousRunStep}");
			_pauseNextTime = true;
			_pauseAtStep = _previousRunStep;
			_gameManager.Replay();
			_runtimeData.SetInstantTime(true);

			_uiManager.ShowPlayButton(_pauseNextTime);
		}
	}
}
