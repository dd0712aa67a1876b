/*
 * Defines the enums this AI uses to name its configuration sections, functions, card values and
 * game readings, along with small helper classes whose methods are scoring keys and filters over
 * cards, stage zones and buff sources. Each helper class carries the state its methods read: the
 * owning AIVersion5, plus any fixed card, list or threshold the caller stores before use.
 * CounterStepRoutine is a hand-written enumerator for the counter step. It runs one pass that
 * picks at most one backup or event from hand, yields the coroutine that plays it, and ends on the
 * next step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class AIVersion5 : AI
{
    private enum FileSection
    {
        MainPhase,
        GoingFirst,
        PowerSources,
        CardValues,
        Strategy,
        SearchActs,
        Variables
    }

    private enum MainPhaseFunction
    {
        If,
        /// <summary>
        /// IfSpecial and SpecialIf share the value 1 with no member at 0 besides If, so the two
        /// names parse to the same function, and Play continues at 2.
        /// </summary>
        IfSpecial = 1,
        SpecialIf = 1,
        Play,
        PlayAny,
        PlayBackstage,
        PlaySingle,
        KeepBackstage,
        Act,
        TempReserveStock,
        ResetTempReserve,
        PlayEvent,
        PlanClimax,
        SearchTarget,
        DoSearchActs,
        PlayRestTarget,
        Strategy
    }

    private enum IfFunction
    {
        LocationContains,
        HandContains,
        StageContains,
        NameEquals,
        Have,
        HaveWithoutOverplay,
        DeckContainsPlayable,
        TradeForDeckTop,
        NameContains,
        HasTrait,
        CardsInLocation,
        WantStock,
        DeckCardIf,
        AttackersContains,
        LowValueInHand,
        LowValuesInHand,
        HasAnotherAttacker,
        CouldAttackWith,
        WouldTradeHandForCardInLocation
    }

    private enum Strategy
    {
        Normal,
        Fever,
        FillStage,
        OneCombo,
        OneComboSaveTwo
    }

    private enum StrategyFunction
    {
        ClockColors,
        GetINeededColors
    }

    private enum PowerSourcesFunction
    {
        If,
        ToMiddle,
        IfFacing,
        ActGivePower,
        ActGiveSelfPower,
        ContSelf,
        ContSelfTimesOther,
        OnPlayGiveSelfPower,
        Assist,
        LevelAssist,
        ContGivePower,
        OnPlayGivePower,
        OnAttackGivePower,
        OnDirectAttackGivePower,
        OnUseActGivePower,
        StartClimaxPhaseGivePower,
        OnClimaxPlayGivePower,
        PlayClimaxForPower
    }

    private enum BuffTiming
    {
        OnPlay,
        SelfOnPlay,
        OnAttack,
        Act,
        OnUseAct,
        GlobalCont,
        Assist,
        StartClimaxPhase,
        Self,
        OnClimaxPlay,
        PlayClimaxForPower
    }

    private enum EffectFunction
    {
        Situation,
        Unique,
        DecisionTag,
        If,
        IfThatCard,
        TargetCondition
    }

    private enum SearchActType
    {
        BrainstormPay1,
        BrainstormRest2,
        BrainstormRestSelf,
        RestSelf,
        Rest2
    }

    private enum CardFunction
    {
        GainPowerOnPlay,
        Tag
    }

    private enum CardSection
    {
        Cont,
        Auto,
        Act,
        ContGivenAuto,
        ContGivenAct,
        AutoGivenAuto,
        ActGivenAuto,
        Event,
        ClimaxCombo,
        ContPowerToSelf
    }

    private enum CardValue
    {
        Hand,
        PlayPriority,
        CenterStage,
        Backstage,
        RestPriority,
        ReversePriority,
        AttackPriority,
        BackupPower,
        WaitingRoomValue,
        OverplayValue,
        GetReversedValue,
        ClockValue,
        ClimaxPower,
        ClimaxTargetCount,
        PlayCx,
        BackupPriority,
        Attacker,
        AutoAttack,
        ComboPriority,
        CounterBlastPriority,
        DeckSearchPriority,
        ElderCard,
        HandNumber,
        Level,
        LevelUpPriority,
        PlayOnFirstTurn,
        StagePriorityBackstage,
        StagePriorityHand,
        Stock
    }

    private enum EffectValue
    {
        Use,
        Answer,
        ComboPriority,
        ComboCost,
        Amount,
        DontUse,
        MaxTimesPerTurn,
        ActPriority
    }

    private enum BoolOperator
    {
        None,
        Equals,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual
    }

    private enum ResourceType
    {
        Stock,
        Hand,
        Rest
    }

    private enum ResourceUsage
    {
        PlayCard,
        AutoCost,
        ActCost,
        ContGivenAutoCost,
        ContGivenActCost,
        AutoGivenAutoCost,
        AutoGivenActCost,
        ActGivenAutoCost,
        BackupCost,
        StrategicSavings,
        PlayClimax,
    }

    private enum ZoneTag
    {
        LevelBomb,
        EarlyPlayBomb,
        Cost0Bomb,
        BenefitsOpponentWhenReversed,
        HasEncore,
        CanRunAway,
        CanRunInto,
        CanBeSwappedWith,
        CanRunIntoLevelBomb,
        CanRunIntoEarlyPlayBomb,
        CanRunIntoCost0Bomb,
        CanBeSwappedWithLevelBomb,
        CanBeSwappedWithEarlyPlayBomb,
        CanBeSwappedWithCost0Bomb,
        DangerousOnReverse,
        OnlyHasOnPlayEffects,
        CannotBeSideAttacked,
        GreatPerformance,
        CanLeaveWhenClimaxPlayed,
        CanReturnToHandWhenAttacked,
        CannotBeReversedByCost0,
        KeyCharacter
    }

    private enum ReadableValue
    {
        StageCount,
        Level,
        OpponentLevel,
        Stock,
        OpponentStock,
        Clock,
        OpponentClock,
        PotentialAttackers,
        CardsInHand,
        BackstageCount,
        IdealAttackers,
        WantMill,
        OnStage,
        Unplayable,
        ClimaxInWaitingRoom,
        ClimaxInOpponentWaitingRoom,
        Compression,
        OpponentCompression,
        MyTurn,
        OpponentsTurn,
        /// <summary>
        /// OpponentTurn is pinned to 19, the same value as OpponentsTurn, so either spelling reads
        /// the same value; WantSearch continues at 20.
        /// </summary>
        OpponentTurn = 19,
        WantSearch,
        FreeStock,
        IsCharacter,
        IsClimax,
        IsEvent,
        InHand,
        CopiesInHand,
        AttackerCount,
        ClimaxInDeck,
        HighestOpponentPower,
        LowestOpponentPower
    }

    private class OverplayTargetKeys
    {
        public AIVersion5 ai;
        public DeckCard excludedCard;
        public DeckCard playedCard;
        public List<DeckCard> onStage;

        /// <summary>
        /// True only for a card that is in neither planned list (attackers or backstage) and is not
        /// excludedCard.
        /// </summary>
        internal bool IsUnplannedOtherCard(DeckCard card)
        {
            if (!ai.plannedAttackers.Contains(card) && !ai.plannedBackstage.Contains(card))
            {
                return card != excludedCard;
            }

            return false;
        }

        /// <summary>
        /// Any card of a different identity passes; a copy of playedCard passes only while it is
        /// not standing (rested or reversed).
        /// </summary>
        internal bool IsNotStandingCopyOfPlayedCard(DeckCard card)
        {
            if (!card.SameIdentity(playedCard))
            {
                return true;
            }

            return card.position != CardPosition.Stand;
        }

        /// <summary>
        /// Returns 1 for cards listed in ai.overplayableCharacters and 0 otherwise, so sorting on
        /// it splits the two groups.
        /// </summary>
        internal int OverplayableFirst(DeckCard card)
        {
            if (!ai.overplayableCharacters.Contains(card))
            {
                return 0;
            }

            return 1;
        }

        internal int OverplayValue(DeckCard card)
        {
            // A fresh empty list is passed as context on every call, so no earlier evaluation
            // carries over.
            return ai.GetValueFromCard(card, CardValue.OverplayValue, new List<DeckCard>());
        }

        internal int StageValue(DeckCard card)
        {
            // Outside the AI's own main phase, and outside any draw phase, a card is scored only
            // for the row it actually occupies.
            if (ai.player.game.turnPlayer != ai.player || ai.player.game.phase != Phase.Main)
            {
                if (ai.player.game.phase != Phase.Draw)
                {
                    // CenterStage value if the card is in the AI's center stage, else its
                    // Backstage value, both with an empty context.
                    return ai.GetValueFromCard(card, ai.player.GetCardsInLocation(GameLocation.CenterStage)
                        .Contains(card)
                        ? CardValue.CenterStage
                        : CardValue.Backstage, new List<DeckCard>());
                }
            }

            // In the AI's own main phase, or in any draw phase, the card is scored for whichever
            // row suits it better, using onStage as context.
            return Mathf.Max(ai.GetValueFromCard(card, CardValue.CenterStage, onStage),
                ai.GetValueFromCard(card, CardValue.Backstage, onStage));
        }
    }

    /// <summary>
    /// State values: 0 before the first step, -1 finished, -3 while the action enumerator is live,
    /// 1 after yielding a backup coroutine, 2 after yielding an event coroutine.
    /// </summary>
    private class CounterStepRoutine : IEnumerator<object>, IEnumerator, IDisposable
    {
        private int state;
        private object current;

        public DeckCard attacker;
        public DeckCard defender;
        public AIVersion5 ai;

        /// <summary>
        /// Enumerator over the chosen card's actions; it is live only in states -3, 1 and 2, and
        /// those are the states in which it gets disposed.
        /// </summary>
        private List<CardAction>.Enumerator actions;

        /// <summary>
        /// The routine runs its counter logic only if it is built with 0; any other starting value
        /// makes the first MoveNext return false.
        /// </summary>
        public CounterStepRoutine(int initialState)
        {
            state = initialState;
        }

        void IDisposable.Dispose()
        {
            // Only states that hold a live action enumerator need cleanup; in any other state
            // Dispose does nothing.
            if (state == -3 || state == 1 || state == 2)
            {
                FinishActions();
            }
        }

        bool IEnumerator.MoveNext()
        {
            // An exception in any step first disposes the routine so the action enumerator is
            // released, then rethrows with the original stack trace.
            try
            {
                switch (state)
                {
                    case 0:
                        // State is set to finished before the work, so if no counter is found,
                        // later calls fall into the default branch and return false.
                        state = -1;
                        return ChooseAndPlayCounter();
                    // Resuming after the yielded coroutine: Current held it, so a caller driving
                    // this as a Unity coroutine has waited for it. Here the enumerator is released
                    // and the routine ends.
                    case 1:
                    case 2:
                        state = -3;
                        FinishActions();
                        return false;
                    default:
                        return false;
                }
            }
            catch
            {
                ((IDisposable)this).Dispose();
                throw;
            }
        }

        /// <summary>
        /// Collects counter candidates from hand, plays the one with the lowest BackupPriority key,
        /// and returns true only if a coroutine was started and stored in Current.
        /// </summary>
        private bool ChooseAndPlayCounter()
        {
            Debug.Log("AI Counter step version 5");
            // Powers are read once, before any card is evaluated, so every candidate is judged
            // against the same numbers.
            int attackerPower = attacker.GetPower();
            int defenderPower = defender.GetPower();

            List<DeckCard> counters = new List<DeckCard>();
            foreach (DeckCard card in ai.player.hand.GetContents())
            {
                foreach (CardAction action in card.GetActionList(false, ai.player))
                {
                    if (action.actionType == CardActionType.UseBackup ||
                        action.actionType == CardActionType.PlayEvent)
                    {
                        Debug.Log("AI Should be able to playe a backup");
                        // A backup or event counts only if the attacker currently matches or beats
                        // the defender and the card's BackupPower would lift the defender strictly
                        // above it. Example: attacker 5000, defender 4000; a 2000 backup gives
                        // 6000 > 5000 and qualifies, while a 1000 backup gives 5000, which is not
                        // above 5000.
                        if (attackerPower >= defenderPower &&
                            attackerPower < defenderPower + ai.GetValueFromCard(card, CardValue.BackupPower, null))
                        {
                            Debug.Log("AI should have played backup");
                            counters.Add(card);
                        }
                    }

                    // Events also qualify on their own when their Event section's Use value is
                    // positive, whatever the powers. A card can therefore be listed more than
                    // once, which only affects ordering ties.
                    if (action.actionType == CardActionType.PlayEvent && ai.GetValueFromCardEffect(
                        card, EffectValue.Use, card, CardSection.Event) > 0)
                    {
                        counters.Add(card);
                    }
                }
            }

            // With no candidates, the state is already -1, so the routine ends without yielding
            // anything.
            if (counters.Count <= 0)
            {
                return false;
            }

            // OrderBy sorts ascending and keeps ties in hand order, so the card with the smallest
            // BackupPriority key that comes earliest in hand wins.
            DeckCard chosen = counters.OrderBy(ai.BackupPriority).First();
            // The action list is fetched again for the chosen card, and the first UseBackup or
            // PlayEvent action in it decides how the card is played.
            actions = chosen.GetActionList(false, ai.player).GetEnumerator();
            // State -3 before iterating makes Dispose release the enumerator if anything throws
            // inside the loop.
            state = -3;
            while (actions.MoveNext())
            {
                CardAction action = actions.Current;
                if (action.actionType == CardActionType.UseBackup)
                {
                    // The backup coroutine is started on the AI component and the event coroutine
                    // on the player component, so each is tied to a different owner.
                    current = ai.StartCoroutine(ai.player.UseBackup(chosen));
                    state = 1;
                    return true;
                }

                if (action.actionType == CardActionType.PlayEvent)
                {
                    current = ai.player.StartCoroutine(ai.player.PlayEvent(chosen));
                    state = 2;
                    return true;
                }
            }

            // The chosen card offered neither action on re-query, so the routine cleans up and
            // ends without yielding.
            FinishActions();
            actions = default(List<CardAction>.Enumerator);
            return false;
        }

        /// <summary>
        /// The state is set to -1 before disposing, so a later Dispose or MoveNext does not release
        /// the enumerator a second time.
        /// </summary>
        private void FinishActions()
        {
            state = -1;
            actions.Dispose();
        }

        /// <summary>
        /// Null until a counter has been started; after that it holds the Coroutine for the backup
        /// or event.
        /// </summary>
        object IEnumerator<object>.Current
        {
            get
            {
                return current;
            }
        }

        /// <summary>
        /// Reset is not supported, so the routine cannot be rerun; a new instance is needed each
        /// time.
        /// </summary>
        void IEnumerator.Reset()
        {
            throw new NotSupportedException();
        }

        object IEnumerator.Current
        {
            get
            {
                return current;
            }
        }
    }

    private class EffectTargetKeys
    {
        public AIVersion5 ai;
        /// <summary>
        /// When false, HasEffectsOrMarkers accepts every card.
        /// </summary>
        public bool optional;
        public Func<DeckCard, int> restValueKey;
        public Func<DeckCard, float> removalValueKey;
        public Func<DeckCard, float> waitingRoomValueKey;
        public Func<DeckCard, int> needsPowerValueKey;
        public Func<DeckCard, int> centerOrPlannedAttackerKey;
        public Func<DeckCard, int> inCenterOrPlannedToAttackKey;
        public Func<DeckCard, int> handValueKey;
        public Func<DeckCard, bool> hasEffectsOrMarkersKey;
        public Func<DeckCard, int> markerCountKey;
        public Func<DeckCard, int> plannedAttackerKey;

        /// <summary>
        /// Opponent cards score by state alone: standing 1500; not standing but in the opponent's
        /// center 1000; otherwise 0. An own card gets its RestPriority plus 1000 if reversed.
        /// Example: own reversed card with RestPriority 200 scores 1200.
        /// </summary>
        internal int RestValue(DeckCard card)
        {
            if (card.Networkowner != ai.player)
            {
                if (card.position != CardPosition.Stand)
                {
                    if (!ai.player.GetCardsInLocation(GameLocation.OpponentCenterStage).Contains(card))
                    {
                        return 0;
                    }

                    return 1000;
                }

                return 1500;
            }

            return ((card.position == CardPosition.Reverse) ? 1000 : 0) +
                   ai.GetValueFromCard(card, CardValue.RestPriority);
        }

        /// <summary>
        /// Opponent cards off stage score -500 for a climax and +100 for a character. On stage,
        /// they score by predicted danger.
        /// </summary>
        internal float RemovalValue(DeckCard card)
        {
            if (card.Networkowner != ai.player)
            {
                if (!card.onStage)
                {
                    return ((card.IsClimax() ? (-500) : 0) + (card.IsCharacter() ? 100 : 0));
                }

                return ai.PredictDangerLevel(card);
            }

            // Own cards gain 1000 for a climax and 500 for a Soul trigger, less their waiting-room
            // value if they already sit in their owner's waiting room. Example: own Soul-trigger
            // climax with waiting-room value 300: in the deck it scores 1500, in the waiting room
            // 1200.
            return (card.IsClimax() ? 1000 : 0) + ((card.GetIdentity().trigger == TriggerIcon.Soul) ? 500 : 0) -
                   ((card.location == card.Networkowner.waitingRoom)
                       ? ai.GetValueFromCard(card, CardValue.WaitingRoomValue,
                           ai.player.GetCardsInLocation(GameLocation.WaitingRoom))
                       : 0);
        }

        internal float WaitingRoomValue(DeckCard card)
        {
            if (card.Networkowner != ai.player)
            {
                if (!card.onStage)
                {
                    // An opponent card off stage scores 1000 only if it is a climax whose real
                    // location is its owner's deck.
                    return (card.IsClimax() && card.realLocation == card.Networkowner.deck) ? 1000 : 0;
                }

                return ai.PredictDangerLevel(card);
            }

            // Own on-stage cards add a tenth of their waiting-room value, using integer division,
            // to their better stage value. Example: waiting-room value 259 gives 25, and with
            // backstage 40 and center 90 the result is 115. Own cards off stage use the full
            // waiting-room value.
            return card.onStage
                ? ai.GetValueFromCard(card, CardValue.WaitingRoomValue, ai.player.waitingRoom.GetContents()) / 10 +
                  Mathf.Max(
                      ai.GetValueFromCard(card, CardValue.Backstage),
                      ai.GetValueFromCard(card, CardValue.CenterStage))
                : ai.GetValueFromCard(card, CardValue.WaitingRoomValue, ai.player.waitingRoom.GetContents());
        }

        internal int NeedsPowerValue(DeckCard card)
        {
            // Sums 500 if the card is in the AI's center stage, 1000 if it is reversed or its
            // facing card has at least its power, and its CenterStage value. Example: a center
            // card at 3000 facing 3500, with center value 50, scores 1550.
            return (ai.player.GetCardsInLocation(GameLocation.CenterStage).Contains(card) ? 500 : 0) + (((
                card.position == CardPosition.Reverse ||
                (card.GetFacing() != null && card.GetFacing().GetPower() >= card.GetPower())) ? 1000 : 0) +
                                                                                                  ai
                                                                                                      .GetValueFromCard(
                                                                                                          card,
                                                                                                          CardValue
                                                                                                              .CenterStage));
        }

        internal int IsCenterOrPlannedAttacker(DeckCard card)
        {
            // 1 if the card is in the AI's center stage or is planned to attack, else 0.
            if (!ai.player.GetCardsInLocation(GameLocation.CenterStage).Contains(card) &&
                !ai.plannedAttackers.Contains(card))
            {
                return 0;
            }

            return 1;
        }

        internal int IsInCenterOrPlannedToAttack(DeckCard card)
        {
            // Uses the same test as IsCenterOrPlannedAttacker: 1 for center-stage or
            // planned-attacker cards, else 0.
            if (!ai.player.GetCardsInLocation(GameLocation.CenterStage).Contains(card) &&
                !ai.plannedAttackers.Contains(card))
            {
                return 0;
            }

            return 1;
        }

        internal int HandValue(DeckCard card)
        {
            // Hand value is computed against the AI's current hand as context.
            return ai.GetValueFromCard(card, CardValue.Hand, ai.player.hand.GetContents());
        }

        internal bool HasEffectsOrMarkers(DeckCard card)
        {
            // The comparison binds before the OR: with optional false every card passes; otherwise
            // only cards that have applied effects or markers under them pass.
            return card.GetAllAppliedEffects().Count + ai.player.GetCardsInLocation(GameLocation.Marker, card).Count >
                   0 || !optional;
        }

        internal int MarkerCount(DeckCard card)
        {
            // Counts the marker cards under this card.
            return ai.player.GetCardsInLocation(GameLocation.Marker, card).Count;
        }

        internal int IsPlannedAttacker(DeckCard card)
        {
            if (!ai.plannedAttackers.Contains(card))
            {
                return 0;
            }

            return 1;
        }
    }

    private class HandValueKeys
    {
        public List<DeckCard> alreadyChecked;
        public EffectTargetKeys targetKeys;
        public Func<DeckCard, int> handValueKey;

        /// <summary>
        /// Reads the AI through targetKeys, so targetKeys must be set before use; alreadyChecked is
        /// passed as context.
        /// </summary>
        internal int HandValue(DeckCard card)
        {
            return targetKeys.ai.GetValueFromCard(card, CardValue.Hand, alreadyChecked);
        }
    }

    private class LevelChoiceKeys
    {
        public AIVersion5 ai;
        public List<CardColor> neededColors;
        public List<DeckCard> options;
        public int pLevel;
        public int[] values;

        internal int HasNeededColor(DeckCard card)
        {
            // 1 if the card's color is in neededColors, else 0.
            if (!neededColors.Contains(card.GetColor()))
            {
                return 0;
            }

            return 1;
        }

        internal int IsAboveLevel(DeckCard card)
        {
            // 1 only if the card's level is strictly above pLevel.
            if (card.GetLevel() <= pLevel)
            {
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// values is parallel to options, so the card must be one of options. While the clock holds
        /// fewer than 6 cards, the card's ClockValue is added. Example: values entry 40 and
        /// ClockValue 10 give 50 with 5 clock cards, and 40 with 6.
        /// </summary>
        internal int LevelValue(DeckCard card)
        {
            return values[this.options.IndexOf(card)] +
                   ((ai.player.clock.size < 6)
                       ? ai.GetValueFromCard(card, CardValue.ClockValue, ai.player.clock.GetContents())
                       : 0);
        }
    }

    private class ClockChoiceKeys
    {
        public AIVersion5 ai;
        public List<CardColor> colorsInFutureClock;
        public List<CardColor> neededColors;

        internal int MayLevel(DeckCard card)
        {
            // 0 for cards carrying the "DontLevel" tag, 1 otherwise.
            return ai.CheckCardForTag(card, "DontLevel") ? 0 : 1;
        }

        internal int HasNeededColor(DeckCard card)
        {
            if (!neededColors.Contains(card.GetColor()))
            {
                return 0;
            }

            return 1;
        }

        internal int WaitingRoomValue(DeckCard card)
        {
            return ai.GetValueFromCard(card, CardValue.WaitingRoomValue, ai.player.waitingRoom.GetContents());
        }

        internal int AddsMissingColor(DeckCard card)
        {
            // 1 only for a needed color that the future clock does not already contain.
            if (!neededColors.Contains(card.GetColor()) || colorsInFutureClock.Contains(card.GetColor()))
            {
                return 0;
            }

            return 1;
        }
    }

    private class SlotValueKeys
    {
        public AIVersion5 ai;
        public DeckCard card;
        public List<DeckCard> onStage;
        public bool preferBackstage;

        internal int OpenOrOverplayable(CardZone zone)
        {
            // Empty zone scores 2; an occupied zone whose top card is overplayable scores 1;
            // otherwise 0.
            return ((zone.size == 0) ? 2 : 0) + ((zone.size > 0 && ai.overplayableCharacters.Contains(zone.topCard)) ? 1 : 0);
        }

        internal int InPreferredRow(CardZone zone)
        {
            // 1 when the zone's row (either backstage slot or not) matches preferBackstage.
            if (preferBackstage !=
                (zone == ai.player.leftBackstage || zone == ai.player.rightBackstage))
            {
                return 0;
            }

            return 1;
        }

        internal int IsCenter(CardZone zone)
        {
            // Any zone other than the two backstage slots counts as center.
            if (zone == ai.player.leftBackstage || zone == ai.player.rightBackstage)
            {
                return 0;
            }

            return 1;
        }

        internal bool IsOpenOrNotStandingCenter(CardZone zone)
        {
            // True for a non-backstage zone that is empty or whose top card is rested or reversed.
            return zone != ai.player.leftBackstage && zone != ai.player.rightBackstage &&
                   (zone.topCard == null || zone.topCard.position != CardPosition.Stand);
        }

        internal int PredictedPower(CardZone zone)
        {
            // Predicted power of the stored card if placed in this zone.
            return ai.PredictPowerInSlot(card, zone);
        }

        internal int IsMoreThanOneLevelAbove(CardZone zone)
        {
            // An empty zone scores 1. An occupied zone scores 1 only if the card's level exceeds
            // the top card's by at least 2. Example: level 3 over level 1 scores 1; level 3 over
            // level 2 scores 0.
            if (!(zone.topCard == null) && card.GetIdentity().level <= 1 + zone.topCard.GetIdentity().level)
            {
                return 0;
            }

            return 1;
        }

        internal int IsBackstage(CardZone zone)
        {
            if (zone != ai.player.leftBackstage && zone != ai.player.rightBackstage)
            {
                return 0;
            }

            return 1;
        }

        internal int PredictedPowerInZone(CardZone zone)
        {
            // Forwards to the same prediction as PredictedPower, for the stored card.
            return ai.PredictPowerInSlot(card, zone);
        }
    }

    private class BackstageSlotKeys
    {
        public int backstageValue;
        public SlotValueKeys slotKeys;

        /// <summary>
        /// Center zones are never weaker. A backstage slot is weaker if it is empty or its top
        /// card's Backstage value, in the context of slotKeys.onStage, is below backstageValue.
        /// </summary>
        internal bool IsWeakerBackstage(CardZone zone)
        {
            if (zone == slotKeys.ai.player.leftBackstage || zone == slotKeys.ai.player.rightBackstage)
            {
                return zone.topCard == null ||
                       slotKeys.ai.GetValueFromCard(zone.topCard, CardValue.Backstage, slotKeys.onStage) < backstageValue;
            }

            return false;
        }
    }

    private class BuffSourceKeys
    {
        public AIVersion5 ai;
        public List<CardZone> assistZones;
        public DeckCard card;

        internal bool IsUnplannedAssistOnStage(BuffSource source)
        {
            // An assist source with positive power whose owner is on stage and is not a planned
            // attacker.
            if (source.timing == BuffTiming.Assist && source.power > 0 && source.effectOwner.onStage)
            {
                return !ai.plannedAttackers.Contains(source.effectOwner);
            }

            return false;
        }

        internal int IsInAssistZone(BuffSource source)
        {
            // 1 if the source's owner currently lies in one of assistZones.
            if (!assistZones.Contains(source.effectOwner.location))
            {
                return 0;
            }

            return 1;
        }

        internal bool IsAssistInHand(BuffSource source)
        {
            // An Assist or GlobalCont source with positive power whose owner is still in the AI's
            // hand.
            if (source.timing == BuffTiming.Assist || source.timing == BuffTiming.GlobalCont)
            {
                if (source.effectOwner.location == ai.player.hand)
                {
                    return source.power > 0;
                }
            }

            return false;
        }

        internal bool IsMatchingPowerClimax(DeckCard cx)
        {
            // A climax with positive ClimaxPower counts only if its owner has a color matching the
            // stored card and its owner's climaxes are not blocked.
            if (cx.IsClimax() &&
                ai.GetValueFromCard(cx, CardValue.ClimaxPower, new List<DeckCard>()) > 0 &&
                cx.Networkowner.HasMatchingColor(card) && !cx.Networkowner.climaxBlocked)
            {
                return true;
            }

            return false;
        }

        internal int HandValue(DeckCard cx)
        {
            // Hand value with an empty context list.
            return ai.GetValueFromCard(cx, CardValue.Hand, new List<DeckCard>());
        }
    }
}
