/*
 * Holds the nested data types the AI uses while planning a turn: chains of game actions with their
 * costs, power-gain sources tied to the plan that produces them, commitments of effects to
 * targets, planned auto activations and attacks, plus records for AI file sections and per-card
 * knowledge. Apart from constructors and a plan's text rendering, these types hold no logic and
 * only carry data between planning steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;


public partial class AIVersion6 : AI
{
    #region GameAction Plan
    /// <summary>
    /// A plan is a singly linked list through next, where each node is one action, so a multi-step
    /// plan is walked from its first node.
    /// </summary>
    private class GameActionPlan
    {
        public GameAction action;
        public string param = "";

        /// <summary>
        /// A null value ends the chain.
        /// </summary>
        public GameActionPlan next;

        public DeckCard target;

        public int stockCost;
        public int handCost;
        public int handClocks; //Number of cards in hand to place in clock

        //Strings for Debugging
        public string cardEffectText = "";

        /// <summary>
        /// Created empty so that callers can add cards without a null check.
        /// </summary>
        public List<DeckCard> usedCards = new List<DeckCard>();

        public override string ToString()
        {
            string s = action.ToString() + " ";
        // The owner's hand, deck and waiting room are checked before onStage, and a card that
        // matches none of them is reported as being in another location.
        if (target != null)
            {
                s += " [" + target.name + "] ";
                if (target.location == target.Networkowner.hand)
                    s += "in hand ";
                else if (target.location == target.Networkowner.deck)
                    s += "in deck ";
                else if (target.location == target.Networkowner.waitingRoom)
                    s += "in waiting room ";
                else if (target.onStage)
                    s += "on stage ";
                else
                    s += "in other location ";
        }
            // Both strings default to empty, so fields that were never set are left out of the
            // text.
            if (param != "")
                s += "param(" + param + ") ";
            if (cardEffectText != "")
                s += "effect(" + cardEffectText + ") ";
            // The rest of the chain is rendered by recursion, giving one line per node, so a
            // three-step plan prints three lines.
            if (next != null)
                s += "\n" + next.ToString();

            return s;
        }
    }

    private class PowerGainSource
    {
        public DeckCard card;
        public int power;
        public PowerGainSourceType type;
        /// <summary>
        /// The plan that applies this power gain.
        /// </summary>
        public GameActionPlan howToUse;

        public bool requiresClimaxPlay;
    }

    #endregion

    #region RAM

    private class EffectTargetCommitment
    {
        public DeckCard effectCard;
        public CardZone targetZone;
        public DeckCard targetCard;
        public int power;
        public PowerGainSourceType sourceType;
        public string cardEffectText;

        /// <summary>
        /// Commits the effect to a stage zone, leaving targetCard null.
        /// </summary>
        public EffectTargetCommitment(DeckCard _effectCard, CardZone _targetZone, int _power, PowerGainSourceType _sourceType, string _cardEffectText)
        {
            this.effectCard = _effectCard;
            this.targetZone = _targetZone;
            this.power = _power;
            this.sourceType = _sourceType;
            this.cardEffectText = _cardEffectText;
        }

        /// <summary>
        /// Commits the effect to a specific card, leaving targetZone at its default.
        /// </summary>
        public EffectTargetCommitment(DeckCard _effectCard, DeckCard _targetCard, int _power, PowerGainSourceType _sourceType, string _cardEffectText)
        {
            this.effectCard = _effectCard;
            this.targetCard = _targetCard;
            this.power = _power;
            this.sourceType = _sourceType;
            this.cardEffectText = _cardEffectText;
        }
    }

    private class PlannedAutoActivation
    {
        public DeckCard card;
        public string cardEffectText;

        public PlannedAutoActivation(DeckCard _card, string _cardEffectText)
        {
            this.card = _card;
            this.cardEffectText = _cardEffectText;
        }
    }

    [Serializable]
    private class PlannedAttack
    {
        public CardZone stagePos;
        public DeckCard attacker;
        public DeckCard target;
        public int requiredPowerBoost;
        public int attackOrderPriorityBoost;
    }
    #endregion


    #region File Format Stuff
    private class AIFileSection
    {
        public string title;
        public List<string> lines = new List<string>();
    }

    /// <summary>
    /// All three knowledge flags start false until set.
    /// </summary>
    private class CardAIData
    {
        public DeckCard card;
        public bool locationKnown;
        public bool positionKnown;
        public bool identityKnown;
    }
    #endregion
}
