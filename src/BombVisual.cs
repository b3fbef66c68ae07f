/*
 * Shows a bomb sprite chosen from the bomb type and loops a trail animation behind it. SetBomb
 * resets the clock _t that Update advances by scaled delta time to pick trail frames and fade the
 * trail in.
 */
using UnityEngine;

public class BombVisual : MonoBehaviour {
    [SerializeField] private float _framerate;

    [SerializeField] private SpriteRenderer _bomb;
    [SerializeField] private SpriteRenderer _trail;

    [SerializeField] private Sprite[] _bombSprites;
    [SerializeField] private Sprite[] _trailAnimationSprites;

    private float _t;
    private float _timeScale;

    public void SetBomb(Pelrimex.Engine.ActionType bombType, float timeScale) {
        _t = 0;
        _timeScale = timeScale;
        
        // The bits above the low eight select the sprite, counting from one: a value of 512 shifts
        // to 2, giving index 1.
        int index = ((int) bombType >> 8) - 1;
        if (index < 0 || index >= _bombSprites.Length) {
            Debug.LogError($"Tried to set bomb sprite to {index} ({bombType})");
            _bomb.sprite = null;
            return;
        }
        
        _bomb.sprite = _bombSprites[index];
        _trail.color = new Color(1, 1, 1, 0);
    }

    private void Update() {
        _t += Time.deltaTime * _timeScale;

        int trailIndex = Mathf.FloorToInt(_t * _framerate) % _trailAnimationSprites.Length;
        _trail.sprite = _trailAnimationSprites[trailIndex];
        // Alpha stays 0 until _t reaches 0.0625, then rises to 1 at 0.1875.
        _trail.color = new Color(1, 1, 1, Mathf.Clamp01(_t * 8f - 0.5f));
    }
}
