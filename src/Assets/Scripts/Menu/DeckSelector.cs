/*
 * Lets the player browse saved decks, then load, delete, export or copy one. Open builds the
 * default decks, reads every saved deck into results and sorts by date, which builds one list
 * button per deck and applies the search and series filters. Each result keeps a link to its list
 * button. Clicking a button selects the result, enables the action buttons and builds a grid of
 * preview cards. Loading stores the deck name in chosenDeck and closes the panel, which destroys
 * all buttons; the results stay in memory until the next Open reloads them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using System;
using System.Linq;

public class DeckSelector : MonoBehaviour
{
    public DeckLoadingEntry deckEntryPrefab;
    public MiniCardButton miniCardPrefab;
    public PlayerUI ui;

    public TMP_InputField searchField;

    public RectTransform previewArea;
    public RectTransform resultsArea;
    public TMP_Dropdown seriesDropdown;
    
    public Button byDateButton;
    public Button byNameButton;
    public Button bySeriesButton;
    public Button loadButton;
    public Button deleteButton;
    public Button exportButton;
    public TMP_Text exportButtonText;
    public GameObject deleteConfirmation;
    public TMP_Text deleteConfirmationText;
    public ScrollRect scrollView;
    public Button copyToClipboardButton;
    public TMP_Text copyToClipboardButtonText;

    public GameObject inputBlocker;

    /// <summary>
    /// Sort order that MakeDeckListButtons applies; each Sort method sets it before rebuilding the
    /// list.
    /// </summary>
    SortMethod currentSortMethod;

    /// <summary>
    /// Preview cards for the selected deck, destroyed whenever the selection changes or the list is
    /// rebuilt.
    /// </summary>
    List<MiniCardButton> previewCards = new List<MiniCardButton>();
    List<DeckLoadingEntry> deckEntries = new List<DeckLoadingEntry>();

    /// <summary>
    /// Null when nothing is selected; ClearSelected resets it along with the action buttons.
    /// </summary>
    DeckResultData selectedDeck;

    /// <summary>
    /// One entry per saved deck. Order here does not matter, because MakeDeckListButtons sorts a
    /// copy of it.
    /// </summary>
    List<DeckResultData> results = new List<DeckResultData>();

    string currentSearchText = "";
    /// <summary>
    /// Null means any series; otherwise it must equal a deck's FirstCardSeriesName for the deck to
    /// stay visible.
    /// </summary>
    string selectedSeries;

    /// <summary>
    /// Set by LoadButtonPressed so other code can tell that the selector closed with a deck picked;
    /// Open resets it to null.
    /// </summary>
    [NonSerialized]
    public bool isOpen;
    [NonSerialized]
    public string chosenDeck;
    Coroutine previewLoadCoroutine;

    private class DeckResultData
    {
        public string name;
        public List<string> cardList;
        public string date;

        /// <summary>
        /// Set by MakeDeckListButtons. DeckButtonClicked and FilterDeckListNames use it to match a
        /// button to its deck.
        /// </summary>
        public DeckLoadingEntry deckButton;

        /// <summary>
        /// A deck's series is the first series listed for its first card; an empty deck or a card
        /// with no series gives "error". Sorting, filtering and the list label all use this value.
        /// </summary>
        public string FirstCardSeriesName()
        {
            if (cardList.Count > 0)
            {
                List<string> series = CardLibrary.GetCardSeries(cardList[0]);
                string firstSeries = series.FirstOrDefault();
                if (firstSeries != null) return firstSeries;
            }
            return "error";
        }
    }

    enum SortMethod
    {
        Date,
        Name,
        Series
    }

    public void Open()
    {
        isOpen = true;
        chosenDeck = null;
        ClearSelected();
        searchField.SetTextWithoutNotify("");
        currentSearchText = "";

        selectedSeries = null;
        // The "Any Series" entry is added first so it sits at index 0, which
        // SeriesDropdownValueChanged reads as "no series filter".
        seriesDropdown.ClearOptions();
        seriesDropdown.AddOptions(new List<string>(new string[] {"Any Series" } ));
        seriesDropdown.AddOptions(CardLibrary.GetAllSeries());

    // Default decks are built before the list is read so that they appear in it.
    DeckSavingAndLoading.BuildDefaultDecks(overrideChanges: false, overrideAI: false);
        // Must run before SortByDate, because building the buttons reads results.
        LoadDeckList();
        gameObject.SetActive(true);
        SortByDate();
        inputBlocker.gameObject.SetActive(false);
        deleteConfirmation.gameObject.SetActive(false);
        exportButtonText.SetText("Export To File");
    }

    public void Close()
    {
        isOpen = false;
        foreach(MiniCardButton button in previewCards) { Destroy(button.gameObject); }
        previewCards.Clear();
        foreach(DeckLoadingEntry button in deckEntries) { Destroy(button.gameObject); }
        deckEntries.Clear();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Disables every action that needs a selected deck and restores the button labels changed by
    /// export or copy.
    /// </summary>
    void ClearSelected()
    {
        exportButtonText.SetText("Export To File");
        exportButton.interactable = false;
        loadButton.interactable = false;
        deleteButton.interactable = false;
        copyToClipboardButton.interactable = false;
        copyToClipboardButtonText.SetText("Copy Deck Text");
        selectedDeck = null;
    }

    public void SortByName()
    {
        // The button for the active sort is disabled to mark it as current.
        byNameButton.interactable = false;
        byDateButton.interactable = true;
        bySeriesButton.interactable = true;
        // Rebuilding destroys the preview cards, so the selection is dropped with them.
        ClearSelected();
        currentSortMethod = SortMethod.Name;
        MakeDeckListButtons();
    }

    public void SortByDate()
    {
        byNameButton.interactable = true;
        byDateButton.interactable = false;
        bySeriesButton.interactable = true;
        ClearSelected();
        currentSortMethod = SortMethod.Date;
        MakeDeckListButtons();
    }

    public void SortBySeries()
    {
        byNameButton.interactable = true;
        byDateButton.interactable = true;
        bySeriesButton.interactable = false;
        ClearSelected();
        currentSortMethod = SortMethod.Series;
        MakeDeckListButtons();
    }

    public void SearchFieldEdited(string str)
    {
        currentSearchText = str;
        FilterDeckListNames();
    }

    public void ImportButtonPressed()
    {
        Close();
        DeckEditorRedo editor = GameObject.FindObjectOfType<DeckEditorRedo>();
        if(editor != null)
        {
            editor.OpenImportMenu();
        }
    }

    public void ExportButtonPressed()
    {
        // Only decks with exactly 50 cards are exported; any other size shows "Bad Deck" and
        // leaves the button usable.
        if (selectedDeck != null && selectedDeck.cardList.Count == 50)
        {
            DeckSavingAndLoading.ExportDeck(selectedDeck.name, selectedDeck.cardList);
            exportButtonText.SetText("Done");
            exportButton.interactable = false;
        }
        else
        {
            exportButtonText.SetText("Bad Deck");
        }
    }

    public void DeleteButtonPressed()
    {
        if(selectedDeck != null)
        {
            // The input blocker stops clicks on the rest of the panel until Yes or No is chosen.
            inputBlocker.gameObject.SetActive(true);
            deleteConfirmation.gameObject.SetActive(true);
            string text = "Are you sure you want to delete " + selectedDeck.name + "?  ";
            // The warning differs because default decks are rebuilt on the next Open, while other
            // decks are gone for good.
            if(DeckSavingAndLoading.DefaultDeckNames.Contains(selectedDeck.name))
            {
                text += "(Deleting this default deck will restore it on the next load)";
            }
            else
            {
                text += "(Deleted decks cannot be restored.)";
            }
            deleteConfirmationText.SetText(text);
        }
    }

    public void LoadButtonPressed()
    {
        if(selectedDeck != null)
        {
            DeckEditorRedo editor = GameObject.FindObjectOfType<DeckEditorRedo>();
            // In the deck editor the deck goes straight into the editor. Elsewhere only chosenDeck
            // is set, and the caller reads it.
            if (editor)
            {
                editor.LoadDeck(selectedDeck.name);
            }
            chosenDeck = selectedDeck.name;
            //only true when loading AI deck in main scene, lets the player hold A to be the AI while playtesting
            if(editor == null)
            {
                if(chosenDeck.StartsWith("AI_") && (Input.GetKey(KeyCode.A)))
                {
                    MainMenuSingleton.instance.forcePlayerToBeAI = true;
                }
                else
                {
                    MainMenuSingleton.instance.forcePlayerToBeAI = false;
                }
            }
            
            Close();
        }
    }

    public void CancelButtonPressed()
    {
        Close();
    }

    /// <summary>
    /// Runs only from the confirmation that DeleteButtonPressed shows, and that method requires a
    /// selected deck. The entry is removed from results instead of reloading from disk, then the
    /// buttons are rebuilt.
    /// </summary>
    public void DeleteConfirmationYes()
    {
        DeckSavingAndLoading.DeleteDeck(selectedDeck.name);
        inputBlocker.SetActive(false);
        deleteConfirmation.SetActive(false);
        results.Remove(selectedDeck);
        ClearSelected();
        MakeDeckListButtons();
    }

    public void DeleteConfirmationNo()
    {
        inputBlocker.SetActive(false);
        deleteConfirmation.SetActive(false);
    }

    public void SeriesDropdownValueChanged()
    {
        // The index maps onto the options added in Open: 0 is "Any Series" and every later index
        // is a series name.
        int i = seriesDropdown.value;
        Debug.Log(i);
        if(i == 0)
        {
            selectedSeries = null;
        }
        else
        {
            selectedSeries = seriesDropdown.options[i].text;
        }
        FilterDeckListNames();
    }

    public void DeckButtonClicked(DeckLoadingEntry deckButton)
    {
        // A preview still being built for the previous selection is stopped before a new one
        // starts.
        if(previewLoadCoroutine != null)
        {
            StopCoroutine(previewLoadCoroutine);
        }
        // If no result holds this button, selectedDeck keeps its earlier value.
        foreach(DeckResultData data in results)
        {
            if (data.deckButton == deckButton)
            {
                selectedDeck = data;
                deleteButton.interactable = true;
                loadButton.interactable = true;
                exportButton.interactable = true;
                exportButtonText.SetText("Export To File");
                copyToClipboardButton.interactable = true;
                copyToClipboardButtonText.SetText("Copy Deck Text");
                break;
            }
        }
        if (selectedDeck != null)
        {
            Debug.Log("Selected " + selectedDeck.name);
            foreach (MiniCardButton button in previewCards) { Destroy(button.gameObject); }
            previewCards.Clear();
            previewLoadCoroutine = StartCoroutine(MakePreviewCards());
        }
    }

    /// <summary>
    /// Lays out at most 50 cards in a grid of 10 columns. Card i goes to column i % 10 and row i /
    /// 10, with rows spaced 0.2 apart; for example, i = 23 gives (0.3, 0.4). A card that cannot be
    /// found is skipped but keeps its slot, so later cards do not shift.
    /// </summary>
    IEnumerator MakePreviewCards()
    {
        for(int i = 0; i < selectedDeck.cardList.Count && i < 50; i++)
        {
            WeissCard card = CardLibrary.FindCard(selectedDeck.cardList[i], false, true);
            if (card != null)
            {
                MiniCardButton button = Instantiate(miniCardPrefab, previewArea);
                button.Setup(card, ui);
                UIObjectScalerType2 scale = button.GetComponent<UIObjectScalerType2>();
                scale.topLeftCorner.Set(.1f * (i % 10) , .2f * (i / 10));
                scale.size.Set(.1f, .1f);
                previewCards.Add(button);
            }
        }
        yield break;
    }

    /// <summary>
    /// Rebuilds results from storage. deckButton stays null until MakeDeckListButtons runs.
    /// </summary>
    void LoadDeckList()
    {
        List<string> list = DeckSavingAndLoading.GetDeckList();
        results.Clear();
        foreach (string s in list)
        {
            DeckResultData data = new DeckResultData();
            data.name = s;
            data.date = DeckSavingAndLoading.GetDate(s);
            data.cardList = DeckSavingAndLoading.GetCardIDList(s);
            results.Add(data);
        }
    }

    void MakeDeckListButtons()
    {
        foreach (MiniCardButton button in previewCards) { Destroy(button.gameObject); }
        previewCards.Clear();
        foreach (DeckLoadingEntry button in deckEntries) { Destroy(button.gameObject); }
        deckEntries.Clear();

        IOrderedEnumerable<DeckResultData> query = null;
        if (currentSortMethod == SortMethod.Date)
        {
            // Sorting by descending default-flag (0 for default, 1 otherwise) puts user decks
            // first and default decks last. Within each group the newest date comes first.
            query = results.ToArray().OrderByDescending(data => DeckSavingAndLoading.DefaultDeckNames.Contains(data.name) ? 0 : 1).ThenByDescending(data => DeckSavingAndLoading.ConvertDateStringBackToTime(data.date));
        }
        if (currentSortMethod == SortMethod.Name)
        {
            Debug.Log("by name");
            query = results.ToArray().OrderBy(data => data.name);
        }
        if(currentSortMethod == SortMethod.Series)
        {
            // Decks sharing a series are grouped together and then ordered by name.
            query = results.ToArray().OrderBy(data => data.FirstCardSeriesName()).ThenBy(data => data.name);
        }
        // The button is linked back to its data here, which is what lets clicks and filtering find
        // the deck.
        foreach (DeckResultData data in query)
        {
            DeckLoadingEntry button = Instantiate(deckEntryPrefab, resultsArea);
            //have to put a line break in the string because the space between date and time isn't breaking for some reason
            int firstSpaceInDate = data.date.IndexOf(' ');
            // Text before the first space in the date goes on the first line; the rest, trimmed,
            // goes on the second.
            string dateWithLineBreak = data.date.Substring(0, firstSpaceInDate) + "\n" + data.date.Substring(firstSpaceInDate).Trim();
            button.Initialize(data.name, dateWithLineBreak, data.FirstCardSeriesName(), this);
            data.deckButton = button;
            deckEntries.Add(button);
        }

        // The new buttons start visible, so the current search and series filters are applied
        // again.
        FilterDeckListNames();
    }

    /// <summary>
    /// Hides buttons rather than destroying them. A deck stays visible only if its name contains
    /// the search text, ignoring case, and its series matches the dropdown; an empty search passes
    /// every name.
    /// </summary>
    void FilterDeckListNames()
    {
        foreach(DeckResultData data in results)
        {
            bool visible = true;

            if (currentSearchText != "")
            {
                visible = data.name.ToLower().Contains(currentSearchText.ToLower());
            }
            if(visible && selectedSeries != null)
            {
                visible = data.FirstCardSeriesName() == selectedSeries;
            }

            data.deckButton.gameObject.SetActive(visible);
        }
    }

    public void SelectLastPlayedDeck(string name)
    {
        DeckResultData data = null;
        // If several decks share the name, the last one in results is chosen.
        foreach(DeckResultData possibleData in results)
        {
            if(possibleData.name == name)
            {
                data = possibleData;
            }
        }
        if(data != null)
        {
            // Forces a layout pass so the button's position and the content size are up to date
            // before they are read.
            Canvas.ForceUpdateCanvases();
            data.deckButton.button.Select();
            DeckButtonClicked(data.deckButton);
            RectTransform t = data.deckButton.GetComponent<RectTransform>();
            // Distance from the top of the content to the bottom of the button; the anchored y
            // grows more negative further down the list.
            float height = -t.anchoredPosition.y + t.sizeDelta.y;
            float fullHeight = scrollView.content.sizeDelta.y;
            float viewHeight = scrollView.GetComponent<RectTransform>().sizeDelta.y;
            // The scroll fraction that puts the button at the bottom of the view. For example, a
            // bottom at 900, content of 2000 and view of 500 give (900 - 500) / 2000 = 0.2. That
            // value is clamped to 0..1 and inverted because a normalized position of 1 is the top.
            float percentPosition = height / fullHeight - viewHeight / fullHeight;
            if (percentPosition < 0) percentPosition = 0;
            if (percentPosition > 1) percentPosition = 1;
            Debug.Log("percent pos " + percentPosition);
            scrollView.verticalNormalizedPosition = 1 - percentPosition;
        }
    }

    public void CopyDeckTextToClipboard()
    {
        if (selectedDeck != null)
        {
            string text = "";
            // One card ID per line, each followed by a newline.
            foreach(string card in selectedDeck.cardList)
            {
                text += card + "\n";
            }
            GUIUtility.systemCopyBuffer = text;
            copyToClipboardButtonText.SetText("copied to clipboard");
        }
        
    }
}
