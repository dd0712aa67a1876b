/*
 * Keeps a networked card's synced color and soul, dirty flags for its cached attributes, and its
 * lists of effects. ListAllEffects merges printed effects with continuous, auto and act effects,
 * and caches the unfiltered result until dirtyEffectList is set again.
 * UpdateAppliedEffectsForAllCards rebuilds each card's saved extra applied effects while
 * currentlyUpdatingAppliedEffects is raised. The client RPCs relay particle, text and stage UI
 * state to clients. They replay flips, moves, shuffles and position changes only on pure clients,
 * so a host does not run them from the RPC.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using Mirror;
using TMPro;
using UnityEngine.UI;

public partial class DeckCard : NetworkBehaviour
{
	[SyncVar]
	public CardColor savedColor = CardColor.Undefined;
	[SyncVar]
	private int savedSoul = 1;
	private bool dirtyColor = true;
	private bool dirtyLevel = true;
	private bool dirtyCost = true;
	private bool dirtyPower = true;
	private bool dirtySoul = true;
	private bool dirtyTraits = true;
    public List<AICardTags> extraTags = new List<AICardTags>();

    private bool dirtyNames = true;
	private bool dirtyTriggerIcon = true;
    public List<AppliedEffect> appliedEffects = new List<AppliedEffect>();
    public List<CardEffect> writtenEffects = new List<CardEffect>();
	private List<int> AI_AutosToUse = new List<int>();

    public List<DeckCard> previousMarkers = new List<DeckCard>();

	public List<CardEffect> ListAllEffects (List<CardEffect> ignoredEffects = null)
	{
		// Only an unfiltered request may read or refill the cache, because a filtered list can
		// differ from the saved array.
		bool unfiltered = ignoredEffects == null || ignoredEffects.Count == 0;
		if (!dirtyEffectList && unfiltered)
		{
            if (this.name == "Romantic Advice, Miyuki")
            {
                Debug.Log("Returned " + savedEffects.Length + " saved effects" );
            }
			// A fresh list is returned, so callers can change it without touching savedEffects.
			return (new List<CardEffect>(savedEffects));
		}
		List<CardEffect> allEffects = new List<CardEffect>();
		foreach (CardEffect e in writtenEffects)
		{
			allEffects.Add(e);
		}
        // Without an owner, only written effects are returned and nothing is cached, so
        // dirtyEffectList stays as it was.
        if (owner == null) { return allEffects; }
		foreach (CardEffect effect in GetContinuousEffects(ignoredEffects))
		{
			if (!allEffects.Contains(effect))
			{
				allEffects.Add(effect);
			}
		}
		foreach (CardEffect effect in GetAutoEffects(ignoredEffects))
		{
			// The Contains checks keep each effect once even when several sources yield it, and
			// CardLibrary.encore3 is dropped from the auto pass.
			if ((!allEffects.Contains(effect)) && (effect != CardLibrary.encore3))
			{
				allEffects.Add(effect);
			}
		}
		foreach (CardEffect effect in GetActEffects(ignoredEffects))
		{
			if (!allEffects.Contains(effect))
			{
				allEffects.Add(effect);
			}
		}
		if (unfiltered)
		{
			dirtyEffectList = false;
			savedEffects = allEffects.ToArray();
		}
		return (allEffects);
	}

	public List<AppliedEffect> GetAllAppliedEffects ()
	{
		return (new List<AppliedEffect>(appliedEffects));
	}

    private List<AppliedEffect> savedExtraAppliedEffects = new List<AppliedEffect>();

    public static void UpdateAppliedEffectsForAllCards (GameManager game)
    {
        currentlyUpdatingAppliedEffects = true;
        // Every card of both players is cleared first, so a card outside the stage and hand
        // locations below ends with an empty list.
        foreach (DeckCard card in game.turnPlayer.myCards)
        {
            card.savedExtraAppliedEffects.Clear();
        }
        foreach (DeckCard card in game.defendingPlayer.myCards)
        {
            card.savedExtraAppliedEffects.Clear();
        }

        List<DeckCard> stageCards = game.turnPlayer.GetCardsInLocation(GameLocation.AnyStage);
        // Hand cards are the turn player's Hand location plus the OpponentHand location, both read
        // from the turn player.
        List<DeckCard> allCards = game.turnPlayer.GetCardsInLocation(GameLocation.Hand);
        foreach (DeckCard card in game.turnPlayer.GetCardsInLocation(GameLocation.OpponentHand))
        {
            allCards.Add(card);
        }

        // Each card's own GetExtraAppliedEffects result is appended to its own saved list, stage
        // cards first and hand cards after.
        foreach (DeckCard stageCard in stageCards)
        {
            foreach (AppliedEffect effect in stageCard.GetExtraAppliedEffects(null, GetAppliedType.AllEffects))
            {
                stageCard.savedExtraAppliedEffects.Add(effect);
            }
        }

        foreach (DeckCard card in allCards)
        {
            foreach (AppliedEffect effect in card.GetExtraAppliedEffects(null, GetAppliedType.AllEffects))
            {
                card.savedExtraAppliedEffects.Add(effect);
            }
        }
        currentlyUpdatingAppliedEffects = false;
    }

	[ClientRpc]
	private void Rpc_SetSparkles (bool state)
	{
		attentionGrabbingParticles.SetActive(state);
	}

	[ClientRpc]
	private void Rpc_SetGreatPerformanceParticles (bool state)
	{
		greatPerformanceParticles.SetActive(state);
	}

	[ClientRpc]
	private void Rpc_SetSpecialText (string text)
	{
		specialText.SetText(text, true);
	}

	[ClientRpc]
	public void Rpc_Initialize (string id, GameObject owner)
	{
		WeissCard card = CardLibrary.FindCard(id, false, true);
		// A found card whose id differs from the requested one prompts a search for local
		// alternate art. For example, id "X/ABC-001" gives artName "ABC-001", setName "ABC" and a
		// folder ending in AlternateArtwork/ABC. The artName must contain '-'.
		if ((card != null) && (card.id != id))
		{
			string artName = id.Substring(id.IndexOf("/") + 1);
			string setName = artName.Substring(0, artName.IndexOf("-"));
			string folder = Application.streamingAssetsPath + "/AlternateArtwork/" + setName;
			DirectoryInfo directory = new DirectoryInfo(folder);
			if (directory.Exists)
			{
				foreach (FileInfo file in directory.GetFiles())
				{
					if ((file.Extension == ".jpg") || (file.Extension == ".png"))
					{
						// The file name up to its extension must equal artName, and if several
						// .jpg or .png files match, the last one listed wins.
						if (file.Name.Substring(0, file.Name.IndexOf(file.Extension)) == artName)
						{
							localImageOverride = file.FullName;
							Debug.Log("Set local image override to " + file.FullName);
						}
					}
				}
			}
		}
		// A client without the card is marked uninitialized and stops before Initialize, so no
		// owner is assigned.
		if ((card == null) && (isClient))
		{
			isClientInitialized = false;
			ErrorMessage("Host is using a card you don't have.");
			return;
		}
		Initialize(card, owner.GetComponent<Player>());
	}

	[ClientRpc]
	private void Rpc_Flip (bool faceUp)
	{
		// isClientOnly is false on a host, so only remote clients start the flip coroutine here.
		if (isClientOnly)
		{
			StartCoroutine(Flip(faceUp));
		}
	}

	[ClientRpc]
	private void Rpc_Move (Vector3 targetPos, bool dontLift)
	{
		if (isClientOnly)
		{
			StartCoroutine(Move(targetPos, dontLift));
		}
	}

	[ClientRpc]
	private void Rpc_AnimateShuffle (Vector3 targetPos)
	{
		if (isClientOnly)
		{
			StartCoroutine(AnimateShuffle(targetPos));
		}
	}

	[ClientRpc]
	private void Rpc_QuickMove (Vector3 targetPos)
	{
		if (isClientOnly)
		{
			StartCoroutine(QuickMove(targetPos));
		}
	}

	[ClientRpc]
	private void Rpc_ChangeBattlePosition (CardPosition pos)
	{
		if (isClientOnly)
		{
			StartCoroutine(ChangeBattlePosition(pos));
		}
	}

	[ClientRpc]
	private void Rpc_SetStageUIActive (bool state)
	{
		stageUI.SetActive(state);
	}

    private bool dirtyContEffects = true;
	private bool dirtyEffectList = true;


}
