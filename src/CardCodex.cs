/*
 * Runs a card gallery. On enable, each button is marked seen if the save's card check passes for
 * its card or its index is below _autoUnlocked. Pressing a button spawns that card's prefab under
 * _cardParent and hides the back button until the spawned card is closed.
 */
using Pelrimex;
using UnityEngine;
using UnityEngine.UI;

public class CardCodex : MonoBehaviour
{
    [SerializeField] private CardCodexButton[] _buttons;
    [SerializeField] private CardReference[] _cardReferences;
    [SerializeField] private Transform _cardParent;
    [SerializeField] private GameObject _backButton;
    [SerializeField] private int _autoUnlocked;

    private void OnEnable()
    {
        for (var i = 0; i < _buttons.Length; i++)
        {
            if (i < _cardReferences.Length)
            {
                // Buttons past the end of _cardReferences are skipped and keep their previous
                // state.
                _buttons[i].CheckSeen(GlobalManager.SaveManager.ShowCardCheck(_cardReferences[i], false) || i < _autoUnlocked);
            }
        }
    }

    public void PressButton(int i)
    {
        // The card reference converts to its CardIndex, which indexes the prefab array directly.
        var prefab = GlobalManager.CardData.CardPrefabs[(int)_cardReferences[i]];

        var card = Instantiate(prefab, _cardParent);
        card.transform.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

        _backButton.SetActive(false);

        // Both exit buttons destroy the spawned card and show the back button again. The prefab
        // must have children with exactly these names, or Find returns null and this line throws.
        card.transform.Find("ButtonExit").GetComponent<Button>().onClick.AddListener(() =>
        {
            Destroy(card);
            _backButton.SetActive(true);
        });
        
        card.transform.Find("ButtonExitLast").GetComponent<Button>().onClick.AddListener(() =>
        {
            Destroy(card);
            _backButton.SetActive(true);
        });
    }
}
