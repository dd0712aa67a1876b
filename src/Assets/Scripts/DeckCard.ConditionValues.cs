/*
 * Turns card-text condition words into integers and works out which continuous effects reach a
 * card, for the DeckCard partial class. CheckForComparable accepts either a literal integer or the
 * name of a ComparableValue; names go to GetComparableValue, which reads player zones, card stats
 * or the target list. GetExtraAppliedEffects returns a cached list for cards on stage or in hand
 * unless a refresh is in progress; otherwise it gathers effects from this card and from cards in
 * several of its owner's zones. GetRelevantContEffects decides, by effect label and by where the
 * source and receiving cards sit, whether one of this card's continuous effects applies to a given
 * card.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public partial class DeckCard : NetworkBehaviour
{
    /// <summary>
    /// Refills the empty list categories[emptyCategoryIndex] with a card from a lower-indexed
    /// category that passes that index's condition. If taking the card empties its source, the
    /// source is refilled the same way from categories below it. The lists are changed in place and
    /// are not restored when the result is false. Only the first passing card in each category is
    /// tried.
    /// </summary>
    bool ContainsSeparateCardsThatMeetConditions_RecursiveCheck(List<DeckCard>[] categories, string[] conditionList, int emptyCategoryIndex, DeckCard effectOwner, List<DeckCard> targetList, List<CardEffect> ignoredEffects, DeckCard[] savedTargets) {
        // Searches from the nearest earlier category down to index 0, so later categories give up
        // cards first.
        for (int categoryIndex = emptyCategoryIndex - 1; categoryIndex >= 0; categoryIndex--) {
            for (int k = 0; k < categories[categoryIndex].Count; k++) {
                // The card is tested against the condition of the category being filled, not the
                // condition of the category it currently sits in.
                if (categories[categoryIndex][k].TestIfStatement(conditionList[emptyCategoryIndex], effectOwner, targetList, ignoredEffects, savedTargets)) {
                    DeckCard movedCard = categories[categoryIndex][k];
                    // Example: categories [[A, B], []] with B passing condition 1 moves B, leaving
                    // [[A], [B]] and returning true. With [[B], []], category 0 becomes empty, and
                    // the recursive call at index 0 has no earlier category to search, so it
                    // returns false.
                    categories[categoryIndex].RemoveAt(k);
                    categories[emptyCategoryIndex].Add(movedCard);
                    // If the category we took the card from is now empty, it needs to be refilled from an earlier one
                    return categories[categoryIndex].Count != 0 || ContainsSeparateCardsThatMeetConditions_RecursiveCheck(categories, conditionList, categoryIndex, effectOwner, targetList, ignoredEffects, savedTargets);
                }
            }
        }
        // No earlier category held a card that passes, so the empty category cannot be filled.
        return false;
    }

    /// <summary>
    /// Converts parts of a list of conditions into a comparable number. Not all words are valid.
    /// </summary>
    /// <param name="vtype">A value type that represents a number</param>
    /// <param name="effectOwner">The card referenced starting with ours by default</param>
    /// <param name="targets">Usually a single target, but can be a list of targets if TOTALLEVEL is among the value types</param>
    /// <param name="ignoredEffects">List of continuous effects not to take into account in operations</param>
    /// <returns>Integer value, typically about some property of one or more cards</returns>
    public int GetComparableValue(ComparableValue vtype, DeckCard effectOwner, List<DeckCard> targets = null, List<CardEffect> ignoredEffects = null) {
        // Replaces null with an empty list so the stat getters below always receive a list.
        if (ignoredEffects == null) {
            ignoredEffects = new List<CardEffect>();
        }
        // Player-centric
        if (vtype == ComparableValue.MyLevel)
        {
            // Player-centric values read effectOwner's player. Values later in the method, such as
            // CancelsThisTurn and OtherStanding, read the player who owns the card this method is
            // called on.
            return effectOwner.Networkowner.level;
        }
        if (vtype == ComparableValue.OpponentsLevel) {
            return effectOwner.Networkowner.opponent.level;
        }
        // "ThisCard" values use effectOwner, while "ThatCard" values use the card the method is
        // called on.
        if (vtype == ComparableValue.ThisCardsLevel) {
            return effectOwner.GetLevel(ignoredEffects);
        }
        if (vtype == ComparableValue.ThatCardsLevel) {
            return GetLevel(ignoredEffects);
        }
        if (vtype == ComparableValue.TargetCardsLevel) {
            // The TargetCards branches call targets.Count without a null check, so they need a
            // non-null list. An empty list yields 0, and only targets[0] is read.
            if (targets.Count > 0) {
                return targets[0].GetLevel(ignoredEffects);
            }
            return 0;
        }
        if (vtype == ComparableValue.BattleOpponentsLevel) {
            // Only the first card in the opposing battle slot is measured; if there is none the
            // result is 0.
            List<DeckCard> opposingCards = effectOwner.Networkowner.GetCardsInLocation(GameLocation.OpponentInBattle, effectOwner);
            if (opposingCards.Count > 0)
                return opposingCards[0].GetLevel(ignoredEffects);
            else {
                return 0;
            }
        }
        if (vtype == ComparableValue.ClimaxesInWaitingRoom) {
            return effectOwner.Networkowner.waitingRoom.CountClimax();
        }
        if (vtype == ComparableValue.ClimaxInOpponentsWaitingRoom) {
            return effectOwner.Networkowner.opponent.waitingRoom.CountClimax();
        }
        if (vtype == ComparableValue.CardsInClock) {
            return effectOwner.Networkowner.clock.size;
        }
        if (vtype == ComparableValue.CardsInDeck) {
            return effectOwner.Networkowner.deck.size;
        }
        if (vtype == ComparableValue.CardsInHand) {
            return effectOwner.Networkowner.hand.size;
        }
        if (vtype == ComparableValue.CardsInMemory) {
            return effectOwner.Networkowner.memory.size;
        }
        if (vtype == ComparableValue.CardsInStock) {
            return effectOwner.Networkowner.stock.size;
        }
        if (vtype == ComparableValue.CardsInWaitingRoom) {
            return effectOwner.Networkowner.waitingRoom.size;
        }
        if (vtype == ComparableValue.CharactersInWaitingRoom) {
            // Counts waiting-room cards that pass IsCharacter, unlike CardsInWaitingRoom, which
            // returns the whole zone size.
            int charactersInWaitingRoom = 0;
            foreach (DeckCard card in effectOwner.Networkowner.waitingRoom.GetContents()) {
                if (card.IsCharacter()) {
                    charactersInWaitingRoom++;
                }
            }
            return charactersInWaitingRoom;
        }

        //Opponent-centric
        if (vtype == ComparableValue.TargetCount) {
            // Unlike the TargetCards values, TargetCount treats a null list as zero targets.
            if (targets != null) {
                return targets.Count;
            }
            return 0;
        }
        if (vtype == ComparableValue.CardsInOpponentsHand) {
            return effectOwner.Networkowner.opponent.hand.size;
        }
        if (vtype == ComparableValue.CardsInOpponentsClock) {
            return effectOwner.Networkowner.opponent.clock.size;
        }
        if (vtype == ComparableValue.CardsInOpponentsStock) {
            return effectOwner.Networkowner.opponent.stock.size;
        }
        if (vtype == ComparableValue.CardsInOpponentsDeck) {
            return effectOwner.Networkowner.opponent.deck.size;
        }
        if (vtype == ComparableValue.CardsInOpponentsWaitingRoom) {
            return effectOwner.Networkowner.opponent.waitingRoom.size;
        }
        if (vtype == ComparableValue.CardsInOpponentsMemory) {
            return effectOwner.Networkowner.opponent.memory.size;
        }
        // Handles the whole enum range between the AI markers, so any new AI value must sit inside
        // that range to reach TestComparable.
        if (vtype >= ComparableValue.AI_COMPARABLE_START && vtype <= ComparableValue.AI_COMPARABLE_END)
        {
            // Uses the owner of this card rather than effectOwner's player. If there is no AI, the
            // error is logged and execution falls through the remaining checks to the
            // unknown-value error, returning 0.
            if (Networkowner.ai) {
                return Networkowner.ai.TestComparable(vtype);
            } else {
                Debug.LogError("Trying to test an AI comparable value but the player that owns the card is not an AI");
            }
        }
        if (vtype == ComparableValue.ThatCardsPower) {
            return GetPower(ignoredEffects);
        }
        if (vtype == ComparableValue.ThisCardsPower) {
            return effectOwner.GetPower(ignoredEffects);
        }
        if (vtype == ComparableValue.TargetCardsPower) {
            if (targets.Count > 0) {
                return targets[0].GetPower(ignoredEffects);
            }
            return 0;
        }
        if (vtype == ComparableValue.ThisCardsSoul) {
            return effectOwner.GetSoul(ignoredEffects);
        }
        if (vtype == ComparableValue.ThatCardsSoul) {
            return GetSoul(ignoredEffects);
        }
        if (vtype == ComparableValue.TargetCardsSoul) {
            if (targets.Count > 0) {
                return targets[0].GetSoul(ignoredEffects);
            }
            return 0;
        }
        if (vtype == ComparableValue.ThatCardsCost) {
            return GetCost(ignoredEffects);
        }
        // Sums this card's cost and level with effects applied; for example, cost 2 and level 1
        // give 3.
        if (vtype == ComparableValue.ThatCardsCostPlusLevel) {
            return GetCost(ignoredEffects) + GetLevel(ignoredEffects);
        }
        if (vtype == ComparableValue.TargetCardsCost) {
            if (targets.Count > 0) {
                return targets[0].GetCost(ignoredEffects);
            }
            return 0;
        }
        if (vtype == ComparableValue.OtherStanding) {
            int otherStanding = 0;
            // Counts standing cards on this card's owner's stage, excluding this card itself.
            foreach (DeckCard card in Networkowner.GetCardsInLocation(GameLocation.Stage, null)) {
                if (card != this) {
                    if (card.position == CardPosition.Stand) {
                        otherStanding++;
                    }
                }
            }
            return otherStanding;
        }
        if (vtype == ComparableValue.X) {
            // Returns the stored valueOfX field as it stands; nothing here computes it.
            return valueOfX;
        }
        if (vtype == ComparableValue.TotalLevel) {
            // The Total values sum over every target. A null list logs an error and returns 0, and
            // an empty list returns 0 silently.
            if (targets != null) {
                int totalLevel = 0;
                foreach (DeckCard card in targets) {
                    totalLevel += card.GetLevel(ignoredEffects);
                }
                return totalLevel;
            } else {
                Debug.LogError("TotalLevel ComparableValue requires a target list");
            }
            return 0;
        }
        if (vtype == ComparableValue.TotalPower) {
            if (targets != null) {
                int totalPower = 0;
                foreach (DeckCard card in targets) {
                    totalPower += card.GetPower(ignoredEffects);
                }
                return totalPower;
            } else {
                Debug.LogError("TotalPower ComparableValue requires a target list");
            }
            return 0;
        }
        if (vtype == ComparableValue.TotalCost) {
            if (targets != null) {
                int totalCost = 0;
                foreach (DeckCard card in targets) {
                    totalCost += card.GetCost(ignoredEffects);
                }
                return totalCost;
            } else {
                Debug.LogError("TotalCost ComparableValue requires a target list");
            }
            return 0;
        }
        if (vtype == ComparableValue.TotalSoul) {
            if (targets != null) {
                int totalSoul = 0;
                foreach (DeckCard card in targets) {
                    totalSoul += card.GetSoul(ignoredEffects);
                }
                return totalSoul;
            } else {
                Debug.LogError("TotalSoul ComparableValue requires a target list");
            }
            return 0;
        }
        if (vtype == ComparableValue.TotalSoulTriggers) {
            if (targets != null) {
                int totalSoul = 0;
                foreach (DeckCard card in targets) {
                    foreach (TriggerIcon triggerIcon in card.GetTriggerIcons(ignoredEffects)) {
                        // Soul, Shot, Wind, Standby and Gate icons each add 1 and DoubleSoul adds
                        // 2; for example, icons [Soul, DoubleSoul] give 3. Any other icon adds
                        // nothing.
                        if (triggerIcon == TriggerIcon.Soul || triggerIcon == TriggerIcon.Shot || triggerIcon == TriggerIcon.Wind || triggerIcon == TriggerIcon.Standby || triggerIcon == TriggerIcon.Gate) {
                            totalSoul++;
                        }
                        if (triggerIcon == TriggerIcon.DoubleSoul) {
                            totalSoul += 2;
                        }
                    }
                }
                return totalSoul;
            } else {
                Debug.LogError("TotalSoulTriggers ComparableValue requires a target list");
            }
            return 0;
        }
        if (vtype == ComparableValue.MarkersUnderThis) {
            if (onStage) {
                // Subtracts one from the size of this card's stage zone, treating every other card
                // in that zone as a marker; a zone of size 3 yields 2. Off stage the result is 0.
                return location.size - 1;
            } else {
                return 0;
            }
        }
        if (vtype == ComparableValue.BrainstormedClimaxes) {
            int brainstormedClimaxes = 0;
            // Counts climaxes among effectOwner's player's brainstormedCards list.
            foreach (DeckCard card in effectOwner.Networkowner.brainstormedCards) {
                if (card.IsClimax()) {
                    brainstormedClimaxes++;
                }
            }
            return brainstormedClimaxes;
        }
        if (vtype == ComparableValue.UniqueTraitsOnStage) {
            List<string> uniqueTraits = new List<string>();
            // Collects each trait string once across all of this card's owner's stage cards, so
            // two cards sharing a trait count it once.
            foreach (DeckCard card in Networkowner.GetCardsInLocation(GameLocation.Stage, this)) {
                foreach (string trait in card.GetTraits(ignoredEffects)) {
                    if (!uniqueTraits.Contains(trait)) {
                        uniqueTraits.Add(trait);
                    }
                }
            }
            return uniqueTraits.Count;
        }
        if (vtype == ComparableValue.LastDamageGiven) {
            return effectOwner.Networkowner.lastDamageGiven;
        }
        if (vtype == ComparableValue.LastDamageTaken) {
            return effectOwner.Networkowner.lastDamageTaken;
        }
        if (vtype == ComparableValue.Experience) {
            int totalExperience = 0;
            foreach (DeckCard card in effectOwner.Networkowner.levelZone.GetContents()) {
                // Sums the printed identity.level of the level-zone cards, ignoring continuous
                // effects, and logs the total on every call.
                totalExperience += card.identity.level;
            }
            Debug.Log("Experience: " + totalExperience);
            return totalExperience;
        }
        if (vtype == ComparableValue.Answer) {
            // Returns the stored multipleChoiceAnswer of effectOwner's player.
            return effectOwner.Networkowner.multipleChoiceAnswer;
        }
        if (vtype == ComparableValue.TargetsWithDifferentNames) {
            // A target counts when it adds at least one name not seen on an earlier target, and
            // face-down targets are skipped. For example, names {A}, {A, B}, {A} count 2: the
            // first adds A, the second adds B, and the third adds nothing. The result can depend
            // on target order.
            List<string> namesFound = new List<string>();
            int differentNames = 0;
            foreach (DeckCard targetCard in targets) {
                bool add = false;
                if (!targetCard.specialFaceDown) {
                    foreach (string name in targetCard.GetAllNames(ignoredEffects)) {
                        if (!namesFound.Contains(name)) {
                            namesFound.Add(name);
                            add = true;
                        }
                    }
                    if (add) {
                        differentNames++;
                    }
                }
            }
            return differentNames;
        }
        if (vtype == ComparableValue.TargetCardsOriginalPower) {
            // Reads the originalPower and originalLevel fields directly, so ignoredEffects plays
            // no part in these values.
            if (targets.Count > 0) {
                if (targets[0].specialFaceDown) return 0; // A "0" here due to "face-down"is undesired, but we still decided to allow this test
                return targets[0].originalPower;
            }
            return 0;
        }
        if (vtype == ComparableValue.TargetCardsOriginalLevel) {
            if (targets.Count > 0) {
                if (targets[0].specialFaceDown) return 0; // A "0" here due to "face-down"is undesired, but we still decided to allow this test
                return targets[0].originalLevel;
            }
            return 0;
        }
        if (vtype == ComparableValue.CancelsThisTurn) {
            // Reads cancelsThisTurn from the owner of the card this method is called on, not from
            // effectOwner's player.
            return Networkowner.cancelsThisTurn;
        }
        if (vtype == ComparableValue.OpponentCancelsThisTurn) {
            return Networkowner.opponent.cancelsThisTurn;
        }
        if (vtype == ComparableValue.EventsPlayedThisTurn) {
            int eventsPlayedThisTurn = 0;
            // Counts only entries in this card's owner's weissCardsPlayedThisTurn whose category
            // is Event.
            foreach (WeissCard card in Networkowner.weissCardsPlayedThisTurn) {
                if (card.category == CardCategory.Event) {
                    eventsPlayedThisTurn++;
                }
            }
            return eventsPlayedThisTurn;
        }
        if (vtype == ComparableValue.OpponentEventsPlayedThisTurn) {
            int eventsPlayedThisTurn = 0;
            foreach (WeissCard card in Networkowner.opponent.weissCardsPlayedThisTurn) {
                if (card.category == CardCategory.Event) {
                    eventsPlayedThisTurn++;
                }
            }
            return eventsPlayedThisTurn;
        }
        if (vtype == ComparableValue.AttacksThisTurn) {
            // Reads the attack count of the current turn player, who may be either player.
            return Networkowner.game.turnPlayer.attacksThisTurn;
        }
        if (vtype == ComparableValue.TraitsOnThisCard) {
            // Returns the size of the list that GetTraits gives for the card, with effects
            // applied.
            return effectOwner.GetTraits(ignoredEffects).Count;
        }
        if (vtype == ComparableValue.TraitsOnThatCard) {
            return GetTraits(ignoredEffects).Count;
        }
        if (vtype == ComparableValue.TraitsOnTargets) {
            // Counts distinct traits across all targets; targets must not be null.
            List<string> uniqueTraits = new List<string>();
            foreach (DeckCard card in targets) {
                foreach (string trait in card.GetTraits(ignoredEffects)) {
                    if (!uniqueTraits.Contains(trait)) {
                        uniqueTraits.Add(trait);
                    }
                }
            }
            return uniqueTraits.Count;
        }
        // Reached by any enum value with no branch above, and by the AI range when the owner has
        // no AI.
        Debug.LogError("Unknown comparable value " + vtype);
        return 0;
    }
    /// <summary>
    /// Resolves one condition parameter to an integer. A literal integer is returned as is, a
    /// ComparableValue name is evaluated, and anything else reports an error and yields 0. This
    /// overload puts a line number in the error message.
    /// </summary>
    int CheckForComparable(string param, DeckCard effectOwner, List<DeckCard> targets, int lineNumber, List<CardEffect> ignoredEffects = null) {

        // In case the parameter is an integer we return that integer, in case it's a comparable value we return the output
        // Otherwise we report an error
        int number;
        // Integers are tried first, so a numeric string is never read as an enum value.
        if (Int32.TryParse(param, out number)) {
            return number;
        } else {
            // Name matching ignores case, so "cardsinhand" and "CardsInHand" resolve to the same
            // value.
            if (Enum.TryParse(param, true, out ComparableValue vtype)) {
                if (ignoredEffects == null) {
                    ignoredEffects = new List<CardEffect>();
                }
                return GetComparableValue(vtype, effectOwner, targets, ignoredEffects);
            } else {
                ErrorMessage("Parameter " + param + " is neither an integer nor a ComparableValue. On line " + lineNumber);
            }
        }
        // Also the result after an unrecognised parameter, so a bad word compares as 0 instead of
        // stopping evaluation.
        return 0;
    }
    /// <summary>
    /// Same resolution as the overload above, but the error message quotes the whole condition line
    /// and effectOwner.id.
    /// </summary>
    int CheckForComparable(string param, DeckCard effectOwner, List<DeckCard> targets, string line, List<CardEffect> ignoredEffects = null) {

        // In case the parameter is an integer we return that integer, in case it's a comparable value we return the output
        // Otherwise we report an error
        int number;
        if (Int32.TryParse(param, out number)) {
            return number;
        } else {
            if (Enum.TryParse(param, true, out ComparableValue vtype)) {
                if (ignoredEffects == null) {
                    ignoredEffects = new List<CardEffect>();
                }
                return GetComparableValue(vtype, effectOwner, targets, ignoredEffects);
            } else {
                // This error path reads effectOwner.id, so effectOwner must not be null when the
                // parameter is invalid.
                ErrorMessage("Parameter " + param + " is neither an integer nor a ComparableValue. In line \"" + line + "\" on " + effectOwner.id);
            }
        }
        return 0;
    }

    //The combineremainder() function gets whatever is left in the string by combining the rest of it.

    static string CombineRemainder(string[] parameters, int startingAt) {
        // Joins the parameters from startingAt onward with single spaces; ["A", "B", "C"] from
        // index 1 gives "B C". A start at or past the end gives an empty string.
        string remainder = "";
        for (int i = startingAt; i < parameters.Length; i++) {
            remainder += parameters[i] + " ";
        }
        return remainder.Trim();
    }

    /// <summary>
    /// Simple debug error message call for the message panel.
    /// </summary>
    /// <param name="text">Message to be printed in the editor UI.</param>
    static void ErrorMessage(string text) {
        // Writes to the Unity log and also shows the text through the main menu singleton, which
        // must exist when this is called.
        Debug.LogWarning("ErrorMessage: " + text);
        MainMenuSingleton.instance.ErrorMessage(text);
    }
    /// <summary>
    /// Gets all the continuous effects applied by a certain card to this card. For example, a card on stage with a 1000 pwr and an applied ability that give +1000 pwr to all your cards applies the ability to this card.
    /// </summary>
    /// <param name="ignoredEffects">Any effects to ignore. For example, effects that have been sealed</param>
    /// <param name="searchType">AllEffects, only Continuous Positive effects, or Negative effects depending on what needs to be gathered</param>
    /// <returns></returns>
    public List<AppliedEffect> GetExtraAppliedEffects(List<CardEffect> ignoredEffects, GetAppliedType searchType = GetAppliedType.AllEffects) {
        // When no refresh is in progress, a card on stage or in its owner's hand returns a copy of
        // savedExtraAppliedEffects. That cached list is returned regardless of the ignoredEffects
        // and searchType passed in.
        if (!currentlyUpdatingAppliedEffects)
    {
            if (onStage || (Networkowner != null && location == Networkowner.hand)) {
                return new List<AppliedEffect>(savedExtraAppliedEffects); // We copy the list to avoid later changes reloading the variable
            }
        }
        List<AppliedEffect> resultingList = new List<AppliedEffect>();
        // A card with no owning player cannot be reached by any zone below, so it gets an empty
        // list.
        if (Networkowner == null) {
            return resultingList;
        }
        if (ignoredEffects == null) {
            ignoredEffects = new List<CardEffect>();
        }

        // Starts with effects this card applies to itself.
        foreach (AppliedEffect appliedEffect in GetEffectsAppliedByContsTo(this, ignoredEffects, searchType)) {
            resultingList.Add(appliedEffect);
        }

        // Adds effects from the owner's other stage cards; this card is skipped here because its
        // own effects were added just above.
        foreach (DeckCard cardApplier in Networkowner.GetCardsInLocation(GameLocation.AnyStage, null))
        {
            if (cardApplier != this)
            {
                foreach (AppliedEffect appliedEffect in cardApplier.GetEffectsAppliedByContsTo(this, ignoredEffects, searchType))
                {
                    resultingList.Add(appliedEffect);
                }
            }
        }
        // Adds effects from the owner's climax zone cards.
        foreach (DeckCard cardApplier in Networkowner.GetCardsInLocation(GameLocation.Climax, null))
        {
            foreach (AppliedEffect appliedEffect in cardApplier.GetEffectsAppliedByContsTo(this, ignoredEffects, searchType))
            {
                resultingList.Add(appliedEffect);
            }
        }
        // Adds effects from the owner's clock cards.
        foreach (DeckCard cardApplier in Networkowner.GetCardsInLocation(GameLocation.Clock, null))
        {
            foreach (AppliedEffect appliedEffect in cardApplier.GetEffectsAppliedByContsTo(this, ignoredEffects, searchType))
            {
                resultingList.Add(appliedEffect);
            }
        }
        // Adds effects from the owner's memory cards.
        foreach (DeckCard cardApplier in Networkowner.GetCardsInLocation(GameLocation.Memory, null))
        {
            foreach (AppliedEffect appliedEffect in cardApplier.GetEffectsAppliedByContsTo(this, ignoredEffects, searchType))
            {
                resultingList.Add(appliedEffect);
            }
        }
        // Adds effects from cards in the location the owner's player reports as OpponentMemory.
        foreach (DeckCard cardApplier in Networkowner.GetCardsInLocation(GameLocation.OpponentMemory, null))
        {
            foreach (AppliedEffect appliedEffect in cardApplier.GetEffectsAppliedByContsTo(this, ignoredEffects, searchType))
            {
                resultingList.Add(appliedEffect);
            }
        }

        // Effects appear in gathering order: self first, then stage, climax, clock and memory
        // sources.
        return resultingList;
    }
    /// <summary>
    /// Filters this card's continuous effects, minus ignoredEffects, to those that reach card,
    /// given the effect's label, this card's location and card's location. Each effect is added at
    /// most once.
    /// </summary>
    List<CardEffect> GetRelevantContEffects(DeckCard card, List<CardEffect> ignoredEffects)
    {
        List<CardEffect> appliedEffects = new List<CardEffect>();
        foreach (CardEffect continuousEffect in GetContinuousEffects(ignoredEffects)) {
            // An Assist effect from the left backstage reaches the left and middle center stage,
            // and one from the right backstage reaches the right and middle center stage.
            if (continuousEffect.HasLabel(ContEffectLabel.Assist)) {
                if (realLocation == Networkowner.leftBackstage) {
                    if (card.realLocation == Networkowner.leftCenterStage || card.realLocation == Networkowner.middleCenterStage) {
                        appliedEffects.Add(continuousEffect);
                        // Skips the other label checks once Assist matches. An Assist effect that
                        // does not match still falls through to them.
                        continue;
                    }
                }
                if (realLocation == Networkowner.rightBackstage) {
                    if (card.realLocation == Networkowner.rightCenterStage || card.realLocation == Networkowner.middleCenterStage) {
                        appliedEffects.Add(continuousEffect);
                        continue;
                    }
                }
            }
            // GiveSelf applies only to this card, only while it is on stage and not in the hand.
            if (continuousEffect.HasLabel(ContEffectLabel.GiveSelf) && card == this && onStage && location != Networkowner.hand) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.GiveAll) && Networkowner == card.Networkowner && (onStage || location == Networkowner.climax) && card.onStage) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.Alarm) && this == Networkowner.clock.topCard && card.onStage) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.Memory) && location == Networkowner.memory && card.onStage) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.InHand) && location == Networkowner.hand && card == this) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.GiveFacing) && realLocation == card.Networkowner.GetZone(GameLocation.Facing, card)) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.Global) && onStage && card.onStage) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.GiveHand) && card.location == card.Networkowner.hand && onStage && card.Networkowner == Networkowner) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.GiveOpponentHand) && card.location == card.Networkowner.hand && onStage && card.Networkowner != Networkowner) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.MemoryGiveHand) && card.location == card.Networkowner.hand && location == Networkowner.memory && card.Networkowner == Networkowner) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.MemoryGiveOpponentHand) && card.location == card.Networkowner.hand && location == Networkowner.memory && card.Networkowner != Networkowner) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.AlarmGiveHand) && card.location == card.Networkowner.hand && this == Networkowner.clock.topCard && card.Networkowner == Networkowner) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.AlarmGiveOpponentHand) && card.location == card.Networkowner.hand && this == Networkowner.clock.topCard && card.Networkowner != Networkowner) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.GiveDeck) && (card.realLocation == Networkowner.deck || card.location == Networkowner.flippedCards) && onStage) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.GiveClock) && card.location == Networkowner.clock && card.faceUp && onStage) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.GiveMemory) && card.location == Networkowner.memory && card.faceUp && onStage) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.GiveWaitingRoom) && card.location == Networkowner.waitingRoom && onStage) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.MemoryGiveDeck) && (card.realLocation == Networkowner.deck || card.location == Networkowner.flippedCards) && location == Networkowner.memory && faceUp) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.MemoryGiveClock) && card.location == Networkowner.clock && card.faceUp && location == Networkowner.memory && faceUp) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.MemoryGiveMemory) && card.location == Networkowner.memory && card.faceUp && location == Networkowner.memory && faceUp) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.MemoryGiveWaitingRoom) && card.location == Networkowner.waitingRoom && location == Networkowner.memory && faceUp) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.AlarmGiveDeck) && (card.realLocation == Networkowner.deck || card.location == Networkowner.flippedCards) && Networkowner.clock.topCard == this && faceUp) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.AlarmGiveClock) && card.location == Networkowner.clock && card.faceUp && Networkowner.clock.topCard == this && faceUp) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.AlarmGiveMemory) && card.location == Networkowner.memory && card.faceUp && Networkowner.clock.topCard == this && faceUp) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.AlarmGiveWaitingRoom) && card.location == Networkowner.waitingRoom && Networkowner.clock.topCard == this && faceUp) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.GiveSelfInClock) && card == this && location == Networkowner.clock && faceUp) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.GiveSelfInWaitingRoom) && card == this && location == Networkowner.waitingRoom) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.GiveSelfInDeck) && card == this && (realLocation == Networkowner.deck || location == Networkowner.flippedCards)) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.GiveSelfInMemory) && card == this && location == Networkowner.memory && faceUp) {
                appliedEffects.Add(continuousEffect);
            } else if (continuousEffect.HasLabel(ContEffectLabel.GiveSelfEverywhere) && card == this) {
                appliedEffects.Add(continuousEffect);
            }
        }

        // An effect that matches none of the checks is left out of the list.
        return appliedEffects;
    }
}
