/*
 * Evaluates one line of card-condition text against this card and returns whether it holds.
 * TestIfStatement strips an "If " prefix and splits on the "|||" and "&&&" connectives. It then
 * splits on "||" and "&&" unless the first word names a counting condition whose own parameters
 * hold such text. Finally it parses the first word as an IfCondition and runs the matching branch.
 * Many branches call TestIfStatement on other cards with the rest of the line, so conditions nest.
 * Counting branches clear and refill ItAntecedent, which a later "It" condition on the same card
 * reads, so the order in which joined conditions are evaluated matters.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Mirror;
using System.Linq;
using TMPro;
using System;
using System.Text.RegularExpressions;
using Random = UnityEngine.Random;

public partial class DeckCard : NetworkBehaviour
{
    /// <summary>
    /// Tests the condition text in line for this card. effectOwner is the card whose effect is
    /// asking and defaults to this; targetList and ignoredEffects default to empty lists.
    /// savedTargets is passed through unchanged, and the saved-target conditions iterate it
    /// directly, so they need it to be non-null. Malformed or unknown conditions report through
    /// ErrorMessage and end in false unless an earlier branch returns.
    /// </summary>
    public bool TestIfStatement(string line, DeckCard effectOwner = null, List<DeckCard> targetList = null, List<CardEffect> ignoredEffects = null, DeckCard[] savedTargets = null)
	{
        // Trimming first lets the prefix test, the empty check and the "Any" check work on lines
        // with stray whitespace.
        line = line.Trim();
        // Context string that is appended to most error messages so the failing line can be found.
        string additionalText = "Line: " + line;
        if (effectOwner!=null)
		{
            additionalText += "\nCard: " + line;
        }
        if (line.StartsWith("If "))
		{
            Debug.LogWarning(line);
            line = line.Substring(3);
        }
        // An empty condition counts as satisfied, so effects with no condition text pass.
        if (line == "")
		{
            return true;
		}
        if (line == "Any")
        {
            return true;
        }
        // Defaulting to empty lists lets later branches use Count, Contains and foreach without
        // null checks. It also means every recursive call in one evaluation shares the same list
        // instances.
        if (ignoredEffects == null)
		{
            ignoredEffects = new List<CardEffect>();
		}
        if (targetList == null)
        {
            targetList = new List<DeckCard>();
        }
        // Keeps whether the caller named an owner at all. CanMove uses this to tell a query from a
        // specific card apart from an unattributed one.
        DeckCard originalEffectOwner = effectOwner;
        if (effectOwner == null)
        {
            // With no owner given, the card tests itself, so owner-based lookups such as
            // Networkowner resolve through this card.
            effectOwner = this;
        }
        // Splits on runs of whitespace, so "Have  2" and "Have 2" give the same words.
        string[] lineWords = Regex.Split(line,"\\s+");
        if (lineWords.Length == 0)
        {
            return true;
        }
        // "|||" is split before "&&&", so it binds loosest: "A &&& B ||| C" becomes ("A &&& B") OR
        // "C". Only the first occurrence is split, so "A ||| B ||| C" becomes A OR ("B ||| C").
        // The triple forms are split whatever the first word is, which lets them join counting
        // conditions whose own text contains "||" or "&&".
        if (line.Contains("|||"))
        {
            int index = line.IndexOf("|||");
            string part1 = line.Substring(0, index);
            string part2 = line.Substring(index + 3);
            // C# short-circuiting means the right side is skipped when the left decides the
            // result, so ItAntecedent keeps whatever the last evaluated side left in it.
            return TestIfStatement(part1, effectOwner, targetList, ignoredEffects, savedTargets) || TestIfStatement(part2, effectOwner, targetList, ignoredEffects, savedTargets);
        }
        // Same first-occurrence split as above, for AND; it is reached only when the line has no
        // "|||".
        if (line.Contains("&&&"))
        {
            int index = line.IndexOf("&&&");
            string part1 = line.Substring(0, index);
            string part2 = line.Substring(index + 3);
            return TestIfStatement(part1, effectOwner, targetList, ignoredEffects, savedTargets) && TestIfStatement(part2, effectOwner, targetList, ignoredEffects, savedTargets);
        }
        //List of if conditions whose parameters are not split on || and &&
        List<IfCondition> notExceptions = new List<IfCondition>()
        {
            IfCondition.Have,
            IfCondition.StageContainsOrLess,
            IfCondition.LocationContains,
            IfCondition.LocationContainsOrLess,
            IfCondition.HandContains,
            IfCondition.AllYourCharacters,
            IfCondition.Brainstormed,
            IfCondition.LocationContainsWithDifferentNames
        };
        //If the line is a single if condition statement, it needs to be evaluated first so that | characters aren't mistake for "OR"s
        bool isSinglePhraseLine = true;
        // For "Have 2 HasTrait X || HasTrait Y", Have is in the list, so this flag turns false.
        // The whole remainder then reaches each stage card, whose own call splits it on "||".
        // Without this step the line would split into "Have 2 HasTrait X" OR "HasTrait Y".
        if (lineWords.Length > 1)
        {
            int notCompensation = 0;
            // A leading "not" of any case is skipped for this check, so "Not Have 2 ..." is also
            // kept whole.
            if (lineWords[0].ToLower() == "not")
            {
                notCompensation = 1;
            }
            // The enum parse ignores case, so "have" and "Have" both select the exception.
            if (Enum.TryParse(lineWords[0 + notCompensation], true, out IfCondition condition) && notExceptions.Contains(condition))
            {
                isSinglePhraseLine = false;
            }
        }
        if (isSinglePhraseLine)
		{
		    // "||" is tested before "&&", so AND binds tighter: "A && B || C" becomes ("A && B")
		    // OR "C". A single "|" is not split here; it stays inside conditions such as
		    // NameContains and HasTrait, which read it as a list of alternatives.
		    if (line.Contains("||"))
		    {
		        int index = line.IndexOf("||");
		        string part1 = line.Substring(0, index);
		        string part2 = line.Substring(index + 2);
		        return TestIfStatement(part1.Trim(), effectOwner, targetList, ignoredEffects, savedTargets) || 
		               TestIfStatement(part2.Trim(), effectOwner, targetList, ignoredEffects, savedTargets);
		    }
		    if (line.Contains("&&"))
		    {
		        int index = line.IndexOf("&&");
		        string part1 = line.Substring(0, index);
		        string part2 = line.Substring(index + 2);
		        return TestIfStatement(part1.Trim(), effectOwner, targetList, ignoredEffects, savedTargets) && 
		               TestIfStatement(part2.Trim(), effectOwner, targetList, ignoredEffects, savedTargets);
		    }
		}
        //Set up the condition remainder
        string conditionRemainder = "";
        // Rejoins every word after the condition name with single spaces, so the remainder has
        // normalised whitespace.
        for(int i = 1; i < lineWords.Length; i++)
		{
            conditionRemainder += lineWords[i] + " ";
        }
        conditionRemainder = conditionRemainder.Trim();
        // Parses the condition name ignoring case. A name that is not an IfCondition goes to the
        // error at the end.
        if (Enum.TryParse(lineWords[0], true, out IfCondition ic))
        {
            // When the remainder is empty, Regex.Split returns a single empty string, so words[0]
            // is "" and parameter parses in the branches below fail rather than index out of
            // range.
            string[] words = Regex.Split(conditionRemainder, "\\s+");
            if (ic == IfCondition.Not)
            {
                // Negates the whole remainder, so "Not Have 2 X" is true when fewer than two stage
                // cards match X.
                return !TestIfStatement(conditionRemainder, effectOwner, targetList, ignoredEffects, savedTargets);
            }
            if (ic == IfCondition.NameContains)
			{
                // A card flagged specialFaceDown matches no name here; the other name, trait and
                // color checks below make the same early return.
                if (specialFaceDown)
                {
                    return false;
                }
                // The remainder is a "|"-separated list of alternatives, and any one matching is
                // enough.
                string[] meetsConditions = Regex.Split(conditionRemainder, "\\|");

                foreach (string condition in meetsConditions)
                {
                    string condition2 = condition.ToLower().Trim();
                    foreach (string nameOrTraitString in GetAllNames(ignoredEffects))
                    {
                        // The \b boundaries make the match whole-word: "blue" matches the name
                        // "Blue Sky" but not "Bluebird".
                        string pattern = $@"\b{Regex.Escape(condition2)}\b";
                        if (Regex.Match(nameOrTraitString.Trim().ToLower(), pattern).Success)
                        {
                            return true;
                        }
                        else if (condition2.Contains("&") && nameOrTraitString.Contains(condition2))
                        {
                            return true;
                        }
                    }
                }
                return false;
			}
            if (ic == IfCondition.HasTrait)
			{
                if (specialFaceDown)
                {
                    return false;
                }
                // True when the card has any one of the "|"-separated traits; each is trimmed
                // before HasTrait is asked.
                string[] traits = Regex.Split(conditionRemainder, "\\|");
                for (int i = 0; i < traits.Length; i++)
                {
                    if (HasTrait(traits[i].Trim(), ignoredEffects))
                    {
                        return true;
                    }
                }
                return false;
			}
            if (ic == IfCondition.AllYourCharactersHaveTrait)
            {
                // Every stage card of the owner's player must have at least one of the "|"
                // alternatives.
                string[] traits = Regex.Split(conditionRemainder, "\\|");
                List<DeckCard> yourCharacters = effectOwner.Networkowner.GetCardsInLocation(GameLocation.Stage, null);
                // An empty stage gives false rather than a vacuous true.
                if (yourCharacters.Count == 0)
                {
                    return false;
                }
                foreach (DeckCard yourCharacter in yourCharacters)
                {
                    bool foundMatch = false;
                    for (int i = 0; i < traits.Length; i++)
                    {
                        if (yourCharacter.HasTrait(traits[i],ignoredEffects))
                        {
                            foundMatch = true;
                        }
                    }
                    if (!foundMatch)
                    {
                        return false;
                    }
                }
                return true;
            }
            if (ic == IfCondition.InLocation)
			{
                // The location name is parsed ignoring case, and the card list is fetched from the
                // effect owner's player with the effect owner as the reference card.
                if (Enum.TryParse(conditionRemainder,true, out GameLocation location))
				{
                    return effectOwner.Networkowner.GetCardsInLocation(location,effectOwner).Contains(this);
				}
				else
				{
                    // A bad location name reports here but does not return, so evaluation runs on
                    // to the end, which reports a second error and returns false.
                    ErrorMessage("Cannot read location type \"" + lineWords[1] + "\"\n" + additionalText);
                }
			}
            if (ic == IfCondition.Climax)
            {
                // Checks only the top card of the owner's climax zone against the "|"-separated
                // names; an empty zone is false.
                if (effectOwner.Networkowner.climax.size > 0)
                {
                    string[] climaxNames = conditionRemainder.Split('|');
                    foreach (string climaxName in climaxNames)
                    {
                        if (effectOwner.Networkowner.climax.topCard.HasName(climaxName.Trim(), ignoredEffects))
                        {
                            return true;
                        }
                    }
                    return false;
                }
                else
                {
                    return false;
                }
            }
            if (ic == IfCondition.Brainstormed)
            {
                // Each brainstormed card of the owner's player is tested with the remainder while
                // effectOwner stays the same, so card-level conditions in the remainder apply to
                // the brainstormed card. Any one match is enough.
                foreach (DeckCard card in effectOwner.Networkowner.brainstormedCards)
                {
                    if (card.TestIfStatement(conditionRemainder, effectOwner, targetList, ignoredEffects, savedTargets))
                    {
                        return true;
                    }
                }
                return false;
            }
            if (ic == IfCondition.IsClimax)
            {
                return IsClimax();
            }
            if (ic == IfCondition.IsCharacter)
            {
                return IsCharacter();
            }
            if (ic == IfCondition.IsEvent)
            {
                return IsEvent();
            }
            if (ic == IfCondition.Compare)
			{
                // Expects "Compare <first> <second> <CompareType>". Each operand is an integer
                // literal or a ComparableValue name resolved by GetComparableValue. For example,
                // "Compare 5 3 OrMore" gives 5 >= 3, which is true.
                if (words.Length >= 3)
				{
                    // int.TryParse sets the out value to 0 on failure, so an operand that is
                    // neither a number nor a ComparableValue compares as 0 after the error is
                    // reported.
                    if (!int.TryParse(words[0], out int first))
					{
                        if (Enum.TryParse(words[0], true, out ComparableValue firstComparable))
						{
                            first = GetComparableValue(firstComparable, effectOwner, targetList, ignoredEffects);
                        }
						else
						{
                            ErrorMessage("Error in if statement command (bad ComparableValue) " + words[0]+ "\n"+additionalText);
						}
                    }
                    if (!int.TryParse(words[1], out int second))
                    {
                        if (Enum.TryParse(words[1], true, out ComparableValue secondComparable))
                        {
                            second = GetComparableValue(secondComparable, effectOwner, targetList, ignoredEffects);
                        }
                        else
                        {
                            ErrorMessage("Error in if statement command (bad ComparableValue) " + words[1] + "\n" + additionalText);
                        }
                    }
                    // With a CompareType that parses but matches none of the five cases, or with a
                    // bad one, no value is returned here and evaluation falls to the end and
                    // returns false.
                    if (Enum.TryParse(words[2],true, out CompareType comp))
                    {
                        if (comp == CompareType.AreEqual)
						{
                            return first == second;
						}
                        else if (comp == CompareType.OrLess)
						{
                            return first <= second;
						}
                        else if (comp == CompareType.OrMore)
                        {
                            return first >= second;
                        }
                        else if (comp == CompareType.LessThan)
                        {
                            return first < second;
                        }
                        else if (comp == CompareType.GreaterThan)
                        {
                            return first > second;
                        }
                    }
                    else
					{
                        ErrorMessage("Error in if statement command, bad CompareType " + words[2] + "\n" + additionalText);
                    }
                }
                else
				{
                    ErrorMessage("Not enough parameters for if condition Compare \n" + additionalText);
                }
            }
            if (ic == IfCondition.Yes)
            {
                // Reads the stored yes/no answer of the effect owner's player, and No below
                // returns its negation.
                return effectOwner.Networkowner.yesNoAnswer;
            }
            if (ic == IfCondition.No)
            {
                return !effectOwner.Networkowner.yesNoAnswer;
            }
            if (ic == IfCondition.MyTurn)
			{
                // Compares player objects, so this is true when the effect owner's player is the
                // game's current turn player.
                if (effectOwner.Networkowner == effectOwner.Networkowner.game.turnPlayer)
				{
                    return true;
				}
				else
				{
                    return false;
				}
			}
            if (ic == IfCondition.OpponentsTurn)
            {
                if (effectOwner.Networkowner.opponent == effectOwner.Networkowner.game.turnPlayer)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            // Reached when "Any" is followed by more words; the exact line "Any" already returned
            // true earlier, and any extra words are ignored.
            if (ic == IfCondition.Any)
            {
                return true;
            }
            if (ic == IfCondition.Have)
			{
                // "Have 2 HasTrait X" counts the owner's stage cards for which the rest of the
                // line holds and is true when the count is at least 2.
                List<DeckCard> stage = effectOwner.Networkowner.GetCardsInLocation(GameLocation.Stage, null);
                if (int.TryParse(words[0], out int count))
				{
                    int cardCount = 0;
                    string condition2 = "";
                    for (int i = 1; i < words.Length; i++)
					{
                        condition2 = condition2 + words[i] + " ";
					}
                    // ItAntecedent is cleared and then filled with every matching card, so a later
                    // "It ..." condition tests exactly the cards this count found.
                    ItAntecedent.Clear();
                    foreach (DeckCard card in stage)
					{
                        if (card.TestIfStatement(condition2, effectOwner, targetList, ignoredEffects, savedTargets))
						{
                            cardCount++;
                            ItAntecedent.Add(card);
						}
					}
                    // The count is compared only after every stage card has been tested, so
                    // ItAntecedent holds all matches, not just the first few.
                    return cardCount >= count;
				}
				else
				{
                    ErrorMessage("First parameter of StageContains must be an integer. " + additionalText);
                    return false;
				}
			}
            //Same as Have, except it tests for the count or fewer
            if (ic == IfCondition.StageContainsOrLess)
            {
                // With "StageContainsOrLess 0 X", the result is true only when no stage card
                // matches X.
                List<DeckCard> stage = effectOwner.Networkowner.GetCardsInLocation(GameLocation.Stage, null);
                if (int.TryParse(words[0], out int count))
                {
                    int cardCount = 0;
                    string condition2 = "";
                    for (int i = 1; i < words.Length; i++)
                    {
                        condition2 = condition2 + words[i] + " ";
                    }
                    ItAntecedent.Clear();
                    foreach (DeckCard card in stage)
                    {
                        if (card.TestIfStatement(condition2, effectOwner, targetList, ignoredEffects, savedTargets))
                        {
                            cardCount++;
                            ItAntecedent.Add(card);
                        }
                    }
                    return cardCount <= count;
                }
                else
                {
                    ErrorMessage("First parameter of StageContainsOrLess must be an integer. " + additionalText);
                    return false;
                }
            }
            if (ic == IfCondition.Have_Other)
            {
                // Like Have, but the effect owner's own card is not counted. int.Parse throws on a
                // non-integer count instead of reporting an error. Have_Other is not in the
                // exception list, so "||" or "&&" in its remainder splits the whole line before
                // this branch runs.
                List<DeckCard> stage = effectOwner.Networkowner.GetCardsInLocation(GameLocation.Stage, null);
                int count = int.Parse(words[0]);
                int cardCount = 0;
                string condition2 = "";
                for (int i = 1; i < words.Length; i++)
                {
                    condition2 = condition2 + words[i] + " ";
                }
                ItAntecedent.Clear();
                foreach (DeckCard card in stage)
                {
                    if (card != effectOwner && card.TestIfStatement(condition2, effectOwner, targetList, ignoredEffects, savedTargets))
                    {
                        cardCount++;
                        ItAntecedent.Add(card);
                    }
                }
                return cardCount >= count;
            }
            if (ic == IfCondition.HandContains)
            {
                // Counts matching cards in the owner's player's hand; the words after the count
                // form the condition tested on each card.
                List<DeckCard> hand = effectOwner.Networkowner.GetCardsInLocation(GameLocation.Hand, null);
                if (int.TryParse(words[0], out int count))
                {
                    int cardCount = 0;
                    ItAntecedent.Clear();
                    foreach (DeckCard card in hand)
                    {
                        if (card.TestIfStatement(CombineRemainder(words, 1), effectOwner, targetList, ignoredEffects, savedTargets))
                        {
                            cardCount++;
                            ItAntecedent.Add(card);
                        }
                    }
                    return cardCount >= count;
                }
                else
                {
                    // A non-integer count reports the error and then falls through to the end,
                    // which returns false.
                    ErrorMessage("First parameter of HandContains must be an integer. " + additionalText);
                }
            }
            if (ic == IfCondition.AllYourCharacters)
            {
                // True only when the owner's stage is non-empty and every card there satisfies the
                // remainder.
                List<DeckCard> stage = effectOwner.Networkowner.GetCardsInLocation(GameLocation.Stage, null);
                if (stage.Count==0)
				{
                    return false;
				}
                foreach (DeckCard card in stage)
                {
                    if (!card.TestIfStatement(conditionRemainder, effectOwner, targetList, ignoredEffects, savedTargets))
                    {
                        return false;
                    }
                }
                return true;
            }
            if (ic == IfCondition.Facing)
			{
                DeckCard face = GetFacing();
                // Unity's object truthiness makes a missing or destroyed facing card false. The
                // facing card is tested as its own single target, so target-based conditions such
                // as ThisIsTargeted see it.
                return face && (face.TestIfStatement(conditionRemainder, effectOwner, new List<DeckCard>() { face}, ignoredEffects, savedTargets));
			}
            if (ic == IfCondition.AI_AttackersContains)
            {
                // Counts the owner's center stage cards that are in Standing position and match
                // the rest of the line; the count uses int.Parse, which throws on non-integers.
                List<DeckCard> stage = effectOwner.Networkowner.GetCardsInLocation(GameLocation.CenterStage, null);
                int count = int.Parse(words[0]);
                int cardCount = 0;
                ItAntecedent.Clear();
                foreach (DeckCard card in stage)
                {
                    if (card.position == CardPosition.Standing && card.TestIfStatement(CombineRemainder(words, 1), effectOwner, targetList, ignoredEffects, savedTargets))
                    {
                        cardCount++;
                        ItAntecedent.Add(card);
                    }
                }
                return cardCount >= count;
            }
            // Expects "<name> <location> <count> <condition>", for example "LocationContains Hand
            // 2 IsClimax". The cards come from the location as seen from this card, not from the
            // effect owner.
            if (ic == IfCondition.LocationContains || ic == IfCondition.LocationContainsOrLess || ic == IfCondition.LocationContainsWithDifferentNames)
			{
                if (Enum.TryParse(words[0], true, out GameLocation location))
				{
                    // The location is resolved for the effect owner's player, with this card as
                    // the reference card.
                    List<DeckCard> cardsInLocation = effectOwner.Networkowner.GetCardsInLocation(location, this);
                    int count = 1;
                    if (!int.TryParse(words[1], out count))
					{
                        ErrorMessage("Second parameter of LocationContains must be an integer. " + additionalText);
                        return false;
                    }
                    List<DeckCard> meetsConditions = new List<DeckCard>();
                    ItAntecedent.Clear();
                    string ifCondition = "";
                    // The condition words after the count are rejoined with single spaces and no
                    // trailing space.
                    for (int i = 2; i < words.Length; i++)
					{
                        ifCondition += words[i];
                        if (i != words.Length - 1)
                        {
                            ifCondition += " ";
                        }
					}
                    foreach (DeckCard card in cardsInLocation)
					{
                        if (card.TestIfStatement(ifCondition, effectOwner, targetList, ignoredEffects, savedTargets))
						{
                            meetsConditions.Add(card);
                            ItAntecedent.Add(card);
                        }
					}
                    if (ic == IfCondition.LocationContains)
					{
                        // At least count matching cards.
                        return meetsConditions.Count >= count;
					}
                    else if (ic == IfCondition.LocationContainsOrLess)
                    {
                        // At most count matching cards, so 0 means none.
                        return meetsConditions.Count <= count;
                    }
                    else if (ic == IfCondition.LocationContainsWithDifferentNames)
					{
                        // Distinct names come from the Unity object name of each matching card,
                        // not from GetAllNames. Three matches named A, A and B give 2 distinct
                        // names, so a count of 2 passes and a count of 3 fails.
                        List<string> namesList = new List<string>();
                        foreach (DeckCard card in meetsConditions)
						{
                            if (!namesList.Contains(card.name))
							{
                                namesList.Add(card.name);
							}
						}
                        return namesList.Count >= count;
					}
				}
				else
				{
                    ErrorMessage("First parameter of LocationContains must be a location. " + additionalText);
                    return false;
				}
			}
            //this exists for AI If functions that require the target parameter to be secondary
            if (ic == IfCondition.TargetsContain || ic == IfCondition.TargetsContainOrLess || ic == IfCondition.TargetsContainWithDifferentNames)
            {
                // Same counting forms as LocationContains, but over targetList, so the count is
                // the first word and the condition starts at the second.
                int count = 1;
                if (!int.TryParse(words[0], out count))
                {
                    ErrorMessage("First parameter of TargetsContain must be an integer. " + additionalText);
                    return false;
                }
                List<DeckCard> meetsConditions = new List<DeckCard>();
                ItAntecedent.Clear();
                string ifCondition = "";
                for (int i = 1; i < words.Length; i++)
                {
                    ifCondition += words[i];
                    if (i != words.Length - 1)
                    {
                        ifCondition += " ";
                    }
                }
                // Matching cards are gathered in ItAntecedent here too, so an "It" condition after
                // this branch tests the matching targets.
                foreach (DeckCard card in targetList)
                {
                    if (card.TestIfStatement(ifCondition, effectOwner, targetList, ignoredEffects, savedTargets))
                    {
                        meetsConditions.Add(card);
                        ItAntecedent.Add(card);
                    }
                }
                if (ic == IfCondition.TargetsContain)
                {
                    return meetsConditions.Count >= count;
                }
                else if (ic == IfCondition.TargetsContainOrLess)
                {
                    return meetsConditions.Count <= count;
                }
                else if (ic == IfCondition.TargetsContainWithDifferentNames)
                {
                    List<string> namesList = new List<string>();
                    foreach (DeckCard card in meetsConditions)
                    {
                        if (!namesList.Contains(card.name))
                        {
                            namesList.Add(card.name);
                        }
                    }
                    return namesList.Count >= count;
                }
            }
            if (ic == IfCondition.NameEquals)
			{
                if (specialFaceDown)
				{
                    return false;
				}
                // Unlike NameContains, each alternative must equal a whole name after trimming and
                // lowercasing. The printed identity name is checked before the names from
                // GetAllNames.
                string[] meetsConditions = Regex.Split(conditionRemainder, "\\|");
                 
                foreach (string condition in meetsConditions)
				{
                    //Replace allows things like "First_Last" to be accepted as "First Last"
                    string condition2 = Regex.Replace(condition.ToLower().Trim(), "_", " ");
                    if (identity.name.ToLower().Trim() == condition2)
					{
                        return true;
					}
					foreach (string nameString in GetAllNames(ignoredEffects))
					{
                        if (nameString.ToLower().Trim() == condition2)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            if (ic == IfCondition.It)
			{
                // True when any card left in ItAntecedent by an earlier counting condition on this
                // card satisfies the remainder. If none has run, or it found nothing, the list is
                // empty and the result is false.
                foreach (DeckCard card in ItAntecedent)
                {
                    if (card.TestIfStatement(conditionRemainder, effectOwner, targetList, ignoredEffects, savedTargets))
                    {
                        return true;
                    }
                }
                return false;
			}
            if (ic == IfCondition.ColorIs)
			{
                if (specialFaceDown)
                {
                    return false;
                }
                // Colors are checked in three places in turn: GainColor entries in appliedEffects,
                // GainColor entries among the extra ChangesColor effects, and the base color from
                // GetColor. A match in any of them returns true.
                if (Enum.TryParse(words[0],true, out CardColor color))
				{
                    foreach (AppliedEffect appliedEffect in appliedEffects)
                    {
                        if (appliedEffect.effectType == AppliedEffectType.GainColor)
                        {
                            CardColor extraColor = CardColor.Undefined;
                            Enum.TryParse(appliedEffect.stringParam, true, out extraColor);
                            if (extraColor == color)
                            {
                                return true;
                            }

                        }
                    }

                    //This is the new color gain system, using AppliedEffects
                    List<AppliedEffect> extraAppliedEffects = GetExtraAppliedEffects(ignoredEffects, GetAppliedType.ChangesColor);
                    foreach (AppliedEffect appliedEffect in extraAppliedEffects)
                    {
                        if (appliedEffect.effectType == AppliedEffectType.GainColor)
                        {
                            CardColor extraColor = CardColor.Undefined;
                            Enum.TryParse(appliedEffect.stringParam, true, out extraColor);
                            if (extraColor==color)
                            {
                                return true;
                            }

                        }
                    }
                    return (GetColor(ignoredEffects) == color);
				}
				else
				{
                    ErrorMessage(words[0] + " is not a color. " + additionalText);
                    return false;
				}
			}
            if (ic == IfCondition.CardPosition)
			{
                // Off stage, a card has no meaningful position, so the result is false without
                // parsing the parameter.
                if (onStage)
				{
                    if (Enum.TryParse(words[0], true, out CardPosition pos))
					{
                        return position == pos;
					}
					else
					{
                        ErrorMessage(words[0] + " is not a card position. " + additionalText);
                    }
				}
                return false;
			}
            if (ic == IfCondition.Other)
            {
                // Compares references, so a card testing itself as its own effect owner is not
                // Other.
                return this != effectOwner;
            }
            if (ic == IfCondition.OnStage)
			{
                return onStage;
			}
            if (ic == IfCondition.InBattle)
			{
                // Uses this card's player, not the effect owner's player, to find the cards in
                // battle.
                return Networkowner.GetCardsInLocation(GameLocation.AnyInBattle, null).Contains(this);
            }
            if (ic == IfCondition.HasTarget)
			{
                // After defaulting, an empty list means no targets, so a call made without targets
                // gives false.
                return targetList.Count > 0;
			}
            if (ic==IfCondition.CanBeChosen)
            {
                return !HasAppliedEffect(AppliedEffectType.CannotBeChosen, ignoredEffects);
            }
            if (ic == IfCondition.HasTrigger)
			{
                if (Enum.TryParse(words[0],true, out TriggerIcon icon))
                {
                    // The requested icon also matches related icons: Soul is met by DoubleSoul,
                    // Gate, Shot, Standby or Wind. Wind, Shot, Gate and Standby are each met by
                    // their Lone variants. For example, a card with LoneShot passes "HasTrigger
                    // Shot" but not "HasTrigger Soul".
                    List<TriggerIcon> triggerIcons = GetTriggerIcons(ignoredEffects);
                    if (triggerIcons.Contains(icon))
					{
                        return true;
					}
                    else if (icon == TriggerIcon.Soul)
					{
                        if (triggerIcons.Contains(TriggerIcon.DoubleSoul))
						{
                            return true;
						}
                        else if (triggerIcons.Contains(TriggerIcon.Gate))
                        {
                            return true;
                        }
                        else if (triggerIcons.Contains(TriggerIcon.Shot))
                        {
                            return true;
                        }
                        else if (triggerIcons.Contains(TriggerIcon.Standby))
                        {
                            return true;
                        }
                        else if (triggerIcons.Contains(TriggerIcon.Wind))
                        {
                            return true;
                        }
                    }
                    if (icon == TriggerIcon.Wind && triggerIcons.Contains(TriggerIcon.LoneWind))
					{
                        return true;
					}
                    else if (icon == TriggerIcon.Shot && triggerIcons.Contains(TriggerIcon.LoneShot))
                    {
                        return true;
                    }
                    else if (icon == TriggerIcon.Gate && triggerIcons.Contains(TriggerIcon.LoneGate))
                    {
                        return true;
                    }
                    else if (icon == TriggerIcon.Standby && triggerIcons.Contains(TriggerIcon.LoneStandby))
                    {
                        return true;
                    }
                }
				else
				{
                    ErrorMessage("First parameter of HasTrigger must be a trigger icon name. (None, Soul, DoubleSoul, Book, Wind, Bag, Door, Gate, Shot, Bar, Standby, or Choice)" + additionalText);
                }
                return false;
			}
            if (ic == IfCondition.HasNoTraits)
            {
                // Reads the printed traits from identity rather than GetTraits, so traits gained
                // through effects do not count. Only a character whose first printed trait entry
                // is empty passes.
                if (IsCharacter() && identity.traits[0] == "")
                {
                    return true;
                }
                return false;
            }
            if (ic == IfCondition.CanMove)
			{
                // A card that is not on stage is treated as movable.
                if (!onStage)
				{
                    return true;
				}
                if (IsCharacter() && !HasAppliedEffect(AppliedEffectType.CannotMove, ignoredEffects))
                {
                    // Each CannotMoveExceptBy effect holds, in stringParam, a condition that the
                    // card trying to move this one must meet. It is tested on originalEffectOwner,
                    // so when no owner was passed in, any such effect blocks movement.
                    List<AppliedEffect> cannotMoveExceptBy = GetExtraAppliedEffects(ignoredEffects, GetAppliedType.AllEffects);
                    foreach (AppliedEffect appliedEffect in cannotMoveExceptBy)
                    {
                        if (appliedEffect.effectType == AppliedEffectType.CannotMoveExceptBy)
                        {
                            if (originalEffectOwner!=null)
							{
                                Debug.Log(effectOwner.name+" asking if " + name + " can be moved by it.");
                            }
                            // The null target list is replaced by an empty list inside that call.
                            if (originalEffectOwner==null || !originalEffectOwner.TestIfStatement(appliedEffect.stringParam, originalEffectOwner, null, ignoredEffects, savedTargets))
                            {
                                return false;
                            }
                        }
                    }
                    return true;
                }
                return false;
            }
            if (ic == IfCondition.AllOpponentsReversed)
			{
                // Uses this card's player to find the opposing center stage. With no opposing
                // cards there, allReversed stays true.
                List<DeckCard> opponentCards = Networkowner.GetCardsInLocation(GameLocation.OpponentCenterStage, null);
                bool allReversed = true;
                foreach (DeckCard card in opponentCards)
				{
                    if (card.position != CardPosition.Reverse)
					{
                        allReversed = false;
					}
				}
                return allReversed;
			}
            if (ic == IfCondition.PlayedThisTurn)
			{
                return playedThisTurn;
			}
            if (ic == IfCondition.Answer)
			{
                
                // Compares the stored multiple-choice answer of the effect owner's player with the
                // integer given. A non-integer reports an error and falls through to false.
                if (int.TryParse(words[0], out int answer))
				{
                    return effectOwner.Networkowner.multipleChoiceAnswer == answer;
				}
				else
				{
                    ErrorMessage("First parameter of Answer must be an integer." + additionalText);
                }
			}
            if (ic == IfCondition.OpponentAnswer)
            {

                if (int.TryParse(words[0], out int answer))
                {
                    return effectOwner.Networkowner.opponent.multipleChoiceAnswer == answer;
                }
                else
                {
                    ErrorMessage("First parameter of OpponentAnswer must be an integer." + additionalText);
                }
            }
            if (ic == IfCondition.With)
			{
                if (specialFaceDown)
                {
                    return false;
                }
                foreach (CardEffect cardEffect in ListAllEffects(ignoredEffects))
				{
                    //also check to see if it includes the card name so that you don't have to have a dictionary for card text combos
                    string cardEffectText = cardEffect.text;
                    int quote = cardEffectText.IndexOf('"'); //quote identifies quoted text
                    if (quote >= 0)
					{
                        cardEffectText = cardEffectText.Substring(0, quote); //Quoted combo text of other cards is not matched on the trigger check
                    }
                    // The remainder is lowercased and trimmed, and any one of this card's effects
                    // whose text before the first quote contains it is enough.
                    if(cardEffectText.ToLower().Contains(conditionRemainder.ToLower().Trim()))
					{
                        return true;
					}
				}
                return false;
            }
            if (ic == IfCondition.EarlyPlay)
			{
                // True when the card's level, after effects, is above its player's current level.
                return GetLevel(ignoredEffects) > Networkowner.level;
			}
            if (ic == IfCondition.ThisIsTargeted)
            {
                return targetList.Contains(this);
            }
            if (ic == IfCondition.FaceDown)
            {
                // Plain face-down state; this is separate from the specialFaceDown flag used by
                // the name checks.
                return !faceUp;
            }
            if (ic == IfCondition.DirectAttacking)
            {
                return Networkowner.directAttacking;
            }
            if (ic == IfCondition.SameNameAsCardInWaitingRoom)
            {
                if (specialFaceDown)
                {
                    return false;
                }
                List<DeckCard> waitingRoom = Networkowner.waitingRoom.GetContents();
                foreach (DeckCard card in waitingRoom)
                {
                    // The card itself is skipped, so a card already in the waiting room does not
                    // match its own name.
                    if (card != this && SameNameAs(card,ignoredEffects))
                    {
                        return true;
                    }
                }
                return false;
            }
            if (ic == IfCondition.Phase)
            {
                if (Enum.TryParse(words[0],true, out Phase phase))
                {
                    // The Encore phase also counts as Attack: during Encore, both "Phase Attack"
                    // and "Phase Encore" are true.
                    return (Networkowner.game.phase == phase || (Networkowner.game.phase == Phase.Encore && phase==Phase.Attack));
                }
                else
                {
                    ErrorMessage(words[0] + " is not a game phase. (Stand,Draw,Clock,Main,Climax,Attack,Encore,End) "+additionalText);
                }
            }
            //This is the range that corresponds with the AIs - used to call the AI Version of the script
            if (ic >= IfCondition.AI_CONDITIONS_START && ic <= IfCondition.AI_CONDITIONS_END)
            {
                if (effectOwner.Networkowner.ai)
				{
                    string condition2 = "";
                    // Unlike most branches, the AI receives all parameter words, rejoined with a
                    // trailing space, and this card as the subject.
                    for (int i=0; i<words.Length; i++)
					{
                        condition2 += words[i] + " ";
					}
                    return effectOwner.Networkowner.ai.AI_TestConditional(ic, condition2, this);
                }
                else
                {
                    // Without an AI attached to the player, the error is reported and evaluation
                    // runs on to the end and returns false.
                    ErrorMessage("Trying to test an AI if condition, but the player is not an AI");
                }
            }
            if (ic == IfCondition.IsAI)
            {
                return effectOwner.Networkowner.isAI;
            }
            if (ic == IfCondition.HasSpecificMarker)
            {
                if (onStage)
                {
                    // In this card's zone, every card other than the top card is a marker. The
                    // name compared is the Unity object name, matched ignoring case.
                    foreach (DeckCard markeredCard in location.GetContents())
                    {
                        if (markeredCard != location.topCard && markeredCard.name.ToLower() == conditionRemainder.Trim().ToLower())
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            if (ic == IfCondition.HasMarker)
            {
                // A stage zone holding more than one card has at least one marker under its top
                // card.
                return onStage && location.size > 1;
            }
            if (ic == IfCondition.HasMarkerWhere)
            {
                if (onStage)
                {
                    foreach (DeckCard markeredCard in location.GetContents())
					{
                        // Tests each marker, not the top card, with the remainder, and any one
                        // match is enough.
                        if (markeredCard != location.topCard && markeredCard.TestIfStatement(conditionRemainder.Trim(), effectOwner, targetList, ignoredEffects, savedTargets))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            if (ic == IfCondition.SameNameAsThis)
            {
                if (specialFaceDown)
                {
                    return false;
                }
                // Here "This" is the effect owner, so the test asks whether this card shares a
                // name with the card whose effect is asking.
                return SameNameAs(effectOwner, ignoredEffects);
            }
            if (ic == IfCondition.SameNameAsTarget)
            {
                if (specialFaceDown)
                {
                    return false;
                }
                foreach (DeckCard target in targetList)
                {
                    if (SameNameAs(target, ignoredEffects))
                    {
                        return true;
                    }
                }
                return false;
            }
            if (ic == IfCondition.SameNameAsSavedTarget)
            {
                if (specialFaceDown)
                {
                    return false;
                }
                foreach (DeckCard target in savedTargets)
                {
                    if (SameNameAs(target, ignoredEffects))
                    {
                        return true;
                    }
                }
                return false;
            }
            if (ic == IfCondition.MyCard)
            {
                // Compares player objects, so this is true when this card and the effect owner
                // belong to the same player.
                return Networkowner == effectOwner.Networkowner;
            }
            if (ic == IfCondition.InSavedTargets)
            {
                // Compares references, so only this exact card instance counts as saved.
                foreach (DeckCard target in savedTargets)
                {
                    if (target == this)
                    {
                        return true;
                    }
                }
                return false;
            }
            if (ic == IfCondition.HasTempLabel)
            {
                return GetTempLabels().Contains(words[0]);
            }
            if (ic==IfCondition.FacingIsEmptyOrReversed)
			{
                // A missing facing zone gives false, while an existing zone that is empty or has a
                // reversed top card gives true.
                CardZone faceZone = Networkowner.GetZone(GameLocation.Facing, this); ;
                if (faceZone!=null)
				{
                    if (faceZone.topCard == null)
                    {
                        return true;
                    }
                    else if (faceZone.topCard.position == CardPosition.Reverse)
                    {
                        return true;
                    }
                }
                return false;
			}
            if (ic==IfCondition.WithDifferentNames)
			{
                //This command is pointless - TargetsContains, TargetsContainOrLess and LocationContains already have this built in as an appended if statement.
                return true;
			}
            if (ic == IfCondition.NameNotInSavedTargets)
            {
                if (specialFaceDown)
                {
                    return false;
                }
                foreach (DeckCard target in savedTargets)
                {
                    // Saved targets that are themselves specially face down are skipped, so their
                    // names do not block this card.
                    if (SameNameAs(target,ignoredEffects) && !target.specialFaceDown)
                    {
                        return false;
                    }
                }
                return true;
            }
            if (ic == IfCondition.RememberedByThisCard)
            {
                // A null rememberedTargets list on the effect owner gives false.
                return effectOwner.rememberedTargets != null && effectOwner.rememberedTargets.Contains(this);
            }
            if (ic == IfCondition.SameTraitAsSavedTarget)
            {
                if (specialFaceDown)
                {
                    return false;
                }
                // True when this card shares at least one trait with any single saved target.
                foreach (DeckCard savedTarget in savedTargets)
                {
                    List<string> savedTargetsTraits = savedTarget.GetTraits(ignoredEffects);
                    foreach (string savedTargetTrait in savedTargetsTraits)
                    {
                        if (HasTrait(savedTargetTrait, ignoredEffects))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            if (ic == IfCondition.SameTwoTraitsAsSavedTarget)
            {
                if (specialFaceDown)
                {
                    return false;
                }
                foreach (DeckCard savedTarget in savedTargets)
                {

                    List<string> savedTargetsTraits = savedTarget.GetTraits(ignoredEffects);
                    // The count restarts for each saved target, so both traits must be shared with
                    // the same one. If saved target A has X and Y, B has Z, and this card has X
                    // and Z, each count reaches 1 and the result is false.
                    int commonTraits = 0;
                    foreach (string savedTargetTrait in savedTargetsTraits)
                    {
                        if (HasTrait(savedTargetTrait, ignoredEffects))
                        {
                            commonTraits++;
                        }
                        if (commonTraits >= 2)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            if (ic == IfCondition.SameColorAsSavedTarget)
            {
                if (specialFaceDown)
                {
                    return false;
                }
                foreach (DeckCard savedTarget in savedTargets)
                {
                    // Compares only the colors from GetColor, so GainColor effects that ColorIs
                    // would also accept are not considered here.
                    if (GetColor(ignoredEffects) == savedTarget.GetColor(ignoredEffects))
                    {
                        return true;
                    }
                }
                return false;
            }
            if (ic==IfCondition.CardNamePlayedThisTurn)
			{
                string[] cardsToFind = Regex.Split(conditionRemainder, "\\|");
                for (int i = 0; i < cardsToFind.Length; i++)
                {
                    // Each "|"-separated name is trimmed and compared exactly against the names
                    // recorded as played this turn by this card's player.
                    if (Networkowner.cardNamesPlayedThisTurn.Contains(cardsToFind[i].Trim()))
                    {
                        return true;
                    }
                }
                return false;
			}
            if (ic == IfCondition.HaveColor)
            {
                return Enum.TryParse(words[0], true, out CardColor color) && Networkowner.HasColor(color);
            }
            if (ic == IfCondition.HasSpecialEffect)
			{
                if (Enum.TryParse(words[0],true, out AppliedEffectType type))
				{
                    // An effect type name that does not parse falls through to the end and gives
                    // false.
                    return HasAppliedEffect(type, ignoredEffects);
				}
			}
            if (ic == IfCondition.BondTargetOfSavedTarget)
			{
                // Collects bond names from the OnPlayedNormally effects of every saved target. A
                // line "Bond X" becomes "X": Substring(4) drops the word and Trim drops the space.
                List<string> bondedNames = new List<string>();
                foreach (DeckCard savedTarget in savedTargets)
                {
                    foreach (CardEffect cardEffect in savedTarget.writtenEffects)
                    {
                        if (cardEffect.HasLabel(AutoEffectLabel.OnPlayedNormally))
                        {
                            foreach (string line2 in cardEffect.lines)
                            {
                                // Lowercasing before StartsWith makes the "bond " test
                                // case-insensitive.
                                if (line2.ToLower().StartsWith("bond "))
                                {
                                    bondedNames.Add(line2.Substring(4).Trim());
                                }
                            }
                        }
                    }
                }
                foreach (string bondedName in bondedNames)
                {
                    // True when this card has any collected bond name.
                    if (HasName(bondedName, ignoredEffects))
                    {
                        return true;
                    }
                }
                return false;
			}
            if (ic == IfCondition.LastDamageCanceled)
			{
                return Networkowner.lastDamageCanceled;
			}
            if (ic == IfCondition.FirstTurnOfGame)
			{
                return Networkowner.game.firstTurn;
			}
            if (ic == IfCondition.LocationContainsSeparateCardsThatMeetConditions || ic == IfCondition.TargetsContainsSeparateCardsThatMeetConditions)
			{
                // Each comma-separated condition needs its own card. For example, "IsClimax,
                // IsCharacter" over a hand holding one climax and two characters puts the climax
                // in the first group and both characters in the second, so the result is true.
                List<DeckCard> cardList;
                string testConditions;
                if (ic== IfCondition.LocationContainsSeparateCardsThatMeetConditions)
				{
                    if (Enum.TryParse(words[0],true, out GameLocation locationType))
					{
                        // The location is resolved for this card's player, with this card as the
                        // reference card.
                        cardList = Networkowner.GetCardsInLocation(locationType, this);
                    }
					else
					{
                        ErrorMessage("First parameter of LocationContainsSeparateCardsThatMeetConditions must be a location");
                        cardList = new List<DeckCard>();
                    }
                    testConditions = CombineRemainder(words, 1); //Have to start at word 1, because 0 is the location
                }
                else
				{
                    // A copy is used because matched cards are removed from cardList below, and
                    // targetList must stay unchanged for the caller and for later conditions.
                    cardList = new List<DeckCard>(targetList.ToArray());
                    testConditions = CombineRemainder(words, 0); 
                }
                
                //Split by commas, but not by commas that are preceded by backslashes.
                string[] splitConditions = Regex.Split(testConditions, @"(?<!\\),");

                //Remove the backslashes (only works after you have left commas with backslashes in)
                string[] fullConditions = new string[splitConditions.Length];
                for (int i = 0; i < splitConditions.Length; i++)
				{
                    // A backslash-escaped comma stays inside its condition, so "NameContains A\,
                    // B" is tested as "NameContains A, B".
                    fullConditions[i] = splitConditions[i].Replace("\\,", ",");
                }
                List<DeckCard>[] separateConditionCards = new List<DeckCard>[fullConditions.Length];
                // Assignment is greedy and in order: each condition takes every remaining card
                // that matches it, so an earlier condition can take cards that a later one would
                // also have accepted.
                for (int i = 0; i < fullConditions.Length; i++)
                {
                    separateConditionCards[i] = new List<DeckCard>();
                    // Iterating a snapshot lets matched cards be removed from cardList inside the
                    // loop without breaking the enumeration.
                    foreach (DeckCard card in cardList.ToArray())
                    {
                        if (card.TestIfStatement(fullConditions[i], effectOwner, targetList, ignoredEffects, savedTargets))
                        {
                            cardList.Remove(card);
                            separateConditionCards[i].Add(card);
                        }
                    }
                }
                for (int i = 0; i < separateConditionCards.Length; i++)
                {
                    // When a condition was left with no cards, the recursive check decides whether
                    // a different assignment could still satisfy it. If it cannot, the whole test
                    // fails.
                    if (separateConditionCards[i].Count == 0)
                    {
                        if (!ContainsSeparateCardsThatMeetConditions_RecursiveCheck(separateConditionCards, splitConditions, i, effectOwner, targetList, ignoredEffects, savedTargets))
                        {
                            return false;
                        }
                    }
                }
                // Logs how many cards each condition took, such as "1 2 " for the example above.
                string debugMessage = "";
                for (int i = 0; i < fullConditions.Length; i++)
                {
                    debugMessage += separateConditionCards[i].Count + " ";
                }
                Debug.Log(debugMessage);
                return true;
            }
            if (ic >= IfCondition.AI_VERSION_3_CONDITION_START && ic <= IfCondition.AI_VERSION_3_CONDITION_END)
            {
                // The second AI range is handled by AIVersion3 with the raw word array and this
                // card, and it does not need the player to have an AI attached.
                return AIVersion3.TestAIIfCondition(ic, words, this);
            }
            // Reached when the name parsed but no branch returned. This includes branches above
            // that reported a parameter error without returning.
            ErrorMessage("Error in if statement line " + line + ". Command has not been programmed yet.");
        }
		else
		{
            // The first word is not an IfCondition name; the message names the effect owner's card
            // and its id.
            ErrorMessage("Error in if statement command " + line + " of card " + effectOwner.identity.name + " (" + effectOwner.identity.id + ") \n" + lineWords[0] + " is not an IfCondition");
        }
        return false;
	}
}
