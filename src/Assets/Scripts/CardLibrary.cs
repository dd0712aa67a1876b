/*
 * Builds an in-memory card catalogue from text data and serves card lookups, searches and artwork.
 * Setup reads a series/folder index, which is the bundled SetData resource followed by any
 * SingleSetData*.txt files under StreamingAssets/Cards. It also loads renamed IDs, trait
 * translations, the shared trigger effects and the common-effect templates. Card data for a folder
 * is parsed only when a card with one of its prefixes is first asked for, or when its series is
 * searched. ReadSeriesFolder then expands common effects, parses the command format with its brace
 * blocks into WeissCard and CardEffect objects, and adds alternate-art and animated copies.
 * Problems are reported through ErrorMessage and parsing goes on, so Setup must run before any
 * other call.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

/// <summary>
/// Loads card data from a text file.
/// </summary>
public static class CardLibrary
{
    /// <summary>
    /// Shared trigger effects built once in Setup and handed out as the same instances to every
    /// caller; each stays null until Setup has run.
    /// </summary>
    public static CardEffect windEffect;
    public static CardEffect doorEffect;
    public static CardEffect shotEffect;
    public static CardEffect bookEffect;
    public static CardEffect gateEffect;
    public static CardEffect bagEffect;
    public static CardEffect barEffect;
    public static CardEffect standbyEffect;
    public static CardEffect choiceEffect;
    /// <summary>
    /// An Auto effect with the Encore label and the parameter string "3", given display text
    /// directly instead of script lines.
    /// </summary>
    public static CardEffect encore3;

    /// <summary>
    /// Guards Setup against a second run, which would add duplicate renamed IDs and common-effect
    /// templates and rebuild the shared effects.
    /// </summary>
    static bool setupDone = false;

    /// <summary>
    /// When true, ReadSeriesFolder also runs EffectCost.ParseCost on Act and Act_Backup headers and
    /// on PayCost, ForcePayCost and OpponentPayCost lines inside effect bodies, so malformed costs
    /// are reported at load time.
    /// </summary>
    public static bool errorChecking=false;

    /// <summary>
    /// AutoAct commands that must be followed on the very next raw line by "{". During body
    /// validation in ReadSeriesFolder, any other AutoAct command followed by "{" is reported as an
    /// error.
    /// </summary>
    public static List<AutoActEffectLine> AutoActStartsBlock = new List<AutoActEffectLine>
    {AutoActEffectLine.If,AutoActEffectLine.IfTarget,AutoActEffectLine.IfOther,AutoActEffectLine.Else,
        AutoActEffectLine.PerClimax, AutoActEffectLine.PayCost, AutoActEffectLine.ForcePayCost,
    AutoActEffectLine.GainEffect, AutoActEffectLine.ScheduleEffect, AutoActEffectLine.ScheduleEffectForTargets,
        AutoActEffectLine.ScheduleEffectUntilEndOfTurn, AutoActEffectLine.ScheduleEffectWithTargets,
        AutoActEffectLine.ScheduleEffectUntilEndOfTurnForTargets, AutoActEffectLine.ScheduleRepeatingEffectForTargets,
        AutoActEffectLine.ScheduleRepeatingEffect,  AutoActEffectLine.Repeat, AutoActEffectLine.ForEachTarget,
        AutoActEffectLine.GainEffectUntil, AutoActEffectLine.ResolveInAnyOrder, AutoActEffectLine.Option};

    public static List<AutoActEffectLine> AutoActNonActions = new List<AutoActEffectLine>
    {AutoActEffectLine.If,AutoActEffectLine.IfTarget,AutoActEffectLine.IfOther,AutoActEffectLine.Else,
    AutoActEffectLine.PerClimax, AutoActEffectLine.PayCost, AutoActEffectLine.ForcePayCost,
    AutoActEffectLine.Repeat, AutoActEffectLine.ForEachTarget,
    AutoActEffectLine.TargetAll,AutoActEffectLine.TargetCharacters,AutoActEffectLine.TargetTop,AutoActEffectLine.TargetBottom,
    AutoActEffectLine.TargetLocation,AutoActEffectLine.TargetBrainstormed,AutoActEffectLine.TargetBattleOpponent,
    AutoActEffectLine.TargetMyCharacterInBattle,AutoActEffectLine.TargetFacing,AutoActEffectLine.TargetSent,
    AutoActEffectLine.TargetSelf,AutoActEffectLine.ReverseTargets,AutoActEffectLine.NarrowTargets,
    AutoActEffectLine.AIChoice
    ,AutoActEffectLine.SetXValue,AutoActEffectLine.MultiplyXValue,AutoActEffectLine.AddToXValue,AutoActEffectLine.SubtractFromXValue
    ,AutoActEffectLine.UntilEndOfOpponentsTurn
    ,AutoActEffectLine.FirstTarget,AutoActEffectLine.ClearTargets
        ,AutoActEffectLine.SetXToNumberOfCharacters
        ,AutoActEffectLine.StopLoop
        ,AutoActEffectLine.PushX,AutoActEffectLine.PopX,AutoActEffectLine.AddSelfToTargets
        ,AutoActEffectLine.NarrowToHighestPower,AutoActEffectLine.NarrowToLowestPower
        ,AutoActEffectLine.SaveTargets,AutoActEffectLine.LoadTargets
        ,AutoActEffectLine.CostOptions,AutoActEffectLine.ForEachTarget
        ,AutoActEffectLine.TargetRestedToPayCost ,AutoActEffectLine.TargetFacingTargets
        ,AutoActEffectLine.AddSavedToCurrentTargets,AutoActEffectLine.RefundTimesPerTurn,
        AutoActEffectLine.TargetNthCardFromBottom,AutoActEffectLine.TargetNthCardFromTop,
        AutoActEffectLine.TempLabel,AutoActEffectLine.TriggerCustomEvent,AutoActEffectLine.PushTargets
        ,AutoActEffectLine.PopTargets,AutoActEffectLine.PushSavedTargets,AutoActEffectLine.PopSavedTargets,
        AutoActEffectLine.TargetSentToPayCost,AutoActEffectLine.TargetRemembered,
        AutoActEffectLine.ManualTimingTrigger,AutoActEffectLine.OpponentManualTimingTrigger,
        AutoActEffectLine.ChooseRandomTarget,AutoActEffectLine.TargetMarkerOwner,AutoActEffectLine.RememberSlotFacingThis,
        AutoActEffectLine.TargetFormerMarkers


    };
    /// <summary>
    /// The Cont-effect counterpart of AutoActStartsBlock. ReadSeriesFolder checks a Cont command
    /// against it in the same way whenever the command name parses as a ContEffectLine.
    /// </summary>
    public static List<ContEffectLine> ContStartsBlock = new List<ContEffectLine>
       { ContEffectLine.If,ContEffectLine.GainEffect,ContEffectLine.IfTarget,
        ContEffectLine.IfOwner, ContEffectLine.OverrideTriggerIconEffect

    };
    
    

    /// <summary>
    /// One entry per distinct Series name, in the order the index first names them.
    /// </summary>
    static List<Series> allSeries = new List<Series>();
    /// <summary>
    /// Every folder across all series, unique by folderName. FindSeriesFolder scans it in index
    /// order, so when two folders claim the same prefix, the first one wins.
    /// </summary>
    static List<SeriesFolder> allSeriesFolders = new List<SeriesFolder>();
    /// <summary>
    /// Distinct DLC names gathered from the index; a name is added once, however many folders name
    /// it.
    /// </summary>
    public static List<string> ownedDLC = new List<string>();
    /// <summary>
    /// Old/new ID pairs read in Setup and consulted by CheckID in file order.
    /// </summary>
    static List<RenamedID> renamedCardIDs = new List<RenamedID>();
    /// <summary>
    /// Raw lines of the trait translation file. It stays null when the file is absent, and
    /// TryTranslatingTraits then returns its input unchanged.
    /// </summary>
    static string[] traitTranslation = null;

    /// <summary>
    /// Texture cache keyed by card ID rather than image ID, so an alternate-art copy with its own
    /// ID gets its own entry. Only successful loads are stored, and UnloadAllTextures empties it.
    /// </summary>
    static SortedList<string, Texture> loadedTextures = new SortedList<string, Texture>();
    /// <summary>
    /// Prefixes whose AlternateArtwork directory has already been scanned, so a prefix is processed
    /// once even if several folders list it.
    /// </summary>
    static List<string> altArtLoadedPrefixes = new List<string>();
    /// <summary>
    /// Templates from the CommonEffects resource. They are filled by ReadCommonEffects during Setup
    /// and expanded textually into every card file that ReadSeriesFolder loads afterwards.
    /// </summary>
    static List<CommonEffect> commonEffects = new List<CommonEffect>();

    /// <summary>
    /// A named group of folders. A folder can sit in several series, because a later Folder line
    /// reuses an existing folder with the same name.
    /// </summary>
    class Series
    {
        public string seriesName;
        public List<SeriesFolder> seriesFolders = new List<SeriesFolder>();
    }

    /// <summary>
    /// Index entry for one card-data directory. An empty setName means the folder has no set of its
    /// own: Search matches it for any set name, and GetSetNamesInSeries lists the series name for
    /// it. The loaded flag marks that its card file has already been parsed.
    /// </summary>
    class SeriesFolder
    {
        public string folderName;
        public string setName = "";
        public string cardDataName = "CardData";
        public bool loaded;
        public string DLCName;
        public string DLCVersion;
        /// <summary>
        /// Stored upper-cased; FindSeriesFolder and GetCardSeries upper-case the queried prefix
        /// before comparing.
        /// </summary>
        public List<string> prefixes = new List<string>();
        public List<WeissCard> cards = new List<WeissCard>();
    }

    /// <summary>
    /// A reusable effect template. The name and parameters come from a "Define:" header, and text
    /// accumulates every following body line with a trailing "\n".
    /// </summary>
    class CommonEffect
    {
        public string name;
        public List<string> parameterNames;
        public string text="";

        /// <summary>
        /// Splits "Name(a, b)" into name "Name" and parameterNames ["a", "b"]. Without "(" the
        /// whole string is the name and the list stays empty, which is the form ReadSeriesFolder
        /// expands without parameters. "Name()" yields one empty parameter name, so it is not
        /// treated as parameterless.
        /// </summary>
        public CommonEffect(string str)
        {
            parameterNames = new List<string>();
            if (str.Contains("("))
            {
                name = str.Substring(0,str.IndexOf("("));
                // All parentheses are stripped before splitting on commas, so for example
                // "Foo(Card, Trait)" becomes "Card, Trait" and then the trimmed pieces "Card" and
                // "Trait".
                string[] split = str.Substring(str.IndexOf("(")).Replace("(",
                    "").Replace(")", "").Split(',');
                foreach(string s in split)
                {
                    parameterNames.Add(s.Replace(",","").Trim());
                }
                
            }
            else
            {
                name = str;
            }
        }

        /// <summary>
        /// Substitutes positional arguments into the template; args[i] pairs with
        /// parameterNames[i], so the caller must pass exactly as many arguments as there are names.
        /// The args array is modified in place when escaped commas are restored.
        /// </summary>
        public string GetTextWithReplacements(params string[] args)
        {
            string txt = text;
            for (int i = 0; i < args.Length; i++)
            {
                // ReadSeriesFolder splits arguments only on commas that have no backslash before
                // them, so "\," reaches here as an escaped comma inside one argument and is turned
                // back into a plain comma.
                args[i] = args[i].Replace("\\,", ",");
                // An argument with "|" becomes an angle-bracketed list. For instance "A|B" gives
                // "<A> or <B>", and "A|B|C" gives "<A> <B> or <C>": a space follows each piece up
                // to the second-to-last, " or " follows the second-to-last, and any "$" inside a
                // piece is removed.
                if (args[i].Contains("|"))
                {
                    string[] split = args[i].Split('|');
                    string s = "";
                    for (int j = 0; j < split.Length; j++)
                    {
                        s += "<"+split[j].Replace("$","").Trim()+">";
                        if (j < split.Length - 2)
                        {
                            s += " ";
                        }
                        if (j == split.Length - 2)
                        {
                            s += " or ";
                        }
                    }
                    // The "$Name" form is replaced first with the bracketed text. Doing the
                    // bare-name replacement first would leave "$" in front of the raw value.
                    txt = txt.Replace("$" + parameterNames[i], s);
                }
                else
                {
                    txt = txt.Replace("$" + parameterNames[i], "<" + args[i] + ">");
                }
                // Any bare occurrence of the parameter name left over is replaced with the raw
                // argument. This is plain substring replacement, so the name is also replaced
                // where it appears inside longer words of the template.
                txt = txt.Replace(parameterNames[i], args[i]);
            }
            //If remover or traitless used to fit into a sentence.
            txt = txt.Replace(" <Any>","");
            // Cleans up brackets that were filled with Any or None. For example, "a <Any>
            // character" becomes "a character", and "a <None> character" becomes "a traitless
            // character".
            txt = txt.Replace(" < Any>","");
            txt = txt.Replace(" <None>"," traitless");
            return txt;
        }
    }
    

    /// <summary>
    /// Loads everything other calls rely on, in this order: renamed IDs, trait translations, the
    /// series/folder index, the shared trigger effects, then the common-effect templates. Card
    /// files themselves are not read here.
    /// </summary>
    public static void Setup()
    {
        if (setupDone)
        {
            return;
        }

        // The flag is set before any loading, so if an exception interrupts Setup, later calls
        // still return early and leave it partly done.
        setupDone = true;

        //Begin adding renamed card IDs.
        List<string> txt = new List<string>(Regex.Split(Resources.Load<TextAsset>("RenamedCardIDs").text, "\n"));
        foreach (string str in txt)
        {
            // Each line is split on runs of whitespace: the first token is the old ID and the
            // second the new one. Extra tokens are ignored, and lines with fewer than two tokens
            // are skipped.
            string[] split = Regex.Split(str.Trim(),"\\s+");
            if (split.Length >= 2)
            {
                renamedCardIDs.Add(new RenamedID(split[0], split[1]));
            }
        }

        //Trait translations
        if (File.Exists(Application.streamingAssetsPath+"/Language/TraitTranslation.txt"))
        {
            traitTranslation = File.ReadAllLines(Application.streamingAssetsPath + "/Language/TraitTranslation.txt");
        }

        // Bundled index lines come first and SingleSetData lines are appended after them. The
        // parser below keeps its current series and folder across this join, so a Prefix line
        // before any Folder line in an appended file attaches to the last folder of the text
        // before it.
        txt = new List<string>(Regex.Split(Resources.Load<TextAsset>("SetData").text, "\n"));
        DirectoryInfo rootDirectory = new DirectoryInfo(Application.streamingAssetsPath + "/Cards");
        if (rootDirectory.Exists)
        {
            foreach (DirectoryInfo info in rootDirectory.GetDirectories())
            {
                if (info.Exists)
                {
                    foreach (FileInfo txtFile in info.GetFiles())
                    {
                        // Only files directly inside each immediate subdirectory of Cards are
                        // checked. The name test ignores spaces, and the extension must be exactly
                        // ".txt".
                        if (txtFile.Name.Replace(" ", "").StartsWith("SingleSetData") &&
                            txtFile.Extension == ".txt")
                        {
                            foreach (string str in File.ReadAllLines(txtFile.FullName))
                            {
                                txt.Add(str);
                            }
                        }
                    }
                }
            }
        }

        // Index commands work relative to the most recent Series and Folder lines. Prefix,
        // SetName, FileName, DLC and Version need a Folder line before them, and Folder needs a
        // Series line, otherwise the null reference throws.
        SeriesFolder currentSeriesFolder = null;
        Series currentSeries = null;
        for (int i = 0; i < txt.Count; i++)
        {
            string str = txt[i].Trim();
            if (str == "")
            {
                continue;
            }
            // The line is split at its first colon only. "Series: Foo" gives command "Series" and
            // parameter "Foo"; a line with no colon becomes a command with an empty parameter.
            // Unrecognised commands are ignored without an error.
            int colonIndex = str.IndexOf(":");
            string command;
            string parameter;
            if(colonIndex < 0)
            {
                command = str.Trim();
                parameter = "";
            }
            else
            {
                command = str.Substring(0,colonIndex).Trim();
                parameter = str.Substring(colonIndex + 1).Trim();
            }

            // Series names are unique: an existing Series with the same name becomes current again
            // instead of being duplicated.
            if (command == "Series")
            {
                bool seriesExists = false;
                foreach (Series s in allSeries)
                {
                    if (s.seriesName == parameter)
                    {
                        seriesExists = true;
                        currentSeries = s;
                    }
                }
                if (!seriesExists)
                {
                    //add series
                    currentSeries = new Series();
                    allSeries.Add(currentSeries);
                    currentSeries.seriesName = parameter;
                }
            }


            // Folders are unique by folderName across every series. If the name is already known,
            // the existing object, with its prefixes and any loaded cards, is also added to the
            // current series.
            if (command == "Folder")
            {
                string folderPath = parameter;

                currentSeriesFolder = null;
                foreach (SeriesFolder folder in allSeriesFolders)
                {
                    if (folder.folderName == folderPath)
                    {
                        currentSeriesFolder = folder;
                    }
                }
                if (currentSeriesFolder == null)
                {
                    currentSeriesFolder = new SeriesFolder();
                    currentSeries.seriesFolders.Add(currentSeriesFolder);
                    allSeriesFolders.Add(currentSeriesFolder);
                    currentSeriesFolder.folderName = parameter;
                }
                else
                {
                    currentSeries.seriesFolders.Add(currentSeriesFolder);
                }
            }

            if (command == "Prefix")
            {
                // Upper-cased to match how lookups compare prefixes.
                currentSeriesFolder.prefixes.Add(parameter.ToUpper());
            }

            if (command == "SetName")
            {
                currentSeriesFolder.setName = parameter;
            }

            if (command == "FileName")
            {
                currentSeriesFolder.cardDataName = parameter;
            }

            // The DLC name is recorded globally once and also stored on the current folder.
            if (command == "DLC")
            {
                if (!ownedDLC.Contains(parameter))
                {
                    ownedDLC.Add(parameter);
                }
                currentSeriesFolder.DLCName = parameter;
            }

            if (command == "Version")
            {
                currentSeriesFolder.DLCVersion = parameter;
            }

        }


        //Add common events
        windEffect = new CardEffect(CardEffectCategory.Event, 0);
        // The shared effects below are written in the same line language that ReadSeriesFolder
        // collects from card bodies, with "{" and "}" as separate lines.
        windEffect.AddLine("Message Wind Trigger: Choose up to 1 opponent's character to return to the hand");
        windEffect.AddLine("AIChoice BounceOpponent");
        windEffect.AddLine("ChooseCharacterOptional InLocation OpponentStage");
        windEffect.AddLine("Bounce");

        bagEffect = new CardEffect(CardEffectCategory.Event, 0);
        bagEffect.AddLine("Question_Obvious Use the Bag Trigger's blind-stock effect?");
        bagEffect.AddLine("If Yes");
        bagEffect.AddLine("{");
        bagEffect.AddLine("BlindStock");
        bagEffect.AddLine("}");

        doorEffect = new CardEffect(CardEffectCategory.Event, 0);
        doorEffect.AddLine("{");
        doorEffect.AddLine("SearchWaitingRoom IsCharacter");
        doorEffect.AddLine("}");
        // Effects whose script has no Message line get their display text assigned directly here.
        doorEffect.text = "Choose up to 1 character in your waiting room and return it to your hand.";

        bookEffect = new CardEffect(CardEffectCategory.Event, 0);
        bookEffect.AddLine("Question_Obvious Use the Book Trigger's draw effect?");
        bookEffect.AddLine("If Yes");
        bookEffect.AddLine("{");
        bookEffect.AddLine("DrawCard");
        bookEffect.AddLine("}");

        gateEffect = new CardEffect(CardEffectCategory.Event, 0);
        gateEffect.AddLine("{");
        gateEffect.AddLine("SearchWaitingRoom IsClimax");
        gateEffect.AddLine("}");
        gateEffect.text = "Choose up to 1 climax in your waiting room and return it to your hand.";

        barEffect = new CardEffect(CardEffectCategory.Event, 0);
        barEffect.AddLine("TargetSelf");
        barEffect.AddLine("MoveCard Hand");
        barEffect.AddLine("Question_Obvious Use the Bar Trigger's blind-stock effect?");
        barEffect.AddLine("If Yes");
        barEffect.AddLine("{");
        barEffect.AddLine("BlindStock");
        barEffect.AddLine("}");

        shotEffect = new CardEffect(CardEffectCategory.Event, 0);
        // Gives the battling character a temporary Auto effect that fires once per turn on a
        // damage cancel. The nested braces close the inner body and then the gained effect.
        shotEffect.AddLine("TargetMyCharacterInBattle");
        shotEffect.AddLine("GainEffect");
        shotEffect.AddLine("{");
        shotEffect.AddLine("Auto: OnDamageCancel");
        shotEffect.AddLine("{");
        shotEffect.AddLine("ShotTriggerDamage");
        shotEffect.AddLine("}");
        shotEffect.AddLine("TimesPerTurn 1");
        shotEffect.AddLine("Text Shot Trigger");
        shotEffect.AddLine("}");

        standbyEffect = new CardEffect(CardEffectCategory.Event, 0);
        // X is computed at run time as the player's level plus one. At level 2, X is 3, and the
        // search accepts characters of level 0 through 3.
        standbyEffect.AddLine("SetXValue MyLevel");
        standbyEffect.AddLine("AddToXValue 1");
        standbyEffect.AddLine("Message Standby: Choose up to 1 level X or lower character in your waiting room to place onto your stage rested.");
        standbyEffect.AddLine("AIChoice PlaceOnStageRested");
        standbyEffect.AddLine("SearchLocationForTargets WaitingRoom 0 1 IsCharacter && Compare ThatCardsLevel X OrLess");
        standbyEffect.AddLine("If HasTarget");
        standbyEffect.AddLine("{");
        // The four booleans are passed through to the PlaceOnStage command.
        standbyEffect.AddLine("		PlaceOnStage false true true true");
        standbyEffect.AddLine("}");
        standbyEffect.text = "Standby: Choose up to 1 character in your waiting room whose level is less than or equal to your level plus one, and place it on any position of your stage rested.";
        
       
        choiceEffect = new CardEffect(CardEffectCategory.Event, 0);
        choiceEffect.AddLine("Message Choose a card with a soul trigger icon.");
        choiceEffect.AddLine("SearchLocationForTargets WaitingRoom 0 1 IsCharacter && HasTrigger Soul");
        choiceEffect.AddLine("If HasTarget");
        choiceEffect.AddLine("{");
        choiceEffect.AddLine("RevealTargets");
        // The question's answers are separated by "|"; "If Answer 0" picks the first, Hand, and
        // Else handles Stock.
        choiceEffect.AddLine("MultipleChoiceQuestion Put this card into your hand or your stock?|Hand|Stock");
        choiceEffect.AddLine("If Answer 0");
        choiceEffect.AddLine("{");
        choiceEffect.AddLine("MoveCard Hand");
        choiceEffect.AddLine("}");
        choiceEffect.AddLine("Else");
        choiceEffect.AddLine("{");
        choiceEffect.AddLine("MoveCard Stock");
        choiceEffect.AddLine("}");
        choiceEffect.AddLine("}");
        
        
        encore3 = new CardEffect(CardEffectCategory.Auto, (int)AutoEffectLabel.Encore, "3");
        encore3.text = "Auto: Encore [(3)]";

        // Must run before any card folder is parsed, because ReadSeriesFolder expands these
        // templates into the card text before parsing it.
        ReadCommonEffects();

    }

    
    /// <summary>
    /// Find a card by ID.
    /// </summary>
    /// <param name="id">Card ID</param>
    /// <returns></returns>
    public static WeissCard FindCard(string id, bool errorIfMissing = true, bool allowFallback = true)
    {
        // The prefix is everything before the first dash. FindSeriesFolder parses the folder on
        // first use and never returns null: an unknown prefix gives an empty folder, which falls
        // through to the not-found error.
        SeriesFolder folder = FindSeriesFolder(Regex.Split(id, "\\-")[0]);
        if (folder!=null)
        {
            foreach (WeissCard card in folder.cards)
            {
                // An exact match ignoring case always wins over the fallbacks below.
                if (card.id.ToUpper() == id.ToUpper())
                {
                    return card;
                }
            }
            // When the ID ends in a letter, the first card in the folder that matches any of three
            // variants is returned. For "XY-012S" they are "XY-012", "XY-E012" and "XY-E012S". An
            // empty ID throws here, because there is no last character to read.
            if (allowFallback)
            {
                //Try replacing the suffix with E or no letter
                char suffix = id[id.Length - 1];
                string prefix = id.Substring(0,id.Length - 1);
                if ((suffix >= 'a' && suffix <= 'z') || (suffix >= 'A' && suffix <= 'Z'))
                {
                    foreach (WeissCard card in folder.cards)
                    {
                        if (card.id.ToUpper() == prefix.ToUpper() ||
                            card.id.ToUpper() == idPlusE(prefix).ToUpper() ||
                            card.id.ToUpper() == idPlusE(id).ToUpper())
                        {
                            return card;
                        }
                    }
                }
            }
        }
        // Callers that probe for optional cards, such as ReadExtraRarities, pass false so that a
        // miss is silent.
        if (errorIfMissing)
        {
            ErrorMessage("Could not find a card with the id " + id);
        }
        return null;
    }

    /// <summary>
    /// Inserts "E" after the first dash, or after the following character when that character is an
    /// upper-case letter. For example, "XY-012" becomes "XY-E012" and "XY-T05" becomes "XY-TE05".
    /// An ID without a dash, or with a dash first, comes back unchanged.
    /// </summary>
    static string idPlusE(string id)
    {
        int dashLocation = id.IndexOf('-');
        if (dashLocation > 0)
        {
            string prefix = id.Substring(0, dashLocation + 1);
            string IDWithoutPrefix = id.Substring(dashLocation+1);
            if(IDWithoutPrefix[0] >= 'A' && IDWithoutPrefix[0] <='Z')
            {
                return prefix + IDWithoutPrefix[0] + "E" + IDWithoutPrefix.Substring(1);
            }
            else
            {
                return prefix + "E" + IDWithoutPrefix;

            }
        }
        return id;
    }

    /// <summary>
    /// Returns the first folder in index order whose prefix list contains the upper-cased set ID,
    /// parsing its card file first if needed. On a miss it reports an error and returns a new empty
    /// folder that is not registered anywhere.
    /// </summary>
    static SeriesFolder FindSeriesFolder(string setID)
    {
        foreach (SeriesFolder folder in allSeriesFolders)
        {
            if (folder.prefixes.Contains(setID.ToUpper()))
            {
                if (!folder.loaded)
                {
                    ReadSeriesFolder(folder);
                }
                return folder;
            }
        }
        ErrorMessage("Could not find a series folder with the set ID " + setID);
        return new SeriesFolder();
    }

    /// <summary>
    /// Dropping the cache removes this class's references, so the following unload request can
    /// release textures that nothing else holds.
    /// </summary>
    public static void UnloadAllTextures()
    {

        loadedTextures.Clear();
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Resolves artwork for a card. Animated artwork is read from its sprite sheet on every call
    /// and never cached. Otherwise the ID-based loader is tried, and if it finds nothing, a generic
    /// placeholder chosen from the card's colour and category is used.
    /// </summary>
    public static Texture GetImage(WeissCard card)
    {
        string txtPath = "";
        if (card.altImage != null)
        {
            txtPath = card.altImage.FullName;
        }

        if (card.animatedArtworkData != null)
        {
            Texture returnValue = null;
            // File.ReadAllBytes throws if the sheet file is missing; nothing in this method
            // catches that.
            var loadedData = File.ReadAllBytes(card.animatedArtworkData.textureAddress);
            if (loadedData != null)
            {
                returnValue = new Texture2D(2, 2);
                ((Texture2D)returnValue).LoadImage(loadedData);
            }
            if (returnValue != null)
            {
                Debug.Log("found animation image");
                return returnValue;
            }
            else
            {
                Debug.Log("Could not load resource texture " + card.animatedArtworkData.textureAddress);
                return returnValue;
            }
        }

        // An empty txtPath tells the loader there is no alternate image file.
        Texture texture = GetImage(card.id, card.imageID, txtPath);
        if (texture == null)
        {
            ErrorMessage("Image not found for " + card.name + ": " + card.imageID);
            // The placeholder name is the colour letter followed by a category part. A red
            // character of level 1 and cost 0 loads "DefaultImages/R10", and a green climax loads
            // "DefaultImages/GCX". A level or cost of 10 or more adds extra digits.
            string path = "";
            if (card.color == CardColor.Red)
            {
                path += "R";
            }
            if (card.color == CardColor.Green)
            {
                path += "G";
            }
            if (card.color == CardColor.Blue)
            {
                path += "B";
            }
            if (card.color == CardColor.Yellow)
            {
                path += "Y";
            }
            if (card.category == CardCategory.Character)
            {
                path += card.level.ToString();
                path += card.cost.ToString();

            }
            if (card.category == CardCategory.Event)
            {
                path += "Event";
            }
            if (card.category == CardCategory.Climax)
            {
                path += "CX";
            }
            texture = Resources.Load<Texture>("DefaultImages/" + path);
        }
        return texture;
    }

    /// <summary>
    /// Returns the cached texture for cardID if there is one. Otherwise it tries, in order: the
    /// alternate image file, then the streaming path with imageID as .jpg and then .png, then the
    /// same with imageID lower-cased, then a Resources asset, and finally a .jpg named after the
    /// ID's last three characters. Only a successful result is cached, so misses are retried on
    /// every call.
    /// </summary>
    public static Texture GetImage(string cardID, string imageID, string altImagePath)
    {
        Texture loadedTexture = null;
        if(loadedTextures.TryGetValue(cardID,out loadedTexture))
        {
            return loadedTexture;
        }

        SeriesFolder folder = FindSeriesFolder(Regex.Split(cardID, "\\-")[0]);
        // Alternate-art copies carry a null imageID. The path then ends in the folder name with a
        // slash, and the lower-case variant is skipped.
        string path = "Cards/" + folder.folderName + "/" + imageID;
        string lowerCasePath = null;
        if (imageID != null)
        {
            lowerCasePath = "Cards/" + folder.folderName + "/" + imageID.ToLower();
        }

        if (loadedTexture == null)
        {
            try
            {
                // Any exception while reading or decoding the alternate file is swallowed, and the
                // next source in the chain is tried.
                if (altImagePath != "")
                {
                    var loadedData = File.ReadAllBytes(altImagePath);
                    if (loadedData != null)
                    {
                        loadedTexture = new Texture2D(2, 2);
                        ((Texture2D)loadedTexture).LoadImage(loadedData);
                    }
                }
            }
            catch (Exception)
            {
                loadedTexture = null;
            }
        }

        if (loadedTexture == null)
        {
            try
            {
                // At the same path, .jpg is preferred over .png; the .png is read only when no
                // .jpg exists.
                if (File.Exists(Application.streamingAssetsPath + "/" + path + ".jpg"))
                {
                    var loadedData = File.ReadAllBytes(Application.streamingAssetsPath + "/" + path + ".jpg");
                    if (loadedData != null)
                    {
                        loadedTexture = new Texture2D(2, 2);
                        ((Texture2D)loadedTexture).LoadImage(loadedData);
                    }
                }
                else if (File.Exists(Application.streamingAssetsPath + "/" + path + ".png"))
                {
                    var loadedData = File.ReadAllBytes(Application.streamingAssetsPath + "/" + path + ".png");
                    if (loadedData != null)
                    {
                        loadedTexture = new Texture2D(2, 2);
                        ((Texture2D)loadedTexture).LoadImage(loadedData);
                    }
                }
                // The lower-case retry runs only when the exact-case name found nothing. This
                // matters on file systems where names are case-sensitive.
                if (lowerCasePath != null && loadedTexture == null)
                {
                    if (File.Exists(Application.streamingAssetsPath + "/" + lowerCasePath + ".jpg"))
                    {
                        var loadedData = File.ReadAllBytes(Application.streamingAssetsPath + "/" + lowerCasePath + ".jpg");
                        if (loadedData != null)
                        {
                            loadedTexture = new Texture2D(2, 2);
                            ((Texture2D)loadedTexture).LoadImage(loadedData);
                        }
                    }
                    else if (File.Exists(Application.streamingAssetsPath + "/" + lowerCasePath + ".png"))
                    {
                        var loadedData = File.ReadAllBytes(Application.streamingAssetsPath + "/" + lowerCasePath + ".png");
                        if (loadedData != null)
                        {
                            loadedTexture = new Texture2D(2, 2);
                            ((Texture2D)loadedTexture).LoadImage(loadedData);
                        }
                    }
                }
            }
            catch (Exception)
            {
                loadedTexture = null;
            }
        }

        if (loadedTexture == null)
        {
            // Resources paths take no extension and use the image ID's original case.
            loadedTexture = Resources.Load<Texture>(path);
        }

        //Backup loading 000 images.
        if (loadedTexture == null && cardID.Length>2)
        {
            // The last resort uses the ID's final three characters, so "XY-012" tries "012.jpg" in
            // the folder. Only .jpg is tried at this step.
            string backupPath3 = "Cards/" + folder.folderName + "/" + cardID.Substring(cardID.Length - 3);
            Debug.Log("Trying " + backupPath3);
            if (loadedTexture == null)
            {
                backupPath3 = Application.streamingAssetsPath + "/" + "Cards/" + folder.folderName + "/" + cardID.Substring(cardID.Length - 3);

                if (File.Exists(backupPath3 + ".jpg"))
                {
                    var loadedData = File.ReadAllBytes(backupPath3 + ".jpg");
                    if (loadedData != null)
                    {
                        loadedTexture = new Texture2D(2, 2);
                        ((Texture2D)loadedTexture).LoadImage(loadedData);
                    }
                }
            }
        }

        if(loadedTexture != null)
        {
            // The early return on a cache hit guarantees the key is absent here, so Add cannot
            // meet a duplicate.
            loadedTextures.Add(cardID, loadedTexture);
        }
        return loadedTexture;
    }

    /// <summary>
    /// Turns a deck file in to a list of cards.
    /// </summary>
    /// <param name="deckFile">Deck file.</param>
    /// <returns></returns>
    public static List<WeissCard> ReadDeck(TextAsset deckFile)
    {
        // Each non-blank line contributes its first space-separated token as a card ID, and
        // anything after it is ignored. An unknown ID adds a null entry after FindCard reports the
        // error.
        string[] lines = Regex.Split(deckFile.text, "\n");
        List<WeissCard> cards = new List<WeissCard>();
        for (int i = 0; i < lines.Length; i++)
        {
            string[] splitString = lines[i].Trim().Split(' ');
            if (splitString[0] == "")
            {
                continue;
            }
            cards.Add(FindCard(splitString[0]));
        }
        return cards;
    }

    /// <summary>
    /// Collects cards from every folder of the series named exactly seriesName, parsing unloaded
    /// folders first. Each card then has to pass every filter. "Any", or an empty string for name,
    /// trait and text, disables a filter. Level and cost are compared as text, except that "3+"
    /// matches any cost of 3 or more.
    /// </summary>
    public static List<WeissCard> Search(string seriesName,string setName,string cardName, string levelInput,
        string costInput, string colorInput, string typeInput, string traitName, string textInput)
    {
        List<WeissCard> list = new List<WeissCard>();

        List<SeriesFolder> formats = new List<SeriesFolder>();
        traitName = traitName.Trim();
        cardName = cardName.Trim();
        foreach (Series format in allSeries)
        {
            if (format.seriesName == seriesName)
            {
                foreach(SeriesFolder folder in format.seriesFolders)
                {
                    if (!folder.loaded)
                    {
                        ReadSeriesFolder(folder);
                    }
                    formats.Add(folder);
                }

            }
        }

        foreach (SeriesFolder folder in formats)
        {
            // A folder without a set name matches every requested set. A folder with a set name
            // matches only that name, or the literal "Any".
            if((folder.setName==null || folder.setName=="" || folder.setName == setName || setName == "Any"))
            {
                foreach (WeissCard card in folder.cards)
                {
                    if(CompareName(card.name,cardName))
                    {
                        if(levelInput == "Any" || card.level.ToString() == levelInput)
                        {
                            if(costInput == "Any" || (costInput == "3+" && card.cost >= 3) || card.cost.ToString() == costInput)
                            {
                                if(colorInput == "Any" || (colorInput == "Red" && card.color == CardColor.Red)
                                                       || (colorInput == "Green" && card.color == CardColor.Green)
                                                       || (colorInput == "Blue" && card.color == CardColor.Blue)
                                                       || (colorInput == "Yellow" && card.color == CardColor.Yellow))
                                {
                                    if(typeInput == "Any" || (typeInput == "Character" && card.category == CardCategory.Character)
                                                          || (typeInput == "Climax" && card.category == CardCategory.Climax)
                                                          || (typeInput == "Event" && card.category == CardCategory.Event))
                                    {
                                        // Trait and text tests are case-insensitive substring
                                        // matches. The trait test reads exactly three trait slots
                                        // on every card, so each card needs three non-null trait
                                        // strings.
                                        if(traitName == "" || card.traits[0].ToLower().Contains(traitName.ToLower())
                                                           || card.traits[1].ToLower().Contains(traitName.ToLower())
                                                           || card.traits[2].ToLower().Contains(traitName.ToLower()))
                                        {
                                            if (textInput == "" || (card.text.ToLower().Contains(textInput.Trim().ToLower())))
                                            {
                                                list.Add(card);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return list;
    }

    /// <summary>
    /// An empty search name matches every card; otherwise the card matches when its name contains
    /// the search name, ignoring case.
    /// </summary>
    static bool CompareName(string cardName, string searchName)
    {
        if(searchName == "")
        {
            return true;
        }
        if (cardName.ToLower().Contains(searchName.ToLower()))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the series names sorted with the default string comparison, independent of the order
    /// in the index.
    /// </summary>
    public static List<string> GetAllSeries()
    {
        List<string> series = new List<string>();
        foreach(Series s in allSeries)
        {
            series.Add(s.seriesName);
        }
        series.Sort();
        return series;
    }

    /// <summary>
    /// Lists the set names of the series' folders in folder order. When any folder has no set name,
    /// the series name is put in front, once. For example, folders named "A", "" and "B" in series
    /// "S" give ["S", "A", "B"].
    /// </summary>
    public static List<string> GetSetNamesInSeries(string seriesName)
    {
        Series series = null;
        foreach (Series s in allSeries)
        {
            if (s.seriesName == seriesName)
            {
                series = s;
            }
        }
        List<string> list = new List<string>();
        if (series != null)
        {

            bool addSeriesName = false;
            foreach (SeriesFolder folder in series.seriesFolders)
            {
                if (folder.setName != null && folder.setName != "")
                {
                    list.Add(folder.setName);
                }
                else
                {
                    addSeriesName = true;
                }
            }
            if (addSeriesName && !list.Contains(series.seriesName))
            {
                list.Insert(0, series.seriesName);
            }
        }
        return list;
    }

    /// <summary>
    /// Parses one folder's card file into cards. The flag is set first, so that FindCard calls made
    /// during parsing, from Clone lines and from ReadExtraRarities, do not start a second parse of
    /// this folder. Those calls therefore see only the cards added so far.
    /// </summary>
    static void ReadSeriesFolder(SeriesFolder folder)
    {
        folder.loaded = true;
        string path = "Cards/" + folder.folderName + "/" + folder.cardDataName;

        string inputString = null;

        // The bundled resource is tried before a .txt file under StreamingAssets. If neither
        // exists, the folder stays marked as loaded with no cards.
        TextAsset attempt1 = Resources.Load<TextAsset>(path);
        if (attempt1 != null)
        {
            inputString = attempt1.text;
        }
        else
        {
            if (File.Exists(Application.streamingAssetsPath + "/" + path + ".txt"))
            {
                inputString = File.ReadAllText(Application.streamingAssetsPath + "/" + path + ".txt");
            }
        }

        if(inputString == null)
        {
            ErrorMessage("Did not find a set file (CardData.txt) at " + path);
            return;
        }

        //Replace CommonEffect usages with the templates
        foreach(CommonEffect ef in commonEffects)
        {
            if(ef.parameterNames.Count == 0)
            {
                inputString = Regex.Replace(inputString, "\\*" + ef.name + "\\(\\)\\s*\\n", ef.text);
                inputString = Regex.Replace(inputString, "\\*" + ef.name + "\\s*\\n", ef.text);
            }
            else
            {
                // The greedy ".+" runs to the last ")" on the line, but the arguments are cut at
                // the first ")" after "(". For example, "*Foo(A, B)" yields the two arguments "A"
                // and " B".
                MatchCollection matches = Regex.Matches(inputString, "\\*" + ef.name + "\\(.+\\)");
                for(int i = 0; i < matches.Count; i++)
                {
                    var match = matches[i];
                    string params_ = match.Value.Substring(match.Value.IndexOf("(") + 1);
                    params_ = params_.Substring(0, params_.IndexOf(")"));
                    string[] split = Regex.Split(params_,"(?<!\\\\),");
                    // On a count mismatch the usage is left in place. The line-level "*" check
                    // below then reports it again with the card it belongs to.
                    if(split.Length == ef.parameterNames.Count)
                    {
                        // String.Replace swaps every identical usage at once; the same text always
                        // expands to the same result.
                        inputString = inputString.Replace(match.Value, ef.GetTextWithReplacements(split));
                    }
                    else
                    {
                        ErrorMessage("Incorrect number of parameters for common effect " + ef.name +"  Make sure any commas in card names in common effect parameters are preceded by a \\");
                    }
                }
            }
        }

        string[] lines = Regex.Split(inputString, "\n");

        // Parser state. bracketCount is the current brace depth inside an effect body.
        // nextLineOptional is true only on the line right after an effect header, where "{" may
        // open the body. nextRule holds a Requirement waiting for the next effect header. The
        // counters number Cont, Auto and Act effects of each card starting from 1.
        WeissCard currentCard = null;
        CardEffect currentEffect = null;
        int bracketCount = 0;
        bool nextLineOptional = false;
        string nextRule = "";
        int contCount = 0;
        int autoCount = 0;
        int actCount = 0;

        //Create all cards
        for (int i = 0; i < lines.Length; i++)
        {

            // Anything after the first "//" is removed, even inside a Text value.
            string line = Regex.Split(lines[i], "//")[0].Trim();

            // Full-width double angle brackets are normalised to guillemets, the form
            // TryTranslatingTraits replaces.
            line = line.Replace("《", "«");
            line = line.Replace("》", "»");

            // The lookbehind matches only a space with no earlier space before it, so this splits
            // at the first space only. "Auto: OnPlay rest of it" gives "Auto:" and "OnPlay rest of
            // it". The second split below divides that parameter into firstParam "OnPlay" and
            // secondParam "rest of it".
            string[] splitLine = Regex.Split(line,"(?<! .*) ");

            string command = splitLine[0].Trim();
            string parameter = "";
            if (splitLine.Length > 1)
            {
                parameter = splitLine[1].Trim();
            }

            splitLine = Regex.Split(parameter, "(?<! .*) ");

            string firstParam = splitLine[0].Trim();
            string secondParam = "";
            if (splitLine.Length > 1)
            {
                for (int j = 1; j < splitLine.Length; j++)
                {
                    secondParam += splitLine[j];
                    if (j != splitLine.Length - 1)
                    {
                        secondParam += " ";
                    }
                }
            }


            // A plain split on every space, used only by ConditionalTrigger.
            splitLine = Regex.Split(line, " ");

            // An exception on one line, for example a failed int.Parse or a command before any
            // card, is reported with the loop index, and parsing moves on to the next line.
            try
            {
                // A leading "*" means no template expansion happened. It is reported, and the line
                // is still processed like any other.
                if (line.StartsWith("*"))
                {   
                    ErrorMessage(line + " is not in the common effects file in card "+currentCard.id+ " " + currentCard.name
                        + "  This could mean it is misspelled or has the wrong number of parameters.  If a name parameter has a comma in it, put a backslash before the comma. (\\,)");
                }
                // This is parsed as (nextLineOptional && "{") || bracketCount > 0. A "{" opens a
                // body only directly after a header, and while the depth is positive every line,
                // the braces included, is appended to the effect verbatim. For example, "{", "If
                // X", "{", "Y", "}", "}" take the depth through 1, 1, 2, 2, 1 and 0.
                if (nextLineOptional && command=="{" || bracketCount>0)
                {
                    if (currentEffect != null)
                    {
                        currentEffect.AddLine(line);
                        if (command == "{")
                        {
                            bracketCount++;
                        }
                        else if (command == "}")
                        {
                            bracketCount--;
                        }
                        else if (bracketCount > 0)
                        {
                            // Body lines are checked only when they are not braces, and cost
                            // parsing runs only when errorChecking is on.
                            if (errorChecking)
                            {
                                if (command == "PayCost" || command == "ForcePayCost" || command == "OpponentPayCost")
                                {
                                    EffectCost.ParseCost(parameter, "in card " + currentCard.id + " " + currentCard.name + "\n" + line);

                                }
                            }

                            // A body command must name a value of AutoActEffectLine,
                            // ContEffectLine or CardDataCommand, ignoring case. The last is tried
                            // with colons removed, so "Auto:" inside a gained effect is accepted.
                            if (command.Length > 0)
                            {
                                AutoActEffectLine autoActCommand;
                                ContEffectLine contCommand;
                                CardDataCommand cardDataCommand;
                                if (!Enum.TryParse(command, true, out autoActCommand) && !Enum.TryParse(command, true, out contCommand) &&
                                    !Enum.TryParse(command.Replace(":", ""), true, out cardDataCommand))
                                {
                                    ErrorMessage("No AutoAct, Cont, or CardData effect line named " + command + " in card " + currentCard.id + " " + currentCard.name + "\n" + line);
                                }

                                AutoActEffectLine tmpEffect;
                                // The next raw line is compared with "{" after trimming. A comment
                                // or blank line in between counts as "not followed by a block".
                                if (Enum.TryParse(command, true, out tmpEffect))
                                {
                                    if (AutoActStartsBlock.Contains(tmpEffect))
                                    {
                                        if (lines[i + 1].Trim() != "{")
                                        {
                                            ErrorMessage(tmpEffect.ToString() + " must start a {} block on the next line. in card " + currentCard.id + " " + currentCard.name + "\n" + line);

                                        }
                                    }
                                    else
                                    {
                                        if (lines[i + 1].Trim() == "{")
                                        {
                                            ErrorMessage(tmpEffect.ToString() + " cannot be followed by a {} block. in card " + currentCard.id + " " + currentCard.name + "\n" + line);
                                        }
                                    }
                                }

                                ContEffectLine contEffect;
                                // A name that parses in both enums, such as If, is checked against
                                // both block lists.
                                if (Enum.TryParse(command, true, out contEffect))
                                {
                                    if (ContStartsBlock.Contains(contEffect))
                                    {
                                        if (lines[i + 1].Trim() != "{")
                                        {
                                            ErrorMessage(contEffect.ToString() + " must start a {} block on the next line. in card " + currentCard.id + " " + currentCard.name + "\n" + line);

                                        }
                                    }
                                    else
                                    {
                                        if (lines[i + 1].Trim() == "{")
                                        {
                                            ErrorMessage(contEffect.ToString() + " cannot be followed by a {} block. in card " + currentCard.id + " " + currentCard.name + "\n" + line);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Any line taken into a body clears the header flag.
                    nextLineOptional = false;
                    continue;
                }
                // At depth zero, a "}" can only be unmatched.
                if (command == "}")
                {
                    ErrorMessage("Unexpected } in " + currentCard.id + " " + currentCard.name);
                    continue;
                }
                    
                
                // Top-level lines are matched against CardDataCommand ignoring case and colons, so
                // "Name:" and "name" are the same command. Blank lines parse to None with an empty
                // command and do nothing.
                CardDataCommand actionEnum = CardDataCommand.None;
                Enum.TryParse(command.Replace(":",""), true, out actionEnum);
                if (actionEnum == CardDataCommand.None && command.Length > 0)
                {
                    if (currentCard != null)
                    {
                        ErrorMessage("Unknown command " + command + " in " + currentCard.id + " " + currentCard.name + "\n" + line);
                    }
                    else
                    {
                        ErrorMessage("Unknown command " + command + " outside card definition. \n" + line);
                    }
                }
                // A header sets the flag again below. Any other top-level line clears it, so a "{"
                // that does not directly follow its header is reported as an unknown command.
                nextLineOptional = false;
                if (actionEnum == CardDataCommand.Character)
                {
                    // A card is added to the folder as soon as its header is read. This lets later
                    // Clone lines in the same file find it. Character and Event reset the per-card
                    // effect numbering.
                    currentCard = new WeissCard();
                    currentCard.category = CardCategory.Character;
                    currentCard.id = parameter;
                    folder.cards.Add(currentCard);
                    actCount = 0;
                    autoCount = 0;
                    contCount = 0;
                }


                if (actionEnum == CardDataCommand.Event)
                {
                    currentCard = new WeissCard();
                    currentCard.category = CardCategory.Event;
                    currentCard.id = parameter;
                    folder.cards.Add(currentCard);
                    actCount = 0;
                    autoCount = 0;
                    contCount = 0;
                }


                if (actionEnum == CardDataCommand.Climax)
                {
                    currentCard = new WeissCard();
                    currentCard.category = CardCategory.Climax;
                    currentCard.id = parameter;
                    folder.cards.Add(currentCard);
                }




                if (actionEnum == CardDataCommand.Name)
                {
                    currentCard.name = parameter;
                }

                if (actionEnum == CardDataCommand.Image)
                {
                    currentCard.imageID = parameter;
                }



                // Fills in a missing image ID from the card ID by turning slashes and dashes into
                // underscores, so "XY/W01-012" becomes "XY_W01_012". It then reports missing name,
                // colour or power. Clearing nextRule and currentEffect keeps the following lines
                // from attaching to the previous card's last effect.
                if (actionEnum == CardDataCommand.EndCard)
                {
                    if (currentCard.imageID == "")
                    {
                        currentCard.imageID = currentCard.id.Replace("/", "_").Replace("-", "_");
                    }
                    if (currentCard.name == null || currentCard.name == "")
                    {
                        ErrorMessage("Card " + currentCard.id + " in file " + path + " has no name assigned.");
                    }
                    if (currentCard.color == CardColor.Undefined)
                    {
                        ErrorMessage("Card " + currentCard.id + " in file " + path + " has no color assigned.");
                    }
                    if (currentCard.category == CardCategory.Character && currentCard.power == 0)
                    {
                        ErrorMessage("Card " + currentCard.id + " in file " + path + " has no power assigned.");
                    }

                    if (bracketCount != 0)
                    {
                        ErrorMessage("Uneven Braces caught on EndCard on line " + i + " in file " + path + " (Line numbers are not accurate due to common effects replacements)");
                    }
                    nextRule = "";
                    currentEffect = null;
                }

                if (actionEnum == CardDataCommand.Color)
                {
                    bool colorFound = true;
                    // Accepts the colour name or its first letter, ignoring case.
                    switch (parameter.ToLower())
                    {
                        case "g":
                        case "green":
                            currentCard.color = CardColor.Green;
                            break;
                        case "r":
                        case "red":
                            currentCard.color = CardColor.Red;
                            break;
                        case "y":
                        case "yellow":
                            currentCard.color = CardColor.Yellow;
                            break;
                        case "b":
                        case "blue":
                            currentCard.color = CardColor.Blue;
                            break;
                        default:
                            colorFound = false;
                            break;
                    }
                    if (!colorFound)
                    {
                        ErrorMessage("Unknown color " + parameter + " In " + currentCard.id + " " + currentCard.name);
                    }
                }

                if (actionEnum == CardDataCommand.Level)
                {
                    // int.Parse throws on a non-numeric value; the catch below reports it.
                    currentCard.level = int.Parse(parameter);
                }

                if (actionEnum == CardDataCommand.Cost)
                {
                    currentCard.cost = int.Parse(parameter);
                }

                if (actionEnum == CardDataCommand.Soul)
                {
                    currentCard.soul = int.Parse(parameter);
                }

                if (actionEnum == CardDataCommand.Power)
                {
                    currentCard.power = int.Parse(parameter);
                }

                if (actionEnum == CardDataCommand.Combo)
                {
                    currentCard.combos.Add(parameter);
                }

                if (actionEnum == CardDataCommand.Army)
                {
                    // Army and DeckLimit append their rule text to the card text with no newline
                    // before it.
                    currentCard.deckLimit = 50;
                    currentCard.text += "Cont: You can put any number of cards with the same name as this card into your deck.";
                }

                if (actionEnum == CardDataCommand.DeckLimit)
                {
                    currentCard.deckLimit = int.Parse(parameter);
                    currentCard.text += "Cont: You can put up to " + currentCard.deckLimit.ToString() + " cards with the same name as this card into your deck.";
                }

                if (actionEnum == CardDataCommand.Text && bracketCount == 0)
                {
                    // Text lines add to the card text, separated by newlines, with a literal "\n"
                    // in the data turned into a line break. The first Text after an effect header
                    // also becomes that effect's text, unless it already has one.
                    if (currentCard.text != "")
                    {
                        currentCard.text += "\n";
                    }
                    currentCard.text += parameter.Replace("\\n", "\n");

                    if (currentEffect != null && currentEffect.text == "")
                    {
                        currentEffect.text = parameter.Replace("\\n", "\n");
                    }
                }

                // EffectText replaces the current effect's text, unlike Text, which fills it only
                // while it is empty.
                if (actionEnum == CardDataCommand.EffectText && currentEffect != null)
                {
                    currentEffect.text = parameter.Replace("\\n", "\n");
                }

                if (actionEnum == CardDataCommand.Trait1)
                {
                    currentCard.traits[0] = parameter;
                }

                if (actionEnum == CardDataCommand.Trait2)
                {
                    currentCard.traits[1] = parameter;
                }

                if (actionEnum == CardDataCommand.Trait3)
                {
                    currentCard.traits[2] = parameter;
                }

                if (actionEnum == CardDataCommand.Trigger)
                {
                    // Enum.Parse is case-sensitive here and throws on an unknown icon; the catch
                    // reports it.
                    currentCard.trigger = (TriggerIcon)Enum.Parse(typeof(TriggerIcon), parameter);
                }

                // "Cont: Label rest" creates a Cont effect from the label and the remaining text,
                // applies any pending Requirement, and opens the possibility of a body on the next
                // line.
                if (actionEnum == CardDataCommand.Cont && bracketCount == 0)
                {
                    ContEffectLabel ceEnum;
                    if (Enum.TryParse(firstParam, true, out ceEnum))
                    {
                        currentEffect = new CardEffect(CardEffectCategory.Cont, (int)ceEnum, secondParam);
                        currentEffect.activationRequirement = nextRule;
                        nextRule = "";
                        currentCard.cardEffectList.Add(currentEffect);
                        bracketCount = 0;
                        nextLineOptional = true;
                        contCount++;
                        currentEffect.number = contCount;
                    }
                    else
                    {
                        ErrorMessage("No ContEffectLabel named " + firstParam + ". In " + currentCard.id + " " + currentCard.name + ".\n" + line);
                    }
                }

                if (actionEnum == CardDataCommand.Auto && bracketCount == 0)
                {

                    string secondParam2 = null;
                    // "Auto: OnPlay|OnAttack rest" gives an effect whose orLabel is the second
                    // label. If that second label does not parse, it is ignored without an error.
                    if(firstParam.Contains("|"))
                    {
                        secondParam2 = firstParam.Substring(firstParam.IndexOf('|') + 1);
                        firstParam = firstParam.Substring(0, firstParam.IndexOf('|'));
                    }
                    AutoEffectLabel caEnum;
                    if (Enum.TryParse(firstParam, true, out caEnum))

                    {
                        currentEffect = new CardEffect(CardEffectCategory.Auto, (int)caEnum, secondParam);
                        AutoEffectLabel caEnum2;
                        if (secondParam2 != null && Enum.TryParse(secondParam2, true, out caEnum2))
                        {
                            currentEffect.orLabel = (int)caEnum2;
                        }
                        currentEffect.activationRequirement = nextRule;
                        nextRule = "";
                        currentCard.cardEffectList.Add(currentEffect);
                        bracketCount = 0;
                        nextLineOptional = true;
                        autoCount++;
                        currentEffect.number = autoCount;
                    }
                    else
                    {
                        ErrorMessage("No AutoEffectLabel named " + firstParam + ". In " + currentCard.id + " " + currentCard.name + ".\n" + line);
                    }
                }

                if (actionEnum == CardDataCommand.Act && bracketCount == 0)
                {
                    // For Act, the whole parameter, including any cost text, goes to the
                    // CardEffect constructor.
                    currentEffect = new CardEffect(CardEffectCategory.Act, parameter);
                    currentEffect.activationRequirement = nextRule;
                    nextRule = "";
                    currentCard.cardEffectList.Add(currentEffect);
                    bracketCount = 0;
                    nextLineOptional = true;
                    actCount++;
                    currentEffect.number = actCount;
                    if (errorChecking)
                    {
                        EffectCost.ParseCost(parameter, "in card " + currentCard.id + " " + currentCard.name + "\n" + line);
                    }
                }

                if (actionEnum == CardDataCommand.Act_Backup && bracketCount == 0)
                {
                    currentEffect = new CardEffect(CardEffectCategory.Act_Backup, parameter);
                    currentEffect.activationRequirement = nextRule;
                    nextRule = "";
                    currentCard.cardEffectList.Add(currentEffect);
                    bracketCount = 0;
                    nextLineOptional = true;
                    // Act_Backup shares its numbering with Act, so the two kinds are counted in
                    // one sequence.
                    actCount++;
                    currentEffect.number = actCount;
                    if (errorChecking)
                    {
                        EffectCost.ParseCost(parameter, "in card " + currentCard.id + " " + currentCard.name + "\n" + line);
                    }
                }

                if (actionEnum == CardDataCommand.Effect && bracketCount == 0)
                {
                    // Effect and HandAction bodies are not numbered.
                    currentEffect = new CardEffect(CardEffectCategory.Event, 0);
                    currentCard.cardEffectList.Add(currentEffect);
                    currentEffect.activationRequirement = nextRule;
                    nextRule = "";
                    bracketCount = 0;
                    nextLineOptional = true;
                }

                if (actionEnum == CardDataCommand.HandAction)
                {
                    currentEffect = new CardEffect(CardEffectCategory.HandAction, 0);
                    currentEffect.stringParam = parameter;
                    currentCard.cardEffectList.Add(currentEffect);
                    currentEffect.activationRequirement = nextRule;
                    nextRule = "";
                    bracketCount = 0;
                    nextLineOptional = true;
                }

                // Builds a complete Backup effect from one line, using the level and cost the card
                // has at this point, so Level and Cost must come before Backup. For parameter 1500
                // on a level 1, cost 1 card, the requirement is "Compare MyLevel 1 OrMore" and the
                // text is "Act: BACKUP<b> 1500 Level 1</b> [(1) Discard this card]".
                if (actionEnum == CardDataCommand.Backup)
                {
                    currentEffect = new CardEffect(CardEffectCategory.Act_Backup, 0);
                    currentEffect.activationRequirement = "Compare MyLevel "+ currentCard.level + " OrMore";
                    currentEffect.stringParam = currentCard.cost + "";
                    currentEffect.AddLine("{");
                    currentEffect.AddLine("TargetMyCharacterInBattle");
                    currentEffect.AddLine("GainPower " + parameter);
                    currentEffect.AddLine("}");
                    currentEffect.text = "Act: BACKUP<b> " + parameter + " Level " + currentCard.level + "</b> [";
                    if(currentCard.cost>0)
                    {
                        currentEffect.text += "(" + currentCard.cost + ") ";
                    }
                    currentEffect.text += "Discard this card]";
                    // The newline is added only when the card already has effects, then the Backup
                    // text is appended to the card text.
                    if(currentCard.cardEffectList.Count > 0)
                    {
                        currentCard.text += "\n";
                    }
                    currentCard.text += currentEffect.text;
                    currentCard.cardEffectList.Add(currentEffect);
                    currentCard.backupValue = int.Parse(parameter);
                    currentCard.aiTags.Add(AICardTags.Backup);
                }


                if (actionEnum == CardDataCommand.Requirement && bracketCount == 0)
                {
                    // Held until the next effect header consumes it. A Requirement with a single
                    // word keeps a trailing space.
                    nextRule = firstParam + " " + secondParam;
                }

                if (actionEnum == CardDataCommand.ActivationRequirement && bracketCount == 0)
                {
                    // Overwrites the requirement of the effect already built; with no current
                    // effect this throws and is reported by the catch.
                    currentEffect.activationRequirement = firstParam + " " + secondParam;
                }

                if (actionEnum == CardDataCommand.Counter)
                {
                    currentCard.hasCounter = true;
                }
                if (actionEnum == CardDataCommand.Tag)
                {
                    AICardTags aITagsEnum;
                    if (Enum.TryParse(parameter, true, out aITagsEnum))
                    {
                        currentCard.aiTags.Add(aITagsEnum);
                    }
                    else
                    {
                        ErrorMessage("Unknown AI Tag " + parameter + ". In " + currentCard.id + " " + currentCard.name + ".\n" + line);
                    }
                }

                if(actionEnum == CardDataCommand.AINote)
                {
                    currentCard.aiNotes.Add(parameter);
                }

                if (actionEnum == CardDataCommand.EffectNote && bracketCount == 0)
                {
                    currentEffect.effectNotes.Add(parameter);
                }

                if (actionEnum == CardDataCommand.TimesPerTurn && bracketCount == 0)
                {
                    currentEffect.activationLimit = int.Parse(parameter);
                }

                if (actionEnum == CardDataCommand.Clone)
                {
                    // FindCard with fallback may parse another folder first. A source in this same
                    // file must be defined above this line, because cards are added as they are
                    // read.
                    WeissCard cloneCard = FindCard(parameter);
                    if (cloneCard != null)
                    {
                        currentCard.CopyFrom(cloneCard);
                    }
                }
                // Quick, Slow, Instant, InMemory, Alarm and InWaitingRoom modify the most recent
                // effect header.
                if (actionEnum == CardDataCommand.Quick)
                {
                    currentEffect.effectSpeed = EffectSpeedType.Quick;
                }
                if (actionEnum == CardDataCommand.Slow)
                {
                    currentEffect.effectSpeed = EffectSpeedType.Slow;
                }
                if (actionEnum == CardDataCommand.Instant)
                {
                    currentEffect.effectSpeed = EffectSpeedType.Instant;
                }

                if (actionEnum == CardDataCommand.InMemory)
                {
                    currentEffect.autoActivatesInMemory = true;
                }
                if (actionEnum == CardDataCommand.Alarm)
                {
                    currentEffect.autoActivatesOnTopOfClock = true;
                }
                if (actionEnum == CardDataCommand.InWaitingRoom)
                {
                    currentEffect.autoActivatesInWaitingRoom = true;
                }
                if (actionEnum == CardDataCommand.ConditionalTrigger)
                {
                    currentCard.conditionalTrigger = new WeissCard.ConditionalTriggerIcon();
                    // "ConditionalTrigger: Soul cond words" gives icon Soul and condition "cond
                    // words". If the icon name does not parse, the icon keeps its default value
                    // without an error.
                    Enum.TryParse(splitLine[1], true, out currentCard.conditionalTrigger.icon);
                    currentCard.conditionalTrigger.condition = "";
                    for (int j = 2; j < splitLine.Length; j++)
                    {
                        currentCard.conditionalTrigger.condition += splitLine[j];
                        if (j != splitLine.Length - 1)
                        {
                            currentCard.conditionalTrigger.condition += " ";
                        }
                    }
                }
            }
            catch(Exception e)
            {
                ErrorMessage("Exception reading line " + i + " of " + path + " "+line+"\nCard: "+currentCard.name+"\n" + e.ToString());
            }
        }

        // Runs after the whole file is parsed, because alternate-art entries are copies of cards
        // defined in it.
        ReadExtraRarities(folder);
    }

    /// <summary>
    /// For each unscanned prefix, reads StreamingAssets/AlternateArtwork/ followed by the part of
    /// the prefix after its first "/". Image files become copies of their base card with their own
    /// ID and artwork file. Each .txt file becomes a copy that uses an animated sprite sheet
    /// described by that file.
    /// </summary>
    static void ReadExtraRarities(SeriesFolder seriesFolder)
    {
        foreach (string folderName in seriesFolder.prefixes)
        {
            if (!altArtLoadedPrefixes.Contains(folderName))
            {
                altArtLoadedPrefixes.Add(folderName);
                string shortFolderName = folderName.Substring(folderName.IndexOf("/") + 1);
                string filePath = Application.streamingAssetsPath + "/" + "AlternateArtwork/" + shortFolderName;
                DirectoryInfo rootDirectory = new DirectoryInfo(filePath);
                if (rootDirectory.Exists)
                {

                    foreach (var artworkFile in rootDirectory.GetFiles())
                    {
                        if (artworkFile.Extension == ".jpg" || artworkFile.Extension == ".png")
                        {

                            // The file name without its extension is taken as a card number with a
                            // one-letter rarity at the end.
                            string fileNameNoExtension = artworkFile.Name.Substring(0, artworkFile.Name.IndexOf(artworkFile.Extension));

                            // Drops the rarity letter and keeps what follows the last underscore.
                            // For prefix "XY/W01", "XY_W01_012S.png" gives "012", and the
                            // candidate base IDs "XY/W01-012" and "XY/W01-E012".
                            string cardIDNoRarity = fileNameNoExtension.Substring(0, fileNameNoExtension.Length - 1);
                            if (cardIDNoRarity.Contains("_"))
                            {
                                cardIDNoRarity = cardIDNoRarity.Substring(cardIDNoRarity.LastIndexOf('_') + 1);
                            }
                            string normalCardID = folderName + "-" + cardIDNoRarity;
                            string ECardID = folderName + "-E" + cardIDNoRarity;
                            // Numbers starting with T or P get the "E" after that letter, so "T05"
                            // yields "XY/W01-TE05".
                            if (cardIDNoRarity.StartsWith("T"))
                            {
                                ECardID = folderName + "-TE" + cardIDNoRarity.Substring(1);
                            }
                            if (cardIDNoRarity.StartsWith("P"))
                            {
                                ECardID = folderName + "-PE" + cardIDNoRarity.Substring(1);
                            }
                            WeissCard basedOn = FindCard(normalCardID, false, true);
                            if (basedOn == null)
                            {
                                basedOn = FindCard(ECardID, false, true);
                            }
                            // An exact lookup without fallback. If a card with this full ID
                            // already exists, that card is used, and no copy is made.
                            WeissCard foundCard = FindCard(folderName + "-" + fileNameNoExtension, false, false);
                            if (foundCard != null)
                            {
                                seriesFolder.cards.Add(foundCard);
                            }
                            else
                            {
                                if (basedOn != null)
                                {
                                    WeissCard card = new WeissCard();
                                    // The new ID is the base ID plus the file's rarity letter, for
                                    // example "XY/W01-012" plus "S". With imageID cleared,
                                    // GetImage loads the file named by altImage.
                                    card.id = basedOn.id + fileNameNoExtension[fileNameNoExtension.Length - 1];
                                    card.category = basedOn.category;
                                    card.CopyFrom(basedOn);
                                    card.imageID = null;
                                    card.altImage = artworkFile;
                                    seriesFolder.cards.Add(card);
                                }
                                else
                                {
                                    Debug.LogWarning("No card found for alt artwork of " + normalCardID + " or " + ECardID);
                                }
                            }
                        }

                        //Animation?
                        if (artworkFile.Extension == ".txt")
                        {
                            // Animated entries take the base ID without the rarity letter and
                            // without the underscore handling used for images. The new card's ID
                            // is the prefix, a dash and the full file name.
                            string fileNameNoExtension = artworkFile.Name.Substring(0, artworkFile.Name.IndexOf(artworkFile.Extension));

                            string cardIDNoRarity = fileNameNoExtension.Substring(0, fileNameNoExtension.Length - 1);
                            string normalCardID = folderName + "-" + cardIDNoRarity;
                            WeissCard basedOn = FindCard(normalCardID, false, true);
                            if (basedOn != null)
                            {



								WeissCard card = new WeissCard();
								card.id = folderName + "-" + fileNameNoExtension;
								card.category = basedOn.category;
								card.CopyFrom(basedOn);
								card.imageID = null;
								seriesFolder.cards.Add(card);
								card.animatedArtworkData = new AnimatedArtworkData();
								// The sheet is expected at sheet.jpg inside a subdirectory named
								// after the .txt file.
								card.animatedArtworkData.textureAddress = filePath + "/" + fileNameNoExtension + "/sheet.jpg";
								Debug.Log("texture address: "+card.animatedArtworkData.textureAddress);

								// Recognised lines are "Frames N", "FPS F", "Columns N" and any
								// line starting with "Boomerang". A value that fails to parse
								// throws, and no catch in this path handles it.
								foreach (string str in File.ReadAllLines(artworkFile.FullName))
								{
									if (str.StartsWith("Frames "))
									{
										card.animatedArtworkData.frames = int.Parse(str.Substring(str.IndexOf(" ")).Trim());
										Debug.Log("Frames: "+card.animatedArtworkData.frames);

									}
									if (str.StartsWith("FPS "))
									{
										card.animatedArtworkData.framesPerSecond = float.Parse(str.Substring(str.IndexOf(" ")).Trim());
										Debug.Log("FPS: " + card.animatedArtworkData.framesPerSecond);
									}
									if (str.StartsWith("Columns "))
									{
										card.animatedArtworkData.columns = int.Parse(str.Substring(str.IndexOf(" ")).Trim());
										Debug.Log("Columns: " + card.animatedArtworkData.columns);
									}
									if (str.StartsWith("Boomerang"))
									{
										card.animatedArtworkData.boomerang = true;
									}
								}
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Every "Define: " header starts a new template, and each following non-blank line is appended
    /// to it after removing "//" comments and trimming, so indentation is lost. Body lines before
    /// the first header throw, because there is no current template.
    /// </summary>
    static void ReadCommonEffects()
    {
        string[] lines = Regex.Split(Resources.Load<TextAsset>("CommonEffects").text, "\n");
        CommonEffect currentCommonEffect = null;
        for (int i = 0; i < lines.Length; i++)
        {

            string line = Regex.Split(lines[i], "//")[0].Trim();

            if (line == "")
            {
                continue;
            }
            if (line.StartsWith("Define: "))
            {
                // The template text starts after the first space, so "Define: Foo(a, b)" passes
                // "Foo(a, b)" to CommonEffect.
                currentCommonEffect = new CommonEffect(line.Substring(line.IndexOf(' ') + 1));
                commonEffects.Add(currentCommonEffect);
                continue;
            }
            currentCommonEffect.text += line + "\n";
        }
    }

    /// <summary>
    /// Parse card text for a single effect that is not in a card library
    /// </summary>
    /// <param name="lines"></param>
    /// <returns></returns>
    public static CardEffect ParseSingleEffect(string[] lines)
    {
        int bracketCount = 0;
        bool nextLineOptional = false;
        string nextRule = "";
        CardEffect currentEffect = null;

        for (int i = 0; i < lines.Length; i++)
        {


            string line = Regex.Split(lines[i], "//")[0].Trim();

            string[] splitLine = Regex.Split(line, "(?<! .*) ");

            string command = splitLine[0].Trim();
            string parameter = "";
            if (splitLine.Length > 1)
            {
                parameter = splitLine[1].Trim().Trim();
            }

            splitLine = Regex.Split(parameter, "(?<! .*) ");

            string firstParam = splitLine[0].Trim();
            string secondParam = "";
            if (splitLine.Length > 1)
            {
                for (int j = 1; j < splitLine.Length; j++)
                {
                    secondParam += splitLine[j];
                    if (j != splitLine.Length - 1)
                    {
                        secondParam += " ";
                    }
                }
            }

            // Body collection works as in ReadSeriesFolder: lines are appended verbatim and the
            // depth tracks the braces until it returns to zero.
            if (nextLineOptional && command == "{" || bracketCount > 0)
            {
                if (currentEffect != null)
                {
                    currentEffect.AddLine(line);
                    if (command == "{")
                    {
                        bracketCount++;
                    }
                    if (command == "}")
                    {
                        bracketCount--;
                    }
                }
                nextLineOptional = false;
                continue;
            }

            nextLineOptional = false;

            CardDataCommand actionEnum = CardDataCommand.None;
            Enum.TryParse(command.Replace(":", ""), true, out actionEnum);

            if (actionEnum == CardDataCommand.None && command.Length > 0)
            {
                ErrorMessage("Unknown command " + command + " in a gained effect." + line);
            }

            //Used for effects with continuous messages, adding/removing triggers, adding traits, etc.
            if (actionEnum == CardDataCommand.Cont && bracketCount == 0)
            {
                ContEffectLabel ceEnum;
                if (Enum.TryParse(firstParam, true, out ceEnum))
                {
                    currentEffect = new CardEffect(CardEffectCategory.Cont, (int)ceEnum, secondParam);
                    currentEffect.activationRequirement = nextRule;
                    nextRule = "";
                    bracketCount = 0;
                    nextLineOptional = true;
                    currentEffect.number = 0;
                }
                else
                {
                    ErrorMessage("Unknown cont effect label \"" + firstParam + "\" in \"" + line + "\"");
                }
            }

            //Used for effects that happen during encore, bounce of the target leaving play, etc.
            else if (actionEnum == CardDataCommand.Auto && bracketCount == 0)
            {
                string secondParam2 = null;
                if (firstParam.Contains("|"))
                {
                    secondParam2 = firstParam.Substring(firstParam.IndexOf('|') + 1);
                    firstParam = firstParam.Substring(0, firstParam.IndexOf('|'));
                }
                AutoEffectLabel caEnum;
                if (Enum.TryParse(firstParam, true, out caEnum))

                {
                    currentEffect = new CardEffect(CardEffectCategory.Auto, (int)caEnum, secondParam);
                    AutoEffectLabel caEnum2;
                    if (secondParam2 != null && Enum.TryParse(secondParam2, true, out caEnum2))
                    {
                        currentEffect.orLabel = (int)caEnum2;
                    }
                    currentEffect.activationRequirement = nextRule;
                    nextRule = "";
                    bracketCount = 0;
                    nextLineOptional = true;
                    currentEffect.number = 0;
                }
                else
                {
                    ErrorMessage("Unknown auto effect label \"" + firstParam + "\" in \"" + line + "\"");
                    return null;
                }
            }

            //Used for effect that might activate on the encored character before it comes back to the stage.
            else if (actionEnum == CardDataCommand.Act && bracketCount == 0)
            {
                currentEffect = new CardEffect(CardEffectCategory.Act, parameter);
                currentEffect.activationRequirement = nextRule;
                nextRule = "";
                bracketCount = 0;
                nextLineOptional = true;
                currentEffect.number = 0;
            }

            else if (actionEnum == CardDataCommand.Act_Backup && bracketCount == 0)
            {
                currentEffect = new CardEffect(CardEffectCategory.Act_Backup, parameter);
                currentEffect.activationRequirement = nextRule;
                nextRule = "";
                bracketCount = 0;
                nextLineOptional = true;
                currentEffect.number = 0;
            }

            else if (actionEnum == CardDataCommand.Effect && bracketCount == 0)
            {
                currentEffect = new CardEffect(CardEffectCategory.Event, 0);
                currentEffect.number = 0;
                bracketCount = 0;
                nextLineOptional = true;
            }

            else if (actionEnum == CardDataCommand.HandAction)
            {
                currentEffect = new CardEffect(CardEffectCategory.HandAction, 0);
                // The stored parameter is rebuilt from its two parts, so a single-word HandAction
                // parameter ends with a space.
                currentEffect.stringParam = firstParam + " " + secondParam;
                currentEffect.activationRequirement = nextRule;
                nextRule = "";
                bracketCount = 0;
                nextLineOptional = true;
                currentEffect.number = 0;
            }

            else if (actionEnum == CardDataCommand.Requirement && bracketCount == 0)
            {
                nextRule = firstParam + " " + secondParam;
            }

            //Activation Requirements rarely get gained.
            if (actionEnum == CardDataCommand.ActivationRequirement && bracketCount == 0)
            {
                currentEffect.activationRequirement = firstParam + " " + secondParam;
            }

            //EffectNotes can be gained, so they're allowed to be built attached to common effects.
            else if (actionEnum == CardDataCommand.EffectNote && bracketCount == 0)
            {
                currentEffect.effectNotes.Add(parameter);
            }
            else if (actionEnum == CardDataCommand.Text)
            {
                // Text replaces the effect text rather than appending, and a literal "\n" becomes
                // a line break. Like every modifier here, it throws if no header came before it.
                currentEffect.text = parameter.Replace("\\n", "\n");
            }

            //TimesPerTurn is allowed to be gained.
            else if (actionEnum == CardDataCommand.TimesPerTurn && bracketCount == 0)
            {
                currentEffect.activationLimit = int.Parse(parameter);
            }
            else if (actionEnum == CardDataCommand.Quick)
            {
                currentEffect.effectSpeed = EffectSpeedType.Quick;
            }
            else if (actionEnum == CardDataCommand.Slow)
            {
                currentEffect.effectSpeed = EffectSpeedType.Slow;
            }
            else if (actionEnum == CardDataCommand.Instant)
            {
                currentEffect.effectSpeed = EffectSpeedType.Instant;
            }
            else if (actionEnum == CardDataCommand.InMemory)
            {
                currentEffect.autoActivatesInMemory = true;
            }
            else if (actionEnum == CardDataCommand.Alarm)
            {
                currentEffect.autoActivatesOnTopOfClock = true;
            }
            else if (actionEnum == CardDataCommand.InWaitingRoom)
            {
                currentEffect.autoActivatesInWaitingRoom = true;
            }
        }
        return currentEffect;
    }

    /// <summary>
    /// Applies each "from=to" line of the translation file to both "&lt;from&gt;" and "«from»"
    /// forms. Lines without "=", or starting with it, are skipped. Pairs apply in file order, so
    /// "A=B" followed by "B=C" turns "&lt;A&gt;" into "&lt;C&gt;".
    /// </summary>
    public static string TryTranslatingTraits(string text)
    {
        if (traitTranslation != null)
        {
            foreach (string str in traitTranslation)
            {
                int splitIndex = str.IndexOf('=');
                if (splitIndex > 0)
                {
                    string from = str.Substring(0, splitIndex).Trim();
                    string to = str.Substring(splitIndex + 1).Trim();
                    Debug.Log(from + " to " + to);
                    text = text.Replace("<" + from + ">", "<" + to + ">");
                    text = text.Replace("«" + from + "»", "«" + to + "»");
                }
            }
        }
        return text;
    }

    /// <summary>
    /// Always logs a warning. The message is also shown in the UI when a main menu instance exists,
    /// and parsing continues either way.
    /// </summary>
    static void ErrorMessage(string text)
    {
        Debug.LogWarning("ErrorMessage: " + text);

        if (MainMenuSingleton.instance)
        {
            MainMenuSingleton.instance.ErrorMessage(text);
        }
    } 

    /// <summary>
    /// Returns the new ID of the first pair whose old ID matches exactly, case included. The
    /// mapping is one step only: with pairs A to B and B to C, "A" returns "B".
    /// </summary>
    public static string CheckID(string id)
    {
        foreach (RenamedID rid in renamedCardIDs)
        {
            if(rid.oldID == id)
            {
                Debug.Log(id + " has had its ID changed to " + rid.newID);
                return rid.newID;
            }
        }
        return id;
    }

    /// <summary>
    /// Uses the text before the first dash and returns the series name once for every folder in
    /// that series that lists the prefix, so a name can repeat. An ID with no dash, or a dash
    /// first, gives an empty list.
    /// </summary>
    public static List<string> GetCardSeries(string id)
    {
        List<string> series = new List<string>();
        int prefixCount = id.IndexOf('-');
        if(prefixCount > 0)
        {
            string cardSeries = id.Substring(0, prefixCount);
            foreach(Series s in allSeries)
            {
                foreach(SeriesFolder sf in s.seriesFolders)
                {
                    if (sf.prefixes.Contains(cardSeries.ToUpper()))
                    {
                        series.Add(s.seriesName);
                    }
                }
            }

        }
        return series;
    }

    /// <summary>
    /// One old/new ID pair read from the RenamedCardIDs resource in Setup.
    /// </summary>
    class RenamedID
    {
        public string oldID;
        public string newID;

        public RenamedID(string oldID, string newID)
        {
            this.oldID = oldID;
            this.newID = newID;
        }
    }
}
