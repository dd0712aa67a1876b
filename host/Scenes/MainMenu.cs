// The host's scene file for MainMenu, the program's first scene: MainMenuSingleton with its error pop-up prefab, a
// Canvas holding the menu (MainMenuNew: its buttons and dropdowns) and the deck browser (DeckSelector, with its
// DeckLoadingEntry and MiniCardButton prefabs), and the menu's music (BGMLoaderSingle). The Inspector's button wiring is
// the handler the scripts name.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	// The game's version as the scripts compare it (four numbers, MainMenuSingleton.VersionIsSameOrNewer).
	public const string VersionNumber = "0.4.2.1";

	static void RegisterMainMenu()
	{
		Runtime.RegisterScene("MainMenu", BuildMainMenu);
	}

	public static void BuildMainMenu()
	{
		MainMenuSingleton singleton = new GameObject("MainMenuSingleton").AddComponent<MainMenuSingleton>();
		singleton.errorMessagePrefab = ErrorMessagePrefab();
		singleton.unlitShaderMaterial = new Material { name = "Unlit" };
		// The menu's music: BGMLoaderSingle plays the track its Inspector names when the music option is on.
		new GameObject("BGMLoaderSingle").AddComponent<BGMLoaderSingle>().musicFile = "BGM/1/bgm1.mp3";

		Canvas canvas = UIObject<Canvas>("Canvas", null);
		MainMenuNew menu = UIObject<MainMenuNew>("MainMenu", canvas.transform);
		menu.versionNumber = VersionNumber;
		MakeButton("VSComputer", menu.transform, "VS Computer", menu.VSComputerButtonClicked);
		MakeButton("DeckEditor", menu.transform, "Deck Editor", menu.DeckEditorButtonClicked);
		MakeButton("Online", menu.transform, "Online", menu.OnlineButtonClicked);
		MakeButton("Steam", menu.transform, "Steam", menu.SteamButtonClicked);
		MakeButton("Settings", menu.transform, "Settings", menu.SettingsButtonClicked);
		MakeButton("Credits", menu.transform, "Credits", menu.CreditsButtonClicked);
		MakeButton("Quit", menu.transform, "Quit", menu.QuitGameButtonClicked);
		menu.aiDeckText = Text("aiDeckText", menu.transform, "AI Deck").gameObject;
		menu.creditsWindow = UIObject("creditsWindow", menu.transform);
		Label(menu.creditsWindow.transform, "Credits");
		menu.creditsWindow.SetActive(false);
		Runtime.FillSerializedFields(menu);
		menu.aiDeckChoice.onValueChanged.AddListener(_ => menu.AIDropdownValueChanged());
		menu.deckSelector = MakeDeckSelector(canvas.transform, null);
	}

	// The deck browser as a scene holds it (the same in every scene that has one); it starts inactive.
	public static DeckSelector MakeDeckSelector(Transform parent, PlayerUI ui)
	{
		DeckSelector selector = UIObject<DeckSelector>("DeckSelector", parent);
		Transform t = selector.transform;
		selector.ui = ui;
		selector.deckEntryPrefab = DeckLoadingEntryPrefab();
		selector.miniCardPrefab = MiniCardButtonPrefab();
		selector.byDateButton = MakeButton("byDateButton", t, "By Date", selector.SortByDate);
		selector.byNameButton = MakeButton("byNameButton", t, "By Name", selector.SortByName);
		selector.bySeriesButton = MakeButton("bySeriesButton", t, "By Series", selector.SortBySeries);
		selector.scrollView = UIObject<ScrollRect>("scrollView", t);
		selector.resultsArea = (RectTransform)UIObject("resultsArea", selector.scrollView.transform).transform;
		selector.scrollView.content = selector.resultsArea;
		selector.loadButton = MakeButton("loadButton", t, "Load", selector.LoadButtonPressed);
		MakeButton("Cancel", t, "Cancel", selector.CancelButtonPressed);
		selector.deleteButton = MakeButton("deleteButton", t, "Delete", selector.DeleteButtonPressed);
		selector.exportButton = MakeButton("exportButton", t, "Export To File", selector.ExportButtonPressed);
		selector.exportButtonText = selector.exportButton.GetComponentInChildren<TMP_Text>();
		MakeButton("Import", t, "Import", selector.ImportButtonPressed);
		selector.copyToClipboardButton = MakeButton("copyToClipboardButton", t, "Copy Deck Text", selector.CopyDeckTextToClipboard);
		selector.copyToClipboardButtonText = selector.copyToClipboardButton.GetComponentInChildren<TMP_Text>();
		selector.deleteConfirmation = UIObject("deleteConfirmation", t);
		selector.deleteConfirmationText = Text("deleteConfirmationText", selector.deleteConfirmation.transform, "");
		MakeButton("Yes", selector.deleteConfirmation.transform, "Yes", selector.DeleteConfirmationYes);
		MakeButton("No", selector.deleteConfirmation.transform, "No", selector.DeleteConfirmationNo);
		Runtime.FillSerializedFields(selector);
		selector.searchField.onValueChanged.AddListener(selector.SearchFieldEdited);
		selector.seriesDropdown.onValueChanged.AddListener(_ => selector.SeriesDropdownValueChanged());
		selector.deleteConfirmation.SetActive(false);
		selector.inputBlocker.SetActive(false);
		selector.gameObject.SetActive(false);
		return selector;
	}

	// MainMenuSingleton.errorMessagePrefab: the "Error ..." window with its OK button.
	public static ErrorMessageScript ErrorMessagePrefab()
	{
		ErrorMessageScript error = UIPrefab<ErrorMessageScript>("ErrorMessage");
		Runtime.FillSerializedFields(error);
		Label(error.doneButton, "OK");
		return error;
	}

	// DeckSelector.deckEntryPrefab: one deck of the list; the entry itself is its button.
	public static DeckLoadingEntry DeckLoadingEntryPrefab()
	{
		DeckLoadingEntry entry = UIPrefab<DeckLoadingEntry>("Deck");
		entry.button = entry.gameObject.AddComponent<Button>();
		Runtime.FillSerializedFields(entry);
		return entry;
	}

	// MiniCardButton prefab (DeckSelector, DeckViewer, GameMessageEntry): a small card picture that is a button.
	public static MiniCardButton MiniCardButtonPrefab()
	{
		MiniCardButton card = UIPrefab<MiniCardButton>("MiniCard");
		card.gameObject.AddComponent<Button>();
		card.gameObject.AddComponent<RawImage>();
		card.gameObject.AddComponent<UIObjectScalerType2>();
		return card;
	}
}
