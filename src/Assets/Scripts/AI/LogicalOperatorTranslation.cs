/*
 * Evaluates the named condition functions used in AI if-statements against the player's current
 * hand, deck, stage and planned attackers, returning 1 or 0 for yes/no tests and a count for the
 * counting ones. It also holds helpers that split and unescape the argument strings those
 * functions receive. The rest of the file rates the opponent's center-stage zones for attacks:
 * AnalizeOpponentZoneForAttack fills a DefendingCardZoneData with tags read from card effects and
 * tags, and GetZoneReversePriority turns that data into a score. PredictPowerInSlot estimates a
 * card's power from buff sources, applied effects and, during the attack phase, its live power.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class AIVersion5 : AI
{
	/// <summary>
	/// Each branch pairs a function with its own parameter shape; a branch whose parse guard fails,
	/// or an unhandled function, falls through to the warning at the end and yields 0. Exceptions
	/// are logged with the call text and then rethrown.
	/// </summary>
	private float SolveIfFunction(IfFunction functionName, List<string> parameters, DeckCard card)
	{
		try
		{
			// Returns a raw count rather than 0/1, so callers can compare it against numbers.
			if (functionName == IfFunction.CardsInLocation && System.Enum.TryParse<GameLocation>(parameters[0], out GameLocation newLocation))
			{
				return player.GetCardsInLocation(newLocation, card).Count;
			}
			else if (functionName == IfFunction.DeckContainsPlayable)
			{
				// Answers whether any deck card meets the requirement, matches a player color, and
				// can be paid from stock left after TotalSavedStock() is set aside.
				foreach (DeckCard deckCard in player.deck.GetContents())
				{
					// The requirement may hold escaped commas so it survived SplitAtCommas; only
					// "\," is unescaped here.
					if (deckCard.TestIfStatement(parameters[0].Replace("\\,", ","), card, null, null, null)
						&& player.HasMatchingColor(deckCard)
						&& player.stock.size - TotalSavedStock() >= deckCard.GetCost(null))
					{
						if (deckCard.GetLevel(null) <= player.level)
						{
							return 1f;
						}
						else if (deckCard.GetLevel(null) == player.level + 1 && deckCard.HasTag(AICardTags.EarlyPlay))
						{
							return 1f;
						}
					}
				}
				return 0f;
			}
			else if (functionName == IfFunction.HandContains)
			{
				int amount = 1;
				string paramString = parameters[0];
				// With two parameters the first is the required count, e.g. ("2", "Any") needs two
				// matching hand cards. If the count fails to parse, TryParse leaves amount at 0
				// and the test passes at once.
				if (parameters.Count == 2)
				{
					int.TryParse(parameters[0], out amount);
					paramString = parameters[1];
				}
				foreach (DeckCard deckCard in player.hand.GetContents())
				{
					// Each match lowers the remaining requirement; 1 is returned once it reaches
					// zero or below.
					if (TestIfStatement(paramString, deckCard))
					{
						amount--;
					}
				}
				if (amount <= 0)
				{
					return 1f;
				}
				else
				{
					return 0f;
				}
			}
			else if (functionName == IfFunction.StageContains)
			{
				int amount = 1;
				string paramString = parameters[0];
				// Same count-then-requirement shape as HandContains, checked against the player's
				// stage instead of the hand.
				if (parameters.Count == 2)
				{
					int.TryParse(parameters[0], out amount);
					paramString = parameters[1];
				}
				foreach (DeckCard deckCard in player.GetCardsInLocation(GameLocation.Stage))
				{
					if (TestIfStatement(paramString, deckCard))
					{
						amount--;
					}
				}
				if (amount > 0)
				{
					return 0f;
				}
				else
				{
					return 1f;
				}
			}
			else if (functionName == IfFunction.LocationContains && System.Enum.TryParse(parameters[0], out GameLocation insertedGameLocation) && int.TryParse(parameters[1], out int insertedAmount))
			{
				foreach (DeckCard deckCard in player.GetCardsInLocation(insertedGameLocation, card))
				{
					if (TestIfStatement(parameters[2], deckCard))
					{
						insertedAmount--;
					}
				}
				if (insertedAmount > 0)
				{
					return 0f;
				}
				else
				{
					return 1f;
				}
			}
			else if (functionName == IfFunction.HasTrait)
			{
				if (card.HasTrait(parameters[0], null))
				{
					return 1f;
				}
				else
				{
					return 0f;
				}
			}
			else if (functionName == IfFunction.Have)
			{
				// Counts copies by case-insensitive exact name across stage and hand together.
				// Unlike HandContains, the count uses int.Parse, so a bad number throws and
				// reaches the catch block.
				int haveAmount = 1;
				string cardName;
				if (parameters.Count > 1)
				{
					haveAmount = int.Parse(parameters[0]);
					cardName = RemoveEscapeCharactersFromCardName(parameters[1]).ToLower();
				}
				else
				{
					cardName = RemoveEscapeCharactersFromCardName(parameters[0]).ToLower();
				}
				foreach (DeckCard deckCard in player.GetCardsInLocation(GameLocation.Stage))
				{
					if (deckCard.name.ToLower() == cardName)
					{
						haveAmount--;
					}
				}
				foreach (DeckCard deckCard in player.hand.GetContents())
				{
					if (deckCard.name.ToLower() == cardName)
					{
						haveAmount--;
					}
				}
				if (haveAmount > 0)
				{
					return 0f;
				}
				else
				{
					return 1f;
				}
			}
			else if (functionName == IfFunction.HaveWithoutOverplay)
			{
				int haveAmount = 1;
				string cardName;
				if (parameters.Count > 1)
				{
					haveAmount = int.Parse(parameters[0]);
					cardName = RemoveEscapeCharactersFromCardName(parameters[1]).ToLower();
				}
				else
				{
					cardName = RemoveEscapeCharactersFromCardName(parameters[0]).ToLower();
				}
				foreach (DeckCard deckCard in player.GetCardsInLocation(GameLocation.Stage))
				{
					if (deckCard.name.ToLower() == cardName)
					{
						haveAmount--;
					}
				}
				// Hand copies count only while the stage holds fewer than five cards. With a full
				// stage, only cards already on stage satisfy the requirement.
				if (player.GetCardsInLocation(GameLocation.Stage).Count < 5)
				{
					foreach (DeckCard deckCard in player.hand.GetContents())
					{
						if (deckCard.name.ToLower() == cardName)
						{
							haveAmount--;
						}
					}
				}
				if (haveAmount > 0)
				{
					return 0f;
				}
				else
				{
					return 1f;
				}
			}
			else if (functionName == IfFunction.NameContains)
			{
				// The search text is unescaped, lowercased and trimmed. The card name is only
				// lowercased, so a match is case-insensitive substring containment.
				string cardName = RemoveEscapeCharactersFromCardName(parameters[0]).ToLower().Trim();
				if (card.name.ToLower().Contains(cardName))
				{
					return 1f;
				}
				else
				{
					return 0f;
				}

			}
			else if (functionName == IfFunction.NameEquals)
			{
				string cardName = RemoveEscapeCharactersFromCardName(parameters[0]).ToLower().Trim();
				if (card.name.ToLower() == cardName)
				{
					return 1f;
				}
				else
				{
					return 0f;
				}
			}
			else if (functionName == IfFunction.WantStock)
			{
				// Wants stock while stock is below the player's level, e.g. level 2 with 1 stock
				// returns 1.
				if (player.stock.size < player.level)
				{
					return 1f;
				}
				else
				{
					return 0f;
				}
			}
			else if (functionName == IfFunction.AttackersContains)
			{
				int amount = 1;
				string paramString;
				if (parameters.Count == 1)
				{
					paramString = parameters[0];
				}
				else
				{
					amount = int.Parse(parameters[0]);
					paramString = parameters[1];
				}

				// Only the three planned attacker slots are checked, and empty slots are skipped.
				for (int i = 0; i < 3; i++)
				{
					if (plannedAttackers[i] != null && TestIfStatement(paramString, plannedAttackers[i]))
					{
						amount--;
						
					}
				}
				if (amount > 0)
				{
					return 0f;
				}
				else
				{
					return 1f;
				}
			}
			else if (functionName == IfFunction.LowValueInHand && int.TryParse(parameters[0], out int insertedValue))
			{
				// lookAt starts as the stage and gains each hand card after it is rated, so every
				// hand card is valued alongside the stage and the hand cards before it. The
				// evaluated card itself is not rated but is still added.
				List<DeckCard> lookAt = player.GetCardsInLocation(GameLocation.Stage);
				foreach (DeckCard deckCard in player.hand.GetContents())
				{
					if (deckCard != card && GetValueFromCard(deckCard, CardValue.Hand, lookAt) <= insertedValue)
					{
						return 1f;
					}
					lookAt.Add(deckCard);
				}
				return 0f;
			}
			else if (functionName == IfFunction.LowValuesInHand && int.TryParse(parameters[0], out int insertedValues))
			{
				int amount = 0;
				List<DeckCard> lookAt = player.GetCardsInLocation(GameLocation.Stage);
				foreach (DeckCard deckCard in player.hand.GetContents())
				{
					if (deckCard != card && GetValueFromCard(deckCard, CardValue.Hand, lookAt) <= insertedValues)
					{
						amount++;
					}
					lookAt.Add(deckCard);
				}
				return amount;
			}
			else if (functionName == IfFunction.HasAnotherAttacker)
			{
				// Looks for any other standing character in center stage, i.e. one still able to
				// attack besides card.
				foreach (DeckCard deckCard in player.GetCardsInLocation(GameLocation.CenterStage))
				{
					if (deckCard != card && deckCard.position == CardPosition.Stand)
					{
						return 1f;
					}
				}
				return 0f;
			}
			else if (functionName == IfFunction.CouldAttackWith)
			{
				string paramString = parameters[0];
				int amount = 1;
				if (parameters.Count == 2)
				{
					amount = int.Parse(parameters[0]);
					paramString = parameters[1];
				}
				// Standing stage cards that match count first; then hand cards are taken greedily
				// in hand order while stock lasts.
				foreach (DeckCard deckCard in player.GetCardsInLocation(GameLocation.Stage))
				{
					if (TestIfStatement(paramString, deckCard) && deckCard.position == CardPosition.Stand)
					{
						amount--;
					}
				}
				// Each hand card counted spends its cost from a local copy of stock. For example,
				// with 3 stock and two matching 2-cost cards, only the first counts.
				int remainingStock = player.stock.size;
				foreach (DeckCard deckCard in player.hand.GetContents())
				{
					if (TestIfStatement(paramString, deckCard) && deckCard.CanPlayFromHand() && deckCard.GetCost(null) <= remainingStock)
					{
						amount--;
						remainingStock -= deckCard.GetCost(null);
					}
				}

				if (amount > 0)
				{
					return 0f;
				}
				else
				{
					return 1f;
				}
			}
			else if (functionName == IfFunction.WouldTradeHandForCardInLocation)
			{
				// Finds the lowest Hand value among other hand cards, each rated against the stage
				// plus the hand cards rated before it. If no other card is in hand, the 1000 start
				// value stays, so a card in the location must be rated above 1000.
				int lowestHandValue = 1000;
				List<DeckCard> lookAt = player.GetCardsInLocation(GameLocation.Stage);
				foreach (DeckCard deckCard in player.hand.GetContents())
				{
					if (deckCard != card)
					{
						int handValue = GetValueFromCard(deckCard, CardValue.Hand, lookAt);
						lookAt.Add(deckCard);

						if (handValue < lowestHandValue)
						{
							lowestHandValue = handValue;
						}
					}
				}

				if (System.Enum.TryParse<GameLocation>(parameters[0], out GameLocation location))
				{
					// With no second parameter, every card in the location is considered.
					string cardRequirement = "Any";
					if (parameters.Count >= 2)
					{
						cardRequirement = parameters[1];
					}

					foreach (DeckCard deckCard in player.GetCardsInLocation(location, card))
					{
						// Returns 1 as soon as one qualifying card in the location is worth more
						// in hand than the weakest current hand card. A location that fails to
						// parse skips this and returns 0.
						if (TestIfStatement(cardRequirement, deckCard) && GetValueFromCard(deckCard, CardValue.Hand, lookAt) > lowestHandValue)
						{
							Debug.Log("Would trade card in hand.");
							return 1f;
						}
					}
				}
				Debug.Log("Would not trade card in hand.");
				return 0f;
			}
		}
		catch(System.Exception exception)
		{
			// Builds a readable form such as "HandContains(2, Any)" so the failing call can be
			// found in the log before the exception is rethrown.
			string messageStr = "Attempting to solve IfFunction " + functionName.ToString() + "(";
			for(int i = 0; i < parameters.Count; i++)
			{
				if(i != 0)
				{
					messageStr += ", ";
				}
				messageStr += parameters[i];
			}
			messageStr += ") Caused the following exception: ";
			messageStr += exception.ToString();
			Debug.LogError(messageStr);
			throw exception;
		}
		// Reached only when no branch returned: an unhandled function, or one whose parameter
		// parse guard failed.
		string errorString = "Something went wrong in SolveIfFunction for " + functionName.ToString() + "(";
		for (int i = 0; i < parameters.Count; i++)
		{
			if (i != 0)
			{
				errorString += ", ";
			}
			errorString += parameters[i];
		}
		errorString += ")";
		Debug.LogWarning(errorString);
		return 0f;
	}

	/// <summary>
	/// Only the escapes for comma and both parentheses are undone; any other backslash is kept as
	/// written.
	/// </summary>
	private static string RemoveEscapeCharactersFromCardName(string cardName)
	{
		cardName = cardName.Replace("\\,", ",");
		cardName = cardName.Replace("\\(", "(");
		cardName = cardName.Replace("\\)", ")");
		return cardName;
	}

	/// <summary>
	/// Splits at commas that are not inside parentheses and not escaped with a backslash, trimming
	/// each piece. For example, "a, (b, c), d" gives ["a", "(b, c)", "d"], and "x\,y" stays one
	/// piece with the escape kept for RemoveEscapeCharactersFromCardName. An empty string gives one
	/// empty element.
	/// </summary>
	private static List<string> SplitAtCommas(string str)
	{
		List<string> strings = new List<string>();
		int openParentheses = 0;
		int lastComma = 0;
		for (int i = 0; i < str.Length; i++)
		{
			if (str[i] == '(')
			{
				// An escaped parenthesis does not change depth, so names with "\(" do not hide
				// later commas.
				if (i == 0 || str[i-1] != '\\')
				{
					openParentheses++;
				}
			}
			if (str[i] == ')')
			{
				if (i == 0 || str[i - 1] != '\\')
				{
					openParentheses--;
				}
			}
			if (openParentheses == 0 && str[i] == ',')
			{
				if (i == 0 || str[i-1] != '\\')
				{
					strings.Add(str.Substring(lastComma, i - lastComma).Trim());
					lastComma = i + 1;
				}
			}
		}
		// The text after the last split comma, or the whole string if none was found, is always
		// added.
		strings.Add(str.Substring(lastComma).Trim());
		return strings;
	}

	/// <summary>
	/// Pairs the opponent zone with the player's facing center-stage slot: 0 is left, 1 middle, 2
	/// right. Any other number leaves attackerZone at its default. The tags collected here are read
	/// by GetZoneReversePriority.
	/// </summary>
	private DefendingCardZoneData AnalizeOpponentZoneForAttack(CardZone zone, int zoneNumber)
	{
		DefendingCardZoneData data = new DefendingCardZoneData();

		data.defenderZone = zone;
		if(zoneNumber == 0)
		{
			data.attackerZone = player.leftCenterStage;
		}
		if (zoneNumber == 1)
		{
			data.attackerZone = player.middleCenterStage;
		}
		if (zoneNumber == 2)
		{
			data.attackerZone = player.rightCenterStage;
		}
		data.character = zone.topCard;
		data.zoneNumber = zoneNumber;
		// An occupied zone is tagged with the defender's own traits. An empty zone instead lists
		// opponent characters that could move into it.
		if (data.character)
		{
			data.power = data.character.GetPower(null);
			data.level = data.character.GetLevel(null);
			if (data.character.HasTag(AICardTags.EarlyPlayBomb))
			{
				data.zoneTags.Add(new ZoneTagAndInt(ZoneTag.EarlyPlayBomb, 0));
			}
			if (data.character.HasTag(AICardTags.Level0Bomb))
			{
				data.zoneTags.Add(new ZoneTagAndInt(ZoneTag.LevelBomb, 0));
			}
			if (data.character.HasTag(AICardTags.Level1Bomb))
			{
				data.zoneTags.Add(new ZoneTagAndInt(ZoneTag.LevelBomb, 1));
			}
			if (data.character.HasTag(AICardTags.Level2Bomb))
			{
				data.zoneTags.Add(new ZoneTagAndInt(ZoneTag.LevelBomb, 2));
			}
			if (data.character.HasTag(AICardTags.Cost0Bomb))
			{
				data.zoneTags.Add(new ZoneTagAndInt(ZoneTag.Cost0Bomb, 0));
			}
			if (CharacterReturnsToHandWhenFrontalAttacked(data.character))
			{
				data.zoneTags.Add(new ZoneTagAndInt(ZoneTag.CanReturnToHandWhenAttacked, 0));
			}
			// Running to an open position is only possible while the opponent's center stage has a
			// free slot, meaning fewer than three cards.
			if (player.opponent.GetCardsInLocation(GameLocation.CenterStage).Count < 3 && CharacterCanRunToOpenPosition(data.character))
			{
				data.zoneTags.Add(new ZoneTagAndInt(ZoneTag.CanRunAway, 0));
			}
			if (CharacterDangerousOnYourReverse(data.character))
			{
				data.zoneTags.Add(new ZoneTagAndInt(ZoneTag.DangerousOnReverse, 0));
			}
			if (CharacterBenefitsOpponentWhenReversed(data.character))
			{
				data.zoneTags.Add(new ZoneTagAndInt(ZoneTag.BenefitsOpponentWhenReversed, 0));
			}
			if (CharacterHasNoUsefulEffectsOnStage(data.character))
			{
				data.zoneTags.Add(new ZoneTagAndInt(ZoneTag.OnlyHasOnPlayEffects, 0));
			}
			// One HasEncore tag is enough, so the loop stops at the first encore effect.
			foreach (CardEffect effect in data.character.GetAutoEffects(null))
			{
				if (effect.HasLabel(AutoEffectLabel.Encore))
				{
					data.zoneTags.Add(new ZoneTagAndInt(ZoneTag.HasEncore, 0));
					break;
				}
			}
			// GreatPerformance is tagged only for a character in its owner's middle center-stage
			// slot.
			if ((data.character.location == data.character.Networkowner.middleCenterStage && data.character.HasAppliedEffect(AppliedEffectType.GreatPerformance)))
			{
				data.zoneTags.Add(new ZoneTagAndInt(ZoneTag.GreatPerformance, 0));
			}

			List<DeckCard> swapCards = new List<DeckCard>();
			// If the defender can swap, every other opponent stage card is a possible partner.
			// Otherwise only cards that can swap themselves are listed. Each partner's power goes
			// into the tag's number.
			if (CharacterCanSwapWithAnother(data.character))
			{
				swapCards = player.GetCardsInLocation(GameLocation.OpponentStage);
				swapCards.Remove(data.character);
			}
			else
			{
				foreach (DeckCard deckCard in player.GetCardsInLocation(GameLocation.OpponentStage))
				{
					if (deckCard != data.character && CharacterCanSwapWithAnother(deckCard))
					{
						swapCards.Add(deckCard);//If it can swap with them it's important the swapping character knows this
					}
				}
			}

			foreach (DeckCard deckCard in swapCards)
			{
				data.zoneTags.Add(new ZoneTagAndInt(ZoneTag.CanBeSwappedWith, deckCard.GetPower(null)));
				if (deckCard.HasTag(AICardTags.Level0Bomb))
				{
					data.zoneTags.Add(new ZoneTagAndInt(ZoneTag.CanBeSwappedWithLevelBomb, 0));
				}
				if (deckCard.HasTag(AICardTags.Level1Bomb))
				{
					data.zoneTags.Add(new ZoneTagAndInt(ZoneTag.CanBeSwappedWithLevelBomb, 1));
				}
				if (deckCard.HasTag(AICardTags.Level2Bomb))
				{
					data.zoneTags.Add(new ZoneTagAndInt(ZoneTag.CanBeSwappedWithLevelBomb, 2));
				}
				if (deckCard.HasTag(AICardTags.Cost0Bomb))
				{
					data.zoneTags.Add(new ZoneTagAndInt(ZoneTag.CanBeSwappedWithCost0Bomb, 0));
				}
				if (deckCard.HasTag(AICardTags.EarlyPlayBomb))
				{
					data.zoneTags.Add(new ZoneTagAndInt(ZoneTag.CanBeSwappedWithEarlyPlayBomb, 0));
				}
			}
		}
		else
		{
			foreach (DeckCard deckCard in player.GetCardsInLocation(GameLocation.OpponentStage))
			{
				if (CharacterCanRunToOpenPosition(deckCard))
				{
					data.zoneTags.Add(new ZoneTagAndInt(ZoneTag.CanRunInto, deckCard.GetPower(null)));
					if (deckCard.HasTag(AICardTags.Level0Bomb))
					{
						data.zoneTags.Add(new ZoneTagAndInt(ZoneTag.CanRunIntoLevelBomb, 0));
					}
					if (deckCard.HasTag(AICardTags.Level1Bomb))
					{
						data.zoneTags.Add(new ZoneTagAndInt(ZoneTag.CanRunIntoLevelBomb, 1));
					}
					if (deckCard.HasTag(AICardTags.Level2Bomb))
					{
						data.zoneTags.Add(new ZoneTagAndInt(ZoneTag.CanRunIntoLevelBomb, 2));
					}
					if (deckCard.HasTag(AICardTags.Cost0Bomb))
					{
						data.zoneTags.Add(new ZoneTagAndInt(ZoneTag.CanRunIntoCost0Bomb, 0));
					}
					if (deckCard.HasTag(AICardTags.EarlyPlayBomb))
					{
						data.zoneTags.Add(new ZoneTagAndInt(ZoneTag.CanRunIntoEarlyPlayBomb, 0));
					}
				}
			}
		}
		return data;
	}

	/// <summary>
	/// Builds a score from cost, level and power, e.g. cost 2, level 1, power 6000 gives 3000 + 500
	/// + 120 = 3620. Large fixed amounts are then added or removed for reachability and zone tags.
	/// An empty zone scores 0.
	/// </summary>
	private int GetZoneReversePriority(DefendingCardZoneData data)
	{
		if (data.character == null)
		{
			return 0;
		}

		int priority = data.character.GetCost(null) * 1500;
		priority += data.character.GetIdentity().level * 500;
		priority += data.character.GetPower(null) / 50;

		// A defender above the opponent's level adds 10000.
		if (data.character.GetIdentity().level > player.opponent.level)
		{
			priority += 10000;
		}

		List<DeckCard> lookAt = new List<DeckCard>();
		// Each standing stage card rated above 500 on ReversePriority with at least the defender's
		// power adds 12000, so several such attackers stack.
		foreach (DeckCard deckCard in player.GetCardsInLocation(GameLocation.Stage))
		{
			if (deckCard.position == CardPosition.Stand)
			{
				if (GetValueFromCard(deckCard, CardValue.ReversePriority, lookAt) > 500 && GetCardPowerInZone(deckCard, player.GetZone(GameLocation.Facing, data.character)) >= data.power)
				{
					priority += 12000;
				}
			}
			lookAt.Add(deckCard);
		}
		// Playable hand characters are only considered when the score is still below 10000. Each
		// qualifying one adds 9000 and is checked against the facing attacker zone.
		if (priority < 10000)
		{
			foreach (DeckCard deckCard in player.hand.GetContents())
			{
				if (deckCard.IsCharacter() && deckCard.CanPlayFromHand() && GetValueFromCard(deckCard, CardValue.ReversePriority, lookAt) > 500 && GetCardPowerInZone(deckCard, data.attackerZone) >= data.power)
				{
					priority += 9000;
				}
				lookAt.Add(deckCard);
			}
		}

		foreach (ZoneTagAndInt ztai in data.zoneTags)
		{
			if (ztai.tag == ZoneTag.GreatPerformance)
			{
				// GreatPerformance overrides everything and returns a fixed top score at once.
				return 1000000;
			}
			if (ztai.tag == ZoneTag.CanReturnToHandWhenAttacked)
			{
				priority -= 10000;
			}
			if (ztai.tag == ZoneTag.BenefitsOpponentWhenReversed)
			{
				priority -= 3000;
			}
			if (ztai.tag == ZoneTag.CanRunAway)
			{
				priority -= 8000;
			}
			if (ztai.tag == ZoneTag.DangerousOnReverse)
			{
				priority += 11000;
			}
			if (ztai.tag == ZoneTag.HasEncore)
			{
				priority -= 1000;
			}
			if (ztai.tag == ZoneTag.OnlyHasOnPlayEffects)
			{
				priority -= 6000;
			}
			if (ztai.tag == ZoneTag.KeyCharacter)
			{
				priority += 2000;
			}
			if (ztai.tag == ZoneTag.CanLeaveWhenClimaxPlayed)
			{
				priority -= 1000;
			}
		}
		return priority;
	}

	private int GetCardPowerInZone(DeckCard card, CardZone zone)
	{
		return card.GetPower(null);
	}

	/// <summary>
	/// True when an on-attacked or on-frontal-attacked auto effect has a line starting with
	/// "Bounce", case-insensitively.
	/// </summary>
	private bool CharacterReturnsToHandWhenFrontalAttacked(DeckCard card)
	{
		List<CardEffect> effects = card.GetAutoEffects(null);
		foreach (CardEffect effect in effects)
		{
			if (effect.HasLabel(AutoEffectLabel.OnAttacked) || effect.HasLabel(AutoEffectLabel.OnFrontalAttacked))
			{
				foreach (string str in effect.lines)
				{
					string line = str.Trim();
					if (line.StartsWith("Bounce", System.StringComparison.CurrentCultureIgnoreCase))
					{

						Debug.Log(card.name + " has an effect that returns itself to the hand when attacked.");
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// True when an effect at the start of the opponent's attack phase has a line starting with
	/// "MoveToOpenPosition".
	/// </summary>
	private bool CharacterCanRunToOpenPosition(DeckCard card)
	{
		List<CardEffect> effects = card.GetAutoEffects(null);
		foreach (CardEffect effect in effects)
		{
			if (effect.HasLabel(AutoEffectLabel.StartOpponentAttackPhase))
			{
				foreach (string str in effect.lines)
				{
					string line = str.Trim();
					if (line.StartsWith("MoveToOpenPosition", System.StringComparison.CurrentCultureIgnoreCase))
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// An on-reverse-opponent effect counts unless one of its PayCost lines cannot be paid by the
	/// opponent. The first unpayable line rules out only that effect, and the remaining effects are
	/// still checked.
	/// </summary>
	private bool CharacterDangerousOnYourReverse(DeckCard card)
	{
		List<CardEffect> effects = card.GetAutoEffects(null);
		foreach (CardEffect effect in effects)
		{
			if (effect.HasLabel(AutoEffectLabel.OnReverseOpponent))
			{
				bool canActivate = true;
				foreach (string str in effect.lines)
				{
					string line = str.Trim();
					// Substring(8) drops the seven letters of "PayCost" plus one separator before
					// parsing the cost.
					if (line.StartsWith("PayCost", System.StringComparison.CurrentCultureIgnoreCase) && !player.opponent.CanPayCost(EffectCost.ParseCost(line.Substring(8), ""), card, false, CardEffectCategory.Auto, effect.text))
					{
						canActivate = false;
						break;
					}
				}
				if (canActivate)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Scans on-reversed and sent-to-waiting-room effects line by line. The first line found in
	/// beneficialLines, or starting with an entry of beneficialEffects, decides the result. Only
	/// PayCost lines above that line affect canActivate, so line order matters.
	/// </summary>
	private bool CharacterBenefitsOpponentWhenReversed(DeckCard card)
	{
		List<CardEffect> effects = card.GetAutoEffects(null);
		foreach (CardEffect effect in effects)
		{
			if (effect.HasLabel(AutoEffectLabel.OnReversed) || effect.HasLabel(AutoEffectLabel.OnSentFromStageToWaitingRoom))
			{
				bool canActivate = true;
				foreach (string str in effect.lines)
				{
					string line = str.Trim();
					if (line.StartsWith("PayCost", System.StringComparison.CurrentCultureIgnoreCase) && !player.opponent.CanPayCost(EffectCost.ParseCost(line.Substring(8), ""), card, false, CardEffectCategory.Auto, effect.text))
					{
						canActivate = false;
					}
					if (beneficialLines.Contains(line))
					{
						return canActivate;
					}
					foreach (string effectStr in beneficialEffects)
					{
						if (line.StartsWith(effectStr))
						{
							return canActivate;
						}
					}
				}
			}
		}
		return false;
	}
	/// <summary>
	/// True only when the card has no act effects, every auto effect is labelled OnPlay, Encore or
	/// starts with "OnPlaced", and no continuous effects come from its text or effects.
	/// </summary>
	private bool CharacterHasNoUsefulEffectsOnStage(DeckCard card)
	{
		List<CardEffect> effects = card.GetActEffects(null);
		if (effects.Count > 0)
		{
			return false;
		}
		effects = card.GetAutoEffects(null);
		foreach (CardEffect effect in effects)
		{
			AutoEffectLabel label = (AutoEffectLabel)effect.label;
			if (!label.ToString().StartsWith("OnPlaced") && label != AutoEffectLabel.OnPlay && label != AutoEffectLabel.Encore)
			{
				return false;
			}
		}
		if (card.ContinuousEffectsFromTextAndAutoAct(new List<CardEffect>()).Count > 0)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Looks for an "Exchange" line in a start-of-opponent-attack-phase effect, reporting whether
	/// earlier PayCost lines in that effect are payable by the opponent.
	/// </summary>
	private bool CharacterCanSwapWithAnother(DeckCard card)
	{
		List<CardEffect> effects = card.GetAutoEffects(null);
		foreach (CardEffect effect in effects)
		{
			if (effect.HasLabel(AutoEffectLabel.StartOpponentAttackPhase))
			{
				bool canActivate = true;
				foreach (string str in effect.lines)
				{
					string line = str.Trim();
					if (line.StartsWith("PayCost", System.StringComparison.CurrentCultureIgnoreCase) && !player.opponent.CanPayCost(EffectCost.ParseCost(line.Substring(8), ""), card, false, CardEffectCategory.Auto, effect.text))
					{
						canActivate = false;
					}
					if (line.StartsWith("Exchange", System.StringComparison.CurrentCultureIgnoreCase))
					{
						return canActivate;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Starts from original power, adds global continuous and self buffs from every stage card,
	/// and, for a card not yet on stage, adds its own self and on-play buffs.
	/// </summary>
	protected override int PredictPowerInSlot(DeckCard card, CardZone zone)
	{
		int prediction = card.originalPower;

		List<BuffSource> buffSources = new List<BuffSource>();
		foreach (DeckCard deckCard in player.GetCardsInLocation(GameLocation.Stage))
		{
			foreach (BuffSource buffSource in GetPossibleBuffSourcesFrom(deckCard, card, zone))
			{
				if (buffSource.timing == BuffTiming.GlobalCont || buffSource.timing == BuffTiming.Self)
				{
					buffSources.Add(buffSource);
				}
			}
		}
		if (!card.onStage)
		{
			foreach (BuffSource buffSource in GetPossibleBuffSourcesFrom(card, card, zone))
			{
				if (buffSource.timing == BuffTiming.Self || buffSource.timing == BuffTiming.SelfOnPlay)
				{
					buffSources.Add(buffSource);
				}
			}
		}
		foreach (BuffSource buffSource in buffSources)
		{
			// A per-other buff is added once for each other card on the owner's stage that meets
			// its requirement. For example, +500 with two matching cards adds 1000.
			if (buffSource.function == PowerSourcesFunction.ContSelfTimesOther)
			{
				foreach (DeckCard other in card.Networkowner.GetCardsInLocation(GameLocation.Stage))
				{
					if (other != card && TestIfStatement(buffSource.requirement, other))
					{
						prediction += buffSource.power;
					}
				}
				continue;
			}
			prediction += buffSource.power;
		}
		// Power changes already applied are added only for a card on stage.
		if (card.onStage)
		{
			foreach (AppliedEffect appliedEffect in card.GetAllAppliedEffects())
			{
				if (appliedEffect.effectType == AppliedEffectType.ChangePower)
				{
					prediction += appliedEffect.amount;
				}
			}
		}
		// During the attack phase the live power wins if it is higher, so the estimate is never
		// below the card's real power there.
		if (player.game.phase == Phase.Attack)
		{
			int pow = card.GetPower(null);

			if (pow > prediction)
			{
				return pow;
			}
		}

		return prediction;
	}

	/// <summary>
	/// Reads the power gain from CreateBuffSourcePlan through its out value.
	/// </summary>
	private int GetMaxPowerIncrease(DeckCard card, CardZone zone)
	{
		int value;
		CreateBuffSourcePlan(card, zone, 0, out value, true);
		return value;
	}
}
