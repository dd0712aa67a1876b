/*
 * Main menu controller. On Start it fills the player and AI deck dropdowns, restores the last
 * choices kept in MainMenuSingleton, and tears down any network state left from an earlier
 * session. Game-mode buttons set the online flag and run a coroutine that opens the deck selector,
 * waits for it to close, and loads the next scene only if a deck was chosen. canClickButtons
 * blocks the other mode buttons while that coroutine runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using Mirror;

public class MainMenuNew : MonoBehaviour
{
    private MainMenuSingleton singleton;

    public string versionNumber;

    /// <summary>
    /// Cleared when a deck-selection coroutine starts, and restored only if the selector closes
    /// without a choice.
    /// </summary>
    private bool canClickButtons = true;

    public TMP_Dropdown playerDeckChoice;
    public TMP_Dropdown aiDeckChoice;
    public GameObject aiDeckText;
    public GameObject creditsWindow;

    public TMP_Text versionNumberText;

    public DeckSelector deckSelector;

    // Start is called before the first frame update
    void Start()
    {
        singleton = FindObjectOfType<MainMenuSingleton>();
        versionNumberText.text = "Version " + versionNumber;
        // Copied to the singleton, which survives scene loads, so the version is still available
        // after this menu scene is gone.
        singleton.versionNumber = versionNumber;
        CardLibrary.Setup();

        aiDeckText.SetActive(false);
        aiDeckChoice.gameObject.SetActive(false);

        CardLibrary.UnloadAllTextures();

        List<string> decks = DeckSavingAndLoading.GetDeckList();
        List<string> aiDecks = new List<string>();
        foreach (AIManager.AIDeck deck in AIManager.AIDeckList)
        {
            aiDecks.Add(deck.deckName);
        }

        playerDeckChoice.ClearOptions();
        playerDeckChoice.AddOptions(decks);

        aiDeckChoice.ClearOptions();
        aiDeckChoice.AddOptions(aiDecks);

        // When coming back from an online game, client and server are shut down and the old
        // NetworkManager object is destroyed, so no earlier session's manager stays alive in the
        // menu.
        if (NetworkClient.active)
        {
            NetworkClient.Shutdown();
        }
        if (NetworkServer.active)
        {
            NetworkServer.Shutdown();
        }

        NetworkManager oldManager = FindObjectOfType<NetworkManager>();
        if (oldManager)
        {
            Destroy(oldManager.gameObject);
        }

        MainMenuSingleton menuSingleton = MainMenuSingleton.instance;
        // SetValueWithoutNotify restores the saved choice without raising the dropdown's change
        // event. An unknown AI deck name falls back to the first entry, while an unknown player
        // deck name leaves the player dropdown as AddOptions set it.
        if (decks.Contains(menuSingleton.myDeckName))
        {
            playerDeckChoice.SetValueWithoutNotify(decks.IndexOf(menuSingleton.myDeckName));
        }
        if (aiDecks.Contains(menuSingleton.aiDeckName))
        {
            aiDeckChoice.SetValueWithoutNotify(aiDecks.IndexOf(menuSingleton.aiDeckName));
        }
        else
        {
            aiDeckChoice.SetValueWithoutNotify(0);
        }
        if (deckSelector)
        {
            deckSelector.gameObject.SetActive(false);
        }
    }

    public void QuitGameButtonClicked()
    {
        Application.Quit();
    }

    public void VSComputerButtonClicked()
    {
        if (canClickButtons)
        {
            MainMenuSingleton.instance.online = false;

            // Guards against an empty AI deck list, where indexing options would throw.
            if (aiDeckChoice.options.Count > 0)
            {
                singleton.aiDeckName = aiDeckChoice.options[aiDeckChoice.value].text;
            }

            canClickButtons = false;
            aiDeckText.SetActive(true);
            aiDeckChoice.gameObject.SetActive(true);
            // The AI deck dropdown stays visible during deck selection so it can still be changed;
            // SelectDeckForGame hides it again once the selector closes.
            StartCoroutine(SelectDeckForGame("Duel"));
        }
    }

    public void DeckEditorButtonClicked()
    {
        if (canClickButtons)
        {
            MainMenuSingleton.instance.online = false;
            SceneManager.LoadScene("DeckEditorRedo");
        }
    }

    public void OnlineButtonClicked()
    {
        if (canClickButtons)
        {
            canClickButtons = false;
            MainMenuSingleton.instance.online = true;
            StartCoroutine(SelectDeckForGame("OnlineEntry"));
        }
    }

    public void SteamButtonClicked()
    {
        if (canClickButtons)
        {
            canClickButtons = false;
            MainMenuSingleton.instance.online = true;
            StartCoroutine(SelectDeckForGame("SteamEntry"));
        }
    }

    IEnumerator SelectDeckForGame(string nextSceneName)
    {
        deckSelector.Open();

        // An empty saved name skips the preselection.
        if (MainMenuSingleton.instance.myDeckName != "")
        {
            deckSelector.SelectLastPlayedDeck(MainMenuSingleton.instance.myDeckName);
        }

        // Suspends until the selector reports closed. A null chosenDeck means it closed without a
        // choice, so the buttons are re-enabled instead of loading a scene.
        yield return new WaitUntil(() => !deckSelector.isOpen);

        aiDeckText.SetActive(false);
        aiDeckChoice.gameObject.SetActive(false);
        if (deckSelector.chosenDeck != null)
        {
            MainMenuSingleton.instance.myDeckName = deckSelector.chosenDeck;
            SceneManager.LoadScene(nextSceneName);
        }
        else
        {
            canClickButtons = true;
        }
    }

    public void CreditsButtonClicked()
    {
        creditsWindow.SetActive(!creditsWindow.activeSelf);
    }

    public void SettingsButtonClicked()
    {
        SceneManager.LoadScene("Options");
    }

    public void AIDropdownValueChanged()
    {
        if (aiDeckChoice.options.Count > 0)
        {
            singleton.aiDeckName = aiDeckChoice.options[aiDeckChoice.value].text;
        }
    }
}
