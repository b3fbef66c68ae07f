/*
 * Runs a horizontal carousel of cards. Awake wires each card to CycleToCard. Update eases a
 * fractional _current position toward the integer _target and places every card by its distance
 * from _current. CheckUnlockStatus pushes purchase state and save progress into each card, mapping
 * card i to world _levelOffset + i. An optional _syncedVisuals carousel receives the same cycle
 * calls while this one is active.
 */
using Pelrimex;
using UnityEngine;
using UnityEngine.Assertions;

public class CarouselVisual : MonoBehaviour
{
    [SerializeField] private CarouselVisual _syncedVisuals;
    [SerializeField] private CarouselCard[] _cards;
    [SerializeField] private bool _disableCarousel;
    [SerializeField] private bool _isDemo;

    /// <summary>
    /// World number shown by card 0; card i shows world _levelOffset + i.
    /// </summary>
    private int _levelOffset;

    [SerializeField] private float _distance;
    [SerializeField] private float _smallScale;
    [SerializeField] private float _speed;

    private int _target;
    /// <summary>
    /// Fractional card position; for example, 1.5 is halfway between cards 1 and 2.
    /// </summary>
    private float _current;

    private bool _animating;

    private float _speedMultiplier;

    private bool _doneThisFrame;

    public void SetOffset(int offset)
    {
        _levelOffset = offset;
        CheckUnlockStatus();
    }

    private void Awake()
    {
        for (int i = 0; i < _cards.Length; i++)
        {
            _cards[i].SetIndex(i, _cards.Length, CycleToCard);
        }
    }

    public void OnEnable()
    {
        // Subscribing on enable and unsubscribing on disable means purchase changes only refresh
        // the cards while this carousel is enabled.
        GlobalManager.PurchaseManager.OnPurchaseStatusChanged += CheckUnlockStatus;

        // Snaps straight to the last target, with no animation.
        JumpToCard(_target);
    }

    private void OnDisable()
    {
        GlobalManager.PurchaseManager.OnPurchaseStatusChanged -= CheckUnlockStatus;
    }

    /// <summary>
    /// The card for world 0 always counts as paid, and on WebGL every card counts as paid. Quest
    /// cards add up totals, cleared levels and stars over their worlds. They are always unlocked
    /// and nudged and never a demo.
    /// </summary>
    public void CheckUnlockStatus()
    {
        bool hasPaid = Pelrimex.PurchaseManager.HasPurchased;
        bool initialized = Pelrimex.PurchaseManager.IsInitialized;
        
        for (var i = 0; i < _cards.Length; i++)
        {
            if (_cards[i].IsQuest())
            {
                int maxLevels = 0;
                int levelsCleared = 0;
                int stars = 0;

                foreach (var w in _cards[i].GetWorldsInQuest())
                {
                    var menuWorldData = GlobalManager.GetMenuWorldData(w);

                    maxLevels += menuWorldData.TotalLevels;
                    levelsCleared += menuWorldData.LevelsCleared;
                    stars += menuWorldData.StarsCollected;
                }
                
                _cards[i].SetStatus(
                    hasInitialized: initialized, 
                    hasPaid: i + _levelOffset == 0 || hasPaid || Application.platform == RuntimePlatform.WebGLPlayer,
                    hasUnlocked: true,
                    maxLevels,
                    levelsCleared,
                    stars,
                    nudged: true,
                    isDemo: false);
            }
            else
            {
                var menuWorldData = GlobalManager.GetMenuWorldData(_levelOffset + i);

                // Cards 0, 1 and 4 always count as nudged and never as demo. When _isDemo is set,
                // every other regular card is shown as a demo.
                _cards[i].SetStatus(
                    hasInitialized: initialized,
                    hasPaid: i + _levelOffset == 0 || hasPaid || Application.platform == RuntimePlatform.WebGLPlayer,
                    hasUnlocked: menuWorldData.UnlockedLevelsStars.Count > 0 || i + _levelOffset == 0,
                    menuWorldData.TotalLevels,
                    menuWorldData.LevelsCleared,
                    menuWorldData.StarsCollected,
                    nudged: menuWorldData.Nudged || i == 0 || i == 1 || i == 4,
                    isDemo: _isDemo && (i != 0 && i != 1 &&  i != 4));   
            }
        }
    }

    public void CycleToCard(int i)
    {
        // Out-of-range input is clamped; for example, -2 becomes 0, and 9 becomes 4 with five
        // cards.
        i = Mathf.Clamp(i, 0, _cards.Length - 1);

        _animating = true;
        _target = i;
        _speedMultiplier = 1f;

        // The synced carousel is only forwarded to while this object is active in the hierarchy.
        if (gameObject.activeInHierarchy)
        {
            if (_syncedVisuals != null)
            {
                _syncedVisuals.CycleToCard(i);
            }

            _doneThisFrame = true;
        }
    }

    public void CycleToCardSpeed(int i, float speed)
    {
        // CycleToCard resets the multiplier to 1, so the speed is set after it. The synced
        // carousel receives both calls, and the second one sets its multiplier.
        CycleToCard(i);

        _speedMultiplier = speed;
        if (gameObject.activeInHierarchy)
        {
            if (_syncedVisuals != null)
            {
                _syncedVisuals.CycleToCardSpeed(i, speed);
            }

            _doneThisFrame = true;
        }
    }

    public void JumpToCard(int i)
    {
        i = Mathf.Clamp(i, 0, _cards.Length - 1);

        _animating = true;
        _target = i;
        _current = i;

        // Calls Update directly so cards are laid out at once. Because _current already equals
        // _target, one layout pass ends the animation, unless _disableCarousel makes Update return
        // without any layout.
        Update();
    }

    private void Update()
    {
        if (!_animating || _disableCarousel)
        {
            return;
        }

        // Moves at most _speed times _speedMultiplier card widths per second.
        _current = Mathf.MoveTowards(_current, _target, Time.deltaTime * _speed * _speedMultiplier);
        _animating = _current != _target;

        for (var i = 0; i < _cards.Length; i++)
        {
            var (pos, scale) = GetCardPositionAndScaleAt(i - _current);

            var trans = (RectTransform)_cards[i].transform;

            trans.localScale = Vector3.one * scale;
            trans.anchoredPosition = new Vector2(pos, 0);
        }

        _doneThisFrame = false;
    }

    /// <summary>
    /// Offset is a card's distance from the current position. For example, an offset of -1.5 with
    /// _distance 400 gives pos -600. Mathf.Lerp clamps its t to 1, so the scale settles at
    /// _smallScale.
    /// </summary>
    private (float pos, float scale) GetCardPositionAndScaleAt(float offset)
    {
        float pos = offset * _distance;
        float scale = Mathf.Lerp(1f, _smallScale, Mathf.Abs(offset));

        return (pos, scale);
    }

    /// <summary>
    /// Sets the level offset and returns the sprite of the card
    /// showing the given world, or null if no card shows it.
    /// </summary>
    public Sprite GetMainSprite(int world, int offset)
    {
        Debug.Log($"Carousel sprite level offset: {offset}");
        _levelOffset = offset;

        // For example, world 5 with offset 3 selects card 2.
        var i = world - _levelOffset;

        if (i < 0 || i >= _cards.Length)
        {
            return null;
        }
        
        return _cards[i].GetWorldSprite();
    }

    public bool IsAnimating() => _animating;

    public CarouselCard GetCard(int i) => _cards[i];

    /// <summary>
    /// Changes the target without setting _animating, so the cards only move once another call
    /// starts the animation.
    /// </summary>
    public void SetTarget(int i)
    {
        _target = i;
    }
}
