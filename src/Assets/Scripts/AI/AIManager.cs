using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

public class AIManager : MonoBehaviour
{
    /// <summary>
    /// Static so one parsed table serves every AIManager; Startup fills it and each Start only
    /// reads it.
    /// </summary>
    public static List<AIDeck> AIDeckList = new List<AIDeck>();

    public TextAsset AIListFile;

    private void Start()
    {
        Player player = GetComponent<Player>();

        MainMenuSingleton mms = FindObjectOfType<MainMenuSingleton>();

        // forcePlayerToBeAI turns any player into an AI; otherwise a player not already marked
        // isAI leaves with no AI component added.
        if (mms && mms.forcePlayerToBeAI)
        {
            player.isAI = true;
        }
        else if (!player.isAI)
        {
            return;
        }

        //determine AI based on deck of this player and give this player that AI
        bool foundFile = false;
        string path = "";
        // This default only matters when a match sets foundFile; without a match the fallback
        // branch runs regardless.
        int versionNumber = 5;

        if (mms)
        {
            string deckToFind = mms.aiDeckName;
            if (!player.isPlayer2)
            {
                deckToFind = mms.myDeckName;
                Debug.Log("Should use player's deck for AI");
            }

            // There is no break, so when several entries match, the last one in file order wins.
            foreach (AIDeck d in AIDeckList)
            {
                if (d.deckName == deckToFind || d.nickName == deckToFind)
                {
                    versionNumber = d.versionNumber;
                    path = d.aiFilePath;
                    foundFile = true;
                }
            }
        }

        // A matched entry whose version is neither 5 nor 6 still falls through to the generic AI.
        if (foundFile && (versionNumber == 5 || versionNumber == 6))
        {
            Debug.Log("The deck was found.");

            if (versionNumber == 5)
            {
                AIVersion5 ai = gameObject.AddComponent<AIVersion5>();
                // path is stored without extension, so a File value of "Foo" reads AIData/Foo.txt;
                // File.ReadAllLines throws if that file is missing.
                ai.AIFileLines = File.ReadAllLines(Application.streamingAssetsPath + "/AIData/" + path + ".txt");
                player.ai = ai;
            }

            if (versionNumber == 6)
            {
                AIVersion6 ai = gameObject.AddComponent<AIVersion6>();
                ai.AIFileLines = File.ReadAllLines(Application.streamingAssetsPath + "/AIData/" + path + ".txt");
                player.ai = ai;
            }
        }
        else
        {
            Debug.LogWarning("Fallback to generic AI");
            AI ai = gameObject.AddComponent<AI>();
            player.ai = ai;
        }
    }
 
    public static void Startup()
    {
        if (File.Exists(Application.streamingAssetsPath + "/AIData/AIList.txt"))
        {
            string[] lines = File.ReadAllLines(Application.streamingAssetsPath + "/AIData/AIList.txt");
            AIDeck currentDeck = null;

            // Cleared first so that calling Startup again rebuilds the table instead of appending
            // duplicates.
            AIDeckList.Clear();
            for (int i = 0; i < lines.Length; i++)
            {
                //format comment out
                string trim = Regex.Split(lines[i], "//")[0].Trim();

                //split into the command and its parameter at the first space
                if (trim.Contains(" "))
                {
                    // Example: "Deck My Deck" gives command "Deck" and param "My Deck"; a line
                    // with no space, such as an empty one, is ignored.
                    string command = trim.Substring(0, trim.IndexOf(' '));
                    string param = trim.Substring(trim.IndexOf(' ')).Trim();

                    if (command == "Deck")
                    {
                        // Name, File and Version lines apply to the most recent Deck line, so each
                        // must come after one.
                        currentDeck = new AIDeck();
                        currentDeck.deckName = param;
                        AIDeckList.Add(currentDeck);
                    }

                    if (command == "Name")
                    {
                        currentDeck.nickName = param;
                    }

                    if (command == "File")
                    {
                        currentDeck.aiFilePath = param;
                    }

                    if (command == "Version")
                    {
                        // int.Parse throws on a non-integer Version value.
                        currentDeck.versionNumber = int.Parse(param);
                    }
                }
            }
        }
    }

    public class AIDeck
    {
        public int versionNumber;
        public string aiFilePath;
        public string deckName;
        public string nickName;

    }
}
