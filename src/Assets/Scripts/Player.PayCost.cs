/*
 * Pays an effect's cost as a coroutine, one cost link at a time, with each game action run as a
 * nested coroutine and awaited before the next step. It first fires the owner's on-use auto
 * trigger for Auto effects. If the cost has alternatives, it offers the payable ones, either as a
 * question to the player or as a choice for the AI. It then walks the chain through `cost.and`,
 * and for each link it runs the branch that matches `costType`. Cards rested or moved along the
 * way go into `cardsRestedToPayTheCost` and `cardsSentToPayTheCost`. After the chain it runs one
 * more empty-deck check and one more level check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class Player : NetworkBehaviour
{
    /// <summary>
    /// Holds the most recently started nested coroutine so the next line can yield on it. It is
    /// overwritten before every step, so it only ever refers to the step being waited on.
    /// </summary>
    Coroutine thisCoroutine;

    /// <summary>
    /// `effectNumber` and `effectText` feed the AI choice settings, and `effectText` is also used
    /// to match marker-sending permissions. `optionsText[0]` labels the base cost and
    /// `optionsText[i + 1]` labels `orOptions[i]`. The method yields until every link of the chosen
    /// cost chain has been carried out.
    /// </summary>
    public IEnumerator PayCost(EffectCost cost, DeckCard effectOwner, CardEffectCategory cardEffectCategory, int effectNumber = 0, string[] optionsText = null, string effectText = "")
    {
        // Both record lists are emptied first so they hold only the cards used by this payment,
        // even when the payment spans several chained links.
        cardsRestedToPayTheCost.Clear();
        cardsSentToPayTheCost.Clear();
        // The on-use trigger fires before any part of the cost is paid, and only for Auto effects
        // that have an owning card.
        if (cardEffectCategory == CardEffectCategory.Auto && effectOwner != null)
        {
            effectOwner.CheckForAutoEffects(AutoEffectLabel.OnUseThisCardsAuto, effectOwner);
        }
        // When alternatives exist, the base cost and each entry of `orOptions` become options only
        // if `CanPayCost` accepts them. `options` and `optionsList` are appended together, so the
        // same index picks a cost and its label.
        if (cost.orOptions.Count > 0)
        {
            List<EffectCost> options = new List<EffectCost>();
            List<string> optionsList = new List<string>();
            // The base cost takes the first slot, which is labelled `optionsText[0]` when a label
            // is supplied.
            if (CanPayCost(cost, effectOwner, true, cardEffectCategory, effectText))
            {
                options.Add(cost);
                if (optionsText != null && optionsText.Length > 0)
                {
                    optionsList.Add(optionsText[0]);
                }
                else
                {
                    optionsList.Add("Choice 1");
                }
            }
            // Each alternative `i` takes its label from `optionsText[i + 1]`. For example, with
            // two alternatives and `optionsText` of length 2, the first alternative gets
            // `optionsText[1]` and the second falls back to a generated label.
            for (int i = 0; i < cost.orOptions.Count; i++)
            {
                EffectCost option = cost.orOptions[i];
                if (CanPayCost(option, effectOwner, true, cardEffectCategory, effectText))
                {
                    options.Add(option);
                    if (optionsText != null && optionsText.Length > i + 1)
                    {
                        optionsList.Add(optionsText[i + 1]);
                    }
                    else
                    {
                        optionsList.Add("Choice " + (i + 1));
                    }
                }
            }
            // A question is asked only when two or more options are payable. With exactly one,
            // that option is used silently. With none, `cost` stays as passed in and payment goes
            // on with it.
            if (options.Count > 1)
            {
                // The AI settings carry the effect number, category and text so the AI can weigh
                // which way of paying to take.
                AIChoiceSettings aiSettings = new AIChoiceSettings(AIChoiceContext.PayCostOption, 0, effectNumber, cardEffectCategory, effectText);
                thisCoroutine = StartCoroutine(AskMultipleChoiceQuestion("How would you like to pay the cost?", optionsList.ToArray(), effectOwner, aiSettings));
                yield return thisCoroutine;
                // `multipleChoiceAnswer` is read right after the question coroutine ends and
                // indexes the filtered `options` list, not `orOptions`.
                cost = options[multipleChoiceAnswer];
            }
            else
            {
                if (options.Count == 1)
                {
                    cost = options[0];
                }
            }
            options = null;
        }
        // Each pass of this loop pays one link of the cost chain. The loop ends once a link has no
        // `and` successor.
        bool payed = false;
        while (payed == false)
        {
            // `resonateCards` collects hand cards that the next link (`cost.and`) will need to
            // reveal, so the hand-based branches below can leave them out of their choices. It is
            // rebuilt on every pass because the next link changes as the chain advances.
            List<DeckCard> resonateCards = new List<DeckCard>();
            if (cost.and != null)
            {
                // For each name the next link wants revealed, the first hand card with that name
                // that is not already reserved is taken. For example, if the names are "X" and "X"
                // and the hand has two X cards, both are reserved. With only one X card, just that
                // one is reserved.
                foreach (string resonatesWith in cost.and.GetResonates())
                {
                    DeckCard search = null;

                    foreach (DeckCard card in hand.GetContents())
                    {
                        if (card.HasName(resonatesWith) && !resonateCards.Contains(card))
                        {
                            search = card;
                            break;
                        }
                    }
                    // A name with no matching card in hand reserves nothing.
                    if (search)
                    {
                        resonateCards.Add(search);
                    }
                }
            }
            // Stock cost: the amount actually paid from stock is `value1 - extraStockCost`.
            // `extraStockCost` starts at any reduction applied to the owner and grows by one for
            // each marker sent instead.
            if (cost.costType == CostType.Stock)
            {
                int extraStockCost = 0;
                // A `ReduceAllAbilityCost` effect on the owner lowers the stock taken by its
                // `amount`. For example, with `value1` 3 and `amount` 1, at most 2 stock is paid.
                if (effectOwner.HasAppliedEffect(AppliedEffectType.ReduceAllAbilityCost, null, out AppliedEffect reduceStockCost))
                {
                    extraStockCost += reduceStockCost.amount;
                }
                // A stock cost of zero or less skips both the marker offer and `PayStock`.
                if (cost.value1 > 0)
                {
                    Debug.Log("paying stock cost");
                    // `stockMarkerOptionsAvailable` counts every marker that could replace one
                    // stock. `charactersWithSendableMarkers` lists the stage cards they can come
                    // from.
                    int stockMarkerOptionsAvailable = 0;
                    List<DeckCard> charactersWithSendableMarkers = new List<DeckCard>();
                    foreach (DeckCard stageCard in GetCardsInLocation(GameLocation.Stage))
                    {
                        // The code treats a stage location of size greater than one as holding the
                        // character plus markers, so `size - 1` is the marker count added below.
                        if (stageCard.location.size > 1)
                        {
                            // For Act effects, a stage card qualifies only if it has the
                            // Act-specific permission and the owner's `TestIfStatement` accepts
                            // that permission's condition against the stage card.
                            if (cardEffectCategory == CardEffectCategory.Act || cardEffectCategory == CardEffectCategory.Act_Backup)
                            {
                                Debug.Log("Checking for ACT");
                                if (stageCard.HasAppliedEffect(AppliedEffectType.CanSendMarkersToPayForActEffect, null, out AppliedEffect sendMarkerForAct))
                                {
                                    Debug.Log("can send marker for act effect if " + sendMarkerForAct.stringParam);
                                    if (effectOwner.TestIfStatement(sendMarkerForAct.stringParam, stageCard))
                                    {
                                        stockMarkerOptionsAvailable += stageCard.location.size - 1;
                                        charactersWithSendableMarkers.Add(stageCard);
                                    }
                                    else
                                    {
                                        Debug.Log("Failed if statement");
                                    }
                                }
                            }
                            // Auto effects use the matching Auto-specific permission and the same
                            // condition test.
                            if (cardEffectCategory == CardEffectCategory.Auto)
                            {
                                Debug.Log("checking for AUTO");
                                if (stageCard.HasAppliedEffect(AppliedEffectType.CanSendMarkersToPayForAutoEffect, null, out AppliedEffect sendMarkerForAuto))
                                {
                                    Debug.Log("can send marker for auto if " + sendMarkerForAuto.stringParam);
                                    if (effectOwner.TestIfStatement(sendMarkerForAuto.stringParam, stageCard))
                                    {
                                        stockMarkerOptionsAvailable += stageCard.location.size - 1;
                                        charactersWithSendableMarkers.Add(stageCard);
                                    }
                                    else
                                    {
                                        Debug.Log("failed if statement");
                                    }
                                }
                            }
                            // The general permission applies to Auto and Act effects alike. It is
                            // checked only for cards not already added, so a card's markers are
                            // never counted twice.
                            if (cardEffectCategory == CardEffectCategory.Auto || cardEffectCategory == CardEffectCategory.Act || cardEffectCategory == CardEffectCategory.Act_Backup)
                            {
                                if (charactersWithSendableMarkers.Contains(stageCard) == false)
                                {
                                    if (stageCard.HasAppliedEffect(AppliedEffectType.CanSendMarkersToPayForEffectWith, null, out AppliedEffect sendMarkersForEffect))
                                    {
                                        // Only the text before the first double quote is searched,
                                        // case-insensitively, for the permission's `stringParam`.
                                        // For example, with effectText `ab"cd`, only `ab` is
                                        // searched. With no quote, the whole text is searched.
                                        int quoteIndex = effectText.IndexOf('"');
                                        string effectTextBeforeQuote;
                                        if (quoteIndex < 0)
                                        {
                                            effectTextBeforeQuote = effectText;
                                        }
                                        else
                                        {
                                            effectTextBeforeQuote = effectText.Substring(0, quoteIndex);
                                        }
                                        if (effectTextBeforeQuote.ToLower().Contains(sendMarkersForEffect.stringParam.ToLower()))
                                        {
                                            stockMarkerOptionsAvailable += stageCard.location.size - 1;
                                            charactersWithSendableMarkers.Add(stageCard);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Marker loop: each pass either sends one marker in place of one stock or
                    // stops. For example, with `value1` 3, a reduction of 1 and two available
                    // markers, sending both raises `extraStockCost` to 3, so `PayStock(0)`
                    // follows.
                    if (stockMarkerOptionsAvailable > 0)
                    {
                        Debug.Log("found sendable markers");
                        bool doneSendingMarkers = false;
                        int paidAmount = 0;
                        while (doneSendingMarkers == false)
                        {
                            // If stock still covers the remaining amount, the marker is optional.
                            // A human player is asked, and the AI always accepts. If stock falls
                            // short, a marker is sent without asking.
                            bool shouldSendMarker = stock.size >= cost.value1 - extraStockCost;
                            bool payWithMarker = false;
                            if (shouldSendMarker)
                            {
                                if (isAI)
                                {
                                    payWithMarker = true;
                                }
                                else
                                {
                                    // A "no" answer ends the loop, and the rest is taken from
                                    // stock.
                                    thisCoroutine = StartCoroutine(AskYesNoQuestion("Send a marker instead of paying stock?"));
                                    yield return thisCoroutine;
                                    if (yesNoAnswer)
                                    {
                                        payWithMarker = true;
                                    }
                                }
                            }
                            else
                            {
                                payWithMarker = true;
                            }
                            if (payWithMarker)
                            {
                                DeckCard chosenStage = null;
                                // The AI, or a player with only one eligible character, takes the
                                // first eligible character. Otherwise the player picks which
                                // character gives up the marker.
                                if (isAI)
                                {
                                    chosenStage = charactersWithSendableMarkers[0];
                                }
                                else
                                {
                                    if (charactersWithSendableMarkers.Count > 1)
                                    {
                                        SetMessage("Choose a character to send markers from.");
                                        thisCoroutine = StartCoroutine(ChooseCards(charactersWithSendableMarkers, 1, 1));
                                        yield return thisCoroutine;
                                        chosenStage = selectedCards[0];
                                    }
                                    else
                                    {
                                        chosenStage = charactersWithSendableMarkers[0];
                                    }
                                }
                                // Markers are read fresh from the chosen character each time, so
                                // markers sent on earlier passes no longer appear.
                                List<DeckCard> markers = GetCardsInLocation(GameLocation.Marker, chosenStage);
                                DeckCard markerCard = null;
                                if (isAI)
                                {
                                    markerCard = markers[0];
                                }
                                else
                                {
                                    if (markers.Count > 1)
                                    {
                                        thisCoroutine = StartCoroutine(ChooseCardsFromListWithDeckViewer(markers, markers, 1, 1, "Choose a marker to send."));
                                        yield return thisCoroutine;
                                        markerCard = selectedCards[0];
                                    }
                                    else
                                    {
                                        markerCard = markers[0];
                                    }
                                }
                                // The chosen marker goes to the waiting room and is not recorded
                                // in `cardsSentToPayTheCost`.
                                thisCoroutine = StartCoroutine(CardZone.MoveCard(markerCard, waitingRoom));
                                yield return thisCoroutine;
                                paidAmount += 1;
                                extraStockCost += 1;
                                // When the character's last marker has just been sent, it is
                                // dropped from the eligible list so a later pass cannot pick it
                                // with no markers left.
                                if (markers.Count == 1)
                                {
                                    charactersWithSendableMarkers.Remove(chosenStage);
                                }
                            }
                            else
                            {
                                doneSendingMarkers = true;
                            }
                            // The loop stops once markers cover the whole stock cost or every
                            // counted marker has been used, whichever comes first.
                            if (paidAmount == cost.value1 || paidAmount == stockMarkerOptionsAvailable)
                            {
                                doneSendingMarkers = true;
                            }
                        }
                    }
                    // Whatever markers did not cover is taken from stock here. This runs even when
                    // no marker was sendable.
                    thisCoroutine = StartCoroutine(PayStock(cost.value1 - extraStockCost));
                    yield return thisCoroutine;
                }
            }
            // Resting the owner is awaited, and the owner is then recorded as rested for this
            // payment.
            if (cost.costType == CostType.RestSelf)
            {
                thisCoroutine = StartCoroutine(effectOwner.ChangeBattlePosition(CardPosition.Rest));
                yield return thisCoroutine;
                cardsRestedToPayTheCost.Add(effectOwner);
            }
            // `value1` is read as a `GameLocation` naming where the owner is sent.
            if (cost.costType == CostType.SendSelf)
            {
                GameLocation sendTo = (GameLocation)cost.value1;
                // From stage, each destination goes through `SendCharacterFromStageToElsewhere`.
                // Its last argument is true for the top-of-zone forms (Clock, Deck, TopOfDeck,
                // Memory, Stock, Hand) and false for the Bottom forms. The waiting room has its
                // own call.
                if (effectOwner.onStage)
                {
                    if (sendTo == GameLocation.Clock)
                    {
                        thisCoroutine = StartCoroutine(SendCharacterFromStageToElsewhere(effectOwner, clock, true));
                        yield return thisCoroutine;
                    }
                    if (sendTo == GameLocation.BottomOfClock)
                    {
                        thisCoroutine = StartCoroutine(SendCharacterFromStageToElsewhere(effectOwner, clock, false));
                        yield return thisCoroutine;
                    }
                    if (sendTo == GameLocation.Deck || sendTo == GameLocation.TopOfDeck)
                    {

                        thisCoroutine = StartCoroutine(SendCharacterFromStageToElsewhere(effectOwner, deck, true));
                        yield return thisCoroutine;
                    }
                    if (sendTo == GameLocation.BottomOfDeck)
                    {
                        thisCoroutine = StartCoroutine(SendCharacterFromStageToElsewhere(effectOwner, deck, false));
                        yield return thisCoroutine;
                    }
                    if (sendTo == GameLocation.WaitingRoom)
                    {
                        thisCoroutine = StartCoroutine(SendCharacterFromStageToWaitingRoom(effectOwner));
                        yield return thisCoroutine;
                    }
                    if (sendTo == GameLocation.Memory)
                    {
                        thisCoroutine = StartCoroutine(SendCharacterFromStageToElsewhere(effectOwner, memory, true));
                        yield return thisCoroutine;
                    }
                    if (sendTo == GameLocation.Stock)
                    {
                        thisCoroutine = StartCoroutine(SendCharacterFromStageToElsewhere(effectOwner, stock, true));
                        yield return thisCoroutine;
                    }
                    if (sendTo == GameLocation.BottomOfStock)
                    {
                        thisCoroutine = StartCoroutine(SendCharacterFromStageToElsewhere(effectOwner, stock, false));
                        yield return thisCoroutine;
                    }
                    if (sendTo == GameLocation.Hand)
                    {
                        thisCoroutine = StartCoroutine(SendCharacterFromStageToElsewhere(effectOwner, hand, true));
                        yield return thisCoroutine;
                    }
                }
                else
                {
                    // Off stage, the destination zone comes from `GetZone`. The last move argument
                    // is true only when the owner currently sits in its own owner's hand.
                    CardZone zone = GetZone(sendTo, effectOwner);
                    bool top = effectOwner.location == effectOwner.Networkowner.hand;
                    // All four bottom locations, including the opponent's deck and stock, use the
                    // bottom-insert move. Every other location uses a normal move.
                    if (sendTo == GameLocation.BottomOfDeck || sendTo == GameLocation.BottomOfStock || sendTo == GameLocation.BottomOfOpponentDeck || sendTo == GameLocation.BottomOfOpponentStock)
                    {
                        thisCoroutine = StartCoroutine(CardZone.MoveCardToBottom(effectOwner, zone, top));
                        yield return thisCoroutine;
                    }
                    else
                    {
                        thisCoroutine = StartCoroutine(CardZone.MoveCard(effectOwner, zone, top));
                        yield return thisCoroutine;
                    }
                }
                // The owner is recorded as sent whichever branch moved it, including when `sendTo`
                // matched none of the on-stage cases.
                cardsSentToPayTheCost.Add(effectOwner);
            }
            // Discard: hand cards reserved for the next link's reveal are removed first, then the
            // cost's requirement narrows the rest. If no card is left, nothing is discarded.
            if (cost.costType == CostType.Discard)
            {
                List<DeckCard> contents = hand.GetContents();
                foreach (DeckCard resonate in resonateCards)
                {
                    contents.Remove(resonate);
                }
                if (cost.requirement != null)
                {
                    cost.requirement.NarrowCardList(contents, effectOwner);
                }
                if (contents.Count > 0)
                {
                    if (isAI)
                    {
                        // The AI's picks are copied into `selectedCards` after clearing it, so the
                        // loop below sees only this choice and not an earlier selection.
                        List<DeckCard> discarding = ai.ChooseCardsToDiscard(contents, cost.value1);
                        ClearSelectedCards();
                        foreach (DeckCard add in discarding)
                        {
                            selectedCards.Add(add);
                        }
                    }
                    else
                    {
                        // The instruction text goes to the networked player's client when online,
                        // or to the local cost instruction box when a UI exists.
                        string messageString = "Discard 1 card.";
                        if (cost.value1 > 1)
                        {
                            messageString = "Discard " + cost.value1 + " cards.";
                        }
                        if (game.gameMode == GameManager.GameMode.Online)
                        {
                            myNetworkPlayer.Target_SetInstructionText(messageString);
                        }
                        else if (ui != null)
                        {
                            ui.costInstructionBox.SetActive(true);
                            ui.costInstructionText.SetText(messageString);
                        }
                        // The player must choose exactly `value1` cards, and `ChooseCards` leaves
                        // them in `selectedCards` for the loop below.
                        thisCoroutine = StartCoroutine(ChooseCards(contents, cost.value1, cost.value1));
                        yield return thisCoroutine;
                    }
                    // Each discarded card is recorded before its move to the waiting room is
                    // awaited.
                    foreach (DeckCard card in selectedCards)
                    {
                        cardsSentToPayTheCost.Add(card);
                        thisCoroutine = StartCoroutine(CardZone.MoveCard(card, waitingRoom, true));
                        yield return thisCoroutine;
                    }
                }
            }
            // Clock cost: the deck's top card is recorded and moved to clock. The empty-deck and
            // level checks run immediately, since the deck may now be empty and the clock may have
            // reached a new level.
            if (cost.costType == CostType.Clock)
            {
                cardsSentToPayTheCost.Add(deck.topCard);
                thisCoroutine = StartCoroutine(CardZone.MoveCard(deck.topCard, clock));
                yield return thisCoroutine;
                thisCoroutine = StartCoroutine(CheckForEmptyDeck());
                yield return thisCoroutine;
                thisCoroutine = StartCoroutine(LevelCheck());
                yield return thisCoroutine;
            }
            // Same as the clock cost, but the card is inserted at the bottom of the clock.
            if (cost.costType == CostType.ClockToBottom)
            {
                cardsSentToPayTheCost.Add(deck.topCard);
                thisCoroutine = StartCoroutine(CardZone.MoveCardToBottom(deck.topCard, clock));
                yield return thisCoroutine;
                thisCoroutine = StartCoroutine(CheckForEmptyDeck());
                yield return thisCoroutine;
                thisCoroutine = StartCoroutine(LevelCheck());
                yield return thisCoroutine;
            }
            // Only runs when stock has a top card, which then moves to clock. No empty-deck check
            // is needed because the deck is untouched.
            if (cost.costType == CostType.StockClock)
            {
                if (stock.topCard)
                {
                    cardsSentToPayTheCost.Add(stock.topCard);
                    thisCoroutine = StartCoroutine(CardZone.MoveCard(stock.topCard, clock));
                    yield return thisCoroutine;
                    thisCoroutine = StartCoroutine(LevelCheck());
                    yield return thisCoroutine;
                }
            }
            // Rest cost: candidates are stage characters not already rested, narrowed by the
            // requirement. Payment happens only if at least `value1` remain.
            if (cost.costType == CostType.Rest)
            {
                List<DeckCard> unrestedCharacters = new List<DeckCard>();
                foreach (DeckCard card in GetCardsInLocation(GameLocation.Stage))
                {
                    if (card.position != CardPosition.Rest)
                    {
                        unrestedCharacters.Add(card);
                    }
                }
                if (cost.requirement != null)
                {
                    cost.requirement.NarrowCardList(unrestedCharacters, effectOwner);
                }
                if (unrestedCharacters.Count >= cost.value1)
                {
                    if (isAI)
                    {
                        // The AI picker for resting is used here, and its result is copied into a
                        // cleared `selectedCards`.
                        List<DeckCard> resting = ai.ChooseCardsToRest(unrestedCharacters, cost.value1);
                        ClearSelectedCards();
                        foreach (DeckCard add in resting)
                        {
                            selectedCards.Add(add);
                        }
                    }
                    else
                    {
                        string messageString = "Rest a character.";
                        if (cost.value1 > 1)
                        {
                            messageString = "Rest " + cost.value1 + " characters.";
                        }

                        if (game.gameMode == GameManager.GameMode.Online)
                        {
                            myNetworkPlayer.Target_SetInstructionText(messageString);
                        }
                        else if (ui != null)
                        {
                            ui.costInstructionBox.SetActive(true);
                            ui.costInstructionText.SetText(messageString);
                        }
                        thisCoroutine = StartCoroutine(ChooseCards(unrestedCharacters, cost.value1, cost.value1));
                        yield return thisCoroutine;
                    }
                    // Each chosen character is rested in turn and recorded. For Act effects, each
                    // rested card also fires its `OnRestedToPayActCost` trigger with the effect's
                    // owner as the source.
                    foreach (DeckCard chosen in selectedCards)
                    {
                        thisCoroutine = StartCoroutine(chosen.ChangeBattlePosition(CardPosition.Rest));
                        yield return thisCoroutine;
                        if (cardEffectCategory == CardEffectCategory.Act)
                        {
                            chosen.CheckForAutoEffects(AutoEffectLabel.OnRestedToPayActCost, effectOwner);
                        }
                        cardsRestedToPayTheCost.Add(chosen);
                    }
                }
            }
            // Hand-to-clock cost: reserved resonate cards are held back and the requirement
            // narrows the hand.
            if (cost.costType == CostType.HandClock)
            {
                List<DeckCard> valid = hand.GetContents();
                foreach (DeckCard resonate in resonateCards)
                {
                    valid.Remove(resonate);
                }
                if (cost.requirement != null)
                {
                    cost.requirement.NarrowCardList(valid, effectOwner);
                }
                DeckCard clocking = null;
                List<DeckCard> clockingCards = new List<DeckCard>();
                if (valid.Count > 0)
                {
                    if (isAI)
                    {
                        // The AI picks one card at a time and removes each pick from `valid`, so
                        // no card is chosen twice. It stops at `value1` picks or when no cards
                        // remain.
                        for (int i = 0; i < cost.value1 && valid.Count > 0; i++)
                        {
                            clocking = ai.ChooseCardToClock(valid, false);
                            valid.Remove(clocking);
                            clockingCards.Add(clocking);
                        }
                    }
                    else
                    {
                        string messageString = "Put a card from your hand into your clock.";
                        if (cost.value1 > 1)
                        {
                            messageString = "Put " + cost.value1 + " cards from your hand into your clock.";
                        }
                        if (game.gameMode == GameManager.GameMode.Online)
                        {
                            myNetworkPlayer.Target_SetInstructionText(messageString);
                        }
                        else if (ui != null)
                        {
                            ui.costInstructionBox.SetActive(true);
                            ui.costInstructionText.SetText(messageString);
                        }
                        thisCoroutine = StartCoroutine(ChooseCards(valid, cost.value1, cost.value1));
                        yield return thisCoroutine;
                        // The player's selection is copied into `clockingCards` so both branches
                        // feed the same move loop.
                        clockingCards.AddRange(selectedCards);
                    }
                    // Each card is recorded, then moved from hand to clock with the hand-move flag
                    // set.
                    foreach (DeckCard clockCard in clockingCards)
                    {
                        cardsSentToPayTheCost.Add(clockCard);
                        thisCoroutine = StartCoroutine(CardZone.MoveCard(clockCard, clock, true));
                        yield return thisCoroutine;
                    }
                }
            }
            // Hand-to-stock cost always moves exactly one card, and the cost's requirement is not
            // applied here.
            if (cost.costType == CostType.HandStock)
            {
                List<DeckCard> valid = hand.GetContents();
                foreach (DeckCard resonate in resonateCards)
                {
                    valid.Remove(resonate);
                }
                DeckCard stockCard = null;
                if (valid.Count > 0)
                {
                    if (isAI)
                    {
                        // The AI takes the first card of a one-card discard choice as the card to
                        // put into stock.
                        stockCard = ai.ChooseCardsToDiscard(valid, 1)[0];
                    }
                    else
                    {
                        string messageString = "Put a card from your hand into your stock.";
                        if (game.gameMode == GameManager.GameMode.Online)
                        {
                            myNetworkPlayer.Target_SetInstructionText(messageString);
                        }
                        else if (ui != null)
                        {
                            ui.costInstructionBox.SetActive(true);
                            ui.costInstructionText.SetText(messageString);
                        }
                        thisCoroutine = StartCoroutine(ChooseCards(valid, 1, 1));
                        yield return thisCoroutine;
                        stockCard = selectedCards[0];
                    }
                    cardsSentToPayTheCost.Add(stockCard);
                    thisCoroutine = StartCoroutine(CardZone.MoveCard(stockCard, stock, true));
                    yield return thisCoroutine;
                }
            }
            // Both send types pick `value1` stage characters narrowed by the requirement and send
            // each to the zone `value2` names on that card's owner's side. `SendToBottom` passes
            // false, as the bottom-of-zone sends above do. `SendOther` passes true.
            if (cost.costType == CostType.SendOther || cost.costType == CostType.SendToBottom)
            {
                List<DeckCard> other = GetCardsInLocation(GameLocation.Stage);
                if (cost.requirement != null)
                {
                    cost.requirement.NarrowCardList(other, effectOwner);
                }
                if (other.Count >= cost.value1)
                {
                    if (isAI)
                    {
                        // The AI reuses its resting picker to choose which characters to send.
                        List<DeckCard> resting = ai.ChooseCardsToRest(other, cost.value1);
                        ClearSelectedCards();
                        foreach (DeckCard add in resting)
                        {
                            selectedCards.Add(add);
                        }
                    }
                    else
                    {
                        string messageString = "Choose a character to send.";
                        if (cost.value1 > 1)
                        {
                            messageString = "Choose " + cost.value1 + " characters to send.";
                        }
                        if (game.gameMode == GameManager.GameMode.Online)
                        {
                            myNetworkPlayer.Target_SetInstructionText(messageString);
                        }
                        else if (ui != null)
                        {
                            ui.costInstructionBox.SetActive(true);
                            ui.costInstructionText.SetText(messageString);
                        }
                        thisCoroutine = StartCoroutine(ChooseCards(other, cost.value1, cost.value1));
                        yield return thisCoroutine;
                    }

                    foreach (DeckCard card in selectedCards)
                    {
                        cardsSentToPayTheCost.Add(card);
                        thisCoroutine = StartCoroutine(SendCharacterFromStageToElsewhere(card, card.Networkowner.GetZone((GameLocation)cost.value2, effectOwner), cost.costType != CostType.SendToBottom));
                        yield return thisCoroutine;
                    }
                }
            }
            // Characters other than the owner, narrowed by the requirement, become markers under
            // the owner. At least `value1` candidates are needed.
            if (cost.costType == CostType.MarkerOtherUnderThis)
            {
                List<DeckCard> other = GetCardsInLocation(GameLocation.Stage);
                other.Remove(effectOwner);
                if (cost.requirement != null)
                {
                    cost.requirement.NarrowCardList(other, effectOwner);
                }
                if (other.Count >= cost.value1)
                {
                    if (isAI)
                    {
                        List<DeckCard> resting = ai.ChooseCardsToRest(other, cost.value1);
                        ClearSelectedCards();
                        foreach (DeckCard add in resting)
                        {
                            selectedCards.Add(add);
                        }
                    }
                    else
                    {
                        if (game.gameMode == GameManager.GameMode.Online)
                        {
                            myNetworkPlayer.Target_SetUIMessage(
                            "Choose " + cost.value1 + " characters to put under " + effectOwner.name + " as a marker.");
                        }
                        else if (ui != null)
                        {
                            ui.SetMessage(
                            "Choose " + cost.value1 + " characters to put under " + effectOwner.name + " as a marker.");
                        }
                        thisCoroutine = StartCoroutine(ChooseCards(other, cost.value1, cost.value1));
                        yield return thisCoroutine;
                    }

                    // Each card's flip is started but not awaited, so it runs alongside the move.
                    // The move passes false, as the bottom-of-zone sends above do, and goes into
                    // the owner's location.
                    foreach (DeckCard card in selectedCards)
                    {
                        cardsSentToPayTheCost.Add(card);
                        StartCoroutine(card.Flip());
                        thisCoroutine = StartCoroutine(SendCharacterFromStageToElsewhere(card, effectOwner.location, false));
                        yield return thisCoroutine;
                    }
                }
            }
            // The source is memory for `MarkerFromMemory` and the waiting room for
            // `MarkerFromWaitingRoom`. Chosen cards are inserted at the bottom of the owner's
            // location.
            if (cost.costType == CostType.MarkerFromMemory || cost.costType == CostType.MarkerFromWaitingRoom)
            {
                GameLocation loc = GameLocation.Memory;
                if (cost.costType != CostType.MarkerFromMemory)
                {
                    loc = GameLocation.WaitingRoom;
                }
                List<DeckCard> inLocation = GetCardsInLocation(loc);
                if (cost.requirement != null)
                {
                    cost.requirement.NarrowCardList(inLocation, effectOwner);
                }
                if (inLocation.Count >= cost.value1)
                {
                    if (isAI)
                    {
                        // The AI branch sets no selection here. The move loop below reads
                        // `selectedCards` in both branches.
                        ai.ChooseEffectTargets(inLocation, new AIChoiceSettings(AIChoiceContext.Random, 0, 0, CardEffectCategory.None, ""), false, cost.value1, effectOwner);
                    }
                    else
                    {
                        if (game.gameMode == GameManager.GameMode.Online)
                        {
                            myNetworkPlayer.Target_SetUIMessage(
                            "Choose " + cost.value1 + " cards to put under " + effectOwner.name + " as a marker.");
                        }
                        else if (ui != null)
                        {
                            ui.SetMessage(
                            "Choose " + cost.value1 + " cards to put under " + effectOwner.name + " as a marker.");
                        }
                        // The full location list is shown for context while only the narrowed list
                        // can be picked. The last flag passes the requirement's different-names
                        // rule to the chooser.
                        thisCoroutine = StartCoroutine(ChooseCardsFromListWithDeckViewer(inLocation, GetCardsInLocation(loc), cost.value1, cost.value1,
                            "Choose " + cost.value1 + " cards to put under " + effectOwner.name + " as a marker.",
                            null, effectOwner, cost.requirement != null && cost.requirement.withDifferentNames));
                        yield return thisCoroutine;
                    }

                    foreach (DeckCard card in selectedCards)
                    {
                        cardsSentToPayTheCost.Add(card);
                        thisCoroutine = StartCoroutine(CardZone.MoveCardToBottom(card, effectOwner.location));
                        yield return thisCoroutine;
                    }
                }
            }
            // The owner becomes a marker under one other stage character. Payment needs at least
            // one eligible character, and `selectedCards[0]` is the character it goes under.
            if (cost.costType == CostType.MarkerSelfUnderOther)
            {
                List<DeckCard> other = GetCardsInLocation(GameLocation.Stage);
                other.Remove(effectOwner);
                if (cost.requirement != null)
                {
                    cost.requirement.NarrowCardList(other, effectOwner);
                }
                if (other.Count > 0)
                {
                    // Whether the owner was on stage is captured before `LeaveStage` runs, so the
                    // from-stage trigger below can still tell.
                    bool wasOnStage = effectOwner.onStage;
                    if (isAI)
                    {
                        // The AI picks through its resting picker with `value1` as the count. The
                        // player always picks exactly one character.
                        List<DeckCard> resting = ai.ChooseCardsToRest(other, cost.value1);
                        ClearSelectedCards();
                        foreach (DeckCard add in resting)
                        {
                            selectedCards.Add(add);
                        }
                    }
                    else
                    {
                        if (game.gameMode == GameManager.GameMode.Online)
                        {
                            myNetworkPlayer.Target_SetUIMessage(
                            "Choose a characters to put " + effectOwner.name + " under as a marker.");
                        }
                        else if (ui != null)
                        {
                            ui.SetMessage(
                            "Choose a characters to put " + effectOwner.name + " under as a marker.");
                        }
                        thisCoroutine = StartCoroutine(ChooseCards(other, 1, 1));
                        yield return thisCoroutine;
                    }
                    // The owner leaves the stage before it is moved under the target's location at
                    // the bottom.
                    effectOwner.LeaveStage();
                    cardsSentToPayTheCost.Add(effectOwner);
                    thisCoroutine = StartCoroutine(CardZone.MoveCardToBottom(effectOwner, selectedCards[0].location));
                    yield return thisCoroutine;

                    // Trigger order: the target gains a marker, then the owner becomes a marker,
                    // then, only if it started on stage, the owner's from-stage variant fires.
                    selectedCards[0].CheckForAutoEffects(AutoEffectLabel.OnGainMarker, effectOwner);
                    effectOwner.CheckForAutoEffects(AutoEffectLabel.OnBecomeMarker, selectedCards[0]);
                    if (wasOnStage)
                    {
                        effectOwner.CheckForAutoEffects(AutoEffectLabel.OnBecomeMarkerFromStage, selectedCards[0]);
                    }
                }

            }
            // A fixed requirement that keeps only non-climax waiting-room cards replaces any
            // requirement on the cost.
            if (cost.costType == CostType.ShuffleNonClimax)
            {
                List<DeckCard> waitingRoomCards = GetCardsInLocation(GameLocation.WaitingRoom);
                CardRequirement requirement = new CardRequirement("Not IsClimax");
                requirement.NarrowCardList(waitingRoomCards, effectOwner);
                if (waitingRoomCards.Count >= cost.value1)
                {
                    // The chooser gets AI settings, so this one call serves both the AI and the
                    // player.
                    thisCoroutine = StartCoroutine(ChooseCardsFromListWithDeckViewer(waitingRoomCards, waitingRoom.GetContents(), cost.value1, cost.value1,
                        "Choose " + cost.value1 + " non-climax cards from your waiting room to shuffle into your deck",
                        new AIChoiceSettings(AIChoiceContext.ShuffleIntoDeck, 0, effectNumber, cardEffectCategory, effectText), effectOwner));
                    yield return thisCoroutine;
                    // The cards are moved to the deck one by one. The deck is shuffled once after
                    // all of them, and the method waits `shuffleTime` for the shuffle.
                    foreach (DeckCard chosen in selectedCards)
                    {
                        cardsSentToPayTheCost.Add(chosen);
                        thisCoroutine = StartCoroutine(CardZone.MoveCard(chosen, deck));
                        yield return thisCoroutine;
                    }
                    deck.Shuffle();
                    yield return new WaitForSeconds(shuffleTime);
                }
            }
            // Same as the non-climax shuffle, but the cost's own requirement (if any) filters the
            // waiting room.
            if (cost.costType == CostType.ShuffleFromWaitingRoom)
            {
                List<DeckCard> waitingRoomCards = GetCardsInLocation(GameLocation.WaitingRoom);
                if (cost.requirement != null)
                {
                    cost.requirement.NarrowCardList(waitingRoomCards, effectOwner);
                }
                if (waitingRoomCards.Count >= cost.value1)
                {
                    thisCoroutine = StartCoroutine(ChooseCardsFromListWithDeckViewer(waitingRoomCards, waitingRoom.GetContents(), cost.value1, cost.value1,
                        "Choose " + cost.value1 + " cards from your waiting room to shuffle into your deck",
                        new AIChoiceSettings(AIChoiceContext.ShuffleIntoDeck, 0, effectNumber, cardEffectCategory, effectText), effectOwner));
                    yield return thisCoroutine;
                    foreach (DeckCard chosen in selectedCards)
                    {
                        cardsSentToPayTheCost.Add(chosen);
                        thisCoroutine = StartCoroutine(CardZone.MoveCard(chosen, deck));
                        yield return thisCoroutine;
                    }
                    deck.Shuffle();
                    yield return new WaitForSeconds(shuffleTime);
                }
            }
            // `value2` names the destination. `SendFromWaitingRoom` puts cards on top, and
            // `SendFromWaitingRoomToBottom` inserts them at the bottom.
            if (cost.costType == CostType.SendFromWaitingRoom || cost.costType == CostType.SendFromWaitingRoomToBottom)
            {
                List<DeckCard> waitingRoomCards = GetCardsInLocation(GameLocation.WaitingRoom);
                if (cost.requirement != null)
                {
                    cost.requirement.NarrowCardList(waitingRoomCards, effectOwner);
                }
                if (waitingRoomCards.Count >= cost.value1)
                {
                    thisCoroutine = StartCoroutine(ChooseCardsFromListWithDeckViewer(waitingRoomCards, waitingRoom.GetContents(), cost.value1, cost.value1,
                        "Choose " + cost.value1 + " cards from your waiting room to send",
                        new AIChoiceSettings(AIChoiceContext.RemoveFromWaitingRoom, 0, effectNumber, cardEffectCategory, effectText), effectOwner));
                    yield return thisCoroutine;
                    CardZone destination = GetZone((GameLocation)cost.value2, effectOwner);
                    foreach (DeckCard chosen in selectedCards)
                    {
                        cardsSentToPayTheCost.Add(chosen);
                        if (cost.costType == CostType.SendFromWaitingRoom)
                        {
                            thisCoroutine = StartCoroutine(CardZone.MoveCard(chosen, destination));
                            yield return thisCoroutine;
                        }
                        else
                        {
                            thisCoroutine = StartCoroutine(CardZone.MoveCardToBottom(chosen, destination));
                            yield return thisCoroutine;
                        }
                    }
                }
            }
            // Same as the other shuffles, with a fixed requirement that keeps only character
            // cards.
            if (cost.costType == CostType.ShuffleCharacter)
            {
                List<DeckCard> waitingRoomCards = GetCardsInLocation(GameLocation.WaitingRoom);
                CardRequirement requirement = new CardRequirement("IsCharacter");
                requirement.NarrowCardList(waitingRoomCards, effectOwner);
                if (waitingRoomCards.Count >= cost.value1)
                {
                    thisCoroutine = StartCoroutine(ChooseCardsFromListWithDeckViewer(waitingRoomCards, waitingRoom.GetContents(), cost.value1, cost.value1,
                        "Choose " + cost.value1 + " characters from your waiting room to shuffle into your deck",
                        new AIChoiceSettings(AIChoiceContext.ShuffleIntoDeck, 0, effectNumber, cardEffectCategory, effectText), effectOwner));
                    yield return thisCoroutine;
                    foreach (DeckCard chosen in selectedCards)
                    {
                        cardsSentToPayTheCost.Add(chosen);
                        thisCoroutine = StartCoroutine(CardZone.MoveCard(chosen, deck));
                        yield return thisCoroutine;
                    }
                    deck.Shuffle();
                    yield return new WaitForSeconds(shuffleTime);
                }
            }
            // Chosen memory cards go to each card's owner's waiting room. The AI picks at random.
            if (cost.costType == CostType.SendFromMemoryToWaitingRoom)
            {
                List<DeckCard> memoryCards = GetCardsInLocation(GameLocation.Memory);
                if (cost.requirement != null)
                {
                    cost.requirement.NarrowCardList(memoryCards, effectOwner);
                }
                if (memoryCards.Count >= cost.value1)
                {
                    // The selection is cleared first because the AI branch only adds to it.
                    ClearSelectedCards();
                    if (isAI)
                    {
                        foreach (DeckCard chosen in ai.ChooseRandomCards(memoryCards, cost.value1))
                        {
                            selectedCards.Add(chosen);
                        }
                    }
                    else
                    {
                        thisCoroutine = StartCoroutine(ChooseCardsFromListWithDeckViewer(memoryCards, GetCardsInLocation(GameLocation.Memory), cost.value1, cost.value1,
                        "Choose " + cost.value1 + " cards to send from memory to waiting room.", null, effectOwner));
                        yield return thisCoroutine;
                    }
                    foreach (DeckCard chosen in selectedCards)
                    {
                        cardsSentToPayTheCost.Add(chosen);
                        thisCoroutine = StartCoroutine(CardZone.MoveCard(chosen, chosen.Networkowner.waitingRoom));
                        yield return thisCoroutine;
                    }
                }
            }
            // Fields: `value1` is the source location, `value2` the destination, `value3` the card
            // count, and `value4` equal to 1 means top, anything else bottom. For example,
            // `value4` 0 inserts every chosen card at the bottom of the destination.
            if (cost.costType == CostType.SendFromLocationToLocation)
            {
                List<DeckCard> inLocation = GetCardsInLocation((GameLocation)cost.value1, effectOwner);
                if (cost.requirement != null)
                {
                    cost.requirement.NarrowCardList(inLocation, effectOwner);
                }
                if (inLocation.Count >= cost.value3)
                {
                    if (isAI)
                    {
                        List<DeckCard> randomCards = ai.ChooseRandomCards(inLocation, cost.value3);
                        ClearSelectedCards();
                        foreach (DeckCard chosen in randomCards)
                        {
                            selectedCards.Add(chosen);
                        }
                    }
                    else
                    {
                        thisCoroutine = StartCoroutine(ChooseCardsFromListWithDeckViewer(inLocation, GetCardsInLocation((GameLocation)cost.value1, effectOwner), cost.value3, cost.value3,
                        "Choose " + cost.value3 + " cards to send.", null, effectOwner));
                        yield return thisCoroutine;
                    }
                    CardZone destination = GetZone((GameLocation)cost.value2, effectOwner);
                    foreach (DeckCard chosen in selectedCards)
                    {
                        cardsSentToPayTheCost.Add(chosen);
                        if (cost.value4 == 1)
                        {
                            // The last move argument is true only when the destination is this
                            // player's hand.
                            thisCoroutine = StartCoroutine(CardZone.MoveCard(chosen, destination, destination == hand));
                            yield return thisCoroutine;
                        }
                        else
                        {
                            thisCoroutine = StartCoroutine(CardZone.MoveCardToBottom(chosen, destination, destination == hand));
                            yield return thisCoroutine;
                        }
                    }
                }
            }
            // Send-from-hand: reserved resonate cards are held back and the requirement narrows
            // the hand. If no card is left, nothing is sent.
            if (cost.costType == CostType.SendFromHand)
            {
                List<DeckCard> fromHand = hand.GetContents();
                foreach (DeckCard resonate in resonateCards)
                {
                    fromHand.Remove(resonate);
                }
                if (cost.requirement != null)
                {
                    cost.requirement.NarrowCardList(fromHand, effectOwner);
                }
                if (fromHand.Count > 0)
                {
                    if (isAI)
                    {
                        List<DeckCard> discarding = ai.ChooseCardsToDiscard(fromHand, cost.value1);
                        ClearSelectedCards();
                        foreach (DeckCard add in discarding)
                        {
                            selectedCards.Add(add);
                        }
                    }
                    else
                    {
                        string messageString = "Send 1 card.";
                        if (cost.value1 > 1)
                        {
                            messageString = "Send " + cost.value1 + " cards.";
                        }
                        if (game.gameMode == GameManager.GameMode.Online)
                        {
                            myNetworkPlayer.Target_SetInstructionText(messageString);
                        }
                        else if (ui != null)
                        {
                            ui.costInstructionBox.SetActive(true);
                            ui.costInstructionText.SetText(messageString);
                        }
                        thisCoroutine = StartCoroutine(ChooseCards(fromHand, cost.value1, cost.value1));
                        yield return thisCoroutine;
                    }
                    GameLocation location = (GameLocation)cost.value2;
                    CardZone destination = GetZone(location, effectOwner);
                    // Each chosen card is first moved to `flippedCards` to reveal it. After a
                    // one-second pause, all of them go to the `value2` destination.
                    foreach (DeckCard card in selectedCards)
                    {
                        thisCoroutine = StartCoroutine(CardZone.MoveCard(card, flippedCards, true));
                        yield return thisCoroutine;
                    }
                    yield return new WaitForSeconds(1f);
                    foreach (DeckCard chosen in selectedCards)
                    {
                        cardsSentToPayTheCost.Add(chosen);
                        // Only the bottom forms of clock, deck and stock use the bottom-insert
                        // move.
                        if (location == GameLocation.BottomOfClock || location == GameLocation.BottomOfDeck || location == GameLocation.BottomOfStock)
                        {
                            thisCoroutine = StartCoroutine(CardZone.MoveCardToBottom(chosen, destination));
                            yield return thisCoroutine;
                        }
                        else
                        {
                            thisCoroutine = StartCoroutine(CardZone.MoveCard(chosen, destination));
                            yield return thisCoroutine;
                        }
                    }
                }
            }
            // Reveal cost: the first hand card that meets the requirement goes to `flippedCards`
            // for one second and then back to hand. Nothing is recorded as sent, and an empty
            // result reveals nothing.
            if (cost.costType == CostType.Resonate)
            {
                resonateCards = GetCardsInLocation(GameLocation.Hand);
                if (cost.requirement != null)
                {
                    cost.requirement.NarrowCardList(resonateCards, effectOwner);
                }
                if (resonateCards.Count > 0)
                {
                    thisCoroutine = StartCoroutine(CardZone.MoveCard(resonateCards[0], flippedCards, true));
                    yield return thisCoroutine;
                    yield return new WaitForSeconds(1f);
                    thisCoroutine = StartCoroutine(CardZone.MoveCard(resonateCards[0], hand));
                    yield return thisCoroutine;
                }
            }
            // The top card of the climax zone, if any, is sent to the zone `value1` names. Nothing
            // happens if `GetZone` returns no zone for it.
            if (cost.costType == CostType.SendClimax)
            {
                DeckCard topOfClimax = climax.topCard;
                if (topOfClimax != null)
                {
                    GameLocation location = (GameLocation)cost.value1;
                    CardZone destination = GetZone(location, null);
                    if (destination != null)
                    {
                        cardsSentToPayTheCost.Add(topOfClimax);
                        if (location == GameLocation.BottomOfClock || location == GameLocation.BottomOfDeck || location == GameLocation.BottomOfStock)
                        {
                            thisCoroutine = StartCoroutine(CardZone.MoveCardToBottom(topOfClimax, destination));
                            yield return thisCoroutine;
                        }
                        else
                        {
                            thisCoroutine = StartCoroutine(CardZone.MoveCard(topOfClimax, destination));
                            yield return thisCoroutine;
                        }
                    }
                }
            }
            // Sends one of the owner's markers to the zone `value1` names. The AI, or a player
            // with only one marker, sends the first marker without choosing.
            if (cost.costType == CostType.SendMarker)
            {
                List<DeckCard> valids = GetCardsInLocation(GameLocation.Marker, effectOwner);
                if (valids.Count > 0)
                {
                    GameLocation location = (GameLocation)cost.value1;
                    CardZone destination = GetZone(location);
                    if (destination != null)
                    {
                        if (valids.Count == 1 || isAI)
                        {
                            cardsSentToPayTheCost.Add(valids[0]);
                            if (location == GameLocation.BottomOfClock || location == GameLocation.BottomOfDeck || location == GameLocation.BottomOfStock)
                            {
                                thisCoroutine = StartCoroutine(CardZone.MoveCardToBottom(valids[0], destination));
                                yield return thisCoroutine;
                            }
                            else
                            {
                                thisCoroutine = StartCoroutine(CardZone.MoveCard(valids[0], destination));
                                yield return thisCoroutine;
                            }
                        }
                        else
                        {
                            // The player picks the marker in a viewer. `selectedCards` is cleared
                            // afterwards so the pick does not carry into later steps.
                            thisCoroutine = StartCoroutine(ChooseCardsWithViewer(valids, 1, 1, "Choose a marker to send."));
                            yield return thisCoroutine;
                            cardsSentToPayTheCost.Add(selectedCards[0]);
                            if (location == GameLocation.BottomOfClock || location == GameLocation.BottomOfDeck || location == GameLocation.BottomOfStock)
                            {
                                thisCoroutine = StartCoroutine(CardZone.MoveCardToBottom(selectedCards[0], destination));
                                yield return thisCoroutine;
                            }
                            else
                            {
                                thisCoroutine = StartCoroutine(CardZone.MoveCard(selectedCards[0], destination));
                                yield return thisCoroutine;
                            }
                            selectedCards.Clear();
                        }
                    }
                }
            }
            // Sends `value1` of the owner's markers to the zone `value2` names. Payment needs at
            // least `value1` markers.
            if (cost.costType == CostType.SendMarkers)
            {
                List<DeckCard> valids = GetCardsInLocation(GameLocation.Marker, effectOwner);
                if (valids.Count >= cost.value1)
                {
                    GameLocation location = (GameLocation)cost.value2;
                    CardZone destination = GetZone(location);
                    if (destination != null)
                    {
                        // Markers are sent without a prompt when there are exactly `value1` of
                        // them and the destination is neither clock nor stock, or for the AI, or
                        // when only one marker exists. For example, two markers with `value1` 2 go
                        // to the waiting room automatically, but a player sending them to clock
                        // still goes through the chooser.
                        if ((valids.Count <= cost.value1 && destination != clock && destination != stock) || (isAI || valids.Count == 1))
                        {
                            // The automatic path sends the first `value1` markers in list order.
                            // The guard above ensures there are at least that many.
                            for (int i = 0; i < cost.value1; i++)
                            {
                                cardsSentToPayTheCost.Add(valids[i]);
                                if (location == GameLocation.BottomOfClock || location == GameLocation.BottomOfDeck || location == GameLocation.BottomOfStock)
                                {
                                    thisCoroutine = StartCoroutine(CardZone.MoveCardToBottom(valids[i], destination));
                                    yield return thisCoroutine;
                                }
                                else
                                {
                                    thisCoroutine = StartCoroutine(CardZone.MoveCard(valids[i], destination));
                                    yield return thisCoroutine;
                                }
                            }
                        }
                        else
                        {
                            thisCoroutine = StartCoroutine(ChooseCardsWithViewer(valids, cost.value1, cost.value1, "Choose markers to send."));
                            yield return thisCoroutine;
                            foreach (DeckCard chosenMarker in selectedCards)
                            {
                                cardsSentToPayTheCost.Add(chosenMarker);
                                if (location == GameLocation.BottomOfClock || location == GameLocation.BottomOfDeck || location == GameLocation.BottomOfStock)
                                {
                                    thisCoroutine = StartCoroutine(CardZone.MoveCardToBottom(chosenMarker, destination));
                                    yield return thisCoroutine;
                                }
                                else
                                {
                                    thisCoroutine = StartCoroutine(CardZone.MoveCard(chosenMarker, destination));
                                    yield return thisCoroutine;
                                }
                            }
                            selectedCards.Clear();
                        }
                    }
                }
            }
            // Candidates are center-stage cards that are standing and whose `CanMove(null)`
            // returns true. The loop walks an array copy so removing from the list while iterating
            // is allowed.
            if (cost.costType == CostType.ExchangeStandingWithThis)
            {
                List<DeckCard> centerStageOptions = GetCardsInLocation(GameLocation.CenterStage);
                DeckCard[] restingStageCards = centerStageOptions.ToArray();
                for (int i = 0; i < restingStageCards.Length; i++)
                {
                    DeckCard restingStageCard = restingStageCards[i];
                    if (restingStageCard == this || restingStageCard.position != CardPosition.Stand || restingStageCard.CanMove(null) == false)
                    {
                        centerStageOptions.Remove(restingStageCard);
                    }
                }
                if (centerStageOptions.Count > 0)
                {
                    if (isAI)
                    {
                        selectedCards.Clear();
                        // With one candidate the AI takes it directly. Otherwise it chooses
                        // through `ChooseEffectTargets`.
                        if (centerStageOptions.Count == 1)
                        {
                            selectedCards.Add(centerStageOptions[0]);
                        }
                        else
                        {
                            AIChoiceSettings aiSettings = new AIChoiceSettings(AIChoiceContext.Rest, 0, effectNumber, cardEffectCategory, effectText);
                            ai.ChooseEffectTargets(centerStageOptions, aiSettings, false, 1, effectOwner);
                        }
                    }
                    else
                    {
                        thisCoroutine = StartCoroutine(ChooseCards(centerStageOptions, 1, 1));
                        yield return thisCoroutine;
                    }
                    // The swap happens only if a card was selected. It exchanges the contents of
                    // the owner's location and the chosen card's location.
                    if (selectedCards.Count > 0)
                    {
                        thisCoroutine = StartCoroutine(CardZone.SwapContents(effectOwner.location, selectedCards[0].location));
                        yield return thisCoroutine;
                    }
                }
            }
            // The owner is turned face down, followed by a half-second pause.
            if (cost.costType == CostType.FlipSelfFaceDown)
            {
                effectOwner.FlipFaceDownSpecial();
                yield return new WaitForSeconds(0.5f);
            }
            // Candidates come from the location `value2` names, narrowed by the requirement, minus
            // cards already special face down. At least `value1` must remain.
            if (cost.costType == CostType.FlipCardsFaceDown)
            {
                List<DeckCard> faceUps = GetCardsInLocation((GameLocation)cost.value2, effectOwner);
                if (cost.requirement != null)
                {
                    cost.requirement.NarrowCardList(faceUps, effectOwner);
                }
                DeckCard[] safeSpecialFaceDown = faceUps.ToArray();
                for (int i = 0; i < safeSpecialFaceDown.Length; i++)
                {
                    DeckCard card = safeSpecialFaceDown[i];
                    if (card.specialFaceDown == true)
                    {
                        faceUps.Remove(card);
                    }
                }
                if (faceUps.Count >= cost.value1)
                {
                    ClearSelectedCards();
                    if (isAI)
                    {
                        foreach (DeckCard chosen in ai.ChooseRandomCards(faceUps, cost.value1))
                        {
                            selectedCards.Add(chosen);
                        }
                    }
                    else
                    {
                        thisCoroutine = StartCoroutine(ChooseCardsFromListWithDeckViewer(faceUps, GetCardsInLocation((GameLocation)cost.value2, effectOwner), cost.value1, cost.value1,
                    "Choose card" + (cost.value1 != 1 ? "s" : "") + " to flip face-down",
                    null, effectOwner, cost.requirement != null && cost.requirement.withDifferentNames));
                        yield return thisCoroutine;
                    }

                    // Each chosen card is turned face down with a quarter-second pause between
                    // cards.
                    foreach (DeckCard chosen in selectedCards)
                    {
                        chosen.FlipFaceDownSpecial();
                        yield return new WaitForSeconds(0.25f);
                    }
                }
            }
            // Only cards currently special face down in the `value2` location qualify, and there
            // must be at least `value1` of them.
            if (cost.costType == CostType.FlipCardsFaceUp)
            {
                List<DeckCard> faceDowns = GetCardsInLocation((GameLocation)cost.value2, effectOwner);
                DeckCard[] safeFaceDown = faceDowns.ToArray();
                for (int i = 0; i < safeFaceDown.Length; i++)
                {
                    DeckCard card = safeFaceDown[i];
                    if (card.specialFaceDown == false)
                    {
                        faceDowns.Remove(card);
                    }
                }
                if (faceDowns.Count >= cost.value1)
                {
                    ClearSelectedCards();
                    if (isAI)
                    {
                        foreach (DeckCard chosen in ai.ChooseRandomCards(faceDowns, cost.value1))
                        {
                            selectedCards.Add(chosen);
                        }
                    }
                    else
                    {
                        thisCoroutine = StartCoroutine(ChooseCardsFromListWithDeckViewer(faceDowns, GetCardsInLocation((GameLocation)cost.value2, effectOwner), cost.value1, cost.value1,
                    "Choose card" + (cost.value1 != 1 ? "s" : "") + " to flip face-up",
                    null, effectOwner));
                        yield return thisCoroutine;
                    }

                    // Each card's face-up flip is awaited before its networked special-face-down
                    // flag is cleared.
                    foreach (DeckCard chosen in selectedCards)
                    {
                        thisCoroutine = StartCoroutine(chosen.Flip(true));
                        yield return thisCoroutine;
                        chosen.NetworkspecialFaceDown = false;
                    }
                }
            }
            // The instruction text is hidden after every link, online or local, so the next link
            // starts with a clear prompt.
            if (game.gameMode == GameManager.GameMode.Online)
            {
                myNetworkPlayer.Target_HideInstructionText();
            }
            else if (ui != null)
            {
                ui.costInstructionBox.SetActive(false);
            }
            // A link with no `and` successor ends the loop. Otherwise the next link is paid on the
            // following pass, and its own resonate reservations are worked out then.
            if (cost.and == null)
            {
                payed = true;
            }
            else
            {
                cost = cost.and;
            }
        }
        // A final empty-deck check and level check run once after the whole chain, on top of the
        // ones run after clock-based links.
        thisCoroutine = StartCoroutine(CheckForEmptyDeck());
        yield return thisCoroutine;
        thisCoroutine = StartCoroutine(LevelCheck());
        yield return thisCoroutine;
    }
}
