/*
 * Displays one enemy codex entry. SetData assigns its animated sprites and localized name.
 * CheckSeen blacks out, disables and halves the animation framerate of unseen entries.
 */
using Pelrimex;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Pelrimex.Data;
using Pelrimex.Ui;

public class EnemyCodexButton : MonoBehaviour
{
    [SerializeField] private Localize _text;
    [SerializeField] private UiAnimateImage _image;
    [SerializeField] private Button _button;

    private void Reset()
    {
        _text = GetComponentInChildren<Localize>();
        _image = GetComponent<UiAnimateImage>();
        _button = GetComponentInChildren<Button>();
    }

    public void SetData(EnemyInfoData data)
    {
        _image.SetSprites(data.AnimatedSprite);
        _text.SetTerm(data.NameLoc);
    }

    public void CheckSeen(bool seen)
    {
        _image.GetComponent<Image>().color = seen ? Color.white : Color.black;
        _button.interactable = seen;
        _image.SetFramerate(seen ? 8 : 4);

        if (!seen)
        {
            // The previous term is not stored, so after a seen call the name stays "???" until
            // SetData runs again.
            _text.SetTerm("???");
        }
    }
}
