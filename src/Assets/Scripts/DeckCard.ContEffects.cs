/*
 * Works out which continuous effects a card passes on to another card and turns each such effect's
 * script lines into applied effects. ContIsRelevantTo matches an effect's labels against where the
 * source card and the receiving card sit. GetEffectsAppliedByContsTo filters the relevant effects
 * by the kind of change being asked for and hands each one to ParseContEffect, with that effect
 * held in ignoredEffects for the length of the parse. ParseContEffect reads the lines one at a
 * time, keeping a target list, a saved copy of it and the card's valueOfX field. Brace blocks
 * after a failed condition are skipped, and valueOfX is put back to its old value before the
 * method returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mirror;

public partial class DeckCard : NetworkBehaviour
{
    /// <summary>
    /// Here this card is the source of the effect and card is the one that may receive it. Each
    /// label is tested on its own and the first match returns true, so an effect with several
    /// labels reaches a card when any one of them fits. Zone checks written as Networkowner.zone
    /// use the source card's owner, so most labels only reach the source owner's own zones.
    /// </summary>
    private bool ContIsRelevantTo(DeckCard card, CardEffect eff)
    {//Determines whether Cont effect eff gives bonuses to card card
        // Assist only links a backstage slot to the centre slots on its own side plus the middle
        // one. A source in leftBackstage reaches cards in leftCenterStage or middleCenterStage,
        // but not rightCenterStage.
        if (eff.HasLabel(ContEffectLabel.Assist))
        {
            if(realLocation == Networkowner.leftBackstage)
            {
                if (card.realLocation == Networkowner.leftCenterStage || card.realLocation == Networkowner.middleCenterStage)
                {
                    return true;
                }
            }
            if (realLocation == Networkowner.rightBackstage)
            {
                if (card.realLocation == Networkowner.rightCenterStage || card.realLocation == Networkowner.middleCenterStage)
                {
                    return true;
                }
            }
        }
        // GiveSelf needs the card to be both onStage and outside the hand, so the hand is ruled
        // out even if onStage is set.
        if (eff.HasLabel(ContEffectLabel.GiveSelf))
        {
            if(card == this && onStage && location != Networkowner.hand)
            {
                return true;
            }
        }
        // GiveAll reaches every on-stage card with the same owner. The source may be on stage or
        // in its owner's climax zone.
        if (eff.HasLabel(ContEffectLabel.GiveAll))
        {
            if(Networkowner == card.Networkowner)
            {
                if(onStage || location == Networkowner.climax)
                {
                    if (card.onStage)
                    {
                        return true;
                    }
                }
            }
        }
        // Alarm needs the source to be the top card of its owner's clock. Unlike the AlarmGive
        // labels below, it does not check faceUp.
        if (eff.HasLabel(ContEffectLabel.Alarm))
        {
            if(this == Networkowner.clock.topCard && card.onStage)
            {
                return true;
            }
        }
        if (eff.HasLabel(ContEffectLabel.Memory))
        {
            if (location == Networkowner.memory && card.onStage)
            {
                return true;
            }
        }
        if (eff.HasLabel(ContEffectLabel.InHand))
        {
            if(location == Networkowner.hand && card == this)
            {
                return true;
            }
        }
        // The facing zone is looked up from the receiving card's side. The effect applies when the
        // source stands in the zone facing that card, so it normally reaches a card on the other
        // player's stage.
        if (eff.HasLabel(ContEffectLabel.GiveFacing))
        {
            if (realLocation == card.Networkowner.GetZone(GameLocation.Facing, card))
            {
                return true;
            }
        }
        if (eff.HasLabel(ContEffectLabel.Global))
        {
            if(onStage && card.onStage)
            {
                return true;
            }
        }
        // The hand labels split on ownership. GiveHand reaches cards in the source owner's hand,
        // and GiveOpponentHand reaches cards in the other player's hand, while the source is on
        // stage.
        if (eff.HasLabel(ContEffectLabel.GiveHand))
        {
            if (card.location == card.Networkowner.hand && onStage && card.Networkowner == Networkowner)
            {
                return true;
            }
        }
        if (eff.HasLabel(ContEffectLabel.GiveOpponentHand))
        {
            if(card.location == card.Networkowner.hand && onStage && card.Networkowner != Networkowner)
            {
                return true;
            }
        }
        if (eff.HasLabel(ContEffectLabel.MemoryGiveHand))
        {
            if(card.location == card.Networkowner.hand && location == Networkowner.memory && card.Networkowner == Networkowner)
            {
                return true;
            }
        }
        if (eff.HasLabel(ContEffectLabel.MemoryGiveOpponentHand))
        {
            if (card.location == card.Networkowner.hand && location == Networkowner.memory && card.Networkowner != Networkowner)
            {
                return true;
            }
        }
        if (eff.HasLabel(ContEffectLabel.AlarmGiveHand))
        {
            if (card.location == card.Networkowner.hand && this == Networkowner.clock.topCard && card.Networkowner == Networkowner)
            {
                return true;
            }
        }
        if (eff.HasLabel(ContEffectLabel.AlarmGiveOpponentHand))
        {
            if (card.location == card.Networkowner.hand && this == Networkowner.clock.topCard && card.Networkowner != Networkowner)
            {
                return true;
            }
        }
        // Deck membership is read from realLocation, but flipped cards are matched on location. A
        // card counts as "in the deck" in either case.
        if (eff.HasLabel(ContEffectLabel.GiveDeck))
        {
            if(card.realLocation == Networkowner.deck || card.location == Networkowner.flippedCards)
            {
                if (onStage)
                {
                    return true;
                }
            }
        }
        // Cards in the clock and in memory only receive the effect while face up. Cards in the
        // waiting room have no such check.
        if (eff.HasLabel(ContEffectLabel.GiveClock))
        {
            if(card.location == Networkowner.clock && card.faceUp && onStage)
            {
                return true;
            }
        }
        if (eff.HasLabel(ContEffectLabel.GiveMemory))
        {
            if(card.location == Networkowner.memory && card.faceUp && onStage)
            {
                return true;
            }
        }
        if (eff.HasLabel(ContEffectLabel.GiveWaitingRoom))
        {
            if (card.location == Networkowner.waitingRoom && onStage)
            {
                return true;
            }
        }
        // The Memory variants need the source itself to be face up in memory. The Alarm variants
        // further down need it to be the face-up top card of the clock.
        if (eff.HasLabel(ContEffectLabel.MemoryGiveDeck))
        {
            if(card.realLocation == Networkowner.deck || card.location == Networkowner.flippedCards)
            {
                if (location == Networkowner.memory && faceUp)
                {
                    return true;
                }
            }
        }
        if (eff.HasLabel(ContEffectLabel.MemoryGiveClock))
        {
            if (card.location == Networkowner.clock && card.faceUp && location == Networkowner.memory && faceUp)
            {
                return true;
            }
        }
        if (eff.HasLabel(ContEffectLabel.MemoryGiveMemory))
        {
            if (card.location == Networkowner.memory && card.faceUp && location == Networkowner.memory && faceUp)
            {
                return true;
            }
        }
        if (eff.HasLabel(ContEffectLabel.MemoryGiveWaitingRoom))
        {
            if (card.location == Networkowner.waitingRoom && location == Networkowner.memory && faceUp)
            {
                return true;
            }
        }
        if (eff.HasLabel(ContEffectLabel.AlarmGiveDeck))
        {
            if (card.realLocation == Networkowner.deck || card.location == Networkowner.flippedCards)
            {
                if(Networkowner.clock.topCard == this && faceUp)
                {
                    return true;
                }
            }
        }
        if (eff.HasLabel(ContEffectLabel.AlarmGiveClock))
        {
            if (card.location == Networkowner.clock && card.faceUp && Networkowner.clock.topCard == this && faceUp)
            {
                return true;
            }
        }
        if (eff.HasLabel(ContEffectLabel.AlarmGiveMemory))
        {
            if (card.location == Networkowner.memory && card.faceUp && Networkowner.clock.topCard == this && faceUp)
            {
                return true;
            }
        }
        if (eff.HasLabel(ContEffectLabel.AlarmGiveWaitingRoom))
        {
            if (card.location == Networkowner.waitingRoom && Networkowner.clock.topCard == this && faceUp)
            {
                return true;
            }
        }
        // The GiveSelfIn labels apply the effect only to the source card itself, and only while it
        // is in the named zone. For clock and memory it must also be face up.
        if (eff.HasLabel(ContEffectLabel.GiveSelfInClock))
        {
            if (card == this && location == Networkowner.clock && faceUp)
            {
                return true;
            }
        }
        if (eff.HasLabel(ContEffectLabel.GiveSelfInWaitingRoom))
        {
            if (card == this && location == Networkowner.waitingRoom)
            {
                return true;
            }
        }
        if (eff.HasLabel(ContEffectLabel.GiveSelfInDeck))
        {
            if (card == this)
            {
                if(realLocation == Networkowner.deck || location == Networkowner.flippedCards)
                {
                    return true;
                }
            }
        }
        if (eff.HasLabel(ContEffectLabel.GiveSelfInMemory))
        {
            if (card == this && location == Networkowner.memory && faceUp)
            {
                return true;
            }
        }
        // GiveSelfEverywhere reaches the card itself wherever it is, including hand, deck and
        // waiting room.
        if (eff.HasLabel(ContEffectLabel.GiveSelfEverywhere))
        {
            if (card == this)
            {
                return true;
            }
        }
        return false;
    }
    private List<AppliedEffect> GetEffectsAppliedByContsTo(DeckCard card, List<CardEffect> ignoredEffects, GetAppliedType searchType)
    {//Get a list of applied effects given by this card's continuous effects to card card.
        // The results of every qualifying effect are merged into one list, in the order
        // GetRelevantContEffects returns the effects.
        List<AppliedEffect> gainedEffects = new List<AppliedEffect>();
        // The caller's list is copied, so the Add and Remove below never change the list the
        // caller passed in.
        if (ignoredEffects == null)
        {
            ignoredEffects = new List<CardEffect>();
        }
        else
        {
            ignoredEffects = new List<CardEffect>(ignoredEffects.ToArray());
        }
        // The copied ignore list is passed along, so effects already being worked out higher up
        // the call chain can be left out.
        List<CardEffect> effects = GetRelevantContEffects(card, ignoredEffects);
        foreach (CardEffect eff in effects)
        {
            if (!ignoredEffects.Contains(eff))
            {
                // Each nested check passes when searchType is not that check's category, or when
                // the effect is flagged for it. For example, with ChangesPower an effect whose
                // contChangesPower is false is dropped, and a searchType outside these eight
                // categories lets every effect through.
                if (searchType != GetAppliedType.ChangesTraits || eff.contChangesTraits)
                {
                    if (searchType != GetAppliedType.ChangesLevel || eff.contChangesLevel)
                    {
                        if (searchType != GetAppliedType.ChangesSoul || eff.contChangesSoul)
                        {
                            if (searchType != GetAppliedType.ChangesPower || eff.contChangesPower)
                            {
                                if (searchType != GetAppliedType.ChangesCost || eff.contChangesCost)
                                {
                                    if (searchType != GetAppliedType.ChangesName || eff.contChangesName)
                                    {
                                        if (searchType != GetAppliedType.ChangesColor || eff.contChangesColor)
                                        {
                                            if (searchType != GetAppliedType.GainEffects || eff.contGivesEffects)
                                            {
                                                // While the effect is being parsed it sits in the
                                                // ignore list. Conditions and values looked up
                                                // during its own parse receive a list that names it,
                                                // and it is taken out again afterwards so the next
                                                // effect is parsed without it.
                                                ignoredEffects.Add(eff);
                                                foreach (AppliedEffect appliedEffect in ParseContEffect(card, eff, ignoredEffects))
                                                {
                                                    gainedEffects.Add(appliedEffect);
                                                }
                                                ignoredEffects.Remove(eff);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        return gainedEffects;
    }
    private List<AppliedEffect> ParseContEffect(DeckCard effectOwner, CardEffect effect, List<CardEffect> ignoredEffects)
    {//Parses card text for a continuous effect and returns a list of applied effects from it. effectOwner is the card the effect came from
        List<AppliedEffect> gainedEffects = new List<AppliedEffect>();
        // valueOfX is a field on this card that the script lines below change. Its earlier value
        // is saved here and restored at the end, so the caller sees it unchanged.
        int savedValueOfX = valueOfX;

        // When skipToCloseBrace is set, lines are skipped until a closing brace brings
        // openBraceCount back to skipCloseBraceIndex, the depth recorded when skipping began.
        bool skipToCloseBrace = false;
        int skipCloseBraceIndex = 0;
        int openBraceCount = 0;

        // targets is the working set that the Target and Narrow commands replace or filter.
        // savedTargets holds the snapshot taken by SaveTargets.
        List<DeckCard> targets = new List<DeckCard>();

        DeckCard[] savedTargets = new DeckCard[0];

        // The effect being parsed is always put in the ignore list. When the caller supplies a
        // list, that list itself is changed rather than a copy.
        if (ignoredEffects == null)
        {
            ignoredEffects = new List<CardEffect>();
            ignoredEffects.Add(effect);
        }
        else
        {
            if (!ignoredEffects.Contains(effect))
            {
                ignoredEffects.Add(effect);
            }
        }

        int i = 0;
        while (i < effect.lines.Count)
        {
            string line = effect.lines[i].Trim();
            // Placeholders are filled in before the line is split. CHOSEN_TRAIT is only replaced
            // when a trait has been chosen, and THIS_CARDS_NAME always becomes this card's name.
            if (chosenTrait != null)
            {
                line = line.Replace("CHOSEN_TRAIT", chosenTrait);
            }
            line = line.Replace("THIS_CARDS_NAME", name);

            if (line == "")
            {
                i++;
                continue;
            }
            // Splitting on runs of whitespace turns indented or double-spaced lines into the same
            // words. The first word is the command.
            string[] words = System.Text.RegularExpressions.Regex.Split(line, @"\s+");

            // Brace lines only change the depth. They are counted even while skipping, because
            // they come before the skip check, and that is how the matching close brace is found.
            if (words[0] == "{")
            {
                openBraceCount++;
                i++;
                continue;
            }
            if (words[0] == "}")
            {
                openBraceCount--;
                // Skipping stops only at the close brace that returns to the recorded depth. For
                // example, if an If fails at depth 0, the next "{" raises the depth to 1, an inner
                // "{" to 2, its "}" back to 1 (still skipping), and the final "}" to 0, which ends
                // the skip.
                if (skipToCloseBrace && skipCloseBraceIndex == openBraceCount)
                {
                    skipToCloseBrace = false;
                }
                i++;
                continue;
            }
            if (skipToCloseBrace)
            {
                i++;
                continue;
            }
            // A lone x or X among the parameters becomes the current valueOfX, so an earlier
            // SetXValue 3 followed by GainPower X gives +3. The command word itself is never
            // replaced.
            for (int k = 1; k < words.Length; k++)
            {
                if (words[k] == "x" || words[k] == "X")
                {
                    words[k] = "" + valueOfX;
                }
            }
            // restOfLine is the parameters joined back with single spaces after X has been
            // replaced. Trait, name, colour and condition commands use all of it.
            string restOfLine = "";
            for (int k = 1; k < words.Length; k++)
            {
                restOfLine += words[k] + " ";
            }
            restOfLine = restOfLine.Trim();

            // Command names are matched to ContEffectLine without regard to case. Words that match
            // no command fall to the error branch at the end.
            if (Enum.TryParse(words[0], true, out ContEffectLine command))
            {
                // Only the integer commands run inside this try. A parameter that is not a number,
                // or a missing parameter, is reported and no effect is added for that line.
                try
                {
                    if (command == ContEffectLine.GainPower)
                    {

                        gainedEffects.Add(new AppliedEffect(AppliedEffectType.ChangePower, int.Parse(words[1]), false, false));
                    }
                    if (command == ContEffectLine.LosePower)
                    {
                        // The power loss is applied when the effect owner and this card have the
                        // same owner. Otherwise it is applied only if this card lacks
                        // PowerCannotBeLoweredByOpponent, checked with the current ignore list.
                        if (effectOwner.Networkowner == Networkowner || !HasAppliedEffect(AppliedEffectType.PowerCannotBeLoweredByOpponent, ignoredEffects))
                        {
                            gainedEffects.Add(new AppliedEffect(AppliedEffectType.ChangePower, -int.Parse(words[1]), false, false));
                        }
                    }
                    if (command == ContEffectLine.GainSoul)
                    {
                        gainedEffects.Add(new AppliedEffect(AppliedEffectType.ChangeSoul, int.Parse(words[1]), false, false));
                    }
                    if (command == ContEffectLine.LoseSoul)
                    {
                        gainedEffects.Add(new AppliedEffect(AppliedEffectType.ChangeSoul, -int.Parse(words[1]), false, false));
                    }
                    if (command == ContEffectLine.GainLevel)
                    {
                        gainedEffects.Add(new AppliedEffect(AppliedEffectType.ChangeLevel, int.Parse(words[1]), false, false));
                    }
                    if (command == ContEffectLine.LoseLevel)
                    {
                        gainedEffects.Add(new AppliedEffect(AppliedEffectType.ChangeLevel, -int.Parse(words[1]), false, false));
                    }
                    if (command == ContEffectLine.SetLevel)
                    {
                        gainedEffects.Add(new AppliedEffect(AppliedEffectType.SetLevel, int.Parse(words[1]), false, false));
                    }
                    if (command == ContEffectLine.ChangeCost)
                    {
                        gainedEffects.Add(new AppliedEffect(AppliedEffectType.ChangeCost, int.Parse(words[1]), false, false));
                    }
                    if (command == ContEffectLine.IncreaseMaxHandSize)
                    {
                        gainedEffects.Add(new AppliedEffect(AppliedEffectType.IncreaseMaxHandSize, int.Parse(words[1]), false, false));
                    }
                    if (command == ContEffectLine.ReduceAllAbilityCost)
                    {
                        // The parsed value is thrown away. Parsing here only lets a bad or missing
                        // parameter be reported by the catch blocks below; the effect itself is
                        // added further down.
                        int.Parse(words[1]);
                    }
                }
                catch (FormatException)
                {
                    ErrorMessage("Cannot parse int parameter " + words[1] + " of command " + words[0] + "(cont) of card " + identity.name + " (" + identity.id + ")");
                }
                catch (IndexOutOfRangeException)
                {
                    ErrorMessage(words[0] + " needs a second parameter. in card " + identity.name + " (" + identity.id + ")");
                }

                // Conditions run on the effect owner, with this card passed as the other card.
                // IfOwner below reverses the two roles. A false result skips the brace block that
                // follows.
                if (command == ContEffectLine.If)
                {
                    if (!effectOwner.TestIfStatement(restOfLine, this, targets, ignoredEffects, savedTargets))
                    {
                        skipToCloseBrace = true;
                        skipCloseBraceIndex = openBraceCount;
                    }
                }
                // IfTarget passes when at least one current target meets the condition. With no
                // targets it always fails, and the block is skipped.
                if (command == ContEffectLine.IfTarget)
                {
                    bool foundValidTarget = false;
                    foreach (DeckCard target in targets)
                    {
                        if (target.TestIfStatement(restOfLine, effectOwner, targets, ignoredEffects, savedTargets))
                        {
                            foundValidTarget = true;
                        }
                    }
                    if (!foundValidTarget)
                    {
                        skipToCloseBrace = true;
                        skipCloseBraceIndex = openBraceCount;
                    }
                }
                if (command == ContEffectLine.IfOwner)
                {
                    if (!TestIfStatement(restOfLine, effectOwner, targets, ignoredEffects, savedTargets))
                    {
                        skipToCloseBrace = true;
                        skipCloseBraceIndex = openBraceCount;
                    }
                }
                if (command == ContEffectLine.SetXValue)
                {
                    // TryParse sets valueOfX to 0 when the word is not an integer. If it is not a
                    // ComparableValue either, X stays 0 after the error is reported.
                    if (!Int32.TryParse(words[1], out valueOfX))
                    {
                        ComparableValue comparable;
                        if (Enum.TryParse(words[1], true, out comparable))
                        {
                            // The value comes from GetComparableValue on the effect owner, with
                            // this card, the current targets and the ignore list passed in.
                            valueOfX = effectOwner.GetComparableValue(comparable, this, targets, ignoredEffects);
                        }
                        else
                        {
                            ErrorMessage("First parameter of SetXValue must be an integer or a ComparableValue in " + identity.name + " (" + identity.id + ")");
                        }
                    }
                }
                if (command == ContEffectLine.AddToXValue)
                {
                    int toAdd;
                    // A separate local is used here, so a parameter that is neither an integer nor
                    // a ComparableValue leaves X unchanged.
                    if (Int32.TryParse(words[1], out toAdd))
                    {
                        valueOfX += toAdd;
                    }
                    else
                    {
                        ComparableValue comparable;
                        if (Enum.TryParse(words[1], true, out comparable))
                        {
                            valueOfX += effectOwner.GetComparableValue(comparable, this, targets, ignoredEffects);
                        }
                        else
                        {
                            ErrorMessage("First parameter of AddToXValue must be an integer or a ComparableValue in " + identity.name + " (" + identity.id + ")");
                        }
                    }
                }
                if (command == ContEffectLine.SubtractFromXValue)
                {
                    int toSubtract;
                    if (Int32.TryParse(words[1], out toSubtract))
                    {
                        valueOfX -= toSubtract;
                    }
                    else
                    {
                        ComparableValue comparable;
                        if (Enum.TryParse(words[1], true, out comparable))
                        {
                            valueOfX -= effectOwner.GetComparableValue(comparable, this, targets, ignoredEffects);
                        }
                        else
                        {
                            ErrorMessage("First parameter of AddToXValue must be an integer or a ComparableValue in " + identity.name + " (" + identity.id + ")");
                        }
                    }
                }
                if (command == ContEffectLine.MultiplyXValue)
                {
                    int toMult;
                    if (Int32.TryParse(words[1], out toMult))
                    {
                        valueOfX *= toMult;
                    }
                    else
                    {
                        ComparableValue comparable;
                        if (Enum.TryParse(words[1], true, out comparable))
                        {
                            valueOfX *= effectOwner.GetComparableValue(comparable, this, targets, ignoredEffects);
                        }
                        else
                        {
                            ErrorMessage("First parameter of MultiplyXValue must be an integer or a ComparableValue in " + identity.name + " (" + identity.id + ")");
                        }
                    }
                }
                if (command == ContEffectLine.SetXToNumberOfCharacters)
                {
                    // X becomes the number of cards left in stage after NarrowCardList has been
                    // handed that list together with the requirement built from restOfLine.
                    List<DeckCard> stage = Networkowner.GetCardsInLocation(GameLocation.Stage, null);
                    CardRequirement req = new CardRequirement(restOfLine);
                    req.NarrowCardList(stage, this, ignoredEffects, targets, savedTargets);
                    valueOfX = stage.Count;
                }
                if (command == ContEffectLine.SetXToLevelsGainedInPastTurns)
                {
                    int turns;
                    if (Int32.TryParse(words[1], out turns))
                    {
                        // levelRecord is read from its end. With record [0, 1, 2], level 3 and
                        // turns 1, the entry at index 1 is 1, so X = 3 - 1 = 2. When turns reaches
                        // or passes the record's length, X is the whole current level.
                        if (turns < Networkowner.levelRecord.Count)
                        {
                            valueOfX = Networkowner.level - Networkowner.levelRecord[Networkowner.levelRecord.Count - 1 - turns];
                        }
                        else
                        {
                            valueOfX = Networkowner.level;
                        }
                    }
                }
                // This is the same calculation on the opponent's level and levelRecord. A turns
                // value that is not an integer leaves X as it was.
                if (command == ContEffectLine.SetXToLevelsOpponentGainedInPastTurns)
                {
                    int turns;
                    if (Int32.TryParse(words[1], out turns))
                    {
                        if (turns < Networkowner.opponent.levelRecord.Count)
                        {
                            valueOfX = Networkowner.opponent.level - Networkowner.opponent.levelRecord[Networkowner.opponent.levelRecord.Count - 1 - turns];
                        }
                        else
                        {
                            valueOfX = Networkowner.opponent.level;
                        }
                    }
                }
                // The brace block after GainEffect is the text of the effect being given, not
                // lines of this effect. Skipping is switched on so the outer loop passes over the
                // block after it has been copied out here.
                if (command == ContEffectLine.GainEffect)
                {
                    skipToCloseBrace = true;
                    skipCloseBraceIndex = openBraceCount;
                    List<string> givenText = new List<string>();
                    int j = i + 1;
                    int timesOpenedBrace = 0;

                    // Each line has any // comment removed. The outermost braces are dropped and
                    // inner braces are kept, and copying stops at the brace that closes the first
                    // one. The copied text does not get the CHOSEN_TRAIT, name or X replacements
                    // done above.
                    while (j < effect.lines.Count)
                    {
                        string curLine = System.Text.RegularExpressions.Regex.Split(effect.lines[j], @"//")[0].Trim();
                        if (curLine == "{")
                        {
                            timesOpenedBrace++;
                            if (timesOpenedBrace > 1)
                            {
                                givenText.Add(curLine);
                            }
                        }
                        else if (curLine == "}")
                        {
                            timesOpenedBrace--;
                            if (timesOpenedBrace <= 0)
                            {
                                break;
                            }
                            else
                            {
                                givenText.Add(curLine);
                            }
                        }
                        else
                        {
                            givenText.Add(curLine);
                        }

                        j++;
                    }
                    // A block that ParseSingleEffect cannot turn into an effect returns null, and
                    // then nothing is granted.
                    CardEffect gainedEffect = CardLibrary.ParseSingleEffect(givenText.ToArray());
                    if (gainedEffect != null)
                    {
                        gainedEffect.originCard = effectOwner;
                        gainedEffect.originCategory = CardEffectCategory.Cont;
                        int timesFoundInCorrectCategory = 0;
                        // originEffectNumber is the position of this effect among the owner's
                        // written Cont effects only. For example, if it is the second Cont effect
                        // it gets 1, whatever other kinds of effect come before it.
                        foreach (CardEffect writtenEffect in effectOwner.writtenEffects)
                        {
                            if (writtenEffect.category == CardEffectCategory.Cont)
                            {
                                if (effect == writtenEffect)
                                {
                                    gainedEffect.originEffectNumber = timesFoundInCorrectCategory;
                                }
                                timesFoundInCorrectCategory++;
                            }
                        }
                        gainedEffects.Add(new AppliedEffect(AppliedEffectType.GiveEffect, gainedEffect, false, false));
                    }
                }
                if (command == ContEffectLine.TargetFacing)
                {
                    // Targets become the first card facing this card, or no cards when nothing
                    // faces it.
                    targets.Clear();
                    List<DeckCard> facing = Networkowner.GetCardsInLocation(GameLocation.Facing, this);
                    if (facing.Count > 0)
                    {
                        targets.Add(facing[0]);
                    }
                }
                if (command == ContEffectLine.TargetLocation)
                {
                    // Targets are cleared before the zone name is read, so an unknown zone name
                    // leaves the target list empty.
                    targets.Clear();
                    if (Enum.TryParse(words[1], true, out GameLocation location))
                    {
                        foreach (DeckCard c in Networkowner.GetCardsInLocation(location, this))
                        {
                            targets.Add(c);
                        }
                    }
                    else
                    {
                        ErrorMessage(words[1] + " is not a Location name in card " + identity.name + " (" + identity.id + ")");
                    }
                }
                if (command == ContEffectLine.NarrowTargets)
                {
                    CardRequirement req = new CardRequirement(restOfLine);
                    // The target list is passed both as the list to narrow and as the current
                    // targets the requirement may refer to.
                    req.NarrowCardList(targets, this, ignoredEffects, targets, savedTargets);
                }
                if (command == ContEffectLine.TargetOwner)
                {
                    targets.Clear();
                    targets.Add(effectOwner);
                }
                if (command == ContEffectLine.SaveTargets)
                {
                    // ToArray makes a snapshot, so later changes to targets do not affect the
                    // saved set.
                    savedTargets = targets.ToArray();
                }
                if (command == ContEffectLine.LoadTargets)
                {
                    targets.Clear();
                    // A new list is built from the saved array, so narrowing after a load does not
                    // change the saved snapshot.
                    targets = new List<DeckCard>(savedTargets);
                }
                if (command == ContEffectLine.GainSpecialEffect)
                {
                    // Special effects are flags named by an AppliedEffectType and are always
                    // granted with an amount of 1.
                    if (Enum.TryParse(words[1], true, out AppliedEffectType parsedType))
                    {
                        gainedEffects.Add(new AppliedEffect(parsedType, 1, false, false));
                    }
                    else
                    {
                        ErrorMessage(words[1] + " is not an AppliedEffectType in card " + identity.name + " (" + identity.id + ")");
                    }
                }
                // Trait, name and colour commands pass the whole rest of the line as text, so
                // values that contain spaces stay in one piece.
                if (command == ContEffectLine.GainTrait)
                {
                    gainedEffects.Add(new AppliedEffect(AppliedEffectType.GiveTrait, restOfLine, false, false));
                }
                if (command == ContEffectLine.LoseTrait)
                {
                    gainedEffects.Add(new AppliedEffect(AppliedEffectType.LoseTrait, restOfLine, false, false));
                }
                if (command == ContEffectLine.GainName)
                {
                    gainedEffects.Add(new AppliedEffect(AppliedEffectType.GainName, restOfLine, false, false));
                }
                if (command == ContEffectLine.GainColor)
                {
                    gainedEffects.Add(new AppliedEffect(AppliedEffectType.GainColor, restOfLine, false, false));
                }
                if (command == ContEffectLine.ChangeColor)
                {
                    gainedEffects.Add(new AppliedEffect(AppliedEffectType.ChangeColor, restOfLine, false, false));
                }
                if (command == ContEffectLine.CannotMoveExceptBy)
                {
                    gainedEffects.Add(new AppliedEffect(AppliedEffectType.CannotMoveExceptBy, restOfLine, false, false));
                }
                // The brace block is copied out the same way as for GainEffect and attached as
                // givenEffect. Unlike GainEffect, the applied effect is added even when
                // ParseSingleEffect returns null.
                if (command == ContEffectLine.OverrideTriggerIconEffect)
                {
                    skipToCloseBrace = true;
                    skipCloseBraceIndex = openBraceCount;
                    List<string> givenText = new List<string>();
                    int j = i + 1;
                    int timesOpenedBrace = 0;

                    while (j < effect.lines.Count)
                    {
                        string curLine = System.Text.RegularExpressions.Regex.Split(effect.lines[j], @"//")[0].Trim();
                        if (curLine == "{")
                        {
                            timesOpenedBrace++;
                            if (timesOpenedBrace > 1)
                            {
                                givenText.Add(curLine);
                            }
                        }
                        else if (curLine == "}")
                        {
                            timesOpenedBrace--;
                            if (timesOpenedBrace <= 0)
                            {
                                break;
                            }
                            else
                            {
                                givenText.Add(curLine);
                            }
                        }
                        else
                        {
                            givenText.Add(curLine);
                        }

                        j++;
                    }
                    CardEffect gainedEffect = CardLibrary.ParseSingleEffect(givenText.ToArray());
                    AppliedEffect newAppliedEffect = new AppliedEffect(AppliedEffectType.OverrideTriggerIconEffect, restOfLine, false, false);
                    newAppliedEffect.givenEffect = gainedEffect;
                    gainedEffects.Add(newAppliedEffect);
                }
                if (command == ContEffectLine.AddToOtherCardsTriggerIcon)
                {
                    // The trigger icon is stored as its integer enum value in amount. The text
                    // from the third word on, joined by CombineRemainder, becomes the effect's
                    // text.
                    if (Enum.TryParse(words[1], true, out TriggerIcon parsedTrigger))
                    {
                        AppliedEffect newAppliedEffect = new AppliedEffect(AppliedEffectType.AddToOtherCardsTriggerIcon, CombineRemainder(words, 2), false, false);
                        newAppliedEffect.amount = (int)parsedTrigger;
                        gainedEffects.Add(newAppliedEffect);
                    }
                    else
                    {
                        ErrorMessage(words[1] + " is not a trigger icon");
                    }
                }
                if (command == ContEffectLine.GiveOtherCardsTrait)
                {
                    AppliedEffect newAppliedEffect = new AppliedEffect(AppliedEffectType.GiveOtherCardsTraitAnywhere, restOfLine, false, false);
                    gainedEffects.Add(newAppliedEffect);
                }
                if (command == ContEffectLine.GiveOtherCardsAllOpponentsTraits)
                {
                    AppliedEffect newAppliedEffect = new AppliedEffect(AppliedEffectType.GiveOtherCardsAllOpponentsTraits, restOfLine, false, false);
                    gainedEffects.Add(newAppliedEffect);
                }
                if (command == ContEffectLine.CopyTraitsFrom)
                {
                    AppliedEffect newAppliedEffect = new AppliedEffect(AppliedEffectType.CopyTraitsFrom, restOfLine, false, false);
                    gainedEffects.Add(newAppliedEffect);
                }
                if (command == ContEffectLine.TargetMarkersUnderTargets)
                {
                    // Cards that are not on stage contribute no markers. If no targets are on
                    // stage, the target list ends up empty.
                    DeckCard[] previousTargets = targets.ToArray();
                    targets.Clear();
                    foreach (DeckCard prev in previousTargets)
                    {
                        if (prev.onStage)
                        {
                            foreach (DeckCard newTarget in prev.Networkowner.GetCardsInLocation(GameLocation.Marker, prev))
                            {
                                targets.Add(newTarget);
                            }
                        }
                    }
                }
                if (command == ContEffectLine.CanSendMarkersToPayForActEffect)
                {
                    AppliedEffect newAppliedEffect = new AppliedEffect(AppliedEffectType.CanSendMarkersToPayForActEffect, restOfLine, false, false);
                    gainedEffects.Add(newAppliedEffect);
                }
                if (command == ContEffectLine.CanSendMarkersToPayForAutoEffect)
                {
                    AppliedEffect newAppliedEffect = new AppliedEffect(AppliedEffectType.CanSendMarkersToPayForAutoEffect, restOfLine, false, false);
                    gainedEffects.Add(newAppliedEffect);
                }
                if (command == ContEffectLine.CanSendMarkersToPayForEffectWith)
                {
                    AppliedEffect newAppliedEffect = new AppliedEffect(AppliedEffectType.CanSendMarkersToPayForEffectWith, restOfLine, false, false);
                    gainedEffects.Add(newAppliedEffect);
                }
                if (command == ContEffectLine.ReduceAllAbilityCost)
                {
                    // A parameter that is not an integer adds nothing here; the error was already
                    // reported by the try block above.
                    if (Int32.TryParse(words[1], out int amount))
                    {
                        AppliedEffect newAppliedEffect = new AppliedEffect(AppliedEffectType.ReduceAllAbilityCost, amount, false, false);
                        gainedEffects.Add(newAppliedEffect);
                    }
                }
                if (command == ContEffectLine.CanSendMarkerInsteadOfStockForEventCostIf)
                {
                    AppliedEffect newAppliedEffect = new AppliedEffect(AppliedEffectType.CanSendMarkerInsteadOfStockForEventCostIf, restOfLine, false, false);
                    gainedEffects.Add(newAppliedEffect);
                }
            }
            else
            {
                // Text, Text:, Tag and AINote lines are passed over silently. Any other unknown
                // first word is reported, and parsing moves on to the next line.
                if (words[0] != "Text" && words[0] != "Text:" && words[0] != "Tag" && words[0] != "AINote")
                {
                    ErrorMessage("Cannot parse continuous effect command " + words[0] + " of card " + identity.name + " (" + identity.id + ")");
                }
            }
            i++;
        }

        // X is put back before returning, so changes made by this script do not leak into the next
        // effect parsed on this card.
        valueOfX = savedValueOfX;

        return gainedEffects;
    }
}
