/*
 * A scripted AI that reads a text file into named segments and interprets a segment's lines
 * whenever a decision is needed. Start must run first: it strips // comments, records Nickname
 * definitions, switches the target segment on "Segment X" lines and stores every other line with
 * its nicknames expanded. The discard, clock and main-phase decisions walk their segment with the
 * same brace-depth state machine, where If, For, Else and IfSo turn on skipping until the matching
 * "}". The main phase runs game actions as coroutines and leaves results in fields
 * (assignedAttackers, currentCardTarget, playCharacterSuccessful) that later script lines depend
 * on.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class AIVersion3 : AI
{
    public enum FileSegment
    {
        DiscardPhase,
        MainPhase,
        DesiredQuantityAndSearchValue,
        ShouldUseBackup,
        ShouldPayCost,
        EffectOrderPriority,
        QuestionAnswers,
        ShouldPlayClimax,
        AttackerPriority,
        ShouldCrash,
        ShouldSideAttack,
        ShouldClock,
        ShouldUseEncore3,
        ShouldUseGainedEncore,
        /// <summary>
        /// SEGMENT_COUNT sizes fullSegments, so any new segment has to be declared before it.
        /// </summary>
        CARD_PRIORITY_SEGMENT_START,
        SEGMENT_COUNT,
    }

    /// <summary>
    /// Each script line's first word is matched against these names with Enum.TryParse.
    /// </summary>
    public enum AILine
    {
        For,
        If,//If Condition [Parameters...]
        Else,
        Return,//Return Number [Numbers...]
        Keep,
        Drop,
        MoveRestedToBack,
        MoveToBack,
        AttackWith,//AttackWith int/string[card] card
        PlayLeftBackstage,
        PlayRightBackstage,
        PlayCharacter,//PlayCharacter int/string[card] card; Plays characters
        IfSo,//Following the last change if this next change is done
        Act,//Act number cardName, Used for non-auto cards
        PlayEvent,
        SearchTarget,
        PayNextCost,
        Reset,//Resets the order of commands
        PositionAttackers,
        PlanClimax,
        PlayRestable,
        PlayCharacterForEffect,
    }

    /// <summary>
    /// One list of script lines per FileSegment, indexed by the enum's integer value.
    /// </summary>
    private List<string>[] fullSegments = new List<string>[(int)FileSegment.SEGMENT_COUNT];

    public TextAsset textFile;

    /// <summary>
    /// Applied in definition order, and only to lines that come after the definition.
    /// </summary>
    private List<Nickname> nicknames;

    /// <summary>
    /// Attackers reserved during the current main phase; AIMainPhase clears it first and AttackWith
    /// stops adding at three.
    /// </summary>
    private List<DeckCard> assignedAttackers = new List<DeckCard>();

    private string plannedSearchTarget;

    private bool planPayNextCost;

    /// <summary>
    /// The card that If and For lines test during the main phase: player.myCards[0] at the start,
    /// then the last character PlayCharacter placed successfully.
    /// </summary>
    private DeckCard currentCardTarget;

    private struct Nickname
    {
        public string fullName;
        public string shortName;
        public Nickname(string fullName, string shortName)
        {
            this.fullName = fullName;
            this.shortName = shortName;
        }
    }

    private void Start()
    {
        nicknames = new List<Nickname>();

        for (int i = 0; i < fullSegments.Length; i++)
        {
            fullSegments[i] = new List<string>();
        }

        // Any "\r" left at line ends is removed by the Trim below.
        string[] lines = textFile.text.Split('\n');
        Debug.Log(lines.Length + " lines");

        FileSegment fileSegment = FileSegment.DiscardPhase;
        for (int i = 0; i < lines.Length; i++)
        {
            //format comment out
            string trim = Regex.Split(lines[i], "//")[0].Trim();
            if (trim != "")
            {
                string[] split = Regex.Split(trim, "\\s+");
                if (split[0] == "Nickname")
                {
                    // Expected form is "Nickname Full Card Name = Short". split3 drops the
                    // keyword, and CombineRemainder rejoins the full name with single spaces.
                    string[] split2 = Regex.Split(trim, "=");
                    if (split2.Length == 2)
                    {
                        string[] split3 = Regex.Split(split2[0].Trim(), "\\s+");
                        nicknames.Add(new Nickname(CombineRemainder(split3, 1), split2[1].Trim()));
                        Debug.Log("New Nickname: " + CombineRemainder(split3, 1) + " = " + split2[1].Trim());
                    }
                    else
                    {
                        Debug.LogError("There should be exactly 1 equals sign in a Nickname definition. " + trim);
                    }
                }
                else if (split[0] == "Segment")
                {
                    //the enum parse should work, set the current parsing segment
                    System.Enum.TryParse(split[1], out fileSegment);
                }
                else
                {
                    //other lines

                    foreach (Nickname n in nicknames)
                    {
                        // A plain substring replace across the whole line, so a short name is also
                        // replaced where it occurs inside longer words.
                        trim = trim.Replace(n.shortName, n.fullName);
                    }

                    // Lines that come before any Segment line land in DiscardPhase.
                    fullSegments[(int)fileSegment].Add(trim);
                }
            }
        }
    }

    /// <summary>
    /// Runs the whole DiscardPhase segment separately for each option, with fresh block state each
    /// time. Drop puts the card in the returned list. "Keep N" keeps it and stops that card's pass
    /// only if fewer than N same-named cards (ignoring case) are already kept. Example: with "Keep
    /// 2" and three copies, the first two are kept, and the third continues to later lines such as
    /// a Drop. Kept cards are only used for this count and are never returned.
    /// </summary>
    public override List<DeckCard> ChooseCardsToDiscardAtStart(List<DeckCard> options)
    {
        Debug.Log("Choosing cards to discard");
        List<DeckCard> chosen = new List<DeckCard>();
        List<DeckCard> kept = new List<DeckCard>();

        foreach (DeckCard o in options)
        {
            int blockDepth = 0;
            bool skipping = false;
            int skipDepth = 0;
            bool doElse = false;
            foreach (string line in fullSegments[(int)FileSegment.DiscardPhase])
            {
                string[] split = Regex.Split(line, "\\s+");

                // Only the first word is compared, so "{" and "}" must begin their own lines.
                // Braces are counted even while skipping, which keeps the depth right for nested
                // blocks.
                if (split[0].Trim() == "{")
                {
                    //open block
                    blockDepth++;
                }
                else if (split[0].Trim() == "}")
                {
                    //end block
                    blockDepth--;
                    // Example: an If failing at depth 0 sets skipDepth 0; "{" goes to 1, a nested
                    // "{" to 2, its "}" back to 1 (no match), and the final "}" back to 0 ends the
                    // skip.
                    if (skipDepth == blockDepth)
                    {
                        skipping = false;
                    }
                }
                else if (!skipping)
                {
                    //other lines
                    AILine command;
                    // Besides the control-flow lines handled by SharedParsingSegment, only Drop
                    // and Keep have an effect here. An unknown first word is logged and the pass
                    // continues.
                    if (System.Enum.TryParse(split[0], out command))
                    {
                        SharedParsingSegment(o, command, split, ref blockDepth, ref skipDepth, ref skipping, ref doElse);
                        if (command == AILine.Drop)
                        {
                            chosen.Add(o);
                        }

                        if (command == AILine.Keep)
                        {
                            if (int.TryParse(split[1], out int max))
                            {
                                int amount = 0;
                                foreach (DeckCard d in kept)
                                {
                                    if (d.name.ToLower() == o.name.ToLower())
                                    {
                                        amount++;
                                    }
                                }

                                if (amount < max)
                                {
                                    Debug.Log("Keep");
                                    kept.Add(o);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError("No AILine command named " + split[0]);
                    }
                }
            }
        }
        return chosen;
    }

    /// <summary>
    /// Applies the control-flow commands for every segment, changing the caller's state through the
    /// ref parameters. A false If, or a For whose name differs from the card's name (ignoring
    /// case), starts skipping at the current depth and arms Else. A true If or matching For disarms
    /// it. Else skips its block unless the preceding test failed. Any other command leaves the
    /// state unchanged.
    /// </summary>
    private void SharedParsingSegment(DeckCard card, AILine command, string[] split, ref int blockDepth, ref int skipDepth, ref bool skipping, ref bool doElse)
    {
        //Implement condition for going into if statement
        string conditionRemainder = CombineRemainder(split, 1);
        if (command == AILine.If)
        {
            if (!card.TestIfStatement(conditionRemainder, card, null, null, null))
            {
                skipping = true;
                skipDepth = blockDepth;
                doElse = true;
            }
            else
            {
                doElse = false;
            }
        }

        if (command == AILine.Else)
        {
            if (!doElse)
            {
                skipping = true;
                skipDepth = blockDepth;
            }
        }

        if (command == AILine.For)
        {
            if (card.name.ToLower() == conditionRemainder.ToLower())
            {
                doElse = false;
                Debug.Log(card.name + " is in fact " + conditionRemainder);
            }
            else
            {
                Debug.Log(card.name + " is not " + conditionRemainder);

                //do else statement logic
                skipping = true;
                skipDepth = blockDepth;
                doElse = true;
            }
        }
    }

    /// <summary>
    /// Evaluates a segment for one card and returns the numbers of the first Return line reached,
    /// so "Return 1 3" yields {1, 3}. int.Parse throws on a non-numeric value.
    /// </summary>
    private int[] CheckSegment(FileSegment segment, DeckCard card)
    {
        int blockDepth = 0;
        bool skipping = false;
        int skipDepth = 0;
        bool doElse = false;

        foreach (string line in fullSegments[(int)segment])
        {
            string[] split = Regex.Split(line, "\\s+");

            if (split[0].Trim() == "{")
            {
                //open block
                blockDepth++;
            }
            else if (split[0].Trim() == "}")
            {
                //end block
                blockDepth--;
                if (skipDepth == blockDepth)
                {
                    skipping = false;
                }
            }
            else
            {
                AILine command;
                //other lines
                if (!skipping && System.Enum.TryParse(split[0], out command))
                {
                    SharedParsingSegment(card, command, split, ref blockDepth, ref skipDepth, ref skipping, ref doElse);

                    //NOW IMPLEMENT CUSTOM CODE
                    if (command == AILine.Return)
                    {
                        List<int> returnValues = new List<int>();
                        for (int i = 1; i < split.Length; i++)
                        {
                            returnValues.Add(int.Parse(split[i]));
                        }

                        return returnValues.ToArray();
                    }
                }
            }
        }

        // When no Return is reached, the result is a single zero, {0}.
        return new int[1];
    }

    public override DeckCard ChooseCardToClock(List<DeckCard> options, bool clockPhase)
    {
        // Requires player.myCards to be non-empty. A first value of 1 hands the choice to the base
        // AI, and any other value, including the default 0, means no card is clocked.
        if (CheckSegment(FileSegment.ShouldClock, player.myCards[0])[0] == 1)
        {
            return base.ChooseCardToClock(options, clockPhase);
        }

        return null;
    }

    /// <summary>
    /// Runs the MainPhase segment once from top to bottom. It yields on each play or act coroutine
    /// so the game action finishes before the next line is read. A successful AttackWith,
    /// PlayCharacter or PlayCharacterForEffect sets doIfSo, and the next IfSo line reads it.
    /// </summary>
    public override System.Collections.IEnumerator AIMainPhase()
    {
        int blockDepth = 0;
        bool skipping = false;
        int skipDepth = 0;
        bool doElse = false;

        bool doIfSo = false;

        currentCardTarget = player.myCards[0];

        List<string> lines = fullSegments[(int)FileSegment.MainPhase];
        // Holds the line indexes of Reset commands already taken, so each Reset restarts the
        // script at most once per main phase and the loop always ends.
        List<int> usedResets = new List<int>();

        //clear attackers first
        assignedAttackers.Clear();

        for (int lineNum = 0; lineNum < lines.Count; lineNum++)
        {
            string line = lines[lineNum];
            string[] split = Regex.Split(line, "\\s+");

            if (split[0].Trim() == "{")
            {
                //open block
                blockDepth++;
            }
            else if (split[0].Trim() == "}")
            {
                //end block
                blockDepth--;
                if (skipDepth == blockDepth)
                {
                    skipping = false;
                }
            }
            else if (!skipping)
            {
                //other lines
                AILine command;
                if (System.Enum.TryParse(split[0], out command))
                {
                    SharedParsingSegment(currentCardTarget, command, split, ref blockDepth, ref skipDepth, ref skipping, ref doElse);

                    // Runs the following block only if an action command set doIfSo since the last
                    // IfSo. The flag is cleared either way, so each success answers one IfSo.
                    if (command == AILine.IfSo)
                    {
                        if (!doIfSo)
                        {
                            skipping = true;
                            skipDepth = blockDepth;
                            doElse = true;
                        }
                        else
                        {
                            doElse = false;
                        }
                        doIfSo = false;
                    }

                    // "Act N Card Name" uses every UseAct action numbered N on every stage card
                    // with that name.
                    if (command == AILine.Act)
                    {
                        if (int.TryParse(split[1], out int value))
                        {
                            foreach (DeckCard d in player.GetCardsInLocation(GameLocation.Stage, null))
                            {
                                if (d.name.ToLower() == CombineRemainder(split, 2).ToLower())
                                {
                                    foreach (CardAction c in d.GetActionList(false, player))
                                    {
                                        if (c.actionType == CardActionType.UseAct && c.actNumber == value)
                                        {
                                            //use the act ability
                                            yield return StartCoroutine(player.UseAct(d, c.actEffect));
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (command == AILine.Reset && !usedResets.Contains(lineNum))
                    {
                        //Reset to -1 so at the end it is 0 (start)
                        usedResets.Add(lineNum);
                        // The loop increment takes -1 to 0. Example: a Reset at index 10 restarts
                        // the script once, and the second time index 10 is reached it does
                        // nothing.
                        lineNum = -1;

                        blockDepth = 0;
                        skipping = false;
                        skipDepth = 0;
                        doElse = false;
                        doIfSo = false;
                    }

                    // "AttackWith N Card Name" reserves up to N attackers with that name: standing
                    // unassigned stage characters first, then copies played from hand, with at
                    // most three in total. Example: "AttackWith 2 Foo" with one standing Foo and
                    // two in hand assigns the stage Foo, plays one hand copy, and skips the other.
                    if (command == AILine.AttackWith)
                    {
                        Debug.Log(line);
                        if (int.TryParse(split[1], out int attackPriority))
                        {
                            //check standing characters on stage first
                            List<DeckCard> candidates = GetUnassignedStandingCharacters();
                            foreach (DeckCard d in candidates)
                            {
                                if (attackPriority > 0 && d.name.ToLower() == CombineRemainder(split, 2).ToLower())
                                {
                                    if (assignedAttackers.Count < 3)
                                    {
                                        // doIfSo is set for each stage match assigned; in the hand
                                        // branch it is set before PlayCharacter runs, whatever its
                                        // outcome.
                                        doIfSo = true;
                                        assignedAttackers.Add(d);
                                        attackPriority--;
                                    }
                                }
                            }

                            List<DeckCard> hand = player.GetCardsInLocation(GameLocation.Hand);
                            foreach (DeckCard d in hand)
                            {
                                //try to play the card
                                if (attackPriority > 0)
                                {
                                    Debug.Log("Checking " + d.name);
                                    if (d.name.ToLower() == CombineRemainder(split, 2).ToLower())
                                    {
                                        if (assignedAttackers.Count < 3)
                                        {
                                            if (d.IsCharacter())
                                            {
                                                if (d.CanPlayFromHand())
                                                {
                                                    doIfSo = true;
                                                    Debug.Log("Should be playing the character");
                                                    yield return StartCoroutine(PlayCharacter(d));

                                                    if (playCharacterSuccessful)
                                                    {
                                                        assignedAttackers.Add(d);
                                                        attackPriority--;
                                                    }
                                                }
                                                else
                                                {
                                                    Debug.Log("Card could not be played");
                                                }
                                            }
                                            else
                                            {
                                                Debug.Log("Card was not a character");
                                            }
                                        }
                                        else
                                        {
                                            Debug.Log("Three attackers already assigned");
                                        }
                                    }
                                    else
                                    {
                                        Debug.Log(d.name + " did not match " + CombineRemainder(split, 2));
                                    }
                                }
                            }
                        }
                        else
                        {
                            Debug.LogError("First parameter of PlayAsAttacker must be an integer in " + line);
                        }
                    }

                    // "PlayCharacterForEffect Card Name" has no count: it tries each matching copy
                    // in the hand snapshot that is still playable when reached.
                    if (command == AILine.PlayCharacterForEffect)
                    {
                        string cardName = CombineRemainder(split, 1);

                        List<DeckCard> hand = player.GetCardsInLocation(GameLocation.Hand);
                        foreach (DeckCard d in hand)
                        {
                            if (d.name.ToLower() == cardName.ToLower() && d.CanPlayFromHand())
                            {
                                yield return StartCoroutine(PlayCharacter(d));

                                if (playCharacterSuccessful)
                                {
                                    doIfSo = true;
                                    planPayNextCost = true;
                                }
                            }
                        }
                    }

                    // N is the number wanted on stage, so copies already on stage count against
                    // it. Example: "PlayCharacter 2 Foo" with one Foo on stage plays at most one
                    // more.
                    if (command == AILine.PlayCharacter)
                    {//PlayCharacter int/string[card] card; Plays characters
                        if (int.TryParse(split[1], out int numberWanted))
                        {
                            List<DeckCard> played = player.GetCardsInLocation(GameLocation.Stage);
                            foreach (DeckCard d in played)
                            {
                                if (d.name.ToLower() == CombineRemainder(split, 2).ToLower())
                                {
                                    numberWanted--;
                                }
                            }

                            List<DeckCard> hand = player.GetCardsInLocation(GameLocation.Hand);
                            foreach (DeckCard d in hand)
                            {
                                if (
                                    numberWanted > 0 &&
                                    d.name.ToLower() == CombineRemainder(split, 2).ToLower() &&
                                    d.CanPlayFromHand()
                                )
                                {
                                    yield return StartCoroutine(PlayCharacter(d));

                                    if (playCharacterSuccessful)
                                    {
                                        doIfSo = true;
                                        planPayNextCost = true;
                                        numberWanted--;
                                    }
                                }
                            }
                        }
                        else
                        {
                            Debug.LogError("First parameter of PlayCharacter must be an integer in " + line);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Result channel for the PlayCharacter coroutine, which cannot return a value; callers read it
    /// right after the yield.
    /// </summary>
    bool playCharacterSuccessful;

    /// <summary>
    /// Plays the card into the first open stage position. It reports false when the card is not a
    /// playable character or no position is open. On success it makes the card the target of later
    /// If and For lines.
    /// </summary>
    private IEnumerator PlayCharacter(DeckCard card)
    {
        playCharacterSuccessful = false;
        if (card.CanPlayFromHand() && card.IsCharacter())
        {
            List<CardZone> openPositions = player.GetOpenStagePositions();
            if (openPositions.Count > 0)
            {
                yield return StartCoroutine(PlayCharacterFromHand(card, openPositions[0]));
                playCharacterSuccessful = true;

                currentCardTarget = card;
            }
        }
    }

    private IEnumerator PlayCharacterFromHand(DeckCard card, CardZone slot)
    {
        int cost = card.GetCost();

        if (cost > 0)
        {
            // Stock is paid before the card is placed; a cost of 0 skips payment.
            yield return StartCoroutine(player.PayStock(cost));
        }

        yield return StartCoroutine(player.PlaceCardOnStage(card, slot));
    }

    /// <summary>
    /// Standing stage characters that are not yet in assignedAttackers.
    /// </summary>
    private List<DeckCard> GetUnassignedStandingCharacters()
    {
        List<DeckCard> unassigned = new List<DeckCard>();
        List<DeckCard> stage = player.GetCardsInLocation(GameLocation.Stage);

        //find one that isn't assigned yet
        foreach (DeckCard d in stage)
        {
            if (d.position == CardPosition.Standing && !assignedAttackers.Contains(d))
            {
                unassigned.Add(d);
            }
        }

        return unassigned;
    }

    /// <summary>
    /// With E constrained to class, == compares references, so only the same instance counts as
    /// contained.
    /// </summary>
    private static bool ArrayContains<E>(E[] array, E item) where E : class
    {
        for (int i = 0; i < array.Length; i++)
        {
            if (array[i] == item)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// split holds only the parameters after the condition name. A parameter that fails to parse,
    /// or a condition not listed here, ends at the warning and returns false. Level needs an exact
    /// match, Stock needs at least that many cards, and NeedSearch is always false.
    /// </summary>
    public static bool TestAIIfCondition(IfCondition condition, string[] split, DeckCard card)
    {
        if (condition == IfCondition.Level)
        {//Level int
            if (int.TryParse(split[0], out int level))
            {
                return card.Networkowner.level == level;
            }
        }
        else if (condition == IfCondition.Stock)
        {//Stock int
            if (int.TryParse(split[0], out int amount))
            {
                return card.Networkowner.stock.size >= amount;
            }
        }
        else if (condition == IfCondition.NeedSearch)
        {
            return false;
        }
        else if (condition == IfCondition.WaitingRoomClimaxRatioWithCost)
        {
            // "WaitingRoomClimaxRatioWithCost S R Compare" measures the climax share of the
            // waiting room plus the last S stock cards. Example: 8 waiting-room cards with 2
            // climaxes and S = 2 adding one climax gives 3/10 = 0.3, so "2 0.25 OrMore" is true.
            if (int.TryParse(split[0], out int spareStock) && float.TryParse(split[1], out float ratio) && System.Enum.TryParse(split[2], out CompareType ratioType))
            {
                List<DeckCard> sample = card.Networkowner.waitingRoom.GetContents();
                for (int i = 0; i < spareStock; i++)
                {
                    // Takes fewer cards when the stock holds fewer than S.
                    if (card.Networkowner.stock.size > i)
                    {
                        // i = 0 reads the last element of the stock contents, i = 1 the one before
                        // it.
                        sample.Add(card.Networkowner.stock.GetContents()[card.Networkowner.stock.size - i - 1]);
                    }
                }

                float ratioCalculated = GetCxRatio(sample);
                if (ratioType == CompareType.OrLess)
                {
                    return ratioCalculated <= ratio;
                }
                else if (ratioType == CompareType.OrMore)
                {
                    return ratioCalculated >= ratio;
                }
                else if (ratioType == CompareType.Equal)
                {
                    // Equal is an exact float comparison.
                    return ratioCalculated == ratio;
                }
            }
        }
        else if (condition == IfCondition.DeckClimaxRatio)
        {
            if (float.TryParse(split[0], out float ratio) && System.Enum.TryParse(split[1], out CompareType ratioType))
            {
                float ratioCalculated = GetCxRatio(card.Networkowner.deck.GetContents());
                if (ratioType == CompareType.OrLess)
                {
                    return ratioCalculated <= ratio;
                }
                else if (ratioType == CompareType.OrMore)
                {
                    return ratioCalculated >= ratio;
                }
                else if (ratioType == CompareType.Equal)
                {
                    return ratioCalculated == ratio;
                }
            }
        }
        else if (condition == IfCondition.OpponentWaitingRoomClimaxRatio)
        {
            if (float.TryParse(split[0], out float ratio) && System.Enum.TryParse(split[1], out CompareType ratioType))
            {
                float ratioCalculated = GetCxRatio(card.Networkowner.opponent.waitingRoom.GetContents());
                if (ratioType == CompareType.OrLess)
                {
                    return ratioCalculated <= ratio;
                }
                else if (ratioType == CompareType.OrMore)
                {
                    return ratioCalculated >= ratio;
                }
                else if (ratioType == CompareType.Equal)
                {
                    return ratioCalculated == ratio;
                }
            }
        }
        else if (condition == IfCondition.GoingFirst)
        {
            return card.Networkowner.game.firstTurn;
        }
        else if (condition == IfCondition.CanReverseWith)
        {//CanReverseWith int, checks opponent backstage is power int or less
            // True as soon as any card in the opponent's center stage has power at or below the
            // given value.
            if (int.TryParse(split[0], out int power))
            {
                foreach (DeckCard e in card.Networkowner.GetCardsInLocation(GameLocation.OpponentCenterStage))
                {
                    if (e.GetPower() <= power)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        else if (condition == IfCondition.Count)
        {//Count int [card name], checks if you have `int` or more [card name]
            // Counts name matches, ignoring case, across stage and hand together.
            if (int.TryParse(split[0], out int numberNeeded))
            {
                string cardName = CombineRemainder(split, 1);
                List<DeckCard> allOfPlayer = card.Networkowner.GetCardsInLocation(GameLocation.Stage);

                foreach (DeckCard d in card.Networkowner.hand.GetContents())
                {
                    allOfPlayer.Add(d);
                }

                int amount = 0;

                foreach (DeckCard d in allOfPlayer)
                {
                    if (d.name.ToLower() == cardName.ToLower())
                    {
                        amount++;
                    }
                }

                return amount >= numberNeeded;
            }
        }

        Debug.LogWarning("If statement for the ai failed and fell through due to bad parameters");
        return false;
    }

    /// <summary>
    /// Share of climax cards in the sample: 2 climaxes in 8 cards gives 0.25. An empty sample
    /// returns 0 instead of dividing by zero.
    /// </summary>
    private static float GetCxRatio(List<DeckCard> sample)
    {
        int climax = 0;
        int total = 0;

        foreach (DeckCard d in sample)
        {
            if (d.IsClimax())
            {
                climax++;
            }
            total++;
        }

        if (total > 0)
        {
            return (float)climax / (float)total;
        }

        return 0;
    }

    //for short hand handling
    private static string CombineRemainder(string[] parameters, int startingAt)
    {
        string joined = "";
        for (int i = startingAt; i < parameters.Length; i++)
        {
            joined += parameters[i].Trim();
            if (i != parameters.Length - 1)
            {
                joined += " ";
            }
        }
        return joined.Trim();
    }
}
