/*
 * Runs the deck editor through scripted HostSession commands (clicks, drags, typed text, pasted
 * decks), then reads the screen objects, PlayerPrefs and editor state left behind to check
 * searching, building, saving, loading and importing. The later facts call DeckSavingAndLoading,
 * CardLibrary and DeckEditorRedo directly. Each Run ends with "quit", and the scene objects of
 * that run stay in place for Shown, Exists and Editor, so every assertion checks the Run just
 * before it. Tests that reuse one session across several Runs rely on it to see, in a later Run,
 * the decks saved in an earlier one.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

// The deck editor (scene DeckEditorRedo) as a user runs it, then the rules its jobs rest on.
public class DeckEditorTests
{
	// 14 Army recruits and 4 of each other card: 50 cards, 8 climaxes.
	static readonly string[] RedDeck = Enumerable.Repeat("TC/T01-001", 14)
		.Concat(Enumerable.Range(2, 9).SelectMany(i => Enumerable.Repeat($"TC/T01-{i:000}", 4))).ToArray();

	/// <summary>
	/// Opens Load, then Import, then Paste, types the text into the paste field and presses that
	/// menu's Load. Callers separate deck lines with the two characters backslash and n, not a
	/// newline character.
	/// </summary>
	static string[] Paste(string text) =>
		new[] { "click Load", "click Import", "click Paste", "type importPasteInputField " + text, "click importPasteMenu/Load" };

	/// <summary>
	/// The prefix replaces the "TC/" part of every id, so PasteDeck("TA") pastes "TA/T01-001"
	/// fourteen times and so on.
	/// </summary>
	static string[] PasteDeck(string prefix = "TC") =>
		Paste(string.Join("\\n", RedDeck.Select(id => id.Replace("TC/", prefix + "/"))));

	/// <summary>
	/// Flattens mixed arguments: a string becomes one command and anything else is cast to
	/// string[], which throws for other types. For example, Lines("click DeckEditor", PasteDeck(),
	/// "quit") gives 1 + 5 + 1 = 7 commands.
	/// </summary>
	static string[] Lines(params object[] parts) =>
		parts.SelectMany(p => p is string s ? new[] { s } : (string[])p).ToArray();

	/// <summary>
	/// Throws if the object found has no TMP_Text, because GetComponent then gives null.
	/// </summary>
	static string Shown(string name) => Host.Find(name).GetComponent<TMP_Text>().text;
	/// <summary>
	/// Only active objects count. A name matches the whole path or its last segments after a slash,
	/// so "Deck7Card" matches ".../Deck7Card" but not ".../Deck17Card".
	/// </summary>
	static bool Exists(string name) => Runtime.AllObjects().Any(g => g.activeInHierarchy && (Host.PathOf(g) == name || Host.PathOf(g).EndsWith("/" + name)));
	/// <summary>
	/// Takes the first active DeckEditorRedo, so it reads the editor left by the latest Run.
	/// </summary>
	static DeckEditorRedo Editor => Object.FindObjectOfType<DeckEditorRedo>();
	static WeissCard Card(string id) => CardLibrary.FindCard(id, false, true);

	[Fact]
	public void SearchFiltersSortsAndPagesTheResults()
	{
		// The first result slot holds TC/T01-010 and the second TC/T01-009, so results are not in
		// id order here.
		new HostSession().Run("click DeckEditor", "choose seriesSelect Test Crimson", "choose typeSelect Climax", "click searchButton", "quit");
		Assert.StartsWith("TC/T01-010 Crimson Dawn", Shown("Result1Card"));
		Assert.StartsWith("TC/T01-009 Crimson Flare", Shown("Result2Card"));
		// Only two climaxes come back, so a third result slot must not be active.
		Assert.False(Exists("Result3Card"));

		// With the alt-art toggle on, alternate arts such as TC/T01-001R appear. Sorted by ID,
		// each one follows its base card.
		new HostSession().Run("click DeckEditor", "choose seriesSelect Test Crimson", "click altArtToggle", "choose sortingTypeDropdown ID",
			"click searchButton", "scroll -1", "quit");
		Assert.StartsWith("TC/T01-001 ", Shown("Above1Card"));
		Assert.StartsWith("TC/T01-001R ", Shown("Above2Card"));
		Assert.StartsWith("TC/T01-003 ", Shown("Result1Card"));
	}

	[Fact]
	public void BuildingMovesCardsCyclesArtCountsSortsAndClears()
	{
		// The right-click puts the Knight into the first deck slot. The drags add a second copy at
		// slot 7 and then move it to slot 3. The middle-click on slot 1 switches that card to its
		// 005S art. This leaves two cards, hence soul 2 and red 2.
		new HostSession().Run("click DeckEditor", "choose seriesSelect Test Crimson", "type nameField Knight", "click searchButton",
			"rightclick Result1Card", "drag Result1Card Deck7", "drag Deck7Card Deck3", "middleclick Deck1Card", "quit");
		Assert.StartsWith("TC/T01-005S ", Shown("Deck1Card"));
		Assert.StartsWith("TC/T01-005 ", Shown("Deck3Card"));
		Assert.False(Exists("Deck7Card"));
		Assert.Equal("2", Shown("soulCounter"));
		Assert.Equal("2", Shown("redCounter"));

		// The climax fills slot 1 and two Knights fill slots 2 and 3. Dragging slot 3 back onto
		// the results removes that card, and Sort then puts character 005 ahead of climax 010.
		new HostSession().Run("click DeckEditor", "choose seriesSelect Test Crimson", "choose typeSelect Climax", "click searchButton",
			"drag Result1Card Deck1", "type nameField Knight", "choose typeSelect Any", "click searchButton",
			"drag Result1Card Deck2", "drag Result1Card Deck3", "drag Deck3Card Result1", "click Sort", "quit");
		Assert.StartsWith("TC/T01-005 ", Shown("Deck1Card"));
		Assert.StartsWith("TC/T01-010 ", Shown("Deck2Card"));
		Assert.False(Exists("Deck3Card"));

		// "show" prints the confirmation dialog while it is open. After Yes, the deck is empty,
		// the red counter is 0 and Save As can no longer be pressed.
		string log = new HostSession().Run(Lines("click DeckEditor", PasteDeck(), "click Clear", "show", "click clearConfirmationMenu/Yes", "quit"));
		Assert.Contains("Clear the deck?", log);
		Assert.False(Exists("Deck1Card"));
		Assert.Equal("0", Shown("redCounter"));
		Assert.False(Host.Find("saveAsButton").GetComponent<UnityEngine.UI.Button>().interactable);
	}

	[Fact]
	public void SaveAsChecksTheNameWarnsAndKeepsTheDeckAfterARestart()
	{
		HostSession session = new HostSession();
		// "Bad|Name" is refused and nothing is saved. The second Save stores "Red Test". Pressing
		// Save As again with the same name asks before overwriting, and Yes confirms.
		string log = session.Run(Lines("click DeckEditor", PasteDeck(), "click saveAsButton", "type SaveAsMenuNameEntry Bad|Name", "click Save",
			"type SaveAsMenuNameEntry Red Test", "click Save", "click saveAsButton", "click Save", "show", "click saveConfirmationMenu/Yes", "quit"));
		Assert.Contains("This name contains illegal characters.", log);
		Assert.Contains("Red Test already exists. Are you sure you want to overwrite it?", log);
		Assert.DoesNotContain("fewer than 8 climax", log);
		// DeckNames keeps the saved names joined by '|'; overwriting must not add "Red Test" a
		// second time.
		Assert.Equal(1, PlayerPrefs.GetString("DeckNames").Split('|').Count(n => n == "Red Test"));

		// 22 copies of 001 plus ids 002 to 008 four times each gives 22 + 7 × 4 = 50 cards with no
		// climax, since the climaxes are 009 and 010.
		string few = string.Join("\\n", Enumerable.Repeat("TC/T01-001", 22).Concat(Enumerable.Range(2, 7).SelectMany(i => Enumerable.Repeat($"TC/T01-{i:000}", 4))));
		log = session.Run(Lines("click DeckEditor", Paste(few), "click saveAsButton", "type SaveAsMenuNameEntry No Climax", "click Save", "show", "quit"));
		Assert.Contains("Your deck has fewer than 8 climax.", log);
		Assert.DoesNotContain("No Climax", PlayerPrefs.GetString("DeckNames"));

		// A fresh Run on the same session starts at the menu, whose deck dropdown must already
		// list the deck saved earlier.
		Assert.Contains("playerDeckChoice: dropdown [*Red Test", session.Run("show", "quit"));

		// Azure Starter is the first name stored: saved over, it is still listed once.
		session.Run("click DeckEditor", "click Load", "click \"Azure Starter\"", "click loadButton", "click saveAsButton", "click Save",
			"click saveConfirmationMenu/Yes", "quit");
		Assert.Equal(1, DeckSavingAndLoading.GetDeckList().Count(n => n == "Azure Starter"));
	}

	[Fact]
	public void LoadThroughTheDeckBrowserFillsGridNameAndSeries()
	{
		// A 50-card deck fills the grid through its last slot, Deck50.
		new HostSession().Run("click DeckEditor", "click Load", "click \"Azure Starter\"", "click loadButton", "quit");
		Assert.StartsWith("TA/T01-", Shown("Deck50Card"));
		Assert.Equal("Azure Starter", Host.Find("SaveAsMenuNameEntry").GetComponent<TMP_InputField>().text);
		TMP_Dropdown series = Host.Find("seriesSelect").GetComponent<TMP_Dropdown>();
		Assert.Equal("Test Azure", series.options[series.value].text);
		Assert.Equal("Sleeve: Default", Shown("sleeveSelectButton/Label"));
	}

	[Fact]
	public void ChosenSleeveIsSavedWithTheDeck()
	{
		HostSession session = new HostSession();
		string log = session.Run(Lines("click DeckEditor", PasteDeck(), "click sleeveSelectButton", "show", "click Blank.png",
			"click saveAsButton", "type SaveAsMenuNameEntry Sleeved", "click Save", "quit"));
		Assert.Contains("Default: button", log);
		Assert.Equal("Blank.png", PlayerPrefs.GetString("Sleeve_Sleeved"));

		session.Run("click DeckEditor", "click Load", "click Sleeved", "click loadButton", "quit");
		Assert.Equal("Sleeve: Blank.png", Shown("sleeveSelectButton/Label"));
	}

	[Fact]
	public void ImportFromFileAndPastedTextRefusesIllegalDecks()
	{
		// The two extra deck files are written into this copied data folder, and the session reads
		// its decks from there.
		string data = HostSession.CopyOfData();
		// Fifty copies of one non-Army card break the four-copy limit.
		File.WriteAllLines(Path.Combine(data, "StreamingAssets/Decks/Too Many.txt"), Enumerable.Repeat("TC/T01-002", 50));
		// RedDeck with an empty line after its 25th card; the import must skip that line and still
		// give RedDeck exactly.
		File.WriteAllLines(Path.Combine(data, "StreamingAssets/Decks/Blank Line.txt"), RedDeck.Take(25).Append("").Concat(RedDeck.Skip(25)));
		HostSession session = new HostSession(dataFolder: data);

		session.Run("click DeckEditor", "click Load", "click Import", "click \"Crimson Sample.txt\"", "quit");
		Assert.Equal("Crimson Sample", Host.Find("SaveAsMenuNameEntry").GetComponent<TMP_InputField>().text);
		Assert.Equal(50, Editor.GetCardsInDeck().Count);
		session.Run("click DeckEditor", "click Load", "click Import", "click \"Blank Line.txt\"", "quit");
		Assert.Equal(RedDeck, Editor.GetCardsInDeck().Select(c => c.id));

		// A refused file leaves the editor's deck empty and shows "Illegal deck."
		string log = session.Run("click DeckEditor", "click Load", "click Import", "click \"Too Many.txt\"", "show", "quit");
		Assert.Contains("Illegal deck.", log);
		Assert.Empty(Editor.GetCardsInDeck());

		// Export format: a title line, then id, count and name separated by tabs. The counts 14 +
		// 9 × 4 rebuild RedDeck's 50 cards in its order.
		string encore = "Red deck\\nTC/T01-001\\t14\\tCrimson Recruit\\n" + string.Join("\\n", Enumerable.Range(2, 9).Select(i => $"TC/T01-{i:000}\\t4\\tx"));
		session.Run(Lines("click DeckEditor", Paste(encore), "quit"));
		Assert.Equal(RedDeck, Editor.GetCardsInDeck().Select(c => c.id));

		session.Run(Lines("click DeckEditor", PasteDeck(), "quit"));
		Assert.Equal(RedDeck, Editor.GetCardsInDeck().Select(c => c.id));

		// An id missing from the library stops the paste, and the error text names that id.
		session.Run(Lines("click DeckEditor", Paste("TC/T01-001\\nTC/T01-999"), "quit"));
		Assert.Equal("Error loading deck. Card not found: TC/T01-999", Shown("importPasteErrorText"));
		session.Run(Lines("click DeckEditor", Paste(string.Join("\\n", Enumerable.Repeat("TC/T01-002", 50))), "quit"));
		Assert.Equal("Illegal deck.", Shown("importPasteErrorText"));
	}

	[Fact]
	public void KeyPPrintsTheDeckAndBackReturnsToTheMenu()
	{
		// Key P logs every deck id on its own line, in deck order.
		string log = new HostSession().Run(Lines("click DeckEditor", PasteDeck(), "key P", "click Back", "quit"));
		Assert.Contains(string.Join("\n", RedDeck) + "\n", log);
		Assert.Equal("MainMenu", Runtime.CurrentScene);
		Assert.True(Exists("VSComputer"));
	}

	[Fact]
	public void ADeckSavedInTheEditorIsPlayedAgainstTheComputer()
	{
		// Fixes the random seed so the duel that follows starts the same way each time.
		Runtime.SetRandomSeed(3);
		new HostSession().Run(Lines("click DeckEditor", PasteDeck("TA"), "click saveAsButton", "type SaveAsMenuNameEntry Blue Test", "click Save",
			"click Back", "click VSComputer", "click \"Blue Test\"", "click loadButton", "wait 3", "quit"));
		Assert.Equal("Duel", Runtime.CurrentScene);
		// At least one card in the duel must come from the TA-prefixed deck saved in the editor.
		Assert.Contains(Object.FindObjectsOfType<DeckCard>(), c => c.GetIdentity() != null && c.GetIdentity().id.StartsWith("TA/"));
	}

	// ---- rules ----

	[Fact]
	public void CanAddCardToDeckHoldsFiftyCardsCopiesAndEightClimaxes()
	{
		new HostSession().Run("click DeckEditor", "quit");
		// An empty editor accepts any single card.
		Assert.True(Editor.CanAddCardToDeck(Card("TC/T01-002")));

		new HostSession().Run(Lines("click DeckEditor", PasteDeck(), "quit"));
		DeckEditorRedo editor = Editor;
		Assert.False(editor.CanAddCardToDeck(Card("TC/T01-001")));                       // 50 cards
		// Given a second card, the check is for a swap, so the deck stays at 50 and only the copy
		// and climax limits apply.
		Assert.True(editor.CanAddCardToDeck(Card("TC/T01-001"), Card("TC/T01-002")));    // Army: no copy limit
		Assert.False(editor.CanAddCardToDeck(Card("TC/T01-002"), Card("TC/T01-001")));   // a 5th copy
		Assert.False(editor.CanAddCardToDeck(Card("TA/T01-009"), Card("TC/T01-001")));   // a 9th climax
		Assert.True(editor.CanAddCardToDeck(Card("TA/T01-009"), Card("TC/T01-009")));    // climax for climax
	}

	[Fact]
	public void DeckNamesRefuseBarNewLineAndTab()
	{
		Assert.True(DeckSavingAndLoading.ValidateName("My Deck 2"));
		Assert.False(DeckSavingAndLoading.ValidateName("a|b"));
		Assert.False(DeckSavingAndLoading.ValidateName("a\nb"));
		Assert.False(DeckSavingAndLoading.ValidateName("a\tb"));
	}

	[Fact]
	public void ImportReadsOneIdALineAndTheTabSeparatedExport()
	{
		new HostSession().Run("quit");
		// Blank lines are skipped and spaces around an id are trimmed; success leaves the error
		// empty rather than null.
		List<WeissCard> plain = DeckSavingAndLoading.ImportDeckFromText("TC/T01-001\n\n TC/T01-009 \n", out string error);
		Assert.Equal(new[] { "TC/T01-001", "TC/T01-009" }, plain.Select(c => c.id));
		Assert.Equal("", error);
		DeckSavingAndLoading.ImportDeckFromText("TC/T01-001\nTC/T01-999", out error);
		Assert.Equal("Card not found: TC/T01-999", error);

		// A line counts only with a numeric count after a tab. "TC/T01-009" (no tab) and
		// "TC/T01-002\tx" give nothing, so the result is three copies of 001 and two of
		// TA/T01-004.
		List<WeissCard> encore = DeckSavingAndLoading.ImportEncoreDecks("TC/T01-001\t3\tRecruit\nTC/T01-009\nTC/T01-002\tx\nTA/T01-004\t2", out _);
		Assert.Equal(new[] { "TC/T01-001", "TC/T01-001", "TC/T01-001", "TA/T01-004", "TA/T01-004" }, encore.Select(c => c.id));

		// Each illegal list below starts from RedDeck minus one recruit: 49 cards, then a fifth
		// TC/T01-002, then a ninth climax.
		List<WeissCard> legal = RedDeck.Select(Card).ToList();
		Assert.True(DeckSavingAndLoading.DeckIsLegal(legal));
		Assert.False(DeckSavingAndLoading.DeckIsLegal(legal.Skip(1).ToList()));
		Assert.False(DeckSavingAndLoading.DeckIsLegal(legal.Skip(1).Append(Card("TC/T01-002")).ToList()));
		Assert.False(DeckSavingAndLoading.DeckIsLegal(legal.Skip(1).Append(Card("TA/T01-009")).ToList()));
	}

	[Fact]
	public void SearchFiltersEachField()
	{
		new HostSession().Run("quit");
		// Alternate arts (cards with a cloneOf) are left out, so each expected list holds base ids
		// only.
		IEnumerable<string> Ids(string set = "Any", string name = "", string level = "Any", string cost = "Any", string color = "Any",
			string type = "Any", string trait = "", string text = "") =>
			CardLibrary.Search("Test Crimson", set, name, level, cost, color, type, trait, text).Where(c => c.cloneOf == null).Select(c => c.id);

		// The name filter ignores surrounding spaces and case.
		Assert.Equal(new[] { "TC/T01-005" }, Ids(name: " knight "));
		Assert.Equal(new[] { "TC/T01-004", "TC/T01-005" }, Ids(level: "1"));
		Assert.Equal(new[] { "TC/T01-007", "TC/T01-008" }, Ids(cost: "2"));
		Assert.Empty(Ids(cost: "3+"));
		Assert.Empty(Ids(color: "Blue"));
		Assert.Equal(new[] { "TC/T01-009", "TC/T01-010" }, Ids(type: "Climax"));
		// A partial trait in upper case still matches eight cards.
		Assert.Equal(8, Ids(trait: "CRIM").Count());
		Assert.Equal(new[] { "TC/T01-003" }, Ids(text: "When this card attacks"));
		Assert.Empty(Ids(set: "Another Set"));
		// Searching the other series for a Crimson name finds nothing.
		Assert.Empty(CardLibrary.Search("Test Azure", "Any", "Crimson", "Any", "Any", "Any", "Any", "", ""));
	}
}
