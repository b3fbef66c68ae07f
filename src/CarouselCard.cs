/*
 * Drives one carousel card. SetIndex wires its arrow buttons and dots once. SetStatus turns
 * purchase, unlock, nudge and demo flags plus level stats into chains, grey tint and one of the
 * buy, unlock, info or demo messages. It caches the paid and demo flags so a later DisableChains
 * call can choose the message shown after the chains go away. Purchase runs an age gate before
 * trying a purchase.
 */
using System;
using Pelrimex;
using Firebase.Analytics;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CarouselCard : MonoBehaviour
{
    /// <summary>
    /// Guards SetIndex so listeners and dots are only added once; a second call logs an error and
    /// does nothing.
    /// </summary>
    private bool _initialized;
    
    [SerializeField] private bool _isQuest;
    [SerializeField] private int[] _worldsInQuest;
    
    [SerializeField] private Button _leftButton;
    [SerializeField] private Button _rightButton;
    [SerializeField] private Button _bgButton;
    [SerializeField] private Button buyButton;

    [SerializeField] private Transform _dotsParent;
    [SerializeField] private GameObject _emptyDotPrefab;
    [SerializeField] private GameObject _filledDotPrefab;

    [SerializeField] private GameObject _chains;
    [SerializeField] private Animator _chainsAnimator;
    /// <summary>
    /// Filled by Reset from the "Unlock" state name and played by UnlockAnimation.
    /// </summary>
    [SerializeField] private int _chainsUnlockHash;
    
    [SerializeField] private GameObject _buyMessage;
    [SerializeField] private GameObject _unlockMessage;
    [SerializeField] private GameObject _infoMessage;
    [SerializeField] private GameObject _demoMessage;

    [SerializeField] private TextMeshProUGUI _statText;
    [SerializeField] private TextMeshProUGUI _questText;
    [SerializeField] private TextMeshProUGUI _statTitle;
    [SerializeField] private Image _mainImage;
    [SerializeField] private Image[] _imagesToGrey;

    private bool _isDemo;
    private bool _hasPaid;

    private void Reset()
    {
        _chainsUnlockHash = Animator.StringToHash("Unlock");
    }

    /// <summary>
    /// For example, index 0 and max 3 hides the left arrow, makes the right arrow call onCycle(1),
    /// and spawns dots in the order filled, empty, empty.
    /// </summary>
    public void SetIndex(int index, int max, Action<int> onCycle)
    {
        if (_initialized)
        {
            Debug.LogError($"Tried to reinitialize CarouselCard #{index}.", this);
            return;
        }

        _initialized = true;

        // left button
        if (index <= 0)
        {
            _leftButton.gameObject.SetActive(false);

        }
        else
        {
            _leftButton.onClick.AddListener(() => onCycle.Invoke(index - 1));
        }

        if (index >= max - 1)
        {
            _rightButton.gameObject.SetActive(false);
        }
        else
        {
            _rightButton.onClick.AddListener(() => onCycle.Invoke(index + 1));
        }

        for (int i = 0; i < max; i++)
        {
            Instantiate(i == index ? _filledDotPrefab : _emptyDotPrefab, _dotsParent);
        }
    }

    public void SetStatus(bool hasInitialized, bool hasPaid, bool hasUnlocked, int maxLevels, int levelsCleared, int starsCollected, bool nudged, bool isDemo)
    {
        // The buy button stays non-interactable until the purchase system reports it has
        // initialized.
        buyButton.interactable = hasInitialized;
        
        // Chains stay visible unless the card is paid, unlocked and nudged all at once.
        _chains.SetActive(!hasPaid || !hasUnlocked || !nudged);
        _bgButton.enabled = hasPaid && hasUnlocked && !isDemo;
        
        // For example, 5 of 12 levels cleared and 20 stars gives "5 / 12" over "20 / 36", with a
        // maximum of three stars per level.
        _statText.text = $"{levelsCleared} / {maxLevels}\n{starsCollected} / {maxLevels * 3}";

        SetImagesToGrey(!hasPaid || !hasUnlocked || isDemo);
        
        // Cached for DisableChains, which can be called separately and uses these flags to pick
        // its message.
        _hasPaid = hasPaid;
        _isDemo = isDemo;
        
        // Branch order sets priority. Unpaid wins over demo, and demo wins over locked, so an
        // unpaid demo card shows the buy message.
        if (!hasPaid)
        {
            _buyMessage.SetActive(true);
            _unlockMessage.SetActive(false);
            _infoMessage.SetActive(false);

            _statTitle.gameObject.SetActive(false);
            _statText.gameObject.SetActive(false);
            
            _questText.gameObject.SetActive(true);
        }
        else if (isDemo)
        {
            _buyMessage.SetActive(false);
            _unlockMessage.SetActive(false);
            _infoMessage.SetActive(false);

            _demoMessage.SetActive(true);
            
            _statTitle.gameObject.SetActive(true);
            _statText.gameObject.SetActive(true);
            
            _questText.gameObject.SetActive(false);
        }
        else if (!hasUnlocked || !nudged)
        {
            _buyMessage.SetActive(false);
            _unlockMessage.SetActive(true);
            _infoMessage.SetActive(false);
            
            _statTitle.gameObject.SetActive(true);
            _statText.gameObject.SetActive(true);
            
            _questText.gameObject.SetActive(false);
        }
        else
        {
            _buyMessage.SetActive(false);
            _unlockMessage.SetActive(false);
            _infoMessage.SetActive(true);
            
            _statTitle.gameObject.SetActive(true);
            _statText.gameObject.SetActive(true);
            
            _questText.gameObject.SetActive(false);
            
            // A fully available card also clears its chains here. Since it is paid and not a demo,
            // DisableChains shows the info message and removes the grey tint.
            DisableChains();
        }
    }

    public void SetImagesToGrey(bool grey)
    {
        for (int i = 0; i < _imagesToGrey.Length; i++)
        {
            // Grey means half-intensity grey; otherwise the images use their normal white tint.
            _imagesToGrey[i].color = grey ? new Color(0.5f, 0.5f, 0.5f) : Color.white;
        }
    }

    public void Purchase()
    {
        // The analytics event is logged right away, before the age-gate coroutine has finished.
        StartCoroutine(PurchaseAfterAgeGate());
        
        FirebaseAnalytics.LogEvent("openPurchase");
    }

    private System.Collections.IEnumerator PurchaseAfterAgeGate()
    {
        // Waits for the age gate to complete. A purchase is attempted only if the player is
        // reported old enough.
        yield return GlobalManager.UnityGameServicesInitializer.AgeGate();

        if (GlobalManager.UnityGameServicesInitializer.OldEnough)
        {
            GlobalManager.PurchaseManager.TryPurchase();
        }
    }

    public Sprite GetWorldSprite()
    {
        return _mainImage.sprite;
    }

    public void UnlockAnimation()
    {
        _chainsAnimator.Play(_chainsUnlockHash);
    }

    /// <summary>
    /// Picks the message by priority: demo, then unpaid, then info. Only the info case removes the
    /// grey tint.
    /// </summary>
    public void DisableChains()
    {
        _chains.SetActive(false);
        _unlockMessage.SetActive(false);

        if (_isDemo)
        {
            _demoMessage.SetActive(true);
        }
        else if (!_hasPaid)
        {
            _buyMessage.SetActive(true);
        }
        else
        {
            _infoMessage.SetActive(true);
            SetImagesToGrey(false);
        }
    }

    public bool IsQuest()
    {
        return _isQuest;
    }

    public int[] GetWorldsInQuest()
    {
        return _worldsInQuest;
    }
}
