/*
 * Plays a story made of segments, each with a localized text term, a name term and a sprite.
 * SetData hides or blackens every element, loads the first segment and starts FadeInSequence. That
 * coroutine reveals the panel, the video image, the rolling text and the portrait in turn, then
 * offers a next or exit button. NextStep advances the shared _step index in place, and Exit fades
 * the panel out.
 */
using System;
using System.Collections;
using I2.Loc;
using Pelrimex.Ui;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class StoryLevel : MonoBehaviour
{
	[SerializeField] private CanvasGroup _canvasGroup;
	[SerializeField] private UnityEngine.Video.VideoPlayer _videoPlayer;
	[SerializeField] private RawImage _rawImage;
	[SerializeField] private Image _image;
	[SerializeField] private HorizontalLayoutGroup _horizontalLayoutGroup;
	[SerializeField] private Localize _storyText;
	[SerializeField] private Localize _nameText;
	[SerializeField] private RollingTextFade _textFade;
	[SerializeField] private RollingTextFade _nameFade;
	[SerializeField] private Button _nextButton;
	[SerializeField] private Button _exitButton;
	[SerializeField] private CanvasGroup _nextButtonCanvasGroup;
	[SerializeField] private CanvasGroup _exitButtonCanvasGroup;
	
	/// <summary>
	/// This is the story being played; _step indexes into its Segments array.
	/// </summary>
	private StoryLevelData _current;
	private int _step;

	/// <summary>
	/// Segment 0 is read straight away, so data needs at least one segment. Every part starts
	/// hidden so the coroutine can fade each one in.
	/// </summary>
	public void SetData(StoryLevelData data, LevelSelect levelSelect)
	{
		_current = data;
		_step = 0;

		_videoPlayer.clip = data.Clip;
		
		_storyText.SetTerm("StoryText/" + data.Segments[_step].TextTerm);
		_nameText.SetTerm("StoryNames/" + data.Segments[_step].NameTerm);

		_canvasGroup.alpha = 0;

		_rawImage.color = Color.black;
		_rawImage.gameObject.SetActive(false);
		
		_textFade.DoReset();
		_nameFade.DoReset();

		_nextButtonCanvasGroup.alpha = 0;
		_nextButton.interactable = false;
		
		_exitButtonCanvasGroup.alpha = 0;
		_exitButton.interactable = false;
		_exitButton.gameObject.SetActive(false);

		_horizontalLayoutGroup.reverseArrangement = false;

		_image.sprite = data.Segments[_step].Image;
		_image.color = Color.black;
		
		// Unity cannot start a coroutine on an inactive object, so the object is activated first.
		gameObject.SetActive(true);
		
		StartCoroutine(FadeInSequence());
	}

	public void NextStep()
	{
		_textFade.DoReset();
		_nameFade.DoReset();

		_step++;
		
		_storyText.SetTerm("StoryText/" + _current.Segments[_step].TextTerm);
		_nameText.SetTerm("StoryNames/" + _current.Segments[_step].NameTerm);

		_nameFade.DoFade();
		_textFade.DoFade();

		// The layout's child order flips on every step, so consecutive segments alternate sides.
		_horizontalLayoutGroup.reverseArrangement = !_horizontalLayoutGroup.reverseArrangement;

		_image.sprite = _current.Segments[_step].Image;

		// With three segments the last index is 2, so the second NextStep call swaps the next
		// button for the exit button.
		if (_step >= _current.Segments.Length-1)
		{
			_exitButton.gameObject.SetActive(true);
		
			_nextButtonCanvasGroup.alpha = 0;
			_nextButton.interactable = false;
		
			_exitButtonCanvasGroup.alpha = 1;
			_exitButton.interactable = true;
		}
	}

	private IEnumerator FadeInSequence()
	{
		// The fade lasts about one second and can stop just short of 1, so alpha is set to exactly
		// 1 afterwards.
		for (float t = 0f; t <= 1.0f; t += Time.deltaTime)
		{
			_canvasGroup.alpha = t;
			yield return null;
		}

		_canvasGroup.alpha = 1;

		_rawImage.gameObject.SetActive(true);
		
		for (float t = 0f; t <= 1.0f; t += Time.deltaTime)
		{
			_rawImage.color = Color.Lerp(Color.black, Color.white, t);
			yield return null;
		}

		_rawImage.color = Color.white;

		_textFade.DoFade();
		_nameFade.DoFade();
		
		var time = 0f;
		// The portrait fades in over one second while the text rolls out; the next step waits for
		// both.
		while (!_textFade.Done || time < 1.0f)
		{
			if (time < 1.0f)
			{
				time += Time.deltaTime;
			}
			else
			{
				time = 1.0f;
			}
			
			_image.color = Color.Lerp(Color.black, Color.white, time);
				
			yield return null;
		}

		// A story with only one segment goes straight to the exit button.
		if (_step < _current.Segments.Length-1)
		{
			// Doubling deltaTime makes this fade take about half a second.
			for (float t = 0; t <= 1f; t += Time.deltaTime * 2)
			{
				_nextButtonCanvasGroup.alpha = t;
				yield return null;
			}
			
			_nextButtonCanvasGroup.alpha = 1;
			_nextButton.interactable = true;
		}
		else
		{
			_exitButton.gameObject.SetActive(true);
			
			_nextButtonCanvasGroup.alpha = 0;
			_nextButton.interactable = false;
			
			_exitButtonCanvasGroup.alpha = 1;
			_exitButton.interactable = true;
		}
	}

	public void Exit()
	{
		_nextButton.interactable = false;
		_exitButton.interactable = false;

		// Both buttons are disabled before the fade, so no click can advance or restart it.
		StartCoroutine(FadeOutSequence());
	}
	private IEnumerator FadeOutSequence()
	{
		for (float t = 1f; t >= 0; t -= Time.deltaTime)
		{
			_canvasGroup.alpha = t;
			yield return null;
		}

		_canvasGroup.alpha = 0;

		// Deactivating the object stops its coroutines until SetData runs again.
		gameObject.SetActive(false);
	}
}
