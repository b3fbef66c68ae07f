/*
 * Shows the round number through the "ROUND" localization parameter and the par as "N = " in a
 * text label.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Pelrimex.Ui
{
    public class UiTopBar : MonoBehaviour
    {
        [SerializeField] private LocalizationParamsManager _roundCounter;
        [SerializeField] private TextMeshProUGUI _parText;

        public void SetRound(int round)
        {
            _roundCounter.SetParameterValue("ROUND", $"{round}", true);
        }


        public void SetPar(int par)
        {
            _parText.text = $"{par} = ";
        }
    }
}
