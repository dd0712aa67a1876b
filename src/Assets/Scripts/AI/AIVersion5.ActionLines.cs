/*
 * Runs the AI's main phase as one coroutine on AIVersion5. It first interprets AIFileLines as a
 * small script of section headers, braced blocks, conditions, play, act and planning commands, and
 * variable assignments. It then fills the backstage, then picks and sets up an attacker for each
 * of the opponent's center zones, and finally decides on a climax. Plan fields shared with the
 * rest of the class (plannedAttackers, plannedBackstage, plannedBuffSources, plannedClimax,
 * heldBackstage, plannedSearchTargets, tempReservedStock) are cleared at the start and filled as
 * it goes. Every board change is a yielded coroutine on the player, usually PayStock, then
 * PlaceCardOnStage, then game.CheckQueue, so the steps run strictly in order across frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mirror;

public partial class AIVersion5 : AI
{
    /// <summary>
    /// Must be started with StartCoroutine, since every play waits on the player's coroutines. A
    /// section headed MainPhase runs only when game.firstTurn is false, a section headed GoingFirst
    /// runs only when it is true, and other headers' sections never run. After the script, the
    /// fixed backstage, attack and climax logic runs whatever the script did, working from the plan
    /// fields the script may have filled.
    /// </summary>
    private IEnumerator MainPhaseActionLines()
    {
        // Each call starts planning from scratch. The attacker and backstage slots are nulled in
        // place, because the code below reads them by index (0-2 and 0-1) and tests them with
        // Contains.
        heldBackstage.Clear();
        savedResources.Clear();
        overplayableCharacters.Clear();
        plannedBuffSources.Clear();
        // Stock reserved by TempReserveStock commands only lasts for this main phase.
        tempReservedStock = 0;
        plannedAttackers[0] = null;
        plannedAttackers[1] = null;
        plannedAttackers[2] = null;
        plannedBackstage[0] = null;
        plannedBackstage[1] = null;
        plannedClimax = null;
        plannedEffectTargets.Clear();
        plannedSearchTargets.Clear();
        // Strategy and strategyString go back to Normal and empty unless a Strategy command sets
        // them again during this pass.
        currentStrategy = AIVersion5.Strategy.Normal;
        strategyString = "";
        ParseUserVariables();

        // Act usage records are emptied before any Act command of this pass is checked with
        // MayUseAct or recorded with RecordActUsage.
        actUsePerTurnTrackers.Clear();

        // The player's three center zones in left, middle, right order. An index into this list is
        // the plannedAttackers index that the first-turn branch writes.
        List<CardZone> stageZones = new List<CardZone>
        {
            player.leftCenterStage,
            player.middleCenterStage,
            player.rightCenterStage,
        };

        // skip commands in incorrect file section.  Also skip contents of if statements.
        int sectionLevel = 0;

        // when an if statement fails, we need to skip all commands inside the if statement.
        // this records the level of the if statement we failed.
        int failedIfLevels = 0;

        // true if we are currently in a failed if statement and are skipping lines
        bool skippingFailedIf = false;

        // the skip state pushed when the next block opens
        bool nextSkipState = false;

        // saves the skip state for each level.
        Stack<bool> skipStates = new Stack<bool>();

        // special if statement that must be checked sometimes
        string specialIfStatement = "";

        // the level the special if statement is on
        int specialIfLevel = -1;

        // Holds the card that the last Play, PlaySingle, PlayBackstage, PlayEvent or successful
        // Act worked on. A failed play resets it to null. It is the card passed to TestIfStatement
        // for both If and IfSpecial, so a condition is judged against the card just played.
        DeckCard PlayTarget = null;

        // Lines are read once, in order. A brace must stand alone on its line to be seen as a
        // block edge. Brace handling comes before the skip check, so the level count stays right
        // even while a block is being skipped.
        for (int i = 0; i < AIFileLines.Length; i++)
        {
            string line = AIFileLines[i];
            // Only at the outermost level is a line tested as a section header. This Enum.TryParse
            // ignores case, so "mainphase" matches MainPhase.
            if (sectionLevel == 0)
            {
                FileSection tempSection;

                if (Enum.TryParse(line, true, out tempSection)) // if this is a header
                {
                    // Example: on a later turn MainPhase passes both tests and its block runs,
                    // while GoingFirst fails the first test and is skipped. On the first turn
                    // every header enters this branch, and only GoingFirst gets out through the
                    // inner test.
                    if ((tempSection != FileSection.MainPhase) || (player.game.firstTurn)) // check if we are in the correct section
                    {
                        if (!(player.game.firstTurn && (tempSection == FileSection.GoingFirst)))
                        {
                            // Skipping with failedIfLevels 0 lasts until the "}" that brings the
                            // level back to 0, which is the end of this section's block, so the
                            // whole section is passed over.
                            skippingFailedIf = true;
                            failedIfLevels = 0;

                            continue;
                        }
                    }
                }
            }

            if (line == "{")
            {
                // Entering a block saves the skip state left by the last If or block-taking play
                // command. Each nested block pushes its own entry.
                sectionLevel += 1;
                skipStates.Push(nextSkipState);

                continue;
            }

            if (line == "}")
            {
                // Leaving a block restores the saved skip state. When the level drops back to the
                // one where an If failed, skipping ends. For example, an If that fails at level 1
                // sets failedIfLevels to 1; its block runs at level 2 or deeper; only the "}" that
                // returns to level 1 stops the skip. An If with no braced block after it therefore
                // keeps skipping past the end of its own level.
                sectionLevel -= 1;

                if (sectionLevel < 0)
                {
                    // An extra "}" is only logged. The level goes negative, and the Pop below then
                    // finds no entry, because every push comes from a "{"; Stack.Pop on an empty
                    // stack throws InvalidOperationException.
                    Debug.LogError("Unexpected } in AI file.  Line " + i);
                }

                nextSkipState = skipStates.Pop();

                if (failedIfLevels == sectionLevel)
                {
                    skippingFailedIf = false;
                }

                // Leaving the block that an IfSpecial guards (its level minus one) turns the
                // special condition off, so it never reaches later blocks.
                if (sectionLevel < specialIfLevel)
                {
                    specialIfStatement = "";
                    specialIfLevel = -1;
                }

                continue;
            }

            // Lines inside a skipped block, and any non-brace line outside every block, do
            // nothing.
            if (skippingFailedIf || (sectionLevel <= 0))
            {
                continue;
            }

            // This is only logged; the line then goes on to be read like any other line.
            if (line.StartsWith("If ", true, null))
            {
                Debug.LogError("If statement needs parenthesis in " + line);
            }

            // Inside an IfSpecial's block, at exactly that level and not deeper, the condition is
            // tested again before each line, using the current PlayTarget. The first time it
            // fails, the rest of the block is skipped. failedIfLevels is set one below the current
            // level, so the block's closing "}" ends the skip and also clears the special
            // condition.
            if ((specialIfLevel == sectionLevel) && !TestIfStatement(specialIfStatement, PlayTarget))
            {
                skippingFailedIf = true;
                failedIfLevels = sectionLevel-1;

                continue;
            }

            // A command is a name directly before the first "(", as in Play(Card Name). A "(" at
            // index 0, or no "(" at all, sends the line to the assignment branch at the bottom
            // instead.
            int parenthesesIndex = line.IndexOf("(");

            if (parenthesesIndex > 0)
            {
                MainPhaseFunction commandFunction;
                // Command names are matched against MainPhaseFunction ignoring case. An unknown
                // name is only warned about, and the line does nothing.
                if (Enum.TryParse(line.Substring(0, parenthesesIndex), true, out commandFunction))
                {
                    string commandParameters = GetInsideOfParentheses(line, parenthesesIndex);
                    // Commands that take a card name also strip escape characters from this
                    // trimmed text before comparing names.
                    commandParameters = commandParameters.Trim();

                    if (commandFunction == MainPhaseFunction.If)
                    {
                        // A true If lets its block run. A false one records the current level, so
                        // the skip lasts through the following block and ends at the "}" that
                        // returns to this level.
                        if (TestIfStatement(commandParameters, PlayTarget))
                        {
                            nextSkipState = false; // let "} else {" know that the if went well
                        }
                        else
                        {
                            skippingFailedIf = true;
                            failedIfLevels = sectionLevel;
                            nextSkipState = true; // if it fails, store "true" so "} else {" cancels skipping.
                        }

                        continue;
                    }

                // IfSpecial runs nothing by itself. It arms its condition for the block that
                // follows, one level deeper, where the check above applies before every line.
                if (commandFunction == MainPhaseFunction.IfSpecial)
                    {
                        specialIfStatement = commandParameters;
                        specialIfLevel = sectionLevel + 1;
                    }

                    // The three play commands share one path. PlayBackstage only changes which
                    // slot list is preferred, and PlaySingle refuses a card whose name is already
                    // on stage.
                    if ((commandFunction == MainPhaseFunction.Play)
                        || (commandFunction == MainPhaseFunction.PlayBackstage)
                        || (commandFunction == MainPhaseFunction.PlaySingle))
                    {
                        // The name's escape characters are removed and it is trimmed; the
                        // comparison with hand cards then ignores case.
                        string cardName = RemoveEscapeCharactersFromCardName(commandParameters).Trim();

                        DeckCard playedCard = null;
                        bool playedCardAssumed = false;
                        // Every hand character with the name is visited, so with several copies
                        // the last one in hand order is played.
                        foreach (DeckCard handCard in player.hand.GetContents())
                        {
                            if ((handCard.name.ToLower() == cardName.ToLower()) && handCard.IsCharacter())
                            {
                                playedCard = handCard;
                            }
                        }

                        // The number of cards in the Stage location decides below between placing
                        // into a slot (fewer than 5) and overplaying.
                        List<DeckCard> stageCards = player.GetCardsInLocation(GameLocation.Stage);
                        if (commandFunction == MainPhaseFunction.PlaySingle)
                        {
                            // PlaySingle compares stage names with the trimmed parameter text,
                            // with escape characters not removed. Any match drops the play, which
                            // then counts as failed for the block logic below.
                            bool skipThisCard = false;
                            foreach (DeckCard stageCard in stageCards)
                            {
                                if (stageCard.name.ToLower() == commandParameters.ToLower())
                                {
                                    skipThisCard = true;
                                }
                            }

                            if (skipThisCard)
                            {
                                playedCard = null;
                            }
                        }

                        // The play fails if no card was found, PlaySingle refused it,
                        // CanPlayFromHand is false, or no zone is found below. In each of these
                        // cases playedCardAssumed stays false.
                        if (playedCard && playedCard.CanPlayFromHand())
                        {
                            CardZone finalZone = null;

                            // With fewer than five cards on stage, the card's CenterStage and
                            // Backstage values decide which slot list is tried first.
                            if (stageCards.Count < 5)
                            {
                                int playScore = GetValueFromCard(playedCard, CardValue.CenterStage, stageCards);
                                int backScore = GetValueFromCard(playedCard, CardValue.Backstage, stageCards);
                                List<CardZone> preferredSlots;
                                List<CardZone> alternateSlots;

                                // Example: CenterStage 300 and Backstage 200 under Play prefer the
                                // GetStageSlots(true, true, false, true) list. PlayBackstage
                                // always prefers the other list, whatever the scores.
                                if ((playScore >= backScore) && (commandFunction != MainPhaseFunction.PlayBackstage))
                                {
                                    preferredSlots = player.GetStageSlots(true, true, false, true);
                                    alternateSlots = player.GetStageSlots(true, false, true, true);
                                }
                                else
                                {
                                    alternateSlots = player.GetStageSlots(true, true, false, true);
                                    preferredSlots = player.GetStageSlots(true, false, true, true);
                                }

                                // A random slot is taken from the preferred list, or from the
                                // alternate list when the preferred one is empty.
                                if (preferredSlots.Count > 0)
                                {
                                    finalZone = preferredSlots[UnityEngine.Random.Range(0, preferredSlots.Count)];
                                }
                                else
                                {
                                    finalZone = alternateSlots[UnityEngine.Random.Range(0, alternateSlots.Count)];
                                }
                            }
                            else
                            {
                                // With five or more cards on stage, the card goes onto the zone of
                                // the card that ChooseOverplayTarget picks. If it picks none,
                                // finalZone stays null and nothing is played.
                                DeckCard overplayTarget = ChooseOverplayTarget(null, playedCard);

                                if (overplayTarget)
                                {
                                    finalZone = overplayTarget.location;
                                }
                            }

                            if (finalZone != null)
                            {
                                Debug.Log("Playing " + cardName + " with a play command.");
                                // Stock is paid before the card is placed, and each step is waited
                                // on in turn. Only after both does the card become PlayTarget.
                                yield return StartCoroutine(player.PayStock(playedCard.GetCost()));
                                yield return StartCoroutine(player.PlaceCardOnStage(playedCard, finalZone));

                                PlayTarget = playedCard;
                                playedCardAssumed = true;
                            }
                        }


                        // A failed play clears PlayTarget, so a later If or IfSpecial does not
                        // test against a stale card.
                        if (!playedCardAssumed)
                        {
                            PlayTarget = null;
                        }

                        // A play followed directly by "{" acts like an If: the block runs only if
                        // the card was played, using the same skip bookkeeping as a failed or
                        // passed If. Without a block, game.CheckQueue is waited on at once. With a
                        // block, CheckQueue is not called at this point.
                        if (AIFileLines[i + 1] == "{")
                        {
                            if (playedCardAssumed)
                            {
                                skippingFailedIf = false;
                                failedIfLevels = sectionLevel;
                                nextSkipState = false;
                            }
                            else
                            {
                                skippingFailedIf = true;
                                failedIfLevels = sectionLevel;
                                nextSkipState = true;
                            }
                        }
                        else
                        {
                            yield return StartCoroutine(player.game.CheckQueue());
                        }
                    }

                    // PlayEvent follows the same path for an event card. It is found by name among
                    // the events in hand and played with player.PlayEvent, with no slot choice
                    // here. The optional block and CheckQueue are handled the same way as for
                    // plays.
                    if (commandFunction == MainPhaseFunction.PlayEvent)
                    {
                        string cardName = RemoveEscapeCharactersFromCardName(commandParameters).Trim();

                        DeckCard playedCard = null;
                        bool playedCardAssumed = false;
                        foreach (DeckCard handCard in player.hand.GetContents())
                        {
                            if ((handCard.name.ToLower() == cardName.ToLower()) && handCard.IsEvent())
                            {
                                playedCard = handCard;
                            }
                        }

                        if (playedCard && playedCard.CanPlayFromHand())
                        {
                            yield return StartCoroutine(player.PlayEvent(playedCard));

                            playedCardAssumed = true;
                            PlayTarget = playedCard;
                        }

                        if (!playedCardAssumed)
                        {
                            PlayTarget = null;
                        }

                        if (AIFileLines[i + 1] == "{")
                        {
                            if (playedCardAssumed)
                            {
                                skippingFailedIf = false;
                                failedIfLevels = sectionLevel;
                                nextSkipState = false;
                            }
                            else
                            {
                                skippingFailedIf = true;
                                failedIfLevels = sectionLevel;
                                nextSkipState = true;
                            }
                        }
                        else
                        {
                            yield return StartCoroutine(player.game.CheckQueue());
                        }
                    }

                    // Adds to tempReservedStock, which starts at 0 in each pass. For example,
                    // TempReserveStock(2) twice gives 4 until ResetTempReserve sets it back to 0.
                    // A parameter that is not an integer is warned about and adds nothing.
                    if (commandFunction == MainPhaseFunction.TempReserveStock)
                    {
                        int tempReserveCount;
                        if (int.TryParse(commandParameters, out tempReserveCount))
                        {
                            tempReservedStock += tempReserveCount;
                        }
                        else
                        {
                            Debug.LogWarning("TempReserveStock must have 1 integer parameter.");
                        }
                    }

                    if (commandFunction == MainPhaseFunction.ResetTempReserve)
                    {
                        tempReservedStock = 0;
                    }

                    // KeepBackstage keeps a list of at most two stage cards named by the script.
                    if (commandFunction == MainPhaseFunction.KeepBackstage)
                    {
                        string cardName = RemoveEscapeCharactersFromCardName(commandParameters).Trim();

                        // Held cards that have left the stage are pruned first, so they do not
                        // take one of the two places.
                        foreach (DeckCard card in heldBackstage.ToArray())
                        {
                            if (!card.onStage)
                            {
                                heldBackstage.Remove(card);
                            }
                        }

                        DeckCard backstageCard = null;

                        // The last stage card with the name that is not already held is picked, so
                        // repeating KeepBackstage with the same name can add another copy.
                        foreach (DeckCard stageCard in player.GetCardsInLocation(GameLocation.Stage))
                        {
                            if (stageCard.name.ToLower() == cardName.ToLower())
                            {
                                if (!heldBackstage.Contains(stageCard))
                                {
                                    backstageCard = stageCard;
                                }
                            }
                        }

                        if (backstageCard != null)
                        {
                            heldBackstage.Add(backstageCard);

                            // With three cards held, the one with the lowest Backstage value is
                            // dropped, each card scored against the stage without itself. Example:
                            // scores 50, 20 and 80 drop the card scoring 20. On a tie, the first
                            // one in list order goes.
                            if (heldBackstage.Count > 2)
                            {
                                DeckCard leastBackstagePlayedCard = null;
                                int leastBackstageScore = int.MaxValue;

                                foreach (DeckCard card in heldBackstage)
                                {
                                    List<DeckCard> cardsOnStage = player.GetCardsInLocation(GameLocation.Stage);
                                    cardsOnStage.Remove(card);

                                    int score = GetValueFromCard(card, CardValue.Backstage, cardsOnStage);
                                    if (score < leastBackstageScore)
                                    {
                                        leastBackstageScore = score;
                                        leastBackstagePlayedCard = card;
                                    }
                                }

                                heldBackstage.Remove(leastBackstagePlayedCard);
                            }
                        }
                    }

                    // Act takes two parameters, an act number and a card name. Fewer than two
                    // parameters, or a first parameter that is not an integer, is only logged as
                    // an error.
                    if (commandFunction == MainPhaseFunction.Act)
                    {
                        var commandParams = SplitAtCommas(commandParameters);
                        if (commandParams.Count >= 2)
                        {
                            int actNumber;

                            if (int.TryParse(commandParams[0], out actNumber))
                            {
                                string cardName = RemoveEscapeCharactersFromCardName(commandParams[1]);

                                // Stage cards are tried in order, comparing names with the case
                                // ignored; the name here is not trimmed.
                                foreach (DeckCard stageCard in player.GetCardsInLocation(GameLocation.Stage))
                                {
                                    if (stageCard.name.ToLower() == cardName.ToLower())
                                    {
                                        List<CardAction> actList = stageCard.GetActionList(false, player);
                                        CardAction desiredAct = null;

                                        foreach (CardAction act in actList)
                                        {
                                            if (act.actionType == CardActionType.UseAct)
                                            {
                                                // The script's number is one less than the act's
                                                // actNumber, so Act(0, Name) picks the UseAct action
                                                // whose actNumber is 1.
                                                if (act.actNumber - 1 == actNumber)
                                                {
                                                    desiredAct = act;
                                                }
                                            }
                                        }

                                        // A copy without the wanted act is passed over, but the
                                        // first copy that has it ends the search, whether
                                        // MayUseAct allows the act or not. A used act is recorded
                                        // before it runs, and the card becomes PlayTarget.
                                        if (desiredAct != null)
                                        {
                                            Debug.Log("Using act " + actNumber + " of card " + stageCard.name);
                                            if (MayUseAct(stageCard, actNumber))
                                            {
                                                RecordActUsage(stageCard.name, actNumber);
                                                yield return StartCoroutine(player.UseAct(stageCard, desiredAct.actEffect));
                                                PlayTarget = stageCard;
                                                break;
                                            }
                                            else
                                            {
                                                Debug.Log("Act blocked by MayUseAct");
                                                break; // only use the first copy of the card
                                                    // This matters because of per turn usage checks.
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                Debug.LogError("First parameter of Act must be an integer in " + line);
                            }
                        }
                        else
                        {
                            Debug.LogError("Act requires 2 parameters, (act number, card name) in " + line);
                        }

                    }

                    // Plans the first climax in hand whose name equals the raw parameter text,
                    // ignoring case. No escape characters are removed for this comparison.
                    if (commandFunction == MainPhaseFunction.PlanClimax)
                    {
                        foreach (DeckCard handCard in player.hand.GetContents())
                        {
                            if (handCard.IsClimax())
                            {
                                if (handCard.name.ToLower() == commandParameters.ToLower())
                                {
                                    Debug.Log("Main phase function made " + handCard.name + " the planned climax.");
                                    PlanClimax(handCard);
                                    break;
                                }
                            }
                        }
                    }

                    // Names are stored lowercased in plannedSearchTargets, which this pass cleared
                    // at its start. DoSearchActs runs when the script asks for it here, and again
                    // after attack planning.
                    if (commandFunction == MainPhaseFunction.SearchTarget)
                    {
                        string cardName = RemoveEscapeCharactersFromCardName(commandParameters).Trim();
                        plannedSearchTargets.Add(cardName.ToLower());
                    }

                    if (commandFunction == MainPhaseFunction.DoSearchActs)
                    {
                        yield return StartCoroutine(DoSearchActs());
                    }

                    // Counts standing stage cards that are not planned attackers and have an
                    // AttackPriority value of 500 or less. With fewer than two,
                    // PlayGenericRestTarget runs. Example: three such cards valued 200, 700 and
                    // 900 give a count of 1, so it runs.
                    if (commandFunction == MainPhaseFunction.PlayRestTarget)
                    {
                        int cardsOnStage = 0;
                        List<DeckCard> stageCard = player.GetCardsInLocation(GameLocation.Stage);

                        foreach (DeckCard card in stageCard)
                        {
                            if (!plannedAttackers.Contains(card) && card.position == CardPosition.Stand)
                            {
                                if (GetValueFromCard(card, CardValue.AttackPriority, stageCard) <= 500)
                                {
                                    cardsOnStage += 1;
                                }
                            }
                        }

                        if (cardsOnStage < 2)
                        {
                            yield return StartCoroutine(PlayGenericRestTarget());
                        }
                    }

                    if (commandFunction == MainPhaseFunction.Strategy)
                    {
                        var commandParams = SplitAtCommas(commandParameters);

                        // The first parameter is parsed into currentStrategy with case mattering.
                        // If it does not parse, Enum.TryParse sets currentStrategy to the enum's
                        // zero value. An optional second parameter, with escape characters
                        // removed, goes to strategyString.
                        Enum.TryParse(commandParams[0], out currentStrategy);
                        if (commandParams.Count > 1)
                        {
                            strategyString = RemoveEscapeCharactersFromCardName(commandParams[1]);
                        }

                        Debug.Log("Strategy set to " + currentStrategy);
                    }
                }

                else
                {
                    Debug.LogWarning("No MainPhaseFunction named " + line.Substring(0, parenthesesIndex) + " was found. in " + line);
                }
            }

            else
            {
                // A line without a command is read as an assignment, "name = expression". Every
                // user variable whose name matches, ignoring case, gets the value of
                // EvaluateNumber on the right-hand side. A line with neither a command nor an "="
                // after index 0 is ignored.
                int equalsIndex = line.IndexOf('=');

                if (equalsIndex > 0)
                {
                    string variableNameString = line.Substring(0, equalsIndex).Trim();

                    foreach (AIFileVariable variable in userVariables)
                    {
                        if (variableNameString.ToLower() == variable.name.ToLower())
                        {
                            variable.value = EvaluateNumber(line.Substring(equalsIndex + 1).Trim());
                        }
                    }
                }
            }
        }

        // Backstage section

        Debug.Log("Done parsing the main phase section.");

        // Two-second pause between the scripted part and the fixed backstage, attack and climax
        // planning.
        yield return new WaitForSeconds(2.0f);

        // Default order in which the two backstage slots receive the two best candidates. It is
        // replaced below whenever this section runs.
        CardZone[] playFromHandZones = new CardZone[2]
        {
            player.leftBackstage,
            player.rightBackstage
        };

        // Taken once. onStage is the card list passed to every GetValueFromCard below, even after
        // later plays have changed the stage.
        List<DeckCard> onStage = player.GetCardsInLocation(GameLocation.Stage);
        List<DeckCard> backstage = player.GetCardsInLocation(GameLocation.BackStage);

        // Runs only while fewer than two cards are backstage. Candidates are all stage cards plus
        // hand characters that can be played; the filter below keeps only those for which
        // CanPlayFromHand is true.
        if (backstage.Count < 2)
        {
            List<DeckCard> candidates = player.GetCardsInLocation(GameLocation.Stage);

            foreach (DeckCard card in player.hand.GetContents())
            {
                if (card.IsCharacter() && card.CanPlayFromHand())
                {
                    candidates.Add(card);
                }
            }

            // The opponent's center sets which slot is filled first. With both of its sides
            // occupied, the left backstage comes first when the opponent's right center is
            // stronger (3000 against 2500 gives left, then right); otherwise the right comes
            // first. With only its right side occupied, left comes first. With its right side
            // empty, right comes first.
            if (player.opponent.rightCenterStage.topCard)
            {
                if (player.opponent.leftCenterStage.topCard)
                {
                    if (player.opponent.rightCenterStage.topCard.GetPower() > player.opponent.leftCenterStage.topCard.GetPower())
                    {
                        playFromHandZones = new CardZone[2] { player.leftBackstage, player.rightBackstage };
                    }
                    else
                    {
                        playFromHandZones = new CardZone[2] { player.rightBackstage, player.leftBackstage };
                    }
                }
                else
                {
                    playFromHandZones = new CardZone[2] { player.leftBackstage, player.rightBackstage };
                }
            }
            else
            {
                playFromHandZones = new CardZone[2] { player.rightBackstage, player.leftBackstage };
            }


            // Candidates are ranked by Hand value, then CounterBlastPriority, then at random. The
            // first ranked goes to playFromHandZones[0] and the second to [1].
            DeckCard[] sortedOptions = candidates.Where(a => a.CanPlayFromHand()).OrderByDescending(b => GetValueFromCard(b, CardValue.Hand, onStage)).ThenByDescending(c => GetValueFromCard(c, CardValue.CounterBlastPriority, onStage)).ThenBy(d => UnityEngine.Random.value).ToArray();

            for (int i = 0; i < 2; i++)
            {
                if (sortedOptions.Length > i)
                {
                    // A stage card is swapped into its slot only if it is not already there. A
                    // hand card is paid for and then placed. CheckQueue follows each move.
                    if (sortedOptions[i].onStage)
                    {
                        if (sortedOptions[i].location != playFromHandZones[i])
                        {
                            yield return StartCoroutine(CardZone.SwapContents(sortedOptions[i].location, playFromHandZones[i]));
                            yield return StartCoroutine(player.game.CheckQueue());
                        }
                    }
                    else
                    {
                        Debug.Log("Playing character in the backstage section. " + sortedOptions[i].name);

                        yield return StartCoroutine(player.PayStock(sortedOptions[i].GetCost()));
                        yield return StartCoroutine(player.PlaceCardOnStage(sortedOptions[i], playFromHandZones[i]));

                        yield return StartCoroutine(player.game.CheckQueue());
                    }
                }
            }
        }

        Debug.Log("Done with backstage section");

        // On the first turn, the only goal is a standing card in center stage. If none exists, one
        // character is played or moved to center and recorded as a planned attacker.
        if (player.game.firstTurn)
        {
            bool playedCharacter = false;
            foreach (DeckCard card in player.GetCardsInLocation(GameLocation.CenterStage))
            {
                if (card.position == CardPosition.Stand)
                {
                    playedCharacter = true;
                }
            }

            if (!playedCharacter)
            {
                List<DeckCard> characters = player.GetCardsInLocation(GameLocation.Hand);

                // The hand character with the highest PlayOnFirstTurn value is chosen; a random
                // order breaks ties. It is paid for and placed in the first zone of zoneOptions.
                IOrderedEnumerable<DeckCard> onStageOptions = characters.Where(a => a.IsCharacter() && a.CanPlayFromHand())
                    .OrderByDescending(b => GetValueFromCard(b, CardValue.PlayOnFirstTurn, onStage))
                    .ThenBy(c => UnityEngine.Random.value);

                if (onStageOptions.Count() > 0)
                {
                    DeckCard targetCard = onStageOptions.First();
                    IOrderedEnumerable<CardZone> zoneOptions =
                        stageZones.OrderByDescending(d => GetValueFromCard(targetCard, CardValue.StagePriorityHand, onStage))
                        .ThenBy(e => UnityEngine.Random.value);

                    CardZone chosenZone = zoneOptions.First();

                    yield return StartCoroutine(player.PayStock(targetCard.GetCost()));
                    yield return StartCoroutine(player.PlaceCardOnStage(targetCard, chosenZone));

                    Debug.Log("Playing character as attacker on first turn. " + targetCard.name);
                    // stageZones.IndexOf maps the chosen zone to plannedAttackers slot 0, 1 or 2
                    // (left, middle or right).
                    plannedAttackers[stageZones.IndexOf(chosenZone)] = targetCard;
                }
                else
                {
                    // With no playable hand character, a backstage character is swapped into
                    // center instead: the one with the lowest PlayOnFirstTurn value. A swap pays
                    // no stock and is not followed by CheckQueue here.
                    List<DeckCard> backstageCharacters = player.GetCardsInLocation(GameLocation.BackStage);

                    IOrderedEnumerable<DeckCard> versatileOptions = backstageCharacters.Where(a => a.IsCharacter())
                        .OrderBy(b => GetValueFromCard(b, CardValue.PlayOnFirstTurn, onStage));

                    if (versatileOptions.Count() > 0)
                    {
                        DeckCard targetCard = versatileOptions.First();
                        IOrderedEnumerable<CardZone> zoneOptions = stageZones.OrderByDescending
                            (d => GetValueFromCard(targetCard, CardValue.StagePriorityBackstage, onStage))
                            .ThenBy(e => UnityEngine.Random.value);

                        CardZone chosenZone = zoneOptions.First();
                        yield return StartCoroutine(CardZone.SwapContents(targetCard.location, chosenZone));

                        plannedAttackers[stageZones.IndexOf(chosenZone)] = targetCard;
                    }
                }
            }
        }
        else
        {
            // Each of the opponent's center zones is analysed with a number that indexes
            // plannedAttackers: opponent's right is 0, middle is 1 and left is 2. These match this
            // player's left, middle and right in stageZones.
            DefendingCardZoneData[] defenders = new DefendingCardZoneData[3]
            {
                AnalizeOpponentZoneForAttack(player.opponent.rightCenterStage, 0),
                AnalizeOpponentZoneForAttack(player.opponent.middleCenterStage, 1),
                AnalizeOpponentZoneForAttack(player.opponent.leftCenterStage, 2),
            };

            // netOppBackup is the largest single backup the opponent could add from hand cards
            // whose location is knowable, not a sum. For each such card it is the card's
            // backupValue plus any GainPower amounts in its auto effects labelled
            // UseThisCardsBackup.
            int netOppBackup = 0;
            foreach (DeckCard card in player.opponent.hand.GetContents())
            {
                if (card.locationIsKnowable)
                {
                    if (card.backupValue > 0)
                    {
                        int backupValue = card.backupValue;

                        foreach (CardEffect effect in card.GetAutoEffects())
                        {
                            if (effect.HasLabel(AutoEffectLabel.UseThisCardsBackup))
                            {
                                foreach (string line in effect.lines)
                                {
                                    string cleanLine = line.Trim();
                                    if (cleanLine.StartsWith("GainPower", true, null))
                                    {
                                        // Substring(10) skips "GainPower" and one separator
                                        // character. "GainPower 500" yields 500. Example: cards of
                                        // 1000 (with GainPower 500) and 2000 give 1500 and 2000,
                                        // so netOppBackup is 2000.
                                        if (int.TryParse(cleanLine.Substring(10).Trim(), out int powerBonus))
                                        {
                                            backupValue += powerBonus;
                                        }
                                    }
                                }
                            }
                        }


                        if (backupValue > netOppBackup)
                        {
                            netOppBackup = backupValue;
                        }
                    }
                }
            }


            // Zones are handled in descending GetZoneReversePriority order, with ties broken at
            // random. A zone that gets an attacker is removed from this list, so steps 7-9 below
            // see only the rest.
            List<DefendingCardZoneData> zones = defenders.OrderByDescending(d => GetZoneReversePriority(d)).ThenBy(e => UnityEngine.Random.value).ToList();

            foreach (DefendingCardZoneData data in zones.ToArray())
            {
                // Zones with an attacker already planned are left as they are.
                if (plannedAttackers[data.zoneNumber] == null)
                {
                    DeckCard cardToAttackWith = null;

                    // Stage candidates must be standing, not already planned as attacker or
                    // backstage, and free of CannotMove and CannotAttack. Hand candidates are
                    // characters that CanPlayFromHand.
                    List<DeckCard> possibleAttackers = new List<DeckCard>();

                    foreach (DeckCard tempStage in player.GetCardsInLocation(GameLocation.Stage))
                    {
                        if (!plannedAttackers.Contains(tempStage))
                        {
                            if (tempStage.position == CardPosition.Stand)
                            {
                                if (!plannedBackstage.Contains(tempStage))
                                {
                                    if (!tempStage.HasAppliedEffect(AppliedEffectType.CannotMove))
                                    {
                                        if (!tempStage.HasAppliedEffect(AppliedEffectType.CannotAttack))
                                        {
                                            possibleAttackers.Add(tempStage);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    foreach (DeckCard tempStage in player.GetCardsInLocation(GameLocation.Hand))
                    {
                        if (tempStage.IsCharacter() && tempStage.CanPlayFromHand())
                        {
                            possibleAttackers.Add(tempStage);
                        }
                    }

                    if (data.character)
                    {
                        List<BuffSource> playInPlaceList = new List<BuffSource>();

                        bool notReversableByCost0 = false;
                        bool cost0Bomb = false;
                        int levelBomb = -1;
                        bool earlyPlayBomb = false;

                        // Cost0Bomb sets the wanted attacker level to 0 instead of the defender's
                        // level plus one.
                        foreach (ZoneTagAndInt tagCombo in data.zoneTags)
                        {
                            if (tagCombo.tag == ZoneTag.CannotBeReversedByCost0)
                                notReversableByCost0 = true;

                            if (tagCombo.tag == ZoneTag.Cost0Bomb)
                                cost0Bomb = true;

                            if (tagCombo.tag == ZoneTag.LevelBomb)
                                levelBomb = tagCombo.value;

                            if (tagCombo.tag == ZoneTag.EarlyPlayBomb)
                                earlyPlayBomb = true;
                        }

                        // These three lists run parallel to possibleAttackers and are read through
                        // IndexOf. A hand card uses its printed identity level, a stage card its
                        // current level.
                        List<int> predictedPowerInSlot = new List<int>();
                        List<int> maxPowerIncreaseInSlot = new List<int>();
                        List<int> predictedLevelInSlot = new List<int>();
                        foreach (DeckCard tempStage in possibleAttackers)
                        {
                            predictedPowerInSlot.Add(PredictPowerInSlot(tempStage, data.attackerZone));
                            maxPowerIncreaseInSlot.Add(GetMaxPowerIncrease(tempStage, data.attackerZone));

                            predictedLevelInSlot.Add(tempStage.onStage ? tempStage.GetLevel() : tempStage.GetIdentity().level);
                        }

                        // Priority 1: beats the defender's power plus netOppBackup and has exactly
                        // the wanted level. Example: a defender of 5000 at level 1 with backup
                        // 1500 needs power above 6500 and level 2. Ranked by LevelUpPriority, then
                        // power.
                        IOrderedEnumerable<DeckCard> challenge = possibleAttackers.Where(
                            a => predictedPowerInSlot[possibleAttackers.IndexOf(a)] > (data.power + netOppBackup)
                            && predictedLevelInSlot[possibleAttackers.IndexOf(a)] == ((cost0Bomb == false) ? data.level + 1 : 0))
                            .OrderByDescending(b => GetValueFromCard(b, CardValue.LevelUpPriority, onStage))
                            .ThenByDescending(c => predictedPowerInSlot[possibleAttackers.IndexOf(c)]);

                        if (challenge.Count() > 0)
                        {
                            cardToAttackWith = challenge.First();
                            Debug.Log("Chose with 1st priority.");
                        }

                        if (cardToAttackWith == null)
                        {
                            // Priority 2: still beats power plus backup, but either has no power
                            // headroom in this slot or lacks the wanted level. For a character,
                            // its current level must also equal its printed level. Ranked by
                            // DeckSearchPriority, then power.
                            IOrderedEnumerable<DeckCard> untap = possibleAttackers.Where(
                                a => predictedPowerInSlot[possibleAttackers.IndexOf(a)] > (data.power + netOppBackup)
                                && ((maxPowerIncreaseInSlot[possibleAttackers.IndexOf(a)] == 0)
                                || predictedLevelInSlot[possibleAttackers.IndexOf(a)] != ((cost0Bomb == false) ? data.level + 1 : 0))
                                && ((a.IsCharacter() == false) || a.GetIdentity().level == a.GetLevel()))
                                .OrderByDescending(b => GetValueFromCard(b, CardValue.DeckSearchPriority, onStage))
                                .ThenByDescending(c => predictedPowerInSlot[possibleAttackers.IndexOf(c)]);

                            if (untap.Count() > 0)
                            {
                                cardToAttackWith = untap.First();

                                // The amount passed is defender power minus the attacker's
                                // predicted power and backup. Example: 5000 − (7000 + 1500) =
                                // −3500.
                                foreach (BuffSource buff in CreateBuffSourcePlan(cardToAttackWith, data.attackerZone, data.power - (predictedPowerInSlot[possibleAttackers.IndexOf(
                                    cardToAttackWith)] + netOppBackup), out int supportPowerMissing))
                                {
                                    playInPlaceList.Add(buff);
                                }

                                Debug.Log("Chose with 2nd priority.");
                            }
                        }

                        if (cardToAttackWith == null) // win with the help of buffs
                        {
                            // Priority 3: wins once buffed to its maximum. Ranked by
                            // AttackPriority, then wanted level, then headroom, then power, then
                            // Hand value.
                            IOrderedEnumerable<DeckCard> buffable = possibleAttackers.Where(
                                a => predictedPowerInSlot[possibleAttackers.IndexOf(a)] + maxPowerIncreaseInSlot[possibleAttackers.IndexOf(a)] > (data.power + netOppBackup))
                                .OrderByDescending(b => GetValueFromCard(b, CardValue.AttackPriority, onStage))
                                .ThenByDescending(c => (predictedLevelInSlot[possibleAttackers.IndexOf(c)] == ((cost0Bomb == false) ? data.level + 1 : 0)) ? 1 : 0)
                                .ThenByDescending(d => maxPowerIncreaseInSlot[possibleAttackers.IndexOf(d)])
                                .ThenByDescending(e => predictedPowerInSlot[possibleAttackers.IndexOf(e)])
                                .ThenByDescending(f => GetValueFromCard(f, CardValue.Hand, onStage));

                            if (buffable.Count() > 0)
                            {
                                cardToAttackWith = buffable.First();

                                // Buffs are planned only when the attacker's own power does not
                                // already win, and only for the gap. Example: 5000 + 1000 − 5500 =
                                // 500.
                                if (predictedPowerInSlot[possibleAttackers.IndexOf(cardToAttackWith)] <= data.power + netOppBackup)
                                {
                                    foreach (BuffSource buff in CreateBuffSourcePlan(cardToAttackWith, data.attackerZone, data.power + netOppBackup - predictedPowerInSlot[possibleAttackers.IndexOf(
                                        cardToAttackWith)], out int buffPowerMissing))
                                    {
                                        playInPlaceList.Add(buff);
                                    }
                                }

                                Debug.Log("Chose with 3rd priority.");
                            }
                        }

                        if (cardToAttackWith == null) // attack with a higher level character
                        {
                            // Priority 4: any candidate of higher level than the defender, highest
                            // backupValue first.
                            IOrderedEnumerable<DeckCard> higherLevel = possibleAttackers.Where(
                                a => (a.onStage ? a.GetLevel() : a.GetIdentity().level) > data.level)
                                .OrderByDescending(b => b.backupValue);

                            if (higherLevel.Count() > 0)
                            {
                                cardToAttackWith = higherLevel.First();
                                Debug.Log("Chose with 4th priority.");
                            }
                        }

                        // Priority 5, used only when the opponent has visible backup: beats the
                        // defender's power alone, strongest first.
                        if ((cardToAttackWith == null) && (netOppBackup > 0)) // win unless the opponent uses backup
                        {
                            IOrderedEnumerable<DeckCard> beatsWithoutBackup = possibleAttackers.Where(
                                a => predictedPowerInSlot[possibleAttackers.IndexOf(a)] > data.power)
                                .OrderByDescending(b => predictedPowerInSlot[possibleAttackers.IndexOf(b)])
                                .ThenByDescending(c => GetValueFromCard(c, CardValue.AttackPriority, onStage));

                            if (beatsWithoutBackup.Count() > 0)
                            {
                                cardToAttackWith = beatsWithoutBackup.First();
                                Debug.Log("Chose with 5th priority.");
                            }
                        }

                        if (cardToAttackWith == null)
                        {
                            // Priority 6: any candidate with a positive ComboPriority value,
                            // ranked by AttackPriority.
                            IOrderedEnumerable<DeckCard> twiceLevel = possibleAttackers.Where(a => GetValueFromCard(a, CardValue.ComboPriority, onStage) > 0)
                                .OrderByDescending(b => GetValueFromCard(b, CardValue.AttackPriority, onStage));

                            if (twiceLevel.Count() > 0)
                            {
                                cardToAttackWith = twiceLevel.First();
                                Debug.Log("Chose with 6th priority.");
                            }
                        }
                    }
                    else // no target on this attack, just play the highest priority attacker.
                    {
                        // With no defender in the zone, the best character by AttackPriority and
                        // then Hand value attacks directly.
                        IOrderedEnumerable<DeckCard> directAttackers = possibleAttackers.Where(
                            a => a.IsCharacter())
                            .OrderByDescending(b => GetValueFromCard(b, CardValue.AttackPriority, onStage))
                            .ThenByDescending(c => GetValueFromCard(c, CardValue.Hand, onStage));

                        if (directAttackers.Count() > 0)
                        {
                            Debug.Log("Chose card for direct attacking.");
                            cardToAttackWith = directAttackers.First();
                        }
                    }

                    // A hand card is played into the attacker zone, and a stage card is swapped
                    // into it.
                    if (cardToAttackWith != null)
                    {
                        // SET UP PLANNED ATTACK

                        if (cardToAttackWith.location == cardToAttackWith.Networkowner.hand)
                        {
                            // With no open stage position, the card overplays
                            // ChooseOverplayTarget's pick and is then swapped into the attacker
                            // zone if it landed elsewhere. If nothing is picked, only a warning is
                            // logged.
                            if (player.GetOpenStagePositions().Count == 0)
                            {
                                DeckCard playTarget = ChooseOverplayTarget(null, cardToAttackWith);

                                if (playTarget != null)
                                {
                                    Debug.Log("Playing character in step 1-6. (overplay) " + cardToAttackWith.name);
                                    yield return StartCoroutine(player.PayStock(cardToAttackWith.GetCost()));
                                    yield return StartCoroutine(player.PlaceCardOnStage(cardToAttackWith, playTarget.location));
                                    yield return StartCoroutine(player.game.CheckQueue());

                                    if (cardToAttackWith.location != data.attackerZone)
                                    {
                                        yield return StartCoroutine(CardZone.SwapContents(cardToAttackWith.location, data.attackerZone));
                                    }
                                }
                                else
                                {
                                    Debug.LogWarning("The AI cannot choose a character to overplay in order to play " + cardToAttackWith.name);
                                }
                            }
                            else
                            {
                                // With a free position, whatever occupies the attacker zone is
                                // first moved to the first open position, so the new card goes
                                // straight into the zone.
                                if (data.attackerZone.size > 0)
                                {
                                    yield return StartCoroutine(CardZone.SwapContents(data.attackerZone, player.GetOpenStagePositions()[0]));
                                }

                                Debug.Log("Playing character in step 1-6. " + cardToAttackWith.name);
                                yield return StartCoroutine(player.PayStock(cardToAttackWith.GetCost()));
                                yield return StartCoroutine(player.PlaceCardOnStage(cardToAttackWith, data.attackerZone));
                            }
                        }
                        else
                        {
                            if (data.attackerZone != cardToAttackWith.location)
                            {
                                yield return StartCoroutine(CardZone.SwapContents(data.attackerZone, cardToAttackWith.location));

                                Debug.Log("Chose character on stage as attacker in step 1-6. " + cardToAttackWith.name);
                            }
                        }

                        // Recording the attacker also removes it from later candidate lists, which
                        // exclude plannedAttackers.Contains. CheckQueue then settles the moves
                        // before buffs are activated.
                        plannedAttackers[data.zoneNumber] = cardToAttackWith;
                        yield return StartCoroutine(player.game.CheckQueue());

                        // Planned buffs are activated for this attacker in three passes, each over
                        // a copy so entries can be removed while looping. Sources whose owner is
                        // on stage go first. Next come off-stage sources of timings other than
                        // Assist, OnAttack, GlobalCont, OnClimaxPlay and StartClimaxPhase. Last
                        // come off-stage sources with one of those five timings.
                        foreach (BuffSource buff in plannedBuffSources.ToArray())
                        {
                            if (buff.effectOwner.onStage)
                            {
                                yield return StartCoroutine(ActivateBuffSource(buff, cardToAttackWith));
                                plannedBuffSources.Remove(buff);
                            }
                        }

                        foreach (BuffSource buff in plannedBuffSources.ToArray())
                        {
                            if (!buff.effectOwner.onStage)
                            {
                                if (buff.timing != BuffTiming.Assist && buff.timing != BuffTiming.OnAttack && buff.timing != BuffTiming.GlobalCont && buff.timing != BuffTiming.OnClimaxPlay && buff.timing != BuffTiming.StartClimaxPhase)
                                {
                                    yield return StartCoroutine(ActivateBuffSource(buff, cardToAttackWith));
                                    plannedBuffSources.Remove(buff);
                                }
                            }
                        }

                        foreach (BuffSource buff in plannedBuffSources.ToArray())
                        {
                            if (!buff.effectOwner.onStage)
                            {
                                if (buff.timing == BuffTiming.Assist || buff.timing == BuffTiming.OnAttack || buff.timing == BuffTiming.GlobalCont || buff.timing == BuffTiming.OnClimaxPlay || buff.timing == BuffTiming.StartClimaxPhase)
                                {
                                    yield return StartCoroutine(ActivateBuffSource(buff, cardToAttackWith));
                                    plannedBuffSources.Remove(buff);
                                }
                            }
                        }

                        // Removing the zone keeps steps 7-9 from choosing for it again.
                        zones.Remove(data);
                    }
                }
            }

            // Search acts run once the first attacker choices are made. Afterwards, any planned
            // attacker that is now rested is cleared from the plan.
            yield return StartCoroutine(DoSearchActs());

            for (int i = 0; i < 3; i++)
            {
                if ((plannedAttackers[i] != null) && (plannedAttackers[i].position == CardPosition.Rest))
                {
                    plannedAttackers[i] = null;
                }
            }

            // Steps 7-9 revisit only defended zones still without an attacker, with fresh
            // candidate lists. Backup is no longer added to the defender's power here.
            foreach (DefendingCardZoneData data in zones.ToArray())
            {
                if (plannedAttackers[data.zoneNumber] == null && data.character)
                {
                    DeckCard cardToAttackWith = null;

                    List<BuffSource> playInPlaceList = new List<BuffSource>();

                    List<DeckCard> possibleAttackers = new List<DeckCard>();

                    foreach (DeckCard tempStage in player.GetCardsInLocation(GameLocation.Stage))
                    {
                        if (!plannedAttackers.Contains(tempStage))
                        {
                            if (tempStage.position == CardPosition.Stand)
                            {
                                if (!plannedBackstage.Contains(tempStage))
                                {
                                    if (!tempStage.HasAppliedEffect(AppliedEffectType.CannotMove))
                                    {
                                        if (!tempStage.HasAppliedEffect(AppliedEffectType.CannotAttack))
                                        {
                                            possibleAttackers.Add(tempStage);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    foreach (DeckCard tempStage in player.GetCardsInLocation(GameLocation.Hand))
                    {
                        if (tempStage.IsCharacter() && tempStage.CanPlayFromHand())
                        {
                            possibleAttackers.Add(tempStage);
                        }
                    }

                    List<int> predictedPowerInSlot = new List<int>();
                    List<int> maxPowerIncreaseInSlot = new List<int>();
                    List<int> predictedLevelInSlot = new List<int>();
                    foreach (DeckCard tempStage in possibleAttackers)
                    {
                        predictedPowerInSlot.Add(PredictPowerInSlot(tempStage, data.attackerZone));
                        maxPowerIncreaseInSlot.Add(GetMaxPowerIncrease(tempStage, data.attackerZone));

                        predictedLevelInSlot.Add(tempStage.onStage ? tempStage.GetLevel() : tempStage.GetIdentity().level);
                    }

                    // Step 7: wins once buffed to its maximum, ranked by AutoAttack value. Buffs
                    // are planned when it has headroom, for defender power minus predicted power.
                    // Example: 5000 − 4500 = 500.
                    List<DeckCard> options7 = possibleAttackers.Where(x =>
                        predictedPowerInSlot[possibleAttackers.IndexOf(x)] + maxPowerIncreaseInSlot[possibleAttackers.IndexOf(x)] > data.power).ToList();

                    IOrderedEnumerable<DeckCard> sortedOptions7 = options7
                        .OrderByDescending(y => GetValueFromCard(y, CardValue.AutoAttack, onStage));

                    if (sortedOptions7.Count() > 0)
                    {
                        cardToAttackWith = sortedOptions7.First();
                        Debug.Log("Playing " + cardToAttackWith.name + " in step 7.");

                        if (maxPowerIncreaseInSlot[possibleAttackers.IndexOf(cardToAttackWith)] > 0)
                        {
                            int ignore;
                            foreach (BuffSource source in CreateBuffSourcePlan(cardToAttackWith, data.attackerZone, data.power - predictedPowerInSlot[possibleAttackers.IndexOf(
                                cardToAttackWith)], out ignore))
                            {
                                playInPlaceList.Add(source);
                            }
                        }
                    }

                    if (cardToAttackWith == null)
                    {
                        // Step 8: level at least the defender's, stage cards before hand cards,
                        // then by Backstage value.
                        List<DeckCard> options8 = possibleAttackers.Where
                        (a => (a.onStage ? a.GetLevel() : a.GetIdentity().level) >= data.level).ToList();

                        IOrderedEnumerable<DeckCard> sortedOptions8 = options8
                            .OrderByDescending(y => y.onStage ? 1 : 0)
                            .ThenByDescending(z => GetValueFromCard(z, CardValue.Backstage, onStage));

                        if (sortedOptions8.Count() > 0)
                        {
                            cardToAttackWith = sortedOptions8.First();
                            Debug.Log("Playing " + cardToAttackWith.name + " in step 8.");
                        }
                    }

                    if (cardToAttackWith == null)
                    {
                        // Step 9: any remaining candidate, ranked by Stock value, then stage
                        // before hand.
                        IOrderedEnumerable<DeckCard> sortedOptions9 = possibleAttackers
                            .OrderByDescending(y => GetValueFromCard(y, CardValue.Stock, onStage))
                            .ThenByDescending(z => z.onStage ? 1 : 0);

                        if (sortedOptions9.Count() > 0)
                        {
                            cardToAttackWith = sortedOptions9.First();
                            Debug.Log("Playing " + cardToAttackWith.name + " in step 9.");
                        }
                    }

                    // Same setup and three-pass buff activation as for priorities 1-6.
                    if (cardToAttackWith != null)
                    {
                        // SET UP PLANNED ATTACK

                        if (cardToAttackWith.location == cardToAttackWith.Networkowner.hand)
                        {
                            if (player.GetOpenStagePositions().Count == 0)
                            {
                                DeckCard playTarget = ChooseOverplayTarget(null, cardToAttackWith);

                                if (playTarget != null)
                                {
                                    yield return StartCoroutine(player.PayStock(cardToAttackWith.GetCost()));
                                    yield return StartCoroutine(player.PlaceCardOnStage(cardToAttackWith, playTarget.location));

                                    Debug.Log("Playing character in step 7-9. (Overplay) " + cardToAttackWith.name);
                                    yield return StartCoroutine(player.game.CheckQueue());

                                    if (cardToAttackWith.location != data.attackerZone)
                                    {
                                        yield return StartCoroutine(CardZone.SwapContents(cardToAttackWith.location, data.attackerZone));
                                    }
                                }
                                else
                                {
                                    Debug.LogWarning("The AI cannot choose a character to overplay in order to play " + cardToAttackWith.name);
                                }
                            }
                            else
                            {
                                if (data.attackerZone.size > 0)
                                {
                                    yield return StartCoroutine(CardZone.SwapContents(data.attackerZone, player.GetOpenStagePositions()[0]));
                                }

                                Debug.Log("Playing character in steps 7-9. " + cardToAttackWith.name);
                                yield return StartCoroutine(player.PayStock(cardToAttackWith.GetCost()));
                                yield return StartCoroutine(player.PlaceCardOnStage(cardToAttackWith, data.attackerZone));
                            }
                        }
                        else
                        {
                            if (data.attackerZone != cardToAttackWith.location)
                            {
                                yield return StartCoroutine(CardZone.SwapContents(data.attackerZone, cardToAttackWith.location));
                            }

                            Debug.Log("Chose on stage character as attacker in steps 7-9. " + cardToAttackWith.name);
                        }

                        plannedAttackers[data.zoneNumber] = cardToAttackWith;
                        yield return StartCoroutine(player.game.CheckQueue());

                        foreach (BuffSource buff in plannedBuffSources.ToArray())
                        {
                            if (buff.effectOwner.onStage)
                            {
                                yield return StartCoroutine(ActivateBuffSource(buff, cardToAttackWith));
                                plannedBuffSources.Remove(buff);
                            }
                        }

                        foreach (BuffSource buff in plannedBuffSources.ToArray())
                        {
                            if (!buff.effectOwner.onStage)
                            {
                                if (buff.timing != BuffTiming.Assist && buff.timing != BuffTiming.OnAttack && buff.timing != BuffTiming.GlobalCont && buff.timing != BuffTiming.OnClimaxPlay && buff.timing != BuffTiming.StartClimaxPhase)
                                {
                                    yield return StartCoroutine(ActivateBuffSource(buff, cardToAttackWith));
                                    plannedBuffSources.Remove(buff);
                                }
                            }
                        }

                        foreach (BuffSource buff in plannedBuffSources.ToArray())
                        {
                            if (!buff.effectOwner.onStage)
                            {
                                if (buff.timing == BuffTiming.Assist || buff.timing == BuffTiming.OnAttack || buff.timing == BuffTiming.GlobalCont || buff.timing == BuffTiming.OnClimaxPlay || buff.timing == BuffTiming.StartClimaxPhase)
                                {
                                    yield return StartCoroutine(ActivateBuffSource(buff, cardToAttackWith));
                                    plannedBuffSources.Remove(buff);
                                }
                            }
                        }

                        zones.Remove(data);
                    }
                }
            }
        }

        // A planned climax that is no longer in hand is dropped before deciding again.
        if ((plannedClimax != null) && plannedClimax.location != player.hand)
        {
            plannedClimax = null;
        }

        // Unless climax play is blocked, the first climax in hand of a matching colour with a
        // PlayCx value of 1 is planned. A climax passed over is added to the card list used for
        // the next climax's value.
        if (!plannedClimax && !player.climaxBlocked)
        {
            Debug.Log("Climax not already planned, check playCX");
            List<DeckCard> stageCards = player.GetCardsInLocation(GameLocation.Stage);

            foreach (DeckCard handCard in player.hand.GetContents())
            {
                if (handCard.IsClimax() && player.HasMatchingColor(handCard))
                {
                    if (GetValueFromCard(handCard, CardValue.PlayCx, stageCards) == 1)
                    {
                        Debug.Log("Plan climax due to PlayCx value. " + handCard.name);

                        PlanClimax(handCard);
                        break;
                    }
                    else
                    {
                        Debug.Log("Not playing climax " + handCard.name + " because PlayCx is 0.");
                        stageCards.Add(handCard);
                    }
                }
            }
        }

        // On later turns with no climax planned, there are two fallbacks. With three or more
        // climaxes in hand, one is played from them. Otherwise, with all three attackers planned
        // and more than 4 cards in the opponent's deck, one is played if compression is low.
        if (!player.game.firstTurn && (plannedClimax == null) && !player.climaxBlocked)
        {
            var handItems = new
            {
                inHand = player.hand.GetContents(),
                climaxes = new List<DeckCard>()
            };

            foreach (DeckCard card in player.hand.GetContents())
            {
                if (card.IsClimax())
                    handItems.climaxes.Add(card);
            }

            if (handItems.climaxes.Count >= 3)
            {
                Debug.Log("3 or more climax in hand.");

                List<DeckCard> stageCards = player.GetCardsInLocation(GameLocation.Stage);

                var values = new
                {
                    handPriority = new List<int>(),
                    inHand = handItems.inHand
                };

                // Hand values are computed in hand order, each card valued with the stage plus the
                // hand cards before it. The climax with the lowest of these values is planned.
                foreach (DeckCard card in handItems.inHand)
                {
                    values.handPriority.Add(GetValueFromCard(card, CardValue.Hand, stageCards));
                    stageCards.Add(card);
                }

                IOrderedEnumerable<DeckCard> best = values.inHand.Where(x => x.IsClimax()).OrderBy(a => values.handPriority[values.inHand.IndexOf(a)]);

                if (best.Count() > 0)
                {
                    Debug.Log("Playing climax because it has 3 climax in hand.");

                    PlanClimax(best.First());
                }
            }

            // If there are 3 planned attackers and the opponent's deck is not compressed, play a climax for soul.
            if (plannedClimax == null)
            {
                // Counts the filled slots of plannedAttackers, after steps 7-9 and the clearing of
                // rested attackers.
                int numPlannedAttackers = 0;
                foreach (DeckCard pA in plannedAttackers)
                {
                    if (pA != null)
                        numPlannedAttackers += 1;
                }

                if (numPlannedAttackers == 3 && player.opponent.deck.size > 4)
                {
                    float expectedCompression = PredictOpponentCompression();
                    // The threshold is 0.14, or 0.16 with two or more climaxes in hand. Example:
                    // two climaxes and a prediction of 0.15 give 0.15 < 0.16, so a climax is
                    // planned. With one climax, 0.15 is not below 0.14.
                    float compressionThreshold = 0.14f + ((handItems.climaxes.Count >= 2) ? 0.02f : 0.00f);

                    if (expectedCompression < compressionThreshold)
                    {
                        var values = new
                        {
                            handPriority = new List<int>(),
                            inHand = handItems.inHand
                        };

                        List<DeckCard> stageCards = player.GetCardsInLocation(GameLocation.Stage);

                        foreach (DeckCard card in handItems.inHand)
                        {
                            values.handPriority.Add(GetValueFromCard(card, CardValue.Hand, stageCards));
                            stageCards.Add(card);
                        }

                        // Same pick as above: the climax with the lowest Hand value, each card
                        // valued with the stage plus the hand cards before it.
                        IOrderedEnumerable<DeckCard> best = values.inHand.Where(x => x.IsClimax()).OrderBy(a => values.handPriority[values.inHand.IndexOf(a)]);

                        if (best.Count() > 0)
                        {
                            Debug.Log("Playing climax for soul.");
                            PlanClimax(best.First());
                        }
                    }
                }
            }
        }

        if (plannedClimax != null)
        {
            Debug.Log("Planned Climax is " + plannedClimax.name);
        }
        else
        {
            Debug.Log("No planned climax.");
        }

        // Final one-second pause before the coroutine ends.
        yield return new WaitForSeconds(1.0f);
    }
}
