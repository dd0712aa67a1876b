/*
 * Runs one player's turn as a chain of coroutine phases: stand, clock, main, climax, attack,
 * encore and end, plus the trigger check, the counter step and card and action-list choices. Most
 * phases first reset per-phase flags and raise auto-effect timings on both players, then run
 * game.CheckQueue before asking for input. Input comes from the AI, from Target_ calls through
 * myNetworkPlayer when online, or from the local ui, chosen by isAI and game.gameMode. Human waits
 * are WaitUntil loops on shared flags (quitCurrentPhase, makingChoice, doingEncorePhase,
 * endCounterStep, busy) that button handlers such as DoneButtonClicked_Online clear or set. The
 * result of a choice is left in selectedCards, which the calling phase reads after ChooseCards
 * returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Mirror;
using TMPro;

public partial class Player : NetworkBehaviour
{
	// AI
	public List<DeckCard> myCards = new List<DeckCard>();
	public AISettings aiSetting = new AISettings();

	// Network
	[SerializeField][SyncVar] bool _busy = true; // hijacks get/set property for busy bool
	/// <summary>
	/// SyncList so the selection replicates to clients; filled by the AI or a ChooseCards prompt
	/// and then read by FirstTurnDiscardStep, ClockPhase and EndPhase.
	/// </summary>
	public SyncList<DeckCard> selectedCards = new SyncList<DeckCard>();
	public SyncList<DeckCard> cardChoiceOptions = new SyncList<DeckCard>();
	[SyncVar] public bool canChooseMySlot = true;
	public bool yesNoAnswer = true; // true for yes, false for no

	// Cards to keep track of without putting them in CardLists
	public List<DeckCard> knownCardsInDeck = new List<DeckCard>();

	// Scheduled Effects
	List<ScheduledEffect> scheduledEffects = new List<ScheduledEffect>(); // delayed responses to timings ("Until the beginning of your opponent's next end phase...")

	// Records
	public List<string> cardNamesPlayedThisTurn = new List<string>();
	public List<WeissCard> weissCardsPlayedThisTurn = new List<WeissCard>();
	public List<DeckCard> cardsRestedToPayTheCost = new List<DeckCard>(); // cards that have been rested to pay a cost in the last cost payment
	public List<DeckCard> cardsSentToPayTheCost = new List<DeckCard>(); // cards that have been sent to the waitingroom to pay a cost in the last cost payment
	/// <summary>
	/// StandPhase appends to both players' lists, so each list gains one entry per turn of either
	/// player, holding that player's level at the start of the turn.
	/// </summary>
	public List<int> levelRecord = new List<int>();
	public List<EffectAppliedToPlayer> effectsAppliedToPlayer = new List<EffectAppliedToPlayer>();

	// Cards for editor deck
	public List<DeckCard> brainstormedCards = new List<DeckCard>();


	// Online Actions //
	List<UnityAction> online_buttonEvents = new List<UnityAction>();



	/*		Being and Finishing	Battle		*/
	public IEnumerator TriggerCheck(bool checkForExtraTriggers = true)
	{
		// One card is revealed unless extra-trigger effects raise the count; e.g. DoubleTrigger
		// plus two AdditionalTrigger effects gives 2 + 2 = 4 cards.
		int times = 1;

		// With checkForExtraTriggers false, exactly one card is checked and the attacker's trigger
		// effects stay in place.
		if (checkForExtraTriggers)
		{
			// DoubleTrigger sets the count to 2 however many such effects exist, and all of them
			// are removed so they only affect this check.
			if (attackingCharacter.HasAppliedEffect(AppliedEffectType.DoubleTrigger))
			{
				times = 2;
				// Iterating over a copy lets effects be removed from appliedEffects inside the
				// loop.
				AppliedEffect[] appliedEffects = attackingCharacter.appliedEffects.ToArray();
				foreach (AppliedEffect appliedEffect in appliedEffects)
				{
					if (appliedEffect.effectType == AppliedEffectType.DoubleTrigger)
					{
						attackingCharacter.appliedEffects.Remove(appliedEffect);
					}
				}
			}

			// Runs after the DoubleTrigger step, so each AdditionalTrigger adds one on top of the
			// 2 and is consumed.
			AppliedEffect[] appliedEffects2 = attackingCharacter.appliedEffects.ToArray();
			foreach (AppliedEffect appliedEffect in appliedEffects2)
			{
				if (appliedEffect.effectType == AppliedEffectType.AdditionalTrigger)
				{
					times++;
					attackingCharacter.appliedEffects.Remove(appliedEffect);
				}
			}
		}

		List<DeckCard> cardsTriggered = new List<DeckCard>();

		for (int i = 0; i < times; i++)
		{
			DeckCard trigCard = deck.topCard;
			yield return StartCoroutine(CardZone.MoveCard(trigCard, trigger, false, false, false, true));

			InGameMessage("Your trigger check:", trigCard);
			opponent.InGameMessage("Opponent's trigger check:", trigCard);

			List<TriggerIcon> triggerIcons = trigCard.GetTriggerIcons();
			foreach (TriggerIcon icon in triggerIcons)
			{
				// Soul, DoubleSoul and None get no animation; every other icon animates on both
				// sides with a 0.3 second pause each.
				if(icon != TriggerIcon.Soul && icon != TriggerIcon.None && icon != TriggerIcon.DoubleSoul)
				{
					// animate the ui
					if (game.gameMode == GameManager.GameMode.Online)
					{
						myNetworkPlayer.Target_AnimateTriggerIcon(icon);
						opponent.myNetworkPlayer.Target_AnimateTriggerIcon(icon);
					}
					else
					{
						if (ui) ui.AnimateTriggerIcon(icon);
						if (opponent.ui) opponent.ui.AnimateTriggerIcon(icon);
					}
					yield return new WaitForSeconds(0.3f);
				}
			}

			yield return new WaitForSeconds(0.75f);

			// The deck has just lost its top card, so the empty-deck check runs before any trigger
			// timings are raised.
			yield return StartCoroutine(CheckForEmptyDeck(false, false));

			// Timings are raised in a fixed order: climax-only, general, the opponent's, then the
			// attacking character's own.
			if (trigCard.IsClimax())
			{
				CheckTimingForAll(AutoEffectLabel.OnTriggerCheck_Climax, trigCard);
			}
			CheckTimingForAll(AutoEffectLabel.OnTriggerCheck, trigCard);
			opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentTriggerCheck, trigCard);
			attackingCharacter.CheckForAutoEffects(AutoEffectLabel.OnThisTriggerCheck, trigCard);

			
			// wait for the card to give the player that triggered it any WhenTriggered() rewards
			yield return StartCoroutine(trigCard.WhenTriggered());
			
			// move the trigger card to the stock
			if (trigger.topCard)
			{
				// Reads trigger.topCard again instead of using trigCard, since WhenTriggered may
				// have moved the revealed card; whatever is left on top goes to stock.
				yield return StartCoroutine(CardZone.MoveCard(trigger.topCard, stock, false, false, false, true));
			}
			cardsTriggered.Add(trigCard);
		}

		yield return StartCoroutine(game.CheckQueue());
		// A second CheckQueue runs after the first finishes, picking up anything still queued.
		yield return StartCoroutine(game.CheckQueue());
	}

	/// <summary>
	/// Clears battle state after an attack and, for a human player, advances past the encore step
	/// when no character could attack again.
	/// </summary>
	void PostAttack()
    {
		game.combatStep = CombatStep.None;
		attackingCharacter = null;
		directAttacking = false;
		busy = false;
		if (game.firstTurn) ChangePhaseButtonClicked(); // if this is the first turn, then the player skips their encore phase
		// skip encore phase if there are no character that can attack again
		if (!isAI)
		{
			// halt stays false only if no center-stage card is standing and no standing backstage
			// card has CanDirectAttackFromBackstage; e.g. all center cards rested and none
			// backstage standing advances the phase.
			bool halt = false;
			foreach (DeckCard c in GetCardsInLocation(GameLocation.CenterStage))
			{
				if (c.position == CardPosition.Stand) halt = true;
			}

			foreach (DeckCard c in GetCardsInLocation(GameLocation.BackStage))
			{
				if (c.position == CardPosition.Stand && c.HasAppliedEffect(AppliedEffectType.CanDirectAttackFromBackstage))
				{
					halt = true;
				}
			}

			if (!halt) ChangePhaseButtonClicked();
		}
		game.skipToEndOfBattle = false;
    }


	/*		Abilities		*/
	

	//	Choices	//
	[Server]
	IEnumerator ChooseCards_Online(List<DeckCard> options, int min, int max, bool withDifferentNames)
	{
		// These limits are what UpdateStateOfDoneButtons checks; the wait ends once
		// DoneButtonClicked_Online clears makingChoice and busy is false.
		makingChoice = true;
		chosenCardsNeedDifferentNames = withDifferentNames;
		choiceMin = min;
		choiceMax = max;
		selectedCards.Clear();
		yield return new WaitUntil(() => !makingChoice && !busy);

		choosingSlot = false;
	}
	[Server]
	public void UpdateStateOfDoneButtons()
	{
		if (makingChoice)
		{
			// Done is enabled only while the count lies in [min, max]; e.g. min 0, max 1 allows
			// zero or one card. Outside a choice nothing changes.
			if(choiceMin <= selectedCards.Count && choiceMax >= selectedCards.Count)
            {
				myNetworkPlayer.Target_SetHandDoneButtonEnabled(true);
			}
			else
            {
				myNetworkPlayer.Target_SetHandDoneButtonEnabled(false);
			}
		}
	}
	// The player has selected all the cards they need
	[Server]
	public void DoneButtonClicked_Online()
	{
		makingChoice = false; // the second this stops, ChooseCards will stop
		choiceFailed = false;
		searchOpen = false;
		
		myNetworkPlayer.Target_CloseDeckViewer();
		myNetworkPlayer.Target_SetClockDoneButtonVisible(false);
		myNetworkPlayer.Target_SetHandDoneButtonVisible(false);
		myNetworkPlayer.Target_SetUIMessage("");

		searchOpen = false;
		// Setting endCounterStep lets the same Done button also end the wait in CounterStep.
		endCounterStep = true;
	}


	/*		Action List			*/
	[Server]
	void OpenActionList_Online(List<string> labels, List<UnityAction> events, List<string> descriptions)
	{
		// labels, events and descriptions are matched by index, so the client's button number maps
		// straight into this list.
		online_buttonEvents.Clear();
		online_buttonEvents = new List<UnityAction>(events.ToArray());
		myNetworkPlayer.Target_OpenActionList(labels.ToArray(), descriptions.ToArray());
	}
	[Server]
	public void ActionListButtonClicked(int num)
	{
		// An index at or past the end is ignored; the list is cleared either way, so later clicks
		// do nothing until a new list is opened.
		if (num < online_buttonEvents.Count) online_buttonEvents[num].Invoke();
		online_buttonEvents.Clear();
	}


	/*		Phases (some functionality in PhaseStuff.cs)			*/


	// first turn discards
	public IEnumerator FirstTurnDiscardStep()
    {
		// FTDSRoutineRunning stays true for the whole discard and redraw.
		FTDSRoutineRunning = true;
		if(isAI)
        {
			ClearSelectedCards();
			foreach(DeckCard c in ai.ChooseCardsToDiscardAtStart(hand.GetContents()))
            {
				selectedCards.Add(c);
			}
		}
		else
        {
			if(game.gameMode == GameManager.GameMode.Online)
			{
				myNetworkPlayer.Target_SetUIMessage("Select cards to discard and draw the same number of cards.");
				myNetworkPlayer.Target_SetHandDoneButtonVisible(true);
				myNetworkPlayer.Target_SetHandDoneButtonEnabled(true);
			}
			else
			{
				if (ui) ui.SetMessage("Select cards to discard and draw the same number of cards.");
				if (ui) ui.HandDoneButtonVisible(true);
			}
			
			// A range of 0 to 100 lets the player keep the whole hand or discard any number of
			// cards.
			yield return StartCoroutine(ChooseCards(GameLocation.Hand, 0, 100));
		}

		// Draws equal the number discarded; e.g. three cards selected means three moved to the
		// waiting room and three drawn.
		int count = 0;
		foreach (DeckCard _card in selectedCards)
		{
			yield return StartCoroutine(CardZone.MoveCard(_card, waitingRoom));
			count++;
		}

		for (int i = 0; i < count; i++)
		{
			yield return StartCoroutine(DrawCard());
		}
		FTDSRoutineRunning = false;
	}
	//	Stand Phase
	public IEnumerator StandPhase()
	{
		// lets cards that like to stay rested stay rested
		// cards that were rested by their own effect
		// or cards rested for any whacky reason at the beginning of their owner's next stand phase
		takeNoDamageFromAutoThisPhase = false;
		// Both players' per-turn counters are reset here because this runs once at the start of
		// each turn, whichever player owns it.
		opponent.takeNoDamageFromAutoThisPhase = false;

		cancelsThisTurn = 0;
		opponent.cancelsThisTurn = 0;

		attacksThisTurn = 0;
		cardNamesPlayedThisTurn.Clear();
		opponent.cardNamesPlayedThisTurn.Clear();
		weissCardsPlayedThisTurn.Clear();
		opponent.weissCardsPlayedThisTurn.Clear();

		levelRecord.Add(level);
		opponent.levelRecord.Add(opponent.level);

		// UI
		if (game.gameMode == GameManager.GameMode.Online)
		{
			myNetworkPlayer.Target_DisplayBigText("Your Turn", 1.5f);
			opponent.myNetworkPlayer.Target_DisplayBigText("Opponent's Turn", 1.5f);
		}
		else
		{
			if (ui) ui.DisplayBigText("Your Turn", 1.5f);
			if (opponent.ui) opponent.ui.DisplayBigText("Opponent's Turn", 1.5f);
		}

		// Copied to an array so cards can change position while the loop runs.
		DeckCard[] stage = GetCardsInLocation(GameLocation.Stage).ToArray();
		foreach (DeckCard c in stage)
		{
			// A card flagged dontStandDuringNextStandPhase or under CannotStand stays rested; the
			// else branch clears the one-shot flag in both cases.
			if (!c.dontStandDuringNextStandPhase && !c.HasAppliedEffect(AppliedEffectType.CannotStand))
			{
				// Not yielded, so all cards stand at once and the fixed 0.5 second wait below
				// covers the animations.
				StartCoroutine(c.ChangeBattlePosition(CardPosition.Stand));
			}
			else
			{
				c.dontStandDuringNextStandPhase = false;
			}
		}
		yield return new WaitForSeconds(0.5f);
	}
	//	Clock Phase
	public IEnumerator ClockPhase()
	{
		takeNoDamageFromAutoThisPhase = false;
		opponent.takeNoDamageFromAutoThisPhase = false;
		// Clocking is skipped entirely when it would be deadly or the hand is empty.
		if (!ClockingIsDeadly() && hand.size > 0)
		{
			bool canClock = true;
			DeckCard[] stage = GetCardsInLocation(GameLocation.Stage).ToArray();
			foreach (DeckCard c in stage)
			{
				// A single stage card with CannotClock blocks clocking for the player.
				if (c.HasAppliedEffect(AppliedEffectType.CannotClock)) canClock = false;
			}
			if (canClock)
			{
				if (isAI)
				{
					DeckCard clockCard = ai.ChooseCardToClock(hand.GetContents(), true);
					if (clockCard)
					{
						yield return StartCoroutine(CardZone.MoveCard(clockCard, clock, true));
						yield return StartCoroutine(LevelCheck(false));

						yield return StartCoroutine(DrawCard());
						yield return StartCoroutine(DrawCard());
					}
				}
				else
				{
					if(game.gameMode == GameManager.GameMode.Online)
					{
						myNetworkPlayer.Target_SetUIMessage("Clock Phase: You may choose a card to clock in order to draw two cards.");
						myNetworkPlayer.Target_SetClockDoneButtonVisible(true);
						myNetworkPlayer.Target_SetClockButtonText("Don't Clock");
					}
					else
					{
						ui.SetMessage("Clock Phase: You may choose a card to clock in order to draw two cards.");
						ui.SetClockButtonText("Don't Clock");
						ui.ClockDoneButtonVisible(true);
					}
					// Zero cards is allowed, which is the Don't Clock answer; one card clocks it.
					yield return StartCoroutine(ChooseCards(GameLocation.Hand, 0, 1));

					if (selectedCards.Count > 0)
					{
						yield return StartCoroutine(CardZone.MoveCard(selectedCards[0], clock, true));
						// The level check runs before the two draws, so any level-up resolves
						// first.
						yield return StartCoroutine(LevelCheck(false));

						yield return StartCoroutine(DrawCard());
						yield return StartCoroutine(DrawCard());
					}
				}
			}
		}
	}
	bool ClockingIsDeadly()
	{
		// True only at level 3: with six clock cards always, with five only when the deck holds
		// three or fewer cards, or five or fewer for the AI; e.g. AI at clock 5 and deck 4 gets
		// true, a human gets false.
		if (level == 3)
		{
			if (clock.size == 6)
			{
				return true;
			}
			else if (clock.size == 5)
			{
				if (deck.size <= 3 || (isAI && deck.size <= 5))
				{
					return true;
				}
			}
		}
		return false;
	}
	//	Main Phase
	public IEnumerator MainPhase()
	{
		// busy stays true while start-of-main-phase effects resolve, so no input is accepted until
		// the queue is done.
		busy = true;
		takeNoDamageFromAutoThisPhase = false;
		opponent.takeNoDamageFromAutoThisPhase = false;
		CheckTimingForAll(AutoEffectLabel.StartMainPhase);
		opponent.CheckTimingForAll(AutoEffectLabel.StartOpponentMainPhase);

		yield return StartCoroutine(game.CheckQueue());
		busy = false;
		if (isAI)
		{
			yield return StartCoroutine(ai.AIMainPhase());
		}
		else
		{
			quitCurrentPhase = false;
			busy = false;
			if(game.gameMode == GameManager.GameMode.Online)
			{
				myNetworkPlayer.Target_SetPhaseButton(true, "Enter Climax Phase");
			}
			else
			{
				ui.PhaseButtonVisible(true);
				ui.SetPhaseButtonText("Enter Climax Phase");
			}

			// Held here until the phase button sets quitCurrentPhase.
			yield return new WaitUntil(() => quitCurrentPhase);
		}
		// Set back to true so no actions are taken between phases.
		busy = true;
	}
	//	Climax Phase
	public IEnumerator ClimaxPhase()
	{
		takeNoDamageFromAutoThisPhase = false;
		opponent.takeNoDamageFromAutoThisPhase = false;
		CheckTimingForAll(AutoEffectLabel.StartClimaxPhase);
		// StartEitherClimaxPhase is raised on both players, while the turn- and opponent-specific
		// labels go to one side each.
		CheckTimingForAll(AutoEffectLabel.StartEitherClimaxPhase);
		opponent.CheckTimingForAll(AutoEffectLabel.StartOpponentClimaxPhase);
		opponent.CheckTimingForAll(AutoEffectLabel.StartEitherClimaxPhase);
		yield return StartCoroutine(game.CheckQueue());
		if (isAI)
		{
			yield return StartCoroutine(ai.AIClimaxPhase());
		}
		else
		{
			// Only the human path clears busy; the AI path leaves it as it was.
			busy = false;
			quitCurrentPhase = false;
			if (game.gameMode == GameManager.GameMode.Online)
			{
				myNetworkPlayer.Target_SetPhaseButton(true, "Enter Attack Phase");
			}
			else
			{
				ui.PhaseButtonVisible(true);
				ui.SetPhaseButtonText("Enter Attack Phase");
			}

			yield return new WaitUntil(() => quitCurrentPhase);
		}
		busy = true;
	}
	//	Attack Phase
	public IEnumerator AttackPhase()
	{
		takeNoDamageFromAutoThisPhase = false;
		opponent.takeNoDamageFromAutoThisPhase = false;
		// combatStep is reset so the attack phase starts with no battle in progress.
		game.combatStep = CombatStep.None;
		CheckTimingForAll(AutoEffectLabel.StartAttackPhase);
		opponent.CheckTimingForAll(AutoEffectLabel.StartOpponentAttackPhase);
		yield return StartCoroutine(game.CheckQueue());
		if (isAI)
		{
			yield return StartCoroutine(ai.AIAttackPhase());
		}
		else
		{
			busy = false;
			quitCurrentPhase = false;
			if(game.gameMode == GameManager.GameMode.Online)
			{
				myNetworkPlayer.Target_SetPhaseButton(true, "Enter Encore Step");
			}
			else
			{
				ui.PhaseButtonVisible(true);
				ui.SetPhaseButtonText("Enter Encore Step");
			}
			yield return new WaitUntil(() => quitCurrentPhase);
			if (game.gameMode == GameManager.GameMode.Online)
			{
				myNetworkPlayer.Target_SetPhaseButton(false);
			}
			else ui.PhaseButtonVisible(false);
		}
		busy = true;
	}
	//	Encore Phase
	public IEnumerator EncorePhase()
	{
		// send rested characters to the waiting room if in Encore Phase mode
		if (!isAI && ((game.gameMode == GameManager.GameMode.Online && myNetworkPlayer.chooseEncoreOrder) || (ui && ui.selectEncoreOrderToggle.isOn)))
		{
			List<DeckCard> restedCharacters = new List<DeckCard>();
			DeckCard[] stageCards = GetCardsInLocation(GameLocation.Stage).ToArray();
			foreach (DeckCard c in stageCards)
			{
				if (c.position == CardPosition.Reverse)
				{
					restedCharacters.Add(c);
				}
			}

			// With no reversed characters, the wait and the button are skipped.
			doingEncorePhase = restedCharacters.Count > 0;
			if (doingEncorePhase)
			{
				if(game.gameMode == GameManager.GameMode.Online)
				{
					myNetworkPlayer.Target_SetPhaseButton(true, "End Encore Step");
					myNetworkPlayer.Target_SetUIMessage("Click your reversed characters in the order you want to send them to the waiting room.");
					opponent.myNetworkPlayer.Target_SetUIMessage("Waiting for opponent to put reversed characters into the waiting room.");
				}
				else
				{
					ui.PhaseButtonVisible(true);
					ui.SetPhaseButtonText("End Encore Step");
					ui.SetMessage("Click your reversed characters in the order you want to send them to the waiting room.");
				}

				busy = false;
				// Held until doingEncorePhase is cleared by the player's clicks or the End Encore
				// Step button.
				yield return new WaitUntil(() => !doingEncorePhase);
				if(game.gameMode == GameManager.GameMode.Online)
				{
					myNetworkPlayer.Target_SetPhaseButton(false);
				}
				else ui.PhaseButtonVisible(false);
			}
		}

		// Sweeps every character still reversed: all of them in automatic mode, or those the
		// player did not click in manual mode, resolving the queue after each one.
		DeckCard[] stage = GetCardsInLocation(GameLocation.Stage).ToArray();
		foreach (DeckCard c in stage)
		{
			if (c.position == CardPosition.Reverse)
			{
				yield return StartCoroutine(SendCharacterFromStageToWaitingRoom(c));
				yield return StartCoroutine(game.CheckQueue());
			}
		}
	}
	//	End Phase
	public IEnumerator EndPhase()
	{
		// climax cards go to waiting room
		if (climax.topCard != null)
		{
			// The card is captured before the move so LeaveStage and the timing can still refer to
			// it.
			DeckCard climaxCard = climax.topCard;
			yield return StartCoroutine(CardZone.MoveCard(climaxCard, waitingRoom));
			climaxCard.LeaveStage();
			CheckTimingForAll(AutoEffectLabel.OnSpecificClimaxSentToWaitingRoom, climaxCard, climaxCard.GetAllNames().ToArray());
			yield return StartCoroutine(game.CheckQueue());
		}

		// hand size limit
		int currentHandSize = GetMaxHandSize();
		// Logs only when the limit is above the usual seven.
		if (currentHandSize > 7) Debug.Log("max hand size is " + currentHandSize);
		if (hand.size > currentHandSize)
		{
			if (game.gameMode == GameManager.GameMode.Online) opponent.myNetworkPlayer.Target_SetUIMessage("Opponent must discard down to " + currentHandSize + " cards.");
			ClearSelectedCards();
			if (isAI)
			{
				foreach (DeckCard c in ai.ChooseCardsToDiscard(hand.GetContents(), hand.size - currentHandSize))
				{
					selectedCards.Add(c);
				}
			}
			else
			{
				if(game.gameMode == GameManager.GameMode.Online)
				{
					myNetworkPlayer.Target_SetUIMessage("Discard down to " + currentHandSize + " cards");
					myNetworkPlayer.Target_SetHandDoneButtonVisible(true);
				}
				else
				{
					ui.SetMessage("Discard down to " + currentHandSize + " cards");
					ui.HandDoneButtonVisible(true);
				}

				// Min and max are both the excess; e.g. a hand of 9 with a limit of 7 must pick
				// exactly 2.
				yield return StartCoroutine(ChooseCards(GameLocation.Hand, hand.size - currentHandSize, hand.size - currentHandSize));
			}
			foreach (DeckCard c in selectedCards)
			{
				yield return StartCoroutine(CardZone.MoveCard(c, waitingRoom, true));
			}
		}
	}



	/*		Boops			*/


	//	CounterStep
	public IEnumerator CounterStepCountdown(int timeSeconds)
	{
		// Counts from timeSeconds down to 0 inclusive, one second per tick, so 10 gives eleven
		// ticks; it stops early once endCounterStep is set.
		for (int time = timeSeconds; time >= 0 && !endCounterStep; time--)
		{
			if (game.gameMode == GameManager.GameMode.Online)
			{
				myNetworkPlayer.Target_SetUIMessage("Counter Step: " + time);
				opponent.myNetworkPlayer.Target_SetUIMessage("Counter Step: " + time);
			}
			else ui.SetMessage("Counter Step: " + time);

			yield return new WaitForSeconds(1);
		}
		// Forced true so the wait in CounterStep also ends on timeout.
		endCounterStep = true;
		if (game.gameMode == GameManager.GameMode.Online)
		{
			myNetworkPlayer.Target_SetUIMessage("");
			opponent.myNetworkPlayer.Target_SetUIMessage("");
		}
		else if (ui) ui.SetMessage("");
	}
	public IEnumerator CounterStep(DeckCard attacker, DeckCard defender)
	{
		
		// Counter Step (starting timings)
		defender.CheckForAutoEffects(AutoEffectLabel.StartMyCounterStep);
		attacker.CheckForAutoEffects(AutoEffectLabel.StartOpponentCounterStep);
		
		yield return StartCoroutine(game.CheckQueue());
		if (isAI)
		{
			yield return StartCoroutine(ai.AICounterStep(attacker, defender));
		}
		else if (game.gameMode == GameManager.GameMode.Online) 
		{
			// The counter step runs unless skipCounterStep is set on the network player and the
			// local toggle, if any, is also on.
			if (!myNetworkPlayer.skipCounterStep || (ui && !ui.skipCounterStepToggle.isOn))
			{
				makingChoice = false;

				endCounterStep = false;
				myNetworkPlayer.Target_SetHandDoneButtonEnabled(true);
				myNetworkPlayer.Target_SetHandDoneButtonVisible(true);
				// Not yielded, so the countdown runs alongside the wait and ends it when time runs
				// out.
				StartCoroutine(CounterStepCountdown(10));
				// buttons to call counter step end

				busy = false;
				// Ends when busy is false and endCounterStep is set, either by the countdown or by
				// DoneButtonClicked_Online.
				yield return new WaitUntil(() => !busy && endCounterStep);
				myNetworkPlayer.Target_SetHandDoneButtonVisible(false);
				myNetworkPlayer.Target_SetUIMessage("");
			}
		}
		else if(!ui.skipCounterStepToggle.isOn)
        {
			makingChoice = false;

			ui.SetMessage("Counter Step");
			endCounterStep = false;
			ui.HandDoneButtonVisible(true);
			ui.HandDoneButtonEnabled(true);
			StartCoroutine(CounterStepCountdown(10));

			busy = false;
			yield return new WaitUntil(() => !busy && endCounterStep);
			ui.HandDoneButtonVisible(false);
			ui.SetMessage("");
		}
	}
}
