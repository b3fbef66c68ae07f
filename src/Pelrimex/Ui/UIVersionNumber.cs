/*
 * Writes "ver" plus the application version into the text label on Awake.
 */
using TMPro;
using UnityEngine;

namespace Pelrimex.Ui
{
    public class UIVersionNumber : MonoBehaviour
    {
        [SerializeField] private TMP_Text _text;

        private void Awake()
        {
            _text.text = "ver" + Application.version;
        }
    }
}
