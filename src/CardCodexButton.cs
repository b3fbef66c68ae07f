/*
 * Shows a codex entry as revealed or hidden. Unseen entries get black images, a disabled button
 * and the name "???". The original term is stored the first time, so a later seen call can put it
 * back.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class CardCodexButton : MonoBehaviour
{
    [SerializeField] private Localize _text;
    [SerializeField] private Image[] _images;
    [SerializeField] private Button _button;
    private string _term;

    public void CheckSeen(bool seen)
    {
        foreach (var image in _images)
        {
            image.color = seen ? Color.white : Color.black;
        }

        _button.interactable = seen;

        if (!seen)
        {
            // Hides the name; a later seen call restores the term.
            _term ??= _text.Term;
            _text.SetTerm("???");
        }
        else if (_term != null)
        {
            _text.SetTerm(_term);
        }
    }
}
