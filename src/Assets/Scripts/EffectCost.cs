/*
 * Parses a cost text into a linked chain of EffectCost nodes and answers questions about that
 * chain. A parsed chain starts with a zero Stock head, whose value1 takes a leading integer if
 * there is one, and its and links lead through each parsed cost. Text after " OR " becomes
 * separate chains in the head's orOptions, while "&&&" splits the text into parts parsed on their
 * own and appended one after another. OnlyResting, CountRests and GetResonates walk the and links
 * from the node they are called on. Errors inside the word loop are caught and reported through
 * ErrorMessage, and parsing returns the chain built so far.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class EffectCost
{
    public CostType costType;
    /// <summary>
    /// Meaning depends on costType: a card count for most costs, a GameLocation as int for
    /// SendSelf, SendClimax, SendMarker and the source of SendFromLocationToLocation, and the
    /// amount on a Stock head.
    /// </summary>
    public int value1;
    /// <summary>
    /// Location as int for the count-and-location costs, and the destination for
    /// SendFromLocationToLocation.
    /// </summary>
    public int value2;
    public CardRequirement requirement;
    /// <summary>
    /// Next node of the chain; the query methods walk these links until null.
    /// </summary>
    public EffectCost and;
    /// <summary>
    /// Used only by SendFromLocationToLocation: value3 holds the card count and value4 the parsed
    /// boolean as 1 or 0.
    /// </summary>
    public int value3;
    public int value4;
    /// <summary>
    /// Alternatives parsed from each piece after " OR "; filled only on a chain's head.
    /// </summary>
    public List<EffectCost> orOptions = new List<EffectCost>();

    public EffectCost(CostType costType, int value = 1, CardRequirement requirement = null)
    {
        this.costType = costType;
        this.value1 = value;
        this.requirement = requirement;
    }

    /// <summary>
    /// Walks and links to the tail, capped at 200 steps so a cyclic chain cannot hang; at the cap
    /// it returns whatever node was reached.
    /// </summary>
    EffectCost lastItem()
    {
        EffectCost current = this;
        for (int loopProtection = 200; current.and != null && loopProtection > 0; current = current.and, loopProtection--) { }

        return current;
    }

    public static EffectCost ParseCost(string text, string errorData = "")
    {
        // Head placeholder: a zero Stock cost, which OnlyResting accepts as no real cost.
        EffectCost currentCost = new EffectCost(CostType.Stock, 0);
        EffectCost costHead = currentCost;
        // The newline keeps the caller's context on its own line in every error message.
        if (errorData != "") errorData = "\n" + errorData;
        
        

        // Example: "RestSelf &&& Discard 1 Any" gives Stock 0, Stock 0, RestSelf, Stock 0, Discard
        // 1, because each part brings its own zero Stock head. Parts are parsed with empty
        // errorData.
        if (text.Contains("&&&"))
        { 
            string[] programs = Regex.Split(text, "&&&"); 
            for (int j = 0; j < programs.Length; j++)
            {
                currentCost.and = ParseCost(programs[j].Trim(), "");
                // Moves to the tail of the chain just appended, so the next part attaches after it
                // rather than replacing it.
                currentCost = currentCost.lastItem();
            }
            return costHead;
        }
        // Only the first option stays in this chain; with "&&&" present this step runs inside each
        // part instead.
        if (text.Contains(" OR "))
        {
            string[] options = Regex.Split(text, " OR ");
            
            for (int i = 1; i < options.Length; i++)
            {
                currentCost.orOptions.Add(ParseCost(options[i].Trim()));
            }
            text = options[0].Trim();
        }
        
        // Whitespace-only text gives a fresh zero Stock node instead of costHead.
        if (text.Trim() == "") return new EffectCost(CostType.Stock, 0);
        string[] wordArray = Regex.Split(text.Trim(), "\\s+");
        
        int argIndicator = 0;
        

        // A leading number becomes the head's Stock amount; "2 RestSelf" gives a Stock 2 head
        // followed by a RestSelf node.
        if (int.TryParse(wordArray[0], out int number))
        {
            currentCost.value1 = number;
            argIndicator++;
        }

        // Each case skips its own parameters by advancing argIndicator, and the increment at the
        // bottom of the loop skips the keyword itself.
        while (argIndicator < wordArray.Length)
        {
            try
            {
                CostType costType = CostType.Undefined;
                // Matching ignores case; on failure TryParse overwrites costType with CostType's
                // zero value, and a purely numeric word parses as that enum value.
                Enum.TryParse<CostType>(wordArray[argIndicator], true, out costType);
                
                
                
                
                switch (costType)
                {
                    //simple costs (1)
                    case CostType.RestSelf:
                    case CostType.Clock:
                    case CostType.ClockToBottom:
                    case CostType.StockClock:
                    case CostType.HandStock:
                    case CostType.ExchangeStandingWithThis:
                    case CostType.FlipSelfFaceDown:
                        // Appends a node and moves to it so the next cost attaches after it;
                        // value1 keeps the constructor default of 1.
                        currentCost.and = new EffectCost(costType);
                        currentCost = currentCost.and;
                        break;
                    //Simple Location Costs {Location}
                    case CostType.SendSelf:
                    case CostType.SendClimax:
                    case CostType.SendMarker:
                        currentCost.and = new EffectCost(costType);
                        currentCost = currentCost.and;
                        // The next word must be a GameLocation, such as "SendSelf WaitingRoom"; if
                        // it is not, the node falls back to WaitingRoom and parsing stops.
                        if (Enum.TryParse<GameLocation>(wordArray[argIndicator + 1], true, out var loc)) { currentCost.value1 = (int)loc; }
                        else { ErrorMessage(costType + " cost parameter must be [Location]" + errorData); currentCost.value1 = (int)GameLocation.WaitingRoom; return costHead; }
                        argIndicator++;
                        break;

                    //Simple Int Costs (ignored)
                    case CostType.ShuffleCharacter:
                    case CostType.ShuffleNonClimax:
                        currentCost.and = new EffectCost(costType);
                        currentCost = currentCost.and;
                        // The integer parameter lands in value1; a non-integer reports an error
                        // and stops parsing.
                        if (int.TryParse(wordArray[argIndicator + 1], out currentCost.value1)) { }
                        else { ErrorMessage(costType + " cost parameter must be [Int]" + errorData); return costHead; }
                        argIndicator++;
                        break;

                    //Complex (Card Count) & (Requirement) Costs Int Requirement
                    case CostType.Discard:
                    case CostType.Rest:
                    case CostType.MarkerOtherUnderThis:
                    case CostType.MarkerFromMemory:
                    case CostType.MarkerFromWaitingRoom:
                    case CostType.ShuffleFromWaitingRoom:
                    case CostType.SendFromMemoryToWaitingRoom:
                        currentCost.and = new EffectCost(costType);
                        currentCost = currentCost.and;
                        if (int.TryParse(wordArray[argIndicator + 1], out currentCost.value1)) { }
                        else { ErrorMessage(costType + " cost parameters must be [Int] [Requirement]" + errorData); return costHead; }
                        // Only the exact, case-sensitive word "Any" means no requirement and lets
                        // parsing go on, so "Discard 2 Any RestSelf" gives Discard 2 then
                        // RestSelf. Any other word starts a requirement made of every remaining
                        // word, and the method returns, so a requirement must end the text.
                        if (wordArray[argIndicator + 2] == "Any") currentCost.requirement = null;
                        else
                        {
                            string remaining = "";
                            for(int i = argIndicator + 2; i < wordArray.Length; i++)
                            {
                                remaining += (wordArray[i] + " ");
                            }
                            currentCost.requirement = new CardRequirement(remaining.Trim()); return costHead;
                        }
                        // Skips the count and "Any".
                        argIndicator += 2;
                        break;
                    //Complex (Requirement) Costs Requirement
                    case CostType.HandClock:
                    case CostType.MarkerSelfUnderOther:
                        currentCost.and = new EffectCost(costType);
                        currentCost = currentCost.and;
                        // These costs always take one card; only a requirement is read, starting
                        // at the next word.
                        currentCost.value1 = 1;
                        if (wordArray[argIndicator + 1] == "Any") currentCost.requirement = null;
                        else
                        {
                            string remaining = "";
                            for (int i = argIndicator + 1; i < wordArray.Length; i++)
                            {
                                remaining += (wordArray[i] + " ");
                            }
                            currentCost.requirement = new CardRequirement(remaining.Trim()); return costHead;
                        }
                        argIndicator++;
                        break;

                    //Complex Yank Int Location Requirement
                    case CostType.SendOther:
                    case CostType.SendToBottom: 
                    case CostType.SendFromWaitingRoom:
                    case CostType.SendFromWaitingRoomToBottom:
                    case CostType.SendFromHand:
                    case CostType.FlipCardsFaceDown:
                        currentCost.and = new EffectCost(costType);
                        currentCost = currentCost.and;
                        // Order is count, location into value2, then requirement; "SendFromHand 1
                        // WaitingRoom Any" gives value1 1 and value2 WaitingRoom, then parsing
                        // continues.
                        if (int.TryParse(wordArray[argIndicator + 1], out currentCost.value1)) { }
                        else { ErrorMessage(costType + " cost parameters must be [Int] [Location] [Requirement]" + errorData); return costHead; }
                        if (Enum.TryParse<GameLocation>(wordArray[argIndicator + 2], true, out var loc2)) { currentCost.value2 = (int)loc2; }
                        else { ErrorMessage(costType + " cost parameters must be [Int] [Location] [Requirement]" + errorData); return costHead; }
                        if (wordArray[argIndicator + 3] == "Any") currentCost.requirement = null;
                        else
                        {
                            string remaining = "";
                            for(int i = argIndicator + 3; i < wordArray.Length; i++)
                            {
                                remaining += wordArray[i] + " ";
                            }
                            currentCost.requirement = new CardRequirement(remaining.Trim()); return costHead;
                        }
                        argIndicator += 3;
                        break;
                    //Complex Int Location
                    case CostType.FlipCardsFaceUp:
                    case CostType.SendMarkers:
                        currentCost.and = new EffectCost(costType);
                        currentCost = currentCost.and;
                        // No requirement is read; "SendMarkers 2 WaitingRoom" sets value1 2 and
                        // value2 WaitingRoom and uses three words.
                        if (int.TryParse(wordArray[argIndicator + 1], out currentCost.value1)) { }
                        else { ErrorMessage(costType + " cost parameters must be [Int] [Location]" + errorData); return costHead; }
                        if (Enum.TryParse<GameLocation>(wordArray[argIndicator + 2], true, out var loc3)) { currentCost.value2 = (int)loc3; }
                        else { ErrorMessage(costType + " cost parameters must be [Int] [Location]" + errorData); return costHead; }
                        argIndicator += 2;
                        break;
                    //Resonate (Name)
                    case CostType.Resonate:
                        currentCost.and = new EffectCost(costType);
                        currentCost = currentCost.and;
                        // Every word after the keyword forms the name, wrapped in a NameEquals
                        // requirement that GetResonates later strips off; nothing after it is
                        // parsed as a cost.
                        currentCost.value1 = 1;
                        string name = "";
                        for(int i = argIndicator + 1; i < wordArray.Length; i++)
                        {
                            name = name + wordArray[i] + " ";
                        }
                        currentCost.requirement = new CardRequirement("NameEquals "+name.Trim());
                        return costHead;
                    case CostType.SendFromLocationToLocation:
                        currentCost.and = new EffectCost(costType);
                        currentCost = currentCost.and;
                        // Fills value1 with the source and value2 with the destination, then
                        // value3 with the count and value4 with the flag.
                        if (Enum.TryParse<GameLocation>(wordArray[argIndicator + 1], true, out var locFROM)) { currentCost.value1 = (int)locFROM; }
                        else { ErrorMessage(costType + " cost parameters must be [Location] [Location] [Int] [Bool] [Requirement]" + errorData); return costHead; }
                        if (Enum.TryParse<GameLocation>(wordArray[argIndicator + 2], true, out var locTO)) { currentCost.value2 = (int)locTO; }
                        else { ErrorMessage(costType + " cost parameters must be [Location] [Location] [Int] [Bool] [Requirement]" + errorData); return costHead; }
                        if (int.TryParse(wordArray[argIndicator + 3], out var totalInt)) { currentCost.value3 = totalInt; }
                        else { ErrorMessage(costType + " cost parameters must be [Location] [Location] [Int] [Bool] [Requirement]" + errorData); return costHead; }
                        // Accepts true or false in any case, or 1 or 0, and stores 1 or 0.
                        if (wordArray[argIndicator + 4].ToLower() == "true" || wordArray[argIndicator + 4] == "1") { currentCost.value4 = 1; }
                        else if (wordArray[argIndicator + 4].ToLower() == "false" || wordArray[argIndicator + 4] == "0") { currentCost.value4 = 0; }
                        else { ErrorMessage(costType + " cost parameters must be [Location] [Location] [Int] [Bool] [Requirement]" + errorData); return costHead; }
                        string requirement = "";
                        for(int i = argIndicator + 5; i < wordArray.Length; i++) { requirement += wordArray[i]+" "; }
                        // With no trailing words the requirement becomes "Any" and is still stored
                        // as a CardRequirement, not null, and parsing continues; trailing words
                        // use up the rest of the text and the method returns.
                        if (requirement == "") requirement = "Any";
                        currentCost.requirement = new CardRequirement(requirement.Trim());
                        if (requirement != "Any") return costHead;
                        
                        // Skips both locations, the count and the flag; requirement words need no
                        // skipping because their presence already returned.
                        argIndicator += 5;
                        break;




                    // Unknown word: reports it and moves on without adding a node.
                    default:
                        ErrorMessage("Cannot parse cost \"" + text + "\" because " + wordArray[argIndicator] + " is not a cost type" + errorData);
                        break;



                }
            }
            catch(IndexOutOfRangeException e)
            {
                // A missing parameter makes a wordArray index throw after the node was already
                // appended with its defaults; the loop then resumes at the word after the keyword.
                ErrorMessage("Cannot parse cost \"" + text + "\" because there are not enough parameters." + errorData);
            }
            catch(Exception e)
            {
                ErrorMessage("Exception while parsing cost\"" + text + "\"" + errorData);
            }
            argIndicator++;
        }
        
        return costHead;
    }

    /// <summary>
    /// True only if every node from this one on is Rest, RestSelf, SendMarker, SendMarkers,
    /// Resonate or a zero Stock; a "2 RestSelf" chain is false because of its Stock 2 head.
    /// </summary>
    public bool OnlyResting()
    {
        EffectCost currentCost = this;
        while (currentCost!=null)
        {
            if (currentCost.costType != CostType.Rest && currentCost.costType != CostType.RestSelf && currentCost.costType != CostType.SendMarker && currentCost.costType != CostType.Resonate && currentCost.costType!=CostType.SendMarkers && !(currentCost.costType == CostType.Stock && currentCost.value1 == 0)) return false; 
            currentCost = currentCost.and;
        }
        return true;
    }

    /// <summary>
    /// Rest adds its count and RestSelf adds one, so "RestSelf Rest 2 Any" gives 3.
    /// </summary>
    public int CountRests()
    {
        EffectCost currentCost = this;
        int rests = 0;
        while (currentCost != null)
        {
            if (currentCost.costType == CostType.Rest) rests += currentCost.value1;
            if(currentCost.costType == CostType.RestSelf) rests+=1;
            currentCost = currentCost.and;
        }
        return rests;
    }

    /// <summary>
    /// Relies on the "NameEquals " prefix added by ParseCost: the name is everything after the
    /// first space.
    /// </summary>
    public List<string> GetResonates()
    {
        List<string> resonates = new List<string>();
        EffectCost currentCost = this;
        while (currentCost != null)
        {
            if (currentCost.costType == CostType.Resonate)
            {
                string fullStatement = currentCost.requirement.ifStatement;
                string name = fullStatement.Substring(fullStatement.IndexOf(' ') + 1);
                resonates.Add(name);
            }
            currentCost = currentCost.and;
        }
        return resonates;
    }

    /// <summary>
    /// Every parse error goes both to the Unity log as a warning and to MainMenuSingleton.instance.
    /// </summary>
    static void ErrorMessage(string text)
    {
        Debug.LogWarning("ErrorMessage: " + text);
        MainMenuSingleton.instance.ErrorMessage(text);
    }
}
