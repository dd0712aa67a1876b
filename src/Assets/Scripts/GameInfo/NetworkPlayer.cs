/*
 * Connects one player's client to the authoritative server game through Mirror. On the owning
 * client, OnStartLocalPlayer builds a deck string and sends it with a sleeve name through
 * Cmd_Join, and the server hands this object to GameManagerNetworking. The server later calls
 * Target_CreateReferences, which ties this object to its Player and PlayerUI; the other Target_
 * methods read ui or myPlayer and depend on that call. Clicks and answers go back as Cmd_ methods,
 * which run Player logic on the server. Custom sleeve images travel between the two clients in
 * segments of at most 16000 bytes, relayed by netManager and put back together in
 * Target_ReceiveSegmentedByteForSleeveImage.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using UnityEngine.UI;
using TMPro;
using System.IO;

public class NetworkPlayer : NetworkBehaviour
{
    /// <summary>
    /// Set on the server in OnStartServer and Cmd_Join, and on the owning client in
    /// Target_CreateReferences; the chat and sleeve relay commands call through it.
    /// </summary>
    protected GameManagerNetworking netManager;
    GameManager game;
    /// <summary>
    /// Written on the client by Target_CreateReferences and passed as the requester or responder
    /// flag in the sleeve-data requests and responses.
    /// </summary>
    [SyncVar]
    public bool isSecondPlayer;
    /// <summary>
    /// Assigned on the server by Cmd_Join and Cmd_ChangeSleevesForRematch; as a SyncVar it is then
    /// sent out to clients.
    /// </summary>
    [SyncVar]
    public string sleeveFileName = "";
    public Player myPlayer;
    /// <summary>
    /// Holds either the saved deck file string or card ids separated by newlines, depending on
    /// which branch of OnStartLocalPlayer built it; Cmd_AcceptRematch replaces it for the next
    /// game.
    /// </summary>
    public string deckString;
    public PlayerUI ui;
    /// <summary>
    /// These five option flags live on the server and copy the client's UI toggles through
    /// Cmd_UpdateCheckboxes.
    /// </summary>
    public bool useEncore3;
    public bool chooseEncoreOrder;
    public bool skipCounterStep;
    public bool askBeforeOptionalDraw;
    public bool askToEncoreOverplay;
    /// <summary>
    /// Set only by the rematch commands below; accepting and refusing each clear or set the other
    /// so both are never true at once.
    /// </summary>
    public bool rematchAccepted = false;
    public bool rematchRefused = false;
    public SoundEffectFactory soundEffectFactory;
    public BGMLoader bgmPlayer;

    /// <summary>
    /// Reassembly state for an incoming opponent sleeve; the first segment of a transfer creates
    /// the array, and it is cleared once every slot is filled.
    /// </summary>
    private bool receivingSleeveData;
    private ReceivedImageDataSegment[] sleeveDataReceived;

    /// <summary>
    /// Runs on every instance, server and clients alike, so the sound and music helpers are found
    /// before any RPC uses them.
    /// </summary>
    void Awake()
    {
        game = FindObjectOfType<GameManager>();
        soundEffectFactory = FindObjectOfType<SoundEffectFactory>();
        bgmPlayer = FindObjectOfType<BGMLoader>();
    }

    /// <summary>
    /// Wraps each segment so that a null array slot means that segment has not arrived yet.
    /// </summary>
    private class ReceivedImageDataSegment
    {
        public byte[] data;
    }


    /// <summary>
    /// Runs on the server only; it finds the networking manager that the relay commands use.
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();
        netManager = FindObjectOfType<GameManagerNetworking>();
        Debug.Log("Start server NetworkPlayer");
    }

    /// <summary>
    /// Runs on the server and stores the deck and sleeve sent by the owning client before it
    /// registers the player with GameManagerNetworking.
    /// </summary>
    [Command]
    protected void Cmd_Join(NetworkPlayer me, string deckString, string sleeveName)
    {
        this.deckString = deckString;

        sleeveFileName = sleeveName;
        // The managers are looked up again here, so the command does not rely on the values cached
        // by OnStartServer or Awake.
        netManager = FindObjectOfType<GameManagerNetworking>();
        game = FindObjectOfType<GameManager>();

        netManager.PlayerJoins(me);
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        Debug.Log("On Start Client");
    }

    /// <summary>
    /// Runs only on the client that owns this object and sends the join request exactly once per
    /// connection.
    /// </summary>
    public override void OnStartLocalPlayer()
    {
        Debug.Log("On Start Local Player");
        string deckString;
        string sleeveName = "";
        MainMenuSingleton singleton = FindObjectOfType<MainMenuSingleton>();
        // When there is no menu singleton or no deck has been chosen, the deck comes from the
        // scene Player's deckFile and the sleeve name stays empty.
        if (singleton && singleton.myDeckName != "")
        {
            string deckName = singleton.myDeckName;
            Debug.Log("Deck Name: " + deckName);
            deckString = DeckSavingAndLoading.GetDeckFileString(deckName);
            Debug.Log(deckString);
            sleeveName = DeckSavingAndLoading.GetSleeveName(deckName);
        }
        else
        {
            // The fallback deck string is each card id followed by a newline; ids A and B give
            // "A\nB\n".
            List<WeissCard> cardList = CardLibrary.ReadDeck(FindObjectOfType<Player>().deckFile);
            deckString = "";
            foreach (WeissCard card in cardList)
            {
                deckString += card.id + "\n";
            }
        }
        Cmd_Join(this, deckString, sleeveName);
    }

    /// <summary>
    /// ClientRpc plays the sound on every client, while the TargetRpc versions below play it only
    /// on the client that owns this player.
    /// </summary>
    [ClientRpc]
    public void Rpc_PlaySound(int soundId)
    {
        soundEffectFactory.playSound(soundId);
    }
    [ClientRpc]
    public void Rpc_PlaySoundAtPoint(int soundId)
    {
        soundEffectFactory.playSoundAtPoint(soundId);
    }
    [TargetRpc]
    public void Rpc_PlaySoundTarget(int soundId)
    {
        soundEffectFactory.playSound(soundId);
    }
    [TargetRpc]
    public void Rpc_PlaySoundAtPointTarget(int soundId)
    {
        soundEffectFactory.playSoundAtPoint(soundId);
    }

    /// <summary>
    /// Music changes are sent to one client at a time, so each player's background music can be set
    /// on its own.
    /// </summary>
    [TargetRpc]
    public void Rpc_ChangeBGM(int musicNumber)
    {
        bgmPlayer.ChangeBGM(musicNumber);
    }
    [TargetRpc]
    public void Rpc_StopBGM()
    {
        bgmPlayer.StopBGM();
    }
    [TargetRpc]
    public void Rpc_RestartBGM()
    {
        bgmPlayer.RestartBGM();
    }

    /// <summary>
    /// Turns the camera pivot by 180 degrees of yaw so that the second player sees the board from
    /// the opposite side.
    /// </summary>
    [TargetRpc]
    public void Target_RotateP2Camera(NetworkConnection receiver)
    {
        //for player 2
        GameObject.Find("CameraPivot").transform.rotation = Quaternion.Euler(21.77f, 180, 0f);
    }

    

    /// <summary>
    /// Must reach the client before the other UI RPCs, since those read ui and myPlayer, which stay
    /// unset until here.
    /// </summary>
    [TargetRpc]
    public void Target_CreateReferences(NetworkConnection target, Player player, bool isPlayer2)
    {
        //get references to all important objects
        netManager = FindObjectOfType<GameManagerNetworking>();
        game = FindObjectOfType<GameManager>();
        myPlayer = player;
        game.localPlayer = myPlayer;
        myPlayer.myNetworkPlayer = this;
        ui = FindObjectOfType<PlayerUI>();
        myPlayer.ui = ui;
        ui.Setup(myPlayer);
        // Sends the current toggle states straight away, so the server's option flags match the UI
        // from the start of play.
        UpdateCheckboxes();

        //hide the hand size text
        Transform handSizeText = myPlayer.transform.Find("HandSizeText");
        if (handSizeText)
        {
            handSizeText.gameObject.SetActive(false);
        }

        isSecondPlayer = isPlayer2;
        Debug.Log("Created references");
    }

    /// <summary>
    /// This setter and the ones after it pass straight to PlayerUI on the owning client.
    /// </summary>
    [TargetRpc]
    public void Target_SetUIMessage(string message)
    {
        ui.SetMessage(message);
    }

    [TargetRpc]
    public void Target_SetHandDoneButtonVisible(bool vis)
    {
        ui.HandDoneButtonVisible(vis);
    }
    [TargetRpc]
    public void Target_SetHandDoneButtonEnabled(bool state)
    {
        ui.HandDoneButtonEnabled(state);
    }

    [TargetRpc]
    public void Target_SetClockDoneButtonVisible(bool vis)
    {
        ui.ClockDoneButtonVisible(vis);
    }

    [TargetRpc]
    public void Target_SetClockButtonText(string text)
    {
        ui.SetClockButtonText(text);
    }
    [TargetRpc]
    public void Target_SetCancelButtonVisible(bool vis)
    {
        ui.cancelButton.gameObject.SetActive(vis);
    }

    /// <summary>
    /// Changes only the client's copy of the flag, which affects how that card appears and acts
    /// locally.
    /// </summary>
    [TargetRpc]
    public void Target_SetCardSelectable(DeckCard card, bool state)
    {
        card.selectable = state;
    }

    [TargetRpc]
    public void Target_SetCardSelected(DeckCard card, bool state)
    {
        card.selected = state;
    }

    /// <summary>
    /// While a search is open, a direct card click is ignored unless it came from a button; the
    /// done buttons are refreshed after every click while a choice is pending.
    /// </summary>
    [Command]
    public void Cmd_CardClicked(DeckCard card, bool fromButton = false)
    {
        if (!myPlayer.searchOpen || fromButton)
        {
            myPlayer.CardClicked(card);
        }

        //if waiting for the player to select a card, then update the display for the done button (clock done or hand done)
        if (myPlayer.makingChoice)
        {
            myPlayer.UpdateStateOfDoneButtons();
        }

    }

    [Command]
    public void Cmd_DoneButtonClicked()
    {
        myPlayer.DoneButtonClicked_Online();
    }

    /// <summary>
    /// Leaving out the text when hiding the button also clears its label.
    /// </summary>
    [TargetRpc]
    public void Target_SetPhaseButton(bool visible, string text = "")
    {
        ui.PhaseButtonVisible(visible);
        ui.SetPhaseButtonText(text);
    }
    [TargetRpc]
    public void Target_SetPhaseButtonEnabled(bool state)
    {
        ui.PhaseButtonEnabled(state);
    }

    /// <summary>
    /// Like the other [Client] methods here, this logs a warning and does nothing when no client is
    /// running.
    /// </summary>
    [Client]
    public void UpdateCheckboxes()
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void NetworkPlayer::UpdateCheckboxes()' called when client was not active");
        }
        else
        {
            Cmd_UpdateCheckboxes(ui.encore3Toggle.isOn, ui.selectEncoreOrderToggle.isOn, ui.skipCounterStepToggle.isOn, ui.askBeforeOptionalToggle.isOn, ui.encoreOverlayToggle.isOn);
        }
    }

    /// <summary>
    /// The argument order matches the toggles read in UpdateCheckboxes: encore 3, encore order,
    /// skip counter, optional draw, encore overplay.
    /// </summary>
    [Command]
    void Cmd_UpdateCheckboxes(bool encore3, bool encoreOrder, bool skipCounter, bool optionalDraw, bool encoreOverplay)
    {
        useEncore3 = encore3;
        chooseEncoreOrder = encoreOrder;
        skipCounterStep = skipCounter;
        askBeforeOptionalDraw = optionalDraw;
        askToEncoreOverplay = encoreOverplay;
    }

    /// <summary>
    /// The UnityAction array is left empty, and a listener is added to each returned button instead
    /// so that the click goes to the server.
    /// </summary>
    [TargetRpc]
    public void Target_OpenActionList(string[] labels, string[] descriptions)
    {
        UnityEngine.Events.UnityAction[] actionButtons = new UnityEngine.Events.UnityAction[labels.Length];
        List < Button > buttons = ui.OpenActionList(labels, actionButtons, descriptions);
        for (int i = 0; i < buttons.Count; i++)
        {
            // The loop index is copied, so each lambda keeps its own button number rather than the
            // final value of i.
            int num = i;
            buttons[i].onClick.AddListener(delegate { ButtonEventFunction(num); });
        }
    }

    /// <summary>
    /// Locks further clicks before the command is sent and closes the list, so the same list cannot
    /// be answered twice.
    /// </summary>
    [Client]
    void ButtonEventFunction(int num)
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void NetworkPlayer::ButtonEventFunction(System.Int32)' called when client was not active");
            return;
        }
        myPlayer.clicksLocked = true;
        Cmd_ActionButtonClicked(num);
        ui.CloseActionList();
    }

    [Command]
    void Cmd_ActionButtonClicked(int num)
    {
        myPlayer.ActionListButtonClicked(num);
    }

    [TargetRpc]
    public void Target_DisplayBigText(string text, float time)
    {
        ui.DisplayBigText(text, time);
    }

    /// <summary>
    /// A click on a zone first counts as a click on its top card, if there is one, and then as a
    /// zone click; an empty zone gets only the zone click.
    /// </summary>
    [Command]
    public void Cmd_ZoneClicked(CardZone zone)
    {
        if(zone.topCard != null)
        {
            myPlayer.CardClicked(zone.topCard);
        }
        myPlayer.ZoneClicked(zone);
    }

    [Client]
    public void CancelButtonClicked()
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void NetworkPlayer::CancelButtonClicked()' called when client was not active");
            return;
        }
        Cmd_CancelButtonClicked();
    }

    /// <summary>
    /// Cancelling ends slot selection on the server by clearing the flag and the chosen slot.
    /// </summary>
    [Command]
    void Cmd_CancelButtonClicked()
    {
        myPlayer.NetworkchoosingSlot = false;
        myPlayer.chosenSlot = null;
    }

    [Client]
    public void ChangePhaseButtonClicked()
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void NetworkPlayer::ChangePhaseButtonClicked()' called when client was not active");
            return;
        }
        Cmd_ChangePhaseButtonClicked();
    }

    /// <summary>
    /// The confirmation runs as a coroutine on the Player's own object.
    /// </summary>
    [Command]
    void Cmd_ChangePhaseButtonClicked()
    {
        myPlayer.StartCoroutine(myPlayer.PhaseChangeConfirmation());
    }

    /// <summary>
    /// The shared yes and no buttons lose their old listeners first, so an answer to an earlier
    /// question cannot send a second response.
    /// </summary>
    [TargetRpc]
    public void Target_AskYesNoQuestion(string question)
    {
        ui.yesNoQuestionBox.SetActive(true);
        ui.noButton.onClick.RemoveAllListeners();
        ui.noButton.onClick.AddListener(() => {
            Cmd_YesNoQuestionAnswer(false);
            ui.yesNoQuestionBox.SetActive(false);
        });
        ui.yesButton.onClick.RemoveAllListeners();
        ui.yesButton.onClick.AddListener(() => {
            Cmd_YesNoQuestionAnswer(true);
            ui.yesNoQuestionBox.SetActive(false);
        });
        ui.yesNoQuestionText.SetText(question);
    }

    /// <summary>
    /// Each choice button sends its own index, which is captured through a copy of i, after it
    /// closes the multiple-choice panel.
    /// </summary>
    [TargetRpc]
    public void Target_AskMultipleChoiceQuestion(string question, string[] choices)
    {
        Button[] choiceButtons = ui.AskMultipleChoiceQuestion(question, choices);
        for (int i = 0; i < choiceButtons.Length; i++)
        {
            choiceButtons[i].onClick.RemoveAllListeners();
            int num = i;
            choiceButtons[i].onClick.AddListener(() => {
                ui.CloseMultipleChoice();
                Cmd_MultipleChoiceQuestionAnswer(num);
            });
        }
    }

    [Command]
    public void Cmd_YesNoQuestionAnswer(bool answer)
    {
        if (answer)
        {
            myPlayer.YesButtonClicked();
        }
        else
        {
            myPlayer.NoButtonClicked();
        }
    }

    [Command]
    public void Cmd_MultipleChoiceQuestionAnswer(int num)
    {
        myPlayer.MultipleChoiceButtonClicked(num);
    }

    /// <summary>
    /// Before the viewer opens, the selected flag is cleared on every card of both players, so an
    /// earlier selection does not carry over.
    /// </summary>
    [TargetRpc]
    public void Target_OpenDeckViewer(List<DeckCard> options, DeckViewMode mode, string message, int min, int max, CardZone zone = null, bool revealFromBottom = false)
    {
        foreach (DeckCard card in myPlayer.myCards)
        {
            card.selected = false;
        }
        foreach (DeckCard card in myPlayer.opponent.myCards)
        {
            card.selected = false;
        }
        ui.OpenDeckViewer(options, mode, message, min, max, zone, revealFromBottom);
    }

    [TargetRpc]
    public void Target_OpenDeckViewerTargets(List<DeckCard> options, List<DeckCard> allTargets, DeckViewMode mode, string message, int min, int max)
    {
        foreach (DeckCard card in myPlayer.myCards)
        {
            card.selected = false;
        }
        foreach (DeckCard card in myPlayer.opponent.myCards)
        {
            card.selected = false;
        }
        ui.OpenDeckViewer(options, allTargets, mode, message, min, max);
    }

    /// <summary>
    /// The local close and the server-driven Target_CloseDeckViewer both lock clicks before they
    /// close the viewer.
    /// </summary>
    [Client]
    public void CloseDeckViewer()
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void NetworkPlayer::CloseDeckViewer()' called when client was not active");
            return;
        }
        myPlayer.clicksLocked = true;
        ui.CloseDeckViewer();
    }

    [TargetRpc]
    public void Target_CloseDeckViewer()
    {
        myPlayer.clicksLocked = true;
        ui.CloseDeckViewer();
    }

    /// <summary>
    /// Flips the card and moves it into its owner's scry area, then records it in selectedCards;
    /// both coroutines run on the Player's object.
    /// </summary>
    [Command]
    public void Cmd_DeckViewer_FlipCard(DeckCard card, bool faceUp)
    {
        myPlayer.StartCoroutine(card.Flip(faceUp));
        myPlayer.StartCoroutine(CardZone.MoveCard(card, card.Networkowner.scryArea, false, !faceUp, faceUp, true));
        myPlayer.selectedCards.Add(card);
    }

    /// <summary>
    /// Milling turns the card face up, sends it to its owner's waiting room and records it as
    /// selected.
    /// </summary>
    [Command]
    public void Cmd_DeckViewer_MillCard(DeckCard card)
    {
        myPlayer.StartCoroutine(card.Flip(true));
        myPlayer.StartCoroutine(CardZone.MoveCard(card, card.Networkowner.waitingRoom, false, false, false, true));
        myPlayer.selectedCards.Add(card);
    }

    [TargetRpc]
    public void Target_SetAutoDescriptionText(string text)
    {
        ui.SetAutoDescriptionText(text);
    }

    [TargetRpc]
    public void Target_AnimateTriggerIcon(TriggerIcon icon)
    {
        ui.AnimateTriggerIcon(icon);
    }

    [Command]
    public void Cmd_ReorderSwapCards(DeckCard card1, DeckCard card2)
    {
        myPlayer.StartCoroutine(CardZone.SwapIndividualCards(card1, card2));
    }

    [TargetRpc]
    public void Target_SetPhaseText(string txt)
    {
        ui.phaseText.SetText(txt);
    }

    /// <summary>
    /// Shows text only if the UI has a hover description object.
    /// </summary>
    [Client]
    public void SetHoverText(GameObject hoverHandlerObject, string txt)
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void NetworkPlayer::SetHoverText(UnityEngine.GameObject,System.String)' called when client was not active");
            return;
        }
        if (ui.hoverDescription)
        {
            ui.hoverDescription.Show(hoverHandlerObject, txt);
        }
    }
    /// <summary>
    /// Hides the text only while this object is still the current hover target, so leaving one
    /// object does not clear text that a newer hover has shown.
    /// </summary>
    [Client]
    public void HideHoverText(GameObject hoverHandlerObject)
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void NetworkPlayer::HideHoverText(UnityEngine.GameObject)' called when client was not active");
            return;
        }
        if(ui.hoverDescription)
        {
            if(ui.hoverDescription.currentHover == hoverHandlerObject)
            {
                ui.hoverDescription.Hide();
            } 
        }
    }

    [TargetRpc]
    public void Target_HighlightZone(CardZone zone, bool state)
    {
        zone.highlighted = state;
    }

    /// <summary>
    /// Shows one clickable tile per pending effect. The three arrays are read at the same index, so
    /// they must be the same length.
    /// </summary>
    [TargetRpc]
    public void Target_ChooseEffectToResolveFirst(DeckCard[] cards, string[] descriptions, GameLocation[] gameLocations)
    {
        ui.SetMessage("Choose which effect to resolve first");
        List<EffectOrderChoice> choices = new List<EffectOrderChoice>();
        int count = 0;
        for(int i = 0; i < cards.Length; i++)
        {
            EffectOrderChoice choice = Instantiate(ui.EffectResolutionOrderChoicePrefab, ui.transform);
            choices.Add(choice);
            // The count goes up before the grid position is worked out: the first tile gets count
            // 1, column 1, row 0 and a corner at (0.12, 0.2); the fourth gets count 4, column 0,
            // row 1 and a corner at (0, 0.4).
            count++;
            int columnNumber = count % 4;
            int rowNumber = count / 4;
            UIObjectScalerType2 scaler = choice.GetComponent<UIObjectScalerType2>();
            if (scaler)
            {
                scaler.size = new Vector2(0.1f, 0.1f);
                scaler.topLeftCorner = new Vector2(0.12f * columnNumber, 0.2f + 0.2f * rowNumber);
            }
            Button button = choice.GetComponentInChildren<Button>();
            TMP_Text choiceDescription = choice.GetComponentInChildren<TMP_Text>();
            choice.card = cards[i];
            choice.onlineActionNumber = i;
            choice.cardImage.texture = CardLibrary.GetImage(cards[i].GetIdentity());
            choiceDescription.SetText(CardLibrary.TryTranslatingTraits(descriptions[i]));
            choice.SetPositionIcon(gameLocations[i]);
            // Clicking any tile sends its index and destroys every tile in the shared list, then
            // clears the message; the list is copied with ToArray while it is looped over.
            button.onClick.AddListener(() => {
                Cmd_ChooseEffectResponse(choice.onlineActionNumber);
                foreach (EffectOrderChoice c in choices.ToArray())
                {
                    Destroy(c.gameObject);
                }
                ui.SetMessage("");
            });
        }
    }

    /// <summary>
    /// The index chooses from the action list that the server prepared for this choice, so it must
    /// match the order in which the tiles were built.
    /// </summary>
    [Command]
    void Cmd_ChooseEffectResponse(int choice)
    {
        myPlayer.game.selectedAction = myPlayer.actionsToChooseFromOnline[choice];
    }

    /// <summary>
    /// For player 2 the text is turned 180 degrees, so it faces that player's rotated camera.
    /// </summary>
    [TargetRpc]
    public void Target_Create3DText(Vector3 position, string text)
    {
        Quaternion rotation;
        if (myPlayer.isPlayer2)
        {
            rotation = Quaternion.Euler(0, 180, 0);
        }
        else
        {
            rotation = Quaternion.identity;
        }
        game.Create3DText(position, rotation, text);
    }

    [TargetRpc]
    public void Target_CreatePulseEffect(Vector3 cardPos, PulseEffect.PulseEffectType effectType)
    {
        game.CreatePulseEffect(cardPos, effectType);
    }

    [TargetRpc]
    public void Target_SetInstructionText(string text)
    {
        ui.costInstructionBox.SetActive(true);
        ui.costInstructionText.SetText(text);
    }
    [TargetRpc]
    public void Target_HideInstructionText()
    {
        ui.costInstructionBox.SetActive(false);
    }

    public override void OnStopServer()
    {
        base.OnStopServer();
    }

    public override void OnStopClient()
    {
        base.OnStopClient();
    }

    ////Option to Rematch
    [TargetRpc]
    public void Target_OpenRematchWindow()
    {
        // The true argument lets FindObjectOfType find the window while it is inactive.
        RematchWindow window = FindObjectOfType<RematchWindow>(true);
        if (window)
        {
            window.Open(this);
        }
    }
    /// <summary>
    /// The rematch commands only set flags and data on the server; they do not start anything
    /// themselves.
    /// </summary>
    [Command]
    public void Cmd_RefuseRematch()
    {
        rematchRefused = true;
        rematchAccepted = false;
    }
    [Command]
    public void Cmd_AcceptRematch(string deckString)
    {
        rematchAccepted = true;
        this.deckString = deckString;
    }
    [Command]
    public void Cmd_ChangeSleevesForRematch(string fileName)
    {
        sleeveFileName = fileName;
    }
    [Command]
    public void Cmd_UnreadyForRematch()
    {
        rematchAccepted = false;
    }

    /// <summary>
    /// If the game is still running, every coroutine on the game is stopped and the opponent is
    /// declared the winner; if starting that throws, or the game has already ended, the game
    /// returns to the main menu.
    /// </summary>
    [Command]
    public void Cmd_Surrender()
    {
        Debug.Log("Player surrenders");
        if (!game.gameEnded)
        {
            game.StopAllCoroutines();
            try
            {
                game.StartCoroutine(game.DeclareWinner(myPlayer.opponent, true));
            }
            catch
            {
                game.ReturnToMainMenu();
            }
            
        }
        else
        {
            game.ReturnToMainMenu();
        }
        
    }
    [TargetRpc]
    public void Target_ResetUIForRematch()
    {
        // Hides the rematch window before the rest of the UI is reset for the new game.
        RematchWindow window = FindObjectOfType<RematchWindow>(true);
        if (window)
        {
            window.gameObject.SetActive(false);
        }
        ui.ResetForRematch();
    }

    [TargetRpc]
    public void Target_OnMatchEnds()
    {
        // Closes every panel and locks clicks, so no input is sent after the match ends.
        ui.CloseEverything();
        myPlayer.clicksLocked = true;
    }

    //CHATBOX 
    [Command]
    public void Cmd_SendChat(string msg)
    {
        // The message is handed to netManager's relay, and other clients receive it through
        // Target_ReceiveChat.
        netManager.RelayChatMessage(msg);
    }

    [TargetRpc]
    public void Target_ReceiveChat(string msg)
    {
        // Received messages are dropped if the scene has no chat box.
        OnlineChat chat = FindObjectOfType<OnlineChat>();
        if (chat)
        {
            chat.PrintMessage(msg);
        }
    }

    //DROPDOWNS
    [TargetRpc]
    public void Target_DropdownChoice(string question, string[] choices)
    {
        myPlayer.ui.MakeDropdownChoice(question, choices);
    }

    /// <summary>
    /// The player's own sleeve is loaded from local files; the opponent's is requested over the
    /// network only if it cannot be loaded locally and the user allows opponent custom sleeves.
    /// </summary>
    [TargetRpc]
    public void Target_ApplySleeveTexture(string fileName, string opponentFileName)
    {
        //load sleeve texture locally
        myPlayer.LoadLocalSleeveTexture(fileName);
        if(!myPlayer.opponent.LoadLocalSleeveTexture(opponentFileName) && MainMenuSingleton.instance.opponentCustomSleevesVisible) //if we can't load the opponent's sleeve locally
        {
            Debug.Log("Requesting sleeve data from opponent.");
            Cmd_RequestOpponentSleeveData(opponentFileName, isSecondPlayer);
        }
    }

    //REQUESTING SLEEVE IMAGE DATA
    [TargetRpc]
    public void Target_RequestCustomSleeveRawImageData(string fileName)
    {
        //when this RPC is received, the sleeve data will need to be sent to the  server, which will relay the image to the other client. This is sent as numerous messages
        Debug.Log("RequestCustomSleeveRawImageData " + fileName);
        // Nothing is sent unless this user lets the opponent see custom sleeves.
        if (MainMenuSingleton.instance.myCustomSleevesVisibleToOpponent)
        {
            // Path.GetFileName keeps only the file name, so the read stays inside the Sleeves
            // folder under streaming assets.
            string path = Application.streamingAssetsPath + "/Sleeves/" + Path.GetFileName(fileName);

            if (File.Exists(path))
            {
                byte[] data = File.ReadAllBytes(path);
                Debug.Log("Sending sleeve data to opponent");
                // Each segment goes in its own command carrying its index and the total count,
                // which the receiver needs to put the file back together.
                List<byte[]> segments = SplitDataIntoSegments(data);
                for (int i = 0; i < segments.Count; i++)
                {
                    Cmd_SendSegmentedByteForSleeveImage(segments[i], i, segments.Count, isSecondPlayer);
                }
            }
            else
            {
                Debug.Log("File not found! " + path);
            }
        }
    }

    /// <summary>
    /// Cuts the data into 16000-byte pieces, and the last piece holds the remainder: 40000 bytes
    /// give three segments of 16000, 16000 and 8000. An empty array gives an empty list, so no
    /// segment is sent.
    /// </summary>
    private List<byte[]> SplitDataIntoSegments(byte[] data)
    {
        List<byte[]> split = new List<byte[]>();
        int fileLength = data.Length;
        int numSegments = (int)Mathf.Ceil(fileLength / (float)segmentSize);
        for (int i = 0; i < numSegments; i++)
        {
            
            int startingIndex = i*segmentSize;
            int endingIndex = Mathf.Min((i + 1) * segmentSize, fileLength); //make sure on the last index that it doesn't go over the array length
            byte[] seg = new byte[endingIndex - startingIndex];
            for(int j = 0; j < endingIndex - startingIndex; j++)
            {
                seg[j] = data[j + startingIndex];
            }
            split.Add(seg);

        }

        return split;
    }

    /// <summary>
    /// Adds up the segment lengths first so the whole array can be created once, then copies the
    /// segments in index order; every slot must be filled, which the caller checks before calling.
    /// </summary>
    private byte[] StitchDataSegments(ReceivedImageDataSegment[] split)
    {
        //calculate total length of byte array first
        int totalLength = 0;
        for(int i = 0; i < split.Length; i++)
        {
            totalLength += split[i].data.Length;
        }

        byte[] data = new byte[totalLength];
        int totalIndexNumber = 0;
        for(int i = 0; i < split.Length; i++)
        {
            for(int j = 0; j < split[i].data.Length; j++)
            {
                data[totalIndexNumber] = split[i].data[j];
                totalIndexNumber++;
            }
        }

        return data;
    }

    /// <summary>
    /// The flag tells the relay which player sent the request, so the server can ask the other
    /// client for the sleeve.
    /// </summary>
    [Command]
    public void Cmd_RequestOpponentSleeveData(string fileName, bool requestFromPlayer2)
    {
        netManager.RelaySleeveDataRequest(fileName, requestFromPlayer2);
    }

    /// <summary>
    /// The server only forwards each segment; the receiving client puts them back together.
    /// </summary>
    [Command]
    public void Cmd_SendSegmentedByteForSleeveImage(byte[] segment, int segmentNumber, int totalSegmentCount, bool responseFromPlayer2)
    {
        netManager.RelaySleeveDataResponseSegment(segment, segmentNumber, totalSegmentCount, responseFromPlayer2);
    }

    /// <summary>
    /// The largest size of one segment in bytes, used by SplitDataIntoSegments.
    /// </summary>
    private const int segmentSize = 16000; //16 KB limit
    /// <summary>
    /// Segments are stored at their own index, so they can arrive in any order. With three segments
    /// arriving as 2, 0 and 1, the sleeve is applied after the third. A segment whose total does
    /// not match the current array is dropped, and a repeated index overwrites the earlier one.
    /// </summary>
    [TargetRpc]
    public void Target_ReceiveSegmentedByteForSleeveImage(byte[] segment, int segmentNumber, int totalSegmentCount)
    {
        // Incoming sleeve data is ignored completely while this user hides opponent custom
        // sleeves.
        if (MainMenuSingleton.instance.opponentCustomSleevesVisible)
        {
            if (!receivingSleeveData)
            {
                receivingSleeveData = true;
                sleeveDataReceived = new ReceivedImageDataSegment[totalSegmentCount];
            }
            if(totalSegmentCount == sleeveDataReceived.Length)
            {
                sleeveDataReceived[segmentNumber] = new ReceivedImageDataSegment();
                sleeveDataReceived[segmentNumber].data = segment;
            }

            //check if all data has been received, and apply the sleeve to the local player that requested it
            bool allDataReceived = true;
            for(int i = 0; i < sleeveDataReceived.Length; i++)
            {
                if(sleeveDataReceived[i] == null)
                {
                    allDataReceived = false;
                }
            }

            if (allDataReceived)
            {
                // Clearing the state after the sleeve is applied lets a later transfer start with
                // a new array.
                myPlayer.LoadSleeveTextureFromOpponent(StitchDataSegments(sleeveDataReceived));
                sleeveDataReceived = null;
                receivingSleeveData = false;
            }
        }
       
    }

    [TargetRpc]
    public void Target_InGameMessage(string txt, DeckCard[] cardList)
    {
        // The message is skipped when no card list is sent; the array is copied into a new List
        // for the UI.
        if (cardList != null)
        {
            myPlayer.ui.InGameMessage(txt, new List<DeckCard>(cardList));
        }
    }
}
