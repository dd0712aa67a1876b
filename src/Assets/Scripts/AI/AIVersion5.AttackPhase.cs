using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary> version 5 AI for Weiss Schwarz. This AI uses a text file format to choose effects and points for target selection, as well as simple must-do priority lists. </summary>
public partial class AIVersion5 : AI
{
    /// <summary> coroutine: activate and plan out AI's attacks during this turn's attack phase </summary>
    public override IEnumerator AIAttackPhase()
    {
        // find all cards that can attack: existing on stage and have any attack options available
        List<DeckCard> cardsThatCanAttack = AttackPhase_GetCardsThatCanAttack();
        // Cards that had actions but made no attack. They are left out of later passes.
        List<DeckCard> skippedAttackers = new List<DeckCard>();

        // loop through until there are no more cards left that can attack
        while (cardsThatCanAttack.Count > 0)
        {
            // pick a card to attack with based on priorities from AI file, and the use it to attack
            IOrderedEnumerable<DeckCard> attackerChoices =
                cardsThatCanAttack.OrderByDescending(card => GetValueFromCard(card, CardValue.AttackPriority, new List<DeckCard>())).ThenBy(card => UnityEngine.Random.value);
            DeckCard attacker = attackerChoices.First();
            // Predicted once before attacking and reused for every power comparison below.
            int attackerPower = PredictPowerInSlot(attacker, attacker.location);
            List<CardAction> possibleActions = attacker.GetActionList(false, player);
            bool attacked = false;

            // priority list for each type of attack: back row, then direct
            foreach (CardAction action in possibleActions)
            {
                if (action.actionType == CardActionType.FrontalAttackLeftBackstage)
                {
                    DeckCard defender = player.opponent.leftBackstage.topCard;
                    // An empty backstage slot gives no defender and is skipped. Equal power is
                    // enough to attack.
                    if (defender && defender.GetPower(null) <= attackerPower)
                    {
                        yield return StartCoroutine(player.FrontalAttack(attacker, defender));
                        attacked = true;
                        break;
                    }
                }
                if (action.actionType == CardActionType.FrontalAttackRightBackstage)
                {
                    DeckCard defender = player.opponent.rightBackstage.topCard;
                    if (defender && defender.GetPower(null) <= attackerPower)
                    {
                        yield return StartCoroutine(player.FrontalAttack(attacker, defender));
                        attacked = true;
                        break;
                    }
                }
                if (action.actionType == CardActionType.DirectAttack)
                {
                    yield return StartCoroutine(player.DirectAttack(attacker));
                    attacked = true;
                    break;
                }
            }

            // if did not direct attack or attack the back row, then choose a card to attack in the front row
            if (!attacked)
            {
                bool canFrontalAttack = false;
                bool canSideAttack = false;
                DeckCard frontRowDefender = null;

                // get information about attack options in the front row
                foreach (CardAction action in possibleActions)
                {
                    if (action.actionType == CardActionType.FrontalAttack)
                    {
                        canFrontalAttack = true;
                        // If several front-row actions exist, the target of the last one is used.
                        frontRowDefender = action.attackTarget;
                    }
                    if (action.actionType == CardActionType.SideAttack)
                    {
                        canSideAttack = true;
                        frontRowDefender = action.attackTarget;
                    }
                }

                if (frontRowDefender != null)
                {
                    // choose attack type between frontal and side attack
                    bool chooseSideAttack = false;
                    // frontRowDefender is set, so with no frontal attack the side attack must be
                    // the one available.
                    if (!canFrontalAttack)
                    {
                        chooseSideAttack = true;
                    }
                    else if (canSideAttack)
                    {
                        int defenderPower = frontRowDefender.GetPower(null);

                        // AI's attacker wins: side attack if that alone finishes the opponent, otherwise frontal unless the defender is a bomb against the attacker
                        if (attackerPower > defenderPower)
                        {
                            // ReversePriority defaults to 500 when the file sets nothing, so a
                            // card with no entry passes this check.
                            if (CanSideForExactDamage(attacker, frontRowDefender) && GetValueFromCard(attacker, CardValue.ReversePriority, new List<DeckCard>()) < 700)
                            {
                                chooseSideAttack = true;
                            }
                            else if (CardIsBombAgainst(frontRowDefender, attacker))
                            {
                                // The defender is a bomb against the attacker, so frontal and side
                                // attacks are chosen at random, half and half.
                                chooseSideAttack = UnityEngine.Random.value > 0.5f;
                            }
                            else
                            {
                                chooseSideAttack = false;
                            }
                        }

                        // ties
                        if (attackerPower == defenderPower)
                        {
                            // Strictly above the default 500, so a card with no ReversePriority
                            // entry falls through to the next checks.
                            if (GetValueFromCard(attacker, CardValue.ReversePriority, new List<DeckCard>()) > 500)
                            {
                                chooseSideAttack = false;
                            }
                            else if (CanSideForExactDamage(attacker, frontRowDefender))
                            {
                                chooseSideAttack = true;
                            }
                            else if (frontRowDefender.GetLevel(null) > 0)
                            {
                                chooseSideAttack = false;
                            }
                            else
                            {
                                // An attacker with a cost above 0 always side attacks. A free
                                // attacker decides by coin flip.
                                chooseSideAttack = attacker.GetCost(null) > 0 || UnityEngine.Random.value > 0.5f;
                            }
                        }

                        // defender wins: frontal if the attacker is a bomb against it, otherwise side attack unless the defender's level lowers the damage
                        if (attackerPower < defenderPower)
                        {
                            if (CardIsBombAgainst(attacker, frontRowDefender))
                            {
                                chooseSideAttack = false;
                            }
                            else if (frontRowDefender.GetLevel(null) > 0)
                            {
                                // A defender above level 0 lowers side damage, so side attack only
                                // when it still finishes the opponent.
                                chooseSideAttack = CanSideForExactDamage(attacker, frontRowDefender);
                            }
                            else
                            {
                                chooseSideAttack = true;
                            }
                        }
                    }

                    // attack with chosen attack type
                    if (chooseSideAttack)
                    {
                        yield return StartCoroutine(player.SideAttack(attacker, frontRowDefender));
                        attacked = true;
                    }
                    else
                    {
                        yield return StartCoroutine(player.FrontalAttack(attacker, frontRowDefender));
                        attacked = true;
                    }
                }
            }

            // check if need to wait for attack to resolve and for climax to play
            yield return new WaitForEndOfFrame();
            // The frame wait gives the attack time to resolve before the next check. On the first
            // turn only one attack is made.
            if (attacked && player.game.firstTurn)
            {
                // only one attack on the first turn
                break;
            }
            if (!attacked)
            {
                skippedAttackers.Add(attacker);
            }
            // Rebuilt after every pass because attacks change which cards still have actions.
            // Skipped attackers are excluded, or a card with actions but no chosen attack would
            // top the priority order again and the loop would never end.
            cardsThatCanAttack = AttackPhase_GetCardsThatCanAttack().Except(skippedAttackers).ToList();
        }
    }

    /// <summary> returns true iff the attacker is able to knock down the opponent this turn using only a side attack on the defender card </summary>
    private bool CanSideForExactDamage(DeckCard attacker, DeckCard defender)
    {
        // A side attack loses soul equal to the defender's level. For example, soul 3 against a
        // level 1 defender leaves 2.
        int soulsLeft = attacker.GetSoul(null) - defender.GetLevel(null);
        // Damage still needed for a knockout. At totalDamage 26 it is 2, so the example above
        // returns true.
        int totalDamageNeeded = 28 - player.opponent.totalDamage;
        // Requires a defender above level 0 and at least 1 soul left, so a level 0 defender never
        // counts as exact damage here.
        if (soulsLeft >= 1 && soulsLeft >= totalDamageNeeded && defender.GetLevel(null) > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary> finds cards on center stage that have any action available </summary>
    private List<DeckCard> AttackPhase_GetCardsThatCanAttack()
    {
        List<DeckCard> cardsThatCanAttack = new List<DeckCard>();
        foreach (DeckCard card in player.GetCardsInLocation(GameLocation.CenterStage))
        {
            if (card.GetActionList(false, player).Count > 0)
            {
                cardsThatCanAttack.Add(card);
            }
        }
        return cardsThatCanAttack;
    }

    /// <summary> chooses which slot to play the card into. the rested argument is true iff this is the slot a character should be swapped into during attack/climax </summary>
    public override CardZone ChooseSlotToPlaceCard(DeckCard card, List<CardZone> choices, bool rested)
    {
        List<DeckCard> cardsOnStage = player.GetCardsInLocation(GameLocation.Stage);
        bool preferBackstage = GetValueFromCard(card, CardValue.Backstage, cardsOnStage) > GetValueFromCard(card, CardValue.CenterStage, cardsOnStage);

        // look for center stage stock outputs to use intentionally
        if (player.game.turnPlayer == player && (player.game.phase == Phase.Main || player.game.phase == Phase.Draw || player.game.phase == Phase.Clock))
        {
            // Net output is weighted ten times activate output, so net 2 with activate 1 scores 21
            // and beats net 1 with activate 9 (19). Slot value only breaks ties.
            return choices.OrderByDescending(zone => zone.GetNetOutput() * 10 + zone.GetActivateOutput()).ThenByDescending(zone => SlotValueAfterPlayingCard(card, zone, preferBackstage)).ThenBy(zone => UnityEngine.Random.value).FirstOrDefault();
        }

        // look for unoccupied slots during attack phase to switch around cards if the attacked card was rested
        if (!rested && player.game.turnPlayer == player && (player.game.phase == Phase.Climax || player.game.phase == Phase.Attack))
        {
            return choices.OrderByDescending(zone => zone.GetNetOutput()).ThenByDescending(zone => zone.GetActivateOutput()).ThenBy(zone => UnityEngine.Random.value).FirstOrDefault();
        }

        // forced to put the character in the middle slot so choose that
        int centerValue = GetValueFromCard(card, CardValue.CenterStage, cardsOnStage);
        int backstageValue = GetValueFromCard(card, CardValue.Backstage, cardsOnStage);
        // Only a file value of 1000 or more forces the middle slot; the default 500 never does.
        if (centerValue >= 1000)
        {
            bool MiddleSlotAvailable(CardZone z) => z == player.middleCenterStage;
            IOrderedEnumerable<CardZone> valueOrder1 = choices.Where(MiddleSlotAvailable).OrderByDescending(zone => SlotValueAfterPlayingCard(card, zone, preferBackstage)).ThenBy(zone => UnityEngine.Random.value);
            // When the middle slot is not offered, this falls through to the next rule.
            if (valueOrder1.Count() > 0)
            {
                return valueOrder1.First();
            }
        }

        // AI's backstage priority
        if (preferBackstage)
        {
            bool LeftOrRightSlot(CardZone z) => z == player.leftBackstage || z == player.rightBackstage;
            IOrderedEnumerable<CardZone> valueOrder3 = choices.Where(LeftOrRightSlot).OrderByDescending(zone => SlotValueAfterPlayingCard(card, zone, preferBackstage)).ThenBy(zone => UnityEngine.Random.value);
            if (valueOrder3.Count() > 0)
            {
                return valueOrder3.First();
            }
        }

        // general slot search in slot value order than preference order
        return choices.OrderByDescending(zone => SlotValueAfterPlayingCard(card, zone, preferBackstage)).ThenByDescending(zone => zone.GetNetOutput()).ThenByDescending(zone => zone.GetActivateOutput()).ThenBy(zone => UnityEngine.Random.value).FirstOrDefault();
    }

    /// <summary> value of a slot for the card once played there: open or overplayable slots first, then the row the card prefers, then its predicted power there </summary>
    private int SlotValueAfterPlayingCard(DeckCard card, CardZone zone, bool preferBackstage)
    {
        SlotValueKeys slot = new SlotValueKeys { ai = this, card = card, onStage = player.GetCardsInLocation(GameLocation.Stage), preferBackstage = preferBackstage };
        // Each key outranks the next only while InPreferredRow stays under 10 and PredictedPower
        // under 100,000. For example, an open slot outside the preferred row at 3000 power scores
        // 1,003,000, which beats an occupied preferred slot at 9000 (109,000).
        return slot.OpenOrOverplayable(zone) * 1000000 + slot.InPreferredRow(zone) * 100000 + slot.PredictedPower(zone);
    }

    /// <summary> plays a card and then chooses targets for the played card's effect activations </summary>
    private IEnumerator ActivateBuffSource(BuffSource source, DeckCard target)
    {
        // play character from hand to activate buff source
        CardZone playZone;
        if (source.effectOwner.IsCharacter() && source.effectOwner.location == player.hand && source.effectOwner.CanPlayFromHand())
        {
            playZone = null;

            // choose play location
            List<CardZone> openStages = player.GetOpenStagePositions();
            if (openStages.Count > 0)
            {
                if (openStages.Contains(source.destinationZone))
                {
                    playZone = source.destinationZone;
                }
                else
                {
                    playZone = openStages[0];
                }
            }
            else
            {
                DeckCard card = ChooseOverplayTarget(target, source.effectOwner);
                if (card != null)
                {
                    playZone = card.location;
                }
            }

            // play character
            if (playZone != null)
            {
                // Stock is paid only once a zone is found. With no open slot and no overplay
                // target, nothing is paid or played.
                yield return StartCoroutine(player.PayStock(source.effectOwner.GetCost(null)));
                yield return StartCoroutine(player.PlaceCardOnStage(source.effectOwner, playZone, false, null, null, false));
                Debug.Log("Playing character to activate buff source. " + source.effectOwner.name);

                // plan on using the card's effects
                if (source.timing == BuffTiming.OnPlay || source.timing == BuffTiming.SelfOnPlay)
                {
                    // Recorded after placing but before CheckQueue runs the queue, so the entry
                    // exists when the on-play effect resolves.
                    PlannedEffectTarget target2 = new PlannedEffectTarget();
                    target2.effectCategory = CardEffectCategory.Auto;
                    target2.effectNumber = source.effectNumber;
                    target2.target = target;
                    target2.effectOwner = source.effectOwner;
                    plannedEffectTargets.Add(target2);
                }

                yield return StartCoroutine(player.game.CheckQueue());
            }
            playZone = null;
        }

        // use act
        if (source.timing == BuffTiming.Act && source.effectOwner.onStage)
        {
            List<CardAction> actionList = source.effectOwner.GetActionList(false, player);
            foreach (CardAction cardAction in actionList)
            {
                // actNumber counts from 1 and effectNumber from 0, hence the subtraction.
                if (cardAction.actionType == CardActionType.UseAct && cardAction.actNumber - 1 == source.effectNumber)
                {
                    // The plan is recorded before UseAct so it already exists while the act
                    // resolves.
                    PlannedEffectTarget target2 = new PlannedEffectTarget();
                    target2.effectCategory = CardEffectCategory.Act;
                    target2.effectNumber = source.effectNumber;
                    target2.target = target;
                    target2.effectOwner = source.effectOwner;
                    plannedEffectTargets.Add(target2);

                    Debug.Log("Buff source is using act.");
                    yield return StartCoroutine(player.UseAct(cardAction.card, cardAction.actEffect));
                }
            }
        }

        // swap card to back stage
        if (source.timing == BuffTiming.Assist || source.timing == BuffTiming.GlobalCont)
        {
            if (source.effectOwner.onStage)
            {
                if (source.effectOwner.location != source.destinationZone)
                {
                    yield return StartCoroutine(CardZone.SwapContents(source.effectOwner.location, source.destinationZone));
                }

                // plannedBackstage index 0 is left and 1 is right. plannedAttackers index 0 is
                // left, 1 is middle and 2 is right.
                if (source.destinationZone == player.leftBackstage)
                {
                    plannedBackstage[0] = source.effectOwner;
                }
                if (source.destinationZone == player.rightBackstage)
                {
                    plannedBackstage[1] = source.effectOwner;
                }

                if (source.destinationZone == player.leftCenterStage)
                {
                    plannedAttackers[0] = source.effectOwner;
                }
                if (source.destinationZone == player.middleCenterStage)
                {
                    plannedAttackers[1] = source.effectOwner;
                }
                if (source.destinationZone == player.rightCenterStage)
                {
                    plannedAttackers[2] = source.effectOwner;
                }
            }
        }

        // plan on playing a climax's effect
        if (source.timing == BuffTiming.PlayClimaxForPower)
        {
            // Only the first climax source sets the planned climax and its boost. Every source
            // uses up one unassigned target.
            if (plannedClimax == null)
            {
                plannedClimax = source.effectOwner;
                plannedClimaxPowerBoost = source.power;
            }
            plannedClimaxUnassignedPowerBoostTargets--;
            PlannedEffectTarget target2 = new PlannedEffectTarget();
            target2.effectCategory = CardEffectCategory.Auto;
            target2.effectNumber = 1;
            target2.effectOwner = source.effectOwner;
            target2.target = target;
            plannedEffectTargets.Add(target2);
        }

        // place a character with an on-attack effect into a front row slot it can attack from
        if (source.timing == BuffTiming.OnAttack && source.effectOwner.IsCharacter() && plannedAttackers.Contains(null))
        {
            bool done = false;
            // The first pass takes only slots where a frontal attack would not lose. The second
            // pass takes any empty planned slot.
            for (int preferSideAttack = 0; preferSideAttack <= 1; preferSideAttack++)
            {
                // left, then middle, then right
                for (int slot = 0; slot < 3; slot++)
                {
                    if (plannedAttackers[slot] == null)
                    {
                        CardZone opponentSlot = null;
                        playZone = null;

                        // set this player and opponent's zones depending on slot value
                        if (slot == 0)
                        {
                            // Slots face each other mirrored: our left faces the opponent's right,
                            // and the middles face each other.
                            opponentSlot = player.opponent.rightCenterStage;
                            playZone = player.leftCenterStage;
                        }
                        if (slot == 1)
                        {
                            opponentSlot = player.opponent.middleCenterStage;
                            playZone = player.middleCenterStage;
                        }
                        if (slot == 2)
                        {
                            opponentSlot = player.opponent.leftCenterStage;
                            playZone = player.rightCenterStage;
                        }

                        // use this slot if the frontal attack would not lose, or on the second pass anyway
                        if (preferSideAttack == 1 || opponentSlot.size == 0 || opponentSlot.topCard.GetPower(null) <= PredictPowerInSlot(source.effectOwner, playZone))
                        {
                            if (source.effectOwner.onStage)
                            {
                                if (playZone != source.effectOwner.location)
                                {
                                    yield return StartCoroutine(CardZone.SwapContents(source.effectOwner.location, playZone));

                                    // ability moves the card, note that it will be attacking this slot
                                    yield return StartCoroutine(player.game.CheckQueue());
                                }
                                plannedAttackers[slot] = source.effectOwner;
                                done = true;
                                break;
                            }
                            else if (source.effectOwner.CanPlayFromHand())
                            {
                                // the slot is occupied: move its card elsewhere first
                                if (playZone.size > 0)
                                {
                                    // find open spot to put whatever was on the stage in this slot first
                                    List<CardZone> openStages = player.GetOpenStagePositions();
                                    if (openStages.Count > 0)
                                    {
                                        yield return StartCoroutine(CardZone.SwapContents(playZone, openStages[UnityEngine.Random.Range(0, openStages.Count)]));
                                        yield return StartCoroutine(player.game.CheckQueue());
                                        plannedAttackers[slot] = source.effectOwner;
                                    }
                                    else
                                    {
                                        // With no open slot, the overplay target is swapped into
                                        // this slot so that placing the card overplays it.
                                        DeckCard card = ChooseOverplayTarget(null, source.effectOwner);
                                        if (card != null && card.location != playZone)
                                        {
                                            yield return StartCoroutine(CardZone.SwapContents(playZone, card.location));
                                            yield return StartCoroutine(player.game.CheckQueue());
                                        }
                                    }
                                }
                                yield return StartCoroutine(player.PayStock(source.effectOwner.GetCost(null)));
                                yield return StartCoroutine(player.PlaceCardOnStage(source.effectOwner, playZone, false, null, null, false));
                                Debug.Log("Playing character to activate on attack buff source. " + source.effectOwner.name);
                                yield return StartCoroutine(player.game.CheckQueue());
                                plannedAttackers[slot] = source.effectOwner;
                                done = true;
                                break;
                            }
                        }
                        playZone = null;
                    }
                }
                if (done)
                {
                    break;
                }
            }
        }
    }

    /// <summary> returns true iff the card is playable, and there is enough stock not put aside into savedResources </summary>
    private bool PlayingCharacterIsResourceSafe(DeckCard card)
    {
        // Only cards in their owner's hand can pass. Any other location returns false.
        if (card.location == card.Networkowner.hand)
        {
            if (ResourceIsSavedForPlayingCard(card))
            {
                return true;
            }
            // Stock not reserved must cover the cost. For example, stock 5 with 3 saved allows
            // cost 2 but not cost 3.
            if (player.stock.size - TotalSavedStock() >= card.GetCost(null))
            {
                return true;
            }
        }
        else
        {
            return false;
        }
        return false;
    }

    /// <summary> returns true iff the list savedResources already contains a SavedResource that is of type cost, and saved for this card </summary>
    private bool ResourceIsSavedForPlayingCard(DeckCard card)
    {
        foreach (SavedResource savedResource in savedResources)
        {
            // Names are compared case-insensitively.
            if (savedResource.usage == ResourceUsage.PlayCard && savedResource.cardSavedFor.ToLower() == card.name.ToLower())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary> returns the amount of stock the AI is reserving and wants to keep </summary>
    private int TotalSavedStock()
    {
        int total = 0;
        foreach (SavedResource savedResource in savedResources)
        {
            if (savedResource.resourceType == ResourceType.Stock)
            {
                total += savedResource.amount;
            }
        }
        // Temporary reservations count on top of the saved stock.
        total += tempReservedStock;
        return total;
    }

    /// <summary> store the specified card as a planned climax, and set the climax power boost and unassigned power boost targets variables </summary>
    private void PlanClimax(DeckCard card)
    {
        Debug.Log("Plan Climax (" + card.name + ")");

        plannedClimax = card;
        // ClimaxPower and ClimaxTargetCount default to 0 when the file has no entry for the card.
        plannedClimaxPowerBoost = GetValueFromCard(card, CardValue.ClimaxPower, new List<DeckCard>());
        plannedClimaxUnassignedPowerBoostTargets = GetValueFromCard(card, CardValue.ClimaxTargetCount, new List<DeckCard>());
    }

    /// <summary> looks at the strategy section, and returns a list of colors that the AI wants at the specified level </summary>
    private List<CardColor> GetNeededColors(int playerLevel)
    {
        List<CardColor> goodColors = new List<CardColor>();
        List<string> lines = FindFileSection(FileSection.Strategy);
        foreach (string line in lines)
        {
            // GetINeededColors(n,x,y,z...)
            int i = line.IndexOf("(");
            // Requires a name before the parenthesis; a line starting with "(" is ignored.
            if (i > 0)
            {
                if (Enum.TryParse(line.Substring(0, i).Trim(), true, out StrategyFunction strategyFuncType))
                {
                    List<string> commaSeparatedWords = SplitAtCommas(GetInsideOfParentheses(line, i));
                    // The first argument is the level and must parse as an integer, otherwise
                    // int.Parse throws. Unknown or repeated colors are skipped.
                    if (strategyFuncType == StrategyFunction.GetINeededColors && int.Parse(commaSeparatedWords[0]) == playerLevel)
                    {
                        for (int j = 1; j < commaSeparatedWords.Count; j++)
                        {
                            if (Enum.TryParse(commaSeparatedWords[j], true, out CardColor color))
                            {
                                if (!goodColors.Contains(color))
                                {
                                    goodColors.Add(color);
                                }
                            }
                        }
                    }
                }
            }
        }
        return goodColors;
    }

    /// <summary> scans the AIFileLines, returning every line inside the opening and closing braces of the specified section </summary>
    private List<string> FindFileSection(FileSection section)
    {
        List<string> lines = new List<string>();
        bool alreadyFound = false;

        // the rest of the variables are for ignoring other sections
        int depth = 0;
        bool ignoring = false;
        int depthToIgnore = 0;

        // Brace lines must be exactly "{" or "}", and a section name must be the whole line at
        // depth 0. A section that never appears gives an empty list.
        foreach (string line in AIFileLines)
        {
            // increase or decrease the depth of things we're looking at
            if (line == "{")
            {
                depth++;
            }
            else if (line == "}")
            {
                depth--;
                if (depth < 0)
                {
                    Debug.LogError("Unexpected } in AI file");
                }

                // do nothing if this brace does not close an ignored section
                if (depthToIgnore != depth)
                {
                    // A closing brace of a nested block inside the wanted section lands here, so
                    // collection continues.
                    continue;
                }

                ignoring = false;

                // do nothing if still searching for the wanted section
                if (!alreadyFound)
                {
                    continue;
                }

                // at the end of the wanted section
                break;
            }
            else if (depth == 0)
            {
                if (Enum.TryParse(line, true, out FileSection fileSection))
                {
                    // look for line with exactly the wanted section
                    if (section == fileSection)
                    {
                        alreadyFound = true;
                    }
                    else
                    { 
                        ignoring = true;
                        depthToIgnore = depth;
                    }
                }
            }
            else if (alreadyFound && !ignoring)
            {
                // Only lines inside braces are collected; the brace lines themselves never are.
                lines.Add(line);
            }
        }
        return lines;
    }

    /// <summary> returns an integer from the AI file's card values section, using knowledge of the specified card </summary>
    private int GetValueFromCard(DeckCard card, CardValue value, List<DeckCard> alreadyChecked = null)
    {
        // work on a copy of the already checked cards, leaving out this card
        if (alreadyChecked == null)
        {
            alreadyChecked = new List<DeckCard>();
        }
        else
        {
            // Works on a copy so the caller's list is untouched. This card is removed so it is not
            // counted as a duplicate of itself; Remove drops only the first occurrence.
            alreadyChecked = new List<DeckCard>(alreadyChecked.ToArray());
            alreadyChecked.Remove(card);
        }
        // Default when the file has no matching line. The values listed below start at 0 instead.
        int total = 500;
        if (value == CardValue.BackupPower || value == CardValue.GetReversedValue || value == CardValue.ClimaxPower ||
            value == CardValue.ClimaxTargetCount || value == CardValue.PlayCx || value == CardValue.WaitingRoomValue || value == CardValue.ClockValue || value == CardValue.ElderCard)
        {
            total = 0;
        }

        // dig for card value in file
        int depth = 0;
        int ignoreUntil = 0;
        bool ignoring = false;
        for (int i = cardValuesStartLine; i < AIFileLines.Length; i++)
        {
            string line = AIFileLines[i];

            // stop looking at lines in this section if the section heading changed
            if (depth == 0 && Enum.TryParse(line, true, out FileSection o) && o != FileSection.CardValues)
            {
                ignoring = true;
                ignoreUntil = 0;
            }
            // count braces and stop ignoring things if depth is at the stopping value
            else if (line == "{")
            {
                depth++;
            }
            else if (line == "}")
            {
                depth--;
                if (depth < 0)
                {
                    Debug.LogError("Unexpected } in AI file");
                }
                if (ignoreUntil == depth)
                {
                    ignoring = false;
                }
            }
            // stop looking at lines if we shouldn't really be paying attention to what is in this line
            else if (!ignoring)
            {
                // ignore stuff inside: "card name"/"Auto("/"Act("
                if (depth == 1)
                {
                    // At depth 1 every line is a card name, matched case-insensitively. A block
                    // under any other name is skipped until its closing brace.
                    if (line.ToLower() != card.name.ToLower())
                    {
                        ignoring = true;
                        ignoreUntil = depth;
                    }
                }
                else
                {
                    if (line.StartsWith("If ", true, null))
                    {
                        Debug.LogError("If statement needs parenthesis in " + line);
                    }
                    // Auto( and Act( blocks hold effect settings, not card values, so they are
                    // skipped here.
                    if (line.StartsWith("Auto(", true, null) || line.StartsWith("Act(", true, null))
                    {
                        ignoring = true;
                        ignoreUntil = depth;
                    }

                    // for if statements
                    if (line.StartsWith("If(", true, null))
                    {
                        string bracketsString = GetInsideOfParentheses(line, line.IndexOf("("));
                        // A true condition reads its block as normal. A false one skips the block
                        // until depth returns to this level.
                        if (TestIfStatement(bracketsString, card))
                        {
                            ignoring = false;
                        }
                        else
                        {
                            ignoring = true;
                            ignoreUntil = depth;
                            ignoring = true;
                        }
                    }

                    // duplicate:[value] = [qty]
                    else
                    {
                        // Adds the operand once for each other same-named card in alreadyChecked.
                        // For example, two other copies with "= -100" give -200.
                        if (line.StartsWith("Duplicate:" + value.ToString(), true, null))
                        {
                            string operand = "";
                            for (int j = 1; j < line.Length - 1; j++)
                            {
                                if (line[j] == '=')
                                {
                                    operand = line.Substring(j + 1).Trim();
                                    break;
                                }
                            }
                            if (int.TryParse(operand, out int operandInt))
                            {
                                foreach (DeckCard card2 in alreadyChecked)
                                {
                                    if (card2.name == card.name)
                                    {
                                        total += operandInt;
                                    }
                                }
                            }
                            else
                            {
                                Debug.LogError("Bad operand in " + line);
                            }
                        }

                        // [value] = [number of value]
                        if (line.StartsWith(value.ToString(), true, null))
                        {
                            string operand = "";
                            int operation = 0;
                            // Any '+' or '-' before the '=' picks the operation. "X = 300" sets,
                            // "X += 300" adds, "X -= 300" subtracts. A '-' after the '=' belongs
                            // to the operand.
                            for (int j = 1; j < line.Length - 1; j++)
                            {
                                if (line[j] == '=')
                                {
                                    operand = line.Substring(j + 1).Trim();
                                    break;
                                }
                                else if (line[j] == '+')
                                {
                                    operation = 1;
                                }
                                else if (line[j] == '-')
                                {
                                    operation = 2;
                                }
                            }
                            if (int.TryParse(operand, out int operandInt))
                            {
                                // Lines apply in file order. With the default 500, "AttackPriority
                                // = 800" followed by "AttackPriority += 100" gives 900.
                                if (operation == 0)
                                {
                                    total = operandInt;
                                }
                                if (operation == 1)
                                {
                                    total += operandInt;
                                }
                                if (operation == 2)
                                {
                                    total -= operandInt;
                                }
                            }
                            else
                            {
                                Debug.LogError("Bad operand in " + line);
                            }
                        }
                    }
                }
            }
        }
        return total;
    }

    /// <summary> parses the AI file for information about how to choose this effect, notably the priorities and count values </summary>
    private int GetValueFromCardEffect(DeckCard card, EffectValue value, AIChoiceSettings choiceSettings, CardEffect effect, List<DeckCard> targets)
    {
        if (effect == null)
        {
            // Without an effect, the category comes from the choice settings. Categories other
            // than Act and Auto give 0.
            if (choiceSettings.cardEffectCategory == CardEffectCategory.Act || choiceSettings.cardEffectCategory == CardEffectCategory.Act_Backup)
            {
                return GetValueFromCardEffect(card, value, card, CardSection.Act, choiceSettings.effectNumber, 0);
            }
            if (choiceSettings.cardEffectCategory == CardEffectCategory.Auto)
            {
                return GetValueFromCardEffect(card, value, card, CardSection.Auto, choiceSettings.effectNumber, 0);
            }
            return 0;
        }
        else
        {
            if (effect.originCard == null)
            {
                if (effect.category == CardEffectCategory.Act || effect.category == CardEffectCategory.Act_Backup)
                {
                    return GetValueFromCardEffect(card, value, card, CardSection.Act, choiceSettings.effectNumber, 0);
                }
                if (effect.category == CardEffectCategory.Auto)
                {
                    return GetValueFromCardEffect(card, value, card, CardSection.Auto, choiceSettings.effectNumber, 0);
                }
            }
            else
            {
                // Effects given by another card are looked up under the origin card's section for
                // that origin and category pair.
                if (effect.originCategory == CardEffectCategory.Cont && effect.category == CardEffectCategory.Act)
                {
                    return GetValueFromCardEffect(card, value, effect.originCard, CardSection.ContGivenAct, effect.originEffectNumber, 0);
                }
                if (effect.originCategory == CardEffectCategory.Cont && effect.category == CardEffectCategory.Auto)
                {
                    return GetValueFromCardEffect(card, value, effect.originCard, CardSection.ContGivenAuto, effect.originEffectNumber, 0);
                }
                if (effect.originCategory == CardEffectCategory.Act && effect.category == CardEffectCategory.Auto)
                {
                    return GetValueFromCardEffect(card, value, effect.originCard, CardSection.ActGivenAuto, effect.originEffectNumber, 0);
                }
                if (effect.originCategory == CardEffectCategory.Auto && effect.category == CardEffectCategory.Auto)
                {
                    return GetValueFromCardEffect(card, value, effect.originCard, CardSection.AutoGivenAuto, effect.originEffectNumber, 0);
                }
            }
        }
        Debug.Log("Did not find a section for this card effect");
        // -1 marks a given effect with no matching section.
        return -1;
    }
}
