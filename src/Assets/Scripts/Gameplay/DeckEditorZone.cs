using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds an ordered list of cards: index 0 is the bottom card and the last index is the top card.
/// The static move helpers keep that list, each card's location and the topCardId string in step.
/// </summary>
public class DeckEditorZone : MonoBehaviour
{
    public bool searchable;

    protected enum CardArrangement
    {
        Stage,
        Stack,
        Spread
    }
    [SerializeField]
    protected CardArrangement arrangement;

    [SerializeField]
    protected float cardSpacingUp = 0.02f;
    [SerializeField]
    protected float cardSpacingRight;
    [SerializeField]
    protected float spreadMaxWidth = 2.5f;

    public bool hiddenFromOpponent;

    protected List<DeckEditorCard> contents = new List<DeckEditorCard>();

    public bool normallyFaceUp = true;

    public string topCardId = ""; //For observation

    public Player owner;

    public bool theoreticalMode;

    public bool canBeChosen;

    public MeshRenderer visualQuad;
    Material normalMaterial;
    public Material glowMaterial;

    public bool highlighted;

    void Awake()
    {
        if (visualQuad)
        {
            normalMaterial = visualQuad.material;
        }
    }

    void Update()
    {
        // Materials are only swapped when both the quad and the glow material are assigned;
        // otherwise highlighting has no visible effect.
        if (visualQuad && glowMaterial)
        {
            if (highlighted)
            {
                visualQuad.material = glowMaterial;
            } else
            {
                visualQuad.material = normalMaterial;
            }
        }
    }

    /// <summary>
    /// Get the position of a card in this row in the Hand window.
    /// </summary>
    public Vector3 GetSlotPosition(int slot)
    {
        // In a spread every slot depends on size, so adding or removing any card moves all the
        // others. With spreadMaxWidth 2.5 and size 4, increment is 0.5 and the first offset is
        // -1.0, which gives slots at -1.0, -0.5, 0 and 0.5. Each later slot is also raised by
        // cardSpacingUp, so it sits above the earlier ones.
        if (arrangement == CardArrangement.Spread)
        {
            // Zero or one card sits at the zone origin.
            if (size <= 1)
            {
                return transform.position;
            }
            float fullWidth = spreadMaxWidth;
            float increment = fullWidth / (size + 1);
            float constBorderWidth = (-fullWidth / 2) + (increment / 2);
            return transform.position + (transform.right * (constBorderWidth + increment * slot)) + Vector3.up * cardSpacingUp * slot;
        }
        else if (arrangement == CardArrangement.Stage)
        {
            // The last card stays at the zone origin horizontally and is only lifted. Earlier
            // cards step to the right.
            if (slot == size - 1)
            {
                return transform.position + cardSpacingUp * (slot + 1) * Vector3.up;
            } else
            {
                return transform.position + transform.right * cardSpacingRight * slot + Vector3.up * cardSpacingUp * (slot + 1);
            }
        }
        else
        {
            // Stack: every slot is offset right and up by its index, and even slot 0 is lifted by
            // one step.
            return transform.position + transform.right * cardSpacingRight * slot + Vector3.up * cardSpacingUp * (slot + 1);
        }
    }

    public List<DeckEditorCard> GetContents()
    {
        // Returns a copy so callers can iterate over it while the real list is changed, as
        // MoveAllCards does.
        return new List<DeckEditorCard>(contents);
    }

    public DeckEditorCard topCard
    {
        get
        {
            if (contents.Count > 0)
            {
                return contents[contents.Count - 1];
            } else
            {
                return null;
            }
        }
    }

    public DeckEditorCard bottomCard
    {
        get
        {
            if (contents.Count > 0)
            {
                return contents[0];
            }
            else
            {
                return null;
            }
        }
    }

    public int size
    {
        get
        {
            return contents.Count;
        }
    }

    public int CountClimax()
    {
        int count = 0;
        foreach (DeckEditorCard c in contents)
        {
            if (c.IsClimax())
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// A quick automatic adjustment to place the cards back in 
    /// </summary>
    void QuickAdjustment()
    {
        for (int i = 0; i < contents.Count; i++)
        {
            DeckEditorCard c = contents[i];
            Vector3 targetPos = GetSlotPosition(i);
            if (c.transform.position != targetPos)
            {
                c.StartCoroutine(c.QuickMove(targetPos));
            }
        }
    }

    /// <summary>
    /// Remove a card from whatever arrangement it's in. This needs to be done first when moving any card.
    /// </summary>
    public static void RemoveCardFromOldLocation(DeckEditorCard card)
    {
        DeckEditorZone oldLocation = card.location;
        if (oldLocation != null)
        {
            // Removing the last element leaves every other index unchanged, so the relayout is
            // skipped in that case.
            bool lastCard = oldLocation.topCard == card; //Whether or not this is the last card in the list, before it is removed.
            oldLocation.contents.Remove(card);
            if (!lastCard)
            {
                oldLocation.QuickAdjustment();
            }
        }
    }

    /// <summary>
    /// Move a card from whatever zone it's in to another zone
    /// </summary>
    public static IEnumerator MoveCard(DeckEditorCard card, DeckEditorZone destination, bool fromHand = false)
    {
        // The old location must be read before removal, because RemoveCardFromOldLocation works
        // from card.location.
        DeckEditorZone oldLocation = card.location;
        RemoveCardFromOldLocation(card);
        if (oldLocation)
        {
            oldLocation.OnSomethingChanged();
        }
        destination.contents.Add(card);
        card.SetLocation(destination);
        destination.OnSomethingChanged();
        // A face-down card entering a face-up, visible zone finishes flipping before it moves. In
        // every other case the flip runs alongside the move.
        if (!card.faceUp && destination.normallyFaceUp && !destination.hiddenFromOpponent)
        {
            yield return card.StartCoroutine(card.Flip(true));
        } else
        {
            card.StartCoroutine(card.Flip(destination.normallyFaceUp));
        }

        // In a spread every slot depends on size, so the other cards are repositioned too.
        if (destination.arrangement == CardArrangement.Spread)
        {
            destination.QuickAdjustment();
        }
        // The card was appended, so its index is the new top slot.
        yield return card.StartCoroutine(card.Move(destination.GetSlotPosition(destination.contents.IndexOf(card)), fromHand));
    }

    /// <summary>
    /// Move a card from whatever hand or list its in to a destination zone, inserting it at the bottom of the deck (not moving it directly to the top)
    /// This is used to restore a card to the bottom of the deck when searching. If the zone isn't normally faceup (clock), this function flips it face down.
    /// </summary>
    public static IEnumerator MoveCardToBottom(DeckEditorCard card, DeckEditorZone destination, bool fromHand = false, bool forceFaceDown = false)
    {
        DeckEditorZone oldLocation = card.location;
        RemoveCardFromOldLocation(card);
        // Inserting at index 0 shifts every existing card up one slot, so the zone is relaid out
        // before and after the move.
        destination.contents.Insert(0, card);
        card.SetLocation(destination);

        // forceFaceDown overrides the destination's usual face rule.
        if (forceFaceDown)
        {
            if (card.faceUp)
            {
                card.StartCoroutine(card.Flip(false));
            }
        }
        else if (!card.faceUp && destination.normallyFaceUp && !destination.hiddenFromOpponent)
        {
            yield return card.StartCoroutine(card.Flip(true));
        } else
        {
            card.StartCoroutine(card.Flip(destination.normallyFaceUp));
            if (!destination.normallyFaceUp)
            {
                print("Card should have been flipped face down");
            }
        }

        destination.QuickAdjustment();

        yield return card.StartCoroutine(card.Move(destination.GetSlotPosition(0), fromHand));
        destination.QuickAdjustment();
        // The observation strings are refreshed only after the move finishes. A bottom insert
        // changes topCard only when the destination was empty.
        if (oldLocation)
        {
            oldLocation.OnSomethingChanged();
        }
        destination.OnSomethingChanged();
    }

    /// <summary>
    /// Move a group of cards in bulk, from one zone to another.
    /// </summary>
    public static IEnumerator MoveAllCards(DeckEditorZone from, DeckEditorZone destination)
    {
        // This iterates over a copy because each card is removed from from.contents inside the
        // loop.
        foreach (DeckEditorCard card in from.GetContents())
        {
            from.contents.Remove(card);
            destination.contents.Add(card);
            card.SetLocation(destination);

            card.StartCoroutine(card.Flip(destination.normallyFaceUp));
            // The card was just added, so size - 1 is its own index.
            card.StartCoroutine(card.Move(destination.GetSlotPosition(destination.size - 1), false));
        }

        from.OnSomethingChanged();
        destination.OnSomethingChanged();
        yield return new WaitForSeconds(0.3f);
        if (destination.owner != null)
        {
            if (destination == destination.owner.clock)
            {
                yield return destination.owner.StartCoroutine(destination.owner.LevelCheck(false));
            }
        }
    }

    /// <summary>
    /// Move the bottom few cards of one zone to another. This is used for looking at the top cards of a deck.
    /// </summary>
    public static IEnumerator MoveBottomFewCards(DeckEditorZone from, DeckEditorZone destination, int maxCards)
    {
        // Cards are taken from index 0 and the loop stops early when the source runs out. A
        // maxCards of zero or less moves nothing. Positions come only from the QuickAdjustment
        // calls below.
        for (int i = 0; from.bottomCard != null && i < maxCards; i++)
        {
            DeckEditorCard card = from.bottomCard;
            from.contents.RemoveAt(0);
            destination.contents.Add(card);
            card.SetLocation(destination);
        }
        from.QuickAdjustment();
        destination.QuickAdjustment();
        from.OnSomethingChanged();
        destination.OnSomethingChanged();
        yield return new WaitForSeconds(0.2f);
        if (destination.owner != null)
        {
            if (destination == destination.owner.clock)
            {
                yield return destination.owner.StartCoroutine(destination.owner.LevelCheck(false));
            }
        }
    }

    /// <summary>
    /// Swap the cards of two zones.
    /// </summary>
    public static IEnumerator SwapContents(DeckEditorZone zone1, DeckEditorZone zone2)
    {
        // The list references are swapped, not copied, and each card is then re-pointed at its new
        // zone.
        List<DeckEditorCard> cache = zone2.contents;
        zone2.contents = zone1.contents;
        zone1.contents = cache;
        for (int i = 0; i < zone1.size; i++)
        {
            zone1.StartCoroutine(zone1.contents[i].Move(zone1.GetSlotPosition(i), false));
            zone1.contents[i].SetLocation(zone1);
        }
        for (int i = 0; i < zone2.size; i++)
        {
            zone2.StartCoroutine(zone2.contents[i].Move(zone2.GetSlotPosition(i), true));
            zone2.contents[i].SetLocation(zone2);
        }
        zone1.OnSomethingChanged();
        zone2.OnSomethingChanged();
        
        yield return new WaitForSeconds(0.2f);
        // zone1 must have an owner here.
        zone1.owner.UpdateStageStats();
    }

    /// <summary>
    /// Set the observation strings for this zone
    /// </summary>
    void OnSomethingChanged()
    {
        // topCardId mirrors the top card's id and is empty when the zone is empty.
        if (topCard)
        {
            topCardId = topCard.id;
        } else
        {
            topCardId = "";
        }
    }

    private void OnMouseDown()
    {
    }

    private void OnMouseEnter()
    {
    }
}
