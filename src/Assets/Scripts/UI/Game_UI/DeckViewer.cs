/*
 * A Unity panel that shows cards as buttons and lets a player view, pick, reorder, reveal or mill
 * them. OpenSelectionBox records the mode, the min and max bounds and the selecting player, spawns
 * one DeckviewButton per card and wires the done button for that mode. Update then re-evaluates
 * the done and flip buttons each frame from those bounds and the player's selected count. In the
 * reveal and mill modes FlipNextCard pulls unseen cards from the peeked zone one at a time,
 * sending a network command online or flipping and moving the card itself offline. ClearAllButtons
 * tears down everything spawned, and ToggleMiniButton keeps a row of small buttons in step with
 * multi-selection.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

using System.Linq;
using System;
using System.Collections;

public class DeckViewer : MonoBehaviour
{
	public Button doneButton;
	public DeckviewButton deckviewButtonPrefab;
	public RectTransform content;

	/// <summary>
	/// Every button spawned for the current opening; its count is what the reveal and mill limits
	/// compare against max, and it is emptied only by ClearAllButtons.
	/// </summary>
	List<DeckviewButton> cardButtons = new List<DeckviewButton>();
	List<MiniCardButton> miniCardList = new List<MiniCardButton>();
	Player player;
	public DeckViewMode mode;
	public int min;
	public int max;
	[NonSerialized]
	public DeckviewButton selectedForSwap;
	bool noValidTarget;
	/// <summary>
	/// Set only by the zone overload of OpenSelectionBox; Update and FlipNextCard read it in the
	/// reveal and mill modes, so those modes rely on a zone being passed.
	/// </summary>
	CardZone peekedZone;
	[NonSerialized]
	public TMP_Text doneButtonText;
	public TextMeshProUGUI messageText;
	public Button flipNextCardButton;

	public bool revealFromBottom;

	private CanvasGroup canvasGroup;

	public MiniCardButton miniCardButtonPrefab;

	void Awake()
	{
		doneButtonText = doneButton.GetComponentInChildren<TMP_Text>();
        canvasGroup = gameObject.GetComponent<CanvasGroup>();
    }

	void Update()
    {
        if (mode == DeckViewMode.SelectMultiple)
		{
			// Done is usable only while the selection count lies in [min, max]; with min 1, max 2
			// and nothing selected it stays disabled.
			doneButton.interactable = (player.selectedCards.Count >= min && player.selectedCards.Count <= max);
		}
		if (mode == DeckViewMode.SelectSingle)
		{
			// In single-pick mode "Choose None" appears only when picking is optional or no card
			// can be picked at all.
			doneButton.gameObject.SetActive(min == 0 || noValidTarget);
			doneButton.interactable = (min == 0 || noValidTarget);
		}
		if (mode == DeckViewMode.LookAtUpTo || mode == DeckViewMode.RevealUpTo)
		{
			// Hides the flip button once max cards are shown or the zone has no top card left.
			if(cardButtons.Count >= max || peekedZone.topCard == null)
			{
				flipNextCardButton.gameObject.SetActive(false);
			}
		}
		if(mode == DeckViewMode.MillUpTo)
		{
			if (cardButtons.Count >= max)
			{
				flipNextCardButton.gameObject.SetActive(false);
			}
		}

        //see through deck viewer
        if (canvasGroup)
        {
            // Holding Space fades the panel almost fully so the board behind it can be seen.
            if (Input.GetKey(KeyCode.Space))
            {
                canvasGroup.alpha = 0.1f;
            }
            else
            {
                canvasGroup.alpha = 1;
            }
        }

    }


    /// <summary>
    /// Builds this opening's buttons and wires the done button by mode; the done button's old
    /// listeners are removed first so only the handler added here runs.
    /// </summary>
    public void OpenSelectionBox(List<DeckCard> options, List<DeckCard> fullList, DeckViewMode mode, Player selectingPlayer, string message, int min, int max, bool revealFromBottom = false)
	{
		this.revealFromBottom = revealFromBottom;
		// Every displayed card is refreshed, including ones that will be greyed out as unpickable.
		foreach(DeckCard card in fullList)
		{
			card.UpdateStats();
			card.UpdatePreviewText();
		}
		gameObject.SetActive(true);
		doneButton.onClick.RemoveAllListeners();
		this.player = selectingPlayer;
		this.mode = mode;
		this.min = min;
		this.max = max;

		//this whole mess stops the opponent from seeing your hidden cards in online mode when you look at them
		noValidTarget = (options.Count == 0);

		flipNextCardButton.gameObject.SetActive(false);
		doneButtonText.SetText("Done");
		if (mode == DeckViewMode.SelectSingle || mode == DeckViewMode.SelectMultiple)
        {
    //if select single or multiple mode, pass entire deck list into deckview
    foreach (DeckCard card in fullList) {
    DeckviewButton button = Instantiate(deckviewButtonPrefab, content);
    button.LinkToCard(card, mode, player, this);
    cardButtons.Add(button);
    //the ones that can't be picked get greyed out to look the same regardless of who can see them
    if(!options.Contains(card))
    {
        button.button.interactable = false;
    }
}
        }
        else
        {
            //if a different mode, only pass in valid options
            foreach (DeckCard card in options) {
                DeckviewButton button = Instantiate(deckviewButtonPrefab, content);
                button.LinkToCard(card, mode, player, this);
                cardButtons.Add(button);
            }
        }
		if(mode == DeckViewMode.View)
		{
			doneButtonText.SetText("Close");
			doneButton.gameObject.SetActive(true);
			doneButton.interactable = true;
            doneButton.onClick.AddListener(delegate {
                // Online, closing goes through DoneButtonClicked; offline the viewer is closed and
                // the choice flags reset directly.
                if (player.game.gameMode == GameManager.GameMode.Online)
				{ player.DoneButtonClicked(); }
				else
				{
                    player.ui.CloseDeckViewer();
                    player.NetworkmakingChoice = false;
					player.searchOpen = false;
                }
            });
        }
		if(mode == DeckViewMode.SelectMultiple)
		{
			doneButtonText.SetText("Choose None");
			doneButton.gameObject.SetActive(true);
            doneButton.onClick.AddListener(delegate {
                player.DoneButtonClicked();
            });
        }
		if(mode == DeckViewMode.SelectSingle)
		{
			doneButtonText.SetText("Choose None");
            doneButton.onClick.AddListener(delegate {
                player.DoneButtonClicked();
            });
        }
		if(mode == DeckViewMode.Reorder)
		{
			doneButtonText.SetText("Done");
			doneButton.gameObject.SetActive(true);
            doneButton.onClick.AddListener(delegate {
                player.DoneButtonClicked();
            });
        }
		if(mode == DeckViewMode.LookAtUpTo || mode == DeckViewMode.RevealUpTo)
		{
			doneButtonText.SetText("Stop Revealing");
			doneButton.gameObject.SetActive(true);
            doneButton.onClick.AddListener(delegate {
                player.DoneButtonClicked();
            });
			// Done stays disabled while the first min cards are flipped automatically; the loop
			// breaks early when FlipNextCard fails, e.g. min 2 with one card in the zone flips
			// once and stops.
			doneButton.interactable = false;
			while(cardButtons.Count < min)
			{
				if(FlipNextCard() == false) { break; }
			}
			doneButton.interactable = true;

			// The manual flip button is offered only while more cards may still be shown.
			if (cardButtons.Count < max)
			{
				flipNextCardButton.gameObject.SetActive(true);
                flipNextCardButton.onClick.AddListener(delegate {
                    FlipNextCard();
                });
            }
		}
		if(mode == DeckViewMode.MillUpTo)
		{
			doneButtonText.SetText("Stop Milling");
			doneButton.gameObject.SetActive(true);
            doneButton.onClick.AddListener(delegate {
                player.DoneButtonClicked();
            });
            // Milling has no forced minimum, so stopping is allowed at once.
            doneButton.interactable = true;
			if (cardButtons.Count < max)
			{
				flipNextCardButton.gameObject.SetActive(true);
                flipNextCardButton.onClick.AddListener(delegate {
                    FlipNextCard();
                });
            }
		}
		if(mode == DeckViewMode.QuickView)
		{
			doneButtonText.SetText("Close");
			doneButton.gameObject.SetActive(true);
            doneButton.onClick.AddListener(delegate {
                player.ui.CloseQuickViewer();
            });
        }
		messageText.SetText(message);
	}

	/// <summary>
	/// With a zone, its full contents are displayed and remembered for later flips; without one,
	/// the options serve as both the pickable and the displayed list.
	/// </summary>
	public void OpenSelectionBox(List<DeckCard> options, DeckViewMode mode, Player selectingPlayer, string message, int min, int max, CardZone zone, bool revealFromBottom)
	{
		peekedZone = zone;
		Debug.Log("opening deck viewer in mode " + mode);
		if (zone != null)
		{
			OpenSelectionBox(options, zone.GetContents(), mode, selectingPlayer, message, min, max, revealFromBottom);
		}
		else
		{
			OpenSelectionBox(options, options, mode, selectingPlayer, message, min, max, revealFromBottom);
		}
	}

	bool FlipNextCard()
	{
		// Online, this keeps the flip button disabled until the server has actually moved a card
		// off the watched end of the zone.
		StartCoroutine(DisableFlipButtonUntilMovementHappens(peekedZone));
		List<DeckCard> notShown = peekedZone.GetContents().FindAll(c => !cardButtons.Exists(b => b.linkedCard == c)); //online, a shown card leaves the zone only when the server moves it
		// Takes the first unseen card in the zone's list when revealing from the bottom, otherwise
		// the last.
		DeckCard card = revealFromBottom ? notShown.FirstOrDefault() : notShown.LastOrDefault();

		// Returns false when the zone has no unseen card or max is reached, which is what ends the
		// minimum-flip loop in OpenSelectionBox.
		if (card != null && cardButtons.Count < max)
		{
			card.UpdateStats();
			card.UpdatePreviewText();
			DeckviewButton button = Instantiate(deckviewButtonPrefab, content);
			button.LinkToCard(card, mode, player, this);
			cardButtons.Add(button);

			// Online, only a command is sent and the card's movement comes from the server;
			// selectedCards is not updated on this path.
			if (player.game.gameMode == GameManager.GameMode.Online )
			{
				if (mode == DeckViewMode.MillUpTo)
				{
					player.myNetworkPlayer.Cmd_DeckViewer_MillCard(card);
				}
				else
				{
					player.myNetworkPlayer.Cmd_DeckViewer_FlipCard(card, mode == DeckViewMode.RevealUpTo);
				}
			}
			else
			{
				if (mode == DeckViewMode.MillUpTo)
				{
					// Offline milling flips the card with true, sends it to its owner's
					// waitingRoom and records it as selected.
					StartCoroutine(card.Flip(true));
					StartCoroutine(CardZone.MoveCard(card, card.Networkowner.waitingRoom, false, false, false, true));
					player.selectedCards.Add(card);
				}
				else
				{
					// Offline looking passes true to Flip only when revealing, then parks the card
					// in its owner's scryArea and records it as selected.
					StartCoroutine(card.Flip(mode == DeckViewMode.RevealUpTo));
					StartCoroutine(CardZone.MoveCard(card, card.Networkowner.scryArea, false, false, true, true));
					player.selectedCards.Add(card);
				}
			}

			return true;
		}
		return false;
	}

	public void ClearAllButtons()
	{
		// Destroy takes effect later in the frame, so the lists are cleared explicitly afterwards
		// to drop the references now.
		DeckviewButton[] cardButtonsArray = cardButtons.ToArray();
		foreach(DeckviewButton button in cardButtonsArray)
		{
			Destroy(button.gameObject);
		}
		MiniCardButton[] miniCardButtonsArray = miniCardList.ToArray();
		foreach(MiniCardButton button in miniCardButtonsArray)
		{
			Destroy(button.gameObject);
		}
		cardButtons.Clear();
		miniCardList.Clear();
	}

	IEnumerator DisableFlipButtonUntilMovementHappens(CardZone flippingFrom)
	{
		if (player.game.gameMode == GameManager.GameMode.Online)
		{
			// Snapshots the card at the end being drawn from; once a different card sits there,
			// the server has moved the flipped one and flipping may resume.
			DeckCard originalTop = revealFromBottom ? flippingFrom.bottomCard : flippingFrom.topCard; ;
			flipNextCardButton.interactable = false;
			yield return new WaitUntil(() => originalTop != (revealFromBottom ? flippingFrom.bottomCard : flippingFrom.topCard));
			flipNextCardButton.interactable = true;
			yield break;
		}
		else
		{
			yield break;
		}
	}

	/// <summary>
	/// Only in multi-select mode: a second call for the same card removes its mini button,
	/// otherwise one is created.
	/// </summary>
	public void ToggleMiniButton(DeckCard card)
	{
		if(mode == DeckViewMode.SelectMultiple)
		{
			MiniCardButton existing = null;
			foreach(MiniCardButton button in miniCardList)
			{
				if(button.linkedCard == card)
				{
					existing = button;
					break;
				}
			}
			if(existing != null)
			{
				miniCardList.Remove(existing);
				Destroy(existing.gameObject);
			}
			else
			{
				MiniCardButton miniButton = Instantiate(miniCardButtonPrefab, this.transform);
				miniButton.Setup(card, player.ui);
				miniCardList.Add(miniButton);
				UIObjectScalerType2 scale = miniButton.GetComponent<UIObjectScalerType2>();
				scale.globalScale = false;
				scale.size.Set(.05f, .05f);
			}
			
			// All mini buttons are re-laid left to right after each change, at x = .05 + .065 × i,
			// so the third (i = 2) sits at 0.18 along the top edge.
			for(int i = 0; i < miniCardList.Count; i++)
			{
				miniCardList[i].GetComponent<UIObjectScalerType2>().topLeftCorner.Set(.05f + .065f * i, 1f);
			}
		}
	}
}
