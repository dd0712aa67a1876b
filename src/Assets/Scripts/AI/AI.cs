/*
 * Runs a computer-controlled player in a card game as a Unity component that sits beside a Player
 * on the same GameObject. The public turn coroutines (main, climax, attack and counter) and the
 * choice methods are its entry points. The main phase alternates note-driven play checks and act
 * checks across five priority timings. It then tries every stage layout reachable with affordable
 * hand characters, scoring each by placing its cards temporarily through
 * TheoreticalStageArrangement, and carries out the best valid layout. Per-card text note lines
 * steer plays, acts, auto effects, tags and search values, and the choice prompts rank candidates
 * with heuristic scores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Text.RegularExpressions;

public class AI : MonoBehaviour
{
    /// <summary>
    /// Seconds waited after each visible action. The same 0.4 value is also added or subtracted as
    /// a weight in several scoring methods below, so changing it changes those scores as well as
    /// the pacing.
    /// </summary>
    protected const float timeBetweenActions = 0.4f;
    /// <summary>
    /// Order of the five timing passes in AIMainPhase. Comparisons such as thisPriority &lt;=
    /// timing rely on the declared order First &lt; Early &lt; Normal &lt; Late &lt; Last. Note
    /// lines name these members as text and are parsed with Enum.TryParse, so renaming or
    /// reordering members changes how existing notes behave.
    /// </summary>
    protected enum Priority
    {
        First,
        Early,
        Normal,
        Late,
        Last
    }

    /// <summary>
    /// The Player this AI acts for, fetched from the same GameObject in Awake. Almost every method
    /// reads its zones, level, stock or opponent through this field.
    /// </summary>
    protected Player player;

    /// <summary>
    /// Counts the re-plans PlayCharactersFromHand has started during one main phase. AIMainPhase
    /// resets it at the start, and each restart checks it against 5, so a hand that keeps changing
    /// cannot restart the search without end.
    /// </summary>
    private int redoCount;
    /// <summary>
    /// Unity runs Awake before Start, so player is already set when OnStartup runs.
    /// </summary>
    void Awake()
    {
        player = gameObject.GetComponent<Player>();
    }

    /// <summary>
    /// Forwards Unity's Start message to the virtual OnStartup hook, which is empty in this class.
    /// </summary>
    private void Start() {
        OnStartup();
    }
    /// <summary>
    /// Forwards Unity's per-frame Update to the virtual DebugUpdate hook, which is empty in this
    /// class.
    /// </summary>
    private void Update() {
        DebugUpdate();
    }
    protected virtual void DebugUpdate() {

    }

    protected virtual void OnStartup() {
    }
    public virtual void AfterDeckCreated() {
    }

    public virtual void OnTurnStart() {
    }

    private int CombosInHandOrOnField(DeckCard card) {
        int ret = 0;
        foreach (DeckCard otherCard in player.GetCardsInLocation(GameLocation.Stage)) {
            if (otherCard != card && card.IsComboWith(otherCard)) {
                ret += 1;
            }
        }
        return ret;
    }


    /// <summary>
    /// Waits one frame. On the first turn it only places the strongest playable character in the
    /// middle center slot, passing false and null as PlaceCardOnStage's extra arguments. On later
    /// turns it interleaves AIPlayCheck and AIActCheck for each Priority from First to Last. It
    /// runs the full arrangement search once, at Normal timing, and ends by rearranging cards
    /// already on stage. Every step is awaited through player.StartCoroutine, so each one sees the
    /// board left by the step before it.
    /// </summary>
    public virtual IEnumerator AIMainPhase() {
        yield return new WaitForEndOfFrame();
        // Resets the re-plan budget that PlayCharactersFromHand uses during this phase.
        redoCount = 0;
        if (player.game.firstTurn) {
            // The base PredictOpponentsTurnPower returns current power. The chosen card is
            // therefore the strongest playable character in hand, unless a subclass overrides the
            // prediction.
            var chars = player.hand.GetContents().Where(card => card.CanPlayFromHand() && card.IsCharacter()).OrderByDescending(card => PredictOpponentsTurnPower(player, card));
            if (chars.Count() > 0) {
                yield return player.StartCoroutine(player.PlaceCardOnStage(chars.First(), player.middleCenterStage, false, null));
            }
        }
        else {
            yield return player.StartCoroutine(AIPlayCheck(Priority.First));
            yield return player.StartCoroutine(AIActCheck(Priority.First));

            yield return player.StartCoroutine(AIPlayCheck(Priority.Early));
            yield return player.StartCoroutine(AIActCheck(Priority.Early));

            yield return player.StartCoroutine(AIPlayCheck(Priority.Normal));
            // The arrangement search runs after the Normal play check and before the Normal acts.
            // Cards placed by the earlier play checks are therefore already part of the stage it
            // plans around.
            yield return player.StartCoroutine(PlayCharactersFromHand());
            yield return player.StartCoroutine(AIActCheck(Priority.Normal));

            yield return player.StartCoroutine(AIPlayCheck(Priority.Late));
            yield return player.StartCoroutine(AIActCheck(Priority.Late));

            yield return player.StartCoroutine(AIPlayCheck(Priority.Last));
            yield return player.StartCoroutine(AIActCheck(Priority.Last));
            

            print("The AI is making last considerations about positions.");
            // This final pass only permutes cards already on stage, so acts or effects that moved
            // cards during the phase can still be followed by a better layout.
            yield return player.StartCoroutine(RearrangeStage());
        }
    }

    /// <summary>
    /// Lists every stage the player could reach by adding affordable characters from hand, each
    /// with and without a planned climax. It carries out the best one that ArrangementIsValid
    /// accepts: first swapping stage cards into their planned slots, then paying for and placing
    /// the new cards. If resolving a play changes the hand in any other way, or a planned card can
    /// no longer be played, it restarts itself from the new board. At most five restarts are
    /// allowed per main phase, counted by redoCount.
    /// </summary>
    protected IEnumerator PlayCharactersFromHand() {
        print("Play characters from hand");
        TheoreticalStageArrangement current = GetCurrentArrangement();
        // Stock the search may spend. The reserve is 0 here, so all stock is available, and
        // Mathf.Max keeps the result at 0 or above if the reserve ever exceeds the stock.
        int availableStock = Mathf.Max(0, player.stock.size - RequiredStockSavings_PlayingCharacters());
        List<TheoreticalStageArrangement> allArrangements = new List<TheoreticalStageArrangement>();
        BuildArrangementList(allArrangements, current, availableStock);
        yield return new WaitForEndOfFrame();
        print("AI has considered all possible stage arrangements. " + allArrangements.Count);

        // Highest rating first; among equal ratings the arrangement spending more stock comes
        // first. The ordering is lazy, so RateStageArrangement is evaluated for every candidate
        // when the foreach below starts enumerating.
        var chosen = allArrangements.OrderByDescending(arrangement => RateStageArrangement(arrangement)).ThenByDescending(arrangement => arrangement.stockSpent);
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        foreach (TheoreticalStageArrangement choice in chosen) {
            // Only the first arrangement that passes ArrangementIsValid is carried out; the break
            // at the end of this block stops the loop after it.
            if (ArrangementIsValid(choice)) {
                // Records the climax this arrangement assumed. AIClimaxPhase,
                // RateForPowerLoss_Enemy and ChooseEffectTargets read it later to favour that
                // climax.
                player.aiSetting.plannedClimax = choice.plannedClimax;
                // Stage cards are swapped into place before any hand card is played. A swap
                // exchanges two zones. For example, if the plan moves the left-back card to left
                // center, that swap also sends the old left-center card to left back. Locations
                // are read live, so each later test already sees the result of earlier swaps.
                if (choice.leftCenter != null && choice.leftCenter.onStage && choice.leftCenter.location != player.leftCenterStage) {
                    yield return player.StartCoroutine(CardZone.SwapContents(player.leftCenterStage, choice.leftCenter.location));
                    yield return new WaitForSeconds(timeBetweenActions);
                }
                if (choice.middleCenter != null && choice.middleCenter.onStage && choice.middleCenter.location != player.middleCenterStage) {
                    yield return player.StartCoroutine(CardZone.SwapContents(player.middleCenterStage, choice.middleCenter.location));
                    yield return new WaitForSeconds(timeBetweenActions);
                }
                if (choice.rightCenter != null && choice.rightCenter.onStage && choice.rightCenter.location != player.rightCenterStage) {
                    yield return player.StartCoroutine(CardZone.SwapContents(player.rightCenterStage, choice.rightCenter.location));
                    yield return new WaitForSeconds(timeBetweenActions);
                }
                if (choice.leftBack != null && choice.leftBack.onStage && choice.leftBack.location != player.leftBackstage) {
                    yield return player.StartCoroutine(CardZone.SwapContents(player.leftBackstage, choice.leftBack.location));
                    yield return new WaitForSeconds(timeBetweenActions);
                }
                if (choice.rightBack != null && choice.rightBack.onStage && choice.rightBack.location != player.rightBackstage) {
                    yield return player.StartCoroutine(CardZone.SwapContents(player.rightBackstage, choice.rightBack.location));
                    yield return new WaitForSeconds(timeBetweenActions);
                }

                // Collects the planned cards that are not yet on stage, in slot order: left,
                // middle and right center, then left and right back. This order is also the play
                // order.
                List<DeckCard> toPlay = new List<DeckCard>();
                if ((choice.leftCenter != null && !choice.leftCenter.onStage)) {
                    toPlay.Add(choice.leftCenter);
                }
                if (choice.middleCenter != null && !choice.middleCenter.onStage) {
                    toPlay.Add(choice.middleCenter);
                }
                if (choice.rightCenter != null && !choice.rightCenter.onStage) {
                    toPlay.Add(choice.rightCenter);
                }
                if (choice.leftBack != null && !choice.leftBack.onStage) {
                    toPlay.Add(choice.leftBack);
                }
                if (choice.rightBack != null && !choice.rightBack.onStage) {
                    toPlay.Add(choice.rightBack);
                }
                // A plain projection of toPlay, so cards are played in the same slot order.
                IEnumerable<DeckCard> toPlaySorted = toPlay.Select(card=>card);
                foreach (DeckCard card in toPlaySorted) {
                    // Maps the card back to the zone of the slot that plans to hold it.
                    CardZone targetZone = null;
                    if (choice.leftCenter==card) {
                        targetZone = player.leftCenterStage;
                    }
                    if (choice.middleCenter==card) {
                        targetZone = player.middleCenterStage;
                    }
                    if (choice.rightCenter==card) {
                        targetZone = player.rightCenterStage;
                    }
                    if (choice.leftBack==card) {
                        targetZone = player.leftBackstage;
                    }
                    if (choice.rightBack==card) {
                        targetZone = player.rightBackstage;
                    }
                    // A card still in hand is played. A card that has left the hand, for example
                    // because an earlier play's effect moved it, triggers a restart instead.
                    if (card.location == player.hand) {
                        // Snapshot of the hand without the card about to be played. After the play
                        // resolves, it is compared with the hand to detect cards drawn or lost
                        // through effects.
                        List<DeckCard> handBeforePlayingCard = player.hand.GetContents();
                        handBeforePlayingCard.Remove(card);
                        bool rethinkPlan = false;
                        if (card.CanPlayFromHand()) {
                            // Stock is paid only for a positive cost. The card is then placed, and
                            // CheckQueue resolves the effects the placement queued before the hand
                            // is compared.
                            if (card.GetCost() > 0) {
                                yield return player.StartCoroutine(player.PayStock(card.GetCost()));
                            }
                            yield return player.StartCoroutine(player.PlaceCardOnStage(card, targetZone));
                            yield return new WaitForSeconds(timeBetweenActions);
                            yield return player.StartCoroutine(player.game.CheckQueue());
                            yield return new WaitForSeconds(timeBetweenActions);
                            // A card that is in hand now but was not in the snapshot was added by
                            // an effect, and it may change which arrangement is best.
                            foreach (DeckCard newCard in player.hand.GetContents()) {
                                if (!handBeforePlayingCard.Contains(newCard))
                                {
                                    rethinkPlan = true;
                                    print("Rethinking due to new card added");
                                }
                            }
                            // A snapshot card that is now missing was removed by an effect,
                            // possibly one the plan still intends to play.
                            foreach (DeckCard oldCard in handBeforePlayingCard) {
                                if (!player.hand.GetContents().Contains(oldCard)) {
                                    rethinkPlan = true;
                                    print("Rethinking due to card lost");
                                }
                            }
                        }
                        else {
                            // A card that can no longer be played from hand invalidates the
                            // remaining plan.
                            rethinkPlan = true;
                        }
                        // Restarts the whole search from the current board and ends this run. Once
                        // redoCount reaches 5, the rest of the current plan continues without
                        // re-planning.
                        if (rethinkPlan && redoCount < 5) {
                            redoCount += 1;
                            yield return player.StartCoroutine(PlayCharactersFromHand());
                            yield break;
                        }
                    }
                    else {
                        // Same restart rule for a planned card that is no longer in hand; without
                        // budget the loop simply moves on to the next planned card.
                        if (redoCount < 5) {
                            print("Wait lets start over!");
                            redoCount += 1;
                            yield return player.StartCoroutine(PlayCharactersFromHand());
                            yield break;
                        }
                    }
                    targetZone = null;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Uses the same selection and swap steps as PlayCharactersFromHand, but only over orderings of
    /// the cards already on stage plus the climax options. Nothing is paid or played. The chosen
    /// planned climax is still recorded.
    /// </summary>
    protected virtual IEnumerator RearrangeStage()
    {
        List<TheoreticalStageArrangement> allArrangements = GetCombinationsForCurrentStage();
        yield return new WaitForEndOfFrame();
        // No stock tie-break is needed here, because every candidate spends nothing.
        var chosen = allArrangements.OrderByDescending(arrangement => RateStageArrangement(arrangement));
        yield return new WaitForEndOfFrame();
        foreach (TheoreticalStageArrangement choice in chosen)
        {
            if (ArrangementIsValid(choice))
            {
                player.aiSetting.plannedClimax = choice.plannedClimax;
                if (choice.leftCenter != null && choice.leftCenter.onStage && choice.leftCenter.location != player.leftCenterStage)
                {
                    yield return player.StartCoroutine(CardZone.SwapContents(player.leftCenterStage, choice.leftCenter.location));
                    yield return new WaitForSeconds(timeBetweenActions);
                }
                if (choice.middleCenter != null && choice.middleCenter.onStage && choice.middleCenter.location != player.middleCenterStage)
                {
                    yield return player.StartCoroutine(CardZone.SwapContents(player.middleCenterStage, choice.middleCenter.location));
                    yield return new WaitForSeconds(timeBetweenActions);
                } 
                if (choice.rightCenter != null && choice.rightCenter.onStage && choice.rightCenter.location != player.rightCenterStage)
                {
                    yield return player.StartCoroutine(CardZone.SwapContents(player.rightCenterStage, choice.rightCenter.location));
                    yield return new WaitForSeconds(timeBetweenActions);
                }
                if (choice.leftBack != null && choice.leftBack.onStage && choice.leftBack.location != player.leftBackstage)
                {
                    yield return player.StartCoroutine(CardZone.SwapContents(player.leftBackstage, choice.leftBack.location));
                    yield return new WaitForSeconds(timeBetweenActions);
                }
                if (choice.rightBack != null && choice.rightBack.onStage && choice.rightBack.location != player.rightBackstage)
                {
                    yield return player.StartCoroutine(CardZone.SwapContents(player.rightBackstage, choice.rightBack.location));
                    yield return new WaitForSeconds(timeBetweenActions);
                }

                break;
            }
        }
    }

    /// <summary>
    /// Fills arrangements with every slot ordering of every card set reachable from the current
    /// stage. The current stage itself is the first set; ListAllCombinations appends sets with
    /// affordable hand characters added. Only characters that can be played from hand are
    /// considered.
    /// </summary>
    private void BuildArrangementList(List<TheoreticalStageArrangement> arrangements, TheoreticalStageArrangement lastArrangement, int availableStock)
    {
        List<DeckCard> currentStage = player.GetCardsInLocation(GameLocation.Stage);
        List<List<DeckCard>> possibleCombos = new List<List<DeckCard>>();
        // The unchanged stage stays a candidate, so leaving the stage as it is can win the rating.
        possibleCombos.Add(currentStage);
        List<DeckCard> charactersInHand = new List<DeckCard>();
        foreach (DeckCard card in player.hand.GetContents())
        {
            if (card.IsCharacter() && card.CanPlayFromHand())
            {
                charactersInHand.Add(card);
            }
        }
        // Depth starts at 0. The current stage count limits which indexes ListAllCombinations may
        // overwrite once a set reaches five cards.
        ListAllCombinations(possibleCombos, currentStage, charactersInHand, availableStock, currentStage.Count, 0);
        print(possibleCombos.Count.ToString() + " possible combinations of cards");
        // BuildAllPositionCombinations pads each set with nulls in place. It must therefore run
        // only after ListAllCombinations has finished; padding currentStage earlier would make the
        // stage look full during the search.
        foreach (List<DeckCard> combination in possibleCombos)
        {
            BuildAllPositionCombinations(arrangements, combination);
        }
    }

    /// <summary>
    /// Adds every ordering of a card set over the five slots, once with no planned climax and once
    /// for each distinct climax name in hand. The nested loops pick distinct indexes i to m for
    /// leftCenter, middleCenter, rightCenter, leftBack and rightBack, giving 5! = 120 orderings.
    /// Null padding makes some orderings identical; a 3-card set yields each distinct layout twice.
    /// With two distinct climax names in hand, each set adds 120 × 3 = 360 arrangements.
    /// </summary>
    private void BuildAllPositionCombinations(List<TheoreticalStageArrangement> arrangements, List<DeckCard> combination)
    {
        List<DeckCard> currentStage = player.GetCardsInLocation(GameLocation.Stage);

        // Cost and count of the set's cards that are not already on stage, which are the cards
        // this arrangement would play. They become stockSpent and cardsPlayed on every arrangement
        // built from this set.
        int costUsed = 0;
        int cardsUsed = 0;
        foreach (DeckCard card in combination) {
            if (!currentStage.Contains(card)) {
                costUsed += card.GetCost();
                cardsUsed += 1;
            }
        }

        // Pads the list to exactly five entries so every index used below is valid. This mutates
        // the caller's list.
        while (combination.Count() < 5) {
            combination.Add(null);
        }

        // Climaxes are deduplicated by name, so two copies of one climax produce a single group of
        // arrangements. The first copy found in hand is the one planned.
        List<DeckCard> climaxOptions = new List<DeckCard>();
        foreach (DeckCard card in player.hand.GetContents()) {
            if (card.IsClimax()) {
                bool match = false;
                foreach (DeckCard option in climaxOptions) {
                    if (option.name==card.name) {
                        match = true;
                    }
                }
                if (!match) {
                    climaxOptions.Add(card);
                }
            }
        }

        //iterate through every possible front
        for (int i = 0; i < 5; i++)
        {
            for (int j = 0; j < 5; j++) {
                if (j!=i) {
                    for (int k = 0; k < 5; k++) {
                        if (k!=i && k!=j) {
                            for (int l = 0; l < 5; l++) {
                                if (l!=i && l!=j && l!=k) {
                                    for (int m = 0; m < 5; m++) {
                                        if (m!=i && m!=j && m!=k && m!=l) {
                                            // Constructor order maps index i to left center, j to
                                            // middle center, k to right center, l to left back and
                                            // m to right back.
                                            TheoreticalStageArrangement stageArrangement = new TheoreticalStageArrangement(
                                                combination[i],
                                                combination[j],
                                                combination[k],
                                                combination[l],
                                                combination[m],
                                                costUsed,
                                                cardsUsed,
                                                null
                                            );
                                            arrangements.Add(stageArrangement);

                                            // Each climax variant is a copy of the same layout,
                                            // with only plannedClimax changed.
                                            foreach (DeckCard climax in climaxOptions) {
                                                TheoreticalStageArrangement stageArrangement2 = stageArrangement.Copy();
                                                stageArrangement2.plannedClimax = climax;
                                                arrangements.Add(stageArrangement2);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// All orderings of the current stage cards alone; with nothing played, stockSpent and
    /// cardsPlayed are 0.
    /// </summary>
    private List<TheoreticalStageArrangement> GetCombinationsForCurrentStage()
    {
        List<TheoreticalStageArrangement> arrangements = new List<TheoreticalStageArrangement>();
        BuildAllPositionCombinations(arrangements, player.GetCardsInLocation(GameLocation.Stage));
        return arrangements;
    }

    /// <summary>
    /// Recursive search that appends each affordable set of hand characters added to currentConfig,
    /// up to five levels deep. Each card is removed from stillInHand before its branch, so later
    /// siblings never reuse it and each set appears once: a hand of [A, B] gives +A, +A+B and +B. A
    /// card is skipped when its cost exceeds stockLeft, and each branch passes on the stock minus
    /// that cost. With stock 1, A costing 1 and B costing 0, +A+B is still reached because B fits
    /// the remaining 0.
    /// </summary>
    private void ListAllCombinations(List<List<DeckCard>> allLists, List<DeckCard> currentConfig, List<DeckCard> stillInHand, int stockLeft, int cardsOriginallyOnStage, int depth)
    {
        if (depth < 5)
        {
            // Iterates over a copy, because the loop body removes cards from stillInHand.
            foreach (DeckCard nextCard in stillInHand.ToArray())
            {
                stillInHand.Remove(nextCard);
                if (nextCard.GetCost() <= stockLeft)
                {
                    if (currentConfig.Count() < 5)
                    {
                        // Each branch gets its own copies of the configuration and the remaining
                        // hand, so sibling branches do not see each other's additions.
                        List<DeckCard> newConfig = new List<DeckCard>(currentConfig);
                        newConfig.Add(nextCard);
                        allLists.Add(newConfig);
                        ListAllCombinations(allLists, newConfig, new List<DeckCard>(stillInHand), stockLeft - nextCard.GetCost(), cardsOriginallyOnStage, depth + 1);
                    }
                    else
                    {
                        // On a full stage the new card replaces one entry instead, with one branch
                        // per index. Only the first cardsOriginallyOnStage indexes are replaced;
                        // cards appended from hand sit after them.
                        for (int i = 0; i < cardsOriginallyOnStage; i++)
                        {
                            List<DeckCard> newConfig = new List<DeckCard>(currentConfig);
                            newConfig[i] = nextCard;
                            allLists.Add(newConfig);
                            ListAllCombinations(allLists, newConfig, new List<DeckCard>(stillInHand), stockLeft - nextCard.GetCost(), cardsOriginallyOnStage, depth + 1);
                        }
                    }
                }

            }
        }
    }

    /// <summary>
    /// Snapshot of the five slots' top cards, with no stock spent, no cards played and no planned
    /// climax. An empty slot gives null.
    /// </summary>
    private TheoreticalStageArrangement GetCurrentArrangement()
    {
        return new TheoreticalStageArrangement(
            player.leftCenterStage.topCard,
            player.middleCenterStage.topCard,
            player.rightCenterStage.topCard,
            player.leftBackstage.topCard,
            player.rightBackstage.topCard,
            0,
            0,
            null
        );
    }

    /// <summary>
    /// Rejects an arrangement only when a card already on stage would have to change slot and its
    /// CanMove returns false. Cards coming from hand, cards already in their planned slot and empty
    /// slots always pass.
    /// </summary>
    private bool ArrangementIsValid(TheoreticalStageArrangement arrangement) {
        if (arrangement.leftCenter ) {
            if ( arrangement.leftCenter.onStage 
            && arrangement.leftCenter.location != player.leftCenterStage
            && !arrangement.leftCenter.CanMove())
            {
                return false;
            }
        }
        if (arrangement.rightCenter) {
            if ( arrangement.rightCenter.onStage 
                && arrangement.rightCenter.location != player.rightCenterStage
                && !arrangement.rightCenter.CanMove())
            {
                return false;
            }
        }
        if (arrangement.middleCenter) {
            if ( arrangement.middleCenter.onStage 
                && arrangement.middleCenter.location != player.middleCenterStage
                && !arrangement.middleCenter.CanMove())
            {
                return false;
            }
        }
        if (arrangement.rightBack) {
            if ( arrangement.rightBack.onStage 
                && arrangement.rightBack.location != player.rightBackstage
                && !arrangement.rightBack.CanMove())
            {
                return false;
            }
        }
        if (arrangement.leftBack) {
            if ( arrangement.leftBack.onStage 
            && arrangement.leftBack.location != player.leftBackstage
            && !arrangement.leftBack.CanMove())
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// For each stage card, checks every usable act against note lines and uses an act when its
    /// lines allow it at this timing. Lines are read in order. 'ActPriority n P' sets the timing
    /// for act n, and 'ActIf n condition' uses act n when that timing is at or before the current
    /// pass and the condition holds. An ActPriority line therefore affects only the ActIf lines
    /// after it. Example: 'ActPriority 1 Late' followed by 'ActIf 1 …' keeps act 1 unused through
    /// the Normal pass and lets it fire from Late.
    /// </summary>
    private IEnumerator AIActCheck(Priority timing)
    {
        foreach (DeckCard card in player.GetCardsInLocation(GameLocation.Stage)) {
            List<CardAction> actions = card.GetActionList(false, player);
            string[] lines = GetRelevantLines(card).ToArray();
            foreach (CardAction action in actions) {
                if (action.actionType == CardActionType.UseAct) {
                    // Each act starts at Normal timing, so an act with only ActIf lines is never
                    // used in the First or Early passes.
                    Priority thisPriority = Priority.Normal;
                    for (int i = 0; i < lines.Length; i++) {
                        // Text after // is dropped and the line trimmed; blank results are
                        // skipped.
                        string thisLine = Regex.Split(lines[i], "//")[0].Trim();
                        if (thisLine != "") {
                            print("Line: " + thisLine);
                            string[] actionCommand = Regex.Split(thisLine, @"\s+");
                            // An unrecognised first word throws at the else below. Every non-blank
                            // line that reaches this loop must therefore be a known
                            // AISettingsCardCommand, including commands meant for other methods,
                            // such as PlayIf.
                            if (System.Enum.TryParse(actionCommand[0], out AISettingsCardCommand command)) {
                                if (command == AISettingsCardCommand.ActPriority) {
                                    // A non-integer act number throws. A priority word that does
                                    // not parse leaves the current priority unchanged.
                                    if (System.Int32.TryParse(actionCommand[1], out int actionIndex)) {
                                        if (actionIndex == action.actNumber) {
                                            if (System.Enum.TryParse(actionCommand[2], out Priority priorityValue)) {
                                                thisPriority = priorityValue;
                                            }
                                        }
                                    }
                                    else {
                                        throw new System.Exception("First parameter of ActPriority must be the act number in \"" + thisLine + "\" in " + card.name);
                                    }
                                }
                                // ActPriority and ActIf are separate ifs, so a single line is
                                // checked against both; only one command can match it.
                                if (command == AISettingsCardCommand.ActIf && thisPriority <= timing && Int32.TryParse(actionCommand[1], out int actNumber) && actNumber == action.actNumber) {
                                    string ifStatement = "";
                                    // Rebuilds the condition from the third word onward, joined
                                    // with single spaces.
                                    for (int k = 2; k < actionCommand.Length; k++) {
                                        ifStatement += actionCommand[k] + " ";
                                    }
                                    if (card.TestIfStatement(ifStatement.Trim(), card, null, null)) {
                                        yield return player.StartCoroutine(player.UseAct(card, action.actEffect));
                                        yield return new WaitForSeconds(timeBetweenActions);
                                        // After an act is used, the remaining lines for that act
                                        // are skipped; the card's other acts are still checked.
                                        break;
                                    }
                                }
                            }
                            else {
                                throw new System.Exception("Unknown AI Command " + actionCommand[0] + " in \"" + thisLine + "\" in " + card.name);
                            }
                        }
                    }
                }
            }
            // Waits one frame after each stage card.
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Plays at most one character per call: the best-rated one from AIPlayCheck_PickCardToPlay,
    /// with level + 1 stock kept in reserve. On a full stage it overwrites the card with the
    /// highest positive AIPlayCheck_OverplayRating, and plays nothing if no rating is positive.
    /// Otherwise it fills the first empty slot.
    /// </summary>
    protected IEnumerator AIPlayCheck(Priority timing) {
        DeckCard card = AIPlayCheck_PickCardToPlay(timing, RequiredStockSavings_BrainstormStep());
        if (card != null) {
            List<DeckCard> stage = player.GetCardsInLocation(GameLocation.Stage);
            CardZone playZone = null;
            // Five cards is a full stage: two backstage slots and three center slots.
            if (stage.Count == 5) {
                var possibleToOverwrite = stage.Select(c => new {
                    c = c,
                    rating = AIPlayCheck_OverplayRating(c, card)
                }).Where(a=>a.rating>0).OrderByDescending(a=>a.rating).Select(a=>a.c);
                if (possibleToOverwrite.Count() > 0) {
                    playZone = possibleToOverwrite.First().location;
                }
            }
            else {
                // Empty slots are filled in this order: left back, right back, left center, middle
                // center, right center.
                if (player.leftBackstage.topCard == null) {
                    playZone = player.leftBackstage;
                }
                else if (player.rightBackstage.topCard == null) {
                    playZone = player.rightBackstage;
                }
                else if (player.leftCenterStage.topCard == null)
                {
                    playZone = player.leftCenterStage;
                }
                else if (player.middleCenterStage.topCard == null)
                {
                    playZone = player.middleCenterStage;
                }
                else if (player.rightCenterStage.topCard == null)
                {
                    playZone = player.rightCenterStage;
                }
            }

            if (playZone != null) {
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                // Stock is paid first. The card is then placed, and CheckQueue resolves the
                // effects the placement queued.
                yield return player.StartCoroutine(player.PayStock(card.GetCost()));
                yield return player.StartCoroutine(player.PlaceCardOnStage(card, playZone));
                yield return player.StartCoroutine(player.game.CheckQueue());
            }
        }
    }

    /// <summary>
    /// Scores how willing the AI is to play newCard over an existing stage card; only positive
    /// scores lead to an overwrite. An Obsolete card that is rested and was not played this turn
    /// scores 1 + 0.3 = 1.3. The same card played this turn scores 1 − 0.35 + 0.3 = 0.95. An
    /// untagged, cost-0 card not played this turn scores 0.2 under a newCard of level 2 or more,
    /// and 0.5 once rested.
    /// </summary>
    private float AIPlayCheck_OverplayRating(DeckCard card, DeckCard newCard) {
        float ret = 0;
        if (card.HasTag(AICardTags.Obsolete)) {
            ret += 1;
        }

        if (card.HasTag(AICardTags.UselessAfterPlay)) {
            ret += timeBetweenActions;
        }

        if (card.playedThisTurn) {
            ret -= 0.35f;
        }
        else if (newCard.originalLevel >= 2 && card.GetCost() == 0) {
            if (card.HasTag(AICardTags.Attacker)) {
                ret += 0.5f;
            }
            ret += 0.2f;
        }

        // The rested bonus applies only when some other reason already made the score positive, so
        // resting alone never makes a card replaceable.
        if (ret > 0 && card.position == CardPosition.Rest) {
            ret += 0.3f;
        }

        return ret;
    }
    /// <summary>
    /// Keeps playable characters whose cost fits the stock minus savedStock and drops those rated 0
    /// or less. It returns the highest rating, with higher original level breaking ties, or null
    /// when nothing qualifies. Example: at level 1 the reserve is 2, so with 4 stock only cards
    /// costing 2 or less are considered.
    /// </summary>
    private DeckCard AIPlayCheck_PickCardToPlay(Priority timing, int savedStock) {
        IEnumerable<DeckCard> choassenCard = player.hand.GetContents().Where(card => card.IsCharacter() 
            && card.CanPlayFromHand()
            && card.GetCost() <= player.stock.size - savedStock
            ).Select(card => new {
                card = card,
                rating = AIPlayCheck_RateCard(timing, card)
            }).Where(a => a.rating>0).OrderByDescending(a=>a.rating).ThenByDescending(a=>a.card.originalLevel).Select(a=>a.card);
        if (choassenCard.Count() > 0) {
            return choassenCard.First();
        }
        return null;
    }

    /// <summary>
    /// Scores a hand character for AIPlayCheck from its note lines, read in order. PlayPriority
    /// sets the earliest timing for later PlayIf lines (Normal by default). PlayIf marks the card
    /// playable when its condition holds. PlayValue sets the score it then gets (1 by default), and
    /// PlayValueIf does so only when its condition holds; the last matching line wins. A card above
    /// the player's level adds 0.8 even without a PlayIf, and DontPlay returns 0. Example:
    /// PlayValue 1.5, a true PlayIf, and a level 1 card at player level 0 give 2.3.
    /// </summary>
    private float AIPlayCheck_RateCard(Priority timing, DeckCard card) {
        float score = 0;
        List<DeckCard> stage = player.GetCardsInLocation(GameLocation.Stage);
        if (card.HasTag(AICardTags.DontPlay)) {
            return 0;
        }

        bool playConditionSatisfied = false;
        float playValue = 1f;

        Priority ifPriority = Priority.Normal;
        string[] lines = GetRelevantLines(card).ToArray();
        foreach (string aiCommand in lines) {
            // Unlike AIActCheck, blank lines and unknown commands are ignored here rather than
            // thrown. float.Parse still throws on a malformed value.
            string[] actionCommand = Regex.Split(Regex.Split(aiCommand, @"//")[0].Trim(), @"\s+");
            if (System.Enum.TryParse(actionCommand[0], out AISettingsCardCommand command)) {
                // A PlayIf line that comes before a PlayPriority line is judged against the
                // default Normal timing.
                if (command == AISettingsCardCommand.PlayIf && ifPriority <= timing) {
                    string ifStatement = "";
                    for (int k = 1; k < actionCommand.Length; k++) {
                        ifStatement += actionCommand[k] + " ";
                    }
                    if (card.TestIfStatement(ifStatement.Trim(), card)) {
                        playConditionSatisfied = true;
                    }
                }
                if (command == AISettingsCardCommand.PlayValue) {
                    playValue = float.Parse(actionCommand[1]);
                }
                if (command == AISettingsCardCommand.PlayValueIf) {
                    string ifStatement = "";
                    for (int k = 2; k < actionCommand.Length; k++) {
                        ifStatement += actionCommand[k] + " ";
                    }
                    if (card.TestIfStatement(ifStatement.Trim(), card)) {
                        playValue = float.Parse(actionCommand[1]);
                    }
                }
                // A priority word that does not parse leaves ifPriority at the default value that
                // Enum.TryParse writes on failure.
                if (command == AISettingsCardCommand.PlayPriority) {
                    System.Enum.TryParse(actionCommand[1], out ifPriority);
                }
            }
        }
        // PlayValue only counts when at least one PlayIf condition held.
        if (playConditionSatisfied) {
            score += playValue;
        }
        int numCharacters = stage.Count;

        // Playing cards has priority over waiting and seeing if your opponent levels up
        // level up note: You can still play a card at the end after knowiong if your opponent leves
        if (card.originalLevel > player.level) {
            score += 0.8f;
        }

        return score;
    }


    
    private IEnumerator PlayEventCards(Priority timing) {
        foreach (DeckCard card in player.hand.GetContents()) {
            if (card.IsEvent()) {
                card.CanPlayFromHand();
            }


        }
        yield break;
    }

    /// <summary>
    /// Stock reserved when AIPlayCheck picks a card: 1 at level 0, up to 4 at level 3.
    /// </summary>
    private int RequiredStockSavings_BrainstormStep() {
        return player.level + 1;
    }
    /// <summary>
    /// No reserve is kept while the arrangement search spends stock.
    /// </summary>
    private int RequiredStockSavings_PlayingCharacters() {
        return 0;
    }

    /// <summary>
    /// Scores one arrangement by applying it to the player's zones in theoretical mode between
    /// EnterScope and ExitScope. Every power, soul, level and tag read inside therefore reflects
    /// the planned board, including the planned climax. The score adds 1.2 per standing center card
    /// (at most one on the first turn) and subtracts 0.21 per card played. It rates each center
    /// lane against the facing opposing card, then adds backstage, rested-center and middle-slot
    /// bonuses. ExitScope must run before the method returns, or the player's zones stay in
    /// theoretical mode.
    /// </summary>
    private float RateStageArrangement(TheoreticalStageArrangement arrangement) {
        bool firstTurn = player.game.firstTurn;
        arrangement.EnterScope(player);
        DeckCard plan = arrangement.plannedClimax;
        // Example: two standing center cards and one card played give 2 × 1.2 − 0.21 = 2.19 before
        // the lanes are rated.
        float score = arrangement.CountDamageInstances(player) * 1.2f;
        score -= arrangement.cardsPlayed * 0.21f;
        // Each pair is a standing center card and the opponent card across from it. On the first
        // turn, only the first standing card from the left is paired.
        foreach (BattlePair bp in arrangement.GetBattlePairs(player)) {
            int soul = bp.myCard.GetSoul();
            
            if (bp.myCard.HasTag(AICardTags.Attacker)) {
                score += timeBetweenActions;
            }

            if (plan != null) {
                if (bp.myCard.HasTag(AICardTags.ComboOnCenterStage) && plan.IsComboWith(bp.myCard)) {
                    score += 2f;
                }
                if (bp.myCard.HasTag(AICardTags.ComboAnywhere) && plan.IsComboWith(bp.myCard)) {
                    score += 1f;
                }
            }

            // Empty opposing slot. Example: a card with predicted power 5000 and soul 1 adds 5000
            // / 5000 = 1, plus RateSoulDamage(2), because the empty lane raises soul by one before
            // rating.
            if (bp.opponentsCard == null) {
                if (bp.myCard.HasTag(AICardTags.ShouldDirectAttack)) {
                    score += timeBetweenActions;
                }
                score += bp.myCard.PredictOpponentsTurnPower() / 5000f;
                soul += 1;
                score += RateSoulDamage(soul);

                if (bp.myCard.HasTag(AICardTags.BenefitsFromBeingReversed)) {
                    score += 0.2f;
                }
            }
            else {
                // Takes the larger of RateSoulDamage(soul) and RateSoulDamage(soul minus the
                // opposing card's level).
                score += Mathf.Max(RateSoulDamage(soul), RateSoulDamage(soul - bp.opponentsCard.GetLevel()) * 1f);
                // A positive power difference counts as winning the lane. Zero or less is handled
                // by the branch further down.
                int powerDif = bp.myCard.GetPower() - bp.opponentsCard.GetPower();
                if (powerDif > 0) {
                    score += PredictDangerLevel(bp.opponentsCard);
                    score += bp.myCard.PredictOpponentsTurnPower() / 5000f;
                    // 28 − opponent.totalDamage is the same quantity RateSoulDamage calls
                    // levelUpDamage. This bonus applies while it is above 2.
                    if (28-player.opponent.totalDamage > 2) {
                        score += 0.3f;
                    }
                    if (plan != null && bp.myCard.HasTag(AICardTags.ComboOnReverse) && plan.IsComboWith(bp.myCard)) {
                        score += 2f;
                        score += powerDif / 5000f;
                    }
                    if (bp.myCard.HasTag(AICardTags.WantOpponentReverse)) {
                        score += 1.5f;
                    }
                    // The margin earns 0.1 only while the opponent holds cards. The margin needed
                    // is 2500 when the opponent is at level 1 or below or has no stock, and 4000
                    // otherwise.
                    if (player.opponent.hand.size > 0) {
                        if (player.opponent.level <= 1 || player.opponent.stock.size == 0) {
                            if (powerDif >= 2500) {
                                score += 0.1f;
                            }
                        }
                        else {
                            if (powerDif >= 4000) {
                                score += 0.1f;
                            }
                        }
                    }

                    // Bomb tags on the opposing card count only when it is not green or this
                    // player's clock holds cards. This is the same gate CardIsBombAgainst uses.
                    if (bp.opponentsCard.GetColor() != CardColor.Green || player.clock.size > 0) {
                        if (bp.opponentsCard.HasTag(AICardTags.Level0Bomb) && bp.myCard.GetLevel() > 0) {
                            score += 0.15f;
                        }
                        if (bp.opponentsCard.HasTag(AICardTags.Cost0Bomb) && bp.myCard.GetCost() > 0) {
                            score += 0.2f;
                        }
                        if (bp.opponentsCard.HasTag(AICardTags.Level1Bomb) && bp.myCard.GetLevel() > 1) {
                            score += 0.2f;
                        }
                        if (bp.opponentsCard.HasTag(AICardTags.Level2Bomb) && bp.myCard.GetLevel() > 2) {
                            score += 0.25f;
                        }
                        if (bp.opponentsCard.HasTag(AICardTags.EarlyPlayBomb) && bp.myCard.GetLevel() <= player.level) {
                            score += 0.2f;
                        }
                    }

                }
                // A lost or tied lane. A level 0 opponent adds predicted power. An outright loss
                // rewards bombs against the opposing card and cards that benefit from being
                // reversed. An exact tie weighs danger and the encore tags on both sides.
                if (powerDif <= 0) {
                    if (bp.opponentsCard.GetLevel() == 0) {
                        score += bp.myCard.PredictOpponentsTurnPower() / 5000f;
                    }
                    if (powerDif < 0) {
                        if (CardIsBombAgainst(bp.myCard, bp.opponentsCard)) {
                            score += 0.2f;
                        }
                        if (bp.myCard.HasTag(AICardTags.BenefitsFromBeingReversed)) {
                            score += 0.3f;
                        }
                    }
                    else {
                        score += PredictDangerLevel(bp.opponentsCard);
                        if (bp.myCard.HasTag(AICardTags.UselessAfterPlay)) {
                            score += 0.3f;
                        }
                        if (bp.myCard.HasTag(AICardTags.BenefitsFromBeingReversed)) {
                            score += timeBetweenActions;
                        }
                        if (bp.myCard.HasTag(AICardTags.WantOpponentReverse)) {
                            score += timeBetweenActions;
                        }

                        if (bp.myCard.HasTag(AICardTags.Encore)) {
                            score += 0.2f;
                        }
                        if (bp.opponentsCard.HasTag(AICardTags.Encore)) {
                            score -= 0.2f;
                        }
                    }
                }
            }
        }
        // Each filled backstage slot adds 0.05, plus 0.15 for the Backstage tag and 2 for a
        // ComboAnywhere card that combos with the planned climax.
        foreach (DeckCard backstage in new DeckCard[] {
            arrangement.leftBack,arrangement.rightBack
        }) {
            if (backstage) {
                if (plan != null && backstage.HasTag(AICardTags.ComboAnywhere) && plan.IsComboWith(backstage)) {
                    score += 2f;
                }
                if (backstage.HasTag(AICardTags.Backstage)) {
                    score += 0.15f;
                }
                score += 0.05f;
            }
        }
        // On the first turn, a center card with predicted power under 3500 and no bomb tag costs
        // 0.5. Otherwise a rested center card gains 0.2 when its predicted power reaches the
        // threshold for the player's level (3500, 7000, 9000 or 11000 for levels 0 to 3) or when
        // it carries any bomb tag.
        foreach (DeckCard centerCard in new DeckCard[] {
            arrangement.leftCenter, arrangement.middleCenter, arrangement.rightCenter
        }) {
            if (centerCard != null) {
                bool isBomb = centerCard.HasTag(AICardTags.Level0Bomb)||centerCard.HasTag(AICardTags.Level1Bomb) || centerCard.HasTag(AICardTags.Level2Bomb) 
                    || centerCard.HasTag(AICardTags.Cost0Bomb) || centerCard.HasTag(AICardTags.EarlyPlayBomb);
                if (firstTurn && centerCard.PredictOpponentsTurnPower() < 3500 && !isBomb) {
                    score -= 0.5f;
                } else {
                    if (centerCard.position == CardPosition.Rest) {
                        if (player.level == 0 && (centerCard.PredictOpponentsTurnPower() >= 3500 | isBomb)) {
                            score += 0.2f;
                        }
                        if (player.level == 1 && (centerCard.PredictOpponentsTurnPower() >= 7000 | isBomb)) {
                            score += 0.2f;
                        }
                        if (player.level == 2 && (centerCard.PredictOpponentsTurnPower() >= 9000 | isBomb)) {
                            score += 0.2f;
                        }
                        if (player.level == 3 && (centerCard.PredictOpponentsTurnPower() >= 11000 | isBomb)) {
                            score += 0.2f;
                        }
                    }
                }
            }
        }

        // The middle center card gains 0.5 for the Middle tag and 0.9 when GreatPerformance is
        // applied to it.
        if (arrangement.middleCenter) {
            if (arrangement.middleCenter.HasTag(AICardTags.Middle)) {
                score += 0.5f;
            }
            if (arrangement.middleCenter.HasAppliedEffect(AppliedEffectType.GreatPerformance)) {
                score += 0.9f;
            }
        }

        // Puts the cards back in their real locations and clears theoretical mode on all six
        // zones.
        arrangement.ExitScope(player);
        
        return score;
    }

    private float RateFirstTurnStageArrangement(TheoreticalStageArrangement arrangement) {
        float ret = 0;
        arrangement.EnterScope(player);
        List<DeckCard> centerStage = player.GetCardsInLocation(GameLocation.CenterStage);
        List<DeckCard> backStage = player.GetCardsInLocation(GameLocation.BackStage);

        if (centerStage.Count == 1) {
            ret += 1;
        }

        foreach (DeckCard deckCard in centerStage) {
            int power = PredictOpponentsTurnPower(player, deckCard);
            int level = PredictOpponentsTurnLevel(player, deckCard); 
          
            if (level==0 && power>=3500) {
                ret += power / 3000f;
            }
            if (level > 0 && power >= 2500) {
                ret += power / 2000f;
            }

            if (deckCard.HasTag(AICardTags.Level0Bomb) || deckCard.HasTag(AICardTags.Cost0Bomb)) {
                // Bombs are great
                ret += 1.1f;
            }

            ret += power / 20000f;
        }

        arrangement.ExitScope(player);
        return ret;
    }

    /// <summary>
    /// Turns an amount of soul damage into a desirability score, using chanceOfShot and
    /// levelUpDamage = 28 − opponent.totalDamage. Higher-chance bands favour small amounts; lower
    /// bands favour 3 or 4. Below the 0.5 band, hitting levelUpDamage exactly scores 1.5. Example:
    /// 2 climaxes in a 10-card deck gives 0.2, which falls in the 0.18 band, where 3 damage scores
    /// 0.85 and 4 scores 1, unless the amount equals levelUpDamage.
    /// </summary>
    protected float RateSoulDamage(int amount) {
        // OpponentsClimaxCountInDeck(player) counts from player.opponent's zones, so this is the
        // opponent's estimated climax count divided by the opponent's deck size.
        float chanceOfShot = OpponentsClimaxCountInDeck(player) / (float)player.opponent.deck.size;
        int levelUpDamage = 28 - player.opponent.totalDamage;

        // Zero damage is rated 0 before any band is considered.
        if (amount == 0) {
            return 0;
        }

        //Double shot will win
        if (chanceOfShot >= 0.5f) {
            if (amount == 1) {
                return 1f;
            }
            if (amount == 2) {
                return 0.5f;
            }
            return 0.2f;
        }
        // In this band 2 damage scores slightly above 1, unlike the top band.
        if (chanceOfShot >= 0.333) {
            if (amount == levelUpDamage) {
                return 1.5f;
            }
            if (amount == 1) {
                return 0.9f;
            }
            if (amount == 2) {
                return 1f;
            }
            return 0.2f;
        }

        if (chanceOfShot >= 0.25) {
            if (amount == levelUpDamage) {
                return 1.5f;
            }
            if (amount == 1) {
                return 0.5f;
            }
            if (amount == 2) {
                return 0.85f;
            }
            if (amount == 3) {
                return 1.0f;
            }
            if (amount == 4) {
                return 0.9f;
            }
            return timeBetweenActions;
        }

        if (chanceOfShot >= 0.18) {
            if (amount == levelUpDamage) {
                return 1.5f;
            }
            if (amount == 1) {
                return 0.4f;
            }
            if (amount == 2) {
                return 0.7f;
            }
            if (amount == 3) {
                return 0.85f;
            }
            if (amount == 4) {
                return 1f;
            }
            if (amount == 5) {
                return 0.5f;
            }
            return 0.3f;
        }

        // Only an estimate of exactly zero reaches this branch; any positive chance below 0.18
        // uses the final table. Example with a 20-card deck: 2 damage returns 2 / 20 × 1.5 = 0.15.
        // Any amount up to the deck size is scored by that proportion, so the levelUpDamage and
        // later cases only apply to amounts larger than the deck.
        if (chanceOfShot == 0) {
            //No Climaxes in their deck, take whatever you can get
            if (amount <= player.opponent.deck.size) {
                //Winning by decking is still good
                return amount / (float)player.opponent.deck.size * 1.5f;
            }

            // Flipping for a level up is still nice
            if (amount == levelUpDamage) {
                // Level up damage is slightly preferred to just doing maximum damage
                return 1.5f;
            }

            // Dealing at most 5 damage is good to prevent running out of cards
            if (amount < 6) {
                return 0.8f;
            }
            // Running out of cards is bad 
            return 0.1f;
        }

        // Final table, for chances above 0 and below 0.18. After levelUpDamage, 4 damage scores
        // highest.
        if (amount == levelUpDamage) {
            return 1.5f;
        }
        if (amount == 1) {
            return 0.3f;
        }
        if (amount == 2) {
            return 0.6f;
        }
        if (amount == 3) {
            return 0.9f;
        }
        if (amount == 4) {
            return 1f;
        }
        if (amount == 5) {
            return 0.8f;
        }
        // 6 damage scores 0.8 only while the opponent's deck holds more than 7 cards; larger
        // amounts fall to 0.3.
        if (amount == 6 && player.opponent.deck.size > amount+1) {
            return 0.8f;
        }
        return 0.3f;


    }

    /// <summary>
    /// Skips the first turn; otherwise plays at most one climax from hand. A climax qualifies if it
    /// is the planned one or three or more climaxes are held. It also qualifies with three or more
    /// cards in center stage and a deck of 4 to 16 cards. Finally, it qualifies with two or more
    /// center cards facing three or more opposing center cards when totalDamage + 2 exceeds the
    /// opponent's. The planned climax is ordered first.
    /// </summary>
    public virtual IEnumerator AIClimaxPhase() {
        if (player.game.firstTurn) { yield break; }

        int cxInHand = player.hand.CountClimax();
        int myAttacks = player.GetCardsInLocation(GameLocation.CenterStage).Count;
        if (cxInHand > 0) {
            var climaxes = player.hand.GetContents().Where(card => card.IsClimax())
                .Where(card=>card.CanPlayFromHand())
                .Where(card =>
                {
                    // The planned-climax test compares references, so a second copy of the same
                    // climax does not match.
                    if (card == player.aiSetting.plannedClimax || cxInHand >= 3)
                        return true;
                    if (myAttacks >= 3 && player.deck.size >= 4 && player.deck.size <= 16)
                        return true;
                    if (myAttacks >= 2 && player.GetCardsInLocation(GameLocation.OpponentCenterStage).Count >= 3 && player.totalDamage + 2 > player.opponent.totalDamage) {
                        return true;
                    }
                    return false;
                })
                .OrderBy(card => card == player.aiSetting.plannedClimax?0:1);

            if (climaxes.Count() > 0) {
                yield return player.StartCoroutine(player.PlayClimax(climaxes.First(), false));
            }
        }
    }

    /// <summary>
    /// Attacks with each center card in the order GetCardsInLocation returns them. On the first
    /// turn the loop stops after the first card that attacks.
    /// </summary>
    public virtual IEnumerator AIAttackPhase() {

        foreach (DeckCard card in player.GetCardsInLocation(GameLocation.CenterStage)) {
            List<CardAction> actions = card.GetActionList(false, player);
            bool attacked = false;
            // Actions are scanned in list order. Whichever comes first, a direct attack or a
            // qualifying side attack, is used.
            foreach (CardAction action in actions) {
                if (action.actionType == CardActionType.DirectAttack) {
                    yield return player.StartCoroutine(player.DirectAttack(card));
                    attacked = true;
                    break;
                }
                // A side attack qualifies only against a target with at least the attacker's power
                // and a level of 0 or below.
                if (action.actionType == CardActionType.SideAttack && action.attackTarget.GetPower() >= card.GetPower() && action.attackTarget.GetLevel()<=0) {
                    yield return player.StartCoroutine(player.SideAttack(card, action.attackTarget));
                    attacked = true;
                    break;
                }
            }
            // A frontal attack is the fallback, using the first one listed.
            if (!attacked) {
                foreach (CardAction action in actions) {
                    if (action.actionType == CardActionType.FrontalAttack) {
                        yield return player.StartCoroutine(player.FrontalAttack(card, action.attackTarget));
                        attacked = true;
                        break;
                    }
                }
            }
            if (attacked && player.game.firstTurn) {
                break;
            }
        }

    }

    /// <summary>
    /// Responds to an attack on the defender by playing at most one backup or event from hand.
    /// </summary>
    public virtual IEnumerator AICounterStep(DeckCard attacker, DeckCard defender)
    {
        Debug.Log("AI Counter step");
        bool dangerous = false;
        // With dangerous false, only an attacker with strictly more power than the defender
        // triggers a response; ties are ignored.
        if (attacker.GetPower() > defender.GetPower() || (attacker.GetPower() == defender.GetPower() && dangerous)) {
            // Candidates must lift the defender above the attacker through backupValue, be
            // affordable, and be within the player's level. They must also cost 0 unless stock
            // exceeds 4. The most expensive candidate is used. Example: an attacker at 6000
            // against a defender at 4500 accepts a backup of 2000 (6500 > 6000) but not one of
            // 1500.
            var backups = player.hand.GetContents().Where(card=>card.backupValue + defender.GetPower() > attacker.GetPower())
                .Where(card=>card.GetCost() <= player.stock.size && card.GetLevel() <= player.level)
                .Where(card => (card.GetCost() == 0 || dangerous || player.stock.size > 4))
                .OrderByDescending(card=>card.GetCost());
            if (backups.Count() > 0) {
                DeckCard card = backups.First();
                // Characters are used as backups and events are played; a card that is neither is
                // not used.
                if (card.IsCharacter()) {
                    yield return player.StartCoroutine(player.UseBackup(card));
                }
                if (card.IsEvent()) {
                    yield return player.StartCoroutine(player.PlayEvent(card));
                    yield break;
                }
            }
        }
    }

    /// <summary>
    /// Scores an opposing card as a bounce target; when the choice is optional, ChooseEffectTargets
    /// keeps only scores of 1 or more. A center card facing a rested card scores its cost plus 1.1
    /// if the rested card has less power, or plus 1.0 if power is equal. Other center cards and
    /// non-center cards score their cost. Example: a cost 1 card facing a weaker rested card scores
    /// 2.1.
    /// </summary>
    protected virtual float RateForBounce_Enemy(DeckCard card) {
        float score = 0;
        if (card.Networkowner.GetCardsInLocation(GameLocation.CenterStage).Contains(card)) {
            DeckCard facing = card.GetFacing();
            if (facing != null && facing.position == CardPosition.Rest) {
                if (facing.GetPower() < card.GetPower()) {
                    score += card.GetCost()+1.1f;
                }
                if (facing.GetPower() == card.GetPower()) {
                    score += card.GetCost()+1.0f;
                }
                // Adds 0.6 when the card is at least as strong as the rested card facing it and
                // its original level is above its owner's level.
                if (facing.GetPower() <= card.GetPower() && card.originalLevel > card.Networkowner.level) {
                    score += 0.6f;
                }
            }
            else {
                score += card.GetCost();
            }
        }
        else {
            score += card.GetCost();
            // Outside center stage, a card above its owner's level adds 0.7 on top of its cost.
            if (card.originalLevel > card.Networkowner.level) {
                score += 0.7f;
            }
        }

        if (card.HasTag(AICardTags.UselessAfterPlay)) {
            score -= 0.5f;
        }
        // These overrides run last, so DontBounceThis or a reversed card always scores 0, whatever
        // was added before.
        if (card.HasTag(AICardTags.DontBounceThis)) {
            score = 0;
        }
        if (card.position == CardPosition.Reverse) {
            score = 0;
        }
        return score;
    }

    /// <summary>
    /// Scores an opposing card as the target of a power loss of amount; when the choice is
    /// optional, ChooseEffectTargets keeps only scores of 1 or more. Example: a 6000-power card
    /// facing a rested 5000 card, with amount 1500. It drops to 4500, which is at or below 5000 and
    /// adds 2.0. Being below 5000 adds 0.5, and not being UselessAfterPlay adds 0.2, for 2.7 in
    /// total.
    /// </summary>
    protected virtual float RateForPowerLoss_Enemy(DeckCard card, int amount) {
        float score = 0;
        if (card.Networkowner.GetCardsInLocation(GameLocation.CenterStage).Contains(card)) {
            DeckCard facing = card.GetFacing();
            if (facing != null && facing.position==CardPosition.Rest) {
                // A loss that reaches the card's full power returns 0 when the reversal is wanted:
                // for a planned ComboOnReverse climax, for WantOpponentReverse, or when the card
                // has an OnReverseOpponent auto effect.
                if (amount >= card.GetPower()) {
                    if ((facing.HasTag(AICardTags.ComboOnReverse)
                        && player.aiSetting.plannedClimax != null
                        && player.aiSetting.plannedClimax.IsComboWith(card) )
                        ||facing.HasTag(AICardTags.WantOpponentReverse))
                    {
                        return 0;
                    }

                    foreach (CardEffect effect in card.GetAutoEffects()) {
                        if (effect.HasLabel(AutoEffectLabel.OnReverseOpponent)) {
                            return 0;
                        }
                    }
                }
                else {
                    // A partial loss scores only when the card currently wins or ties and the loss
                    // makes it tie or lose. A tie before the loss scores 1.8 instead of 2.0.
                    if ((card.GetPower()-amount <= facing.GetPower() && card.GetPower() >= facing.GetPower())) {
                        if (card.GetPower() > facing.GetPower()) {
                            score += 2.0f;
                        }
                        else {
                            score += 1.8f;
                        }
                        if (facing.HasTag(AICardTags.ComboOnReverse) && player.aiSetting.plannedClimax != null && player.aiSetting.plannedClimax.IsComboWith(card)) {
                            score += 1.2f;
                        }
                        foreach (CardEffect effect in card.GetAutoEffects()) {
                            if (effect.HasLabel(AutoEffectLabel.OnReverseOpponent)) {
                                score += 1.1f;
                            }
                        }
                        if (card.GetPower()-amount < facing.GetPower()) {
                            score += 0.5f;
                        }
                    }
                }
            }
            else {
                // A center card not facing a rested card scores only when the loss reaches its
                // full power: half its cost plus 1.
                if (amount >= card.GetPower()) {
                    score += card.GetCost() * 0.5f + 1;
                }
            }
        }
        else {
            // A card outside center stage scores its cost plus 1.1 when the loss reaches its full
            // power, and nothing otherwise.
            if (amount >= card.GetPower()) {
                score += card.GetCost() + 1.1f;
            }
        }

        // Added to every score that was not returned early, so a card that fits no case still
        // scores 0.2.
        if (!card.HasTag(AICardTags.UselessAfterPlay)) {
            score += 0.2f;
        }

        return score;
    }

    /// <summary>
    /// Applies only to a standing card in its owner's center stage. Boosted soul exactly equal to
    /// 28 − the opponent's totalDamage returns true, and more returns false. Otherwise it returns
    /// true when the opponent's predicted climax ratio is at most 0.125, or when boosted soul is 3
    /// or less and the ratio is at most 0.3. Example: soul 1 + 1 = 2 at a ratio of 0.25 is true;
    /// soul 3 + 1 = 4 at that ratio is false.
    /// </summary>
    public bool CardNeedsSoul(DeckCard card, int amount) {
        if (card.position == CardPosition.Standing
            && card.Networkowner.GetCardsInLocation(GameLocation.CenterStage).Contains(card)) {
            if (card.GetSoul() + amount == 28 - card.Networkowner.opponent.totalDamage) {
                return true;
            }
            if (card.GetSoul() + amount > 28 - card.Networkowner.opponent.totalDamage) {
                return false;
            }
            if (PredictedClimaxRatio(card.Networkowner.opponent) <= 0.125f)
            {
                return true;
            }
            if ((card.GetSoul() + amount) <= 3 && PredictedClimaxRatio(card.Networkowner.opponent) <= 0.3f) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when the card's power is at or below the facing card's and the boost brings it to at
    /// least that power. Example: 4000 against 5000 needs an amount of 1000 or more. With no facing
    /// card, the card never needs power.
    /// </summary>
    public virtual bool CardNeedsPower(DeckCard card, DeckCard facing, int amount) {
        if (facing == null) {
            return false;
        }
        if (card.GetPower() <= facing.GetPower() && card.GetPower() + amount >= facing.GetPower()) {
			return true;
		}
        return false;
    }

    /// <summary>
    /// Decides whether an opposing card should get a power loss of amount. A reversed card never
    /// qualifies.
    /// </summary>
    public bool CardNeedsToLosePower(DeckCard enemy, DeckCard myCard, int amount) {
        if (enemy.position == CardPosition.Reverse) {
            return false;
        }

        // In backstage, or with no standing card of ours facing it, the enemy card qualifies only
        // when the loss reaches its full power.
        if (enemy.Networkowner.GetCardsInLocation(GameLocation.BackStage).Contains(enemy)
            || myCard == null || myCard.position != CardPosition.Standing) {
            return amount >= enemy.GetPower();
        }
        // Otherwise the loss must reach its full power while our facing card already has at least
        // its power. The enemy card must also be a bomb against ours, have Encore, or benefit from
        // being reversed.
        if (myCard.GetPower() >= enemy.GetPower() && amount >= enemy.GetPower()) {
            if (CardIsBombAgainst(enemy, myCard)) {
                return true;
            }
            if (enemy.HasTag(AICardTags.Encore)) {
                return true;
            }
            if (enemy.HasTag(AICardTags.BenefitsFromBeingReversed)) {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// True when any bomb tag on bomb matches opponentCard. Level0, Level1 and Level2Bomb match
    /// cards at or below that level. Cost0Bomb matches cost 0 or less. EarlyPlayBomb matches a
    /// level above the bomb owner's level. All tags are ignored when the bomb is green and the
    /// opposing owner's clock is empty.
    /// </summary>
    public bool CardIsBombAgainst(DeckCard bomb, DeckCard opponentCard) {
        if (bomb.GetColor() != CardColor.Green || opponentCard.Networkowner.clock.size > 0) {
            if (bomb.HasTag(AICardTags.Level0Bomb) && opponentCard.GetLevel() <= 0) {
                return true;
            }
            if (bomb.HasTag(AICardTags.Cost0Bomb) && opponentCard.GetCost() <= 0) {
                return true;
            }
            if (bomb.HasTag(AICardTags.Level1Bomb) && opponentCard.GetLevel() <= 1) {
                return true;
            }
            if (bomb.HasTag(AICardTags.Level2Bomb) && opponentCard.GetLevel() <= 2) {
                return true;
            }
            if (bomb.HasTag(AICardTags.EarlyPlayBomb) && opponentCard.GetLevel() > bomb.Networkowner.level) {
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// Decides from note lines whether to use auto effect number effectNumber. Lines are read in
    /// order and the first decisive one wins. 'NoAuto n' returns false, and 'AutoIf n condition'
    /// returns true when its condition holds. A failed AutoIf is printed and later lines still
    /// count. With no decisive line the answer is false.
    /// </summary>
    public virtual bool ShouldUseAutoEffect(DeckCard card, CardEffect effect, AIChoiceSettings choiceSettings, DeckCard otherCard = null)
    {
        bool foundCorrectLine = false;
        // Without choice settings, the effect is treated as number 0.
        int effectNumber = choiceSettings == null ? 0 : choiceSettings.effectNumber;
        string[] lines = GetRelevantLines(card).ToArray();
        foreach (string line in lines)
        {
            string thisLine = Regex.Split(line, "//")[0].Trim();
            if (thisLine != "")
            {
                foundCorrectLine = true;
                string[] actionCommand = Regex.Split(thisLine, @"\s+");
                if (System.Enum.TryParse(actionCommand[0], out AISettingsCardCommand command))
                {
                    // A matching NoAuto returns false at once, even when a later AutoIf line for
                    // the same effect would hold.
                    if (command == AISettingsCardCommand.NoAuto)
                    {
                        if (Int32.TryParse(actionCommand[1], out int autoIndex))
                        {
                            if (autoIndex == effectNumber)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            throw new System.Exception("First parameter of NoAuto must ne the anut effect number in " + card.name);
                        }
                    }
                    if (command == AISettingsCardCommand.AutoIf)
                    {
                        if (Int32.TryParse(actionCommand[1], out int autoIndex))
                        {
                            if (autoIndex == effectNumber)
                            {
                                string ifStatement = "";
                                for (int k = 2; k < actionCommand.Length; k++)
                                {
                                    ifStatement += actionCommand[k] + " ";
                                }
                                if (card.TestIfStatement(ifStatement.Trim(), card)) {
                                    return true;
                                }
                                else {
                                    // A failed condition does not end the search; a later AutoIf
                                    // for the same effect can still return true.
                                    print("Did not use auto effect: " + thisLine);
                                }
                            }
                        }
                        else
                        {
                            throw new System.Exception("First parameter of AutoIf must ne the auto effect number in " + card.name);
                        }
                    }
                }
                else
                {
                    // Unknown commands are only logged here, unlike AIActCheck, which throws on
                    // them.
                    Debug.Log("Bad AI Command: \"" + thisLine + "\" in " + card.name);
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Collects a card's note lines. First come all lines from the card identity's aiNotes, then
    /// the lines of the player's own note block for this card id. Inside the block, the headers
    /// 'Level 0:' to 'Level 3:' keep the lines that follow only at that player level, and
    /// 'AnyLevel:' keeps them at every level. Headers themselves are not returned.
    /// </summary>
    private List<string> GetRelevantLines(DeckCard card) {
        List<string> output = new List<string>();
        // Identity lines are returned as stored; most callers strip // comments themselves before
        // parsing.
        foreach (string line in card.GetIdentity().aiNotes) {
            output.Add(line);
        }
        // Deck-specific block lines have // comments and surrounding whitespace removed, and blank
        // lines are skipped.
        if (player.aiSetting.aiNoteLines != null) {
            bool foundCard = false;
            bool currentClauseRelevant = true;
            for (int i = 0; i < player.aiSetting.aiNoteLines.Length; i++) {
                string thisLine = Regex.Split(player.aiSetting.aiNoteLines[i], "//")[0].Trim();
                string[] words = Regex.Split(thisLine, @"\s+");
                // Only the first 'Card:' line matching card.id opens the block. The next 'Card:'
                // line, whatever its id, ends the search and returns.
                if (words[0] == "Card:") {
                    if (!foundCard) {
                        if (card.id == words[1]) {
                            foundCard = true;
                            print("Found AI Data for " + card.id + " at line " + i);
                        }
                    }
                    else {
                        return output;
                    }
                }
                else {
                    // Example block: 'Card: X', 'PlayIf A', 'Level 2:', 'AddTag B'. At level 1
                    // only 'PlayIf A' is returned; at level 2 both are.
                    if (foundCard && thisLine != "") {
                        if (thisLine == "Level 0:") {
                            currentClauseRelevant = player.level == 0;
                        }
                        else if (thisLine == "Level 1:") {
                            currentClauseRelevant = player.level == 1;
                        }
                        else if (thisLine == "Level 2:") {
                            currentClauseRelevant = player.level == 2;
                        }
                        else if (thisLine == "Level 3:") {
                            currentClauseRelevant = player.level == 3;
                        }
                        else if (thisLine == "AnyLevel:") {
                            currentClauseRelevant = true;
                        }
                        else if (currentClauseRelevant) {
                            output.Add(thisLine);
                        }
                    }
                }

            }
        }
        return output;
    }

    public virtual float RateCurrentStage()
    {
        return RateStageArrangement(GetCurrentArrangement());
    }

    private void UpdateAllCardTags()
    {
        foreach (DeckCard card in player.myCards)
        {
            UpdateExtraCardAITags(card);
        }
    }

    /// <summary>
    /// Rebuilds card.extraTags from note lines. 'AddTag T' always adds T, and 'AddTagIf T
    /// condition' adds it when the condition holds. ShouldUseEncore and ValueCard_AddToHand refresh
    /// tags through this before reading them.
    /// </summary>
    private void UpdateExtraCardAITags(DeckCard card)
    {
        // Clearing first removes tags whose condition no longer holds.
        card.extraTags.Clear();
        string[] lines = GetRelevantLines(card).ToArray();
        foreach (string line in lines)
        {
            string[] actionCommand = Regex.Split(line, @"\s+");
            if (Enum.TryParse(actionCommand[0], out AISettingsCardCommand command))
            {
                if (command == AISettingsCardCommand.AddTag)
                {
                    if (Enum.TryParse(actionCommand[1], out AICardTags tag))
                    {
                        card.extraTags.Add(tag);
                    }
                    else
                    {
                        throw new System.Exception("First parameter of AddTag must be an AITag in \"" + line + "\" in " + card.name);
                    }
                }
                if (command == AISettingsCardCommand.AddTagIf)
                {
                    if (Enum.TryParse(actionCommand[1], out AICardTags tag))
                    {
                        string ifStatement = "";
                        for (int k = 2; k < actionCommand.Length; k++)
                        {
                            ifStatement += actionCommand[k] + " ";
                        }
                        try
                        {
                            // Exceptions thrown while testing the condition are caught and
                            // printed, so a broken condition only leaves the tag off. An unknown
                            // tag name still throws.
                            if (card.TestIfStatement(ifStatement, null,null,null))
                            {
                                card.extraTags.Add(tag);
                            }
                        }
                        catch
                        {
                            print("AI If statement error");
                        }
                    }
                    else
                    {
                        throw new System.Exception("First parameter of AddTag must be an AITag in \"" + line + "\" in " + card.name);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Decides whether to pay for an encore on a card. CardLibrary.encore3 follows level, stock and
    /// climax-in-stock rules; the other encore effects follow hand, clock and sacrifice tags.
    /// Returns false when no rule matches.
    /// </summary>
    public virtual bool ShouldUseEncore(DeckCard card, CardEffect effect) {
        int standing = 0;
        // Refreshes note tags on every stage card and counts the stage cards that are not
        // reversed; several level 3 rules below need that count.
        foreach (DeckCard tagCard in player.GetCardsInLocation(GameLocation.Stage)) {
            UpdateExtraCardAITags(tagCard);
            if (tagCard.position != CardPosition.Reverse) {
                standing += 1;
            }
        }

        // NeverEncore blocks every kind of encore.
        if (card.HasTag(AICardTags.NeverEncore)) {
            return false;
        }
        bool isPlayersTurn = player == player.game.turnPlayer;

        // Encore-tagged cards never use this effect.
        if (effect == CardLibrary.encore3) {
            if (card.HasTag(AICardTags.Encore)) {
                return false;
            }
            // An Important card not above the player's level is encored on the opponent's turn
            // when stock is 7 or more.
            if (player.level <= card.originalLevel && card.HasTag(AICardTags.Important) && player.stock.size >= 7 && !isPlayersTurn) {
                return true;
            }
            // At level 1 a level 3 card is always encored, and a level 2 card is encored with 8 or
            // more stock and at least one climax among the top 3 stock cards.
            if (player.level == 1) {
                if (card.originalLevel == 3) {
                    return true;
                }

                // KnownClimaxOnTopOfStock(3) counts climaxes among the last three stock entries.
                if (card.originalLevel == 2 && (player.stock.size >= 8 && KnownClimaxOnTopOfStock(3) >= 1)) {
                    return true;
                }
                if (isPlayersTurn && KnownClimaxOnTopOfStock(3) >= 2 && player.deck.size <= 12 && player.waitingRoom.CountClimax() <= 4
                        && ShouldUseEncore_NoBetterCardToEncore(card)) {
                    return true;
                }
            }
            if (player.level == 2) {
                if (card.originalLevel == 3 && (player.stock.size >= 9 && KnownClimaxOnTopOfStock(3) >= 1)) {
                    return true;
                }
            }
            // At level 3, encores need no better reversed candidate: on the opponent's turn with a
            // small hand and 2 or fewer non-reversed stage cards, or on this player's turn with
            // two climaxes among the top three stock cards and a deck of 5 or fewer.
            if (player.level == 3) {
                // On the opponent's turn at level 3: hand of 1 or fewer, 2 or fewer non-reversed
                // stage cards, stock of 5 or more and a level 3 card, with no better reversed
                // candidate.
                if (!isPlayersTurn && player.hand.size <= 1 && standing <= 2 && player.stock.size >= 5 && card.originalLevel == 3 
                    && ShouldUseEncore_NoBetterCardToEncore(card)) {
                    //Opponent's turn. Getting preparing for comeback damage
                    return true;
                }
                // Alternative: an empty hand, 2 or fewer non-reversed stage cards and the opponent
                // at 24 or more totalDamage.
                if (!isPlayersTurn && player.hand.size == 0 && standing <= 2 && player.opponent.totalDamage>=24 && ShouldUseEncore_NoBetterCardToEncore(card)) {
                    //Opponent's turn. Getting closer to deck out win
                    return true;
                }
                // On this player's turn, with totalDamage below 27, at least two climaxes in the
                // top 3 stock cards and a deck of 5 or fewer.
                if (isPlayersTurn && player.totalDamage < 27 && KnownClimaxOnTopOfStock(3) >= 2 && player.deck.size <= 5
                        && ShouldUseEncore_NoBetterCardToEncore(card)) {
                    return true;
                }
            }
        }
        else {
            // True as soon as any character in hand has ValueCard_InHand below 1, that is, a
            // character whose level differs from the player's level.
            if (card.HasTag(AICardTags.HandEncore_Character) && !isPlayersTurn && card.originalLevel >= player.level) {
                foreach (DeckCard holdingCard in player.hand.GetContents()) {
                    if (holdingCard.IsCharacter()) {
                        if (ValueCard_InHand(holdingCard, player.level)<1) {
                            return true;
                        }
                    }
                }
            }

            if (card.HasTag(AICardTags.HandEncore_Color) && !isPlayersTurn && card.originalLevel >= player.level) {
                foreach (DeckCard holdingCard in player.hand.GetContents()) {
                    if (holdingCard.GetColor()==card.GetColor()) {
                        if (ValueCard_InHand(holdingCard, player.level) < 1) {
                            return true;
                        }
                    }
                }
            }

            // ClockEncore applies on the opponent's turn when the player is behind in level, or at
            // equal level with totalDamage of 24 or less and a card costing more than 0.
            if (card.HasTag(AICardTags.ClockEncore) && !isPlayersTurn && card.originalLevel >= player.level) {
                //Attack
                if (player.level < player.opponent.level) {
                    return true;
                }
                //Defend and get soul
                if (player.level == player.opponent.level && player.totalDamage <= 24 && card.GetCost() > 0) {
                    return true;
                }
            }
            // Decided by a coin flip through UnityEngine.Random.value.
            if (card.HasTag(AICardTags.SacrificeEncore) && !isPlayersTurn && card.originalLevel >= player.level) {
                //Drop stock
                return UnityEngine.Random.value >= 0.5f;
            }
        }
        return false;
    }

    /// <summary>
    /// True unless another reversed center card has a higher encore priority than this one.
    /// </summary>
    private bool ShouldUseEncore_NoBetterCardToEncore(DeckCard card) {
        //Some heavier logic for if you're trying to encore something without an encore ability to turn around a losing streak get ahead
        float cardValue = ShouldUseEncore_RateEncorePriority(card);
        foreach (DeckCard otherCard in player.GetCardsInLocation(GameLocation.CenterStage)) {
            if (otherCard.position == CardPosition.Reverse) {
                if (ShouldUseEncore_RateEncorePriority(otherCard) > cardValue) {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Example: a level 3 card without the Encore tag, costing 2, at player level 1 scores 2 + 0.5
    /// + 3 = 5.5. Important adds 1.1 and WantInWaitingRoom subtracts 0.4. An Encore-tagged card
    /// scores only the WantInWaitingRoom adjustment.
    /// </summary>
    private float ShouldUseEncore_RateEncorePriority(DeckCard card) {
        float ret = 0;
        if (!card.HasTag(AICardTags.Encore)) {
            if (card.HasTag(AICardTags.Important)) {
                ret += 1.1f;
            }
            ret += card.GetCost();
            if (card.originalLevel == 3) {
                ret += 0.5f;
                if (player.level <= 1) {
                    ret += 3;
                }
                if (player.level == 2) {
                    ret += 1.2f;
                }
            }
        }
        if (card.HasTag(AICardTags.WantInWaitingRoom)) {
            ret -= timeBetweenActions;
        }
        return ret;
    }

    /// <summary>
    /// Supplies AI-only comparable values to condition tests. It returns the number of playable
    /// characters in hand or the full stock size. For free rests it counts standing stage cards
    /// that are Obsolete or in backstage. Any other value gives 0.
    /// </summary>
    public virtual int TestComparable(ComparableValue vtype) {
        if (vtype == ComparableValue.AI_PlayableCharactersInHand) {
            int handMons = 0;
            foreach (DeckCard card in player.hand.GetContents()) {
                if (card.IsCharacter()) {
                    if (card.CanPlayFromHand()) {
                        handMons += 1;
                    }
                }
            }
            return handMons;
        }
        if (vtype == ComparableValue.AI_FreeStock) {
            Debug.LogWarning("AI_FreeStock only subtracts reserved stocks if used in a deck specific AI");
            return player.stock.size;
        }
        // Counts standing stage cards that are Obsolete or in backstage.
        if (vtype == ComparableValue.AI_FreeRest) {
            Debug.LogWarning("AI_FreeRest should not be used in AINotes. It should be used in the ai file for the individial deck.");
            int freeRest = 0;
            foreach (DeckCard card in player.GetCardsInLocation(GameLocation.Stage)) {
                if (card.position == CardPosition.Standing) {
                    if (card.HasTag(AICardTags.Obsolete) || player.GetCardsInLocation(GameLocation.BackStage).Contains(card)) {
                        freeRest += 1;
                    }
                }
            }
            return freeRest;
        }
        return 0;
    }
    /// <summary>
    /// Evaluates AI-only if-conditions; remainder holds the words after the condition, split on
    /// whitespace. Most cases read an integer amount from the first word with int.Parse, which
    /// throws on a missing or non-numeric value. Conditions not handled below fall through to the
    /// final false.
    /// </summary>
    public virtual bool AI_TestConditional(IfCondition condition, string remainder, DeckCard target) {
        string[] words = Regex.Split(remainder, @"\s+");
        
        //[AI_NeedSoul] [(optional) amount]
        if (condition == IfCondition.AI_NeedSoul) {
            // The amount is optional here and defaults to 1.
            if (words.Length>0 && words[0] != "") {
                return CardNeedsSoul(target, int.Parse(words[0]));
            }
            return CardNeedsSoul(target, 1);
        }
        //[AI_NeedSoul_Other] [Amount]
        if (condition == IfCondition.AI_NeedSoul_Other) {
            foreach (DeckCard card in player.GetCardsInLocation(GameLocation.CenterStage)) {
                if (card != target) {
                    if (CardNeedsSoul(card, int.Parse(words[0]))) {
                        return true;
                    }
                }
            }
            return false;
        }
        //[AI_NeedLosePower] [Amount]
        if (condition == IfCondition.AI_NeedLosePower) {
            // The Facing lookup gives the card across from target. With none, CardNeedsToLosePower
            // is called with a null card, which judges only whether the loss reaches full power.
            List<DeckCard> opposing = player.GetCardsInLocation(GameLocation.Facing, target);
            if (opposing.Count>0) {
                return CardNeedsToLosePower(target, opposing[0], int.Parse(words[0]));
            }
            return CardNeedsToLosePower(target, null, int.Parse(words[0]));
        }
        //[AI_NeedLosePower_Any] [Amount]
        if (condition == IfCondition.AI_NeedLosePower_Any) {
            // Looks for any opposing stage card that qualifies, using the card our side has facing
            // it, if any.
            foreach (DeckCard card in player.GetCardsInLocation(GameLocation.OpponentStage)) {
                List<DeckCard> opposing = player.opponent.GetCardsInLocation(GameLocation.Facing, card);
                if (opposing.Count>0) {
                    if (CardNeedsToLosePower(card, opposing[0], int.Parse(words[0]))) {
                        return true;
                    }
                }
                else {
                    if (CardNeedsToLosePower(card, null, int.Parse(words[0]))) {
                        return true;
                    }
                }
            }
            return false;
        }
        //[AI_NeedLosePower_Center] [Amount]
        if (condition == IfCondition.AI_NeedLosePower_Center) {
            foreach (DeckCard card in player.GetCardsInLocation(GameLocation.OpponentCenterStage)) {
                List<DeckCard> opposing = player.opponent.GetCardsInLocation(GameLocation.Facing, card);
                if (opposing.Count>0) {
                    if (CardNeedsToLosePower(card, opposing[0], int.Parse(words[0]))) {
                        return true;
                    }
                }
                else {
                    if (CardNeedsToLosePower(card, null, int.Parse(words[0]))) {
                        return true;
                    }
                }
            }
            return false;
        }
        //[AI_KnownTopCard] [Zone] [Ifs*]
        if (condition == IfCondition.AI_KnownTopCard) {
            // Passes only when the named zone's top card exists, is knowable, and survives a
            // CardRequirement built from the remaining words.
            if (Enum.TryParse(words[0], out GameLocation zoneType)) {
                CardZone zone = player.GetZone(zoneType);
                if (zone.topCard && zone.topCard.locationIsKnowable) {
                    List<DeckCard> cards = new List<DeckCard>();
                    cards.Add(zone.topCard);
                    string ifs = "";
                    for (int i = 1; i < words.Length; i++) {
                        ifs += words[i].Trim() + " ";
                    }
                    CardRequirement req = new CardRequirement(ifs);
                    req.NarrowCardList(cards, target);
                    if (cards.Count > 0) {
                        return true;
                    }
                }
            }
            return false;
        }

        //[AI_NeedPower_Any] [Amount]
        if (condition == IfCondition.AI_NeedPower_Any) {
            // True if any of our center cards that face an opposing card would be lifted to at
            // least its power by the amount.
            foreach (DeckCard card in player.GetCardsInLocation(GameLocation.CenterStage)) {
                List<DeckCard> opposing = player.GetCardsInLocation(GameLocation.Facing, card);
                if (opposing.Count>0) {
                    if (CardNeedsPower(card, opposing[0], int.Parse(words[0]))) {
                        return true;
                    }
                }
            }
            return false;
        }
        //[AI_NeedPower_Other] [Amount]
        if (condition == IfCondition.AI_NeedPower_Other) {
            foreach (DeckCard card in player.GetCardsInLocation(GameLocation.CenterStage)) {
                if (card != target) {
                    List<DeckCard> opposing = player.GetCardsInLocation(GameLocation.Facing, card);
                    if (opposing.Count>0) {
                        if (CardNeedsPower(card, opposing[0], int.Parse(words[0]))) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        //[AI_NeedPower] [Amount]
        if (condition == IfCondition.AI_NeedPower) {
            // Applies only to a standing target in center stage that has a card facing it.
            if (player.GetCardsInLocation(GameLocation.CenterStage).Contains(target) && target.position == CardPosition.Standing) {
                List<DeckCard> opposing = player.GetCardsInLocation(GameLocation.Facing, target);
                if (opposing.Count>0) {
                    return CardNeedsPower(target, opposing[0], int.Parse(words[0]));
                }
            }
            return false;
        }
        //[AI_PredictClimaxRatio] [minRatio] [ExactlyOrMore]
        if (condition == IfCondition.AI_PredictClimaxRatio) {
            // Compares this player's PredictedClimaxRatio with the first word, using the
            // comparison named by the second word. A non-float first word or an unknown comparison
            // word throws; a CompareType missing from the switch falls through to false.
            float ratio = PredictedClimaxRatio(player);
            if (float.TryParse(words[0], out float compare)) {
                if (System.Enum.TryParse(words[1], out CompareType type)) {
                    switch (type) {
                        case CompareType.Exactly: return ratio == compare;
                        case CompareType.OrLess: return ratio <= compare;
                        case CompareType.OrMore: return ratio >= compare;
                        case CompareType.LessThan: return ratio < compare;
                        case CompareType.GreaterThan: return ratio > compare;
                    }
                }
                else {
                    throw new System.Exception("Second parameter of AI_PredictClimaxRatio must be OrMore, OrLess, or Exactly");
                }
            }
            else {
                throw new System.Exception("First parameter of AI_PredictClimaxRatio must be a float");
            }
        }

        //[AI_PredictOpponentClimaxRatio] [minRatio] [ExactlyOrMore]
        if (condition == IfCondition.AI_PredictOpponentClimaxRatio) {
            float ratio = PredictedClimaxRatio(player.opponent);
            if (float.TryParse(words[0], out float compare)) {
                if (System.Enum.TryParse(words[1], out CompareType type)) {
                    switch (type) {
                        case CompareType.Exactly: return ratio == compare;
                        case CompareType.OrLess: return ratio <= compare;
                        case CompareType.OrMore: return ratio >= compare;
                        case CompareType.LessThan: return ratio < compare;
                        case CompareType.GreaterThan: return ratio > compare;
                    }
                }
                else {
                    throw new System.Exception("Second parameter of AI_PredictClimaxRatio must be OrMore, OrLess, or Exactly");
                }
            }
            else {
                throw new System.Exception("First parameter of AI_PredictClimaxRatio must be a float");
            }
        }

        //AI_StockHasClimax
        if (condition == IfCondition.AI_ClimaxInStock) {
            foreach (DeckCard card in player.stock.GetContents()) {
                if (card.locationIsKnowable) {
                    if (card.IsClimax()) {
                        return true;
                    }
                }
            }
            return false;
        }
        // True only on the first turn and only while this player is the turn player.
        if (condition == IfCondition.AI_GoingFirst) {
            return player.game.firstTurn && player.game.turnPlayer == player;
        }
        if (condition == IfCondition.AI_FreeSlot) {
            return player.GetCardsInLocation(GameLocation.Stage).Count < 5;
        }
        // True when at most one character in hand is at or below the player's level. Otherwise it
        // buys the cheapest characters first with current stock, adds standing or AI_FreeRest
        // stage cards, and returns true when the total is 4 or less. Example: stock 3 and costs 0,
        // 1 and 3 buy two cards (3 − 0 − 1 = 2 left, so 3 does not fit). With two standing cards,
        // 2 + 2 = 4 gives true.
        if (condition == IfCondition.AI_NeedSearch) {
            var characters = player.hand.GetContents()
                .Where(card => card.IsCharacter())
                .Where(card=>card.GetLevel()<=player.level)
                .OrderBy(card => card.GetCost());
            if (characters.Count() > 1) {
                int savings = player.stock.size;
                int count = 0;
                foreach (DeckCard card in characters) {
                    if (card.GetCost() <= savings) {
                        count += 1;
                        savings -= card.GetCost();
                    }
                }
                int restCount = 0;
                foreach (DeckCard card in player.GetCardsInLocation(GameLocation.Stage)) {
                    if (card.position == CardPosition.Standing || card.AI_FreeRest) {
                        restCount += 1;
                    }
                }
                if (count + restCount <= 4) {
                    return true;
                }
            }
            else {
                return true;
            }
        }


        return false;
    }

    /// <summary>
    /// Case-insensitive name match against every card this player owns.
    /// </summary>
    public bool OwnsCard(string cardName) {
        foreach (DeckCard card in player.myCards) {
            if (card.name.ToLower() == cardName.ToLower()) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Resolves queued effects in the order given by taking the first one.
    /// </summary>
    public virtual GameManager.QueuedAction ChooseEffectToResolveFirst(List<GameManager.QueuedAction> actions){
        return actions[0];
	}
	/// <summary>
	/// Returns the opening-hand cards to discard. 'KeepInStartingHand n' keeps up to n copies of
	/// the same identity, counted against cards already kept, and discards the extras; n = 0 always
	/// discards. Example: three copies with 'KeepInStartingHand 2' keep the first two and discard
	/// the third.
	/// </summary>
	public virtual List<DeckCard> ChooseCardsToDiscardAtStart(List<DeckCard> options) {
        List<DeckCard> toDiscard = new List<DeckCard>();
        List<DeckCard> dontDiscard = new List<DeckCard>();
        foreach (DeckCard card in options) {
            string[] lines = GetRelevantLines(card).ToArray();
            foreach (string line in lines) {
                string[] actionCommand = Regex.Split(Regex.Split(line, @"//")[0].Trim(), @"\s+");
                // The directive is matched as text rather than through AISettingsCardCommand, and
                // a non-integer count throws.
                if (actionCommand[0]=="KeepInStartingHand") {
                    if (Int32.TryParse(actionCommand[1], out int keepIfNum)) {
                        if (keepIfNum==0) {
                            toDiscard.Add(card);
                        }
                        else {
                            int existing = 0;
                            foreach(DeckCard dontDiscardCard in dontDiscard) {
                                if (card.SameIdentity(dontDiscardCard)) {
                                    existing += 1;
                                }
                            }
                            if (existing < keepIfNum)
                            {
                                dontDiscard.Add(card);
                            }
                            else
                            {
                                toDiscard.Add(card);
                            }
                        }
                    }
                    else {
                        throw new System.Exception("First parameter of KeepInStartingHand must be an integer.");
                    }
                }
            }
            // Cards with no directive are discarded at level 1 or above and kept at level 0.
            if (!toDiscard.Contains(card) && !dontDiscard.Contains(card) && card.GetLevel() >= 1) {
                toDiscard.Add(card);
            }
        }
        return toDiscard;
	}
	/// <summary>
	/// Returns a non-climax card to level up with. If every option is a climax, the first option is
	/// returned.
	/// </summary>
	public virtual DeckCard ChooseCardToLevel(List<DeckCard> options)
    {
        //Prioritizes colors you have which you don't already have in the level zone and which are not climaxes to leave your opponent with open choices
        List<CardColor> colors = new List<CardColor>();
        foreach (DeckCard card in player.damageZone.GetContents()) {
            if (!colors.Contains(card.GetColor())) {
                colors.Add(card.GetColor());
            }
        }
        foreach (DeckCard card in player.levelZone.GetContents())
        {
            if (!colors.Contains(card.GetColor()))
            {
                colors.Add(card.GetColor());
            }
        }
        List<CardColor> colorsInHand = new List<CardColor>();
        foreach (DeckCard card in player.hand.GetContents()) {
            if (card.GetLevel() > 0 || card.IsClimax()) {
                if (!colorsInHand.Contains(card.GetColor())) {
                    colorsInHand.Add(card.GetColor());
                }
            }
        }
        // Ordering: first, colours held in hand (among level 1+ cards or climaxes) that are
        // missing from the damage and level zones. Next, any colour missing from those zones.
        // Finally, the lowest level.
        var goodOptions = options.Where(card => !card.IsClimax())
            .OrderByDescending(card => colorsInHand.Contains(card.GetColor()) && !colors.Contains(card.GetColor()))
            .ThenByDescending(card => !colors.Contains(card.GetColor()))
            .ThenBy(card=>card.GetLevel());
        if (goodOptions.Count() > 0) {
            return goodOptions.First();
        }
        return options[0];
    }
    /// <summary>
    /// Returns a card to clock, or null to clock nothing. Outside the clock phase it always picks
    /// the option with the largest ValueCard_InClock minus ValueCard_InHand.
    /// </summary>
    public virtual DeckCard ChooseCardToClock(List<DeckCard> options, bool clockPhase) {
        int pLevel = player.level;
        // With the clock at 6, or at 5 in the clock phase with 2 or fewer deck cards, hand values
        // are judged as if the player were one level higher.
        if (player.clock.size == 6 || (clockPhase && player.clock.size == 5 && player.deck.size <= 2)) {
            // Don't optimize for the last clock pick during the clock phase, since you won't need it
            // Your next level up will be full
            pLevel += 1;
        }
        // In the clock phase, an effective level of 4 returns null.
        if (clockPhase && pLevel == 4) {
            return null;// You can level up already, you need a free card in hand to flip for your climax
        }

        int numCharsInHand = 0;
        foreach(DeckCard card in player.hand.GetContents()) {
            if (card.CanPlayFromHand() && card.IsCharacter()) {
                numCharsInHand += 1;
            }
        }
        // In the clock phase it clocks only when behind on damage, at level 0, holding 4 or fewer
        // cards, or holding 2 or fewer playable characters; otherwise it returns null.
        if (!clockPhase || player.totalDamage < player.opponent.totalDamage || player.level == 0 || player.hand.size <= 4 || numCharsInHand <= 2) {
            return options.OrderByDescending(card => ValueCard_InClock(card, clockPhase)-ValueCard_InHand(card, pLevel)).FirstOrDefault();
            
        }
        else {
            return null;
        }
    }

    /// <summary>
    /// Fills player.selectedCards, cleared first, with up to amount cards from options. Candidates
    /// are ranked by a context-specific order, with random tie-breaks where one is given. Optional
    /// choices may filter out unattractive cards and so select fewer.
    /// </summary>
    public virtual void ChooseEffectTargets(List<DeckCard> options, AIChoiceSettings settings, bool optional, int amount, DeckCard effectOwner)
    {
        player.ClearSelectedCards();
        if (settings == null)
        {
            Debug.LogError("AIChoice settings not set for this choice!");
            settings = new AIChoiceSettings(AIChoiceContext.Random, 0, 0, CardEffectCategory.None, "");
        }
        // For a mandatory choice with too few options, amount is lowered to the option count. An
        // empty option list leaves amount unchanged, so the shortfall check at the end logs.
        if (optional == false)
        {
            if (amount > options.Count)
            {
                if (options.Count > 0)
                {
                    amount = options.Count;
                }
            }
        }

        // A missing settings object was replaced above by a Random context.
        AIChoiceContext context = settings.context;
        switch (context) {
            case AIChoiceContext.Bounce:
            case AIChoiceContext.BounceOpponent:
                // Optional bounces take only targets rated at least 1 by RateForBounce_Enemy; ties
                // go to the more dangerous card.
                foreach (DeckCard card in options.Where(card => optional==false || RateForBounce_Enemy(card) >= 1).OrderByDescending(card => RateForBounce_Enemy(card)).ThenByDescending(card => PredictDangerLevel(card)).ThenBy(card => UnityEngine.Random.value)) {
                    if (player.selectedCards.Count < amount) {
                        player.selectedCards.Add(card);
                    }

                }
                break;
            case AIChoiceContext.GainPower:
                // Order: cards that need the power to reach their facing card first. Then center
                // stage cards, outside this player's own main phase. Then cards that combo on
                // reverse with the planned climax, then WantOpponentReverse cards.
                foreach (DeckCard card in options.OrderByDescending(card => CardNeedsPower(card, card.GetFacing(), settings.value) ? 1 : 0)
                    .ThenByDescending(card => (player.game.phase==Phase.Main && player.game.turnPlayer==player) ? 0 : (player.GetCardsInLocation(GameLocation.CenterStage).Contains(card) ? 1 : 0))
                    .ThenByDescending(card => card.HasTag(AICardTags.ComboOnReverse) 
                    && player.aiSetting.plannedClimax != null && player.aiSetting.plannedClimax.IsComboWith(card)? 1 : 0)
                    .ThenByDescending(card => card.HasTag(AICardTags.WantOpponentReverse) ? 1 : 0)
                    .ThenBy(card => UnityEngine.Random.value)) 
                {
                    if (player.selectedCards.Count < amount)
                    {
                        player.selectedCards.Add(card);
                    }
                }
                break;
            case AIChoiceContext.GainSoul:
                // Optional soul gains skip cards whose boosted soul would exceed 28 −
                // opponent.totalDamage. Standing center cards come first, then those CardNeedsSoul
                // accepts.
                foreach (DeckCard card in options.Where(card => !optional || card.GetSoul() + settings.value <= 28 - player.opponent.totalDamage).OrderByDescending(card => (card.position == CardPosition.Standing && card.Networkowner.GetCardsInLocation(GameLocation.CenterStage).Contains(card)) ? 1 : 0).ThenByDescending(card => CardNeedsSoul(card, settings.value) ? 1 : 0).ThenBy(card => UnityEngine.Random.value)) {
                    if (player.selectedCards.Count < amount) {
                        player.selectedCards.Add(card);
                    }
                }
                break;
            case AIChoiceContext.LosePower:
                // Each card is rated once by RateForPowerLoss_Enemy; optional choices keep only
                // ratings of 1 or more, and ties go to the more dangerous card.
                foreach (DeckCard card in options.Select(card => new {
                    card = card,
                    rating = RateForPowerLoss_Enemy(card, settings.value)
                }).Where(a => optional == false || a.rating >= 1).OrderByDescending(a => a.rating).ThenByDescending(a => PredictDangerLevel(a.card)).ThenBy(a => UnityEngine.Random.value).Select(a => a.card)) {
                    if (player.selectedCards.Count < amount) {
                        player.selectedCards.Add(card);
                    }
                }
                break;
            case AIChoiceContext.AddToHand:
                // Picks one card at a time through ChooseCardToAddToHand and removes it from
                // options, so the caller's list shrinks.
                while (player.selectedCards.Count < amount && options.Count>0) {
                    DeckCard card = ChooseCardToAddToHand(options);
                    options.Remove(card);
                    player.selectedCards.Add(card);
                }
                break;
            case AIChoiceContext.If:
                // Cards passing settings.ifCondition come first; optional choices take only those.
                foreach (DeckCard card in options.Select(card => new {
                    card = card,
                    ifResult = card.TestIfStatement(settings.ifCondition)
                }).Where(a => optional == false || a.ifResult).OrderByDescending(a => a.ifResult ? 1 : 0).ThenBy(a => UnityEngine.Random.value).Select(a => a.card)) {
                    if (player.selectedCards.Count < amount) {
                        player.selectedCards.Add(card);
                    }
                }
                break;
            case AIChoiceContext.PlaceOnStageRested:
                // Ranked by ValueCard_PlaceOnStage, highest first.
                foreach (DeckCard card in options.OrderByDescending(card => ValueCard_PlaceOnStage(card)).ThenBy(card => UnityEngine.Random.value)) {
                    if (player.selectedCards.Count < amount) {
                        player.selectedCards.Add(card);
                    }
                }
                break;
            case AIChoiceContext.PlaceOnStageStanding:
                foreach (DeckCard card in  options.OrderByDescending(card => ValueCard_Standing(card)).ThenBy(card => UnityEngine.Random.value)) {
                    if (player.selectedCards.Count < amount) {
                        player.selectedCards.Add(card);
                    }
                }
                break;
            case AIChoiceContext.RemoveCard:
                // The most dangerous cards by PredictDangerLevel come first.
                foreach (DeckCard card in options.OrderByDescending(card => PredictDangerLevel(card)).ThenBy(card => UnityEngine.Random.value)) {
                    if (player.selectedCards.Count < amount) {
                        player.selectedCards.Add(card);
                    }
                }
                break;
            case AIChoiceContext.MostThreatening:
                foreach (DeckCard card in options.OrderByDescending(card => PredictDangerLevel(card)).ThenBy(card => UnityEngine.Random.value)) {
                    if (player.selectedCards.Count < amount) {
                        player.selectedCards.Add(card);
                    }
                }
                break;
            case AIChoiceContext.RestAndMoveToBackstage:
                // Reversed cards first, then rested cards, then the rest.
                foreach (DeckCard card in options.OrderBy(card => card.position == CardPosition.Reverse ? 0 : 1).ThenBy(card => card.position == CardPosition.Rest ? 0 : 1).ThenBy(card => UnityEngine.Random.value)) {
                    if (player.selectedCards.Count < amount) {
                        player.selectedCards.Add(card);
                    }
                }
                break;
            case AIChoiceContext.CanReverseOpponent:
                // Standing targets first. Among them, cards facing a stronger card come first,
                // then cards facing a card of equal or lower power, then cards facing nothing.
                foreach (DeckCard card in options.OrderBy(card => card.position == CardPosition.Standing ? 0 : 1).ThenBy(card => card.Networkowner.GetCardsInLocation(GameLocation.Facing, card).Count > 0 ? (card.Networkowner.GetCardsInLocation(GameLocation.Facing, card)[0].GetPower() > card.GetPower() ? 0 : 1) : 2).ThenBy(card => UnityEngine.Random.value)) {
                    if (player.selectedCards.Count < amount) {
                        player.selectedCards.Add(card);
                    }
                }
                break;
            case AIChoiceContext.Reversed:
                // Reversed cards first, then the lowest predicted power.
                foreach (DeckCard card in options.OrderBy(card => card.position == CardPosition.Reverse ? 0 : 1).ThenBy(card => card.PredictOpponentsTurnPower()).ThenBy(card => UnityEngine.Random.value)) {
                    if (player.selectedCards.Count < amount) {
                        player.selectedCards.Add(card);
                    }
                }
                break;
            case AIChoiceContext.AttackBackstage:
                // Standing cards first, then the lowest power.
                foreach (DeckCard card in options.OrderBy(card => card.position == CardPosition.Standing ? 0 : 1).ThenBy(card => card.GetPower()).ThenBy(card => UnityEngine.Random.value)) {
                    if (player.selectedCards.Count < amount) {
                        player.selectedCards.Add(card);
                    }
                }
                break;
            case AIChoiceContext.RemoveFromWaitingRoom:
                // Non-climaxes before climaxes, characters before other card types, lower original
                // level first.
                foreach (DeckCard card in options.OrderBy(card => card.IsClimax()?1:0).ThenBy(card => card.IsCharacter() ? 0 : 1).ThenBy(card => card.originalLevel).ThenBy(card => UnityEngine.Random.value)) {
                    if (player.selectedCards.Count < amount) {
                        player.selectedCards.Add(card);
                    }
                }
                break;
            case AIChoiceContext.BecomeBomb:
                // Standing cards first, then the highest level, then the lowest cost.
                foreach (DeckCard card in options.OrderBy(card => card.position == CardPosition.Standing ? 0 : 1).ThenByDescending(card => card.GetLevel()).ThenBy(card=> card.GetCost()).ThenBy(card => UnityEngine.Random.value)) {
                    if (player.selectedCards.Count < amount) {
                        player.selectedCards.Add(card);
                    }
                }
                break;
            case AIChoiceContext.AddToOpponentsHand:
                // Favours cards more than one level above the opponent's level. Next come level 1
                // characters once the opponent is level 2 or higher, then cards the opponent
                // cannot afford.
                foreach (DeckCard card in options.OrderByDescending(card => card.GetLevel() > player.opponent.level+1?1:0).ThenByDescending(card => ((player.opponent.level>=2 && card.IsCharacter() && card.GetLevel()==1))?1:0).ThenByDescending(card=>player.opponent.stock.size < card.GetCost() ? 1 : 0).ThenBy(card => UnityEngine.Random.value)) {
                    if (player.selectedCards.Count < amount) {
                        player.selectedCards.Add(card);
                    }
                }
                break;
            case AIChoiceContext.Stand:
            case AIChoiceContext.Random:
            case AIChoiceContext.Rest:
            case AIChoiceContext.SendToWaitingRoom:
            case AIChoiceContext.GiveFreeEncore:
            case AIChoiceContext.WeakestAttacker:
            case AIChoiceContext.GainLevel:
            case AIChoiceContext.CannotStand:
            case AIChoiceContext.Discard:
            case AIChoiceContext.Attacker:
            case AIChoiceContext.MemoryFaceDown:
            case AIChoiceContext.Sacrifice:
            case AIChoiceContext.PayCostOption:
            case AIChoiceContext.OwnEffectQuestion:
            case AIChoiceContext.ShouldUseAuto:
            case AIChoiceContext.Flicker:
            // Every listed context, and any context not listed, is chosen in random order.
            default: //These scenarios are random choices
                foreach (DeckCard card in options.OrderBy(card => UnityEngine.Random.value)) {
                    if (player.selectedCards.Count < amount) {
                        player.selectedCards.Add(card);
                    }
                }
                break;
        }
        // Logs a shortfall for mandatory choices. The warning marks cases where enough options
        // existed but the filters or ranking selected too few.
        if (!optional && player.selectedCards.Count < amount)
        {
            Debug.Log("The AI did not select enough cards");
            if (options.Count >= amount)
            {
                Debug.LogWarning("The AI did not select enough cards even though there were enough to choose from. AIChoice=" + settings.context.ToString());
            }
        }
    }
    /// <summary>
    /// Discards the cards with the lowest ValueCard_InHand first. It returns fewer cards when
    /// options run out, and none when amount is 0 or less.
    /// </summary>
    public virtual List<DeckCard> ChooseCardsToDiscard(List<DeckCard> options, int amount) {
        var ordered = options.OrderBy(card => ValueCard_InHand(card, player.level));
        List<DeckCard> ret = new List<DeckCard>();
        foreach (DeckCard card in ordered) {
            if (amount <= 0) {
                break;
            }
            ret.Add(card);
            amount -= 1;
        }
        return ret;
    } 
    /// <summary>
    /// Rests the cards with the lowest ValueCard_Standing first, with the same count handling as
    /// ChooseCardsToDiscard.
    /// </summary>
    public virtual List<DeckCard> ChooseCardsToRest(List<DeckCard> options, int amount) {
        var ordered = options.OrderBy(card => ValueCard_Standing(card));
        List<DeckCard> ret = new List<DeckCard>();
        foreach (DeckCard card in ordered) {
            if (amount <= 0) {
                break;
            }
            ret.Add(card);
            amount -= 1;
        }
        return ret;
    }
    /// <summary>
    /// Random order through UnityEngine.Random.value, with the same count handling.
    /// </summary>
    public List<DeckCard> ChooseRandomCards(List<DeckCard> options, int amount) {
        var ordered = options.OrderBy(card => UnityEngine.Random.value);
        List<DeckCard> ret = new List<DeckCard>();
        foreach (DeckCard card in ordered) {
            if (amount <= 0) {
                break;
            }
            ret.Add(card);
            amount -= 1;
        }
        return ret;
    }

	/// <summary>
	/// Returns the slot with the highest ValueSlotToPlaceCardIn, or null when choices is empty.
	/// </summary>
	public virtual CardZone ChooseSlotToPlaceCard(DeckCard card, List<CardZone> choices, bool rested) {
        var ordered = choices.OrderByDescending(slot => ValueSlotToPlaceCardIn(card, slot, rested));
        if (ordered.Count() > 0) {
            return ordered.First();
        }
        return null;
	}
	/// <summary>
	/// Moves are valued as if the card were placed rested.
	/// </summary>
	public virtual CardZone ChooseSlotToMoveCard(DeckCard card, List<CardZone> choices) {
		return ChooseSlotToPlaceCard(card, choices, true);
	}
    /// <summary>
    /// Highest ValueCard_AddToHand wins, with a random tie-break; null on an empty list.
    /// </summary>
    public virtual DeckCard ChooseCardToAddToHand(List<DeckCard> choices) {
        if (choices.Count > 0) {
            return choices.OrderByDescending(card=>ValueCard_AddToHand(card)).ThenBy(card => UnityEngine.Random.value).First();
        }
        return null;
    }
    /// <summary>
    /// Always answers yes, whatever the question.
    /// </summary>
    public virtual bool AnswerYesNoQuestion(DeckCard card, AIChoiceSettings choiceSettings, List<DeckCard> targets, CardEffect effect) {
        return true;
    }
    /// <summary>
    /// Uniformly random index from 0 to choiceCount − 1.
    /// </summary>
    public virtual int AnswerMultipleChoiceQuestion(DeckCard card, AIChoiceSettings choiceSettings, List<DeckCard> targets, CardEffect effect, int choiceCount) {
        return UnityEngine.Random.Range(0, choiceCount);
    }

    /// <summary>
    /// Passes player.opponent, so the zones counted are those of player.opponent.opponent. The
    /// count is divided by the deck size of the player passed in.
    /// </summary>
    public virtual float PredictedClimaxRatio(Player player) {
        return OpponentsClimaxCountInDeck(player.opponent)/(float)player.deck.size;
    }

    /// <summary>
    /// Starts from 8 and subtracts each climax visible in player.opponent's waiting room, clock,
    /// memory and level zone. It also subtracts climaxes in its stock and hand, but only those
    /// whose location is knowable. Example: one climax in the waiting room and one in the clock
    /// leave 6.
    /// </summary>
    public static int OpponentsClimaxCountInDeck(Player player) {
        int deckClimaxes = 8;
        foreach (DeckCard card in player.opponent.waitingRoom.GetContents()) {
            if (card.IsClimax()) {
                deckClimaxes -= 1;
            }
        }
        foreach (DeckCard card in player.opponent.clock.GetContents())
        {
            if (card.IsClimax())
            {
                deckClimaxes -= 1;
            }
        }
        foreach (DeckCard card in player.opponent.memory.GetContents())
        {
            if (card.IsClimax())
            {
                deckClimaxes -= 1;
            }
        }
        foreach (DeckCard card in player.opponent.levelZone.GetContents()) {
            if (card.IsClimax()) {
                deckClimaxes -= 1;
            }
        }
        // Stock and hand climaxes count only when locationIsKnowable is set.
        foreach (DeckCard card in player.opponent.stock.GetContents()) {
            if (card.IsClimax()) {
                if (card.locationIsKnowable) {
                    deckClimaxes -= 1;
                }
            }
        }
        foreach (DeckCard card in player.opponent.hand.GetContents()) {
            if (card.IsClimax())
            {
                if (card.locationIsKnowable)
                {
                    deckClimaxes -= 1;
                }
            }
        }
        return deckClimaxes;
    }

    /// <summary>
    /// Power / 5000 plus small tag and level adjustments. Example: a 7500-power card of original
    /// level 3, above player.opponent's level, scores 1.5 + 0.2 + 0.1 = 1.8.
    /// BenefitsFromBeingReversed subtracts 0.1.
    /// </summary>
    protected float PredictDangerLevel(DeckCard card) {
        float score = card.GetPower() / 5000f;

        if (card.HasTag(AICardTags.DangerousOnReverse)) {
            score += 0.15f;
        }
        if (card.HasAppliedEffect(AppliedEffectType.GreatPerformance)) {
            score += 0.3f;
        }
        if (card.originalLevel == 3) {
            score += 0.2f;
        }
        if (card.originalLevel > player.opponent.level) {
            score += 0.1f;
        }
        if (card.HasTag(AICardTags.BenefitsFromBeingReversed)) {
            score -= 0.1f;
        }

        return score;
    }

    /// <summary>
    /// The base prediction is the current power; subclasses may override it.
    /// </summary>
    protected virtual int PredictPowerInSlot(DeckCard card, CardZone slot) {
        return card.GetPower();
    }

    /// <summary>
    /// The base prediction is the current power; AIMainPhase uses it to choose the first-turn card.
    /// </summary>
    protected virtual int PredictOpponentsTurnPower(Player player, DeckCard card) {
        return card.GetPower();
    }

    /// <summary>
    /// The base prediction is the current level.
    /// </summary>
    protected virtual int PredictOpponentsTurnLevel(Player player, DeckCard card) {
        return card.GetLevel();
    }

    /// <summary>
    /// Counts climaxes among the last depth entries of the stock list, reading from the end. depth
    /// is clamped to the stock size.
    /// </summary>
    private int KnownClimaxOnTopOfStock(int depth) {
        int ret = 0;
        List<DeckCard> contents = player.stock.GetContents();
        if (depth > contents.Count) {
            depth = contents.Count;
        }
        // Example: a stock of 2 with depth 3 clamps depth to 2 and checks indexes 1 and 0.
        for (int i = contents.Count-1; i >= contents.Count-depth; i--) {
            if (contents[i].IsClimax()) {
                ret += 1;
            }
        }
        return ret;
    }

    /// <summary>
    /// Value of a card if it is put in clock. Climaxes lose 0.7, and ClockShift (clock phase only),
    /// Alarm and WantInClockAtLevel2 add value. Example: a WantInClockAtLevel2 card at level 2 with
    /// no copy already in clock scores 1 + 3 = 4.
    /// </summary>
    protected virtual float ValueCard_InClock(DeckCard card, bool willDraw2) {
        float score = 1f;
        // With the clock at 6, the card's next destination is valued instead: the deck when
        // willDraw2 and the deck has 2 or fewer cards, otherwise the waiting room.
        if (player.clock.size == 6) {
            if (willDraw2 && player.deck.size <= 2) {
                return ValueCard_InDeck(card);
            }
            return ValueCard_InWaitingRoom(card);
        }
        // The ClockShift bonus applies only during the clock phase.
        if (card.HasTag(AICardTags.ClockShift) && player.game.phase==Phase.Clock) {
            score += 1;
        }
        if (card.HasTag(AICardTags.Alarm)) {
            score += 0.5f;
        }
        if (card.HasTag(AICardTags.WantInClockAtLevel2)) {
            if (player.level==2 && player.clock.CountCard(card.GetIdentity())==0) {
                score += 3f;
            }
            if (player.level < 2) {
                score -= 0.5f;
            }
        }
        if (card.IsClimax()) {
            score -= 0.7f;
        }

        return score;
    }

    /// <summary>
    /// Base 1; climaxes add 0.4 and WantInWaitingRoom adds 0.5.
    /// </summary>
    protected virtual float ValueCard_InWaitingRoom(DeckCard card) {
        float score = 1f;
        if (card.IsClimax()) {
            score += timeBetweenActions;
        }
        if (card.HasTag(AICardTags.WantInWaitingRoom)) {
            score += 0.5f;
        }

        return score;
    }

    /// <summary>
    /// Climaxes add 3, and Soul-trigger cards add 1 / deck size.
    /// </summary>
    protected virtual float ValueCard_InDeck(DeckCard card) {
        float score = 1f;
        if (card.IsClimax()) {
            score += 3f;
        }
        if (card.GetIdentity().trigger == TriggerIcon.Soul) {
            score += 1f / player.deck.size;
        }
        return score;
    }

    /// <summary>
    /// Scores 1 for a card at the given level and 0.2 for one above it. A card below it scores 0.8
    /// unless it is a climax. Example at level 2: level 3 gives 0.2, level 1 gives 0.8, and a level
    /// 1 climax gives 1.
    /// </summary>
    protected virtual float ValueCard_InHand(DeckCard card, int level) {
        float score = 1f;
        if (card.GetLevel() > level) {
            score = 0.2f;
        }
        if (card.GetLevel() < level && !card.IsClimax()) {
            score = 0.8f;
        }
        return score;
    }

    /// <summary>
    /// Scores a card as a search target. Base 0.5. In the main phase it adds 1 if affordable and
    /// subtracts 0.2 if not. It adds 0.5 when the original level, minus 1 for EarlyPlay, equals the
    /// player's level. Note lines are then applied in order, adjusted by copies held, Obsolete and
    /// the Healer rule.
    /// </summary>
    protected virtual float ValueCard_AddToHand(DeckCard card) {
        UpdateExtraCardAITags(card);
        float score = 0.5f;
        int wantedAmount = 1;
        // The affordability bonus or penalty applies only in the main phase.
        if (player.game.phase == Phase.Main) {
            if (card.GetCost() <= player.stock.size) {
                score += 1;
            }
            else {
                score -= 0.2f;
            }
        }
        if (card.originalLevel - (card.HasTag(AICardTags.EarlyPlay)?1:0) == player.level) {  
            score += 0.5f;
        }

        string[] lines = GetRelevantLines(card).ToArray();
        foreach (string line in lines) {
            string[] actionCommand = Regex.Split(line, @"\s+");
            if (System.Enum.TryParse(actionCommand[0], out AISettingsCardCommand command)) {

                // IncreaseSearchValueIf adds its amount when the condition holds. A non-float
                // amount throws.
                if (command == AISettingsCardCommand.IncreaseSearchValueIf) {
                    if (float.TryParse(actionCommand[1], out float valueChange)) {
                        string ifStatement = "";
                        for(int k=2; k < actionCommand.Length; k++) {
                            ifStatement += actionCommand[k] + " ";
                        }
                        if (card.TestIfStatement(ifStatement, null)) {
                            score += valueChange;
                        }
                    }
                    else {
                        throw new System.Exception("First parameter of IncreaseSearchValueIf must be a float in \"" + line + "\" in " + card.name);
                    }
                }
                if (command == AISettingsCardCommand.DesiredQuantity) {
                    if (!Int32.TryParse(actionCommand[1], out wantedAmount)) {
                        throw new System.Exception("First parameter of DesiredQuantity must be an integer in \"" + line + "\" in " + card.name);
                    }
                }
                // SearchValue replaces the score outright, so it discards the bonuses above and
                // any earlier IncreaseSearchValueIf. Later IncreaseSearchValueIf lines still add
                // to it.
                if (command == AISettingsCardCommand.SearchValue) {
                    if (!float.TryParse(actionCommand[1], out score)) {
                        throw new System.Exception("First parameter of SearchValue must be a float in \"" + line + "\" in " + card.name);
                    }
                }
            }
        }
        // Example: an affordable card in the main phase at the current level gives 0.5 + 1 + 0.5 =
        // 2. With no copies held and a desired quantity of 1 (0 < 1), it becomes 2.4. With two
        // copies held, it becomes 0.8.
        if (player.CountCardInHandAndStage(card.GetIdentity()) > wantedAmount) {
            score *= 0.4f;
        }
        if (player.CountCardInHandAndStage(card.GetIdentity()) < wantedAmount) {
            score *= 1.2f;
        }
        if (card.HasTag(AICardTags.Obsolete)) {
            score *= 0.3f;
        }
        // Adds 5 after all the multipliers, so a Healer outranks almost anything when totalDamage
        // is 27 and the deck holds 4 or fewer cards.
        if (card.HasTag(AICardTags.Healer) && player.totalDamage==27 && player.deck.size <= 4) {
            score += 5f;
        }
        return score;
    }

    /// <summary>
    /// Value of keeping a card standing; ChooseCardsToRest rests the lowest values first.
    /// </summary>
    protected virtual float ValueCard_Standing(DeckCard card) {
        float score = 1f;

        // Cards above the player's level add 1.5.
        if (card.GetLevel() > player.level) {
            score += 1.5f;
        }
        score += card.GetPower() / 5000f;
        score += card.GetSoul() * 1500;

        // Backstage-tagged cards are scaled to 15% when more than 3 stage cards stand, otherwise
        // to 25%.
        if (card.HasTag(AICardTags.Backstage)) {
            if (CountStanding() > 3) {
                score *= 0.15f;
            }
            else {
                score *= 0.25f;
            }
        }
        // Obsolete or UselessAfterPlay cards are scaled by 0.35, so ChooseCardsToRest picks them
        // earlier.
        if (card.HasTag(AICardTags.Obsolete) || card.HasTag(AICardTags.UselessAfterPlay)) {
            score *= 0.35f;
        }
        return score;
    }

    protected int CountStanding() {
        int ret = 0;
        foreach (DeckCard card in player.GetCardsInLocation(GameLocation.Stage)) {
            if (card.position == CardPosition.Standing) {
                ret += 1;
            }
        }
        return ret;
    }

    /// <summary>
    /// Same base formula as ValueCard_Standing, without the tag scaling.
    /// </summary>
    protected virtual float ValueCard_PlaceOnStage(DeckCard card) {
        float score = 1f;

        if (card.GetLevel() > player.level) {
            score += 1.5f;
        }
        score += card.GetPower() / 5000f;
        score += card.GetSoul() * 1500;

        return score;

    }

    /// <summary>
    /// Values placing card into slot. Empty slots get fixed values, and occupied slots get the
    /// change in stage rating.
    /// </summary>
    protected virtual float ValueSlotToPlaceCardIn(DeckCard card, CardZone slot, bool rested) {

        // During this player's own draw, clock or main phase any empty slot scores 100, so it
        // beats every occupied slot.
        if (player.game.turnPlayer == player && (player.game.phase==Phase.Main || player.game.phase==Phase.Clock || player.game.phase == Phase.Draw)) {
            if (slot.size == 0) {
                return 100f;
            }
        }
        // Outside those phases, empty center slots score 2 standing or 1 rested, and empty back
        // slots score 1.5 rested or 1 standing.
        if (slot.size == 0) {
            if (slot == player.leftCenterStage || slot == player.middleCenterStage || slot == player.rightCenterStage) {
                if (rested) {
                    return 1f;
                }
                else {
                    return 2f;
                }
            }
            else {
                if (rested) {
                    return 1.5f;
                }
                else {
                    return 1f;
                }
            }
        }
        // The current rating is taken before the snapshot is altered. RateCurrentStage enters and
        // exits scope itself, so the two ratings do not interfere.
        float initialValue = RateCurrentStage();
        TheoreticalStageArrangement lastArrangement = GetCurrentArrangement();
        // The card replaces the slot's top card in a copy of the current layout, and the return
        // value is the rating change; it can be negative.
        lastArrangement.ReplaceSlotContents(player.ZoneToLocation(slot), card);
        return RateStageArrangement(lastArrangement) - initialValue;
    }

    /// <summary>
    /// One attacking lane: a standing center card and the opposing card across from it, which is
    /// null when that slot is empty.
    /// </summary>
    private struct BattlePair {
        public DeckCard myCard;
        public DeckCard opponentsCard;

        public BattlePair(DeckCard myCard, DeckCard opponentsCard) {
            this.myCard = myCard;
            this.opponentsCard = opponentsCard;
        }
    }

    /// <summary>
    /// A planned content for the five stage slots, plus the stock and card count it costs and a
    /// planned climax. EnterScope writes it onto the player's zones in theoretical mode and moves
    /// the cards there, so card queries see the plan. ExitScope moves the cards back. The two must
    /// be called as a pair with the same player. The old locations are kept in fields, so an
    /// instance must not be entered twice before exiting.
    /// </summary>
    private class TheoreticalStageArrangement
    {
        public DeckCard leftCenter, middleCenter, rightCenter, leftBack, rightBack;

        /// <summary>
        /// Locations the cards held before EnterScope, restored by ExitScope.
        /// </summary>
        private CardZone oldLeftCenterLoc;
        private CardZone oldMiddleCenterLoc;
        private CardZone oldRightCenterLoc;
        private CardZone oldLeftBackLoc;
        private CardZone oldRightBackLoc;

        /// <summary>
        /// Stage contents captured at EnterScope, used by ExitScope to restore each card's onStage
        /// flag.
        /// </summary>
        private List<DeckCard> originallyOnStage;

        /// <summary>
        /// Stock the added cards cost and how many were added; RateStageArrangement subtracts 0.21
        /// per card played, and the stock amount breaks ties in PlayCharactersFromHand.
        /// </summary>
        public int stockSpent;
        public int cardsPlayed;
        /// <summary>
        /// Climax assumed to be played; null means none.
        /// </summary>
        public DeckCard plannedClimax;
        public TheoreticalStageArrangement(DeckCard leftCenter, DeckCard middleCenter, DeckCard rightCenter, DeckCard leftBack, DeckCard rightBack, int stockSpent, int cardsPlayed, DeckCard plannedClimax)
        {
            this.leftCenter = leftCenter;
            this.middleCenter = middleCenter;
            this.rightCenter = rightCenter;
            this.leftBack = leftBack;
            this.rightBack = rightBack;
            this.stockSpent = stockSpent;
            this.cardsPlayed = cardsPlayed;
            this.plannedClimax = plannedClimax;
        }

        /// <summary>
        /// Creates a new arrangement holding the same card references.
        /// </summary>
        public TheoreticalStageArrangement Copy() {
            return new TheoreticalStageArrangement(leftCenter, middleCenter, rightCenter, leftBack, rightBack, stockSpent, cardsPlayed, plannedClimax);
        }
        /// <summary>
        /// Counts standing center cards, capped at 1 on the first turn.
        /// </summary>
        public int CountDamageInstances(Player player) {
            int ret = 0;
            if (leftCenter != null && leftCenter.position == CardPosition.Standing) {
                ret += 1;
            }
            if (middleCenter != null && middleCenter.position == CardPosition.Standing) {
                ret += 1;
            }
            if (rightCenter != null && rightCenter.position == CardPosition.Standing) {
                ret += 1;
            }
            if (player.game.firstTurn && ret > 1) {
                ret = 1;
            }
            return ret;
        }

        /// <summary>
        /// Lanes are mirrored: our left center meets the opponent's right center, and our right
        /// center meets their left center. On the first turn only the first standing card from the
        /// left is paired, matching CountDamageInstances.
        /// </summary>
        public List<BattlePair> GetBattlePairs(Player player) {
            List<BattlePair> ret = new List<BattlePair>();
            if (leftCenter != null && leftCenter.position == CardPosition.Standing) {
                ret.Add(new BattlePair(leftCenter, player.opponent.rightCenterStage.topCard));
            }
            if (player.game.firstTurn && ret.Count==1) {
                return ret;
            }
            if (middleCenter != null && middleCenter.position == CardPosition.Standing) {
                ret.Add(new BattlePair(middleCenter, player.opponent.middleCenterStage.topCard));
            }
            if (player.game.firstTurn && ret.Count == 1) {
                return ret;
            }
            if (rightCenter != null && rightCenter.position == CardPosition.Standing) {
                ret.Add(new BattlePair(rightCenter, player.opponent.leftCenterStage.topCard));    
            }
            return ret;
        }

        /// <summary>
        /// For each slot it sets theoreticalMode and theoreticalTop, even to null for an empty slot
        /// or no climax. Any planned card is moved into that zone with onStage set.
        /// UpdateStageStats then recalculates for the planned board.
        /// </summary>
        public void EnterScope(Player player) {
            // Captured before any card moves, so it holds the real stage.
            this.originallyOnStage = player.GetCardsInLocation(GameLocation.Stage);
            player.climax.theoreticalMode = true;
            player.climax.theoreticalTop = plannedClimax;
            player.leftCenterStage.theoreticalMode = true;
            player.leftCenterStage.theoreticalTop = leftCenter;
            if (leftCenter) {
                oldLeftCenterLoc = leftCenter.location;
                leftCenter.SetLocation(player.leftCenterStage);
                leftCenter.NetworkonStage = true;
            }
            player.middleCenterStage.theoreticalMode = true;
            player.middleCenterStage.theoreticalTop = middleCenter;
            if (middleCenter) {
                oldMiddleCenterLoc = middleCenter.location;
                middleCenter.SetLocation(player.middleCenterStage);
                middleCenter.NetworkonStage = true;
            }
            player.rightCenterStage.theoreticalMode = true;
            player.rightCenterStage.theoreticalTop = rightCenter;
            if (rightCenter) {
                oldRightCenterLoc = rightCenter.location;
                rightCenter.SetLocation(player.rightCenterStage);
                rightCenter.NetworkonStage = true;
            }
            player.leftBackstage.theoreticalMode = true;
            player.leftBackstage.theoreticalTop = leftBack;
            if (leftBack) {
                oldLeftBackLoc = leftBack.location;
                leftBack.SetLocation(player.leftBackstage);
                leftBack.NetworkonStage = true;
            }
            player.rightBackstage.theoreticalMode = true;
            player.rightBackstage.theoreticalTop = rightBack;
            if (rightBack) {
                oldRightBackLoc = rightBack.location;
                rightBack.SetLocation(player.rightBackstage);
                rightBack.NetworkonStage = true;
            }
            // Recalculates stage-wide values with the planned cards in place before any rating
            // reads them.
            player.UpdateStageStats();
        }

        /// <summary>
        /// Moves each card back to its recorded location and switches theoretical mode off on all
        /// six zones.
        /// </summary>
        public void ExitScope(Player player) {
            if (leftCenter) {
                leftCenter.SetLocation(oldLeftCenterLoc);
                // A card planned from hand was not in the snapshot, so it ends off stage again.
                leftCenter.NetworkonStage = originallyOnStage.Contains(leftCenter);
            }
            if (middleCenter) {
                middleCenter.SetLocation(oldMiddleCenterLoc);
                middleCenter.NetworkonStage = originallyOnStage.Contains(middleCenter);
            }
            if (rightCenter) {
                rightCenter.SetLocation(oldRightCenterLoc);
                rightCenter.NetworkonStage = originallyOnStage.Contains(rightCenter);
            }
            if (leftBack) {
                leftBack.SetLocation(oldLeftBackLoc);
                leftBack.NetworkonStage = originallyOnStage.Contains(leftBack);
            }
            if (rightBack) {
                rightBack.SetLocation(oldRightBackLoc);
                rightBack.NetworkonStage = originallyOnStage.Contains(rightBack);
            }
            // Theoretical tops are left as they are; only the mode flags are cleared.
            player.rightCenterStage.theoreticalMode = false;
            player.middleCenterStage.theoreticalMode = false;
            player.leftCenterStage.theoreticalMode = false;
            player.leftBackstage.theoreticalMode = false;
            player.rightBackstage.theoreticalMode = false;
            player.climax.theoreticalMode = false;
        }

        /// <summary>
        /// Replaces one slot's card. Locations other than the five stage slots change nothing.
        /// </summary>
        public void ReplaceSlotContents(GameLocation slot, DeckCard card) {
            if (slot == GameLocation.LeftCenterStage) {
                this.leftCenter = card;
            }
            if (slot == GameLocation.MiddleCenterStage) {
                this.middleCenter = card;
            }
            if (slot == GameLocation.RightCenterStage) {
                this.rightCenter = card;
            }
            if (slot == GameLocation.LeftBackStage) {
                this.leftBack = card;
            }
            if (slot == GameLocation.RightBackStage) {
                this.rightBack = card;
            }
        }
    }
}
