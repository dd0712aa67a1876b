/*
 * Drives the main menu with HostSession command scripts and checks the text it prints. Each Run
 * takes lines such as click, type, choose, show and quit, and returns what was printed. Screens
 * cuts that output at each MainMenuSingleton heading, and Decks reads the browser's deck names
 * from one screen. Some asserts read state left behind after a run, such as
 * MainMenuSingleton.instance, Runtime.QuitRequested, PlayerPrefs or the clipboard, so they depend
 * on the run just before them. Tests that change data work on a copy from HostSession.CopyOfData,
 * passed in as dataFolder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class MainMenuTests
{
	// What each `show` printed, in order.
	static string[] Screens(string output) => Regex.Split(output.Replace("\r", ""), "^MainMenuSingleton$", RegexOptions.Multiline).Skip(1).ToArray();

	// The decks the browser lists on a screen, top to bottom.
	static List<string> Decks(string screen) => Regex.Matches(screen, "nameText: \"(.*)\"").Select(m => m.Groups[1].Value).ToList();

	// A player whose PlayerPrefs hold, besides the default decks, two decks of their own saved on different days.
	static HostSession PlayerWithOwnDecks()
	{
		// The quit-only run starts the program once, so its start-up, including loading the
		// default decks, is done before the extra decks are saved; the same session is returned
		// and runs again on these prefs.
		HostSession session = new HostSession();
		session.Run("quit");
		// Each new deck takes the card list of a default deck under a new name, so it is a full
		// deck that belongs to a series.
		DeckSavingAndLoading.SaveDeck("Zeta Old", DeckSavingAndLoading.LoadDeck("Azure Starter"), "");
		DeckSavingAndLoading.SaveDeck("Beta New", DeckSavingAndLoading.LoadDeck("AI_Crimson"), "");
		// Only the year differs, so Beta New is the newer deck whichever way the day and month are
		// read; the date sort must put it before Zeta Old even though Z sorts after B.
		PlayerPrefs.SetString("Date_Zeta Old", "09:00  01/02/2020");
		PlayerPrefs.SetString("Date_Beta New", "09:00  01/02/2024");
		// Save writes the prefs out so that the session's next Run reads them.
		PlayerPrefs.Save();
		return session;
	}

	[Fact]
	public void StartUpShowsVersionAndFillsTheDeckLists()
	{
		string screen = new HostSession().Run("show", "quit");
		Assert.Contains("Loading Default Decks", screen);
		Assert.Contains("Version ", screen);
		// The regex only requires Azure Starter somewhere in the playerDeckChoice list, whether or
		// not it is the chosen entry.
		Assert.Matches(@"playerDeckChoice: dropdown \[.*Azure Starter", screen);
		Assert.Contains("AI_Crimson", screen);
	}

	[Fact]
	public void CreditsToggleTheAIDeckIsChosenAndQuitEndsTheProgram()
	{
		// Credits is clicked before the first show and again before the second, so the window is
		// open on the first screen and closed on the second; the show after Quit prints nothing,
		// which is why exactly two screens are expected.
		string[] screens = Screens(new HostSession().Run("click Credits", "show", "click Credits",
			"click VSComputer", "choose aiDeckChoice AI_Azure", "show", "click Quit", "show"));

		Assert.Equal(2, screens.Length);
		Assert.Contains("creditsWindow", screens[0]);
		Assert.DoesNotContain("creditsWindow", screens[1]);
		// The asterisk marks the chosen entry in the dumped dropdown, and choosing it also sets
		// aiDeckName.
		Assert.Contains("aiDeckChoice: dropdown [AI_Crimson, *AI_Azure]", screens[1]);
		Assert.Equal("AI_Azure", MainMenuSingleton.instance.aiDeckName);
		Assert.True(Runtime.QuitRequested);
	}

	[Fact]
	public void TheDeckBrowserFiltersByNameAndSeries()
	{
		// Four screens: "ai_" searched, then the Test Crimson series added, then the search
		// cleared with the series kept, then the browser after Cancel and reopening.
		string[] screens = Screens(new HostSession().Run("click VSComputer", "type searchField ai_", "show",
			"choose seriesDropdown \"Test Crimson\"", "show", "type searchField \"\"", "show",
			"type searchField ai_", "click Cancel", "click VSComputer", "show", "quit"));

		// The search ignores case: "ai_" matches the AI_ decks but not Azure Starter; Order() is
		// used because only which decks are listed matters here.
		Assert.Equal(new[] { "AI_Azure", "AI_Crimson", "AI_Plain" }, Decks(screens[0]).Order());
		Assert.Equal(new[] { "AI_Crimson", "AI_Plain" }, Decks(screens[1]).Order());
		// Clearing the search keeps the series filter, so the same two decks remain.
		Assert.Equal(new[] { "AI_Crimson", "AI_Plain" }, Decks(screens[2]).Order());
		// The "ai_" typed just before Cancel is gone as well, and the series filter is reset, so
		// all four default decks come back.
		Assert.Equal(new[] { "AI_Azure", "AI_Crimson", "AI_Plain", "Azure Starter" }, Decks(screens[3]).Order());   // reopened: no old search
	}

	[Fact]
	public void TheDeckBrowserSortsOwnDecksNewestFirstThenByNameOrSeries()
	{
		// Screens in order: the default sort by date, then by name, then by series.
		string[] screens = Screens(PlayerWithOwnDecks().Run("click VSComputer", "show",
			"click byNameButton", "show", "click bySeriesButton", "show", "quit"));

		List<string> byDate = Decks(screens[0]);
		// Only the first two places are pinned: the player's own decks come first, newest date
		// first; the order of the four defaults after them is not checked.
		Assert.Equal(new[] { "Beta New", "Zeta Old" }, byDate.Take(2));
		Assert.Equal(6, byDate.Count);
		// The button of the active sort is shown disabled.
		Assert.Contains("byDateButton: button (disabled)", screens[0]);
		Assert.Equal(new[] { "AI_Azure", "AI_Crimson", "AI_Plain", "Azure Starter", "Beta New", "Zeta Old" }, Decks(screens[1]));
		// By series: the Azure group (AI_Azure, Azure Starter, and Zeta Old, copied from Azure
		// Starter), then the Crimson group (AI_Crimson, AI_Plain, and Beta New, copied from
		// AI_Crimson), with each group in name order.
		Assert.Equal(new[] { "AI_Azure", "Azure Starter", "Zeta Old", "AI_Crimson", "AI_Plain", "Beta New" }, Decks(screens[2]));
		Assert.Contains("bySeriesButton: button (disabled)", screens[2]);
	}

	[Fact]
	public void TheChosenDeckIsPreviewedExportedAndCopiedButAShortDeckIsNotExported()
	{
		// A writable copy of the data, so this test can add a deck file without touching the
		// shared assets.
		string data = HostSession.CopyOfData();
		string decks = Path.Combine(data, "StreamingAssets", "Decks");
		// A two-card default deck: it can be previewed, but export must refuse it.
		File.WriteAllLines(Path.Combine(data, "StreamingAssets", "DefaultDecks", "Short Deck.txt"), new[] { "TC/T01-001", "TC/T01-002" });

		// Screen 0 follows choosing, exporting and copying Azure Starter; screen 1 follows
		// choosing Short Deck and trying to export it.
		string[] screens = Screens(new HostSession(dataFolder: data).Run("click VSComputer", "click \"Azure Starter\"",
			"click exportButton", "click copyToClipboardButton", "show", "click \"Short Deck\"", "click exportButton", "show", "quit"));

		// The expected text is the deck file's ids, each followed by a newline, the last one
		// included; for ids A and B it is "A\nB\n".
		string starter = string.Join("", File.ReadAllLines(Path.Combine(data, "StreamingAssets", "DefaultDecks", "Azure Starter.txt")).Select(id => id + "\n"));
		// One MiniCard clone is shown for each card, so the 50-card deck gives 50.
		Assert.Equal(50, Regex.Matches(screens[0], "MiniCard\\(Clone\\)").Count);
		Assert.Contains("exportButton: button (disabled)\n      Label: \"Done\"", screens[0]);
		// Export writes into StreamingAssets/Decks, not back into DefaultDecks.
		Assert.Equal(starter, File.ReadAllText(Path.Combine(decks, "Azure Starter.txt")));
		Assert.Equal(starter, GUIUtility.systemCopyBuffer);
		Assert.Contains("Label: \"copied to clipboard\"", screens[0]);
		Assert.Equal(2, Regex.Matches(screens[1], "MiniCard\\(Clone\\)").Count);
		// The refused export leaves the button enabled with the label Bad Deck, and no file is
		// written.
		Assert.Contains("exportButton: button\n      Label: \"Bad Deck\"", screens[1]);
		Assert.False(File.Exists(Path.Combine(decks, "Short Deck.txt")));
	}

	[Fact]
	public void DeletingAsksFirstAndOnlyADefaultDeckComesBack()
	{
		HostSession player = PlayerWithOwnDecks();
		// Screen 0 is shown while the first confirmation is open, so Zeta Old is still listed; No
		// then keeps it, and the second delete with Yes removes it. Screen 1 is AI_Plain's
		// confirmation, which adds a note for default decks; screen 2 follows the second Yes.
		string[] screens = Screens(player.Run("click VSComputer", "click \"Zeta Old\"", "click deleteButton", "show",
			"click No", "click deleteButton", "click Yes", "click AI_Plain", "click deleteButton", "show", "click Yes", "show", "quit"));
		// Running the same session again restarts the program on the same prefs: the deleted own
		// deck stays gone, while the deleted default deck is loaded again with the defaults.
		string[] afterRestart = Screens(player.Run("click VSComputer", "show", "quit"));

		Assert.Contains("Are you sure you want to delete Zeta Old?  (Deleted decks cannot be restored.)", screens[0]);
		Assert.Contains("Zeta Old", Decks(screens[0]));
		Assert.Contains("(Deleting this default deck will restore it on the next load)", screens[1]);
		Assert.DoesNotContain("Zeta Old", Decks(screens[1]));
		Assert.DoesNotContain("AI_Plain", Decks(screens[2]));
		Assert.DoesNotContain("deleteConfirmation", screens[2]);
		Assert.DoesNotContain("Zeta Old", Decks(afterRestart[0]));
		Assert.Contains("AI_Plain", Decks(afterRestart[0]));
	}

	[Fact]
	public void CancelLeavesTheBrowserAndTheMenuButtonsWorkAgain()
	{
		// Cancel is pressed on the Online path before any show, so the first screen must have no
		// browser; VSComputer must still open it afterwards.
		string[] screens = Screens(new HostSession().Run("click Online", "click Cancel", "show", "click VSComputer", "show", "quit"));

		Assert.DoesNotContain("DeckSelector", screens[0]);
		Assert.DoesNotContain("aiDeckText", screens[0]);
		Assert.Contains("DeckSelector", screens[1]);
		Assert.Contains("aiDeckText", screens[1]);
		// Leaving through Cancel must not leave the menu in online mode.
		Assert.False(MainMenuSingleton.instance.online);
	}

	[Fact]
	public void ACardWithoutANameShowsOneErrorUnderTheCanvasAndTheMenuStillRuns()
	{
		string data = HostSession.CopyOfData();
		string cards = Path.Combine(data, "StreamingAssets", "Cards", "TestAzure", "CardData.txt");
		// Dropping the Name line of one card in the copied card data leaves card TA/T01-002 with
		// no name.
		File.WriteAllLines(cards, File.ReadAllLines(cards).Where(line => line != "Name Azure Scout"));

		// Azure Starter is previewed twice with a Cancel in between, and only the last screen is
		// kept, so reopening the browser must not add a second error box.
		string screen = Screens(new HostSession(dataFolder: data).Run("show", "click VSComputer", "click \"Azure Starter\"",
			"click Cancel", "click VSComputer", "click \"Azure Starter\"", "show", "quit")).Last();

		// The two-space indent puts the message box directly under Canvas in the dump; the escaped
		// \n is how the dump prints the message's newline.
		string error = "\n  ErrorMessage(Clone)\n    messageText: \"Error\\nCard TA/T01-002 in file Cards/TestAzure/CardData has no name assigned.\"";
		Assert.Single(Regex.Matches(screen, Regex.Escape(error)));
		Assert.Contains("VSComputer: button", screen);
		// The preview still shows all 50 cards, the nameless card included.
		Assert.Equal(50, Regex.Matches(screen, "MiniCard\\(Clone\\)").Count);
	}

	[Fact]
	public void TheCardFileParserReportsEachMistakeAndReadsOn()
	{
		string data = HostSession.CopyOfData();
		// Four cards are appended: 901 lacks a name, 902 lacks power, 903 has an unknown color, a
		// value that fails to parse, an unknown command and a stray brace, and 904 is valid.
		File.AppendAllLines(Path.Combine(data, "StreamingAssets", "Cards", "TestCrimson", "CardData.txt"), new[]
		{
			"", "Character: TC/T01-901", "Color Red", "Power 1000", "EndCard",
			"Character: TC/T01-902", "Name No Power", "Color Red", "EndCard",
			"Character: TC/T01-903", "Name Bad Lines", "Color Purple", "Power 1000", "Level one", "Flavour nice", "}", "EndCard",
			"Character: TC/T01-904", "Name Fine Card", "Color Red", "Power 1000", "EndCard",
		});
		// Card files are read at start-up, so quitting at once is enough; the errors are then read
		// from pastErrorMessages.
		new HostSession(dataFolder: data).Run("quit");

		// The valid card after the broken ones still loads, so the parser reads on past each
		// mistake.
		Assert.Equal("Fine Card", CardLibrary.FindCard("TC/T01-904").name);
		List<string> errors = MainMenuSingleton.instance.pastErrorMessages;
		string file = " in file Cards/TestCrimson/CardData ";
		Assert.Contains("Card TC/T01-901" + file + "has no name assigned.", errors);
		Assert.Contains("Card TC/T01-902" + file + "has no power assigned.", errors);
		// The unknown color message has its own wording, and the card is then also reported as
		// having no color.
		Assert.Contains("Unknown color Purple In TC/T01-903 Bad Lines", errors);
		Assert.Contains("Card TC/T01-903" + file + "has no color assigned.", errors);
		// Only the start of the message and the failing line are pinned; the rest comes from the
		// exception.
		Assert.Contains(errors, e => e.StartsWith("Exception reading line ") && e.Contains("Level one"));
		Assert.Contains("Unknown command Flavour in TC/T01-903 Bad Lines\nFlavour nice", errors);
		Assert.Contains("Unexpected } in TC/T01-903 Bad Lines", errors);
		// Seven in all: one each for 901 and 902 and five for 903, so nothing is reported for 904
		// and nothing twice.
		Assert.Equal(7, errors.Count);
	}

	[Fact]
	public void AVersionIsComparedNumberByNumberFromTheLeft()
	{
		// One run is needed so that MainMenuSingleton.instance exists.
		new HostSession().Run("quit");
		MainMenuSingleton menu = MainMenuSingleton.instance;

		// Each part is compared as a number, not as text: 10 beats 9 in the third place, even
		// though "10" sorts before "9" as a string.
		Assert.True(menu.VersionIsSameOrNewer("0.4.10.0", "0.4.9.9"));
		// The first place that differs decides: 3 is less than 4 in the second place, so the later
		// 9s do not count.
		Assert.False(menu.VersionIsSameOrNewer("0.3.9.9", "0.4.2.1"));
		// When all shared places are equal, the version with fewer places counts as older.
		Assert.False(menu.VersionIsSameOrNewer("0.4.2", "0.4.2.1"));
	}
}
