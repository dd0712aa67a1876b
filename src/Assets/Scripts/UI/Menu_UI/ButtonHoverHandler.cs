/*
 * Shows or hides a hover description for this button's game object through its owner Player. In
 * online mode the request goes through the owner's networked player; otherwise it goes straight to
 * the local UI hover panel. Nothing happens without an owner or when the description text is
 * empty.
 */
using TMPro;
using UnityEngine;

public class ButtonHoverHandler : MonoBehaviour
{
    public string descriptionText = "";
    //if we really need onfocus and onlostfocus for every button
    public Player owner;

    public void StartHover()
    {
        if(owner && descriptionText !="")
        {
            if(owner.game.gameMode == GameManager.GameMode.Online)
            {
                owner.myNetworkPlayer.SetHoverText(gameObject, descriptionText);
            }else
            {
                if(owner.ui && owner.ui.hoverDescription)
                {
                    owner.ui.hoverDescription.Show(gameObject, descriptionText);
                }
            }
        }
    }

    public void EndHover()
    {
        if(descriptionText != "" && owner != null)
        {
            if (owner.game.gameMode == GameManager.GameMode.Online)
            {
                owner.myNetworkPlayer.HideHoverText(gameObject);
            }
            else
            {
                // The panel is hidden only if it still shows this object, so leaving one button
                // does not clear a hover another button has already taken over.
                if (owner.ui && owner.ui.hoverDescription && owner.ui.hoverDescription.currentHover == gameObject)
                {
                    owner.ui.hoverDescription.Hide();
                }
            }
        }
    }
}
