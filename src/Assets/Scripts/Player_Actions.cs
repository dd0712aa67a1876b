/*
 * Checks whether a player can pay an effect's cost, and runs the interactive flows for playing,
 * moving, searching and choosing cards. CanPayCost first tries the cost's OR alternatives, then
 * walks a chain of AND-linked costs, testing each cost type against the current zones and applied
 * effects. CardClicked works in one of two modes: it toggles selection while a choice is open, or
 * it builds a labelled action list whose entries start coroutines. The coroutines wait on the
 * choosingSlot and searchOpen flags, which are cleared elsewhere, and the busy flag keeps
 * interactions from overlapping by being set before a flow starts and cleared at its end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Mirror;
using System.Linq;

public partial class Player : NetworkBehaviour {

    /// <summary>
    /// Returns true only when every link in the cost chain passes. When ignoreORs is false, each
    /// orOption is tried first and any success returns true at once. Otherwise the main cost and
    /// each of its "and" links are checked in turn.
    /// </summary>
    public bool CanPayCost(EffectCost cost, DeckCard effectOwner, bool ignoreORs, CardEffectCategory cardEffectCategory, string effectText) {
        // Ends the loop below; it is set only when the last link, whose "and" is null, has passed.
        bool payCost = false;
        if(!ignoreORs) {
            foreach(EffectCost orOption in cost.orOptions) {
                // Passes true so that an alternative's own orOptions are not expanded again.
                if(CanPayCost(orOption, effectOwner, true, cardEffectCategory, effectText)) {
                    return true;
                }
            }
        }

        // Hand cards reserved for the resonate names of the next linked cost, so that later
        // hand-based checks do not count the same card twice. It is filled once, from the first
        // link's "and", and is not rebuilt per link.
        List<DeckCard> usedCostCards = new List<DeckCard>();
        if(cost.and != null) {
            // Each name takes the first unreserved hand card with that name. For example, names
            // ["A","A"] need two separate cards named A; a hand holding one A fails at the second
            // name.
            List<string> names = cost.and.GetResonates();
            foreach(string n in names) {
                DeckCard checkCard = null;
                foreach(DeckCard c in hand.GetContents()) {
                    if(c.HasName(n) && !usedCostCards.Contains(c)) {
                        checkCard = c;
                        break;
                    }
                }
                if(checkCard) {
                    usedCostCards.Add(checkCard);
                } else {
                    // A name that matches no card makes the whole chain unpayable.
                    return false;
                }
            }
        }

        // Each cost-type block either returns false on failure or falls through. SendMarker,
        // SendMarkers and the three flip types instead return their result directly, so any later
        // "and" links are never examined.
        while(!payCost) {
        if(cost.costType == CostType.Stock) {
            // Counts stage cards that let their markers stand in for stock. Each qualifying card
            // adds its zone's size minus one. For example, a zone holding the character plus two
            // markers has size 3 and deducts 2.
            int deduction = 0;
            foreach(DeckCard c in GetCardsInLocation(GameLocation.Stage, null)) {
                bool markerDeduct = false;

                // For ACT and backup ACT costs, the effect's stringParam is an if-statement that
                // the effect owner tests against the stage card.
                if(cardEffectCategory == CardEffectCategory.Act || cardEffectCategory == CardEffectCategory.Act_Backup) {
                    if(c.HasAppliedEffect(AppliedEffectType.CanSendMarkersToPayForActEffect, null, out AppliedEffect appliedEffect)) {
                        if(effectOwner.TestIfStatement(appliedEffect.stringParam, c)) {
                            deduction += c.location.size - 1;
                            markerDeduct = true;
                        }
                    }
                }
                if(cardEffectCategory == CardEffectCategory.Auto) {
                    if(c.HasAppliedEffect(AppliedEffectType.CanSendMarkersToPayForAutoEffect, null, out AppliedEffect appliedEffect)) {
                        if(effectOwner.TestIfStatement(appliedEffect.stringParam, c)) {
                            deduction += c.location.size - 1;
                            markerDeduct = true;
                        }
                    }
                }
                // The text-matching rule is used only if neither category-specific rule counted
                // this card already, so a single card never adds its markers twice.
                if(cardEffectCategory == CardEffectCategory.Auto || cardEffectCategory == CardEffectCategory.Act || cardEffectCategory == CardEffectCategory.Act_Backup) {
                    if(!markerDeduct) {
                        if(c.HasAppliedEffect(AppliedEffectType.CanSendMarkersToPayForEffectWith, null, out AppliedEffect appliedEffect)) {                            
                            // Only the text before the first double quote is searched, without
                            // regard to case. The truncated text is kept for later cards, which
                            // changes nothing further because no quote remains in it.
                            int qPos = effectText.IndexOf('"');
                            if(qPos >= 0) {
                                effectText = effectText.Substring(0, qPos);
                            }
                            if(effectText.ToLower().Contains(appliedEffect.stringParam.ToLower())) {
                                deduction += c.location.size - 1;
                                markerDeduct = true;
                            }
                        }
                    }
                }
            }

            int typeDeduction = 0;
            // A ReduceAllAbilityCost effect on the owner lowers the stock needed by its amount.
            if(effectOwner.HasAppliedEffect(AppliedEffectType.ReduceAllAbilityCost, null, out AppliedEffect cataclysmEffect)) {
                typeDeduction += cataclysmEffect.amount;
            }
            
            // Compares against the owner's stock. For example, value1 3 with deduction 2 and
            // typeDeduction 0 needs a stock of at least 1. A required amount of zero or less
            // always passes.
            if(effectOwner.Networkowner.stock.size < cost.value1 - deduction - typeDeduction) {
                return false;
            }
        }

        // A card that is already rested cannot pay a cost of resting itself.
        if(cost.costType == CostType.RestSelf) {
            if(effectOwner.position == CardPosition.Rest) {
                return false;
            }
        }

        // value1 holds the destination as a GameLocation. On stage, the matching Cannot* effect
        // blocks the move. Off stage, a character can never pay this cost, but a non-character
        // can.
        if(cost.costType == CostType.SendSelf) {
            GameLocation destination = (GameLocation)cost.value1;
            if(effectOwner.onStage) {
                if(destination == GameLocation.Memory || destination == GameLocation.OpponentMemory) {
                    if(effectOwner.HasAppliedEffect(AppliedEffectType.CannotGoToMemory)) {
                        return false;
                    }
                }
                if(destination == GameLocation.Hand || destination == GameLocation.OpponentHand) {
                    if(effectOwner.HasAppliedEffect(AppliedEffectType.CannotReturnToHand)) {
                        return false;
                    }
                }
                if(destination == GameLocation.Stock || destination == GameLocation.OpponentStock) {
                    if(effectOwner.HasAppliedEffect(AppliedEffectType.CannotGoToStock)) {
                        return false;
                    }
                }
                if(destination == GameLocation.Deck || destination == GameLocation.OpponentDeck) {
                    if(effectOwner.HasAppliedEffect(AppliedEffectType.CannotGoToDeck)) {
                        return false;
                    }
                }
            } else {
                if(effectOwner.IsCharacter()) {
                    return false;
                }
            }
        }

        // These hand-based costs need value1 hand cards that meet the requirement. Resonate keeps
        // the reserved cards in the count; the other types remove them first.
        if(cost.costType == CostType.Discard || cost.costType == CostType.HandClock || cost.costType == CostType.SendFromHand || cost.costType == CostType.Resonate) {
            // This list is narrowed in place by Remove and NarrowCardList.
            List<DeckCard> possibleDiscardTargets = effectOwner.Networkowner.hand.GetContents();
            if(cost.costType != CostType.Resonate) {
                foreach(DeckCard c in usedCostCards) {
                    possibleDiscardTargets.Remove(c);
                }
            }
            if(cost.requirement != null) {
                cost.requirement.NarrowCardList(possibleDiscardTargets, effectOwner);
            }
            if(possibleDiscardTargets.Count < cost.value1) {
                return false;
            }
        }

        // Needs value1 of the owner's stage cards that meet the requirement and are not already
        // rested.
        if(cost.costType == CostType.Rest) {
            List<DeckCard> possibleRestTargets = effectOwner.Networkowner.GetCardsInLocation(GameLocation.Stage, null);
            if(cost.requirement != null) {
                cost.requirement.NarrowCardList(possibleRestTargets, effectOwner);
            }
            // Parses the requirement from text and drops rested cards, so they are never counted
            // as rest targets.
            new CardRequirement("Not CardPosition Rest").NarrowCardList(possibleRestTargets, effectOwner);
            if(possibleRestTargets.Count < cost.value1) {
                return false;
            }
        }

        // Checks this player's stock, not the stock of the effect owner's owner.
        if(cost.costType == CostType.StockClock) {
            if(stock.topCard == null) {
                return false;
            }
        }

        // value1 is the number of cards to send and value2 is the destination. Stage cards that
        // carry the Cannot* effect for that destination are removed.
        if(cost.costType == CostType.SendOther || cost.costType == CostType.SendToBottom) {
            List<DeckCard> possibleSendTargets = effectOwner.Networkowner.GetCardsInLocation(GameLocation.Stage, null);
            if(cost.requirement != null) {
                cost.requirement.NarrowCardList(possibleSendTargets, effectOwner);
            }
            GameLocation site = (GameLocation)cost.value2;
            // Loops over a ToArray snapshot so that cards can be removed from the list while it is
            // being walked.
            foreach(DeckCard c in possibleSendTargets.ToArray()) {
                if(site == GameLocation.Hand || site == GameLocation.OpponentHand) {
                    if(c.HasAppliedEffect(AppliedEffectType.CannotReturnToHand)) {
                        possibleSendTargets.Remove(c);
                    }
                }
                if(site == GameLocation.Memory || site == GameLocation.OpponentMemory) {
                    if(c.HasAppliedEffect(AppliedEffectType.CannotGoToMemory)) {
                        possibleSendTargets.Remove(c);
                    }
                }
                if(site == GameLocation.Stock || site == GameLocation.OpponentStock) {
                    if(c.HasAppliedEffect(AppliedEffectType.CannotGoToStock)) {
                        possibleSendTargets.Remove(c);
                    }
                }
                if(site == GameLocation.Deck || site == GameLocation.OpponentDeck) {
                    if(c.HasAppliedEffect(AppliedEffectType.CannotGoToDeck)) {
                        possibleSendTargets.Remove(c);
                    }
                }
            }
            if(possibleSendTargets.Count < cost.value1) {
                return false;
            }
        }

        // Needs value1 other stage cards, never the owner itself, that meet the requirement, to go
        // under this card as markers.
        if(cost.costType == CostType.MarkerOtherUnderThis) {
            List<DeckCard> possibleMarkerOtherU = effectOwner.Networkowner.GetCardsInLocation(GameLocation.Stage, null);
            possibleMarkerOtherU.Remove(effectOwner);
            if(cost.requirement != null) {
                cost.requirement.NarrowCardList(possibleMarkerOtherU, effectOwner);
            }
            if(possibleMarkerOtherU.Count < cost.value1) {
                return false;
            }
        }

        // One other qualifying stage card is enough here; value1 is not consulted.
        if(cost.costType == CostType.MarkerSelfUnderOther) {
            List<DeckCard> possibleMarkerSelfU = effectOwner.Networkowner.GetCardsInLocation(GameLocation.Stage, null);
            possibleMarkerSelfU.Remove(effectOwner);
            if(cost.requirement != null) {
                cost.requirement.NarrowCardList(possibleMarkerSelfU, effectOwner);
            }
            if(possibleMarkerSelfU.Count == 0) {
                return false;
            }
        }

        // Needs value1 cards in the owner's Memory that meet the requirement.
        if(cost.costType == CostType.MarkerFromMemory) {
            List<DeckCard> possibleMemory = effectOwner.Networkowner.GetCardsInLocation(GameLocation.Memory, null);
            if(cost.requirement != null) {
                cost.requirement.NarrowCardList(possibleMemory, effectOwner);
            }
            if(possibleMemory.Count < cost.value1) {
                return false;
            }
        }

        // Needs value1 cards in the owner's Waiting Room that meet the requirement.
        if(cost.costType == CostType.MarkerFromWaitingRoom) {
            List<DeckCard> possibleWaitingRoom = effectOwner.Networkowner.GetCardsInLocation(GameLocation.WaitingRoom, null);
            if(cost.requirement != null) {
                cost.requirement.NarrowCardList(possibleWaitingRoom, effectOwner);
            }
            if(possibleWaitingRoom.Count < cost.value1) {
                return false;
            }
        }

        // Counts only non-climax cards in the Waiting Room; cost.requirement is not applied.
        if(cost.costType == CostType.ShuffleNonClimax) {
            List<DeckCard> possibleWaitingRoom = effectOwner.Networkowner.GetCardsInLocation(GameLocation.WaitingRoom, null);
            new CardRequirement("Not IsClimax").NarrowCardList(possibleWaitingRoom, effectOwner);
            if(possibleWaitingRoom.Count < cost.value1) {
                return false;
            }
        }

        // Counts only character cards in the Waiting Room; cost.requirement is not applied.
        if(cost.costType == CostType.ShuffleCharacter) {
            List<DeckCard> possibleWaitingRoom = effectOwner.Networkowner.GetCardsInLocation(GameLocation.WaitingRoom, null);
            new CardRequirement("IsCharacter").NarrowCardList(possibleWaitingRoom, effectOwner);
            if(possibleWaitingRoom.Count < cost.value1) {
                return false;
            }
        }

        // These three Waiting Room costs share one count check against value1.
        if(cost.costType == CostType.ShuffleFromWaitingRoom || cost.costType == CostType.SendFromWaitingRoom || cost.costType == CostType.SendFromWaitingRoomToBottom) {
            List<DeckCard> possibleWaitingRoom = effectOwner.Networkowner.GetCardsInLocation(GameLocation.WaitingRoom, null);
            if(cost.requirement != null) {
                cost.requirement.NarrowCardList(possibleWaitingRoom, effectOwner);
            }
            if(possibleWaitingRoom.Count < cost.value1) {
                return false;
            }
        }

        // Needs value1 cards in Memory that meet the requirement.
        if(cost.costType == CostType.SendFromMemoryToWaitingRoom) {
            List<DeckCard> possibleMemory = effectOwner.Networkowner.GetCardsInLocation(GameLocation.Memory, null);
            if(cost.requirement != null) {
                cost.requirement.NarrowCardList(possibleMemory, effectOwner);
            }
            if(possibleMemory.Count < cost.value1) {
                return false;
            }
        }

        // Here value1 is the origin location and value3 is the count. The location is resolved
        // relative to effectOwner.
        if(cost.costType == CostType.SendFromLocationToLocation) {
            List<DeckCard> possibleOrigin = effectOwner.Networkowner.GetCardsInLocation((GameLocation)cost.value1, effectOwner);
            if(cost.requirement != null) {
                cost.requirement.NarrowCardList(possibleOrigin, effectOwner);
            }
            if(possibleOrigin.Count < cost.value3) {
                return false;
            }
        }

        // Passes when the owner's Marker location, relative to effectOwner, holds any card. It
        // returns without checking later links.
        if(cost.costType == CostType.SendMarker) {
            return effectOwner.Networkowner.GetCardsInLocation(GameLocation.Marker, effectOwner).Count > 0;
        }

        // Needs at least value1 markers, and returns without checking later links.
        if(cost.costType == CostType.SendMarkers) {
            return effectOwner.Networkowner.GetCardsInLocation(GameLocation.Marker, effectOwner).Count >= cost.value1;
        }

        // Requires a card in the owner's climax zone.
        if(cost.costType == CostType.SendClimax) {
            if(effectOwner.Networkowner.climax.topCard == null) {
                return false;
            }
        }

        // Needs another standing card in this player's center stage that can move, to swap places
        // with the effect owner.
        if(cost.costType == CostType.ExchangeStandingWithThis) {
            List<DeckCard> possibleMySide = GetCardsInLocation(GameLocation.CenterStage, null);
            bool foundOne = false;
            foreach(DeckCard c in possibleMySide) {
                if(c != effectOwner && c.position == CardPosition.Stand && c.CanMove()) {
                    foundOne = true;
                }
            }
            if(!foundOne) {
                return false;
            }
        }
        
        if(cost.costType == CostType.HandStock) {
            // Needs at least one hand card beyond those reserved. A hand of 2 with 2 reserved
            // fails.
            if(hand.size - usedCostCards.Count <= 0) {
                return false;
            }
        }

        if(cost.costType == CostType.FlipSelfFaceDown) {
            // Passes only if the owner is not already face down, and ends the check here.
            return !effectOwner.specialFaceDown;
        }

        // value2 is the location and value1 the count. Cards already face down are dropped before
        // the requirement is applied.
        if(cost.costType == CostType.FlipCardsFaceDown) {
            List<DeckCard> possibleTargets = GetCardsInLocation((GameLocation)cost.value2, effectOwner);
            foreach(DeckCard c in possibleTargets.ToArray()) {
                if(c.specialFaceDown) {
                    possibleTargets.Remove(c);
                }
            }
            if(cost.requirement != null) {
                cost.requirement.NarrowCardList(possibleTargets, effectOwner);
            }
            return possibleTargets.Count >= cost.value1;
        }

        // Counts the face-down cards in location value2; cost.requirement is not applied for this
        // type.
        if(cost.costType == CostType.FlipCardsFaceUp) {
            List<DeckCard> possibleTargets = GetCardsInLocation((GameLocation)cost.value2, effectOwner);
            foreach(DeckCard c in possibleTargets.ToArray()) {
                if(!c.specialFaceDown) {
                    possibleTargets.Remove(c);
                }
            }
            return possibleTargets.Count >= cost.value1;
        }

        // The last link ends the loop as paid; any other link moves the check on to the next cost.
        if(cost.and == null) {
            payCost = true;
            break;
        } else {
            cost = cost.and;
        }
    }

        return true;
    }

    /// <summary>
    /// Prompts the player, then waits for a slot choice; occupied slots show a warning. If a slot
    /// is chosen, the card's stock cost is paid and then the card is placed. A cancel leaves
    /// chosenSlot null, so both steps are skipped. The caller has already set busy, and this
    /// coroutine clears it at the end.
    /// </summary>
    public IEnumerator TryToPlayCharacterFromHand(DeckCard card) {
        if(game.gameMode == GameManager.GameMode.Online) {
            myNetworkPlayer.Target_SetCancelButtonVisible(true);
            myNetworkPlayer.Target_SetUIMessage("Choose stage position.");
        } else {
            ui.SetMessage("Choose stage position.");
            ui.cancelButton.gameObject.SetActive(true);
        }
        
        // Blocks until ChooseSlot sees choosingSlot cleared by a slot click or a cancel.
        yield return StartCoroutine(ChooseSlot(GetStageSlots(false, true, true, true, null), true));
        
        if(chosenSlot != null) {
            int stockCost = card.GetCost();
            if(stockCost > 0) {
                // Stock is paid before placement; a cost of 0 skips the payment.
                yield return StartCoroutine(PayStock(stockCost));
            }
            yield return StartCoroutine(PlaceCardOnStage(card, chosenSlot, false));
        }
        // The prompt and the cancel button are cleared whether or not a slot was chosen.
        if(game.gameMode == GameManager.GameMode.Online) {
                myNetworkPlayer.Target_SetCancelButtonVisible(false);
                myNetworkPlayer.Target_SetUIMessage("");
            } else {
                ui.SetMessage("");
                ui.cancelButton.gameObject.SetActive(false);
            }
        
        // The queue is resolved before busy is released, so effects triggered by the placement
        // finish before the player can act again.
        yield return StartCoroutine(game.CheckQueue());
        busy = false;
    }

    /// <summary>
    /// Waits for a new slot without a cancel button. It then swaps the contents of the card's zone
    /// with the chosen zone, so a move onto an occupied slot exchanges the two cards.
    /// </summary>
    public IEnumerator TryToMoveCharacterToAnotherSlot(DeckCard card) {
        if(game.gameMode == GameManager.GameMode.Online) {
            myNetworkPlayer.Target_SetUIMessage("Choose new position.");
        } else {
            ui.SetMessage("Choose new position.");
        }
        
        yield return StartCoroutine(ChooseSlot(GetStageSlots(false, true, true, false, null), false));
        
        if(chosenSlot != null) {
            yield return StartCoroutine(CardZone.SwapContents(card.location, chosenSlot));
        }
        if(game.gameMode == GameManager.GameMode.Online) {
            myNetworkPlayer.Target_SetUIMessage("");
        } else {
            ui.SetMessage("");
        }
        // Stage stats are recomputed even when no slot was chosen.
        UpdateStageStats();
        busy = false;
    }

    /// <summary>
    /// Lets the player or AI pick at most one card from validChoices and moves it to scryArea. If
    /// the searched zone is the deck, it is then checked for emptiness and shuffled.
    /// </summary>
    public IEnumerator SearchDeck(CardZone location, List<DeckCard> validChoices, bool optional, string message) {
        // CardClicked accepts only cards in cardChoiceOptions while a choice is being made.
        cardChoiceOptions.Clear();
        foreach(DeckCard c in validChoices) {
            cardChoiceOptions.Add(c);
        }
        // With no valid cards and a mandatory search, the choice is marked failed and made
        // optional, so the viewer can close with zero selections.
        if(validChoices.Count == 0 && !optional) {
            NetworkchoiceFailed = true;
            optional = true;
        }
        if(isAI) {
            // The AI fills the selection directly and does not wait.
            ai.ChooseEffectTargets(validChoices, new AIChoiceSettings(AIChoiceContext.AddToHand, 0, 0, CardEffectCategory.None, ""), optional, 1, null);
        } else {
            ClearSelectedCards();
                if(game.gameMode == GameManager.GameMode.Online) {
                    searchOpen = true;
                    NetworkmakingChoice = true;
                    // The minimum selection is 0 when optional and 1 otherwise, and the maximum is
                    // 1. The coroutine then waits until the viewer clears searchOpen.
                    myNetworkPlayer.Target_OpenDeckViewer(validChoices, DeckViewMode.SelectSingle, message, optional ? 0 : 1, 1, location);
                    yield return new WaitUntil(() => !searchOpen);
                    NetworkmakingChoice = false;
                    Debug.Log("Search Done with " + selectedCards.Count + " selected cards");
                } else {
                    searchOpen = true;
                    ui.OpenDeckViewer(validChoices, DeckViewMode.SelectSingle, message, optional ? 0 : 1, 1, location);
                    yield return new WaitUntil(() => !searchOpen);
                }
        }
        // Only the first selected card is moved.
        if(selectedCards.Count > 0) {
            yield return StartCoroutine(CardZone.MoveCard(selectedCards[0], scryArea, false, false, true, true));
        }

        // The shuffle comes after the card is taken out, and shuffleTime leaves time for the
        // shuffle before the caller continues.
        if(location == deck) {
            yield return StartCoroutine(CheckForEmptyDeck(false, false));
            deck.Shuffle();
            yield return new WaitForSeconds(shuffleTime);
        }
    }

    /// <summary>
    /// While a choice is open, a click toggles the card's selection. Otherwise it may open the
    /// card's action list, or, during the Encore phase, send one of the player's own reversed stage
    /// cards to the Waiting Room.
    /// </summary>
    public void CardClicked(DeckCard card) {
        #region Player Targeting chosen cards for effects etc.
        if(makingChoice) {
            // Cards outside the offered options ignore clicks.
            if(cardChoiceOptions.Contains(card)) {
                if(ui && ui.deckViewer) {
                    ui.deckViewer.ToggleMiniButton(card);
                }
                // A second click on a selected card deselects it. A new card is added only while
                // the selection is below choiceMax.
                if(selectedCards.Contains(card)) {
                    selectedCards.Remove(card);
                    card.selected = false;
                    if(game.gameMode == GameManager.GameMode.Online) {
                        myNetworkPlayer.Target_SetCardSelected(card, false);
                            if(game.phase == Phase.Clock) {
                                myNetworkPlayer.Target_SetClockButtonText("Don't Clock");
                            }
                    } else {
                        ui.SetClockButtonText("Don't Clock");
                    }
                } else if(selectedCards.Count < choiceMax) {
                    // A card that shares a name with an already selected card is ignored without
                    // any message.
                    if(chosenCardsNeedDifferentNames == true) {
                        foreach(DeckCard c in selectedCards) {
                            if(card.SameNameAs(c)) {
                                return;
                            }
                        }
                    }
                    selectedCards.Add(card);
                    card.selected = true;
                    if(game.gameMode == GameManager.GameMode.Online) {                        
                        myNetworkPlayer.Target_SetCardSelected(card, true);
                            if(game.phase == Phase.Clock) {
                                myNetworkPlayer.Target_SetClockButtonText("Clock this card");
                            }
                    } else {
                        ui.SetClockButtonText("Clock this card");
                    }
                    
                }
            }
        }
        #endregion
            #region Opens card action list    
            else {
                // While busy with no search open, only search actions are offered. While a search
                // is open and busy, no list opens.
                bool searchOnly = busy && !searchOpen;
                if(!actionListOpen && (!busy || searchOnly)) {
                    List<CardAction> cardActions = card.GetActionList(searchOnly, this);
                    
                    //Opens Card Action panel. Can be used to view cards or play it etc.
                    if(cardActions.Count > 0) { //Should always be true unless something goes really wrong.
                        // Saves the earlier busy state so that Cancel restores it, rather than
                        // clearing a flow that was already running.
                        bool wasBusy = busy;
                        busy = true;
                        List<string> actionStrings = new List<string>();
                        List<UnityAction> actions = new List<UnityAction>();
                        List<string> tooltips = new List<string>();
                        // Labels, tooltips and actions are parallel lists matched by index, so
                        // each entry adds to all three; Cancel is always the first entry.
                        actionStrings.Add("Cancel");
                        tooltips.Add("");
                        actions.Add(delegate {
                            NetworkactionListOpen = false;
                            if(ui) {
                                ui.CloseActionList();
                            }
                            busy = wasBusy;
                        });
                        foreach(CardAction action in cardActions) {
                            #region CharacterPlay
                            // Every branch except Search requires the card to belong to this
                            // player. Each delegate closes the list before starting its coroutine.
                            if(action.actionType == CardActionType.PlayFromHand && card.Networkowner == this) {
                                actionStrings.Add("Play Character");
                                tooltips.Add("");
                                actions.Add(delegate {
                                    NetworkactionListOpen = false;
                                    if(ui) {
                                        ui.CloseActionList();
                                    }
                                    StartCoroutine(TryToPlayCharacterFromHand(card));
                                });
                            }
                            #endregion
                            #region Move Character
                            if(action.actionType == CardActionType.MoveCard && card.Networkowner == this) {
                                actionStrings.Add("Move");
                                tooltips.Add("");
                                actions.Add(delegate {
                                    NetworkactionListOpen = false;
                                    if(ui) {
                                        ui.CloseActionList();
                                    }
                                    StartCoroutine(TryToMoveCharacterToAnotherSlot(card));
                                });
                            }
                            #endregion
                            #region ClimaxPlay
                            if(action.actionType == CardActionType.PlayClimax && card.Networkowner == this) {
                                actionStrings.Add("Play Climax");
                                tooltips.Add("");
                                actions.Add(delegate {
                                    NetworkactionListOpen = false;
                                    if(ui) {
                                        ui.CloseActionList();
                                    }
                                    StartCoroutine(PlayClimax(card, false));
                                });
                            }
                            #endregion
                            #region DirectAttack
                            if(action.actionType == CardActionType.DirectAttack && card.Networkowner == this) {
                                actionStrings.Add("Direct Attack");
                                tooltips.Add("");
                                actions.Add(delegate {
                                    NetworkactionListOpen = false;
                                    if(ui) {
                                        ui.CloseActionList();
                                    }
                                    StartCoroutine(DirectAttack(card));
                                });
                            }
                            #endregion
                            #region FrontalAttackStage
                            if(action.actionType == CardActionType.FrontalAttack && card.Networkowner == this) {
                                actionStrings.Add("Frontal Attack");
                                tooltips.Add("");
                                actions.Add(delegate {
                                    NetworkactionListOpen = false;
                                    if(ui) {
                                        ui.CloseActionList();
                                    }
                                    // action.attackTarget is read from the captured action when
                                    // the entry is clicked.
                                    StartCoroutine(FrontalAttack(card, action.attackTarget));
                                });
                            }
                            #endregion
                            #region SideAttackStage
                            if(action.actionType == CardActionType.SideAttack && card.Networkowner == this) {
                                actionStrings.Add("Side Attack");
                                tooltips.Add("");
                                actions.Add(delegate {
                                    NetworkactionListOpen = false;
                                    if(ui) {
                                        ui.CloseActionList();
                                    }
                                    StartCoroutine(SideAttack(card, action.attackTarget));
                                });
                            }
                            #endregion
                            #region FrontalAttackLeftBackstage
                            // The label uses the name of the backstage top card at the time the
                            // list is built; the target is fetched again when the entry is
                            // clicked.
                            if(action.actionType == CardActionType.FrontalAttackLeftBackstage && opponent.leftBackstage.topCard != null && card.Networkowner == this) {
                                actionStrings.Add("Attack " + opponent.leftBackstage.topCard.name + " on backstage.");
                                tooltips.Add("");
                                actions.Add(delegate {
                                    NetworkactionListOpen = false;
                                    if(ui) {
                                        ui.CloseActionList();
                                    }
                                    StartCoroutine(FrontalAttack(card, opponent.leftBackstage.topCard));
                                });
                            }
                            #endregion
                            #region FrontalAttackRightBackstage
                            if(action.actionType == CardActionType.FrontalAttackRightBackstage && opponent.rightBackstage.topCard != null && card.Networkowner == this) {
                                actionStrings.Add("Attack " + opponent.rightBackstage.topCard.name + " on backstage.");
                                tooltips.Add("");
                                actions.Add(delegate {
                                    NetworkactionListOpen = false;
                                    if(ui) {
                                        ui.CloseActionList();
                                    }
                                    StartCoroutine(FrontalAttack(card, opponent.rightBackstage.topCard));
                                });
                            }
                            #endregion
                            #region ActAction
                            if(action.actionType == CardActionType.UseAct && card.Networkowner == this) {
                                // actNumber labels the entry, and the effect text is shown as its
                                // tooltip.
                                actionStrings.Add("ACT " + action.actNumber);
                                tooltips.Add(action.actEffect.text);
                                actions.Add(delegate {
                                    NetworkactionListOpen = false;
                                    if(ui) {
                                        ui.CloseActionList();
                                    }
                                    StartCoroutine(UseAct(card, action.actEffect));
                                });
                            }
                            #endregion
                            #region ActionInHand
                            if(action.actionType == CardActionType.HandAction && card.Networkowner == this) {
                                actionStrings.Add("CONT in hand");
                                tooltips.Add(action.actEffect.text);
                                actions.Add(delegate {
                                    NetworkactionListOpen = false;
                                    if(ui) {
                                        ui.CloseActionList();
                                    }
                                    StartCoroutine(UseHandAction(card, action.actEffect));
                                });
                            }
                            #endregion
                            #region BackupUse
                            // StartCoroutine runs UseBackup only until its first yield. The
                            // OnUseBackup timing check and endCounterStep therefore run while the
                            // backup may still be in progress.
                            if(action.actionType == CardActionType.UseBackup && card.Networkowner == this) {
                                actionStrings.Add("Backup");
                                tooltips.Add("");
                                actions.Add(delegate {
                                    NetworkactionListOpen = false;
                                    if(game.gameMode == GameManager.GameMode.Online) {
                                        myNetworkPlayer.Target_SetHandDoneButtonVisible(false);
                                    } else if(ui) {
                                        ui.CloseActionList();
                                        ui.HandDoneButtonVisible(false);
                                    }
                                    StartCoroutine(UseBackup(card));          
                                    CheckTimingForAll(AutoEffectLabel.OnUseBackup, card);
                                    endCounterStep = true;
                                });
                            }
                            #endregion
                            #region Event
                            // Like Backup, this sets endCounterStep right after starting the event
                            // coroutine.
                            if(action.actionType == CardActionType.PlayEvent && card.Networkowner == this) {
                                actionStrings.Add("Play Event");
                                tooltips.Add("");
                                actions.Add(delegate {
                                    NetworkactionListOpen = false;
                                    if(game.gameMode == GameManager.GameMode.Online) {
                                        myNetworkPlayer.Target_SetHandDoneButtonVisible(false);
                                    } else if(ui) {
                                        ui.CloseActionList();
                                        ui.HandDoneButtonVisible(false);
                                    }
                                    StartCoroutine(PlayEvent(card));
                                    endCounterStep = true;
                                });
                            }
                            #endregion

                            #region SearchOption
                            // Opens a view-only deck viewer of the card's current zone. Its title
                            // is picked from four zones and stays empty for any other zone.
                            if(action.actionType == CardActionType.Search) {
                                actionStrings.Add("Search");
                                tooltips.Add("");
                                actions.Add(delegate {
                                    NetworkactionListOpen = false;
                                    bool wasSearch = searchOnly;
                                    if(ui) {
                                        ui.CloseActionList();
                                    }
                                    string name = "";
                                    if(card.location == waitingRoom) {
                                        name = "Your Waiting Room";
                                    }
                                    if(card.location == opponent.waitingRoom) {
                                        name = "Opponent's Waiting Room";
                                    }
                                    if(card.location == memory) {
                                        name = "Your Memory";
                                    }
                                    if(card.location == opponent.memory) {
                                        name = "Opponent's Memory";
                                    }
                                    searchOpen = true;
                                    if(game.gameMode == GameManager.GameMode.Online) {
                                    myNetworkPlayer.Target_OpenDeckViewer(card.location.GetContents(), DeckViewMode.View, name, 0, 0);
                                } else {
                                        ui.OpenDeckViewer(card.location.GetContents(), DeckViewMode.View, name, 0, 0);
                                    }
                                    searchOpen = true;
                                    // Releases busy only if the list was not opened in search-only
                                    // mode. The viewer itself is not awaited.
                                    if(!wasSearch) {
                                        busy = false;
                                    }
                                });
                            }
                            #endregion
                        }
                        // The list is marked open before it is shown, so further clicks do not
                        // open a second list.
                        NetworkactionListOpen = true;
                        if(game.gameMode == GameManager.GameMode.Online) {
                            OpenActionList_Online(actionStrings, actions, tooltips);
                        }else if(ui) {
                                ui.OpenActionList(actionStrings.ToArray(), actions.ToArray(), tooltips.ToArray());
                            }
                    }
                }
                #endregion
                #region Send Reversed Character to Waiting Room in the Encore Phase
                // This runs after the action-list branch, which sets busy whenever it opens a
                // list. So the send only happens on clicks that opened no list.
                if (doingEncorePhase && !busy && card.position == CardPosition.Reverse && card.Networkowner == this && card.onStage) {
                        busy = true;
                        StartCoroutine(SendReversedCharacterToWaitingRoom(card));
                    }
                #endregion
            }
    }
        
    /// <summary>
    /// Resolves the queue after the send and only then releases busy, which the caller set.
    /// </summary>
    IEnumerator SendReversedCharacterToWaitingRoom(DeckCard card) {
            yield return StartCoroutine(SendCharacterFromStageToWaitingRoom(card, false));
            yield return StartCoroutine(game.CheckQueue());
            busy = false;
        }

    //For choosing slots on the stage to place characters or whatever. Give it the valid slots to choose from.
    public IEnumerator ChooseSlot(List<CardZone> options, bool overplayWarning = false) {
        // Starts from null, so a cancelled or empty choice reads as null to callers.
        chosenSlot = null;
        // A slot click or a cancel elsewhere clears choosingSlot and ends the wait.
        NetworkchoosingSlot = true;
        showWarningWhenSelectingOccupiedSlot = overplayWarning;
        // On both sides of the board, slots are choosable exactly when they appear in options.
        foreach(CardZone zone in GetStageSlots(false, true, true, true, null)) {
            zone.canBeChosen = options.Contains(zone);
        }
        foreach(CardZone zone in opponent.GetStageSlots(false, true, true, true, null)) {
            zone.canBeChosen = options.Contains(zone);
        }

        foreach(CardZone option in options) {
            // Online, highlighting goes through the client target call; offline, the zone flag is
            // set directly.
            if(game.gameMode == GameManager.GameMode.Online) {
                myNetworkPlayer.Target_HighlightZone(option, true);
            } else {
                option.highlighted = true;
            }
        }
        
        // With no options the coroutine does not wait, so chosenSlot stays null. For an AI player
        // only an error is logged and there is no wait.
        if(options.Count > 0) {
            if(isAI) {
                Debug.LogError("Player_Actions.ChooseSlot is for human players only.");
            } else {
                yield return new WaitUntil(() => !choosingSlot);
            }
        }
        
        // Cleanup resets every slot on both sides, not just the options, and then removes the
        // highlights.
        foreach(CardZone zone in GetStageSlots(false, true, true, true, null)) {
            zone.canBeChosen = false;
        }
        foreach(CardZone zone in opponent.GetStageSlots(false, true, true, true, null)) {
            zone.canBeChosen = false;
        }
        
        foreach(CardZone option in options) {
            if(game.gameMode == GameManager.GameMode.Online) {
                myNetworkPlayer.Target_HighlightZone(option, false);
            } else {
                option.highlighted = false;
            }
        }
    }
}
