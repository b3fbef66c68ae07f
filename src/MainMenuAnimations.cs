/*
 * Animates the main menu's screen transitions with MEC coroutines. Opening or closing settings or
 * level select slides panels between pairs of anchor RectTransforms, scales the logo around a
 * chosen pivot and fades a dim overlay. Level select also moves and scales the background and main
 * menu. Starting a transition kills the one held in _transition, and the new one starts from fixed
 * anchors rather than from where the old one stopped. Timing uses unscaled time, so it runs even
 * when Time.timeScale is 0.
 */
using System.Collections;
using System.Collections.Generic;
using MEC;
using UnityEngine;

public class MainMenuAnimations : MonoBehaviour
{
    /// <summary>
    /// The logo's shown scale is 0.5, hard-coded in the coroutines. It hides to 0.2 for settings
    /// and 0.25 for level select. Dim is the overlay alpha when open.
    /// </summary>
    private const float TransitionTime = 0.75f;
    private const float LogoHideScale = 0.2f;
    private const float LogoHideScaleLevel = 0.25f;
    private const float Dim = 0.5f;

    [SerializeField] private RectTransform _settingsMenu;
    [SerializeField] private RectTransform _settingsTo;
    [SerializeField] private RectTransform _settingsFrom;

    [SerializeField] private RectTransform _mainMenu;
    [SerializeField] private RectTransform _mainMenuFrom;
    [SerializeField] private RectTransform _mainMenuTo;

    [SerializeField] private RectTransform _logo;

    [SerializeField] private RectTransform _levelSelect;
    [SerializeField] private RectTransform _levelSelectFrom;
    [SerializeField] private RectTransform _levelSelectTo;

    [SerializeField] private RectTransform _bg;
    [SerializeField] private RectTransform _bgFrom;
    [SerializeField] private RectTransform _bgTo;
    
    [SerializeField] private CanvasGroup _backButton;
    [SerializeField] private CanvasGroup _dim;

    private CoroutineHandle _transition;

    /// <summary>
    /// Cubic ease-in-out. At t = 0.25 it gives 0.0625, at 0.5 it gives 0.5, and at 0.75 it gives 1
    /// − 0.125/2 = 0.9375.
    /// </summary>
    private float EaseInOut(float t)
    {
        if (t < 0.5)
            return 4 * t * t * t;

        return 1 - Mathf.Pow(-2 * t + 2, 3) / 2;
    }
    
    public void OpenSettingsMenu(bool open)
    {
        if (Timing.IsValidAndRunning(_transition))
        {
            Timing.KillCoroutines(_transition);
        }
        
        _transition = Timing.RunCoroutine(SettingsMenu(open));
    }

    public void OpenLevelMenu(bool open)
    {
        if (Timing.IsValidAndRunning(_transition))
        {
            Timing.KillCoroutines(_transition);
        }
        
        _transition = Timing.RunCoroutine(LevelMenu(open));
    }

    public void Quit()
    {
        Application.Quit();
    }

    /// <summary>
    /// Applies the same end state as LevelMenu(true) in one step. The logo pivot is set first so
    /// the scale lands around the same point.
    /// </summary>
    public void SetInstantOpenLevelMenu()
    {
        _levelSelect.transform.position = _levelSelectTo.position;
        SetLogoPivot(-0.25f, 1);
        _logo.localScale =  LogoHideScaleLevel * Vector3.one;
        _dim.alpha = Dim;
        _bg.transform.position = _bgFrom.transform.position;
        _mainMenu.position = _mainMenuFrom.position;
        _bg.localScale = _bgFrom.localScale;
    }
    
    /// <summary>
    /// Moves the pivot without moving the logo on screen. The position shifts by the pivot change
    /// times the scaled size. For example, a 200×100 rect at scale 0.5 moving its pivot x from 0.5
    /// to −0.25 shifts localPosition x by −75. Both axes use localScale.x, and rotation is ignored.
    /// </summary>
    private void SetLogoPivot(float x, float y)
    {
        var pivot = new Vector2(x, y);
        var size = _logo.rect.size * _logo.localScale.x;
        var deltaPivot = _logo.pivot - pivot;
        var deltaPosition = new Vector3(deltaPivot.x * size.x, deltaPivot.y * size.y);
        _logo.pivot = pivot;
        _logo.localPosition -= deltaPosition;
    }

    private IEnumerator<float> LevelMenu(bool open)
    {
        Vector3 from = open ? _levelSelectFrom.position : _levelSelectTo.position;
        Vector3 to = open ?  _levelSelectTo.position : _levelSelectFrom.position;
        
        
        SetLogoPivot(-0.25f, 1);
        float fromScale = open ? 0.5f : LogoHideScaleLevel;
        float toScale = open ? LogoHideScaleLevel : 0.5f;
        
        
        float dimTo = open ? Dim : 0;
        float dimFrom = open ? 0 : Dim;
        
        // When level select opens, the background and main menu move from their To anchors to
        // their From anchors.
        Vector3 bgFrom = open ? _bgTo.position : _bgFrom.position;
        Vector3 bgTo = open ?  _bgFrom.position : _bgTo.position;
        
        Vector3 menuFrom= open ? _mainMenuTo.position : _mainMenuFrom.position;
        Vector3 menuTo = open ?  _mainMenuFrom.position : _mainMenuTo.position;
        
        float bgFromScale = open ? _bgTo.localScale.x : _bgFrom.localScale.x;
        float bgToScale = open ? _bgFrom.localScale.x : _bgTo.localScale.x;
        
        // Each step yields before applying, so the first applied frame uses t = 0. The loop ends
        // before time reaches 0.75 s, so the lines after it set the exact endpoints.
        for (float time = 0; time < TransitionTime; time += Time.unscaledDeltaTime)
        {
            yield return Timing.WaitForOneFrame;
            float t = EaseInOut(time / TransitionTime);
            _levelSelect.transform.position = Vector3.Lerp(from, to, t);
            _logo.localScale =  Mathf.Lerp(fromScale, toScale, t) * Vector3.one;
            _dim.alpha = Mathf.Lerp(dimFrom, dimTo, t);
            _bg.transform.position = Vector3.Lerp(bgFrom, bgTo, t);
            _mainMenu.position = Vector3.Lerp(menuFrom, menuTo, t);
            _bg.localScale = Mathf.Lerp(bgFromScale, bgToScale, t) * Vector3.one;
        }
        _levelSelect.transform.position = to;
        _logo.localScale = toScale * Vector3.one;
        _dim.alpha = dimTo;
        _bg.transform.position = bgTo;
        _mainMenu.position = menuTo;
        _bg.localScale = bgToScale * Vector3.one;
    }
    
    /// <summary>
    /// The main menu and background are snapped to their To anchors first. This is the layout with
    /// level select closed.
    /// </summary>
    private IEnumerator<float> SettingsMenu(bool open)
    {
        _mainMenu.position = _mainMenuTo.position;
        _bg.position = _bgTo.position;
        _bg.localScale = _bgTo.localScale;
        
        Vector3 from = open ? _settingsFrom.position : _settingsTo.position;
        Vector3 to = open ?  _settingsTo.position : _settingsFrom.position;
        
        // Settings scales the logo around a different pivot than level select does.
        SetLogoPivot(0.5f, 1.2f);
        
        float fromScale = open ? 0.5f : LogoHideScale;
        float toScale = open ? LogoHideScale : 0.5f;
        float dimTo = open ? Dim : 0;
        float dimFrom = open ? 0 : Dim;
        for (float time = 0; time < TransitionTime; time += Time.unscaledDeltaTime)
        {
            yield return Timing.WaitForOneFrame;
            float t = EaseInOut(time / TransitionTime);
            _settingsMenu.transform.position = Vector3.Lerp(from, to, t);
            _logo.localScale =  Mathf.Lerp(fromScale, toScale, t) * Vector3.one;
            _dim.alpha = Mathf.Lerp(dimFrom, dimTo, t);
        }
        
        _settingsMenu.transform.position = to;
        _logo.localScale = toScale * Vector3.one;
        _dim.alpha = dimTo;
        
    }
}
