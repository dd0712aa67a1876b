/*
 * Makes the card-game AI's choices: which cards to discard at the start and later, which to clock,
 * search, level and rest, and how to answer effect prompts. It reads per-card and per-topic
 * sections of an AI file and falls back on fixed rules when a section is absent. DivideLine splits
 * each section line into command, parameters and condition, and SplitAtCommasNotInsideParenthesis
 * breaks the parameters apart. CheckForCardLabel and GetValueFromCardLabel resolve labels, with
 * TestValue and TestCondition evaluating their expressions. Most choosers rank candidates through
 * chained LINQ orderings and take the first. Several read and then clear shared planning fields,
 * so a plan set before a choice is used up by that choice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public partial class AIVersion6 : AI
{
    /// <summary>
    /// Does the given card have the given label. If so, it sets the
    /// paramString as what comes after and returns true.
    /// </summary>
    private bool CheckForCardLabel(DeckCard card, CardLabel label, int effectNumber, out string paramString)
    {
        // Start from an empty result so callers get "" rather than a stale value when no line
        // matches.
        paramString = "";
        bool foundOne = false;

        // Per-card sections are titled with the card name in square brackets, the same key
        // ShouldUseAutoEffect uses; GetFileSection compares titles without regard to case.
        string sectionName = "[" + card.name + "]";
        // When the card has no section at all, labels added through applied effects are not
        // examined either, because the whole scan sits inside this null check.
        AIFileSection classSection = GetFileSection(sectionName);
        if (classSection != null)
        {
            // Cards can have labels added to them:
            List<string> listToCheck = new List<string>(classSection.lines);

            // Each AILabel applied effect adds its stringParam as one more line, in the same
            // "Command(params) condition" form as a file line, so labels granted at runtime are
            // matched exactly like written ones.
            foreach (AppliedEffect effect in card.appliedEffects)
            {
                if (effect.effectType == AppliedEffectType.AILabel)
                {
                    listToCheck.Add(effect.stringParam);
                }
            }

            // The loop does not stop at the first hit, so when several lines match the label and
            // effect number, the last one decides paramString.
            for (int i = 0; i < listToCheck.Count; i++)
            {
                string command, param, condition;

                // A line whose condition is empty always applies; otherwise TestCondition is
                // evaluated against this card before the label is even parsed.
                DivideLine(listToCheck[i], out command, out param, out condition);
                if (condition == "" || TestCondition(condition, card))
                {
                    CardLabel cardLabel;
                    // Label names are matched without regard to case; a command that is not a
                    // CardLabel is silently skipped here, unlike in ShouldUseAutoEffect, which
                    // reports it.
                    if (Enum.TryParse<CardLabel>(command, true, out cardLabel))
                    {
                        if (cardLabel == label)
                        {
                            // Get effect number
                            string[] parts = SplitAtCommasNotInsideParenthesis(param);
                            // SplitAtCommasNotInsideParenthesis always returns at least one
                            // element (an empty string for empty input), so this length test never
                            // fails; a missing or non-numeric first part is rejected by TryParse
                            // instead.
                            if (parts.Length > 0)
                            {
                                int cardEffectNumber = 0;
                                if (int.TryParse(parts[0], out cardEffectNumber))
                                {
                                    if (cardEffectNumber == effectNumber)
                                    {
                                        // The whole parameter string is returned, leading effect
                                        // number included, so callers must split it again to reach
                                        // the remaining values.
                                        paramString = param;
                                        foundOne = true;
                                    }
                                }
                            }
                        } // Found the label!
                    }
                }
            }
        }

        // True only if some applicable line carried this label with a first parameter equal to
        // effectNumber.
        return foundOne;
    } // End of CheckForCardLabel()

    /// <summary>
    /// Returns the number from the parameter for a card label.
    /// Returns 0 if the label was not found.
    /// </summary>
    private int GetValueFromCardLabel(DeckCard card, CardLabel label)
    {
        // With a label such as CostValue(expr), the parameter text is evaluated by TestValue in
        // the context of this card and truncated to int.
        string paramString;
        if (CheckForCardLabel(card, label, out paramString))
        {
            // The cast truncates toward zero, so an expression evaluating to 2.9 yields 2.
            return (int)TestValue(paramString, card);
        }
        // A missing label scores 0, which places unlabelled cards in the middle of any descending
        // ordering on this value, below positive and above negative scores.
        return 0;
    }

    /// <summary>
    /// Returns the number from the parameter for a card label.
    /// Returns 0 if the label was not found.
    /// </summary>
    private int GetValueFromCardLabel(string cardName, CardLabel label)
    {
        // Same lookup by name alone, used when no DeckCard instance is at hand, such as the climax
        // names gathered in ShouldUseAutoEffect.
        string paramString;
        if (CheckForCardLabel(cardName, label, out paramString))
        {
            // No card is passed to TestValue, so the expression is evaluated without a card
            // context.
            return (int)TestValue(paramString, null);
        }
        return 0;
    }

    /// <summary>
    /// Returns the number from the parameter for a card label.
    /// Useful for card labels with Affect() numbers as well.
    /// (And/or for yes/no choices in the middle of abilities)
    /// </summary>
    private int GetValueFromCardLabel(DeckCard card, CardLabel label, int effectNumber)
    {
        // Expects a parameter of the form "effectNumber,valueExpression"; only when the first part
        // equals effectNumber is the second part evaluated.
        string paramString;
        if (CheckForCardLabel(card, label, out paramString))
        {
            string[] split = SplitAtCommasNotInsideParenthesis(paramString);
            // int.Parse is used here rather than TryParse, so the first parameter must be a plain
            // integer.
            if (int.Parse(split[0]) == effectNumber)
            {
                // For example CanLevelIgnoreColor(2,1) asked for effect number 2 returns 1; asked
                // for 3 it returns 0.
                return (int)TestValue(split[1], card);
            }
        }
        // Also returns 0 when the label exists but belongs to a different effect number.
        return 0;
    }

    /// <summary>
    /// Returns the number from the parameter for a card label.
    /// Useful for card labels with Affect() numbers as well.
    /// (And/or for yes/no choices in the middle of abilities)
    /// </summary>
    private int GetValueFromCardLabel(string cardName, CardLabel label, int effectNumber)
    {
        // Name-based twin of the overload above; the second part is evaluated with a null card.
        string paramString;
        if (CheckForCardLabel(cardName, label, out paramString))
        {
            string[] split = SplitAtCommasNotInsideParenthesis(paramString);
            if (int.Parse(split[0]) == effectNumber)
            {
                return (int)TestValue(split[1], null);
            }
        }
        return 0;
    }

    // This is a useful function after reading a FileSection to split the lines
    // into their three components: the command, its parameters, and the condition
    private void DivideLine(string line, out string command, out string parameters, out string condition)
    {
        // All three outputs start empty, so a line with no parentheses and no space yields just a
        // command.
        command = "";
        parameters = "";
        condition = "";

        // The first space outside brackets separates the condition, so spaces inside the
        // parameters, such as "Foo(a b) cond", do not split the line early.
        int spaceIndex = IndexOfOutsideParenthesis(line, " ");
        // A space at index 0 is treated as "no condition"; the whole line is then taken as command
        // and parameters.
        if (spaceIndex > 0)
        {
            // Everything after that first outer space, further spaces included, becomes the
            // condition.
            condition = line.Substring(spaceIndex + 1);
        }
        else
        {
            // With no condition, the end of the string acts as the separator, so the same slicing
            // below works for both cases.
            spaceIndex = line.Length;
        }
        string command_and_parameters = line.Substring(0, spaceIndex);

        // Only the first '(' counts; for "AutoIf(1) cond", spaceIndex is 9 and parenthIndex is 6.
        int parenthIndex = command_and_parameters.IndexOf('(');
        if (parenthIndex > 0)
        {
            // Continuing the example, the command is "AutoIf" and the parameters run from index 7
            // to index 7, giving "1". The closing parenthesis just before the separator is dropped
            // by the -2.
            command = line.Substring(0, parenthIndex);
            parameters = SubstringFromAToB(line, parenthIndex + 1, spaceIndex - 2);
        }
        else
        {
            // A bare command such as "KeepAll" has no parameters; a '(' at index 0 also lands
            // here, leaving the whole text as the command.
            command = command_and_parameters;
        }
    }

    /// <summary>
    /// Returns the first occurrence of lookingFor at or after startIndex where the brackets before
    /// it are balanced, or -1 when there is none.
    /// </summary>
    private int IndexOfOutsideParenthesis(string line, string lookingFor, int startIndex = 0)
    {
        // Stops the recursion once the search start passes the end of the string.
        if (startIndex >= line.Length)
            return -1;

        int foundIndex = line.IndexOf(lookingFor, startIndex);
        if (foundIndex >= 0)
        {
            // Round and square brackets are counted together, so any opening bracket can balance
            // any closing one.
            int leftCount = 0;
            int rightCount = 0;
            // Brackets are counted from the start of the string, not from startIndex, so an
            // earlier unclosed bracket keeps later matches inside it.
            for (int i = 0; i < foundIndex; i++)
            {
                if (line[i] == '(' || line[i] == '[')
                    leftCount++;
                if (line[i] == ')' || line[i] == ']')
                    rightCount++;
            }
            // Balanced counts mean the match lies outside every bracket pair; for "A(b c) d" the
            // space inside is skipped and index 6 is returned.
            if (leftCount == rightCount)
            {
                return foundIndex;
            }
            else
            { // continue looking
                // Otherwise it searches again one character past the rejected match, recursing
                // once per rejected occurrence.
                return IndexOfOutsideParenthesis(line, lookingFor, foundIndex + 1);
            }
        } // end if (foundIndex >= 0)
        return -1;
    } // End of IndexOfOutsideParenthesis()

    /// <summary>
    /// Splits a string of tokens, separated by commas, 
    /// with some being inside parenthesis (so they won't count)
    /// returning a string[] array
    /// </summary>
    private string[] SplitAtCommasNotInsideParenthesis(string str)
    {
        // Collects the indexes of separating commas, then adds the string length as a final end
        // marker.
        List<int> commaPlaces = new List<int>();

        int leftCount = 0;
        int rightCount = 0;
        // The last character is never examined, so a trailing comma does not open an extra empty
        // part.
        for (int i = 0; i < str.Length - 1; i++)
        {
            if (str[i] == '(' || str[i] == '[')
                leftCount++;
            if (str[i] == ')' || str[i] == ']')
                rightCount++;
            // A comma splits only at bracket depth zero, not at index 0, and not when escaped by a
            // preceding backslash. In "1,Foo(a,b)" only index 1 qualifies, because the inner comma
            // sits at depth one.
            if (str[i] == ',' && i > 0 && str[i-1] != '\\' && leftCount == rightCount)
            {
                commaPlaces.Add(i);
            }
        }
        // The end marker makes the last part run to the end of the string; for empty input it is
        // the only entry, giving one empty part.
        commaPlaces.Add(str.Length);

        string[] subStrings = new string[commaPlaces.Count];

        for (int i = 0; i < commaPlaces.Count; i++)
        {
            // The first part begins at index 0, since the "previous comma" is taken as -1.
            int previousCommaPlace = (i == 0) ? -1 : commaPlaces[i - 1];
            // Each part spans from just after one comma to just before the next; "1,Foo(a,b)"
            // yields "1" and "Foo(a,b)". No spaces are trimmed.
            subStrings[i] = SubstringFromAToB(str, previousCommaPlace + 1, commaPlaces[i] - 1);
        }

        return subStrings;
    } // End of SplitAtCommasNotInsideParenthesis()

    /// <summary>
    /// Returns the substring from [a] to [b] (INCLUSIVE)
    /// </summary>
    private string SubstringFromAToB(string str, int a, int b)
    {
        // Both ends are included, so a == b returns one character and b == a - 1 returns an empty
        // string.
        return str.Substring(a, b - a + 1);
    } // End of SubstringFromAToB()

	/// <summary>
	/// Linear search over the loaded sections by title, ignoring case; the first match wins and
	/// null means the file has no such section.
	/// </summary>
	private AIFileSection GetFileSection(string name)
	{
        foreach (AIFileSection section in sections)
        {
            if (section.title.ToLower() == name.ToLower()) { return section; }
        }

        return null;
	}

    /// <summary>
    /// Same lookup keyed by a SectionName value, whose enum name is compared with the title.
    /// </summary>
    private AIFileSection GetFileSection(SectionName sectionName)
    {
        foreach (AIFileSection section in sections)
        {
            if (section.title.ToLower() == sectionName.ToString().ToLower()) { return section; }
        }

        return null;
    }

    /// <summary>
    /// Returns the cards to discard from the opening hand, not the ones to keep.
    /// </summary>
    public override List<DeckCard> ChooseCardsToDiscardAtStart(List<DeckCard> options)
    {
        List<DeckCard> result = new List<DeckCard>();

        // Read the File Section
        AIFileSection fileSection = GetFileSection(SectionName.FirstTurnDiscard);
        if (fileSection != null)
        {
            // File mode: every line of FirstTurnDiscard is tested against each card in turn, and
            // the keep decisions depend on how many of the same name were already kept or
            // discarded.
            AILog("Found FirstTurnDiscard section");

            // choose and discard hold the cards, and the name lists track names seen so far so
            // that copy-counting commands can see earlier cards in options order.
            List<DeckCard> choose = new List<DeckCard>();
            List<DeckCard> discard = new List<DeckCard>();

            List<string> chooseNames = new List<string>();
            List<string> discardNames = new List<string>();

            // These paired lists remember cards that carry a kept-count threshold; entries with
            // the same index belong together and are checked only after every card has been
            // sorted.
            List<DeckCard> optionsWithKeepingRequirement = new List<DeckCard>();
            List<int> keeping = new List<int>();

            List<DeckCard> optionsWithKeepingLimit = new List<DeckCard>();
            List<int> keepingLimits = new List<int>();

            foreach (DeckCard option in options)
            {
                // A card is discarded unless at least one applicable line sets choosing; no line
                // can turn it back off.
                bool choosing = false;

                for (int i = 0; i < fileSection.lines.Count; i++)
                {
                    string line = fileSection.lines[i];

                    string command, param, condition;
                    DivideLine(line, out command, out param, out condition);
                    // A line with a condition affects only cards for which TestCondition holds.
                    if (condition == "" || TestCondition(condition, option))
                    {
                        int number = 0;

                        if (param != "")
                        {
                            // A non-numeric parameter leaves number at 0.
                            int.TryParse(param, out number);
                        }
                        FirstTurnDiscardCommand com;
                        if (Enum.TryParse<FirstTurnDiscardCommand>(command, true, out com))
                        {
                            AILog("Doing command " + command);

                            if (com == FirstTurnDiscardCommand.KeepAll)
                                choosing = true;
                            // KeepSecond keeps a card only when no copy of its name has been kept
                            // yet and at least one was already discarded, so the second copy is
                            // kept after the first was let go.
                            if (com == FirstTurnDiscardCommand.KeepSecond && !chooseNames.Contains(option.name) && discardNames.Contains(option.name))
                                choosing = true;
                            // KeepCopies(n) keeps copies until n of that name are kept; with
                            // KeepCopies(2) and three copies, the first two are kept and the third
                            // discarded.
                            if (com == FirstTurnDiscardCommand.KeepCopies)
                            {
                                int count = 0;
                                foreach (string name in chooseNames)
                                {
                                    if (name == option.name) { count++; }
                                }
                                if (count < number)
                                { choosing = true; }
                            }
                            // DiscardIfKeeping(n) does not decide now; the card is recorded and
                            // may be moved to discard later if more than n cards end up kept.
                            if (com == FirstTurnDiscardCommand.DiscardIfKeeping)
                            {

                                keeping.Add(number);
                                optionsWithKeepingRequirement.Add(option);
                            }
                            // DiscardIfKeepingLessThan(n) is likewise deferred and later drops the
                            // card if fewer than n cards are kept.
                            if (com == FirstTurnDiscardCommand.DiscardIfKeepingLessThan)
                            {
                                keepingLimits.Add(number);
                                optionsWithKeepingLimit.Add(option);
                            }
                        }
                        else
                        {
                            // An unknown command is reported once for each card it is evaluated
                            // against, and no discard decision is made from it.
                            MainMenuSingleton.instance.ErrorMessage("AI File Error: " + command + " is not a FirstTurnDiscardCommand.");
                        }
                    }
                } // End for i

                if (choosing)
                {
                    AILog("Keeping " + option.name);
                    choose.Add(option);
                    chooseNames.Add(option.name);
                }
                else
                {
                    discard.Add(option);
                    discardNames.Add(option.name);
                }
            } // end of foreach DeckCard

            // Re-go over special labels that depend on the amount of cards kept
            for (int i = 0; i < optionsWithKeepingRequirement.Count; i++)
            {
                // choose.Count shrinks as cards are moved, so each later check sees the reduced
                // total. With DiscardIfKeeping(3) and five cards kept, the first recorded card
                // drops the count to four.
                if (choose.Contains(optionsWithKeepingRequirement[i]) && choose.Count > keeping[i])
                {
                    choose.Remove(optionsWithKeepingRequirement[i]);
                    discard.Add(optionsWithKeepingRequirement[i]);
                }
            }
            for (int i = 0; i < optionsWithKeepingLimit.Count; i++)
            {
                // For example, with DiscardIfKeepingLessThan(2) and a single kept card, that card
                // is moved to discard too, leaving nothing kept.
                if (choose.Contains(optionsWithKeepingLimit[i]) && choose.Count < keepingLimits[i])
                {
                    choose.Remove(optionsWithKeepingLimit[i]);
                    discard.Add(optionsWithKeepingLimit[i]);
                }
            }

            string names = "";
            foreach (DeckCard card in discard) { names += "[" + card.name + "]"; }
            // Only the discard list is returned; kept cards are whatever remains of options.
            AILog("Discarding " + names);
            return discard;
        } // End of if using File Section

        // If File Section not present:
        foreach (DeckCard card in options)
        {
            // Fallback without a section: every character above level 0 is discarded.
            if (card.GetIdentity().level != 0)
            {
                result.Add(card);
            } // Only add characters that are not level 0, so we can start with them.
            else if (!card.IsCharacter())
            {
                result.Add(card);
            }
        }

        return result;
    } // End of ChooseCardsToDiscardAtStart()

    /// <summary>
    /// Evaluate the cards that are candidates to be discarded and sends
    /// them into descending order in terms of "to be discarded-ness"
    /// </summary>
    public override List<DeckCard> ChooseCardsToDiscard(List<DeckCard> options, int amount)
    {
        // Returns up to amount cards, in the order they were picked; the count is amount or the
        // number of options, whichever is smaller, and none when amount is zero or below.
        List<DeckCard> discards = new List<DeckCard>();

        // Works on a copy so removing picks does not change the caller's list.
        List<DeckCard> optionsCopy = new List<DeckCard>(options);

        for (int i = amount; i > 0 && optionsCopy.Count > 0; i--)
        {
            DeckCard discarded = null;
            // The climax shortcut applies only while the condition string checked through the
            // player's first card holds and no costTargetIf plan is pending.
            if (player.myCards[0].TestIfStatement("LocationContains Hand 3 IsClimax") && costTargetIf == null)
            {
                // Among climax options, the one with the lowest WRValue priority is discarded
                // first.
                IOrderedEnumerable<DeckCard> discardClimaxCosts = optionsCopy.Where(c => c.IsClimax()).
                    OrderBy(c => GetPriority(SectionName.WRValue, c));
                if (discardClimaxCosts.Count() > 0)
                {
                    discarded = discardClimaxCosts.First();
                }
            }

            if (discarded == null)
            {
                // Otherwise the highest CostValue label wins, ties go to the higher WRValue, then
                // to the lower MainDeckValue.
                var sorted = optionsCopy.OrderByDescending(c => GetValueFromCardLabel(c, CardLabel.CostValue)).
                    ThenByDescending(c => GetPriority(SectionName.WRValue, c)).
                    ThenBy(c => GetPriority(SectionName.MainDeckValue, c));
                // A pending cost plan blocks the climax shortcut for the first pick only; after
                // this it is cleared, so later picks in the same call may take the climax branch.
                costTargetIf = null;
                discarded = sorted.First();
            }

            
            discards.Add(discarded);
            // Removing the pick keeps it from being chosen again in later iterations.
            optionsCopy.Remove(discarded);
        }

        return discards;
    } // End of ChooseCardsToDiscard()

    public override DeckCard ChooseCardToClock(List<DeckCard> options, bool clockPhase)
    {
        // During the clock phase the file and a board count decide; for clocks caused by effects
        // the AI always clocks.
        bool ClockThisTurn = false;
        if (clockPhase)
        {
            // Is the reason that is clocking for this turn a valid one?
            ClockThisTurn = TestQuestionSection(SectionName.ShouldClock, null);

            // Will I be more powerful and playable if this clocking doesn't happen? (i.e. is there a lot of good stuff coming up?)
            int characterCount = player.GetCardsInLocation(GameLocation.Stage, null).Count;
            // A local copy of stock, spent down as hand cards are counted as playable.
            int stock = player.stock.size;

            // Hand cards are taken in hand order, so one early expensive card can use up the stock
            // that would have paid for several cheaper ones.
            foreach (DeckCard card in player.hand.GetContents())
            {
                // A card counts only if its level is at most the player's level, it is level 0 or
                // its colour is already available, and its cost fits the remaining stock.
                if (card.IsCharacter() && card.GetLevel(null) <= player.level)
                {
                    if (card.GetLevel(null) == 0 || player.HasColor(card.GetColor(null)))
                    {
                        if (card.GetCost(null) <= stock)
                        {
                            characterCount += 1;
                            // Cards labelled OnPlayDraw2Discard1 count as two characters.
                            if (CheckForCardLabel(card, CardLabel.OnPlayDraw2Discard1))
                            {
                                characterCount += 1; // These effectively add +1 characters to future turns
                            }
                            // For example, with one character on stage, stock 3, and affordable
                            // hand characters costing 1 and 2, the count becomes 3 and stock falls
                            // to 0, so this rule does not force a clock.
                            stock -= card.GetCost(null);
                        }
                    }
                }
            }

            // So characterCount is the amount of characters I could in theory have out right now, if I was playing all of them
            if (characterCount < 3)
            {
                // If not, clock for the future!
                if (player.level < 3 || player.clock.size < 5)
                {
                    // This can only switch clocking on, never veto a yes from the ShouldClock
                    // section; below level 3 or with fewer than five clock cards, a board of under
                    // three characters triggers it.
                    ClockThisTurn = true;
                }
            }
                
            if (ClockThisTurn)
            {
                AILog("Decided to clock.");
            }
            else
            {
                AILog("Decided not to clock.");
            }
        }
        else
        {
            // With no options, the AI still returns null below even when clocking is wanted.
            ClockThisTurn = true; // If it's not a clocking phase, it was triggered by an effect, say "We Have Been Expecting You".
        }

        if (ClockThisTurn && options.Count > 0)
        { // Decide on WHICH card to clock

            // The card clocked is the one with the highest ClockValue, then the higher cost and
            // soul, then the lower level, WRValue and MainDeckValue.
            var sorted = options.OrderByDescending(c => GetPriority(SectionName.ClockValue, c)).
                ThenByDescending(c => c.GetCost(null)).
                ThenByDescending(c => c.GetSoul(null)).
                ThenBy(c => c.GetLevel(null)).
                ThenBy(c => GetPriority(SectionName.WRValue, c)).
                ThenBy(c => GetPriority(SectionName.MainDeckValue, c));
            // Clearing costTargetIf here also cancels a pending cost plan that
            // ChooseCardsToDiscard would otherwise honour.
            costTargetIf = null;
            return sorted.First();
        }

        // null tells the caller not to clock this phase.
        return null; // return Null here for no clocking!! Based on file!
    } // End of ChooseCardToClock()

    /// <summary>
    /// Returns the highest ranked choice and clears any planned search target, or null when there
    /// are no choices.
    /// </summary>
    public override DeckCard ChooseCardToAddToHand(List<DeckCard> choices)
    {
        if (choices.Count > 0)
        {
            // Find out if I have cost 0s in my hand
            List<DeckCard> hasCost2Plus = new List<DeckCard>();
            // Only hand characters with a positive SearchValue are bucketed by cost, for the stock
            // check below.
            List<DeckCard> hasCost1 = new List<DeckCard>();
            List<DeckCard> hasCost0 = new List<DeckCard>();
            bool shouldSearchForCost0 = false;
            foreach (DeckCard card in player.hand.GetContents())
            {
                if (card.IsCharacter() && GetPriority(SectionName.SearchValue, card) > 0)
                {
                    if (card.GetCost(null) >= 2) { hasCost2Plus.Add(card); }
                    if (card.GetCost(null) == 1) { hasCost1.Add(card); }
                    if (card.GetCost(null) <= 0) { hasCost0.Add(card); }
                }
            }

            // not very smart because we should be between CenterStage stock and after side-stepping baton touch arround
            if (hasCost1.Count + (hasCost2Plus.Count * 2) >= player.stock.size && hasCost0.Count < 2)
            {
                shouldSearchForCost0 = true;
            }

            // The first key is the PriorityIfStanding label. When shouldSearchForCost0 is set, the
            // second key ranks by negated MainDeckValue, favouring lower values; otherwise it is
            // constant and has no effect.
            var sorted = choices.OrderByDescending(c => GetValueFromCardLabel(c, CardLabel.PriorityIfStanding)).
                ThenByDescending(c => shouldSearchForCost0 ? -GetPriority(SectionName.MainDeckValue, c) : 0).
                ThenByDescending(c => GetPriority(SectionName.SearchValue, c)).
                ThenBy(c => GetPriority(SectionName.MainDeckValue, c));
            // Always true here, because choices was checked to be non-empty.
            if (sorted.Count() > 0)
            {
                DeckCard best = sorted.First();
                // The planned target only changes the log message; the pick itself comes purely
                // from the ordering.
                if (best == plannedSearchTarget ||
                        (searchTargetIf != null && TestCondition(searchTargetIf, best)))
                {
                    AILog("Adding [" + best.name + "] because it was a planned search target.");
                }
                else
                {
                    AILog("Adding [" + best.name + "] because it had the highest search value at " +
                        GetPriority(SectionName.SearchValue, best));
                }
                // Both plans are cleared whether or not they were met, so a plan lasts for exactly
                // one search.
                plannedSearchTarget = null;
                searchTargetIf = null;
                return best;
            }
        }

        return null;
    } // End of chooseCardToAddToHand()

    public override DeckCard ChooseCardToLevel(List<DeckCard> options)
    {
        // Sum of the levels of cards already in the level zone, used as the effect number for the
        // CanLevelIgnoreColor label.
        int totalLevels = 0;
        foreach(DeckCard card in player.levelZone.GetContents())
        {
            totalLevels += card.GetLevel(null);
        }

        // Collects colours found in the damage zone that the level zone lacks, each added once.
        List<CardColor> damageColors = new List<CardColor>();

        // Ends up holding every distinct colour from both the level zone and the damage zone.
        List<CardColor> levelColors = new List<CardColor>();
        foreach(DeckCard card in player.levelZone.GetContents())
        {
            if (!levelColors.Contains(card.GetColor(null)))
            {
                levelColors.Add(card.GetColor(null));
            }
        }
        foreach(DeckCard card in player.damageZone.GetContents())
        {
            if (!levelColors.Contains(card.GetColor(null)))
            {
                levelColors.Add(card.GetColor(null));
                damageColors.Add(card.GetColor(null));
            }
        }

        // Colours from colorPriority found in neither zone, kept in priority order.
        List<CardColor> desiredColors = new List<CardColor>();
        foreach(CardColor color in colorPriority)
        {
            if (!levelColors.Contains(color)) { desiredColors.Add(color); }
        }
        if (desiredColors.Count > 0) { AILog("Wants to level a " + desiredColors[0].ToString() + " card."); }

        // OnDamageEffect ranks first, then CanLevelIgnoreColor for the current level total. If
        // cards at levels 0 and 1 sum to 1, only a label whose first parameter is 1 scores.
        var sorted = options.OrderByDescending(c => GetValueFromCardLabel(c, CardLabel.OnDamageEffect)).
            ThenByDescending(c => GetValueFromCardLabel(c, CardLabel.CanLevelIgnoreColor, totalLevels)).
            ThenByDescending(c => (desiredColors.Contains(c.GetColor(null)) && damageColors.Contains(c.GetColor(null))) ? 1 : 0).
            ThenByDescending(c => desiredColors.Contains(c.GetColor(null)) ? 1 : 0).
            ThenBy(c => GetValueFromCardLabel(c, CardLabel.CostValue)).
            ThenBy(c => desiredColors.IndexOf(c.GetColor(null))).
            ThenBy(c => c.GetLevel(null)).
            ThenBy(c => GetPriority(SectionName.WRValue, c));
        // Returns null when options is empty.
        return sorted.FirstOrDefault();

    } // End of ChooseCardToLevel()

    public override List<DeckCard> ChooseCardsToRest(List<DeckCard> options, int amount)
    {
        // Order of rest preference: cards that have been used, then reversed ones, then already
        // rested ones, then highest RestValue.
        var sorted = options.OrderByDescending(c => c.hasBeenUsed ? 1 : 0).ThenByDescending(
            c => c.position == CardPosition.Reverse ? 1 : 0).
            ThenByDescending(c => c.hasBeenRested ? 1 : 0).
            ThenByDescending(c => GetPriority(SectionName.RestValue, c));

        List<DeckCard> result = new List<DeckCard>();
        // Takes the first amount cards of that ordering; fewer are returned if options is shorter.
        foreach(DeckCard card in sorted)
        {
            if (result.Count < amount)
            {
                result.Add(card);
            }
        }

        return result;
    } // End of ChooseCardToRest()

    /// <summary>
    /// Returns an index in [0, choiceCount); file answers outside that range are ignored and fall
    /// through.
    /// </summary>
    public override int AnswerMultipleChoiceQuestion(DeckCard card, AIChoiceSettings choiceSettings,
        List<DeckCard> targets, CardEffect effect, int choiceCount)
    {
        // For cards this AI does not own, Unity's integer Random.Range excludes the upper bound,
        // so the pick always stays below choiceCount.
        if (card.Networkowner != player)
        {
            return UnityEngine.Random.Range(0, choiceCount); // These choices were not made based on this AI, so random it is.
        }

        string paramString;
        // Auto effects read AutoAnswer and Act effects read ActAnswer; both expect the form
        // "effectNumber,valueExpression".
        if ((effect.category == CardEffectCategory.Auto && 
            CheckForCardLabel(card, CardLabel.AutoAnswer, out paramString)) ||
            (effect.category == CardEffectCategory.Act &&
            CheckForCardLabel(card, CardLabel.ActAnswer, out paramString)))
        {
            string[] split = SplitAtCommasNotInsideParenthesis(paramString);
            int number = 0;
            // For example AutoAnswer(2,1) answers option 1 when effect number 2 asks, provided
            // choiceCount is above 1.
            if (int.TryParse(split[0], out number))
            {
                if (number == choiceSettings.effectNumber)
                {
                    int tryNumber = (int)TestValue(split[1], card);
                    if (tryNumber < choiceCount)
                    {
                        AILog("[" + card.name + "] effect answering " + tryNumber + " based on file.");
                        return tryNumber;
                    }
                }
            }
        }

        // Event answers have no effect-number part; the whole parameter is the value expression.
        if (effect.category == CardEffectCategory.Event && 
            CheckForCardLabel(card, CardLabel.EventAnswer, out paramString))
        {
            int tryNumber = (int)TestValue(paramString, card);
            if (tryNumber < choiceCount)
            {
                AILog("[" + card.name + "] effect answering " + tryNumber + " based on file.");
                return tryNumber;
            }
        }

        // With no usable file answer, the base AI decides.
        return base.AnswerMultipleChoiceQuestion(card, choiceSettings, targets, effect, choiceCount);

    } // End of AnswerMultipleChoiceQuestion()

    /// <summary>
    /// Answers a yes/no prompt: a random one for cards the AI does not own, otherwise from the
    /// file's labels, and yes by default.
    /// </summary>
    public override bool AnswerYesNoQuestion(DeckCard card, AIChoiceSettings choiceSettings,
        List<DeckCard> targets, CardEffect effect)
    {
        if (card.Networkowner != player)
        {
            // A fair coin: true about half the time.
            return (UnityEngine.Random.value < 0.5f); // These choices were not made based on this AI, so random it is.
        }

        string paramString;
        // Uses the same labels and "effectNumber,valueExpression" form as the multiple-choice
        // answer, but reads the value as a boolean.
        if ((effect.category == CardEffectCategory.Auto &&
            CheckForCardLabel(card, CardLabel.AutoAnswer, out paramString)) ||
            (effect.category == CardEffectCategory.Act &&
            CheckForCardLabel(card, CardLabel.ActAnswer, out paramString)))
        {
            string[] split = SplitAtCommasNotInsideParenthesis(paramString);
            int number = 0;
            if (int.TryParse(split[0], out number))
            {
                if (number == choiceSettings.effectNumber)
                {
                    int tryNumber = (int)TestValue(split[1], card);
                    AILog("[" + card.name + "] effect answering " + (tryNumber >= 1) + " based on file.");
                    // Any value of 1 or more means yes; 0 and negatives mean no.
                    return (tryNumber >= 1);
                }
            }
        }

        // Look for an AILabel for this effect
        if (effect.category == CardEffectCategory.Event &&
            CheckForCardLabel(card, CardLabel.EventAnswer, out paramString))
        {
            int tryNumber = (int)TestValue(paramString, card);
            AILog("[" + card.name + "] effect answering " + (tryNumber >= 1) + " based on file.");
            return (tryNumber >= 1);
        }

        // Applies when no label matches, including when the effect number differs.
        return true; // Default answer for a Yes or No question is YES
    } // End of AnswerYesNoQuestion()
    
    public override bool ShouldUseAutoEffect(DeckCard card, CardEffect effect, AIChoiceSettings choiceSettings, DeckCard otherCard = null)
    {
        // A one-shot flag: it is cleared as soon as it is used, so only the next auto-effect
        // prompt is forced to yes.
        if (willUseNextAuto) // Queued automatically by a PlannedAutoActivation
        {
            willUseNextAuto = false;
            return true;
        }

        {
            // A plan matches on both the card and its effect text. Matching plans are not removed
            // here, so they keep answering yes until something else clears them.
            foreach (PlannedAutoActivation plan in plannedAutoActivations.ToArray())
            {
                if (plan.card == card && plan.cardEffectText == effect.text)
                {
                    AILog("[" + card.name + "] should use it's auto effect because it was planned.");
                    return true;
                }
            }
        } // Queue of upcoming planned auto activations

        // The card's own section decides next; lines are tried in file order and the first label
        // that returns ends the search.
        AIFileSection section = GetFileSection("[" + card.name + "]");
        if (section != null)
        {
            // Dependent on the card it's used on, what is the state of the game and what it can do with the current field setting
            for (int i = 0; i < section.lines.Count; i++)
            {
                string command, param, condition;

                DivideLine(section.lines[i], out command, out param, out condition);
                // Every line must carry a numeric first parameter equal to the prompt's effect
                // number, or it is skipped.
                string[] split = SplitAtCommasNotInsideParenthesis(param);

                CardLabel label;
                if (Enum.TryParse<CardLabel>(command, true, out label))
                {
                    if (split.Length > 0)
                    {
                        int choice;
                        if (int.TryParse(split[0], out choice))
                        {
                            if (choice == choiceSettings.effectNumber)
                            {
                                // Keep checking if the conditions and answers are good
                                if (condition != "")
                                {
                                    // AutoIfAndOnlyIf with a condition answers directly: false
                                    // when the condition fails and true when it holds. Other
                                    // labels whose condition fails just move on to the next line.
                                    if (!TestCondition(condition, card))
                                    {
                                        if (label == CardLabel.AutoIfAndOnlyIf && int.Parse(split[0]) == choiceSettings.effectNumber)
                                        {
                                            return false;
                                        }
                                        continue;
                                    }
                                    else
                                    {
                                        if (label == CardLabel.AutoIfAndOnlyIf && int.Parse(split[0]) == choiceSettings.effectNumber)
                                        {
                                            return true;
                                        }
                                    }
                                }

                                // After the block above, only lines with no condition or a true
                                // condition reach the label checks.
                                if (condition == "" || TestCondition(condition, card))
                                {
                                    if (label == CardLabel.AutoIf)
                                    {
                                        return true;
                                    }

                                    if (label == CardLabel.DontUseAuto)
                                    {
                                        return false;
                                    }

                                    // OnPlayTradeWR expects parameters (effect number,
                                    // waiting-room condition, optional hand condition).
                                    if (label == CardLabel.OnPlayTradeWR)
                                    {
                                        Debug.Log("OnPlayTradeWR");
                                        // Starts high so any eligible hand card lowers it; with no
                                        // eligible hand card, a waiting-room card needs
                                        // SearchValue above 1000 to qualify.
                                        int discardDifference = 1000;
                                        foreach (DeckCard inHand in player.hand.GetContents())
                                        {
                                            if (split.Length < 3 || TestCondition(split[2], inHand))
                                            {
                                                // The cheapest hand card to give up is the one with
                                                // the smallest SearchValue minus WRValue.
                                                int tradeOff = GetPriority(SectionName.SearchValue, inHand) - GetPriority(SectionName.WRValue, inHand);
                                                if (tradeOff < discardDifference)
                                                {
                                                    discardDifference = tradeOff;
                                                }
                                            }
                                        }
                                        foreach (DeckCard inWRCheck in player.waitingRoom.GetContents())
                                        {
                                            // For example, a hand card with SearchValue 30 and
                                            // WRValue 10 gives 20, so a matching waiting-room card
                                            // with SearchValue 25 makes the trade worth using.
                                            if (TestCondition(split[1], inWRCheck) && GetPriority(SectionName.SearchValue, inWRCheck) > discardDifference)
                                            {
                                                return true;
                                            }
                                        }
                                        return false;
                                    }

                                    if (label == CardLabel.DiscardToCheck4)
                                    {
                                        // First we diggers must be sacrificed
                                        int discardDifference = 1000;
                                        // DiscardToCheck4 takes the same parameters but compares
                                        // raw SearchValue, with no WRValue offset.
                                        foreach (DeckCard inHand in player.hand.GetContents())
                                        {
                                            if (split.Length < 3 || TestCondition(split[2], inHand))
                                            {
                                                int val = GetPriority(SectionName.SearchValue, inHand);
                                                if (val < discardDifference)
                                                {
                                                    discardDifference = val;
                                                }
                                            }
                                        }
                                        foreach (DeckCard inWRCheck in player.waitingRoom.GetContents())
                                        {
                                            if (TestCondition(split[1], inWRCheck) && GetPriority(SectionName.SearchValue, inWRCheck) > discardDifference)
                                            {
                                                return true;
                                            }
                                        }

                                        // Then we look if our luck is with us
                                        if (player.deck.size > 8 && (float)player.deck.CountClimax() / player.deck.size < 0.13f && player.hand.size > 1)
                                        {
                                            // Less than 13% of the deck is climax cards
                                            return true;
                                        }

                                        return false;
                                    }

                                    if (label == CardLabel.AccelerateForOnReverseEffect)
                                    {
                                        // Countershots which accelerate on reverse
                                        // if the card would reverse the facing card and
                                        // owner is level 2 or less
                                        int zoneValue = GetPowerFacingZone(card.location);
                                        if (zoneValue > 0)
                                        {
                                            int yourBoostedPower = GetExtraPowerFromFutureEffects(card);
                                            string paramString;
                                            // Adds the second parameter of this card's
                                            // AutoGivesSelfPower label for the same effect number,
                                            // on top of the power expected from future effects.
                                            if (CheckForCardLabel(card, CardLabel.AutoGivesSelfPower, choiceSettings.effectNumber, out paramString))
                                            {
                                                string[] split2 = SplitAtCommasNotInsideParenthesis(paramString);
                                                if (split2.Length >= 2)
                                                {
                                                    yourBoostedPower += (int)TestValue(split2[1], card);
                                                }
                                            }
                                            // For example, base power 8000 plus 1500 against a
                                            // facing 9000 qualifies, but only while the player is
                                            // level 2 or lower.
                                            if ((card.GetPower() + yourBoostedPower) >= zoneValue && player.level <= 2)
                                            {
                                                return true;
                                            }
                                        }
                                        return false;
                                    }

                                    if (label == CardLabel.ClimaxExchange)
                                    {
                                        // Distinct climax names in the waiting room and in hand;
                                        // the effect is wanted when it can fetch a needed climax
                                        // that is not yet held.
                                        List<string> waitingRoomClimaxes = new List<string>();
                                        List<string> handClimaxes = new List<string>();
                                        {
                                            foreach (DeckCard inWR in player.waitingRoom.GetContents())
                                            {
                                                if (inWR.IsClimax())
                                                {
                                                    if (!waitingRoomClimaxes.Contains(inWR.name))
                                                    {
                                                        waitingRoomClimaxes.Add(inWR.name);
                                                    }
                                                }
                                            }

                                            foreach (DeckCard inH in player.hand.GetContents())
                                            {
                                                if (inH.IsClimax())
                                                {
                                                    if (!handClimaxes.Contains(inH.name))
                                                    {
                                                        handClimaxes.Add(inH.name);
                                                    }
                                                }
                                            }

                                            List<string> playable = new List<string>();
                                            // Center-stage cards with OnAttackCombo always add
                                            // their combo; OnReverseCombo adds only when the
                                            // card's current plus future power meets a facing card
                                            // that has nonzero power.
                                            foreach(DeckCard centerStageCard in player.GetCardsInLocation(GameLocation.CenterStage))
                                            {
                                                int powerComingHere = GetExtraPowerFromFutureEffects(centerStageCard) + centerStageCard.GetPower();
                                                int powerOverHere = GetPowerFacingZone(centerStageCard.location);

                                                string comboName;
                                                if (CheckForCardLabel(centerStageCard, CardLabel.OnAttackCombo, out comboName))
                                                {
                                                    // Removes the first and last character of the label
                                                    // parameter, so "[Name]" becomes "Name", matching
                                                    // the names gathered above.
                                                    comboName = comboName.Substring(1, comboName.Length - 2);
                                                    if (!playable.Contains(comboName))
                                                    {
                                                        playable.Add(comboName); // On attack thing that's in power of the field
                                                    }
                                                }
                                                if (CheckForCardLabel(centerStageCard, CardLabel.OnReverseCombo, out comboName))
                                                {
                                                    if (powerComingHere >= powerOverHere && powerOverHere != 0)
                                                    {
                                                        comboName = comboName.Substring(1, comboName.Length - 2);
                                                        if (!playable.Contains(comboName))
                                                        {
                                                            playable.Add(comboName); // On reverse thing that's in power of the field
                                                        }
                                                    }
                                                }
                                            }
                                            foreach (DeckCard inHand in player.hand.GetContents())
                                            {
                                                string comboName;
                                                // Hand cards count if playable and costing at most
                                                // one more than current stock.
                                                if (inHand.GetCost() <= (player.stock.size + 1) &&
                                                    inHand.CanPlayFromHand() &&
                                                    CheckForCardLabel(inHand, CardLabel.OnAttackCombo, out comboName))
                                                {
                                                    comboName = comboName.Substring(1, comboName.Length - 2);
                                                    if (!playable.Contains(comboName))
                                                    {
                                                        playable.Add(comboName); // On attack thing that's in power of the field or will be soon
                                                    }
                                                }
                                            }

                                            foreach (string cardName in playable)
                                            {
                                                // The exchange is worth it for a combo climax that
                                                // sits in the waiting room but not in hand.
                                                if (!handClimaxes.Contains(cardName) && waitingRoomClimaxes.Contains(cardName))
                                                {
                                                    // This card is playable and there's a card in hand that
                                                    // can be used to fetch it! QUICK
                                                    if (player.level < 3 || this.GetValueFromCardLabel(cardName, CardLabel.ComboLevel) == 3)
                                                    {
                                                        return true;
                                                    }
                                                }
                                            }
                                            return false;
                                        }
                                    }

                                    if (label == CardLabel.Pay1ToTriggerTwice)
                                    {
                                        // Can be weird in that players might go between the power phase
                                        // and attack phase placing cards here and there.
                                        AILog("Deciding on double trigger");
                                        // The checks run in order and the first decisive one wins.
                                        // An opponent at level 3 whose remaining clock room (7
                                        // minus clock size) is at or below this card's soul is
                                        // declined; clock 5 against soul 2 gives 2 ≤ 2.
                                        if (player.opponent.level == 3 && 
                                            ((7 - player.opponent.clock.size) <= card.GetSoul()))
                                        {
                                            return false; // If my trigger will want me to stand it, as it will be
                                                          // my game winning trigger, I don't do extra work.
                                        }
                                        if (card.HasAppliedEffect(AppliedEffectType.DoubleTrigger))
                                        {
                                            return false; // No need to double twice
                                        }
                                        // A climax on top of stock is an immediate yes.
                                        if (player.stock.topCard != null && player.stock.topCard.IsClimax())
                                        {
                                            return true;
                                        }
                                        // Counts standing center-stage cards as the number of
                                        // attacks still to come.
                                        int lookingAt = 0;
                                        foreach (DeckCard stageCard in player.GetCardsInLocation(GameLocation.CenterStage))
                                        {
                                            if (stageCard.position == CardPosition.Stand)
                                            {
                                                lookingAt++; // Any card I can attack with
                                            }
                                        }
                                        // With a card already in the climax zone and a deck
                                        // smaller than those attacks plus 2, it declines.
                                        if (player.climax.topCard != null && player.deck.size < lookingAt + 2)
                                        {
                                            return false; // Already pitched my source of climax at the right time
                                        }
                                        if (player.opponent.level < player.level)
                                        {
                                            return true; // My opponent is behind, so I should kill them quicker
                                        }
                                        // Otherwise yes if climaxes make up at most 4/25 (16%) of
                                        // the deck, such as 4 of 25.
                                        if ((((float)player.deck.CountClimax()) / ((float)player.deck.size)) <= (4f/25f))
                                        {
                                            return true; // The percentage of my deck basically, so how soon
                                                         // I will see another draw given the size of my deck
                                        }
                                        return false;
                                    } // End OF pay1 Trigger

                                    if (label == CardLabel.SacrificeToSave)
                                    {
                                        // Requires you a response, that's why this is not an AICondition
                                        if (player.game.turnPlayer == player)
                                        {
                                            return false; // Discard nothing on my turn
                                        }
                                        // otherCard is the card that would be saved, and its
                                        // ProtectValue drives the decision.
                                        int savingValue = GetPriority(SectionName.ProtectValue, otherCard);
                                        if (savingValue < 0)
                                        {
                                            return false; // Better not waste a card
                                        }
                                        // Declines if another reversed center card, other than the
                                        // one being saved, has a higher ProtectValue.
                                        foreach (DeckCard center in player.GetCardsInLocation(GameLocation.CenterStage))
                                        {
                                            if (center != otherCard && center.position == CardPosition.Reverse &&
                                                GetPriority(SectionName.ProtectValue, center) > savingValue)
                                            {
                                                return false; // Another reversal higher than the one being discarded save it
                                            }
                                        }
                                        if (savingValue > 0)
                                        {
                                            return true;
                                        }
                                        // A zero ProtectValue still qualifies when this card's
                                        // AttackerValue reaches 150 times the player's level, such
                                        // as 300 at level 2. If it does not, no answer is given
                                        // and later lines, or the default, decide.
                                        if (GetPriority(SectionName.AttackerValue, card) >= (150 * player.level))
                                        {
                                            // If it's worth more than 150*hisLevel then let's worry less about having a card to spare.
                                            return true;
                                        }
                                    } // End of using card!
                                } // end of if condition is right.
                                else
                                {
                                    AILog("Condition false: " + condition);
                                }
                            } // end of if choice # is right
                        }
                    } // end of if there are any parameters
                }
                else
                {
                    // Unknown commands are reported and the line is skipped.
                    MainMenuSingleton.instance.ErrorMessage("AI File Error: " + command + " is not a CardLabel");
                }
            } // end of for each line
        } // end of if section was pulled
        else
        {
            // A card with no section is reported and then falls through to the default yes.
            MainMenuSingleton.instance.ErrorMessage("AI cannot use this card. [" + card.name + "]");
        } // End file sections existence of card

        // default answer to use auto effects is true

        AILog("Auto effect #" + choiceSettings.effectNumber.ToString() + " of " + card.name + " defaulting to true.");
        // Reached when no line gave an answer, including when every line had the wrong effect
        // number.
        return true;
    } // end of ShouldUseAutoEffect()

} // End of AIVersion6
