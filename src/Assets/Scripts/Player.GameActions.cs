/*
 * Handles the rules actions a player takes during a match. Card moves are turned into triggers
 * through CheckTimingForCardMovement. Applied effects are gathered from stage, memory, the top
 * clock card and player-level effects. Messages and visuals go to the network player when online,
 * or to the local UI otherwise. The coroutines for damage, level-up, refresh, drawing, paying
 * stock, climaxes, brainstorm, act, backup and event chain through yield return StartCoroutine, so
 * each card move and check finishes before the next begins. They share state such as busy,
 * sentCard, selectedCards and brainstormedCards.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Mirror;
using UnityEngine;

public partial class Player : NetworkBehaviour
{
    /// <summary>
    /// Fires automatic-effect timings for one card move. Nothing fires when the card stays in the
    /// same zone or the source zone is null. Most branches compare against this player's own zones,
    /// so the caller should be the player whose zones are involved.
    /// </summary>
    public void CheckTimingForCardMovement(DeckCard card, CardZone from, CardZone to)
    {
        if (from != to && from != null)
        {
            string fromName = from.GetLocationName();
            string toName = to.GetLocationName();
            // An empty location name on either side skips only the generic A-to-B triggers; the
            // zone-specific checks below still run.
            if (fromName != "" && toName != "")
            {
                // The generic move labels go to the card's owner and the owner's opponent rather
                // than to this player, and the card itself is also checked; both zone names travel
                // as a two-item array such as { fromName, toName }.
                card.owner.CheckTimingForAll(AutoEffectLabel.OnCardSentFromAToB, card, new string[] { fromName, toName }, 0, null);
                card.owner.opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentCardSentFromAToB, card, new string[] { fromName, toName }, 0, null);
                card.CheckForAutoEffects(AutoEffectLabel.OnSentFromAToB, null, new string[] { fromName, toName }, 0);
            }
            // A move from hand to clock satisfies both this branch and the next, so both labels
            // fire for it.
            if (to == clock)
            {
                CheckTimingForAll(AutoEffectLabel.WhenCardEntersClock, card, null, 0, null);
            }
            if (to == clock && from == hand)
            {
                CheckTimingForAll(AutoEffectLabel.OnCardSentFromHandToClock, card, null, 0, null);
            }
            if (to == hand && from == waitingRoom)
            {
                CheckTimingForAll(AutoEffectLabel.OnCardSentFromWaitingRoomToHand, card, null, 0, null);
                opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentCardSentFromWaitingRoomToHand, card, null, 0, null);
            }
            if (to == waitingRoom && from == clock)
            {
                CheckTimingForAll(AutoEffectLabel.OnCardSentFromClockToWaitingRoom, card, null, 0, null);
                opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentCardSentFromClockToWaitingRoom, card, null, 0, null);
            }
            if (to == levelZone)
            {
                CheckTimingForAll(AutoEffectLabel.OnCardEntersLevel, card, null, 0, null);
            }
            // Either player's climax reaching that player's own waiting room counts, and both
            // players are checked with the same label.
            if ((to == waitingRoom && from == climax) || (to == opponent.waitingRoom && from == opponent.climax))
            {
                CheckTimingForAll(AutoEffectLabel.OnClimaxSentToWaitingRoom, card, null, 0, null);
                opponent.CheckTimingForAll(AutoEffectLabel.OnClimaxSentToWaitingRoom, card, null, 0, null);
            }
        }
    }

    /// <summary>
    /// Stops at the first match, searching in this order: stage cards, memory cards, the top clock
    /// card only, then player-level effects. Returns false when nothing matches.
    /// </summary>
    public bool CheckForAppliedEffect(AppliedEffectType effectType)
    {
        foreach (DeckCard card in GetCardsInLocation(GameLocation.Stage))
        {
            if (card.HasAppliedEffect(effectType))
            {
                return true;
            }
        }
        foreach (DeckCard card in GetCardsInLocation(GameLocation.Memory))
        {
            if (card.HasAppliedEffect(effectType))
            {
                return true;
            }
        }
        // The size check keeps topCard from being read on an empty clock; cards below the top are
        // never examined.
        if (clock.size > 0 && clock.topCard.HasAppliedEffect(effectType))
        {
            return true;
        }
        foreach (EffectAppliedToPlayer playerEffect in effectsAppliedToPlayer)
        {
            if (playerEffect.appliedEffect.effectType == effectType)
            {
                // An empty condition makes the effect unconditional; otherwise the effect's owner
                // card evaluates the condition.
                if (playerEffect.condition == "" || playerEffect.effectOwner.TestIfStatement(playerEffect.condition, playerEffect.effectOwner, null, null, null))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Counts effects of one type from the same sources as CheckForAppliedEffect, including extra
    /// effects that skip ignoredEffects. With totalAmounts each card effect adds its amount,
    /// otherwise it adds 1. Example: stage effects of amount 2 and 3 give 5 with totalAmounts and 2
    /// without.
    /// </summary>
    public int CountAppliedEffect(AppliedEffectType effectType, List<CardEffect> ignoredEffects, bool totalAmounts)
    {
        int count = 0;
        foreach (DeckCard card in GetCardsInLocation(GameLocation.Stage))
        {
            foreach (AppliedEffect effect in card.appliedEffects)
            {
                if (effect.effectType == effectType)
                {
                    count += totalAmounts ? effect.amount : 1;
                }
            }
            foreach (AppliedEffect effect in card.GetExtraAppliedEffects(ignoredEffects, DeckCard.GetAppliedType.AllEffects))
            {
                if (effect.effectType == effectType)
                {
                    count += totalAmounts ? effect.amount : 1;
                }
            }
        }
        foreach (DeckCard card in GetCardsInLocation(GameLocation.Memory))
        {
            foreach (AppliedEffect effect in card.appliedEffects)
            {
                if (effect.effectType == effectType)
                {
                    count += totalAmounts ? effect.amount : 1;
                }
            }
            foreach (AppliedEffect effect in card.GetExtraAppliedEffects(ignoredEffects, DeckCard.GetAppliedType.AllEffects))
            {
                if (effect.effectType == effectType)
                {
                    count += totalAmounts ? effect.amount : 1;
                }
            }
        }
        // The top clock card's own and extra effects are scanned only when HasAppliedEffect
        // reports the type for that card.
        if (clock.size > 0 && clock.topCard.HasAppliedEffect(effectType))
        {
            foreach (AppliedEffect effect in clock.topCard.appliedEffects)
            {
                if (effect.effectType == effectType)
                {
                    count += totalAmounts ? effect.amount : 1;
                }
            }
            foreach (AppliedEffect effect in clock.topCard.GetExtraAppliedEffects(ignoredEffects, DeckCard.GetAppliedType.AllEffects))
            {
                if (effect.effectType == effectType)
                {
                    count += totalAmounts ? effect.amount : 1;
                }
            }
        }
        foreach (EffectAppliedToPlayer playerEffect in effectsAppliedToPlayer)
        {
            if (playerEffect.appliedEffect.effectType == effectType)
            {
                if (playerEffect.condition == "" || playerEffect.effectOwner.TestIfStatement(playerEffect.condition, playerEffect.effectOwner, null, null, null))
                {
                    // Player-level effects always add their amount, even when totalAmounts is
                    // false.
                    count += playerEffect.appliedEffect.amount;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Single-type convenience form that wraps the type in a one-element array.
    /// </summary>
    public void GetAllAppliedEffectsOfType(AppliedEffectType effectType, List<CardEffect> ignoredEffects, out List<DeckCard> effectOwners, out List<AppliedEffect> effects, DeckCard.GetAppliedType appliedType = DeckCard.GetAppliedType.AllEffects)
    {
        GetAllAppliedEffectsOfType(new AppliedEffectType[] { effectType }, ignoredEffects, out effectOwners, out effects, appliedType);
    }

    /// <summary>
    /// Fills two parallel lists in which effectOwners[i] carries effects[i]. A card with several
    /// matching effects appears once per effect. appliedType filters only the extra effects; each
    /// card's base appliedEffects are always included.
    /// </summary>
    public void GetAllAppliedEffectsOfType(AppliedEffectType[] effectTypes, List<CardEffect> ignoredEffects, out List<DeckCard> effectOwners, out List<AppliedEffect> effects, DeckCard.GetAppliedType appliedType = DeckCard.GetAppliedType.AllEffects)
    {
        effectOwners = new List<DeckCard>();
        effects = new List<AppliedEffect>();
        // Copied into a list so each effect can be tested with Contains against every requested
        // type.
        List<AppliedEffectType> types = new List<AppliedEffectType>(effectTypes);
        foreach (DeckCard card in GetCardsInLocation(GameLocation.Stage))
        {
            foreach (AppliedEffect effect in card.appliedEffects)
            {
                if (types.Contains(effect.effectType))
                {
                    effectOwners.Add(card);
                    effects.Add(effect);
                }
            }
            foreach (AppliedEffect effect in card.GetExtraAppliedEffects(ignoredEffects, appliedType))
            {
                if (types.Contains(effect.effectType))
                {
                    effectOwners.Add(card);
                    effects.Add(effect);
                }
            }
        }
        foreach (DeckCard card in GetCardsInLocation(GameLocation.Memory))
        {
            foreach (AppliedEffect effect in card.appliedEffects)
            {
                if (types.Contains(effect.effectType))
                {
                    effectOwners.Add(card);
                    effects.Add(effect);
                }
            }
            foreach (AppliedEffect effect in card.GetExtraAppliedEffects(ignoredEffects, appliedType))
            {
                if (types.Contains(effect.effectType))
                {
                    effectOwners.Add(card);
                    effects.Add(effect);
                }
            }
        }
        // Unlike the counting method, the top clock card is scanned whenever the clock holds any
        // card.
        if (clock.size > 0)
        {
            foreach (AppliedEffect effect in clock.topCard.appliedEffects)
            {
                if (types.Contains(effect.effectType))
                {
                    effectOwners.Add(clock.topCard);
                    effects.Add(effect);
                }
            }
            foreach (AppliedEffect effect in clock.topCard.GetExtraAppliedEffects(ignoredEffects, appliedType))
            {
                if (types.Contains(effect.effectType))
                {
                    effectOwners.Add(clock.topCard);
                    effects.Add(effect);
                }
            }
        }
        foreach (EffectAppliedToPlayer playerEffect in effectsAppliedToPlayer)
        {
            if (types.Contains(playerEffect.appliedEffect.effectType))
            {
                if (playerEffect.condition == "" || playerEffect.effectOwner.TestIfStatement(playerEffect.condition, playerEffect.effectOwner, null, null, null))
                {
                    // For player-level effects the recorded owner is the card that granted the
                    // effect.
                    effectOwners.Add(playerEffect.effectOwner);
                    effects.Add(playerEffect.appliedEffect);
                }
            }
        }
    }

    /// <summary>
    /// Resets this player for a new match: destroys the card objects, clears each child zone and
    /// halts its coroutines, then empties the lists and counters and sets the flags back to false.
    /// </summary>
    public void ClearDataForRematch()
    {
        // Iterates a copy of myCards, so the list is not enumerated directly while its cards are
        // destroyed; it is cleared further down.
        foreach (DeckCard card in myCards.ToArray())
        {
            Destroy(card.gameObject);
        }
        foreach (CardZone zone in gameObject.GetComponentsInChildren<CardZone>())
        {
            zone.ClearDataForRematch();
            zone.StopAllCoroutines();
        }
        scheduledEffects.Clear();
        penaltyPending = false;
        myCards.Clear();
        Network_busy = false;
        Network_searchOpen = false;
        selectedCards.Clear();
        cardChoiceOptions.Clear();
        NetworkmakingChoice = false;
        NetworkchoiceFailed = false;
        NetworkchoiceUsingDeckViewer = false;
        NetworkchoosingSlot = false;
        NetworkansweringQuestion = false;
        attackingCharacter = null;
        battleOpponent = null;
        extraTurns = 0;
        encoreBlockedCount = 0;
        eventsBlockedCount = 0;
        actBlockedCount = 0;
        climaxBlocked = false;
        knownCardsInDeck.Clear();
        clicksLocked = false;
        NetworkactionListOpen = false;
        cardsRestedToPayTheCost.Clear();
        cardsSentToPayTheCost.Clear();
        effectsAppliedToPlayer.Clear();
        levelRecord.Clear();
    }

    public int GetMaxHandSize()
    {
        // Base hand size of 7 plus matching card effects counted one each. Example: two stage
        // cards with the effect give 9.
        return 7 + CountAppliedEffect(AppliedEffectType.IncreaseMaxHandSize, null, false);
    }

    /// <summary>
    /// Online, the text goes to this player's client through the network player; offline, it goes
    /// to the local UI if one exists, and is dropped otherwise.
    /// </summary>
    public void SetMessage(string msg)
    {
        if (game.gameMode == GameManager.GameMode.Online)
        {
            myNetworkPlayer.Target_SetUIMessage(msg);
            return;
        }
        if (ui)
        {
            ui.SetMessage(msg);
        }
    }

    /// <summary>
    /// AI players never get the prompt. In computer mode the local toggle decides, online the
    /// network player's askToEncoreOverplay does, and any other mode yields false.
    /// </summary>
    public bool EncoreOverplayBoxIsChecked()
    {
        if (isAI)
        {
            return false;
        }
        if (game.gameMode == GameManager.GameMode.Computer)
        {
            return ui.encoreOverlayToggle.isOn;
        }
        return game.gameMode == GameManager.GameMode.Online && myNetworkPlayer && myNetworkPlayer.askToEncoreOverplay;
    }

    /// <summary>
    /// An empty file name counts as success and loads nothing. A missing file returns false and
    /// leaves cardSleeveTexture unchanged.
    /// </summary>
    public bool LoadLocalSleeveTexture(string fileName)
    {
        if (fileName == "")
        {
            return true;
        }
        string path = Application.streamingAssetsPath + "/Sleeves/" + fileName;
        if (File.Exists(path))
        {
            byte[] data = File.ReadAllBytes(path);
            // The 2x2 size is only a starting size; LoadImage replaces it with the image's own
            // dimensions.
            cardSleeveTexture = new Texture2D(2, 2);
            cardSleeveTexture.LoadImage(data);
            Debug.Log("Loaded sleeve texture " + path);
            return true;
        }
        Debug.LogWarning("unable to load sleeve texture " + path);
        return false;
    }

    /// <summary>
    /// Builds the opponent's sleeve texture from received bytes and puts it on every DeckCard not
    /// owned by this player. Any exception shows an error with the byte count and sets the opponent
    /// texture to null.
    /// </summary>
    public void LoadSleeveTextureFromOpponent(byte[] rawData)
    {
        try
        {
            opponent.cardSleeveTexture = new Texture2D(2, 2);
            opponent.cardSleeveTexture.LoadImage(rawData);
            Debug.Log("Got sleeve data image from opponent");
            foreach (DeckCard card in FindObjectsOfType<DeckCard>())
            {
                if (card.owner != this)
                {
                    card.ApplyBackTexture(opponent.cardSleeveTexture);
                }
            }
        }
        catch
        {
            MainMenuSingleton.instance.ErrorMessage("Received bad sleeve data from opponent. " + rawData.Length + " bytes");
            Debug.Log("Received bad sleeve data from opponent.");
            opponent.cardSleeveTexture = null;
        }
    }

    /// <summary>
    /// Online, the cards are sent as an array, so cards must not be null on that path; offline, a
    /// missing UI drops the message.
    /// </summary>
    public void InGameMessage(string txt, List<DeckCard> cards)
    {
        if (game.gameMode == GameManager.GameMode.Online)
        {
            Debug.Log("In Game Message: " + txt);
            myNetworkPlayer.Target_InGameMessage(txt, cards.ToArray());
            return;
        }
        if (ui != null)
        {
            ui.InGameMessage(txt, cards);
        }
    }

    public void InGameMessage(string txt, DeckCard card)
    {
        InGameMessage(txt, new List<DeckCard> { card });
    }

    /// <summary>
    /// Copies the synced list into a plain list so the main overload can be reused.
    /// </summary>
    public void InGameMessage(string txt, SyncList<DeckCard> cards)
    {
        List<DeckCard> cardList = new List<DeckCard>();
        foreach (DeckCard card in cards)
        {
            cardList.Add(card);
        }
        InGameMessage(txt, cardList);
    }

    /// <summary>
    /// Text-only form: online it sends an empty card array, while the local UI receives null.
    /// </summary>
    public void InGameMessage(string txt)
    {
        if (game.gameMode == GameManager.GameMode.Online)
        {
            myNetworkPlayer.Target_InGameMessage(txt, new DeckCard[0]);
            return;
        }
        if (ui != null)
        {
            ui.InGameMessage(txt, null);
        }
    }

    /// <summary>
    /// Records sentCard before moving the card so later effect code can see which card was sent.
    /// Only moves out of the deck are followed by the empty-deck and level checks. An empty source
    /// zone only prints a notice.
    /// </summary>
    public IEnumerator SendTopCard(CardZone location, CardZone destination)
    {

        if (location.topCard != null)
        {
            sentCard = location.topCard;
            yield return CardZone.MoveCard(location.topCard, destination);
            if(location == deck)
            {
                yield return StartCoroutine(CheckForEmptyDeck());
                yield return StartCoroutine(LevelCheck());
            }
        }
        else
        {
            MonoBehaviour.print("Failed to send top card");
            yield break;
        }

    }

    IEnumerator RefreshDeck(bool levelCheck)
    {
        yield return new WaitForSeconds(0.5f);
        // The climax count is read before the waiting room is moved, so it reflects the cards
        // being refreshed.
        opponent.InGameMessage("Opponent refreshed with " + waitingRoom.CountClimax() + " climax.");
        InGameMessage("You refreshed with " + waitingRoom.CountClimax() + " climax.");

        // Order matters: move the waiting room into the deck, shuffle, wait for the shuffle, then
        // take the refresh penalty from the new deck.
        yield return CardZone.MoveAllCards(waitingRoom, deck, false, true);
        deck.Shuffle();
        yield return new WaitForSeconds(shuffleTime);
        yield return StartCoroutine(TakePenalty());

        if (levelCheck)
        {
            yield return StartCoroutine(LevelCheck());
        }
        CheckTimingForAll(AutoEffectLabel.OnRefresh);
        opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentRefresh);
        // Refreshed stock is knowable to its owner but not to the opponent and is no longer
        // blind-stocked; hand cards become knowable to the opponent.
        foreach(DeckCard card in stock.GetContents())
        {
            card.locationIsKnowable = true;
            card.locationIsKnowableToOpponent = false;
            card.blindStocked = false;
        }
        foreach(DeckCard card in hand.GetContents())
        {
            card.locationIsKnowableToOpponent = true;
        }
    }

    /// <summary>
    /// Each pass handles one level-up of seven clock cards and then calls itself, so larger clocks
    /// level repeatedly. Example: 14 cards lose one to level and six to the waiting room, leaving
    /// 7, and the next pass empties the clock.
    /// </summary>
    public IEnumerator LevelCheck(bool fromDamage = false)
    {
        if (clock.size >= 7)
        {
            doingLevelUp = true;
            playSoundHandler(10);
            Vector3 createPos = new Vector3(0, 0.09f, clock.transform.position.z) + clock.transform.up * 0.5f;
            if (game.gameMode == GameManager.GameMode.Online)
            {
                myNetworkPlayer.Target_Create3DText(createPos, "Level Up");
                opponent.myNetworkPlayer.Target_Create3DText(createPos, "Level Up");
            }
            else
            {
                game.Create3DText(createPos, Quaternion.identity, "Level Up");
            }


            // Music changes are keyed to the level before this level-up, level 0 or level 2.
            // Offline, they play only when a local UI exists.
            if (game.gameMode == GameManager.GameMode.Online)
            {
                if (level == 0)
                {
                    myNetworkPlayer.Rpc_ChangeBGM(2);
                }
                else if (level == 2)
                {
                    myNetworkPlayer.Rpc_ChangeBGM(3);
                }
            }
            else 
            {
                if (ui)
                {
                    if (level == 0)
                    {
                        bgmPlayer.ChangeBGM(2);
                    }
                    else if (level == 2)
                    {
                        bgmPlayer.ChangeBGM(3);
                    }
                }
            }
            // A player already at level 3 who reaches seven clock cards loses. The game's
            // coroutines are stopped before the opponent is declared winner.
            if (level >= 3)
            {
                game.StopAllCoroutines();
                game.StartCoroutine(game.DeclareWinner(opponent, false));
                yield break;
            }
            CheckTimingForAll(AutoEffectLabel.OnLevelUp);
            opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentLevelUp);
            List<DeckCard> cards = GetCardsInLocation(GameLocation.Clock);
            List<DeckCard> filteredCards = new List<DeckCard>();
            // Only the first seven cards returned for the clock are offered as level candidates.
            for(int i = 0; i < 7; i ++)
            {
                if(i < cards.Count)
                {
                    filteredCards.Add(cards[i]);
                }
            }
            if (isAI)
            {   
                DeckCard card = ai.ChooseCardToLevel(filteredCards);
                yield return StartCoroutine(CardZone.MoveCard(card, levelZone));
            } else
            {
                if (game.gameMode == GameManager.GameMode.Online)
                {
                    myNetworkPlayer.Target_SetUIMessage("Choose a card from your clock to put into your level.");
                    myNetworkPlayer.Target_SetHandDoneButtonVisible(true);
                } else
                {
                    ui.SetMessage("Choose a card from your clock to put into your level.");
                    ui.HandDoneButtonVisible(true);
                }
                // The viewer requires exactly one card and leaves it in selectedCards[0], which
                // the next line moves.
                yield return StartCoroutine(ChooseCardsWithViewer(filteredCards, 1, 1, "Choose card to level."));
                yield return StartCoroutine(CardZone.MoveCard(selectedCards[0], levelZone));
            }
            yield return StartCoroutine(CardZone.MoveBottomFewCards(clock, waitingRoom, 6));
            yield return StartCoroutine(LevelCheck(fromDamage));
            doingLevelUp = false;
        }
    }

    /// <summary>
    /// Does nothing after the game has ended. The empty-deck check runs first so deck.topCard
    /// exists when the penalty card moves to the clock, and the level check runs last because that
    /// card may complete seven.
    /// </summary>
    public IEnumerator TakePenalty()
    {
        if (game.gameEnded)
        {
            yield break;
        }
        yield return StartCoroutine(CheckForEmptyDeck());
        playSoundHandler(7);
        yield return StartCoroutine(CardZone.MoveCard(deck.topCard, clock));
        Vector3 createPos = new Vector3(0, 0.09f, clock.transform.position.z) + clock.transform.up * 0.5f;
        if (game.gameMode == GameManager.GameMode.Online)
        {
            myNetworkPlayer.Target_Create3DText(createPos, "Penalty");
            opponent.myNetworkPlayer.Target_Create3DText(createPos, "Penalty");
        }
        else
        {
            game.Create3DText(createPos, Quaternion.identity, "Penalty");
        }
        yield return new WaitForSeconds(0.15f);
        yield return StartCoroutine(LevelCheck());
    }

    public IEnumerator DrawCard()
    {
        playSoundHandler(0);
        // The empty-deck check comes after the draw, so taking the last card triggers it at once.
        yield return StartCoroutine(CardZone.MoveCard(deck.topCard, hand));
        yield return StartCoroutine(CheckForEmptyDeck());
    }

    /// <summary>
    /// Zero or negative amounts do nothing. If the stock runs out, the remaining payments are
    /// skipped without error. Stats are refreshed once at the end.
    /// </summary>
    public IEnumerator PayStock(int amount)
    {
        if(amount <= 0)
        {
            yield break;
        }
        for (int x = 0; x < amount; x ++)
        {
            if (stock.size > 0)
            {
                yield return StartCoroutine(CardZone.MoveCard(stock.topCard, waitingRoom));
            }
        }
        UpdateStageStats();
    }

    /// <summary>
    /// Records the climax as played this turn. Any climax already in the zone leaves the stage and
    /// goes to the waiting room before the new one enters. Triggers then fire in order: the card's
    /// own OnPlay, then this player's climax-specific and generic labels, then the opponent's
    /// label.
    /// </summary>
    public IEnumerator PlayClimax(DeckCard cx, bool byEffect = false)
    {
        busy = true;
        cardNamesPlayedThisTurn.Add(cx.name);
        weissCardsPlayedThisTurn.Add(cx.GetIdentity());
        if (climax.topCard != null)
        {
            climax.topCard.LeaveStage();
            yield return StartCoroutine(CardZone.MoveCard(climax.topCard, waitingRoom));
        }
        yield return StartCoroutine(CardZone.MoveCard(cx, climax, true));
        cx.EnterStage();
        playSoundHandler(4);
        cx.CheckForAutoEffects(AutoEffectLabel.OnPlay, cx);
        CheckTimingForAll(AutoEffectLabel.OnSpecificClimaxPlay, cx, cx.GetAllNames().ToArray());
        CheckTimingForAll(AutoEffectLabel.OnClimaxPlay, cx);
        opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentClimaxPlay, cx);

        UpdateStageStats();
        // A climax played normally resolves the queued effects and then advances the phase; one
        // played by an effect leaves the phase alone.
        if(byEffect == false)
        {
            yield return StartCoroutine(game.CheckQueue());
            ChangePhaseButtonClicked();
        }
    }

    public IEnumerator ReverseCharacter(DeckCard card, DeckCard opponent = null)
    {
        // An already reversed character is left untouched, so no position-change work repeats.
        if (card.position != CardPosition.Reverse)
        {
            yield return StartCoroutine(card.ChangeBattlePosition(CardPosition.Reverse));
        }
    }

    /// <summary>
    /// Flips cards one at a time into flippedCards. After each flip it checks for an empty deck, so
    /// a refresh can happen in the middle of a brainstorm.
    /// </summary>
    public IEnumerator Brainstorm(int amount)
    {
        MonoBehaviour.print("Brainstorm");
        brainstormedCards.Clear();
        while (amount > 0)
        {
            brainstormedCards.Add(deck.topCard);
            yield return StartCoroutine(CardZone.MoveCard(deck.topCard, flippedCards));
            yield return StartCoroutine(CheckForEmptyDeck());
            amount--;
        }
        opponent.InGameMessage("Opponent brainstormed:", brainstormedCards);
        InGameMessage("You brainstormed:", brainstormedCards);
        // Climaxes are counted while the cards are still flipped, before they go to the waiting
        // room. A count above zero fires success for both players; otherwise only this player gets
        // the failure label.
        brainstormedClimaxes = flippedCards.CountClimax();
        yield return new WaitForSeconds(1f);
        yield return StartCoroutine(CardZone.MoveAllCards(flippedCards, waitingRoom));
        if(brainstormedClimaxes > 0)
        {
            CheckTimingForAll(AutoEffectLabel.OnBrainstormSuccess);
            opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentBrainstormSuccess);
        }
        else
        {
            CheckTimingForAll(AutoEffectLabel.OnBrainstormFailure);
        }
    }

    public IEnumerator UseAct(DeckCard card, CardEffect effect)
    {
        busy = true;
        // One-based position among the card's act effects. Example: the second act gives 2, and an
        // effect not found gives 0.
        int actNumber = (card.GetActEffects().IndexOf(effect)) + 1;
        game.CreatePulseEffect(card, card, PulseEffect.PulseEffectType.UseAct);
        playSoundHandler(2);

        // Announcement and use-act triggers happen before the cost is paid.
        opponent.InGameMessage("Opponent used the act ability of " + card.name + ".");
        CheckTimingForAll(AutoEffectLabel.OnUseAct, card, null, 0, effect);
        opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentUseAct, card, null, 0, effect);
        card.CheckForAutoEffects(AutoEffectLabel.OnUseThisCardsAct, card);
        
        yield return StartCoroutine(PayCost(effect.GetActCost(), card, CardEffectCategory.Act, actNumber, null, effect.text));
        // Only the text before the first double quote is searched, case-insensitively, so a quoted
        // mention of resonate does not count.
        if(effect.text.Split('\"')[0].ToLower().Contains("resonate"))
        {
            CheckTimingForAll(AutoEffectLabel.OnUseResonate, card, null, 0, effect);
        }
        yield return StartCoroutine(card.DoEffect(effect, null, CardEffectCategory.Act, actNumber));
        yield return StartCoroutine(game.CheckQueue());
        busy = false;
    }

    /// <summary>
    /// Backup flow: move to event resolution, pay the cost, resolve, pause, then go to the waiting
    /// room. Use-act triggers fire only after the card lands there and only when a backup effect
    /// was found.
    /// </summary>
    public IEnumerator UseBackup(DeckCard card)
    {
        busy = true;
        CardEffect effect = null;
        // If several backup effects exist, the last one in the list is used.
        foreach(CardEffect e in card.GetActEffects())
        {
            if(e.category == CardEffectCategory.Act_Backup)
            {
                effect = e
                ;
            }
        }
        playSoundHandler(2);
        yield return StartCoroutine(CardZone.MoveCard(card, eventResolution));
        if (effect != null)
        {
            // The cost is paid with category None and number 0, unlike regular acts.
            yield return StartCoroutine(PayCost(effect.GetActCost(), card, CardEffectCategory.None, 0, null, effect.text));
            yield return StartCoroutine(card.DoEffect(effect, null, CardEffectCategory.Act_Backup));
        }
        yield return new WaitForSeconds(0.5f);
        yield return StartCoroutine(CardZone.MoveCard(card, waitingRoom));
        if (effect != null)
        {
            card.CheckForAutoEffects(AutoEffectLabel.UseThisCardsBackup, card);
            CheckTimingForAll(AutoEffectLabel.OnUseAct, card, null, 0, effect);
            opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentUseAct, card, null, 0, effect);
        }
        yield return StartCoroutine(game.CheckQueue());
        busy = false;
    }

    /// <summary>
    /// Resolves an event card outside the normal play path, using the last Event-category effect in
    /// the card's identity list. other is handed to the effect as its second argument.
    /// </summary>
    public IEnumerator ForcePlayEvent(DeckCard eventCard, DeckCard other)
    {
        CardEffect eventPlayEffect = null;
        foreach (CardEffect effect in eventCard.GetIdentity().cardEffectList)
        {
            if (effect.category == CardEffectCategory.Event)
            {
                eventPlayEffect = effect;
            }
        }
        playSoundHandler(2);

        // The flag passed along records whether the card came from hand.
        yield return StartCoroutine(CardZone.MoveCard(eventCard, eventResolution, eventCard.location == hand));
        // Event triggers fire before the effect resolves.
        CheckTimingForAll(AutoEffectLabel.OnUseEvent, eventCard);
        opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentUseEvent, eventCard);

        yield return new WaitForSeconds(0.25f);
        if (eventPlayEffect != null)
        {
            yield return StartCoroutine(eventCard.DoEffect(eventPlayEffect, other, CardEffectCategory.Event, 0));
        }

        yield return new WaitForSeconds(0.25f);
        // The card goes to the waiting room only if the effect left it in event resolution; if the
        // effect moved it elsewhere, it stays there.
        if (eventCard.location == eventResolution)
        {
            yield return StartCoroutine(CardZone.MoveCard(eventCard, waitingRoom));
        }
    }
    
}
