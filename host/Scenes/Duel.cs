// The host's scene file for Duel (a game against the computer): the Manager (GameManager, gameMode Computer, with its
// 3-D text and pulse prefabs; Mirror's NetworkManager with OfflineModeDummyManager, which starts the offline server),
// two Players with their 18 CardZones and the card prefab (Player1 the human, Player2 the computer, isAI and
// isPlayer2 as the Inspector sets them), AIManager on each Player, the human's PlayerUI on a Canvas with its buttons,
// toggles and prefabs, BGMLoader, SoundEffectFactory, DebugConsole, and the layout helpers on their objects.
// A run may name the computer's AI as a scene variant would place it (setting DUEL_AI = AIVersion3, AIVersion4 or
// DeckSpecificAI; its file is StreamingAssets/AIData/<DUEL_AI_FILE or DUEL_AI>.txt, the Inspector's TextAsset).
// Cards are named "<zone>/<card name>" (the computer's "Opponent <zone>/<card name>") so that they can be typed.
using System;
using System.IO;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	// The computer player's zones, left to right as the table shows them (x, z of the table).
	static readonly (string name, float x, float z)[] ZoneLayout =
	{
		("Deck", 6, -3), ("WaitingRoom", 6, -4), ("Hand", 0, -6), ("Stock", -6, -3), ("Clock", -3, -5),
		("DamageZone", 3, -3), ("LevelZone", -6, -5), ("Memory", 6, -5), ("Climax", -3, -3), ("EventResolution", 3, -1.5f),
		("FlippedCards", 4, -1.5f), ("Trigger", 5, -1.5f), ("LeftCenter", -2, -1), ("MiddleCenter", 0, -1),
		("RightCenter", 2, -1), ("LeftBack", -1, -2.5f), ("RightBack", 1, -2.5f), ("ScryArea", 6, -1.5f),
	};

	static void RegisterDuel()
	{
		Runtime.RegisterScene("Duel", BuildDuel);
	}

	public static void BuildDuel()
	{
		GameObject managerObject = new GameObject("Manager");
		GameManager game = managerObject.AddComponent<GameManager>();
		game.gameMode = GameManager.GameMode.Computer;
		game.fadingTextPrefab = FadingTextPrefab();
		game.pulseEffectPrefab = PulseEffectPrefab();

		GameObject network = new GameObject("NetworkManager");
		network.AddComponent<NetworkManager>();
		network.AddComponent<OfflineModeDummyManager>();

		new GameObject("Main Camera").AddComponent<Camera>().gameObject.AddComponent<CameraZoomAdjustment>();
		new GameObject("BGMLoader").AddComponent<BGMLoader>();
		MakeSoundEffectFactory();

		DeckCard cardPrefab = CardPrefab();
		string namedAI = Environment.GetEnvironmentVariable("DUEL_AI");
		Player human = MakePlayer("Player1", cardPrefab, 1, true);
		Player computer = MakePlayer("Player2", cardPrefab, -1, string.IsNullOrEmpty(namedAI));
		computer.isAI = true;
		computer.isPlayer2 = true;
		game.turnPlayer = human;
		game.defendingPlayer = computer;
		if (!string.IsNullOrEmpty(namedAI))
		{
			PlaceNamedAI(computer, namedAI, Environment.GetEnvironmentVariable("DUEL_AI_FILE"));
		}

		Canvas canvas = UIObject<Canvas>("Canvas", null);
		human.ui = MakePlayerUI(canvas.transform);
		DebugConsole console = UIObject<DebugConsole>("DebugConsole", canvas.transform);
		console.buttonPrefab = DebugConsoleButtonPrefab();
		console.player = human;
	}

	// AIVersion3, AIVersion4 or DeckSpecificAI on the computer player, with its TextAsset from AIData.
	static void PlaceNamedAI(Player player, string version, string file)
	{
		TextAsset text = TextAssetFrom(Path.Combine(Application.streamingAssetsPath, "AIData", (string.IsNullOrEmpty(file) ? version : file) + ".txt"));
		switch (version)
		{
			case "AIVersion3": player.gameObject.AddComponent<AIVersion3>().textFile = text; break;
			case "AIVersion4": player.gameObject.AddComponent<AIVersion4>().AIFile = text; break;
			case "DeckSpecificAI": player.gameObject.AddComponent<DeckSpecificAI>().aiFile = text; break;
			default: Debug.LogError("Unknown AI " + version + " (DUEL_AI: AIVersion3, AIVersion4 or DeckSpecificAI)"); break;
		}
	}

	// A text file as the Inspector's TextAsset holds it.
	public static TextAsset TextAssetFrom(string path)
	{
		TextAsset asset = new TextAsset(File.ReadAllText(path));
		asset.name = Path.GetFileNameWithoutExtension(path);
		return asset;
	}

	// A Player with its zones (side 1: near the viewer, -1: across the table), and its AIManager if asked. The Script
	// Execution Order runs AIManager.Start before Player.Start (which sets up the AI only when isAI is set): Starts run
	// in creation order here, so AIManager is added first.
	static Player MakePlayer(string name, DeckCard cardPrefab, int side, bool aiManager = false)
	{
		GameObject go = new GameObject(name);
		if (aiManager) go.AddComponent<AIManager>();
		Player player = go.AddComponent<Player>();
		player.cardPrefab = cardPrefab;
		CardZone[] zones = new CardZone[ZoneLayout.Length];
		for (int i = 0; i < zones.Length; i++)
		{
			GameObject z = new GameObject(ZoneLayout[i].name);
			z.transform.SetParent(go.transform, false);
			z.transform.position = new Vector3(ZoneLayout[i].x * side, 0, ZoneLayout[i].z * side);
			z.AddComponent<BoxCollider>();
			zones[i] = z.AddComponent<CardZone>();
			zones[i].owner = player;
		}
		player.deck = zones[0];
		player.waitingRoom = zones[1];
		player.hand = zones[2];
		player.stock = zones[3];
		player.clock = zones[4];
		player.damageZone = zones[5];
		player.levelZone = zones[6];
		player.memory = zones[7];
		player.climax = zones[8];
		player.eventResolution = zones[9];
		player.flippedCards = zones[10];
		player.trigger = zones[11];
		player.leftCenterStage = zones[12];
		player.middleCenterStage = zones[13];
		player.rightCenterStage = zones[14];
		player.leftBackstage = zones[15];
		player.rightBackstage = zones[16];
		player.scryArea = zones[17];
		player.deck.normallyFaceUp = false;
		player.stock.normallyFaceUp = false;
		player.hand.hiddenFromOpponent = true;
		player.deck.searchable = true;
		player.waitingRoom.searchable = true;
		player.deck.gameObject.AddComponent<DeckCounterUI>().deck = player.deck;
		Runtime.FillSerializedFields(player.deck.GetComponent<DeckCounterUI>());
		return player;
	}

	// Player.cardPrefab: a DeckCard with its model (front and back face), glow, the stage UI (power, soul, level,
	// 8 soul icons) and particles; a collider for the mouse.
	static DeckCard CardPrefab()
	{
		GameObject go = Runtime.NewPrefab("Card");
		go.AddComponent<BoxCollider>();
		go.AddComponent<CardNameTag>();
		DeckCard card = go.AddComponent<DeckCard>();
		GameObject model = Child("modelTransform", go.transform);
		Child("frontFace", model.transform).AddComponent<MeshRenderer>();
		Child("backFace", model.transform).AddComponent<MeshRenderer>();
		Child("cardGlow", go.transform).AddComponent<MeshRenderer>();
		GameObject stageUI = Child("stageUI", go.transform);
		GameObject[] soulIcons = new GameObject[8];
		for (int i = 0; i < soulIcons.Length; i++)
		{
			soulIcons[i] = Child("soulIcon" + (i + 1), stageUI.transform);
			soulIcons[i].AddComponent<MeshRenderer>();
		}
		Child("powerText", stageUI.transform).AddComponent<TextMeshPro>();
		Child("soulText", stageUI.transform).AddComponent<TextMeshPro>();
		Child("levelText", stageUI.transform).AddComponent<TextMeshPro>();
		Child("specialText", go.transform).AddComponent<TextMeshPro>();
		Child("attentionGrabbingParticles", go.transform).SetActive(false);
		Child("greatPerformanceParticles", go.transform).SetActive(false);
		SetField(card, "frontFace", model.transform.Find("frontFace").gameObject);
		SetField(card, "backFace", model.transform.Find("backFace").gameObject);
		SetField(card, "modelTransform", model.transform);
		SetField(card, "cardGlow", go.transform.Find("cardGlow").gameObject);
		SetField(card, "stageUI", stageUI);
		SetField(card, "soulIcons", soulIcons);
		SetField(card, "powerText", stageUI.transform.Find("powerText").GetComponent<TextMeshPro>());
		SetField(card, "soulText", stageUI.transform.Find("soulText").GetComponent<TextMeshPro>());
		SetField(card, "levelText", stageUI.transform.Find("levelText").GetComponent<TextMeshPro>());
		SetField(card, "specialText", go.transform.Find("specialText").GetComponent<TextMeshPro>());
		SetField(card, "attentionGrabbingParticles", go.transform.Find("attentionGrabbingParticles").gameObject);
		SetField(card, "greatPerformanceParticles", go.transform.Find("greatPerformanceParticles").gameObject);
		SetField(card, "selectableGlowMat", new Material());
		SetField(card, "selectedGlowMat", new Material());
		SetField(card, "soulIcon", new Texture2D(2, 2));
		SetField(card, "negativeSoulIcon", new Texture2D(2, 2));
		return card;
	}

	static GameObject Child(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		return go;
	}

	// A serialized (protected) field as the Inspector sets it.
	static void SetField(object target, string field, object value)
	{
		target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
	}

	// GameManager.fadingTextPrefab: a 3-D text that fades.
	static Fading3DText FadingTextPrefab()
	{
		GameObject go = Runtime.NewPrefab("FadingText");
		Child("Text", go.transform).AddComponent<TextMeshPro>();
		return go.AddComponent<Fading3DText>();
	}

	// GameManager.pulseEffectPrefab: a quad that grows and fades.
	static PulseEffect PulseEffectPrefab()
	{
		GameObject go = Runtime.NewPrefab("PulseEffect");
		Child("Quad", go.transform).AddComponent<MeshRenderer>();
		return go.AddComponent<PulseEffect>();
	}

	// SoundEffectFactory with one AudioSource and a (blank) clip per sound id 0-14.
	static void MakeSoundEffectFactory()
	{
		GameObject go = new GameObject("SoundEffectFactory");
		go.AddComponent<AudioSource>();
		SoundEffectFactory factory = go.AddComponent<SoundEffectFactory>();
		factory.soundEffects = new AudioClip[15];
		for (int i = 0; i < factory.soundEffects.Length; i++)
		{
			factory.soundEffects[i] = new AudioClip { name = "sound" + i };
		}
	}

	// The human's PlayerUI: phase/done/cancel buttons, texts, card preview, question boxes, the five option toggles,
	// zone buttons, quick viewer and the prefabs it instantiates.
	static PlayerUI MakePlayerUI(Transform canvas)
	{
		PlayerUI ui = UIObject<PlayerUI>("PlayerUI", canvas);
		Transform t = ui.transform;
		ui.phaseChangeButton = MakeButton("PhaseButton", t, "Next Phase", null);
		ui.handDoneButton = MakeButton("HandDone", t, "Done", null);
		ui.clockDoneButton = MakeButton("ClockDone", t, "Done", null);
		ui.cancelButton = MakeButton("Cancel", t, "Cancel", null);
		MakeButton("Quit", t, "Quit", ui.QuitButtonPressed);
		MakeButton("MyWaitingRoom", t, "Waiting Room", ui.CheckWaitingRoomButtonClicked);
		MakeButton("OpponentWaitingRoom", t, "Opponent's Waiting Room", ui.CheckOpponentWaitingRoomButtonClicked);
		MakeButton("MyMemory", t, "Memory", ui.CheckMemoryButtonClicked);
		MakeButton("OpponentMemory", t, "Opponent's Memory", ui.CheckOpponentMemoryButtonClicked);
		ui.askBeforeOptionalToggle = MakeToggle("AskBeforeOptional", t, "Ask before optional effects", true);
		ui.skipCounterStepToggle = MakeToggle("SkipCounterStep", t, "Skip counter step", false);
		ui.encoreOverlayToggle = MakeToggle("EncoreOverlay", t, "Ask to encore when overplaying", false);
		ui.encore3Toggle = MakeToggle("Encore3", t, "Encore 3 for everyone", false);
		ui.selectEncoreOrderToggle = MakeToggle("SelectEncoreOrder", t, "Choose encore order", false);

		ui.yesNoQuestionBox = UIObject("YesNoQuestion", t);
		ui.yesNoQuestionText = (TextMeshProUGUI)Text("yesNoQuestionText", ui.yesNoQuestionBox.transform, "");
		ui.yesButton = MakeButton("Yes", ui.yesNoQuestionBox.transform, "Yes", null);
		ui.noButton = MakeButton("No", ui.yesNoQuestionBox.transform, "No", null);
		ui.yesNoQuestionBox.SetActive(false);
		ui.multipleChoiceQuestionBox = UIObject("MultipleChoice", t);
		ui.multipleChoiceQuestionText = Text("multipleChoiceQuestionText", ui.multipleChoiceQuestionBox.transform, "");
		ui.dropdownChoice = UIObject<TMP_Dropdown>("dropdownChoice", ui.multipleChoiceQuestionBox.transform);
		ui.dropdownChoiceDoneButton = MakeButton("DropdownDone", ui.multipleChoiceQuestionBox.transform, "Done", ui.DropdownChoiceDoneButtonClicked);
		ui.multipleChoiceQuestionBox.SetActive(false);
		ui.costInstructionBox = UIObject("costInstructionBox", t);
		ui.costInstructionText = Text("costInstructionText", ui.costInstructionBox.transform, "");
		ui.costInstructionBox.SetActive(false);
		ui.autoDescriptionBox = UIObject("autoDescriptionBox", t);
		Text("autoDescriptionText", ui.autoDescriptionBox.transform, "");

		RectTransform preview = (RectTransform)UIObject("CardPreview", t).transform;
		ui.cardImage = UIObject<RawImage>("cardImage", preview);
		GameObject textPanel = UIObject("TextPanel", preview);
		ui.cardNameText = (TextMeshProUGUI)Text("cardNameText", textPanel.transform, "");
		ui.cardDescriptionText = (TextMeshProUGUI)Text("cardDescriptionText", textPanel.transform, "");
		textPanel.AddComponent<UIObjectScaler>();
		textPanel.AddComponent<AdjustSizeOfCardTextPanel>().cardImage = (RectTransform)ui.cardImage.transform;
		preview.gameObject.AddComponent<CardInfoArea>().playerUI = (RectTransform)t;

		ui.hoverDescription = UIObject<HoverDescription>("HoverDescription", t);
		Runtime.FillSerializedFields(ui.hoverDescription);
		ui.inGameMessageArea = (RectTransform)UIObject("inGameMessageArea", t).transform;

		ui.deckViewerPrefab = DeckViewerPrefab();
		ui.actionListPrefab = ActionListPrefab();
		ui.multipleChoiceButtonPrefab = MultipleChoiceButtonPrefab();
		ui.triggerSymbolAnimationPrefab = TriggerSymbolAnimationPrefab();
		ui.inGameMessagePrefab = GameMessageEntryPrefab();
		ui.EffectResolutionOrderChoicePrefab = EffectOrderChoicePrefab();
		ui.quickViewer = MakeDeckViewer(UIObject<DeckViewer>("QuickViewer", t));
		Runtime.FillSerializedFields(ui);
		ui.bigText.gameObject.AddComponent<ScaleTextSizeWithScreenHeight>();
		return ui;
	}

	static Toggle MakeToggle(string name, Transform parent, string label, bool on)
	{
		Toggle toggle = UIObject<Toggle>(name, parent);
		Label(toggle, label);
		toggle.isOn = on;
		return toggle;
	}

	// DeckViewer parts (the prefab and the scene's quick viewer): Done and flip buttons, message, card area.
	static DeckViewer MakeDeckViewer(DeckViewer viewer)
	{
		viewer.gameObject.AddComponent<CanvasGroup>();
		viewer.messageText = (TextMeshProUGUI)Text("messageText", viewer.transform, "");
		viewer.doneButton = MakeButton("Done", viewer.transform, "Done", null);
		viewer.flipNextCardButton = MakeButton("FlipNext", viewer.transform, "Next Card", null);
		viewer.content = (RectTransform)UIObject("content", viewer.transform).transform;
		viewer.deckviewButtonPrefab = DeckviewButtonPrefab();
		viewer.miniCardButtonPrefab = MiniCardButtonPrefab();
		return viewer;
	}

	static DeckViewer DeckViewerPrefab()
	{
		return MakeDeckViewer(UIPrefab<DeckViewer>("DeckViewer"));
	}

	// DeckViewer.deckviewButtonPrefab: a card of the viewer; its child button (with the image) selects it.
	static DeckviewButton DeckviewButtonPrefab()
	{
		DeckviewButton entry = UIPrefab<DeckviewButton>("ViewCard");
		Button button = UIObject<Button>("Button", entry.transform);
		button.gameObject.AddComponent<Image>();
		UIObject<RawImage>("cardImage", button.transform);
		return entry;
	}

	// PlayerUI.actionListPrefab: the list of actions for a clicked card; its first button is cloned per action.
	static RectTransform ActionListPrefab()
	{
		RectTransform list = UIPrefab<RectTransform>("ActionList");
		Button action = MakeButton("Action", list.transform, "", null);
		action.gameObject.AddComponent<ButtonHoverHandler>();
		return list;
	}

	static Button MultipleChoiceButtonPrefab()
	{
		Button button = UIPrefab<Button>("Choice");
		Label(button, "");
		button.gameObject.AddComponent<UIObjectScalerType2>();
		return button;
	}

	static TriggerSymbolAnimation TriggerSymbolAnimationPrefab()
	{
		TriggerSymbolAnimation icon = UIPrefab<TriggerSymbolAnimation>("TriggerIcon");
		icon.gameObject.AddComponent<Image>().material = new Material();
		return icon;
	}

	// PlayerUI.inGameMessagePrefab: a message line with the cards it names.
	static GameMessageEntry GameMessageEntryPrefab()
	{
		GameMessageEntry entry = UIPrefab<GameMessageEntry>("GameMessage");
		entry.gameObject.AddComponent<UIObjectScalerType2>();
		entry.gameObject.AddComponent<CanvasGroup>();
		entry.textbox = Text("textbox", entry.transform, "");
		entry.cardGroup = (RectTransform)UIObject("cardGroup", entry.transform).transform;
		entry.cardGroup.gameObject.AddComponent<UIObjectScaler>();
		entry.miniCardButtonPrefab = MiniCardButtonPrefab();
		return entry;
	}

	// PlayerUI.EffectResolutionOrderChoicePrefab: one effect to pick first (card picture, position icon, button).
	static EffectOrderChoice EffectOrderChoicePrefab()
	{
		EffectOrderChoice choice = UIPrefab<EffectOrderChoice>("EffectChoice");
		choice.gameObject.AddComponent<Button>();
		Label(choice, "");
		choice.gameObject.AddComponent<UIObjectScalerType2>();
		choice.cardImage = UIObject<RawImage>("cardImage", choice.transform);
		choice.positionIcon = UIObject<RawImage>("positionIcon", choice.transform);
		choice.leftCenter = new Texture2D(2, 2);
		choice.midCenter = new Texture2D(2, 2);
		choice.rightCenter = new Texture2D(2, 2);
		choice.leftBack = new Texture2D(2, 2);
		choice.rightBack = new Texture2D(2, 2);
		return choice;
	}

	// DebugConsole.buttonPrefab: a labelled button that runs its effect (Clicked).
	static DebugConsoleButton DebugConsoleButtonPrefab()
	{
		DebugConsoleButton b = UIPrefab<DebugConsoleButton>("DebugButton");
		Button button = b.gameObject.AddComponent<Button>();
		b.text = Label(b, "");
		b.gameObject.AddComponent<UIObjectScalerType2>();
		button.onClick.AddListener(b.Clicked);
		return b;
	}
}

// What the table shows of a card: its name and the zone it lies in, as the object's name ("Hand/Crimson Recruit",
// "Opponent Stock/..."; a face-down card of the opponent, a deck card or the opponent's hand shows "card").
public class CardNameTag : MonoBehaviour
{
	DeckCard card;

	void Awake()
	{
		card = GetComponent<DeckCard>();
	}

	void LateUpdate()
	{
		if (card.owner == null || card.location == null || card.GetIdentity() == null) return;
		bool opponent = card.owner.isPlayer2;
		bool hidden = (!card.faceUp && (opponent || card.location == card.owner.deck)) || (opponent && card.location.hiddenFromOpponent);
		name = (opponent ? "Opponent " : "") + card.location.name + "/" + (hidden ? "card" : card.GetIdentity().name);
	}
}
