/*
 * Drives one card button in a deck viewer. LinkToCard binds the button to a DeckCard, decides
 * whether the card's face may be shown, and installs the click handler for the viewer's mode. That
 * handler goes through the network player when the game is online and the local player otherwise.
 * Hovering previews visible cards, and each frame Update recolors the selection and rescales the
 * button to the screen height.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class DeckviewButton : MonoBehaviour, IPointerEnterHandler
{
	[System.NonSerialized]
	public Button button;
	Image buttonImage;
	RawImage cardImage;

	public DeckCard linkedCard;

	Player player;

	bool cardIsHidden;

	Vector2 originalSize;

	DeckViewer deckViewer;

	void Awake()
	{
		button = GetComponentInChildren<Button>();
		buttonImage = button.GetComponent<Image>();
		cardImage = GetComponentInChildren<RawImage>();
		originalSize = GetComponent<RectTransform>().sizeDelta;
	}

	public void LinkToCard(DeckCard card, DeckViewMode mode, Player selectingPlayer, DeckViewer viewer)
	{
		deckViewer = viewer;
		linkedCard = card;

		// Worked out in a local and copied to the field afterwards. A face-down card in a zone
		// stays hidden if it is in the opponent's memory zone, or if it is not the top card and
		// the top card is on stage.
		bool cardIsHidden = false;
		if(!card.faceUp && card.location != null) //should be a card in a deck
		{
			if(selectingPlayer != card.Networkowner && card.location == card.Networkowner.memory) //should be opponents deck memory
			{
				cardIsHidden = true;
			}
			if(card.location.topCard != card && card.location.topCard.onStage) //should be face not-top card
			{
				cardIsHidden = true;
			}
		}
		this.cardIsHidden = cardIsHidden;

		if(!cardIsHidden)
		{
			cardImage.texture = CardLibrary.GetImage(card.GetIdentity());
		}

		buttonImage.color = Color.white;

		player = selectingPlayer;

		// Buttons are linked again on each viewing, so old listeners are removed first; otherwise
		// one click would also run handlers from earlier links.
		button.onClick.RemoveAllListeners();
		if(mode == DeckViewMode.SelectMultiple)
		{
			button.onClick.AddListener(delegate{
				viewer.doneButtonText.SetText("Done");
				if(player.game.gameMode == GameManager.GameMode.Online)
				{
					player.myNetworkPlayer.Cmd_CardClicked(linkedCard, true);
				}
				else
				{
					player.CardClicked(linkedCard);
				}
			});
		}
		if(mode == DeckViewMode.SelectSingle)
		{
			button.onClick.AddListener(delegate{
				if(player.game.gameMode == GameManager.GameMode.Online)
				{
					player.myNetworkPlayer.Cmd_CardClicked(linkedCard, true);
					player.DoneButtonClicked();
				}
				else
				{
					player.ClearSelectedCards();
					player.selectedCards.Add(linkedCard);
					player.DoneButtonClicked();
				}
			});
		}
		if(mode == DeckViewMode.Reorder)
		{
			button.onClick.AddListener(delegate{
				// Reorder takes two clicks. The first click marks this button yellow as the
				// viewer's pending choice, and clicking it again cancels. Clicking a different
				// button swaps the two cards and their places in the list.
				if(viewer.selectedForSwap == null)
				{
					viewer.selectedForSwap = this;
					buttonImage.color = new Color(1,1,0);
				}
                else if(viewer.selectedForSwap == this)
                {
					viewer.selectedForSwap = null;
					buttonImage.color = Color.white;
                }
				else
				{
					if(player.game.gameMode == GameManager.GameMode.Online)
					{
						player.myNetworkPlayer.Cmd_ReorderSwapCards(viewer.selectedForSwap.linkedCard, linkedCard);
					}
					else
					{
						player.StartCoroutine(CardZone.SwapIndividualCards(viewer.selectedForSwap.linkedCard, linkedCard));
					}
					viewer.selectedForSwap.buttonImage.color = Color.white;

					int index1 = transform.GetSiblingIndex();
					int index2 = viewer.selectedForSwap.transform.GetSiblingIndex();

					// Moving to the lower index first keeps the higher index correct. With this at
					// 2 and the other at 5, the other moves to 2 and this shifts to 3, then this
					// moves to 5.
					if(index1 < index2)
					{
						viewer.selectedForSwap.transform.SetSiblingIndex(index1);
						transform.SetSiblingIndex(index2);
					}
					else
					{
						transform.SetSiblingIndex(index2);
						viewer.selectedForSwap.transform.SetSiblingIndex(index1);
					}
					viewer.selectedForSwap = null;
				}
			});
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
    {
		// Hidden cards get no preview, so hovering does not reveal their identity.
		if(!cardIsHidden)
		{
			if(player.game.gameMode == GameManager.GameMode.Online)
			{
				player.myNetworkPlayer.ui.PreviewCard(linkedCard.GetIdentity(), linkedCard.savedPreviewText);
			}
			else
			{
				player.ui.PreviewCard(linkedCard.GetIdentity(), linkedCard.savedPreviewText);
			}
		}
	}

	void Update()
	{
		// In reorder mode the yellow highlight marks the pending swap instead, so selection
		// coloring is skipped there.
		if(linkedCard && deckViewer.mode != DeckViewMode.Reorder)
		{
			if(linkedCard.selected)
			{
				buttonImage.color = new Color(1,1,0);
			}
			else
			{
				buttonImage.color = Color.white;
			}
		}

		// Scaling always starts from originalSize, so sizes don't compound. At a 600-pixel screen
		// height the button is 1.4 times its original size, and at 1200 it is 2.8 times.
		float screenScalar = 1.4f * Screen.height / 600.0f;
		GetComponent<RectTransform>().sizeDelta = originalSize * screenScalar;
    }
}
