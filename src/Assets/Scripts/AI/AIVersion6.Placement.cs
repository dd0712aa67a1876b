/*
 * Makes the AI player's placement decisions: whether to pay an encore, which zone a card goes to,
 * and the main-phase steps after the main play. ChooseSlotToPlaceCard scores candidate zones with
 * GetPriority section values and with the power of the opposing character found by
 * GetPowerFacingZone and GetOpponentFacing, and falls back to the base class when no rule picks a
 * zone. AIMainPhase runs MainPhase, AutoBackstage and AfterPlacingSecondAttacker in that order.
 * The keepOpenBackstage and committedBackstage fields are shared: AfterPlacingSecondAttacker sets
 * the former, and AutoBackstage and RateBackstagePlacement read them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public partial class AIVersion6 : AI
{
	/// <summary>
	/// Only considers an encore in the encore phase of the opponent's turn, for a card now in the
	/// waiting room whose previous slot is still empty. It counts the replacements already at hand:
	/// characters playable from hand, plus non-reversed stage cards with a positive attacker value.
	/// </summary>
	public override bool ShouldUseEncore(DeckCard card, CardEffect effect)
	{
		if (player.game.phase == Phase.Encore &&
		    player.game.turnPlayer != player &&
		    card.location == player.waitingRoom &&
		    card.previousPosition.topCard == null)
		{
			var playableCards = (int)TestConditionFunction(ConditionFunction.PlayableCharactersInHand);
			var attackerOnStage = 0;
			foreach (DeckCard testCard in player.GetCardsInLocation(GameLocation.Stage))
			{
				if (testCard.position != CardPosition.Reverse && GetPriority(SectionName.AttackerValue, testCard) > 0)
				{
					attackerOnStage++;
				}
			}

			// This branch is for encore3 and needs all of these: the clock is not at 6 unless the
			// level is 3, the card has protect value, its level is at least the player's, at most
			// one replacement exists, and stock covers the cost. Because && binds tighter than ||,
			// 5 stock is enough only with zero replacements; otherwise 7 are needed.
			if (effect == CardLibrary.encore3)
			{
				if ((player.clock.size != 6 || player.level == 3) &&
				    GetPriority(SectionName.ProtectValue, card) > 0 &&
				    card.GetIdentity().level >= player.level &&
				    playableCards + attackerOnStage <= 1 &&
				    (player.stock.size >= 7 || playableCards + attackerOnStage == 0 && player.stock.size >= 5))
				{
					return true;
				}
			}
			else if (effect.GetActCost().costType == CostType.Stock && effect.GetActCost().value1 == 2 && GetPriority(SectionName.ProtectValue, card) > 0)
			{
				// Reached only for an encore costing 2 stock on a card with protect value; it
				// applies when the card itself costs 2 or fewer than two characters are playable.
				if (card.GetCost() == 2 || TestConditionFunction(ConditionFunction.PlayableCharactersInHand) < 2)
				{
					// Random.value lies in [0,1], so this accepts about three times in four.
					return Random.value < 0.75f;
				}
			}
		}

		return false;
	}

	public override CardZone ChooseSlotToPlaceCard(DeckCard card, List<CardZone> choices, bool rested)
	{
		// Attack-oriented placement only applies to a standing card placed on the player's own
		// turn during climax or attack; all other placements use the defensive branch below.
		var attackRelevantPhase = !rested &&
		                          player.game.turnPlayer == player &&
		                          (player.game.phase == Phase.Climax ||
		                           player.game.phase == Phase.Attack);

		var backstages = new[] {player.leftBackstage, player.rightBackstage};
		var stages = new[] {player.rightCenterStage, player.middleCenterStage, player.leftCenterStage};

		bool noCenterChoice = !choices.Contains(player.leftCenterStage) &&
		                      !choices.Contains(player.middleCenterStage) &&
		                      !choices.Contains(player.rightCenterStage);

		// The defensive branch compares the card's value in each area with the weakest card
		// already there, then tries backstage, a center replacement, an empty or reversed center
		// slot, and finally any choice.
		if (rested || noCenterChoice || !attackRelevantPhase)
		{
			// The backstage holds two cards and the center three; counts below those mean there is
			// an empty slot.
			var backstageAvailable = player.GetCardsInLocation(GameLocation.BackStage).Count < 2;
			var centerAvailable = player.GetCardsInLocation(GameLocation.CenterStage).Count < 3;

			// A reversed center card counts as a free slot, since it can be overplayed.
			if (!centerAvailable)
			{
				foreach (DeckCard testCard in player.GetCardsInLocation(GameLocation.CenterStage))
				{
					if (testCard.position == CardPosition.Reverse)
					{
						centerAvailable = true;
					}
				}
			}

			// A center card that is rested and not the current attacker also counts as replaceable
			// for the center-replacement step.
			var restedAvailable = centerAvailable;
			if (!centerAvailable)
			{
				foreach (DeckCard testCard in player.GetCardsInLocation(GameLocation.CenterStage))
				{
					if (testCard.position == CardPosition.Rest && player.attackingCharacter != testCard)
					{
						restedAvailable = true;
					}
				}
			}

			// 10000 is a sentinel. It stays only when every center card is standing or attacking.
			// An empty or reversed slot drops it to 0, and otherwise the lowest defender value of
			// a non-standing card wins.
			int minCenterValue = 10000;
			if (player.GetCardsInLocation(GameLocation.CenterStage).Count < 3)
			{
				minCenterValue = 0;
			}
			else
			{
				foreach (DeckCard testCard in player.GetCardsInLocation(GameLocation.CenterStage))
				{
					if (player.attackingCharacter != testCard)
					{
						if (testCard.position != CardPosition.Stand)
						{
							var val = GetPriority(SectionName.DefenderValue, testCard);
							if (val < minCenterValue)
							{
								minCenterValue = val;
							}
						}

						if (testCard.position == CardPosition.Reverse)
						{
							minCenterValue = 0;
						}
					}
				}
			}

			// The weakest backstage value is 0 when a backstage slot is empty, else the lower of
			// the two cards' backstage values.
			int minBackstageValue = 10000;
			if (player.GetCardsInLocation(GameLocation.BackStage).Count < 2)
			{
				minBackstageValue = 0;
			}
			else
			{
				foreach (DeckCard testCard in player.GetCardsInLocation(GameLocation.BackStage))
				{
					var cardValue = GetPriority(SectionName.BackstageValue, testCard);
					if (cardValue < minBackstageValue)
					{
						minBackstageValue = cardValue;
					}
				}
			}

			var cardValueCent = GetPriority(SectionName.DefenderValue, card);
			var cardValueBack = GetPriority(SectionName.BackstageValue, card);

			// Backstage is preferred when the card is worth at least as much there as in the
			// center and at least as much as the weakest backstage card.
			if (cardValueBack >= cardValueCent && cardValueBack >= minBackstageValue)
			{
				if (backstageAvailable)
				{
					var suited = backstages.Where(zone => zone.size == 0 && choices.Contains(zone)).OrderBy(zone => zone.transform.position.x);
					if (suited.Count() > 0)
					{
						return suited.First();
					}
				}
				else
				{
					// With both backstage slots full, a top card without a backstage category
					// label is replaced when its power is below the new card's backstage value.
					// The lowest-valued one goes first, with ties broken by smaller x.
					var overplay = backstages.Where(zone => choices.Contains(zone) && !CheckForCardLabel(zone.topCard, CardLabel.BackstageCategory) && zone.topCard.GetPower() < GetPriority(SectionName.BackstageValue, card))
					                         .OrderBy(zone => GetPriority(SectionName.BackstageValue, zone.topCard))
					                         .ThenBy(zone => zone.transform.position.x);
					if (overplay.Count() > 0)
					{
						AILog("Overplaying [" + overplay.First().topCard.name + "] on backstage. (check 1)");
						return overplay.First();
					}
				}
			}

			// Replacing in the center needs a positive defender value that beats the weakest
			// replaceable center card.
			if (cardValueCent > minCenterValue && cardValueCent > 0)
			{
				if (restedAvailable)
				{
					// Empty zones sort first, then the lowest defender value on top, then the
					// strongest opposing card facing the zone, then smaller x.
					var replaceChoices = stages
					                           .Where(zone => choices.Contains(zone) &&
					                                          (zone.size == 0 ||
					                                           zone.topCard.position != CardPosition.Stand &&
					                                           zone.topCard != player.attackingCharacter))
					                           .OrderByDescending(zone => zone.size == 0 ? 1 : 0)
					                           .ThenBy(zone => zone.size > 0 ? GetPriority(SectionName.DefenderValue, zone.topCard) : 0)
					                           .ThenByDescending(zone => GetPowerFacingZone(zone))
					                           .ThenBy(zone => zone.transform.position.x);
					if (replaceChoices.Count() > 0)
					{
						return replaceChoices.First();
					}
				}
			}

			if (centerAvailable)
			{
				// Baseline opposing power by opponent level: 8000 at level 1, 10500 at level 3,
				// 13000 above 3, and 6500 otherwise, which includes levels 0 and 2.
				var strongestOpponentPower = 6500;
				if (player.opponent.level == 1)
				{
					strongestOpponentPower = 8000;
				}

				if (player.opponent.level > 2)
				{
					strongestOpponentPower = 10500;
				}

				if (player.opponent.level > 3)
				{
					strongestOpponentPower = 13000;
				}

				// The baseline is raised to the highest predicted power of any non-reversed
				// opposing stage card.
				foreach (DeckCard oppCard in player.GetCardsInLocation(GameLocation.OpponentStage))
				{
					if (oppCard.position != CardPosition.Reverse)
					{
						var predict = oppCard.PredictOpponentsTurnPower();
						if (predict > strongestOpponentPower)
						{
							strongestOpponentPower = predict;
						}
					}
				}

				// Candidate center zones are empty or hold a reversed card and face less than that
				// strongest power; the highest facing power sorts first, then smaller x.
				var overPlayChoices = stages
				                      .Where(zone => choices.Contains(zone) &&
				                                     (zone.size == 0 || zone.topCard.position == CardPosition.Reverse))
				                      .Where(zone => GetPowerFacingZone(zone) < strongestOpponentPower)
				                      .OrderByDescending(zone => GetPowerFacingZone(zone))
				                      .ThenBy(zone => zone.transform.position.x)
				                      .ToList();
				if (overPlayChoices.Count > 0)
				{
					return overPlayChoices.First();
				}
			}

			if (backstageAvailable)
			{
				var suited = backstages.Where(zone => zone.size == 0 && choices.Contains(zone)).OrderBy(zone => zone.transform.position.x);
				if (suited.Count() > 0)
				{
					return suited.First();
				}
			}

			if (!backstageAvailable)
			{
				// Here each backstage top card's power is compared with its own backstage value,
				// not the new card's.
				var overplay = backstages.Where(zone => choices.Contains(zone) && zone.size == 1 && zone.topCard.GetPower() < GetPriority(SectionName.BackstageValue, zone.topCard))
				                         .OrderBy(zone => (float)GetPriority(SectionName.BackstageValue, zone.topCard))
				                         .ThenBy(zone => zone.transform.position.x);
				if (overplay.Count() > 0)
				{
					AILog("Overplaying [" + overplay.First().topCard.name + "] on backstage (check 2).");
					return overplay.First();
				}
			}

			AILog("AI Overplaying with place on stage from waiting room fallback");
			// Last resort: occupied zones first, then higher facing power, then smaller z and x.
			var overPlay = choices.OrderByDescending(zone => zone.size)
			                      .ThenByDescending(zone => GetPowerFacingZone(zone))
			                      .ThenBy(zone => zone.transform.position.z)
			                      .ThenBy(zone => zone.transform.position.x);
			if (overPlay.Count() > 0)
			{
				return overPlay.First();
			}
		}
		else
		{
			// Attack path: empty center zones with z equal to 1, ranked by facing power. The left
			// center is scored as a flat 6000 instead of its facing power.
			var stagesOrderedByZoneValue = stages
			                               .Where(zone => choices.Contains(zone))
			                               .Where(zone => zone.size == 0 && zone.transform.position.z == 1)
			                               .OrderByDescending(zone => zone != player.leftCenterStage ? GetPowerFacingZone(zone) : 6000)
			                               .ThenByDescending(zone => zone.topCard != null ? PredictPowerOnStage(zone.topCard, zone) + zone.topCard.GetSoul() : 0)
			                               .ThenBy(zone => zone.transform.position.x);
			if (stagesOrderedByZoneValue.Count() > 0)
			{
				return stagesOrderedByZoneValue.First();
			}

			// Otherwise the card replaces the center card with the lowest attacker value that is
			// not the current attacker, or takes an empty zone, which scores 0 and sorts first.
			var orderedByInverseValue = stages
			                            .Where(zone => choices.Contains(zone) &&
			                                           (zone.size == 0 || zone.topCard != player.attackingCharacter))
			                            .OrderBy(zone => zone.size > 0 ? GetPriority(SectionName.AttackerValue, zone.topCard) : 0)
			                            .ThenByDescending(zone => zone != player.leftCenterStage ? GetPowerFacingZone(zone) : 6000)
			                            .ThenBy(zone => zone.transform.position.x);
			if (orderedByInverseValue.Count() > 0)
			{
				return orderedByInverseValue.First();
			}
		}

		AILog("AI ChooseSlotToPlaceCard fallback to base");
		return base.ChooseSlotToPlaceCard(card, choices, rested);
	}

	/// <summary>
	/// Returns 0 when nothing faces the zone, so an empty opposite slot ranks as the weakest
	/// opposition.
	/// </summary>
	private int GetPowerFacingZone(CardZone zone)
	{
		var facingCard = GetOpponentFacing(zone);
		if (facingCard != null)
		{
			return facingCard.GetPower();
		}

		return 0;
	}

	/// <summary>
	/// An opposing middle card with GreatPerformance faces every zone. Otherwise zones mirror each
	/// other, so our left center faces the opponent's right. Any non-center zone gets null.
	/// </summary>
	private DeckCard GetOpponentFacing(CardZone zone)
	{
		if (player.opponent.middleCenterStage.topCard != null &&
		    player.opponent.middleCenterStage.topCard.HasAppliedEffect(AppliedEffectType.GreatPerformance))
		{
			return player.opponent.middleCenterStage.topCard;
		}

		if (zone == player.leftCenterStage)
		{
			return player.opponent.rightCenterStage.topCard;
		}

		if (zone == player.middleCenterStage)
		{
			return player.opponent.middleCenterStage.topCard;
		}

		if (zone == player.rightCenterStage)
		{
			return player.opponent.leftCenterStage.topCard;
		}

		return null;
	}

	public override CardZone ChooseSlotToMoveCard(DeckCard card, List<CardZone> choices)
	{
		return base.ChooseSlotToMoveCard(card, choices);
	}

	/// <summary>
	/// Each step runs as a coroutine and finishes before the next starts.
	/// </summary>
	public override IEnumerator AIMainPhase()
	{
		yield return StartCoroutine(MainPhase());
		yield return StartCoroutine(AutoBackstage());
		yield return StartCoroutine(AfterPlacingSecondAttacker());
	}

	/// <summary>
	/// Only acts at level 1 or below with at most four stage cards. It may add one more attacker to
	/// the center slot that no planned attack uses.
	/// </summary>
	private IEnumerator AfterPlacingSecondAttacker()
	{
		var stagecards = player.GetCardsInLocation(GameLocation.Stage);
		if (player.level <= 1 && stagecards.Count <= 4)
		{
			var createOpening = false;

			// Each planned attack removes its stage position, so lastZone is the first center zone
			// left without a planned attacker.
			var stagesOpen = new List<CardZone>(player.centerStage);
			foreach (var attack in plannedAttacks)
			{
				if (attack.target != null)
				{
					var estimatedPower = PredictPowerOnStage(attack.attacker, attack.stagePos);
					// An opening is wanted when a planned attacker labeled CleanCut is predicted
					// to at least match its target's power.
					if (estimatedPower >= attack.target.GetPower() &&
					    CheckForCardLabel(attack.attacker, CardLabel.CleanCut))
					{
						createOpening = true;
					}
				}

				stagesOpen.Remove(attack.stagePos);
			}

			var lastZone = stagesOpen.FirstOrDefault();
			if (lastZone == null)
			{
				yield break;
			}

			if (createOpening)
			{
				// The stage test is evaluated through the player's first card. The extra attacker
				// is skipped when that test passes.
				if (!player.myCards[0].TestIfStatement("StageContains 2 CardPosition Rest"))
				{
					// Setting this flag makes RateBackstagePlacement and AutoBackstage keep a
					// backstage slot free.
					keepOpenBackstage = true;
					AILog("KEEP OPEN BACKSTAGE");
					var attackerCandidates = new List<DeckCard>();
					foreach (DeckCard backRowCard in stagecards)
					{
						if (backRowCard.position == CardPosition.Stand && !CardIsPlannedAttacker(backRowCard))
						{
							attackerCandidates.Add(backRowCard);
						}
					}

					foreach (DeckCard card in player.GetCardsInLocation(GameLocation.Hand))
					{
						if (card.IsCharacter() && card.CanPlayFromHand())
						{
							// Hand characters qualify only when fewer than four cards are on stage
							// or their attacker value is at least 400.
							if (stagecards.Count < 4 || GetPriority(SectionName.AttackerValue, card) >= 400)
							{
								attackerCandidates.Add(card);
							}
						}
					}

					// Score: attacker value, plus backstage and protect value for a hand card or a
					// flat 300 for a stage card. Add direct attack value if lastZone faces
					// nothing, or reverse value if the predicted power reaches the facing card's
					// power.
					var orderedBackRowOptions = attackerCandidates.OrderByDescending(card =>
						                                                       GetPriority(SectionName.AttackerValue, card) +
						                                                       (!card.onStage
							                                                        ? (GetPriority(SectionName.BackstageValue, card) +
							                                                           GetPriority(SectionName.ProtectValue, card))
							                                                        : 300) +
						                                                       (GetPowerFacingZone(lastZone) == 0
							                                                        ? GetPriority(SectionName.DirectAttackValue, card)
							                                                        : 0) +
						                                                       (GetPowerFacingZone(lastZone) != 0 &&
						                                                        GetPowerFacingZone(lastZone) <= PredictPowerOnStage(card, lastZone)
							                                                        ? GetPriority(SectionName.ReverseValue, card)
							                                                        : 0));
					if (orderedBackRowOptions.Count() > 0)
					{
						yield return StartCoroutine(
							PositionCardAsAttacker(orderedBackRowOptions.First(), lastZone, lastZone.topCard));
					}
				}
			}
		}
	}

	/// <summary>
	/// Places at most two cards in the backstage, either moving a non-attacking center card or
	/// playing a character from hand.
	/// </summary>
	IEnumerator AutoBackstage()
	{
		AILog("AUTO BACKSTAGE");
		int count = 0;
		while (count < 2)
		{
			//loop 1 - check if done
			if (committedBackstage.Count == (keepOpenBackstage ? 1 : 2) || (keepOpenBackstage && player.GetCardsInLocation(GameLocation.Stage).Count == 4))
			{
				// Stops once the target count is committed (1 when keeping a slot open, else 2),
				// or when keeping open and four cards are on stage.
				break;
			}

			//loop 1 choose
			List<DeckCard> cards = new List<DeckCard>();
			foreach (DeckCard card in player.GetCardsInLocation(GameLocation.CenterStage))
			{
				if (!CardIsPlannedAttacker(card) && card.CanMove())
				{
					cards.Add(card);
				}
			}

			foreach (DeckCard card in player.hand.GetContents())
			{
				if (card.IsCharacter() && card.CanPlayFromHand())
				{
					cards.Add(card);
				}
			}

			// Only cards with a positive rating are kept. The rating is recomputed for sorting and
			// again below, because only its out side is needed for the chosen card.
			var chosenCards = cards.Where(card =>
			{
				bool notUsed;
				return RateBackstagePlacement(card, out notUsed) > 0;
			}).OrderByDescending(card =>
			{
				bool leftSide;
				return RateBackstagePlacement(card, out leftSide);
			});
			if (chosenCards.Count() < 1)
			{
				break;
			}

			var backstageCard = chosenCards.First();
			bool isLeft;
			RateBackstagePlacement(backstageCard, out isLeft);
			// A stage card swaps zones with the chosen backstage slot, and a hand card is played
			// there. Either way it counts toward the target.
			if (backstageCard.onStage)
			{
				yield return StartCoroutine(CardZone.SwapContents(backstageCard.location,
					isLeft ? player.leftBackstage : player.rightBackstage));
				committedBackstage.Add(backstageCard);
			}
			else
			{
				yield return StartCoroutine(PlayCharacterFromHand(backstageCard, isLeft
					? player.leftBackstage
					: player.rightBackstage, true));
				committedBackstage.Add(backstageCard);
			}


			//loop 1 end
			count++;
		}
	}

	/// <summary>
	/// Rates a card for the backstage and reports which slot it should take. A return of 0 or less
	/// means it should not be placed.
	/// </summary>
	int RateBackstagePlacement(DeckCard card, out bool leftSide)
	{
		leftSide = true;
		// While keeping a slot open, a second backstage card is refused.
		if (keepOpenBackstage && player.GetCardsInLocation(GameLocation.BackStage).Count == 1)
		{
			return 0;
		}

		var cardValue = GetPriority(SectionName.BackstageValue, card);
		var category = "none";
		if(CheckForCardLabel(card, CardLabel.BackstageCategory, out var catmatch))
		{
			category = catmatch;
		}
		
		var leftCardValue = 0;
		var leftCategory = "none";
		if (player.leftBackstage.size > 0)
		{
			leftCardValue = GetPriority(SectionName.BackstageValue, player.leftBackstage.topCard);
			if(CheckForCardLabel(player.leftBackstage.topCard, CardLabel.BackstageCategory, out var catmatch2))
			{
				leftCategory = catmatch2;
			}
		}

		var rightCardValue = 0;
		var rightCategory = "none";
		if (player.rightBackstage.size > 0)
		{
			rightCardValue = GetPriority(SectionName.BackstageValue, player.rightBackstage.topCard);
			if(CheckForCardLabel(player.rightBackstage.topCard, CardLabel.BackstageCategory, out var catmatch3))
			{
				rightCategory = catmatch3;
			}
		}
		else
		{
			// An empty right slot sends the card right. An empty left slot with an occupied right
			// keeps leftSide true.
			leftSide = false;
		}

		// If either slot is empty or holds a zero-valued card, the card's full value is its
		// rating.
		if (leftCardValue == 0 || rightCardValue == 0)
		{
			return cardValue;
		}

		if (leftCategory == rightCategory)
		{
			leftSide = leftCardValue < rightCardValue;
			return cardValue - Mathf.Min(leftCardValue, rightCardValue);
		}

		// A card not matching the new card's category is worth half when compared. Example: new
		// card 300 in category A, left 200 in A, right 180 in B. The right drops to 90, so the
		// card goes right with rating 210.
		if (category != leftCategory)
		{
			leftCardValue /= 2;
		}

		if (category != rightCategory)
		{
			rightCardValue /= 2;
		}

		leftSide = leftCardValue < rightCardValue;
		return cardValue - Mathf.Min(leftCardValue, rightCardValue);
	}
}
