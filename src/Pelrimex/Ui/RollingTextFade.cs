/*
 * Fades a TextMeshPro text in one character at a time by raising vertex alpha. A coroutine widens
 * a window of characters every 1/_fadeSpeed seconds, adds alpha to each visible character in it
 * each frame, and drops fully opaque characters from its front. After the last character turns
 * opaque, it waits one second and sets Done. DoReset stops the fade, rebuilds the mesh and clears
 * Done.
 */
using UnityEngine;
using System.Collections;
using TMPro;

namespace Pelrimex.Ui
{
	public class RollingTextFade : MonoBehaviour
	{
		[SerializeField, Range(1, 20)] private float _fadeSpeed = 16.0f;
		[SerializeField] private TMP_Text _text;
		[SerializeField] private bool _playOnAwake;

		public bool Done
		{
			get; private set;
		}


		void Start()
		{
			//Convenient hack for default UI stuff
			//Provides more flexibility than never coroutine autostart
			if (_playOnAwake)
				DoFade();
		}

		public void DoFade() => StartCoroutine(AnimateVertexColors());
		public void DoReset()
		{
			StopAllCoroutines();
			_text.ForceMeshUpdate(false, false);
			Done = false;
		}
		public void SetDefault()
		{
			_text.ForceMeshUpdate(false, false);
		}

		IEnumerator AnimateVertexColors()
		{
			_text.ForceMeshUpdate(false, false);
			TMP_TextInfo textInfo = _text.textInfo;

			int currentCharacter = 0;
			int startingCharacterRange = currentCharacter;
			bool isRangeMax = false;
			float characterTime = 0;

			while (!isRangeMax)
			{
				int characterCount = textInfo.characterCount;

				// This is the alpha added per frame, so a character starting at 0 reaches 250
				// after 25 frames and is clamped to 255 on the 26th.
				byte fadeSteps = 10;

				for (int i = startingCharacterRange; i < currentCharacter + 1; i++)
				{
					// An invisible character has nothing to fade: it counts as opaque once it starts
					// the window, so trailing spaces and an empty text still finish.
					byte alpha = 255;
					if (textInfo.characterInfo[i].isVisible)
					{
						int materialIndex = textInfo.characterInfo[i].materialReferenceIndex;

						Color32[] newVertexColors = textInfo.meshInfo[materialIndex].colors32;

						int vertexIndex = textInfo.characterInfo[i].vertexIndex;

						alpha = (byte)Mathf.Clamp(newVertexColors[vertexIndex + 0].a + fadeSteps, 0, 255);

						// The four corners of the character's quad get the same alpha.
						newVertexColors[vertexIndex + 0].a = alpha;
						newVertexColors[vertexIndex + 1].a = alpha;
						newVertexColors[vertexIndex + 2].a = alpha;
						newVertexColors[vertexIndex + 3].a = alpha;
					}
					else if (i != startingCharacterRange)
						continue;

					// Only the front character can reach this test on its own; an opaque character
					// behind the front advances the window only once the earlier ones are done.
					if (alpha == 255)
					{
						startingCharacterRange += 1;

						if (startingCharacterRange >= characterCount)
						{
							_text.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
							yield return new WaitForSeconds(1.0f);
							isRangeMax = true;
							Done = true;
						}
					}
				}

				_text.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);

				characterTime += Time.deltaTime;

				// With a speed of 16, a new character joins once more than 0.0625 seconds have
				// built up.
				if (currentCharacter + 1 < characterCount && characterTime > 1 / _fadeSpeed)
				{
					currentCharacter += 1;
					characterTime = 0;
				}

				// Any value Unity doesn't recognise as a wait instruction makes the coroutine
				// resume on the next frame.
				yield return float.NegativeInfinity;
			}
		}
	}
}
