/*
 * Plans and carries out the AI's main phase as one coroutine: it fills the stage, assigns
 * attackers to lanes, spends power sources and finally rearranges the backstage. On the first turn
 * it places a randomly positioned attacker, up to two LevelAssist cards backstage and up to two
 * more center characters. On later turns a do/while loop works through lanes in passes: reversing
 * attacks, automatic backstage, "bomb" attackers, direct attacks into open lanes, combo attacks,
 * then any remaining attacker. After each pass it restarts the loop if a new playable character
 * reached the hand. The planning fields cleared at the start are shared with the other partial
 * files of AIVersion6.
 */
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class AIVersion6 : AI
{
    /// <summary>
    /// Coroutine for the whole main phase; every game action is awaited with yield return
    /// StartCoroutine, so each step sees the board as the previous step left it.
    /// </summary>
    private IEnumerator MainPhase()
    {
        // Resets every per-turn planning field so nothing planned in an earlier turn leaks into
        // this one's attack and power-gain decisions.
        plannedAttacks.Clear();
        committedBackstage.Clear();
        savedStock = 0;
        powerGainTargetZone = null;
        effectTargetCommitments.Clear();
        plannedAutoActivations.Clear();
        plannedSearchTarget = null;
        searchTargetIf = null;
        costTargetIf = null;
        plannedClimax = null;
        keepOpenBackstage = false;
        willUseNextAuto = false;
        // The first-turn branch uses fixed placement rules instead of the section-driven planning
        // used on later turns.
        if (player.game.firstTurn)
        {
            // Playable hand characters ranked by their AttackerValue priority; only the top one is
            // placed here.
            var firstAttackers = player.hand.GetContents().Where(x => x.IsCharacter() && x.CanPlayFromHand()).OrderByDescending(x => GetPriority(SectionName.AttackerValue, x));
            if (firstAttackers.Count() > 0)
            {
                var firstAttacker = firstAttackers.First();
                CardZone zone = null;
                // The two independent draws give the middle lane 50%, the left lane 25% (0.5 ×
                // 0.5) and the right lane the remaining 25%.
                if (UnityEngine.Random.value < 0.5f)
                {
                    zone = player.middleCenterStage;
                }
                else if (UnityEngine.Random.value < 0.5f)
                {
                    zone = player.leftCenterStage;
                }
                else
                {
                    zone = player.rightCenterStage;
                }
                // A PrefersMiddlePosition label overrides the random lane; the label's value is
                // read but not used.
                if (CheckForCardLabel(firstAttacker, CardLabel.PrefersMiddlePosition, out string labelValue))
                {
                    zone = player.middleCenterStage;
                }
                // No attack target and no access plan are passed, so the attacker is placed
                // without facing a chosen opponent character.
                yield return StartCoroutine(PositionCardAsAttacker(firstAttacker, zone, null, null));
            }
            // Hand is re-read after the attacker was placed; only LevelAssist characters qualify,
            // ranked by PlayFromHand priority. ToList fixes the order, so indices 0 and 1 stay
            // stable across the two plays.
            var backstageCards = player.hand.GetContents().Where(x => x.IsCharacter() && x.CanPlayFromHand() && CheckForCardLabel(x, CardLabel.LevelAssist)).OrderByDescending(x => GetPriority(SectionName.PlayFromHand, x)).ToList();
            if (backstageCards.Count() > 0)
            {
                AILog("Playing [" + backstageCards.ElementAt(0).name + "]");
                // The best LevelAssist card goes to the left backstage slot and the second best,
                // if any, to the right.
                yield return StartCoroutine(PlayCharacterFromHand(backstageCards.ElementAt(0), player.leftBackstage, false));
            }
            if (backstageCards.Count() > 1)
            {
                AILog("Playing [" + backstageCards.ElementAt(1).name + "]");
                yield return StartCoroutine(PlayCharacterFromHand(backstageCards.ElementAt(1), player.rightBackstage, false));
            }
            // Re-queried after the backstage plays so cards already played are excluded; open
            // center positions are read once, so the two plays below use the first two entries of
            // that snapshot.
            var centerCards = player.hand.GetContents().Where(x => x.IsCharacter() && x.CanPlayFromHand()).OrderByDescending(x => GetPriority(SectionName.AttackerValue, x)).ToList();
            var openPositions = player.GetOpenCenterStagePositions();
            if (centerCards.Count() > 0 && openPositions.Count > 0)
            {
                AILog("Playing [" + centerCards.ElementAt(0).name + "]");
                yield return StartCoroutine(PlayCharacterFromHand(centerCards.ElementAt(0), openPositions[0], false));
            }
            if (centerCards.Count() > 1 && openPositions.Count > 1)
            {
                AILog("Playing [" + centerCards.ElementAt(1).name + "]");
                yield return StartCoroutine(PlayCharacterFromHand(centerCards.ElementAt(1), openPositions[1], false));
            }
        }
        else
        {
            // Runs the deck's StartMainPhase action section first; any attacks it plans into
            // plannedAttacks are snapshotted next.
            yield return StartCoroutine(PerformActionSection(SectionName.StartMainPhase));
            player.GetCardsInLocation(GameLocation.OpponentCenterStage, null);
            // Snapshot of the plans made by StartMainPhase; every restart of the loop restores
            // plannedAttacks to exactly this set, dropping plans made in an abandoned pass (board
            // changes already made by awaited coroutines are not undone here).
            var savedAttacks = plannedAttacks.ToArray();
            bool repeat = false;
            do
            {
                plannedAttacks.Clear();
                foreach (var savedAttack in savedAttacks)
                {
                    plannedAttacks.Add(savedAttack);
                }
                repeat = false;
                // Hand snapshot used after this pass to detect newly drawn playable characters.
                var handBefore = player.GetCardsInLocation(GameLocation.Hand, null);
                // Pass 1: try to reverse each opponent character that faces one of our lanes with
                // no planned attacker.
                var targets = GetOpponentCharactersFacingUnassignedAttackerZones();
                while (targets.Count > 0)
                {
                    // Picks the target whose facing zone has the highest Array.IndexOf in
                    // player.opponent.stage; ties keep list order.
                    var attackTarget = targets.OrderByDescending(x => Array.IndexOf(player.opponent.stage, player.opponent.GetZone(GameLocation.Facing, x))).First();
                    int targetPower = attackTarget.GetPower(null);
                    CardZone targetZone = player.opponent.GetZone(GameLocation.Facing, attackTarget);
                    // Our card currently in the lane facing the target, if any; used later as a
                    // tie-breaker so an existing occupant is preferred.
                    DeckCard myCharacterAlreadyFacingTarget = targetZone.topCard;
                    // Set before GetPossibleAttackers so any power prediction it makes is aimed at
                    // this lane.
                    powerGainTargetZone = targetZone;
                    // possibleAttackers is every candidate; accessableCards and howToAccess are
                    // parallel lists, where howToAccess[i] is the plan that makes
                    // accessableCards[i] available.
                    GetPossibleAttackers(out List<DeckCard> possibleAttackers, out List<DeckCard> accessableCards, out List<GameActionPlan> howToAccess, attackTarget, targetZone);
                    if (possibleAttackers.Count > 0)
                    {
                        var winningAttackers = new List<DeckCard>();
                        foreach (var attacker in possibleAttackers)
                        {
                            int predictedPower = PredictPowerOnStage(attacker, targetZone);
                            // A tie is recorded before power sources are counted and is not
                            // recomputed afterwards.
                            bool canReverse = predictedPower > targetPower;
                            bool canTie = predictedPower == targetPower;
                            if (!canReverse)
                            {
                                // Only when plain predicted power falls short are extra sources
                                // estimated. The attacker's own sources count only if they cost no
                                // hand cards and no stock; from other cards only the single best
                                // Boost and single best Assist count, not their sum.
                                var sources = GetPotentialPowerSources(attacker, targetZone);
                                int ownPower = 0;
                                int bestBoost = 0;
                                int bestAssist = 0;
                                foreach (var source in sources)
                                {
                                    if (source.card == attacker)
                                    {
                                        if (source.howToUse.handCost == 0 && source.howToUse.stockCost == 0)
                                        {
                                            ownPower += source.power;
                                        }
                                    }
                                    else
                                    {
                                        if (source.type == PowerGainSourceType.Boost && source.power > bestBoost)
                                        {
                                            bestBoost = source.power;
                                        }
                                        if (source.type == PowerGainSourceType.Assist && source.power > bestAssist)
                                        {
                                            bestAssist = source.power;
                                        }
                                    }
                                }
                                // Example: target 5000, predicted 4000, free own source 500, best
                                // Boost 1000, best Assist 500 gives 6000 > 5000, so the attacker
                                // is treated as able to reverse.
                                if (predictedPower + ownPower + bestBoost + bestAssist > targetPower)
                                {
                                    canReverse = true;
                                }
                            }
                            // A tie is accepted only for cards with a positive ReverseValue
                            // priority, i.e. cards that gain something from trading.
                            if (canReverse || (canTie && GetPriority(SectionName.ReverseValue, attacker) > 0))
                            {
                                winningAttackers.Add(attacker);
                            }
                        }
                        // Ranking: AttackerValue, then AttackerPowerPreference, then the card
                        // already in the lane, then highest predicted power in that lane.
                        var bestAttackers = winningAttackers.OrderByDescending(x => GetPriority(SectionName.AttackerValue, x)).ThenByDescending(x => GetPriority(SectionName.AttackerPowerPreference, x)).ThenByDescending(x => x == myCharacterAlreadyFacingTarget ? 1 : 0).ThenByDescending(x => PredictPowerOnStage(x, targetZone));
                        if (bestAttackers.Count() > 0)
                        {
                            DeckCard bestAttacker = bestAttackers.First();
                            AILog("[" + bestAttacker.name + "] was chosen as the best attacker (P1).");
                            powerGainTargetZone = targetZone;
                            // The access plan is passed only when the attacker has one; the index
                            // lookup relies on accessableCards and howToAccess staying parallel.
                            yield return StartCoroutine(PositionCardAsAttacker(bestAttacker, targetZone, attackTarget, accessableCards.Contains(bestAttacker) ? howToAccess[accessableCards.IndexOf(bestAttacker)] : null));
                            // Power is only topped up if the attacker really ended up in the lane
                            // and is still below the target's live power.
                            if (bestAttacker.location == targetZone && bestAttacker.GetPower(null) < attackTarget.GetPower(null))
                            {
                                // First uses at most one Assist source whose card is on stage,
                                // then breaks out.
                                var powerSources = GetPotentialPowerSources(bestAttacker, targetZone);
                                foreach (var source in powerSources)
                                {
                                    if (source.card.onStage && source.type == PowerGainSourceType.Assist)
                                    {
                                        yield return StartCoroutine(PerformGameActionPlan(source.howToUse));
                                        break;
                                    }
                                }
                                // Still strictly below the power cached before positioning, so a
                                // tie stops here.
                                if (bestAttacker.GetPower(null) < targetPower)
                                {
                                    // Re-aims power gains at the attacker's current zone before
                                    // spending the remaining sources.
                                    powerGainTargetZone = bestAttacker.location;
                                    foreach (var source in powerSources)
                                    {
                                        yield return StartCoroutine(PerformGameActionPlan(source.howToUse));
                                        // Sources are spent in list order until current power plus
                                        // power expected from future effects reaches the target;
                                        // remaining sources are kept.
                                        if (bestAttacker.GetPower(null) + GetExtraPowerFromFutureEffects(bestAttacker) >= targetPower)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        AILog("Attacker zone was left open because no characters are available to attack.");
                    }
                    // The handled target is removed, and so are targets no longer on stage after
                    // the actions above; the copy to an array allows removing from the list while
                    // iterating it.
                    targets.Remove(attackTarget);
                    DeckCard[] remainingTargetsArray = targets.ToArray();
                    foreach (var remaining in remainingTargetsArray)
                    {
                        if (!remaining.onStage)
                        {
                            targets.Remove(remaining);
                        }
                    }
                }
                // A character that is new in hand and playable since the snapshot may change the
                // best assignment, so the pass is abandoned.
                bool gotNewCard = false;
                foreach (var card in player.GetCardsInLocation(GameLocation.Hand, null))
                {
                    if (!handBefore.Contains(card) && card.IsCharacter() && card.CanPlayFromHand())
                    {
                        gotNewCard = true;
                    }
                }
                if (gotNewCard)
                {
                    AILog("Got new card");
                    repeat = true;
                    // continue in a do/while jumps to the while (repeat) check, which with repeat
                    // set restarts the whole loop from the restored plans.
                    continue;
                }
                // Cleared so later passes do not aim power gains at the last pass-1 lane.
                powerGainTargetZone = null;
                if (automaticBackstage)
                {
                    yield return StartCoroutine(AutoBackstage());
                }
                handBefore = player.GetCardsInLocation(GameLocation.Hand, null);
                // Pass 2: targets still unassigned after pass 1 get a "bomb" attacker, one whose
                // AttackerValue priority is at least 900.
                var remainingTargets = GetOpponentCharactersFacingUnassignedAttackerZones();
                if (remainingTargets.Count > 0)
                {
                    foreach (var bombTarget in remainingTargets)
                    {
                        var bombZone = player.opponent.GetZone(GameLocation.Facing, bombTarget);
                        GetPossibleAttackers(out List<DeckCard> bombCandidates, out List<DeckCard> bombAccessable, out List<GameActionPlan> bombPlans, bombTarget, bombZone);
                        // bombTarget.onStage sits inside the filter, so if the target has left the
                        // stage the candidate list is empty. Ranking is power, then level, then
                        // AttackerPowerPreference.
                        var bombAttackers = bombCandidates.Where(x => GetPriority(SectionName.AttackerValue, x) >= 900 && bombTarget.onStage).OrderByDescending(x => x.GetPower(null)).ThenByDescending(x => x.GetLevel(null)).ThenByDescending(x => GetPriority(SectionName.AttackerPowerPreference, x));
                        if (bombAttackers.Count() > 0)
                        {
                            var bombAttacker = bombAttackers.First();
                            AILog("[" + bombAttacker.name + "] will attack as a bomb.");
                            // No target is passed, unlike pass 1, so no follow-up power spending
                            // happens here.
                            yield return StartCoroutine(PositionCardAsAttacker(bombAttacker, bombZone, null, bombAccessable.Contains(bombAttacker) ? bombPlans[bombAccessable.IndexOf(bombAttacker)] : null));
                        }
                    }
                }
                gotNewCard = false;
                foreach (var card in player.GetCardsInLocation(GameLocation.Hand, null))
                {
                    if (!handBefore.Contains(card) && card.IsCharacter() && card.CanPlayFromHand())
                    {
                        gotNewCard = true;
                    }
                }
                if (gotNewCard)
                {
                    AILog("Got new card");
                    repeat = true;
                    continue;
                }
                // Pass 3: direct attacks into our unassigned lanes that face no opponent
                // character.
                var unassignedZones = GetUnassignedAttackerZones();
                handBefore = player.GetCardsInLocation(GameLocation.Hand, null);
                List<CardZone> openZones = new List<CardZone>();
                foreach (var unassignedZone in unassignedZones)
                {
                    // Lanes face across: our left faces the opponent's right, our right faces the
                    // opponent's left and middle faces middle. A lane counts as open only when
                    // that opposing zone is empty.
                    if (unassignedZone == player.leftCenterStage && player.opponent.rightCenterStage.topCard == null)
                    {
                        openZones.Add(unassignedZone);
                    }
                    if (unassignedZone == player.rightCenterStage && player.opponent.leftCenterStage.topCard == null)
                    {
                        openZones.Add(unassignedZone);
                    }
                    if (unassignedZone == player.middleCenterStage && player.opponent.middleCenterStage.topCard == null)
                    {
                        openZones.Add(unassignedZone);
                    }
                }
                // Shuffled so open lanes are filled in random order.
                ShuffleList(openZones);
                foreach (var openZone in openZones)
                {
                    GetPossibleAttackers(out List<DeckCard> directCandidates, out List<DeckCard> directAccessable, out List<GameActionPlan> directPlans, null, openZone);
                    // Only candidates already on stage or in hand qualify. Ranking: AttackerValue,
                    // then candidates without an access plan first, then power, then
                    // AttackerPowerPreference.
                    var directAttackers = directCandidates.Where(x => x.onStage || x.location == player.hand).OrderByDescending(x => GetPriority(SectionName.AttackerValue, x)).ThenByDescending(x => directAccessable.Contains(x) ? 0 : 1).ThenByDescending(x => x.GetPower(null)).ThenByDescending(x => GetPriority(SectionName.AttackerPowerPreference, x));
                    if (directAttackers.Count() > 0)
                    {
                        var directAttacker = directAttackers.First();
                        AILog("[" + directAttacker.name + "] was chosen to direct attack.");
                        yield return StartCoroutine(PositionCardAsAttacker(directAttacker, openZone, null, directAccessable.Contains(directAttacker) ? directPlans[directAccessable.IndexOf(directAttacker)] : null));
                        gotNewCard = false;
                        foreach (var card in player.GetCardsInLocation(GameLocation.Hand, null))
                        {
                            if (!handBefore.Contains(card) && card.IsCharacter() && card.CanPlayFromHand())
                            {
                                gotNewCard = true;
                            }
                        }
                        if (gotNewCard)
                        {
                            // Stops filling lanes as soon as a new playable character arrives; the
                            // check below then restarts the loop.
                            break;
                        }
                    }
                }
                gotNewCard = false;
                foreach (var card in player.GetCardsInLocation(GameLocation.Hand, null))
                {
                    if (!handBefore.Contains(card) && card.IsCharacter() && card.CanPlayFromHand())
                    {
                        gotNewCard = true;
                    }
                }
                if (gotNewCard)
                {
                    AILog("Got new card");
                    repeat = true;
                    continue;
                }
                // Pass 4: remaining targets may be attacked by a card whose combo partner is
                // available, even if it cannot reverse.
                remainingTargets = GetOpponentCharactersFacingUnassignedAttackerZones();
                handBefore = player.GetCardsInLocation(GameLocation.Hand, null);
                if (remainingTargets.Count > 0)
                {
                    // Targets ordered by facing-zone index in the opponent's stage, largest first,
                    // then weakest target first.
                    var comboTargets = remainingTargets.OrderByDescending(x => Array.IndexOf(player.opponent.stage, player.opponent.GetZone(GameLocation.Facing, x))).ThenBy(x => x.GetPower(null));
                    foreach (var comboTarget in comboTargets)
                    {
                        var comboZone = player.opponent.GetZone(GameLocation.Facing, comboTarget);
                        GetPossibleAttackers(out List<DeckCard> comboCandidates, out List<DeckCard> comboAccessable, out List<GameActionPlan> comboPlans, comboTarget, comboZone);
                        var comboAttackers = new List<DeckCard>();
                        foreach (var candidate in comboCandidates)
                        {
                            // The OnAttackCombo label value is inserted into the condition text
                            // "Have(1,<value>)" and tested for the candidate; a card without the
                            // label is skipped.
                            if (CheckForCardLabel(candidate, CardLabel.OnAttackCombo, out string comboCard) && TestCondition("Have(1," + comboCard + ")", candidate))
                            {
                                // Combo attackers must be on stage, in hand, or have AttackerValue
                                // of at least 900.
                                if (candidate.onStage || candidate.location == player.hand || GetPriority(SectionName.AttackerValue, candidate) >= 900)
                                {
                                    comboAttackers.Add(candidate);
                                }
                            }
                        }
                        // On-stage cards first, then higher power, then AttackerValue.
                        var sortedComboAttackers = comboAttackers.OrderByDescending(x => x.onStage ? 1 : 0).ThenByDescending(x => x.GetPower(null)).ThenByDescending(x => GetPriority(SectionName.AttackerValue, x));
                        if (sortedComboAttackers.Count() > 0)
                        {
                            var comboAttacker = sortedComboAttackers.First();
                            AILog("[" + comboAttacker.name + "] was chosen to use its on attack/center stage climax combo against a character that couldn't be reversed earlier.");
                            yield return StartCoroutine(PositionCardAsAttacker(comboAttacker, comboZone, null, comboAccessable.Contains(comboAttacker) ? comboPlans[comboAccessable.IndexOf(comboAttacker)] : null));
                            gotNewCard = false;
                            foreach (var card in player.GetCardsInLocation(GameLocation.Hand, null))
                            {
                                if (!handBefore.Contains(card) && card.IsCharacter() && card.CanPlayFromHand())
                                {
                                    gotNewCard = true;
                                }
                            }
                            if (gotNewCard)
                            {
                                break;
                            }
                        }
                    }
                }
                gotNewCard = false;
                foreach (var card in player.GetCardsInLocation(GameLocation.Hand, null))
                {
                    if (!handBefore.Contains(card) && card.IsCharacter() && card.CanPlayFromHand())
                    {
                        gotNewCard = true;
                    }
                }
                if (gotNewCard)
                {
                    AILog("Got new card");
                    repeat = true;
                    continue;
                }
                // Pass 5: any still-unassigned target gets the strongest on-stage or in-hand
                // attacker, even without a reversal.
                handBefore = player.GetCardsInLocation(GameLocation.Hand, null);
                remainingTargets = GetOpponentCharactersFacingUnassignedAttackerZones();
                if (remainingTargets.Count > 0)
                {
                    var lastTargets = remainingTargets.OrderByDescending(x => Array.IndexOf(player.opponent.stage, player.opponent.GetZone(GameLocation.Facing, x))).ThenBy(x => x.GetPower(null));
                    foreach (var lastTarget in lastTargets)
                    {
                        var lastZone = player.opponent.GetZone(GameLocation.Facing, lastTarget);
                        GetPossibleAttackers(out List<DeckCard> lastCandidates, out List<DeckCard> lastAccessable, out List<GameActionPlan> lastPlans, lastTarget, lastZone);
                        // The random key only decides between cards equal in power and
                        // AttackerValue.
                        var lastAttackers = lastCandidates.Where(x => x.onStage || x.location == player.hand).OrderByDescending(x => x.GetPower(null)).ThenByDescending(x => GetPriority(SectionName.AttackerValue, x)).ThenBy(x => UnityEngine.Random.value);
                        if (lastAttackers.Count() > 0)
                        {
                            var lastAttacker = lastAttackers.First();
                            AILog("[" + lastAttacker.name + "] was chosen to attack a character that couldn't be reversed earlier.");
                            yield return StartCoroutine(PositionCardAsAttacker(lastAttacker, lastZone, null, lastAccessable.Contains(lastAttacker) ? lastPlans[lastAccessable.IndexOf(lastAttacker)] : null));
                        }
                    }
                }
                gotNewCard = false;
                foreach (var card in player.GetCardsInLocation(GameLocation.Hand, null))
                {
                    if (!handBefore.Contains(card) && card.IsCharacter() && card.CanPlayFromHand())
                    {
                        gotNewCard = true;
                    }
                }
                if (gotNewCard)
                {
                    AILog("Got new card");
                    // No continue is needed here because the loop body ends; the while check
                    // restarts it.
                    repeat = true;
                }
            }
            while (repeat);
        }
        // Runs in both branches, after all attack assignments.
        yield return StartCoroutine(PerformActionSection(SectionName.EndMainPhase));

        // Full-stage combo check: the stage counts as full only with 5 cards and none labelled
        // OffTrait.
        bool comboNeedsFullStage = false;
        bool stageIsFull = player.GetCardsInLocation(GameLocation.Stage, null).Count == 5;
        foreach (var stageCard in player.GetCardsInLocation(GameLocation.Stage, null))
        {
            if (CheckForCardLabel(stageCard, CardLabel.OffTrait))
            {
                stageIsFull = false;
            }
            // A card needing a full stage counts only if its combo partner is in hand or it names
            // no partner; an OnReverseCombo value replaces an OnAttackCombo value when both exist.
            if (CheckForCardLabel(stageCard, CardLabel.ComboRequiresFullStage))
            {
                string comboPartner = "";
                if (CheckForCardLabel(stageCard, CardLabel.OnAttackCombo, out string comboLabel))
                {
                    comboPartner = comboLabel;
                }
                if (CheckForCardLabel(stageCard, CardLabel.OnReverseCombo, out comboLabel))
                {
                    comboPartner = comboLabel;
                }
                bool partnerInHand = false;
                foreach (var handCard in player.hand.GetContents())
                {
                    // Hand names are compared as "[name]" lower-cased and trimmed, so a card named
                    // "Alpha " matches the label value "[alpha]".
                    if ("[" + handCard.name.ToLower().Trim() + "]" == comboPartner.ToLower().Trim())
                    {
                        partnerInHand = true;
                    }
                }
                if (partnerInHand || comboPartner == "")
                {
                    comboNeedsFullStage = true;
                }
            }
        }
        if (comboNeedsFullStage && !stageIsFull)
        {
            AILog("Fill stage for combo");
            var zonesToFill = new List<CardZone>();
            // Empty zones and zones holding OffTrait cards both count as needing a filler.
            foreach (var stageZone in player.stage)
            {
                if (stageZone.topCard == null || CheckForCardLabel(stageZone.topCard, CardLabel.OffTrait))
                {
                    zonesToFill.Add(stageZone);
                }
            }
            // With fewer playable characters in hand than zones to fill, a search filter for
            // zero-cost, non-OffTrait characters is stored in searchTargetIf.
            if ((int)TestConditionFunction(ConditionFunction.PlayableCharactersInHand, null, null, "") < zonesToFill.Count)
            {
                searchTargetIf = "IsCharacter && CardCost = 0 && Not HasLabel(OffTrait)";
            }
            foreach (var zoneToFill in zonesToFill)
            {
                // Re-queried for every zone because each play removes a card from hand; lowest
                // level first, then PlayFromHand priority, then random.
                var fillers = player.hand.GetContents().Where(x => x.IsCharacter() && x.CanPlayFromHand() && !CheckForCardLabel(x, CardLabel.OffTrait)).OrderBy(x => x.GetLevel(null)).ThenByDescending(x => GetPriority(SectionName.PlayFromHand, x)).ThenBy(x => UnityEngine.Random.value);
                if (fillers.Count() > 0)
                {
                    yield return StartCoroutine(PlayCharacterFromHand(fillers.First(), zoneToFill, false));
                }
            }
        }

        // Attacks whose predicted power at least equals the target's count as reversing (ties
        // included); cards with positive ReverseValue count as wanting a reversal.
        var reversingAttackers = new List<DeckCard>();
        var reverseSeekers = new List<DeckCard>();
        foreach (var plannedAttack in plannedAttacks)
        {
            if (plannedAttack.target != null && PredictPowerOnStage(plannedAttack.attacker, plannedAttack.stagePos) >= plannedAttack.target.GetPower(null))
            {
                reversingAttackers.Add(plannedAttack.attacker);
            }
            if (GetPriority(SectionName.ReverseValue, plannedAttack.attacker) > 0)
            {
                reverseSeekers.Add(plannedAttack.attacker);
            }
        }
        // Swaps are tried only when fewer attacks reverse than there are attackers wanting to.
        if (reversingAttackers.Count < reverseSeekers.Count)
        {
            // Only on-stage seekers can be swapped, highest ReverseValue first.
            var swapCandidates = reverseSeekers.Where(x => x.onStage).OrderByDescending(x => GetPriority(SectionName.ReverseValue, x));
            var handledAttackers = new List<DeckCard>();
            foreach (var swapCandidate in swapCandidates)
            {
                if (!reversingAttackers.Contains(swapCandidate) && swapCandidate.CanMove(null))
                {
                    foreach (var centerZone in player.centerStage)
                    {
                        int facingPower = GetPowerFacingZone(centerZone);
                        // A lane qualifies when the seeker would match a non-zero facing power
                        // there and it is not the seeker's own lane. Its occupant must be absent,
                        // or movable and not yet handled. The seeker must also outrank the
                        // occupant on ReverseValue, or the occupant must fall short of the facing
                        // power.
                        if (PredictPowerOnStage(swapCandidate, centerZone) >= facingPower && facingPower > 0 && centerZone != swapCandidate.location
                            && (centerZone.topCard == null || (!handledAttackers.Contains(centerZone.topCard) && centerZone.topCard.CanMove(null)))
                            && (centerZone.topCard == null || GetPriority(SectionName.ReverseValue, swapCandidate) > GetPriority(SectionName.ReverseValue, centerZone.topCard) || PredictPowerOnStage(centerZone.topCard, centerZone) < facingPower))
                        {
                            AILog("Exchanging 2 already planned attackers for better reverse value");
                            // Exchanges the seeker's zone with the chosen lane; both cards stay on
                            // stage.
                            yield return StartCoroutine(CardZone.SwapContents(centerZone, swapCandidate.location));
                            handledAttackers.Add(swapCandidate);
                        }
                    }
                }
                // Already-reversing seekers are marked handled so no later swap displaces them.
                if (reversingAttackers.Contains(swapCandidate))
                {
                    handledAttackers.Add(swapCandidate);
                }
            }
        }

        // Ensures at least one center card is standing, i.e. able to attack.
        bool hasStandingAttacker = false;
        foreach (var centerCard in player.GetCardsInLocation(GameLocation.CenterStage, null))
        {
            if (centerCard.position == CardPosition.Stand)
            {
                hasStandingAttacker = true;
            }
        }
        if (!hasStandingAttacker)
        {
            // The movable backstage card with the highest AttackerValue is moved up; removing it
            // from committedBackstage releases it from any backstage role planned earlier.
            var sorted = player.GetCardsInLocation(GameLocation.BackStage, null).Where(x => x.CanMove(null)).OrderByDescending(x => GetPriority(SectionName.AttackerValue, x));
            if (sorted.Count() > 0)
            {
                // Empty center zones ranked by that card's predicted power there, then lanes
                // facing an opponent character, then random.
                var attackZones = player.centerStage.Where(zone => zone.topCard == null).OrderByDescending(zone => PredictPowerOnStage(sorted.First(), zone)).ThenByDescending(zone => GetOpponentFacing(zone) != null ? 1 : 0).ThenBy(zone => UnityEngine.Random.value).ToList();
                if (attackZones.Count() > 0)
                {
                    committedBackstage.Remove(sorted.First());
                    yield return StartCoroutine(PositionCardAsAttacker(sorted.First(), attackZones.First(), GetOpponentFacing(attackZones.First()), null));
                }
            }
        }

        // When the left backstage holds a movable Level3Assist card, the right backstage is empty
        // or holds a movable non-Level3Assist card, the right center card is level 3 or higher and
        // the left center is not, the two backstage contents are exchanged.
        bool swapped = false;
        if (player.leftBackstage.topCard != null && CheckForCardLabel(player.leftBackstage.topCard, CardLabel.Level3Assist) && player.leftBackstage.topCard.CanMove(null)
            && (player.rightBackstage.topCard == null || (!CheckForCardLabel(player.rightBackstage.topCard, CardLabel.Level3Assist) && player.rightBackstage.topCard.CanMove(null)))
            && player.rightCenterStage.topCard != null && player.rightCenterStage.topCard.GetLevel(null) >= 3
            && (player.leftCenterStage.topCard == null || player.leftCenterStage.topCard.GetLevel(null) < 3))
        {
            yield return StartCoroutine(CardZone.SwapContents(player.leftBackstage, player.rightBackstage));
            swapped = true;
        }
        // Mirror case: the Level3Assist card in the right backstage is moved to the left when only
        // the left center card is level 3 or higher.
        if (player.rightBackstage.topCard != null && CheckForCardLabel(player.rightBackstage.topCard, CardLabel.Level3Assist) && player.rightBackstage.topCard.CanMove(null)
            && (player.leftBackstage.topCard == null || (!CheckForCardLabel(player.leftBackstage.topCard, CardLabel.Level3Assist) && player.leftBackstage.topCard.CanMove(null)))
            && player.leftCenterStage.topCard != null && player.leftCenterStage.topCard.GetLevel(null) >= 3
            && (player.rightCenterStage.topCard == null || player.rightCenterStage.topCard.GetLevel(null) < 3))
        {
            yield return StartCoroutine(CardZone.SwapContents(player.leftBackstage, player.rightBackstage));
            swapped = true;
        }
        // The plain LevelAssist rules use the same pattern with level 1 as the threshold and run
        // only if no Level3Assist swap happened.
        if (!swapped)
        {
            if (player.leftBackstage.topCard != null && CheckForCardLabel(player.leftBackstage.topCard, CardLabel.LevelAssist) && player.leftBackstage.topCard.CanMove(null)
                && (player.rightBackstage.topCard == null || (!CheckForCardLabel(player.rightBackstage.topCard, CardLabel.LevelAssist) && player.rightBackstage.topCard.CanMove(null)))
                && player.rightCenterStage.topCard != null && player.rightCenterStage.topCard.GetLevel(null) >= 1
                && (player.leftCenterStage.topCard == null || player.leftCenterStage.topCard.GetLevel(null) < 1))
            {
                yield return StartCoroutine(CardZone.SwapContents(player.leftBackstage, player.rightBackstage));
                swapped = true;
            }
            if (player.rightBackstage.topCard != null && CheckForCardLabel(player.rightBackstage.topCard, CardLabel.LevelAssist) && player.rightBackstage.topCard.CanMove(null)
                && (player.leftBackstage.topCard == null || (!CheckForCardLabel(player.leftBackstage.topCard, CardLabel.LevelAssist) && player.leftBackstage.topCard.CanMove(null)))
                && player.leftCenterStage.topCard != null && player.leftCenterStage.topCard.GetLevel(null) >= 1
                && (player.rightCenterStage.topCard == null || player.rightCenterStage.topCard.GetLevel(null) < 1))
            {
                yield return StartCoroutine(CardZone.SwapContents(player.leftBackstage, player.rightBackstage));
                swapped = true;
            }
        }

        // Standing backstage cards with ActRestSelfToGivePower use the act whose number is the
        // label's first argument; int.Parse throws a FormatException if that argument is not an
        // integer.
        foreach (var backstageCard in player.GetCardsInLocation(GameLocation.BackStage, null))
        {
            if (backstageCard.position == CardPosition.Stand && CheckForCardLabel(backstageCard, CardLabel.ActRestSelfToGivePower, out string actLabel))
            {
                string[] actArguments = SplitAtCommasNotInsideParenthesis(actLabel);
                foreach (var action in backstageCard.GetActionList(false, player))
                {
                    if (action.actionType == CardActionType.UseAct && action.actNumber == int.Parse(actArguments[0]))
                    {
                        yield return StartCoroutine(player.UseAct(backstageCard, action.actEffect));
                    }
                }
            }
        }
    }
}
