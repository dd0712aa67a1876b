using System.Text.RegularExpressions;
using Xunit;

// The Steam lobby (SteamEntry) through the host: Main menu → Steam → a deck → Load, then Host.
public class SteamTests
{
	static readonly string[] EnterLobby = { "click Steam", "click \"Azure Starter\"", "click loadButton" };

	/// <summary>
	/// Every script enters the lobby first and ends with quit.
	/// </summary>
	static string[] Lines(params string[] more) => [.. EnterLobby, .. more, "quit"];

	[Fact]
	public void HostCreatesTheLobbyAndListsTheLocalPlayer()
	{
		string screen = new HostSession().Run(Lines("show", "click Host", "show", "click StartGame"));
		// Entering the screen hosts nothing: a friend's game that accepts an invite joins as a client.
		string entered = screen.Substring(0, screen.LastIndexOf("Canvas"));
		// An empty lobby name, with no value after it.
		Assert.Contains("lobbyNameText\n", entered);
		Assert.DoesNotContain("playerNameText", entered);
		screen = screen.Substring(screen.LastIndexOf("Canvas"));
		Assert.Contains("lobbyNameText: \"Player's lobby\"", screen);
		// Only the host is listed.
		Assert.Single(Regex.Matches(screen, "playerNameText: "));
		Assert.Contains("playerNameText: \"Player\"", screen);
		// Alone in the lobby the host cannot start.
		Assert.Contains("StartGame: button (disabled)", screen);
		// The session reports the refused click on StartGame.
		Assert.Contains("! StartGame is not interactable", screen);
	}

	[Fact]
	public void ASecondPlayerJoinsAndTheHostCanStart()
	{
		string screen = new HostSession().Run(Lines("click Host", "click JoinSecondPlayer", "show"));
		Assert.Contains("playerNameText: \"Player\"", screen);
		Assert.Contains("playerNameText: \"Player 2\"", screen);
		// StartGame with no "(disabled)" after it.
		Assert.Matches("StartGame: button\r?\n", screen);
	}

	[Fact]
	public void StartGameLoadsTheOnlineDuelWithBothDecks()
	{
		UnityEngine.Runtime.SetRandomSeed(3);
		string screen = new HostSession().Run(Lines("click Host", "click JoinSecondPlayer", "click StartGame", "wait 5", "show"));
		Assert.Contains("Player 1 Joined", screen);
		Assert.Contains("Player 2 Joined", screen);
		// Both 50-card decks are in play: five cards drawn each, and the game asks for the mulligan.
		Assert.Equal(2, Regex.Matches(screen, "totalText: \"45\"").Count);
		Assert.Contains("Select cards to discard and draw the same number of cards.", screen);
		// After the game starts, the lobby UI is gone.
		Assert.DoesNotContain("lobbyNameText", screen.Substring(screen.LastIndexOf("MainMenuSingleton")));
	}

	[Fact]
	public void MainMenuLeavesTheLobbyAndALaterVisitHostsAnewOnHost()
	{
		string[] shows = new HostSession().Run(Lines("click Host", "click JoinSecondPlayer", "click MainMenu", "show",
			"click Steam", "click \"Azure Starter\"", "click loadButton", "show", "click Host", "show")).Split("MainMenuSingleton\n");
		string menu = shows[1];
		Assert.Contains("Version ", menu);
		Assert.DoesNotContain("LocalGamePlayer", menu);
		Assert.DoesNotContain("Lobby", menu);
		// Back in the lobby: nothing hosted until Host, then a new lobby with only this user in it.
		Assert.Contains("lobbyNameText\n", shows[2]);
		Assert.DoesNotContain("playerNameText", shows[2]);
		Assert.Contains("lobbyNameText: \"Player's lobby\"", shows[3]);
		Assert.Single(Regex.Matches(shows[3], "playerNameText: "));
		// Hosting again must not fail as already started.
		Assert.DoesNotContain("already started", string.Concat(shows));
	}
}
