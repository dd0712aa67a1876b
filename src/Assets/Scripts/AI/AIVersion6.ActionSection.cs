/*
 * Runs the action section of an AI script, a list of text lines that each hold one command and may
 * open or close a brace-delimited block. ParseActionSection walks the lines in order and counts
 * brace depth so that it can skip the block of a failed If, IfSo or IfNotSo, or the block of an
 * Else whose test passed. Some commands only set AI state used by later decisions: the planned
 * climax, the search and cost filters, and the next-auto flag. Others play or use cards as
 * coroutines and record in a success flag whether the card took effect, so that IfSo and IfNotSo
 * can branch on that result. The other enums name the labels, conditions, value sections and
 * actions that the scripts and the planner refer to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class AIVersion6 : AI {
	private enum CardLabel {
		OnPlayPay2ToSearch,
		OnPlayHandClockToSearch,
		DropSearch,
		OnPlayPay1ClockToSearch,
		OnPlayTradeClimaxForCharacter,
		DiscardToCheck4,
		OnPlayPeekOpponent,
		OnPlayTradeWR,
		OnPlayGivePower,
		ClimaxExchange,
		RestSelfSalvageBrainstorm,
		AutoAssign,
		AutoTarget,
		AutoAnswer,
		ActAssign,
		ActTarget,
		ActAnswer,
		EventAnswer,
		Pay1ToTriggerTwice,
		DontSideAttack,
		DontAttackWithOnlyCopy,
		AlwaysUseGateTrigger,
		PlayCounterEvent,
		PlayBackup,
		AntiEarlyBackup,
		DontBackupForPower,
		AccelerateForOnReverseEffect,
		DontUseAuto,
		AutoGivesSelfPower,
		OnAttackCombo,
		OnReverseCombo,
		ResolutionPriority,
		Backup,
		EventSearchThenDiscard,
		AutoIf,
		AutoIfAndOnlyIf,
		OnPlayDraw2Discard1,
		OnPlayCheck3,
		OnPlayCheckX,
		Healer,
		StandbyClimax,
		BasicClimax,
		StockSoulClimax,
		OnClimaxPlayBounceToGivePower,
		PrefersMiddlePosition,
		EarlyPlay2OrLessClimax,
		EarlyPlayInClock,
		ComboLevel,
		ContSelfPower,
		ContSelfPowerForEachOther,
		GlobalPower,
		GlobalPowerOnCenterStage,
		Assist,
		Level3Assist,
		LevelAssist,
		BackstageCategory,
		ActRestSelfToGivePower,
		ComboRequiresFullStage,
		CleanCut,
		OffTrait,
		SacrificeToSave,
		CostValue,
		PriorityIfStanding,
		OnDamageEffect,
		DelayActivation,
		CastOff,
		CanLevelIgnoreColor
	};

	private enum PowerGainSourceType {
		OnPlay,
		OnAttack,
		OnClimaxPlay,
		PlayEvent,
		PlayClimax,
		Assist,
		Backstage,
		OnStage,
		Boost
	};

	private enum FirstTurnDiscardCommand {
		KeepIf,
		KeepCopies,
		KeepSecond,
		DiscardIfKeeping,
		DiscardIfKeepingLessThan,
		KeepAll
	};

	private enum ConditionFunction {
		If,
		True,
		False,
		GoingFirst,
		WRContains,
		Have,
		Level,
		OpponentLevel,
		HasLabel,
		StageContains,
		OpponentStageContains,
		OpponentCenterStageContains,
		HandContains,
		DeckContains,
		OpponentHasEarlyPlay,
		MyTurn,
		OpponentsTurn,
		Clock,
		OpponentClock,
		Stock,
		OpponentStock,
		Deck,
		OpponentDeck,
		Hand,
		OpponentHand,
		UsedAuto,
		CanReverseOpponent,
		TopStockIs,
		TopDeckIs,
		MillChance,
		HaveColor,
		CountCards,
		CanStandbyToCenterStage,
		ClimaxRatio,
		OpponentClimaxRatio,
		IsClimax,
		IsCharacter,
		IsEvent,
		CardLevel,
		CardCost,
		CardPower,
		CardSoul,
		ColorIs,
		OnStage,
		Facing,
		HasAutoWithLabel,
		CanRun,
		CanBounce,
		Standing,
		Rested,
		Reversed,
		UnwantedCardsInHand,
		PlayableCharactersInHand,
		OpenBackstage,
		OpenCenterStage,
		OpponentLowestPower,
		OpponentUnbeatableCharacters,
		WillBeReversed,
		AttackingCharacters,
		ClimaxIsPlanned
	}

	private enum PriorityListCommand {
		Default,
		Priority,
		DuplicatePriority,
		PriorityBonus
	}

	/// <summary>
	/// Each member picks the value table that GetPriority uses to rank a card, for example
	/// BackstageValue or AttackerValue below.
	/// </summary>
	private enum SectionName {
		Header,
		FirstTurnDiscard,
		GoingFirst_Attacker,
		GoingFirst_ExtraCenterStage,
		GoingFirst_Backstage,
		AttackerValue,
		ReverseValue,
		DefenderValue,
		BackstageValue,
		SearchValue,
		ProtectValue,
		WRValue,
		AttackOrder,
		ClockValue,
		LevelValue,
		DirectAttackValue,
		OverplayValue,
		StandbyValue,
		StartMainPhase,
		EndMainPhase,
		ShouldClock,
		ShouldEncore3,
		MainDeckValue,
		ClimaxValue,
		AttackerPowerPreference,
		ReverseOpponentValue,
		PlayFromHand,
		StockValue,
		SoulModifierValue,
		SoulLossValue,
		RestValue,
		MemoryValue,
		HandValue,
		ForceHandValue
	}

	private enum GameAction {
		None,
		PlayCharacter,
		PlayEvent,
		UseAuto,
		UseAct,
		SetSearchTarget,
		MoveCharacter,
		MoveToAvailableBackstage,
		CommitToBackstage,
		AssignAttacker
	}

	/// <summary>
	/// Enum.TryParse matches these names case-sensitively against the command word, so each
	/// member's spelling is the script keyword and renaming one breaks existing scripts.
	/// </summary>
	private enum ActionSectionCommand {
		If,
		IfSo,
		IfNotSo,
		Else,
		DigForClimax,
		PlanClimax,
		MoveBackstageForwardToMakeRoom,
		PlayBackstage,
		PlayCharacter,
		UseAct,
		UseNextAuto,
		PlayEvent,
		SearchTarget,
		CostTarget,
		Return,
		ForcePlayAsAttacker
	}

	/// <summary>
	/// Commands yield while cards are played, so this must run as a started coroutine. Only a
	/// leading "}" or a trailing "{" changes depth, and a brace anywhere else in a line is ignored.
	/// </summary>
	private IEnumerator ParseActionSection(List<string> lines) {
		// skipDepth is the depth at which the failed or passed-over block was opened; skipping
		// ends when a closing brace brings depth back to it. conditionFailed holds the result of
		// the most recent test for a following Else, and succeeded holds the result of the most
		// recent play command.
		int depth = 0;
		bool skipping = false;
		int skipDepth = 0;
		bool conditionFailed = false;
		bool succeeded = false;
		CardZone[] backstageZones = new CardZone[] { player.leftBackstage, player.rightBackstage };

		for (int i = 0; i < lines.Count; i++) {
			string line = lines[i];
			// Closing braces are counted before the command is read, and they are counted even
			// while skipping. For a failed "If x {" at depth 0, skipDepth is 0 and the "{" raises
			// depth to 1. The line "} Else {" then drops depth back to 0 and ends skipping, and
			// Else runs its block because conditionFailed is true.
			if (line.StartsWith("}")) {
				depth--;
				if (skipping && skipDepth == depth) {
					skipping = false;
				}
			}

			if (!skipping) {
				string command;
				string paramStr;
				string extra;
				// The braces are removed so that a line like "} Else {" still yields the command
				// Else, and a line holding only "}" yields no command.
				DivideLine(line.Replace("{", "").Replace("}", ""), out command, out paramStr, out extra);
				if (command != "") {
					ActionSectionCommand sectionCommand;
					if (Enum.TryParse<ActionSectionCommand>(command, out sectionCommand)) {
						if (sectionCommand == ActionSectionCommand.If) {
							if (TestCondition(paramStr, null)) {
								conditionFailed = false;
							} else {
								conditionFailed = true;
								skipDepth = depth;
								skipping = true;
							}
						}
						if (sectionCommand == ActionSectionCommand.IfSo) {
							if (succeeded) {
								conditionFailed = false;
							} else {
								conditionFailed = true;
								skipDepth = depth;
								skipping = true;
							}
						}
						if (sectionCommand == ActionSectionCommand.IfNotSo) {
							if (!succeeded) {
								conditionFailed = false;
							} else {
								conditionFailed = true;
								skipDepth = depth;
								skipping = true;
							}
						}
						// Play commands never reset conditionFailed, so Else answers the most
						// recent If, IfSo or IfNotSo even when commands came in between.
						if (sectionCommand == ActionSectionCommand.Else && !conditionFailed) {
							skipping = true;
							skipDepth = depth;
						}

						// Every climax in hand is checked, so the last match in hand order wins,
						// and plannedClimax stays unchanged if nothing matches.
						if (sectionCommand == ActionSectionCommand.PlanClimax) {
							foreach (DeckCard card in player.hand.GetContents()) {
								if (card.IsClimax() && TestCondition(paramStr, card)) {
									AILog("Planned climax was changed to [" + card.name + "]");
									plannedClimax = card;
								}
							}
						}

						if (sectionCommand == ActionSectionCommand.PlayBackstage) {
							succeeded = false;
							// Zones whose top card is committed are excluded. Empty zones sort
							// first (key 1 before 0), then occupied ones by the lowest
							// BackstageValue of the card already there. For example, a left card
							// worth 5 and a right card worth 2 give keys -5 and -2, so the right
							// zone is used.
							IOrderedEnumerable<CardZone> zones = backstageZones.Where(zone => !committedBackstage.Contains(zone.topCard)).OrderByDescending(zone => zone.topCard == null ? 1 : 0).ThenByDescending(zone => zone.topCard != null ? -GetPriority(SectionName.BackstageValue, zone.topCard) : 0);
							IOrderedEnumerable<DeckCard> candidates = player.hand.GetContents()
								.Where(card => card.CanPlayFromHand() && TestCondition(paramStr, card) && card.IsCharacter())
								.OrderByDescending(card => GetPriority(SectionName.BackstageValue, card));
							if (candidates.Count() > 0 && zones.Count() > 0) {
								DeckCard card = candidates.First();
								AILog("Playing character to backstage [" + card.name + "] in action section.");
								yield return StartCoroutine(PlayCharacterFromHand(card, zones.First(), true));
								// succeeded is set only if the card actually reached the stage,
								// not merely because a play was attempted.
								if (card.onStage) {
									succeeded = true;
								}
							}
						}

						if (sectionCommand == ActionSectionCommand.PlayCharacter) {
							succeeded = false;
							// The highest PlayFromHand priority is chosen, and the choice of zone
							// is left to PerformGameActionPlan.
							IOrderedEnumerable<DeckCard> candidates = player.hand.GetContents()
								.Where(card => card.IsCharacter() && card.CanPlayFromHand() && TestCondition(paramStr, card))
								.OrderByDescending(card => GetPriority(SectionName.PlayFromHand, card));
							if (candidates.Count() > 0) {
								GameActionPlan plan = new GameActionPlan();
								plan.action = GameAction.PlayCharacter;
								plan.target = candidates.First();
								yield return StartCoroutine(PerformGameActionPlan(plan));
								if (plan.target.onStage) {
									succeeded = true;
								}
							}
						}

						if (sectionCommand == ActionSectionCommand.ForcePlayAsAttacker) {
							succeeded = false;
							// Ties in AttackerValue go to the cheaper card.
							IOrderedEnumerable<DeckCard> candidates = player.hand.GetContents()
								.Where(card => card.IsCharacter() && card.CanPlayFromHand() && TestCondition(paramStr, card))
								.OrderByDescending(card => GetPriority(SectionName.AttackerValue, card))
								.ThenBy(card => card.GetCost(null));
							if (candidates.Count() > 0) {
								List<CardZone> attackerZones = GetUnassignedAttackerZones();
								DeckCard card = candidates.First();
								if (attackerZones.Count > 0) {
									CardZone bestZone = null;
									int bestValue = 0;
									foreach (CardZone zone in attackerZones) {
										DeckCard facing = GetOpponentFacing(zone);
										int value;
										if (facing == null) {
											value = ValueDirectAttack(card, null);
										} else {
											value = ValueFrontalAttack(facing, card, zone, facing.GetPower(null), null);
										}
										// Because of >= and a starting value of 0, a later zone
										// wins ties and a zone worth 0 qualifies. If every zone
										// scores below 0, bestZone stays null and nothing is
										// played. For example, values 3 and 3 pick the second
										// zone.
										if (value >= bestValue) {
											bestZone = zone;
											bestValue = value;
										}
									}
									if (bestZone != null) {
										yield return StartCoroutine(PositionCardAsAttacker(card, bestZone, GetOpponentFacing(bestZone), null));
										if (card.onStage) {
											succeeded = true;
										}
									}
								} else {
									AILog("Wants to force play as attacker, but all zones already have attacker assigned.");
								}
							}
						}

						if (sectionCommand == ActionSectionCommand.PlayEvent) {
							succeeded = false;
							// Events are not ranked: the first eligible one in hand order is
							// played.
							IEnumerable<DeckCard> events = player.hand.GetContents()
								.Where(card => card.CanPlayFromHand() && TestCondition(paramStr, card) && card.IsEvent());
							if (events.Count() > 0) {
								DeckCard eventCard = events.First();
								AILog("Playing event [" + eventCard.name + "] in action section.");
								yield return StartCoroutine(player.PlayEvent(eventCard));
								// The queue is drained so that the event's effects resolve before
								// the next command. succeeded is then set without checking the
								// outcome.
								yield return StartCoroutine(player.game.CheckQueue());
								succeeded = true;
							}
						}

						// These store only the condition text, which other choices read later.
						// They leave succeeded unchanged.
						if (sectionCommand == ActionSectionCommand.SearchTarget) {
							searchTargetIf = paramStr;
						}
						if (sectionCommand == ActionSectionCommand.CostTarget) {
							costTargetIf = paramStr;
						}

						if (sectionCommand == ActionSectionCommand.UseAct) {
							succeeded = false;
							string[] parameters = SplitAtCommasNotInsideParenthesis(paramStr);
							List<DeckCard> stageCards = player.GetCardsInLocation(GameLocation.Stage, null);
							// parameters[0] must be an integer act number, otherwise int.Parse
							// throws; parameters[1] is the condition tested against each stage
							// card.
							int actNumber = int.Parse(parameters[0]);
							foreach (DeckCard card in stageCards) {
								bool used = false;
								if (TestCondition(parameters[1], card)) {
									AILog("Trying to use act #" + actNumber + " of [" + card.name + "]");
									foreach (CardAction cardAction in card.GetActionList(false, player)) {
										if (cardAction.actionType == CardActionType.UseAct && cardAction.actNumber == actNumber) {
											AILog("[" + card.name + "] using act.");
											yield return StartCoroutine(player.UseAct(card, cardAction.actEffect));
											used = true;
											succeeded = true;
											break;
										}
									}
								}
								// At most one act is used per command: the first matching stage
								// card that has the numbered act.
								if (used) {
									break;
								}
							}
						}

						if (sectionCommand == ActionSectionCommand.UseNextAuto) {
							// This only sets the flag and leaves succeeded as it was.
							willUseNextAuto = true;
						}
					} else {
						MainMenuSingleton.instance.ErrorMessage("AI File Error: No ActionSectionCommand named " + command);
					}
				}
			}

			// depth rises after the line's command runs, so an If records skipDepth as the level
			// outside the block it opens.
			if (line.EndsWith("{")) {
				depth++;
			}
		}
	}
}
