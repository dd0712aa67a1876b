/*
 * Scores cards and game situations for the AI, builds chains of planned actions and then carries
 * those chains out during the turn. Most numbers come from priority sections of the loaded AI file
 * through GetPriority, adjusted here by board state such as level, clock, stock and backstage
 * slots. Planning methods produce GameActionPlan chains linked through next, and
 * PerformGameActionPlan walks one chain node by node as a coroutine. The lists of planned attacks,
 * committed backstage cards, effect commitments and auto activations are shared state: planners
 * read them to avoid reusing a card, and the executor adds to them. The search target set by a
 * plan step is read later by IsSearchTarget when the search resolves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class AIVersion6 : AI
{
    /// <summary>
    /// Parsed sections of the AI file that the priority and question lookups work from.
    /// </summary>
    private List<AIFileSection> sections = new List<AIFileSection>();
    /// <summary>
    /// Colors in the order the AI wants to gain them; IsNeededColor compares a color's index here
    /// against the player's level.
    /// </summary>
    private List<CardColor> colorPriority = new List<CardColor>();
    /// <summary>
    /// Attacks already chosen this turn; CardIsPlannedAttacker scans it so power planning does not
    /// move or reuse an attacker.
    /// </summary>
    private List<PlannedAttack> plannedAttacks = new List<PlannedAttack>();
    /// <summary>
    /// Cards promised to stay backstage, at most two, because the CommitToBackstage step adds only
    /// while the count is below two.
    /// </summary>
    private List<DeckCard> committedBackstage = new List<DeckCard>();
    /// <summary>
    /// Pending power boosts tied to a zone or a card, summed by GetExtraPowerFromFutureEffects.
    /// </summary>
    private List<EffectTargetCommitment> effectTargetCommitments = new List<EffectTargetCommitment>();
    /// <summary>
    /// Auto effects the AI has decided to use; UseAuto plan steps add to it instead of resolving
    /// anything at once.
    /// </summary>
    private List<PlannedAutoActivation> plannedAutoActivations = new List<PlannedAutoActivation>();

    /// <summary>
    /// Scores attacking directly with attacker, after any costs of the plan that puts it on stage.
    /// For example, an attacker reached by a plan with handCost 2 and stockCost 1 loses 100 for
    /// cards, and another 100 if stock above savedStock is below 2 + 2 * level. At level 2 that
    /// means fewer than 6 spare stock. A null plan stands for no setup actions.
    /// </summary>
    private int ValueDirectAttack(DeckCard attacker, GameActionPlan planToGetAttacker)
    {
        int value = GetPriority(SectionName.AttackerValue, attacker) + GetPriority(SectionName.DirectAttackValue, attacker);
        // When the opponent is low on level or clock, the card's defensive worth counts at half
        // weight, since a direct hit matters more there.
        if (player.opponent.level <= 3 || player.opponent.clock.size <= 2)
        {
            value += GetPriority(SectionName.DefenderValue, attacker) / 2;
        }
        if (planToGetAttacker == null)
        {
            // An empty plan lets the cost lines below read default costs without null checks.
            planToGetAttacker = new GameActionPlan();
        }
        value -= 50 * planToGetAttacker.handCost;
        // Stock is charged only when spare stock, stock not held back in savedStock, is short of
        // the level-scaled reserve; with enough stock the plan's stock cost is free.
        if (player.stock.size - savedStock < 2 + 2 * player.level)
        {
            value -= 100 * planToGetAttacker.stockCost;
        }
        // Cards that the AI file values more as backstage support than as attackers get a flat 50
        // penalty.
        if (GetPriority(SectionName.BackstageValue, attacker) > GetPriority(SectionName.AttackerValue, attacker))
        {
            value -= 50;
        }
        if (attacker.onStage)
        {
            value += 25;
        }
        return value;
    }

    /// <summary>
    /// Estimates the power card would have once placed in zone, which need not be its current
    /// location. Base power plus its own ContSelfPower label is added first. Then each stage card's
    /// GlobalPower, GlobalPowerOnCenterStage and Assist labels are added. Labels are read from the
    /// AI file through CheckForCardLabel, not from live card effects.
    /// </summary>
    private int PredictPowerOnStage(DeckCard card, CardZone zone)
    {
        int power = card.GetPower(null);
        string parameters;
        if (CheckForCardLabel(card, CardLabel.ContSelfPower, out parameters))
        {
            int selfPower;
            // A non-integer ContSelfPower parameter only raises an error message, and the bonus is
            // dropped rather than guessed.
            if (int.TryParse(parameters, out selfPower))
            {
                power += selfPower;
            }
            else
            {
                MainMenuSingleton.instance.ErrorMessage("AI File Error: ContSelfPower should have exactly 1 int parameter.");
            }
        }
        foreach (DeckCard other in player.GetCardsInLocation(GameLocation.Stage, null))
        {
            // A GlobalPower label is skipped on the card itself, so its own aura does not count
            // toward its power.
            if (other != card && CheckForCardLabel(other, CardLabel.GlobalPower, out parameters))
            {
                power += (int)TestValue(parameters, card);
            }
            if (CheckForCardLabel(other, CardLabel.GlobalPowerOnCenterStage, out parameters))
            {
                // The center-stage bonus counts only when the label's owner is a planned attacker,
                // and so will be on center stage, or is the card being predicted.
                if (CardIsPlannedAttacker(other) || card == other)
                {
                    int bonus;
                    // Only the first comma-separated argument is the power bonus; later arguments
                    // are ignored here.
                    if (int.TryParse(SplitAtCommasNotInsideParenthesis(parameters)[0], out bonus))
                    {
                        power += bonus;
                    }
                }
            }
            if (CheckForCardLabel(other, CardLabel.Assist, out parameters))
            {
                // Assist reaches by column: left backstage helps left and middle center, right
                // backstage helps right and middle center. Middle center can therefore gain from
                // both backstage slots.
                if (other.location == player.leftBackstage && (zone == player.leftCenterStage || zone == player.middleCenterStage)
                    || other.location == player.rightBackstage && (zone == player.rightCenterStage || zone == player.middleCenterStage))
                {
                    power += (int)TestValue(parameters, card);
                }
            }
        }
        return power;
    }

    private bool CanDoSomethingToMakeCardPlayable(DeckCard card)
    {
        return false;
    }

    /// <summary>
    /// Lists deck cards that a playable hand card's search effect can fetch, with the action chain
    /// needed for each. The two outputs are parallel: cards[i] is reached by requiredActions[i].
    /// The same deck card can appear more than once through different search cards. Each chain head
    /// carries the hand and stock costs that ValueDirectAttack charges.
    /// </summary>
    private void ListEasilyAccessableCards(out List<DeckCard> cards, out List<GameActionPlan> requiredActions)
    {
        cards = new List<DeckCard>();
        requiredActions = new List<GameActionPlan>();
        foreach (DeckCard handCard in player.hand.GetContents())
        {
            if (!handCard.CanPlayFromHand())
            {
                continue;
            }

            string parameters;
            // The clock test keeps clocking off the table near defeat. It passes below level 3,
            // below 5 clock, or at 5 clock with more than 5 deck cards; && groups tighter than ||
            // here.
            if (CheckForCardLabel(handCard, CardLabel.OnPlayHandClockToSearch, out parameters))
            {
                // Label arguments are: args[0] the index of the auto effect to use, args[1] the
                // condition a deck card must meet to be searched for.
                string[] args = SplitAtCommasNotInsideParenthesis(parameters);
                if (player.hand.size >= 2
                    && (player.level < 3 || player.clock.size < 5 || player.deck.size > 5 && player.clock.size < 6)
                    && args.Length >= 2)
                {
                    foreach (DeckCard deckCard in player.deck.GetContents())
                    {
                        if (TestCondition(args[1], deckCard))
                        {
                            cards.Add(deckCard);
                            // The chain head is added to requiredActions before plan is walked
                            // forward, so the list keeps the head and its costs, not the last
                            // step.
                            GameActionPlan plan = new GameActionPlan();
                            plan.handCost = 2;
                            plan.handClocks = 1;
                            plan.stockCost = handCard.GetCost(null);
                            plan.usedCards.Add(handCard);
                            requiredActions.Add(plan);
                            // Search target goes first so it is already set when the auto effect
                            // resolves during the play step.
                            plan.action = GameAction.SetSearchTarget;
                            plan.target = deckCard;
                            plan.param = deckCard.name;
                            plan.next = new GameActionPlan();
                            plan = plan.next;
                            plan.action = GameAction.UseAuto;
                            plan.target = handCard;
                            // The effect text identifies which auto to use, because
                            // PerformGameActionPlan records the activation by card and text.
                            plan.cardEffectText = handCard.GetAutoEffects(null)[int.Parse(args[0])].text;
                            plan.next = new GameActionPlan();
                            plan = plan.next;
                            plan.action = GameAction.PlayCharacter;
                            plan.target = handCard;
                        }
                    }
                }
            }

            if (CheckForCardLabel(handCard, CardLabel.DropSearch, out parameters))
            {
                string[] args = SplitAtCommasNotInsideParenthesis(parameters);
                if (player.stock.size >= 1 && player.hand.size >= 2 && args.Length >= 2)
                {
                    foreach (DeckCard deckCard in player.deck.GetContents())
                    {
                        if (TestCondition(args[1], deckCard))
                        {
                            cards.Add(deckCard);
                            GameActionPlan plan = new GameActionPlan();
                            plan.handCost = 2;
                            // Stock cost is the card's own cost plus 1, and the guard above
                            // demands at least 1 stock.
                            plan.stockCost = handCard.GetCost(null) + 1;
                            plan.usedCards.Add(handCard);
                            requiredActions.Add(plan);
                            plan.action = GameAction.SetSearchTarget;
                            plan.target = deckCard;
                            plan.param = deckCard.name;
                            plan.next = new GameActionPlan();
                            plan = plan.next;
                            plan.action = GameAction.UseAuto;
                            plan.target = handCard;
                            plan.cardEffectText = handCard.GetAutoEffects(null)[int.Parse(args[0])].text;
                            plan.next = new GameActionPlan();
                            plan = plan.next;
                            plan.action = GameAction.PlayCharacter;
                            plan.target = handCard;
                        }
                    }
                }
            }

            if (CheckForCardLabel(handCard, CardLabel.OnPlayPay1ClockToSearch, out parameters))
            {
                string[] args = SplitAtCommasNotInsideParenthesis(parameters);
                if (player.stock.size >= 1
                    && (player.level < 3 || player.clock.size < 5 || player.deck.size > 5 && player.clock.size < 6)
                    && args.Length >= 2)
                {
                    foreach (DeckCard deckCard in player.deck.GetContents())
                    {
                        // The deck's current top card is never offered as a search result for this
                        // label.
                        if (TestCondition(args[1], deckCard) && deckCard != player.deck.topCard)
                        {
                            cards.Add(deckCard);
                            GameActionPlan plan = new GameActionPlan();
                            plan.handCost = 1;
                            plan.stockCost = handCard.GetCost(null) + 1;
                            plan.usedCards.Add(handCard);
                            requiredActions.Add(plan);
                            plan.action = GameAction.SetSearchTarget;
                            plan.target = deckCard;
                            plan.param = deckCard.name;
                            plan.next = new GameActionPlan();
                            plan = plan.next;
                            plan.action = GameAction.UseAuto;
                            plan.target = handCard;
                            plan.cardEffectText = handCard.GetAutoEffects(null)[int.Parse(args[0])].text;
                            plan.next = new GameActionPlan();
                            plan = plan.next;
                            plan.action = GameAction.PlayCharacter;
                            plan.target = handCard;
                        }
                    }
                }
            }

            if (handCard.IsEvent() && handCard.CanPlayFromHand() && CheckForCardLabel(handCard, CardLabel.EventSearchThenDiscard, out parameters) && player.hand.size >= 2)
            {
                // Finds the lowest SearchValue among the other hand cards; the 1000 start is
                // always replaced because hand size of at least two guarantees one other card.
                int lowestHandValue = 1000;
                foreach (DeckCard otherHandCard in player.hand.GetContents())
                {
                    if (otherHandCard != handCard)
                    {
                        int value = GetPriority(SectionName.SearchValue, otherHandCard);
                        if (value < lowestHandValue)
                        {
                            lowestHandValue = value;
                        }
                    }
                }
                foreach (DeckCard deckCard in player.deck.GetContents())
                {
                    // Only deck cards worth more than that weakest hand card qualify. For example,
                    // with other hand values 120 and 300, a deck card at 150 is listed and one at
                    // 100 is not.
                    if (TestCondition(parameters, deckCard) && GetPriority(SectionName.SearchValue, deckCard) > lowestHandValue)
                    {
                        cards.Add(deckCard);
                        GameActionPlan plan = new GameActionPlan();
                        plan.handCost = 1;
                        plan.stockCost = handCard.GetCost(null);
                        plan.usedCards.Add(handCard);
                        requiredActions.Add(plan);
                        plan.action = GameAction.SetSearchTarget;
                        plan.target = deckCard;
                        plan.param = deckCard.name;
                        plan.next = new GameActionPlan();
                        plan = plan.next;
                        // Events need no auto step; playing the event performs the search.
                        plan.action = GameAction.PlayEvent;
                        plan.target = handCard;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Collects ways to raise target's power in targetZone: backstage Assist cards moved into
    /// position, cards that bounce to backstage on climax play, and hand characters that give power
    /// when played. Each source carries its own action chain, so a caller can run only the sources
    /// it picks. Cards committed backstage or planned as attackers are left out.
    /// </summary>
    private List<PowerGainSource> GetPotentialPowerSources(DeckCard target, CardZone targetZone)
    {
        List<PowerGainSource> sources = new List<PowerGainSource>();
        List<DeckCard> stageCards = player.GetCardsInLocation(GameLocation.Stage, null);
        // A target coming from hand onto a full stage of five would overplay one card, so that
        // card is removed and cannot be counted as a source.
        if (!target.onStage && stageCards.Count == 5)
        {
            DeckCard overplayed = ChooseCardToOverplay(stageCards, target);
            stageCards.Remove(overplayed);
        }
        foreach (DeckCard card in stageCards)
        {
            if (card == target)
            {
                continue;
            }
            string parameters;
            // Cards already committed backstage or attacking are excluded, since this plan would
            // move them.
            if (CheckForCardLabel(card, CardLabel.Assist, out parameters) && !committedBackstage.Contains(card) && !CardIsPlannedAttacker(card))
            {
                // For the left slot, a left-center target needs a movable helper not already left
                // backstage. A middle-center target needs the helper to be on center stage now. A
                // middle-center target can therefore yield both a left and a right source from the
                // same card.
                if (targetZone == player.leftCenterStage && card.location != player.leftBackstage && card.CanMove(null)
                    || targetZone == player.middleCenterStage && player.GetCardsInLocation(GameLocation.CenterStage, null).Contains(card) && card.CanMove(null))
                {
                    // The slot is usable when empty or when its occupant is uncommitted and can be
                    // swapped out.
                    if (player.leftBackstage.topCard == null || !committedBackstage.Contains(player.leftBackstage.topCard) && player.leftBackstage.topCard.CanMove(null))
                    {
                        PowerGainSource source = new PowerGainSource();
                        source.type = PowerGainSourceType.Assist;
                        source.power = (int)TestValue(parameters, target);
                        source.card = card;
                        source.howToUse = new GameActionPlan();
                        GameActionPlan move = source.howToUse;
                        move.target = card;
                        move.action = GameAction.MoveCharacter;
                        move.usedCards.Add(card);
                        // The param is parsed as a GameLocation name by PerformGameActionPlan's
                        // MoveCharacter step.
                        move.param = "LeftBackstage";
                        move.next = new GameActionPlan();
                        // Committing follows the move so later planning treats the helper as fixed
                        // in that slot.
                        GameActionPlan commit = move.next;
                        commit.action = GameAction.CommitToBackstage;
                        commit.target = card;
                        sources.Add(source);
                    }
                }
                if (targetZone == player.rightCenterStage && card.location != player.rightBackstage && card.CanMove(null)
                    || targetZone == player.middleCenterStage && player.GetCardsInLocation(GameLocation.CenterStage, null).Contains(card) && card.CanMove(null))
                {
                    if (player.rightBackstage.topCard == null || !committedBackstage.Contains(player.rightBackstage.topCard) && player.rightBackstage.topCard.CanMove(null))
                    {
                        PowerGainSource source = new PowerGainSource();
                        source.type = PowerGainSourceType.Assist;
                        source.power = (int)TestValue(parameters, target);
                        source.card = card;
                        source.howToUse = new GameActionPlan();
                        GameActionPlan move = source.howToUse;
                        move.target = card;
                        move.action = GameAction.MoveCharacter;
                        move.usedCards.Add(card);
                        move.param = "RightBackstage";
                        move.next = new GameActionPlan();
                        GameActionPlan commit = move.next;
                        commit.action = GameAction.CommitToBackstage;
                        commit.target = card;
                        sources.Add(source);
                    }
                }
            }
            // Offered only while a backstage slot is still uncommitted. The slot itself is picked
            // at run time by MoveToAvailableBackstage.
            if (CheckForCardLabel(card, CardLabel.OnClimaxPlayBounceToGivePower, out parameters) && committedBackstage.Count < 2)
            {
                PowerGainSource source = new PowerGainSource();
                source.power = (int)TestValue(parameters, target);
                source.type = PowerGainSourceType.Backstage;
                source.card = card;
                // Marks that the power only arrives if a climax is played, so callers can filter
                // on it.
                source.requiresClimaxPlay = true;
                source.howToUse = new GameActionPlan();
                GameActionPlan move = source.howToUse;
                move.action = GameAction.MoveToAvailableBackstage;
                move.target = card;
                move.usedCards.Add(card);
                move.next = new GameActionPlan();
                GameActionPlan commit = move.next;
                commit.action = GameAction.CommitToBackstage;
                commit.target = card;
                sources.Add(source);
            }
        }
        // Hand sources are considered only while fewer than two attacks are planned or a backstage
        // slot remains uncommitted, leaving room on stage for another character.
        if (plannedAttacks.Count < 2 || committedBackstage.Count < 2)
        {
            foreach (DeckCard handCard in player.hand.GetContents())
            {
                string parameters;
                if (handCard != target && handCard.IsCharacter() && handCard.CanPlayFromHand() && CheckForCardLabel(handCard, CardLabel.OnPlayGivePower, out parameters))
                {
                    string[] args = SplitAtCommasNotInsideParenthesis(parameters);
                    // args[1] is the power, and an optional args[2] restricts which targets
                    // qualify; with only two arguments any target qualifies.
                    if (args.Length < 3 || TestCondition(args[2], target))
                    {
                        PowerGainSource source = new PowerGainSource
                        {
                            power = (int)TestValue(args[1], target),
                            card = handCard,
                            type = PowerGainSourceType.OnPlay,
                            howToUse = new GameActionPlan()
                        };
                        GameActionPlan play = source.howToUse;
                        play.action = GameAction.PlayCharacter;
                        play.target = handCard;
                        play.usedCards.Add(handCard);
                        play.handCost = 1;
                        play.stockCost = handCard.GetCost(null);
                        sources.Add(source);
                    }
                }
            }
        }
        return sources;
    }

    /// <summary>
    /// Runs a named action section of the AI file as a coroutine; a missing section finishes
    /// without doing anything.
    /// </summary>
    private IEnumerator PerformActionSection(SectionName sectionName)
    {
        AIFileSection section = GetFileSection(sectionName);
        if (section != null)
        {
            yield return StartCoroutine(ParseActionSection(section.lines));
        }
    }

    /// <summary>
    /// Evaluates a question section of the AI file as a small program of If, Else and Return lines
    /// with brace nesting, and returns the first Return reached. A missing section or one that ends
    /// without Return yields false. For example, "If A {", "Return B", "} Else {", "Return C", "}"
    /// with A false skips to the Else at depth 0 and returns C.
    /// </summary>
    private bool TestQuestionSection(SectionName sectionName, DeckCard card = null)
    {
        AIFileSection section = GetFileSection(sectionName);
        if (section == null)
        {
            AILog("Missing file section " + sectionName.ToString());
            return false;
        }
        int depth = 0;
        bool skipping = false;
        int skipDepth = 0;
        bool lastIfFailed = false;
        for (int lineIndex = 0; lineIndex < section.lines.Count; lineIndex++)
        {
            string line = section.lines[lineIndex];
            // A closing brace lowers depth before the line is read, so "} Else {" is judged at the
            // outer level where a skip began.
            if (line.StartsWith("}"))
            {
                depth--;
                // Skipping ends when depth drops back to where the failed branch opened, so nested
                // blocks inside a skipped branch stay skipped.
                if (skipping && skipDepth == depth)
                {
                    skipping = false;
                }
            }
            if (!skipping)
            {
                string command, condition, rest;
                // Braces are stripped so DivideLine sees only the command, condition and
                // remainder.
                DivideLine(line.Replace("{", "").Replace("}", ""), out command, out condition, out rest);
                ActionSectionCommand parsed;
                if (Enum.TryParse<ActionSectionCommand>(command, out parsed))
                {
                    if (parsed == ActionSectionCommand.If)
                    {
                        if (TestCondition(condition, card))
                        {
                            lastIfFailed = false;
                        }
                        else
                        {
                            lastIfFailed = true;
                            skipDepth = depth;
                            skipping = true;
                        }
                    }
                    // An Else is skipped when the last evaluated If succeeded; lastIfFailed is
                    // only updated by If lines actually evaluated.
                    if (parsed == ActionSectionCommand.Else && !lastIfFailed)
                    {
                        skipping = true;
                        skipDepth = depth;
                    }
                    if (parsed == ActionSectionCommand.Return)
                    {
                        return TestCondition(condition, card);
                    }
                }
            }
            // An opening brace raises depth after the line, so a failed If records skipDepth as
            // the level outside its own block.
            if (line.EndsWith("{"))
            {
                depth++;
            }
        }
        return false;
    }

    /// <summary>
    /// Executes a plan chain in order, waiting on each game coroutine before the next node. Each
    /// node re-checks its preconditions at run time, such as whether the card is still in hand or
    /// able to move. A step whose state has changed is passed over rather than aborting the chain.
    /// </summary>
    private IEnumerator PerformGameActionPlan(GameActionPlan plan)
    {
        AILog("Action Plan: \n" + plan.ToString());
        while (plan != null)
        {
            if (plan.action == GameAction.PlayCharacter && plan.target.location == player.hand && plan.target.CanPlayFromHand())
            {
                CardZone zone;
                GameLocation location;
                // The param is matched to a GameLocation case-insensitively. Without one, the card
                // goes to an empty stage slot, or failing that over the card ChooseCardToOverplay
                // picks.
                if (Enum.TryParse<GameLocation>(plan.param, true, out location))
                {
                    zone = player.GetZone(location, null);
                }
                else
                {
                    zone = GetEmptyStagePosition();
                    if (zone == null)
                    {
                        zone = ChooseCardToOverplay(player.GetCardsInLocation(GameLocation.Stage, null), plan.target).location;
                    }
                }
                AILog("Playing [" + plan.target.name + "] with action plan");
                yield return StartCoroutine(PlayCharacterFromHand(plan.target, zone, true));
            }
            if (plan.action == GameAction.PlayEvent && plan.target.location == player.hand && plan.target.CanPlayFromHand())
            {
                yield return StartCoroutine(player.PlayEvent(plan.target));
                // The queue is processed after the event so its triggered effects resolve before
                // the next step.
                yield return StartCoroutine(player.game.CheckQueue());
            }
            if (plan.action == GameAction.UseAuto)
            {
                // Only records the intent; the activation is matched by card and effect text when
                // that auto triggers.
                PlannedAutoActivation activation = new PlannedAutoActivation(plan.target, plan.cardEffectText);
                plannedAutoActivations.Add(activation);
            }
            if (plan.action == GameAction.UseAct)
            {
                List<CardAction> actions = plan.target.GetActionList(false, player);
                foreach (CardAction cardAction in actions)
                {
                    // Every act on the card with matching text is used, not just the first.
                    if (cardAction.actionType == CardActionType.UseAct && cardAction.actEffect.text == plan.cardEffectText)
                    {
                        yield return StartCoroutine(player.UseAct(plan.target, cardAction.actEffect));
                    }
                }
            }
            if (plan.action == GameAction.SetSearchTarget)
            {
                // Read by IsSearchTarget, so a later search prefers exactly this card.
                plannedSearchTarget = plan.target;
            }
            GameLocation moveLocation;
            if (plan.action == GameAction.MoveCharacter && Enum.TryParse<GameLocation>(plan.param, true, out moveLocation))
            {
                CardZone destination = player.GetZone(moveLocation, null);
                // A swap happens only if the card is on stage, movable and going somewhere new,
                // and the destination is empty or its card can also move.
                if (destination != plan.target.location && plan.target.onStage && plan.target.CanMove(null))
                {
                    if (destination.topCard == null || destination.topCard.CanMove(null))
                    {
                        yield return StartCoroutine(CardZone.SwapContents(plan.target.location, destination));
                    }
                }
            }
            if (plan.action == GameAction.MoveToAvailableBackstage && plan.target.onStage && plan.target.location != player.rightBackstage && plan.target.location != player.leftBackstage && plan.target.CanMove(null))
            {
                CardZone destination = null;
                // With both backstage slots empty, the side is chosen at random.
                if (player.leftBackstage.topCard == null && player.rightBackstage.topCard == null)
                {
                    destination = UnityEngine.Random.value > 0.5f ? player.leftBackstage : player.rightBackstage;
                }
                if (destination == null)
                {
                    // If only one slot is empty, that slot is used; when both are filled the
                    // checks fall through.
                    if (player.leftBackstage.topCard == null)
                    {
                        destination = player.leftBackstage;
                    }
                    if (player.rightBackstage.topCard == null)
                    {
                        destination = player.rightBackstage;
                    }
                }
                if (destination == null)
                {
                    // With both slots full and none committed, the card replaces the occupant
                    // scoring lower on BackstageValue, with rested cards counted 100 higher. For
                    // example, left 300 standing against right 250 rested scores 300 to 350, so
                    // the left card is replaced.
                    if (committedBackstage.Count == 0)
                    {
                        int leftValue = GetPriority(SectionName.BackstageValue, player.leftBackstage.topCard) + (player.leftBackstage.topCard.position == CardPosition.Rest ? 100 : 0);
                        int rightValue = GetPriority(SectionName.BackstageValue, player.rightBackstage.topCard) + (player.rightBackstage.topCard.position == CardPosition.Rest ? 100 : 0);
                        if (leftValue > rightValue)
                        {
                            destination = player.rightBackstage;
                        }
                        else
                        {
                            destination = player.leftBackstage;
                        }
                    }
                    // With one slot committed, the other slot is used; with both committed
                    // destination stays null and no move happens.
                    if (committedBackstage.Count == 1)
                    {
                        if (committedBackstage.Contains(player.leftBackstage.topCard))
                        {
                            destination = player.rightBackstage;
                        }
                        if (committedBackstage.Contains(player.rightBackstage.topCard))
                        {
                            destination = player.leftBackstage;
                        }
                    }
                }
                if (destination != null)
                {
                    if (destination.topCard == null || destination.topCard.CanMove(null))
                    {
                        yield return StartCoroutine(CardZone.SwapContents(plan.target.location, destination));
                    }
                }
            }
            // Commitment is capped at two, the number of backstage slots.
            if (plan.action == GameAction.CommitToBackstage && committedBackstage.Count < 2)
            {
                committedBackstage.Add(plan.target);
            }
            plan = plan.next;
        }
    }

    private bool GameActionPlanIsPossible(GameActionPlan plan)
    {
        return true;
    }

    /// <summary>
    /// Adds up pending power promised to card, by matching its current zone or the card itself. A
    /// commitment matching both ways counts once.
    /// </summary>
    private int GetExtraPowerFromFutureEffects(DeckCard card)
    {
        int power = 0;
        foreach (EffectTargetCommitment commitment in effectTargetCommitments)
        {
            if (commitment.targetZone == card.location || commitment.targetCard == card)
            {
                power += commitment.power;
            }
        }
        return power;
    }

    private bool CardIsPlannedAttacker(DeckCard card)
    {
        foreach (PlannedAttack attack in plannedAttacks)
        {
            if (attack.attacker == card)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Scores how dangerous an opponent card is, starting from its current power and adding fixed
    /// bonuses for level 3, combo text, acts, damaging effects, a change clause and reverse
    /// triggers. For example, a level 3 card of 9000 power with one CxCombo effect scores 9000 +
    /// 2000 + 4 × 2000 = 19000 before the other checks.
    /// </summary>
    private int CalculateThreatLevel(DeckCard card)
    {
        int threat = card.GetPower(null);
        if (card.originalLevel == 3)
        {
            threat += 2000;
        }
        bool hasAct = false;
        bool hasDamagingEffect = false;
        foreach (CardEffect effect in card.GetIdentity().cardEffectList)
        {
            // The combo bonus is per effect, so a card with two CxCombo effects gets it twice, and
            // scales with original level.
            if (effect.text.Contains("CxCombo"))
            {
                threat += (card.originalLevel + 1) * 2000;
            }
            if (effect.category == CardEffectCategory.Act)
            {
                hasAct = true;
            }
            // Cont effects are excluded from the damage scan; only effects whose lines actually
            // run are checked for burn, clock moves or standing.
            if (effect.category != CardEffectCategory.Cont)
            {
                foreach (string line in effect.lines)
                {
                    if (line.Trim().StartsWith("Burn") || line.Trim() == "MoveCard OpponentClock" || line.Trim() == "MoveCardToBottom OpponentClock" || line == "Stand")
                    {
                        hasDamagingEffect = true;
                    }
                }
            }
        }
        if (card.TestIfStatement("With CHANGE", card, null, null, null))
        {
            threat += 2000;
        }
        if (hasAct)
        {
            threat += 2000;
        }
        if (hasDamagingEffect)
        {
            threat += 3500;
        }
        if (OpponentCardHasOnReverseOpponentEffect(card))
        {
            threat += 2000;
        }
        if (card.HasAppliedEffect(AppliedEffectType.GreatPerformance, null))
        {
            // Great Performance adds a bonus large enough to outweigh every other term combined.
            threat += 100000;
        }
        return threat;
    }

    /// <summary>
    /// Reports whether card has a usable auto effect that triggers when it reverses an opponent
    /// card, apart from CxCombo effects. An effect is blocked if any line contains MyTurn or its
    /// PayCost line is a cost the card's owner cannot pay now. The first unblocked effect returns
    /// true.
    /// </summary>
    private bool OpponentCardHasOnReverseOpponentEffect(DeckCard card)
    {
        foreach (CardEffect effect in card.GetAutoEffects(null))
        {
            if (effect.label == (int)AutoEffectLabel.OnReverseOpponent && !effect.text.Contains("CxCombo"))
            {
                bool blocked = false;
                foreach (string line in effect.lines)
                {
                    if (line.Contains("MyTurn"))
                    {
                        blocked = true;
                    }
                    else if (line.StartsWith("PayCost") && !player.opponent.CanPayCost(EffectCost.ParseCost(line.Substring(8), ""), card, false, effect.category, effect.text))
                    {
                        blocked = true;
                    }
                }
                if (!blocked)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Estimates the chance that an unseen card of who is a climax, assuming eight climaxes per
    /// deck. Climaxes already seen in public zones are subtracted, and cards that cannot be seen
    /// are added to the unknown pool. For example, 3 known climaxes with 20 deck cards and 2 hidden
    /// stock cards gives 5 / 22, about 0.23.
    /// </summary>
    public override float PredictedClimaxRatio(Player who)
    {
        int knownClimaxes = who.waitingRoom.CountClimax() + who.memory.CountClimax() + who.clock.CountClimax() + who.climax.size;
        int unknownCards = who.deck.size;
        // The AI sees its own whole hand and whichever of its stock it can track, plus markers it
        // owns.
        if (who == player)
        {
            knownClimaxes += player.hand.CountClimax();
            foreach (DeckCard card in player.stock.GetContents())
            {
                if (card.locationIsKnowable)
                {
                    if (card.IsClimax())
                    {
                        knownClimaxes++;
                    }
                }
                else
                {
                    unknownCards++;
                }
            }
            foreach (DeckCard card in player.GetCardsInLocation(GameLocation.AllMarkers, null))
            {
                if (card.Networkowner == player && card.IsClimax())
                {
                    knownClimaxes++;
                }
            }
        }
        else
        {
            // For the opponent, hand, stock and marker cards count as known only when revealed to
            // this side; the rest join the unknown pool.
            foreach (DeckCard card in who.hand.GetContents())
            {
                if (card.locationIsKnowableToOpponent)
                {
                    if (card.IsClimax())
                    {
                        knownClimaxes++;
                    }
                }
                else
                {
                    unknownCards++;
                }
            }
            foreach (DeckCard card in who.stock.GetContents())
            {
                if (card.locationIsKnowableToOpponent)
                {
                    if (card.IsClimax())
                    {
                        knownClimaxes++;
                    }
                }
                else
                {
                    unknownCards++;
                }
            }
            foreach (DeckCard card in who.GetCardsInLocation(GameLocation.AllMarkers, null))
            {
                if (card.faceUp || card.locationIsKnowableToOpponent)
                {
                    if (card.IsClimax())
                    {
                        knownClimaxes++;
                    }
                }
                else
                {
                    unknownCards++;
                }
            }
        }
        // Float division: with no unknown cards this gives infinity or NaN rather than throwing.
        return (float)(8 - knownClimaxes) / unknownCards;
    }

    private void AILog(string message)
    {
        Debug.Log(message);
    }

    private bool IsPlayableCharacterByLevelAndColor(DeckCard handCard)
    {
        // A level 0 character ignores color, and any other needs the player's color or an effect
        // waiving it.
        return handCard.IsCharacter() && handCard.GetLevel(null) <= player.level && (handCard.GetLevel(null) == 0 || player.HasColor(handCard.GetColor(null)) || handCard.HasAppliedEffect(AppliedEffectType.IgnoreColorRequirement, null));
    }

    private int GetSearchValue(DeckCard card)
    {
        return GetPriority(SectionName.SearchValue, card);
    }

    /// <summary>
    /// Returns 1 when the card meets the current costTargetIf condition, 0 when it does not or when
    /// no condition is set.
    /// </summary>
    private int MatchesCostTarget(DeckCard card)
    {
        if (costTargetIf == null || !TestCondition(costTargetIf, card))
        {
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// Positive when the AI file values the card more in the waiting room than as a search find.
    /// </summary>
    private int GetWaitingRoomValueOverSearchValue(DeckCard card)
    {
        return GetPriority(SectionName.WRValue, card) - GetPriority(SectionName.SearchValue, card);
    }

    private int MatchesCostTargetSecond(DeckCard card)
    {
        if (costTargetIf == null || !TestCondition(costTargetIf, card))
        {
            return 0;
        }
        return 1;
    }

    private int GetClockValue(DeckCard card)
    {
        return GetPriority(SectionName.ClockValue, card);
    }

    /// <summary>
    /// Returns 1 for a color the player lacks whose place in colorPriority is within reach of their
    /// level. For example, with priority Red then Blue, Blue at index 1 scores 0 at level 0 and 1
    /// from level 1.
    /// </summary>
    private int IsNeededColor(DeckCard card)
    {
        if (!colorPriority.Contains(card.GetIdentity().color) || colorPriority.IndexOf(card.GetIdentity().color) > player.level || player.HasColor(card.GetIdentity().color))
        {
            return 0;
        }
        return 1;
    }

    private int GetSearchValueSecond(DeckCard card)
    {
        return GetPriority(SectionName.SearchValue, card);
    }

    /// <summary>
    /// The card named by a SetSearchTarget step always counts; otherwise searchTargetIf decides,
    /// and a missing condition counts as no match.
    /// </summary>
    private int IsSearchTarget(DeckCard card)
    {
        if (card != plannedSearchTarget)
        {
            if (searchTargetIf == null || !TestCondition(searchTargetIf, card))
            {
                return 0;
            }
        }
        return 1;
    }

    private int GetSearchValueThird(DeckCard card)
    {
        return GetPriority(SectionName.SearchValue, card);
    }

    private int IsNotPlannedAttacker(DeckCard card)
    {
        return CardIsPlannedAttacker(card) ? 0 : 1;
    }

    private int MatchesCostTargetThird(DeckCard card)
    {
        if (costTargetIf == null || !TestCondition(costTargetIf, card))
        {
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// The 400 threshold marks a card as strong backstage support in the AI file's BackstageValue
    /// scale.
    /// </summary>
    private int HasHighBackstageValue(DeckCard card)
    {
        if (GetPriority(SectionName.BackstageValue, card) < 400)
        {
            return 0;
        }
        return 1;
    }

    private int IsOnBackstage(DeckCard card)
    {
        if (!player.GetCardsInLocation(GameLocation.BackStage, null).Contains(card))
        {
            return 0;
        }
        return 1;
    }

    private int GetGoingFirstAttackerValue(DeckCard card)
    {
        return GetPriority(SectionName.GoingFirst_Attacker, card);
    }

    /// <summary>
    /// Candidates for going-first backstage placement need a positive score in that section and
    /// must be playable characters.
    /// </summary>
    private bool IsGoingFirstBackstageCandidate(DeckCard card)
    {
        return card.IsCharacter() && card.CanPlayFromHand() && GetPriority(SectionName.GoingFirst_Backstage, card) > 0;
    }

    private int GetGoingFirstBackstageValue(DeckCard card)
    {
        return GetPriority(SectionName.GoingFirst_Backstage, card);
    }

    /// <summary>
    /// Same rule as the backstage candidate check, using the extra center stage section.
    /// </summary>
    private bool IsGoingFirstExtraCenterStageCandidate(DeckCard card)
    {
        return card.IsCharacter() && card.CanPlayFromHand() && GetPriority(SectionName.GoingFirst_ExtraCenterStage, card) > 0;
    }

    private int GetGoingFirstExtraCenterStageValue(DeckCard card)
    {
        return GetPriority(SectionName.GoingFirst_ExtraCenterStage, card);
    }

    private int GetThreatLevel(DeckCard card)
    {
        return CalculateThreatLevel(card);
    }
}
