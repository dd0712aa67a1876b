/*
 * Persistent settings holder carried across scene loads. The first instance registers itself as
 * the static instance, builds default decks, starts the AI manager and reads four on/off
 * preferences; later copies destroy themselves. It also shows each distinct error text once as a
 * popup and compares dotted four-part version strings.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;

public class MainMenuSingleton : MonoBehaviour
{
    public string myDeckName;
    public string aiDeckName;
    public bool online;
    public bool forcePlayerToBeAI;
    public ErrorMessageScript errorMessagePrefab;
    [System.NonSerialized]
    public string versionNumber;

    public string oldestCompatibleVersion = "0.4.2.1";

    public bool opponentCustomSleevesVisible;
    public bool myCustomSleevesVisibleToOpponent;

    public bool useUnlitShaders;
    public bool useMusic;
    public Material unlitShaderMaterial;

    /// <summary>
    /// Every message already shown; ErrorMessage uses it so each text pops up only once per run.
    /// </summary>
    public List<string> pastErrorMessages = new List<string>();

    public static MainMenuSingleton instance;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
            DeckSavingAndLoading.BuildDefaultDecks(false, true);
            AIManager.Startup();
            // PlayerPrefs stores these flags as ints: only 1 counts as true, and a missing key
            // reads as off.
            opponentCustomSleevesVisible = PlayerPrefs.GetInt("opponentCustomSleevesVisible", 0) == 1;
            myCustomSleevesVisibleToOpponent = PlayerPrefs.GetInt("myCustomSleevesVisibleToOpponent", 0) == 1;
            useUnlitShaders = PlayerPrefs.GetInt("useUnlitShaders", 0) == 1;
            useMusic = PlayerPrefs.GetInt("useMusic", 0) == 1;
        }
        else
        {
            // A later copy removes itself so the first instance and its state stay in place.
            Destroy(this.gameObject);
        }
    }

    public void ErrorMessage(string txt)
    {
        if (!pastErrorMessages.Contains(txt))
        {
            pastErrorMessages.Add(txt);
            ErrorMessageScript newError = Instantiate<ErrorMessageScript>(errorMessagePrefab);
            newError.SetMessage("Error\n" + txt);
            // The popup is parented to the first Canvas found and placed at a fixed screen
            // position.
            Canvas canvas = FindObjectOfType<Canvas>();
            newError.transform.SetParent(canvas.transform);
            newError.transform.position = new Vector3(300, 250, 0);
        }
        // Logged every time, even when the popup is skipped as a repeat.
        Debug.LogWarning(txt);
    }

    public bool VersionIsSameOrNewer(string number, string withNumber)
    {
        try
        {
            int[] requirementNumbers = SplitVersionNumber(withNumber);
            int[] numbers = SplitVersionNumber(number);
            for (int i = 0; i < 4; i++)
            {
                if (numbers[i] < requirementNumbers[i])
                {
                    Debug.Log(number + " is older than " + withNumber);
                    return false;
                }
                else if (numbers[i] > requirementNumbers[i])
                {
                    Debug.Log(number + " is newer than " + withNumber);
                    return true;
                }
            }
        }
        catch
        {
            return false;
        }
        //If all 4 are the same, then they're the same version
        Debug.Log(number + " is the same as " + withNumber);
        return true;
    }

    private int[] SplitVersionNumber(string number)
    {
        // Each part is parsed as a plain integer, so "0.4.10" gives {0, 4, 10}, and a non-numeric
        // part throws FormatException.
        string[] strings = number.Split('.');
        int[] ints = new int[strings.Length];
        for (int i = 0; i < strings.Length; i++)
        {
            ints[i] = int.Parse(strings[i]);
        }
        return ints;
    }
}
