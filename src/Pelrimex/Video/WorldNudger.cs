using System.Collections;
using UnityEngine;

namespace Pelrimex.Video
{
    /// <summary>
    /// Shows a newly unlocked world once: its group's carousel slides to the world's card and the
    /// card's chains play their unlock animation.
    /// </summary>
    public class WorldNudger : MonoBehaviour
    {
        [SerializeField] private float _cycleSpeed = 0.5f;

        /// <summary>
        /// The world is saved as nudged at once, so a repeated call for it does nothing.
        /// </summary>
        public void NudgeWorld(int world, MaybeOpenLevelSelect.WorldObjects group)
        {
            if (SaveManager.Current.Worlds[world].Nudged)
            {
                return;
            }

            SaveManager.Current.Worlds[world].Nudged = true;
            GlobalManager.SaveManager.MaybeSaveGame();
            StartCoroutine(Nudge(group.LevelSelectController.GetCarouselVisual(), world - group.StartIndex));
        }

        private IEnumerator Nudge(CarouselVisual carousel, int card)
        {
            carousel.CycleToCardSpeed(card, _cycleSpeed);
            while (carousel.IsAnimating())
            {
                yield return null;
            }

            carousel.GetCard(card).UnlockAnimation();
        }
    }
}
