// The host's scene file for DeckEditorRedo: the table camera, one object carrying DeckEditorRedo and DeckBuilderSearch
// with their search panel, counters, buttons and menus (Save As, save warning, clear confirmation, sleeves, import,
// paste), the card and zone prefabs with BoxColliders, a PlayerUI that only previews cards, and the deck browser
// (DeckSelector). The Inspector's button wiring is the handler the scripts name.
// As the stand-in draws nothing, the host labels what a user would see on the table: deck zones are Deck1..Deck50,
// result zones Result1..Result20, a card is named after the zone it lies in (Result3Card, Deck12Card, LiftedCard) and
// shows its id and name; the sleeve pictures show their file name.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static void RegisterDeckEditor()
	{
		Runtime.RegisterScene("DeckEditorRedo", BuildDeckEditor);
	}

	public static void BuildDeckEditor()
	{
		Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
		camera.transform.position = new Vector3(0, 10, 0);
		Transform firstCard = new GameObject("firstCardPosition").transform;
		firstCard.position = new Vector3(0, 0, 0);
		Transform searchArea = new GameObject("searchAreaPosition").transform;
		searchArea.position = new Vector3(12, 0, 0);

		Canvas canvas = UIObject<Canvas>("Canvas", null);
		PlayerUI preview = CardPreview(canvas.transform);
		DeckEditorRedo editor = UIObject<DeckEditorRedo>("DeckEditor", canvas.transform);
		DeckBuilderSearch search = editor.gameObject.AddComponent<DeckBuilderSearch>();
		editor.gameObject.AddComponent<DeckEditorScreen>();
		Transform t = editor.transform;
		editor.cardZonePrefab = DeckEditorZonePrefab();
		editor.cardPrefab = DeckEditorCardPrefab();
		editor.playerUI = preview;
		editor.mainCamera = camera;
		editor.firstCardPosition = firstCard;
		editor.searchAreaPosition = searchArea;
		editor.sleeveSelectButtonPrefab = SleeveSelectEntryPrefab();
		editor.importMenuEntryPrefab = ImportMenuEntryPrefab();
		editor.normalCardBackTexture = new Texture2D(2, 2) { name = "CardBack" };

		// The search panel: dropdown options as CardLibrary.Search compares them (levels and series are filled by code).
		search.searchButton = MakeButton("searchButton", t, "Search", search.SearchButtonClicked);
		search.costSelect = Dropdown("costSelect", t, "Any", "0", "1", "2", "3+");
		search.colorSelect = Dropdown("colorSelect", t, "Any", "Red", "Green", "Blue", "Yellow");
		search.typeSelect = Dropdown("typeSelect", t, "Any", "Character", "Climax", "Event");
		search.sortingTypeDropdown = Dropdown("sortingTypeDropdown", t, "Color", "ID", "Name", "Trait");
		Runtime.FillSerializedFields(search);
		search.altArtToggle.isOn = false;
		Label(search.altArtToggle, "Alternate Art");

		// The menus the buttons open, with what lies inside them.
		editor.saveAsMenu = UIObject("saveAsMenu", t).gameObject;
		editor.SaveAsMenuNameEntry = UIObject<TMP_InputField>("SaveAsMenuNameEntry", editor.saveAsMenu.transform);
		MakeButton("Save", editor.saveAsMenu.transform, "Save", editor.SaveAsButtonClicked);
		MakeButton("Cancel", editor.saveAsMenu.transform, "Cancel", () => editor.saveAsMenu.SetActive(false));
		editor.saveConfirmationMenu = UIObject("saveConfirmationMenu", t).gameObject;
		Text("Text", editor.saveConfirmationMenu.transform, "");
		MakeButton("Yes", editor.saveConfirmationMenu.transform, "Save", editor.SaveConfirmButtonClicked);
		MakeButton("No", editor.saveConfirmationMenu.transform, "Cancel", () => editor.saveConfirmationMenu.SetActive(false));
		editor.clearConfirmationMenu = UIObject("clearConfirmationMenu", t).gameObject;
		Text("Text", editor.clearConfirmationMenu.transform, "Clear the deck?");
		MakeButton("Yes", editor.clearConfirmationMenu.transform, "Yes", () => { editor.ConfirmClearDeckPressed(); editor.clearConfirmationMenu.SetActive(false); });
		MakeButton("No", editor.clearConfirmationMenu.transform, "No", () => editor.clearConfirmationMenu.SetActive(false));
		editor.sleeveSelectWindow = UIObject("sleeveSelectWindow", t).gameObject;
		editor.sleeveSelectWindowContent = UIObject("sleeveSelectWindowContent", editor.sleeveSelectWindow.transform).transform;
		MakeButton("Cancel", editor.sleeveSelectWindow.transform, "Cancel", editor.CloseSleeveSelector);
		editor.importMenu = UIObject("importMenu", t).gameObject;
		editor.importMenuContent = UIObject("importMenuContent", editor.importMenu.transform).transform;
		MakeButton("Paste", editor.importMenu.transform, "Paste Deck Text", editor.OpenImportPasteMenu);
		MakeButton("Cancel", editor.importMenu.transform, "Cancel", editor.CloseImportMenu);
		editor.importPasteMenu = UIObject("importPasteMenu", t).gameObject;
		editor.importPasteInputField = UIObject<TMP_InputField>("importPasteInputField", editor.importPasteMenu.transform);
		editor.importPasteErrorText = Text("importPasteErrorText", editor.importPasteMenu.transform, "");
		MakeButton("Load", editor.importPasteMenu.transform, "Load", editor.ImportPasteLoadButtonPressed);
		MakeButton("Cancel", editor.importPasteMenu.transform, "Cancel", () => editor.importPasteMenu.SetActive(false));

		// The editor's own buttons and counters.
		editor.saveAsButton = MakeButton("saveAsButton", t, "Save As", () => editor.saveAsMenu.SetActive(true));
		MakeButton("Load", t, "Load", editor.LoadButtonPressed);
		MakeButton("Sort", t, "Sort", editor.SortDeck);
		MakeButton("Clear", t, "Clear", () => editor.clearConfirmationMenu.SetActive(true));
		MakeButton("Back", t, "Main Menu", editor.ReturnToMainMenu);
		editor.sleeveSelectButton = UIObject<RawImage>("sleeveSelectButton", t);
		editor.sleeveSelectButton.gameObject.AddComponent<Button>().onClick.AddListener(editor.OpenSleeveSelector);
		Label(editor.sleeveSelectButton, "");
		Runtime.FillSerializedFields(editor);
		editor.sleeveSelectButton.texture = editor.normalCardBackTexture;

		foreach (GameObject menu in new[] { editor.saveAsMenu, editor.saveConfirmationMenu, editor.clearConfirmationMenu,
			editor.sleeveSelectWindow, editor.importMenu, editor.importPasteMenu })
			menu.SetActive(false);
		editor.deckSelector = MakeDeckSelector(canvas.transform, preview);
	}

	static TMP_Dropdown Dropdown(string name, Transform parent, params string[] options)
	{
		TMP_Dropdown dropdown = UIObject<TMP_Dropdown>(name, parent);
		dropdown.AddOptions(new List<string>(options));
		return dropdown;
	}

	// A PlayerUI used only to preview the card under the mouse (hold Alt to zoom); the in-game buttons stay hidden.
	static PlayerUI CardPreview(Transform parent)
	{
		PlayerUI ui = UIObject<PlayerUI>("CardPreview", parent);
		Transform t = ui.transform;
		ui.cardImage = UIObject<RawImage>("cardImage", t);
		ui.cardNameText = UIObject<TextMeshProUGUI>("cardNameText", t);
		ui.cardDescriptionText = UIObject<TextMeshProUGUI>("cardDescriptionText", t);
		ui.zoomImage = UIObject<RawImage>("zoomImage", t);
		ui.zoomImage_Climax = UIObject<RawImage>("zoomImage_Climax", t);
		ui.phaseChangeButton = UIObject<Button>("phaseChangeButton", t);
		ui.handDoneButton = UIObject<Button>("handDoneButton", t);
		ui.clockDoneButton = UIObject<Button>("clockDoneButton", t);
		ui.zoomImage.gameObject.SetActive(false);
		ui.zoomImage_Climax.gameObject.SetActive(false);
		return ui;
	}

	// DeckEditorRedo.cardZonePrefab: a slot on the table whose BoxCollider catches a dropped card.
	public static DeckEditorZone DeckEditorZonePrefab()
	{
		GameObject go = Runtime.NewPrefab("Zone");
		go.transform.localScale = new Vector3(0.9f, 0.1f, 0.9f);
		go.AddComponent<BoxCollider>();
		return go.AddComponent<DeckEditorZone>();
	}

	// DeckEditorRedo.cardPrefab: a card model (front and back faces under modelTransform) with a BoxCollider.
	public static DeckEditorCard DeckEditorCardPrefab()
	{
		GameObject go = Runtime.NewPrefab("Card");
		go.transform.localScale = new Vector3(0.9f, 0.1f, 0.9f);
		go.AddComponent<BoxCollider>();
		go.AddComponent<TextMeshPro>();
		DeckEditorCard card = go.AddComponent<DeckEditorCard>();
		go.AddComponent<DeckEditorCardFace>();
		Runtime.FillSerializedFields(card);
		Transform model = go.transform.Find("modelTransform");
		foreach (string face in new[] { "frontFace", "backFace" })
		{
			Transform f = go.transform.Find(face);
			f.gameObject.AddComponent<MeshRenderer>();
			f.SetParent(model, false);
		}
		return card;
	}

	// DeckEditorRedo.sleeveSelectButtonPrefab: a sleeve picture that is a button.
	public static SleeveSelectEntry SleeveSelectEntryPrefab()
	{
		SleeveSelectEntry entry = UIPrefab<SleeveSelectEntry>("Sleeve");
		entry.gameObject.AddComponent<RawImage>();
		entry.gameObject.AddComponent<Button>().onClick.AddListener(entry.Clicked);
		Label(entry, "");
		entry.gameObject.AddComponent<SleeveEntryFace>();
		return entry;
	}

	// DeckEditorRedo.importMenuEntryPrefab: one file of StreamingAssets/Decks, a button showing its name.
	public static ImportMenuEntry ImportMenuEntryPrefab()
	{
		ImportMenuEntry entry = UIPrefab<ImportMenuEntry>("ImportEntry");
		entry.gameObject.AddComponent<Button>().onClick.AddListener(entry.Clicked);
		entry.text = Text("text", entry.transform, "");
		return entry;
	}
}

// Names the table's zones once DeckEditorRedo.Start has laid them out (deck grid, results grid, then the rows above and
// below the results), and shows on the sleeve button which sleeve it holds.
public class DeckEditorScreen : MonoBehaviour
{
	void Start()
	{
		DeckEditorRedo editor = GetComponent<DeckEditorRedo>();
		DeckEditorZone[] zones = FindObjectsOfType<DeckEditorZone>();
		int results = editor.searchAreaColumns * editor.searchAreaRows;
		for (int i = 0; i < zones.Length; i++)
		{
			if (i < 50) zones[i].gameObject.name = "Deck" + (i + 1);
			else if (i < 50 + results) zones[i].gameObject.name = "Result" + (i - 49);
			else zones[i].gameObject.name = ((i - 50 - results) % 2 == 0 ? "Above" : "Below") + ((i - 50 - results) / 2 + 1);
		}
	}

	void LateUpdate()
	{
		DeckEditorRedo editor = GetComponent<DeckEditorRedo>();
		editor.sleeveSelectButton.GetComponentInChildren<TMP_Text>().text = "Sleeve: " + (editor.selectedSleeveName == "" ? "Default" : editor.selectedSleeveName);
	}
}

// The face of a deck editor card: its id and name, and an object name after where it lies.
public class DeckEditorCardFace : MonoBehaviour
{
	void LateUpdate()
	{
		DeckEditorCard card = GetComponent<DeckEditorCard>();
		WeissCard identity = card.GetIdentity();
		if (identity == null) return;
		GetComponent<TextMeshPro>().text = identity.id + " " + identity.name;
		gameObject.name = (card.lifted ? "Lifted" : card.location ? card.location.gameObject.name : "") + "Card";
	}
}

// The picture of a sleeve entry: its file name ("Default" for the normal card back), also its object name.
public class SleeveEntryFace : MonoBehaviour
{
	void LateUpdate()
	{
		string file = GetComponent<SleeveSelectEntry>().fileName;
		GetComponentInChildren<TMP_Text>().text = gameObject.name = file == "" ? "Default" : file;
	}
}
