/*
 * Small card picture that previews its card on hover. It is set up either from a DeckCard in play,
 * which is previewed with its saved preview text, or from a bare WeissCard, which is previewed as
 * is. A linked DeckCard takes precedence, and nothing happens without a PlayerUI.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MiniCardButton : MonoBehaviour, IPointerEnterHandler
{
	[System.NonSerialized]
	public Button button;
	RawImage cardImage;

	public DeckCard linkedCard;

	PlayerUI ui;

	WeissCard imageCard;

	void Awake()
	{
		button = GetComponentInChildren<Button>();
		cardImage = GetComponentInChildren<RawImage>();
	}

	public void Setup(DeckCard card, PlayerUI playerUI)
	{
		linkedCard = card;
		cardImage.texture = CardLibrary.GetImage(card.GetIdentity());
		ui = playerUI;
	}

	public void Setup(WeissCard card, PlayerUI playerUI)
	{
		linkedCard = null;
		cardImage.texture = CardLibrary.GetImage(card);
		imageCard = card;
		ui = playerUI;
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if(ui && linkedCard)
		{
			ui.PreviewCard(linkedCard.GetIdentity(), linkedCard.savedPreviewText);
		}
		else if(ui && imageCard != null)
		{
			ui.PreviewCard(imageCard);
		}
	}
}
