/*
 * Plays the end-of-round screen as MEC coroutines. ShowWin sets up earned and unearned stars and
 * pops them in one after another. ShowLoss flips through wheel frames at 12 per second, then plays
 * a dust animation on both sides.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;
using UnityEngine.UI;

namespace Pelrimex.Ui
{
    public class UiWinLossScreen : MonoBehaviour
    {
        [SerializeField] private GameObject _winParent;
        [SerializeField] private GameObject _lossParent;
        [SerializeField] private Image _wheelImage;
        [SerializeField] private Image _dustImageLeft;
        [SerializeField] private Image _dustImageRight;
        [SerializeField] private Sprite[] _wheelAnimation;
        [SerializeField] private Sprite[] _dustAnimation;
        [SerializeField] private Transform[] _stars;


        public IEnumerator<float> ShowWin(int stars)
        {
            for (int i = 0; i < _stars.Length; i++)
            {
                _stars[i].localScale = Vector3.zero;
                // Child 1 shows for each earned star (index below stars) and child 0 for the rest;
                // every star starts at zero scale.
                _stars[i].GetChild(0).gameObject.SetActive(i >= stars);
                _stars[i].GetChild(1).gameObject.SetActive(i < stars);
            }

            _lossParent.SetActive(false);
            _winParent.SetActive(true);

            yield return Timing.WaitForSeconds(.5f);
            for (int i = 0; i < _stars.Length; i++)
            {
                yield return Timing.WaitForSeconds(.3f);
                // After a 0.5 s pause, each star's grow starts 0.3 s apart as its own coroutine,
                // cancelled along with this object, so several can grow at once.
                Timing.RunCoroutine(ShowStar(i).CancelWith(gameObject));
            }
        }

        private IEnumerator<float> ShowStar(int index)
        {
            // Grows from 0 to 1 over about 0.2 s; yielding negative infinity in MEC resumes on the
            // next frame, and the last line snaps the scale to exactly 1.
            for (float t = 0f; t < 1; t += Time.deltaTime * 5f)
            {
                _stars[index].localScale = Vector3.one * t;
                yield return float.NegativeInfinity;
            }

            _stars[index].localScale = Vector3.one;
        }


        public IEnumerator<float> ShowLoss()
        {
            _dustImageLeft.enabled = false;
            _dustImageRight.enabled = false;

            _wheelImage.sprite = _wheelAnimation[0];
            _lossParent.SetActive(true);
            _winParent.SetActive(false);

            const float frameTime = 1f / 12;
            // Frame 0 shows at once, so 8 frames take 7 waits, about 0.58 s.
            for (int i = 1; i < _wheelAnimation.Length; i++)
            {
                yield return Timing.WaitForSeconds(frameTime);
                _wheelImage.sprite = _wheelAnimation[i];
            }

            _dustImageLeft.enabled = true;
            _dustImageRight.enabled = true;
            // Dust frames are assigned from index 1, and afterwards both images are cleared and
            // hidden.
            for (int i = 1; i < _dustAnimation.Length; i++)
            {
                _dustImageLeft.sprite = _dustAnimation[i];
                _dustImageRight.sprite = _dustAnimation[i];
                yield return Timing.WaitForSeconds(frameTime);
            }

            _dustImageLeft.sprite = null;
            _dustImageRight.sprite = null;
            _dustImageLeft.enabled = false;
            _dustImageRight.enabled = false;
        }
    }
}
