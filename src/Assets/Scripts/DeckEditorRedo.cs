/*
 * Runs a deck-building scene: Start lays out a 5x10 grid of deck zones, a grid of search-result
 * zones, and one hidden zone per column above and below that grid, then the other methods move
 * cards between these zones. Clicking a card lifts one card into liftedCard, and Update drops it
 * on mouse release into the deck zone under the cursor, after CanAddCardToDeck checks the
 * deck-size, per-name and climax limits. The scroll wheel pages the search results one row at a
 * time by shifting cards between the visible grid and the hidden zones, and scrollSum and
 * scrollPages track that position. Every change to the deck's contents is followed by
 * CardsChanged, which enables saving only at 50 cards and refreshes the soul and colour counters.
 * Saving, loading, importing and sleeve choice go through DeckSavingAndLoading and the
 * StreamingAssets Sleeves folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Start must run before the other methods, because they all index into the zone lists it fills,
/// and several loops below assume deckZones holds exactly 50 zones (indices 0 to 49).
/// </summary>
public class DeckEditorRedo : MonoBehaviour
{
    /// <summary>
    /// Instantiated once for every zone in the deck grid, the search grid and the hidden scroll
    /// rows.
    /// </summary>
    public DeckEditorZone cardZonePrefab;
    public DeckEditorCard cardPrefab;
    public PlayerUI playerUI;
    public Transform firstCardPosition;
    public Transform searchAreaPosition;
    public Camera mainCamera;
    /// <summary>
    /// Rows advance along negative Z and columns along positive X, so row 1 sits rowSpacing below
    /// row 0 as seen from the camera.
    /// </summary>
    public float rowSpacing = 1f;
    public float colSpacing = 1f;
    /// <summary>
    /// searchResultsZones is row-major, so the zone for row r and column c is at index
    /// r*searchAreaColumns+c.
    /// </summary>
    public int searchAreaColumns = 5;
    public int searchAreaRows = 4;
    /// <summary>
    /// Row-major, index 0 to 49; this order is the deck order used for saving, pushing cards aside
    /// and placing climaxes at the end.
    /// </summary>
    private List<DeckEditorZone> deckZones = new List<DeckEditorZone>();
    private List<DeckEditorZone> searchResultsZones = new List<DeckEditorZone>();
    /// <summary>
    /// One zone per column; cards scrolled out of view are stacked in these zones, so a single zone
    /// can hold several rows' worth of cards.
    /// </summary>
    private List<DeckEditorZone> offscreenZonesAbove = new List<DeckEditorZone>();
    private List<DeckEditorZone> offscreenZonesBelow = new List<DeckEditorZone>();
    /// <summary>
    /// Holds every card spawned for the current results, whichever zone it is in, so that
    /// ClearSearchResults can destroy them all.
    /// </summary>
    private List<DeckEditorCard> searchResultsCards = new List<DeckEditorCard>();
    private string loadedDeckName = "";
    //Buttons
    public Button saveAsButton;
    public DeckSelector deckSelector;
    //Canvas objects
    public GameObject saveAsMenu;
    public TMP_InputField SaveAsMenuNameEntry;
    public GameObject saveConfirmationMenu;
    public TMP_Text soulCounter;
    public TMP_Text yellowCounter;
    public TMP_Text greenCounter;
    public TMP_Text redCounter;
    public TMP_Text blueCounter;
    //
    private string loadTarget = "";
    /// <summary>
    /// Name waiting for the save confirmation dialog; SaveConfirmButtonClicked saves under it.
    /// </summary>
    private string saveTarget = "";
    /// <summary>
    /// The one card being dragged, or null; click handlers do nothing while it is set, and Update
    /// either places it or destroys it on mouse release.
    /// </summary>
    private DeckEditorCard liftedCard;
    private List<GameObject> loadMenuEntries = new List<GameObject>();
    /// <summary>
    /// scrollSum accumulates wheel movement, and scrollPages counts the rows currently scrolled
    /// past; a page turns when scrollSum moves a full unit away from scrollPages.
    /// </summary>
    private float scrollSum;
    private int scrollPages;
    public GameObject clearConfirmationMenu;
    public UnityEngine.UI.RawImage sleeveSelectButton;
    public GameObject sleeveSelectWindow;
    public Transform sleeveSelectWindowContent;
    public SleeveSelectEntry sleeveSelectButtonPrefab;
    /// <summary>
    /// File name inside StreamingAssets/Sleeves, or empty for the default card back; it is stored
    /// with the deck when saving.
    /// </summary>
    public string selectedSleeveName = "";
    public Texture2D normalCardBackTexture;
    public ImportMenuEntry importMenuEntryPrefab;
    public GameObject importMenu;
    public Transform importMenuContent;

    public GameObject importPasteMenu;
    public TMP_InputField importPasteInputField;
    public TMP_Text importPasteErrorText;
    /// <summary>
    /// True while any overlay window is active; card clicks and the load button are ignored then,
    /// so cards cannot be dragged under a menu.
    /// </summary>
    private bool UIIsOpen()
    {
        return deckSelector.gameObject.activeInHierarchy || saveAsMenu.activeInHierarchy || saveConfirmationMenu.activeInHierarchy
            || importMenu.activeInHierarchy || clearConfirmationMenu.activeInHierarchy || sleeveSelectWindow.activeInHierarchy || importPasteMenu.activeInHierarchy;
    }

    // Start is called before the first frame update
    void Start()
    {
        CardLibrary.errorChecking = true;
        //Create the 5x10 area for constructing the deck
        for (int row = 0; row < 5; row++)
        {
            for (int col = 0; col < 10; col++)
            {
                Vector3 position = firstCardPosition.position;
                position += new Vector3(colSpacing * col, 0, -rowSpacing * row);
                DeckEditorZone newZone = Instantiate(cardZonePrefab);
                newZone.transform.position = position;
                deckZones.Add(newZone);
            }
        }
        //Create the area for card search results
        for(int row = 0; row<searchAreaRows; row++)
        {
            for(int col = 0; col<searchAreaColumns; col++)
            {
                DeckEditorZone newZone = Instantiate(cardZonePrefab);
                newZone.transform.position = searchAreaPosition.position + new Vector3(colSpacing * col, 0, -rowSpacing * row);
                searchResultsZones.Add(newZone);
            }
        }
        //Create the offscreen zones for scrolling
        for (int col = 0; col < searchAreaColumns; col++)
        {
            DeckEditorZone newZoneAbove = Instantiate(cardZonePrefab);
            DeckEditorZone newZoneBelow = Instantiate(cardZonePrefab);
            newZoneAbove.transform.position = searchAreaPosition.position + new Vector3(colSpacing * col, 0, 5);
            offscreenZonesAbove.Add(newZoneAbove);
            newZoneBelow.transform.position = searchAreaPosition.position + new Vector3(colSpacing * col, 0, -5 - rowSpacing*searchAreaRows);
            offscreenZonesBelow.Add(newZoneBelow);
        }

        // Sets the counters to zero and disables saving for the empty deck.
        CardsChanged();
    }

    // Update is called once per frame
    //Checks for mouse clicks and if a card is currently clicked. This code will also handle placing the card if a card has been clicked
    void Update()
    {
        // Both buttons are checked because a card can be lifted by a left click (CardClicked) or a
        // right click (CardRightClicked).
        if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1)) //if left mouse button released or right mouse button released
        {
            if (liftedCard != null) //if we were holding a card
            {
                DeckEditorZone clickedZone = null;
                Vector2 mousePos = Input.mousePosition;
                Ray ray = mainCamera.ScreenPointToRay(mousePos);
                //Check for any clicked zone
                foreach(DeckEditorZone zone in deckZones)
                {
                    BoxCollider collider = zone.GetComponent<BoxCollider>();
                    RaycastHit hit;
                    // On a miss, hit stays default and its collider is null, which is why the test
                    // below checks hit.collider rather than the return value.
                    collider.Raycast(ray, out hit, 100f);
                    if(hit.collider)
                    {
                        clickedZone = zone;
                        break;
                    }    
                }
                //If we placed the card in a zone, try to do stuff with it
                if (clickedZone!=null)
                {
                    // An occupied zone has three outcomes: shift neighbours to make room, swap out
                    // the occupant, or reject the drop.
                    if (clickedZone.size > 0) //if zone is full
                    {
                        //try to push cards forwards or backwards if the zone is not empty
                        bool couldPush = false;
                        // When the deck can take one more card, cards are first shifted forward to
                        // the nearest empty zone after this one, otherwise backward to the nearest
                        // empty zone before it; only if neither push succeeds is the occupant
                        // destroyed to free the zone.
                        if (CanAddCardToDeck(liftedCard.GetIdentity()))
                        {
                            couldPush = TryToPushCardsForwardsFrom(clickedZone);
                            if (!couldPush)
                            {
                                couldPush = TryToPushCardsBackwardsFrom(clickedZone);
                            }
                            if (!couldPush)
                            {
                                DeckEditorCard oldCard = clickedZone.topCard;
                                DeckEditorZone.RemoveCardFromOldLocation(oldCard);
                                Destroy(oldCard.gameObject);
                            }
                            liftedCard.lifted = false;
                            liftedCard.GetComponent<BoxCollider>().enabled = true;
                            StartCoroutine(DeckEditorZone.MoveCard(liftedCard, clickedZone, false));
                            liftedCard = null;
                        }
                        else if (CanAddCardToDeck(liftedCard.GetIdentity(),clickedZone.topCard.GetIdentity()))
                        {
                            DeckEditorCard oldCard = clickedZone.topCard;
                            DeckEditorZone.RemoveCardFromOldLocation(oldCard);
                            Destroy(oldCard.gameObject);
                            liftedCard.lifted = false;
                            liftedCard.GetComponent<BoxCollider>().enabled = true;
                            StartCoroutine(DeckEditorZone.MoveCard(liftedCard, clickedZone, false));
                            liftedCard = null;
                        }
                        else
                        {
                            // Neither adding nor swapping is allowed, so the drop is rejected and
                            // the dragged card disappears.
                            Destroy(liftedCard.gameObject);
                            liftedCard = null;
                        }

                        
                    }
                    else //if deck zone is empty
                    {
                        //if card can legally be added to deck
                        if (CanAddCardToDeck(liftedCard.GetIdentity()))
                        {
                            liftedCard.lifted = false;
                            liftedCard.GetComponent<BoxCollider>().enabled = true;
                            StartCoroutine(DeckEditorZone.MoveCard(liftedCard, clickedZone, false));
                            liftedCard = null;
                        }
                        //if card cannot be legally added to deck
                        else
                        {
                            Destroy(liftedCard.gameObject);
                            liftedCard = null;
                        }
                    }
                    //Update UI
                    CardsChanged();

                }
                else//delete card if it is placed outside of any deckEditorZone
                {
                    // A card dragged out of the deck was already removed from its zone, and
                    // CardsChanged ran in CardClicked, so destroying it here needs no further
                    // counter update.
                    Destroy(liftedCard.gameObject);
                    liftedCard = null;
                }
            }
        }
        // The wheel delta is negated so that scrolling down increases scrollSum, which is clamped
        // at 0. Example: with scrollPages 0, one notch down gives scrollSum 1, which is at least
        // 0+1, so a row scrolls if one is waiting below.
        scrollSum += Input.mouseScrollDelta.y * -1;
        if (scrollSum < 0)
        {
            scrollSum = 0;
        }
        // Only column 0 is checked because results fill each row from the left, so any hidden row
        // with cards always has one in its first column; otherwise scrollSum is pulled back so the
        // wheel cannot run ahead of the results.
        if (scrollSum >= scrollPages + 1)
        {
            //check if first search result offscreen zone has a card in it
            //only scroll if we have enough search results to dispay next page
            if (offscreenZonesBelow[0].topCard != null)
            {
                ScrollResultsUp();
                scrollPages++;
            }
            else
            {
                scrollSum = scrollPages;
            }
        }
        // Scrolling back is only possible while rows are stacked in the above zones, which
        // ScrollResultsUp fills.
        if (scrollSum <= scrollPages - 1)
        {
            //check if last search result offscreen zone has a card in it
            if (offscreenZonesAbove[0].topCard != null)
            {
                ScrollResultsDown();
                scrollPages--;
            }
        }
        // The P key writes the deck's card ids to the log.
        if (Input.GetKeyDown(KeyCode.P))
        {
            PrintDeck();
        }
    }
    
   
    /// <summary>
    /// The first searchResultsZones.Count results fill the visible grid in row-major order, and the
    /// rest go to the hidden zone below their column. Example with 5 columns and 4 rows: result 20
    /// goes to below[0], 23 to below[3], and 25 is added to below[0] with MoveCardToBottom, so each
    /// scroll brings up one card per column. Scroll state is reset so a new search starts at the
    /// top.
    /// </summary>
    public void SetSearchResults(List<WeissCard> results)
    {
        ClearSearchResults();
        int cardNum = 0;
        foreach (WeissCard card in results)
        {
            
            // Each card is placed on its target zone before the move coroutine starts, so it
            // appears there rather than travelling from the origin.
            DeckEditorCard deckCard = Instantiate(this.cardPrefab);
            if (cardNum < this.searchResultsZones.Count)
            {
                deckCard.transform.position = this.searchResultsZones[cardNum].transform.position;
                deckCard.Initialize(card);
                StartCoroutine(DeckEditorZone.MoveCard(deckCard, searchResultsZones[cardNum], false));
            }
            else
            {
                deckCard.transform.position = this.offscreenZonesBelow[cardNum%searchAreaColumns].transform.position;
                deckCard.Initialize(card);
                StartCoroutine(DeckEditorZone.MoveCardToBottom(deckCard, offscreenZonesBelow[cardNum % searchAreaColumns], false, false));
            }
            searchResultsCards.Add(deckCard);
            cardNum++;
        }
        scrollPages = 0;
        scrollSum = 0;
    }
    /// <summary>
    /// Each card is detached from its zone before it is destroyed.
    /// </summary>
    private void ClearSearchResults()
    {
        foreach(DeckEditorCard card in searchResultsCards)
        {
            DeckEditorZone.RemoveCardFromOldLocation(card);
            Destroy(card.gameObject);
        }
        searchResultsCards.Clear();
    }
    /// <summary>
    /// The top row goes to the above zones first, then rows 1 onward each move up one row in
    /// increasing order, and finally the top card of each below zone fills the last row, so every
    /// destination row has sent its card on before another card is sent in.
    /// </summary>
    public void ScrollResultsUp()
    {
        //move row 0 offscreen
        for (int col = 0; col < searchAreaColumns; col++)
        {
            if (searchResultsZones[col].topCard != null)
            {
                StartCoroutine(DeckEditorZone.MoveCard(searchResultsZones[col].topCard, offscreenZonesAbove[col], true));
            }
        }
        //move all rows down 1
        for (int row = 1; row < searchAreaRows; row++)
        {
            for (int col = 0; col < searchAreaColumns; col++)
            {
                // Example with 5 columns: row 2, column 1 is index 11 and moves to index 6 in row
                // 1.
                if (searchResultsZones[row*searchAreaColumns+col].topCard != null)
                {
                    StartCoroutine(DeckEditorZone.MoveCard(searchResultsZones[row * searchAreaColumns + col].topCard, searchResultsZones[(row-1) * searchAreaColumns + col], true));
                }
            }
        }
        //move row from offscreen up
        for (int col = 0; col < searchAreaColumns; col++)
        {
            if (offscreenZonesBelow[col].topCard != null)
            {
                // The last visible row starts at (searchAreaRows-1)*searchAreaColumns, which is 15
                // for a 4x5 grid.
                StartCoroutine(DeckEditorZone.MoveCard(offscreenZonesBelow[col].topCard, searchResultsZones[(searchAreaRows-1) * searchAreaColumns + col], true));
            }
        }
    }
    /// <summary>
    /// Mirrors ScrollResultsUp: the last row goes below, rows shift down, and the top card of each
    /// above zone refills row 0.
    /// </summary>
    public void ScrollResultsDown()
    {
        //move last row offscreen
        for (int col = 0; col < searchAreaColumns; col++)
        {
            if (searchResultsZones[(searchAreaRows - 1) * searchAreaColumns + col].topCard != null)
            {
                StartCoroutine(DeckEditorZone.MoveCard(searchResultsZones[(searchAreaRows - 1) * searchAreaColumns + col].topCard, offscreenZonesBelow[col], true));
            }
        }
        //move all rows up 1
        for (int row = searchAreaRows-1; row >=1; row--)
        {
            for (int col = 0; col < searchAreaColumns; col++)
            {
                if (searchResultsZones[(row-1) * searchAreaColumns + col].topCard != null)
                {
                    StartCoroutine(DeckEditorZone.MoveCard(searchResultsZones[(row-1) * searchAreaColumns + col].topCard, searchResultsZones[row * searchAreaColumns + col], true));
                }
            }
        }
        //move row from offscreen down
        for (int col = 0; col < searchAreaColumns; col++)
        {
            if (offscreenZonesAbove[col].topCard != null)
            {
                StartCoroutine(DeckEditorZone.MoveCard(offscreenZonesAbove[col].topCard, searchResultsZones[col], true));
            }
        }
    }
    /// <summary>
    /// Only acts when SaveAsButtonClicked has stored a name for the confirmation dialog.
    /// </summary>
    public void SaveConfirmButtonClicked()
    {
        if (saveTarget != "")
        {
            SaveDeck(saveTarget);
            saveConfirmationMenu.SetActive(false);
        }
    }
    /// <summary>
    /// Trims the entered name and ignores empty input. Invalid or reserved names are only logged.
    /// Otherwise warnings are collected for overwriting an existing deck and for having fewer than
    /// 8 climax cards; if any were collected, the name is stored and the confirmation dialog shows
    /// them, and if none were, the deck is saved at once.
    /// </summary>
    public void SaveAsButtonClicked()
    {
        string name = SaveAsMenuNameEntry.text.Trim();
        Debug.Log(name);
        if (name != "")
        {
            if (DeckSavingAndLoading.ValidateName(name))
            {
                
                if(!DeckSavingAndLoading.DeckNameReserved(name))
                {
                    string warningMessage = "";
                    if (DeckSavingAndLoading.GetDeckList().Contains(name))
                    {
                        warningMessage += name + " already exists. Are you sure you want to overwrite it?\n";
                    }
                    int climaxCount = 0;
                    // Counts climax cards across the top cards of all 50 deck zones.
                    foreach(DeckEditorZone zone in deckZones)
                    {
                        if (zone.topCard.IsClimax())
                        {
                            climaxCount++;
                        }
                    }
                    // Example: with 7 climax cards this warning is added; it can appear together
                    // with the overwrite warning, which comes first.
                    if (climaxCount < 8)
                    {
                        warningMessage += "Your deck has fewer than 8 climax. While this is not against the rules, it is very ill advised. Save anyway?";
                    }
                    if(warningMessage.Length>0)
                    {
                        saveConfirmationMenu.SetActive(true);
                        saveTarget = name;
                        saveConfirmationMenu.transform.Find("Text").GetComponent<TMP_Text>().SetText(warningMessage);
                        saveAsMenu.SetActive(false);
                    }
                    else
                    {
                        
                        SaveDeck(name);
                        saveAsMenu.SetActive(false);
                    }
                }
                else
                {
                    Debug.Log("AI decks cannot be overwritten.");
                }
            }
            else
            {
                Debug.Log("This name contains illegal characters.");
            }
        }
    }

    //Behaviors for menus
    private void SaveDeck(string name)
    {
        DeckSavingAndLoading.SaveDeck(name, GetCardsInDeck(), this.selectedSleeveName);
    }

    /// <summary>
    /// Places at most 50 cards, with card i going to zone i, then refreshes the counters. If a
    /// DeckBuilderSearch exists, its series dropdown is set to the first series listed for
    /// cards[0], and onValueChanged is invoked by hand because SetValueWithoutNotify does not fire
    /// it. Callers pass non-empty lists, which the cards[0] lookup requires.
    /// </summary>
    private void SpawnCards(List<WeissCard> cards)
    {
        for (int i = 0; i < cards.Count && i<50; i++)
        {
            DeckEditorCard deckCard = Instantiate(this.cardPrefab);
            // A deck card, not a binder card, so clicking it lifts this card instead of spawning a
            // copy.
            deckCard.inBinder = false;
            if (i < cards.Count)
            {
                deckCard.Initialize(cards[i]);
            }
            else
            {
                deckCard.Initialize(cards[0]);
            }
            deckCard.transform.position = deckZones[i].transform.position;
            deckCard.StartCoroutine(DeckEditorZone.MoveCard(deckCard, deckZones[i], false));
        }
        CardsChanged();
        DeckBuilderSearch search = GameObject.FindObjectOfType<DeckBuilderSearch>();
        if (search != null)
        {
            string mostCommonSeries = CardLibrary.GetCardSeries(cards[0].id).FirstOrDefault();
            if (mostCommonSeries != null)
            {
                for (int i = 0; i < search.seriesSelect.options.Count; i++)
                {
                    if (search.seriesSelect.options[i].text == mostCommonSeries)
                    {
                        search.seriesSelect.SetValueWithoutNotify(i);
                        search.seriesSelect.onValueChanged.Invoke(i);
                        break;
                    }
                }
            }
        }
    }
    /// <summary>
    /// ClearDeck resets the sleeve to the default, then the saved sleeve name is read back and its
    /// image shown if the file exists. The 2x2 texture is a placeholder that LoadImage resizes to
    /// the image's real size. The name field is filled only when the deck has cards; otherwise an
    /// error is shown through MainMenuSingleton if one exists.
    /// </summary>
    public void LoadDeck(string name)
    {
        ClearDeck();
        List<WeissCard> cards = DeckSavingAndLoading.LoadDeck(name);
        this.selectedSleeveName = DeckSavingAndLoading.GetSleeveName(name);
        string sleevePath = Application.streamingAssetsPath + "/Sleeves/" + selectedSleeveName;
        if(File.Exists(sleevePath))
        {
            Texture2D sleeveTexture = new Texture2D(2,2);
            sleeveTexture.LoadImage(File.ReadAllBytes(sleevePath));
            sleeveSelectButton.GetComponent<RawImage>().texture = sleeveTexture;

        }
        if (cards.Count > 0)
        {
            SpawnCards(cards);
            SaveAsMenuNameEntry.SetTextWithoutNotify(name);
        }
        else
        {
            if (MainMenuSingleton.instance)
            {
                MainMenuSingleton.instance.ErrorMessage("The deck you are trying to load does not contain any existing cards.");
            }
        }
    }
    /// <summary>
    /// Also blanks the save name, so a cleared deck is not saved over the last loaded name by
    /// default.
    /// </summary>
    public void ConfirmClearDeckPressed()
    {
        ClearDeck();
        SaveAsMenuNameEntry.SetTextWithoutNotify("");
    }
    /// <summary>
    /// Destroys every deck card and any lifted card, then resets the counters and the sleeve to the
    /// default back. Unity's Destroy takes effect at the end of the frame, and each card is
    /// detached from its zone before being destroyed.
    /// </summary>
    public void ClearDeck()
    {
        foreach (DeckEditorZone zone in deckZones)
        {
            if (zone.topCard != null)
            {
                DeckEditorCard remove = zone.topCard;
                DeckEditorZone.RemoveCardFromOldLocation(remove);
                Destroy(remove.gameObject);
            }
        }
        if (liftedCard != null)
        {
            Destroy(liftedCard.gameObject);
            liftedCard = null;
        }
        this.loadedDeckName = "";
        CardsChanged();
        sleeveSelectButton.GetComponent<RawImage>().texture = this.normalCardBackTexture;
        this.selectedSleeveName = "";
    }

    //Accessed by DeckEditorCard when it is clicked.
    public void CardClicked(DeckEditorCard clickedCard)
    {
        if (liftedCard == null && !UIIsOpen()) //only do anything if no other card is currently lifted and no UI is open
        {
            DeckEditorCard newCard;
            if (clickedCard.inBinder) //If card came from binder, spawn a copy of it and lift that
            {
                newCard = Instantiate(this.cardPrefab);
                newCard.transform.position = clickedCard.transform.position;
                newCard.transform.rotation = clickedCard.transform.rotation;
                newCard.Initialize(clickedCard.GetIdentity());
                
            }
            else //if card came from deck, lift that instead
            {
                newCard = clickedCard;
                DeckEditorZone.RemoveCardFromOldLocation(newCard);
                CardsChanged();
            }
            newCard.inBinder = false;
            newCard.lifted = true;
            liftedCard = newCard;
            newCard.SetLocation(null);
            newCard.GetComponent<BoxCollider>().enabled = false; //so the card doesn't collide with search area
            newCard.StartCoroutine(newCard.DragCard());
        }
    }
    //Accessed by DeckEditorCard when it is right clicked.
    public void CardRightClicked(DeckEditorCard clickedCard)
    {
        if (liftedCard == null && !UIIsOpen()) //only do anything if no other card is currently lifted
        {

            if (clickedCard.inBinder)//if right clicked in the binder, move card from binder to end of deck if it is legal
            {
                if (CanAddCardToDeck(clickedCard.GetIdentity(), null) && liftedCard == null) //only if card can be legally added and no lifted cards
                {
                    DeckEditorCard newCard = Instantiate(this.cardPrefab);
                    newCard.transform.position = clickedCard.transform.position;
                    newCard.transform.rotation = clickedCard.transform.rotation;
                    newCard.Initialize(clickedCard.GetIdentity());
                    newCard.inBinder = false;

                    DeckEditorZone emptyZone = null;
                    if(newCard.IsClimax())
                    {
                        for(int i = 49; i>=0;i--)
                        {
                            if (deckZones[i].size == 0)
                            {
                                emptyZone = deckZones[i];
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < 50; i++)
                        {
                            if (deckZones[i].size == 0)
                            {
                                emptyZone = deckZones[i];
                                break;
                            }
                        }
                    }
                    StartCoroutine(DeckEditorZone.MoveCard(newCard, emptyZone, false));
                    CardsChanged();
                }
            }
            else //if right clicked in the deck, move one copy of the card to the lifted card
            {
                DeckEditorCard newCard = Instantiate(this.cardPrefab);
                newCard.transform.position = clickedCard.transform.position;
                newCard.transform.rotation = clickedCard.transform.rotation;
                newCard.Initialize(clickedCard.GetIdentity());
                Debug.Log(clickedCard.GetIdentity().name);
                newCard.inBinder = false;
                newCard.lifted = true;
                liftedCard = newCard;
                newCard.SetLocation(null);
                newCard.GetComponent<BoxCollider>().enabled = false; //so the card doesn't collide with search area
                newCard.StartCoroutine(newCard.DragCard());

                //Presumably the lifted card will be placed somewhere and the deck composition will change
            }
            
        }
    }
    /// <summary>
    /// Cycles a deck card through its variants; binder cards are ignored. The holder is the card
    /// that owns the clones list, and the order runs from the holder to clones[0], then to each
    /// next clone, and from the last clone back to the holder. Example with two clones: base, then
    /// c0, then c1, then base again. The preview is updated afterwards.
    /// </summary>
    public void CardMiddleClicked(DeckEditorCard clickedCard)
    {
        Debug.Log("Card middle clicked");
        //Cycle through the rarity variants of the card
        if (!clickedCard.inBinder)
        {
            Debug.Log("trying to swap rarity");
            WeissCard clickedCardIdentity = clickedCard.GetIdentity();
            WeissCard holderCardIdentity;
            // A card with cloneOf set and no clones of its own is a variant, so cycling continues
            // from its base card.
            if (clickedCardIdentity.cloneOf != null && clickedCardIdentity.clones.Count == 0)
            {
                holderCardIdentity = clickedCardIdentity.cloneOf;
            }
            else
            {
                holderCardIdentity = clickedCardIdentity;
            }
            
            if (holderCardIdentity.clones.Count > 0)
            {
                if(holderCardIdentity == clickedCardIdentity)
                {
                    clickedCard.Initialize(holderCardIdentity.clones[0]);
                }
                else
                {
                    // IndexOf returns -1 when the card is not in the list, which gives ind 0 and
                    // moves to the first clone.
                    int ind = holderCardIdentity.clones.IndexOf(clickedCardIdentity)+1;
                    if(ind< holderCardIdentity.clones.Count)
                    {
                        clickedCard.Initialize(holderCardIdentity.clones[ind]);
                    }
                    else
                    {
                        clickedCard.Initialize(holderCardIdentity);
                    }
                }
                
            }
            playerUI.PreviewCard(clickedCard.GetIdentity());
        }
    }
    #region Card placement
    /*
     If a card is being placed on a full zone, try to find the nearest empty zone in the direction of the last zone we checked for empty
    Example, if the last five zones were full and we check zone 6, we want to find the nearest empty zone from zone 6 to 50.
    The card in the clicked zone (and all cards after up to the empty zone) will be pushed forwards
    */
    private bool TryToPushCardsForwardsFrom(DeckEditorZone start)
    {
        bool result = false;
        int startInd = deckZones.IndexOf(start);
        int emptyInd = -1;
        for(int i = startInd +1; i<50; i++)
        {
            if (deckZones[i].size == 0)
            {
                emptyInd = i;
                break;
            }
        }
        if (emptyInd >= 0)
        {
            for (int i = emptyInd; i > startInd; i--)
            {
                StartCoroutine(DeckEditorZone.MoveCard(deckZones[i - 1].topCard, deckZones[i], false));
            }
            result = true; //return true if moving forwards was legal, false if not
        }
        return result;
    }
    /*
    If a card is being placed on a full zone, try to find the nearest empty zone in the direction of the last zone we checked for empty
    Example, if the last five zones were full and we check zone 6, we want to find the nearest empty zone from zone 6 to 01.
    The card in the clicked zone (and all cards before it down to the empty zone) will be pushed backwards
    */
    private bool TryToPushCardsBackwardsFrom(DeckEditorZone start)
    {
        bool result = false;
        int startInd = deckZones.IndexOf(start);
        if (startInd == 0) //the zone was the first zone, so we can't push it backwards
        {
            result = false;
        }
        else
        {
            int emptyInd = -1;
            for (int i = startInd - 1; i >= 0; i--)
            {
                if (deckZones[i].size == 0)
                {
                    emptyInd = i;
                    break;
                }
            }
            if (emptyInd >= 0)
            {
                for (int i = emptyInd; i < startInd; i++)
                {
                    StartCoroutine(DeckEditorZone.MoveCard(deckZones[i + 1].topCard, deckZones[i], false));
                }
                result = true; //return true if moving backwards was legal, false if not
            }
        }
        
        return result;
    }
    #endregion

    #region Deck validation
    /// <summary>
    /// Returns the identities of the top cards in zone order, skipping empty zones; the Unity
    /// object test also treats destroyed cards as absent.
    /// </summary>
    public List<WeissCard> GetCardsInDeck()
    {
        List<WeissCard> cards = new List<WeissCard>();
        foreach(DeckEditorZone zone in deckZones)
        {
            if(zone.topCard)
            {
                cards.Add(zone.topCard.GetIdentity());
            }
        }
        return cards;
    }
    //If replacing is not null, card can be added if it can replace the card without breaking the rules
    public bool CanAddCardToDeck(WeissCard card, WeissCard replacing = null)
    {
        List<WeissCard> cardsInDeck = GetCardsInDeck();
        //A card can be added to an empty deck
        if(cardsInDeck.Count == 0)
        {
            return true;
        }
        //if not replacing a card, deck must contain less than 50 cards to add a card
        if(replacing == null && cardsInDeck.Count == 50)
        {
            return false;
        }
        //check deck limit
        int cardsSameName = 0;
        foreach(WeissCard deckCard in cardsInDeck)
        {
            if(deckCard!=replacing && deckCard.name == card.name)
            {
                cardsSameName++;
            }
        }
        if(cardsSameName >= card.deckLimit)
        {
            return false;
        }
        //Check to make sure climax are below 8 if this is a climax and we are not replacing another climax
        if (card.category == CardCategory.Climax)
        {
            int climaxCount = 0;
            foreach (WeissCard deckCard in cardsInDeck)
            {
                if (deckCard != replacing && deckCard.category == CardCategory.Climax)
                {
                    climaxCount++;
                }
            }
            if (climaxCount >= 8)
            {
                return false;
            }
        }
        return true;

    }
    /// <summary>
    /// Saving is enabled only at exactly 50 cards. The soul counter counts cards whose trigger is
    /// any of the six icons listed, and each colour counter counts cards of that colour.
    /// </summary>
    private void CardsChanged()
    {
        saveAsButton.interactable = false;
        if (GetCardsInDeck().Count == 50)
        {
            saveAsButton.interactable = true;
        }
        //UI Counts
        int soulCount = 0;
        int yellowCount = 0;
        int greenCount = 0;
        int blueCount = 0;
        int redCount = 0;
        foreach(WeissCard card in GetCardsInDeck())
        {
            if(card.trigger == TriggerIcon.DoubleSoul || card.trigger == TriggerIcon.Gate || card.trigger == TriggerIcon.Shot || card.trigger == TriggerIcon.Soul
                || card.trigger == TriggerIcon.Standby || card.trigger ==TriggerIcon.Wind)
            {
                soulCount++;
            }
            if(card.color == CardColor.Yellow)
            {
                yellowCount++;
            }
            if(card.color == CardColor.Green)
            {
                greenCount++;
            }
            if(card.color == CardColor.Red)
            {
                redCount++;
            }
            if(card.color == CardColor.Blue)
            {
                blueCount++;
            }
        }
        soulCounter.SetText(soulCount.ToString());
        yellowCounter.SetText(yellowCount.ToString());
        greenCounter.SetText(greenCount.ToString());
        redCounter.SetText(redCount.ToString());
        blueCounter.SetText(blueCount.ToString());
    }
    #endregion

    /// <summary>
    /// Non-climax cards come first, then cards are ordered by level, category, colour and name,
    /// with category and colour following their enum order; LINQ's OrderBy is stable, so ties keep
    /// their zone order. Cards are packed into zones from index 0, so 48 cards fill zones 0 to 47
    /// and any gaps close up; the contents do not change, so CardsChanged is not needed.
    /// </summary>
    public void SortDeck()
    {
        List<DeckEditorCard> cards = new List<DeckEditorCard>();
        foreach (DeckEditorZone zone in this.deckZones)
        {
            if (zone.topCard)
            {
                cards.Add(zone.topCard);
            }
        }
        if (cards.Count > 0)
        {
            var sortedCards = cards.OrderBy(card => card.IsClimax() ? 1 : 0).ThenBy
                      (card => card.GetIdentity().level).ThenBy(card => card.GetIdentity().category).
                     ThenBy(card => card.GetIdentity().color).ThenBy(card => card.GetIdentity().name);
            int zoneInd = 0;
            foreach (DeckEditorCard card in sortedCards)
            {
                card.StartCoroutine(DeckEditorZone.MoveCard(card, this.deckZones[zoneInd], false));
                zoneInd++;
            }
        }
    }
    /// <summary>
    /// Builds a single log message with one card id per line.
    /// </summary>
    public void PrintDeck()
    {
        string output = "";
        foreach(DeckEditorZone zone in deckZones)
        {
            if(zone.topCard)
            {
                output += zone.topCard.id;
                output += "\n";
            }
        }
        Debug.Log(output);
    }

    public void ReturnToMainMenu()
    {
        SceneManager.LoadScene("MainMenu");
    }
    /// <summary>
    /// Old entries are cleared first so that reopening does not duplicate them. The first entry is
    /// the default back with an empty name, followed by one entry for each .jpg or .png file in the
    /// Sleeves folder; the extension match is exact and case-sensitive.
    /// </summary>
    public void OpenSleeveSelector()
    {
        //remove any old entries
        CloseSleeveSelector();
        this.sleeveSelectWindow.SetActive(true);
        SleeveSelectEntry buttonNormal = Instantiate(sleeveSelectButtonPrefab);
        buttonNormal.Setup("", this.normalCardBackTexture);
        buttonNormal.transform.SetParent(this.sleeveSelectWindowContent);
        DirectoryInfo sleeveFolder = new DirectoryInfo(Application.streamingAssetsPath + "/Sleeves");
        if (sleeveFolder.Exists)
        {
            FileInfo[] fileInfos = sleeveFolder.GetFiles();
            foreach (FileInfo fileInfo in fileInfos)
            {
                if (fileInfo.Extension == ".jpg" || fileInfo.Extension == ".png")
                {
                    Texture2D sleeveTexture = new Texture2D(2,2);
                    sleeveTexture.LoadImage(File.ReadAllBytes(fileInfo.FullName));
                    SleeveSelectEntry newEntry = Instantiate(sleeveSelectButtonPrefab);
                    newEntry.Setup(fileInfo.Name, sleeveTexture);
                    newEntry.transform.SetParent(this.sleeveSelectWindowContent);
                }
            }
        }
    }
    /// <summary>
    /// Destroys all entries and hides the window; OpenSleeveSelector also calls this to reset the
    /// list.
    /// </summary>
    public void CloseSleeveSelector()
    {
        foreach(SleeveSelectEntry entry in sleeveSelectWindowContent.GetComponentsInChildren<SleeveSelectEntry>())
        {
            Destroy(entry.gameObject);
        }
        this.sleeveSelectWindow.SetActive(false);
    }
    /// <summary>
    /// Receives the chosen file name, which is empty for the default back, and shows the chosen
    /// texture on the sleeve button.
    /// </summary>
    public void SleeveSelectButtonClicked(string imageName, Texture2D texture)
    {
        this.selectedSleeveName = imageName;
        this.sleeveSelectButton.GetComponent<RawImage>().texture = texture;
        CloseSleeveSelector();
    }

    /// <summary>
    /// Rebuilds the list with one entry for each name returned by
    /// DeckSavingAndLoading.GetImportList.
    /// </summary>
    public void OpenImportMenu()
    {
        CloseImportMenu();
        importMenu.SetActive(true);
        List<string> importList = DeckSavingAndLoading.GetImportList();
        foreach(string deck in importList)
        {
            ImportMenuEntry entry = Instantiate(importMenuEntryPrefab, importMenuContent);
            entry.Setup(deck);
        }
    }
    public void CloseImportMenu()
    {
        foreach(ImportMenuEntry entry in importMenuContent.GetComponentsInChildren<ImportMenuEntry>())
        {
            Destroy(entry.gameObject);
        }
        importMenu.gameObject.SetActive(false);
    }
    /// <summary>
    /// A null result or an illegal deck shows an error through MainMenuSingleton, if one exists,
    /// and leaves the current deck untouched. A legal deck replaces the current one, and the save
    /// name becomes the file name without its last extension, so "list.txt" gives "list". The menu
    /// closes in every case.
    /// </summary>
    public void ImportMenuButtonClicked(string fileName)
    {
        List<WeissCard> importCards = DeckSavingAndLoading.ImportDeck(fileName);
        if (importCards != null)
        {
            if (DeckSavingAndLoading.DeckIsLegal(importCards))
            {
                ClearDeck();
                SpawnCards(importCards);
                string importName = fileName.Substring(0, fileName.LastIndexOf("."));
                SaveAsMenuNameEntry.SetTextWithoutNotify(importName);
            }
            else
            {
                if (MainMenuSingleton.instance)
                {
                    MainMenuSingleton.instance.ErrorMessage("Illegal deck.");
                }
            }
        }
        else
        {
            if (MainMenuSingleton.instance)
            {
                MainMenuSingleton.instance.ErrorMessage("Error importing deck file.");
            }
        }
        CloseImportMenu();
    }
    #region Buttons
    /// <summary>
    /// The load dialog only opens when no other overlay is showing.
    /// </summary>
    public void LoadButtonPressed()
    {
        if (!UIIsOpen())
        {
            deckSelector.Open();
        }
    }
    #endregion
    #region Import paste menu
    /// <summary>
    /// Closes the file import list and opens the paste window with the input and error text
    /// cleared.
    /// </summary>
    public void OpenImportPasteMenu()
    {
        CloseImportMenu();
        importPasteMenu.SetActive(true);
        importPasteErrorText.SetText("");
        importPasteInputField.SetTextWithoutNotify("");
    }
    /// <summary>
    /// If the first parser reports an error, a second format is tried and its error is discarded.
    /// DeckIsLegal alone decides whether the deck replaces the current one. On failure, the first
    /// parser's error is shown if there was one; otherwise the text parsed but the deck was
    /// illegal.
    /// </summary>
    public void ImportPasteLoadButtonPressed()
    {
        string copypasta = importPasteInputField.text;
        string importCardsError;
        List<WeissCard> importCards = DeckSavingAndLoading.ImportDeckFromText(copypasta, out importCardsError);
        if (importCardsError != "") //if we didn't get a valid deck, see if it works with encore's export format
        {
            string secondError;
            importCards = DeckSavingAndLoading.ImportEncoreDecks(copypasta, out secondError);
        }
        if (DeckSavingAndLoading.DeckIsLegal(importCards))
        {
            importPasteErrorText.SetText("");
            ClearDeck();
            SpawnCards(importCards);
            importPasteMenu.SetActive(false);
            deckSelector.gameObject.SetActive(false);
        }
        else
        {
            if (importCardsError == "")
            {
                importPasteErrorText.SetText("Illegal deck.");
            }
            else
            {
                importPasteErrorText.SetText("Error loading deck. " + importCardsError);
            }
        }
    }
    #endregion
}
