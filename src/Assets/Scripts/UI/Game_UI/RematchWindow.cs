/*
 * Rematch prompt after an online game. Yes sends this player's sleeve and then the deck for the
 * deck name held by the main menu singleton. No refuses and returns to the main menu. Change Deck
 * withdraws readiness, opens the deck selector, and accepts again only if a deck was picked.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Events;

public class RematchWindow : MonoBehaviour
{
    NetworkPlayer myNetworkPlayer;

    public Button yesButton;

    public DeckSelector deckSelector;

    public void Open(NetworkPlayer networkPlayer)
	{
        gameObject.SetActive(true);
        myNetworkPlayer = networkPlayer;
        yesButton.interactable = true;

	}

    public void YesClicked()
	{
        // Disabled so that only one acceptance is sent per choice; Open and Change Deck enable it
        // again.
        yesButton.interactable = false;
        myNetworkPlayer.Cmd_ChangeSleevesForRematch(DeckSavingAndLoading.GetSleeveName(MainMenuSingleton.instance.myDeckName));
        myNetworkPlayer.Cmd_AcceptRematch(DeckSavingAndLoading.GetDeckFileString(MainMenuSingleton.instance.myDeckName));
	}

    public void NoClicked()
	{
        myNetworkPlayer.Cmd_RefuseRematch();
        FindObjectOfType<GameManager>().ReturnToMainMenu();
	}

    public void ChangeDeckClicked()
	{
        myNetworkPlayer.Cmd_UnreadyForRematch();
        yesButton.interactable = true;
        StartCoroutine(ChangeDecks());
	}

    IEnumerator ChangeDecks()
	{
        deckSelector.Open();
        yield return new WaitUntil(() => deckSelector.isOpen == false);
        if(deckSelector.chosenDeck != null)
		{
            MainMenuSingleton.instance.myDeckName = deckSelector.chosenDeck;
            YesClicked();
        }
	}
}
