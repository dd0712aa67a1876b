using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The debug console (Ctrl+D; buttons from StreamingAssets/DebugTools.txt) and the debug keys, in a game against the computer.
public class DebugTests
{
	/// <summary>
	/// CallerFilePath is filled in at compile time, so this path climbs two folders up from where
	/// the source file sat when built and goes into src/Assets.
	/// </summary>
	static string Assets([CallerFilePath] string me = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(me), "..", "..", "src", "Assets"));

	// From the menu into a game against AI_Azure (AIVersion5) with Azure Starter; with seed 3 you go first and are
	// asked for the first-turn discard.
	static readonly string[] Start = { "choose aiDeckChoice AI_Azure", "click VSComputer", "click \"Azure Starter\"", "click loadButton", "wait 5" };

	// Discard Azure Queen, clock Azure Vanguard: your main phase.
	static readonly string[] ToMainPhase = { "click \"Hand/Azure Queen\"", "click HandDone", "wait 10", "click \"Hand/Azure Vanguard\"", "click ClockDone", "wait 3" };

	static string Play(params string[] lines)
	{
		// Seed 3 before each session keeps the deal and turn order that Start and ToMainPhase rely
		// on.
		Runtime.SetRandomSeed(3);
		return new HostSession(null, Assets()).Run(Start.Concat(lines).Append("quit").ToArray());
	}

	// Each "show" of the output (the screen starts with the menu's singleton object).
	static string[] Screens(string output) => output.Split("\nMainMenuSingleton\n").Skip(1).ToArray();

	/// <summary>
	/// Counts the lines that begin with "zone/", one per object listed under that zone.
	/// </summary>
	static int Count(string screen, string zone) => Regex.Matches(screen, "\n" + zone + "/").Count;

	/// <summary>
	/// Empty when Player1's deck counter does not appear on the screen.
	/// </summary>
	static string MyDeck(string screen) => Regex.Match(screen, "Player1\n  Deck\n    totalText: \"(\\d+)\"").Groups[1].Value;

	[Fact]
	public void CtrlDShowsTheButtonsAndEachRunsItsEffectWhenYouAreFree()
	{
		// This first click must be refused, because the game is still waiting on the first-turn
		// discard.
		string output = Play("key LeftControl D", "show", "click \"Draw 1\"",      // busy with the first-turn discard
			ToMainPhase[0], ToMainPhase[1], ToMainPhase[2], ToMainPhase[3], ToMainPhase[4], ToMainPhase[5], "show",
			"click \"Draw 1\"", "wait 3", "show", "click \"Mill 2\"", "wait 3", "show", "key LeftControl D", "show");
		string[] s = Screens(output);
		Assert.Contains("DebugButton(Clone): button (disabled)\n      Label: \"Draw 1\"", s[0]);
		Assert.Contains("! DebugButton(Clone) is not interactable", output);
		Assert.Contains("DebugButton(Clone): button\n      Label: \"Draw 1\"", s[1]);
		Assert.Contains("phaseText: \"Your Main Phase\"", s[1]);
		Assert.Equal(("40", Count(s[1], "Hand") + 1), (MyDeck(s[2]), Count(s[2], "Hand")));                // Draw 1
		Assert.Equal(("38", Count(s[2], "WaitingRoom") + 2), (MyDeck(s[3]), Count(s[3], "WaitingRoom")));  // Mill 2
		Assert.DoesNotContain("DebugButton", s[4]);
		Assert.DoesNotContain("Exception", output);
	}

	[Fact]
	public void EqualsAndMinusPutTheTopCardOfYourDeckIntoTheLevelZoneAndStock()
	{
		string[] s = Screens(Play("show", "key Equals", "show", "key Minus", "show"));
		// Each key takes exactly one card off the top, so the deck drops by one per screen.
		Assert.Equal(("44", 1), (MyDeck(s[1]), Count(s[1], "LevelZone")));
		Assert.Equal(("43", 1), (MyDeck(s[2]), Count(s[2], "Stock")));
		Assert.Equal(0, Count(s[0], "LevelZone") + Count(s[0], "Stock"));
	}

	[Fact]
	public void KeysZeroEightAndNinePrintTheValuationsOfAIVersion5()
	{
		string output = Play("key Alpha0", "key Alpha8", "key Alpha9");
		Assert.Matches("For Azure \\w+\nHand = \\d+\nBackstage = \\d+", output);
		Assert.Matches("For cards on stage.\nFor cards in hand.\nFor Azure \\w+ in hand:\nLeft \\d+\nMiddle \\d+\nRight \\d+", output);
		Assert.Matches("Predict AI's compression: [\\d.]+\nPredict opponent's compression: [\\d.]+", output);
	}
}
