/*
 * Coroutines on Player that move characters onto and off the stage, use hand actions and play
 * events, and fire the auto-effect timings tied to each move. PlaceCardOnStage first clears the
 * target slot, either through SendCharacterFromStageToWaitingRoom or by leaving the occupant
 * underneath as a marker, then moves the card and fires timings chosen by the zone it came from.
 * Both stage-leaving methods empty the markers under a character into the waiting room one at a
 * time before moving the character itself. UseHandAction and PlayEvent hold busy true until
 * game.CheckQueue has finished, so queued effects resolve before the player is freed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public partial class Player : NetworkBehaviour
{
    public IEnumerator PlaceCardOnStage(DeckCard card, CardZone slot, bool rested = false, DeckCard placingEffectCard = null, CardEffect placingEffect = null, bool currentOccupantBecomesMarkers = false)
    {
        card.Networkposition = CardPosition.Stand;
        // An ownership mismatch is only logged and placement still goes ahead; the check is
        // skipped when either owner is null.
        if ((card.Networkowner != slot.owner) && (slot.owner != null) && (card.Networkowner != null))
        {
            Debug.LogError("Card is going to the wrong player!");
        }
        // Captured before any move so the source-zone branches below compare against where the
        // card was, not the slot it is about to occupy.
        CardZone previousLocation = card.realLocation;
        if (slot.topCard != null)
        {
            // By default the occupant is sent to the waiting room as an overplay, so its Encore is
            // checked only when EncoreOverplayBoxIsChecked returns true; otherwise it just leaves
            // the stage but stays in the slot, and the new card lands on top of it, making it a
            // marker.
            if (currentOccupantBecomesMarkers == false)
            {
                yield return StartCoroutine(SendCharacterFromStageToWaitingRoom(slot.topCard, true));
                yield return new WaitForEndOfFrame(); //contentsChanged won't properly refresh marker display without something like this, because it can't go off death triggers like starsTyrantPlayed1 to find out what zone the markers are getting sent to.
            }
            else
            {
                slot.topCard.LeaveStage();
            }
        }
        // PlacedBy is checked before the move, with the placing card as the source, and is checked
        // again by label in the placingEffect block below.
        if (placingEffectCard != null)
        {
            card.CheckForAutoEffects(AutoEffectLabel.PlacedBy, placingEffectCard);
        }
        // A card from hand counts as played this turn, and its name and identity are recorded for
        // turn-based conditions before the move.
        if (previousLocation == hand)
        {
            cardNamesPlayedThisTurn.Add(card.name);
            weissCardsPlayedThisTurn.Add(card.GetIdentity());
            yield return StartCoroutine(CardZone.MoveCard(card, slot, true, false, false, true));

            playSoundHandler(3);
            card.EnterStage();
            card.NetworkplayedThisTurn = true;
            card.NetworkplayedThisTurn = true;
            card.CheckForAutoEffects(AutoEffectLabel.OnPlay, card);
            card.Networkowner.CheckTimingForAll(AutoEffectLabel.OnOtherPlacedOnStageFromHand, card);
            card.Networkowner.opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentPlacedOnStageFromHand, card);
            //This timing actually doesn't specify "on stage" in its text, but Climhazzard's effect says both "played from your hand normally" and "when placed on your stage from hand",
            //so I'm gonna do this for scalability once OnPlayNormally is used on someone else's card.
            if (placingEffect == null)
            {
                // A null placingEffect is what marks this as a normal play, so OnPlayedNormally
                // timings fire only here and never for placements made by an effect.
                card.CheckForAutoEffects(AutoEffectLabel.OnPlayedNormally, card);
                card.Networkowner.CheckTimingForAll(AutoEffectLabel.OnOtherPlayedNormally, card);
            }
        }
        else
        {
            // Cards from any zone other than hand fall through to the source checks below; each
            // compares against this player's own zones, and more than one branch could fire if
            // zones coincide.
            yield return StartCoroutine(CardZone.MoveCard(card, slot, false, false, false, true));

            playSoundHandler(8);
            card.EnterStage();
            if (previousLocation == memory)
            {
                card.Networkowner.CheckTimingForAll(AutoEffectLabel.OnOtherPlacedOnStageFromMemory, card);
                card.Networkowner.opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentPlacedOnStageFromMemory, card);
                card.CheckForAutoEffects(AutoEffectLabel.OnPlacedOnStageFromMemory, placingEffectCard);
            }
            if (previousLocation == waitingRoom)
            {
                card.Networkowner.CheckTimingForAll(AutoEffectLabel.OnOtherPlacedOnStageFromWaitingRoom, card);
                card.Networkowner.opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentPlacedOnStageFromWaitingRoom, card);
                card.CheckForAutoEffects(AutoEffectLabel.OnPlacedOnStageFromWaitingRoom, placingEffectCard);
            }
            if (previousLocation == deck)
            {
                card.CheckForAutoEffects(AutoEffectLabel.OnPlacedOnStageFromDeck, placingEffectCard);
                card.Networkowner.CheckTimingForAll(AutoEffectLabel.OnOtherPlacedOnStageFromDeck, card);
            }
            if (previousLocation == clock)
            {
                card.CheckForAutoEffects(AutoEffectLabel.OnPlacedOnStageFromClock, placingEffectCard);
                card.Networkowner.CheckTimingForAll(AutoEffectLabel.OnOtherPlacedOnStageFromClock, card);
            }
            // The stage collection is copied into a List to use Contains; a match means the card
            // came from under a character in a stage slot, and that slot's current top card is
            // passed as the source.
            if (new List<CardZone>(card.Networkowner.stage).Contains(previousLocation))
            {
                card.CheckForAutoEffects(AutoEffectLabel.OnPlacedOnStageFromMarker, previousLocation.topCard);
                card.Networkowner.CheckTimingForAll(AutoEffectLabel.OnOtherPlacedOnStageFromMarker, card);
            }
        }
        // Runs only for effect-driven placements, after the card is already on stage so queued
        // effects see it there.
        if (placingEffect != null)
        {
            List<string> cardEffectList;
            foreach (CardEffect autoEffect in card.GetAutoEffects())
            {
                if (autoEffect.HasLabel(AutoEffectLabel.PlacedBy))
                {
                    Debug.Log("effect activates when placed on stage by " + autoEffect.stringParam);
                    // The name test and the effect-text test below are independent, and each
                    // queues the auto-effect when it matches.
                    if (placingEffectCard != null && placingEffectCard.HasName(autoEffect.stringParam))
                    {

                        Debug.Log("effect activating when placed on stage by a card named " + autoEffect.stringParam);
                        game.QueueAction(autoEffect, this, card, EffectSpeedType.Normal, placingEffectCard);
                    }
                    if (placingEffect != null)
                    {

                        // Matches when the placing effect's text contains the upper-cased
                        // parameter or begins with the trimmed parameter.
                        if (placingEffect.text.Contains(autoEffect.stringParam.Trim().ToUpper()) || placingEffect.text.Trim().StartsWith(autoEffect.stringParam.Trim()))
                        {
                            Debug.Log("effect activating when placed on stage by a " + autoEffect.stringParam + " effect");
                            game.QueueAction(autoEffect, this, card, EffectSpeedType.Normal, placingEffectCard);
                        }
                    }
                }
            }

            // Names of the placing card plus the placing effect's text are passed as string
            // parameters, so OnOtherPlacedBy and OnOpponentPlacedBy listeners can match on either.
            cardEffectList = placingEffectCard.GetAllNames();

            // Empty effect text is left out of the list.
            if (placingEffect.text != "")
            {
                cardEffectList.Add(placingEffect.text);
            }

            card.CheckForAutoEffects(AutoEffectLabel.PlacedByIf, placingEffectCard);
            card.Networkowner.CheckTimingForAll(AutoEffectLabel.OnOtherPlacedBy, card, cardEffectList.ToArray());
            card.Networkowner.opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentPlacedBy, card, cardEffectList.ToArray());
        }
        if (rested)
        {
            // Started without yield, so this coroutine can finish before the card has turned to
            // Rest.
            StartCoroutine(card.ChangeBattlePosition(CardPosition.Rest));
        }
    }

    public IEnumerator SendCharacterFromStageToWaitingRoom(DeckCard card, bool overplay = false)
    {
        // The position is saved before the move so effects triggered afterwards can still see
        // which slot the character occupied.
        card.previousPosition = card.location;
        // An overplay skips Encore unless the player has ticked the overplay option; every other
        // removal checks Encore.
        if (overplay == false || EncoreOverplayBoxIsChecked() == true)
        {
            card.CheckForAutoEffects(AutoEffectLabel.Encore);
        }
        card.CheckForAutoEffects(AutoEffectLabel.OnSentFromStageToWaitingRoom);
        card.previousMarkers.Clear();
        CardZone markerSpot = card.location;



        // A slot with size above one holds markers besides the character; each pass removes the
        // card at index 0. For example, a character with two markers starts at size 3, loops
        // twice, and leaves only the character to move.
        while (markerSpot.size > 1)
        {
            DeckCard marker = markerSpot.GetContents()[0];
            card.previousMarkers.Add(marker);
            StartCoroutine(marker.Flip(true));
            marker.NetworkonStage = false;
            // Marker moves are not awaited; waiting shuffleTime between them staggers the movement
            // instead.
            StartCoroutine(CardZone.MoveCard(marker, waitingRoom, false, false, false, true));
            yield return new WaitForSeconds(shuffleTime);
        }
        yield return StartCoroutine(CardZone.MoveCard(card, waitingRoom, false, false, false, true));

        UpdateStageStats();
        card.LeaveStage();
        UpdateStageStats();
        // Fired after the move and LeaveStage, so listeners see the character already in the
        // waiting room.
        CheckTimingForAll(AutoEffectLabel.OnOtherSentFromStageToWaitingRoom, card);
        opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentSentFromStageToWaitingRoom, card);
        CheckTimingForAll(AutoEffectLabel.OnOtherLeavesStage, card);
    }


    public IEnumerator SendCharacterFromStageToElsewhere(DeckCard card, CardZone destination, bool onTop = true, bool overplay = false)
    {
        // The waiting room route is delegated so Encore and the waiting-room timings fire there
        // instead of the generic elsewhere timings.
        if (destination == waitingRoom)
        {
            yield return StartCoroutine(SendCharacterFromStageToWaitingRoom(card, overplay));

        }
        else
        {
            Debug.Log("Sending character " + card.name + " from stage to " + destination.name + ".");
            string zone = destination.GetLocationName();
            // An empty location name is treated as a marker spot, and "Marker" is the label passed
            // to the zone-filtered timings.
            if (zone == "")
            {
                zone = "Marker";
            }

            // The character's own leave trigger is checked before anything moves, with only the
            // zone label as a parameter.
            card.CheckForAutoEffects(AutoEffectLabel.OnSentFromStageToElsewhere, null, new string[] { zone });

            card.previousMarkers.Clear();
            card.previousPosition = card.location;

            // Only the owning player may run the move; if it is called on the other player, the
            // card stays where it is and an error is logged.
            if (card.Networkowner == this)
            {
                CardZone markerSpot = card.location;

                // Markers go to this player's waiting room whatever the destination is, before the
                // character itself moves.
                while (markerSpot.size > 1)
                {
                    DeckCard marker = markerSpot.GetContents()[0];
                    card.previousMarkers.Add(marker);
                    StartCoroutine(marker.Flip(true));
                    marker.NetworkonStage = false;
                    StartCoroutine(CardZone.MoveCard(marker, waitingRoom, false, false, false, true));
                    yield return new WaitForSeconds(shuffleTime);
                }

                // onTop picks between placing on top of the destination and placing at its bottom.
                if (onTop)
                {
                    yield return StartCoroutine(CardZone.MoveCard(card, destination, false, false, false, true));
                }
                else
                {
                    yield return StartCoroutine(CardZone.MoveCardToBottom(card, destination, false, false));
                }

                card.LeaveStage();
                UpdateStageStats();
                CheckTimingForAll(AutoEffectLabel.OnOtherLeavesStage, card);
                if (destination == clock)
                {
                    CheckTimingForAll(AutoEffectLabel.OnOtherSentFromStageToClock, card);
                }
                // These timings receive no card, only the zone label, so listeners can filter by
                // destination alone.
                CheckTimingForAll(AutoEffectLabel.OnOtherSentFromStageToElsewhere, null, new string[] { zone });
                opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentsCharacterSentFromStageToElsewhere, null, new string[] { zone });
            }
            else
            {
                Debug.LogError("SendCharacterFromStageToElsewhere needs to be called for the owner of the card being moved.");
            }
        }
    }

    public IEnumerator UseHandAction(DeckCard card, CardEffect effect)
    {
        // busy stays true until the queue check at the end has finished.
        busy = true;

        Debug.Log("use hand action");
        playSoundHandler(2);

        // The action's cost is paid in full before the effect runs.
        yield return StartCoroutine(PayCost(effect.GetActCost(), card, CardEffectCategory.Cont, effectText: effect.text));

        // Only text before the first double quote is searched, so a word inside a quoted name
        // cannot set off the resonate timing.
        if (effect.text.Split(new char[] { '"' })[0].ToLower().Contains("resonate"))
        {
            CheckTimingForAll(AutoEffectLabel.OnUseResonate, card, triggeringEffect: effect);
        }

        yield return StartCoroutine(card.DoEffect(effect));

        // The normal-play timings fire only if the card is still on stage after its effect
        // resolves.
        if (card.onStage)
        {
            card.CheckForAutoEffects(AutoEffectLabel.OnPlayedNormally);
            card.Networkowner.CheckTimingForAll(AutoEffectLabel.OnOtherPlayedNormally, card);
        }
        yield return StartCoroutine(game.CheckQueue());
        busy = false;


    }


    public IEnumerator PlayEvent(DeckCard card)
    {
        busy = true;
        // An event counts as played this turn just like a character played from hand.
        cardNamesPlayedThisTurn.Add(card.name);
        weissCardsPlayedThisTurn.Add(card.GetIdentity());

        playSoundHandler(2);

        // The card waits in the event resolution zone while its cost is paid and its effect
        // resolves.
        yield return StartCoroutine(CardZone.MoveCard(card, eventResolution, false, false, false, true));

        // resolve effects

        CardEffect eventEffect = null;
        // If the identity has more than one Event-category effect, the last one in the list is
        // used.
        foreach (CardEffect effect in card.GetIdentity().cardEffectList)
        {
            if (effect.category == CardEffectCategory.Event)
            {
                eventEffect = effect;
            }
        }

        if (card.GetCost() > 0)
        {
            int remainingCost = card.GetCost();
            List<DeckCard> markerCarriers = new List<DeckCard>();
            int markerQuantity = 0;
            // A character can carry markers for this cost either through the unconditional applied
            // effect or through the conditional one whose test passes; only characters that
            // actually have markers (slot size above one) qualify.
            foreach (DeckCard characterOnStage in GetCardsInLocation(GameLocation.Stage))
            {
                bool canSendMarker = characterOnStage.HasAppliedEffect(AppliedEffectType.CanSendMarkerInsteadOfStockForEventCost);
                AppliedEffect appliedEffect;
                if (canSendMarker == false && characterOnStage.HasAppliedEffect(AppliedEffectType.CanSendMarkerInsteadOfStockForEventCostIf, null, out appliedEffect) && card.TestIfStatement(appliedEffect.stringParam, characterOnStage))
                {
                    canSendMarker = true;
                }
                if (canSendMarker == true && characterOnStage.location.size > 1)
                {
                    markerCarriers.Add(characterOnStage);
                    markerQuantity += (characterOnStage.location.size - 1);
                }
            }
            if (markerCarriers.Count > 0)
            {
                //question asking if you want to send a marker instead of stock.
                if (isAI)
                {
                    // The AI spends markers without asking, one stock of cost each, in carrier
                    // order until the cost reaches zero.
                    foreach (DeckCard markerCarrier in markerCarriers)
                    {
                        markerCarrier.SetSparkles(true);
                        List<DeckCard> markers = GetCardsInLocation(GameLocation.Marker, markerCarrier);
                        while (markers.Count > 0 && remainingCost > 0)
                        {
                            yield return StartCoroutine(CardZone.MoveCard(markers[0], markerCarrier.Networkowner.waitingRoom, false, false, false, true));
                            remainingCost -= 1;
                            markers.RemoveAt(0);
                        }
                        markerCarrier.SetSparkles(false);
                        if (remainingCost == 0)
                        {
                            break;
                        }
                    }

                }
                else
                {
                    // markerAllocation is how many markers must be used because stock cannot cover
                    // the cost, floored at zero.
                    int markerAllocation = remainingCost - stock.size;
                    if (markerAllocation < 0)
                    {
                        markerAllocation = 0;
                    }
                    int remainingChoices = markerQuantity;
                    foreach (DeckCard characterOnStage in markerCarriers)
                    {
                        
                        DeckCard[] markersArray;
                        List<DeckCard> markersList = GetCardsInLocation(GameLocation.Marker, characterOnStage);
                        characterOnStage.SetSparkles(true);
                        markersArray = markersList.ToArray();

                        for (int i = 0; i < markersArray.Length; i++)
                        {
                            DeckCard marker = markersArray[i];
                            // Once the markers still to be offered are no more than the markers
                            // still needed, the rest are sent without asking. For example, cost 3,
                            // stock 1 and three markers gives an allocation of 2; declining the
                            // first marker leaves 2 choices against 2 needed, so the next two are
                            // sent automatically and one stock pays the rest.
                            if (remainingChoices > markerAllocation)
                            {
                                yield return StartCoroutine(AskYesNoQuestion("Send a marker from under " + characterOnStage.name + " to the waitign room in place of one stock?", characterOnStage));
                            }
                            else
                            {
                                yesNoAnswer = true;
                            }

                            if (yesNoAnswer == true)
                            {
                                yield return StartCoroutine(CardZone.MoveCard(marker, characterOnStage.Networkowner.waitingRoom, false, false, false, true));
                                remainingCost -= 1;
                                // Only the list shrinks here; the loop walks the earlier array
                                // copy, so iteration is unaffected.
                                markersList.RemoveAt(0);
                                remainingChoices -= 1;
                                markerAllocation -= 1;
                            }
                            else
                            {
                                remainingChoices -= 1;
                            }
                            if (remainingCost == 0)
                            {
                                break;
                            }
                        }
                        characterOnStage.SetSparkles(false);
                        if (remainingCost == 0)
                        {
                            //break out of the foreach
                            break;
                        }
                    }
                }
            }
            // Whatever the markers did not cover is paid from stock.
            yield return StartCoroutine(PayStock(remainingCost));
        }
        else
        {
            // A zero-cost event only pauses briefly before continuing.
            yield return new WaitForSeconds(0.25f);
        }

        // Use-event timings fire before the event's effect resolves.
        CheckTimingForAll(AutoEffectLabel.OnUseEvent, card);
        opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentUseEvent, card);

        if (eventEffect != null)
        {
            yield return StartCoroutine(card.DoEffect(eventEffect, null, CardEffectCategory.Event));
        }
        else
        {
            // A missing event effect shows an error, and the card still goes to the waiting room
            // below.
            MainMenuSingleton.instance.ErrorMessage("Played event card has no effect assigned.");
        }

        yield return new WaitForSeconds(0.25f);

        // The card is moved only if its effect has not already sent it somewhere else.
        if (card.location == eventResolution)
        {
            yield return StartCoroutine(CardZone.MoveCard(card, waitingRoom, false, false, false, true));
        }
        // Queued effects resolve before busy is cleared.
        yield return StartCoroutine(game.CheckQueue());

        busy = false;
    }
}
