/*
 * Runs an enemy gallery. SetData fills each button from EnemyInfoData and hides buttons without
 * data. OnEnable marks each entry seen from the save's card check, and the first entry is always
 * revealed. Pressing an entry spawns the enemy's card prefab and hides the back button until that
 * card is closed.
 */
using Pelrimex;
using Pelrimex.Data;
using Pelrimex.Ui;
using UnityEngine;
using UnityEngine.UI;

public class EnemyCodex : MonoBehaviour
{
    [SerializeField] private EnemyCodexButton[] _buttons;
    [SerializeField] private EnemyInfoData[] _enemyInfoData;
    [SerializeField] private Transform _cardParent;
    [SerializeField] private GameObject _backButton;

    private void OnEnable()
    {
        for (var i = 0; i < _buttons.Length; i++)
        {
            if (i < _enemyInfoData.Length)
            {
                // The i < 1 term reveals entry 0 regardless of the save.
                _buttons[i].CheckSeen(GlobalManager.SaveManager.ShowCardCheck(_enemyInfoData[i].CardReference, false) || i < 1);
            }
        }
    }

    public void SetData()
    {
        for (var i = 0; i < _buttons.Length; i++)
        {
            if (i < _enemyInfoData.Length)
            {
                _buttons[i].SetData(_enemyInfoData[i]);
            }
            
            // Buttons beyond the data array are hidden, so only entries with data show.
            _buttons[i].gameObject.SetActive(i < _enemyInfoData.Length);
        }
    }

    public void PressButton(int i)
    {
        // The enemy's card reference, cast to int, indexes the card prefab array.
        var prefab = GlobalManager.CardData.CardPrefabs[(int)_enemyInfoData[i].CardReference];

        var card = Instantiate(prefab, _cardParent);
        card.transform.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

        _backButton.SetActive(false);

        // The prefab must contain children named "ButtonExit" and "ButtonExitLast"; both destroy
        // the card and restore the back button.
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
