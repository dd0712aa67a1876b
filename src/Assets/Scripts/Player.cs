/*
 * Holds one player's card zones, the counters that block actions, and the state of a pending card
 * or slot choice. Awake and Start find the scene's GameManager and other helpers, set the owner of
 * the five stage zones, and build and shuffle the deck when not online. A choice coroutine sets
 * choiceMin, choiceMax and makingChoice, then waits until makingChoice goes false. Update enables
 * the done button while the selection count is in range, and DoneButtonClicked clears the flag,
 * which resumes the waiting coroutine. In online mode, sound, the deck viewer and button handling
 * go through myNetworkPlayer instead of the local UI.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class Player : NetworkBehaviour
{
    /// <summary>
    /// Backing field for searchOpen; the setter writes it through Network_searchOpen and then calls
    /// UpdateBusyAndSearchOpen.
    /// </summary>
    [SyncVar] [SerializeField] private bool _searchOpen = false;
    public CardZone deck;
    public CardZone waitingRoom;
    public CardZone hand;
    public CardZone stock;
    public CardZone clock;
    public CardZone damageZone;
    public CardZone levelZone;
    public CardZone memory;
    public CardZone climax;
    public CardZone eventResolution;
    public CardZone flippedCards;
    public CardZone trigger;
    public CardZone leftCenterStage;
    public CardZone middleCenterStage;
    public CardZone rightCenterStage;
    public CardZone leftBackstage;
    public CardZone rightBackstage;
    public CardZone scryArea;
    [System.NonSerialized]
    public GameManager game;
    public PlayerUI ui;
    public TextAsset deckFile;
    public bool penaltyPending = false;
    public DeckCard cardPrefab;
    public bool isAI = false;
    public TextAsset aiDataFile;
    /// <summary>
    /// Set from the withDifferentNames argument at the start of the offline ChooseCards and of
    /// ChooseCardsFromListWithDeckViewer.
    /// </summary>
    [SyncVar] public bool chosenCardsNeedDifferentNames;
    /// <summary>
    /// Set true when a choice cannot start or lacks enough options; cleared by an offline
    /// DoneButtonClicked whose selection count is in range.
    /// </summary>
    [SyncVar] public bool choiceFailed;
    /// <summary>
    /// Every choice coroutine waits while this is true, so clearing it is what ends a choice.
    /// </summary>
    [SyncVar] [SerializeField] public bool makingChoice;
    [SyncVar] [SerializeField] public bool choiceUsingDeckViewer;
    /// <summary>
    /// choiceMin and choiceMax are inclusive bounds on selectedCards.Count, checked by Update and
    /// DoneButtonClicked.
    /// </summary>
    [SyncVar] int choiceMin;
    [SyncVar] int choiceMax;
    /// <summary>
    /// Cleared by ZoneClicked or CancelButtonClicked; chosenSlot then holds the picked zone, or
    /// null after a cancel.
    /// </summary>
    [SyncVar] [SerializeField] public bool choosingSlot = false;
    public CardZone chosenSlot;
    [SyncVar] public bool canChooseOpponentsSlot;
    public DeckCard attackingCharacter;
    public DeckCard battleOpponent;
    public int multipleChoiceAnswer;
    [SyncVar] public bool answeringQuestion = false;
    /// <summary>
    /// Each block is active while its counter is above zero; the end-phase hooks count it down, so
    /// the value is the number of end phases left.
    /// </summary>
    public int encoreBlockedCount;
    public int eventsBlockedCount;
    public bool encoreBlocked
    {
        get { return encoreBlockedCount > 0; }
    }
    public bool eventsBlocked
    {
        get { return eventsBlockedCount > 0; }
    }
    /// <summary>
    /// climaxBlocked is reset only in OnEndPhase, while backupBlocked is reset in both end-phase
    /// hooks.
    /// </summary>
    public bool climaxBlocked = false;
    public int actBlockedCount = 0;
    public bool actBlocked
    {
        get { return actBlockedCount > 0; }
    }
    public bool backupBlocked = false;
    [System.NonSerialized]
    public int lastDamageTaken;
    [System.NonSerialized]
    public AI ai;
    [System.NonSerialized]
    public int lastDamageGiven;
    public bool lastDamageCanceled = false;
    [System.NonSerialized]
    public NetworkPlayer myNetworkPlayer;
    public bool clicksLocked;
    [SyncVar] public bool actionListOpen = false;
    public int extraTurns;
    [SyncVar] public bool isPlayer2 = false;
    /// <summary>
    /// While true, clicking an occupied selectable slot asks for confirmation before it is
    /// accepted.
    /// </summary>
    bool showWarningWhenSelectingOccupiedSlot = true;
    public int cancelsThisTurn;
    public int attacksThisTurn;
    public bool takeNoDamageFromAutoThisPhase;
    const float millTime = 0.15f;
    const float shuffleTime = 0.2f;
    const float betweenDamageTime = 0.15f;
    const float cancelTime = 0.35f;
    public bool doingLevelUp = false;
    public Texture2D cardSleeveTexture;
    public BGMLoader bgmPlayer;
    public SoundEffectFactory soundEffectFactory;

    public List<GameManager.QueuedAction> actionsToChooseFromOnline;

    private DeckCard sentCard;

    private void Awake()
    {
        // Online mode skips ui.Setup here.
        game = FindObjectOfType<GameManager>();
        if (ui && game.gameMode != GameManager.GameMode.Online)
        {
            ui.Setup(this);
        }
        ai = gameObject.GetComponent<AI>();
        if (aiDataFile != null)
        {
            // Loads the AI notes from the optional data asset into aiSetting.
            aiSetting.WriteNotes(aiDataFile.text);
        }
    }

    private void Start()
    {
        bgmPlayer = FindObjectOfType<BGMLoader>();

        soundEffectFactory = FindObjectOfType<SoundEffectFactory>();


        // Only the five stage zones get an owner assigned here.
        leftBackstage.owner = this;
        rightBackstage.owner = this;
        leftCenterStage.owner = this;
        rightCenterStage.owner = this;
        middleCenterStage.owner = this;
        // Runs before CreateDeck, which looks up cards through CardLibrary.
        CardLibrary.Setup();
        if (game.gameMode != GameManager.GameMode.Online)
        {
            CreateDeck();
            deck.Shuffle();
            // Filled after the shuffle, so knownCardsInDeck lists every card the deck holds at
            // this point.
            knownCardsInDeck.Clear();
            foreach (DeckCard card in deck.GetContents())
            {
                knownCardsInDeck.Add(card);
            }
            if (isAI)
            {
                // The AI is set up only after the deck exists; the coroutine waits for the ai
                // reference first.
                StartCoroutine(DelayedAISetup());
            }
        }
    }

    public void playSoundHandler(int soundId)
    {
        // Online sends the sound through an RPC on myNetworkPlayer; offline plays it on the local
        // SoundEffectFactory.
        if (game.gameMode == GameManager.GameMode.Online)
        {
            this.myNetworkPlayer.Rpc_PlaySound(soundId);
        }
        else
        {
            this.soundEffectFactory.playSound(soundId);
        }
    }

    public void playSoundAtPointHandler(int soundId) { 
        if (game.gameMode == GameManager.GameMode.Online)
        {
            this.myNetworkPlayer.Rpc_PlaySoundAtPoint(soundId);
        } else
        {
            this.soundEffectFactory.playSoundAtPoint(soundId);
        }
    }

    public void playSoundHandlerTarget(int soundId)
    {
        // The Target variants call different RPCs online, but offline they behave the same as the
        // plain handlers.
        if (game.gameMode == GameManager.GameMode.Online)
        {
            this.myNetworkPlayer.Rpc_PlaySoundTarget(soundId);
        }
        else
        {
            this.soundEffectFactory.playSound(soundId);
        }
    }

    public void playSoundAtPointHandlerTarget(int soundId)
    {
        if (game.gameMode == GameManager.GameMode.Online)
        {
            this.myNetworkPlayer.Rpc_PlaySoundAtPointTarget(soundId);
        }
        else
        {
            this.soundEffectFactory.playSoundAtPoint(soundId);
        }
    }

    IEnumerator DelayedAISetup()
    {
        // Checks every frame until ai is non-null, then calls AfterDeckCreated.
        yield return new WaitUntil(() => ai != null);
        ai.AfterDeckCreated();
    }

    public void CreateDeck_Online(string deckString, GameManagerNetworking net)
    {
        // Lines are split on '\n' and the last piece is skipped: "A\nB\n" gives ["A","B",""], so
        // only A and B are created.
        string[] cards = deckString.Split('\n');
        for (int i = 0; i < cards.Length - 1; i++)
        {
            string cardString = cards[i].Trim();
            // A card name that is not found is replaced with "SI/WPR-001".
            if (CardLibrary.FindCard(cardString, true, true) == null)
            {
                CardLibrary.FindCard("SI/WPR-001", true, true);
                cardString = "SI/WPR-001";
            }
            DeckCard card = Instantiate(cardPrefab);
            myCards.Add(card);
            // Spawns the card with this player's client connection as owner, initializes it on
            // clients by RPC, and moves it into the deck; no shuffle happens here.
            NetworkServer.Spawn(card.gameObject, connectionToClient);
            card.GetComponent<DeckCard>().Rpc_Initialize(cardString, gameObject);
            StartCoroutine(CardZone.MoveCard(card, deck, false, false, false, true));
        }
    }

    void CreateDeck()
    {
        List<WeissCard> deckList;
        MainMenuSingleton menu = FindObjectOfType<MainMenuSingleton>();
        if (menu)
        {
            // A saved deck is loaded only when a MainMenuSingleton exists and the matching name is
            // non-empty (aiDeckName for an AI, myDeckName for a human); otherwise the deckFile
            // asset is read.
            if ((!isAI && menu.myDeckName != "") || (isAI && menu.aiDeckName != ""))
            {
                string aiDeckName = "AIDeck";
                string myDeckName = "Test";
                if (menu)
                {
                    aiDeckName = menu.aiDeckName;
                    myDeckName = menu.myDeckName;
                }
                if (isAI)
                {
                    // An AI in the player 2 seat uses aiDeckName; an AI in the first seat uses
                    // myDeckName, like a human. The sleeve texture comes from the same saved deck.
                    if (isPlayer2)
                    {
                        deckList = DeckSavingAndLoading.LoadDeck(aiDeckName);
                        LoadLocalSleeveTexture(DeckSavingAndLoading.GetSleeveName(aiDeckName));
                    }
                    else
                    {
                        deckList = DeckSavingAndLoading.LoadDeck(myDeckName);
                        LoadLocalSleeveTexture(DeckSavingAndLoading.GetSleeveName(myDeckName));
                    }
                } else
                {
                    deckList = DeckSavingAndLoading.LoadDeck(myDeckName);
                    LoadLocalSleeveTexture(DeckSavingAndLoading.GetSleeveName(myDeckName));
                }
            }
            else
            {
                deckList = CardLibrary.ReadDeck(deckFile);
            }
        } else
        {
            deckList = CardLibrary.ReadDeck(deckFile);
        }
        // Each card is instantiated, recorded in myCards, bound to this player, and moved into the
        // deck zone.
        foreach (WeissCard card in deckList)
        {
            DeckCard instance = Instantiate(cardPrefab);
            myCards.Add(instance);
            instance.Initialize(card, this);
            StartCoroutine(CardZone.MoveCard(instance, deck, false, false, false, true));
        }
    }

    void Update()
    {
        // Reset at the start of every frame.
        clicksLocked = false;
        if (makingChoice)
        {
            // Example: with min 1 and max 2, selecting 0 cards disables the done button, and
            // selecting 1 or 2 enables it.
            if (selectedCards.Count >= choiceMin && selectedCards.Count <= choiceMax)
            {
                if (ui)
                {
                    ui.HandDoneButtonEnabled(true);
                }
                if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                {
                    print("Pressed enter");
                }
            }
            else
            {
                if (ui)
                {
                    ui.HandDoneButtonEnabled(false);
                }
            }
        }
        if (game.gameMode != GameManager.GameMode.Online)
        {
            if (ui)
            {
                // Offline, the phase button works only when the player is not busy and no search
                // viewer is open.
                ui.PhaseButtonEnabled(!busy && !searchOpen);
            }
        }
        if (game.gameMode != GameManager.GameMode.Online)
        {
            // Offline keys: Equals sends the top deck card to the level zone, and Minus sends it
            // to stock.
            if (Input.GetKeyDown(KeyCode.Equals))
            {
                StartCoroutine(SendTopCard(deck, levelZone));
            }
            if (Input.GetKeyDown(KeyCode.Minus))
            {
                StartCoroutine(SendTopCard(deck, stock));
            }
        }
        // The encore phase ends once the player is not busy and no stage card is in the Reverse
        // position.
        if (doingEncorePhase && !busy)
        {
            bool noCardReversed = true;
            foreach (DeckCard card in GetCardsInLocation(GameLocation.Stage))
            {
                if (card.position == CardPosition.Reverse)
                {
                    noCardReversed = false;
                }
            }
            if (noCardReversed)
            {
                doingEncorePhase = false;
            }
        }
    }

    public bool busy { 
        get
        {
            return _busy;
        }
        set
        {
            // Writes only on a real change, then refreshes through UpdateBusyAndSearchOpen;
            // searchOpen below works the same way.
            if (value != _busy)
            {
                Network_busy = value;
                UpdateBusyAndSearchOpen();
            }
        }
    }
    public bool searchOpen
    {
        get { 
            return _searchOpen; 
        }
        set {
            if (value != _searchOpen)
            {
                Network_searchOpen = value;
                UpdateBusyAndSearchOpen();
            }
        }
    }

    /// <summary>
    /// Makes this player pick a list of cards.  This waits until the player is finished choosing.
    /// </summary>
    /// <param name="options"></c>The possible cards to choose.</param>
    /// <param name="min"></c>The minimum amount of cards to choose (can be 0).</param>
    /// <param name="max"></c>The maximum amount of cards to choose (can be greater than the list size).</param>
    /// <param name="withDifferentNames"></c>Whether the cards must have different names.</param>
    /// <returns></c>An object used to wait until the coroutine has finished.</returns>
    public IEnumerator ChooseCards(List<DeckCard> options, int min, int max, bool withDifferentNames = false)
    {
        // Online mode hands the whole choice to ChooseCardsFromOptionsCoroutineSub and skips all
        // the local steps below.
        if (game.gameMode == GameManager.GameMode.Online)
        {
            yield return StartCoroutine(ChooseCardsFromOptionsCoroutineSub(withDifferentNames, options, min, max));
            yield break;
        }
        NetworkchosenCardsNeedDifferentNames = withDifferentNames;
        ClearSelectedCards();
        NetworkchoiceUsingDeckViewer = false;
        // Empty options with min 0 do not fail: the choice opens, and the player confirms an empty
        // selection.
        if (options.Count == 0 && min != 0)
        {
            NetworkchoiceFailed = true;
            NetworkmakingChoice = false;
            yield break;
        }
        // Only min is clamped to the option count (min 3 with 2 options becomes 2); max may stay
        // above it.
        if (min > options.Count)
        {
            min = options.Count;
        }
        if (ui)
        {
            ui.HandDoneButtonVisible(true);
            ui.HandDoneButtonEnabled(true);
        }
        cardChoiceOptions.Clear();
        foreach (DeckCard card in options)
        {
            card.selectable = true;
            card.selected = false;
            cardChoiceOptions.Add(card);
        }
        NetworkmakingChoice = true;
        NetworkchoiceMax = max;
        NetworkchoiceMin = min;
        // After the choice ends, every option is reset to not selectable and not selected, so no
        // card stays highlighted.
        yield return new WaitWhile(() => makingChoice);
        foreach (DeckCard card in cardChoiceOptions)
        {
            card.selectable = false;
            card.selected = false;
        }
        cardChoiceOptions.Clear();
        if (ui)
        {
            ui.HandDoneButtonVisible(false);
        }
    }

    /// <summary>
    /// Makes this player pick a list of cards.  This waits until the player is finished choosing.
    /// </summary>
    /// <param name="location"></c>The location of the cards to be chosen from.</param>
    /// <param name="min"></c>The minimum amount of cards to choose (can be 0).</param>
    /// <param name="max"></c>The maximum amount of cards to choose (can be greater than the list size).</param>
    /// <param name="requirement"></c>A requirement the cards must meet (can be null).</param>
    /// <returns></c>An object used to wait until the coroutine has finished.</returns>
    public IEnumerator ChooseCards(GameLocation location, int min, int max, CardRequirement requirement = null)
    {
        // Example: min 3 with max 1 becomes min 1; the options are narrowed by the requirement
        // before the list overload runs, without the different-names rule.
        if (min > max)
        {
            min = max;
        }
        List<DeckCard> options = GetCardsInLocation(location);
        if (requirement != null) requirement.NarrowCardList(options, null);
        yield return StartCoroutine(ChooseCards(options, min, max));
    }

    public IEnumerator ChooseCardsWithViewer(List<DeckCard> options, int min, int max, string message, CardZone location = null)
    {
        ClearSelectedCards();
        // Unlike ChooseCards, an empty list fails here even when min is 0.
        if (options.Count == 0)
        {
            NetworkchoiceFailed = true;
            NetworkmakingChoice = false;
            yield break;
        }
        if (options.Count < min)
        {
            min = options.Count;
        }
        NetworkchoiceMin = min;
        NetworkchoiceMax = max;
        NetworkmakingChoice = true;
        // Opening the search makes DoneButtonClicked close the viewer and end the choice whatever
        // the count.
        searchOpen = true;
        NetworkchoiceUsingDeckViewer = true;
        cardChoiceOptions.Clear();
        foreach (DeckCard card in options)
        {
            cardChoiceOptions.Add(card);
        }
        // Single-select mode is used only when max is exactly 1 and min is 0 or 1; anything else
        // opens multi-select.
        if (min <= 1 && max == 1)
        {
            if (game.gameMode == GameManager.GameMode.Online)
            {
                myNetworkPlayer.Target_OpenDeckViewer(options, DeckViewMode.SelectSingle, message, min, max, location);
            } else
            {
                ui.OpenDeckViewer(options, DeckViewMode.SelectSingle, message, min, max, location);
            }
        }
        else
        {
            if (game.gameMode == GameManager.GameMode.Online)
            {
                myNetworkPlayer.Target_OpenDeckViewer(options, DeckViewMode.SelectMultiple, message, min, max, location);
            }
            else
            {
                ui.OpenDeckViewer(options, DeckViewMode.SelectMultiple, message, min, max, location);
            }
        }
        yield return new WaitWhile(() => makingChoice);
        foreach (DeckCard card in cardChoiceOptions)
        {
            // Online clears the highlight on the target client; offline sets the card flags
            // directly.
            if (game.gameMode == GameManager.GameMode.Online)
            {
                myNetworkPlayer.Target_SetCardSelectable(card, false);
                myNetworkPlayer.Target_SetCardSelected(card, false);
            }
            else
            {
                card.selectable = false;
                card.selected = false;
            }
        }
        NetworkchoiceUsingDeckViewer = false;
    }

    public IEnumerator ChooseCardsFromListWithDeckViewer(List<DeckCard> options, List<DeckCard> allTargets, int min, int max, string message, AIChoiceSettings aiSettings = null, DeckCard effectOwner = null, bool withDifferentNames = false)
    {
        NetworkchosenCardsNeedDifferentNames = withDifferentNames;
        ClearSelectedCards();
        // The synced bounds are written before the reduction below, so the reduced min and max
        // reach only the viewer and the AI.
        NetworkchoiceMin = min;
        NetworkchoiceMax = max;
        // Example: min 2 with one option sets choiceFailed, shows min 1 and max 1, and adds " (No
        // valid targets)" to the message.
        if (options.Count < min)
        {
            NetworkchoiceFailed = true;
            min = options.Count;
            max = options.Count;
            message = message + " (No valid targets)";
            Debug.Log("Not enough options for ChooseCardsFromListWithDeckViewer");
        }
        // With nothing to show at all, the choice ends at once as failed.
        if (allTargets.Count == 0)
        {
            NetworkchoiceFailed = true;
            NetworkmakingChoice = false;
            yield break;
        }
        NetworkmakingChoice = true;
        NetworkchoiceUsingDeckViewer = true;
        cardChoiceOptions.Clear();
        foreach (DeckCard card in options)
        {
            cardChoiceOptions.Add(card);
        }

        if (isAI)
        {
            // The AI branch does not wait on makingChoice here and does not open the viewer; the
            // AI is told whether the choice is optional through min == 0.
            ai.ChooseEffectTargets(options, aiSettings, min == 0, max, effectOwner);
        } else
        {
            searchOpen = true;
            if (min <= 1 && max == 1)
            {
                if (game.gameMode == GameManager.GameMode.Online)
                {
                    // allTargets goes to the viewer along with the selectable options.
                    myNetworkPlayer.Target_OpenDeckViewerTargets(options, allTargets, DeckViewMode.SelectSingle, message, min, max);
                }
                else
                {
                    ui.OpenDeckViewer(options, allTargets, DeckViewMode.SelectSingle, message, min, max);
                }
            }
            else
            {
                if (game.gameMode == GameManager.GameMode.Online)
                {
                    myNetworkPlayer.Target_OpenDeckViewerTargets(options, allTargets, DeckViewMode.SelectMultiple, message, min, max);
                }
                else
                {
                    ui.OpenDeckViewer(options, allTargets, DeckViewMode.SelectMultiple, message, min, max);
                }
            }
            yield return new WaitWhile(() => makingChoice);
            foreach (DeckCard card in cardChoiceOptions)
            {
                if (game.gameMode == GameManager.GameMode.Online)
                {
                    myNetworkPlayer.Target_SetCardSelectable(card, false);
                    myNetworkPlayer.Target_SetCardSelected(card, false);
                }
                else
                {
                    card.selectable = false;
                    card.selected = false;
                }
            }
        }
    }

    public void ZoneClicked(CardZone zone)
    {
        // Clicks count only on a zone that can be chosen, while a slot is being chosen and no
        // yes/no question is open.
        if (zone.canBeChosen && choosingSlot && !answeringQuestion)
        {
            // Occupied means the zone holds at least one card.
            if (showWarningWhenSelectingOccupiedSlot && zone.size > 0)
            {
                StartCoroutine(OverplayWarningCoroutine(zone));
            } else
            {
                chosenSlot = zone;
                NetworkchoosingSlot = false;
            }
        }
    }

    IEnumerator OverplayWarningCoroutine(CardZone zone)
    {
        yield return StartCoroutine(AskYesNoQuestion("Do you want to play over this card?", null, null, null, null));
        // Waits until the question is answered; a "no" leaves choosingSlot set, so the player can
        // click another zone.
        yield return new WaitUntil(() => !answeringQuestion);
        if (yesNoAnswer)
        {
            chosenSlot = zone;
            NetworkchoosingSlot = false;
        }
    }

    public void DoneButtonClicked()
    {
        if (game.gameMode == GameManager.GameMode.Online)
        {
            // Online forwards the click as a command and skips the local handling.
            myNetworkPlayer.Cmd_DoneButtonClicked();
            return;
        }
        // Ends the choice only if the selection count is within the inclusive bounds.
        if (selectedCards.Count >= choiceMin && selectedCards.Count <= choiceMax)
        {
            NetworkmakingChoice = false;
            NetworkchoiceFailed = false;
            ui.HandDoneButtonVisible(false);
            ui.ClockDoneButtonVisible(false);
            ui.SetMessage("");
            ui.CloseDeckViewer();
        }
        // An open search viewer is closed and the choice ended even when the count check above
        // failed.
        if (searchOpen)
        {
            searchOpen = false;
            NetworkmakingChoice = false;
            ui.CloseDeckViewer();
        }
        // Set on every offline click, including ones that end no choice.
        endCounterStep = true;
    }

    public void ChangePhaseButtonClicked()
    {
        // Both flags are read elsewhere; the encore flag is also cleared in Update once no stage
        // card is reversed.
        quitCurrentPhase = true;
        doingEncorePhase = false;
    }

    public void CancelButtonClicked()
    {
        if (game.gameMode == GameManager.GameMode.Online)
        {
            myNetworkPlayer.CancelButtonClicked();
            return;
        }
        NetworkchoosingSlot = false;
        // A null chosenSlot with choosingSlot cleared is the cancelled result.
        chosenSlot = null;
    }

    public void OnEndPhase()
    {
        // End-of-turn hooks run for stage cards, memory cards and only the top clock card.
        foreach (DeckCard card in GetCardsInLocation(GameLocation.Stage))
        {
            card.OnEndMyTurn();
        }
        foreach (DeckCard card in GetCardsInLocation(GameLocation.Memory))
        {
            card.OnEndMyTurn();
        }
        if (clock.topCard != null)
        {
            clock.topCard.OnEndMyTurn();
        }
        // Each counter drops by one and stops at zero.
        if (encoreBlockedCount > 0)
        {
            encoreBlockedCount--;
        }
        if (eventsBlockedCount > 0)
        {
            eventsBlockedCount--;
        }
        if (actBlockedCount >0)
        {
            actBlockedCount--;
        }
        backupBlocked = false;
        climaxBlocked = false;
    }

    public void OnOpponentsEndPhase()
    {
        foreach (DeckCard card in GetCardsInLocation(GameLocation.Stage))
        {
            card.OnEndOpponentsTurn();
        }
        foreach (DeckCard card in GetCardsInLocation(GameLocation.Memory))
        {
            card.OnEndOpponentsTurn();
        }
        if (clock.topCard != null)
        {
            clock.topCard.OnEndOpponentsTurn();
        }
        if (encoreBlockedCount > 0)
        {
            // A count of 1 stays through the opponent's end phase while the opponent has extra
            // turns; a count of 2 still drops to 1.
            if (opponent.extraTurns == 0 || encoreBlockedCount > 1)
            {
                encoreBlockedCount--;
            }
        }
        if (eventsBlockedCount > 0)
        {
            if (opponent.extraTurns == 0 || eventsBlockedCount > 1)
            {
                eventsBlockedCount--;
            }
        }
        if (actBlockedCount > 0)
        {
            if (opponent.extraTurns == 0 || actBlockedCount > 1)
            {
                actBlockedCount--;
            }
        }
        // climaxBlocked is not reset on the opponent's end phase.
        backupBlocked = false;
    }

    public CardZone[] centerStage
    {
        get
        {
            // A new array is built on each call, in left, middle, right order; stage lists the
            // center zones before the back zones.
            return new CardZone[] { leftCenterStage, middleCenterStage, rightCenterStage };
        }
    }

    public CardZone[] backStage
    {
        get
        {
            return new CardZone[] { leftBackstage, rightBackstage };
        }
    }

    public CardZone[] stage
    {
        get 
        { 
            return new CardZone[] {leftCenterStage, middleCenterStage, rightCenterStage, leftBackstage, rightBackstage };
        }
    }

    public Player opponent
    {
        get
        {
            // The other player is the defending player when this is the turn player, and the turn
            // player otherwise.
            if (game.turnPlayer == this)
            {
                return game.defendingPlayer;
            } else
            {
                return game.turnPlayer;
            }
        }
    }

    public int level
    {
        // The level is the number of cards in the level zone.
        get { return levelZone.size; }
    }

    public int totalDamage
    {
        // Example: level 2 with 3 cards in clock gives 2 * 7 + 3 = 17.
        get { return level * 7 + clock.size; }
    }

    public int brainstormedClimaxes;
    public bool directAttacking;
    public DeckCard battleOpponentReplacement;
    /// <summary>
    /// Set by ChangePhaseButtonClicked; endCounterStep is set by DoneButtonClicked.
    /// </summary>
    public bool quitCurrentPhase;
    public bool endCounterStep;
    public bool doingEncorePhase;
    [System.NonSerialized]
    public bool FTDSRoutineRunning = false;
}
