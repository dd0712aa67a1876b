/*
 * Runs a card effect's script one line at a time as a Unity coroutine. Each line's first word is
 * matched to an AutoActEffectLine command, which changes the game, asks a player or the AI to
 * choose, or moves the script cursor. A working list, targets, passes from command to command:
 * selection commands replace it, narrowing commands filter it, and most action commands apply to
 * each card in it. savedTargets, targetStack and the static DeckCard.valueOfX hold values on the
 * side. Braces open and close blocks; If-style and cost commands can mark a block skipped, and
 * Repeat, PerClimax, ForEachTarget and ResolveInAnyOrder move the cursor back or forward when a
 * block closes. Player choices, animations and nested coroutines are mostly awaited with yield
 * return, and the run ends with deck checks and by clearing both players' scry areas, flipped-card
 * areas and UI text.
 */
using UnityEngine;
using Mirror;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Linq.Expressions;
using System.Text.RegularExpressions;

public partial class DeckCard : NetworkBehaviour
{
    /// <summary>
    /// effect supplies the script lines, the text and the category. otherCard is a second card
    /// handed in by the caller; IfOther, TargetSent, Sacrifice, TargetFormerMarkers and the AI cost
    /// decision read it. effectNumber and cardEffectCategory are passed on to cost payment and AI
    /// settings. startingTargetOverride, when not null, is copied to form the first target list;
    /// otherwise the list starts as just this card.
    /// </summary>
    IEnumerator<object> ResolveAuto(CardEffect effect, DeckCard otherCard, int effectNumber, CardEffectCategory cardEffectCategory, List<DeckCard> startingTargetOverride)
    {
        if (Networkowner.game.gameMode == GameManager.GameMode.Online)
        {
            // Online, the owner's and the opponent's network players each get the effect text, so
            // both sides see which effect is resolving; offline the text goes straight to
            // whichever players have a local ui, and a null ui is skipped.
            Networkowner.myNetworkPlayer.Target_SetAutoDescriptionText(effect.text);
            Networkowner.opponent.myNetworkPlayer.Target_SetAutoDescriptionText(effect.text);
        }
        else
        {
            if (Networkowner.ui != null)
            {
                Networkowner.ui.SetAutoDescriptionText(effect.text);
            }
            if (Networkowner.opponent.ui != null)
            {
                Networkowner.opponent.ui.SetAutoDescriptionText(effect.text);
            }
        }
        // effectBlockIsSkipped and effectBlockIsSkippedUntilDepth form the skip state. While the
        // flag is set every non-brace line is ignored, and the flag clears when a } brings
        // currentDepth back down to the recorded depth.
        bool effectBlockIsSkipped = false;
        int effectBlockIsSkippedUntilDepth = 0;
        // savedTargets starts empty. SaveTargets, ForEachTarget and the saved-target commands fill
        // it, and SAVED_TARGET_NAME reads its first card.
        DeckCard[] savedTargets = new DeckCard[0];
        List<DeckCard> targets = null; ;
        // The override is copied, so commands that clear or refill targets never change the
        // caller's list.
        if (startingTargetOverride != null)
        {
            targets = new List<DeckCard>(startingTargetOverride.ToArray());
        }
        else
        {
            // Without an override the effect starts out aimed at its own card, so a command such
            // as GainPower works on this card until a targeting command replaces the list.
            targets = new List<DeckCard>();
            targets.Add(this);
        }
        // currentDepth counts open braces. The four loop stacks move together: each loop pushes
        // one entry on every stack and all four are popped when its last pass ends, so Peek on any
        // of them describes the innermost active loop.
        int currentDepth = 0;
        int effectLineNumber = 0;
        Stack<int> loopLineNumbers = new Stack<int>();
        Stack<int> loopCounters = new Stack<int>();
        Stack<int> loopBlockDepths = new Stack<int>();
        Stack<AutoActEffectLine> loopTypes = new Stack<AutoActEffectLine>();
        // Index into savedTargets of the card the current ForEachTarget pass is handling.
        int targetIndexForEachTargetLoop = 0;
        // AI decision context handed to AI choices and some questions. An AIChoice line replaces
        // it, and the new one stays in force for every later choice in this run.
        AIChoiceSettings aiChoice = new AIChoiceSettings(AIChoiceContext.Undefined, 0, effectNumber, effect);
        // pushX saves DeckCard.valueOfX for PushX and PopX. targetStack holds target arrays for
        // PushTargets, PopTargets, PushSavedTargets and PopSavedTargets, so both kinds share one
        // stack.
        Stack<int> pushX = new Stack<int>();
        Stack<DeckCard[]> targetStack = new Stack<DeckCard[]>();
        // lastConditionFailed records whether the most recent If-style check or cost failed, and
        // Else reads it. savedConditionFailed holds the value in force when each block opened, and
        // closing the block restores it, so a nested If inside a block cannot change what an Else
        // after the block sees.
        bool lastConditionFailed = false;
        Stack<bool> savedConditionFailed = new Stack<bool>();
        // Set by UntilEndOfOpponentsTurn. Commands that read it reset it afterwards, so it covers
        // only the next such command.
        bool lastingIsSet = false;
        // Slot stored by RememberSlot or RememberSlotFacingThis for PlaceOnRememberedSlot.
        CardZone rememberedSlot = null;
        // Sparkles stay on for the whole run and are turned off after the last line.
        SetSparkles(true);
        // Trimmed parts of the last CostOptions line, handed to every later PayCost, ForcePayCost
        // and OpponentPay call; null if no CostOptions line ran.
        string[] previousCostOptionCommands = null;
        // Effect picked by ChooseAct, ChooseAuto or ChooseCont; GainChosenEffect gives clones of
        // it.
        CardEffect lastingActChoices = null;
        // Whose turn it is is read once at the start, so a turn change while the effect is waiting
        // does not alter the block durations worked out later.
        bool isOwnersTurn = Networkowner.game.turnPlayer == Networkowner;
        // Text from Message or OpponentMessage, reused as the prompt by later choice and reorder
        // commands; those commands set it back to null once they have run.
        string recentMessage = null;
        // Makes sure the UseAuto pulse is shown once per run, on the first line that counts as an
        // action.
        bool triggeredCheckForPulse = false;
        // Option strings for the question being asked; set back to null after each question.
        List<string> multipleChoiceOptions = null;
        // One entry per open ResolveInAnyOrder block, holding the start lines and names of the
        // options not yet resolved.
        Stack<ResolveInAnyOrderData> resolveInAnyOrderStack = new Stack<ResolveInAnyOrderData>();
        // Effects with an activation limit record a use-per-turn counter on this card as soon as
        // they start; RefundTimesPerTurn later removes that same counter to give the use back.
        if (effect.activationLimit > 0)
        {
            ApplyEffect(new AppliedEffect(AppliedEffectType.UsesPerTurnCounter, effect, false, false));
        }
        // The cursor effectLineNumber normally rises by one at the bottom of each pass. Jumps set
        // it to a target line and let that increment move past it, and any branch that uses
        // continue must add the one itself.
        while (effectLineNumber < effect.lines.Count)
        {
            // Text after // is a script comment and is dropped before anything else is read.
            string effectLine = Regex.Split(effect.lines[effectLineNumber], "//")[0].Trim();
            // chosenTrait is this card's field, set by ChooseAnyTrait or ChooseTraitFromTarget, so
            // later lines of this run, and later runs on this card, see the trait in place of
            // CHOSEN_TRAIT.
            if (chosenTrait != null)
            {
                effectLine = effectLine.Replace("CHOSEN_TRAIT", chosenTrait);
            }
            
            // SAVED_TARGET_NAME becomes the first saved target's printed name, or disappears when
            // nothing is saved.
            if (savedTargets.Length > 0)
            {
                effectLine = effectLine.Replace("SAVED_TARGET_NAME", savedTargets[0].identity.name);
            }
            else
            {
                effectLine = effectLine.Replace("SAVED_TARGET_NAME", "");
            }
            if (effectLine.Contains("THIS_CARDS_NAME"))
            {
                Debug.Log("THIS_CARDS_NAME to " + name);
            }
            effectLine = effectLine.Replace("THIS_CARDS_NAME", name);
            // Suffix added to error messages so a bad script line and its card can be found.
            string lineInfo = "\nLine: " + effectLine + "\nCard: " + name + " " + id;
            if (effectLine != "")
            {
                // Words are split on any run of whitespace; the first word is the command or a
                // brace and the rest are its parameters.
                string[] words = Regex.Split(effectLine, @"\s+"); ;
                // Braces are handled even while a block is being skipped; counting them is how the
                // skip state finds the matching close.
                if (words[0].Trim() == "{")
                {
                    currentDepth++;
                    savedConditionFailed.Push(lastConditionFailed);
                }
                else if (words[0].Trim() == "}")
                {
                    // The depth drops first, and every check that follows compares against the
                    // depth now reached, which equals the depth the block's opening command ran
                    // at.
                    currentDepth--;
                    if (currentDepth < 0)
                    {
                        ErrorMessage("Unexpected } in CardData file. " + lineInfo);
                    }
                    lastConditionFailed = savedConditionFailed.Pop();
                    // Worked example: an If at depth 0 fails and records 0. The { goes to 1, a
                    // nested { to 2 and its } back to 1 with no effect, and the outer } returns to
                    // 0 and ends the skip.
                    if (effectBlockIsSkippedUntilDepth == currentDepth)
                    {
                        effectBlockIsSkipped = false;
                    }
                    // Only the innermost loop is checked, and only when this } closes the block
                    // that loop's command opened; closing an inner plain block leaves the loop
                    // alone.
                    if (loopCounters.Count > 0)
                    {
                        if (loopBlockDepths.Peek() == currentDepth)
                        {
                            // A counter of 1, or 0 after StopLoop, means this was the final pass,
                            // so all four loop entries are dropped and execution goes on after the
                            // block.
                            if (loopCounters.Peek() <= 1)
                            {
                                loopCounters.Pop();
                                loopBlockDepths.Pop();
                                loopLineNumbers.Pop();
                                loopTypes.Pop();
                            }
                            else
                            {
                                // More passes remain: the counter drops by one and the cursor
                                // returns to the loop command's own line, and the bottom increment
                                // then lands on the { after it, re-entering the block without
                                // running the command again. Repeat 3 runs its body three times:
                                // counters 3 and 2 jump back, 1 ends the loop.
                                loopCounters.Push(loopCounters.Pop() - 1);
                                effectLineNumber = loopLineNumbers.Peek();
                                savedConditionFailed.Push(lastConditionFailed);
                                // For ForEachTarget the next saved card becomes the only target.
                                // With saved targets A, B, C the passes see [A], [B], [C], and
                                // after the loop ends targets is still [C].
                                if (loopTypes.Peek() == AutoActEffectLine.ForEachTarget)
                                {
                                    targets.Clear();
                                    // The index is moved on first; if savedTargets has fewer cards
                                    // than the index by then, the pass runs with no targets.
                                    if (++targetIndexForEachTargetLoop < savedTargets.Length)
                                    {
                                        targets.Add(savedTargets[targetIndexForEachTargetLoop]);
                                    }
                                }
                            }

                        }
                    }
                    // An open ResolveInAnyOrder entry is dealt with only when this } closes the
                    // outer block its command opened, which happens after one option's body and
                    // the skipped Option lines after it have been passed.
                    if (resolveInAnyOrderStack.Count > 0)
                    {
                        ResolveInAnyOrderData resolveData = resolveInAnyOrderStack.Peek();
                        if (resolveData.blockDepth == currentDepth)
                        {
                            // No options left: the ordering is done and the entry is removed.
                            if (resolveData.effectStartLineNumbers.Count == 0)
                            {
                                resolveInAnyOrderStack.Pop();
                            }
                            else if (resolveData.effectStartLineNumbers.Count == 1)
                            {
                                // Exactly one option left, so it runs without a question. The
                                // cursor goes to its Option line so the bottom increment moves
                                // onto the option's own block, and depth plus a saved flag are
                                // raised as if the outer { had been entered again.
                                effectLineNumber = resolveData.effectStartLineNumbers[0];
                                resolveData.effectStartLineNumbers.RemoveAt(0);
                                resolveData.effectNames.RemoveAt(0);
                                currentDepth++;
                                savedConditionFailed.Push(false);
                            }
                            else
                            {
                                // Several options left: the player is asked again, with only the
                                // pending names listed and numbered from 1.
                                List<string> multipleChoiceStrings = new List<string>();
                                string question = "Choose order to resolve effects:";
                                for (int i = 0; i < resolveData.effectNames.Count; i++)
                                {
                                    multipleChoiceStrings.Add("" + (i + 1));
                                    question = question + "\n" + (i + 1) + ". " + resolveData.effectNames[i];
                                }
                                yield return StartCoroutine(Networkowner.AskMultipleChoiceQuestion(question, multipleChoiceStrings.ToArray(), this, null, targets, effect));
                                // The answer is a zero-based index into the pending lists; they
                                // stay aligned because names and start lines are always removed
                                // together.
                                effectLineNumber = resolveData.effectStartLineNumbers[Networkowner.multipleChoiceAnswer];
                                resolveData.effectStartLineNumbers.RemoveAt(Networkowner.multipleChoiceAnswer);
                                resolveData.effectNames.RemoveAt(Networkowner.multipleChoiceAnswer);
                                currentDepth++;
                                savedConditionFailed.Push(false);
                            }
                        }
                    }


                }
                else
                {
                    // While skipping, everything other than a brace is ignored, including commands
                    // that would open loops.
                    if (!effectBlockIsSkipped)
                    {
                        // condition gathers every word after the command in its written form,
                        // because the x/X swap below changes only the words array. Commands
                        // reading condition therefore see the letter X, while commands reading
                        // words[n] see the number: with X at 2, GainPower X has words[1] equal to
                        // 2.
                        string condition = "";
                        for (int i = 1; i < words.Length; i++)
                        {
                            condition = condition + words[i] + " ";
                            if (words[i] == "x" || words[i] == "X")
                            {
                                words[i] = "" + DeckCard.valueOfX;
                            }
                        }
                        condition = condition.Trim();
                        // Command names match AutoActEffectLine ignoring case. Each command below
                        // has its own if rather than an else-if chain, so after one matches the
                        // rest are still tested; commands that must stop handling the line early
                        // use continue and add the cursor increment themselves, since continue
                        // bypasses it.
                        if (Enum.TryParse(words[0], true, out AutoActEffectLine effectLineCommand))
                        {
                            // The first real action of the run, meaning any command not in
                            // CardLibrary.AutoActNonActions, shows a UseAuto pulse on this card,
                            // but only for Auto effects whose card is on stage, in the clock or in
                            // memory.
                            if (!triggeredCheckForPulse && !CardLibrary.AutoActNonActions.Contains(effectLineCommand))
                            {
                                triggeredCheckForPulse = true;
                                if (effect.category == CardEffectCategory.Auto)
                                {
                                    if (onStage || location == Networkowner.clock || location == Networkowner.memory)
                                    {
                                        Networkowner.game.CreatePulseEffect(this, this, PulseEffect.PulseEffectType.UseAuto);
                                    }
                                }
                            }
                            // If tests the condition with this card as the subject. On failure the
                            // block that follows is skipped and the failure is recorded for Else.
                            if (effectLineCommand == AutoActEffectLine.If)
                            {
                                if (!TestIfStatement(condition, this, targets, null, savedTargets))
                                {
                                    effectBlockIsSkipped = true;
                                    effectBlockIsSkippedUntilDepth = currentDepth;
                                    lastConditionFailed = true;
                                }
                                else
                                {
                                    lastConditionFailed = false;
                                }
                            }
                            // IfTarget tests the condition on the first target only; an empty
                            // target list counts as a failure.
                            if (effectLineCommand == AutoActEffectLine.IfTarget)
                            {
                                bool targetIsTrue = false;
                                if (targets.Count > 0)
                                {
                                    // The test runs on the first target itself, with this card
                                    // still passed as the source.
                                    if (targets[0].TestIfStatement(condition, this, targets, null, savedTargets))
                                    {
                                        targetIsTrue = true;
                                    }
                                }
                                if (!targetIsTrue)
                                {
                                    effectBlockIsSkipped = true;
                                    effectBlockIsSkippedUntilDepth = currentDepth;
                                    lastConditionFailed = true;
                                }
                                else
                                {
                                    lastConditionFailed = false;
                                }
                            }
                            // IfOther tests the card handed in as otherCard; a null otherCard
                            // counts as a failure.
                            if (effectLineCommand == AutoActEffectLine.IfOther)
                            {
                                if (otherCard == null || !otherCard.TestIfStatement(condition, this, targets, null, savedTargets))
                                {
                                    effectBlockIsSkipped = true;
                                    effectBlockIsSkippedUntilDepth = currentDepth;
                                    lastConditionFailed = true;
                                }
                                else
                                {
                                    lastConditionFailed = false;
                                }
                            }
                            // Else skips its block when the last recorded condition passed; when
                            // it failed, nothing changes and the block runs. Else never sets
                            // lastConditionFailed, so several Else blocks in a row all read the
                            // same outcome.
                            if (effectLineCommand == AutoActEffectLine.Else)
                            {
                                if (!lastConditionFailed)
                                {
                                    effectBlockIsSkipped = true;
                                    effectBlockIsSkippedUntilDepth = currentDepth;
                                }
                            }
                            // Brainstorm takes a count or comparable in words[1]. The
                            // OnUseBrainstorm timing is raised only when the effect text contains
                            // BRAINSTORM in capitals.
                            if (effectLineCommand == AutoActEffectLine.Brainstorm)
                            {
                                if (words.Length > 1)
                                {
                                    // CheckForComparable resolves the word to a number, given this
                                    // card, the current targets and the current script line.
                                    int value = CheckForComparable(words[1], this, targets, effectLineNumber);
                                    yield return StartCoroutine(Networkowner.Brainstorm(value));
                                    if (effect.text.Contains("BRAINSTORM"))
                                    {
                                        Networkowner.CheckTimingForAll(AutoEffectLabel.OnUseBrainstorm, this, null, 0, effect);
                                    }
                                }
                                else
                                {
                                    ErrorMessage("First parameter fo brainstorm must be an integer.");
                                }
                            }
                            // PerClimax runs its block once per climax counted by the last
                            // brainstorm: zero skips it, one runs it once with no loop entry, and
                            // N above one pushes a loop that runs it N times.
                            if (effectLineCommand == AutoActEffectLine.PerClimax)
                            {
                                if (Networkowner.brainstormedClimaxes == 0)
                                {
                                    effectBlockIsSkipped = true;
                                    effectBlockIsSkippedUntilDepth = currentDepth;
                                }
                                else if (Networkowner.brainstormedClimaxes > 1)
                                {
                                    loopLineNumbers.Push(effectLineNumber);
                                    loopCounters.Push(Networkowner.brainstormedClimaxes);
                                    loopBlockDepths.Push(currentDepth);
                                    loopTypes.Push(effectLineCommand);
                                }
                            }


                            // Repeat reads its count once, when the command runs; each jump back
                            // lands past the command, so later changes to X do not alter the
                            // number of passes. Zero or a negative count skips the block.
                            if (effectLineCommand == AutoActEffectLine.Repeat)
                            {

                                int repeatNum = CheckForComparable(words[1], this, targets, effectLineNumber);
                                if (repeatNum > 0)
                                {
                                    loopLineNumbers.Push(effectLineNumber);
                                    loopCounters.Push(repeatNum);
                                    loopBlockDepths.Push(currentDepth);
                                    loopTypes.Push(effectLineCommand);
                                }
                                else
                                {
                                    effectBlockIsSkipped = true;
                                    effectBlockIsSkippedUntilDepth = currentDepth;
                                }
                            }
                            // ForEachTarget copies targets into savedTargets, replacing whatever
                            // was saved, and runs its block once per card with only that card
                            // targeted; the loop counter equals the number of cards. An empty
                            // target list skips the block.
                            if (effectLineCommand == AutoActEffectLine.ForEachTarget)
                            {
                                if (targets.Count > 0)
                                {
                                    savedTargets = targets.ToArray();
                                    loopCounters.Push(savedTargets.Length);
                                    loopLineNumbers.Push(effectLineNumber);
                                    loopBlockDepths.Push(currentDepth);
                                    loopTypes.Push(effectLineCommand);
                                    // The first pass sees only the first card; the } handling
                                    // hands out the rest in order.
                                    targets.Clear();
                                    targetIndexForEachTargetLoop = 0;
                                    targets.Add(savedTargets[0]);
                                }
                                else
                                {
                                    effectBlockIsSkipped = true;
                                    effectBlockIsSkippedUntilDepth = currentDepth;
                                }
                            }
                            // StopLoop sets the innermost loop's counter to 0. The rest of the
                            // current pass still runs, and the closing } then ends the loop as if
                            // this were the last pass.
                            if (effectLineCommand == AutoActEffectLine.StopLoop)
                            {
                                loopCounters.Pop();
                                loopCounters.Push(0);
                            }
                            // TargetAll replaces targets with the cards returned for
                            // GameLocation.Stage.
                            if (effectLineCommand == AutoActEffectLine.TargetAll)
                            {
                                targets.Clear();
                                foreach (DeckCard card in Networkowner.GetCardsInLocation(GameLocation.Stage))
                                {
                                    targets.Add(card);
                                }
                            }
                            // TargetCharacters keeps the GameLocation.AnyStage cards that pass the
                            // condition. The old targets are copied first because the condition is
                            // tested with them as context while targets is being rebuilt.
                            if (effectLineCommand == AutoActEffectLine.TargetCharacters)
                            {
                                List<DeckCard> currentTargets = new List<DeckCard>(targets);
                                targets.Clear();
                                foreach (DeckCard card in Networkowner.GetCardsInLocation(GameLocation.AnyStage))
                                {
                                    if (card.TestIfStatement(condition, this, currentTargets, null, savedTargets))
                                    {
                                        targets.Add(card);
                                    }
                                }
                            }
                            // Only the first card found for OpponentInBattle, looked up relative
                            // to this card, is kept; when none is found targets stays empty.
                            if (effectLineCommand == AutoActEffectLine.TargetBattleOpponent)
                            {
                                targets.Clear();
                                List<DeckCard> inBattle = Networkowner.GetCardsInLocation(GameLocation.OpponentInBattle, this);
                                if (inBattle.Count > 0)
                                {
                                    targets.Add(inBattle[0]);
                                }

                            }
                            // Only the first of the owner's cards in battle is kept; the log lines
                            // record whether one was found.
                            if (effectLineCommand == AutoActEffectLine.TargetMyCharacterInBattle)
                            {
                                targets.Clear();
                                List<DeckCard> inBattle = Networkowner.GetCardsInLocation(GameLocation.InBattle);
                                if (inBattle.Count > 0)
                                {
                                    targets.Add(inBattle[0]);
                                    Debug.Log("Found my character in battle, " + inBattle[0].name);
                                }
                                else
                                {
                                    Debug.Log("No character in battle found");
                                }

                            }
                            // GainSoul and the similar Gain/Lose commands below read one count or
                            // comparable, apply it to every target and then consume lastingIsSet.
                            // The last AppliedEffect argument is true when the target belongs to
                            // the other player.
                            if (effectLineCommand == AutoActEffectLine.GainSoul)
                            {
                                if (words.Length > 1)
                                {
                                    int soulMod = CheckForComparable(words[1], this, targets, effectLineNumber);
                                    foreach (DeckCard card in targets)
                                    {
                                        // The change is recorded as an AppliedEffect on the card,
                                        // with the duration flag chosen by an earlier
                                        // UntilEndOfOpponentsTurn.
                                        card.ApplyEffect(new AppliedEffect(AppliedEffectType.ChangeSoul, soulMod, lastingIsSet, card.Networkowner != Networkowner));
                                    }
                                    // Resetting here means UntilEndOfOpponentsTurn covers only
                                    // this one command; the next applying command is back to the
                                    // default duration.
                                    lastingIsSet = false;
                                }
                                else
                                {
                                    ErrorMessage("First parameter of GainSoul must be an integer or X. " + lineInfo);
                                }
                            }
                            if (effectLineCommand == AutoActEffectLine.GainPower)
                            {
                                if (words.Length > 1)
                                {
                                    int powerMod = CheckForComparable(words[1], this, targets, effectLineNumber);
                                    foreach (DeckCard card in targets)
                                    {
                                        card.ApplyEffect(new AppliedEffect(AppliedEffectType.ChangePower, powerMod, lastingIsSet, card.Networkowner != Networkowner));
                                    }
                                    lastingIsSet = false;
                                }
                                else
                                {
                                    ErrorMessage("First parameter of GainPower must be an integer or X. " + lineInfo);
                                }
                            }
                            // LoseSoul applies the negated amount, so LoseSoul 1 gives ChangeSoul
                            // -1.
                            if (effectLineCommand == AutoActEffectLine.LoseSoul)
                            {
                                if (words.Length > 1)
                                {
                                    int soulMod = CheckForComparable(words[1], this, targets, effectLineNumber);
                                    foreach (DeckCard card in targets)
                                    {
                                        card.ApplyEffect(new AppliedEffect(AppliedEffectType.ChangeSoul, -soulMod, lastingIsSet, card.Networkowner != Networkowner));
                                    }
                                    lastingIsSet = false;
                                }
                                else
                                {
                                    ErrorMessage("First parameter of LoseSoul must be an integer or X. " + lineInfo);
                                }
                            }
                            // Opponent-owned targets with PowerCannotBeLoweredByOpponent are
                            // passed over; the effect owner's own cards are lowered regardless of
                            // that mark.
                            if (effectLineCommand == AutoActEffectLine.LosePower)
                            {
                                if (words.Length > 1)
                                {
                                    int powerMod = CheckForComparable(words[1], this, targets, effectLineNumber);
                                    foreach (DeckCard card in targets)
                                    {
                                        if (Networkowner == card.Networkowner || !card.HasAppliedEffect(AppliedEffectType.PowerCannotBeLoweredByOpponent))
                                        {
                                            card.ApplyEffect(new AppliedEffect(AppliedEffectType.ChangePower, -powerMod, lastingIsSet, card.Networkowner != Networkowner));
                                        }

                                    }
                                    lastingIsSet = false;
                                }
                                else
                                {
                                    ErrorMessage("First parameter of LosePower must be an integer or X. " + lineInfo);
                                }
                            }
                            if (effectLineCommand == AutoActEffectLine.GainLevel)
                            {
                                if (words.Length > 1)
                                {
                                    int levelMod = CheckForComparable(words[1], this, targets, effectLineNumber);
                                    foreach (DeckCard card in targets)
                                    {
                                        card.ApplyEffect(new AppliedEffect(AppliedEffectType.ChangeLevel, levelMod, lastingIsSet, card.Networkowner != Networkowner));
                                    }
                                    lastingIsSet = false;
                                }
                                else
                                {
                                    ErrorMessage("First parameter of GainLevel must be an integer or X. " + lineInfo);
                                }
                            }
                            if (effectLineCommand == AutoActEffectLine.LoseLevel)
                            {
                                if (words.Length > 1)
                                {
                                    int levelMod = CheckForComparable(words[1], this, targets, effectLineNumber);
                                    foreach (DeckCard card in targets)
                                    {
                                        card.ApplyEffect(new AppliedEffect(AppliedEffectType.ChangeLevel, -levelMod, lastingIsSet, card.Networkowner != Networkowner));
                                    }
                                    lastingIsSet = false;
                                }
                                else
                                {
                                    ErrorMessage("First parameter of LoseLevel must be an integer or X. " + lineInfo);
                                }
                            }
                            // SetLevel uses int.Parse on words[1], so the word must be a literal
                            // number or X, which was already swapped for its value; comparables
                            // are not evaluated here.
                            if (effectLineCommand == AutoActEffectLine.SetLevel)
                            {
                                foreach (DeckCard card in targets)
                                {
                                    card.ApplyEffect(new AppliedEffect(AppliedEffectType.SetLevel, int.Parse(words[1]), lastingIsSet, card.Networkowner != Networkowner));

                                }
                                lastingIsSet = false;
                            }
                            // Trait, name and colour commands pass the whole condition text as the
                            // value, so values made of several words keep their spaces.
                            if (effectLineCommand == AutoActEffectLine.GainTrait)
                            {
                                foreach (DeckCard card in targets)
                                {
                                    card.ApplyEffect(new AppliedEffect(AppliedEffectType.GiveTrait, condition, lastingIsSet, card.Networkowner != Networkowner));
                                    // The preview text is refreshed after each change so the
                                    // card's preview reflects it.
                                    card.UpdatePreviewText();
                                }
                                lastingIsSet = false;
                            }
                            if (effectLineCommand == AutoActEffectLine.LoseTrait)
                            {
                                foreach (DeckCard card in targets)
                                {
                                    card.ApplyEffect(new AppliedEffect(AppliedEffectType.LoseTrait, condition, lastingIsSet, card.Networkowner != Networkowner));
                                    card.UpdatePreviewText();
                                }
                                lastingIsSet = false;
                            }
                            // GainName also sets dirtyNames on each target, the same flag
                            // CopyNamesFromSavedTargets sets when it adds names.
                            if (effectLineCommand == AutoActEffectLine.GainName)
                            {
                                foreach (DeckCard card in targets)
                                {
                                    card.ApplyEffect(new AppliedEffect(AppliedEffectType.GainName, condition, lastingIsSet, card.Networkowner != Networkowner));
                                    card.dirtyNames = true;
                                    card.UpdatePreviewText();
                                }
                                lastingIsSet = false;
                            }
                            if (effectLineCommand == AutoActEffectLine.GainColor)
                            {
                                foreach (DeckCard card in targets)
                                {
                                    card.ApplyEffect(new AppliedEffect(AppliedEffectType.GainColor, condition, lastingIsSet, card.Networkowner != Networkowner));
                                }
                                lastingIsSet = false;
                            }
                            if (effectLineCommand == AutoActEffectLine.ChangeColor)
                            {
                                foreach (DeckCard card in targets)
                                {
                                    card.ApplyEffect(new AppliedEffect(AppliedEffectType.ChangeColor, condition, lastingIsSet, card.Networkowner != Networkowner));
                                }
                                lastingIsSet = false;
                            }
                            // Message shows text to the owner and keeps it as recentMessage, which
                            // the next choice or reorder prompt uses; OpponentMessage does the
                            // same on the opponent's screen.
                            if (effectLineCommand == AutoActEffectLine.Message)
                            {
                                Debug.Log("Message: " + condition);
                                recentMessage = condition;
                                Networkowner.SetMessage(condition);
                            }
                            if (effectLineCommand == AutoActEffectLine.OpponentMessage)
                            {
                                Debug.Log("Message: " + condition);
                                recentMessage = condition;
                                Networkowner.opponent.SetMessage(condition);
                            }
                            // ChooseCharacter needs exactly one pick and ChooseCharacterOptional
                            // allows none. Candidates are stage cards from either side that pass
                            // the condition; opponent cards marked CannotBeChosen are left out,
                            // while the owner's own cards ignore that mark.
                            if (effectLineCommand == AutoActEffectLine.ChooseCharacterOptional || effectLineCommand == AutoActEffectLine.ChooseCharacter)
                            {
                                List<DeckCard> currentTargets = new List<DeckCard>(targets);
                                targets.Clear();
                                List<DeckCard> choices = new List<DeckCard>();
                                foreach (DeckCard card in Networkowner.GetCardsInLocation(GameLocation.AnyStage))
                                {
                                    // The condition is tested with each stage card as subject and
                                    // the targets from before this command as context.
                                    if (card.TestIfStatement(condition, this, currentTargets, null, savedTargets))
                                    {
                                        if (card.Networkowner == Networkowner || !card.HasAppliedEffect(AppliedEffectType.CannotBeChosen))
                                        {
                                            choices.Add(card);
                                        }
                                    }
                                }
                                // An AI owner picks through ChooseEffectTargets and a human
                                // through ChooseCards; either way the result is read back from the
                                // owner's selectedCards.
                                if (choices.Count > 0)
                                {
                                    if (Networkowner.isAI)
                                    {
                                        Networkowner.ai.ChooseEffectTargets(choices, aiChoice, effectLineCommand == AutoActEffectLine.ChooseCharacterOptional, 1, this);
                                    }
                                    else
                                    {
                                        // A human must pick exactly one for ChooseCharacter and
                                        // may pick none for the optional form; the last argument
                                        // says the names need not differ.
                                        yield return StartCoroutine(Networkowner.ChooseCards(choices, effectLineCommand == AutoActEffectLine.ChooseCharacter ? 1 : 0, 1, false));
                                    }
                                    // When the choice failed, targets stays empty because it was
                                    // cleared above.
                                    if (!Networkowner.choiceFailed)
                                    {
                                        foreach (DeckCard card in Networkowner.selectedCards)
                                        {
                                            targets.Add(card);
                                        }
                                    }
                                }
                                else
                                {
                                    // With no candidates targets stays empty, so later commands
                                    // that work on targets do nothing.
                                    Networkowner.SetMessage("No valid targets on stage");
                                }
                                // recentMessage is consumed even when no prompt used it.
                                recentMessage = null;
                            }
                           
                            // ChooseCharacterFromTargets narrows the current targets to one pick,
                            // which must be made unless the _Optional form is used. selectedCards
                            // is cleared first, so when every target was excluded the result is an
                            // empty list rather than an earlier selection.
                            if (effectLineCommand == AutoActEffectLine.ChooseCharacterFromTargets || effectLineCommand == AutoActEffectLine.ChooseCharacterFromTargets_Optional)
                            {
                                if (targets.Count > 0)
                                {
                                    Networkowner.SetMessage(condition);

                                    List<DeckCard> choices = new List<DeckCard>();
                                    foreach (DeckCard card in targets)
                                    {
                                        if (card.Networkowner == Networkowner || !card.HasAppliedEffect(AppliedEffectType.CannotBeChosen))
                                        {
                                            choices.Add(card);
                                        }
                                    }
                                    Networkowner.selectedCards.Clear();
                                    if (choices.Count > 0)
                                    {
                                        if (Networkowner.isAI)
                                        {
                                            Networkowner.ai.ChooseEffectTargets(choices, aiChoice, effectLineCommand == AutoActEffectLine.ChooseCharacterFromTargets_Optional, 1, this);
                                        }
                                        else
                                        {
                                            yield return StartCoroutine(Networkowner.ChooseCards(choices, effectLineCommand == AutoActEffectLine.ChooseCharacterFromTargets ? 1 : 0, 1, false));
                                        }
                                    }

                                    // Each chosen card gets an EffectTarget pulse pointing back to
                                    // this card.
                                    targets.Clear();
                                    foreach (DeckCard card in Networkowner.selectedCards)
                                    {
                                        targets.Add(card);
                                        Networkowner.game.CreatePulseEffect(card, this, PulseEffect.PulseEffectType.EffectTarget);
                                    }

                                }
                                else
                                {
                                    Networkowner.SetMessage("No valid targets on stage");
                                }
                                recentMessage = null;
                            }
                            // ChooseCharactersFromTargets reads min and max from words[1] and
                            // words[2], so the line must give both; everything from words[3] on is
                            // shown to the owner as a message after the choice.
                            if (effectLineCommand == AutoActEffectLine.ChooseCharactersFromTargets)
                            {
                                int minChoice = CheckForComparable(words[1], this, targets, effectLineNumber);
                                int maxChoice = CheckForComparable(words[2], this, targets, effectLineNumber);
                                recentMessage = CombineRemainder(words, 3);
                                if (targets.Count > 0)
                                {
                                    List<DeckCard> choices = new List<DeckCard>();
                                    foreach (DeckCard card in targets)
                                    {
                                        if (card.Networkowner == Networkowner || !card.HasAppliedEffect(AppliedEffectType.CannotBeChosen))
                                        {
                                            choices.Add(card);
                                        }
                                    }
                                    // selectedCards is cleared so the new targets come only from
                                    // this pick.
                                    Networkowner.selectedCards.Clear();
                                    if (Networkowner.isAI)
                                    {
                                        Networkowner.ai.ChooseEffectTargets(choices, aiChoice, minChoice == maxChoice, maxChoice, this);
                                    }
                                    else
                                    {
                                        yield return StartCoroutine(Networkowner.ChooseCards(choices, minChoice, maxChoice, false));
                                    }

                                    targets.Clear();
                                    foreach (DeckCard card in Networkowner.selectedCards)
                                    {
                                        targets.Add(card);
                                        Networkowner.game.CreatePulseEffect(card, this, PulseEffect.PulseEffectType.EffectTarget);
                                    }
                                    Networkowner.SetMessage(recentMessage);

                                }
                                else
                                {
                                    Networkowner.SetMessage("No valid targets on stage");
                                }
                                recentMessage = null;
                            }
                            // The opponent makes this choice from the same kind of candidates, and
                            // the opponent's selectedCards becomes the new targets.
                            if (effectLineCommand == AutoActEffectLine.OpponentChooseCharactersFromTargets)
                            {
                                int minChoice = CheckForComparable(words[1], this, targets, effectLineNumber);
                                int maxChoice = CheckForComparable(words[2], this, targets, effectLineNumber);
                                recentMessage = CombineRemainder(words, 3);
                                if (targets.Count > 0)
                                {
                                    List<DeckCard> choices = new List<DeckCard>();
                                    foreach (DeckCard card in targets)
                                    {
                                        if (card.Networkowner == Networkowner || !card.HasAppliedEffect(AppliedEffectType.CannotBeChosen))
                                        {
                                            choices.Add(card);
                                        }
                                    }
                                    if (Networkowner.opponent.isAI)
                                    {
                                        Networkowner.opponent.ai.ChooseEffectTargets(choices, aiChoice, minChoice == maxChoice, maxChoice, this);
                                    }
                                    else
                                    {
                                        yield return StartCoroutine(Networkowner.opponent.ChooseCards(choices, minChoice, maxChoice, false));
                                    }

                                    targets.Clear();
                                    foreach (DeckCard card in Networkowner.opponent.selectedCards)
                                    {
                                        targets.Add(card);
                                        Networkowner.game.CreatePulseEffect(card, this, PulseEffect.PulseEffectType.EffectTarget);
                                    }
                                    // The trailing text is shown on the opponent's screen after
                                    // they choose.
                                    Networkowner.opponent.SetMessage(recentMessage);
                                }
                                else
                                {
                                    Networkowner.opponent.SetMessage("No valid targets on stage");
                                }
                                recentMessage = null;
                            }
                            // ChooseMultipleCharacters picks min to max stage cards meeting the
                            // condition built from words[3] onward. A max of 0 or less leaves
                            // targets untouched; when fewer than min, or no, candidates exist,
                            // targets ends up empty and a message is shown.
                            if (effectLineCommand == AutoActEffectLine.ChooseMultipleCharacters)
                            {
                                int minChoice = CheckForComparable(words[1], this, targets, effectLineNumber);
                                int maxChoice = CheckForComparable(words[2], this, targets, effectLineNumber);
                                if (maxChoice > 0)
                                {
                                    string validCharacters = "";
                                    // This condition is rebuilt from words after the X swap, so an
                                    // X in it is already a number here, unlike in condition.
                                    for (int i = 3; i < words.Length; i++)
                                    {
                                        validCharacters = validCharacters + " " + words[i];
                                    }
                                    List<DeckCard> currentTargets = new List<DeckCard>(targets);
                                    targets.Clear();
                                    List<DeckCard> choices = new List<DeckCard>();
                                    foreach (DeckCard card in Networkowner.GetCardsInLocation(GameLocation.AnyStage))
                                    {
                                        if (card.TestIfStatement(validCharacters, this, currentTargets, null, savedTargets))
                                        {
                                            choices.Add(card);
                                        }
                                    }
                                    // The check ignores case, so WithDifferentNames in any casing
                                    // turns on the rule; it is passed to the human picker only,
                                    // not to the AI call.
                                    bool namesMustDiffer = validCharacters.ToLower().Contains("withdifferentnames");
                                    if (choices.Count >= minChoice && choices.Count > 0)
                                    {
                                        if (Networkowner.isAI)
                                        {
                                            Networkowner.ai.ChooseEffectTargets(choices, aiChoice, minChoice < maxChoice, maxChoice, this);
                                        }
                                        else
                                        {
                                            yield return StartCoroutine(Networkowner.ChooseCards(choices, minChoice, maxChoice, namesMustDiffer));
                                        }
                                        foreach (DeckCard card in Networkowner.selectedCards)
                                        {
                                            targets.Add(card);
                                            Networkowner.game.CreatePulseEffect(card, this, PulseEffect.PulseEffectType.EffectTarget);
                                        }

                                    }
                                    else
                                    {
                                        Networkowner.SetMessage("No valid targets on stage");
                                    }
                                }
                                recentMessage = null;
                            }
                            // ChooseCard lets the owner take at most one card from the current
                            // targets through the deck viewer, prompted by recentMessage or else
                            // the effect text. selectedCards is cleared first, so an empty target
                            // list yields empty targets.
                            if (effectLineCommand == AutoActEffectLine.ChooseCard)
                            {
                                Networkowner.ClearSelectedCards();
                                if (targets.Count > 0)
                                {
                                    if (Networkowner.isAI)
                                    {
                                        Networkowner.ai.ChooseEffectTargets(targets, aiChoice, true, 1, this);
                                    }
                                    else
                                    {
                                        yield return StartCoroutine(Networkowner.ChooseCardsWithViewer(targets, 0, 1, recentMessage != null ? recentMessage : effect.text));
                                    }
                                }
                                
                                targets.Clear();
                                foreach (DeckCard card in Networkowner.selectedCards)
                                {
                                    targets.Add(card);
                                }
                                recentMessage = null;
                            }
                            // Both forms filter the current targets by the optional condition
                            // after words[2] and by CannotBeChosen, then the chosen player picks
                            // min to max of them. A max of 0 or less, or an empty target list,
                            // leaves targets unchanged.
                            if (effectLineCommand == AutoActEffectLine.ChooseCardsFromTargets || effectLineCommand == AutoActEffectLine.OpponentChooseCardsFromTargets)
                            {
                                int minChoice = CheckForComparable(words[1], this, targets, effectLineNumber);
                                int maxChoice = CheckForComparable(words[2], this, targets, effectLineNumber);
                                if (maxChoice > 0)
                                {
                                    string validCards = "";
                                    for (int i = 3; i < words.Length; i++)
                                    {
                                        validCards = validCards + " " + words[i];
                                    }
                                    // ChooseCardsFromTargets lets the owner choose and the
                                    // Opponent form lets the opponent choose; only the chooser's
                                    // selectedCards are cleared and read.
                                    Player chooser = effectLineCommand == AutoActEffectLine.ChooseCardsFromTargets ? Networkowner : Networkowner.opponent;
                                    chooser.ClearSelectedCards();
                                    if (targets.Count > 0)
                                    {
                                        List<DeckCard> choices = new List<DeckCard>();
                                        foreach (DeckCard card in targets)
                                        {
                                            // The candidate condition is optional; an empty one
                                            // lets through every target that passes the
                                            // CannotBeChosen rule.
                                            if (validCards == "" || card.TestIfStatement(validCards, this, targets, null, savedTargets))
                                            {
                                                if (card.Networkowner == Networkowner || !card.HasAppliedEffect(AppliedEffectType.CannotBeChosen))
                                                {
                                                    choices.Add(card);
                                                }
                                            }
                                        }
                                        // For the AI, minChoice == 0 is passed as the bool; the AI
                                        // does not see the prompt text.
                                        if (chooser.isAI)
                                        {
                                            chooser.ai.ChooseEffectTargets(choices, aiChoice, minChoice == 0, maxChoice, this);
                                        }
                                        else
                                        {
                                            // The prompt is built from the counts: min 2 max 2
                                            // gives Choose 2 cards., min 0 max 3 gives Choose up
                                            // to 3 cards, min 1 max 3 gives Choose 1 to 3 cards.,
                                            // and a note is added when fewer valid cards than min
                                            // exist.
                                            string question = "";
                                            if (recentMessage != null)
                                            {
                                                question = recentMessage + " ";
                                            }
                                            if (minChoice == maxChoice)
                                            {
                                                if (minChoice == 1)
                                                {
                                                    question = question + "Choose 1 card.";
                                                }
                                                else
                                                {
                                                    question = question + "Choose " + minChoice + " cards.";
                                                }
                                            }
                                            else if (minChoice == 0)
                                            {
                                                question = question + "Choose up to " + maxChoice + " cards";
                                            }
                                            else
                                            {
                                                question = question + "Choose " + minChoice + " to " + maxChoice + " cards.";
                                            }
                                            if (choices.Count < minChoice)
                                            {
                                                question = question + "Not enough valid targets.";
                                            }
                                            yield return StartCoroutine(chooser.ChooseCardsFromListWithDeckViewer(choices, targets, minChoice, maxChoice, question, aiChoice, this));
                                        }

                                        // The chooser's picks become the new targets; picking
                                        // nothing empties the list.
                                        targets.Clear();
                                        foreach (DeckCard card in chooser.selectedCards)
                                        {
                                            targets.Add(card);
                                        }
                                        chooser = null;
                                    }
                                }
                                recentMessage = null;
                            }
                            // BlindStock marks the deck's top card as blind-stocked before sending
                            // it to the stock, then pauses briefly.
                            if (effectLineCommand == AutoActEffectLine.BlindStock)
                            {
                                Networkowner.deck.topCard.blindStocked = true;
                                yield return StartCoroutine(Networkowner.SendTopCard(Networkowner.deck, Networkowner.stock));
                                yield return new WaitForSeconds(0.2f);
                            }
                            if (effectLineCommand == AutoActEffectLine.DrawCard)
                            {
                                yield return StartCoroutine(Networkowner.DrawCard());
                            }
                            // Bounce returns on-stage targets to their own owner's hand unless
                            // they carry CannotReturnToHand; targets off stage are passed over.
                            // The loop walks a copy of targets.
                            if (effectLineCommand == AutoActEffectLine.Bounce)
                            {
                                foreach (DeckCard card in new List<DeckCard>(targets))
                                {
                                    if (card.onStage && !card.HasAppliedEffect(AppliedEffectType.CannotReturnToHand))
                                    {
                                        yield return StartCoroutine(card.Networkowner.SendCharacterFromStageToElsewhere(card, card.Networkowner.hand, true));
                                    }
                                }
                            }
                            // AIChoice sets the context for later AI decisions in this run. The
                            // four stat contexts need a value in words[2], the If context takes
                            // the words from words[2] on as its condition, and an unknown name
                            // logs an error and falls back to Random.
                            if (effectLineCommand == AutoActEffectLine.AIChoice)
                            {
                                // Parsing ignores case; the numeric value is only read for the
                                // four stat contexts listed below.
                                if (Enum.TryParse(words[1], true, out AIChoiceContext choice))
                                {
                                    int choiceValue = 0;
                                    switch (choice)
                                    {
                                        case AIChoiceContext.GainSoul:
                                        case AIChoiceContext.GainPower:
                                        case AIChoiceContext.LosePower:
                                        case AIChoiceContext.GainLevel:
                                            if (words.Length > 2)
                                            {
                                                choiceValue = CheckForComparable(words[2], this, targets, effectLineNumber);
                                            }
                                            else
                                            {
                                                ErrorMessage(effectLine + " needs a second parameter. " + lineInfo);
                                            }
                                            break;
                                    }
                                    // A new settings object replaces the old one, so an If
                                    // condition from an earlier AIChoice does not carry over.
                                    aiChoice = new AIChoiceSettings(choice, choiceValue, effectNumber, effect);
                                    if (choice == AIChoiceContext.If)
                                    {
                                        string question = "";
                                        for (int i = 2; i < words.Length; i++)
                                        {
                                            question = question + words[i] + " ";
                                        }
                                        aiChoice.ifCondition = question;
                                    }

                                }
                                else
                                {
                                    ErrorMessage("Unknown AIChoiceContext " + words[1] + lineInfo);
                                    aiChoice = new AIChoiceSettings(AIChoiceContext.Random, 0, effectNumber, effect);
                                }
                            }
                            // TargetTop and TargetBottom replace targets with up to N cards,
                            // default 1, treating the last item of the zone's contents as the top.
                            // With 5 cards and N = 2, TargetTop takes indexes 4 then 3 and
                            // TargetBottom takes 0 then 1; an N above the zone size stops at the
                            // cards there.
                            if (effectLineCommand == AutoActEffectLine.TargetTop || effectLineCommand == AutoActEffectLine.TargetBottom)
                            {
                                targets.Clear();
                                if (Enum.TryParse(words[1], true, out GameLocation parsedLocation))
                                {
                                    int num = 1;
                                    if (words.Length > 2)
                                    {
                                        num = CheckForComparable(words[2], this, targets, effectLineNumber);
                                    }
                                    // The zone is looked up for the owner; a null zone leaves
                                    // targets empty.
                                    CardZone zone = Networkowner.GetZone(parsedLocation);
                                    if (zone != null)
                                    {
                                        for (int i = 0; i < num; i++)
                                        {
                                            if (zone.size > i)
                                            {
                                                if (effectLineCommand == AutoActEffectLine.TargetTop)
                                                {
                                                    targets.Add(zone.GetContents()[zone.size - i - 1]);
                                                }
                                                else
                                                {
                                                    targets.Add(zone.GetContents()[i]);
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    ErrorMessage("First parameter of TargetTop or TargetBottom must be a location." + lineInfo);
                                }
                            }
                            // TargetLocation replaces targets with every card returned for the
                            // named location relative to this card; a name that is not a location
                            // leaves targets empty and logs an error.
                            if (effectLineCommand == AutoActEffectLine.TargetLocation)
                            {
                                targets.Clear();
                                if (Enum.TryParse(words[1], true, out GameLocation parsedLocation))
                                {
                                    foreach (DeckCard card in Networkowner.GetCardsInLocation(parsedLocation, this))
                                    {
                                        targets.Add(card);
                                    }
                                }
                                else
                                {
                                    ErrorMessage(words[1] + " is not a Location name." + "\n" + lineInfo);
                                }
                            }
                            // NarrowTargets filters targets in place by the condition, passing the
                            // list itself as the target context.
                            if (effectLineCommand == AutoActEffectLine.NarrowTargets)
                            {
                                new CardRequirement(condition).NarrowCardList(targets, this, null, targets, savedTargets);

                            }
                            // Reorder with two or more targets opens the owner's reorder viewer
                            // and waits until NetworkmakingChoice is false again; an AI owner just
                            // has those cards marked as knowable. With zero or one target a human
                            // owner only views them.
                            if (effectLineCommand == AutoActEffectLine.Reorder)
                            {
                                if (targets.Count > 1)
                                {
                                    if (Networkowner.isAI)
                                    {
                                        foreach (DeckCard card in targets)
                                        {
                                            card.locationIsKnowable = true;
                                        }
                                    }
                                    else
                                    {
                                        // searchOpen and NetworkmakingChoice are raised before the
                                        // viewer opens, and the wait below lasts until
                                        // NetworkmakingChoice is false again.
                                        Networkowner.searchOpen = true;
                                        Networkowner.NetworkmakingChoice = true;
                                        string message = "Reorder cards";
                                        if (recentMessage != null)
                                        {
                                            message = recentMessage;
                                        }
                                       // Online the viewer opens on the owner's client through the
                                       // network player; offline it opens on the local ui
                                       // directly.
                                       if (Networkowner.game.gameMode == GameManager.GameMode.Online)
                                       {
                                            Networkowner.myNetworkPlayer.Target_OpenDeckViewer(targets, DeckViewMode.Reorder, message, 0, 1, null);
                                            yield return new WaitUntil(() => Networkowner.NetworkmakingChoice == false);
                                        }
                                        else
                                        {
                                            Networkowner.ui.OpenDeckViewer(targets, DeckViewMode.Reorder, message, 0, 1);
                                            yield return new WaitUntil(() => Networkowner.NetworkmakingChoice == false);
                                        }

                                    }
                                }
                                else
                                {
                                    if (!Networkowner.isAI)
                                    {
                                        Networkowner.searchOpen = true;
                                        if (Networkowner.game.gameMode == GameManager.GameMode.Online)
                                        {
                                            Networkowner.myNetworkPlayer.Target_OpenDeckViewer(targets, DeckViewMode.View, "",1, 1, null);
                                        }
                                        else
                                        {
                                            if (Networkowner.ui != null)
                                            {
                                                Networkowner.ui.OpenDeckViewer(targets, DeckViewMode.View, "", 1, 1);
                                            }
                                        }
                                        
                                        // Here the flag is raised after the viewer opens, and the
                                        // wait lasts while it stays true.
                                        Networkowner.NetworkmakingChoice = true;
                                        yield return new WaitWhile(() => Networkowner.NetworkmakingChoice == true);
                                    }
                                }
                                recentMessage = null;
                            }
                            // OpponentReorder is the same flow with the opponent as viewer and
                            // chooser.
                            if (effectLineCommand == AutoActEffectLine.OpponentReorder)
                            {
                                if (targets.Count > 1)
                                {
                                    if (Networkowner.opponent.isAI)
                                    {
                                        foreach (DeckCard card in targets)
                                        {
                                            card.locationIsKnowable = true;
                                        }
                                    }
                                    else
                                    {
                                        Networkowner.opponent.searchOpen = true;
                                        Networkowner.opponent.NetworkmakingChoice = true;
                                        string message = "Reorder cards";
                                        if (recentMessage != null)
                                        {
                                            message = recentMessage;
                                        }
                                        if (Networkowner.game.gameMode == GameManager.GameMode.Online)
                                        {
                                            Networkowner.opponent.myNetworkPlayer.Target_OpenDeckViewer(targets, DeckViewMode.Reorder, message, 0, 1, null);
                                            yield return new WaitUntil(() => Networkowner.opponent.NetworkmakingChoice == false);
                                        }
                                        else
                                        {
                                            Networkowner.opponent.ui.OpenDeckViewer(targets, DeckViewMode.Reorder, message, 0, 1);
                                            yield return new WaitUntil(() => Networkowner.opponent.NetworkmakingChoice == false);
                                        }
                                        
                                    }
                                }
                                else
                                {
                                    if (!Networkowner.opponent.isAI)
                                    {
                                        Networkowner.opponent.searchOpen = true;
                                        if (Networkowner.game.gameMode == GameManager.GameMode.Online)
                                        {
                                            Networkowner.opponent.myNetworkPlayer.Target_OpenDeckViewer(targets, DeckViewMode.View, "",1, 1, null);
                                        }
                                        else
                                        {
                                            if (Networkowner.opponent.ui != null)
                                            {
                                                Networkowner.opponent.ui.OpenDeckViewer(targets, DeckViewMode.View, "", 1, 1);
                                            }
                                        }
                                        
                                        Networkowner.opponent.NetworkmakingChoice = true;
                                        yield return new WaitWhile(() => Networkowner.opponent.NetworkmakingChoice == true);
                                    }
                                }
                                recentMessage = null;
                            }
                            // Question asks the owner yes or no, turning the two characters \n in
                            // the text into line breaks. An AIChoice If context set earlier
                            // decides for an AI; otherwise the OwnEffectQuestion context does. The
                            // _Obvious forms pass true as the last argument. The answer is left in
                            // the owner's yesNoAnswer.
                            if (effectLineCommand == AutoActEffectLine.Question || effectLineCommand == AutoActEffectLine.Question_Obvious)
                            {
                                if (aiChoice != null && aiChoice.context == AIChoiceContext.If)
                                {
                                    yield return StartCoroutine(Networkowner.AskYesNoQuestion(condition.Replace("\\n", "\n"), this, aiChoice, targets, effect, effectLineCommand == AutoActEffectLine.Question_Obvious));
                                }
                                else
                                {
                                    AIChoiceSettings decider = new AIChoiceSettings(AIChoiceContext.OwnEffectQuestion, 0, effectNumber, effect);
                                    yield return StartCoroutine(Networkowner.AskYesNoQuestion(condition.Replace("\\n", "\n"), this, decider, targets, effect, effectLineCommand == AutoActEffectLine.Question_Obvious));
                                }
                            }
                            // OpponentQuestion asks the opponent and copies the answer into the
                            // owner's yesNoAnswer, so later lines read it from the same place as
                            // for Question.
                            if (effectLineCommand == AutoActEffectLine.OpponentQuestion || effectLineCommand == AutoActEffectLine.OpponentQuestion_Obvious)
                            {
                                yield return StartCoroutine(Networkowner.opponent.AskYesNoQuestion(condition.Replace("\\n", "\n"), this, aiChoice, targets, effect, effectLineCommand == AutoActEffectLine.OpponentQuestion_Obvious));
                                Networkowner.yesNoAnswer = Networkowner.opponent.yesNoAnswer;
                            }
                            // SearchDeck offers the deck cards that meet the condition. If any
                            // card is picked, the opponent is shown the picks and, after a
                            // one-second pause, the first selected card goes to hand.
                            if (effectLineCommand == AutoActEffectLine.SearchDeck)
                            {
                                List<DeckCard> choices = Networkowner.deck.GetContents();
                                // choices is filtered in place by the requirement before the
                                // search opens.
                                new CardRequirement(condition).NarrowCardList(choices, this, null, targets, savedTargets);
                                // The deck is passed as the zone and the filtered list as what may
                                // be picked; the effect text is the prompt.
                                yield return StartCoroutine(Networkowner.SearchDeck(Networkowner.deck, choices, true, effect.text));
                                if (Networkowner.selectedCards.Count > 0)
                                {
                                    Networkowner.opponent.InGameMessage("Opponent added to hand", Networkowner.selectedCards);
                                    yield return new WaitForSeconds(1f);
                                    // Only the first selected card is moved, even if several were
                                    // selected.
                                    yield return StartCoroutine(CardZone.MoveCard(Networkowner.selectedCards[0], Networkowner.hand, false, false, false, true));
                                }
                            }
                            // The ForTarget form makes the first picked card the only target
                            // instead of moving it; nothing picked leaves targets empty.
                            if (effectLineCommand == AutoActEffectLine.SearchDeckForTarget)
                            {
                                List<DeckCard> choices = Networkowner.deck.GetContents();
                                new CardRequirement(condition).NarrowCardList(choices, this, null, targets, savedTargets);
                                yield return StartCoroutine(Networkowner.SearchDeck(Networkowner.deck, choices, true, effect.text));
                                targets.Clear();
                                if (Networkowner.selectedCards.Count > 0)
                                {
                                    targets.Add(Networkowner.selectedCards[0]);
                                    yield return new WaitForSeconds(1f);
                                }
                            }
                            // Same as SearchDeck, searching the owner's waiting room.
                            if (effectLineCommand == AutoActEffectLine.SearchWaitingRoom)
                            {
                                List<DeckCard> choices = Networkowner.waitingRoom.GetContents();
                                new CardRequirement(condition).NarrowCardList(choices, this, null, targets, savedTargets);
                                yield return StartCoroutine(Networkowner.SearchDeck(Networkowner.waitingRoom, choices, true, effect.text));
                                if (Networkowner.selectedCards.Count > 0)
                                {
                                    Networkowner.opponent.InGameMessage("Opponent added to hand", Networkowner.selectedCards);
                                    yield return new WaitForSeconds(1f);
                                    yield return StartCoroutine(CardZone.MoveCard(Networkowner.selectedCards[0], Networkowner.hand, false, false, false, true));
                                }
                            }
                            // Same as SearchDeckForTarget, searching the owner's waiting room.
                            if (effectLineCommand == AutoActEffectLine.SearchWaitingRoomForTarget)
                            {
                                List<DeckCard> choices = Networkowner.waitingRoom.GetContents();
                                new CardRequirement(condition).NarrowCardList(choices, this, null, targets, savedTargets);
                                yield return StartCoroutine(Networkowner.SearchDeck(Networkowner.waitingRoom, choices, true, effect.text));
                                targets.Clear();
                                if (Networkowner.selectedCards.Count > 0)
                                {
                                    targets.Add(Networkowner.selectedCards[0]);
                                    yield return new WaitForSeconds(1f);
                                }
                            }
                            // Format is Location Min Max Condition, with at least one condition
                            // word required. choices is narrowed while realZone keeps the full
                            // location so the viewer gets both. A human choosing from hand uses
                            // the normal hand picker; every other case, including all AI owners,
                            // goes through the deck viewer with aiChoice.
                            if (effectLineCommand == AutoActEffectLine.SearchLocationForTargets)
                            {
                                if (Enum.TryParse(words[1], true, out GameLocation parsedLocation) && words.Length > 4)
                                {
                                    int minNum = CheckForComparable(words[2], this, targets, effectLineNumber);
                                    int maxNum = CheckForComparable(words[3], this, targets, effectLineNumber);
                                    CardRequirement requirement = new CardRequirement(CombineRemainder(words, 4));
                                    List<DeckCard> realZone = Networkowner.GetCardsInLocation(parsedLocation);
                                    List<DeckCard> choices = Networkowner.GetCardsInLocation(parsedLocation);
                                    requirement.NarrowCardList(choices, this, null, targets, savedTargets);
                                    string message = "";
                                    if (recentMessage != null)
                                    {
                                        message = message + recentMessage + " ";
                                    }
                                    // min 2 max 2 gives Choose 2 cards.; min 1 max 3 gives Choose
                                    // 1 to 3 cards.
                                    if (minNum == maxNum)
                                    {
                                        message = message + "Choose " + minNum + " cards.";
                                    }
                                    else
                                    {
                                        message = message + "Choose " + minNum + " to " + maxNum + " cards.";
                                    }
                                    if (parsedLocation == GameLocation.Hand && !Networkowner.isAI)
                                    {
                                        Networkowner.SetMessage(message);
                                        yield return StartCoroutine(Networkowner.ChooseCards(choices, minNum, maxNum, requirement.withDifferentNames));
                                    }
                                    else
                                    {
                                        yield return StartCoroutine(Networkowner.ChooseCardsFromListWithDeckViewer(choices, realZone, minNum, maxNum, message, aiChoice, this, requirement.withDifferentNames));
                                    }
                                    targets.Clear();
                                    foreach (DeckCard card in Networkowner.selectedCards)
                                    {
                                        targets.Add(card);
                                    }
                                }
                                else
                                {
                                    ErrorMessage("Parameters of SearchLocationForTargets should be GameLocation Min Max Condition" + lineInfo);
                                    targets.Clear();
                                }
                                recentMessage = null;
                            }
                            // The opponent picks from their own location, with the same message
                            // rules; their selectedCards becomes the targets.
                            if (effectLineCommand == AutoActEffectLine.OpponentSearchLocationForTargets)
                            {
                                if (Enum.TryParse(words[1], true, out GameLocation parsedLocation) && words.Length > 4)
                                {
                                    int minNum = CheckForComparable(words[2], this, targets, effectLineNumber);
                                    int maxNum = CheckForComparable(words[3], this, targets, effectLineNumber);
                                    CardRequirement requirement = new CardRequirement(CombineRemainder(words, 4));
                                    List<DeckCard> realZone = Networkowner.opponent.GetCardsInLocation(parsedLocation);
                                    List<DeckCard> choices = Networkowner.opponent.GetCardsInLocation(parsedLocation);
                                    requirement.NarrowCardList(choices, this, null, targets, savedTargets);
                                    string message = "";
                                    if (recentMessage != null)
                                    {
                                        message = message + recentMessage;
                                    }
                                    if (minNum == maxNum)
                                    {
                                        message = message + "Choose " + minNum + " cards.";
                                    }
                                    else
                                    {
                                        message = message + "Choose " + minNum + " to " + maxNum + " cards.";
                                    }
                                    if (parsedLocation == GameLocation.Hand && !Networkowner.opponent.isAI)
                                    {
                                        Networkowner.opponent.SetMessage(message);
                                        yield return StartCoroutine(Networkowner.opponent.ChooseCards(choices, minNum, maxNum, false));
                                    }
                                    else
                                    {
                                        yield return StartCoroutine(Networkowner.opponent.ChooseCardsFromListWithDeckViewer(choices, realZone, minNum, maxNum, message, aiChoice, this, false));
                                    }
                                    targets.Clear();
                                    foreach (DeckCard card in Networkowner.opponent.selectedCards)
                                    {
                                        targets.Add(card);
                                    }
                                }
                                else
                                {
                                    ErrorMessage("Parameters of OpponentSearchLocationForTargets should be GameLocation Min Max Condition" + lineInfo);
                                    targets.Clear();
                                }
                                recentMessage = null;
                            }
                            // MoveCard's whole condition must parse as a GameLocation, otherwise
                            // the line does nothing. BottomOf destinations switch the command to
                            // MoveCardToBottom, which later decides both the off-stage move and
                            // the flag given when a character leaves the stage.
                            if ((effectLineCommand == AutoActEffectLine.MoveCard || effectLineCommand == AutoActEffectLine.MoveCardToBottom) && Enum.TryParse(condition, true, out GameLocation dest))
                            {
                                // GetZone is given this card, so relative locations are resolved
                                // from it.
                                CardZone newLocation = Networkowner.GetZone(dest, this);
                                if (dest == GameLocation.BottomOfClock || dest == GameLocation.BottomOfDeck || dest == GameLocation.BottomOfOpponentClock || dest == GameLocation.BottomOfOpponentDeck || dest == GameLocation.BottomOfOpponentStock || dest == GameLocation.BottomOfStock)
                                {
                                    effectLineCommand = AutoActEffectLine.MoveCardToBottom;
                                }
                                // The loop works on a copy of targets.
                                foreach (DeckCard card in new List<DeckCard>(targets))
                                {
                                    // On-stage targets with the Cannot... effect matching the
                                    // destination (memory, hand, stock or deck) stay where they
                                    // are; the other targets still move.
                                    if (card.onStage)
                                    {
                                        if (newLocation == card.Networkowner.memory && card.HasAppliedEffect(AppliedEffectType.CannotGoToMemory)
                                        || newLocation == card.Networkowner.hand && card.HasAppliedEffect(AppliedEffectType.CannotReturnToHand)
                                        || newLocation == card.Networkowner.stock && card.HasAppliedEffect(AppliedEffectType.CannotGoToStock)
                                        || newLocation == card.Networkowner.deck && card.HasAppliedEffect(AppliedEffectType.CannotGoToDeck)
                                        )
                                        {
                                            continue;
                                        }
                                    }
                                    // A face-up card reaching the effect owner's hand is announced
                                    // to its own owner's opponent.
                                    if (newLocation == Networkowner.hand && card.faceUp)
                                    {
                                        // Only moves out of the scry area, waiting room, flipped
                                        // cards, memory or clock are announced; cards coming from
                                        // the deck or the stage are not.
                                        if (card.location == card.Networkowner.scryArea || card.location == card.Networkowner.waitingRoom || card.location == card.Networkowner.flippedCards || card.location == card.Networkowner.memory || card.location == card.Networkowner.clock)
                                        {
                                            card.Networkowner.opponent.InGameMessage("Opponent added card to hand:", card);
                                        }
                                    }
                                    // Moving one of the owner's own cards from clock to waiting
                                    // room counts as a heal and raises the heal timings for both
                                    // players.
                                    if (Networkowner == card.Networkowner && newLocation == Networkowner.waitingRoom && card.location == Networkowner.clock)
                                    {
                                        Networkowner.CheckTimingForAll(AutoEffectLabel.OnHealToWaitingRoom, this, null, 0, effect);
                                        Networkowner.opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentHealToWaitingRoom, this, null, 0, effect);
                                    }
                                    // Cards are turned to the destination's normal facing before
                                    // the move.
                                    if (card.faceUp != newLocation.normallyFaceUp)
                                    {
                                        // The flip is started, not awaited, so it animates while
                                        // the move runs.
                                        StartCoroutine(card.Flip(newLocation.normallyFaceUp));
                                    }
                                    // A character on stage either goes to the waiting room through
                                    // its dedicated routine, swaps slots when the destination is
                                    // another stage slot, or leaves the stage for any other zone.
                                    if (card.onStage)
                                    {
                                        Debug.Log("Card being moved by MoveCard is on the stage");
                                        if (dest == GameLocation.WaitingRoom)
                                        {
                                            yield return StartCoroutine(card.Networkowner.SendCharacterFromStageToWaitingRoom(card));
                                        }
                                        else
                                        {
                                            if (newLocation == card.Networkowner.middleCenterStage || newLocation == card.Networkowner.leftCenterStage || newLocation == card.Networkowner.rightCenterStage || newLocation == card.Networkowner.leftBackstage || newLocation == card.Networkowner.rightBackstage)
                                            {
                                                // Moving to the slot it already holds does nothing.
                                                if (newLocation != card.location)
                                                {
                                                    yield return StartCoroutine(CardZone.SwapContents(card.location, newLocation));
                                                }
                                            }
                                            else
                                            {
                                                // The third argument is false only for BottomOf
                                                // destinations and MoveCardToBottom.
                                                yield return StartCoroutine(card.Networkowner.SendCharacterFromStageToElsewhere(card, newLocation, effectLineCommand != AutoActEffectLine.MoveCardToBottom));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // An off-stage card sent to a stage slot is placed only if
                                        // it is a character; other cards stay put.
                                        if (newLocation == card.Networkowner.middleCenterStage || newLocation == card.Networkowner.leftCenterStage || newLocation == card.Networkowner.rightCenterStage || newLocation == card.Networkowner.leftBackstage || newLocation == card.Networkowner.rightBackstage)
                                        {
                                            if (card.IsCharacter())
                                            {
                                                yield return StartCoroutine(card.Networkowner.PlaceCardOnStage(card, newLocation, false, this, effect));
                                            }
                                        }
                                        else
                                        {
                                            if (effectLineCommand == AutoActEffectLine.MoveCardToBottom)
                                            {
                                                yield return StartCoroutine(CardZone.MoveCardToBottom(card, newLocation));
                                            }
                                            else
                                            {
                                                yield return StartCoroutine(CardZone.MoveCard(card, newLocation, false, false, false, true));
                                            }
                                        }
                                    }

                                    // After every card, the empty-deck and level checks run for
                                    // that card's owner, so a move into or out of deck or clock is
                                    // settled before the next card moves.
                                    if (card.Networkowner)
                                    {
                                        yield return StartCoroutine(card.Networkowner.CheckForEmptyDeck(false));
                                        yield return StartCoroutine(card.Networkowner.LevelCheck(false));
                                    }

                                }

                            }
                            // PayCost parses the cost from the condition and first checks that it
                            // can be paid; an unpayable cost skips the following block and marks
                            // the condition failed, so an Else after it runs.
                            if (effectLineCommand == AutoActEffectLine.PayCost)
                            {
                                // The cost text is the whole condition; the second argument is
                                // empty.
                                EffectCost cost = EffectCost.ParseCost(condition, "");
                                if (Networkowner.CanPayCost(cost, this, false, cardEffectCategory, effect.text))
                                {
                                    bool noRealEffects = false;
                                    // A NoRealEffectsIf note whose condition holds means using the
                                    // effect would change nothing, and the owner is answered no
                                    // without being asked.
                                    foreach (string note in effect.effectNotes)
                                    {
                                        // Each note's first word names its type and the remaining
                                        // words form its condition.
                                        string[] noteWords = Regex.Split(note, @"\s");
                                        if (Enum.TryParse(noteWords[0], true, out EffectNoteType noteType))
                                        {
                                            string noteLine = "";
                                            for (int i = 1; i < noteWords.Length; i++)
                                            {
                                                noteLine = noteLine + noteWords[i] + " ";
                                            }
                                            if (noteType == EffectNoteType.NoRealEffectsIf)
                                            {
                                                if (TestIfStatement(noteLine.Trim(), this, targets, null, savedTargets))
                                                {
                                                    noRealEffects = true;
                                                }
                                            }
                                        }
                                    }
                                    // An Encore effect while the card's previous slot is not empty
                                    // is also treated as having no real effect, unless a human
                                    // owner has the encore-overplay box checked.
                                    if (effect.category == CardEffectCategory.Auto && effect.HasLabel(AutoEffectLabel.Encore) && previousPosition.size > 0)
                                    {
                                        if (Networkowner.isAI || !Networkowner.EncoreOverplayBoxIsChecked())
                                        {
                                            Debug.Log("Not asking about encore overplay");
                                            noRealEffects = true;
                                        }
                                    }
                                    // AI owners decide in code: no for no-real-effect,
                                    // ShouldUseEncore for Encore effects, otherwise
                                    // ShouldUseAutoEffect with a ShouldUseAuto context.
                                    if (Networkowner.isAI)
                                    {
                                        if (noRealEffects)
                                        {
                                            Networkowner.yesNoAnswer = false;
                                        }
                                        else if (effect.category == CardEffectCategory.Auto && effect.HasLabel(AutoEffectLabel.Encore))
                                        {
                                            Networkowner.yesNoAnswer = Networkowner.ai.ShouldUseEncore(this, effect);
                                        }
                                        else
                                        {
                                            AIChoiceSettings decider = new AIChoiceSettings(AIChoiceContext.ShouldUseAuto, 0, effectNumber, effect);
                                            // The AI judges the effect against the first target
                                            // when there is one, else against otherCard.
                                            DeckCard source = targets.Count > 0 ? targets[0] : otherCard;

                                            Networkowner.yesNoAnswer = Networkowner.ai.ShouldUseAutoEffect(this, effect, decider, source);
                                        }
                                    }
                                    else
                                    {

                                        if (noRealEffects)

                                        {
                                            Networkowner.yesNoAnswer = false;
                                        }
                                        else
                                        {
                                            // For a human, the shared encore3 effect is offered
                                            // only when the online player's useEncore3 or the
                                            // local encore3 toggle is on; any other Encore is
                                            // always asked about.
                                            if (effect.category == CardEffectCategory.Auto && effect.HasLabel(AutoEffectLabel.Encore))
                                            {
                                                if (effect != CardLibrary.encore3 || (Networkowner.myNetworkPlayer != null && Networkowner.myNetworkPlayer.useEncore3) || (Networkowner.ui != null && Networkowner.ui.encore3Toggle.isOn))
                                                {
                                                    yield return StartCoroutine(Networkowner.AskYesNoQuestion("Use " + effect.text + " on " + name + "?", this, null, targets, effect));
                                                }
                                                else
                                                {
                                                    Networkowner.yesNoAnswer = false;
                                                }  
                                            }
                                            else
                                            {
                                                // Non-Encore costs are asked with the effect text
                                                // and a fixed question.
                                                yield return StartCoroutine(Networkowner.AskYesNoQuestion(effect.text + "\nPay the cost and use this effect?", this, null, targets, effect));
                                            }
                                            
                                        }
                                        
                                    }
                                    // On yes the cost is paid with any earlier CostOptions.
                                    // Keyword timings are read from the effect text before its
                                    // first double quote, lower-cased, so Accelerate or Resonate
                                    // appearing only inside quotes does not count.
                                    if (Networkowner.yesNoAnswer)
                                    {
                                        yield return StartCoroutine(Networkowner.PayCost(cost, this, cardEffectCategory, effectNumber, previousCostOptionCommands, effect.text));
                                        string keywords = effect.text.Split('"')[0].ToLower();
                                        if (keywords.Contains("accelerate"))
                                        {
                                            Networkowner.CheckTimingForAll(AutoEffectLabel.OnUseAccelerate, this, null, 0, effect);
                                        }
                                        if (keywords.Contains("resonate"))
                                        {
                                            Networkowner.CheckTimingForAll(AutoEffectLabel.OnUseResonate, this, null, 0, effect);
                                        }
                                        // Encore use raises OnUseEncore whatever the effect's
                                        // category.
                                        if (effect.HasLabel(AutoEffectLabel.Encore))
                                        {
                                            Networkowner.CheckTimingForAll(AutoEffectLabel.OnUseEncore, this, null, 0, effect);
                                        }
                                    }
                                    else
                                    {
                                        // Declining skips the block and records failure, so an
                                        // Else block runs instead.
                                        effectBlockIsSkipped = true;
                                        effectBlockIsSkippedUntilDepth = currentDepth;
                                        lastConditionFailed = true;
                                    }
                                }
                                else
                                {
                                    effectBlockIsSkipped = true;
                                    effectBlockIsSkippedUntilDepth = currentDepth;
                                    lastConditionFailed = true;
                                }
                            }
                            // ForcePayCost pays without asking whenever the cost can be paid;
                            // otherwise it skips and fails like PayCost.
                            if (effectLineCommand == AutoActEffectLine.ForcePayCost)
                            {
                                EffectCost cost = EffectCost.ParseCost(condition, "");
                                if (Networkowner.CanPayCost(cost, this, false, cardEffectCategory, effect.text))
                                {
                                    yield return StartCoroutine(Networkowner.PayCost(cost, this, cardEffectCategory, effectNumber, previousCostOptionCommands, effect.text));
                                }
                                else
                                {
                                    effectBlockIsSkipped = true;
                                    effectBlockIsSkippedUntilDepth = currentDepth;
                                    lastConditionFailed = true;
                                }
                            }
                            // OpponentPay makes the opponent pay with no effect text attached to
                            // the payment. If they cannot, the block is skipped only when the next
                            // raw line is exactly {; when no block follows nothing is skipped.
                            if (effectLineCommand == AutoActEffectLine.OpponentPay)
                            {
                                EffectCost cost = EffectCost.ParseCost(condition, "");

                                if (Networkowner.opponent.CanPayCost(cost, this, false, cardEffectCategory, ""))
                                {
                                    // The effect text is shown to the opponent before they pay.
                                    Networkowner.opponent.SetMessage(effect.text);
                                    yield return StartCoroutine(Networkowner.opponent.PayCost(cost, this, cardEffectCategory, effectNumber, previousCostOptionCommands, ""));

                                }
                                else
                                {
                                    if (effect.lines[effectLineNumber + 1].Trim() == "{")
                                    {
                                        effectBlockIsSkipped = true;
                                        effectBlockIsSkippedUntilDepth = currentDepth;
                                        lastConditionFailed = true;
                                    }

                                }
                            }
                            // Bond looks in the waiting room for cards whose name equals the
                            // condition. An AI takes the first match; a human searches. Either way
                            // the opponent is told and the first selected card goes to hand.
                            if (effectLineCommand == AutoActEffectLine.Bond)
                            {
                                List<DeckCard> waitingRoom = Networkowner.GetCardsInLocation(GameLocation.WaitingRoom);
                                // Prefixing NameEquals turns the whole condition into a name
                                // match.
                                new CardRequirement("NameEquals " + condition).NarrowCardList(waitingRoom, this, null, targets, savedTargets);
                                if (waitingRoom.Count > 0)
                                {
                                    Networkowner.ClearSelectedCards();
                                    if (Networkowner.isAI)
                                    {
                                        // The AI skips the search; its pick is shown in the scry
                                        // area for a second before moving to hand.
                                        Networkowner.selectedCards.Add(waitingRoom[0]);
                                        yield return StartCoroutine(CardZone.MoveCard(waitingRoom[0], Networkowner.scryArea, false, false, true, true));
                                        yield return new WaitForSeconds(1);
                                    }
                                    else
                                    {
                                        yield return StartCoroutine(Networkowner.SearchDeck(Networkowner.waitingRoom, waitingRoom, false, "Bond: " + condition));
                                        yield return new WaitForSeconds(1);
                                    }
                                    // Both paths end with the first selected card going to hand.
                                    Networkowner.opponent.InGameMessage("Opponent added to hand", Networkowner.selectedCards);
                                    yield return StartCoroutine(CardZone.MoveCard(Networkowner.selectedCards[0], Networkowner.hand, false, false, false, true));

                                }
                                else
                                {
                                    Networkowner.SetMessage("No valid target for bond :(");
                                }
                            }
                            // The X commands change DeckCard.valueOfX, a static value shared by
                            // every card, so X set by one effect is still there for the next
                            // unless changed. Example: SetXValue 2, AddToXValue 3, MultiplyXValue
                            // 2 leaves X at 10.
                            if (effectLineCommand == AutoActEffectLine.SetXValue)
                            {
                                DeckCard.valueOfX = CheckForComparable(words[1], this, targets, effectLineNumber);
                            }
                            if (effectLineCommand == AutoActEffectLine.AddToXValue)
                            {
                                DeckCard.valueOfX = DeckCard.valueOfX + CheckForComparable(words[1], this, targets, effectLineNumber);
                            }
                            if (effectLineCommand == AutoActEffectLine.SubtractFromXValue)
                            {
                                DeckCard.valueOfX = DeckCard.valueOfX - CheckForComparable(words[1], this, targets, effectLineNumber);
                            }
                            if (effectLineCommand == AutoActEffectLine.MultiplyXValue)
                            {
                                DeckCard.valueOfX = DeckCard.valueOfX * CheckForComparable(words[1], this, targets, effectLineNumber);
                            }
                            // Reverse affects on-stage targets not already reversed.
                            // CannotBeReversed always blocks it; CannotBeReversedByAutoEffects
                            // blocks it only for an Auto effect from a character owned by the
                            // other player. Each reversal raises OnReversed on the target, with
                            // the opposing attacker as the other card, and OnReverseOpponent on
                            // this card.
                            if (effectLineCommand == AutoActEffectLine.Reverse)
                            {
                                foreach (DeckCard card in targets)
                                {
                                    if (card.position != CardPosition.Reverse && card.onStage)
                                    {
                                        if (!card.HasAppliedEffect(AppliedEffectType.CannotBeReversed) && !(card.HasAppliedEffect(AppliedEffectType.CannotBeReversedByAutoEffects) && effect.category == CardEffectCategory.Auto && card.Networkowner != Networkowner && IsCharacter()))
                                        {
                                            // Each reversal is awaited before its timings are
                                            // raised.
                                            yield return StartCoroutine(card.ChangeBattlePosition(CardPosition.Reverse));
                                            card.CheckForAutoEffects(AutoEffectLabel.OnReversed, card.Networkowner.opponent.attackingCharacter);
                                            CheckForAutoEffects(AutoEffectLabel.OnReverseOpponent, card);
                                        }
                                    }
                                }
                            }
                            // Targets become the cards recorded by the owner's last brainstorm.
                            if (effectLineCommand == AutoActEffectLine.TargetBrainstormed)
                            {
                                targets.Clear();
                                foreach (DeckCard card in Networkowner.brainstormedCards)
                                {
                                    targets.Add(card);
                                }
                            }
                            // Burn deals the given damage to the opponent unless this card has
                            // CannotDealDamage; zero or negative amounts deal nothing. The last
                            // argument tells TakeDamage whether the source is an Auto effect.
                            if (effectLineCommand == AutoActEffectLine.Burn)
                            {
                                if (!HasAppliedEffect(AppliedEffectType.CannotDealDamage))
                                {
                                    int damage = CheckForComparable(words[1], this, targets, effectLineNumber);
                                    if (damage > 0)
                                    {
                                        yield return StartCoroutine(Networkowner.opponent.TakeDamage(damage, this, effect.category == CardEffectCategory.Auto));
                                    }
                                }
                            }
                            // BurnSelf uses the same checks, with the owner taking the damage.
                            if (effectLineCommand == AutoActEffectLine.BurnSelf)
                            {
                                if (!HasAppliedEffect(AppliedEffectType.CannotDealDamage))
                                {
                                    int myDamage = CheckForComparable(words[1], this, targets, effectLineNumber);
                                    if (myDamage > 0)
                                    {
                                        yield return StartCoroutine(Networkowner.TakeDamage(myDamage, this, effect.category == CardEffectCategory.Auto));
                                    }
                                }
                            }
                            // One point of damage to the opponent, without the source or Auto flag
                            // that Burn passes.
                            if (effectLineCommand == AutoActEffectLine.ShotTriggerDamage)
                            {
                                yield return StartCoroutine(Networkowner.opponent.TakeDamage(1));
                            }
                            // Peek and RevealUpTo take a location and a maximum count. BottomOf
                            // locations read from the bottom of the zone instead of the top.
                            if (effectLineCommand == AutoActEffectLine.Peek || effectLineCommand == AutoActEffectLine.RevealUpTo)
                            {
                                targets.Clear();
                                if (words.Length > 1 && Enum.TryParse(words[1], true, out GameLocation loc))
                                {
                                    bool peekBottom = loc == GameLocation.BottomOfClock || loc == GameLocation.BottomOfDeck || loc == GameLocation.BottomOfStock || loc == GameLocation.BottomOfOpponentClock
                                    || loc == GameLocation.BottomOfOpponentDeck || loc == GameLocation.BottomOfOpponentStock;
                                    if (words.Length > 2)
                                    {
                                        int num = CheckForComparable(words[2], this, targets, effectLineNumber);
                                        CardZone cardLocation = Networkowner.GetZone(loc);
                                        // An unknown zone logs an error and moves on; because
                                        // continue bypasses the bottom of the loop, the cursor is
                                        // advanced here.
                                        if (cardLocation == null)
                                        {
                                            ErrorMessage("Null zone when tried to get " + words[1] + lineInfo);
                                            effectLineNumber++;
                                            continue;
                                        }
                                        // A human picks up to num cards in the deck viewer and the
                                        // effect waits until NetworkmakingChoice clears; the picks
                                        // become the targets.
                                        if (!Networkowner.isAI)
                                        {
                                            Networkowner.NetworkmakingChoice = true;
                                            Networkowner.NetworkchoiceUsingDeckViewer = true;
                                            Networkowner.ClearSelectedCards();
                                            Networkowner.searchOpen = true;
                                            if (Networkowner.game.gameMode == GameManager.GameMode.Online)
                                            {
                                                if (effectLineCommand == AutoActEffectLine.Peek)
                                                {
                                                    // LookAtUpTo and RevealUpTo differ only in viewer
                                                    // mode and prompt; the zone and the bottom flag tell
                                                    // the viewer where to read from.
                                                    Networkowner.myNetworkPlayer.Target_OpenDeckViewer(new List<DeckCard>(), DeckViewMode.LookAtUpTo, "Look at up to " + num + " cards", 0, num, cardLocation, peekBottom);
                                                }
                                                else
                                                {
                                                    Networkowner.myNetworkPlayer.Target_OpenDeckViewer(new List<DeckCard>(), DeckViewMode.RevealUpTo, "Reveal up to " + num + " cards", 0, num, cardLocation, peekBottom);
                                                }
                                            }
                                            else
                                            {
                                                if (effectLineCommand == AutoActEffectLine.Peek)
                                                {
                                                    Networkowner.ui.OpenDeckViewer(new List<DeckCard>(), DeckViewMode.LookAtUpTo, "Look at up to " + num + " cards", 0, num, cardLocation, peekBottom);
                                                }
                                                else
                                                {
                                                    Networkowner.ui.OpenDeckViewer(new List<DeckCard>(), DeckViewMode.RevealUpTo, "Reveal up to " + num + " cards", 0, num, cardLocation, peekBottom);
                                                }
                                            }
                                            
                                            yield return new WaitWhile(() => Networkowner.NetworkmakingChoice == true);
                                            targets.Clear();
                                            foreach (DeckCard card in Networkowner.selectedCards)
                                            {
                                                targets.Add(card);
                                            }
                                        }
                                        else
                                        {
                                            // An AI takes cards one at a time from the chosen end
                                            // into the zone owner's scry area, face up only for
                                            // RevealUpTo, until num are taken or the zone runs
                                            // out. topCard or bottomCard is read again after each
                                            // move because the move changes it.
                                            targets.Clear();
                                            List<DeckCard> peekedCards = new List<DeckCard>();
                                            DeckCard next = peekBottom ? cardLocation.bottomCard : cardLocation.topCard;
                                            while (next != null && peekedCards.Count < num)
                                            {
                                                targets.Add(next);
                                                peekedCards.Add(next);
                                                StartCoroutine(next.Flip(effectLineCommand == AutoActEffectLine.RevealUpTo));
                                                yield return StartCoroutine(CardZone.MoveCard(next, cardLocation.owner.scryArea, false, false, false, true));
                                                next = peekBottom ? cardLocation.bottomCard : cardLocation.topCard;
                                            }
                                            peekedCards = null;
                                        }
                                    }
                                    else
                                    {
                                        ErrorMessage("Second parameter of Peek or RevealUpTo must be an integer or X ( max number of cards to look at) " + lineInfo);
                                    }
                                }
                                else
                                {
                                    ErrorMessage("First parameter of Peek or RevealUpTo must be the location you are looking at cards from." + lineInfo);
                                }
                            }
                            // RevealExactly moves the top num cards, capped at the zone's size,
                            // into their owner's scry area and adds them to targets, then pauses a
                            // second. With 2 cards and num 5, only 2 move.
                            if (effectLineCommand == AutoActEffectLine.RevealExactly)
                            {
                                targets.Clear();
                                if (words.Length > 1 && Enum.TryParse(words[1], true, out GameLocation loc))
                                {
                                    if (words.Length > 2)
                                    {
                                        int num = CheckForComparable(words[2], this, targets, effectLineNumber);
                                        CardZone cardLocation = Networkowner.GetZone(loc);
                                        if (cardLocation == null)
                                        {
                                            ErrorMessage("Null zone when tried to get " + words[1] + lineInfo);
                                            effectLineNumber++;
                                            continue;
                                        }
                                        if (num > cardLocation.size)
                                        {
                                            num = cardLocation.size;
                                        }

                                        for (int i = 0; i < num; i++)
                                        {
                                            if (cardLocation.topCard != null)
                                            {
                                                DeckCard next = cardLocation.topCard;

                                                yield return StartCoroutine(CardZone.MoveCard(next, next.Networkowner.scryArea, false, false, true, true));
                                                targets.Add(next);

                                            }
                                        }
                                        yield return new WaitForSeconds(1);
                                    }
                                    else
                                    {
                                        ErrorMessage("Second parameter of RevealExactly must be an integer or X ( max number of cards to look at) " + lineInfo);
                                    }
                                }
                                else
                                {
                                    ErrorMessage("First parameter of RevealExactly must be the location you are looking at cards from." + lineInfo);
                                }
                            }
                            // MillUpTo checks only that the location names a zone; the cards
                            // always come from the top of the owner's deck. An AI mills all num
                            // cards. A human is asked before each card and stops at the first no:
                            // with num 3 the prompts read 3 left, 2 left, 1 left.
                            if (effectLineCommand == AutoActEffectLine.MillUpTo)
                            {
                                if (words.Length > 1 && Enum.TryParse(words[1], true, out GameLocation millLocation))
                                {
                                    if (words.Length > 2)
                                    {
                                        int num = CheckForComparable(words[2], this, targets, effectLineNumber);
                                        if (Networkowner.GetZone(millLocation) == null)
                                        {
                                            ErrorMessage("Null zone when tried to get " + words[1] + lineInfo);
                                            effectLineNumber++;
                                            continue;
                                        }
                                        if (Networkowner.isAI)
                                        {
                                            targets.Clear();
                                            for (int i = 0; i < num; i++)
                                            {
                                                DeckCard topCard = Networkowner.deck.topCard;
                                                targets.Add(topCard);
                                                yield return StartCoroutine(CardZone.MoveCard(topCard, Networkowner.waitingRoom, false, false, false, true));
                                                yield return StartCoroutine(Networkowner.CheckForEmptyDeck(false));
                                                yield return new WaitForSeconds(0.2f);
                                            }
                                        }
                                        else
                                        {
                                            Networkowner.NetworkmakingChoice = true;
                                            Networkowner.ClearSelectedCards();
                                            targets.Clear();
                                            for (int i = 0; i < num; i++)
                                            {
                                                yield return StartCoroutine(Networkowner.AskYesNoQuestion("Mill next card? (" + (num - i) + " left)", this, null, null, null, false));
                                                if (!Networkowner.yesNoAnswer)
                                                {
                                                    break;
                                                }
                                                DeckCard milled = Networkowner.deck.topCard;
                                                yield return StartCoroutine(CardZone.MoveCard(milled, Networkowner.waitingRoom, false, false, false, true));
                                                targets.Add(milled);
                                                Networkowner.InGameMessage("You milled:", milled);
                                            }
                                            // Both players are then shown the full list of milled
                                            // cards.
                                            Networkowner.InGameMessage("You milled: ", targets);
                                            Networkowner.opponent.InGameMessage("Opponent milled: ", targets);
                                        }
                                    }
                                    else
                                    {
                                        ErrorMessage("Second parameter of MillUpTo must be an integer or X ( max number of cards to look at) " + lineInfo);
                                    }
                                }
                                else
                                {
                                    ErrorMessage("First parameter of MillUpTo must be the location you are looking at cards from." + lineInfo);
                                }
                            }
                            // PeekTop shows the top card of the named location. An AI moves it
                            // into the zone owner's scry area; a human sees it in the viewer while
                            // the same move runs alongside, and the effect waits until the viewer
                            // is done.
                            if (effectLineCommand == AutoActEffectLine.PeekTop)
                            {
                                if (Enum.TryParse(words[1], true, out GameLocation loc))
                                {
                                    CardZone cardLocation = Networkowner.GetZone(loc);
                                    if (cardLocation == null)
                                    {
                                        ErrorMessage("Null zone when tried to get " + words[1] + lineInfo);
                                    }
                                    targets.Clear();
                                    if (cardLocation.topCard != null)
                                    {
                                        if (Networkowner.isAI)
                                        {
                                            targets.Add(cardLocation.topCard);
                                            yield return StartCoroutine(CardZone.MoveCard(cardLocation.topCard, cardLocation.owner.scryArea, false, false, false, true));
                                        }
                                        else
                                        {
                                            Networkowner.NetworkmakingChoice = true;
                                            Networkowner.NetworkchoiceUsingDeckViewer = true;
                                            Networkowner.searchOpen = true;
                                            if (Networkowner.game.gameMode == GameManager.GameMode.Online)
                                            {
                                                // The viewer gets the zone as well as the card.
                                                Networkowner.myNetworkPlayer.Target_OpenDeckViewer(new List<DeckCard>() { cardLocation.topCard }, DeckViewMode.View, "", 1, 1, cardLocation);
                                            }
                                            else
                                            {
                                                Networkowner.ui.OpenDeckViewer(new List<DeckCard>() { cardLocation.topCard }, DeckViewMode.View, "", 1, 1, cardLocation);
                                            }
                                            
                                            
                                            targets.Clear();
                                            targets.Add(cardLocation.topCard);
                                             StartCoroutine(CardZone.MoveCard(cardLocation.topCard, cardLocation.owner.scryArea, false, false, false, true));
                                            yield return new WaitWhile(() => Networkowner.NetworkmakingChoice == true);
                                        }
                                    }
                                }
                                else
                                {
                                    ErrorMessage("First parameter of Peek must be the location you are looking at cards from. " + lineInfo);
                                }
                            }
                            // View shows the current targets to a human owner and waits for
                            // NetworkmakingChoice to clear; AI owners skip it.
                            if (effectLineCommand == AutoActEffectLine.View)
                            {
                                if (!Networkowner.isAI)
                                {
                                    Networkowner.searchOpen = true;
                                    if (Networkowner.game.gameMode == GameManager.GameMode.Online)
                                    {
                                        Networkowner.myNetworkPlayer.Target_OpenDeckViewer(targets, DeckViewMode.View, "", 1, 1, null);
                                    }
                                    else
                                    {
                                        if (Networkowner.ui != null)
                                        {
                                            Networkowner.ui.OpenDeckViewer(targets, DeckViewMode.View, "", 1, 1);
                                        }
                                    }
                                   
                                    Networkowner.NetworkmakingChoice = true;
                                    yield return new WaitWhile(() => Networkowner.NetworkmakingChoice == true);
                                }
                            }
                            // OpponentView does the same for the opponent; an AI opponent skips
                            // it.
                            if (effectLineCommand == AutoActEffectLine.OpponentView)
                            {
                                if (!Networkowner.opponent.isAI)
                                {
                                    Networkowner.opponent.searchOpen = true;
                                    if (Networkowner.game.gameMode == GameManager.GameMode.Online)
                                    {
                                        Networkowner.opponent.myNetworkPlayer.Target_OpenDeckViewer(targets, DeckViewMode.View, "", 1, 1, null);
                                    }
                                    else
                                    {
                                        if (Networkowner.opponent.ui != null)
                                        {
                                            Networkowner.opponent.ui.OpenDeckViewer(targets, DeckViewMode.View, "", 1, 1);
                                        }
                                    }
                                    
                                    Networkowner.opponent.NetworkmakingChoice = true;
                                    yield return new WaitWhile(() => Networkowner.opponent.NetworkmakingChoice == true);
                                }
                            }
                            // EndPeek returns every card in both players' scry areas, then any in
                            // their flipped-card areas, to their own decks one at a time.
                            if (effectLineCommand == AutoActEffectLine.EndPeek)
                            {
                                while (Networkowner.scryArea.topCard != null)
                                {
                                    yield return StartCoroutine(CardZone.MoveCard(Networkowner.scryArea.topCard, Networkowner.deck, false, false, false, true));
                                }
                                // The flipped-card loops log a warning because cards are expected
                                // in the scry area when EndPeek runs.
                                while (Networkowner.flippedCards.topCard != null)
                                {
                                    Debug.LogWarning("Cards are in the FlippedCards area instead of scryArea when EndPeek is called.");
                                    yield return StartCoroutine(CardZone.MoveCard(Networkowner.flippedCards.topCard, Networkowner.deck, false, false, false, true));
                                }
                                while (Networkowner.opponent.scryArea.topCard != null)
                                {
                                    yield return StartCoroutine(CardZone.MoveCard(Networkowner.opponent.scryArea.topCard, Networkowner.opponent.deck, false, false, false, true));
                                }
                                while (Networkowner.opponent.flippedCards.topCard != null)
                                {
                                    Debug.LogWarning("Cards are in the FlippedCards area instead of scryArea when EndPeek is called.");
                                    yield return StartCoroutine(CardZone.MoveCard(Networkowner.opponent.flippedCards.topCard, Networkowner.opponent.deck, false, false, false, true));
                                }
                            }
                            // GainEffect collects the lines of the block that follows, without its
                            // outer braces, and parses them as one new effect given to every
                            // target; the block is marked skipped so it does not run now. Example:
                            // GainEffect, {, A, {, B, }, } collects A, {, B, }.
                            if (effectLineCommand == AutoActEffectLine.GainEffect)
                            {
                                // The skip depth is the command's own depth, so the block's
                                // closing } ends the skip.
                                effectBlockIsSkipped = true;
                                effectBlockIsSkippedUntilDepth = currentDepth;
                                List<string> effectLines = new List<string>();
                                int j = effectLineNumber + 1;
                                int blockDepth = 0;
                                // blockDepth counts braces within the collected block, starting
                                // with its opening {, which is not kept; the } that brings it back
                                // to 0 ends the scan.
                                for (; j < effect.lines.Count; j++)
                                {
                                    string line = Regex.Split(effect.lines[j], "//")[0].Trim();
                                    if (line == "{")
                                    {
                                        blockDepth++;
                                        if (blockDepth > 1)
                                        {
                                            effectLines.Add(line);
                                        }
                                    }
                                    else if (line == "}")
                                    {
                                        blockDepth--;
                                        if (blockDepth <= 0)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            effectLines.Add(line);
                                        }
                                    }
                                    else
                                    {
                                        effectLines.Add(line);
                                    }
                                }
                                // One parsed effect object is shared by all targets; its origin
                                // fields are set to this card and effect before each give.
                                CardEffect gainedEffect = CardLibrary.ParseSingleEffect(effectLines.ToArray());
                                foreach (DeckCard card in targets)
                                {
                                    gainedEffect.originCard = this;
                                    gainedEffect.originEffectNumber = effectNumber;
                                    gainedEffect.originCategory = effect.category;
                                    card.ApplyEffect(new AppliedEffect(AppliedEffectType.GiveEffect, gainedEffect, lastingIsSet, card.Networkowner != Networkowner));
                                    card.UpdatePreviewText();
                                }
                                lastingIsSet = false;
                            }
                            // GainEffectUntil gives the collected effect until any of the |
                            // separated AutoEffectLabels in the condition; names that do not parse
                            // are reported and left out. It does not read or reset lastingIsSet.
                            if (effectLineCommand == AutoActEffectLine.GainEffectUntil)
                            {
                                effectBlockIsSkipped = true;
                                effectBlockIsSkippedUntilDepth = currentDepth;
                                List<string> effectLines = new List<string>();
                                int j = effectLineNumber + 1;
                                int numOpenBlocks = 0;
                                for (; j < effect.lines.Count; j++)
                                {
                                    string line = Regex.Split(effect.lines[j], "//")[0].Trim();
                                    if (line == "{")
                                    {
                                        numOpenBlocks++;
                                        if (numOpenBlocks > 1)
                                        {
                                            effectLines.Add(line);
                                        }
                                    }
                                    else if (line == "}")
                                    {
                                        numOpenBlocks--;
                                        if (numOpenBlocks <= 0)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            effectLines.Add(line);
                                        }
                                    }
                                    else
                                    {
                                        effectLines.Add(line);
                                    }
                                }
                                CardEffect gainedEffect = CardLibrary.ParseSingleEffect(effectLines.ToArray());
                                foreach (DeckCard card in targets)
                                {
                                    gainedEffect.originCard = this;
                                    gainedEffect.originEffectNumber = effectNumber;
                                    gainedEffect.originCategory = effect.category;
                                    // The duration flag is false; the end comes from the special
                                    // timings instead.
                                    AppliedEffect givenEffect = new AppliedEffect(AppliedEffectType.GiveEffect, gainedEffect, false, card.Networkowner != Networkowner);
                                    givenEffect.until = AppliedEffect.Until.SpecialTiming;
                                    // The timing list is parsed again for each target.
                                    string[] specialTimings = Regex.Split(condition, @"\|");
                                    for (int k = 0; k < specialTimings.Length; k++)
                                    {
                                        string timing = specialTimings[k];
                                        if (Enum.TryParse(timing.Trim(), true, out AutoEffectLabel parsedTiming))
                                        {
                                            givenEffect.specialUntilTimings.Add(parsedTiming);
                                        }
                                        else
                                        {
                                            ErrorMessage("No AutoEffectLabel named " + timing + " " + lineInfo);
                                        }
                                    }
                                    card.ApplyEffect(givenEffect);
                                    card.UpdatePreviewText();
                                }
                            }
                            // Stand and Rest skip cards already in that position or off stage and
                            // await each change in turn.
                            if (effectLineCommand == AutoActEffectLine.Stand)
                            {
                                foreach (DeckCard card in targets)
                                {
                                    if (card.position == CardPosition.Stand || !card.onStage)
                                    {
                                        continue;
                                    }
                                    yield return StartCoroutine(card.ChangeBattlePosition(CardPosition.Stand));
                                }
                            }
                            if (effectLineCommand == AutoActEffectLine.Rest)
                            {
                                foreach (DeckCard card in targets)
                                {
                                    if (card.position == CardPosition.Rest || !card.onStage)
                                    {
                                        continue;
                                    }
                                    yield return StartCoroutine(card.ChangeBattlePosition(CardPosition.Rest));
                                }
                            }
                            // DontStand only sets a flag on each target for its next stand phase.
                            if (effectLineCommand == AutoActEffectLine.DontStand)
                            {
                                foreach (DeckCard card in targets)
                                {
                                    card.dontStandDuringNextStandPhase = true;
                                }
                            }
                            // Heal moves the top card of the owner's clock to the waiting room and
                            // raises the heal timings; with an empty clock nothing happens.
                            if (effectLineCommand == AutoActEffectLine.Heal)
                            {
                                if (Networkowner.clock.topCard != null)
                                {
                                    yield return StartCoroutine(CardZone.MoveCard(Networkowner.clock.topCard, Networkowner.waitingRoom, false, false, false, true));
                                    Networkowner.CheckTimingForAll(AutoEffectLabel.OnHealToWaitingRoom, this, null, 0, effect);
                                    Networkowner.opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentHealToWaitingRoom, this, null, 0, effect);
                                }
                            }
                            // Sacrifice offers to send this card to the waiting room so that
                            // otherCard returns to its previous slot rested. It is offered only
                            // when this card is on stage, otherCard is in the owner's waiting room
                            // and the condition holds with otherCard as the target.
                            if (effectLineCommand == AutoActEffectLine.Sacrifice)
                            {
                                if (otherCard == null)
                                {
                                    ErrorMessage("Sacrifice has null sent card." + lineInfo);
                                }
                                if (onStage && otherCard != null && otherCard.location == Networkowner.waitingRoom && TestIfStatement(condition, this, new List<DeckCard>() { otherCard }, null, savedTargets))
                                {
                                    if (Networkowner.isAI)
                                    {
                                        AIChoiceSettings decider = new AIChoiceSettings(AIChoiceContext.Sacrifice, 0, effectNumber, effect);

                                        Networkowner.yesNoAnswer = Networkowner.ai.ShouldUseAutoEffect(this, effect, decider, otherCard);
                                    }
                                    else
                                    {
                                        // The prompt names both cards; the AI path instead asks
                                        // ShouldUseAutoEffect with a Sacrifice context.
                                        yield return StartCoroutine(Networkowner.AskYesNoQuestion("Send " + this.name + " to the waiting room to return " + otherCard.name + " to the stage rested?", this, null, new List<DeckCard>() { otherCard }, effect));
                                    }


                                    if (Networkowner.yesNoAnswer == true)
                                    {
                                        // This card leaves first, then otherCard takes its
                                        // previous slot.
                                        yield return StartCoroutine(Networkowner.SendCharacterFromStageToWaitingRoom(this));
                                        yield return StartCoroutine(Networkowner.PlaceCardOnStage(otherCard, otherCard.previousPosition, true, this, effect));
                                    }
                                }
                            }
                            // Revive returns waiting-room targets that remember a previous slot to
                            // that slot, with the same third argument true as Sacrifice; other
                            // targets are passed over.
                            if (effectLineCommand == AutoActEffectLine.Revive)
                            {
                                foreach (DeckCard card in new List<DeckCard>(targets))
                                {
                                    if (card.location == card.Networkowner.waitingRoom && card.previousPosition != null)
                                    {
                                        yield return StartCoroutine(card.Networkowner.PlaceCardOnStage(card, card.previousPosition, true, this, effect));
                                    }
                                }
                            }
                            // Discard makes the owner pay a discard of words[1] cards meeting the
                            // requirement built from words[2] on; a count of zero or less asks for
                            // nothing.
                            if (effectLineCommand == AutoActEffectLine.Discard)
                            {
                                string requirement = "";
                                for (int i = 2; i < words.Length; i++)
                                {
                                    requirement = requirement + " " + words[i];
                                }
                                int numToPay = CheckForComparable(words[1], this, targets, effectLineNumber);
                                if (numToPay > 0)
                                {
                                    yield return StartCoroutine(Networkowner.PayCost(new EffectCost(CostType.Discard, numToPay, new CardRequirement(requirement.Trim())), this, cardEffectCategory, effectNumber));
                                }

                            }
                            // Only the first card found facing this one is kept.
                            if (effectLineCommand == AutoActEffectLine.TargetFacing)
                            {
                                targets.Clear();
                                List<DeckCard> potential = Networkowner.GetCardsInLocation(GameLocation.Facing, this);
                                if (potential.Count > 0)
                                {
                                    targets.Add(potential[0]);
                                }
                            }
                            // Reveal shows each target in its owner's scry area, face up, for a
                            // second, then returns them in reverse order to the zone stored in
                            // previousPosition. That field is overwritten on every revealed card,
                            // and other commands here read it.
                            if (effectLineCommand == AutoActEffectLine.Reveal)
                            {
                                DeckCard[] currentTargets = targets.ToArray();
                                Networkowner.opponent.InGameMessage("Revealed:", targets);
                                Networkowner.InGameMessage("Revealed:", targets);
                                for (int i = 0; i < currentTargets.Length; i++)
                                {
                                    currentTargets[i].previousPosition = currentTargets[i].location;
                                    yield return StartCoroutine(CardZone.MoveCard(currentTargets[i], currentTargets[i].Networkowner.scryArea, false, true, false, true));
                                    yield return new WaitForEndOfFrame();
                                    StartCoroutine(currentTargets[i].Flip(true));
                                }
                                yield return new WaitForSeconds(1);
                                for (int i = currentTargets.Length - 1; i >= 0; i--)
                                {
                                    yield return StartCoroutine(CardZone.MoveCard(currentTargets[i], currentTargets[i].previousPosition, false, false, false, true));
                                }
                                currentTargets = null;
                            }
                            // Wait pauses for the number of seconds in words[1]; an unreadable
                            // number means no pause.
                            if (effectLineCommand == AutoActEffectLine.Wait)
                            {
                                if (float.TryParse(words[1], out float interval))
                                {
                                    yield return new WaitForSeconds(interval);
                                }
                            }
                            // Targets become just otherCard, or nothing when it is null.
                            if (effectLineCommand == AutoActEffectLine.TargetSent)
                            {
                                targets.Clear();
                                if (otherCard != null)
                                {
                                    targets.Add(otherCard);
                                }
                            }
                            if (effectLineCommand == AutoActEffectLine.TargetSelf)
                            {
                                targets.Clear();
                                targets.Add(this);
                            }
                            // FirstTarget keeps only the first target; an empty list stays empty.
                            if (effectLineCommand == AutoActEffectLine.FirstTarget)
                            {
                                if (targets.Count > 0)
                                {
                                    DeckCard firstTarget = targets[0];
                                    targets.Clear();
                                    targets.Add(firstTarget);
                                }
                            }
                            // Block durations: 1 normally; with lastingIsSet, 2 on the owner's
                            // turn and 3 otherwise. The stored count is only raised, so a shorter
                            // block never cuts a longer one short: a count of 3 stays 3 when a 1
                            // is applied.
                            if (effectLineCommand == AutoActEffectLine.BlockEncore)
                            {
                                int duration = 1;
                                if (lastingIsSet)
                                {
                                    if (!isOwnersTurn)
                                    {
                                        duration = 3;
                                    }
                                    else
                                    {
                                        duration = 2;
                                    }

                                }
                                if (Networkowner.encoreBlockedCount < duration)
                                {
                                    Networkowner.encoreBlockedCount = duration;
                                }
                                lastingIsSet = false;
                            }
                            // Same duration rule, applied to the opponent's encore count, with a
                            // message to the opponent.
                            if (effectLineCommand == AutoActEffectLine.BlockOpponentEncore)
                            {
                                int duration = 1;
                                if (lastingIsSet)
                                {
                                    if (!isOwnersTurn)
                                    {
                                        duration = 3;
                                    }
                                    else
                                    {
                                        duration = 2;
                                    }

                                }
                                if (Networkowner.opponent.encoreBlockedCount < duration)
                                {
                                    Networkowner.opponent.encoreBlockedCount = duration;
                                }
                                Networkowner.opponent.InGameMessage("You cannot use ENCORE until " + (!lastingIsSet ? "end of turn." : "end of your turn"));
                                lastingIsSet = false;
                            }
                            // Same duration rule, applied to the opponent's events count.
                            if (effectLineCommand == AutoActEffectLine.BlockOpponentEvents)
                            {
                                int duration = 1;
                                if (lastingIsSet)
                                {
                                    if (!isOwnersTurn)
                                    {
                                        duration = 3;
                                    }
                                    else
                                    {
                                        duration = 2;
                                    }

                                }
                                if (Networkowner.opponent.eventsBlockedCount < duration)
                                {
                                    Networkowner.opponent.eventsBlockedCount = duration;
                                }
                                Networkowner.opponent.InGameMessage("You cannot use events until " + (!lastingIsSet ? "end of turn." : "end of your turn"));
                                lastingIsSet = false;
                            }
                            // BlockOpponentClimax sets a flag with no duration count.
                            if (effectLineCommand == AutoActEffectLine.BlockOpponentClimax)
                            {
                                Networkowner.opponent.climaxBlocked = true;
                                Networkowner.opponent.InGameMessage("You cannot play climax cards until end of your next turn.");
                            }
                            // Same duration rule, applied to the opponent's act count.
                            if (effectLineCommand == AutoActEffectLine.BlockOpponentAct)
                            {
                                int duration = 1;
                                if (lastingIsSet)
                                {
                                    if (!isOwnersTurn)
                                    {
                                        duration = 3;
                                    }
                                    else
                                    {
                                        duration = 2;
                                    }

                                }
                                if (Networkowner.opponent.actBlockedCount < duration)
                                {
                                    Networkowner.opponent.actBlockedCount = duration;
                                }
                                lastingIsSet = false;
                                Networkowner.opponent.InGameMessage("You cannot use on stage ACT until " + (!lastingIsSet ? "end of turn." : "end of your turn"));
                            }
                            // BlockOpponentBackup sets a flag with no duration count.
                            if (effectLineCommand == AutoActEffectLine.BlockOpponentBackup)
                            {
                                Networkowner.opponent.backupBlocked = true;
                                Networkowner.opponent.InGameMessage("You cannot play backup until end of turn.");
                            }
                            // UntilEndOfOpponentsTurn marks the next applying command as lasting;
                            // on its own it changes nothing.
                            if (effectLineCommand == AutoActEffectLine.UntilEndOfOpponentsTurn)
                            {
                                lastingIsSet = true;
                            }
                            // Change and ChangeRested put the first target into this card's
                            // previous slot, rested for ChangeRested, raising OnUseChange when the
                            // effect text contains CHANGE. If an attack is under way and this card
                            // was the battle opponent, the replacement takes its place.
                            if ((effectLineCommand == AutoActEffectLine.Change || effectLineCommand == AutoActEffectLine.ChangeRested) && targets.Count > 0)
                            {
                                if (effect.text.Contains("CHANGE"))
                                {
                                    Networkowner.CheckTimingForAll(AutoEffectLabel.OnUseChange, this, null, 0, effect);
                                }
                                DeckCard replacement = targets[0];
                                yield return StartCoroutine(Networkowner.PlaceCardOnStage(replacement, previousPosition, effectLineCommand == AutoActEffectLine.ChangeRested, this, effect));
                                if (replacement.Networkowner.opponent.attackingCharacter != null)
                                {
                                    if (replacement.Networkowner.opponent.battleOpponent == this)
                                    {
                                        replacement.Networkowner.opponent.battleOpponent = replacement;
                                    }
                                }
                            }
                            // Fusion places the first target onto this card's current slot with
                            // the extra true argument, then raises OnGainMarker on the target and
                            // the two become-marker timings on this card.
                            if (effectLineCommand == AutoActEffectLine.Fusion && targets.Count > 0)
                            {
                                yield return targets[0].Networkowner.PlaceCardOnStage(targets[0], location, false, this, effect, true);
                                targets[0].CheckForAutoEffects(AutoEffectLabel.OnGainMarker, this);
                                CheckForAutoEffects(AutoEffectLabel.OnBecomeMarker, targets[0]);
                                CheckForAutoEffects(AutoEffectLabel.OnBecomeMarkerFromStage, targets[0]);
                            }
                            // Marker_FaceUp runs only while this card is on stage: each target
                            // leaves the stage if needed and goes under this card's slot.
                            // OnBecomeMarkerFromStage fires only for targets that were on stage,
                            // which is why that state is read before the move. Stage stats update
                            // once at the end.
                            if (effectLineCommand == AutoActEffectLine.Marker_FaceUp && onStage)
                            {
                                foreach (DeckCard card in targets)
                                {
                                    bool markerWasStaged = card.onStage;
                                    if (card.onStage)
                                    {
                                        card.LeaveStage();
                                    }
                                    // Markers go to the bottom of this card's zone, under it.
                                    yield return StartCoroutine(CardZone.MoveCardToBottom(card, location));

                                    card.NetworkonStage = false;
                                    CheckForAutoEffects(AutoEffectLabel.OnGainMarker, card);
                                    card.CheckForAutoEffects(AutoEffectLabel.OnBecomeMarker, this);
                                    if (markerWasStaged)
                                    {
                                        card.CheckForAutoEffects(AutoEffectLabel.OnBecomeMarkerFromStage, this);
                                    }

                                }
                                Networkowner.UpdateStageStats();
                            }
                            // Face-down markers get specialFaceDown and only OnGainMarker on this
                            // card; the become-marker timings are not raised for them.
                            if (effectLineCommand == AutoActEffectLine.Marker_FaceDown && onStage)
                            {
                                foreach (DeckCard card in targets)
                                {

                                    if (card.onStage)
                                    {
                                        card.LeaveStage();
                                    }
                                    // The extra true argument is the face-down form of the move.
                                    yield return StartCoroutine(CardZone.MoveCardToBottom(card, location, false, true));

                                    card.NetworkonStage = false;
                                    card.NetworkspecialFaceDown = true;
                                    CheckForAutoEffects(AutoEffectLabel.OnGainMarker, card);
                                }
                                Networkowner.UpdateStageStats();
                            }
                            // Same as the marker commands above, but under the first saved target,
                            // which must be on stage.
                            if ((effectLineCommand == AutoActEffectLine.MarkerTargetsUnderSavedTarget_FaceUp || effectLineCommand == AutoActEffectLine.MarkerTargetsUnderSavedTarget_FaceDown) && savedTargets.Length > 0 && savedTargets[0].onStage)
                            {
                                foreach (DeckCard card in targets)
                                {
                                    bool markerWasStaged = card.onStage;
                                    if (card.onStage)
                                    {
                                        card.LeaveStage();
                                    }
                                    if (effectLineCommand == AutoActEffectLine.MarkerTargetsUnderSavedTarget_FaceDown)
                                    {
                                        card.NetworkspecialFaceDown = true;
                                    }
                                    // The fourth argument is true only for the face-down form,
                                    // which also gets specialFaceDown before the move.
                                    yield return StartCoroutine(CardZone.MoveCardToBottom(card, savedTargets[0].location, false, effectLineCommand == AutoActEffectLine.MarkerTargetsUnderSavedTarget_FaceDown));

                                    savedTargets[0].CheckForAutoEffects(AutoEffectLabel.OnGainMarker, card);
                                    if (effectLineCommand == AutoActEffectLine.MarkerTargetsUnderSavedTarget_FaceUp)
                                    {
                                        card.CheckForAutoEffects(AutoEffectLabel.OnBecomeMarker, savedTargets[0]);
                                        if (markerWasStaged)
                                        {
                                            card.CheckForAutoEffects(AutoEffectLabel.OnBecomeMarkerFromStage, savedTargets[0]);
                                        }
                                    }

                                }
                                Networkowner.UpdateStageStats();
                            }
                            // GainSpecialEffect gives each target the named AppliedEffectType with
                            // value 1 and consumes lastingIsSet; an unknown name gives nothing.
                            if (effectLineCommand == AutoActEffectLine.GainSpecialEffect)
                            {
                                if (Enum.TryParse(words[1], true, out AppliedEffectType newEffectType))
                                {
                                    foreach (DeckCard card in targets)
                                    {
                                        card.ApplyEffect(new AppliedEffect(newEffectType, 1, lastingIsSet, card.Networkowner != Networkowner));
                                    }
                                    lastingIsSet = false;
                                }
                                else
                                {
                                    ErrorMessage(words[1] + " is not an AppliedEffectType\n" + lineInfo);
                                }
                            }
                            // PlaceOnStage reads four optional true/false words: facingUp, moving,
                            // hasOpponent, repeatBack. Missing words keep the defaults false,
                            // true, true, false, but a word that is present and not a boolean
                            // counts as false. Example: PlaceOnStage true gives true, true, true,
                            // false.
                            if (effectLineCommand == AutoActEffectLine.PlaceOnStage && targets.Count > 0)
                            {
                                bool facingUp = false;
                                bool moving = true;
                                bool hasOpponent = true;
                                bool repeatBack = false;
                                if (words.Length > 1)
                                {
                                    if (!bool.TryParse(words[1], out facingUp))
                                    {
                                        facingUp = false;
                                    }
                                }
                                if (words.Length > 2)
                                {
                                    if (!bool.TryParse(words[2], out moving))
                                    {
                                        moving = false;
                                    }
                                }
                                if (words.Length > 3)
                                {
                                    if (!bool.TryParse(words[3], out hasOpponent))
                                    {
                                        hasOpponent = false;
                                    }
                                }
                                if (words.Length > 4)
                                {
                                    if (!bool.TryParse(words[4], out repeatBack))
                                    {
                                        repeatBack = false;
                                    }
                                }

                                // Slots are worked out once from the first target's owner and each
                                // used slot is removed, so several targets land in different slots
                                // and targets beyond the slot count are skipped.
                                List<CardZone> validSlots = targets[0].Networkowner.GetStageSlots(facingUp, moving, hasOpponent);
                                foreach (DeckCard card in targets)
                                {
                                    if (validSlots.Count > 0)
                                    {
                                        if (Networkowner.isAI)
                                        {
                                            if (card.Networkowner == Networkowner)
                                            {
                                                // An AI picks slots for its own cards with
                                                // repeatBack passed on; for other cards it picks at
                                                // random.
                                                Networkowner.chosenSlot = Networkowner.ai.ChooseSlotToPlaceCard(card, validSlots, repeatBack);
                                            }
                                            else
                                            {
                                                Networkowner.chosenSlot = validSlots[Mathf.FloorToInt(UnityEngine.Random.value * validSlots.Count)];
                                            }
                                        }
                                        else
                                        {
                                            Networkowner.SetMessage("Choose a slot to place " + card.name + " in.");
                                            yield return StartCoroutine(Networkowner.ChooseSlot(validSlots));
                                        }
                                        // The card goes through its own owner's PlaceCardOnStage
                                        // even when the effect owner chose the slot.
                                        yield return StartCoroutine(card.Networkowner.PlaceCardOnStage(card, Networkowner.chosenSlot, repeatBack, this, effect));
                                        validSlots.Remove(Networkowner.chosenSlot);
                                    }
                                }

                            }
                            // The opponent chooses here, and the slot list is rebuilt for each
                            // target from the first target's owner.
                            if (effectLineCommand == AutoActEffectLine.OpponentPlaceOnStage && targets.Count > 0)
                            {
                                bool facingUp = false;
                                bool moving = true;
                                bool hasOpponent = true;
                                bool repeatBack = false;
                                if (words.Length > 1)
                                {
                                    if (!bool.TryParse(words[1], out facingUp))
                                    {
                                        facingUp = false;
                                    }
                                }
                                if (words.Length > 2)
                                {
                                    if (!bool.TryParse(words[2], out moving))
                                    {
                                        moving = false;
                                    }
                                }
                                if (words.Length > 3)
                                {
                                    if (!bool.TryParse(words[3], out hasOpponent))
                                    {
                                        hasOpponent = false;
                                    }
                                }
                                if (words.Length > 4)
                                {
                                    if (!bool.TryParse(words[4], out repeatBack))
                                    {
                                        repeatBack = false;
                                    }
                                }
                                foreach (DeckCard card in targets)
                                {
                                    List<CardZone> validSlots = targets[0].Networkowner.GetStageSlots(facingUp, moving, hasOpponent);
                                    if (validSlots.Count > 0)
                                    {
                                        if (Networkowner.opponent.isAI)
                                        {
                                            if (card.Networkowner == Networkowner.opponent)
                                            {
                                                Networkowner.opponent.chosenSlot = Networkowner.opponent.ai.ChooseSlotToPlaceCard(card, validSlots, repeatBack);
                                            }
                                            else
                                            {
                                                Networkowner.opponent.chosenSlot = validSlots[Mathf.FloorToInt(UnityEngine.Random.value * validSlots.Count)];
                                            }
                                        }
                                        else
                                        {
                                            Networkowner.opponent.SetMessage("Choose a slot to place " + card.name + " in.");
                                            yield return StartCoroutine(Networkowner.opponent.ChooseSlot(validSlots));
                                        }
                                        yield return StartCoroutine(card.Networkowner.PlaceCardOnStage(card, Networkowner.opponent.chosenSlot, repeatBack, this, effect));
                                        validSlots.Remove(Networkowner.opponent.chosenSlot);
                                    }
                                }

                            }
                            // MoveToOpenPosition moves the first target to a slot from
                            // GetStageSlots, with optional allowCenterMove and allowSwap words
                            // (true when missing, false when present but not boolean). CannotMove,
                            // or CannotMoveExceptBy whose stored condition fails, stops the line,
                            // advancing the cursor because of the continue.
                            if (effectLineCommand == AutoActEffectLine.MoveToOpenPosition && targets.Count > 0)
                            {
                                bool allowCenterMove = true;
                                bool allowSwap = true;
                               if (words.Length > 1)
                                {
                                    if (!bool.TryParse(words[1], out allowCenterMove))
                                    {
                                        allowCenterMove = false;
                                    }
                                }
                                if (words.Length > 2)
                                {
                                    if (!bool.TryParse(words[2], out allowSwap))
                                    {
                                        allowSwap = false;
                                    }
                                }
                                DeckCard card = targets[0];
                                if (card.HasAppliedEffect(AppliedEffectType.CannotMove) || (card.HasAppliedEffect(AppliedEffectType.CannotMoveExceptBy, null, out AppliedEffect e) && !TestIfStatement(e.stringParam, card, targets, null, savedTargets)))
                                {
                                    effectLineNumber++;
                                    continue;
                                }
                                List<CardZone> validSlots = card.Networkowner.GetStageSlots(true, allowCenterMove, allowSwap);
                                if (validSlots.Count > 0)
                                {

                                    if (Networkowner.isAI)
                                    {
                                        if (card.Networkowner == Networkowner)
                                        {
                                            // The AI plans moves of its own cards; other cards get
                                            // a random slot.
                                            Networkowner.chosenSlot = Networkowner.ai.ChooseSlotToMoveCard(card, validSlots);
                                        }
                                        else
                                        {
                                           Networkowner.chosenSlot = validSlots[Mathf.FloorToInt(UnityEngine.Random.value * validSlots.Count)];
                                        }
                                    }
                                    else
                                    {
                                        Networkowner.SetMessage("Choose a slot to move the character to");
                                        yield return StartCoroutine(Networkowner.ChooseSlot(validSlots, false));
                                    }
                                    
                                    // The move swaps slot contents, so a card already in the
                                    // chosen slot trades places.
                                    yield return StartCoroutine(CardZone.SwapContents(card.location, Networkowner.chosenSlot));
                                }


                            }
                            // Opponent-chosen version of the same move.
                            if (effectLineCommand == AutoActEffectLine.OpponentMoveToOpenPosition && targets.Count > 0)
                            {
                                bool allowCenterMove = true;
                                bool allowSwap = true;
                                if (words.Length > 1)
                                {
                                    if (!bool.TryParse(words[1], out allowCenterMove))
                                    {
                                        allowCenterMove = false;
                                    }
                                }
                                if (words.Length > 2)
                                {
                                    if (!bool.TryParse(words[2], out allowSwap))
                                    {
                                        allowSwap = false;
                                    }
                                }
                                DeckCard card = targets[0];
                                if (card.HasAppliedEffect(AppliedEffectType.CannotMove) || (card.HasAppliedEffect(AppliedEffectType.CannotMoveExceptBy, null, out AppliedEffect e) && !TestIfStatement(e.stringParam, card, targets, null, savedTargets)))
                                {
                                    effectLineNumber++;
                                    continue;
                                }
                                List<CardZone> validSlots = card.Networkowner.GetStageSlots(true, allowCenterMove, allowSwap);
                                if (validSlots.Count > 0)
                                {
                                    if (Networkowner.opponent.isAI)
                                    {
                                        if (card.Networkowner == Networkowner)
                                        {
                                            Networkowner.opponent.chosenSlot = Networkowner.opponent.ai.ChooseSlotToMoveCard(card, validSlots);
                                        }
                                        else
                                        {
                                            Networkowner.opponent.chosenSlot = validSlots[Mathf.FloorToInt(UnityEngine.Random.value * validSlots.Count)];
                                        }
                                    }
                                    else
                                    {
                                        Networkowner.opponent.SetMessage("Choose a slot to move the character to");
                                        yield return StartCoroutine(Networkowner.opponent.ChooseSlot(validSlots, false));
                                    }

                                    yield return StartCoroutine(CardZone.SwapContents(card.location, Networkowner.opponent.chosenSlot));
                                }


                            }
                            // These moves only consider empty centre slots and pair each with the
                            // slot across: own left with opponent right, middle with middle, own
                            // right with opponent left. WithOpponent needs that opposing slot
                            // filled, WithoutOpponent needs it empty.
                            if ((effectLineCommand == AutoActEffectLine.MoveToOpenPositionWithOpponent || effectLineCommand == AutoActEffectLine.MoveToOpenPositionWithoutOpponent) && targets.Count > 0)
                            {
                                DeckCard card = targets[0];
                                if (card.HasAppliedEffect(AppliedEffectType.CannotMove) || (card.HasAppliedEffect(AppliedEffectType.CannotMoveExceptBy, null, out AppliedEffect e) && !TestIfStatement(e.stringParam, card, targets, null, savedTargets)))
                                {
                                    effectLineNumber++;
                                    continue;
                                }
                                List<CardZone> validSlots = new List<CardZone>();
                                if (effectLineCommand == AutoActEffectLine.MoveToOpenPositionWithOpponent)
                                {
                                    if (card.Networkowner.leftCenterStage.size == 0 && card.Networkowner.opponent.rightCenterStage.size > 0)
                                    {
                                        validSlots.Add(card.Networkowner.leftCenterStage);
                                    }
                                    if (card.Networkowner.middleCenterStage.size == 0 && card.Networkowner.opponent.middleCenterStage.size > 0)
                                    {
                                        validSlots.Add(card.Networkowner.middleCenterStage);
                                    }
                                    if (card.Networkowner.rightCenterStage.size == 0 && card.Networkowner.opponent.leftCenterStage.size > 0)
                                    {
                                        validSlots.Add(card.Networkowner.rightCenterStage);
                                    }
                                }
                                if (effectLineCommand == AutoActEffectLine.MoveToOpenPositionWithoutOpponent)
                                {
                                    if (card.Networkowner.leftCenterStage.size == 0 && card.Networkowner.opponent.rightCenterStage.size == 0)
                                    {
                                        validSlots.Add(card.Networkowner.leftCenterStage);
                                    }
                                    if (card.Networkowner.middleCenterStage.size == 0 && card.Networkowner.opponent.middleCenterStage.size == 0)
                                    {
                                        validSlots.Add(card.Networkowner.middleCenterStage);
                                    }
                                    if (card.Networkowner.rightCenterStage.size == 0 && card.Networkowner.opponent.leftCenterStage.size == 0)
                                    {
                                        validSlots.Add(card.Networkowner.rightCenterStage);
                                    }
                                }
                                if (validSlots.Count > 0)
                                {
                                    if (Networkowner.isAI)
                                    {
                                        if (card.Networkowner == Networkowner)
                                        {
                                            Networkowner.chosenSlot = Networkowner.ai.ChooseSlotToMoveCard(card, validSlots);
                                        }
                                        else
                                        {
                                            Networkowner.chosenSlot = validSlots[Mathf.FloorToInt(UnityEngine.Random.value * validSlots.Count)];
                                        }
                                    }
                                    else
                                    {
                                        Networkowner.SetMessage("Choose a slot to place the card in");
                                        yield return StartCoroutine(Networkowner.ChooseSlot(validSlots, false));
                                    }
                                    yield return StartCoroutine(CardZone.SwapContents(card.location, Networkowner.chosenSlot));
                                }
                            }
                            // Every Schedule command collects the following block like GainEffect,
                            // parses it as one effect whose label is the AutoEffectLabel in
                            // words[1], and hands it to the owner's ScheduleEffect. The block is
                            // marked skipped before parsing, so it never runs inline, even if the
                            // label is unknown.
                            if (effectLineCommand == AutoActEffectLine.ScheduleEffect || effectLineCommand == AutoActEffectLine.ScheduleEffectForTargets || effectLineCommand == AutoActEffectLine.ScheduleEffectUntilEndOfTurn || effectLineCommand == AutoActEffectLine.ScheduleRepeatingEffect || effectLineCommand == AutoActEffectLine.ScheduleEffectUntilEndOfTurnForTargets || effectLineCommand == AutoActEffectLine.ScheduleRepeatingEffectForTargets || effectLineCommand == AutoActEffectLine.ScheduleEffectWithTargets)
                            {
                                effectBlockIsSkipped = true;
                                effectBlockIsSkippedUntilDepth = currentDepth;
                                if (Enum.TryParse(words[1], true, out AutoEffectLabel parsedTiming))
                                {
                                    List<string> effectLines = new List<string>();
                                    int j = effectLineNumber + 1;
                                    int blockDepth = 0;
                                    for (; j < effect.lines.Count; j++)
                                    {
                                        string line = Regex.Split(effect.lines[j], "//")[0].Trim();
                                        if (line == "{")
                                        {
                                            blockDepth++;
                                            if (blockDepth > 1)
                                            {
                                                effectLines.Add(line);
                                            }
                                        }
                                        else if (line == "}")
                                        {
                                            blockDepth--;
                                            if (blockDepth <= 0)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                effectLines.Add(line);
                                            }
                                        }
                                        else
                                        {
                                            effectLines.Add(line);
                                        }
                                    }
                                    CardEffect queuedEffect = CardLibrary.ParseSingleEffect(effectLines.ToArray());
                                    if (queuedEffect != null)
                                    {
                                        // The label is stored as the enum's integer value.
                                        queuedEffect.label = (int)parsedTiming;
                                        // WithTargets makes one entry for this card holding all
                                        // current targets; the ForTargets forms make one entry per
                                        // target with that target as source and only target; the
                                        // rest make one entry for this card with no targets.
                                        bool effectHasTargets = effectLineCommand == AutoActEffectLine.ScheduleEffectForTargets || effectLineCommand == AutoActEffectLine.ScheduleEffectUntilEndOfTurnForTargets || effectLineCommand == AutoActEffectLine.ScheduleRepeatingEffectForTargets;
                                        if (effectLineCommand == AutoActEffectLine.ScheduleEffectWithTargets)
                                        {
                                            Debug.Log("Schedule with targets");
                                            var scheduled = Networkowner.ScheduleEffect(queuedEffect, this, targets);
                                            scheduled.perTarget = false;
                                        }
                                        else if (effectHasTargets)
                                        {
                                            foreach (DeckCard target in targets)
                                            {
                                                var scheduled = Networkowner.ScheduleEffect(queuedEffect,target, new List<DeckCard>() { target });                                      
                                                if (effectLineCommand == AutoActEffectLine.ScheduleEffectUntilEndOfTurnForTargets || effectLineCommand == AutoActEffectLine.ScheduleRepeatingEffectForTargets)
                                                {
                                                    // UntilEndOfTurn and Repeating forms are cancelled
                                                    // at EndOfTurn, or at EndOfOpponentsTurn when
                                                    // lastingIsSet; Repeating forms also stay after each
                                                    // activation.
                                                    scheduled.cancelTiming = lastingIsSet ? AutoEffectLabel.EndOfOpponentsTurn : AutoEffectLabel.EndOfTurn;
                                                }
                                                if (effectLineCommand == AutoActEffectLine.ScheduleRepeatingEffectForTargets)
                                                {
                                                    scheduled.dontCancelOnActivation = true;
                                                }
                                            }
                                            if (effectLineCommand == AutoActEffectLine.ScheduleEffectUntilEndOfTurnForTargets || effectLineCommand == AutoActEffectLine.ScheduleRepeatingEffectForTargets)
                                            {
                                                // lastingIsSet is consumed only by the forms that
                                                // read it.
                                                lastingIsSet = false;
                                            }
                                        }
                                        else
                                        {
                                            var scheduled = Networkowner.ScheduleEffect(queuedEffect,this, new List<DeckCard>());
                                            if (effectLineCommand == AutoActEffectLine.ScheduleEffectUntilEndOfTurn || effectLineCommand == AutoActEffectLine.ScheduleRepeatingEffect)
                                            {
                                                scheduled.cancelTiming = lastingIsSet ? AutoEffectLabel.EndOfOpponentsTurn : AutoEffectLabel.EndOfTurn;
                                                lastingIsSet = false;
                                            }
                                            if (effectLineCommand == AutoActEffectLine.ScheduleRepeatingEffect)
                                            {
                                                scheduled.dontCancelOnActivation = true;
                                            }
                                        }
                                        
                                    }
                                    else
                                    {
                                        ErrorMessage(effectLineCommand.ToString() + " is missing Effect: block in " + name + "'s effect: " + lineInfo);
                                    }
                                }
                            }
                            // ShuffleLocation shuffles the named zone and pauses for the
                            // animation; nothing happens if the word is not a location.
                            if (effectLineCommand == AutoActEffectLine.ShuffleLocation && Enum.TryParse(words[1], true, out GameLocation shuffled))
                            {
                                Networkowner.GetZone(shuffled).Shuffle();
                                yield return new WaitForSeconds(0.8f);
                            }
                            // The opponent's characters all go to memory at once (the moves are
                            // started, not awaited, then a half-second wait), and each is placed
                            // again: at random among open positions for an AI owner, or in a slot
                            // the human owner picks.
                            if (effectLineCommand == AutoActEffectLine.ReorderOpponentsStageToMemory)
                            {
                                List<DeckCard> opponentCharacters = Networkowner.GetCardsInLocation(GameLocation.OpponentStage);
                                if (opponentCharacters.Count > 0)
                                {
                                    foreach (DeckCard character in opponentCharacters)
                                    {
                                        StartCoroutine(character.Networkowner.SendCharacterFromStageToElsewhere(character, character.Networkowner.memory, true));
                                    }
                                    yield return new WaitForSeconds(0.5f);
                                    foreach (DeckCard targeted in opponentCharacters)
                                    {
                                     // Open positions are read again for each card, since each
                                     // placement fills one.
                                     List<CardZone> open = targeted.Networkowner.GetOpenStagePositions();
                                        if (Networkowner.isAI)
                                        {
                                            yield return StartCoroutine(targeted.Networkowner.PlaceCardOnStage(targeted, open[UnityEngine.Random.Range(0, open.Count)], false,this,effect));
                                        }
                                        else
                                        {
                                            Networkowner.SetMessage("Choose a slot to place " + targeted.name + " in.");
                                            // The human picks from all of the opponent's stage
                                            // slots, not only open ones.
                                            yield return StartCoroutine(Networkowner.ChooseSlot(Networkowner.opponent.GetStageSlots(true, true, true), false));
                                            yield return StartCoroutine(targeted.Networkowner.PlaceCardOnStage(targeted, Networkowner.chosenSlot, false, this, effect));
                                        }
                                        
                                    }
                                }
                            }
                            // Sends everything left in both players' scry and flipped-card areas
                            // to each owner's waiting room, then checks both decks for emptiness.
                            if (effectLineCommand == AutoActEffectLine.PutTheRestIntoTheWaitingRoom)
                            {
                                while (Networkowner.scryArea.topCard != null)
                                {
                                    yield return StartCoroutine(CardZone.MoveCard(Networkowner.scryArea.topCard, Networkowner.waitingRoom, false, false, false, true));
                                }
                                while (Networkowner.opponent.scryArea.topCard != null)
                                {
                                    yield return StartCoroutine(CardZone.MoveCard(Networkowner.opponent.scryArea.topCard, Networkowner.opponent.waitingRoom, false, false, false, true));
                                }
                                while (Networkowner.flippedCards.topCard != null)
                                {
                                    yield return StartCoroutine(CardZone.MoveCard(Networkowner.flippedCards.topCard, Networkowner.waitingRoom, false, false, false, true));
                                }
                                while (Networkowner.opponent.flippedCards.topCard != null)
                                {
                                    yield return StartCoroutine(CardZone.MoveCard(Networkowner.opponent.flippedCards.topCard, Networkowner.opponent.waitingRoom, false, false, false, true));
                                }
                                yield return StartCoroutine(Networkowner.CheckForEmptyDeck(false));
                                yield return StartCoroutine(Networkowner.opponent.CheckForEmptyDeck(false));
                            }
                            // RevealTargets moves each target into its owner's scry area, passing
                            // whether the card is really in hand, and pauses 1.5 seconds; the
                            // end-of-run clean-up sends anything still in a scry area to the
                            // waiting room.
                            if (effectLineCommand == AutoActEffectLine.RevealTargets)
                            {
                                Networkowner.InGameMessage("You revealed:", targets);
                                Networkowner.opponent.InGameMessage("Opponent revealed:", targets);
                                foreach (DeckCard card in targets)
                                {
                                    yield return StartCoroutine(CardZone.MoveCard(card, card.Networkowner.scryArea, card.realLocation == card.Networkowner.hand, false, true, true));
                                    yield return new WaitForEndOfFrame();
                                }
                                yield return new WaitForSeconds(1.5f);
                            }
                            if (effectLineCommand == AutoActEffectLine.ClearTargets)
                            {
                                targets.Clear();
                            }
                            // Mill moves N top deck cards to the waiting room one by one, checking
                            // for an empty deck after each; the milled cards become the targets.
                            // Example: Mill 2 leaves targets as the two cards in milling order.
                            if (effectLineCommand == AutoActEffectLine.Mill)
                            {
                                if (words.Length > 1)
                                {
                                    // Targets are cleared only after the count is read, so the
                                    // count may depend on the previous targets.
                                    int numMilled = CheckForComparable(words[1], this, targets, effectLineNumber);
                                    targets.Clear();
                                    for (int i = 0; i < numMilled; i++)
                                    {
                                        DeckCard topCard = Networkowner.deck.topCard;
                                        targets.Add(topCard);
                                        yield return StartCoroutine(CardZone.MoveCard(topCard, Networkowner.waitingRoom, false, false, false, true));
                                        yield return StartCoroutine(Networkowner.CheckForEmptyDeck(false));
                                    }
                                    Networkowner.InGameMessage("You milled:", targets);
                                    Networkowner.opponent.InGameMessage("Opponent milled:", targets);
                                }
                                else
                                {
                                    ErrorMessage("Mill requires one integer/comparable parameter. " + lineInfo);
                                }
                            }
                            // MillOpponent does the same from the opponent's deck into their
                            // waiting room.
                            if (effectLineCommand == AutoActEffectLine.MillOpponent)
                            {
                                if (words.Length > 1)
                                {
                                    int numMilled = CheckForComparable(words[1], this, targets, effectLineNumber);
                                    Debug.Log("Mill Opponent " + numMilled);
                                    targets.Clear();
                                    for (int i = 0; i < numMilled; i++)
                                    {
                                        DeckCard topCard = Networkowner.opponent.deck.topCard;
                                        targets.Add(topCard);
                                        yield return StartCoroutine(CardZone.MoveCard(topCard, Networkowner.opponent.waitingRoom, false, false, false, true));
                                        yield return StartCoroutine(Networkowner.opponent.CheckForEmptyDeck(false));
                                    }
                                    Networkowner.InGameMessage("Opponent milled:", targets);
                                    Networkowner.opponent.InGameMessage("You milled:", targets);
                                }
                                else
                                {
                                    ErrorMessage("MillOpponent requires one integer/comparable parameter. " + lineInfo);
                                }
                            }
                            // MillBottom takes cards from the bottom of the owner's deck instead
                            // of the top.
                            if (effectLineCommand == AutoActEffectLine.MillBottom)
                            {
                                if (words.Length > 1)
                                {
                                    int numMilled = CheckForComparable(words[1], this, targets, effectLineNumber);
                                    Debug.Log("Mill " + numMilled);
                                    targets.Clear();
                                    for (int i = 0; i < numMilled; i++)
                                    {
                                        DeckCard bottomCard = Networkowner.deck.bottomCard;
                                        targets.Add(bottomCard);
                                        yield return StartCoroutine(CardZone.MoveCard(bottomCard, Networkowner.waitingRoom, false, false, false, true));
                                        yield return StartCoroutine(Networkowner.CheckForEmptyDeck(false));
                                    }
                                    Networkowner.InGameMessage("You milled:", targets);
                                    Networkowner.opponent.InGameMessage("Opponent milled:", targets);
                                }
                                else
                                {
                                    ErrorMessage("MillBottom requires one integer/comparable parameter. " + lineInfo);
                                }
                            }
                            // MillOpponentBottom takes from the bottom of the opponent's deck.
                            if (effectLineCommand == AutoActEffectLine.MillOpponentBottom)
                            {
                                if (words.Length > 1)
                                {
                                    int numMilled = CheckForComparable(words[1], this, targets, effectLineNumber);
                                    Debug.Log("Mill Opponent " + numMilled);
                                    targets.Clear();
                                    for (int i = 0; i < numMilled; i++)
                                    {
                                        DeckCard bottomCard = Networkowner.opponent.deck.bottomCard;
                                        targets.Add(bottomCard);
                                        yield return StartCoroutine(CardZone.MoveCard(bottomCard, Networkowner.opponent.waitingRoom, false, false, false, true));
                                        yield return StartCoroutine(Networkowner.opponent.CheckForEmptyDeck(false));
                                    }
                                    Networkowner.InGameMessage("Opponent milled:", targets);
                                    Networkowner.opponent.InGameMessage("You milled:", targets);
                                }
                                else
                                {
                                    ErrorMessage("MillOpponentBottom requires one integer/comparable parameter. " + lineInfo);
                                }
                            }
                            // LevelUp moves top deck cards to the clock one at a time, running the
                            // empty-deck and level checks after each, until the owner's level
                            // differs from its starting value or the game ends.
                            if (effectLineCommand == AutoActEffectLine.LevelUp)
                            {
                                int originalLevel = Networkowner.level;
                                 while (Networkowner.level == originalLevel && !Networkowner.game.gameEnded)
                                {
                                     
                                    yield return StartCoroutine(CardZone.MoveCard(Networkowner.deck.topCard, Networkowner.clock, false, false, false, true));
                                    yield return StartCoroutine(Networkowner.CheckForEmptyDeck(false));
                                    yield return StartCoroutine(Networkowner.LevelCheck(false));

                                }

                            }
                            // SkipToEndPhase sets the game's skip flags and tells the turn player
                            // to quit the current phase.
                            if (effectLineCommand == AutoActEffectLine.SkipToEndPhase)
                            {
                                Networkowner.game.skippingToEndPhase = true;
                                Networkowner.game.skipToEndOfBattle = true;
                                Networkowner.game.turnPlayer.quitCurrentPhase = true;
                            }
                            // ReverseTargets replaces targets with the cards in the named location
                            // that were not targets. Example: stage A, B, C with targets [B] gives
                            // [A, C].
                            if (effectLineCommand == AutoActEffectLine.ReverseTargets)
                            {
                                if (Enum.TryParse(words[1], true, out GameLocation loc))
                                {
                                    List<DeckCard> searched = Networkowner.GetCardsInLocation(loc, this);
                                    List<DeckCard> newTargets = new List<DeckCard>();
                                    foreach (DeckCard card in searched)
                                    {
                                        if (!targets.Contains(card))
                                        {
                                            newTargets.Add(card);
                                        }
                                    }
                                    targets.Clear();
                                    foreach (DeckCard card in newTargets)
                                    {
                                        targets.Add(card);
                                    }
                                }

                            }
                            // Sunder looks through this card's slot for a card other than the
                            // slot's top card whose name equals the condition, ignoring case; the
                            // last match wins. The match is placed into the same slot and becomes
                            // the only target.
                            if (effectLineCommand == AutoActEffectLine.Sunder)
                            {
                                CardZone cloc = location;
                                List<DeckCard> memory = location.GetContents();
                                DeckCard same = null;
                                foreach (DeckCard card in memory)
                                {
                                    if (card != location.topCard && card.name.ToLower() == condition.ToLower().Trim())
                                    {
                                        same = card;
                                    }
                                }
                                if (same)
                                {
                                    // This card leaves the stage before the match is placed into
                                    // the saved slot cloc.
                                    LeaveStage();
                                    yield return StartCoroutine(Networkowner.PlaceCardOnStage(same, cloc, false, this, effect, true));
                                    targets.Clear();
                                    targets.Add(same);
                                }
                                same = null;
                            }
                            if (effectLineCommand == AutoActEffectLine.CheckForEmptyDeck)
                            {
                                yield return StartCoroutine(Networkowner.CheckForEmptyDeck(false));
                            }
                            // RevealHand shows the owner's hand to the opponent and waits until
                            // they finish; an AI opponent also gets those cards marked as
                            // knowable. Online the wait is on the opponent's NetworkmakingChoice,
                            // offline on their ui's deckViewerOpen.
                            if (effectLineCommand == AutoActEffectLine.RevealHand)
                            {
                                if (Networkowner.opponent.isAI)
                                {
                                    foreach (DeckCard card in Networkowner.hand.GetContents())
                                    {
                                        card.locationIsKnowable = true;
                                        card.locationIsKnowableToOpponent = true;
                                    }
                                }
                                if (Networkowner.game.gameMode == GameManager.GameMode.Online)
                                {
                                    Networkowner.opponent.NetworkmakingChoice = true;
                                    Networkowner.opponent.myNetworkPlayer.Target_OpenDeckViewer(Networkowner.hand.GetContents(), DeckViewMode.View, "Your opponent reveals their hand.", 0, 0, Networkowner.hand);
                                    Networkowner.myNetworkPlayer.Target_SetUIMessage("Opponent is viewing your hand.");
                                    yield return new WaitUntil(() => Networkowner.opponent.NetworkmakingChoice == false);
                                }
                                else if (Networkowner.opponent.ui != null)
                                {
                                    Networkowner.opponent.ui.OpenDeckViewer(Networkowner.hand.GetContents(), DeckViewMode.View, "Your opponent reveals their hand.", 0, 0);
                                    yield return new WaitUntil(() => !Networkowner.opponent.ui.deckViewerOpen);
                                }
                            }
                            // RevealOpponentHand is the mirror: the owner views the opponent's
                            // hand.
                            if (effectLineCommand == AutoActEffectLine.RevealOpponentHand)
                            {
                                if (Networkowner.isAI)
                                {
                                    foreach (DeckCard card in Networkowner.opponent.hand.GetContents())
                                    {
                                        card.locationIsKnowable = true;
                                        card.locationIsKnowableToOpponent = true;
                                    }
                                }
                                if (Networkowner.game.gameMode == GameManager.GameMode.Online)
                                {
                                    Networkowner.NetworkmakingChoice = true;
                                    Networkowner.myNetworkPlayer.Target_OpenDeckViewer(Networkowner.opponent.hand.GetContents(), DeckViewMode.View, "Your opponent reveals their hand.", 0, 0, Networkowner.opponent.hand);
                                    Networkowner.opponent.myNetworkPlayer.Target_SetUIMessage("Opponent is viewing your hand.");
                                    yield return new WaitUntil(() => Networkowner.NetworkmakingChoice == false);
                                }
                                else if (Networkowner.ui != null)
                                {
                                    Networkowner.ui.OpenDeckViewer(Networkowner.opponent.hand.GetContents(), DeckViewMode.View, "Your opponent reveals their hand.", 0, 0);
                                    yield return new WaitUntil(() => !Networkowner.ui.deckViewerOpen);
                                }
                            }
                            // StockSwap moves the opponent's whole stock to their waiting room and
                            // refills it with as many cards from their deck top, each
                            // blind-stocked. With 4 in stock, 4 cards go out and 4 come in.
                            if (effectLineCommand == AutoActEffectLine.StockSwap)
                            {
                                int cardsInStock = Networkowner.opponent.stock.size;
                                yield return StartCoroutine(CardZone.MoveAllCards(Networkowner.opponent.stock, Networkowner.opponent.waitingRoom, false, false));
                                for (int i = 0; i < cardsInStock; i++)
                                {
                                    Networkowner.opponent.deck.topCard.blindStocked = true;
                                    yield return StartCoroutine(CardZone.MoveCard(Networkowner.opponent.deck.topCard, Networkowner.opponent.stock, false, false, false, true));
                                    yield return StartCoroutine(Networkowner.opponent.CheckForEmptyDeck(false));
                                }
                            }
                            // X becomes the number of GameLocation.Stage cards meeting the
                            // condition.
                            if (effectLineCommand == AutoActEffectLine.SetXToNumberOfCharacters)
                            {
                                List<DeckCard> choices = Networkowner.GetCardsInLocation(GameLocation.Stage);
                                Debug.Log("#of characters If " + condition);
                                new CardRequirement(condition).NarrowCardList(choices, this, null, targets, savedTargets);
                                DeckCard.valueOfX = choices.Count;
                            }
                            // The condition is split at |: the first part is the question and the
                            // rest are options, with \n turned into line breaks. The zero-based
                            // answer is left in multipleChoiceAnswer. Example: Pick one? | Draw |
                            // Heal offers Draw and Heal, and choosing Heal leaves 1.
                            if (effectLineCommand == AutoActEffectLine.MultipleChoiceQuestion)
                            {
                                Debug.Log("Multiple Choice " + condition);
                                string[] parts = condition.Split('|');
                                multipleChoiceOptions = new List<string>();
                                for (int i = 0; i < parts.Length; i++)
                                {
                                    Debug.Log("Part " + i + ": " + parts[i]);
                                    parts[i] = parts[i].Trim().Replace("\\n","\n");
                                    if (i != 0)
                                    {
                                        multipleChoiceOptions.Add(parts[i]);
                                    }
                                }
                                AIChoiceSettings decider = new AIChoiceSettings(AIChoiceContext.OwnEffectQuestion, 0, effectNumber, effect);
                                yield return StartCoroutine(Networkowner.AskMultipleChoiceQuestion(parts[0], multipleChoiceOptions.ToArray(), this,decider, targets, effect));
                                Debug.Log(Networkowner.multipleChoiceAnswer);
                                Debug.Log("Your choice was " + multipleChoiceOptions[Networkowner.multipleChoiceAnswer]);
                                multipleChoiceOptions = null;
                            }
                            // The opponent answers; the index is copied into the owner's
                            // multipleChoiceAnswer and the chosen text is shown to the owner, with
                            // a one-second pause for a human owner.
                            if (effectLineCommand == AutoActEffectLine.OpponentMultipleChoiceQuestion)
                            {
                                Debug.Log("Opponent Multiple Choice " + condition);
                                string[] parts = condition.Split('|');
                                multipleChoiceOptions = new List<string>();
                                for (int i = 0; i < parts.Length; i++)
                                {
                                    parts[i] = parts[i].Trim();
                                    if (i != 0)
                                    {
                                        multipleChoiceOptions.Add(parts[i]);
                                    }
                                }
                                yield return StartCoroutine(Networkowner.opponent.AskMultipleChoiceQuestion(parts[0], multipleChoiceOptions.ToArray(), this, aiChoice, targets, effect));
                                Debug.Log(Networkowner.opponent.multipleChoiceAnswer);
                                Debug.Log("Opponent's choice was " + multipleChoiceOptions[Networkowner.opponent.multipleChoiceAnswer]);
                                Networkowner.multipleChoiceAnswer = Networkowner.opponent.multipleChoiceAnswer;
                                Networkowner.SetMessage("Opponent chose " + multipleChoiceOptions[Networkowner.opponent.multipleChoiceAnswer] + ".");
                                if (!Networkowner.isAI)
                                {
                                    yield return new WaitForSeconds(1f);
                                }
                                multipleChoiceOptions = null;
                            }
                            // ChooseNumber offers every whole number from min to max and turns the
                            // answer from an index into the number itself. Example: min 2, max 4,
                            // choosing 3 (index 1) leaves multipleChoiceAnswer at 3. If max is
                            // below min nothing is asked and the previous answer stays.
                            if (effectLineCommand == AutoActEffectLine.ChooseNumber)
                            {
                                int minNum = CheckForComparable(words[1], this, targets, effectLineNumber);
                                int maxNum = CheckForComparable(words[2], this, targets, effectLineNumber);
                                List<string> possibilities = new List<string>();
                                for (int i = minNum; i <= maxNum; i++)
                                {
                                    possibilities.Add("" + i);
                                }
                                if (possibilities.Count > 0)
                                {
                                    yield return StartCoroutine(Networkowner.AskMultipleChoiceQuestion(CombineRemainder(words, 3), possibilities.ToArray(), this, aiChoice, targets, effect));
                                    Networkowner.multipleChoiceAnswer = Networkowner.multipleChoiceAnswer + minNum;
                                }
                            }
                            // OpponentChooseNumber lets the opponent pick from the same range.
                            if (effectLineCommand == AutoActEffectLine.OpponentChooseNumber)
                            {
                                int minNum = CheckForComparable(words[1], this, targets, effectLineNumber);
                                int maxNum = CheckForComparable(words[2], this, targets, effectLineNumber);
                                multipleChoiceOptions = new List<string>();
                                for (int i = minNum; i <= maxNum; i++)
                                {
                                    multipleChoiceOptions.Add("" + i);
                                }
                                if (multipleChoiceOptions.Count > 0)
                                {
                                    yield return StartCoroutine(Networkowner.opponent.AskMultipleChoiceQuestion(CombineRemainder(words, 3), multipleChoiceOptions.ToArray(), this, aiChoice, targets, effect));
                                    // The opponent's answer is converted from index to number and
                                    // then copied to the owner.
                                    Networkowner.opponent.multipleChoiceAnswer = Networkowner.opponent.multipleChoiceAnswer + minNum;
                                    Networkowner.multipleChoiceAnswer = Networkowner.opponent.multipleChoiceAnswer;
                                    Networkowner.SetMessage("Opponent chose " + Networkowner.opponent.multipleChoiceAnswer + ".");
                                    if (!Networkowner.isAI)
                                    {
                                        yield return new WaitForSeconds(1f);
                                    }
                                }
                                multipleChoiceOptions = null;
                            }
                            // PushX and PopX save and restore X around script that changes it;
                            // popping an empty stack sets X to 0.
                            if (effectLineCommand == AutoActEffectLine.PushX)
                            {
                                pushX.Push(DeckCard.valueOfX);
                            }
                            if (effectLineCommand == AutoActEffectLine.PopX)
                            {
                                if (pushX.Count > 0)
                                {
                                    DeckCard.valueOfX = pushX.Pop();
                                }
                                else
                                {
                                    DeckCard.valueOfX = 0;
                                }
                            }
                            // ExtraTurn adds one to the owner's extra-turn count and tells both
                            // players.
                            if (effectLineCommand == AutoActEffectLine.ExtraTurn)
                            {
                                Networkowner.extraTurns++;
                                Networkowner.InGameMessage("You get an extra turn.");
                                Networkowner.opponent.InGameMessage("Opponent gets an extra turn.");
                            }
                            // RememberSlot stores the first target's current location, or null
                            // with no targets.
                            if (effectLineCommand == AutoActEffectLine.RememberSlot)
                            {
                                if (targets.Count > 0)
                                {
                                    rememberedSlot = targets[0].location;
                                }
                                else
                                {
                                    rememberedSlot = null;
                                }
                            }
                            // A target on stage is swapped into the remembered slot; one off stage
                            // is placed there.
                            if (effectLineCommand == AutoActEffectLine.PlaceOnRememberedSlot && targets.Count > 0)
                            {
                                if (targets[0].onStage)
                                {
                                    // A target that cannot move stays where it is.
                                    if (targets[0].CanMove())
                                    {
                                        yield return StartCoroutine(CardZone.SwapContents(targets[0].location, rememberedSlot));
                                    }
                                }
                                else
                                {
                                    yield return StartCoroutine(targets[0].Networkowner.PlaceCardOnStage(targets[0], rememberedSlot, false, this, effect));
                                }
                            }
                            if (effectLineCommand == AutoActEffectLine.AddSelfToTargets && !targets.Contains(this))
                            {
                                targets.Add(this);
                            }
                            // Exchange acts on the first two targets. Both on stage: their slots
                            // swap unless either cannot move. Both off stage: the two cards trade
                            // places. One on stage: the off-stage card replaces the on-stage one.
                            if (effectLineCommand == AutoActEffectLine.Exchange)
                            {
                                DeckCard target1 = null;
                                DeckCard target2 = null;
                                if (targets.Count >= 2)
                                {
                                    target1 = targets[0];
                                    target2 = targets[1];
                                    if (target1.onStage && target2.onStage)
                                    {
                                        if (target1.HasAppliedEffect(AppliedEffectType.CannotMove) || target2.HasAppliedEffect(AppliedEffectType.CannotMove) || (target1.HasAppliedEffect(AppliedEffectType.CannotMoveExceptBy, null, out AppliedEffect e) && !TestIfStatement(e.stringParam, target1, targets, null, savedTargets)) || (target2.HasAppliedEffect(AppliedEffectType.CannotMoveExceptBy, null, out AppliedEffect b) && !TestIfStatement(b.stringParam, target2, targets, null, savedTargets)))
                                        {
                                            effectLineNumber++;
                                            continue;
                                        }
                                        yield return StartCoroutine(CardZone.SwapContents(targets[0].location, targets[1].location));
                                    }
                                    else if (!target1.onStage && !target2.onStage)
                                    {
                                        yield return StartCoroutine(CardZone.SwapIndividualCards(target1, target2));
                                        // The heal check reads locations after the swap, so either
                                        // direction between the owner's clock and waiting room
                                        // counts.
                                        if (target1.Networkowner == Networkowner && ((target1.location == Networkowner.waitingRoom && target2.location == Networkowner.clock) || (target1.location == Networkowner.clock && target2.location == Networkowner.waitingRoom)))
                                        {
                                            Networkowner.CheckTimingForAll(AutoEffectLabel.OnHealToWaitingRoom, this, null, 0, effect);
                                            Networkowner.opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentHealToWaitingRoom, this, null, 0, effect);
                                        }
                                    }
                                    else
                                    {
                                        // oldCard is the one on stage and newCard the one off it.
                                        // The exchange is refused when oldCard could not go to
                                        // newCard's zone (memory, hand or stock).
                                        DeckCard oldCard = !target1.onStage ? target2 : target1;
                                        DeckCard newCard = !target1.onStage ? target1 : target2;
                                        if (newCard.location == newCard.Networkowner.memory && oldCard.HasAppliedEffect(AppliedEffectType.CannotGoToMemory) || newCard.location == newCard.Networkowner.hand && oldCard.HasAppliedEffect(AppliedEffectType.CannotReturnToHand) || newCard.location == newCard.Networkowner.stock && oldCard.HasAppliedEffect(AppliedEffectType.CannotGoToStock))
                                        {
                                            effectLineNumber++;
                                            continue;
                                        }
                                        CardZone oldLocation = oldCard.location;
                                        oldCard.LeaveStage();
                                        // Any other cards sharing the old card's slot are sent to
                                        // its owner's waiting room, started but not awaited,
                                        // before the two cards trade places; the new card is then
                                        // placed into the old slot, also without being awaited.
                                        foreach (DeckCard old in new List<DeckCard>(oldCard.location.GetContents()))
                                        {
                                            if (old != oldCard)
                                            {
                                                StartCoroutine(CardZone.MoveCard(old, oldCard.Networkowner.waitingRoom, false, false, false, true));

                                            }
                                        }
                                        yield return StartCoroutine(CardZone.SwapIndividualCards(oldCard, newCard));

                                        StartCoroutine(newCard.Networkowner.PlaceCardOnStage(newCard, oldLocation, false, this, effect));
                                        // OnUseChange fires for this exchange only when the effect
                                        // text contains CHANGE.
                                        if (effect.text.Contains("CHANGE"))
                                        {
                                            Networkowner.CheckTimingForAll(AutoEffectLabel.OnUseChange, this, null, 0, effect);
                                        }
                                    }



                                }
                                target1 = null;
                                target2 = null;
                            }
                            // The owner picks exactly one stage card meeting the condition, and
                            // every current target is moved under it, face down for the _FaceDown
                            // form, with marker timings on both sides. Each move is started and
                            // followed by a 0.1 second wait rather than awaited.
                            if (effectLineCommand == AutoActEffectLine.ChooseCharacterToPlaceMarkersUnder || effectLineCommand == AutoActEffectLine.ChooseCharacterToPlaceMarkersUnder_FaceDown)
                            {
                                List<DeckCard> choices = new List<DeckCard>();
                                foreach (DeckCard card in Networkowner.GetCardsInLocation(GameLocation.Stage))
                                {
                                    // Candidates come from GameLocation.Stage and are tested with
                                    // the current targets, which are the cards that will become
                                    // markers.
                                    if (card.TestIfStatement(condition, this, targets, null, savedTargets))
                                    {
                                        choices.Add(card);
                                    }
                                }
                                if (choices.Count > 0)
                                {
                                    if (Networkowner.isAI)
                                    {
                                        Networkowner.ai.ChooseEffectTargets(choices, aiChoice, false, 1, this);
                                    }
                                    else
                                    {
                                        yield return StartCoroutine(Networkowner.ChooseCards(choices, 1, 1));
                                    }
                                    // If the choice failed nothing moves.
                                    if (!Networkowner.choiceFailed)
                                    {
                                        foreach (DeckCard card in targets)
                                        {
                                            bool markerWasStaged = card.onStage;
                                            StartCoroutine(CardZone.MoveCardToBottom(card, Networkowner.selectedCards[0].location, false, effectLineCommand == AutoActEffectLine.ChooseCharacterToPlaceMarkersUnder_FaceDown));
                                            yield return new WaitForSeconds(0.1f);
                                            Networkowner.selectedCards[0].CheckForAutoEffects(AutoEffectLabel.OnGainMarker, card);
                                            card.CheckForAutoEffects(AutoEffectLabel.OnBecomeMarker, Networkowner.selectedCards[0]);
                                            if (markerWasStaged)
                                            {
                                                card.CheckForAutoEffects(AutoEffectLabel.OnBecomeMarkerFromStage, Networkowner.selectedCards[0]);
                                            }
                                        }
                                    }
                                }
                            }
                            // NarrowToHighestPower keeps every target tied for the highest power.
                            // Example: powers 3000, 5000, 5000 keep the two 5000 cards. With one
                            // or no target nothing changes.
                            if (effectLineCommand == AutoActEffectLine.NarrowToHighestPower && targets.Count > 1)
                            {
                                List<DeckCard> newTargets = new List<DeckCard>();
                                int maxPower = 0;
                                foreach (DeckCard card in targets)
                                {
                                    int power = card.GetPower();
                                    if (power == maxPower)
                                    {
                                        newTargets.Add(card);
                                    }
                                    if (power > maxPower)
                                    {
                                        newTargets.Clear();
                                        maxPower = power;
                                        newTargets.Add(card);
                                    }
                                }
                                // targets is replaced by a new list rather than cleared and
                                // refilled.
                                targets = new List<DeckCard>(newTargets.ToArray());
                            }
                            // NarrowToLowestPower keeps every target tied for the lowest power.
                            // Example: 1000, 1000, 2500 keeps both 1000 cards.
                            if (effectLineCommand == AutoActEffectLine.NarrowToLowestPower && targets.Count > 1)
                            {
                                List<DeckCard> newTargets = new List<DeckCard>();
                                int minPower = int.MaxValue;
                                foreach (DeckCard card in targets)
                                {
                                    int power = card.GetPower();
                                    if (power == minPower)
                                    {
                                        newTargets.Add(card);
                                    }
                                    if (power < minPower)
                                    {
                                        newTargets.Clear();
                                        minPower = power;
                                        newTargets.Add(card);
                                    }
                                }
                                targets = new List<DeckCard>(newTargets.ToArray());
                            }
                            // SaveTargets stores a snapshot; LoadTargets makes targets a fresh
                            // copy of it, so later changes to targets leave the saved array alone.
                            if (effectLineCommand == AutoActEffectLine.SaveTargets)
                            {
                                savedTargets = targets.ToArray();
                            }
                            if (effectLineCommand == AutoActEffectLine.LoadTargets)
                            {
                                targets.Clear();
                                targets = new List<DeckCard>(savedTargets);
                            }
                            // CostOptions splits the condition at | and keeps the trimmed parts
                            // for later cost payments in this run.
                            if (effectLineCommand == AutoActEffectLine.CostOptions)
                            {
                                previousCostOptionCommands = Regex.Split(condition, @"\|");
                                for (int i = 0; i < previousCostOptionCommands.Length; i++)
                                {
                                    previousCostOptionCommands[i] = previousCostOptionCommands[i].Trim();
                                }
                            }
                            // SendToMemoryFaceDown sends stage targets to memory and turns them
                            // face down; off-stage targets move directly; all get specialFaceDown.
                            if (effectLineCommand == AutoActEffectLine.SendToMemoryFaceDown)
                            {
                                foreach (DeckCard card in new List<DeckCard>(targets))
                                {
                                    if (card.onStage)
                                    {
                                        yield return StartCoroutine(card.Networkowner.SendCharacterFromStageToElsewhere(card, card.Networkowner.memory, false));
                                        card.NetworkspecialFaceDown = true;
                                        StartCoroutine(card.Flip(false));
                                    }
                                    else
                                    {
                                        yield return StartCoroutine(CardZone.MoveCard(card, card.Networkowner.memory, card.location == card.Networkowner.hand, true, false, true));
                                        card.NetworkspecialFaceDown = true;
                                    }
                                }
                            }
                            // Flicker first sends every target to memory, recording each one's
                            // slot, then places each back: a human owner picks a stage slot, an AI
                            // uses the recorded one.
                            if (effectLineCommand == AutoActEffectLine.Flicker)
                            {
                                foreach (DeckCard card in new List<DeckCard>(targets))
                                {
                                    card.previousPosition = card.location;
                                    yield return StartCoroutine(card.Networkowner.SendCharacterFromStageToElsewhere(card, card.Networkowner.memory, true));

                                }
                                foreach (DeckCard card in new List<DeckCard>(targets))
                                {
                                    CardZone prev = card.previousPosition;
                                    if (!card.Networkowner.isAI)
                                    {
                                        // The human may choose any of their stage slots.
                                        yield return StartCoroutine(card.Networkowner.ChooseSlot(new List<CardZone>(card.Networkowner.stage), true));
                                        prev = card.Networkowner.chosenSlot;
                                    }
                                    yield return StartCoroutine(card.Networkowner.PlaceCardOnStage(card, prev, false, this, effect));
                                }
                            }
                            // RemoveTrait takes one trait off each target: the only trait if there
                            // is one, the first for an AI owner, or the human's pick. The opponent
                            // is told which trait went.
                            if (effectLineCommand == AutoActEffectLine.RemoveTrait)
                            {
                                foreach (DeckCard card in new List<DeckCard>(targets))
                                {
                                    List<string> traitOptions = card.GetTraits();
                                    if (traitOptions.Count > 0)
                                    {
                                        // The applied effect carries this effect as its value and
                                        // the trait in stringParam.
                                        AppliedEffect lostTrait = new AppliedEffect(AppliedEffectType.LoseTrait, effect, lastingIsSet, card.Networkowner != Networkowner);
                                        if (traitOptions.Count == 1)
                                        {
                                            lostTrait.stringParam = traitOptions[0];
                                        }
                                        else if (Networkowner.isAI)
                                        {
                                            lostTrait.stringParam = traitOptions[0];
                                        }
                                        else
                                        {
                                            // The human is shown the card's traits and the answer
                                            // indexes into them.
                                            yield return StartCoroutine(Networkowner.AskMultipleChoiceQuestion("Remove which trait from " + card.name + "?", traitOptions.ToArray(),this,null, targets, effect));
                                            Debug.Log("owner.multipleChoiceAnswer = " + Networkowner.multipleChoiceAnswer);
                                            lostTrait.stringParam = traitOptions[Networkowner.multipleChoiceAnswer];
                                        }
                                        Networkowner.opponent.InGameMessage("Trait <" + lostTrait.stringParam + "> removed from:", card);
                                        card.ApplyEffect(lostTrait);
                                        lostTrait = null;

                                    }

                                }
                            }
                            // Targets become the cards in the owner's cardsRestedToPayTheCost
                            // list; TargetSentToPayCost reads cardsSentToPayTheCost the same way.
                            if (effectLineCommand == AutoActEffectLine.TargetRestedToPayCost)
                            {
                                targets.Clear();
                                foreach (DeckCard card in Networkowner.cardsRestedToPayTheCost)
                                {
                                    targets.Add(card);
                                }
                            }
                            if (effectLineCommand == AutoActEffectLine.TargetSentToPayCost)
                            {
                                targets.Clear();
                                foreach (DeckCard card in Networkowner.cardsSentToPayTheCost)
                                {
                                    targets.Add(card);
                                }
                            }
                            // Each target is replaced by the card facing it; targets with nothing
                            // facing them drop out.
                            if (effectLineCommand == AutoActEffectLine.TargetFacingTargets)
                            {
                                DeckCard[] currentTargets = targets.ToArray();
                                targets.Clear();
                                foreach (DeckCard card in currentTargets)
                                {
                                    DeckCard facing = card.GetFacing();
                                    if (facing != null)
                                    {
                                        targets.Add(facing);
                                    }
                                }
                            }
                            // Saved targets not already present are appended.
                            if (effectLineCommand == AutoActEffectLine.AddSavedToCurrentTargets)
                            {
                                foreach (DeckCard card in savedTargets)
                                {
                                    if (!targets.Contains(card))
                                    {
                                        targets.Add(card);
                                    }
                                }
                            }
                            if (effectLineCommand == AutoActEffectLine.TriggerCheck)
                            {
                                yield return StartCoroutine(Networkowner.TriggerCheck(false));
                            }
                            // Shift lets a human owner swap this card with a hand card of the same
                            // colour, after confirming, and raises OnUseShift. AI owners are never
                            // offered it.
                            if (effectLineCommand == AutoActEffectLine.Shift)
                            {
                                List<DeckCard> matching = new List<DeckCard>();
                                foreach (DeckCard card in Networkowner.hand.GetContents())
                                {
                                    if (card.GetColor() == GetColor())
                                    {
                                        matching.Add(card);
                                    }
                                }
                                if (matching.Count > 0 && !Networkowner.isAI)
                                {
                                    CardColor color = GetColor();
                                    string colorname = color.ToString();
                                    yield return StartCoroutine(Networkowner.AskYesNoQuestion("Exchange a " + colorname + " card in your hand with " + name + " in your clock?", this, null, targets, effect));
                                    if (Networkowner.yesNoAnswer == true)
                                    {
                                        yield return StartCoroutine(Networkowner.ChooseCards(matching, 1, 1, false));
                                        yield return StartCoroutine(CardZone.SwapIndividualCards(this, Networkowner.selectedCards[0]));
                                        Networkowner.CheckTimingForAll(AutoEffectLabel.OnUseShift, this, null, 0, effect);
                                    }
                                }

                            }
                            // Removes the first use-per-turn counter this same effect applied to
                            // this card, the one added at the start when the effect has an
                            // activation limit.
                            if (effectLineCommand == AutoActEffectLine.RefundTimesPerTurn)
                            {
                                AppliedEffect[] counters = appliedEffects.ToArray();
                                for (int i = 0; i < counters.Length; i++)
                                {
                                    AppliedEffect counter = counters[i];
                                    if (counter.effectType == AppliedEffectType.UsesPerTurnCounter && counter.givenEffect == effect)
                                    {
                                        appliedEffects.Remove(counter);
                                        break;
                                    }
                                }
                            }
                            // PlayEvent forces each target to be played as an event. Cards outside
                            // the hand always play. A card in hand plays only if events are not
                            // blocked for its owner, no card found for GameLocation.Stage has
                            // CannotUseEvents, and, when an AnyStage card has NoRepeatedEvents,
                            // neither player has played a card of that name this turn.
                            if (effectLineCommand == AutoActEffectLine.PlayEvent)
                            {
                                foreach (DeckCard card in new List<DeckCard>(targets))
                                {
                                    if (card.location != card.Networkowner.hand || !card.Networkowner.eventsBlocked)
                                    {
                                        bool cannotUseEvents = false;
                                        foreach (DeckCard x in Networkowner.GetCardsInLocation(GameLocation.Stage))
                                        {
                                            if (x.HasAppliedEffect(AppliedEffectType.CannotUseEvents))
                                            {
                                                cannotUseEvents = true;
                                            }

                                        }
                                        bool noRepeatedEvents = false;
                                        foreach (DeckCard x in Networkowner.GetCardsInLocation(GameLocation.AnyStage))
                                        {
                                            if (x.HasAppliedEffect(AppliedEffectType.NoRepeatedEvents))
                                            {
                                                noRepeatedEvents = true;
                                            }
                                        }
                                        if (noRepeatedEvents)
                                        {
                                            if (Networkowner.cardNamesPlayedThisTurn.Contains(card.name)|| Networkowner.opponent.cardNamesPlayedThisTurn.Contains(card.name))
                                            {
                                                cannotUseEvents = true;
                                            }
                                        }

                                        // A card outside the hand is played regardless of the
                                        // stage checks.
                                        if (card.location != card.Networkowner.hand || !cannotUseEvents)
                                        {
                                            yield return StartCoroutine(card.Networkowner.ForcePlayEvent(card, this));
                                        }
                                    }

                                }
                            }
                            // PlayClimax plays each climax target, first moving any climax already
                            // in place to the waiting room. A climax in hand is held back if
                            // climaxes are blocked or its owner has CannotPlayClimax; non-climax
                            // targets are passed over.
                            if (effectLineCommand == AutoActEffectLine.PlayClimax)
                            {
                                foreach (DeckCard climax in new List<DeckCard>(targets))
                                {
                                    if (climax.location != climax.Networkowner.hand || !climax.Networkowner.climaxBlocked)
                                    {
                                        if (climax.location != climax.Networkowner.hand || !climax.Networkowner.CheckForAppliedEffect(AppliedEffectType.CannotPlayClimax))
                                        {
                                            if (climax.IsClimax())
                                            {
                                                if (climax.Networkowner.climax.topCard != null)
                                                {
                                                    yield return StartCoroutine(CardZone.MoveCard(climax.Networkowner.climax.topCard, climax.Networkowner.waitingRoom, false, false, false, true));
                                                }
                                                yield return StartCoroutine(climax.Networkowner.PlayClimax(climax, true));
                                            }
                                        }
                                    }
                                }
                            }
                            // ChooseAct, ChooseAuto and ChooseCont list the first target's effects
                            // of that kind and store the pick for GainChosenEffect; effects with
                            // empty text are listed as effect text missing. No targets or no
                            // effects leave the choice null.
                            if (effectLineCommand == AutoActEffectLine.ChooseAct)
                            {
                                lastingActChoices = null;
                                if (targets.Count > 0)
                                {
                                    List<CardEffect> choices = targets[0].GetActEffects();
                                    if (choices.Count > 0)
                                    {
                                        List<string> texts = new List<string>();
                                        for (int i = 0; i < choices.Count; i++)
                                        {
                                            if (choices[i].text != "")
                                            {
                                                texts.Add(choices[i].text);
                                            }
                                            else
                                            {
                                                texts.Add("effect text missing");
                                            }
                                        }
                                        yield return StartCoroutine(Networkowner.AskMultipleChoiceQuestion("Choose an effect.", texts.ToArray(), targets[0], null, targets, effect));
                                        // The answer indexes the effect list directly, which lines
                                        // up with texts because every effect got one text entry.
                                        lastingActChoices = choices[Networkowner.multipleChoiceAnswer];
                                    }
                                }
                            }
                            if (effectLineCommand == AutoActEffectLine.ChooseAuto)
                            {
                                lastingActChoices = null;
                                if (targets.Count > 0)
                                {
                                    List<CardEffect> choices = targets[0].GetAutoEffects();
                                    if (choices.Count > 0)
                                    {
                                        List<string> texts = new List<string>();
                                        for (int i = 0; i < choices.Count; i++)
                                        {
                                            if (choices[i].text != "")
                                            {
                                                texts.Add(choices[i].text);
                                            }
                                            else
                                            {
                                                texts.Add("effect text missing");
                                            }
                                        }
                                        yield return StartCoroutine(Networkowner.AskMultipleChoiceQuestion("Choose an effect.", texts.ToArray(), targets[0], null, targets, effect));
                                        lastingActChoices = choices[Networkowner.multipleChoiceAnswer];
                                    }
                                }
                            }
                            if (effectLineCommand == AutoActEffectLine.ChooseCont)
                            {
                                lastingActChoices = null;
                                if (targets.Count > 0)
                                {
                                    List<CardEffect> choices = targets[0].GetContinuousEffects();
                                    if (choices.Count > 0)
                                    {
                                        List<string> texts = new List<string>();
                                        for (int i = 0; i < choices.Count; i++)
                                        {
                                            if (choices[i].text != "")
                                            {
                                                texts.Add(choices[i].text);
                                            }
                                            else
                                            {
                                                texts.Add("effect text missing");
                                            }
                                        }
                                        yield return StartCoroutine(Networkowner.AskMultipleChoiceQuestion("Choose an effect.", texts.ToArray(), targets[0], null, targets, effect));
                                        lastingActChoices = choices[Networkowner.multipleChoiceAnswer];
                                    }
                                }
                            }
                            // Each target gets its own clone of the chosen effect.
                            if (effectLineCommand == AutoActEffectLine.GainChosenEffect)
                            {
                                foreach (DeckCard card in targets)
                                {
                                    card.ApplyEffect(new AppliedEffect(AppliedEffectType.GiveEffect, lastingActChoices.Clone(), lastingIsSet, card.Networkowner != Networkowner));
                                }
                                lastingIsSet = false;
                            }
                            // The first target gains clones of the second target's auto effects,
                            // except the shared encore3 effect and any whose text is exactly Shot
                            // Trigger.
                            if (effectLineCommand == AutoActEffectLine.CopyAllAutoEffects)
                            {
                                if (targets.Count >= 2)
                                {
                                    foreach (CardEffect autoEffect in (targets[1].GetAutoEffects()))
                                    {
                                        if (autoEffect != CardLibrary.encore3 && autoEffect.text != "Shot Trigger")
                                        {
                                            targets[0].ApplyEffect(new AppliedEffect(AppliedEffectType.GiveEffect, autoEffect.Clone(), lastingIsSet, targets[0].Networkowner != Networkowner));
                                        }
                                    }
                                }
                                lastingIsSet = false;
                            }
                            // Every target gains clones of the auto effects of all the others,
                            // with the same exclusions. All lists are built before anything is
                            // applied, so if GetAutoEffects reports given effects, a card does not
                            // pass on an effect it received earlier in this step.
                            if (effectLineCommand == AutoActEffectLine.CopyAllAutoEffectsFromEachOther)
                            {
                                if (targets.Count >= 2)
                                {
                                    List<CardEffect>[] autos = new List<CardEffect>[targets.Count];
                                    for (int i = 0; i < targets.Count; i++)
                                    {
                                        DeckCard target = targets[i];
                                        autos[i] = new List<CardEffect>();
                                        foreach (DeckCard other in targets)
                                        {
                                            if (other != target)
                                            {
                                                foreach (CardEffect autoEffect in other.GetAutoEffects())
                                                {
                                                    if (autoEffect != CardLibrary.encore3 && autoEffect.text != "Shot Trigger")
                                                    {
                                                        autos[i].Add(autoEffect);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    for (int i = 0; i < targets.Count; i++)
                                    {
                                        DeckCard target = targets[i];
                                        foreach (CardEffect autoEffect in autos[i])
                                        {
                                            target.ApplyEffect(new AppliedEffect(AppliedEffectType.GiveEffect, autoEffect.Clone(), lastingIsSet, target.Networkowner != Networkowner));
                                        }
                                    }
                                }
                                lastingIsSet = false;
                            }
                            // SkipTheBattle sets the game's flag to skip to the end of the battle.
                            if (effectLineCommand == AutoActEffectLine.SkipTheBattle)
                            {
                                Networkowner.game.skipToEndOfBattle = true;
                            }
                            // TargetNthCardFromBottom counts from 1 at the start of the contents
                            // list, TargetNthCardFromTop from 1 at its end. With 5 cards, N = 2
                            // gives index 1 from the bottom and index 3 from the top. An N out of
                            // range leaves targets empty.
                            if (effectLineCommand == AutoActEffectLine.TargetNthCardFromBottom)
                            {
                                if (Enum.TryParse(words[1], true, out GameLocation zone))
                                {
                                    // The zone is resolved relative to this card.
                                    CardZone questionableZone = Networkowner.GetZone(zone, this);
                                    int index = CheckForComparable(words[2], this, targets, effectLineNumber);
                                    List<DeckCard> zoneContents = questionableZone.GetContents();
                                    targets.Clear();
                                    if (index <= zoneContents.Count && index > 0)
                                    {
                                        targets.Add(zoneContents[index - 1]);
                                    }
                                }
                            }
                            if (effectLineCommand == AutoActEffectLine.TargetNthCardFromTop)
                            {
                                if (Enum.TryParse(words[1], true, out GameLocation zone))
                                {
                                    CardZone questionableZone = Networkowner.GetZone(zone, this);
                                    int index = CheckForComparable(words[2], this, targets, effectLineNumber);
                                    List<DeckCard> zoneContents = questionableZone.GetContents();
                                    targets.Clear();
                                    if (index <= zoneContents.Count && index > 0)
                                    {
                                        targets.Add(zoneContents[zoneContents.Count - index]);
                                    }
                                }
                            }
                            // Refresh shows the opponent the owner's waiting room, moves it all
                            // into the deck and shuffles.
                            if (effectLineCommand == AutoActEffectLine.Refresh)
                            {
                                Networkowner.opponent.InGameMessage("Opponent returned to deck:", Networkowner.GetCardsInLocation(GameLocation.WaitingRoom));
                                yield return StartCoroutine(CardZone.MoveAllCards(Networkowner.waitingRoom, Networkowner.deck, false, false));
                                // The deck is shuffled after the whole waiting room has arrived.
                                Networkowner.deck.Shuffle();
                            }
                            // OpponentRefresh does the same for the opponent's waiting room and
                            // deck.
                            if (effectLineCommand == AutoActEffectLine.OpponentRefresh)
                            {
                                Networkowner.InGameMessage("Opponent returned to deck:", Networkowner.opponent.GetCardsInLocation(GameLocation.WaitingRoom));
                                yield return StartCoroutine(CardZone.MoveAllCards(Networkowner.opponent.waitingRoom, Networkowner.opponent.deck, false, false));
                                Networkowner.opponent.deck.Shuffle();
                            }
                            // RearrangeStage lets a human owner keep moving characters between
                            // slots until they answer no, pick nothing, or no slot is available;
                            // each move swaps slot contents. AI owners skip it.
                            if (effectLineCommand == AutoActEffectLine.RearrangeStage && !Networkowner.isAI)
                            {
                                List<DeckCard> characters = Networkowner.GetCardsInLocation(GameLocation.Stage);
                                // Only characters that pass CanMove are offered, and that list is
                                // fixed at the start.
                                new CardRequirement("CanMove").NarrowCardList(characters, this, null, targets, savedTargets);
                                if(characters.Count > 0)
                                {
                                    bool quitMoving = false;
                                    while(!quitMoving)
                                    {
                                        // Slots are recomputed before each move, with this card
                                        // passed to GetStageSlots.
                                        List<CardZone> validSlots = Networkowner.GetStageSlots(false,true,true,false,this);
                                        if (validSlots.Count > 0)
                                        {
                                            yield return StartCoroutine(Networkowner.AskYesNoQuestion("Move a character?", this, null, targets, effect));
                                            if (!Networkowner.yesNoAnswer)
                                            {
                                                quitMoving = true;
                                            }
                                            else
                                            {
                                                Networkowner.SetMessage("Choose a character to move.");
                                                // Picking no character ends the rearranging.
                                                yield return Networkowner.ChooseCards(characters, 0, 1, false);
                                                if (Networkowner.selectedCards.Count <= 0)
                                                {
                                                    quitMoving = true;
                                                }
                                                else
                                                {
                                                    Networkowner.SetMessage("Choose a position to move to.");
                                                    yield return StartCoroutine(Networkowner.ChooseSlot(validSlots, false));
                                                    // Choosing the character's own slot, or no slot,
                                                    // moves nothing and the loop asks again.
                                                    if (Networkowner.chosenSlot != null && Networkowner.chosenSlot != Networkowner.selectedCards[0].location)
                                                    {
                                                        yield return StartCoroutine(CardZone.SwapContents(Networkowner.chosenSlot, Networkowner.selectedCards[0].location));
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            quitMoving = true;
                                        }
                                    }
                                    
                                }
                            }
                            // TempLabel applies words[1] as a temporary label to each target and
                            // consumes lastingIsSet.
                            if (effectLineCommand == AutoActEffectLine.TempLabel)
                            {
                                foreach (DeckCard card in targets)
                                {
                                    card.ApplyEffect(new AppliedEffect(AppliedEffectType.TempLabel, words[1], lastingIsSet, card.Networkowner != Networkowner));
                                }
                                lastingIsSet = false;
                            }
                            // FlipFaceDown turns each target face down through
                            // FlipFaceDownSpecial.
                            if (effectLineCommand == AutoActEffectLine.FlipFaceDown)
                            {
                                foreach (DeckCard card in targets)
                                {
                                    card.FlipFaceDownSpecial();
                                }
                            }
                            // FlipFaceUp only turns markers and cards in clock, level zone or
                            // memory face up, clearing specialFaceDown first.
                            if (effectLineCommand == AutoActEffectLine.FlipFaceUp)
                            {
                                foreach (DeckCard card in targets)
                                {
                                    if (card.IsMarker() || card.location == card.Networkowner.clock || card.location == card.Networkowner.levelZone || card.location == card.Networkowner.memory)
                                    {
                                        card.NetworkspecialFaceDown = false;
                                        StartCoroutine(card.Flip(true));
                                    }
                                }
                            }
                            // Reverses the order of targets, which matters for commands that take
                            // the first target.
                            if (effectLineCommand == AutoActEffectLine.ReverseTargetOrder)
                            {
                                DeckCard[] reversed = targets.ToArray();
                                targets.Clear();
                                for (int j = reversed.Length - 1; j >= 0; j--)
                                {
                                    targets.Add(reversed[j]);
                                }
                            }
                            // TriggerCustomEvent raises OnCustomEvent through the owner's
                            // CheckTimingForAll, with the condition text as the event's parameter.
                            if (effectLineCommand == AutoActEffectLine.TriggerCustomEvent)
                            {
                                Networkowner.CheckTimingForAll(AutoEffectLabel.OnCustomEvent, this, new string[] { condition }, 0, effect);
                            }
                            // PushTargets and PopTargets save and restore the target list on
                            // targetStack; popping an empty stack leaves targets empty.
                            if (effectLineCommand == AutoActEffectLine.PushTargets)
                            {
                                targetStack.Push(targets.ToArray());
                            }
                            if (effectLineCommand == AutoActEffectLine.PopTargets)
                            {
                                targets.Clear();
                                if (targetStack.Count > 0)
                                {
                                    DeckCard[] stack = targetStack.Pop();
                                    foreach (DeckCard card in stack)
                                    {
                                        targets.Add(card);
                                    }
                                }
                            }
                            // PushSavedTargets puts the saved array itself on the same stack, so
                            // pushes and pops of both kinds must be matched in order.
                            if (effectLineCommand == AutoActEffectLine.PushSavedTargets)
                            {
                                targetStack.Push(savedTargets);
                            }
                            if (effectLineCommand == AutoActEffectLine.PopSavedTargets)
                            {
                                savedTargets = targetStack.Pop();
                            }
                            // Every name carried by any saved target is given to each current
                            // target that lacks it, and lastingIsSet is consumed once at the end.
                            if (effectLineCommand == AutoActEffectLine.CopyNamesFromSavedTargets)
                            {
                                List<string> usedNames = new List<string>();
                                foreach (DeckCard card in savedTargets)
                                {
                                    foreach (string name in card.GetAllNames())
                                    {
                                        if (!usedNames.Contains(name))
                                        {
                                            usedNames.Add(name);
                                        }
                                    }
                                }
                                foreach (DeckCard card in targets)
                                {
                                    foreach (string name in usedNames)
                                    {
                                        // Names the card already has are skipped.
                                        if (!card.HasName(name))
                                        {
                                            card.ApplyEffect(new AppliedEffect(AppliedEffectType.GainName, name, lastingIsSet, Networkowner != card.Networkowner));
                                            card.dirtyNames = true;
                                        }
                                    }
                                }
                                lastingIsSet = false;
                            }
                            // Targets become the markers under each on-stage target; off-stage
                            // targets add nothing.
                            if (effectLineCommand == AutoActEffectLine.TargetMarkersUnderTargets)
                            {
                                DeckCard[] currentTargets = targets.ToArray();
                                targets.Clear();
                                foreach (DeckCard card in currentTargets)
                                {
                                    if (card.onStage)
                                    {
                                        // Markers are looked up with the on-stage card as the
                                        // reference for GameLocation.Marker.
                                        foreach (DeckCard marker in card.Networkowner.GetCardsInLocation(GameLocation.Marker, card))
                                        {
                                            targets.Add(marker);
                                        }
                                    }
                                }
                            }
                            // ChooseAnyTrait offers every trait printed on either player's cards
                            // plus every word in <> or 《》 brackets in their effect texts;
                            // ChooseTraitFromTarget offers the current traits of the targets. The
                            // pick is stored in chosenTrait, which later lines receive through
                            // CHOSEN_TRAIT.
                            if (effectLineCommand == AutoActEffectLine.ChooseAnyTrait || effectLineCommand == AutoActEffectLine.ChooseTraitFromTarget)
                            {
                                multipleChoiceOptions = new List<string>();
                                if (effectLineCommand == AutoActEffectLine.ChooseAnyTrait)
                                {
                                    List<DeckCard> allCards = new List<DeckCard>();
                                    foreach (DeckCard card in Networkowner.myCards)
                                    {
                                        allCards.Add(card);
                                    }
                                    foreach (DeckCard card in Networkowner.opponent.myCards)
                                    {
                                        allCards.Add(card);
                                    }
                                    foreach (DeckCard card in allCards)
                                    {
                                        for (int i = 0; i < card.identity.traits.Length; i++)
                                        {
                                            // Null, empty and already listed traits are left out.
                                            if (!multipleChoiceOptions.Contains(card.identity.traits[i]) && card.identity.traits[i] != null && card.identity.traits[i] != "")
                                            {
                                                multipleChoiceOptions.Add(card.identity.traits[i]);
                                            }
                                        }
                                        foreach (CardEffect cardEffect in card.identity.cardEffectList)
                                        {
                                            // Texts are split at < or 《, and each piece up to its
                                            // closing bracket is a candidate, skipping b and
                                            // anything starting with / so bold tags are not taken
                                            // as traits. Example: Your <Warrior> gets <b>+1</b>
                                            // yields Warrior only.
                                            if (cardEffect.text.IndexOf('<') >= 0 || cardEffect.text.IndexOf('《') >= 0)
                                            {
                                                string[] split = Regex.Split(cardEffect.text, @"\<|《");
                                                for (int i = 0; i < split.Length; i++)
                                                {
                                                    string item = split[i];
                                                    Debug.Log("split: " + item);
                                                    // The closing bracket may be > or 》; a piece with
                                                    // neither is ignored.
                                                    int closingBracketIndex = item.IndexOf('>');
                                                    if (closingBracketIndex == -1)
                                                    {
                                                        closingBracketIndex = item.IndexOf('》');
                                                    }
                                                    if (closingBracketIndex >= 0)
                                                    {
                                                        string trimmed = item.Substring(0, closingBracketIndex).Trim();
                                                        if ((trimmed != "b" && !trimmed.StartsWith("/")))
                                                        {
                                                            Debug.Log(trimmed);
                                                            if (!multipleChoiceOptions.Contains(trimmed))
                                                            {
                                                                multipleChoiceOptions.Add(trimmed);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Debug.Log("no closing in " + item);
                                                    }

                                                }
                                            }
                                        }
                                    }
                                    // When nothing was found the list falls back to a single fixed
                                    // option.
                                    if (multipleChoiceOptions.Count == 0)
                                    {
                                        multipleChoiceOptions.Add("Magic");
                                    }


                                }
                                else
                                {
                                    foreach (DeckCard card in targets)
                                    {
                                        foreach (string trait in card.GetTraits())
                                        {
                                            if (!multipleChoiceOptions.Contains(trait))
                                            {
                                                multipleChoiceOptions.Add(trait);
                                            }
                                        }
                                    }
                                }
                                if (multipleChoiceOptions.Count > 0)
                                {
                                    // Options are sorted before being offered, and the answer
                                    // indexes the sorted list.
                                    multipleChoiceOptions.Sort();
                                    string sorted = "";
                                    foreach (string x in multipleChoiceOptions)
                                    {
                                        sorted = sorted + x + " ";
                                    }
                                    Debug.Log(sorted);
                                    // An AI owner, or a player with no local ui, takes index 0,
                                    // the first in sorted order. A human gets a dropdown and the
                                    // effect waits until NetworkansweringQuestion clears.
                                    if (Networkowner.isAI || Networkowner.ui == null)
                                    {
                                        Networkowner.multipleChoiceAnswer = 0;
                                    }
                                    else
                                    {
                                        Networkowner.NetworkansweringQuestion = true;
                                        if (Networkowner.game.gameMode == GameManager.GameMode.Online)
                                        {
                                            Networkowner.myNetworkPlayer.Target_DropdownChoice("Choose a trait.", multipleChoiceOptions.ToArray());
                                        }
                                        else
                                        {
                                            Networkowner.ui.MakeDropdownChoice("Choose a trait.", multipleChoiceOptions.ToArray());
                                        }
                                        
                                        yield return new WaitUntil(() => Networkowner.NetworkansweringQuestion == false);
                                    }
                                    chosenTrait = multipleChoiceOptions[Networkowner.multipleChoiceAnswer];
                                    // The opponent is told the chosen trait.
                                    Networkowner.opponent.InGameMessage("Opponent chose <" + chosenTrait + ">");
                                }
                                multipleChoiceOptions = null;
                            }
                            // RememberTargets writes this card's rememberedTargets field, so the
                            // list outlives this run; TargetRemembered reads it back, or empties
                            // targets when nothing was remembered.
                            if (effectLineCommand == AutoActEffectLine.RememberTargets)
                            {
                                rememberedTargets = new List<DeckCard>(targets.ToArray());
                            }
                            if (effectLineCommand == AutoActEffectLine.TargetRemembered)
                            {
                                targets.Clear();
                                if (rememberedTargets != null)
                                {
                                    foreach (DeckCard card in rememberedTargets)
                                    {
                                        targets.Add(card);
                                    }
                                }
                            }
                            // CounterStep runs the owner's counter step against the opponent's
                            // attacker and its battle opponent.
                            if (effectLineCommand == AutoActEffectLine.CounterStep)
                            {
                                yield return StartCoroutine(Networkowner.CounterStep(Networkowner.opponent.battleOpponent, Networkowner.opponent.attackingCharacter));
                            }
                            // ShuffleTime places the targets, in random order, into stage slots
                            // one per card: an AI takes the first remaining slot, a human picks. A
                            // card already in a chosen slot goes to the waiting room first. Once
                            // all are in, each is flipped face up and EnterStage runs.
                            if (effectLineCommand == AutoActEffectLine.ShuffleTime && targets.Count > 0)
                            {
                                // OrderBy with a random key shuffles the targets.
                                List<DeckCard> order = targets.OrderBy(x => (UnityEngine.Random.value)).ToList();
                                // Slots come from the first target's owner, and each used slot is
                                // removed.
                                List<CardZone> positions = targets[0].Networkowner.GetStageSlots(false, true, true);
                                foreach (DeckCard card in order)
                                {
                                    if (Networkowner.isAI)
                                    {
                                        Networkowner.chosenSlot = positions[0];
                                    }
                                    else
                                    {
                                        yield return StartCoroutine(Networkowner.ChooseSlot(positions, false));
                                    }
                                    
                                    positions.Remove(Networkowner.chosenSlot);
                                    if (Networkowner.chosenSlot.topCard != null)
                                    {
                                        yield return StartCoroutine(card.Networkowner.SendCharacterFromStageToWaitingRoom(Networkowner.chosenSlot.topCard));
                                        yield return new WaitForEndOfFrame();
                                    }
                                    // The card is moved in rather than placed, and EnterStage runs
                                    // only after every target is in.
                                    yield return StartCoroutine(CardZone.MoveCard(card, Networkowner.chosenSlot, false, true, false, true));

                                }
                                foreach (DeckCard card in order)
                                {
                                    StartCoroutine(card.Flip(true));
                                    card.EnterStage();
                                }
                                order = null;
                                positions = null;
                            }
                            // The first target is recorded as its owner's
                            // battleOpponentReplacement.
                            if (effectLineCommand == AutoActEffectLine.BecomeNewBattleOpponent && targets.Count > 0)
                            {
                                targets[0].Networkowner.battleOpponentReplacement = targets[0];
                            }
                            // Removes every current target from the saved targets;
                            // AddCurrentToSavedTargets instead appends current targets not yet
                            // saved.
                            if (effectLineCommand == AutoActEffectLine.RemoveCurrentFromSavedTargets)
                            {
                                List<DeckCard> remaining = new List<DeckCard>(savedTargets);
                                foreach (DeckCard card in targets)
                                {
                                    remaining.Remove(card);
                                }
                                savedTargets = remaining.ToArray();
                            }
                            if (effectLineCommand == AutoActEffectLine.AddCurrentToSavedTargets)
                            {
                                List<DeckCard> remaining = new List<DeckCard>(savedTargets);
                                foreach (DeckCard card in targets)
                                {
                                    if (!remaining.Contains(card))
                                    {
                                        remaining.Add(card);
                                    }
                                }
                                savedTargets = remaining.ToArray();
                            }
                            // ManualTimingTrigger raises the named timing through the owner's
                            // CheckTimingForAll, passing words[2] onward as one parameter;
                            // OpponentManualTimingTrigger does it on the opponent's side.
                            if (effectLineCommand == AutoActEffectLine.ManualTimingTrigger)
                            {
                                if (Enum.TryParse(words[1], true, out AutoEffectLabel timing))
                                {
                                    Debug.Log("manual timing trigger " + words[1] + " param = " + CombineRemainder(words, 2));
                                    Networkowner.CheckTimingForAll(timing, this, new string[] { CombineRemainder(words, 2) }, 0, effect);
                                }
                                else
                                {
                                    ErrorMessage("No AutoEffectLabel named " + words[1] + " in " + lineInfo);
                                }

                            }
                            if (effectLineCommand == AutoActEffectLine.OpponentManualTimingTrigger)
                            {
                                if (Enum.TryParse(words[1], true, out AutoEffectLabel timing))
                                {
                                    Networkowner.opponent.CheckTimingForAll(timing, this, new string[] { CombineRemainder(words, 2) }, 0, effect);
                                }
                                else
                                {
                                    ErrorMessage("No AutoEffectLabel named " + words[1] + " in " + lineInfo);
                                }
                            }
                            // Keeps one target chosen at random.
                            if (effectLineCommand == AutoActEffectLine.ChooseRandomTarget && targets.Count > 0)
                            {
                                DeckCard chosen = targets[UnityEngine.Random.Range(0, targets.Count)];
                                targets.Clear();
                                targets.Add(chosen);
                            }
                            // For each target, the top card of its slot becomes a target when that
                            // card is on stage and is not the target itself.
                            if (effectLineCommand == AutoActEffectLine.TargetMarkerOwner)
                            {
                                DeckCard[] currentTargets = targets.ToArray();
                                targets.Clear();
                                foreach (DeckCard card in currentTargets)
                                {
                                    if (card.location.topCard.onStage && card.location.topCard != card)
                                    {
                                        targets.Add(card.location.topCard);
                                    }
                                }
                            }
                            // MoveToFacing swaps the first target into the slot facing this card
                            // when the target is on stage and both it and any card already there
                            // can move.
                            if (effectLineCommand == AutoActEffectLine.MoveToFacing)
                            {
                                CardZone facingSlot = Networkowner.GetZone(GameLocation.Facing, this);
                                if (facingSlot != null && targets.Count > 0 && targets[0].onStage && targets[0].CanMove() && (facingSlot.topCard == null || facingSlot.topCard.CanMove()))
                                {
                                    yield return StartCoroutine(CardZone.SwapContents(facingSlot, targets[0].location));
                                }
                            }
                            if (effectLineCommand == AutoActEffectLine.RememberSlotFacingThis)
                            {
                                // The facing slot is looked up from this card.
                                rememberedSlot = Networkowner.GetZone(GameLocation.Facing, this);
                            }
                            // These flags protect the owner, or the opponent, from Auto-effect
                            // damage for the rest of the phase.
                            if (effectLineCommand == AutoActEffectLine.TakeNoDamageFromAutoThisPhase)
                            {
                                Networkowner.takeNoDamageFromAutoThisPhase = true;
                            }
                            if (effectLineCommand == AutoActEffectLine.OpponentTakesNoDamageFromAutoThisPhase)
                            {
                                Networkowner.opponent.takeNoDamageFromAutoThisPhase = true;
                            }
                            // Targets become the previous markers of otherCard, or of this card
                            // when otherCard is null.
                            if (effectLineCommand == AutoActEffectLine.TargetFormerMarkers)
                            {
                                targets.Clear();
                                if (otherCard == null)
                                {
                                    foreach (DeckCard card in previousMarkers)
                                    {
                                        targets.Add(card);
                                    }
                                }
                                else
                                {
                                    foreach (DeckCard card in otherCard.previousMarkers)
                                    {
                                        targets.Add(card);
                                    }
                                }
                            }
                            // ResolveInAnyOrder lists effect names split at |; the block after it
                            // must hold an Option line for each, directly inside the block. The
                            // player chooses by number which to run first.
                            if (effectLineCommand == AutoActEffectLine.ResolveInAnyOrder)
                            {
                                string[] split = condition.Split('|');
                                multipleChoiceOptions = new List<string>();
                                string question = "Choose order to resolve effects:";
                                ResolveInAnyOrderData resolveData = new ResolveInAnyOrderData();
                                resolveInAnyOrderStack.Push(resolveData);
                                // The depth recorded is the command's own, which the outer block's
                                // } returns to.
                                resolveData.blockDepth = currentDepth;
                                for (int i = 0; i < split.Length; i++)
                                {
                                    split[i] = split[i].Trim();
                                    // Options are numbered from 1 in the prompt while answers are
                                    // zero-based.
                                    multipleChoiceOptions.Add("" + (i + 1));
                                    question = question + "\n" + (i + 1) + ". " + split[i];
                                    resolveData.effectNames.Add(split[i]);
                                }
                                // Scans the block to record the line of each top-level Option;
                                // these pair with the names by position, so the script must list
                                // the names in the same order as the Option lines.
                                int j = effectLineNumber + 1;
                                int blockDepth = 0;
                                for (; j < effect.lines.Count; j++)
                                {
                                    string line = Regex.Split(effect.lines[j], "//")[0].Trim();
                                    if (line == "{")
                                    {
                                        blockDepth++;
                                    }
                                    else if (line == "}")
                                    {
                                        blockDepth--;
                                        if (blockDepth <= 0)
                                        {
                                            break;
                                        }
                                    }
                                    else if (blockDepth == 1 && line.ToLower() == "option")
                                    {
                                        // Only Option lines at the first level inside the block
                                        // count; Options nested deeper are ignored.
                                        resolveData.effectStartLineNumbers.Add(j);
                                    }
                                }
                                AIChoiceSettings decider = new AIChoiceSettings(AIChoiceContext.OwnEffectQuestion, 0, effectNumber, effect);
                                // An AI owner answers through the OwnEffectQuestion context.
                                yield return StartCoroutine(Networkowner.AskMultipleChoiceQuestion(question, multipleChoiceOptions.ToArray(), this, decider, targets, effect));
                                Debug.Log(Networkowner.multipleChoiceAnswer);
                                // The cursor jumps to the chosen Option line and then one past it,
                                // onto that option's own {; depth and a saved flag are raised to
                                // stand in for the outer { that was jumped over. Example: with two
                                // options, answering 1 runs the second option first, and when the
                                // outer } is reached the first one runs without another question.
                                effectLineNumber = resolveData.effectStartLineNumbers[Networkowner.multipleChoiceAnswer];
                                resolveData.effectStartLineNumbers.RemoveAt(Networkowner.multipleChoiceAnswer);
                                resolveData.effectNames.RemoveAt(Networkowner.multipleChoiceAnswer);
                                currentDepth++;
                                savedConditionFailed.Push(false);
                                effectLineNumber++;
                                continue;
                            }
                            // Option itself just skips its block and marks the condition failed.
                            // Options run only through ResolveInAnyOrder's jumps, which land past
                            // the Option line; any Option reached in order is passed over.
                            if (effectLineCommand == AutoActEffectLine.Option)
                            {
                                effectBlockIsSkipped = true;
                                effectBlockIsSkippedUntilDepth = currentDepth;
                                lastConditionFailed = true;

                            }
                            // Adds a player-wide applied effect of the named type, lasting until
                            // the named timing, with words[3] onward as an extra restriction; the
                            // Opponent form adds it to the opponent.
                            if (effectLineCommand == AutoActEffectLine.ApplyEffectToPlayerUntil)
                            {
                                if (Enum.TryParse(words[1], true, out AppliedEffectType effectType))
                                {
                                    if (Enum.TryParse(words[2], true, out AutoEffectLabel timing))
                                    {
                                        string additionalRestriction = CombineRemainder(words, 3);
                                        // The effect value is 1 and both duration flags are false;
                                        // its end comes from the timing.
                                        EffectAppliedToPlayer application = new EffectAppliedToPlayer(new AppliedEffect(effectType, 1,false, false),additionalRestriction,timing,this);
                                        Networkowner.effectsAppliedToPlayer.Add(application);
                                    }
                                    else
                                    {
                                        ErrorMessage("No AutoEffectLabel named " + words[2] + " in " + lineInfo);
                                    }
                                }
                                else
                                {
                                    ErrorMessage("No AppliedEffectType named " + words[1] + " in " + lineInfo);
                                }
                            }
                            if (effectLineCommand == AutoActEffectLine.ApplyEffectToOpponentUntil)
                            {
                                if (Enum.TryParse(words[1], true, out AppliedEffectType effectType))
                                {
                                    if (Enum.TryParse(words[2], true, out AutoEffectLabel timing))
                                    {
                                        string additionalRestriction = CombineRemainder(words, 3);
                                        EffectAppliedToPlayer application = new EffectAppliedToPlayer(new AppliedEffect(effectType, 1, false, false), additionalRestriction, timing, this);
                                        Networkowner.opponent.effectsAppliedToPlayer.Add(application);
                                    }
                                    else
                                    {
                                        ErrorMessage("No AutoEffectLabel named " + words[2] + " in " + lineInfo);
                                    }
                                }
                                else
                                {
                                    ErrorMessage("No AppliedEffectType named " + words[1] + " in " + lineInfo);
                                }
                            }
                            // X becomes the levels gained over the last N turns, using levelRecord
                            // counted back from its end. Example: levelRecord 0, 1, 1, 2, level 3
                            // and N 1 read the entry 1 and set X to 2. An N at or beyond the
                            // record length sets X to the whole level.
                            if (effectLineCommand == AutoActEffectLine.SetXToLevelsGainedInPastTurns)
                            {
                                if (int.TryParse(words[1], out int turn))
                                {
                                    if (turn < Networkowner.levelRecord.Count)
                                    {
                                        DeckCard.valueOfX = Networkowner.level - Networkowner.levelRecord[Networkowner.levelRecord.Count - 1 - turn];
                                    }
                                    else
                                    {
                                        DeckCard.valueOfX = Networkowner.level;
                                    }
                                    
                                }
                            }
                            // Same calculation for the opponent's level and levelRecord.
                            if (effectLineCommand == AutoActEffectLine.SetXToLevelsOpponentGainedInPastTurns)
                            {
                                if (int.TryParse(words[1], out int turn))
                                {
                                    if (turn < Networkowner.opponent.levelRecord.Count)
                                    {
                                        DeckCard.valueOfX = Networkowner.opponent.level - Networkowner.opponent.levelRecord[Networkowner.opponent.levelRecord.Count - 1 - turn];
                                    }
                                    else
                                    {
                                        DeckCard.valueOfX = Networkowner.opponent.level;
                                    }

                                }
                            }
                        }
                        else
                        {
                            // An unknown command is reported with its script line index and card,
                            // and the run continues.
                            string error = "There is no AutoActEffectLine named " + words[0] + " in line \"" + effectLine + "\" line number " + effectLineNumber + " Card " + name;
                            Debug.LogWarning(error);
                            ErrorMessage(error);
                        }
                    }
                }
            }
            // The only place the cursor moves forward in the normal flow.
            effectLineNumber++;
        }
        // After the last line both decks are checked, then anything left in a scry or flipped-card
        // area goes to its owner's waiting room, so revealed or peeked cards that no command moved
        // end up there.
        SetSparkles(false);
        yield return StartCoroutine(Networkowner.CheckForEmptyDeck(false));
        yield return StartCoroutine(Networkowner.opponent.CheckForEmptyDeck(false));
        while (Networkowner.scryArea.topCard != null)
        {
            yield return StartCoroutine(CardZone.MoveCard(Networkowner.scryArea.topCard, Networkowner.waitingRoom, false, false, false, true));
        }
        while (Networkowner.opponent.scryArea.topCard != null)
        {
            yield return StartCoroutine(CardZone.MoveCard(Networkowner.opponent.scryArea.topCard, Networkowner.opponent.waitingRoom, false, false, false, true));
        }
        while (Networkowner.flippedCards.topCard != null)
        {
            yield return StartCoroutine(CardZone.MoveCard(Networkowner.flippedCards.topCard, Networkowner.waitingRoom, false, false, false, true));
        }
        while (Networkowner.opponent.flippedCards.topCard != null)
        {
            yield return StartCoroutine(CardZone.MoveCard(Networkowner.opponent.flippedCards.topCard, Networkowner.opponent.waitingRoom, false, false, false, true));
        }
        // Finally the effect text and message line are cleared for both players, online through
        // the network players and offline through any local ui.
        if (Networkowner.game.gameMode == GameManager.GameMode.Online)
        {
            Networkowner.myNetworkPlayer.Target_SetAutoDescriptionText("");
            Networkowner.opponent.myNetworkPlayer.Target_SetAutoDescriptionText("");
            Networkowner.myNetworkPlayer.Target_SetUIMessage("");
            Networkowner.opponent.myNetworkPlayer.Target_SetUIMessage("");
        }
        else
        {
            if (Networkowner.ui != null)
            {
                Networkowner.ui.ClearAutoDescriptionText();
                Networkowner.ui.SetMessage("");
            }
            if (Networkowner.opponent.ui != null)
            {
                Networkowner.opponent.ui.ClearAutoDescriptionText();
                Networkowner.opponent.ui.SetMessage("");
            }
        }
    }
}
