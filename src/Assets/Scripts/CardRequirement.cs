/*
 * Wraps a trimmed condition string and filters card lists against it. NarrowCardList removes, in
 * place, each card whose TestIfStatement check fails; when no effectOwner is given, each card is
 * tested as its own owner.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;
using System;

[System.Serializable]
public class CardRequirement
{
    public string ifStatement;//new check schema
    public bool withDifferentNames;

    public CardRequirement(string ifStatement)
    {
        this.ifStatement = ifStatement.Trim();
        withDifferentNames = ifStatement.ToLower().Contains("withdifferentnames");
    }

    public void NarrowCardList(List<DeckCard> cards, DeckCard effectOwner, List<CardEffect> ignoredEffects = null, List<DeckCard> currentTargets = null, DeckCard[] savedTargets = null)
    {
        bool noOwner = effectOwner == null;
        // Iterates a copy so cards can be removed from the list during the loop.
        foreach (DeckCard card in cards.ToArray()){ 
            if (noOwner) effectOwner = card;
            if (!card.TestIfStatement(ifStatement, effectOwner, currentTargets, ignoredEffects, savedTargets)) cards.Remove(card);
        }
    }
}
