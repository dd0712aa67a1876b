using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// The rules a duel rests on, played on the Duel scene's own game objects: a game is started from the main menu
// (you against the computer) and left waiting in your first main phase; then the game's own methods run on its
// players and zones, frame by frame, as the game would run them.
public class DuelRulesTests
{
	static string Assets([CallerFilePath] string me = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(me), "..", "..", "src", "Assets"));

	GameManager game;
	Player me, cpu;

	// Main menu -> VS Computer -> the AI's deck -> your deck (#1 Azure Starter, #2 AI_Plain) -> Load (holding A: the AI plays
	// your seat); with you at the table (going first with seed 3) you keep your hand, clock nothing, and the game waits
	// in your main phase.
	string Start(string aiDeck = "AI_Crimson", string data = null, int myDeck = 1, bool aiForMe = false)
	{
		Runtime.SetRandomSeed(3);
		string output = new HostSession(null, data ?? Assets()).Run("choose aiDeckChoice " + aiDeck, "click VSComputer",
			"click Deck(Clone)#" + myDeck, aiForMe ? "hold A" : "wait 0", "click loadButton", "release A", "wait 5",
			aiForMe ? "wait 0" : "click HandDone", "wait 10", aiForMe ? "wait 0" : "click ClockDone", "wait 3", "quit");
		game = UnityEngine.Object.FindObjectOfType<GameManager>();
		Player[] players = UnityEngine.Object.FindObjectsOfType<Player>();
		me = players.Single(p => !p.isPlayer2);
		cpu = players.Single(p => p.isPlayer2);
		return output;
	}

	// Runs a coroutine of the game on its owner until it ends (frames of the host, as the game runs them).
	static void Play(MonoBehaviour on, IEnumerator routine)
	{
		bool done = false;
		on.StartCoroutine(Then(routine, () => done = true));
		for (int i = 0; i < 3000 && !done; i++) Runtime.RunFrame();
		Assert.True(done, "the coroutine did not end");
	}

	static IEnumerator Then(IEnumerator routine, Action after)
	{
		yield return routine;
		after();
	}

	static void Move(DeckCard card, CardZone to) => Play(card, CardZone.MoveCard(card, to));

	static DeckCard Find(CardZone zone, Func<DeckCard, bool> which) => zone.GetContents().First(which);

	// The named cards on top of the deck, the last named on top.
	static void Stack(Player p, params string[] names)
	{
		foreach (string name in names)
		{
			DeckCard card = p.deck.GetContents().Concat(p.waitingRoom.GetContents()).Concat(p.hand.GetContents()).First(c => c.name == name && c != p.deck.topCard);
			Move(card, p.deck);
		}
	}

	static DeckCard OnStage(Player p, string name, CardZone slot)
	{
		DeckCard card = p.deck.GetContents().First(c => c.name == name);
		Play(p, p.PlaceCardOnStage(card, slot));
		return card;
	}

	[Fact]
	public void DamageIsCanceledByAClimaxElseGoesToTheClockAndLevelsUpAtSeven()
	{
		Start();
		int waiting = cpu.waitingRoom.size;
		Stack(cpu, "Crimson Flare", "Crimson Recruit", "Crimson Recruit");   // 3 damage: the third card is a climax
		Play(cpu, cpu.TakeDamage(3));
		Assert.Equal(0, cpu.clock.size);
		Assert.Equal(0, cpu.damageZone.size);
		Assert.Equal(waiting + 3, cpu.waitingRoom.size);

		Stack(cpu, "Crimson Recruit", "Crimson Recruit");
		Play(cpu, cpu.TakeDamage(2));
		Assert.Equal(2, cpu.clock.size);

		for (int i = 0; i < 4; i++) Move(cpu.deck.topCard, cpu.clock);   // 6 in the clock; the 7th levels up
		Stack(cpu, "Crimson Scout");
		Play(cpu, cpu.TakeDamage(1));
		Assert.Equal(1, cpu.level);
		Assert.Equal(0, cpu.clock.size);
		Assert.Equal(waiting + 3 + 6, cpu.waitingRoom.size);
	}

	[Fact]
	public void TheSeventhClockAtLevelThreeLosesTheGame()
	{
		Start();
		for (int i = 0; i < 3; i++) Move(cpu.deck.topCard, cpu.levelZone);
		for (int i = 0; i < 6; i++) Move(cpu.deck.topCard, cpu.clock);
		Stack(cpu, "Crimson Recruit");
		cpu.StartCoroutine(cpu.TakeDamage(1));   // DeclareWinner stops the players' coroutines
		Runtime.RunFor(2);
		Assert.True(game.gameEnded);
		Assert.Equal("You Win", me.ui.bigText.text);
	}

	[Fact]
	public void AnEmptyDeckIsRefreshedWithOneDamageAndWithNoWaitingRoomTheGameIsLost()
	{
		Start();
		foreach (DeckCard card in me.waitingRoom.GetContents()) Move(card, me.memory);
		int cards = me.deck.size;
		foreach (DeckCard card in me.deck.GetContents()) Move(card, me.waitingRoom);   // the last one starts the refresh
		Runtime.RunFor(3);
		Assert.Equal(cards - 1, me.deck.size);
		Assert.Equal(1, me.clock.size);
		Assert.Equal(0, me.waitingRoom.size);
		Assert.False(game.gameEnded);

		foreach (DeckCard card in me.deck.GetContents()) Move(card, me.memory);
		Runtime.RunFor(1);
		Assert.True(game.gameEnded);
		Assert.Equal("You Lose", me.ui.bigText.text);
	}

	[Fact]
	public void TriggerIconsGiveTheAttackerSoulOrDrawACard()
	{
		Start();
		DeckCard attacker = OnStage(cpu, "Crimson Recruit", cpu.middleCenterStage);
		cpu.attackingCharacter = attacker;
		Stack(cpu, "Crimson Knight");   // soul trigger
		Play(cpu, cpu.TriggerCheck());
		Assert.Equal(2, attacker.GetSoul());
		Assert.Equal("Crimson Knight", cpu.stock.topCard.name);

		int hand = cpu.hand.size;
		Stack(cpu, "Crimson Dawn");     // book trigger: draw a card
		Play(cpu, cpu.TriggerCheck());
		Assert.Equal(2, attacker.GetSoul());
		Assert.Equal(hand + 1, cpu.hand.size);
		Assert.Equal("Crimson Dawn", cpu.stock.topCard.name);
	}

	[Fact]
	public void PowerAndSoulComeFromContActAndAutoEffects()
	{
		Start();
		DeckCard recruit = OnStage(me, "Azure Recruit", me.middleCenterStage);
		DeckCard captain = OnStage(me, "Azure Captain", me.leftCenterStage);
		Assert.Equal(9000, captain.GetPower());                          // Cont: this card gets +1000
		DeckCard tide = Find(me.deck, c => c.name == "Azure Tide");
		Play(me, me.PlayClimax(tide, true));                              // Cont of a climax: all get +1000 and +1 soul
		Assert.Equal(4000, recruit.GetPower());
		Assert.Equal(2, recruit.GetSoul());
		Move(tide, me.waitingRoom);                                       // as the end phase takes it off
		tide.LeaveStage();
		Assert.Equal(3000, recruit.GetPower());
		Assert.Equal(1, recruit.GetSoul());

		DeckCard guard = OnStage(me, "Azure Guard", me.rightCenterStage);  // Act: [(1) rest] +2000
		Move(me.deck.topCard, me.stock);
		Play(me, me.UseAct(guard, guard.GetActEffects()[0]));
		Assert.Equal(7000, guard.GetPower());
		Assert.Equal(0, me.stock.size);

		DeckCard duelist = OnStage(me, "Azure Duelist", me.leftBackstage);  // Auto: when this attacks, +1000
		duelist.CheckForAutoEffects(AutoEffectLabel.OnAttack);
		Play(game, game.CheckQueue());
		Assert.Equal(3000, duelist.GetPower());
	}

	// AIList.txt: AI_Crimson is Version 6, AI_Azure Version 5; AI_Plain has no entry (the generic AI, here on your seat).
	[Fact]
	public void TheAIListGivesEachDeckItsAIVersionAndTheGenericAIOtherwise()
	{
		Start("AI_Crimson");
		Assert.IsType<AIVersion6>(cpu.ai);
		Assert.Same(cpu.GetComponent<AI>(), cpu.ai);
		Start("AI_Azure", null, 2, true);
		Assert.IsType<AIVersion5>(cpu.ai);
		Assert.IsType<AI>(me.ai);
		Assert.True(me.isAI);

		// An entry without its Version line: the generic AI.
		string data = HostSession.CopyOfData();
		string list = Path.Combine(data, "StreamingAssets", "AIData", "AIList.txt");
		File.WriteAllText(list, File.ReadAllText(list).Replace("Version 5", ""));
		Start("AI_Azure", data);
		Assert.IsType<AI>(cpu.ai);
	}

	// A question that brings no AI settings (as the level-up's reshuffle question) is answered yes by the computer.
	[Fact]
	public void TheComputerAnswersYesToAQuestionWithoutAISettings()
	{
		Start("AI_Crimson");
		cpu.yesNoAnswer = false;
		Play(cpu, cpu.AskYesNoQuestion("Two Interrupt Actions occured with the same timing. Would you like to reshuffle before leveling up?"));
		Assert.True(cpu.yesNoAnswer);
	}

	// AIVersion5.GetValueFromCard(card, CardValue.<value>), as its phases ask it.
	static int CardValue(AI ai, DeckCard card, string value)
	{
		const BindingFlags any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
		object valueName = Enum.Parse(typeof(AIVersion5).GetNestedType("CardValue", BindingFlags.NonPublic), value);
		return (int)typeof(AIVersion5).GetMethod("GetValueFromCard", any).Invoke(ai, new[] { card, valueName, null });
	}

	[Fact]
	public void AnAIVersion5FileGivesCardValuesByCardNameWithADefault()
	{
		Start("AI_Azure");
		DeckCard queen = cpu.deck.GetContents().Concat(cpu.hand.GetContents()).First(c => c.name == "Azure Queen");
		DeckCard recruit = cpu.deck.GetContents().Concat(cpu.hand.GetContents()).First(c => c.name == "Azure Recruit");
		Assert.Equal(800, CardValue(cpu.ai, queen, "Hand"));
		Assert.Equal(400, CardValue(cpu.ai, recruit, "PlayPriority"));
		Assert.Equal(500, CardValue(cpu.ai, queen, "Backstage"));   // no line: the default
	}

	// AIVersion5's main phase first plays each level 0 character from its hand into an open slot, for its own cost.
	[Fact]
	public void AIVersion5PlaysItsLevel0CharactersIntoOpenSlotsForTheirCost()
	{
		Start("AI_Azure");
		foreach (DeckCard card in cpu.hand.GetContents()) Move(card, cpu.deck);
		Move(Find(cpu.deck, c => c.name == "Azure Recruit"), cpu.hand);
		Move(Find(cpu.deck, c => c.name == "Azure Recruit"), cpu.hand);
		Move(Find(cpu.deck, c => c.name == "Azure Queen"), cpu.stock);
		game.turnPlayer = cpu;
		Play(cpu, cpu.ai.AIMainPhase());
		Assert.Equal(2, cpu.GetCardsInLocation(GameLocation.Stage).Count(c => c.name == "Azure Recruit"));
		Assert.Equal(1, cpu.stock.size);
	}

	[Fact]
	public void AnAIVersion6FileHeaderIsReadAndMissingCardSectionsOrParenthesesAreReported()
	{
		string data = HostSession.CopyOfData();
		string file = Path.Combine(data, "StreamingAssets", "AIData", "AI_Crimson.txt");
		File.WriteAllText(file, File.ReadAllText(file).Replace("Experience 0", "Experience 4").Replace("Section [Crimson Queen]\n", "")
			.Replace("KeepCopies(2) IsCharacter", "KeepCopies(2 IsCharacter"));
		string output = Start("AI_Crimson", data);
		Assert.Equal(4, typeof(AIVersion6).GetField("desiredExperience", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(cpu.ai));
		Assert.Contains("There is no entry for [Crimson Queen] in the AI file.", output);
		Assert.DoesNotContain("There is no entry for [Crimson Knight]", output);
		Assert.Contains("AI File Error: Mismatched () in line", output);
	}

	// Your trigger checks ask you: a book trigger's draw is asked only with "Ask before optional effects" on; a choice
	// trigger opens the deck viewer on your waiting room's soul-trigger characters, then asks hand or stock.
	// (In a copy of the data Azure Knight has a book trigger and Azure Dusk a choice trigger.)
	[Fact]
	public void YourTriggersAskBeforeTheOptionalDrawAndLetYouChooseACardAndWhereItGoes()
	{
		string data = HostSession.CopyOfData();
		string cards = Path.Combine(data, "StreamingAssets", "Cards", "TestAzure", "CardData.txt");
		File.WriteAllText(cards, File.ReadAllText(cards).Replace("Name Azure Dusk\nColor Blue\nTrigger Book", "Name Azure Dusk\nColor Blue\nTrigger Choice")
			.Replace("Power 6500\nSoul 1\nTrait1 Azure\nTrigger Soul", "Power 6500\nSoul 1\nTrait1 Azure\nTrigger Book"));
		Start("AI_Crimson", data);
		me.attackingCharacter = OnStage(me, "Azure Recruit", me.middleCenterStage);

		Stack(me, "Azure Knight");
		int hand = me.hand.size;
		me.StartCoroutine(me.TriggerCheck());
		Runtime.RunFor(2);
		Assert.Equal("Use the Book Trigger's draw effect?", me.ui.yesNoQuestionText.text);
		Host.Do("click Yes");
		Runtime.RunFor(2);
		Assert.Equal(hand + 1, me.hand.size);
		Host.Do("click AskBeforeOptional");
		Stack(me, "Azure Knight");
		Play(me, me.TriggerCheck());
		Assert.Equal(hand + 2, me.hand.size);

		Stack(me, "Azure Queen", "Azure Recruit");
		Move(me.deck.topCard, me.waitingRoom);          // a Recruit (no trigger icon) and a Queen (soul) in the waiting room
		Move(me.deck.topCard, me.waitingRoom);
		Stack(me, "Azure Dusk");
		me.StartCoroutine(me.TriggerCheck());
		Runtime.RunFor(2);
		Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<DeckviewButton>().Length);
		Host.Do("click ViewCard(Clone)/Button#2");      // the Queen
		Runtime.RunFor(2);
		Assert.True(me.ui.multipleChoiceQuestionBox.activeSelf);
		Host.Do("click Choice(Clone)#1");                // Hand
		Runtime.RunFor(2);
		Assert.Equal(hand + 3, me.hand.size);
		Assert.Equal("Azure Queen", me.hand.topCard.name);
	}

	// Your encore step asks what the toggles say: "Choose encore order" lets you click your reversed characters in the order
	// they go (each encore asked as it goes); "Ask to encore when overplaying" asks about the encore of a character that a
	// new one replaces. (In a copy of the data Azure Recruit has an Encore [(1)] of its own.)
	[Fact]
	public void TheEncoreTogglesDecideWhichEncoresYouAreAskedAbout()
	{
		string data = HostSession.CopyOfData();
		string cards = Path.Combine(data, "StreamingAssets", "Cards", "TestAzure", "CardData.txt");
		File.WriteAllText(cards, File.ReadAllText(cards).Replace("Trait1 Azure\nArmy\n", "Trait1 Azure\nArmy\nAuto: Encore 1\n"));
		Start("AI_Crimson", data);
		for (int i = 0; i < 4; i++) Move(me.deck.topCard, me.stock);
		DeckCard guard = OnStage(me, "Azure Guard", me.middleCenterStage);
		DeckCard recruit = OnStage(me, "Azure Recruit", me.leftCenterStage);
		Play(guard, guard.ChangeBattlePosition(CardPosition.Reverse));
		Play(recruit, recruit.ChangeBattlePosition(CardPosition.Reverse));

		Host.Do("click SelectEncoreOrder");
		game.phase = Phase.Encore;                         // as the game enters the encore step
		me.StartCoroutine(me.EncorePhase());
		Runtime.RunFor(1);
		Assert.Equal("Click your reversed characters in the order you want to send them to the waiting room.", me.ui.messageText.text);
		Host.Do("click \"LeftCenter/Azure Recruit\"");
		Runtime.RunFor(1);
		Assert.Equal("Use  on Azure Recruit?", me.ui.yesNoQuestionText.text);
		Host.Do("click Yes");
		Runtime.RunFor(2);
		Assert.Same(recruit, me.leftCenterStage.topCard);
		Assert.Equal(3, me.stock.size);
		Assert.Same(guard, me.middleCenterStage.topCard);  // the Guard waits for its click
		Host.Do("click \"MiddleCenter/Azure Guard\"");
		Runtime.RunFor(2);
		Assert.False(me.ui.yesNoQuestionBox.activeSelf);   // Encore3 off: no Encore [(3)] to ask about
		Assert.Contains(guard, me.waitingRoom.GetContents());
		Assert.False(me.doingEncorePhase);

		Host.Do("click Encore3");                          // "Encore 3 for everyone": a Guard may come back for 3 stock
		DeckCard guard2 = OnStage(me, "Azure Guard", me.middleCenterStage);
		Play(guard2, guard2.ChangeBattlePosition(CardPosition.Reverse));
		me.StartCoroutine(me.EncorePhase());
		Runtime.RunFor(1);
		Host.Do("click \"MiddleCenter/Azure Guard\"");
		Runtime.RunFor(1);
		Assert.Equal("Use Auto: Encore [(3)] on Azure Guard?", me.ui.yesNoQuestionText.text);
		Host.Do("click Yes");
		Runtime.RunFor(2);
		Assert.Same(guard2, me.middleCenterStage.topCard);
		Assert.Equal(0, me.stock.size);
		Host.Do("click Encore3");

		for (int i = 0; i < 2; i++) Move(me.deck.topCard, me.stock);  // overplaying the Recruit asks about its encore only with the toggle on
		DeckCard other = Find(me.deck, c => c.name == "Azure Recruit");
		Play(me, me.PlaceCardOnStage(other, me.leftCenterStage));
		Play(game, game.CheckQueue());
		Assert.Contains(recruit, me.waitingRoom.GetContents());
		Assert.False(me.ui.yesNoQuestionBox.activeSelf);
		Host.Do("click EncoreOverlay");
		Play(me, me.PlaceCardOnStage(Find(me.deck, c => c.name == "Azure Recruit"), me.leftCenterStage));
		game.StartCoroutine(game.CheckQueue());
		Runtime.RunFor(1);
		Assert.EndsWith(" on Azure Recruit?", me.ui.yesNoQuestionText.text);
	}

	// The computer attacks your character: you get a counter step (a countdown and Done) unless "Skip counter step" is on.
	[Fact]
	public void YourCounterStepIsOfferedUnlessTheToggleSkipsIt()
	{
		Start();
		DeckCard attacker = OnStage(cpu, "Crimson Recruit", cpu.middleCenterStage);
		DeckCard defender = OnStage(me, "Azure Recruit", me.middleCenterStage);
		bool done = false;
		me.StartCoroutine(Then(me.CounterStep(attacker, defender), () => done = true));
		Runtime.RunFor(1);
		Assert.False(done);
		Assert.StartsWith("Counter Step", me.ui.messageText.text);
		Assert.True(me.ui.handDoneButton.gameObject.activeSelf);
		Host.Do("click HandDone");
		Runtime.RunFor(1);
		Assert.True(done);

		Host.Do("click SkipCounterStep");
		done = false;
		me.StartCoroutine(Then(me.CounterStep(attacker, defender), () => done = true));
		Runtime.RunFor(1);
		Assert.True(done);
		Assert.False(me.ui.handDoneButton.gameObject.activeSelf);
	}

	// A clicked card's action list: in your main phase the Guard's Act ([(1) rest] +2000) among Move and Cancel; in your
	// counter step, when the computer's turn attacks the Guard frontally, the Scout's Backup from your hand (+1500).
	[Fact]
	public void AnActAndABackupAreChosenFromTheClickedCardsActionList()
	{
		Start();
		DeckCard guard = OnStage(me, "Azure Guard", me.middleCenterStage);
		Move(me.deck.topCard, me.stock);
		Host.Do("click \"MiddleCenter/Azure Guard\"");
		Host.Do("click \"ACT 1\"");
		Runtime.RunFor(1);
		Assert.Equal(7000, guard.GetPower());
		Assert.Equal(CardPosition.Rest, guard.position);
		Assert.Equal(0, me.stock.size);

		DeckCard attacker = OnStage(cpu, "Crimson Recruit", cpu.middleCenterStage);
		DeckCard scout = Find(me.deck, c => c.name == "Azure Scout");
		Move(scout, me.hand);
		game.turnPlayer = cpu;                             // as the computer's turn begins
		game.defendingPlayer = me;
		game.phase = Phase.Attack;
		cpu.StartCoroutine(cpu.FrontalAttack(attacker, guard));
		for (int i = 0; i < 600 && game.combatStep != CombatStep.Counter; i++) Runtime.RunFrame();
		Runtime.RunFor(0.5f);
		Host.Do("click \"Hand/Azure Scout\"");
		Host.Do("click Backup");
		Runtime.RunFor(0.5f);
		Assert.Equal(8500, guard.GetPower());
		Assert.DoesNotContain(scout, me.hand.GetContents());
	}
}
