/*
 * Turns the lines of an AI rule file into sections and answers questions written in that file's
 * small expression language about the current game. AfterDeckCreated prepares the file in a fixed
 * order: it strips comments, then groups lines into titled sections, then checks card references,
 * then reads the header settings. TestCondition splits a statement at logical and comparison
 * operators and hands each operand to TestValue. TestValue does arithmetic and resolves numbers,
 * bracketed card names, functions and card values; most functions are answered by
 * TestConditionFunction from the board, zones and planned attacks. GetPriority and the
 * CheckForCardLabel overloads read priority-list and per-card sections line by line and use
 * TestCondition to decide which lines apply.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Text.RegularExpressions;
using Mirror;

public partial class AIVersion6 : AI {

    /// <summary>
    /// Raw lines of the AI file. AfterDeckCreated rewrites them in place, and
    /// CheckForSpellingErrors reports the zero-based index into this array as the line number.
    /// </summary>
    public string[] AIFileLines;

    /// <summary>
    /// Matched without regard to case against the first word of each header line, so "experience"
    /// and "Experience" both select Experience.
    /// </summary>
    enum HeaderItem { Priority=0, Experience, BackstageMode, ActMode }
    /// <summary>
    /// Set by the Experience header line; it stays 0 if the header has no such line.
    /// </summary>
    private int desiredExperience = 0;
    /// <summary>
    /// True only when the BackstageMode header's second word is "auto" in any case; any other word
    /// leaves it false.
    /// </summary>
    private bool automaticBackstage;
    /// <summary>
    /// True only when the ActMode header's second word is "auto" in any case.
    /// </summary>
    private bool automaticAct;
    private int savedStock;
    private DeckCard plannedSearchTarget = null;
    private string searchTargetIf;
    private string costTargetIf;
    private bool willUseNextAuto = false;
    private CardZone powerGainTargetZone = null;
    /// <summary>
    /// ClimaxIsPlanned reports 1 while this is non-null and 0 when it is null.
    /// </summary>
    private DeckCard plannedClimax = null;

    private bool keepOpenBackstage = false;

    protected override void DebugUpdate() {

    }

    /// <summary>
    /// The order matters. Sections must exist before CheckForSpellingErrors looks up card entries
    /// and before ReadHeader fetches the Header section, and comments must be stripped before
    /// either runs.
    /// </summary>
    public override void AfterDeckCreated() {
        for (int i = 0; i < AIFileLines.Length; i++)
            AIFileLines[i] = Regex.Split(AIFileLines[i], "//")[0].Trim();
        SplitFileIntoSections();
        CheckForSpellingErrors();
        ReadHeader();
    }

    #region FileReading

    /// <summary>
    /// Reads the Header section line by line, splitting each line on single spaces and matching the
    /// first word to a HeaderItem. The words that follow are then read according to that item.
    /// </summary>
    void ReadHeader() {
        AIFileSection header = GetFileSection(SectionName.Header);
        for (int i = 0; i < header.lines.Count; i++) {
            string line = header.lines[i];
            // The split is on exactly one space, so doubled spaces produce empty words. Empty
            // words never parse as colors, and an empty second word makes int.Parse throw for
            // Experience.
            string[] tagSplit = Regex.Split(line, " ");
            if (Enum.TryParse<HeaderItem>(tagSplit[0], true, out HeaderItem item)) {
                if (item == HeaderItem.Priority) {
                    for (int j = 1; j < tagSplit.Length; j++) {
                        // Colors are parsed with case sensitivity and appended in the order
                        // written, so "Priority Red Blue" ranks Red before Blue. Words that are
                        // not colors are skipped without any message.
                        if (Enum.TryParse(tagSplit[j], out CardColor color)) {
                            colorPriority.Add(color);
                        }
                    }
                }

                // The second word must be an integer. int.Parse throws if the word is not a
                // number, and a missing second word throws an index error.
                if (item == HeaderItem.Experience)
                    this.desiredExperience = int.Parse(tagSplit[1]);
                if (item == HeaderItem.ActMode)
                    this.automaticAct = tagSplit[1].ToLower() == "auto";
                if (item == HeaderItem.BackstageMode)
                    this.automaticBackstage = tagSplit[1].ToLower() == "auto";
                
            } else {
                // An unknown first word is reported, but the loop carries on and the line is still
                // logged below.
                MainMenuSingleton.instance.ErrorMessage("AI File Error: " + tagSplit[0] + " is not a HeaderItem");
            }
            AILog(line);
        }
    }
    /// <summary>
    /// Runs three checks. It warns about any bracketed name that no deck card has, reports lines
    /// whose parentheses do not balance, and reports deck cards that have no "[Name]" section.
    /// </summary>
    void CheckForSpellingErrors() {
        List<string> cardNamesInDeck = new List<string>();

        // The list holds each distinct card name once, so duplicate copies in the deck are checked
        // only once.
        foreach (DeckCard card in player.myCards) {
            if (!cardNamesInDeck.Contains(card.name))
                cardNamesInDeck.Add(card.name);
        }

        for (int i = 0; i < AIFileLines.Length; i++) {
            string line = AIFileLines[i];

            // Holds the position of the most recent '[' on the line and is not reset at ']'. If a
            // ']' comes before any '[', the text from the start of the line is taken as the name.
            int cardNameOpenIndex = -1;
            // Only the net count is tested at the end of the line, so a line with ")(" gives zero
            // and is not reported.
            int parenthesisCount = 0;
            for (int j = 0; j < line.Length; j++) {
                if (line[j] == '['){ 
                    cardNameOpenIndex = j;
                }

                if (line[j] == ']') {
                    string cardName = line.Substring(cardNameOpenIndex + 1, j - cardNameOpenIndex - 1);
                    if (!cardNamesInDeck.Contains(cardName)) {
                        AILog("Deck does not have a card named [" + cardName + "]");
                        Debug.LogWarning("Deck does not have a card named [" + cardName + "]");
                    }
                }

                if (line[j] == '(') {
                    parenthesisCount++;
                }
                if (line[j] == ')') {
                    parenthesisCount--;
                }
            }

            if (parenthesisCount != 0) {
                // The reported number is the zero-based index into AIFileLines and counts blank
                // and comment lines too.
                MainMenuSingleton.instance.ErrorMessage("AI File Error: Mismatched () in line #" + i + " " + line);
            }
        }

        // Each distinct deck card needs a section whose title is exactly its bracketed name, for
        // example "Section [Foo]", which gives the title "[Foo]".
        foreach (string cardName in cardNamesInDeck) {
            if (GetFileSection("[" + cardName + "]") == null) {
                MainMenuSingleton.instance.ErrorMessage("There is no entry for [" + cardName + "] in the AI file.");
            }
        }
    }

    /// <summary>
    /// Builds the sections list in file order. Lines before the first "Section " line are dropped,
    /// and empty lines are never stored.
    /// </summary>
    void SplitFileIntoSections() {
        AIFileSection currentSection = null;
        for (int i = 0; i < AIFileLines.Length; i++) {
            string line = AIFileLines[i];

            // The match is case-sensitive and needs the trailing space. The title is whatever
            // follows the first 8 characters, trimmed, and the header line itself is not added to
            // the section's lines.
            if (line.StartsWith("Section ")) {
                currentSection = new AIFileSection();
                currentSection.title = line.Substring(8).Trim();
                sections.Add(currentSection);
            } else if (currentSection != null) {
                if (line.Length > 0) {
                    currentSection.lines.Add(line);
                }
            }
        }
    }

    /// <summary>
    /// Evaluates a statement as true or false. A null or blank statement is true, so an empty
    /// condition never blocks a line. Logical operators are split first, then NOT, then
    /// comparisons, and anything left is treated as a value.
    /// </summary>
    bool TestCondition(string statement, DeckCard card) {
        if (statement == null)
            return true;

        statement = statement.Trim();
        if (statement == "")
            return true;

        // The triple forms are tried before the double ones, so they bind more loosely. "a && b
        // ||| c" becomes (a && b) OR c, while "a ||| b && c" becomes a OR (b && c).
        int ORIndex = IndexOfOutsideParenthesis(statement, "|||", 0);
        // The check is > 0, not >= 0, so an operator at the very first character is never used as
        // a split point.
        if (ORIndex > 0) {
            string left = statement.Substring(0, ORIndex).Trim();
            string right = statement.Substring(ORIndex + 3).Trim();
            return TestCondition(left, card) || TestCondition(right, card);
        }

        int andIndex = IndexOfOutsideParenthesis(statement, "&&&", 0);
        if (andIndex > 0) {
            string left = statement.Substring(0, andIndex).Trim();
            string right = statement.Substring(andIndex + 3).Trim();
            return TestCondition(left, card) && TestCondition(right, card);
        }

        // This is reached only when no "|||" or "&&&" was found, so "a || b && c" evaluates as a
        // OR (b && c).
        int oldORIndex = IndexOfOutsideParenthesis(statement, "||", 0);
        if (oldORIndex > 0) {
            string left = statement.Substring(0, oldORIndex).Trim();
            string right = statement.Substring(oldORIndex + 2).Trim();
            return TestCondition(left, card) || TestCondition(right, card);
        }

        int oldAndIndex = IndexOfOutsideParenthesis(statement, "&&", 0);
        if (oldAndIndex > 0) {
            string left = statement.Substring(0, oldAndIndex).Trim();
            string right = statement.Substring(oldAndIndex + 2).Trim();
            return TestCondition(left, card) && TestCondition(right, card);
        }

        // Binary operators have already been split off, so NOT applies only to its own operand.
        // "NOT a && b" means (NOT a) AND b. The prefix is matched without regard to case.
        if (statement.ToUpper().StartsWith("NOT ")) {
            return !TestCondition(statement.Substring(4).Trim(), card);
        }

        if (statement.ToUpper().StartsWith("!")) {
            return !TestCondition(statement.Substring(1).Trim(), card);
        }

        // Lets either "=" or "==" mean equality. "!=", ">=" and "<=" are left as they are.
        statement = statement.Replace("==", "=");

        // All positions are found first and then tested in a fixed order. Testing ">=" before ">"
        // and "!=" before "=" keeps "a >= 3" from being split at ">" into "a" and "= 3".
        int greaterOrEqIndex = IndexOfOutsideParenthesis(statement, ">=", 0);
        int greaterIndex = IndexOfOutsideParenthesis(statement, ">", 0);
        int lesserOrEqIndex = IndexOfOutsideParenthesis(statement, "<=", 0);
        int lesserIndex = IndexOfOutsideParenthesis(statement, "<", 0);
        int notEqIndex = IndexOfOutsideParenthesis(statement, "!=", 0);
        int eqIndex = IndexOfOutsideParenthesis(statement, "=", 0);

        if (greaterOrEqIndex > 0) {
            string left = statement.Substring(0, greaterOrEqIndex).Trim();
            string right = statement.Substring(greaterOrEqIndex + 2).Trim();
            return TestValue(left, card) >= TestValue(right, card);
        } else if (greaterIndex > 0) {
            string left = statement.Substring(0, greaterIndex).Trim();
            string right = statement.Substring(greaterIndex + 1).Trim();
            return TestValue(left, card) > TestValue(right, card);
        } else if (lesserOrEqIndex > 0) {
            string left = statement.Substring(0, lesserOrEqIndex).Trim();
            string right = statement.Substring(lesserOrEqIndex + 2).Trim();
            return TestValue(left, card) <= TestValue(right, card);
        } else if (lesserIndex > 0) {
            string left = statement.Substring(0, lesserIndex).Trim();
            string right = statement.Substring(lesserIndex + 1).Trim();
            return TestValue(left, card) < TestValue(right, card);
        } else if (notEqIndex > 0) {
            string left = statement.Substring(0, notEqIndex).Trim();
            string right = statement.Substring(notEqIndex + 2).Trim();
            return TestValue(left, card) != TestValue(right, card);
        } else if (eqIndex > 0) {
            string left = statement.Substring(0, eqIndex).Trim();
            string right = statement.Substring(eqIndex + 1).Trim();
            return TestValue(left, card) == TestValue(right, card);
        } else {
            // With no comparison, a value counts as true only when it is positive. "Stock" is true
            // with 1 or more stock, and "Stock - 3" needs at least 4.
            return TestValue(statement, card) > 0;
        }
    }

    /// <summary>
    /// Evaluates a numeric expression. The order of checks is binary + or -, then *, then a leading
    /// unary minus, then a number literal, then a bracketed card name, then a ConditionFunction,
    /// and last a ComparableValue.
    /// </summary>
    float TestValue(string statement, DeckCard card) {
        if (statement.Length == 0)
            return 0;

        // Splitting at the last additive operator makes the expression left-associative: "10 - 3 -
        // 2" becomes (10 - 3) - 2 = 5. Because + and - are split before *, "2 * 3 + 1" becomes (2
        // * 3) + 1 = 7.
        int additiveIndex = LastIndexOfAdditiveOperator(statement);
        if (additiveIndex > 0) {
            string left = statement.Substring(0, additiveIndex).Trim();
            string right = statement.Substring(additiveIndex + 1).Trim();
            if (statement[additiveIndex] == '-')
                return TestValue(left, card) - TestValue(right, card);
            return TestValue(left, card) + TestValue(right, card);
        }

        // Splits at the first '*'. Multiplication is associative, so "a * b * c" evaluating as a *
        // (b * c) gives the same result.
        int multIndex = IndexOfOutsideParenthesis(statement, "*", 0);
        if (multIndex > 0) {
            string left = statement.Substring(0, multIndex).Trim();
            string right = statement.Substring(multIndex + 1).Trim();
            return TestValue(left, card) * TestValue(right, card);
        }

        // A leading '-' is never chosen by LastIndexOfAdditiveOperator, so "-3" arrives here and
        // becomes -1 * 3. "2 * -3" is split at '*' first and gives -6.
        int minusIndex = IndexOfOutsideParenthesis(statement, "-", 0);
        if (minusIndex == 0) {
            string right = statement.Substring(minusIndex + 1).Trim();
            return -1 * TestValue(right, card);
        }

        if (float.TryParse(statement, out float fnum))
            return fnum;

        // A bracketed name gives 1 when the tested card's name matches it without regard to case,
        // and 0 otherwise. A name in brackets therefore works as a true/false test on the current
        // card.
        if (statement.StartsWith("[") && statement.EndsWith("]")) {
            string cardName = SubstringFromAToB(statement, 1, statement.Length - 2);
            if (card.name.ToLower() == cardName.ToLower())
                return 1;
            else
                return 0;
        }

        //If this is a function with parameters
        int parenthesisIndex = statement.IndexOf('(');
        // Parameters are taken only when a '(' appears after the first character and the statement
        // ends with ')'. "WRContains(2, [Foo])" gives the tag "WRContains" and the parameter text
        // "2, [Foo]"; a statement with no parentheses gets an empty parameter list.
        string parameterString = "";
        if (parenthesisIndex > 0 && statement.EndsWith(")")) {
            parameterString = SubstringFromAToB(statement, parenthesisIndex + 1, statement.Length - 2);
        }
        string[] tagSplit = SplitAtCommasNotInsideParenthesis(parameterString);

        //Split value with parameters
        string tag = parenthesisIndex > 0 ? statement.Substring(0, parenthesisIndex) : statement;
        // ConditionFunction is tried before ComparableValue, so a name that exists in both enums
        // always resolves as a function.
        if (Enum.TryParse(tag.Trim(), true, out ConditionFunction function)) {
            // If passes the whole unsplit parameter text to TestIfStatement. With no card, it
            // calls that method on the first card in player.myCards and passes null as the card.
            if (function == ConditionFunction.If) {
                //Functions that have strings or integer params
                return card != null ? (card.TestIfStatement(parameterString, card, null, null) ? 1 : 0) : (player.myCards[0].TestIfStatement(parameterString, null, null, null) ? 1 : 0);
            }

            // A Have with fewer than two parameters is logged here and then still passed on, so
            // TestConditionFunction reports the file error and returns 0.
            if (function == ConditionFunction.Have)
                if (tagSplit.Length < 2)
                    Debug.LogError(statement);
            return TestConditionFunction(function, tagSplit, card, statement);
        }

        // A card value is read from the current card through GetComparableValue, so it needs a
        // card to be in context.
        if (Enum.TryParse(tag.Trim(), true, out ComparableValue comparableValue)) {
            return card.GetComparableValue(comparableValue, card);
        }

        // An unrecognised word is reported both to the player-facing error message and to the AI
        // log, and it evaluates to 0.
        MainMenuSingleton.instance.ErrorMessage("AI File Error: " + tag + " is not a ConditionFunction or ComparableValue in testing " + statement);
        AILog(tag + " is not a ConditionFunction or ComparableValue in testing " + statement );
        return 0;
    }

    /// <summary>
    /// Returns the position of the rightmost binary + or -, or -1 if there is none. An operator
    /// counts as binary only if there is text before it and that text, ignoring trailing spaces,
    /// does not end in '*', '+' or '-'. In "Stock - -2", the second '-' is unary, so the split
    /// gives Stock - (-2).
    /// </summary>
    private int LastIndexOfAdditiveOperator(string statement) {
        int lastIndex = -1;
        foreach (string op in new string[] { "+", "-" }) {
            int index = IndexOfOutsideParenthesis(statement, op, 0);
            while (index >= 0) {
                string before = statement.Substring(0, index).TrimEnd();
                // The index > lastIndex test keeps the largest position across both operator
                // passes. In "Hand + Stock - 2", the '-' wins and the split is (Hand + Stock) - 2.
                if (before.Length > 0 && !before.EndsWith("*") && !before.EndsWith("+") && !before.EndsWith("-") && index > lastIndex)
                    lastIndex = index;
                index = IndexOfOutsideParenthesis(statement, op, index + 1);
            }
        }
        return lastIndex;
    }

    /// <summary>
    /// Answers one named function. Yes/no functions return 1 or 0, and the others return counts,
    /// sizes or powers. Parameters are raw strings: count parameters go through TestValue with the
    /// outer card, and condition parameters go through TestCondition with each candidate card as
    /// the card.
    /// </summary>
    float TestConditionFunction(ConditionFunction condition, string[] parameters = null, DeckCard card = null, string originalStatement = "") {
        if (condition == ConditionFunction.True)
            return 1;
        if (condition == ConditionFunction.False)
            return 0;
        
        if (condition == ConditionFunction.GoingFirst) {
            // This is 1 only during the game's first turn and only while this player is the turn
            // player.
            if (player.game.firstTurn && player.game.turnPlayer == player)
                return 1;
            else
                return 0;
        }

        //Containment
        if (condition == ConditionFunction.WRContains) {
            // Every zone-count function follows the same rule: 1 when at least the requested
            // number of cards in the zone, not counting the card under test, meet the condition.
            // With three Foo in the waiting room, "WRContains(2, [Foo])" gives 1.
            int desiredAmount = (int)TestValue(parameters[0], card);
            int currentAmount = 0;
            foreach (DeckCard wrCard in player.waitingRoom.GetContents()) {
                if (wrCard != card && TestCondition(parameters[1], wrCard))
                    currentAmount++;
            }
            if (currentAmount >= desiredAmount)
                return 1;
            else
                return 0;
        } else if (condition == ConditionFunction.StageContains) {
            int desiredAmount = (int)TestValue(parameters[0], card);
            int currentAmount = 0;
            foreach (DeckCard stageCard in player.GetCardsInLocation(GameLocation.Stage)) {
                if (stageCard != card && TestCondition(parameters[1], stageCard))
                    currentAmount++;
            }
            if (currentAmount >= desiredAmount)
                return 1;
            else
                return 0;
        } else if (condition == ConditionFunction.OpponentStageContains) {
            int desiredAmount = (int)TestValue(parameters[0], card);
            int currentAmount = 0;
            foreach (DeckCard stageCard in player.GetCardsInLocation(GameLocation.OpponentStage)) {
                if (stageCard != card && TestCondition(parameters[1], stageCard))
                    currentAmount++;
            }
            if (currentAmount >= desiredAmount)
                return 1;
            else
                return 0;
        } else if (condition == ConditionFunction.OpponentCenterStageContains) {
            int desiredAmount = (int)TestValue(parameters[0], card);
            int currentAmount = 0;
            foreach (DeckCard stageCard in player.GetCardsInLocation(GameLocation.OpponentCenterStage)) {
                if (stageCard != card && TestCondition(parameters[1], stageCard))
                    currentAmount++;
            }
            if (currentAmount >= desiredAmount)
                return 1;
            else
                return 0;
        } else if (condition == ConditionFunction.HandContains) {
            if (parameters.Length >= 2) {
                int desiredAmount = (int)TestValue(parameters[0], card);
                int currentAmount = 0;
                foreach (DeckCard handCard in player.hand.GetContents()) {
                    if (handCard != card && TestCondition(parameters[1], handCard))
                        currentAmount++;
                }
                if (currentAmount >= desiredAmount)
                    return 1;
                else
                    return 0;
            } else {
                // Fewer than two parameters reports an error and falls through to the
                // unprogrammed-function message at the end, which returns 0.
                MainMenuSingleton.instance.ErrorMessage("AI File Error: HandContains requires 2 parameters in " + originalStatement);
            }

        } else if (condition == ConditionFunction.DeckContains) {
            int desiredAmount = (int)TestValue(parameters[0], card);
            int currentAmount = 0;
            foreach (DeckCard deckCard in player.deck.GetContents()) {
                if (deckCard != card && TestCondition(parameters[1], deckCard))
                    currentAmount++;
            }
            if (currentAmount >= desiredAmount)
                return 1;
            else
                return 0;
        } else if (condition == ConditionFunction.Have) {
            // Counts matching cards in hand and on stage, but not the card under test and not
            // reversed stage cards. GetPriority relies on this with ("1", "[name]") to ask whether
            // another copy of the card is already held.
            int desiredAmount = (int)TestValue(parameters[0], card);
            int currentAmount = 0;
            if (parameters.Length > 1) {
                foreach (DeckCard handCard in player.hand.GetContents()) {
                    if (handCard != card && TestCondition(parameters[1], handCard))
                        currentAmount++;
                }
                foreach (DeckCard stageCard in player.GetCardsInLocation(GameLocation.Stage)) {
                    if (stageCard != card && stageCard.position != CardPosition.Reverse && TestCondition(parameters[1], stageCard))
                        currentAmount++;
                }
                if (currentAmount >= desiredAmount)
                    return 1;
                else
                    return 0;
            } else {
                MainMenuSingleton.instance.ErrorMessage("AI File Error: Have requires 2 parameters Have(" + parameters[0] + ")");
                return 0;
            }

        }

        //Board state
        else if (condition == ConditionFunction.Level) {
            return player.level;
        } else if (condition == ConditionFunction.OpponentLevel) {
            return player.opponent.level;
        }

        else if (condition == ConditionFunction.HasLabel) {
            // CardLabel is parsed with case sensitivity here. The label lookup reads the card's
            // own section together with any AILabel effects applied to that card.
            if (parameters.Length >= 1 && Enum.TryParse(parameters[0], out CardLabel cardLabel)) {
                string param;
                return CheckForCardLabel(card, cardLabel, out param) ? 1 : 0;
            } else {
                if (parameters.Length >= 1)
                    MainMenuSingleton.instance.ErrorMessage("AI File Error: " + parameters[0] + " is not a CardLabel (tested with HasLabel");
                return 0;
            }
        } else if (condition == ConditionFunction.OpponentHasEarlyPlay) {
            return card.TestIfStatement("LocationContains OpponentStage 1 Compare ThatCardsLevel OpponentsLevel GreaterThan", card, null, null) ? 1 : 0;
        } else if (condition == ConditionFunction.MyTurn) {
            return player.game.turnPlayer == player ? 1 : 0;
        } else if (condition == ConditionFunction.OpponentsTurn) {
            return player.game.turnPlayer != player ? 1 : 0;
        } else if (condition == ConditionFunction.Clock) {
            return player.clock.size;
        } else if (condition == ConditionFunction.OpponentClock) {
            return player.opponent.clock.size;
        } else if (condition == ConditionFunction.Stock) {
            return player.stock.size;
        } else if (condition == ConditionFunction.OpponentStock) {
            return player.opponent.stock.size;
        } else if (condition == ConditionFunction.Deck) {
            return player.deck.size;
        } else if (condition == ConditionFunction.OpponentDeck) {
            return player.opponent.deck.size;
        } else if (condition == ConditionFunction.Hand) {
            return player.hand.size;
        } else if (condition == ConditionFunction.OpponentHand) {
            return player.opponent.hand.size;
        } else if (condition == ConditionFunction.UsedAuto) {
            return 0;
        } else if (condition == ConditionFunction.CanReverseOpponent) {
            // Needs three things: a facing card exists, this card is standing or is the current
            // attacking character, and the facing card's power is at most this card's power plus
            // the power expected from future effects. Equal power counts as reversible.
            return (player.GetCardsInLocation(GameLocation.Facing, card).Count > 0
                && (card.position == CardPosition.Stand || (player.attackingCharacter == card))
                && player.GetCardsInLocation(GameLocation.Facing, card)[0].GetPower() <= card.GetPower() + GetExtraPowerFromFutureEffects(card)) ? 1 : 0;
        } else if (condition == ConditionFunction.TopStockIs) {
            // An empty stock gives 0 without testing the condition.
            return (player.stock.topCard != null && TestCondition(parameters[0], player.stock.topCard)) ? 1 : 0;
        } else if (condition == ConditionFunction.TopDeckIs) {
            return (TestCondition(parameters[0], player.deck.topCard)) ? 1 : 0;
        }

        else if (condition == ConditionFunction.HaveColor) {
            if (parameters.Length == 1 && Enum.TryParse(parameters[0], true, out CardColor color)) {
                return player.HasColor(color) ? 1 : 0;
            } else {
                MainMenuSingleton.instance.ErrorMessage("AI File Error: HaveColor should have one CardColor parameter.");
            }
        } else if (condition == ConditionFunction.ClimaxRatio) {
            // This is a float ratio, so 4 climaxes in a 20-card deck gives 0.2. An empty deck
            // gives 0/0, which is NaN in float division, and every comparison against NaN is
            // false.
            return (float)player.deck.CountClimax() / (float)player.deck.size;
        } else if (condition == ConditionFunction.OpponentClimaxRatio) {
            return PredictedClimaxRatio(player.opponent);
        } else if (condition == ConditionFunction.IsClimax) {
            return card.IsClimax() ? 1 : 0;
        } else if (condition == ConditionFunction.IsCharacter) {
            return card.IsCharacter() ? 1 : 0;
        } else if (condition == ConditionFunction.IsEvent) {
            return card.IsEvent() ? 1 : 0;
        } else if (condition == ConditionFunction.CardLevel) {
            return card.GetLevel();
        } else if (condition == ConditionFunction.CardCost) {
            return card.GetCost();
        } else if (condition == ConditionFunction.CardPower) {
            return card.GetPower();
        } else if (condition == ConditionFunction.CardSoul) {
            return card.GetSoul();
        } else if (condition == ConditionFunction.Standing) {
            return card.position == CardPosition.Stand ? 1 : 0;
        } else if (condition == ConditionFunction.Rested) {
            return card.position == CardPosition.Rest ? 1 : 0;
        } else if (condition == ConditionFunction.Reversed) {
            return card.position == CardPosition.Reverse ? 1 : 0;
        } else if (condition == ConditionFunction.ColorIs) {
            // If the parameter is not exactly one CardColor, no value is returned here and control
            // reaches the unprogrammed-function error at the end, which returns 0.
            if (parameters.Length == 1 && Enum.TryParse<CardColor>(parameters[0], true, out CardColor color)) {
                return card.GetIdentity().color == color ? 1 : 0;
            }
        } else if (condition == ConditionFunction.OnStage) {
            return card.onStage ? 1 : 0;
        }
        else if (condition == ConditionFunction.UnwantedCardsInHand) {
            // A hand card is unwanted when its SearchValue priority is not greater than its
            // WRValue priority. For example, search 3 and WR 5 give -2, so the card is counted.
            int unwantedCards = 0;
            foreach (DeckCard handCard in player.hand.GetContents()) {
                if (GetPriority(SectionName.SearchValue, handCard) - GetPriority(SectionName.WRValue, handCard) <= 0) {
                    unwantedCards++;
                }
            }
            AILog("Counted " + unwantedCards + " unwanted cards in hand.");
            return unwantedCards;
        }

        else if (condition == ConditionFunction.CountCards) {
            int amount = 0;

            // The location name is parsed with case sensitivity and resolved relative to the card
            // under test. A missing or unknown location gives 0 without any message.
            if (parameters.Length >= 2 && Enum.TryParse(parameters[0], out GameLocation gameLocation)) {
                foreach(DeckCard locationCard in player.GetCardsInLocation(gameLocation, card)) {
                    if (TestCondition(parameters[1], locationCard))
                        amount++;
                }
            }

            return amount;
        }

        else if (condition == ConditionFunction.CanStandbyToCenterStage) {
            // Fewer than three center-stage cards means a slot is free. Otherwise a center card
            // that is not standing and is not the current attacker counts as a slot that can be
            // taken.
            List<DeckCard> placesToMoveTo = player.GetCardsInLocation(GameLocation.CenterStage);
            if (placesToMoveTo.Count < 3)
                return 1;
            foreach (DeckCard target in placesToMoveTo) {
                if (target.position != CardPosition.Stand && player.attackingCharacter != target)
                    return 1;
            }
            return 0;
        } else if (condition == ConditionFunction.OpenBackstage) {
            // Treats the backstage as two slots, so one card there gives 1.
            return 2 - player.GetCardsInLocation(GameLocation.BackStage).Count;
        } else if (condition == ConditionFunction.OpenCenterStage) {
            List<DeckCard> ccStage = player.GetCardsInLocation(GameLocation.CenterStage);
            // Empty slots plus reversed cards count as open. With two center cards, one of them
            // reversed, the result is 3 - 2 + 1 = 2.
            int openSpots = 3 - ccStage.Count;
            foreach (DeckCard ccCard in ccStage) {
                if (ccCard.position == CardPosition.Reverse) {
                    openSpots += 1;
                }
            }
            return openSpots;
        }


        //Combat
        else if (condition == ConditionFunction.OpponentLowestPower) {
            // Finds the lowest power among opponent center cards that no planned attack targets.
            // 50000 marks "none found", which is returned as 0, for example when every opponent
            // center card is already a target.
            List<DeckCard> memberCards = player.GetCardsInLocation(GameLocation.OpponentCenterStage);
            if (memberCards.Count > 0) {
                int lowestPower = 50000;
                foreach (DeckCard memberCard in memberCards) {
                    int memberPower = memberCard.GetPower();
                    bool isPlannedAttack = false;
                    foreach (PlannedAttack attack in plannedAttacks) {
                        if (attack.target == memberCard) {
                            isPlannedAttack = true;
                        }
                    }
                    //UI Power buff always works, and they will never reverse if you have more than it
                    if (memberCard.location == player.opponent.middleCenterStage && memberCard.HasAppliedEffect(AppliedEffectType.GreatPerformance)) {
                        // This returns as soon as the loop reaches that card, whatever lowest
                        // power has been found so far and even if the card is already a planned
                        // target.
                        return memberPower;
                    }

                    if (!isPlannedAttack && memberPower < lowestPower)
                        lowestPower = memberPower;
                }
                return lowestPower == 50000 ? 0 : lowestPower;
            } else {
                return 0;
            }
        } else if (condition == ConditionFunction.WillBeReversed) {
            // Checks every planned attack that involves the card. As a defender, it is reversed
            // when its power is at most the attacker's predicted power or the attacker is a bomb
            // against it. As an attacker, it is reversed when the defender's power is at least its
            // predicted power, or when a red defender is a bomb against it. A tie reverses both
            // cards.
            foreach (PlannedAttack attack in plannedAttacks) {
                if (attack.target == card) {
                    if (card.GetPower() <= PredictPowerOnStage(attack.attacker, attack.stagePos)) {
                        return 1;
                    }
                    if (CardIsBombAgainst(attack.attacker, card)) {
                        return 1;
                    }
                }

                if (attack.attacker == card) {
                    if (attack.target.GetPower() >= PredictPowerOnStage(attack.attacker, attack.stagePos)) {
                        return 1;
                    }
                    if (CardIsBombAgainst(attack.target, attack.attacker) && attack.target.IsColor(CardColor.Red)) {
                        return 1;
                    }
                }
            }
            return 0;
        } else if (condition == ConditionFunction.AttackingCharacters) {
            return plannedAttacks.Count();
        } else if (condition == ConditionFunction.ClimaxIsPlanned) {
            return plannedClimax != null ? 1 : 0;
        } else if (condition == ConditionFunction.PlayableCharactersInHand) {
            // Keeps characters whose level is within the player's level and which are level 0,
            // match a color the player has, or ignore the color requirement. They are sorted
            // cheapest first so the greedy count below plays as many as possible.
            IOrderedEnumerable<DeckCard> playableCardsInHand = player.hand.GetContents()
                .Where(handCard =>
                    handCard.IsCharacter()
                    && handCard.GetLevel() <= player.level
                    && (handCard.GetLevel() == 0
                    || player.HasColor(handCard.GetColor())
                    || (handCard.HasAppliedEffect(AppliedEffectType.IgnoreColorRequirement)))
                ).OrderBy(handCard => handCard.GetCost());

            int amount = 0;
            int stock = player.stock.size;
            // Spends stock cheapest first and skips cards it cannot afford. With stock 3 and costs
            // 0, 1, 2, 2, the first three cards are counted and the result is 3.
            foreach (DeckCard playable in playableCardsInHand) {
                if (playable.GetCost() <= stock) {
                    amount++;
                    stock -= playable.GetCost();
                }
            }
            return amount;
        } else if (condition == ConditionFunction.Facing) {
            // Looks up the first card facing this one from its owner's side. If there is none, the
            // result is 0; otherwise it is whether that card meets the condition.
            DeckCard target = card.Networkowner.GetCardsInLocation(GameLocation.Facing, card).FirstOrDefault();
            return target ? TestCondition(parameters[0], target) ? 1 : 0 : 0;
        } else if (condition == ConditionFunction.HasAutoWithLabel) {
            List<CardEffect> autos = card.GetAutoEffects();
            // AutoEffectLabel is parsed with case sensitivity. A label that does not parse is
            // reported and returns 0.
            if (Enum.TryParse(parameters[0], out AutoEffectLabel autoEffectLabel)) {
                foreach (CardEffect auto in autos) {
                    if (auto.HasLabel(autoEffectLabel))
                        return 1;
                }
                return 0;
            } else {
                MainMenuSingleton.instance.ErrorMessage("AI File Error: " + parameters[0] + " is not an AutoEffectLabel. " + originalStatement);
                return 0;
            }
        } else if (condition == ConditionFunction.CanRun) {
            List<DeckCard> centerStage = card.Networkowner.GetCardsInLocation(GameLocation.CenterStage);
        }
        // Reached by any function not matched above and by matched branches that end without
        // returning a value. Each of these reports an error and evaluates to 0.
        MainMenuSingleton.instance.ErrorMessage("AI File Error: ConditionFunction " + condition + " is not programmed!");
        return 0;
    }

    /// <summary>
    /// Computes a card's priority from a priority-list section by going through its lines in order.
    /// Each line whose condition holds applies: Priority sets the value, DuplicatePriority sets it
    /// only when another copy is held, and PriorityBonus adds to it. "Priority 5" followed by a
    /// matching "PriorityBonus 2" gives 7, and a later matching "Priority 1" resets it to 1. A
    /// missing section gives 0.
    /// </summary>
    int GetPriority(SectionName sectionName, DeckCard card) {
        AIFileSection priorityList = GetFileSection(sectionName);
        if (priorityList != null) {
            int priority = 0;

            for (int j = 0; j < priorityList.lines.Count; j++) {
                DivideLine(priorityList.lines[j], out string tag, out string param1, out string condition);

                // The parameter and command are checked only on lines whose condition holds, so a
                // malformed line is reported only when its condition is true.
                if (condition == "" || TestCondition(condition, card)) {
                    if (int.TryParse(param1, out int value)) {
                        if (Enum.TryParse(tag, true, out PriorityListCommand command)) {
                            if (command == PriorityListCommand.Priority)
                                priority = value;

                            // Have excludes the card under test, so this is true only when a
                            // second copy is in hand or on stage and not reversed.
                            if (command == PriorityListCommand.DuplicatePriority && TestConditionFunction(ConditionFunction.Have, new string[] { "1", "[" + card.name + "]" }, card, command.ToString()) > 0)
                                priority = value;

                            if (command == PriorityListCommand.PriorityBonus)
                                priority += value;
                        } else {
                            MainMenuSingleton.instance.ErrorMessage("AI File Error: " + tag + " is not a PriorityListCommand.");
                        }
                    } else {
                        MainMenuSingleton.instance.ErrorMessage("AI File Error: All priority functions should have 1 int parameter");
                    }
                }
            }
            return priority;
        } else {
            return 0;
        }
    }

    /// <summary>
    /// Looks up a label in the card's section by name only, with conditions tested against no card.
    /// Every matching line is checked, so the last matching line supplies paramString. The return
    /// value says whether any line matched.
    /// </summary>
    bool CheckForCardLabel(string cardName, CardLabel label, out string paramString) {
        paramString = "";
        bool foundParam = false;

        AIFileSection section = GetFileSection("[" + cardName + "]");
        if (section != null) {
            for (int i = 0; i < section.lines.Count; i++) {
                DivideLine(section.lines[i], out string tag, out string param1, out string condition);

                if (condition == "" || TestCondition(condition, null)) {
                    if (Enum.TryParse(tag, true, out CardLabel foundLabel)) {
                        if (foundLabel == label) {
                            paramString = param1;
                            foundParam = true;
                        }
                    }
                }
            }
        }

        return foundParam;
    }

    /// <summary>
    /// Used when only the presence of the label matters and its parameter can be discarded.
    /// </summary>
    bool CheckForCardLabel(DeckCard card, CardLabel label) {
        string paramString;
        return CheckForCardLabel(card, label, out paramString);
    }

    /// <summary>
    /// Like the by-name overload, but conditions are tested against the given card, and labels
    /// granted by applied AILabel effects are included. Because those effect lines are added after
    /// the file's lines, a matching effect supplies the parameter in place of the file's own entry.
    /// </summary>
    bool CheckForCardLabel(DeckCard card, CardLabel label, out string paramString) {
        paramString = "";
        bool foundParam = false;
        AIFileSection section = GetFileSection("[" + card.name + "]");
        if (section != null) {
            // Copying the list means the added effect lines are never written into the shared
            // section, which other cards and later calls still read.
            List<string> lines = new List<string>(section.lines);
            //Add in labels given by payload
            foreach (AppliedEffect appliedEffect in card.appliedEffects) {
                if (appliedEffect.effectType == AppliedEffectType.AILabel) {
                    lines.Add(appliedEffect.stringParam);
                }
            }

            for (int i = 0; i < lines.Count; i++) {
                DivideLine(lines[i], out string tag, out string param1, out string condition);

                if (condition == "" || TestCondition(condition, card)) {
                    if (Enum.TryParse(tag, true, out CardLabel foundLabel)) {
                        if (foundLabel == label) {
                            paramString = param1;
                            foundParam = true;
                        }
                    }
                }
            }
        }

        return foundParam;
    }

    /// <summary>
    /// Only label lines whose first comma-separated parameter is an integer equal to effectNumber
    /// count. paramString receives the full parameter text, so "2, X" matches effect 2 and gives
    /// "2, X".
    /// </summary>
    bool CheckForCardLabel(string cardName, CardLabel label, int effectNumber, out string paramString) {
        paramString = "";
        bool foundParam = false;
        AIFileSection section = GetFileSection("[" + cardName + "]");
        if (section != null) {
            for (int i = 0; i < section.lines.Count; i++) {
                DivideLine(section.lines[i], out string tag, out string param1, out string condition);

                if (condition == "" || TestCondition(condition, null)) {
                    if (Enum.TryParse(tag, true, out CardLabel foundLabel)) {
                        if (foundLabel == label) {
                            string[] splitParams = SplitAtCommasNotInsideParenthesis(param1);
                            if (splitParams.Length > 0 && int.TryParse(splitParams[0], out int num) && num == effectNumber) {
                                paramString = param1;
                                foundParam = true;
                            }
                        }
                    }
                }
            }
        }

        // When several lines match, the last one read supplies paramString.
        return foundParam;
    }

    #endregion
}
