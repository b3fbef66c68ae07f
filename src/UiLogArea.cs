/*
 * Writes localized rich-text log messages to a bottom-bar label and a step counter to a top-left
 * label in response to game events. Terms are looked up under InGame/BottomBar, mostly by
 * appending an enum name. Numbers are formatted in the culture of the current localization
 * language.
 */
using System.Linq;
using Pelrimex.Engine;
using I2.Loc;
using UnityEngine;
using TMPro;
using System;
using System.Globalization;

public class UiLogArea : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _logText;
    [SerializeField] private TextMeshProUGUI _topLeftText;

    /// <summary>
    /// Each name becomes part of a term key, InGame/BottomBar/Log_ plus the name, so renaming a
    /// member changes which term is looked up.
    /// </summary>
    public enum CustomText
    {
        HastedEnemies,
        Enemies,
        Mines,
        LateDeath,
        TopLeftEnd,
        Victory,
        Loss,
        GargoylesFalling,
    }

    private void Awake()
    {
        // Setting the current culture makes the 0.## numbers below use the language's decimal
        // separator, such as 0,25 instead of 0.25.
        var curLang = LocalizationManager.CurrentLanguageCode;
        if (curLang != null)
        {
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo(curLang);
        }
        else
        {
            Debug.LogError("No language set in localization");
        }
    }

    /// <summary>
    /// For original 4, percent 25 and result 5 the body reads 4 + (4 · 0.25) = 5; 0.## keeps at
    /// most two decimals and drops trailing zeros.
    /// </summary>
    private string GetAddText(float original, int percent, float result)
    {
        return $"<size=53><color=#7ADA7D>{percent}%</color></size>\r\n{original:0.##} + ({original:0.##} · {(percent / 100f):0.##}) = {result:0.##}\r\nNew range = {result:0.##}";
    }

    private string GetSubText(float original, int percent, float result)
    {
        return $"<size=53><color=#EB8383>-{percent}%</color></size>\r\n{original:0.##} - ({original:0.##} · {(percent / 100f):0.##}) = {result:0.##}\r\nNew range = {result:0.##}";
    }

    private string GetRoundText(float from, int to)
    {
        // Equal values count as Down, while going from 4.6 to 5 picks Log_RoundUp and shows 4.6 ≈
        // 5.
        string direction = from < to ? "Up" : "Down";
        var term = LocalizationManager.GetTermTranslation($"InGame/BottomBar/Log_Round{direction}");
        return $"<size=53>{term}</size>\r\n{from:0.##} ≈ {to}\r\nNew range = {to}";
    }

    private string GetActionText(ActionType action)
    {
        return LocalizationManager.GetTermTranslation($"InGame/BottomBar/Log_Action_{action}");
    }

    private string GetMoveText(int value)
    {
        string direction = "Right";
        // A value of -3 picks MoveLeft and fills {[MOVE]} with 3; a missing term becomes an empty
        // string before the placeholder is replaced.
        if (value < 0)
        {
            direction = "Left";
            value = -value;
        }

        Debug.Log("InGame/BottomBar/Log_Action_Move" + direction);
        string text = LocalizationManager.GetTermTranslation("InGame/BottomBar/Log_Action_Move" + direction) ?? "";
        text = text.Replace("{[MOVE]}", value.ToString());
        return $"<size=56><color=#9EDEFE>{text}</color></size>";
    }

    private string GetCustomText(CustomText custom)
    {
        return LocalizationManager.GetTermTranslation($"InGame/BottomBar/Log_{custom}");
    }

    public void Anim_OnFinalSegment()
    {
        _topLeftText.text = GetCustomText(CustomText.TopLeftEnd);
        _topLeftText.text = "";
    }

    public void Anim_OnStartGame()
    {
        _logText.text = LocalizationManager.GetTermTranslation("InGame/BottomBar/Log_RoundStart");
        _topLeftText.text = "0";
    }

    public void Anim_OnRoundAim(float from, int to)
    {
        _logText.text = GetRoundText(from, to);

    }

    /// <summary>
    /// Top left counter is one based. Only actions with the Potion flag replace the log text.
    /// </summary>
    public void Anim_OnSequenceIndex(int index, int _, int __, ActionType type)
    {
        _topLeftText.text = (index + 1).ToString();
        if ((type & ActionType.Potion) != 0)
        {
            _logText.text = GetActionText(type);
        }
    }

    public void Anim_OnMoveTo(int from, int to)
    {
        _logText.text = GetMoveText(to - from);
    }

    public void Anim_OnAimTo(float from, float percent, float result)
    {
        // percent is a fraction: 0.25 shows +25%, -0.1 shows -10%, and zero falls to the subtract
        // text as -0%; the int cast truncates rather than rounds.
        _logText.text = percent > 0 ? GetAddText(from, (int)(percent * 100), result) : GetSubText(from, -(int)(percent * 100), result);
    }

    public void Anim_SignalEnemyMove(bool hasted)
    {
        _logText.text = GetCustomText(hasted ? CustomText.HastedEnemies : CustomText.Enemies);
    }

    public void Anim_SignalEnd()
    {
        _logText.text = "";
    }

    public void EndGame(bool victory)
    {
        _logText.text = GetCustomText(victory ? CustomText.Victory : CustomText.Loss);
    }

    public void Anim_SignalGargoylesStartFalling()
    {
        _logText.text = GetCustomText(CustomText.GargoylesFalling);
    }
}
