/*
 * Drives one player's in-game HUD. Setup wires the buttons and toggles to the Player, sending
 * actions through the network player in online mode and to local coroutines otherwise. Transient
 * panels such as the action list, deck viewer, quick viewer and yes/no, multiple-choice and
 * dropdown questions are opened on request, tracked with open flags, and torn down by matching
 * close methods; CloseEverything runs them all for a rematch. Update shows the enlarged preview
 * while Alt is held and steps animated sprite-sheet artwork of the previewed card by moving the
 * uvRect of each image. In-game messages are kept in a list and stacked vertically, newest first.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Mirror;
using TMPro;
using UnityEngine.Events;
public class PlayerUI : MonoBehaviour
{
	/// <summary>
	/// Oldest message first: InGameMessage appends and InGameMessageExpires removes, and
	/// repositioning walks it from the end.
	/// </summary>
	public List<GameMessageEntry> allInGameMessages = new();
	/// <summary>
	/// Hides every button and optional panel at startup; optional references are null-checked, and
	/// the description text is cached here for SetAutoDescriptionText.
	/// </summary>
	private void Start()
	{
		this.phaseChangeButton.gameObject.SetActive(false);
		this.handDoneButton.gameObject.SetActive(false);
		this.clockDoneButton.gameObject.SetActive(false);
		if (this.autoDescriptionBox != null)
		{
			this.autoDescriptionText
				= this.autoDescriptionBox.GetComponentInChildren<TMP_Text>();
			this.autoDescriptionBox.SetActive(false);
		}
		if (this.cancelButton != null)
		{
			this.cancelButton.gameObject.SetActive(false);
		}
		if (this.bigText != null)
		{
			this.bigText.gameObject.SetActive(false);
		}
		if (this.quickViewer != null)
		{
			this.quickViewer.gameObject.SetActive(false);
		}
	}
	public void Update()
	{
		//whether or not we should display the zoom image
		if (this.zoomImage != null && this.zoomImage_Climax != null)
		{
			// Holding either Alt key shows exactly one enlarged copy of the preview texture, the
			// climax variant when viewingClimax is set, and hides the other.
			if (
				UnityEngine.Input.GetKey(UnityEngine.KeyCode.LeftAlt)
				|| UnityEngine.Input.GetKey(UnityEngine.KeyCode.RightAlt)
			)
			{
				if (this.viewingClimax)
				{
					this.zoomImage_Climax.gameObject.SetActive(true);
					this.zoomImage_Climax.texture = this.cardImage.texture;
					this.zoomImage.gameObject.SetActive(false);
				}
				else
				{
					this.zoomImage.gameObject.SetActive(true);
					this.zoomImage.texture = this.cardImage.texture;
					this.zoomImage_Climax.gameObject.SetActive(false);
				}
			}
			else
			{
				this.zoomImage.gameObject.SetActive(false);
				this.zoomImage_Climax.gameObject.SetActive(false);
			}
		}
		//update the image to display the right frame of animation
		if (this.viewingCard != null && this.viewingCard.animatedArtworkData != null)
		{
			// The artwork is a grid of frames read left to right, top row first. With 10 frames, 5
			// fps and 4 columns: rows = 3 and a loop lasts 2 s; at Time.time 3.1 the loop position
			// is 1.1 s, giving frame floor(1.1/2*10) = 5, row 3-1-1 = 1, column 1, so uvRect =
			// (0.25, 0.333, 0.25, 0.333).
			int frames = this.viewingCard.animatedArtworkData.frames;
			float framesPerSecond = this.viewingCard.animatedArtworkData.framesPerSecond;
			int columns = this.viewingCard.animatedArtworkData.columns;
			int rows = (int)Mathf.Ceil((float)frames / (float)columns);
			float totalTime = (float)frames / framesPerSecond;
			int time = (int)Mathf.Floor(
				(Time.time - Mathf.Floor(Time.time / totalTime) * totalTime) / totalTime * frames
			);
			// UV y grows upward, so the row index is flipped to make frame 0 come from the top row
			// of the sheet.
			int row = (rows - (time / columns)) - 1;
			int column = time % columns;
			this.zoomImage.uvRect = new Rect(1.0f / columns * column, 1.0f / rows * row, 1.0f / columns, 1.0f / rows);
			this.zoomImage_Climax.uvRect = new Rect(1.0f / columns * column, 1.0f / rows * row, 1.0f / columns, 1.0f / rows);
			this.cardImage.uvRect = new Rect(1.0f / columns * column, 1.0f / rows * row, 1.0f / columns, 1.0f / rows);
		}
		else
		{
			// Static art shows the whole texture.
			this.zoomImage.uvRect = new Rect(0, 0, 1, 1);
			this.zoomImage_Climax.uvRect = new Rect(0, 0, 1, 1);
			this.cardImage.uvRect = new Rect(0, 0, 1, 1);
		}
	}
	public UnityEngine.UI.Button phaseChangeButton;
	public UnityEngine.UI.Button handDoneButton;
	public UnityEngine.UI.Button clockDoneButton;
	public TextMeshProUGUI messageText;
	public DeckViewer deckViewerPrefab;
	[NonSerialized]
	public DeckViewer deckViewer;
	public RectTransform actionListPrefab;
	public TextMeshProUGUI cardDescriptionText;
	public TextMeshProUGUI cardNameText;
	public RawImage cardImage;
	public Player player;
	private GameObject openActionList;
	public bool deckViewerOpen;
	public GameObject yesNoQuestionBox;
	public UnityEngine.UI.Button yesButton;
	public UnityEngine.UI.Button noButton;
	public TextMeshProUGUI yesNoQuestionText;
	public UnityEngine.UI.Toggle askBeforeOptionalToggle;
	public UnityEngine.UI.Toggle skipCounterStepToggle;
	public UnityEngine.UI.Toggle encoreOverlayToggle;
	public UnityEngine.UI.Toggle encore3Toggle;
	public UnityEngine.UI.Toggle selectEncoreOrderToggle;
	public HoverDescription hoverDescription;
	public TriggerSymbolAnimation triggerSymbolAnimationPrefab;
	public Sprite soulIcon;
	public Sprite bookIcon;
	public Sprite bagIcon;
	public Sprite windIcon;
	public Sprite gateIcon;
	public Sprite doorIcon;
	public Sprite barIcon;
	public Sprite shotIcon;
	public Sprite standbyIcon;
	public Sprite choiceIcon;
	public GameObject autoDescriptionBox;
	private TMP_Text autoDescriptionText;
	public UnityEngine.UI.Button cancelButton;
	public EffectOrderChoice EffectResolutionOrderChoicePrefab;
	public TMP_Text bigText;
	public TMP_Text phaseText;
	public bool actionListOpen
	{
		get { return this._actionListOpen; }
	}
	public GameObject multipleChoiceQuestionBox;
	public UnityEngine.UI.Button multipleChoiceButtonPrefab;
	/// <summary>
	/// Buttons made by AskMultipleChoiceQuestion, kept until CloseMultipleChoice destroys them.
	/// </summary>
	private List<UnityEngine.UI.Button> multipleChoiceButtons
		= new List<UnityEngine.UI.Button>();
	public TMP_Text multipleChoiceQuestionText;
	public DeckViewer quickViewer;
	public bool quickViewOpen;
	public GameObject costInstructionBox;
	public TMP_Text costInstructionText;
	/// <summary>
	/// Must run before any button is clicked; unlike Start, it uses cancelButton without a null
	/// check, so that reference must be assigned.
	/// </summary>
	public void Setup(Player player)
	{
		this.player = player;
		this.phaseChangeButton.onClick.AddListener(
			call: () =>
			{
				// Online, the phase change goes through the network player; otherwise the Player
				// runs its confirmation coroutine directly.
				if (player.game.gameMode == GameManager.GameMode.Online)
				{
					player.myNetworkPlayer.ChangePhaseButtonClicked();
				}
				else
				{
					player.StartCoroutine(player.PhaseChangeConfirmation());
				}
			}
		);
		this.handDoneButton.onClick.AddListener(
			call: () => { this.player.DoneButtonClicked(); }
		);
		this.clockDoneButton.onClick.AddListener(
			call: () => { this.player.DoneButtonClicked(); }
		);
		this.cancelButton.onClick.AddListener(
			call: () => { this.player.CancelButtonClicked(); }
		);
		// Only in online mode does a change to any option toggle get reported, each one through
		// UpdateCheckboxes.
		if (this.player.game.gameMode == GameManager.GameMode.Online)
		{
			this.askBeforeOptionalToggle.onValueChanged.AddListener(
				a => { this.player.myNetworkPlayer.UpdateCheckboxes(); }
			);
			this.skipCounterStepToggle.onValueChanged.AddListener(
				a => { this.player.myNetworkPlayer.UpdateCheckboxes(); }
			);
			this.encore3Toggle.onValueChanged.AddListener(
				a => { this.player.myNetworkPlayer.UpdateCheckboxes(); }
			);
			this.encoreOverlayToggle.onValueChanged.AddListener(
				a => { this.player.myNetworkPlayer.UpdateCheckboxes(); }
			);
			this.selectEncoreOrderToggle.onValueChanged.AddListener(
				a => { this.player.myNetworkPlayer.UpdateCheckboxes(); }
			);
		}
		// Against the computer the chat panel, if present, is switched to AI debug use;
		// forcePlayerToBeAI only changes whether the extra log line is written.
		if (player.game.gameMode == GameManager.GameMode.Computer)
		{
			Debug.Log("is vs computer");
			if (this.chat != null)
			{
				if (MainMenuSingleton.instance.forcePlayerToBeAI)
				{
					this.chat.UseAsAIDebug();
					Debug.Log("Using chat as AI Debug");
				}
				else
				{
					this.chat.UseAsAIDebug();
				}
			}
		}
	}
	public void SetClockButtonText(string text)
	{
		// Passing true includes inactive children, so the label can be set while the button is
		// hidden.
		this.clockDoneButton.GetComponentInChildren<TextMeshProUGUI>(true).SetText(text);
	}
	public void PhaseButtonEnabled(bool state)
	{
		this.phaseChangeButton.interactable = state;
	}
	public void PhaseButtonVisible(bool state)
	{
		this.phaseChangeButton.gameObject.SetActive(state);
	}
	public void HandDoneButtonEnabled(bool state)
	{
		this.handDoneButton.interactable = state;
	}
	public void HandDoneButtonVisible(bool state)
    {
		this.handDoneButton.gameObject.SetActive(state);
	}
	public void ClockDoneButtonVisible(bool state)
	{
		this.clockDoneButton.gameObject.SetActive(state);
	}
	public void SetMessage(string txt)
    {
		// Trait names are translated before display, as in the question methods.
		txt = CardLibrary.TryTranslatingTraits(txt);
		this.messageText.SetText(txt);
    }
	public void SetPhaseButtonText(string txt)
	{
		this.phaseChangeButton.GetComponentInChildren<TextMeshProUGUI>(true)
			.SetText(txt);
	}
	public void CloseActionList()
	{
		// Calling this with no list open only clears the flag.
		if (this.openActionList != null)
		{
			Destroy(this.openActionList);
			this.openActionList = null;
		}
		this._actionListOpen = false;
	}
	private bool _actionListOpen;
	private bool quitConfirmationOpen;
	public List<UnityEngine.UI.Button> OpenActionList(
		string[] labels,
		UnityEngine.Events.UnityAction[] events,
		string[] descriptions
	)
	{
		// Only one action list exists at a time; any earlier list is destroyed first.
		this.CloseActionList();
		List<UnityEngine.UI.Button> buttons = new List<UnityEngine.UI.Button>();
		RectTransform actionList = Instantiate(
			original: this.actionListPrefab
		);
		actionList.SetParent(p: this.transform);
		actionList.position = Input.mousePosition;
		// The prefab's own button serves labels[0]; each further entry is a clone of it, up to the
		// shorter of labels and events.
		UnityEngine.UI.Button firstButton = actionList.GetComponentInChildren<UnityEngine.UI.Button>();
		buttons.Add(firstButton);
		for (int i = 1; i < labels.Length && i < events.Length; i++)
		{
			UnityEngine.UI.Button button
				= Instantiate(original: firstButton);
			button.transform.SetParent(p: actionList.transform);
			// Each clone sits i*34 units above the first button, e.g. the third entry at 68.
			button.GetComponent<RectTransform>()
				.position = firstButton.GetComponent<RectTransform>()
					.position + new Vector3(
						x: 0.0f,
						y: i * 34
					);
			button.GetComponentInChildren<TextMeshProUGUI>()
				.SetText(labels[i]);
			// A null event leaves that button with no action.
			if (events[i] != null)
			{
				button.onClick.AddListener(
					call: events[i]
				);
			}
			// Each new button is moved to the front of the sibling order, so later ones draw
			// beneath earlier ones.
			button.transform.SetSiblingIndex(0);
			ButtonHoverHandler bhh = button.GetComponent<ButtonHoverHandler>();
			if (bhh != null)
			{
				bhh.owner = this.player;
				// descriptions is read at the same index as the labels, so it needs at least as
				// many entries as buttons that carry a hover handler.
				bhh.descriptionText = descriptions[i];
			}
			buttons.Add(button);
		}
		firstButton.GetComponentInChildren<TextMeshProUGUI>().SetText(labels[0]);
		if (events[0] != null)
		{
			firstButton.onClick.AddListener(
				call: events[0]
			);
		}
		this.openActionList = actionList.gameObject;
		this._actionListOpen = true;
		// The returned list starts with the first button, followed by the clones in label order.
		return buttons;
	}
	public void OpenDeckViewer(
		List<DeckCard> options,
		DeckViewMode mode,
		string message,
		int min,
		int max,
		CardZone zone = null,
		bool revealFromBottom = false
	)
	{
		// Any open viewer is replaced; a new instance is made under this UI each time.
		if (this.deckViewerOpen)
		{
			this.CloseDeckViewer();
		}
		this.deckViewer = Instantiate<DeckViewer>(
			original: this.deckViewerPrefab,
			parent: this.transform
		);
		this.deckViewer.OpenSelectionBox(
			options: options,
			mode: mode,
			selectingPlayer: this.player,
			message: message,
			min: min,
			max: max,
			zone: zone,
			revealFromBottom: revealFromBottom
		);
		this.deckViewerOpen = true;
	}
	public void OpenDeckViewer(
		List<DeckCard> options,
		List<DeckCard> allTargets,
		DeckViewMode mode,
		string message,
		int min,
		int max
	)
	{
		if (this.deckViewerOpen)
		{
			this.CloseDeckViewer();
		}
		// This overload clears the selected flag on every option and passes the full target list
		// alongside the options.
		foreach (DeckCard card in options)
		{
			card.selected = false;
		}
		this.deckViewer = Instantiate<DeckViewer>(
			original: this.deckViewerPrefab,
			parent: this.transform
		);
		this.deckViewer.OpenSelectionBox(
			options: options,
			fullList: allTargets,
			mode: mode,
			selectingPlayer: this.player,
			message: message,
			min: min,
			max: max,
			revealFromBottom: false
		);
		this.deckViewerOpen = true;
	}
	public void CloseDeckViewer()
	{
		// The flag is cleared even when no viewer existed, in which case only a log line is
		// written.
		if (this.deckViewer != null)
		{
			Destroy(this.deckViewer.gameObject);
			this.deckViewer = null;
		}
		else
		{
			Debug.Log(
				"The deck viewer variable of PlayerUI was null when calling CloseDeckViewer  isClient = "
				+ this.player.isClient
				+ "  isServer = "
				+ this.player.isServer
			);
		}
		this.deckViewerOpen = false;
	}
	private WeissCard viewingCard;
	public void PreviewCard(DeckCard card)
	{
		// Previews the card's identity, so the shown data comes from the WeissCard it reports.
		this.PreviewCard(card.GetIdentity());
	}
	public void PreviewCard(WeissCard card)
	{
		try
		{
			this.viewingCard = card;
			this.cardImage.texture = CardLibrary.GetImage(card);
			this.cardNameText.SetText(card.name);
			string text = "";
			this.viewingClimax = card.category == CardCategory.Climax;
			// A trait line is built for characters or any card whose first trait is set, e.g.
			// traits A, empty, B give "«A» «B» " then a newline; three trait entries are read.
			if (card.category == CardCategory.Character || card.traits[0] != "")
			{
				if (card.traits[0] != "")
				{
					text = text + "«" + card.traits[0] + "» ";
				}
				if (card.traits[1] != "")
				{
					text = text + "«" + card.traits[1] + "» ";
				}
				if (card.traits[2] != "")
				{
					text = text + "«" + card.traits[2] + "» ";
				}
				text += "\n";
			}
			// Only the trait line is translated; the card text is enriched and appended after
			// translation.
			text = CardLibrary.TryTranslatingTraits(text);
			text += card.EnrichenText(card.text);
			this.cardDescriptionText.SetText(text);
			this.cardImage.uvRect.Set(0.0f, 0.0f, 1.0f, 1.0f);
		}
		catch (Exception ex)
		{
			Debug.LogWarning(ex);
		}
	}
	/// <summary>
	/// Shows the given description as is, with no trait line or translation.
	/// </summary>
	public void PreviewCard(WeissCard card, string description)
	{
		Debug.Log(card.id);
		this.viewingCard = card;
		this.cardImage.texture = CardLibrary.GetImage(card);
		this.viewingClimax = card.category == CardCategory.Climax;
		this.cardNameText.SetText(card.name);
		this.cardDescriptionText.SetText(description);
		this.cardImage.uvRect.Set(0.0f, 0.0f, 1.0f, 1.0f);
	}
	public void PreviewCardInGame(DeckCard card)
	{
		// A null card leaves the current preview unchanged; the text shown is the card's
		// savedPreviewText.
		if (card != null)
		{
			this.viewingCard = card.GetIdentity();
			this.viewingClimax = card.IsClimax();
			this.cardImage.uvRect.Set(0.0f, 0.0f, 1.0f, 1.0f);
			this.cardImage.texture = CardLibrary.GetImage(card.GetIdentity());
			this.cardNameText.SetText(card.name);
			this.cardDescriptionText.SetText(card.savedPreviewText);
		}
	}
	public void AskYesNoQuestion(string question)
	{
		question = CardLibrary.TryTranslatingTraits(question);
		this.yesNoQuestionBox.SetActive(true);
		// Old listeners are removed first so repeated questions don't stack callbacks; each button
		// reports to the player and hides the box.
		this.noButton.onClick.RemoveAllListeners();
		this.noButton.onClick.AddListener(
			call: () =>
			{
				this.player.NoButtonClicked();
				this.yesNoQuestionBox.SetActive(false);
			}
		);
		this.yesButton.onClick.RemoveAllListeners();
		this.yesButton.onClick.AddListener(
			call: () =>
			{
				this.player.YesButtonClicked();
				this.yesNoQuestionBox.SetActive(false);
			}
		);
		this.yesNoQuestionText.SetText(question);
	}
	public Button[] AskMultipleChoiceQuestion(string question, string[] choices)
	{
		question = CardLibrary.TryTranslatingTraits(question);
		this.multipleChoiceQuestionBox.SetActive(true);
		this.multipleChoiceQuestionText.SetText(question);
		// Buttons are laid out across the box: with 3 choices each is shifted by index*0.3 from
		// the prefab's x and is about 0.267 wide.
		int choiceIndex = 0;
		foreach (string str in choices)
		{
			Button button
				= Instantiate(
					original: this.multipleChoiceButtonPrefab,
					parent: this.multipleChoiceQuestionBox.transform
				);
			TMP_Text t = button. GetComponentInChildren<TMP_Text>();
			UIObjectScalerType2 s = button.GetComponent<UIObjectScalerType2>();
			t.SetText(CardLibrary.TryTranslatingTraits(str));
			s.topLeftCorner = new Vector2(s.topLeftCorner.x + choiceIndex * 0.9f / choices.Length, s.topLeftCorner.y);
			s.size = new Vector2(0.8f / choices.Length, s.size.y);
			s.globalScale = false;
			// A per-iteration copy, because the lambda would otherwise read choiceIndex after the
			// loop has finished.
			int choicenum = choiceIndex;
			button.onClick.AddListener(
				call:
				delegate()
				{
					Debug.Log("Clicked choice " + choicenum);
					this.player.MultipleChoiceButtonClicked(choicenum);
					this.CloseMultipleChoice();
				}
			);
			choiceIndex++;
			this.multipleChoiceButtons.Add(button);
		}
		// The returned array holds every button still in the list, not only those made by this
		// call.
		return this.multipleChoiceButtons.ToArray();
	}
	/// <summary>
	/// Also hides the dropdown and its done button, so it closes either style of question.
	/// </summary>
	public void CloseMultipleChoice()
	{
		foreach (Button button in this.multipleChoiceButtons)
		{
			Destroy(button.gameObject);
		}
		this.multipleChoiceButtons.Clear();
		this.multipleChoiceQuestionBox.SetActive(false);
		this.dropdownChoice.gameObject.SetActive(false);
		this.dropdownChoiceDoneButton.gameObject.SetActive(false);
	}
	public void AnimateTriggerIcon(TriggerIcon icon)
	{
		// Icons not listed keep the soul sprite; the Lone variants share the sprite of their plain
		// form.
		Sprite sprite = this.soulIcon;
		switch (icon)
		{
			case TriggerIcon.Bag:
				sprite = this.bagIcon;
				break;
			case TriggerIcon.Bar:
				sprite = this.barIcon;
				break;
			case TriggerIcon.Book:
				sprite = this.bookIcon;
				break;
			case TriggerIcon.Choice:
				sprite = this.choiceIcon;
				break;
			case TriggerIcon.Door:
				sprite = this.doorIcon;
				break;
			case TriggerIcon.Gate:
			case TriggerIcon.LoneGate:
				sprite = this.gateIcon;
				break;
			case TriggerIcon.Shot:
			case TriggerIcon.LoneShot:
				sprite = this.shotIcon;
				break;
			case TriggerIcon.Soul:
				sprite = this.soulIcon;
				break;
			case TriggerIcon.Standby:
			case TriggerIcon.LoneStandby:
				sprite = this.standbyIcon;
				break;
			case TriggerIcon.Wind:
			case TriggerIcon.LoneWind:
				sprite = this.windIcon;
				break;
		}
		// The animation prefab is spawned under this UI and its Image gets the chosen sprite.
		Image image
			= Instantiate(
				original: this.triggerSymbolAnimationPrefab,
				parent: this.transform
			)
			.GetComponent<Image>();
		image.sprite = sprite;
	}
	public void SetAutoDescriptionText(string text)
	{
		// An empty string hides the box, but the text is still replaced.
		if (text != "")
		{
			this.autoDescriptionBox.SetActive(true);
		}
		else
		{
			this.autoDescriptionBox.SetActive(false);
		}
		this.autoDescriptionText.SetText(CardLibrary.TryTranslatingTraits(text));
	}
	public void ClearAutoDescriptionText()
	{
		this.autoDescriptionBox.SetActive(false);
	}
	public void QuitButtonPressed()
	{
		// With no game assigned, nothing happens.
		if (this.player.game)
		{
			if (this.player.game.gameMode == GameManager.GameMode.Online)
			{
				// Online, the player surrenders once the match is ready or when only a client;
				// otherwise, as when still waiting to start, it returns to the main menu.
				if (
					this.player.game.readyToStartMultiplayer
					|| this.player.myNetworkPlayer.isClientOnly
				)
				{
					this.player.myNetworkPlayer.Cmd_Surrender();
				}
				else
				{
					this.player.game.ReturnToMainMenu();
				}
			}
			else
			{
				this.player.game.ReturnToMainMenu();
			}
		}
	}
	// big text
	public void DisplayBigText(string str, float seconds)
	{
		this.StartCoroutine(BigText(str, seconds));
	}
	/// <summary>
	/// Shows the text, waits the given seconds, then hides it.
	/// </summary>
	IEnumerator BigText(string str, float seconds)
	{
		this.bigText.gameObject.SetActive(true);
		this.bigText.SetText(str);
		yield return new WaitForSeconds(seconds);
		this.bigText.gameObject.SetActive(false);
	}
	public void OpenQuickViewer(CardZone zone, string title)
	{
		// The quick viewer is a persistent object: it is shown, cleared of old buttons and
		// refilled in QuickView mode with min and max 0, then moved last so it draws on top;
		// callers set quickViewOpen.
		List<DeckCard> allTargets = zone.GetContents();
		this.quickViewer.gameObject.SetActive(true);
		this.quickViewer.ClearAllButtons();
		this.quickViewer.OpenSelectionBox(
			options: allTargets,
			fullList: allTargets,
			mode: DeckViewMode.QuickView,
			selectingPlayer: this.player,
			message: title,
			min: 0,
			max: 0,
			revealFromBottom: false
		);
		this.quickViewer.transform.SetAsLastSibling();
	}
	public void CloseQuickViewer()
	{
		this.quickViewer.gameObject.SetActive(false);
		quickViewOpen = false;
	}
	public void CheckWaitingRoomButtonClicked()
	{
		this.OpenQuickViewer(
			zone: this.player.waitingRoom,
			title: "Viewing your waiting room."
		);
		this.quickViewOpen = true;
	}
	public void CheckOpponentWaitingRoomButtonClicked()
	{
		this.OpenQuickViewer(
			zone: this.player.opponent.waitingRoom,
			title: "Viewing your opponent's waiting room."
		);
		this.quickViewOpen = true;
	}
	public void CheckMemoryButtonClicked()
	{
		this.OpenQuickViewer(
			zone: this.player.memory,
			title: "Viewing your memory."
		);
		this.quickViewOpen = true;
	}
	public void CheckOpponentMemoryButtonClicked()
	{
		this.OpenQuickViewer(
			zone: this.player.opponent.memory,
			title: "Viewing your opponent's memory."
		);
		this.quickViewOpen = true;
	}
	public void ResetForRematch()
	{
		this.bigText.gameObject.SetActive(false);
		this.CloseEverything();
		this.SetMessage("REMATCH");
	}
	/// <summary>
	/// Hides the action buttons and closes every panel; CloseDeckViewer only logs when no viewer is
	/// open.
	/// </summary>
	public void CloseEverything()
	{
		this.cancelButton.gameObject.SetActive(false);
		this.phaseChangeButton.gameObject.SetActive(false);
		this.handDoneButton.gameObject.SetActive(false);
		this.clockDoneButton.gameObject.SetActive(false);
		this.CloseQuickViewer();
		this.CloseActionList();
		this.CloseDeckViewer();
		this.CloseMultipleChoice();
		this.ClearAutoDescriptionText();
	}
	public TMP_Text errorMessageText;
	public UnityEngine.UI.RawImage zoomImage;
	public UnityEngine.UI.RawImage zoomImage_Climax;
	private bool viewingClimax;
	public TMP_Dropdown dropdownChoice;
	public UnityEngine.UI.Button dropdownChoiceDoneButton;
	public void DropdownChoiceDoneButtonClicked()
	{
		// Online, the selected index goes to the server as a command; offline, the answer is
		// written to the player and its answering flag cleared.
		if (this.player.game.gameMode == GameManager.GameMode.Online)
		{
			this.player.myNetworkPlayer.Cmd_MultipleChoiceQuestionAnswer(
				num: this.dropdownChoice.value
			);
		}
		else
		{
			this.player.NetworkansweringQuestion = false;
			this.player.multipleChoiceAnswer = this.dropdownChoice.value;
		}
		this.CloseMultipleChoice();
	}
	public void MakeDropdownChoice(string question, string[] choices)
	{
		question = CardLibrary.TryTranslatingTraits(question);
		this.multipleChoiceQuestionBox.SetActive(true);
		this.multipleChoiceQuestionText.SetText(question);
		this.dropdownChoice.gameObject.SetActive(true);
		this.dropdownChoiceDoneButton.gameObject.SetActive(true);
		// The dropdown shares the multiple-choice box; its value is reset to 0 without raising a
		// change event.
		this.dropdownChoice.ClearOptions();
		this.dropdownChoice.AddOptions(new List<string>(choices));
		this.dropdownChoice.SetValueWithoutNotify(0);
	}
	public RectTransform inGameMessageArea;
	public GameMessageEntry inGameMessagePrefab;
	public OnlineChat chat;

	public void InGameMessage(string text, List<DeckCard> cards)
	{
		// The new entry is created under the message area, handed the cards and local player,
		// added to the list, and then all entries are restacked.
		GameMessageEntry message
			= Instantiate(
				original: inGameMessagePrefab,
				parent: inGameMessageArea
			);
		message.Setup(
			text: text,
			cardList: cards,
			localPlayer: player
		);
		UIObjectScalerType2 sizeCache
			= message.GetComponent<UIObjectScalerType2>();
		sizeCache.topLeftCorner.Set(0.0f, 0.0f);
		allInGameMessages.Add(
			item: message
		);
		RepositionInGameMessages();
	}
	public void InGameMessageExpires(GameMessageEntry message)
    {
		// Only removes the entry from the list; the remaining entries are restacked the next time
		// a message is added.
		allInGameMessages.Remove(
			item: message
		);
	}
	private void RepositionInGameMessages()
    {
		// Newest first: e.g. two messages of height 0.1 get top offsets 0 and 0.112, each gap
		// being 0.012.
		float currentY = 0.0f;
		for (int i = allInGameMessages.Count - 1; i >= 0; i--)
        {
			UIObjectScalerType2 sizeCache
				= allInGameMessages[i].GetComponent<UIObjectScalerType2>();
			sizeCache.topLeftCorner.Set(0, currentY);
			currentY += sizeCache.size.y + 0.012f;
		}
    }
}
