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

    private class be
    {
        public AIVersion5 abf;
        public DeckCard excludedCard;
        public DeckCard playedCard;
        public List<DeckCard> onStage;

        internal bool abg(DeckCard card)
        {
            if (!abf.plannedAttackers.Contains(card) && !abf.plannedBackstage.Contains(card))
            {
                return card != excludedCard;
            }

            return false;
        }

        internal bool abh(DeckCard card)
        {
            if (!card.SameIdentity(playedCard))
            {
                return true;
            }

            return card.position != 0;
        }

        internal int abi(DeckCard card)
        {
            if (!abf.overplayableCharacters.Contains(card))
            {
                return 0;
            }

            return 1;
        }

        internal int abj(DeckCard card)
        {
            return abf.GetValueFromCard(card, CardValue.OverplayValue, new List<DeckCard>());
        }

        internal int abk(DeckCard card)
        {
            if (abf.player.game.turnPlayer != abf.player || abf.player.game.phase != Phase.Main)
            {
                if (abf.player.game.phase != Phase.Draw)
                {
                    return abf.GetValueFromCard(card, abf.player.GetCardsInLocation(GameLocation.CenterStage)
                        .Contains(card)
                        ? CardValue.CenterStage
                        : CardValue.Backstage, new List<DeckCard>());
                }
            }

            return Mathf.Max(abf.GetValueFromCard(card, CardValue.CenterStage, onStage),
                abf.GetValueFromCard(card, CardValue.Backstage, onStage));
        }
    }

    private class bg : IEnumerator<object>, IEnumerator, IDisposable
    {
        private int state;
        private object current;

        public DeckCard attacker;
        public DeckCard defender;
        public AIVersion5 abq;

        private List<CardAction>.Enumerator actions;

        public bg(int initialState)
        {
            state = initialState;
        }

        void IDisposable.Dispose()
        {
            if (state == -3 || state == 1 || state == 2)
            {
                FinishActions();
            }
        }

        bool IEnumerator.MoveNext()
        {
            try
            {
                switch (state)
                {
                    case 0:
                        state = -1;
                        return ChooseAndPlayCounter();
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

        private bool ChooseAndPlayCounter()
        {
            AIVersion5 ai = abq;
            Debug.Log("AI Counter step version 5");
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
                        if (attackerPower >= defenderPower &&
                            attackerPower < defenderPower + ai.GetValueFromCard(card, CardValue.BackupPower, null))
                        {
                            Debug.Log("AI should have played backup");
                            counters.Add(card);
                        }
                    }

                    if (action.actionType == CardActionType.PlayEvent && ai.GetValueFromCardEffect(
                        card, EffectValue.Use, card, CardSection.Event) > 0)
                    {
                        counters.Add(card);
                    }
                }
            }

            if (counters.Count <= 0)
            {
                return false;
            }

            DeckCard chosen = counters.OrderBy<DeckCard, int>(ai.sy).First();
            actions = chosen.GetActionList(false, ai.player).GetEnumerator();
            state = -3;
            while (actions.MoveNext())
            {
                CardAction action = actions.Current;
                if (action.actionType == CardActionType.UseBackup)
                {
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

            FinishActions();
            actions = default(List<CardAction>.Enumerator);
            return false;
        }

        private void FinishActions()
        {
            state = -1;
            actions.Dispose();
        }

        object IEnumerator<object>.Current
        {
            get
            {
                return current;
            }
        }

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

    private class bh
    {
        public AIVersion5 abt;
        public bool optional;
        public Func<DeckCard, int> abu;
        public Func<DeckCard, float> abv;
        public Func<DeckCard, float> abw;
        public Func<DeckCard, int> abx;
        public Func<DeckCard, int> aby;
        public Func<DeckCard, int> abz;
        public Func<DeckCard, int> aca;
        public Func<DeckCard, bool> acb;
        public Func<DeckCard, int> acc;
        public Func<DeckCard, int> acd;

        internal int ace(DeckCard card)
        {
            if (card.Networkowner != abt.player)
            {
                if (card.position != 0)
                {
                    if (!abt.player.GetCardsInLocation(GameLocation.OpponentCenterStage).Contains(card))
                    {
                        return 0;
                    }

                    return 1000;
                }

                return 1500;
            }

            return ((card.position == CardPosition.Reverse) ? 1000 : 0) +
                   abt.GetValueFromCard(card, CardValue.RestPriority);
        }

        internal float acf(DeckCard card)
        {
            if (card.Networkowner != abt.player)
            {
                if (!card.onStage)
                {
                    return ((card.IsClimax() ? (-500) : 0) + (card.IsCharacter() ? 100 : 0));
                }

                return abt.PredictDangerLevel(card);
            }

            return (card.IsClimax() ? 1000 : 0) + ((card.GetIdentity().trigger == TriggerIcon.Soul) ? 500 : 0) -
                   ((card.location == card.Networkowner.waitingRoom)
                       ? abt.GetValueFromCard(card, CardValue.WaitingRoomValue,
                           abt.player.GetCardsInLocation(GameLocation.WaitingRoom))
                       : 0);
        }

        internal float acg(DeckCard card)
        {
            if (card.Networkowner != abt.player)
            {
                if (!card.onStage)
                {
                    return (card.IsClimax() && card.realLocation == card.Networkowner.deck) ? 1000 : 0;
                }

                return abt.PredictDangerLevel(card);
            }

            return card.onStage
                ? abt.GetValueFromCard(card, CardValue.WaitingRoomValue, abt.player.waitingRoom.GetContents()) / 10 +
                  Mathf.Max(
                      abt.GetValueFromCard(card, CardValue.Backstage),
                      abt.GetValueFromCard(card, CardValue.CenterStage))
                : abt.GetValueFromCard(card, CardValue.WaitingRoomValue, abt.player.waitingRoom.GetContents());
        }

        internal int ach(DeckCard card)
        {
            return (abt.player.GetCardsInLocation(GameLocation.CenterStage).Contains(card) ? 500 : 0) + (((
                card.position == CardPosition.Reverse ||
                (card.GetFacing() != null && card.GetFacing().GetPower() >= card.GetPower())) ? 1000 : 0) +
                                                                                                  abt
                                                                                                      .GetValueFromCard(
                                                                                                          card,
                                                                                                          CardValue
                                                                                                              .CenterStage));
        }

        internal int aci(DeckCard card)
        {
            if (!abt.player.GetCardsInLocation(GameLocation.CenterStage).Contains(card) &&
                !abt.plannedAttackers.Contains(card))
            {
                return 0;
            }

            return 1;
        }

        internal int acj(DeckCard card)
        {
            if (!abt.player.GetCardsInLocation(GameLocation.CenterStage).Contains(card) &&
                !abt.plannedAttackers.Contains(card))
            {
                return 0;
            }

            return 1;
        }

        internal int ack(DeckCard card)
        {
            return abt.GetValueFromCard(card, CardValue.Hand, abt.player.hand.GetContents());
        }

        internal bool acl(DeckCard card)
        {
            return card.GetAllAppliedEffects().Count + abt.player.GetCardsInLocation(GameLocation.Marker, card).Count >
                   0 || !optional;
        }

        internal int acm(DeckCard card)
        {
            return abt.player.GetCardsInLocation(GameLocation.Marker, card).Count;
        }

        internal int acn(DeckCard card)
        {
            if (!abt.plannedAttackers.Contains(card))
            {
                return 0;
            }

            return 1;
        }
    }

    private class bi
    {
        public List<DeckCard> alreadyChecked;
        public bh aco;
        public Func<DeckCard, int> acp;

        internal int acq(DeckCard card)
        {
            return aco.abt.GetValueFromCard(card, CardValue.Hand, alreadyChecked);
        }
    }

    private class bl
    {
        public AIVersion5 acx;
        public List<CardColor> neededColors;
        public List<DeckCard> options;
        public int pLevel;
        public int[] values;

        internal int acy(DeckCard card)
        {
            if (!neededColors.Contains(card.GetColor()))
            {
                return 0;
            }

            return 1;
        }

        internal int acz(DeckCard card)
        {
            if (card.GetLevel() <= pLevel)
            {
                return 0;
            }

            return 1;
        }

        internal int ada(DeckCard card)
        {
            return values[this.options.IndexOf(card)] +
                   ((acx.player.clock.size < 6)
                       ? acx.GetValueFromCard(card, CardValue.ClockValue, acx.player.clock.GetContents())
                       : 0);
        }
    }

    private class bm
    {
        public AIVersion5 adb;
        public List<CardColor> colorsInFutureClock;
        public List<CardColor> neededColors;

        internal int adc(DeckCard card)
        {
            return adb.CheckCardForTag(card, "DontLevel") ? 0 : 1;
        }

        internal int ade(DeckCard card)
        {
            if (!neededColors.Contains(card.GetColor()))
            {
                return 0;
            }

            return 1;
        }

        internal int adf(DeckCard card)
        {
            return adb.GetValueFromCard(card, CardValue.WaitingRoomValue, adb.player.waitingRoom.GetContents());
        }

        internal int adg(DeckCard card)
        {
            if (!neededColors.Contains(card.GetColor()) || colorsInFutureClock.Contains(card.GetColor()))
            {
                return 0;
            }

            return 1;
        }
    }

    private class bo
    {
        public AIVersion5 adq;
        public DeckCard card;
        public List<DeckCard> onStage;
        public bool preferBackstage;

        internal int adr(CardZone zone)
        {
            var num = (zone.size == 0) ? 2 : 0;
            int num2;
            if (zone.size > 0 && adq.overplayableCharacters.Contains(zone.topCard))
            {
                num2 = 1;
            }
            else
            {
                num2 = 0;
            }

            return num + num2;
        }

        internal int ads(CardZone zone)
        {
            if (preferBackstage !=
                (zone == adq.player.leftBackstage || zone == adq.player.rightBackstage))
            {
                return 0;
            }

            return 1;
        }

        internal int adt(CardZone zone)
        {
            if (zone == adq.player.leftBackstage || zone == adq.player.rightBackstage)
            {
                return 0;
            }

            return 1;
        }

        internal bool adu(CardZone zone)
        {
            return zone != adq.player.leftBackstage && zone != adq.player.rightBackstage &&
                   (zone.topCard == null || zone.topCard.position != 0);
        }

        internal int adv(CardZone zone)
        {
            return adq.PredictPowerInSlot(card, zone);
        }

        internal int adw(CardZone zone)
        {
            if (!(zone.topCard == null) && card.GetIdentity().level <= 1 + zone.topCard.GetIdentity().level)
            {
                return 0;
            }

            return 1;
        }

        internal int adx(CardZone zone)
        {
            if (zone != adq.player.leftBackstage && zone != adq.player.rightBackstage)
            {
                return 0;
            }

            return 1;
        }

        internal int ady(CardZone zone)
        {
            return adq.PredictPowerInSlot(card, zone);
        }
    }

    private class bp
    {
        public int backstageValue;
        public bo adz;

        internal bool aea(CardZone zone)
        {
            if (zone == adz.adq.player.leftBackstage || zone == adz.adq.player.rightBackstage)
            {
                return zone.topCard == null ||
                       adz.adq.GetValueFromCard(zone.topCard, CardValue.Backstage, adz.onStage) < backstageValue;
            }

            return false;
        }
    }

    private class br
    {
        public AIVersion5 aek;
        public List<CardZone> assistZones;
        public DeckCard card;

        internal bool ael(BuffSource source)
        {
            if (source.timing == BuffTiming.Assist && source.power > 0 && source.effectOwner.onStage)
            {
                return !aek.plannedAttackers.Contains(source.effectOwner);
            }

            return false;
        }

        internal int aem(BuffSource source)
        {
            if (!assistZones.Contains(source.effectOwner.location))
            {
                return 0;
            }

            return 1;
        }

        internal bool aen(BuffSource source)
        {
            if (source.timing == BuffTiming.Assist || source.timing == BuffTiming.GlobalCont)
            {
                if (source.effectOwner.location == aek.player.hand)
                {
                    return source.power > 0;
                }
            }

            return false;
        }

        internal bool aeo(DeckCard cx)
        {
            if (cx.IsClimax() &&
                aek.GetValueFromCard(cx, CardValue.ClimaxPower, new List<DeckCard>()) > 0 &&
                cx.Networkowner.HasMatchingColor(card) && !cx.Networkowner.climaxBlocked)
            {
                return true;
            }

            return false;
        }

        internal int aep(DeckCard cx)
        {
            return aek.GetValueFromCard(cx, CardValue.Hand, new List<DeckCard>());
        }
    }
}
