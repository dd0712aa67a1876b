/*
 * In-game message with optional card thumbnails that fades out and removes itself. Setup copies
 * the card list, lays out the thumbnails seven per row, sizes the entry to the number of rows and
 * starts the fade timer. Update fades the entry over two seconds, then tells the player UI and
 * destroys it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class GameMessageEntry : MonoBehaviour
{
	UIObjectScalerType2 myScaler;

	public MiniCardButton miniCardButtonPrefab;
	List<MiniCardButton> buttons = new List<MiniCardButton>();
	public RectTransform cardGroup;

	CanvasGroup canvasGroup;

	public TMP_Text textbox;

	public float fadeDelay = 12.0f;

	List<DeckCard> cards;
	bool fading;
	float fadeStartTime;
	float fadeEndTime;

	Player player;

	void Awake()
	{
		myScaler = GetComponent<UIObjectScalerType2>();
		canvasGroup = GetComponent<CanvasGroup>();
	}

	public void Setup(string text, List<DeckCard> cardList, Player localPlayer)
	{
		if(cardList != null)
		{
			cards = new List<DeckCard>(cardList.ToArray());
		}
		else
		{
			cards = new List<DeckCard>();
		}
		textbox.SetText(text);
		textbox.ForceMeshUpdate();
		player = localPlayer;
		if(cardList != null && cardList.Count > 0)
		{
			int i = 0;
			foreach(var card in cardList)
			{
				var newButton = Instantiate(miniCardButtonPrefab, cardGroup);

				var sizeScaler = newButton.GetComponent<UIObjectScalerType2>();

				// The column is i % 7 and the row is i / 7, so the ninth card (i = 8) sits at x
				// 0.16, y 0.32.
				sizeScaler.topLeftCorner.Set(0.02f + 0.14f * (i % 7), (i / 7) * 0.32f);

				newButton.Setup(card, localPlayer.ui);
				i++;
			}
			int rowCount = i / 7 + 1;
			myScaler.size.Set(myScaler.size.x, 0.05f + rowCount * 0.15f);
			var group = cardGroup.GetComponent<UIObjectScaler>();
			// With one row the card group starts at 0.26, and with two rows at 0.26 / 1.74, about
			// 0.149.
			float fr = 0.26f / (0.26f + 0.74f * rowCount);
			group.topLeftCorner.Set(0, fr);
		}
		else
		{
			myScaler.size.Set(myScaler.size.x, 0.05f);
		}

		FadeOut(fadeDelay);
	}

	public void FadeOut(float delay)
	{
		fading = true;
		fadeStartTime = Time.time + delay;
		fadeEndTime = Time.time + 2.0f + delay;
	}

	void Update()
	{
		if(fading)
		{
			if(Time.time > fadeStartTime)
			{
				if(Time.time < fadeEndTime)
				{
					// With the default 12-second delay, alpha stays 1 up to 12 s, is 0.5 at 13 s,
					// and the entry is removed after 14 s.
					canvasGroup.alpha = (fadeEndTime - Time.time) / (fadeEndTime - fadeStartTime);
				}
				else
				{
					//Destroy self
					if(player.ui)
					{
						player.ui.InGameMessageExpires(this);
					}
					Destroy(gameObject);
				}
			}
		}
	}
}
