/*
 * Plays LAN online games inside one process and checks both players' screens and the network
 * layer. Play seeds the random generator with 3, puts the HostAndJoin steps before the given lines
 * and quit after them, and runs the whole script on one HostSession. Seat and Count then read the
 * result from the scene objects and the printed output. Other tests first set up a game, then call
 * network-player methods directly, or round-trip values through Mirror's generated writers and
 * readers. Seat(n) and MainMenuSingleton.instance are read after Run returns, so each assert
 * depends on the run just made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Mirror;
using UnityEngine;
using Xunit;

// LAN play as two users play it in one process: the host's user hosts from OnlineEntry (Screen1, Player1), the second
// user finds that game from the lobby on Screen2 and joins it (Player2); and the rules the online game rests on.
public class OnlineTests
{
	/// <summary>
	/// CallerFilePath fills in this source file's path at compile time, so the assets are found two
	/// folders up under src/Assets, wherever the tests are run from.
	/// </summary>
	static string Assets([CallerFilePath] string me = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(me), "..", "..", "src", "Assets"));

	static readonly string[] HostAndJoin = { "click Online", "click \"Azure Starter\"", "click loadButton", "click Host",
		"click Screen2/Lobby/Find", "click Screen2/Lobby/Join" };

	// Both players keep their opening hands (with seed 3 Player1 goes first and holds an Azure Recruit).
	static readonly string[] ToFirstClockPhase = { "wait 6.5", "click Screen1/PlayerUI/HandDone", "click Screen2/PlayerUI/HandDone", "wait 3" };

	static string Play(HostSession session, params string[] lines)
	{
		// The seed is set just before the run so the deal repeats; the card names and who goes
		// first in these tests rely on it.
		Runtime.SetRandomSeed(3);
		return session.Run(HostAndJoin.Concat(lines).Append("quit").ToArray());
	}

	/// <summary>
	/// Passes no prefs folder and uses the repository's asset folder as the data folder; tests that
	/// write data build their own session and call the other overload.
	/// </summary>
	static string Play(params string[] lines) => Play(new HostSession(null, Assets()), lines);

	/// <summary>
	/// Seats are found by the object names Player1 and Player2; GameObject.Find returns null once
	/// such an object is gone.
	/// </summary>
	static Player Seat(int n) => GameObject.Find("Player" + n).GetComponent<Player>();

	/// <summary>
	/// Escaping makes the part match literally, so parentheses and slashes in dump paths are
	/// counted as written.
	/// </summary>
	static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

	[Fact]
	public void HostAndJoinStartAGameWhoseTurnsPassAsEachPlayerActs()
	{
		// Clicking Screen1 or Screen2 comes before the clicks meant for that user's window; this
		// script covers discards, both clock phases, playing Azure Recruit and a direct attack.
		string output = Play("wait 1.5", "show", "wait 5", "click Screen1", "click \"Hand/Azure Duelist\"", "click \"Hand/Azure Insight\"", "click Screen1/PlayerUI/HandDone",
			"click Screen2", "click \"Opponent Hand/card#1\"", "click \"Opponent Hand/card#2\"", "click Screen2/PlayerUI/HandDone", "wait 3", "show",
			"click Screen1", "click \"Hand/Azure Vanguard\"", "click Screen1/PlayerUI/ClockDone", "wait 3", "click \"Hand/Azure Recruit\"", "click \"Play Character\"", "click Player1/MiddleCenter", "wait 2",
			"click Screen1/PlayerUI/PhaseButton", "wait 3", "click Screen1/PlayerUI/PhaseButton", "wait 3",
			"click \"MiddleCenter/Azure Recruit\"", "click \"Direct Attack\"", "wait 8", "show",
			"click Screen2", "click \"Opponent Hand/card#1\"", "click Screen2/PlayerUI/ClockDone", "wait 3");
		// Splitting at each Canvas heading leaves the text before the first one in shows[0], so
		// shows[2] and shows[3] hold the second and third show.
		string[] shows = output.Split("\nCanvas\n");

		Assert.Contains("Player 1 Joined", output);
		Assert.Contains("Player 2 Joined", output);
		Assert.Equal(50, Seat(1).myCards.Count);
		Assert.Equal(50, Seat(2).myCards.Count);
		// The lazy multi-line groups let Going First be found anywhere under Screen1, and Going
		// Second under the later Screen2.
		Assert.Matches("Screen1: button(\n.*)*?\n +bigText: \"Going First\"(\n.*)*?\n  Screen2: button(\n.*)*?\n +bigText: \"Going Second\"", output);
		Assert.Contains("\nMiddleCenter/Azure Recruit", output);
		Assert.Contains("textbox: \"Opponent's trigger check:\"", output);
		// Each seat discarded two in the first-turn discard and drew two (Player1 has drawn for its turn too); then each clocked one.
		Assert.Equal((2, 2, 6, 5), (Count(shows[2], "\nWaitingRoom/"), Count(shows[2], "\nOpponent WaitingRoom/"), Count(shows[2], "\nHand/"), Count(shows[2], "\nOpponent Hand/")));
		Assert.Contains("\nWaitingRoom/Azure Insight", shows[2]);
		Assert.Contains("\nClock/Azure Vanguard", shows[3]);
		Assert.Matches("Screen2: button(\n.*)*?\n +phaseText: \"Your Clock Phase\"", shows[3]);
		// Player2 clocks one more card after the third show, so its clock holds the count shown
		// there plus one.
		Assert.Equal(Count(shows[3], "\nOpponent Clock/") + 1, Seat(2).clock.size);
		// The runtime must have recorded no exceptions during the whole game.
		Assert.Empty(Runtime.Exceptions);
	}

	[Fact]
	public void AChatLineReachesBothPlayers()
	{
		// The typed text ends in an escaped newline, which sends the line; the input is then
		// checked to be empty in the last OnlineChat dump.
		string output = Play("wait 2", "type OnlineChat/input hello there\\n", "show");

		// Two textboxes: the line shows up in both users' chat.
		Assert.Equal(2, Count(output, "textbox: \"hello there\""));
		Assert.Contains("input: input \"\"", output.Substring(output.LastIndexOf("OnlineChat")));
	}

	[Fact]
	public void SurrenderGivesTheOpponentTheWinAndBothAcceptingStartsARematch()
	{
		// Player1 ends its turn first, so that it is the defending player when the rematch begins.
		string output = Play(ToFirstClockPhase.Concat(new[] { "click Screen1/PlayerUI/ClockDone", "wait 3", "click Screen1/PlayerUI/PhaseButton", "wait 3",
			"click Screen1/PlayerUI/PhaseButton", "wait 3", "click Screen1/PlayerUI/PhaseButton", "wait 3", "click Screen1/PlayerUI/Quit", "wait 1", "show", "wait 4",
			"click Screen1", "click RematchWindow/Yes", "click Screen2", "click RematchWindow/Yes", "show", "wait 2.5", "show" }).ToArray());

		Assert.Contains("Player surrenders", output);
		// The escaped backslash-n matches the literal \n that the dump prints inside bigText.
		Assert.Matches("Screen1: button(\n.*)*?\n +bigText: \"You Lose\"(\n.*)*?\n  Screen2: button(\n.*)*?\n +bigText: \"You Win\\\\n\\(surrender\\)\"", output);
		Assert.Contains("attempting rematch", output);
		Assert.Matches("messageText: \"REMATCH\"", output);
		// Only the output after the last rematch attempt is searched, so Going First must come
		// from the new game.
		Assert.Contains("Going First", output.Substring(output.LastIndexOf("attempting rematch")));
		// The seats keep their Player2 roles in the rematch, and both still hold 50 cards.
		Assert.Equal((false, true), (Seat(1).isPlayer2, Seat(2).isPlayer2));
		Assert.Equal(50, Seat(1).myCards.Count);
		Assert.Equal(50, Seat(2).myCards.Count);
	}

	[Fact]
	public void OneRefusingTheRematchTakesBothToTheMainMenuAndStopsTheHost()
	{
		// This time Player2 surrenders; a single No is enough to end the game for both users.
		string output = Play(ToFirstClockPhase.Concat(new[] { "click Screen2/PlayerUI/Quit", "wait 5", "click Screen2", "click RematchWindow/No", "show" }).ToArray());

		Assert.Contains("Called ReturnToMainMenu()", output);
		Assert.Contains("VSComputer: button", output.Substring(output.LastIndexOf("Called ReturnToMainMenu()")));
		// The server is no longer active and the seat objects have been destroyed.
		Assert.False(NetworkServer.active);
		Assert.Null(GameObject.Find("Player1"));
	}

	// A PNG header giving the size, padded to `length` bytes: the sleeve stands whole only when its chunks are put back in order.
	static byte[] Sleeve(int width, int height, int length)
	{
		// Only the four signature bytes and the two size fields are set, and every other byte
		// stays zero.
		byte[] data = new byte[length];
		new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }.CopyTo(data, 0);
		// Offsets 16 and 20 are where a PNG's IHDR width and height sit; reversing BitConverter's
		// bytes stores them most significant byte first, as PNG needs, on a little-endian machine.
		BitConverter.GetBytes(width).Reverse().ToArray().CopyTo(data, 16);
		BitConverter.GetBytes(height).Reverse().ToArray().CopyTo(data, 20);
		return data;
	}

	// Both clients share this process's StreamingAssets, so the sleeve that only the opponent has is named with a
	// folder (Sleeves/Theirs/Big.png is absent) while the sender reads Sleeves/<file name>.
	static string PlayWithSleeve(bool optionsOn)
	{
		string data = HostSession.CopyOfData();
		Directory.CreateDirectory(Path.Combine(data, "StreamingAssets", "Sleeves"));
		File.WriteAllBytes(Path.Combine(data, "StreamingAssets", "Sleeves", "Big.png"), Sleeve(250, 350, 40000));
		HostSession first = new HostSession(null, data);
		// The first session only saves the option choices, or nothing, to its prefs folder; the
		// sleeve preference is then added to the same prefs, which the second session reuses.
		first.Run(optionsOn ? new[] { "click Settings", "click ReceiveImage/On", "click SendImage/On", "click Options/MainMenu", "quit" } : new[] { "quit" });
		PlayerPrefs.SetString("Sleeve_Azure Starter", "Theirs/Big.png");
		PlayerPrefs.Save();
		return Play(new HostSession(first.PrefsFolder, data), "wait 1");
	}

	[Fact]
	public void ACustomSleeveTheOpponentLacksIsSentInChunksWhenOptionsAllowIt()
	{
		string output = PlayWithSleeve(true);
		// The request and the receipt each appear twice, and Seat(2)'s texture takes its size from
		// the header the sender wrote.
		Assert.Equal(2, Count(output, "Requesting sleeve data from opponent."));
		Assert.Equal(2, Count(output, "Got sleeve data image from opponent"));
		Assert.Equal((250, 350), (Seat(2).cardSleeveTexture.width, Seat(2).cardSleeveTexture.height));

		// A fresh run with the options left off makes no request and leaves no texture.
		output = PlayWithSleeve(false);
		Assert.DoesNotContain("Requesting sleeve data", output);
		Assert.Null(Seat(2).cardSleeveTexture);
	}

	[Fact]
	public void SleeveChunksAreStitchedInOrderOnceAllHaveArrivedAndOnlyWhenOptionsAllowIt()
	{
		// Once the game is up, the chunk handler of Player1's network player is called directly;
		// the assembled image goes to Seat(2), its opponent.
		Play("click Screen1", "wait 1");
		NetworkPlayer receiver = Seat(1).myNetworkPlayer;
		byte[] sleeve = Sleeve(120, 170, 20000);
		// The 20000 bytes are split into a 16000-byte chunk and a 4000-byte chunk.
		byte[] first = sleeve.Take(16000).ToArray(), second = sleeve.Skip(16000).ToArray();

		// The arguments are the chunk, its index and the chunk total; with opponent sleeves not
		// visible, nothing is shown.
		receiver.Target_ReceiveSegmentedByteForSleeveImage(second, 1, 2);
		Assert.Null(Seat(2).cardSleeveTexture);
		MainMenuSingleton.instance.opponentCustomSleevesVisible = true;
		// Even with sleeves visible, chunk 1 of 2 alone does not complete the image.
		receiver.Target_ReceiveSegmentedByteForSleeveImage(second, 1, 2);
		Assert.Null(Seat(2).cardSleeveTexture);
		// A chunk 0 that claims three chunks in all leaves the image incomplete.
		receiver.Target_ReceiveSegmentedByteForSleeveImage(first, 0, 3);
		Assert.Null(Seat(2).cardSleeveTexture);
		// Only chunk 0 with the matching total of 2 completes it, and the header size comes out
		// right, so chunk 0 must sit at the front.
		receiver.Target_ReceiveSegmentedByteForSleeveImage(first, 0, 2);
		Assert.Equal((120, 170), (Seat(2).cardSleeveTexture.width, Seat(2).cardSleeveTexture.height));
	}

	[Fact]
	public void ADeckStringHoldsTheKnownIdsOneALineAndEachLineBecomesASpawnedCard()
	{
		Play("wait 1");
		PlayerPrefs.SetString("Deck_Mixed", "TA/T01-001|XX/NOPE-999|TA/T01-002|");
		// Stored deck strings are |-separated; the unknown id is dropped and each known id ends
		// with a newline.
		Assert.Equal("TA/T01-001\nTA/T01-002\n", DeckSavingAndLoading.GetDeckFileString("Mixed"));

		Player player = Seat(1);
		int before = player.myCards.Count;
		player.CreateDeck_Online("TA/T01-001\nTA/T01-002\n", UnityEngine.Object.FindObjectOfType<GameManagerNetworking>());
		Assert.Equal(before + 2, player.myCards.Count);
		// A nonzero netId shows that the new cards were spawned as networked objects.
		Assert.True(player.myCards.Last().netId != 0);
		// Without the final newline only the first id adds a card, so the count rises by one more,
		// to before + 3.
		player.CreateDeck_Online("TA/T01-001\nTA/T01-002", UnityEngine.Object.FindObjectOfType<GameManagerNetworking>());
		Assert.Equal(before + 3, player.myCards.Count);
	}

	static T RoundTrip<T>(T value)
	{
		NetworkWriter writer = new NetworkWriter();
		// Mirror's static Writer<T> and Reader<T> hold the generated functions, so InitReadWriters
		// must run first.
		Writer<T>.write(writer, value);
		return Reader<T>.read(new NetworkReader(writer.ToArray()));
	}

	[Fact]
	public void GeneratedWritersAndReadersRoundTripTheMessagesEnumsArraysAndNetworkedObjects()
	{
		GeneratedNetworkCode.InitReadWriters();
		SceneMessage scene = RoundTrip(new SceneMessage { sceneName = "OnlineDuel", sceneOperation = SceneOperation.LoadAdditive, customHandling = true });
		Assert.Equal(("OnlineDuel", SceneOperation.LoadAdditive, true), (scene.sceneName, scene.sceneOperation, scene.customHandling));
		SpawnMessage spawn = RoundTrip(new SpawnMessage { netId = 7, isOwner = true, sceneId = 99, assetId = Guid.NewGuid(), position = new Vector3(1, 2, 3),
			rotation = new Quaternion(0, 1, 0, 0), scale = new Vector3(1, 1, 1), payload = new ArraySegment<byte>(new byte[] { 5, 6 }) });
		// isLocalPlayer was never set and comes back false.
		Assert.Equal((7u, true, false, 99ul, 2f), (spawn.netId, spawn.isOwner, spawn.isLocalPlayer, spawn.sceneId, spawn.position.y));
		Assert.Equal(new byte[] { 5, 6 }, spawn.payload.ToArray());
		CommandMessage command = RoundTrip(new CommandMessage { netId = 3, componentIndex = 1, functionHash = -42, payload = new ArraySegment<byte>(new byte[] { 9 }) });
		Assert.Equal((3u, 1, -42, 9), (command.netId, command.componentIndex, command.functionHash, (int)command.payload.ToArray()[0]));
		Assert.Equal(12.5, RoundTrip(new NetworkPongMessage { clientTime = 12.5, serverTime = 13 }).clientTime);
		// Null and empty strings stay distinct, and a null array stays null.
		Assert.Equal(new[] { "a", "", null, "b" }, RoundTrip(new[] { "a", "", null, "b" }));
		Assert.Null(RoundTrip<string[]>(null));
		Assert.Equal(new[] { GameLocation.Hand, GameLocation.Stage }, RoundTrip(new[] { GameLocation.Hand, GameLocation.Stage }));
		Assert.Equal((CardPosition.Reverse, CardColor.Blue, DeckViewMode.QuickView, TriggerIcon.Soul, PulseEffect.PulseEffectType.UseAct),
			(RoundTrip(CardPosition.Reverse), RoundTrip(CardColor.Blue), RoundTrip(DeckViewMode.QuickView), RoundTrip(TriggerIcon.Soul), RoundTrip(PulseEffect.PulseEffectType.UseAct)));

		// Networked objects need a live game: cards, the player, its hand and its NetworkPlayer
		// come back as the very same instances.
		Play("wait 1");
		Player player = Seat(2);
		List<DeckCard> cards = player.myCards.Take(3).ToList();
		Assert.Equal(cards, RoundTrip(cards));
		Assert.Equal(new[] { cards[0], null }, RoundTrip(new[] { cards[0], null }));
		Assert.Same(player, RoundTrip(player));
		Assert.Same(player.hand, RoundTrip(player.hand));
		Assert.Same(player.myNetworkPlayer, RoundTrip(player.myNetworkPlayer));
	}
}
