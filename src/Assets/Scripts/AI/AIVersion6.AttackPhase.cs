/*
 * Runs the AI's choices for the climax, attack and counter steps, plus helpers that choose and
 * place attackers for a planned turn. AIClimaxPhase picks a climax from hand through a cascade of
 * checks (combo, standby, yellow, red), keeps it in plannedClimax, and plays it if it is still in
 * hand and playable. AIAttackPhase repeatedly picks the strongest standing center-stage card that
 * has an attack action and decides between direct, side and frontal attack. AICounterStep plays at
 * most one event or backup from hand, in a fixed priority. GetPossibleAttackers,
 * PositionCardAsAttacker and PlayCharacterFromHand share plannedAttacks, savedStock and
 * committedBackstage, and placing the second planned attacker triggers AfterPlacingSecondAttacker.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using System.Collections;
using TMPro;

public partial class AIVersion6 : AI
{
    /// <summary>
    /// Works in two halves: if plannedClimax is already set it only re-finds that card in hand,
    /// otherwise it builds a new plan. Either way the closing step plays plannedClimax only when it
    /// sits in hand and CanPlayFromHand agrees. This method never clears plannedClimax, so a climax
    /// that was planned but not played is re-tracked by name on the next call instead of being
    /// re-planned.
    /// </summary>
    public override IEnumerator AIClimaxPhase()
    {
        if (plannedClimax != null)
        {
            // The loop does not break, so if several copies share the name the last one in hand
            // order is kept; if none is found, plannedClimax keeps the old reference and the
            // location check near the end rejects it.
            if (plannedClimax.location != player.hand) //either it was played or lost location tracking 
            {
                foreach (DeckCard card in player.hand.GetContents())
                {
                    if (card.name == plannedClimax.name)
                    {
                        plannedClimax = card;
                    }
                }
            }
        }
        else
        {
            //figure out what the best climax to play is
            List<DeckCard> availableClimax = new List<DeckCard>();
            // climaxNames holds every climax name seen so far, so duplicatesInHand gets only the
            // second and later copies of a name. Example: hand X, X, Y gives availableClimax of
            // three cards and duplicatesInHand holding only the second X.
            List<string> climaxNames = new List<string>();
            // The standby, yellow and red branches below all require duplicatesInHand membership,
            // so they only ever spend a spare copy; a climax held as a single copy can be chosen
            // only through the combo branch.
            List<DeckCard> duplicatesInHand = new List<DeckCard>();
            foreach (DeckCard card in player.hand.GetContents())
            {
                if (card.IsClimax())
                {
                    if (climaxNames.Contains(card.name))
                    {
                        duplicatesInHand.Add(card);
                    }
                    availableClimax.Add(card);
                    climaxNames.Add(card.name);
                }
            }
            // Ends the coroutine before the play step, leaving plannedClimax null.
            if (availableClimax.Count == 0) //no climax available
            {
                yield break;
            }
            //my attackers might be boosted by cx combos.  
            int extraPowerStageCount = 0;
            List<string> relevantCombos = new List<string>();
            List<DeckCard> attackingCharacters = player.GetCardsInLocation(GameLocation.CenterStage);
            foreach (var item in attackingCharacters)
            {
                // Predicted power adds effects not yet applied, so an attacker counts as being in
                // reach when a +1000 boost would at least tie. Example: 8000 against 9000 counts,
                // 8000 against 9500 does not, and 9000 against 8500 does not because it already
                // wins.
                int itemPower = GetExtraPowerFromFutureEffects(item) + item.GetPower();
                int oppPower = GetPowerFacingZone(item.location);
                if (itemPower <= oppPower && itemPower + 1000 >= oppPower)
                {
                    extraPowerStageCount++;
                }
                string comboName;
                if (CheckForCardLabel(item, CardLabel.OnAttackCombo, out comboName))
                {
                    // Strips one character from each end of the label value, so the value must be
                    // at least two characters long or Substring throws.
                    comboName = comboName.Substring(1, comboName.Length - 2);
                    AILog("[" + item.name + "] is a CxCombo with [" + comboName + "]");
                    relevantCombos.Add(comboName);
                }
                if (CheckForCardLabel(item, CardLabel.OnReverseCombo, out comboName))
                {
                    // A tie counts here, so 9000 against 9000 adds the combo, while a facing power
                    // of 0 never does.
                    if (itemPower >= oppPower && oppPower != 0) //new code to stop from reversing for a CX "the field is empty so I gain the strongest CX!"
                    {
                        comboName = comboName.Substring(1, comboName.Length - 2);
                        relevantCombos.Add(comboName);
                    }
                }
            }

            //now check if any climax offer a combo
            IOrderedEnumerable<DeckCard> comboCards = availableClimax.Where(card => card.IsClimax())
                .Where(card => relevantCombos.Contains(card.GetIdentity().name))
                .OrderByDescending(card => relevantCombos.IndexOf(card.GetIdentity().name));
            // Count() runs the deferred query once and First() runs it again against the same
            // unchanged lists.
            if (comboCards.Count() > 0)
            {
                plannedClimax = comboCards.First();
                AILog("Auto planning climax for combo: [" + plannedClimax.name + "]");
            }
            //check for if the climax can flip a card standby
            if (plannedClimax == null)
            {
                //check the red climax first, the first benefit from this is opening up the possibility to backup during reverse.
                //see if I can flip from back stage
                int minBackstageValue = 1000;
                List<DeckCard> backstageCards = player.GetCardsInLocation(GameLocation.BackStage);
                foreach (DeckCard item in backstageCards)
                {
                    int currentValue = GetPriority(SectionName.BackstageValue, item);
                    // A card with this label is scored 0, which lets any waiting-room card with a
                    // positive value beat it.
                    if (CheckForCardLabel(item, CardLabel.OnClimaxPlayBounceToGivePower))
                    {
                        currentValue = 0;
                    }
                    if (currentValue < minBackstageValue)
                    {
                        minBackstageValue = currentValue;
                    }
                }
                //see if I can already flip from waiting room high priority card less than level + 2
                int maxWRValue = 0;
                List<DeckCard> waitingRoomCards = player.waitingRoom.GetContents();
                foreach (DeckCard item in waitingRoomCards)
                {
                    // Only characters with cost above 0 and level at most one above the player's
                    // count. Example: at player level 1, levels 0 through 2 qualify.
                    if (item.IsCharacter() && item.GetIdentity().level <= player.level + 1 && item.GetIdentity().cost > 0)
                    {
                        int valueTemp = GetPriority(SectionName.BackstageValue, item);
                        if (valueTemp > maxWRValue)
                        {
                            maxWRValue = valueTemp;
                        }
                    }
                }
                // The comparison is strict, so a waiting-room card equal in value to the weakest
                // backstage card does not justify the standby climax.
                if (maxWRValue > minBackstageValue) //only if I have something better than what's backstage.
                {
                    // Keeps standby-trigger spare copies, prefers the highest cost, then red over
                    // other colors, then the lowest ClimaxValue priority, so the least valued
                    // qualifying climax is spent.
                    IOrderedEnumerable<DeckCard> climaxOptions = availableClimax
                    .Where(card => card.IsClimax())
                    .Where(card => card.GetIdentity().trigger == TriggerIcon.Standby) //dressup
                    .Where(card => duplicatesInHand.Contains(card)) //discard a duplicate climax in hand
                    .OrderByDescending(card => card.GetIdentity().cost) //choose the one with the highest cost.
                    .ThenByDescending(card => CardColor.Red == card.GetColor(null) ? 1 : 0) //choose a climax
                    .ThenBy(card => GetPriority(SectionName.ClimaxValue, card));
                    if (climaxOptions.Count() > 0)
                    {
                        plannedClimax = climaxOptions.First();
                        AILog("Auto planning standby climax: [" + plannedClimax.name + "]");
                    }
                }
            }
            //figure out if I can play the 1K1 climax card
            if (plannedClimax == null)
            {
                // attackingCharacters holds every center-stage card whatever its position, so this
                // needs all three center slots filled.
                if (attackingCharacters.Count == 3) //plan always requires stock except the blue climax
                {
                    if (player.opponent.level != 3 || player.opponent.clock.size < 5)// if opp is lvl 3 and clock is 5, then the 5th clock will cause a loss by milling
                    {
                        // Either at least one attacker is within 1000 of flipping its fight, or
                        // the opponent's deck is predicted to be low on climaxes while still
                        // holding more than 10 cards.
                        if (extraPowerStageCount > 0 || (PredictedClimaxRatio(player.opponent) < 0.08 && player.opponent.deck.size > 10))
                        {
                            // Non-standby yellow spare copies only; a name missing from
                            // relevantCombos gives IndexOf -1 and sorts after any combo climax,
                            // then higher cost, then lowest ClimaxValue.
                            IOrderedEnumerable<DeckCard> climaxOptions = availableClimax
                            .Where(card => card.IsClimax())
                            .Where(card => card.GetIdentity().trigger != TriggerIcon.Standby) //dressup
                            .Where(card => card.IsColor(CardColor.Yellow))
                            .Where(card => duplicatesInHand.Contains(card)) //discard a duplicate climax in hand
                            .OrderByDescending(card => relevantCombos.IndexOf(card.GetIdentity().name)) //gotta get those combos
                            .ThenByDescending(card => card.GetIdentity().cost) //choose the one with the highest cost.
                            .ThenBy(card => GetPriority(SectionName.ClimaxValue, card));
                            if (climaxOptions.Count() > 0)
                            {
                                plannedClimax = climaxOptions.First();
                                AILog("Auto planning 1k1 climax: [" + plannedClimax.name + "]");
                            }
                        }
                    }
                }
            }
            //scenario if plan skips more attackers
            if (plannedClimax == null)
            {
                // Reached only when the earlier branches chose nothing; two center-stage cards are
                // enough here.
                if (attackingCharacters.Count >= 2) //plan always requires stock (except blue, which logically can't be played here otherwise it wouldn't cut to the vulnerable area)
                {
                    if (player.opponent.level != 3 || player.opponent.clock.size < 5)// if opp is lvl 3 and clock is 5, then the 5th clock will cause a loss by milling
                    {
                        // Red, non-standby spare copies that either match a color the player has
                        // or cost nothing, ranked like the yellow branch.
                        IOrderedEnumerable<DeckCard> climaxOptions = availableClimax
                        .Where(card => card.IsClimax())
                        .Where(card => card.GetIdentity().trigger != TriggerIcon.Standby) //dressup
                        .Where(card => card.IsColor(CardColor.Red))
                        .Where(card => player.HasMatchingColor(card) || card.GetIdentity().cost == 0)
                        .Where(card => duplicatesInHand.Contains(card)) //discard a duplicate climax in hand
                        .OrderByDescending(card => relevantCombos.IndexOf(card.GetIdentity().name)) //gotta get those combos
                        .ThenByDescending(card => card.GetIdentity().cost) //choose the one with the highest cost.
                        .ThenBy(card => GetPriority(SectionName.ClimaxValue, card));
                        if (climaxOptions.Count() > 0)
                        {
                            plannedClimax = climaxOptions.First();
                            AILog("Auto planning stock soul climax: [" + plannedClimax.name + "]");
                        }
                    }
                }
            }
        }

        // DeckCard converts to bool through UnityEngine.Object, which is false for null as well as
        // for a destroyed object.
        if (plannedClimax)
        {
            AILog("Planned climax is [" + plannedClimax.name + "]");
        }
        // Checking location again covers the re-track branch, where the card may have been found
        // nowhere in hand.
        if (plannedClimax && plannedClimax.location == player.hand && plannedClimax.CanPlayFromHand()) //climax is playable
        {
            yield return StartCoroutine(player.PlayClimax(plannedClimax));
        }
        else
        {
            AILog("But the climax couldn't be played.");
        }
    }
    /// <summary>
    /// The loop ends only when a pass finds no standing center-stage card with an attack action, so
    /// each attack has to leave its attacker unable to attack again for the phase to finish. The
    /// list is rebuilt on every pass because each attack changes the board.
    /// </summary>
    public override IEnumerator AIAttackPhase()
    {
        bool done = false;
        while (done == false)
        {
            //look at all available stages positions on opp side
            //find the ones z=0
            //see if I have attackers.
            //do some evaluation
            //if worth attacking, then do so.
            List<DeckCard> attackableCards = new List<DeckCard>();
            // A card joins the list once, on its first attack-type action, thanks to the break.
            foreach (var item in player.GetCardsInLocation(GameLocation.CenterStage))
            {
                if (item.position == CardPosition.Stand)
                {
                    List<CardAction> possibleActions = item.GetActionList(false, player);
                    foreach (var action in possibleActions)
                    {
                        if (action.actionType == CardActionType.DirectAttack
                            || action.actionType == CardActionType.FrontalAttack
                            || action.actionType == CardActionType.SideAttack
                            || action.actionType == CardActionType.FrontalAttackLeftBackstage
                            || action.actionType == CardActionType.FrontalAttackLeftBackstage
                            )
                        {
                            attackableCards.Add(item);
                            break;
                        }
                    }
                }
            }
            if (attackableCards.Count > 0)
            {
                // Strongest first: highest power, then soul, then level, then lowest base cost as
                // the final tie-break.
                DeckCard attacker = attackableCards
                    .OrderByDescending(card => card.GetPower())
                    .ThenByDescending(card => card.GetSoul(null))
                    .ThenByDescending(card => card.GetLevel())
                    .ThenBy(card => card.GetIdentity().cost)
                    .First();
                bool canPerformDirect = false;
                bool canPerformFrontal = false;
                bool canPerformSide = false;
                
                foreach (CardAction action in attacker.GetActionList(false, player))
                {
                    
                    if (action.actionType == CardActionType.DirectAttack)
                    {
                        canPerformDirect = true;
                    }
                    if (action.actionType == CardActionType.FrontalAttack)
                    {
                        canPerformFrontal = true;
                    }
                    if (action.actionType == CardActionType.SideAttack)
                    {
                        canPerformSide = true;
                    }
                }

                // A direct attack is taken whenever it is offered, without weighing side or
                // frontal.
                if (canPerformDirect)
                {
                    yield return StartCoroutine(player.DirectAttack(attacker));
                }
                else
                {
                    bool sideAttack = false;

                    DeckCard defender = GetOpponentFacing(attacker.location);
                    // When only one of frontal or side is offered, this block is skipped and the
                    // final choice falls to the check after it.
                    if (canPerformFrontal && canPerformSide) //can't decide choose the better option via predicted values
                    {
                        int defLevel = defender.GetLevel();
                        int defPower = defender.GetPower();
                        int attackerStress = attacker.GetSoul();
                        int attackerPower = attacker.GetPower() + GetExtraPowerFromFutureEffects(attacker);
                        // Side attack is considered only when reversing the defender is worth
                        // nothing to the attacker or the attacker is predicted to lose the fight.
                        if (GetPriority(SectionName.ReverseValue, attacker) <= 0 || attackerPower < defPower)
                        {
                            if (CheckForCardLabel(attacker, CardLabel.DontSideAttack) == false)
                            {
                                // Passes for a level 0 defender, or when the opponent is level 3
                                // and 7 minus their clock size differs from the attacker's soul.
                                // Example: clock 4 and soul 3 give 3 equal to 3, so a level 1
                                // defender blocks the side attack here.
                                if (defLevel == 0 || (player.opponent.level == 3 && 7 - player.opponent.clock.size != attackerStress))
                                {
                                    if (CardIsBombAgainst(attacker, defender) == false)
                                    {
                                        // attackerStress minus defLevel is the soul used for a
                                        // side attack. Example: opponent clock 5 gives 2, soul 3
                                        // against a level 1 defender gives 2, and 2 is at most 2,
                                        // so side attack is chosen.
                                        if (defLevel > 0 && player.opponent.level == 3 && 7 - player.opponent.clock.size <= attackerStress - defLevel && attackerStress - defLevel > 0)
                                        {
                                            sideAttack = true;
                                        }
                                        // With the attacker predicted to lose and side soul still
                                        // positive, a level 0 defender always draws a side attack,
                                        // while a higher one does so only when DefenderValue
                                        // outranks AttackerValue.
                                        if (attackerPower < defPower && attackerStress - defLevel > 0)
                                        {
                                            if (defLevel == 0) //always try to reverse
                                            {
                                                sideAttack = true;
                                            }
                                            else if (GetPriority(SectionName.DefenderValue, attacker) > GetPriority(SectionName.AttackerValue, attacker))
                                            {
                                                sideAttack = true;
                                            }
                                        }
                                        // On a power tie, or when the defender is a bomb against a
                                        // stronger attacker, side attack is chosen half the time,
                                        // and only if side soul stays positive and DefenderValue
                                        // is positive.
                                        if (attackerPower == defPower || (CardIsBombAgainst(defender, attacker) && attackerPower > defPower))
                                        {
                                            if (attackerStress - defLevel > 0 && GetPriority(SectionName.DefenderValue, attacker) > 0 && UnityEngine.Random.value < 0.5f)
                                            {
                                                sideAttack = true;
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                    // Frontal is the default; side happens when the logic above chose it or when
                    // frontal is not offered at all.
                    if (canPerformSide && (sideAttack || canPerformFrontal == false))
                    {
                        yield return StartCoroutine(player.SideAttack(attacker, defender));
                    }
                    else
                    {
                        yield return StartCoroutine(player.FrontalAttack(attacker, defender));
                    }
                }
            }
            else
            {
                done = true;
            }
        }
    }

    /// <summary>
    /// Does nothing while the defender is already reversed. Plays at most one card, trying in
    /// order: a labeled counter event, a labeled backup character, an anti-early backup when an
    /// over-level opposing card is active, then the cheapest card whose backup value lets the
    /// defender win outright.
    /// </summary>
    public override IEnumerator AICounterStep(DeckCard attacker, DeckCard defender)
    {
        int attackerPower = attacker.GetPower();
        int defenderPower = defender.GetPower();
        
        if (defender.position != CardPosition.Reverse)
        {
            
            //look for anything that might backup
            List<DeckCard> options = new List<DeckCard>();
            // A hand card joins the options once, on its first backup or event action.
            foreach (DeckCard card in player.hand.GetContents())
            {
                List<CardAction> actions = card.GetActionList(false, player);
                foreach (CardAction action in actions)
                {
                    if (action.actionType == CardActionType.UseBackup || action.actionType == CardActionType.PlayEvent)
                    {
                        options.Add(card);
                        break;
                    }
                }
            }
            if (options.Count > 0)
            {
                //emergency play 1 event or backup.
                //look for a character that is usefull against the current situation
                foreach (var itemX in options)
                {
                    // Counter events win over everything else, and yield break stops after the
                    // first one played.
                    if (itemX.IsEvent() && CheckForCardLabel(itemX, CardLabel.PlayCounterEvent))
                    {
                        yield return StartCoroutine(player.PlayEvent(itemX));
                        yield break;
                    }
                }
                foreach (var item in options)
                {
                    if (item.IsCharacter())
                    {
                        if (CheckForCardLabel(item, CardLabel.PlayBackup))
                        {
                            yield return StartCoroutine(player.UseBackup(item));
                            yield break;
                        }
                    }
                }
                //detect early/low backups higher level Entity_G
                bool doEarlyBackup = false;
                List<DeckCard> opponentCenterStage = player.GetCardsInLocation(GameLocation.OpponentCenterStage);
                foreach (DeckCard opponentCard in opponentCenterStage)
                {
                    // Flags opposing center-stage cards whose level is above the opponent's player
                    // level, that can be chosen, and that are either standing or the current
                    // attacker.
                    if (opponentCard.GetLevel() > player.opponent.level && opponentCard.HasAppliedEffect(AppliedEffectType.CannotBeChosen) == false)
                    {
                        if (opponentCard.position == CardPosition.Stand || player.opponent.attackingCharacter == opponentCard)
                        {
                            doEarlyBackup = true;
                        }
                    }
                }
                if (doEarlyBackup)
                {
                    foreach (var item in options)
                    {
                        if (item.IsCharacter())
                        {
                            if (CheckForCardLabel(item, CardLabel.AntiEarlyBackup))
                            {
                                yield return StartCoroutine(player.UseBackup(item));
                                yield break;
                            }
                        }
                    }
                }
                
                // Power backup is used only when the attacker would at least tie, the defender's
                // base level is 1 or more, neither card is a bomb against the other, the defender
                // is not labeled against power backup, and its ProtectValue is not negative.
                if (attackerPower >= defenderPower
                    && defender.GetIdentity().level >= 1
                    && CardIsBombAgainst(attacker, defender) == false
                    && CardIsBombAgainst(defender, attacker) == false
                    && (CheckForCardLabel(defender, CardLabel.DontBackupForPower) == false)
                    && GetPriority(SectionName.ProtectValue, defender) >= 0)
                {
                    // The boosted power must be strictly higher than the attacker's, and the
                    // cheapest qualifying card is used. Example: attacker 9000, defender 7500: a
                    // backup worth 1500 reaches only 9000 and is rejected, one worth 2000 reaches
                    // 9500 and is accepted.
                    IOrderedEnumerable<DeckCard> targets = options
                        .Where(card => CheckForCardLabel(card, CardLabel.DontBackupForPower) == false)
                        .Where(card => defenderPower + GetValueFromCardLabel(card, CardLabel.Backup) > attackerPower)
                        .OrderBy(card => card.GetCost());
                    if (targets.Count() > 0)
                    {
                        //use first
                        DeckCard target = targets.First();
                        if (target.IsEvent())
                        {
                            yield return StartCoroutine(player.PlayEvent(target));
                        }
                        else if (target.IsCharacter())
                        {
                            yield return StartCoroutine(player.UseBackup(target));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sorts the queued actions by three rank keys: cast-off character effects first, then
    /// climaxes, then delay-labeled events. LINQ ordering is stable, so ties keep queue order;
    /// FirstOrDefault gives null for an empty list.
    /// </summary>
    public override GameManager.QueuedAction ChooseEffectToResolveFirst(List<GameManager.QueuedAction> actions)
    {
        return actions
            .OrderByDescending(act => (act.card.IsCharacter() && CheckForCardLabel(act.card, CardLabel.CastOff, GetAutoNumberFromEffectText(act.card, act.autoEffect.text), out _)) ? 1 : 0) //cast-off goes first since the tracker coin usually runs out
            .ThenByDescending(act => act.card.IsClimax() ? 1 : 0) //climaxes before cards, since there's a higher chance I want to cast-off that card
            .ThenByDescending(act => (act.card.IsEvent() && CheckForCardLabel(act.card, CardLabel.DelayActivation)) ? 1 : 0) //events like hebe posing
            .FirstOrDefault();
    }
    /// <summary>
    /// Returns the 1-based position of the effect among the card's Auto effects with non-empty
    /// text, or 0 when no such effect matches. Example: effects Cont, Auto A, Auto with empty text,
    /// Auto B give 2 for B; repeated text returns the first match.
    /// </summary>
    int GetAutoNumberFromEffectText(DeckCard card, string effectText)
    {
        int count = 0;
        for (int i = 0; i < card.writtenEffects.Count; i++)
        {
            if (card.writtenEffects[i].category == CardEffectCategory.Auto && card.writtenEffects[i].text != "")
            {
                count++;
                if (card.writtenEffects[i].text == effectText)
                {
                    return count;
                }
            }
        }
        return 0;
    }
    /// <summary>
    /// Fisher-Yates shuffle in place; Random.Range with int arguments excludes its maximum, so k
    /// runs from 0 to n. Lists of zero or one element are left unchanged.
    /// </summary>
    void ShuffleList<T>(IList<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = UnityEngine.Random.Range(0, n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    /// <summary>
    /// Works on a copy of the center-stage zone list, so removing zones already used by
    /// plannedAttacks leaves player.centerStage untouched.
    /// </summary>
    List<CardZone> GetUnassignedAttackerZones()
    {
        List<CardZone> zoneList = new List<CardZone>(player.centerStage);
        foreach (PlannedAttack planned in plannedAttacks)
        {
            if (zoneList.Contains(planned.stagePos))
            {
                zoneList.Remove(planned.stagePos);
            }
        }
        return zoneList;
    }
    /// <summary>
    /// Zones whose facing opponent slot is empty are skipped, so the result can be shorter than the
    /// zone list and no longer lines up with it by index.
    /// </summary>
    List<DeckCard> GetOpponentCharactersFacingUnassignedAttackerZones()
    {
        List<CardZone> zones = GetUnassignedAttackerZones();
        List<DeckCard> opponentCards = new List<DeckCard>();
        foreach (CardZone zone in zones)
        {
            DeckCard card = GetOpponentFacing(zone);
            if (card != null)
            {
                opponentCards.Add(card);
            }
        }
        return opponentCards;
    }
    /// <summary>
    /// Collects candidates from three sources: the card already in targetZone, standing stage
    /// cards, then hand characters and cards reachable through a plan. accessableCards and
    /// howToAccess are parallel lists filled together, so index i in one matches index i in the
    /// other.
    /// </summary>
    void GetPossibleAttackers(out List<DeckCard> possibleAttackers, out List<DeckCard> accessableCards, out List<GameActionPlan> howToAccess, DeckCard attackTarget, CardZone targetZone)
    {
        possibleAttackers = new List<DeckCard>();
        bool onlyCastOff = false;
        //add the cast off center stage
        DeckCard castOffAttacker = targetZone.topCard;
        if (castOffAttacker != null)
        {
            if (castOffAttacker.CanMove() == false)
            {
                // A cast-off card that cannot move locks the search to itself unless the target
                // has GreatPerformance; the hand and accessible-card steps below still run because
                // they do not check onlyCastOff.
                if (attackTarget == null || attackTarget.HasAppliedEffect(AppliedEffectType.GreatPerformance) == false) //great performance means the cast off must set where it is.
                {
                    onlyCastOff = true;
                    // The DontAttackWithOnlyCopy rule used here and below lets a card attack when
                    // nothing is planned yet, when it lacks the label, or when the Have(1,[name])
                    // condition holds.
                    if (castOffAttacker.position == CardPosition.Stand && (plannedAttacks.Count() == 0 || CheckForCardLabel(castOffAttacker, CardLabel.DontAttackWithOnlyCopy) == false || TestCondition("Have(1,[" + castOffAttacker.name + "])", castOffAttacker)))
                    {
                        possibleAttackers.Add(castOffAttacker);
                    }
                }
            }
        }

        //check if there are any already on stage that can attack this zone
        if (onlyCastOff == false)
        {
            foreach (DeckCard card in player.GetCardsInLocation(GameLocation.Stage))
            {
                if (card.position == CardPosition.Stand)
                {
                    // A standing card qualifies if it can move, or if it already sits in center
                    // stage and the target is null or has GreatPerformance.
                    if (card.CanMove() || ((attackTarget == null || attackTarget.HasAppliedEffect(AppliedEffectType.GreatPerformance)) && (player.GetCardsInLocation(GameLocation.CenterStage).Contains(card) == true)))
                    {
                        // Cards already chosen as attackers or held as committed backstage cards
                        // are excluded.
                        if (CardIsPlannedAttacker(card) == false && committedBackstage.Contains(card) == false)
                        {
                            if (plannedAttacks.Count() == 0 || CheckForCardLabel(card, CardLabel.DontAttackWithOnlyCopy) == false || TestCondition("Have(1,[" + card.name + "])", card))
                            {
                                possibleAttackers.Add(card);
                            }
                        }
                    }
                }
            }
        }

        //look at which ones can be accessed easily
        ListEasilyAccessableCards(out accessableCards, out howToAccess);

        //check how easy it is to bring the character to stage
        bool globalCanDoIt = (player.GetCardsInLocation(GameLocation.Stage).Count < 5);
        bool globalEnt_G = false;
        if (globalCanDoIt || globalEnt_G) //if we don't need this then we want this code to bail early.
        {
            List<DeckCard> hand = player.hand.GetContents();
            foreach (DeckCard card in hand)
            {
                // Stock is counted after reserving savedStock, and the card's level may not exceed
                // the player's level.
                if (card.IsCharacter() && (player.stock.size - savedStock) >= card.GetCost() && card.GetLevel() <= player.level)
                {
                    if (plannedAttacks.Count() == 0 || CheckForCardLabel(card, CardLabel.DontAttackWithOnlyCopy) == false || TestCondition("Have(1,[" + card.name + "])", card))
                    {
                        if (card.CanPlayFromHand())
                        {
                            possibleAttackers.Add(card);
                        }
                    }
                }
            }
            for (int i = 0; i < accessableCards.Count; i++)
            {
                // The plan's stock cost is added to the card's cost. Example: stock 6, savedStock
                // 2, plan cost 1, card cost 2 gives 4 at least 3, so it passes.
                if (accessableCards[i].IsCharacter() && player.stock.size - savedStock >= (howToAccess[i].stockCost + accessableCards[i].GetCost()))
                {
                    int levelCost = accessableCards[i].GetLevel();
                    //check for Level costs
                    bool discount = false;
                    // Either label grants a discount, and even both together lower the level
                    // requirement by only 1. Example: a level 3 card with the player at level 2
                    // passes once discounted.
                    if (CheckForCardLabel(accessableCards[i], CardLabel.EarlyPlay2OrLessClimax) && player.waitingRoom.CountClimax() <= 2)
                    {
                        discount = true;
                    }
                    string conditionTemp;
                    if (CheckForCardLabel(accessableCards[i], CardLabel.EarlyPlayInClock, out conditionTemp))
                    {
                        foreach (var clockCard in player.clock.GetContents())
                        {
                            if (TestCondition(conditionTemp, clockCard))
                            {
                                discount = true;
                            }
                        }
                    }

                    if (discount)
                    {
                        levelCost -= 1;
                    }
                    if (levelCost <= player.level)
                    {
                        string conditionTemp2;
                        if (plannedAttacks.Count() == 0 || CheckForCardLabel(accessableCards[i], CardLabel.DontAttackWithOnlyCopy, out conditionTemp2) == false || TestCondition("Have(1,[" + accessableCards[i].name + "])", accessableCards[i]))
                        {
                            bool colorConditionMet = false;
                            // Level 0 cards skip the color check; otherwise a plan that clocks
                            // hand cards can still meet color if a non-climax hand card of that
                            // color is not already used by the plan.
                            if (player.HasColor(accessableCards[i].GetColor()) || accessableCards[i].GetLevel() == 0)
                            {
                                colorConditionMet = true;
                            }
                            else if (howToAccess[i].handClocks > 0)
                            {
                                foreach (DeckCard handcard in player.hand.GetContents()) //check for color through marker
                                {
                                    if (handcard.IsClimax() == false && howToAccess[i].usedCards.Contains(handcard) == false)
                                    {
                                        if (handcard.GetColor() == accessableCards[i].GetColor())
                                        {
                                            colorConditionMet = true;
                                        }
                                    }
                                }
                            }
                            // This final check compares the whole stock with the base cost,
                            // without subtracting savedStock.
                            if (colorConditionMet && player.stock.size >= accessableCards[i].GetIdentity().cost)
                            {
                                possibleAttackers.Add(accessableCards[i]);
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// A card already on stage is swapped into targetZone; any other card is first brought to hand
    /// through planToObtain and then played from hand. A PlannedAttack is recorded only if the card
    /// ends up in targetZone, and AfterPlacingSecondAttacker runs only on the placement that brings
    /// the count to exactly two.
    /// </summary>
    IEnumerator PositionCardAsAttacker(DeckCard bestAttacker, CardZone targetZone, DeckCard attackTarget, GameActionPlan planToObtain = null)
    {
        //Figure out if the card is already there
        if (bestAttacker.onStage)
        {
            AILog("Chosen attacker is already on stage.");
            if (bestAttacker.location != targetZone)
            {
                //swap to reset
                yield return StartCoroutine(CardZone.SwapContents(bestAttacker.location, targetZone));
            }
        }
        else
        {
            //backup from wr, soul charge from top deck, bring from hand, copy from hand, clock from alternate color (red), clock from top soul mkey.
            //play from hand the card provided
            //start by placing into hand if there is a need
            if (bestAttacker.location != player.hand)
            {
                if (planToObtain != null)
                {
                    AILog("Performing plan to obtain [" + bestAttacker.name + "]");
                    yield return StartCoroutine(PerformGameActionPlan(planToObtain));
                }
                else
                {
                    Debug.LogError("I messed up something");
                }
            }
            if (bestAttacker.location == player.hand)
            {
                AILog("Playing [" + bestAttacker.name + "]");
                yield return StartCoroutine(PlayCharacterFromHand(bestAttacker, targetZone, true));
            }
            else
            {
                AILog("Something went wrong and the card [" + bestAttacker.name + "] didn't get added to hand.");
            }
        }
        if (bestAttacker.location == targetZone)
        {
            AILog("Attacker [" + bestAttacker.name + "] was placed successfully.");
            PlannedAttack attack = new PlannedAttack();
            attack.attacker = bestAttacker;
            attack.stagePos = targetZone;
            attack.target = attackTarget;
            attack.requiredPowerBoost = 0;
            plannedAttacks.Add(attack);
            string logStr = "";
            foreach (PlannedAttack planned in plannedAttacks)
            {
                logStr += "[" + planned.attacker.name + "] ";
            }
            AILog("Current planned attackers = " + logStr);
            if (plannedAttacks.Count == 2)
            {
                yield return StartCoroutine(AfterPlacingSecondAttacker());
            }

        }
        else
        {
            AILog("Failed at placing attacker [" + bestAttacker + "].");
        }
    }
    /// <summary>
    /// Clears the destination first: the occupant moves to an empty slot when one exists, otherwise
    /// it swaps with a chosen overplay candidate. With no candidate the new card is placed onto the
    /// occupied zone. Stock is paid before placement, and CheckQueue runs whether or not the play
    /// succeeded.
    /// </summary>
    IEnumerator PlayCharacterFromHand(DeckCard card, CardZone destination, bool moveCurrentCardAway)
    {
        if (destination.topCard != null & moveCurrentCardAway == true && destination.topCard.CanMove())
        {
            //figure out where to move it to
            List<DeckCard> onStageCards = player.GetCardsInLocation(GameLocation.Stage);
            // The stage has five slots, matching the five zones GetEmptyStagePosition checks, so
            // fewer than five cards means one is free.
            if (onStageCards.Count < 5) //there is an empty slot
            {
                CardZone empty = GetEmptyStagePosition();
                yield return StartCoroutine(CardZone.SwapContents(destination, empty));
            }
            else
            {
                //overplay
                List<DeckCard> options = new List<DeckCard>();
                foreach (DeckCard overplay in onStageCards)
                {
                    //only use the cards that can actually reach their position, and aren't part of planned
                    if (overplay.CanMove() && CardIsPlannedAttacker(overplay) == false)
                    {
                        options.Add(overplay);
                    }
                }
                DeckCard overplayCard = ChooseCardToOverplay(options, card);
                if (overplayCard != null)
                {
                    // The swap puts the chosen card in the destination, so the new card is then
                    // placed on top of it.
                    yield return StartCoroutine(CardZone.SwapContents(destination, overplayCard.location));
                }
            }
        }
        int handCost = card.GetCost();
        if (card.CanPlayFromHand())
        {
            if (handCost > 0)
            {
                yield return StartCoroutine(player.PayStock(handCost));
            }
            yield return StartCoroutine(player.PlaceCardOnStage(card, destination));
        }
        else
        {
            AILog("AI Tried to play a character it couldn't play. [" + card.name + "]");
            MainMenuSingleton.instance.ErrorMessage("AI Tried to play a character it couldn't play. [" + card.name + "]");
        }
        yield return StartCoroutine(player.game.CheckQueue());
    }
    /// <summary>
    /// Ranks by highest OverplayValue, then highest cost, then cards that are not bombs against the
    /// new card, then the largest level gap; an empty list gives null.
    /// </summary>
    DeckCard ChooseCardToOverplay(List<DeckCard> options, DeckCard placedCard)
    {
        if (options.Count == 0)
        {
            return null;
        }
        return options
            .OrderByDescending(card => GetPriority(SectionName.OverplayValue, card))
            .ThenByDescending(card => card.GetIdentity().cost)
            .ThenBy(card => CardIsBombAgainst(card, placedCard) ? 1 : 0)
            .ThenByDescending(card => GetLevelDescrepancy(card, placedCard))
            .First();
    }
    /// <summary>
    /// Positive when the placed card is higher level. Example: placed level 3 over level 1 gives 2.
    /// </summary>
    int GetLevelDescrepancy(DeckCard card, DeckCard placedCard)
    {
        return placedCard.GetLevel() - card.GetLevel();
    }
    /// <summary>
    /// Fills backstage first, left then right, then center right, middle and left; returns null
    /// when all five slots are occupied.
    /// </summary>
    CardZone GetEmptyStagePosition()
    {
        //priority backstage positions
        if (player.leftBackstage.topCard == null)
        {
            return player.leftBackstage;
        }
        if (player.rightBackstage.topCard == null)
        {
            return player.rightBackstage;
        }
        if (player.rightCenterStage.topCard == null)
        {
            return player.rightCenterStage;
        }
        if (player.middleCenterStage.topCard == null)
        {
            return player.middleCenterStage;
        }
        if (player.leftCenterStage.topCard == null)
        {
            return player.leftCenterStage;
        }
        //No empty slot, this is an error state
        return null;
    }

    /// <summary>
    /// Scores a frontal attack by adding value for reversing, for damaging and for bomb effects,
    /// then subtracting plan costs. Example: AttackerValue 100, ReverseValue 50, DefenderValue 30
    /// at 9000 against 8000 gives 180; a hand cost of 1 takes it to 130; at level 1 with under 4
    /// free stock, a stock cost of 2 takes 200 more, ending at -70.
    /// </summary>
    int ValueFrontalAttack(DeckCard defender, DeckCard attacker, CardZone attackerZone, int defenderPower, GameActionPlan planToGetAttacker)
    {
        // An empty plan stands in for a null one, so the cost lines below read it without a null
        // check.
        if (planToGetAttacker == null)
        {
            planToGetAttacker = new GameActionPlan();
        }

        //priority 1 - damage OR Reverse
        int result = GetPriority(SectionName.AttackerValue, attacker);
        int attackerPower = PredictPowerOnStage(attacker, attackerZone);
        if (attackerPower >= defenderPower)
        {
            //will reverse
            result += GetPriority(SectionName.ReverseValue, attacker);
        }
        // Damage value is added only on strictly higher power and when the defender is not a bomb
        // against the attacker; a tie earns only the reverse value.
        if (attackerPower > defenderPower && CardIsBombAgainst(defender, attacker) == false)
        {
            //will damage
            //prefer cards that have ability if predicted to damage.
            result += GetPriority(SectionName.DefenderValue, attacker);
        }
        // A losing attacker that is a bomb against the defender earns a flat 300, and red
        // attackers also get their ReverseValue.
        if (attackerPower < defenderPower && CardIsBombAgainst(attacker, defender))
        {
            result += 300; //more than 3 semi-useless backups
            if (attacker.IsColor(CardColor.Red, null)) //gaining my ability just in case.
            {
                result += GetPriority(SectionName.ReverseValue, attacker);
            }
        }
        result -= 50 * planToGetAttacker.handCost; //make the handcost more important than the cost of the character.
        // Stock cost is penalised only when free stock falls below 2 plus twice the player's
        // level, so a player at level 2 ignores it from 6 free stock upward.
        if ((player.stock.size - savedStock) < 2 + 2 * player.level) //don't want to use stock but if I have to then use less
        {
            result -= 100 * planToGetAttacker.stockCost;
        }

        return result;
    }
}
