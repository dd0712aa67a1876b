// The host's scene file for MainMenu, the program's first scene: MainMenuSingleton with its error pop-up prefab, a
// Canvas holding the menu (MainMenuNew: its buttons and dropdowns) and the deck browser (DeckSelector, with its
// DeckLoadingEntry and MiniCardButton prefabs). The Inspector's button wiring is the handler the scripts name.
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
		Runtime.FillSerializedFields(menu);
		menu.aiDeckChoice.onValueChanged.AddListener(_ => menu.AIDropdownValueChanged());
		Label(menu.aiDeckText.transform, "AI Deck");
		Label(menu.creditsWindow.transform, "Credits");
		menu.creditsWindow.SetActive(false);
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
		selector.scrollView = UIObject<ScrollRect>("scrollView", t);
		selector.resultsArea = (RectTransform)UIObject("resultsArea", selector.scrollView.transform).transform;
		selector.scrollView.content = selector.resultsArea;
		selector.exportButton = UIObject<Button>("exportButton", t);
		selector.exportButtonText = Label(selector.exportButton, "Export To File");
		selector.copyToClipboardButton = UIObject<Button>("copyToClipboardButton", t);
		selector.copyToClipboardButtonText = Label(selector.copyToClipboardButton, "Copy Deck Text");
		selector.deleteConfirmation = UIObject("deleteConfirmation", t);
		selector.deleteConfirmationText = Text("deleteConfirmationText", selector.deleteConfirmation.transform, "");
		MakeButton("Yes", selector.deleteConfirmation.transform, "Yes", selector.DeleteConfirmationYes);
		MakeButton("No", selector.deleteConfirmation.transform, "No", selector.DeleteConfirmationNo);
		Runtime.FillSerializedFields(selector);

		selector.searchField.onValueChanged.AddListener(selector.SearchFieldEdited);
		selector.seriesDropdown.onValueChanged.AddListener(_ => selector.SeriesDropdownValueChanged());
		selector.byDateButton.onClick.AddListener(selector.SortByDate);
		selector.byNameButton.onClick.AddListener(selector.SortByName);
		selector.bySeriesButton.onClick.AddListener(selector.SortBySeries);
		selector.loadButton.onClick.AddListener(selector.LoadButtonPressed);
		selector.deleteButton.onClick.AddListener(selector.DeleteButtonPressed);
		selector.exportButton.onClick.AddListener(selector.ExportButtonPressed);
		selector.copyToClipboardButton.onClick.AddListener(selector.CopyDeckTextToClipboard);
		Label(selector.byDateButton, "By Date");
		Label(selector.byNameButton, "By Name");
		Label(selector.bySeriesButton, "By Series");
		Label(selector.loadButton, "Load");
		Label(selector.deleteButton, "Delete");
		MakeButton("Cancel", t, "Cancel", selector.CancelButtonPressed);
		MakeButton("Import", t, "Import", selector.ImportButtonPressed);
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
