/*
 * Switches one world group between its carousel and its level-select panel. The serialized _offset
 * turns carousel card indices into world numbers and is passed to the carousel on enable. Opening
 * a world fills LevelSelect with that world's menu data and main sprite, hides the carousel, shows
 * the panel and queues a layout rebuild.
 */
using Pelrimex;
using UnityEngine;

public class MenuLevelSelectController : MonoBehaviour
{
    [SerializeField] private CarouselVisual _carouselVisual;
    [SerializeField] private LevelSelect _levelSelect;
    [SerializeField] private int _offset;

    private void OnEnable()
    {
        _carouselVisual.SetOffset(_offset);
    }

    public CarouselVisual GetCarouselVisual() => _carouselVisual;
    
    public void OpenWorldSelect()
    {
        if (_levelSelect != null)
        {
            _levelSelect.gameObject.SetActive(false);
        }
        _carouselVisual.gameObject.SetActive(true);
    }
    
    /// <summary>
    /// cardIndex is relative to the carousel, so offset 3 with cardIndex 1 opens world 4.
    /// </summary>
    public void OpenWorld(int cardIndex)
    {
        var world = cardIndex + _offset;
        var mainSprite = _carouselVisual.GetMainSprite(world, _offset);
        
        _levelSelect.SetData(GlobalManager.GetMenuWorldData(world), mainSprite);
        _carouselVisual.gameObject.SetActive(false);
        _levelSelect.gameObject.SetActive(true);
        _levelSelect.Rebuild();
    }
    
    /// <summary>
    /// world is absolute here, so no offset is added.
    /// </summary>
    public void OpenWorldRaw(int world)
    {
        var mainSprite = _carouselVisual.GetMainSprite(world, _offset);

        _levelSelect.SetData(GlobalManager.GetMenuWorldData(world), mainSprite);
        _carouselVisual.gameObject.SetActive(false);
        _levelSelect.gameObject.SetActive(true);
        _levelSelect.Rebuild();
    }

    public void OpenWorldCenterOnLevel(int world, int level)
    {
        OpenWorldRaw(world);
        // The scroll runs at the end of the frame. level is used as a grid child index, and story
        // buttons count as children.
        _levelSelect.FocusScrollOnGridIndex(level);
        Debug.Log($"WORLDS {world} LEVEL {level}");
    }
}
