using System.Text.RegularExpressions;
using Xunit;

// The Steam lobby (SteamEntry) through the host: Main menu → Steam → a deck → Load.
public class SteamTests
{
	static readonly string[] EnterLobby = { "click Steam", "click \"Azure Starter\"", "click loadButton" };

	static string[] Lines(params string[] more) => [.. EnterLobby, .. more, "quit"];

	[Fact]
	public void EnteringTheLobbyHostsItAndListsTheLocalPlayer()
	{
		string screen = new HostSession().Run(Lines("show", "click StartGame"));
		Assert.Contains("lobbyNameText: \"Player's lobby\"", screen);
		Assert.Single(Regex.Matches(screen, "playerNameText: "));
		Assert.Contains("playerNameText: \"Player\"", screen);
		// Alone in the lobby the host cannot start.
		Assert.Contains("StartGame: button (disabled)", screen);
		Assert.Contains("! StartGame is not interactable", screen);
	}

	[Fact]
	public void ASecondPlayerJoinsAndTheHostCanStart()
	{
		string screen = new HostSession().Run(Lines("click JoinSecondPlayer", "show"));
		Assert.Contains("playerNameText: \"Player\"", screen);
		Assert.Contains("playerNameText: \"Player 2\"", screen);
		Assert.Matches("StartGame: button\r?\n", screen);
	}

	[Fact]
	public void StartGameLoadsTheOnlineDuelWithBothDecks()
	{
		UnityEngine.Runtime.SetRandomSeed(3);
		string screen = new HostSession().Run(Lines("click JoinSecondPlayer", "click StartGame", "wait 5", "show"));
		Assert.Contains("Player 1 Joined", screen);
		Assert.Contains("Player 2 Joined", screen);
		// Both 50-card decks are in play: five cards drawn each, and the game asks for the mulligan.
		Assert.Equal(2, Regex.Matches(screen, "totalText: \"45\"").Count);
		Assert.Contains("Select cards to discard and draw the same number of cards.", screen);
		Assert.DoesNotContain("lobbyNameText", screen.Substring(screen.LastIndexOf("MainMenuSingleton")));
	}

	[Fact]
	public void MainMenuLeavesTheLobbyAndALaterVisitHostsAnew()
	{
		string screen = new HostSession().Run(Lines("click JoinSecondPlayer", "click MainMenu", "show",
			"click Steam", "click \"Azure Starter\"", "click loadButton", "show"));
		string menu = screen.Substring(0, screen.LastIndexOf("MainMenuSingleton"));
		menu = menu.Substring(menu.LastIndexOf("MainMenuSingleton"));
		Assert.Contains("Version ", menu);
		Assert.DoesNotContain("LocalGamePlayer", menu);
		Assert.DoesNotContain("Lobby", menu);
		// Back in the lobby: a new one, hosted once, with only this user in it.
		string again = screen.Substring(screen.LastIndexOf("MainMenuSingleton"));
		Assert.Contains("lobbyNameText: \"Player's lobby\"", again);
		Assert.Single(Regex.Matches(again, "playerNameText: "));
		Assert.DoesNotContain("already started", screen);
	}
}
