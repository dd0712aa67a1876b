/*
 * Lets the AI make in-game choices (effect targets, yes/no and multiple-choice answers, auto and
 * act use, search picks, discards, clocking and leveling) by scoring cards with GetValueFromCard
 * and GetValueFromCardEffect rather than by resolving their effects. Most choosers sort the
 * candidates by a value, then by tie-breakers, and end with a random key so that equal cards are
 * picked unpredictably. Planned effect targets, planned search targets, saved resources and
 * per-turn act trackers are shared lists that these methods read and then consume. A chooser falls
 * back to the base AI when the card values give no answer or leave picks unfilled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// This script allows the AI to check card files and do things like figure out their values without having their effects resolved.
///
/// Specifically, it checks the CardValues and ConditionalCardValues to figure out what cards are worth what.
/// For ThresholdsOverride, it resolves the effects and checks token counts after it's done, adjusting values as needed.
/// </summary>
public partial class AIVersion5 : AI
{
    /// <summary>
    /// Fills player.selectedCards with up to amount targets. Planned targets for this exact owner,
    /// effect category and effect number are taken first. Then the loop for settings.context picks
    /// greedily, re-sorting the remaining options on each pass, and the base class picks any
    /// shortfall from what is left. When the effect is not optional and fewer options exist than
    /// required, amount shrinks to the option count, so every option gets chosen.
    /// </summary>
    public override void ChooseEffectTargets(List<DeckCard> options, AIChoiceSettings settings, bool optional, int amount, DeckCard effectOwner)
    {
        player.ClearSelectedCards();
        List<DeckCard> remainingOptions = new List<DeckCard>(options);
        List<DeckCard> chosenCards = new List<DeckCard>();
        if (!optional && options.Count < amount && options.Count > 0)
        {
            amount = options.Count;
        }
        //Cards that were saved for a later chosen effect.
        foreach (PlannedEffectTarget pEffect in plannedEffectTargets.ToArray())
        {
            if (pEffect.effectOwner == effectOwner && pEffect.effectCategory == settings.cardEffectCategory && pEffect.effectNumber == settings.effectNumber)
            {
                Debug.Log("The AI has planned targets for an effect.  Effect number is " + pEffect.effectNumber + ".  Card name is " + pEffect.effectOwner.name + ".");
                if (remainingOptions.Contains(pEffect.target))
                {
                    if (chosenCards.Count < amount)
                    {
                        chosenCards.Add(pEffect.target);
                        plannedEffectTargets.Remove(pEffect);
                        remainingOptions.Remove(pEffect.target);
                    }
                }
            }
        }
        if (settings.context == AIChoiceContext.AddToHand)
        {
            // Cards already on stage or in hand, plus those just picked, are passed to the hand
            // valuation so each new pick is scored against what the player would already hold. The
            // list grows with every pick, which is why the sort is redone inside the loop.
            List<DeckCard> alreadyChecked = player.GetCardsInLocation(GameLocation.Stage);
            foreach (DeckCard cardInHand in player.hand.GetContents())
            {
                alreadyChecked.Add(cardInHand);
            }
            foreach (DeckCard card in chosenCards)
            {
                if (!alreadyChecked.Contains(card))
                {
                    alreadyChecked.Add(card);
                }
            }
            while (chosenCards.Count < amount && remainingOptions.Count > 0)
            {
                IOrderedEnumerable<DeckCard> values = remainingOptions.OrderByDescending(card => GetValueFromCard(card, CardValue.Hand, alreadyChecked));
                if (values.Count() > 0)
                {
                    DeckCard chosenCard = values.First();
                    chosenCards.Add(chosenCard);
                    remainingOptions.Remove(chosenCard);
                    alreadyChecked.Add(chosenCard);
                }
                else
                {
                    break;
                }
            }
        }
        if (settings.context == AIChoiceContext.Rest)
        {
            while (chosenCards.Count < amount && remainingOptions.Count > 0)
            {
                // Only characters are candidates here, so when no character remains the loop
                // breaks even though other options are left over for the base class.
                IOrderedEnumerable<DeckCard> values = remainingOptions.Where(card => card.IsCharacter()).OrderByDescending(card => GetValueFromCard(card, CardValue.WaitingRoomValue, player.waitingRoom.GetContents()));
                if (values.Count() > 0)
                {
                    chosenCards.Add(values.First());
                    remainingOptions.Remove(values.First());
                }
                else
                {
                    break;
                }
            }
        }
        if (settings.context == AIChoiceContext.ShuffleIntoDeck)
        {
            while (chosenCards.Count < amount && remainingOptions.Count > 0)
            {
                IOrderedEnumerable<DeckCard> values = remainingOptions.OrderByDescending(card => GetValueFromCard(card, CardValue.WaitingRoomValue, player.waitingRoom.GetContents()));
                if (values.Count() > 0)
                {
                    chosenCards.Add(values.First());
                    remainingOptions.Remove(values.First());
                }
                else
                {
                    break;
                }
            }
        }
        if (settings.context == AIChoiceContext.SendToWaitingRoom)
        {
            while (chosenCards.Count < amount && remainingOptions.Count > 0)
            {
                // Among cards with the same waiting-room value, the one with the lowest current
                // power is sent first.
                IOrderedEnumerable<DeckCard> values = remainingOptions.OrderByDescending(card => GetValueFromCard(card, CardValue.WaitingRoomValue, player.waitingRoom.GetContents())).ThenBy(card => card.GetPower());
                if (values.Count() > 0)
                {
                    chosenCards.Add(values.First());
                    remainingOptions.Remove(values.First());
                }
                else
                {
                    break;
                }
            }
        }
        if (settings.context == AIChoiceContext.GiveFreeEncore)
        {
            while (chosenCards.Count < amount && remainingOptions.Count > 0)
            {
                IOrderedEnumerable<DeckCard> values = remainingOptions.OrderByDescending(card => GetValueFromCard(card, CardValue.WaitingRoomValue, player.waitingRoom.GetContents()));
                if (values.Count() > 0)
                {
                    chosenCards.Add(values.First());
                    remainingOptions.Remove(values.First());
                }
                else
                {
                    break;
                }
            }
        }
        if (settings.context == AIChoiceContext.WeakestAttacker)
        {
            while (chosenCards.Count < amount && remainingOptions.Count > 0)
            {
                // Ranks exactly as the Attacker context does, except that on equal value and
                // original power the card with lower soul comes first instead of a random one.
                IOrderedEnumerable<DeckCard> values = remainingOptions.OrderByDescending(card => GetValueFromCard(card, CardValue.Attacker, player.GetCardsInLocation(GameLocation.Stage))).ThenByDescending(card => card.originalPower).ThenBy(card => card.GetIdentity().soul);
                if (values.Count() > 0)
                {
                    chosenCards.Add(values.First());
                    remainingOptions.Remove(values.First());
                }
                else
                {
                    break;
                }
            }
        }
        if (settings.context == AIChoiceContext.GainLevel)
        {
            //Used for a card that returns another card to level; it would target the returned character with the gain level.
            //This would be used to prioritize characters to level in the order that you'd want them in this scenario.
            while (chosenCards.Count < amount && remainingOptions.Count > 0)
            {
                // Ranks by level value against the current level zone, then by higher original
                // level, with a random final tie-break.
                IOrderedEnumerable<DeckCard> values = remainingOptions.OrderByDescending(card => GetValueFromCard(card, CardValue.Level, player.levelZone.GetContents())).ThenByDescending(card => card.originalLevel).ThenBy(card => UnityEngine.Random.value);
                if (values.Count() > 0)
                {
                    DeckCard chosenCard = values.First();
                    chosenCards.Add(chosenCard);
                    remainingOptions.Remove(chosenCard);
                }
                else
                {
                    break;
                }
            }
        }
        else if (settings.context == AIChoiceContext.Discard)
        {
            while (chosenCards.Count < amount && remainingOptions.Count > 0)
            {
                // Delegates to the discard ranking one card at a time, so each pick is ranked only
                // against the cards still remaining.
                DeckCard choice = ChooseCardsToDiscard(remainingOptions, 1)[0];
                chosenCards.Add(choice);
                remainingOptions.Remove(choice);
            }
        }
        else if (settings.context == AIChoiceContext.MemoryFaceDown)
        {
            while (chosenCards.Count < amount && remainingOptions.Count > 0)
            {
                // Cards tagged AlwaysMemoryFaceDown go first (true sorts above false), then higher
                // original power.
                IOrderedEnumerable<DeckCard> values = remainingOptions.OrderByDescending(card => CheckCardForTag(card, "AlwaysMemoryFaceDown")).ThenByDescending(card => card.originalPower);
                if (values.Count() > 0)
                {
                    chosenCards.Add(values.First());
                    remainingOptions.Remove(values.First());
                }
                else
                {
                    break;
                }
            }
        }
        else if (settings.context == AIChoiceContext.Flicker)
        {
            //Flicker as much as we're allowed to, in the order of biggest value to least.
            while (chosenCards.Count < amount && remainingOptions.Count > 0)
            {
                // Tagged AlwaysMemoryFaceDown cards are excluded, so those tagged cards are never
                // flickered by this loop.
                IOrderedEnumerable<DeckCard> values = remainingOptions.Where(card => !CheckCardForTag(card, "AlwaysMemoryFaceDown")).OrderByDescending(card => card.originalPower).ThenByDescending(card => card.GetIdentity().soul);
                if (values.Count() > 0)
                {
                    chosenCards.Add(values.First());
                    remainingOptions.Remove(values.First());
                }
                else
                {
                    break;
                }
            }
        }
        if (settings.context == AIChoiceContext.Attacker)
        {
            while (chosenCards.Count < amount && remainingOptions.Count > 0)
            {
                IOrderedEnumerable<DeckCard> values = remainingOptions.OrderByDescending(card => GetValueFromCard(card, CardValue.Attacker, player.GetCardsInLocation(GameLocation.Stage))).ThenByDescending(card => card.originalPower).ThenBy(card => UnityEngine.Random.value);
                if (values.Count() > 0)
                {
                    DeckCard chosenCard = values.First();
                    chosenCards.Add(chosenCard);
                    remainingOptions.Remove(chosenCard);
                }
                else
                {
                    break;
                }
            }
        }
        // The base class receives only the unchosen options and the count still missing. The cards
        // chosen here are added to selectedCards after that call returns.
        if (chosenCards.Count < amount)
        {
            Debug.Log("Using base class to choose target.");
            base.ChooseEffectTargets(remainingOptions, settings, optional, amount - chosenCards.Count, effectOwner);
        }
        foreach (DeckCard card in chosenCards)
        {
            player.selectedCards.Add(card);
        }
    }
    public override bool AnswerYesNoQuestion(DeckCard card, AIChoiceSettings choiceSettings, List<DeckCard> targets, CardEffect effect)
    {
        // The AI file's Answer value uses -1 for no answer, 1 for yes and any other value for no.
        int answerForYesNoQuestion = GetValueFromCardEffect(card, EffectValue.Answer, choiceSettings, effect, targets);
        if (answerForYesNoQuestion != -1)
        {
            Debug.Log("AI file has produced answer to yes no question");
            return answerForYesNoQuestion == 1;
        }
        else
        {
            if (choiceSettings.context == AIChoiceContext.If)
            {
                // With no explicit answer, an If question is answered by evaluating the card's own
                // condition against the targets.
                return card.TestIfStatement(choiceSettings.ifCondition, card, targets);
            }
        }
        return base.AnswerYesNoQuestion(card, choiceSettings, targets, effect);
    }
    /// <summary>
    /// Any Answer value other than -1 is returned as the chosen option index; otherwise the base
    /// class decides.
    /// </summary>
    public override int AnswerMultipleChoiceQuestion(DeckCard card, AIChoiceSettings choiceSettings, List<DeckCard> targets, CardEffect effect, int choiceCount)
    {
        int answerForMultipleChoiceQuestion = GetValueFromCardEffect(card, EffectValue.Answer, choiceSettings, effect, targets);
        if (answerForMultipleChoiceQuestion != -1)
        {
            Debug.Log("AI file has produced answer to multiple choice question: " + answerForMultipleChoiceQuestion);
            return answerForMultipleChoiceQuestion;
        }
        return base.AnswerMultipleChoiceQuestion(card, choiceSettings, targets, effect, choiceCount);
    }
    /// <summary>
    /// Returns true when resources were saved for this card's effect number or when the AI file's
    /// Use value is 1. Null settings, and every other case, give false.
    /// </summary>
    public override bool ShouldUseAutoEffect(DeckCard card, CardEffect effect, AIChoiceSettings choiceSettings, DeckCard otherCard = null)
    {
        if (choiceSettings != null)
        {
            //See if any resources were saved.  In any case the effect can't be used multiple times in the same turn, so remove the saved resource.
            bool resourcesSaved = false;
            // Card names are compared case-insensitively. Every matching AutoCost entry is
            // removed, so a saved resource pays for one use only.
            foreach (SavedResource resource in savedResources.ToArray())
            {
                if (resource.usage == ResourceUsage.AutoCost)
                {
                    if (resource.cardSavedFor.ToLower() == card.name.ToLower() && choiceSettings.effectNumber == resource.effectNumber)
                    {
                        resourcesSaved = true;
                        savedResources.Remove(resource);
                    }
                }
            }
            if (resourcesSaved)
            {
                Debug.Log("Resources were saved for this effect.");
                return true;
            }
            if (choiceSettings.cardEffectCategory == CardEffectCategory.Auto)
            {
                // The single other card, which may be null, is passed as the effect's target list.
                if (GetValueFromCardEffect(card, EffectValue.Use, choiceSettings, effect, new List<DeckCard> { otherCard }) == 1)
                {
                    Debug.Log("Got true use auto value for auto " + choiceSettings.effectNumber + " of " + card.name);
                    return true;
                }
                else
                {
                    Debug.Log("Got false or none use auto value for auto " + choiceSettings.effectNumber + " of " + card.name);
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Refuses an act when the AI file marks it DontUse, or when it has a per-turn limit that the
    /// matching tracker shows is already reached. The first time a limited act is checked, a
    /// tracker is created for it.
    /// </summary>
    protected bool MayUseAct(DeckCard card, int actNumber)
    {
        AIChoiceSettings choiceSettings = new AIChoiceSettings(AIChoiceContext.Undefined, 0, actNumber, null);
        choiceSettings.cardEffectCategory = CardEffectCategory.Act;
        if (GetValueFromCardEffect(card, EffectValue.DontUse, card, CardSection.Act, actNumber) > 0)
        {
            Debug.Log("Being told not to use act " + actNumber + " of " + card.name + ".");
            return false;
        }
        else
        {
            Debug.Log("Doesn't say not to use act " + actNumber + " of " + card.name + ".");
        }
        // A MaxTimesPerTurn value of zero or less is treated as unlimited, and no tracker is kept
        // for that act.
        int maxTimesPerTurn = GetValueFromCardEffect(card, EffectValue.MaxTimesPerTurn, card, CardSection.Act, actNumber);
        if (maxTimesPerTurn > 0)
        {
            Debug.Log("Act " + actNumber + " of " + card.name + " may be used " + maxTimesPerTurn + " times per turn.");
            bool foundAct = false;
            foreach (ActUsePerTurnTracker tracker in actUsePerTurnTrackers)
            {
                if (tracker.cardName == card.name && tracker.actNumber == actNumber)
                {
                    Debug.Log("Found times per turn tracker");
                    foundAct = true;
                    if (tracker.timesUsed >= maxTimesPerTurn)
                    {
                        Debug.Log("Act " + actNumber + " of " + card.name + " has been used too many times this turn.");
                        return false;
                    }
                }
            }
            if (!foundAct)
            {
                actUsePerTurnTrackers.Add(new ActUsePerTurnTracker(card.name, actNumber));
            }
        }
        else
        {
            Debug.Log("Act " + actNumber + " of " + card.name + " may be used any number of times per turn.");
        }
        return true;
    }
    /// <summary>
    /// Adds one use to the tracker for this card name and act number. Only acts that already have a
    /// tracker, which means limited acts already checked by MayUseAct, are counted; others are
    /// ignored.
    /// </summary>
    private void RecordActUsage(string cardName, int actNumber)
    {
        foreach (ActUsePerTurnTracker tracker in actUsePerTurnTrackers)
        {
            if (tracker.cardName == cardName && tracker.actNumber == actNumber)
            {
                tracker.timesUsed += 1;
            }
        }
    }
    public override bool ShouldUseEncore(DeckCard card, CardEffect effect)
    {
        return base.ShouldUseEncore(card, effect);
    }
    public override DeckCard ChooseCardToAddToHand(List<DeckCard> choices)
    {
        List<DeckCard> handAndStage = player.GetCardsInLocation(GameLocation.Stage);
        foreach (DeckCard card in player.hand.GetContents())
        {
            handAndStage.Add(card);
        }
        // Planned search targets rank by their index in plannedSearchTargets, so later entries
        // beat earlier ones and unplanned cards (index -1) come last. For example, with planned
        // names a then b, b ranks above a, and a ranks above an unplanned card. Hand value breaks
        // ties, with 100 subtracted outside the Main phase or when the card cannot be played from
        // hand.
        IOrderedEnumerable<DeckCard> possibilities = choices.OrderByDescending(card => plannedSearchTargets.IndexOf(card.name.ToLower())).
            ThenByDescending(card => GetValueFromCard(card, CardValue.Hand, handAndStage) + ((player.game.phase != Phase.Main || !card.CanPlayFromHand()) ? -100 : 0)).
            ThenBy(card => UnityEngine.Random.value);
        if (possibilities.Count() > 0)
        {
            // The picked card's name is consumed from the planned list so the same plan does not
            // steer a later search.
            plannedSearchTargets.Remove(possibilities.First().name.ToLower());
            return possibilities.First();
        }
            return null;
    }
    public override List<DeckCard> ChooseCardsToDiscard(List<DeckCard> options, int amount)
    {
        // Each option is scored as 1000 minus its hand value, valued with the earlier options
        // counted as already held, so low hand value means a high discard score. For example, a
        // hand value of 300 gives 700. The waiting-room value is then added, and the highest
        // totals are discarded first.
        List<DeckCard> cardsInLoc = player.GetCardsInLocation(GameLocation.Stage);
        int[] values = new int[options.Count];
        for (int i = 0; i < options.Count; i++)
        {
            values[i] = 1000 - GetValueFromCard(options[i], CardValue.Hand, cardsInLoc);
            cardsInLoc.Add(options[i]);
        }
        IOrderedEnumerable<DeckCard> valuesEnumerable = options.OrderByDescending(card => values[options.IndexOf(card)] + GetValueFromCard(card, CardValue.WaitingRoomValue, player.waitingRoom.GetContents())).ThenBy(card => UnityEngine.Random.value);
        List<DeckCard> returnValue = new List<DeckCard>();
        // Takes the first amount cards of the ranking; an amount above the option count returns
        // every option.
        foreach (DeckCard card in valuesEnumerable)
        {
            if (returnValue.Count < amount)
            {
                returnValue.Add(card);
            }
        }
        return returnValue;
    }
    /// <summary>
    /// Returns null for no options, or when a clock-phase check decides not to clock. Outside the
    /// clock phase a card is always chosen when options exist.
    /// </summary>
    public override DeckCard ChooseCardToClock(List<DeckCard> options, bool clockPhase)
    {
        if (options.Count == 0)
        {
            return null;
        }
        Debug.Log("Choose card to clock");
        bool clock = true;
        if (clockPhase)
        {
            clock = ShouldClock();
        }
        if (clock)
        {
            Debug.Log("Will Clock");
            int pLevel = player.level;
            // A full clock of six, or five with at most two cards left in deck, is treated as one
            // level higher when working out which colors are needed.
            if (player.clock.size == 6 || (player.clock.size == 5 && player.deck.size <= 2))
            {
                pLevel += 1;
            }
            int[] values = new int[options.Count];
            List<DeckCard> cardsInLoc = player.GetCardsInLocation(GameLocation.Stage);
            //Normalizing HandValue in case AI file cares about how many cards you're holding.
            for (int i = 0; i < options.Count; i++)
            {
                values[i] = 1000 - GetValueFromCard(options[i], CardValue.Hand, cardsInLoc);
                cardsInLoc.Add(options[i]);
            }
            Debug.Log("About to get needed colors");
            List<CardColor> neededColors = GetNeededColors(pLevel);
            //Remove any colors you have
            foreach (CardColor color in neededColors.ToArray())
            {
                if (player.HasColor(color))
                {
                    neededColors.Remove(color);
                }
            }
            Debug.Log("Got needed colors.");
            // Ranking: cards of a still-needed color first (the 500 bonus), then higher clock
            // value, then lower hand value through the 1000-minus score, then random.
            IOrderedEnumerable<DeckCard> values2 = options.OrderByDescending(
                card => (neededColors.Contains(card.GetColor()) ? 500 : 0)).
                ThenByDescending(card => GetValueFromCard(card, CardValue.ClockValue, player.clock.GetContents())).
                ThenByDescending(card => values[options.IndexOf(card)]).
                ThenBy(card => UnityEngine.Random.value);
            if (values2.Count() > 0)
            {
                return values2.First();
            }
        }
        return null;
    }
    /// <summary>
    /// Decides whether to clock during the clock phase by checking a series of rules in order, with
    /// the first rule that applies deciding the result. If no rule applies, it clocks on a coin
    /// flip.
    /// </summary>
    private bool ShouldClock()
    {
        int pLevel = player.level;
        if (player.clock.size == 6 || (player.clock.size == 5 && player.deck.size <= 2))
        {
            pLevel += 1;
        }
        //Handle ClockPhase
        if (pLevel == 4)
        {
            return false;
        }
        // At level 3 with five clock and at most five deck cards, clocking continues only when the
        // hand holds more than one card and one of them is tagged Healer.
        if (player.level == 3 && player.clock.size == 5 && player.deck.size <= 5)
        {
            //If you can clock for anything to do with healing, do it; otherwise, don't.
            bool hasCredit = false;
            if (player.hand.size > 1)
            {
                foreach(DeckCard card in player.hand.GetContents())
                {
                    if (CheckCardForTag(card,"Healer"))
                    {
                        hasCredit = true;
                    }
                }
            }
            if (!hasCredit)
            {
                return false;
            }
        }
        List<CardColor> neededColors = GetNeededColors(pLevel);
        //Remove any colors you have, if you leveled by color
        foreach (CardColor color in neededColors.ToArray())
        {
            if (player.HasColor(color))
            {
                neededColors.Remove(color);
            }
        }
        //If you have the color needed for the next level in hand, look at your hand value.
        //If the card has no useful hand value, just clock to level.
        List<DeckCard> cardsInLocAlready = player.GetCardsInLocation(GameLocation.Stage);
        foreach (DeckCard card in player.hand.GetContents())
        {
            if (neededColors.Contains(card.GetColor()))
            {
                // A hand card of a missing color triggers a clock when its hand value is at most
                // 100 times (level plus 2), or when it has any positive clock value. For example,
                // at effective level 2 the threshold is a hand value of 400.
                if (GetValueFromCard(card, CardValue.Hand, cardsInLocAlready) <= 100 * (pLevel + 2) || GetValueFromCard(card, CardValue.ClockValue, player.clock.GetContents()) > 0)
                {
                    Debug.Log("Clocking in order to get the color it needs");
                    return true;
                }
            }
            // Independent of color, any hand card with a clock value above 500 makes clocking
            // worthwhile.
            if (GetValueFromCard(card, CardValue.ClockValue, player.clock.GetContents()) > 500)
            {
                //Cards in hand with a clock value above 500 should be clocked.
                return true;
            }
        }
        List<DeckCard> cardsInDeck = player.deck.GetContents();
        foreach (DeckCard card in player.stock.GetContents())
        {
            if (!card.locationIsKnowable)
            {
                cardsInDeck.Add(card);
            }
        }
        // Counts stage characters plus hand characters that can be played from hand and whose cost
        // the current stock covers; fewer than three such cards makes the AI clock.
        int partyHandSize = player.GetCardsInLocation(GameLocation.Stage).Count;
        int stockSize = player.stock.size;
        foreach (DeckCard card in player.hand.GetContents())
        {
            //Only counting the hand and stage for this purpose
            if (card.IsCharacter() && card.CanPlayFromHand() && stockSize >= card.GetCost())
            {
                partyHandSize += 1;
            }
        }
        if (partyHandSize < 3)
        {
            return true;
        }
        // Progress is measured as level plus clock/7. For example, an opponent at level 2 with 3
        // clock has about 2.43, and this player at level 1 with 2 clock has about 1.29. The
        // difference of about 1.14 is at least 1, so the AI clocks.
        if (((player.opponent.level + (player.opponent.clock.size / 7f)) - (player.level + (player.clock.size / 7f))) >= 1f)
        {
            //If you're a full level behind, clock.
            return true;
        }
        else if (((player.opponent.level + (player.opponent.clock.size / 7f)) - (player.level + (player.clock.size / 7f))) < -1f && player.hand.size > 3)
        {
            //If you're more than one level ahead, don't clock unless you've got to.
            return false;
        }
        // At level 0, clocking continues until the clock holds more than four cards.
        if (player.level == 0 && player.clock.size <= 4)
        {
            return true;
        }
        return UnityEngine.Random.value < 0.5f;
    }

    /// <summary>
    /// Returns null through FirstOrDefault when there are no options. Each card already in the
    /// level zone removes one matching entry from the needed colors, so a color that is needed
    /// twice stays needed after only one copy has been leveled.
    /// </summary>
    public override DeckCard ChooseCardToLevel(List<DeckCard> options)
    {
        List<CardColor> neededColors = GetNeededColors(player.level + 1);
        //This function is only entered if the AI has met the cost of an effect which would cause them to level; we assume the options have already been limited to the appropriate color.
        //The order should be:
        //1.  Whether the card helps complete level (by either Energy value or the required color)
        //2.  Whether the card helps set up the next ticket (by either Memory value or the required color)
        //3. Whether the card has the highest level of those available to level.
        List<CardColor> colorsInFutureClock = new List<CardColor>();
        foreach (DeckCard card in player.damageZone.GetContents())
        {
            if (!colorsInFutureClock.Contains(card.GetColor()))
            {
                colorsInFutureClock.Add(card.GetColor());
            }
        }
        foreach (DeckCard card in player.levelZone.GetContents())
        {
            neededColors.Remove(card.GetColor());
        }
        // Ranking: higher level value first, then still-needed colors, because 100 sorts before
        // 200 in ascending order. Next come known cards whose color is in the damage zone, then
        // other known cards, then unknown cards; after that, damage-zone colors in general, then
        // lower original level, then random.
        return options.OrderByDescending(card => GetValueFromCard(card, CardValue.Level, player.levelZone.GetContents()))
            .ThenBy(card => neededColors.Contains(card.GetColor()) ? 100 : 200)
            .ThenBy(card => card.locationIsKnowable ? (colorsInFutureClock.Contains(card.GetColor()) ? 0 : 1) : 2)
            .ThenBy(card => colorsInFutureClock.Contains(card.GetColor()) ? 0 : 100)
            .ThenBy(card => card.originalLevel)
            .ThenBy(card => UnityEngine.Random.value).FirstOrDefault();
    }
}
