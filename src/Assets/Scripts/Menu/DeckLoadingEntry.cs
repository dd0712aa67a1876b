/*
 * A clickable row in the deck-loading list. Initialize fills in its texts and links it to a
 * DeckSelector, and a click is then reported to that selector. The row's button is selected to
 * mark it.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class DeckLoadingEntry : MonoBehaviour
{
    public Button button;
    public TMP_Text nameText;
    public TMP_Text dateText;
    string deckName;
    public TMP_Text illegalDeckText;
    public TMP_Text seriesText;

    [System.NonSerialized]
    public DeckSelector deckSelector;

    Color originalColor;
    Color selectedColor;

    void Awake()
    {
        // Clicks are ignored until Initialize has set deckSelector. The selector is notified
        // before the button is selected.
        button.onClick.AddListener(() => {
            if (deckSelector)
            {
                deckSelector.DeckButtonClicked(this);
                Highlight();
            }
        });
    }

    public void Initialize(string deckName, string date, string series, DeckSelector selector)
    {
        this.deckName = deckName;
        nameText.SetText(deckName);
        dateText.SetText(date);
        seriesText.gameObject.SetActive(true);
        seriesText.SetText(series);
        illegalDeckText.gameObject.SetActive(false);
        deckSelector = selector;
        originalColor = button.colors.selectedColor;
        selectedColor = button.colors.normalColor;
    }

    public void Highlight()
    {
        button.Select();
    }
}
