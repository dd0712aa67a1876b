/*
 * Saves, loads, imports, exports, lists, sorts and validates decks. Saved decks live in
 * PlayerPrefs under "Deck_", "Date_" and "Sleeve_" keys built from the deck name, and "DeckNames"
 * holds every saved name, each followed by '|'. Text files in the streaming-assets Decks folder
 * hold one card id per line, and DefaultDecks seeds PlayerPrefs through BuildDefaultDecks. Card
 * ids are resolved through CardLibrary.CheckID and CardLibrary.FindCard, and ids that cannot be
 * found are logged and left out.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using System;
using System.Linq;

public static class DeckSavingAndLoading
{
    public static List<WeissCard> LoadDeck(string name)
    {
        List<WeissCard> cardList = new List<WeissCard>();
        // Each stored id ends with '|', so "A|B|" splits into "A", "B" and a trailing empty
        // string, which the check below skips.
        string[] ids = PlayerPrefs.GetString("Deck_" + name).Split('|');
        for (int i = 0; i < ids.Length; i++)
        {
            if (ids[i] != "")
            {
                string newID = CardLibrary.CheckID(ids[i]);
                WeissCard card = CardLibrary.FindCard(newID, false, true);
                if (card != null)
                {
                    // Unknown ids are dropped, so the list can hold fewer cards than were saved.
                    cardList.Add(card);
                } else
                {
                    Debug.Log("Card not found " + newID);
                }
            }
        }
        return cardList;
    }

    public static string GetSleeveName(string name)
    {
        return PlayerPrefs.GetString("Sleeve_" + name, "");
    }

    public static string GetDeckFileString(string name)
    {
        string s = "";
        string[] ids = PlayerPrefs.GetString("Deck_" + name).Split('|');
        for (int i = 0; i < ids.Length; i++)
        {
            if (ids[i] != "")
            {
                // Unlike LoadDeck, the raw stored id is looked up without CheckID. The resolved
                // card's id is written, which may differ from the stored one.
                WeissCard card = CardLibrary.FindCard(ids[i], true, true);
                if (card != null)
                {
                    s += card.id + "\n";
                } else
                {
                    Debug.Log("Card not found " + ids[i]);
                }
            }
        }
        return s;
    }

    public static List<string> GetCardIDList(string name)
    {
        List<string> ids = new List<string>();
        string[] splitIDs = PlayerPrefs.GetString("Deck_" + name).Split('|');
        for (int i = 0; i < splitIDs.Length; i++)
        {
            if (splitIDs[i] != "")
            {
                ids.Add(splitIDs[i]);
            }
        }
        return ids;
    }

    /// <summary>
    /// Deck names are used inside keys and the '|'-delimited name list, so callers should pass
    /// names that ValidateName accepts.
    /// </summary>
    public static void SaveDeck(string name, List<WeissCard> cards, string sleeveFileName)
    {
        string key = "Deck_" + name;
        string idList = "";
        foreach (WeissCard c in cards)
        {
            idList += c.id + "|";
        }
        PlayerPrefs.SetString(key, idList);

        string storedNames = PlayerPrefs.GetString("DeckNames");
        // A leading '|' is added so that only whole names match. For stored names "AB|", saving
        // "B" searches "|AB|" for "|B|", finds nothing and appends "B|".
        if (("|" + storedNames).IndexOf("|" + name + "|") < 0)
        {
            storedNames += name + "|";
            PlayerPrefs.SetString("DeckNames", storedNames);
        }
        // The two spaces between time and date are the separator that ConvertDateStringBackToTime
        // splits on.
        PlayerPrefs.SetString("Date_" + name, DateTime.Now.ToString("HH:mm") + "  " + DateTime.Now.ToString("MM/dd/yyyy"));
        PlayerPrefs.SetString("Sleeve_" + name, sleeveFileName);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Write failures are caught and shown rather than thrown, so callers get no signal that the
    /// export failed.
    /// </summary>
    public static void ExportDeck(string name, List<string> cardIDs)
    {
        string fileText = "";
        foreach (string cardID in cardIDs)
        {
            fileText += cardID + "\n";
        }
        string path = Application.streamingAssetsPath + "/Decks/";
        try
        {
            File.WriteAllText(path + name + ".txt", fileText);
        } catch (Exception e)
        {
            Debug.LogError(e.ToString());
            if (MainMenuSingleton.instance)
            {
                MainMenuSingleton.instance.ErrorMessage("Export error.\n" + e.ToString());
            }
        }
    }

    /// <summary>
    /// The name must include its extension, as GetImportList returns it. The result is null if the
    /// file is missing and empty if it has fewer than 50 non-blank lines. Otherwise only the first
    /// 50 lines are read.
    /// </summary>
    public static List<WeissCard> ImportDeck(string name)
    {
        string path = Application.streamingAssetsPath + "/Decks/";
        List<WeissCard> cardList = new List<WeissCard>();
        if (File.Exists(path + name))
        {
            string[] ids = File.ReadAllLines(path + name).Where(line => line.Trim() != "").ToArray();
            if (ids.Length >= 50)
            {
                for (int i = 0; i < 50; i++)
                {
                    string newID = CardLibrary.CheckID(ids[i].Trim());
                    WeissCard card = CardLibrary.FindCard(newID, false, true);
                    if (card != null)
                    {
                        cardList.Add(card);
                    } else
                    {
                        Debug.Log("Card not found " + newID);
                    }
                }
            }
        } else
        {
            return null;
        }
        return cardList;
    }

    public static List<WeissCard> ImportDeckFromText(string text, out string errors)
    {
        string[] splitText = Regex.Split(text, "\n");
        errors = "";
        List<WeissCard> cardList = new List<WeissCard>();
        foreach (string t in splitText)
        {
            if (t.Trim() != "")
            {
                WeissCard card = CardLibrary.FindCard(CardLibrary.CheckID(t.Trim()), false, true);
                if (card != null)
                {
                    cardList.Add(card);
                }
                else
                {
                    // The value is overwritten, not appended, so only the last id that was not
                    // found is reported.
                    errors = "Card not found: " + t.Trim();
                }
            }

        }
        return cardList;
    }

    /// <summary>
    /// Build a deck by loading an Encore text export.
    /// </summary>
    public static List<WeissCard> ImportEncoreDecks(string text, out string error)
    {
        string[] splitText = Regex.Split(text, "\n");
        error = "";
        List<WeissCard> cardList = new List<WeissCard>();
        foreach (string t in splitText)
        {

            if (t.Contains("/") && t.Contains("-")) // Ignore deck names, simply search for cards that are codes. When we reach a code (requires "/" and "-"), add it.
            {
                string[] splitColumns = Regex.Split(t, "\t");
                // Column 0 is the card code and column 1 the copy count. A row whose count does
                // not parse as an int adds nothing.
                if (splitColumns.Length >= 2) //This is the total count column, which exists if it's an actual deck list.
                {
                    string cardID = CardLibrary.CheckID(splitColumns[0]);
                    WeissCard card = CardLibrary.FindCard(cardID, false, true);
                    if (card == null)
                    {
                        // Falls back to alternate spellings of the code, taking the first one that
                        // resolves.
                        List<string> idsToCheck = GetIDListToCheck(cardID);
                        foreach(string c in idsToCheck)
                        {
                            Debug.Log("checking for " + c);
                            card = CardLibrary.FindCard(c, false, true);
                            if (card != null)
                            {
                                break;
                            }
                        }
                    }
                    int totalAmount;
                    if (card != null && int.TryParse(splitColumns[1], out totalAmount))
                    {
                        for (int j = 0; j < totalAmount; j++)
                        {
                            cardList.Add(card);
                        }
                    }
                }
            }
        }
        return cardList;
    }

    /// <summary>
    /// For "XX/Y01-E001" the suffix loses its first 'E', giving "001". The candidates are
    /// "XX/Y01-001", "XX/Y01x-E001" and "XX/Y01x-001". For "XX/Y01-P05" an 'E' is inserted after
    /// the P, giving "XX/Y01-PE05", "XX/Y01x-P05" and "XX/Y01x-PE05".
    /// </summary>
    static List<string> GetIDListToCheck(string cardID)
    {
        // First, split the ID into card name and suffix. If we can't do this, just return an empty list.
        List<string> ids = new List<string>();
        int suffixIndex = cardID.LastIndexOf('-');
        // A code with no '-' or one that starts with '-' gives no candidates.
        if (suffixIndex > 0)
        {
            string id = cardID.Substring(0, suffixIndex);
            string suffix = cardID.Substring(suffixIndex + 1);

            if (id.IndexOf('-') >= 0)
            {
                // Only the first '-' inside the prefix is removed.
                id = id.Remove(id.IndexOf('-'), 1);
            }
            string encoreSuffix;
            if (suffix.IndexOf('E') >= 0)
            {
                encoreSuffix = suffix.Remove(suffix.IndexOf('E'), 1);
            }
            else
            {
                if (suffix.StartsWith("P") || suffix.StartsWith("T"))
                {
                    encoreSuffix = suffix.Insert(1, "E"); //insert E after the first character
                }
                else
                {
                    encoreSuffix = suffix.Insert(0, "E");
                }
            }
            ids.Add(id + "-" + encoreSuffix);
            ids.Add(id + "x-" + suffix);
            ids.Add(id + "x-" + encoreSuffix);
        }

        return ids;
    }

    /// <summary>
    /// Filled by BuildDefaultDecks and used by SortDeckNamesByDate to rank decks.
    /// </summary>
    public static List<string> DefaultDeckNames = new List<string>();

    /// <summary>
    /// Returns file names with their ".txt" extension, in the form ImportDeck expects. A missing
    /// folder gives an empty list.
    /// </summary>
    public static List<string> GetImportList()
    {
        string path = Application.streamingAssetsPath + "/Decks";
        List<string> files = new List<string>();
        DirectoryInfo dir = new DirectoryInfo(path);
        if (dir.Exists)
        {
            foreach(FileInfo file in dir.GetFiles())
            {
                if (file.Extension == ".txt")
                {
                    files.Add(file.Name);
                }
            }
        }
        return files;
    }

    public static void DeleteDeck(string name)
    {
        PlayerPrefs.DeleteKey("Deck_" + name);
        PlayerPrefs.DeleteKey("Date_" + name);
        PlayerPrefs.DeleteKey("Sleeve_" + name);
        // Removes a middle or last entry: "A|B|C|" becomes "A|C|". The first entry has no leading
        // '|', so the check below handles it. "A|B|" becomes "|B|", and the empty leading entry is
        // skipped by every reader.
        string storedNames = PlayerPrefs.GetString("DeckNames").Replace("|" + name + "|", "|");
        if (storedNames.StartsWith(name + "|"))
        {
            storedNames = storedNames.Substring(name.Length);
        }
        PlayerPrefs.SetString("DeckNames", storedNames);
        Debug.Log("Delete Done");
        PlayerPrefs.Save();
    }

    public static List<string> GetDeckList()
    {
        List<string> deckNames = new List<string>();
        string[] allDeckNames = PlayerPrefs.GetString("DeckNames").Split('|');
        for (int i = 0; i < allDeckNames.Length; i++)
        {
            // Names whose Deck_ key no longer exists are skipped.
            if (allDeckNames[i] != "" && PlayerPrefs.HasKey("Deck_" + allDeckNames[i]))
            {
                deckNames.Add(allDeckNames[i]);
            }
        }
        SortDeckNamesByDate(deckNames);
        return deckNames;
    }

    public static bool DeckNameReserved(string name)
    {
        return false;
    }
    
    /// <summary>
    /// Rejects '|' because it separates the stored ids and names, '\n' because exported files hold
    /// one id per line, and '\t' because Encore rows are tab-separated.
    /// </summary>
    public static bool ValidateName(string name)
    {
        if (name.Contains("|"))
        {
            return false;
        }
        if (name.Contains("\n"))
        {
            return false;
        }
        if (name.Contains("\t"))
        {
            return false;
        }
        return true;
    }

    public static string GetDate(string deckName)
    {
        return PlayerPrefs.GetString("Date_" + deckName);
    }

    public static void BuildDefaultDecks(bool overrideChanges, bool overrideAI)
    {
        Debug.Log("Loading Default Decks");
        DirectoryInfo dir = new DirectoryInfo(Application.streamingAssetsPath + "/DefaultDecks");
        if (dir.Exists)
        {
            foreach (FileInfo file in dir.GetFiles())
            {
                if (file.Extension == ".txt")
                {
                    // Removes the 4-character ".txt" extension.
                    string deckName = file.Name.Substring(0, file.Name.Length - 4);
                    DefaultDeckNames.Add(deckName);
                    if (deckName != "")
                    {
                        // Since & binds tighter than ||, this reads overrideChanges || not yet
                        // saved || (AI deck & overrideAI). The file is written only in those
                        // cases.
                        if (overrideChanges || !GetDeckList().Contains(deckName) || (deckName.StartsWith("AI_")) & overrideAI)
                        {
                            string key = "Deck_" + deckName;
                            string[] ids = File.ReadAllLines(file.FullName);
                            string idList = "";
                            foreach(string id in ids)
                            {
                                // A blank line in the file becomes an empty entry, which every
                                // loader skips. No sleeve is stored for these decks.
                                idList += id.Trim() + "|";
                            }
                            PlayerPrefs.SetString(key, idList);

                            string storedNames = PlayerPrefs.GetString("DeckNames");
                            if (("|" + storedNames).IndexOf("|" + deckName + "|") < 0)
                            {
                                storedNames += deckName + "|";
                                PlayerPrefs.SetString("DeckNames", storedNames);
                            }
                            PlayerPrefs.SetString("Date_" + deckName, DateTime.Now.ToString("HH:mm") + "  " + DateTime.Now.ToString("MM/dd/yyyy"));
                        }
                    }
                }
            }
        }
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Convert a string time constructed in SaveDeck back to a DateTime object for sorting.
    /// </summary>
    public static DateTime ConvertDateStringBackToTime(string date)
    {
        // Expects the "HH:mm  MM/dd/yyyy" string from SaveDeck. If a part fails to parse, the
        // default DateTime's fields are used, so that part becomes year 1, January 1 or midnight.
        string[] dates = Regex.Split(date, "  ");
        string time = dates[0];
        string dateOnly = dates[1];
        DateTime.TryParse(time, out DateTime parsedTime);
        DateTime.TryParse(dateOnly, out DateTime parsedDate);
        DateTime combined = new DateTime(parsedDate.Year, parsedDate.Month, parsedDate.Day, parsedTime.Hour, parsedTime.Minute, 0);

        return combined;
    }

    /// <summary>
    /// Sort a list of deck names by the date they were last modified, and also by whether they're a default deck.
    /// </summary>
    public static void SortDeckNamesByDate(List<string> names)
    {
        // Non-default decks get key 1 and defaults get key 0, so sorting in descending order puts
        // the player's own decks first. Within each group the newest comes first. ToArray takes a
        // copy before the query runs, because the list is cleared before the query is enumerated.
        IOrderedEnumerable<string> result = names.ToArray().OrderByDescending(name => DefaultDeckNames.Contains(name) ? 0 : 1).ThenByDescending(name => ConvertDateStringBackToTime(GetDate(name)));
        names.Clear();
        foreach(string str in result)
        {
            names.Add(str);
        }
    }

    /// <summary>
    /// Test whether a set of cards constitutes a legal deck.
    /// </summary>
    public static bool DeckIsLegal(List<WeissCard> cards)
    {
        if (cards.Count != 50)
        {
            return false;
        }
        
        List<string> names = new List<string>();
        List<int> nameCounters = new List<int>();
        foreach (WeissCard card in cards)
        {
            if (names.Contains(card.name))
            {
                // Copies are counted by card name, not by id. With a deckLimit of 4, the fifth
                // copy makes the deck illegal.
                nameCounters[names.IndexOf(card.name)]++;
                if (nameCounters[names.IndexOf(card.name)] > card.deckLimit)
                {
                    return false;  // Too many copies of a card
                }
            }
            else
            {
                names.Add(card.name);
                nameCounters.Add(1);
            }
        }

        int climaxes = 0;
        foreach (WeissCard card in cards)
        {
            if (card.category == CardCategory.Climax)
            {
                climaxes++;
            }
        }

        // A legal deck has exactly 50 cards, no name above its deckLimit and at most 8 climaxes.
        if (climaxes > 8)
        {
            return false;
        }

        return true;
    }
}
