/*
 * Shows the current enemy's looping sprite and name, and opens enlarged card popups under
 * _enemyInfoParent. ShowCard counts open cards so the shared blocker stays up while any remain.
 * The blocker hides, and that card's onExit runs, only when the last card closes.
 */
using Pelrimex.Data;
using I2.Loc;
using Pelrimex.Ui;
using UnityEngine;
using UnityEngine.UI;
using Pelrimex;

public class UiEnemyInfoBar : MonoBehaviour
{
    [SerializeField] private UiAnimateImage _animation;
    [SerializeField] private Localize _enemyName;
    [SerializeField] private Button _enemyInfoButton;
    [SerializeField] private UiInventoryManager _inventoryManager;

    [SerializeField] private Transform _enemyInfoParent;
    [SerializeField] private GameObject _blocker;
    private int _openCards;
    public void SetEnemy(EnemyInfoData enemy)
    {
        _animation.SetSprites(enemy.AnimatedSprite);

        _enemyName.SetTerm(enemy.NameLoc);
        _blocker?.SetActive(false);
        // Listeners are replaced rather than added, so calling SetEnemy again does not stack click
        // handlers for earlier enemies.
        _enemyInfoButton.onClick.RemoveAllListeners();
        _enemyInfoButton.onClick.AddListener(() =>
        {
            if (GlobalManager.CardData == null)
                return;
            ShowCard(enemy.CardReference, null);
            _inventoryManager.SetEnemyInfo(null);
        });
    }

    public void ShowCard(CardReference card, System.Action onExit = null)
    {
        _openCards++;
        // The card converts to its CardIndex, the index into the prefab list.
        GameObject prefab = GlobalManager.CardData.CardPrefabs[(int)card];
        GameObject instance = Instantiate(prefab, _enemyInfoParent);

        RectTransform enemyInfoRect = (RectTransform)instance.transform;
        enemyInfoRect.anchoredPosition = (Vector2.up) * 50;
        enemyInfoRect.localScale = Vector3.one * 2.5f;
        Debug.Log($"Opened card: {card.name}");
        // Each card prefab needs direct children named ButtonExit and ButtonExitLast, and both
        // close the card the same way.
        instance.transform.Find("ButtonExit").GetComponent<Button>().onClick.AddListener(() =>
        {
            Debug.Log("Closed card!");
            Destroy(instance);
            _openCards--;
            // Only the card that closes last runs its own onExit: open A then B, closing A leaves
            // 1 and runs nothing, and closing B reaches 0 and runs B's callback, never A's.
            if (_openCards <= 0)
            {
                _blocker?.SetActive(false);
                onExit?.Invoke();
            }
        });
        instance.transform.Find("ButtonExitLast").GetComponent<Button>().onClick.AddListener(() =>
        {
            Debug.Log("Closed card!");
            Destroy(instance);
            _openCards--;
            if (_openCards <= 0)
            {
                _blocker?.SetActive(false);
                onExit?.Invoke();
            }
        });
        _blocker.SetActive(true);
    }
}
