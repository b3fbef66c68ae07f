/*
 * Builds the level grid for one world. SetData clears the grid and creates one button per level,
 * with each story button placed before the level it belongs to. Its arguments are cached so the
 * grid can be rebuilt after a story is viewed. Worlds above 3 are hard versions of worlds 1–3:
 * they share their title term and story entries, and show red stats and a hard label. Level clicks
 * load the level. Story clicks open StoryLevel, mark the story as seen, save, and rebuild 1.5 s
 * later.
 */
using Pelrimex;
using Pelrimex.UI.StoryMenu;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelSelect : MonoBehaviour
{
    [SerializeField] private LevelSelectButton _completedPrefab;
    [SerializeField] private LevelSelectButton _unlockedPrefab;
    [SerializeField] private LevelSelectButton _lockedPrefab;
    [SerializeField] private LevelSelectButton _storyPrefab;
    [SerializeField] private LevelSelectButton _storyLockedPrefab;

    [SerializeField] private Transform _grid;
    [SerializeField] private RectTransform _layoutGroupToRebuild;

    [SerializeField] private TextMeshProUGUI _worldStats;
    [SerializeField] private Localize _worldTitle;

    [SerializeField] private Image _mainImage;
    [SerializeField] private ScrollRectEnsureVisible _scrollRectEnsureVisible;

    [SerializeField] private StoryLevelData[] _storyLevels;
    private int _world;
    [SerializeField] private StoryLevel _storyLevel;

    private MenuWorldData _cachedData;
    private Sprite _cachedSprite;

    [SerializeField] private GameObject _hardText;
    
    public void SetData(MenuWorldData data, Sprite sprite)
    {
        _cachedData = data;
        _cachedSprite = sprite;
        
        _world = data.World;
        // A hard world maps back to its base title, so world 5 uses World_2_Title.
        _worldTitle.SetTerm($"LevelSelect/World_{(data.World > 3 ? data.World - 3 : data.World)}_Title");
        // Each level is worth three stars, so 10 levels show a star total of 30.
        _worldStats.text = $"{data.LevelsCleared} / {data.TotalLevels}\n{data.StarsCollected} / {data.TotalLevels * 3}";
        _hardText.SetActive(data.World > 3);
        if (data.World > 3) _worldStats.color = new Color(0.972549f, 0.01960784f, 0.01960784f);
        else _worldStats.color = Color.black;
        
        // Destroy is deferred to the end of the frame, so the old children stay under _grid until
        // then.
        for (int i = _grid.childCount - 1; i >= 0; i--)
        {
            Destroy(_grid.GetChild(i).gameObject);
        }

        int storiesPlaced = 0;
        for (int i = 0; i < data.TotalLevels; i++)
        {
            // A story entry for world w and Level L matches world w or w + 3. It is placed before
            // the button for level index L − 1.
            for (var j = 0; j < _storyLevels.Length; j++)
            {
                var extraWorld = _world > 3 ? 3 : 0;
                if (_storyLevels[j].World + extraWorld == _world && i + 1 == _storyLevels[j].Level)
                {
                    // A story is available when the level it precedes is unlocked.
                    if (i < data.UnlockedLevelsStars.Count)
                    {
                        var storyButton = Instantiate(_storyPrefab, _grid);
                        storyButton.Set(_world, i, 0, OnStoryClicked, _storyLevels[j]);
                    }
                    else
                    {
                        Instantiate(_storyLockedPrefab, _grid);
                    }

                    // storiesPlaced counts every story placed so far, locked or not, including one
                    // placed just before this level.
                    storiesPlaced++;
                }
            }

            // A level is playable only if it is unlocked and no more stories precede it than have
            // been seen. For example, with two stories placed and one seen, it stays locked.
            if (i < data.UnlockedLevelsStars.Count && storiesPlaced <= data.StoryLevelsSeen.Count)
            {
                var button = Instantiate(data.UnlockedLevelsStars[i] > 0 ? _completedPrefab : _unlockedPrefab, _grid);
                button.Set(data.World, i, data.UnlockedLevelsStars[i], OnLevelClicked);
            }
            else
            {
                // No click handler is passed, and Set clears old listeners, so locked buttons do
                // nothing.
                var button = Instantiate(_lockedPrefab, _grid);
                button.Set(data.World, i);
            }
        }
        _mainImage.sprite = sprite;
    }

    public void SetDataFromCache()
    {
        SetData(_cachedData, _cachedSprite);
    }

    private void OnLevelClicked(int level)
    {
        GlobalManager.AddressableManager.LoadLevel(_world, level);
    }

    /// <summary>
    /// level is the 0-based grid level index, while story entries store a 1-based Level.
    /// </summary>
    private void OnStoryClicked(int level)
    {
        var extraWorld = _world > 3 ? 3 : 0;
        for (var i = 0; i < _storyLevels.Length; i++)
        {
            if (_storyLevels[i].World + extraWorld == _world && _storyLevels[i].Level == level + 1)
            {
                _storyLevel.SetData(_storyLevels[i], this);
                GlobalManager.SaveManager.SeeStory(_world, level + 1);
                GlobalManager.SaveManager.MaybeSaveGame();
                // After the delay the grid is rebuilt from the cache, so the level after this
                // story can unlock.
                StartCoroutine(SetDataAfterDelay());
                
                return;
            }
        }
    }

    System.Collections.IEnumerator SetDataAfterDelay()
    {
        yield return new WaitForSeconds(1.5f);
        SetDataFromCache();
    }

    /// <summary>
    /// index is a grid child index, and story buttons occupy grid slots too.
    /// </summary>
    public void FocusScrollOnGridIndex(int index) 
    {
        _scrollRectEnsureVisible.ScrollToTarget(index);
    }

    /// <summary>
    /// Children are refreshed first, so inner layouts are sized before outer ones. Inactive
    /// branches are skipped.
    /// </summary>
    private void RefreshContentFitter(RectTransform rect)
    {
        if (rect == null || rect.gameObject.activeSelf == false) return;
        
        foreach (RectTransform t in rect)
        {
            this.RefreshContentFitter(t);
        }
        
        var layoutGroup = rect.GetComponent<LayoutGroup>();
        var contentSizeFitter = rect.GetComponent<ContentSizeFitter>();
        
        if (layoutGroup != null)
        {
            layoutGroup.SetLayoutHorizontal();
            layoutGroup.SetLayoutVertical();
        }

        if (contentSizeFitter != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
        }
    }

    /// <summary>
    /// The pass waits for the end of the frame, by which time the objects destroyed in SetData are
    /// gone.
    /// </summary>
    public void Rebuild() => StartCoroutine(RebuildAfterFrame());
    private System.Collections.IEnumerator RebuildAfterFrame()
    {
        yield return new WaitForEndOfFrame();
        this.RefreshContentFitter(_layoutGroupToRebuild);
    }
}
