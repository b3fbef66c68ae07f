/*
 * Pages through a set of child page objects one at a time. Enabling always resets to the first
 * page. NextPage and PrevPage step by one, and the back, forward and last-page buttons plus a
 * filled dot follow the current page.
 */
using Pelrimex;
using Pelrimex.Ui;
using UnityEngine;
using UnityEngine.UI;

public class EnemyCardsController : MonoBehaviour
{
    [SerializeField] private GameObject[] _pages;
    [SerializeField] private GameObject _prevButton;
    [SerializeField] private GameObject _nextButton;
    [SerializeField] private GameObject _lastButton;

    [SerializeField] private Transform _filledDot;

    private int _currentPage;

    /// <summary>
    /// Editor-time autofill from children named "Pages", "ButtonBack", "ButtonForward" and
    /// "ButtonExitLast"; Find returns null if a name is missing, and the line using it then throws.
    /// </summary>
    private void Reset()
    {
        var pages = transform.Find("Pages");
        
        _pages = new GameObject[pages.childCount];
        for (int i = 0; i < _pages.Length; i++)
        {
            _pages[i] = pages.GetChild(i).gameObject;
        }
        
        _prevButton = transform.Find("ButtonBack").gameObject;
        _nextButton = transform.Find("ButtonForward").gameObject;
        _lastButton = transform.Find("ButtonExitLast").gameObject;
    }

    private void OnEnable()
    {
        SetPage(0);
    }

    private void SetPage(int page)
    {
        _currentPage = page;

        for (int i = 0; i < _pages.Length; i++)
        {
            _pages[i].gameObject.SetActive(i == _currentPage);
        }
        
        // Hiding back on the first page and forward on the last keeps button-driven page changes
        // within range.
        _prevButton.SetActive(_currentPage > 0);
        _nextButton.SetActive(_currentPage < _pages.Length - 1);

        if (_lastButton != null)
        {
            _lastButton.SetActive(_currentPage == _pages.Length - 1);
        }

        if (_filledDot)
        {
            // The dot's position in its row follows the page; for example, page 2 makes it the
            // third sibling.
            _filledDot.SetSiblingIndex(page);
        }
    }

    public void NextPage()
    {
        SetPage(_currentPage + 1);
    }

    public void PrevPage()
    {
        SetPage(_currentPage - 1);
    }
}
