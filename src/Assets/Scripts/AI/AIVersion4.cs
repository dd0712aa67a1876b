/*
 * An AI player that reads a text rule file once at startup and scores cards from it. Each card has
 * a brace-delimited block under its name, and a score for a named value is built from that block's
 * assignment lines, "if"/"else" branches and "duplicate:" lines. Scores depend on which same-named
 * cards were already evaluated, so callers grow an alreadyEvaluated list as they iterate. The
 * mulligan discards cards whose hand score minus waiting-room score falls below the deck's average
 * hand score. On the first turn, the main phase places the best "centerstage"-scored playable
 * character on the middle center stage.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AIVersion4 : AI
{
    /// <summary>
    /// Pairs a card with its score so a list can be filtered and sorted by value.
    /// </summary>
    class CardValuePair
    {
        public DeckCard card;
        public int value;

        public CardValuePair(DeckCard card, int value)
        {
            this.card = card;
            this.value = value;
        }
    }

    /// <summary>
    /// Rule file text, read once in OnStartup; every scoring call depends on it being loaded first.
    /// </summary>
    public TextAsset AIFile;
    /// <summary>
    /// Lines of AIFile with everything from the first "//" removed; they are not trimmed here, and
    /// GetCardInfo trims them.
    /// </summary>
    protected string[] AIFileLines;

    /// <summary>
    /// Three slots, cleared at the start of each main phase.
    /// </summary>
    readonly protected DeckCard[] plannedAttackers = new DeckCard[3];

    static readonly AutoActEffectLine[] beneficialEffects = new AutoActEffectLine[]
    {
        AutoActEffectLine.BlindStock,
        AutoActEffectLine.Burn,
        AutoActEffectLine.DrawCard,
        AutoActEffectLine.SearchDeck,
        AutoActEffectLine.PlaceOnStage, 
        AutoActEffectLine.PlaceOnRememberedSlot,
        AutoActEffectLine.Reverse,
        AutoActEffectLine.SearchWaitingRoom,
        AutoActEffectLine.Heal,
        AutoActEffectLine.Peek,
        AutoActEffectLine.PeekTop,
        AutoActEffectLine.RevealUpTo,
        AutoActEffectLine.Rest
    };

    static readonly string[] beneficialLines = new string[]
    {
        "MoveCard Memory",
        "MoveCard Stock",
        "MoveCard Hand",
        "MoveCard OpponentClock"
    };

#region Enums 
    public enum AutoActSituations
    {
        Mill,
        Trade,
        TradeClimaxForCharacter,
        TradeClimaxForClimax,
        SearchLocation,
        NeedPower,
        OpponentTooStrong,
        NeedFlicker,
        Heal,
        Burn,
        Restand,
        DoubleTrigger
    }

    public enum AICardValue
    {
        CenterStage,
        Backstage,
        Hand,
        PlayPriority,
        ReversePriority,
        AttackPriority,
        RestPriority,
        OffstagePower,
        BackupPower,
        WaitingRoomValue,
        WantMill
    }

    public enum CardUses
    {
        Climax,
        Finisher,
        Healer,
        Attacker,
        SituationalAttacker
    }

    public enum OtherLines
    {
        Unique,
        Cont,
        Act,
        Auto,
        If,
        Else,
        Backup,
        Play,
        ClimaxCombo
    }

    public enum Version4Tags
    {
        Healer,
        EarlyPlay,
        PlayFirstTurn_CenterStage,
        PlayFirstTurn_BackStage
    }

    public enum BoolFunctions
    {
        HandContains,
        StageContains,
        AttackersContains,
        LocationContains,
        Compare,
        TradeForDeckTop
    }

    public enum EffectRelatedValues
    {
        ActCost,
        AutoCost,
        ComboCost,
        Answer,
        Use,
        ActPriority,
        ComboPriority,
        Situation
    }

    public enum NumberFunctions
    {
        OpponentCompression,
        MyCompression,
        CopiesInHand
    }

    public enum QuickComparableValues
    {
        Level,
        Clock,
        Stock,
        Attackers
    }

    public enum SearchableValue
    {
        CenterStage,
        Backstage,
        Hand,
        WaitingRoom,
        PlayPriority,
        ReverseValue,
        AttackPriority,
        RestPriority,
        OffstagePower,
        BackupPower,
        WaitingRoomValue,
        WantMill,
        Unique,
        Tags,
        UseAct,
        UseAuto,
        ActAnswer,
        AutoAnswer,
        UseBackup
    }

    public enum Strategy
    {
        AchieveClimaxCombo_OnAttack,
        AchieveClimaxCombo_OnReverse,
        AchieveClimaxCombo_Other,
        DefeatCharacters,
        SwingForGame,
        BuildStock,
        BuildHand
    }

    public enum SubStrategy
    {
        Search,
        Mill,
        LookForClimax,
        BigCharacters
    }
#endregion

    protected override void OnStartup()
    {
        base.OnStartup();

        // Parse ai file
        // Remove the "//" and following
        AIFileLines = AIFile.text.Split('\n');

        for(int i=0; i<AIFileLines.Length; i++)
        {
            if(AIFileLines[i].Contains("//"))
            {
                // A line that starts with "//" becomes empty, and GetCardInfo later ignores it.
                AIFileLines[i] = AIFileLines[i].Substring(0, AIFileLines[i].IndexOf("//"));
            }
        }
    }

    /// <summary>
    /// Keeps a card only if its "Hand" score minus its "WaitingRoom" score reaches the deck
    /// average. For example, Hand 5 and WaitingRoom 2 give 3, which is discarded against an average
    /// of 4.
    /// </summary>
    public override List<DeckCard> ChooseCardsToDiscardAtStart(List<DeckCard> options)
    {
        float averageHandValue = GetAverageHandValueInDeck();

        List<DeckCard> cardsToDiscard = new List<DeckCard>();
        List<DeckCard> alreadyEvaluatedHand = new List<DeckCard>();
        // The waiting-room duplicate context starts from the current waiting room, while the hand
        // context starts empty.
        List<DeckCard> alreadyEvaluatedWaitingRoom = player.GetCardsInLocation(GameLocation.WaitingRoom, null);

        foreach(DeckCard card in options)
        {
            int stockValue = GetIntValueFromFile(card, "Hand", alreadyEvaluatedHand) - GetIntValueFromFile(card, "WaitingRoom", alreadyEvaluatedWaitingRoom);

            // Adding each option after scoring makes later copies in the options see earlier
            // copies through "duplicate:" lines.
            alreadyEvaluatedHand.Add(card);
            alreadyEvaluatedWaitingRoom.Add(card);

            if(stockValue < averageHandValue)
            {
                cardsToDiscard.Add(card);
            }
        }

        return cardsToDiscard;
    }

    public override DeckCard ChooseCardToClock(List<DeckCard> options, bool clockPhase)
    {
        return base.ChooseCardToClock(options, clockPhase);
    }

    public override DeckCard ChooseCardToLevel(List<DeckCard> options)
    {
        return base.ChooseCardToLevel(options);
    }

    public override IEnumerator AIMainPhase()
    {
        // Planned attackers are reset on every main phase, whatever the turn.
        plannedAttackers[0] = null;
        plannedAttackers[1] = null;
        plannedAttackers[2] = null;

        if(player.game.firstTurn)
        {
            List<DeckCard> possiblePlays = player.hand.GetContents();

            // Scores every hand card for "centerstage", with stage cards as duplicate context. It
            // keeps only characters that can be played from hand and sorts by value, highest
            // first. The query is lazy, so Count and First each re-run the scoring.
            IOrderedEnumerable<CardValuePair> potentialCardsToPlayFromHand = GetCardValues(possiblePlays, "centerstage", player.GetCardsInLocation(GameLocation.Stage, null)).Where((pair) => pair.card.IsCharacter() && pair.card.CanPlayFromHand()).OrderByDescending((pair) => pair.value);
            if(potentialCardsToPlayFromHand.Count() > 0)
            {
                // Waits for the placement coroutine to finish before the phase ends.
                yield return player.StartCoroutine(player.PlaceCardOnStage(potentialCardsToPlayFromHand.First().card, player.middleCenterStage, false, null));
            }
        }
        yield break;
    }

    /// <summary>
    /// Returns scores in cardList order. The copy keeps the caller's list unchanged, and each card
    /// is added after scoring, so the nth copy of a name also sees the n-1 copies before it.
    /// </summary>
    List<CardValuePair> GetCardValues(List<DeckCard> cardList, string valueName, List<DeckCard> relevantForDuplicates)
    {
        List<CardValuePair> pairs = new List<CardValuePair>();
        List<DeckCard> alreadyEvaluated = new List<DeckCard>(relevantForDuplicates);

        foreach(DeckCard card in cardList)
        {
            pairs.Add(new CardValuePair(card, GetIntValueFromFile(card, valueName, alreadyEvaluated)));
            alreadyEvaluated.Add(card);
        }

        alreadyEvaluated.Clear();
        return pairs;
    }

    /// <summary>
    /// Averages the "Hand" score over the deck, with hand and stage cards as duplicate context.
    /// Deck cards are not added as they are scored, so every deck copy sees the same context. For
    /// example, scores 2, 4 and 6 give 4.
    /// </summary>
    float GetAverageHandValueInDeck()
    {
        List<DeckCard> deck = player.deck.GetContents();

        if(deck.Count == 0)
        {
            // An empty deck returns 0 instead of dividing by zero.
            return 0;
        }

        List<DeckCard> alreadyEvaluated =  new List<DeckCard>();
        foreach(DeckCard each in player.GetCardsInLocation(GameLocation.Hand, null))
        {
            alreadyEvaluated.Add(each);
        }

        foreach(DeckCard each in player.GetCardsInLocation(GameLocation.Stage, null))
        {
            alreadyEvaluated.Add(each);
        }

        float total = 0;
        foreach(DeckCard each in deck)
        {
            total += GetIntValueFromFile(each, "Hand", alreadyEvaluated);
        }

        return total / deck.Count;
    }


    protected int GetIntValueFromFile(DeckCard card, string valueName, List<DeckCard> alreadyEvaluated)
    {
        // The tag list is discarded; only the numeric result is used.
        ParseAIFile(card, valueName, alreadyEvaluated, out int intResult, new List<string>());
        return intResult;
    }

	/// <summary>
	/// Walks the card's block line by line and applies only the lines whose first word matches
	/// valueName, ignoring case. Lines inside a failed "if" or a skipped "else" are passed over
	/// until the brace closes back to the depth where skipping began.
	/// </summary>
	void ParseAIFile(DeckCard card, string valueName, List<DeckCard> alreadyEvaluated, out int intResult, List<string> stringResult)
    {
        List<string> cardInfo = GetCardInfo(card.GetIdentity().name);

        int indentLevel = 0;
        int skipIndent = 0;
        bool skipping = false;
        bool subIfSucceeded = false;
        Stack<bool> subIfs = new Stack<bool>();
        int result = 0;
        foreach(string line in cardInfo)
        {
            if(line == "{")
            {
                indentLevel++;
                // Saves the branch state on entry so a nested if/else cannot change the state of
                // the outer one.
                subIfs.Push(subIfSucceeded);
            }
            else if(line == "}")
            {
                indentLevel--;
                if(indentLevel < 0)
                {
                    Debug.LogError("Unexpected } in AI file");
                }
                // An unmatched "}" logs an error, then Pop on the empty stack throws.
                subIfSucceeded = subIfs.Pop();

                // Skipping ends on the brace that returns to the depth recorded at the failed if
                // or else, and that brace line is not processed further.
                if(skipIndent == indentLevel)
                {
                    skipping = false;
                    continue;
                }
            }

            if(!skipping)
            {
                string[] split = Regex.Split(line, @"\s+");

                string postFirstWord = line;
                if(line.IndexOf(' ') >= 0)
                {
                    postFirstWord = line.Substring(line.IndexOf(' ') + 1).Trim();
                }

                if(split[0].ToLower() == "if")
                {
                    bool statementSuccess = TestAIIfStatement(postFirstWord, card);
                    if(!statementSuccess)
                    {
                        skipping = true;
                        skipIndent = indentLevel;
                        // Here true means the if failed, which lets the following else block run.
                        subIfSucceeded = true;
                    }
                    else
                    {
                        subIfSucceeded = false;
                    }
                }
                else if(split[0].ToLower() == "else")
                {
                    if(!subIfSucceeded)
                    {
                        skipping = true;
                        skipIndent = indentLevel;
                    }
                }
                else if(split[0].ToLower() == "tag")
                {
                    if(valueName.ToLower() == "tags")
                    {
                        stringResult.Add(postFirstWord);
                    }
                }
                else if(split[0].ToLower() == valueName.ToLower())
                {
                    int val = GetPostEqualsInt(line, card);
                    if(line.Contains("+="))
                    {
                        result += val;
                    }
                    else if(line.Contains("-="))
                    {
                        result -= val;
                    }
                    else if(line.Contains("="))
                    {
                        result = val;
                    }
                }

                // A "duplicate:Name" line adds its number once for each same-named card in
                // alreadyEvaluated, whatever operator it uses. For example, two earlier copies
                // with "duplicate:Hand += 2" add 4.
                if(split[0].ToLower().StartsWith("duplicate:"))
                {
                    int colon = split[0].IndexOf(':');
                    if(split[0].Substring(colon + 1).ToLower() == valueName.ToLower())
                    {
                        int val = GetPostEqualsInt(line, card);
                        foreach(DeckCard other in alreadyEvaluated)
                        {
                            if(other.GetIdentity().name == card.GetIdentity().name)
                            {
                                result += val;
                            }
                        }
                    }
                }

            }
        }

        // Identity tags are appended after any "tag" lines from the file.
        if(valueName.ToLower() == "tags")
        {
            foreach(var each in card.GetIdentity().aiTags)
            {
                stringResult.Add(each.ToString());
            }
        }

        intResult = result;
    }

    /// <summary>
    /// Parses the text after the first '='. With no '=', or '=' as the first character, it returns
    /// 0 without a warning; unparsable text logs a warning and also returns 0.
    /// </summary>
    int GetPostEqualsInt(string line, DeckCard card)
    {
        int equalsPosition = line.IndexOf('=');
        int val = 0;
        if(equalsPosition > 0 && !int.TryParse(line.Substring(equalsPosition + 1).Trim(), out val))
        {
            Debug.LogWarning("Bad operand in line \"" + line + "\" of " + card.GetIdentity().name + ".");
        }

        return val;
    }

    protected bool TestAIIfStatement(string statement, DeckCard card)
    {
        return false;
    }

    /// <summary>
    /// Collects the trimmed, non-empty lines of the block after a top-level line equal to cardName,
    /// ignoring case. The outer braces are left out, but nested braces are kept. If the name
    /// appears more than once, all its blocks are joined together.
    /// </summary>
    protected List<string> GetCardInfo(string cardName)
    {
        List<string> result = new List<string>();
        int indentLevel = 0;
        bool inCard = false;
        for(int i=0; i<AIFileLines.Length; i++)
        {
            string line = AIFileLines[i].Trim();
            if(line != "")
            {
                // Names are matched only at depth 0, so a body line that equals a card name does
                // not start a new block.
                if(line.ToLower() == cardName.ToLower().Trim() && indentLevel == 0)
                    inCard = true;

                if(line == "{")
                {
                    indentLevel++;
                    // The block's opening brace is skipped, and its closing brace clears inCard
                    // before the add check, so neither is returned.
                    if(indentLevel == 1)
                        continue;
                }
                else if(line == "}")
                {
                    indentLevel--;
                    if(indentLevel == 0)
                        inCard = false;
                }

                if(inCard && indentLevel > 0)
                {
                    result.Add(line);
                }
            }
        }

        return result;
    }
}
