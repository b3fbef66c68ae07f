using System.Collections;
using UnityEngine;

namespace Pelrimex.Ui
{
    /// <summary>
    /// When enabled, pushes a fixed spotlight override once the dim instance exists; when disabled,
    /// hands the dim back to the other triggers.
    /// </summary>
    public class UITutorialOverrideTrigger : MonoBehaviour
    {
        [SerializeField] private Vector2 _position;
        [SerializeField] private float _value;

        private void OnEnable()
        {
            StartCoroutine(WaitForInstance());
        }

        private void OnDisable()
        {
            StopAllCoroutines();
            if (UITutorialDim.Instance == null) return;
            UITutorialDim.Instance.ResetOverride();
        }

        private IEnumerator WaitForInstance()
        {
            while (UITutorialDim.Instance == null)
            {
                // Waits frame by frame because the dim may not have run Awake yet.
                yield return new WaitForEndOfFrame();
            }

            UITutorialDim.Instance.SetOverride(_position, _value);
        }
    }
}
