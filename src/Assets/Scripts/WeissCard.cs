using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System;
using System.Linq;

[System.Serializable]
public class WeissCard
{
    public string name;
    public string id;
    public CardColor color = CardColor.Undefined;
    public CardCategory category;
    public int level;
    public int cost;
    public int power;
    public int soul = 1;
    public string text = "";
    public string flavorText = "";
    public bool hasCounter;
    public TriggerIcon trigger;
    public string[] traits ={"","",""};
    public string imageID = "";
    public int backupValue;
    public List<CardEffect> cardEffectList = new List<CardEffect>();
    public int deckLimit = 4;
    public List<string> combos = new List<string>();
    public List<AICardTags> aiTags = new List<AICardTags>();
    public List<string> aiNotes = new List<string>();

    /// <summary>
    /// Set by CopyFrom: clones lists the cards copied from this one, and cloneOf is the card this
    /// one was copied from.
    /// </summary>
    public List<WeissCard> clones = new List<WeissCard>();
    public WeissCard cloneOf = null;

    public FileInfo altImage = null;

    public AnimatedArtworkData animatedArtworkData = null;

    [System.Serializable]
    public class ConditionalTriggerIcon
    {
        public TriggerIcon icon;
        public string condition;
    }

    public ConditionalTriggerIcon conditionalTrigger = null;


    /// <summary>
    /// True if either card's combos names the other by name or by id.
    /// </summary>
    public bool IsComboWith(WeissCard card)
    {
        foreach (string thisCardIdentifier in combos)
        {
            if (thisCardIdentifier == card.name || thisCardIdentifier == card.id)
            {
                return true;
            }
        }
        foreach (string theirCardIdentifier in card.combos)
        {
            if (theirCardIdentifier == name || theirCardIdentifier == id)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Leaves id, imageID, altImage and animatedArtworkData as they were. Lists are new but share
    /// their elements, and the source needs three traits. Each call adds this card to card.clones
    /// again.
    /// </summary>
    public void CopyFrom(WeissCard card)
    {
        aiNotes = new List<string>(card.aiNotes);
        aiTags = new List<AICardTags>(card.aiTags); 
        deckLimit = card.deckLimit; 
        backupValue = card.backupValue;
        cardEffectList = new List<CardEffect>(card.cardEffectList); 
        category = card.category; 
        color = card.color; 
        combos = new List<string>(card.combos); 
        cost = card.cost; 
        flavorText = card.flavorText;
        hasCounter = card.hasCounter; 
        level = card.level; 
        name = card.name; 
        power = card.power;
        soul = card.soul; 
        text = card.text; 
        traits[0] = card.traits[0]; 
        traits[1] = card.traits[1]; 
        traits[2] = card.traits[2];
        trigger = card.trigger;
        conditionalTrigger = card.conditionalTrigger;
        this.cloneOf = card;
        card.clones.Add(this);
    }

    /// <summary>
    /// The same id is enough. Otherwise name, level, power and effects must all match, with effects
    /// matching by reference or element by element.
    /// </summary>
    public bool SameCard(WeissCard card)
    {
        if (card.id == id) return true;
        if (card.name == name && card.level == level && (card.cardEffectList == cardEffectList || (card.cardEffectList != null && cardEffectList != null && card.cardEffectList.SequenceEqual(cardEffectList))) && card.power == power) return true;
        return false;
    }

    public string EnrichenText(string str)
    {
        str = str.Replace("CxCombo", "<color=#FF0000><b>CxCombo</color></b>");
        str = str.Replace("CXCOMBO", "<color=#FF0000><b>CxCombo</color></b>");
        str = str.Replace("Auto:", "<b>Auto:</b>");
        str = str.Replace("Act:", "<b>Act:</b>");
        str = str.Replace("Cont:", "<b>Cont:</b>");
        str = str.Replace("ENCORE", "<b>Encore</b>");
        str = str.Replace("BRAINSTORM", "<b>Brainstorm</b>");
        str = str.Replace("ALARM", "<b>Alarm</b>");
        str = str.Replace("SHIFT", "<b>Shift</b>");
        str = str.Replace("BACKUP", "<b>Backup</b>");
        str = str.Replace("GREAT PERFORMANCE", "<b>Great Performance</b>");
        str = str.Replace("ACCELERATE", "<b>Accelerate</b>");
        str = str.Replace("FORCE", "<b>Force</b>");
        str = str.Replace("SUNDER", "<b>Sunder</b>");
        str = str.Replace("MERGE", "<b>Merge</b>");
        str = str.Replace("RESONATE", "<b>Resonate</b>");
        str = str.Replace("RECOLLECTION", "<b>Recollection</b>");
        str = str.Replace("MEMORY", "<b>Memory</b>");
        str = str.Replace("EXPERIENCE", "<b>Experience</b>");
        str = str.Replace("CHANGE", "<b>Change</b>");
        str = str.Replace("BOND/", "<b>Bond/</b>");
        str = str.Replace("ASSIST", "<b>Assist</b>");
        foreach (string combo in combos)
        {
            // Only combo names in double quotes are bolded, quotes included.
            str = str.Replace("\"" + combo + "\"", "<b>\"" + combo + "\"</b>");
        }

        // Full-width brackets become «», the same form ReplacePointyBraces gives.
        str = str.Replace('《', '«');
        str = str.Replace('》', '»');
        str = CardLibrary.TryTranslatingTraits(str);
        // The <b>, </b> and <color=...> markup added above survives this step, because it skips
        // one-letter names, names with a slash and names starting with color.
        str = ReplacePointyBraces(str);
        return str;
    }

    /// <summary>
    /// Turns leftover &lt;name&gt; into «name»: "a &lt;Music&gt; card" gives "a «Music» card". A
    /// &lt; with no later &gt; ends the scan.
    /// </summary>
    public static string ReplacePointyBraces(string input)
    {
        int startIndex = 0;
        List<string> allElements = new List<string>();
        while (startIndex >= 0)
        {
            startIndex = input.IndexOf('<', startIndex);
            if (startIndex < 0) break;
            int endIndex = input.IndexOf('>', startIndex + 1);
            if (endIndex <= 0) break;
            string subStr = input.Substring(startIndex + 1, endIndex - startIndex - 1);
            if (!subStr.Contains("/") && subStr.Length > 1 && !subStr.StartsWith("color"))
            {
                allElements.Add(subStr);
            }
            startIndex = endIndex + 1;
        }

        foreach (string element in allElements)
        {
            input = input.Replace("<" + element + ">", "«" + element + "»");
        }

        allElements.Clear();

        return input;
    }

}
