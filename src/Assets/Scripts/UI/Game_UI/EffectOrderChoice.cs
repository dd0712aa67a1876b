/*
 * Entry in an effect-ordering choice that holds a card, its queued action and an online action
 * number, plus a stage-position badge. SetPositionIcon shows the badge for the five stage slots
 * and hides it for any other location.
 */
using UnityEngine;
using UnityEngine.UI;

public class EffectOrderChoice : MonoBehaviour
{
    public DeckCard card;
    public GameManager.QueuedAction queuedAction;
    public int onlineActionNumber;

    public RawImage cardImage;
    public RawImage positionIcon;

    public Texture leftCenter;
	public Texture midCenter;
	public Texture rightCenter;
	public Texture leftBack;
	public Texture rightBack;

	public void SetPositionIcon(GameLocation loc)
	{
		// Turned on first so that each matching case can simply return.
		positionIcon.gameObject.SetActive(true);
		if(loc == GameLocation.LeftCenterStage)
		{
			positionIcon.texture = leftCenter;
			return;
		}
		if(loc == GameLocation.MiddleCenterStage)
		{
			positionIcon.texture = midCenter;
			return;
		}
		if(loc == GameLocation.RightCenterStage)
		{
			positionIcon.texture = rightCenter;
			return;
		}
		if(loc == GameLocation.LeftBackStage)
		{
			positionIcon.texture = leftBack;
			return;
		}
		if(loc == GameLocation.RightBackStage)
		{
			positionIcon.texture = rightBack;
			return;
		}
		positionIcon.gameObject.SetActive(false);
	}
}
