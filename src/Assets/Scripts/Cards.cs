/*
 * Maps a card's position among its owner's zones to a game location, tracks the AI's per-turn
 * plans for the card and hands effects off for resolution. GetGameLocation and IsMarker both
 * compare the card's location with the owner's zone references. A stage zone counts as a real
 * stage slot only when the card is on top there (IsMarker) or flagged onStage (GetGameLocation).
 * AI_StartMyTurn resets the plan state that AI_PlanToUseAuto fills and AI_ShouldUseAuto reads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using System;

public partial class DeckCard : NetworkBehaviour
{
    public bool IsMarker()
    {
        // A card in one of the five stage zones that is not that zone's top card counts as a
        // marker; a card in any other zone is never one.
        if (location == Networkowner.leftBackstage ||
            location == Networkowner.rightBackstage ||
            location == Networkowner.leftCenterStage ||
            location == Networkowner.middleCenterStage ||
            location == Networkowner.rightCenterStage)

        {
            // If the top card in a stage zone is this card, then it's not a marker card
            if (location.topCard != this)
            {
                return true;
            }
        }
        return false;
    }
    public void FlipFaceDownSpecial()
    {
        // Only memory, clock, level zone and marker cards qualify; anywhere else the call does
        // nothing.
        if (location == Networkowner.memory || location == Networkowner.clock || location == Networkowner.levelZone || IsMarker())
        {
            // The flag is set before the flip coroutine starts, so it is already true when the
            // coroutine begins.
            NetworkspecialFaceDown = true;
            StartCoroutine(Flip(false));
        }
    }

    public GameLocation GetGameLocation()
    {
        if (location == null)
        {
            return GameLocation.Undefined;
        }
        // Stage zones map to stage values only while onStage is true; a card in leftCenterStage
        // with onStage false matches none of the later checks and returns Marker.
        if (onStage)
        {
            if (location == Networkowner.leftCenterStage)
            {
                return GameLocation.LeftCenterStage;
            }
            else if (location == Networkowner.middleCenterStage)
            {
                return GameLocation.MiddleCenterStage;
            }
            else if (location == Networkowner.rightCenterStage)
            {
                return GameLocation.RightCenterStage;
            }
            else if (location == Networkowner.leftBackstage)
            {
                return GameLocation.LeftBackStage;
            }
            else if (location == Networkowner.rightBackstage)
            {
                return GameLocation.RightBackStage;
            }
        }
        if (location == Networkowner.stock)
        {
            return GameLocation.Stock;
        }
        else if (location == Networkowner.levelZone)
        {
            return GameLocation.Level;
        }
        else if (location == Networkowner.clock)
        {
            return GameLocation.Clock;
        }
        else if (location == Networkowner.hand)
        {
            return GameLocation.Hand;
        }
        else if (location == Networkowner.deck)
        {
            return GameLocation.Deck;
        }
        else if (location == Networkowner.waitingRoom)
        {
            return GameLocation.WaitingRoom;
        }
        else if (location == Networkowner.memory)
        {
            return GameLocation.Memory;
        }
        else if (location == Networkowner.climax)
        {
            return GameLocation.Climax;
        }
        else if (location == Networkowner.eventResolution)
        {
            // Both event resolution and flipped cards report as Revealed.
            return GameLocation.Revealed;
        }
        else if (location == Networkowner.flippedCards)
        {
            return GameLocation.Revealed;
        }
        else
        {
            // Reached for any unlisted zone, including stage zones when onStage is false.
            return GameLocation.Marker;
        }
    }

    public void AI_StartMyTurn()
    {
        // Clears the previous turn's plan so earlier choices do not carry over.
        AI_FreeRest = false;
        AI_AutosToUse.Clear();
        AI_PrioritiseReverse = false;
        AI_Obsolete = false;
    }

    public void AI_PlanToUseAuto(int number)
    {
        // Each effect number is stored at most once; AI_ShouldUseAuto only tests membership.
        if (!AI_AutosToUse.Contains(number))
        {
            AI_AutosToUse.Add(number);
        }
    }

    public bool AI_ShouldUseAuto(int number)
    {
        return AI_AutosToUse.Contains(number);
    }

    public IEnumerator DoEffect(CardEffect effect, DeckCard otherCard = null, CardEffectCategory cardEffectCategory = CardEffectCategory.None, int effectNumber = 0, List<DeckCard> startingTargetOverride = null)
    {
        // Passes effectNumber before the category, in the order ResolveAuto takes them; the
        // enumerator comes back unstarted, so the caller must run it, for example as a coroutine.
        return ResolveAuto(effect, otherCard, effectNumber, cardEffectCategory, startingTargetOverride);
    }
}
