/*
 * Defines plain data records for card actions and card effects, plus a small display component.
 * CardAction bundles an action type with the acting card. Depending on the constructor, it also
 * holds an attack target or an effect with its number. AppliedEffect carries one effect's payload
 * (an amount, a granted effect or a string) and how long it lasts. EffectAppliedToPlayer wraps one
 * with an owner card, a condition string and an expiry timing, and DeckCounterUI redraws a zone's
 * card counts every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using System;
using TMPro;

public partial class DeckCard : NetworkBehaviour
{
    public enum GetAppliedType
    {
        AllEffects,
        ChangesTraits,
        ChangesPower,
        ChangesSoul,
        ChangesLevel,
        ChangesCost,
        ChangesName,
        ChangesColor,
        GainEffects
    }
}

/// <summary>
/// Each constructor fills only the fields for its kind of action, so the rest keep their defaults;
/// for example, attackTarget stays null and actNumber stays 0 unless a constructor sets them.
/// </summary>
public class CardAction
{
    public DeckCard card;
    public CardActionType actionType;
    public int actNumber;
    public DeckCard attackTarget;
    public CardEffect actEffect; //Ямар эффект идэвхжүүлж байгаа

    public CardAction(CardActionType actionType, DeckCard card)
    {
        this.actionType = actionType;
        this.card = card;
    }

    public CardAction(CardActionType actionType, DeckCard card, DeckCard attackTarget)
    {
        this.actionType = actionType;
        this.card = card;
        this.attackTarget = attackTarget;
    }

    public CardAction(CardActionType actionType, DeckCard card, int actNumber, CardEffect actEffect)
    {
        this.actionType = actionType;
        this.card = card;
        this.actNumber = actNumber;
        this.actEffect = actEffect;
    }
}

[Serializable]
public class AppliedEffect
{
    public AppliedEffectType effectType;
    public int amount;
    public CardEffect givenEffect;
    public string stringParam;

    /// <summary>
    /// Derived from until rather than stored, so assigning until = EndOfOpponentsNextTurn later
    /// makes this true as well.
    /// </summary>
    public bool untilEndOfOpponentsTurn => until == Until.EndOfOpponentsNextTurn;
    public bool opponentsEffect;
    public Until until;
    public bool appliedThisTurn = true;

    public List<AutoEffectLabel> specialUntilTimings = new List<AutoEffectLabel>();

    public AppliedEffect(AppliedEffectType effectType, int amount, bool untilEndOfOpponentsTurn = false, bool opponentsEffect = false)
    {
        this.effectType = effectType;
        this.amount = amount;

        // When the flag is false, until keeps its default, EndOfTurn, the first value of the Until
        // enum.
        if (untilEndOfOpponentsTurn)
            until = Until.EndOfOpponentsNextTurn;

        this.opponentsEffect = opponentsEffect;
    }

    public AppliedEffect(AppliedEffectType effectType, CardEffect effect, bool untilEndOfOpponentsTurn, bool opponentsEffect)
    {
        this.effectType = effectType;
        givenEffect = effect;

        if (untilEndOfOpponentsTurn)
            until = Until.EndOfOpponentsNextTurn;

        this.opponentsEffect = opponentsEffect;
    }

    public AppliedEffect(AppliedEffectType effectType, string str, bool untilEndOfOpponentsTurn = false, bool opponentsEffect = false)
    {
        this.effectType = effectType;
        stringParam = str;

        if (untilEndOfOpponentsTurn)
            until = Until.EndOfOpponentsNextTurn;

        this.opponentsEffect = opponentsEffect;
    }
    
    public enum Until { EndOfTurn, EndOfOpponentsNextTurn, EndOfYourNextTurn, SpecialTiming}
}

[Serializable]
public class EffectAppliedToPlayer
{
    public DeckCard effectOwner;
    public AppliedEffect appliedEffect;
    public string condition;
    public AutoEffectLabel expirationTiming;

    public EffectAppliedToPlayer(AppliedEffect appliedEffect, string condition, AutoEffectLabel until, DeckCard effectOwner)
    {
        this.appliedEffect = appliedEffect;
        this.condition = condition;
        this.expirationTiming = until;
        this.effectOwner = effectOwner;
    }
}

public class DeckCounterUI : MonoBehaviour
{
    public TextMeshPro totalText;
    public TextMeshPro climaxText;
    public CardZone deck;
    public bool showClimaxes;

    void Start()
    {
        // Hides the climax label when showClimaxes is off, and does nothing if no label is
        // assigned.
        if (climaxText)
            climaxText.gameObject.SetActive(showClimaxes);
    }

    void Update()
    {
        // Runs every frame, so the text follows deck.size without any change events. totalText
        // must be assigned, since it is used without the check climaxText gets.
        totalText.SetText(deck.size.ToString());
        if(showClimaxes && climaxText)
            climaxText.SetText(deck.CountClimax().ToString() + " cx");
    }
}
