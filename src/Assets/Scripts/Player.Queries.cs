/*
 * Answers questions about one player's board and runs the prompts and effect timing built on it.
 * GetCardsInLocation turns a GameLocation value into a list of cards, and most other methods here
 * work through it: stat refresh, auto-effect timing, counting and cleanup of remembered targets.
 * GetZone and ZoneToLocation translate between GameLocation values and CardZone objects.
 * AskYesNoQuestion and AskMultipleChoiceQuestion set a waiting flag, show a prompt and wait until
 * a button handler clears the flag and stores the answer in yesNoAnswer or multipleChoiceAnswer;
 * AI players answer at once. The scheduledEffects list is filled by ScheduleEffect, fired and
 * pruned by CheckTimingForAll, and trimmed by RemoveScheduledEffectsForCard.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public partial class Player : NetworkBehaviour
{
    /// <summary>
    /// The stage blocks use separate ifs, not else-if, so a broad location collects several slots
    /// in a fixed order. AnyStage yields up to ten cards: own left backstage, right backstage,
    /// left, middle and right center, then opponent left and right backstage, then opponent right,
    /// middle and left center. Empty slots add nothing. Single-zone locations return that zone's
    /// GetContents result at once and skip all later blocks. A value that no block matches gives an
    /// empty list.
    /// </summary>
    public List<DeckCard> GetCardsInLocation(GameLocation loc, DeckCard of = null)
    {
        List<DeckCard> result = new List<DeckCard>();

        // Stage covers only this player's five slots; AnyStage also reaches the opponent blocks
        // further down.
        if (loc == GameLocation.LeftBackStage || loc == GameLocation.BackStage || loc == GameLocation.Stage || loc == GameLocation.AnyStage)
        {
            if (leftBackstage.topCard)
                result.Add(leftBackstage.topCard);
        }

        if (loc == GameLocation.RightBackStage || loc == GameLocation.BackStage || loc == GameLocation.Stage || loc == GameLocation.AnyStage)
        {
            if (rightBackstage.topCard)
                result.Add(rightBackstage.topCard);
        }

        if (loc == GameLocation.LeftCenterStage || loc == GameLocation.CenterStage || loc == GameLocation.AnyCenterStage || loc == GameLocation.Stage || loc == GameLocation.AnyStage)
        {
            if (leftCenterStage.topCard)
                result.Add(leftCenterStage.topCard);
        }

        if (loc == GameLocation.MiddleCenterStage || loc == GameLocation.CenterStage || loc == GameLocation.AnyCenterStage || loc == GameLocation.Stage || loc == GameLocation.AnyStage)
        {
            if (middleCenterStage.topCard)
                result.Add(middleCenterStage.topCard);
        }

        if (loc == GameLocation.RightCenterStage || loc == GameLocation.CenterStage || loc == GameLocation.AnyCenterStage || loc == GameLocation.Stage || loc == GameLocation.AnyStage)
        {
            if (rightCenterStage.topCard)
                result.Add(rightCenterStage.topCard);
        }

        // Opponent slots answer only to Opponent* and AnyStage values, never to plain Stage or
        // BackStage.
        if (loc == GameLocation.OpponentBackStage || loc == GameLocation.OpponentStage || loc == GameLocation.AnyStage)
        {
            if (opponent.leftBackstage.topCard != null)
                result.Add(opponent.leftBackstage.topCard);
            if (opponent.rightBackstage.topCard != null)
                result.Add(opponent.rightBackstage.topCard);
        }

        // Opponent center cards are added right, middle, left, which is the mirror of the order
        // used for this player's own center.
        if (loc == GameLocation.OpponentCenterStage || loc == GameLocation.OpponentStage || loc == GameLocation.AnyStage)
        {
            if (opponent.rightCenterStage.topCard != null)
                result.Add(opponent.rightCenterStage.topCard);
            if (opponent.middleCenterStage.topCard != null)
                result.Add(opponent.middleCenterStage.topCard);
            if (opponent.leftCenterStage.topCard != null)
                result.Add(opponent.leftCenterStage.topCard);

        }

        // Single opponent center slots are matched only by their exact value; no broad value
        // reaches these three blocks.
        if (loc == GameLocation.OpponentMiddleCenterStage)
        {
            if (opponent.middleCenterStage.topCard != null)
                result.Add(opponent.middleCenterStage.topCard);
        }

        if (loc == GameLocation.OpponentRightCenterStage)
        {
            if (opponent.rightCenterStage.topCard != null)
                result.Add(opponent.rightCenterStage.topCard);
        }

        if (loc == GameLocation.OpponentLeftCenterStage)
        {
            if (opponent.leftCenterStage.topCard != null)
                result.Add(opponent.leftCenterStage.topCard);
        }

        // Each zone location from here on returns the zone's list directly, so anything already
        // gathered in result is discarded.
        if (loc == GameLocation.Climax)
        {
            return climax.GetContents();
        }

        if (loc == GameLocation.OpponentClimax)
        {
            return opponent.climax.GetContents();
        }

        if (loc == GameLocation.Clock)
        {
            return clock.GetContents();
        }

        if (loc == GameLocation.Deck)
        {
            return deck.GetContents();
        }

        if (loc == GameLocation.Hand)
        {
            return hand.GetContents();
        }

        if (loc == GameLocation.Level)
        {
            return levelZone.GetContents();
        }

        if (loc == GameLocation.Memory)
        {
            return memory.GetContents();
        }

        if (loc == GameLocation.Stock)
        {
            return stock.GetContents();
        }

        if (loc == GameLocation.WaitingRoom)
        {
            return waitingRoom.GetContents();
        }

        if (loc == GameLocation.OpponentClock)
        {
            return opponent.clock.GetContents();
        }

        if (loc == GameLocation.OpponentDeck)
        {
            return opponent.deck.GetContents();
        }

        if (loc == GameLocation.OpponentHand)
        {
            return opponent.hand.GetContents();
        }

        if (loc == GameLocation.OpponentLevel)
        {
            return opponent.levelZone.GetContents();
        }

        if (loc == GameLocation.OpponentMemory)
        {
            return opponent.memory.GetContents();
        }

        if (loc == GameLocation.OpponentStock)
        {
            return opponent.stock.GetContents();
        }

        if (loc == GameLocation.OpponentWaitingRoom)
        {
            return opponent.waitingRoom.GetContents();
        }

        // Center slots face their mirror across the table. Own left faces opponent right, middle
        // faces middle, and right faces left, and the same holds from the opponent's side. The
        // match is on top cards, so an `of` that is not a top center card gives an empty list.
        if (loc == GameLocation.Facing)
        {
            if (of != null)
            {
                if (of == leftCenterStage.topCard)
                {
                    if (opponent.rightCenterStage.topCard)
                        result.Add(opponent.rightCenterStage.topCard);
                }
                else if (of == middleCenterStage.topCard)
                {
                    if (opponent.middleCenterStage.topCard)
                        result.Add(opponent.middleCenterStage.topCard);
                }
                else if (of == rightCenterStage.topCard)
                {
                    if (opponent.leftCenterStage.topCard)
                        result.Add(opponent.leftCenterStage.topCard);
                }
                else if (of == opponent.leftCenterStage.topCard)
                {
                    if (rightCenterStage.topCard)
                        result.Add(rightCenterStage.topCard);
                }
                else if (of == opponent.middleCenterStage.topCard)
                {
                    if (middleCenterStage.topCard)
                        result.Add(middleCenterStage.topCard);
                }
                else if (of == opponent.rightCenterStage.topCard)
                {
                    if (leftCenterStage.topCard)
                        result.Add(leftCenterStage.topCard);
                }
            }
            else
            {
                // A null `of` is only logged; the method goes on and returns an empty list for
                // Facing.
                Debug.LogError("Trying to get the card facing null");
            }
        }

        // Each backstage slot sits behind two center slots. Left backstage is behind left and
        // middle center, and right backstage is behind right and middle center, on both sides. A
        // card that is not a backstage top card gets an empty list.
        if (loc == GameLocation.InFrontOf)
        {
            if (of == leftBackstage.topCard)
            {
                if (leftCenterStage.topCard)
                    result.Add(leftCenterStage.topCard);
                if (middleCenterStage.topCard)
                    result.Add(middleCenterStage.topCard);
            }

            if (of == rightBackstage.topCard)
            {
                if (rightCenterStage.topCard)
                    result.Add(rightCenterStage.topCard);
                if (middleCenterStage.topCard)
                    result.Add(middleCenterStage.topCard);
            }

            if (of == opponent.leftBackstage.topCard)
            {
                if (opponent.leftCenterStage.topCard)
                    result.Add(opponent.leftCenterStage.topCard);
                if (opponent.middleCenterStage.topCard)
                    result.Add(opponent.middleCenterStage.topCard);
            }

            if (of == opponent.rightBackstage.topCard)
            {
                if (opponent.rightCenterStage.topCard)
                    result.Add(opponent.rightCenterStage.topCard);
                if (opponent.middleCenterStage.topCard)
                    result.Add(opponent.middleCenterStage.topCard);
            }
        }

        // attackingCharacter and battleOpponent are read from the turn player. This player's card
        // comes first either way: attacker then defender on its own turn, and its defending card
        // then the attacker otherwise.
        if (loc == GameLocation.AnyInBattle)
        {
            if (game.turnPlayer == this)
            {
                if (attackingCharacter != null)
                    result.Add(attackingCharacter);

                if (battleOpponent != null)
                    result.Add(battleOpponent);
            }
            else
            {
                if (opponent.battleOpponent != null)
                    result.Add(opponent.battleOpponent);

                if (opponent.attackingCharacter != null)
                    result.Add(opponent.attackingCharacter);
            }
        }

        // InBattle is this player's battling card. It is the attacker on its own turn; otherwise
        // it is the card the opponent is attacking.
        if (loc == GameLocation.InBattle)
        {
            if (game.turnPlayer == this)
            {
                if (attackingCharacter != null)
                    result.Add(attackingCharacter);
            }
            else
            {
                if (opponent.battleOpponent != null)
                    result.Add(opponent.battleOpponent);
            }
        }

        // OpponentInBattle is the other side of the same pair: the defender on this player's turn,
        // the attacker otherwise.
        if (loc == GameLocation.OpponentInBattle)
        {
            if (game.turnPlayer == this)
            {
                if (battleOpponent != null)
                    result.Add(battleOpponent);
            }
            else
            {
                if (opponent.attackingCharacter != null)
                    result.Add(opponent.attackingCharacter);
            }
        }

        if (loc == GameLocation.Marker)
        {
            // Markers are the other cards in the same zone as `of`, so `of` must be non-null here.
            // A slot holding a character and two cards under it yields those two.
            List<DeckCard> markerLocation = of.location.GetContents();
            foreach (DeckCard card in markerLocation)
            {
                if (card != of)
                    result.Add(card);
            }
        }

        if (loc == GameLocation.ScryArea)
        {
            foreach (DeckCard card in scryArea.GetContents())
            {
                result.Add(card);
            }
        }

        if (loc == GameLocation.OpponentScryArea)
        {
            foreach (DeckCard card in opponent.scryArea.GetContents())
            {
                result.Add(card);
            }
        }

        // Revealed merges flipped cards first, then scry-area cards.
        if (loc == GameLocation.Revealed)
        {
            foreach (DeckCard card in flippedCards.GetContents())
            {
                result.Add(card);
            }

            foreach (DeckCard card in scryArea.GetContents())
            {
                result.Add(card);
            }
        }

        if (loc == GameLocation.OpponentRevealed)
        {
            foreach (DeckCard card in opponent.flippedCards.GetContents())
            {
                result.Add(card);
            }

            foreach (DeckCard card in opponent.scryArea.GetContents())
            {
                result.Add(card);
            }
        }

        // Recurses once per card on either stage through the Marker case, so the result holds the
        // markers under every character on both sides.
        if (loc == GameLocation.AllMarkers)
        {
            List<DeckCard> stageCards = GetCardsInLocation(GameLocation.AnyStage);
            foreach (DeckCard card in stageCards)
            {
                foreach (DeckCard marker in GetCardsInLocation(GameLocation.Marker, card))
                {
                    result.Add(marker);
                }
            }
        }

        if (loc == GameLocation.Trigger)
        {
            // Trigger always reads the turn player's trigger zone, whichever player this method is
            // called on.
            foreach (DeckCard card in game.turnPlayer.trigger.GetContents())
            {
                result.Add(card);
            }
        }

        return result;
    }

    /// <summary>
    /// Checks clock cards first, then level cards, and returns on the first match. With both zones
    /// empty the answer is false.
    /// </summary>
    public bool HasColor(CardColor color)
    {
        List<DeckCard> clockCards = clock.GetContents();

        foreach (DeckCard card in clockCards)
        {
            if (card.GetColor() == color)
                return true;
        }

        List<DeckCard> levelCards = levelZone.GetContents();

        foreach (DeckCard card in levelCards)
        {
            if (card.GetColor() == color)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Works the other way from HasColor: for each clock or level card it asks `card` whether it is
    /// that card's color through IsColor. It is true as soon as one color fits, and false when both
    /// zones are empty.
    /// </summary>
    public bool HasMatchingColor(DeckCard card)
    {
        List<DeckCard> clockCards = clock.GetContents();

        foreach (DeckCard c in clockCards)
        {
            if (card.IsColor(c.GetColor()))
                return true;
        }

        List<DeckCard> levelCards = levelZone.GetContents();

        foreach (DeckCard c in levelCards)
        {
            if (card.IsColor(c.GetColor()))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Applied effects are recomputed for every card before the per-card UpdateStats calls. Stats
    /// are then refreshed for the climax top card, both stages, the opponent's hand, this hand and
    /// this memory; other zones are not touched.
    /// </summary>
    public void UpdateStageStats()
    {
        foreach (DeckCard card in myCards)
        {

        }
        DeckCard.UpdateAppliedEffectsForAllCards(game);
        if (climax.topCard != null)
            climax.topCard.UpdateStats();
        foreach (DeckCard card in GetCardsInLocation(GameLocation.AnyStage))
        {
            card.UpdateStats();
        }

        foreach (DeckCard card in GetCardsInLocation(GameLocation.OpponentHand))
        {
            card.UpdateStats();
        }

        foreach (DeckCard card in GetCardsInLocation(GameLocation.Hand))
        {
            card.UpdateStats();
        }

        foreach (DeckCard card in GetCardsInLocation(GameLocation.Memory))
        {
            card.UpdateStats();
        }
    }

    /// <summary>
    /// The question coroutines wait on answeringQuestion. Clearing it here releases that wait, so
    /// the answer has to be stored in the same call.
    /// </summary>
    public void YesButtonClicked()
    {
        NetworkansweringQuestion = false;
        yesNoAnswer = true;
    }

    public void NoButtonClicked()
    {
        NetworkansweringQuestion = false;
        yesNoAnswer = false;
    }

    /// <summary>
    /// `choice` is stored as given; no bounds check against the number of choices happens here.
    /// </summary>
    public void MultipleChoiceButtonClicked(int choice)
    {
        NetworkansweringQuestion = false;
        multipleChoiceAnswer = choice;
        Debug.Log("multiple choice answer " + choice);
    }

    /// <summary>
    /// The result is left in yesNoAnswer for the caller to read after yielding on this coroutine,
    /// as PhaseChangeConfirmation does. An AI answers at once, and with no aiSettings it answers
    /// yes after a warning. A human with obviousYes set skips the prompt and gets yes when the
    /// ask-before-optional preference is off. Online that preference comes from myNetworkPlayer;
    /// offline it comes from the UI toggle.
    /// </summary>
    public IEnumerator AskYesNoQuestion(string question, DeckCard card = null, AIChoiceSettings aiSettings = null, List<DeckCard> targets = null, CardEffect effect = null, bool obviousYes = false)
    {
        // A call while not busy is only logged; the question is still asked.
        if (!busy)
        {
            Debug.Log("Was not busy during AskYesNoQuestion");
        }
        if (isAI)
        {
            if (aiSettings != null)
                yesNoAnswer = ai.AnswerYesNoQuestion(card, aiSettings, targets, effect);
            else
            {
                Debug.LogWarning("No AI settings provided for AskYesNoQuestion");
                yesNoAnswer = true;
            }
        }
        else
        {
            if (game.gameMode == GameManager.GameMode.Online)
            {
                if (obviousYes && !myNetworkPlayer.askBeforeOptionalDraw)
                {
                    yesNoAnswer = true;
                    yield break;
                }
                // The flag is raised before the prompt goes out, so the WaitUntil below does not
                // pass at once. It stays set until a Yes or No handler clears it.
                NetworkansweringQuestion = true;
                myNetworkPlayer.Target_AskYesNoQuestion(question);
                playSoundHandler(2);
                yield return new WaitUntil(() => answeringQuestion == false);
            }
            else
            {
                if (obviousYes && !ui.askBeforeOptionalToggle.isOn)
                {
                    yesNoAnswer = true;
                    yield break;
                }
                NetworkansweringQuestion = true;
                ui.AskYesNoQuestion(question);
                playSoundHandler(2);
                yield return new WaitUntil(() => answeringQuestion == false);
            }
        }
    }

    /// <summary>
    /// The answer is left in multipleChoiceAnswer as a zero-based index. An AI receives
    /// choices.Length so it can pick within range, so choices must be non-null. A human starts from
    /// 0, which stays the answer if the handler is never given another value.
    /// </summary>
    public IEnumerator AskMultipleChoiceQuestion(string question, string[] choices, DeckCard card, AIChoiceSettings choiceSettings, List<DeckCard> targets = null, CardEffect effect = null)
    {
        if (isAI)
        {
            multipleChoiceAnswer = ai.AnswerMultipleChoiceQuestion(card, choiceSettings, targets, effect, choices.Length);
        }
        else
        {
            multipleChoiceAnswer = 0;

            Debug.Log("Question: " + question);
            NetworkansweringQuestion = true;

            if (game.gameMode == GameManager.GameMode.Online)
            {
                myNetworkPlayer.Target_AskMultipleChoiceQuestion(question, choices);
                playSoundHandler(2);
                yield return new WaitUntil(() => answeringQuestion == false);
            }
            else
            {
                ui.AskMultipleChoiceQuestion(question, choices);
                playSoundHandler(2);
                yield return new WaitUntil(() => answeringQuestion == false);

            }

            Debug.Log("Answer: " + multipleChoiceAnswer);
        }
    }

    /// <summary>
    /// Maps a location that names exactly one zone to that CardZone. The BottomOf* values map to
    /// the same zone as their plain form. Broad values such as Stage, AnyStage, BackStage or
    /// CenterStage fall to the exception at the end.
    /// </summary>
    public CardZone GetZone(GameLocation loc, DeckCard of = null)
    {
        if (loc == GameLocation.Climax)
            return climax;
        else if (loc == GameLocation.Clock || loc == GameLocation.BottomOfClock)
            return clock;
        else if (loc == GameLocation.Deck || loc == GameLocation.BottomOfDeck)
            return deck;
        else if (loc == GameLocation.Facing)
        {
            // Unlike GetCardsInLocation, Facing here compares the zone `of` sits in, so `of` must
            // be non-null. The mapping is the same mirror: own left to opponent right, middle to
            // middle, right to left.
            if (of.location == leftCenterStage)
                return opponent.rightCenterStage;
            else if (of.location == middleCenterStage)
                return opponent.middleCenterStage;
            else if (of.location == rightCenterStage)
                return opponent.leftCenterStage;
            else if (of.location == opponent.leftCenterStage)
                return rightCenterStage;
            else if (of.location == opponent.middleCenterStage)
                return middleCenterStage;
            else if (of.location == opponent.rightCenterStage)
                return leftCenterStage;
            return null; //Facing Card Not Found
        }
        else if (loc == GameLocation.Hand)
            return hand;
        else if (loc == GameLocation.LeftBackStage)
            return leftBackstage;
        else if (loc == GameLocation.LeftCenterStage)
            return leftCenterStage;
        else if (loc == GameLocation.Level)
            return levelZone;
        else if (loc == GameLocation.Memory)
            return memory;
        else if (loc == GameLocation.MiddleCenterStage)
            return middleCenterStage;
        else if (loc == GameLocation.OpponentClock || loc == GameLocation.BottomOfOpponentClock)
            return opponent.clock;
        else if (loc == GameLocation.OpponentDeck || loc == GameLocation.BottomOfOpponentDeck)
            return opponent.deck;
        else if (loc == GameLocation.OpponentHand)
            return opponent.hand;
        else if (loc == GameLocation.OpponentLevel)
            return opponent.levelZone;
        else if (loc == GameLocation.OpponentMemory)
            return opponent.memory;
        else if (loc == GameLocation.OpponentMiddleCenterStage)
            return opponent.middleCenterStage;
        else if (loc == GameLocation.OpponentRightCenterStage)
            return opponent.rightCenterStage;
        else if (loc == GameLocation.OpponentLeftCenterStage)
            return opponent.leftCenterStage;
        else if (loc == GameLocation.OpponentRevealed)
            return opponent.flippedCards;
        else if (loc == GameLocation.OpponentStock || loc == GameLocation.BottomOfOpponentStock)
            return opponent.stock;
        else if (loc == GameLocation.OpponentWaitingRoom)
            return opponent.waitingRoom;
        else if (loc == GameLocation.Revealed)
            return flippedCards;
        else if (loc == GameLocation.RightBackStage)
            return rightBackstage;
        else if (loc == GameLocation.RightCenterStage)
            return rightCenterStage;
        else if (loc == GameLocation.Stock || loc == GameLocation.BottomOfStock)
            return stock;
        else if (loc == GameLocation.WaitingRoom)
            return waitingRoom;
        else if (loc == GameLocation.Marker)
            return of.location;
        else if (loc == GameLocation.ScryArea)
            return scryArea;
        else if (loc == GameLocation.OpponentScryArea)
            return opponent.scryArea;
        else if (loc == GameLocation.OpponentClimax)
            return opponent.climax;
        else
        {
            // Reached by every broad or relational value that has no single zone, including
            // InFrontOf, AnyInBattle and Trigger.
            throw new System.ArgumentException(loc + " is not a single location.");
        }
    }

    /// <summary>
    /// Adds hand.CountCard to the count of cards on this player's own five stage slots whose
    /// identity is the same card. With two copies in hand and one on center stage the result is 3.
    /// </summary>
    public int CountCardInHandAndStage(WeissCard id)
    {
        int result = hand.CountCard(id);
        foreach (DeckCard card in GetCardsInLocation(GameLocation.Stage))
        {
            if (card.GetIdentity().SameCard(id))
                result++;
        }

        return result;
    }

    /// <summary>
    /// Runs one timing point for this player. It drops player effects that expire at this timing,
    /// then checks auto effects on stage cards, the top clock card, memory cards and qualifying
    /// waiting-room cards. On StartMainPhase it runs clock shift checks. Last, it fires or cancels
    /// scheduled effects whose labels match.
    /// </summary>
    public void CheckTimingForAll(AutoEffectLabel timing, DeckCard otherCard = null, string[] stringParam = null, int value = 0, CardEffect triggeringEffect = null)
    {
        // Iterates over a snapshot so that entries can be removed from the live list during the
        // loop.
        foreach (EffectAppliedToPlayer e in effectsAppliedToPlayer.ToArray())
        {
            if (e.expirationTiming == timing)
            {
                effectsAppliedToPlayer.Remove(e);
            }
        }

        foreach (DeckCard card in GetCardsInLocation(GameLocation.Stage))
        {
            // For the "other character" timings, the card that caused the event is skipped, so it
            // does not answer its own event as if it were another card.
            if (card == otherCard)
            {
                if (timing == AutoEffectLabel.OnOtherCharacterAttacks || timing == AutoEffectLabel.OnOtherPlacedOnStageFromHand)
                    continue;

                if (timing == AutoEffectLabel.OnOtherPlacedOnStageFromMemory
                    || timing == AutoEffectLabel.OnOtherPlacedOnStageFromWaitingRoom
                    || timing == AutoEffectLabel.OnOtherReversed
                    || timing == AutoEffectLabel.OnOtherSentFromStageToWaitingRoom
                    || timing == AutoEffectLabel.OnOtherOpponentReversed
                    || timing == AutoEffectLabel.OnOtherFrontalAttacked
                    || timing == AutoEffectLabel.OnOtherAttacked
                    || timing == AutoEffectLabel.OnOtherPlacedOnStageFromClock
                    || timing == AutoEffectLabel.OnOtherPlacedOnStageFromLevel
                    || timing == AutoEffectLabel.OnOtherPlacedOnStageFromDeck
                    || timing == AutoEffectLabel.OnOtherPlacedBy
                    || timing == AutoEffectLabel.OnOtherSentFromStageToElsewhere
                    || timing == AutoEffectLabel.OnOtherSentFromStageToClock
                    || timing == AutoEffectLabel.OnOtherPlayedNormally
                    || timing == AutoEffectLabel.OnOtherRest
                    || timing == AutoEffectLabel.OnOtherStand)
                    continue;
            }
            card.CheckForAutoEffects(timing, otherCard, stringParam, value);
        }
        if (clock.topCard)
            clock.topCard.CheckForAutoEffects(timing, otherCard, stringParam, value);

        foreach (DeckCard card in GetCardsInLocation(GameLocation.Memory))
        {
            card.CheckForAutoEffects(timing, otherCard, stringParam, value);
        }

        foreach (DeckCard card in GetCardsInLocation(GameLocation.WaitingRoom))
        {
            // The check runs once for each qualifying effect. A card with two Auto effects marked
            // to work from the waiting room gets two calls; a card with none gets no call.
            foreach (CardEffect e in card.GetIdentity().cardEffectList)
            {
                if (e.autoActivatesInWaitingRoom && e.category == CardEffectCategory.Auto)
                    card.CheckForAutoEffects(timing, otherCard, stringParam, value);
            }
        }

        if (timing == AutoEffectLabel.StartMainPhase)
        {
            foreach (DeckCard card in clock.GetContents())
            {
                card.CheckForShiftEffect();
            }
        }

        // On a label match, an effect with no targets queues one action for its owner. A perTarget
        // effect queues one action per target, passing otherCard, or the owner when otherCard is
        // null. Otherwise one action carries the whole target list. A matched entry is removed
        // unless dontCancelOnActivation is set, and even then it goes when this timing is its
        // cancelTiming. An unmatched entry is removed only at its cancelTiming, without firing.
        foreach (ScheduledEffect schedule in scheduledEffects.ToArray())
        {
            if (schedule.effect.HasLabel(timing))
            {
                if (schedule.targets.Count == 0)
                {
                    game.QueueAction(schedule.effect, this, schedule.effectOwner, EffectSpeedType.Normal, otherCard);
                }
                else if (schedule.perTarget)
                {
                    foreach (DeckCard target in schedule.targets)
                    {
                        game.QueueAction(schedule.effect, this, target, EffectSpeedType.Normal, (otherCard == null) ? schedule.effectOwner : otherCard);
                    }

                }
                else
                {
                    game.QueueAction(schedule.effect, this, schedule.effectOwner, EffectSpeedType.Normal, otherCard, schedule.targets);
                }
                if (!schedule.dontCancelOnActivation || timing == schedule.cancelTiming)
                    scheduledEffects.Remove(schedule);

            }
            else if (timing == schedule.cancelTiming)
            {
                scheduledEffects.Remove(schedule);
            }
        }
    }

    /// <summary>
    /// Only this player's five stage slots have a location here; opponent slots and every other
    /// zone throw.
    /// </summary>
    public GameLocation ZoneToLocation(CardZone slot)
    {
        if (slot == leftCenterStage)
            return GameLocation.LeftCenterStage;

        if (slot == middleCenterStage)
            return GameLocation.MiddleCenterStage;

        if (slot == rightCenterStage)
            return GameLocation.RightCenterStage;

        if (slot == leftBackstage)
            return GameLocation.LeftBackStage;

        if (slot == rightBackstage)
            return GameLocation.RightBackStage;

        throw new Exception("ZoneToLocation cannot be used on this zone");
    }

    public ScheduledEffect ScheduleEffect(CardEffect eff, DeckCard effectOwner, List<DeckCard> targets)
    {
        // The targets are copied into a new list, so later changes to the caller's list and
        // removals made by RemoveScheduledEffectsForCard do not reach each other. `targets` must
        // be non-null.
        ScheduledEffect result = new ScheduledEffect(eff, effectOwner, new List<DeckCard>(targets.ToArray()));
        scheduledEffects.Add(result);

        return result;
    }

    /// <summary>
    /// Counts entries of myCards whose name matches cardName without regard to case. It does not
    /// look at which zone a card is in.
    /// </summary>
    public int CountInstancesInDeck(string cardName)
    {
        int count = 0;
        foreach (DeckCard card in myCards)
        {
            if (card.name.ToLower() == cardName.ToLower())
                count++;
        }

        return count;
    }

    /// <summary>
    /// Empty slots are listed backstage first (left, right), then center (left, middle, right); a
    /// slot counts as open when its size is 0.
    /// </summary>
    public List<CardZone> GetOpenStagePositions()
    {
        List<CardZone> zones = new List<CardZone>();
        if (leftBackstage.size == 0)
            zones.Add(leftBackstage);

        if (rightBackstage.size == 0)
            zones.Add(rightBackstage);

        if (leftCenterStage.size == 0)
            zones.Add(leftCenterStage);

        if (middleCenterStage.size == 0)
            zones.Add(middleCenterStage);

        if (rightCenterStage.size == 0)
            zones.Add(rightCenterStage);

        return zones;
    }

    public List<CardZone> GetOpenCenterStagePositions()
    {
        List<CardZone> zones = new List<CardZone>();

        if (leftCenterStage.size == 0)
            zones.Add(leftCenterStage);

        if (middleCenterStage.size == 0)
            zones.Add(middleCenterStage);

        if (rightCenterStage.size == 0)
            zones.Add(rightCenterStage);

        return zones;
    }

    /// <summary>
    /// The phase button is sent enabled only when the player is neither busy nor has a search open.
    /// Only the server sends it, and only in online mode; offline this does nothing.
    /// </summary>
    private void UpdateBusyAndSearchOpen()
    {
        if (game.gameMode == GameManager.GameMode.Online)
        {
            if (isServer)
                myNetworkPlayer.Target_SetPhaseButtonEnabled(!busy && !searchOpen);
        }
    }

    /// <summary>
    /// During the attack phase, a standing character on this player's center stage makes the phase
    /// change wait for a yes. The player is busy while the question is open. In any other phase, or
    /// with no standing center character, the phase changes at once.
    /// </summary>
    public IEnumerator PhaseChangeConfirmation()
    {
        if (game.phase == Phase.Attack)
        {
            bool standingCharacter = false;
            foreach (DeckCard card in GetCardsInLocation(GameLocation.CenterStage))
            {
                if (card.position == CardPosition.Standing)
                    standingCharacter = true;
            }

            if (standingCharacter)
            {
                busy = true;
                // No AI settings are passed, so an AI player answering this would get the default
                // yes with a warning.
                yield return StartCoroutine(AskYesNoQuestion("You still have standing characters on your center stage.  Are you sure you want to end your attack phase?", null, null, null, null));
                busy = false;
                if (yesNoAnswer)
                    ChangePhaseButtonClicked();
                yield break;
            }
        }
        ChangePhaseButtonClicked();
    }

    /// <summary>
    /// Clears the shared selection list and the selected flag on every card of both players.
    /// </summary>
    public void ClearSelectedCards()
    {
        selectedCards.Clear();

        foreach (DeckCard card in myCards)
        {
            card.selected = false;
        }

        foreach (DeckCard card in opponent.myCards)
        {
            card.selected = false;
        }
    }

    /// <summary>
    /// Candidates are listed as left, middle and right center, then left and right backstage. With
    /// emptyOnly, only slots of size 0 are kept. With allowImmovable false, occupied slots whose
    /// top card fails the "CanMove" test against effectOwner are removed, while empty slots stay.
    /// For example, all center slots with a middle card that cannot move gives left and right.
    /// </summary>
    public List<CardZone> GetStageSlots(bool emptyOnly, bool allowCenterStage, bool allowBackstage, bool allowImmovable = true, DeckCard effectOwner = null)
    {
        List<CardZone> results = new List<CardZone>();

        if (allowCenterStage)
        {
            if (!emptyOnly || leftCenterStage.size == 0)
                results.Add(leftCenterStage);
            if (!emptyOnly || middleCenterStage.size == 0)
                results.Add(middleCenterStage);
            if (!emptyOnly || rightCenterStage.size == 0)
                results.Add(rightCenterStage);
        }
        if (allowBackstage)
        {
            if (!emptyOnly || leftBackstage.size == 0)
                results.Add(leftBackstage);
            if (!emptyOnly || rightBackstage.size == 0)
                results.Add(rightBackstage);
        }

        if (!allowImmovable)
        {
            foreach (CardZone s in results.ToArray())
            {
                if (s.topCard && !s.topCard.TestIfStatement("CanMove", effectOwner))
                    results.Remove(s);
            }
        }

        return results;
    }

    /// <summary>
    /// Drops scheduled effects owned by `card` when they cancel once their owner leaves the stage.
    /// For effects that cancel once a target leaves, it removes `card` from their targets.
    /// Afterwards `card` is removed from rememberedTargets of cards on both stages and in both
    /// memories, as seen from the card's owner.
    /// </summary>
    public void RemoveScheduledEffectsForCard(DeckCard card)
    {
        foreach (ScheduledEffect effect in scheduledEffects.ToArray())
        {
            if (effect.cancelIfOwnerLeavesStage && card == effect.effectOwner)
                scheduledEffects.Remove(effect);
            if (effect.cancelIfTargetLeavesStage && effect.targets.Contains(card))
            {
                effect.targets.Remove(card);
                // A targeted effect left with no targets is removed. Otherwise CheckTimingForAll
                // would treat it as untargeted and queue it once for its owner.
                if (effect.targets.Count == 0)
                    scheduledEffects.Remove(effect);
            }
        }
        // AnyStage from the owner's side covers both stages, and the next two loops cover both
        // memories.
        foreach (DeckCard thatCard in card.Networkowner.GetCardsInLocation(GameLocation.AnyStage))
        {
            if (thatCard.rememberedTargets != null)
                thatCard.rememberedTargets.Remove(card);
        }
        foreach (DeckCard thatCard in card.Networkowner.GetCardsInLocation(GameLocation.Memory))
        {
            if (thatCard.rememberedTargets != null)
                thatCard.rememberedTargets.Remove(card);
        }
        foreach (DeckCard thatCard in card.Networkowner.GetCardsInLocation(GameLocation.OpponentMemory))
        {
            if (thatCard.rememberedTargets != null)
                thatCard.rememberedTargets.Remove(card);
        }
    }
}
