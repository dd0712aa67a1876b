using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// The Duel scene (a game against the computer) as a user plays it from the main menu, and the rules it rests on.
public class DuelTests
{
	// The checkout's src/Assets, wherever the tests run from.
	static string Assets([CallerFilePath] string me = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(me), "..", "..", "src", "Assets"));

	static HostSession Session() => new HostSession(null, Assets());

	// Main menu -> VS Computer -> the AI's deck -> your deck (#k in the deck list: 1 Azure Starter, 2 AI_Plain,
	// 3 AI_Azure, 4 AI_Crimson) -> Load, holding A when the computer plays your seat.
	static string[] StartGame(int myDeck, string aiDeck, bool aiForMe)
	{
		return new[] { "choose aiDeckChoice " + aiDeck, "click VSComputer", "click Deck(Clone)#" + myDeck,
			aiForMe ? "hold A" : "wait 0", "click loadButton", "release A" };
	}

	/// <summary>
	/// DUEL_AI names the AI used. It is cleared in finally, so later tests see none even if Run
	/// throws.
	/// </summary>
	static string PlayAIvsAI(int myDeck, string aiDeck, string namedAI = null, int seed = 7)
	{
		Environment.SetEnvironmentVariable("DUEL_AI", namedAI);
		try
		{
			Runtime.SetRandomSeed(seed);
			string[] lines = StartGame(myDeck, aiDeck, true);
			// The 600-second wait gives the game time to end and return to the menu before the
			// second show.
			return Session().Run(lines[0], lines[1], lines[2], lines[3], lines[4], lines[5], "wait 20", "show", "wait 600", "show", "quit");
		}
		finally { Environment.SetEnvironmentVariable("DUEL_AI", null); }
	}

	static void AssertGameEndedInMenu(string output)
	{
		Assert.Contains("The deck was found.", output);
		Assert.Matches("play sound1[34]", output);
		Assert.Contains("Called ReturnToMainMenu()", output);
		// Only the text after the last return is searched, so an earlier menu screen can't satisfy
		// the check.
		Assert.Contains("VSComputer: button", output.Substring(output.LastIndexOf("Called ReturnToMainMenu()")));
		Assert.DoesNotContain("Exception", output);
	}

	/// <summary>
	/// The seed defaults to 7. Cases that pass 2 need a different game course.
	/// </summary>
	[Theory]
	[InlineData(4, "AI_Crimson", null, "(?s)Experience 0.*Experience 0")]  // AIVersion6 for you, AIVersion6 opponent: both read AI_Crimson.txt
	[InlineData(3, "AI_Crimson", null, "AI Counter step version 5")]       // AIVersion5 for you
	[InlineData(2, "AI_Azure", null, "Fallback to generic AI", 2)]         // generic AI for you, AIVersion5 opponent (a seed that keeps its stage search short)
	[InlineData(4, "AI_Crimson", "AIVersion3", "AttackWith 3 Crimson Recruit")]                 // opponents placed by the scene variant
	[InlineData(4, "AI_Crimson", "AIVersion4", "Opponent MiddleCenter/Crimson Recruit", 2)]  // goes first: plays its file's best CenterStage card
	[InlineData(4, "AI_Crimson", "DeckSpecificAI", "AI Parsing PLAY Crimson Recruit")]
	public void AIvsAIGameReachesAWinnerAndReturnsToTheMenu(int myDeck, string aiDeck, string namedAI, string aiTrace, int seed = 7)
	{
		string output = PlayAIvsAI(myDeck, aiDeck, namedAI, seed);
		AssertGameEndedInMenu(output);
		Assert.Matches(aiTrace, output);
	}

	[Fact]
	public void QuitDuringAGameReturnsToTheMenu()
	{
		Runtime.SetRandomSeed(3);
		string[] start = StartGame(1, "AI_Crimson", false);
		// Quit is clicked while the first-turn discard prompt is open.
		string output = Session().Run(start[0], start[1], start[2], start[3], start[4], start[5], "wait 5", "show", "click Quit", "show", "quit");
		Assert.Contains("Select cards to discard", output);
		Assert.Contains("Called ReturnToMainMenu()", output);
		Assert.Contains("VSComputer: button", output.Substring(output.LastIndexOf("Called ReturnToMainMenu()")));
	}

	// With seed 3 you go first holding 2 Recruits, Vanguard, Queen and Insight (an event).
	[Fact]
	public void AHumanTurnPlaysCharactersAnEventAClimaxAndAttacks()
	{
		Runtime.SetRandomSeed(3);
		string[] start = StartGame(1, "AI_Crimson", false);
		string output = Session().Run(start[0], start[1], start[2], start[3], start[4], start[5], "wait 5",
			"click \"Hand/Azure Queen\"", "click HandDone", "wait 10",                       // first-turn discard
			"click \"Hand/Azure Vanguard\"", "click ClockDone", "wait 3",                     // clock
			"click \"Hand/Azure Recruit\"", "click \"ActionList(Clone)/Action(Clone)\"", "click Player1/MiddleCenter", "wait 2",
			"click \"Hand/Azure Scout\"", "click \"ActionList(Clone)/Action(Clone)\"", "click Player1/LeftCenter", "wait 2",
			"click \"Hand/Azure Insight\"", "click \"ActionList(Clone)/Action(Clone)\"", "wait 3", // event: draw a card
			"click PhaseButton", "wait 2",
			"click \"Hand/Azure Tide\"", "click \"ActionList(Clone)/Action(Clone)\"", "wait 3",  // climax: +1000 to all
			"show",
			"click PhaseButton", "show", "click No",                                               // yes/no on ending the attacks
			"click \"MiddleCenter/Azure Recruit\"", "show", "click \"ActionList(Clone)/Action(Clone)\"", "wait 2",
			"click MyWaitingRoom", "show", "quit");
		// The lazy group skips the card's indented lines up to its powerText, so the power belongs
		// to that card.
		Assert.Matches("MiddleCenter/Azure Recruit\n(  .*\n)*?    powerText: \"4000\"", output);  // 3000 + climax
		Assert.Matches("LeftCenter/Azure Scout\n(  .*\n)*?    powerText: \"3500\"", output);
		Assert.Contains("Climax/Azure Tide", output);
		Assert.Contains("WaitingRoom/Azure Insight", output);
		Assert.Contains("Are you sure you want to end your attack phase?", output);
		Assert.Contains("Label: \"Direct Attack\"", output);
		Assert.Contains("messageText: \"Viewing your waiting room.\"", output);
		Assert.DoesNotContain("Exception", output);
	}
}
