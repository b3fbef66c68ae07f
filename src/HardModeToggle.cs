/*
 * A slider works as a two-position switch between normal and hard mode. Update pushes the handle
 * toward whichever end it is nearer, and reaching an end calls SetHard. SetHard snaps the slider,
 * swaps the background sprites, toggles the two object groups and saves the choice in PlayerPrefs
 * under "HardMode". OnEnable restores the saved choice.
 */
using UnityEngine;
using UnityEngine.UI;

public class HardModeToggle : MonoBehaviour
{
    [SerializeField] private Slider _slider;
    [SerializeField] private Sprite[] _backgroundSprites;
    [SerializeField] private Image[] _backgroundImages;
    [SerializeField] private GameObject[] _objectsNotHard;
    [SerializeField] private GameObject[] _objectsHard;

    private bool _hard;
    [SerializeField] private float _acceleration;
    private float _velocity;

    private void OnEnable()
    {
        // If hard mode is already on, re-enabling keeps the current state instead of resetting and
        // rereading PlayerPrefs.
        if (_hard) return;
        _hard = false;
        _slider.value = 0;
        _velocity = 0;

        SetHard(PlayerPrefs.GetInt("HardMode") == 1);
    }

    private void Update()
    {
        // Mathf.Sign returns 1 at exactly 0, so at value 0.5 the handle accelerates toward 1. At
        // 0.3 it accelerates toward 0.
        _velocity += Mathf.Sign((_slider.value - .5f)) * _acceleration * Time.deltaTime;
        _slider.value += _velocity * Time.deltaTime;
        // Velocity is zeroed at either end so it does not keep building while the slider is
        // clamped.
        if (_slider.value <= 0 || _slider.value >= 1) _velocity = 0;
        if (_slider.value <= 0f && _hard)
            SetHard(false);
        if (_slider.value >= 1f && _hard == false)
            SetHard(true);
    }

    public void SetHard(bool hard)
    {
        _hard = hard;
        _slider.value = hard == true ? 1 : 0;
        _velocity = 0;
        for (var i = 0; i < 2; i++)
        {
            // Sprites 0–1 are the hard backgrounds and 2–3 the normal ones, so at least 2 images
            // and 4 sprites are required.
            _backgroundImages[i].sprite = _backgroundSprites[hard == true ? i : i + 2];
        }

        for (var i = 0; i < _objectsHard.Length; i++)
        {
            _objectsHard[i].SetActive(hard);
        }

        for (var i = 0; i < _objectsNotHard.Length; i++)
        {
            _objectsNotHard[i].SetActive(!hard);
        }

        PlayerPrefs.SetInt("HardMode", hard == true ? 1 : 0);
    }
}
