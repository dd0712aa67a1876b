/*
 * Drives a computer player from a text instruction asset. OnStartup splits the asset into lines
 * and builds the combo list. Later calls rescan those lines for named sections such as MainPhase,
 * AddToHand, BackstagePriority and AutosThatGivePower. In the main phase, lines for the current
 * level become commands whose conditions are tested and then run by DoCommand. DoCommand records a
 * planned climax, planned attackers, obsolete marks and backstage picks in shared fields, which
 * then steer the overridden choice methods, the climax phase and the AI_ conditionals and
 * comparables. OnStartup must run before any method that reads aiFileLines or comboList, and
 * OnTurnStart wipes the per-turn plan.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using Mirror;
using System.Text.RegularExpressions;
using System.Linq;

/// <summary>
/// This is where you can extend the functionality of AI for a more
/// specific card game strategy.  This is the base classe that all
/// deck specific logic types are created off of.
/// 
/// You can write your own AI like this, or you could write one more
/// like what the Reenact AI does, which is to read instructions from
/// a text file.
/// 
/// </summary>
public class DeckSpecificAI: AI
{
    /// <summary>
    /// This allows you to set the file to be read, but only works with classes
    /// that know how to use the file.
    /// 
    /// This is a Unity text asset.  Once imported into your Unity project files
    /// it gives you the ability to open and read the file.
    /// 
    /// 
    /// </summary>
    public TextAsset aiFile;
    /// <summary>
    /// Lines of aiFile split on '\n' by OnStartup, and every section scan reads this array, so it
    /// is null until OnStartup has run. A trailing carriage return left by Windows line endings is
    /// removed by the Trim call each scan applies.
    /// </summary>
    protected string[] aiFileLines;

    /// <summary>
    /// Combos whose named cards were all found in the deck while OnStartup parsed the file.
    /// WantCardInWaitingRoom, CardIsPartOfCombo and the AI_NeedSearch and AI_NeedClimax
    /// conditionals read it.
    /// </summary>
    protected List<Combo> comboList;
    /// <summary>
    /// Subtracted from the stock size when TestComparable reports AI_FreeStock. OnTurnStart resets
    /// it to zero.
    /// </summary>
    protected int reservedStock;
    /// <summary>
    /// Climax chosen for this turn, set by the CLIMAX command or by PrioritiseReverse.
    /// AIClimaxPhase plays it, and ChooseEffectTargets hands its power to plannedClimaxTargets
    /// first. OnTurnStart clears it.
    /// </summary>
    protected DeckCard plannedClimax;
    /// <summary>
    /// Card acted on by the latest DoCommand, kept even when that was null. Follow-up commands
    /// after the second '=' on a MainPhase line receive it as their target.
    /// </summary>
    private DeckCard cardUsedByCommand;
    /// <summary>
    /// Index 0, 1 and 2 face the opponent's right, middle and left center stage, which lie across
    /// from this player's left, middle and right. A filled entry blocks that index for later
    /// assignments and adds 10000 in ValueCard_Standing.
    /// </summary>
    protected DeckCard[] plannedAttackers = new DeckCard[3];
    /// <summary>
    /// Cards meant to take the planned climax's power. PrioritiseReverse fills it, and its count
    /// caps the targets per climax type: one for Climax_1_2K1 and two for the two-target tags.
    /// </summary>
    protected List<DeckCard> plannedClimaxTargets = new List<DeckCard>();
    /// <summary>
    /// Cards MaximizeBackstage swapped or played into a backstage slot during this turn.
    /// OnTurnStart clears it.
    /// </summary>
    protected List<DeckCard> assignedBackstage = new List<DeckCard>();
    /// <summary>
    /// Names passed to OBSOLETE when no target card was known. OnTurnStart clears it.
    /// </summary>
    protected List<string> obsoleteNames = new List<string>();

    /// <summary>
    /// When picking a card from a list to add to hand (such as with a Book of Sorcery)
    /// this method is called and the AI should use the AI file instructions to pick the
    /// right card from the list
    /// </summary>
    /// <param name="choices"></param>
    /// <returns></returns>
    public override DeckCard ChooseCardToAddToHand(List<DeckCard> choices)
    {
        //read file looking for section named AddToHand:
        bool inAddToHandSegment = false;
        // Holds the level of the last "Level N:" header seen. Entries apply only while it equals
        // player.level, so entries that come before any header are treated as level 0.
        int parsingLevel = 0;
        for (int lineNum = 0; lineNum < aiFileLines.Length; lineNum++)
        {
            string line = aiFileLines[lineNum];
            // Everything after "//" is dropped, so instruction lines may carry trailing comments.
            // A line that is only a comment becomes empty and is skipped.
            string trimmedLine = Regex.Split(line, "//")[0];
            trimmedLine = trimmedLine.Trim();

            if (trimmedLine.Length > 0)
            {
                if (trimmedLine == "AddToHand:")
                {
                    inAddToHandSegment = true;
                    continue;
                }
                // Only these four markers end the AddToHand section. Any other line inside it is
                // read as a level header or an entry.
                if (trimmedLine == "MainPhase:" || trimmedLine == "BackstagePriority:" || trimmedLine == "Combo:" || trimmedLine == "EndSection")
                {
                    inAddToHandSegment = false;
                    continue;
                }

                if (inAddToHandSegment)
                {
                    print("AI choosing card line: " + trimmedLine);
                    // Only the headers for levels 0 to 3 are recognised. Any other "Level" line is
                    // treated as an entry and ignored because it has no '='.
                    if (trimmedLine == "Level 0:")
                    {
                        parsingLevel = 0;
                        continue;
                    }
                    if (trimmedLine == "Level 1:")
                    {
                        parsingLevel = 1;
                        continue;
                    }
                    if (trimmedLine == "Level 2:")
                    {
                        parsingLevel = 2;
                        continue;
                    }
                    if (trimmedLine == "Level 3:")
                    {
                        parsingLevel = 3;
                        continue;
                    }

                    if (player.level == parsingLevel)
                    {
                        // Entries take the form "Card Name = condition". Lines without '=' are
                        // ignored, and any text after a second '=' is not part of the condition.
                        if (trimmedLine.Contains("="))
                        {
                            // The '=' has no special meaning in a regex, so this splits on a plain
                            // equals sign. For example, "Some Card = AI_NeedSearch" gives the name
                            // "Some Card" and the condition "AI_NeedSearch".
                            string condition = Regex.Split(trimmedLine, "=")[1].Trim();
                            string cardName = Regex.Split(trimmedLine, "=")[0].Trim();
                            DeckCard testCard = player.myCards[0]; //needed to start the statement parsing
                            // Entries are tried in file order, and the first one whose condition
                            // holds and whose name matches a choice is returned, so earlier lines
                            // have priority. A condition that holds when no choice carries that
                            // name simply moves on to the next entry.
                            if (testCard.TestIfStatement(condition))
                            {
                                //find and place the card on stage
                                foreach (DeckCard card in choices)
                                {
                                    // NamesMatch ignores letter case and surrounding spaces, so a
                                    // file entry can differ from the card name in case.
                                    if (NamesMatch(card.name, cardName))
                                    {
                                        return card;
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }


        // Reached when there is no AddToHand section or no entry for the current level matched.
        // The base AI's default pick is then used.
        return base.ChooseCardToAddToHand(choices);
    }

    /// <summary>
    /// When cards are played or otherwise placed onto the stage, this method is used
    /// to have the computer decide which spots to place them.
    /// </summary>
    /// <param name="card"></param>
    /// <param name="choices"></param>
    /// <param name="rested"></param>
    /// <returns></returns>
    public override CardZone ChooseSlotToPlaceCard(DeckCard card, List<CardZone> choices, bool rested)
    {
        return base.ChooseSlotToPlaceCard(card, choices, rested);
    }

    /// <summary>
    /// Assign a weight to a card to determine where it should be placed on stage
    /// </summary>
    /// <param name="card"></param>
    /// <param name="slot"></param>
    /// <returns></returns>
    protected override float ValueSlotToPlaceCardIn(DeckCard card, CardZone slot, bool rested)
    {
        // The weight is a sum of independent bonuses. The 0.01 terms at the end only separate
        // slots that would otherwise score the same.
        float v = 0;
        bool centerStageSlot = (slot == player.leftCenterStage || slot == player.middleCenterStage || slot == player.rightCenterStage); //modify scores if around center stage
        bool backStageSlot = (slot == player.rightBackstage || slot == player.leftBackstage);
        bool mainPhasePlacement = false;


        if (player.game.turnPlayer == player)
        {
            //main phase stuff
            if (player.game.phase == Phase.Main || player.game.phase == Phase.Clock || player.game.phase == Phase.Draw)
            {
                // During this player's Draw, Clock or Main phase, an empty slot adds 2 and a slot
                // with a rested top card adds 0.5. This case also marks the placement as
                // main-phase, which turns off the center-stage power comparison below.
                if (slot.size == 0) v += 2;
                else if (slot.topCard.position == CardPosition.Rest) v += 0.5f;
                mainPhasePlacement = true;
            }
        }

        if (player.game.turnPlayer == player)
        {
            if (player.game.phase == Phase.Climax || player.game.phase == Phase.Attack)
            {
                if (rested == false)
                {
                    if (centerStageSlot)  //if can do an attack, favor attacking spot
                    {
                        // A standing placement in this player's Climax or Attack phase gets 3 for
                        // a center slot that is empty or whose top card is neither standing nor
                        // the current attacker. A card placed there can then still attack.
                        if (slot.topCard == null || (slot.topCard != player.attackingCharacter && slot.topCard.position != CardPosition.Stand)) v += 3f;
                    }
                }
                if (centerStageSlot)
                {
                   // A reversed card on a center slot adds 1 more in these phases, on top of the
                   // bonus above.
                   if(slot.topCard != null && slot.topCard.position == CardPosition.Reverse) v += 1;
                }
            }
        }

        // Outside main-phase placement, a center slot is judged against the opposing character.
        // The sides mirror, so this player's left center faces the opponent's right center.
        if (centerStageSlot && mainPhasePlacement == false)
        {
            //power adjust
            int valueToGainByPlacement = PredictPowerInSlot(card, slot);

            CardZone opponentSpot = null;
            if (slot == player.leftCenterStage) opponentSpot = player.opponent.rightCenterStage;
            if (slot == player.middleCenterStage) opponentSpot = player.opponent.middleCenterStage;
            if (slot == player.rightCenterStage) opponentSpot = player.opponent.leftCenterStage;

            if (opponentSpot.topCard)
            {
                if (rested == false && (player.game.phase == Phase.Climax || player.game.phase == Phase.Attack))
                {
                    // In this player's battle phases with a standing placement, the predicted
                    // power is compared with the opponent's current power. Otherwise it is
                    // compared with the power predicted for the opponent's turn. Winning adds 0.5,
                    // and the test is strict: 6000 against 5500 adds 0.5, while 5500 against 5500
                    // adds nothing.
                    if (valueToGainByPlacement > opponentSpot.topCard.GetPower() && opponentSpot.topCard.position != CardPosition.Reverse) v += 0.5f;
                }
                else if (valueToGainByPlacement > opponentSpot.topCard.PredictOpponentsTurnPower()) v += 0.5f;
            }else
            {
                // An empty opposing slot adds only 0.1.
                v += 0.1f;
            }
        }
        else
        if (mainPhasePlacement == false && card.HasTag(AICardTags.Backstage))
        {
            // This branch is reached only outside main-phase placement for a slot that is not
            // center stage. There, a card tagged Backstage gains 1.5.
            v += 1.5f;
        }


        // An empty slot adds 0.25. An occupied slot adds 0.1 if its top card is marked obsolete by
        // tag or flag, and another 0.1 if it is rested.
        if (slot.size == 0) v += 0.25f;
        else
        {
            //we have a card in this slot
            if (slot.topCard.HasTag(AICardTags.Obsolete) || slot.topCard.AI_Obsolete) v += 0.1f;
            if (slot.topCard.position == CardPosition.Rest) v += 0.1f;
            // Pushing a wanted card into the waiting room dominates the score. In main phase an
            // empty slot totals 2 + 0.25 = 2.25, while a slot whose rested top card is wanted
            // there totals 0.5 + 0.1 + 2.1 = 2.7 and wins.
            if (WantCardInWaitingRoom(slot.topCard))
            {
                v += 2.1f;
            }

        }

        // Tie-break: cards without the Backstage tag lean toward center slots, and
        // Backstage-tagged cards lean toward the other slots.
        if (centerStageSlot)
        {
            if (card.HasTag(AICardTags.Backstage) == false)
            {
                v += 0.01f;
            }
        }
        else
        {
            if (card.HasTag(AICardTags.Backstage))
            {
                v += 0.01f;
            }
        }
        return v;
    }

    /// <summary>
    /// Returns true only if three things hold. No other card of the same exact name is already in
    /// the waiting room. The card is not on stage while still useful. A combo active at the current
    /// level lists it at location WaitingRoom.
    /// </summary>
    protected bool WantCardInWaitingRoom(DeckCard card)
    {
        List<DeckCard> cardsInWaitingRoom = player.waitingRoom.GetContents();
        foreach (DeckCard c in cardsInWaitingRoom)
        {
            // Comparing references skips the card itself when it already sits in the waiting room.
            // Names are compared exactly here, not with NamesMatch.
            if (c != card)
                    if(c.name == card.name) return false; //dont need more of this card
        }
        // A card on stage passes only if it is flagged or tagged obsolete or tagged
        // UselessAfterPlay. A card off stage is not filtered by this line.
        if (card.AI_Obsolete == false && card.HasTag(AICardTags.Obsolete) == false && card.HasTag(AICardTags.UselessAfterPlay) == false && card.onStage) return false;
        foreach (Combo combo in comboList)
        {
            // A combo's level range includes both ends, so a combo for 1 to 2 applies at level 1
            // and at level 2.
            if (combo.minLevel <= player.level && combo.maxLevel >= player.level)
            {
                foreach (CardAndLocation cll in combo.cards)
                {
                    if (NamesMatch(cll.cardName, card.name))
                    {
                        if (cll.location == GameLocation.WaitingRoom) return true;
                    }
                }
            }
        }
        return false;
    }


    /// <summary>
    /// Pick which cards of the starting hand to discard
    /// </summary>
    /// <param name="options"></param>
    /// <returns></returns>
    public override List<DeckCard> ChooseCardsToDiscardAtStart(List<DeckCard> options)
    {
        bool firstPlayer = (player.game.turnPlayer == player);
        List<DeckCard> results = new List<DeckCard>();
        // Returns the cards to discard. Level-0 characters never enter the result, so they are
        // always kept.
        int level0CardCount = 0;
        foreach (DeckCard card in options)
        {
            if (card.GetLevel() == 0 && card.IsCharacter())
            {
                level0CardCount++;
            }
        }

        // With two or fewer level-0 characters, every other card is discarded. For example, a
        // five-card hand with two level-0 characters returns the other three.
        if (level0CardCount <= 2)
        {
            //keep all the level 0 cards
            foreach (DeckCard card in options)
            {
                if (card.GetLevel() > 0  || card.IsCharacter() == false) results.Add(card);
            }

        } else
        {
            List<string> cardsNamesAdded = new List<string>();
            foreach (DeckCard card in options)
            {
                if (card.GetLevel() > 0 || card.IsCharacter() == false)
                {
                    // With three or more level-0 characters, another card stays in hand only when
                    // a combo valid at level 1 needs it in Hand, Stage, Clock or Climax. Otherwise
                    // it is discarded.
                    if (cardsNamesAdded.Contains(card.name) || CardIsPartOfCombo(card.name, 1, GameLocation.Hand, GameLocation.Stage, GameLocation.Clock, GameLocation.Climax) == false)
                    {
                        results.Add(card);
                    }
                }
            }
        }

        return results;
    }

    public override DeckCard ChooseCardToClock(List<DeckCard> options, bool clockPhase)
    {
        return base.ChooseCardToClock(options, clockPhase);
    }

    /// <summary>
    /// When AI upgrades with Climax cards or the like, this chooses
    /// which card to upgrade with
    /// </summary>
    /// <param name="options"></param>
    /// <returns></returns>
    public override DeckCard ChooseCardToLevel(List<DeckCard> options)
    {
        return base.ChooseCardToLevel(options);
    }
    /// <summary>
    /// Pick the cards to discard from a list
    /// </summary>
    /// <param name="options"></param>
    /// <returns></returns>
    public override List<DeckCard> ChooseCardsToDiscard(List<DeckCard> options, int amount)
    {
        return base.ChooseCardsToDiscard(options, amount);
    }

    /// <summary>
    /// Pick which cards to rest to pay for something
    /// </summary>
    /// <param name="options"></param>
    /// <returns></returns>
    public override List<DeckCard> ChooseCardsToRest(List<DeckCard> options, int amount)
    {
        // Reversed cards sort first, and then cards with the lower ValueCard_Standing. The first
        // amount cards in that order are returned. Fewer come back if options is shorter, and none
        // if amount is zero or less.
        IOrderedEnumerable<DeckCard> prioritizedList = options.OrderBy(card => {
            return (card.position == CardPosition.Reverse ? 0 : 1);
        }).ThenBy(card => { return ValueCard_Standing(card); });

        List<DeckCard> results = new List<DeckCard>();
        foreach (DeckCard card in prioritizedList)
        {
            if (amount <= 0) break;
            results.Add(card);
            amount--;
        }
        return results;
    }

    protected override float ValueCard_Standing(DeckCard card)
    {

        // Starts from the base score and adjusts it. A free-rest card keeps only a tenth of its
        // score, which moves it earlier in ChooseCardsToRest.
        float score = base.ValueCard_Standing(card);

        if (card.AI_FreeRest)
        {
            score *= 0.1f;
        }
        if (card.AI_Obsolete)
        {
            score *= timeBetweenActions;
        }
        // A planned attacker gains 10000, so ChooseCardsToRest's ascending order rests it only
        // after every ordinary card. For example, a base score of 50 becomes 10050.
        if (plannedAttackers.Contains(card))
        {
            score += 10000;
        }

        return score;
    }

    /// <summary>
    /// Used to determine which target is most valuable for an effect
    /// </summary>
    /// <param name="options"></param>
    /// <param name="settings"></param>
    /// <param name="optional"></param>
    /// <param name="amount"></param>
    /// <param name="effectOwner"></param>
    public override void ChooseEffectTargets(List<DeckCard> options, AIChoiceSettings settings, bool optional, int amount, DeckCard effectOwner)
    {
        // The choice is built up in player.selectedCards. Clearing it first keeps earlier picks
        // out of this one.
        player.ClearSelectedCards();
        // Without settings, an error naming the effect owner is logged and the base chooser makes
        // the pick.
        if (settings == null)
        {
            Debug.LogError("AIChoice settings not set for this choice!  In " + effectOwner.name);
            base.ChooseEffectTargets(options, settings, optional, amount, effectOwner);
            return;
        }

        if (settings.context == AIChoiceContext.GainPower)
        {
            // When the power comes from the planned climax itself, its planned targets are taken
            // first, in list order, until amount runs out.
            if (effectOwner && effectOwner.IsClimax() && effectOwner == plannedClimax)
            { //do first before everything else
                foreach (DeckCard card in plannedClimaxTargets)
                {
                    if (amount > 0)
                    {
                        player.selectedCards.Add(card);
                        amount--;
                    }
                }


            }
            if (amount > 0)
            {
                // The remaining picks follow a sort order. First come cards that need this much
                // power against the card they face. Next come ComboOnReverse cards that combo with
                // the climax planned in player.aiSetting, then WantOpponentReverse cards. Random
                // order breaks any remaining ties.
                IOrderedEnumerable<DeckCard> prioritizedList = options.OrderByDescending(card => {
                    return (CardNeedsPower(card, card.GetFacing(), settings.value) ? 1 : 0);
                }).ThenByDescending(card =>
                {
                    return (card.HasTag(AICardTags.ComboOnReverse) && player.aiSetting.plannedClimax != null && player.aiSetting.plannedClimax.IsComboWith(card)) ? 1 : 0;
                }).ThenByDescending(card =>
                {
                    return (card.HasTag(AICardTags.WantOpponentReverse)) ? 1 : 0;
                }).ThenBy(card =>
                {
                    return UnityEngine.Random.value;
                });

                foreach (DeckCard card in prioritizedList)
                {
                    // Cards already taken from plannedClimaxTargets are skipped, so no card is
                    // selected twice.
                    if (amount > 0 && !player.selectedCards.Contains(card))
                    {
                        player.selectedCards.Add(card);
                        amount--;
                    }
                }
            }
            // Returning here keeps the base chooser from adding its own picks to the power-gain
            // selection.
            return; //we have completed choice for power gain
        }

        //defer to base for other choice types to be handled the same way as a default AI
        base.ChooseEffectTargets(options, settings, optional, amount, effectOwner);
        

    }

    /// <summary>
    /// Make sure combo list is built ready for AI state check
    /// </summary>
    protected override void OnStartup()
    {
        //parse AI file to build info that's not regular
        aiFileLines = aiFile.ToString().Split('\n');

        // The list is created before parsing, so it is not null even if parsing throws. The catch
        // below logs the error and keeps whatever combos were added before the failure.
        comboList = new List<Combo>();


        try
        {
            // Levels 0 to 3 apply until a "Level" line appears. Because "Combo:" does not reset
            // them, a range carries into later combos that give none.
            int maxLvl = 3;
            int minLvl = 0;
            List<CardAndLocation> comboCards = null;
            bool inComboSequence = false;
            bool comboDisqualified = false;
            for (int lineNum = 0; lineNum < aiFileLines.Length; lineNum++)
            {
                string line = aiFileLines[lineNum];
                // Trailing "//" comments are cut here with IndexOf, which has the same effect as
                // the regex split used in the other scans.
                if (line.Contains("//"))
                {
                    line = line.Substring(0, line.IndexOf("//"));
                }
                line = line.Trim();
                if (line.Length == 0) continue;

                if (line == "Combo:")
                {
                    comboCards = new List<CardAndLocation>();
                    inComboSequence = true;
                    comboDisqualified = false;
                    continue;
                }

                if (inComboSequence)
                {
                    string[] split = Regex.Split(line, "\\s+");
                    // The second and fourth whitespace tokens are the minimum and maximum level,
                    // so "Level 1 to 2" gives 1 and 2. A value that cannot be parsed becomes 0. A
                    // "Level" line with fewer than four tokens throws, and the catch then ends all
                    // combo parsing.
                    if (line.StartsWith("Level"))
                    {
                        int.TryParse(split[1], out minLvl);
                        int.TryParse(split[3], out maxLvl);
                        continue;
                    }
                    if (line == "EndCombo")
                    {
                        // A combo is kept only when every card named in it was found in the deck.
                        // Either way, the combo block ends here.
                        if (!comboDisqualified) comboList.Add(new Combo(minLvl, maxLvl, comboCards.ToArray()));
                        inComboSequence = false;
                        continue;
                    }

                    // Entry lines read "Location Card Name", for example "WaitingRoom Some Card".
                    // The name is everything after the first space, so it may contain spaces.
                    // Enum.TryParse is case-sensitive here and also accepts numeric strings.
                    if (Enum.TryParse(split[0], out GameLocation location))
                    {
                        string remainder = line.Substring(line.IndexOf(" ")).Trim();
                        comboCards.Add(new CardAndLocation(location, remainder));

                        // A single card missing from the deck disqualifies the whole combo.
                        if (player.CountInstancesInDeck(remainder) == 0)
                        {
                            comboDisqualified = true;
                        }
                        continue;
                    }
                    else
                        Debug.LogError(split[0] + "is not a game location");
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Error parsing combo list in AI file " + aiFile.name);
        }

    }

    /// <summary>
    /// A level range together with the cards the combo needs and where each one must be.
    /// </summary>
    protected class Combo {
        public int minLevel;
        public int maxLevel;
        public List<CardAndLocation> cards;

        public Combo(int minLevel, int maxLevel, CardAndLocation[] cards)
        {
            this.minLevel = minLevel;
            this.maxLevel = maxLevel;
            this.cards = new List<CardAndLocation>(cards);
        }
    }

    /// <summary>
    /// One piece of a combo: a card name and the game location it is expected in.
    /// </summary>
    protected class CardAndLocation
    {
        public GameLocation location;
        public string cardName;

        public CardAndLocation(GameLocation location, string cardName)
        {
            this.location = location;
            this.cardName = cardName;
        }
    }

    private class TurnInstruction
    {
        public InstructionType type;
        public DeckCard user;
        public List<DeckCard> effectTargets;
        public List<DeckCard> costTargets;
        public int effectNumber;

        public enum InstructionType
        {
            UseAct = 0,
            UseAuto = 1,
            AttackLast = 2,
            AttackFirst = 3,
            PlayCharacter = 4,
            PlayEvent = 5,
            PlanClimax = 6,
        }
    }

    /// <summary>
    /// Returns true when a combo whose level range includes level lists cardName at any one of the
    /// given locations. The name comparison is exact and case-sensitive. The result is false when
    /// comboList is empty or no locations are passed.
    /// </summary>
    protected bool CardIsPartOfCombo(string cardName, int level, params GameLocation[] locations)
    {
        foreach (Combo combo in comboList)
        {
            if (level <= combo.maxLevel && level >= combo.minLevel)
            {
                foreach (CardAndLocation cardAndLocation in combo.cards)
                {
                    if (cardAndLocation.cardName == cardName)
                    {
                        for (int i=0; i < locations.Length; i++)
                        {
                            if (cardAndLocation.location == locations[i]) return true;
                        }
                    }
                }
            }
               
        }
            return false;
    }


    /// <summary>
    /// Runs the MainPhase section in file order. Each command for the current level is a coroutine
    /// that finishes before the next line is read, and RearrangeStage runs after the whole section.
    /// </summary>
    public override System.Collections.IEnumerator AIMainPhase()
    {
        //read file looking for section named MainPhase:
        bool inMainPhaseSegment = false;
        int parsingLevel = 0;
        for (int lineNum = 0; lineNum < aiFileLines.Length; lineNum++)
        {
            string line = aiFileLines[lineNum];
            string trimmedLine = Regex.Split(line, "//")[0];
            trimmedLine = trimmedLine.Trim();

            if (trimmedLine.Length > 0)
            {
                if (trimmedLine == "MainPhase:")
                {
                    inMainPhaseSegment = true;
                    continue;
                }
                if (trimmedLine == "AddToHand:" || trimmedLine == "BackstagePriority:" || trimmedLine == "Combo:" || trimmedLine == "EndSection")
                {
                    inMainPhaseSegment = false;
                    continue;
                }
                    
                if (inMainPhaseSegment)
                {
                    if (trimmedLine == "Level 0:")
                    {
                        parsingLevel = 0;
                        continue;
                    }
                    if (trimmedLine == "Level 1:")
                    {
                        parsingLevel = 1;
                        continue;
                    }
                    if (trimmedLine == "Level 2:")
                    {
                        parsingLevel = 2;
                        continue;
                    }
                    if (trimmedLine == "Level 3:")
                    {
                        parsingLevel = 3;
                        continue;
                    }

                    if (player.level == parsingLevel)
                    {
                        // Lines read "COMMAND [int] Card Name = condition = FOLLOWUP ...". For
                        // example, "AUTO 2 Some Card = cond = OBSOLETE" gives command AUTO, number
                        // 2 and name "Some Card". It runs OBSOLETE on the same card if cond holds.
                        string[] splits = Regex.Split(trimmedLine, "=");
                        string[] s = Regex.Split(splits[0].Trim(), "\\s+");
                        string[] thirdSplit = null;
                        if (splits.Length >= 3)
                            thirdSplit = Regex.Split(splits[2].Trim(), "\\s+");
                        // Command names must match AICommands exactly. A line whose first token is
                        // not a command logs an error and is skipped.
                        if (Enum.TryParse(s[0], out AICommands command))
                        {
                            print("AI Parsing " + trimmedLine);
                            string cardName = "";
                            // The name starts after the command token and its integer token, if it
                            // has one, so multi-word names are rebuilt with single spaces.
                            for (int i = GetAICommandsIntParameterCount(command) + 1; i < s.Length; i++)
                            {
                                cardName += s[i] + " ";
                            }
                            cardName = cardName.Trim();

                            int intParam = 0;
                            if (GetAICommandsIntParameterCount(command) == 1)
                            {
                                try
                                {
                                    // If the integer is missing or not a number, an error is
                                    // logged and intParam stays 0.
                                    intParam = int.Parse(s[1]);
                                }
                                catch (Exception e)
                                {
                                    Debug.LogError("Missing first int parameter of " + command.ToString() + " on line " + (lineNum + 1) + " of " + aiFile.name);
                                }
                            }

                            if (splits.Length >= 2)
                            {
                                string condition = splits[1].Trim();
                                // The word THIS in the condition is replaced by the line's card
                                // name before evaluation.
                                condition = condition.Replace("THIS", cardName);
                                DeckCard dummyCard = player.myCards[0];
                                if (dummyCard.TestIfStatement(condition))
                                {
                                    // The main command gets a null target, so DoCommand looks the
                                    // card up by name. Afterwards cardUsedByCommand holds the card
                                    // it used.
                                    yield return StartCoroutine(DoCommand(command, intParam, cardName, cardName, null));

                                    // Follow-up commands run only when the line's condition held.
                                    if (thirdSplit != null)
                                    {
                                        intParam = 0;
                                        for (int i = 0; i < thirdSplit.Length; i++)
                                        {
                                            // Tokens that are not command names are skipped.
                                            // intParam is not reset between follow-ups, so a later
                                            // command with no integer token receives the last
                                            // number parsed.
                                            if (Enum.TryParse(thirdSplit[i], out AICommands newCommand))
                                            {
                                                if (GetAICommandsIntParameterCount(newCommand) == 1)
                                                {
                                                    // The index is advanced past the integer token so it
                                                    // is not read again as a command.
                                                    i++;
                                                    try
                                                    {
                                                        intParam = int.Parse(thirdSplit[i]);
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        Debug.LogError("Missing first int parameter of " + newCommand.ToString() + " on line " + (lineNum + 1) + " of " + aiFile.name);
                                                    }
                                                }
                                                string reqParam = "";
                                                if (GetAICommandsRequireCondition(newCommand))
                                                {
                                                    // For RESERVEDISCARD, the tokens up to the next
                                                    // command name are joined without spaces into
                                                    // reqParam.
                                                    while ((i + 1) < thirdSplit.Length && !Enum.TryParse(thirdSplit[i + 1], out AICommands tryerParse))
                                                    {
                                                        reqParam += thirdSplit[i + 1];
                                                        i++;
                                                    }
                                                }
                                                // Each follow-up acts on whatever card the previous
                                                // step used, and the line's card name is passed so
                                                // that a null target still falls back to a name
                                                // lookup.
                                                yield return StartCoroutine(DoCommand(newCommand, intParam, reqParam, cardName, cardUsedByCommand));
                                            }
                                        }
                                    }
                                    
                                }
                            }
                            else
                            {
                                // A line without '=' runs its command unconditionally.
                                yield return StartCoroutine(DoCommand(command, intParam, "If " + cardName, cardName, null));
                            }
                        }
                        else
                        {
                            Debug.LogError(s[0] + " is not an AICommands on line " + (lineNum + 1) + " of " + aiFile.name);
                        }
                    }
                }
            }

        }

        // Once every line has been processed, the stage is rearranged as the final step of the
        // main phase.
        yield return StartCoroutine(RearrangeStage());
    }

    /// <summary>
    /// Carry out one main phase command from the AI file.  If no target is given,
    /// the card is looked up by name.  The card used is remembered for follow-up commands.
    /// </summary>
    protected IEnumerator DoCommand(AICommands command, int intParam, string reqParam, string cardName, DeckCard target)
    {
        // The branches are separate checks, and only the one for the given command runs. A command
        // with no branch here does nothing except store target in cardUsedByCommand.
        Debug.Log(command);
        if (command == AICommands.PLAY)
        {
            if (target == null)
            {
                // If several cards in hand match, the last one found becomes the target.
                foreach (DeckCard card in player.GetCardsInLocation(GameLocation.Hand))
                {
                    if (NamesMatch(card.name, cardName)) target = card;
                }
            }
            // The target must still be in hand. A card passed from an earlier step that is already
            // on stage is not played.
            if (target && target.location == player.hand)
            {
                List<CardAction> actions = target.GetActionList(false, player);
                foreach (CardAction action in actions)
                {
                    if (action.actionType == CardActionType.PlayFromHand)
                    {
                        // The slot is picked from all five stage slots for a standing placement.
                        // No placement happens if the chooser returns null.
                        CardZone slot = ChooseSlotToPlaceCard(target, new List<CardZone>(new CardZone[] { player.leftBackstage, player.rightBackstage, player.leftCenterStage, player.middleCenterStage, player.rightCenterStage }), false);
                        if (slot)
                        {
                            yield return StartCoroutine(player.PlaceCardOnStage(target, slot));
                        }
                    }
                    if (action.actionType == CardActionType.PlayEvent)
                    {
                        yield return StartCoroutine(player.PlayEvent(target));
                    }
                }
            }
        }

        if (command == AICommands.ACT)
        {
            if (target == null)
            {
                foreach (DeckCard card in player.GetCardsInLocation(GameLocation.Stage))
                {
                    if (NamesMatch(card.name, cardName))
                    {
                        foreach (CardAction action in card.GetActionList(false, player))
                        {
                            // Only a stage card that has an act with number intParam is chosen.
                            // For an ACT line on its own, intParam is 0 because ACT takes no
                            // integer token.
                            if (action.actionType == CardActionType.UseAct && action.actNumber == intParam) target = card;
                        }
                    }
                }
            }
            if (target)
            {
                List<CardAction> actions = target.GetActionList(false, player);
                foreach (CardAction action in actions)
                {
                    if (action.actionType == CardActionType.UseAct && action.actNumber == intParam)
                    {
                        yield return StartCoroutine(player.UseAct(target, action.actEffect));
                    }
                }
            }
        }

        if (command == AICommands.PLAYMISC)
        {
            Debug.Log("Play misc");
            // PLAYMISC runs four generic passes in order: fill backstage, normal-priority plays,
            // characters from hand, and last-priority plays. Each pass finishes, and a frame ends,
            // before the next one starts.
            yield return player.StartCoroutine(MaximizeBackstage());
            Debug.Log("Normal Play Check");
            yield return new WaitForEndOfFrame();
            yield return player.StartCoroutine(AIPlayCheck(AI.Priority.Normal));
            Debug.Log("Play characters from hand");
            yield return new WaitForEndOfFrame();
            yield return player.StartCoroutine(PlayCharactersFromHand());
            Debug.Log("Last Play Check");
            yield return new WaitForEndOfFrame();
            yield return player.StartCoroutine(AIPlayCheck(AI.Priority.Last));
        }

        if (command == AICommands.AUTO)
        {
            if (target == null)
            {
                foreach (DeckCard card in player.GetCardsInLocation(GameLocation.Stage))
                {
                    if (NamesMatch(card.name, cardName)) target = card;
                }
            }
            if (target)
            {
                // Marks the card to use auto number intParam. ShouldUseAutoEffect later reads this
                // mark through AI_ShouldUseAuto.
                target.AI_PlanToUseAuto(intParam);
            }
        }

        if (command == AICommands.PRIORITISEREVERSE)
        {
            if (target == null)
            {
                foreach (DeckCard card in player.GetCardsInLocation(GameLocation.Stage))
                {
                    // With no target, every matching stage card is prioritised. target stays null,
                    // so cardUsedByCommand becomes null.
                    if (NamesMatch(card.name, cardName)) PrioritiseReverse(card);
                }
            }
            else
            {
                PrioritiseReverse(target);
            }
        }

        if (command == AICommands.CLIMAX)
        {
            if (target == null)
            {
                foreach (DeckCard card in player.GetCardsInLocation(GameLocation.Hand))
                {
                    if (NamesMatch(card.name, cardName)) target = card;
                }
            }
            if (target)
            {
                // A climax that was already planned and is still in hand is kept. The new one
                // replaces it only when none is planned or the old one has left the hand.
                if (plannedClimax == null || plannedClimax.location != player.hand)
                {
                    plannedClimax = target;
                }
            }
        }

        if (command == AICommands.OBSOLETE)
        {
            if (target == null)
            {
                // With no target, only the name is recorded. With a target, the card itself is
                // flagged.
                obsoleteNames.Add(cardName);
            }
            else
            {
                target.AI_Obsolete = true;
            }
        }

        // Always overwritten, even with null, so a follow-up after a failed lookup falls back to a
        // name lookup.
        cardUsedByCommand = target;
    }

    /// <summary>
    /// Play the planned climax, or pick the best climax from hand if none was planned
    /// </summary>
    public override IEnumerator AIClimaxPhase()
    {
        // If the planned climax has left the hand, another climax in hand with exactly the same
        // name is played instead. If there is none, no climax is played.
        if (plannedClimax)
        {
            if (plannedClimax.location == player.hand)
            {
                yield return player.StartCoroutine(player.PlayClimax(plannedClimax, false));
            }
            else
            {
                foreach (DeckCard card in player.hand.GetContents())
                {
                    if (card.name == plannedClimax.name && card.IsClimax())
                    {
                        yield return player.StartCoroutine(player.PlayClimax(card, false));
                        break;
                    }
                }
            }
        }
        else
        {
            // With nothing planned, the candidates are playable climaxes scoring above 0 in
            // ValueUnplannedClimaxPlay. The highest score wins, with random order between equal
            // scores, so if none scores above 0 no climax is played.
            IOrderedEnumerable<DeckCard> climaxOptions = player.hand.GetContents()
                .Where(card => card.IsClimax())
                .Where(card => card.CanPlayFromHand())
                .Where(card => ValueUnplannedClimaxPlay(card) > 0)
                .OrderByDescending(card => ValueUnplannedClimaxPlay(card))
                .ThenBy(card => UnityEngine.Random.value);

            if (climaxOptions.Count() > 0)
            {
                yield return player.StartCoroutine(player.PlayClimax(climaxOptions.First(), false));
            }
        }
    }

    //This method can be implemented to affect AI decision making in situations without
    //a list of options.  For example, at the start of attack phase, if something on
    //the stage has an Auto that needs to be activated by being rested, then a chance to do
    //so is given.  This is a good method to override to have those kind of decisions
    //influenced by the AI in your derived class
    public override bool ShouldUseAutoEffect(DeckCard card, CardEffect effect, AIChoiceSettings choiceSettings, DeckCard other = null)
    {
        // A card marked by the AUTO command for this effect number is used. Otherwise the base AI
        // decides. When settings are null, effect number 0 is checked.
        return card.AI_ShouldUseAuto(choiceSettings == null ? 0 : choiceSettings.effectNumber) || base.ShouldUseAutoEffect(card, effect, choiceSettings, other);
    }

    int GetAICommandsIntParameterCount(AICommands command)
    {
        // Only AUTO, FREEREST and RESERVESTOCK take an integer token after the command name. This
        // count decides where the card name begins on a MainPhase line.
        if (command == AICommands.AUTO || command == AICommands.FREEREST || command == AICommands.RESERVESTOCK) return 1;

        return 0; //default
    }

    /// <summary>
    /// Returns true for the listed commands and false for any other, such as PLAYMISC.
    /// </summary>
    bool GetAICommandsRequireCardName(AICommands command)
    {
        switch (command)
        {
            case AICommands.PLAY:
            case AICommands.CENTERSTAGE:
            case AICommands.BACKSTAGE:
            case AICommands.ACT:
            case AICommands.AUTO:
            case AICommands.FREEREST:
            case AICommands.RESERVESTOCK:
            case AICommands.RESERVEDISCARD:
            case AICommands.ATTACKFIRST:
            case AICommands.ATTACKLAST:
            case AICommands.CLIMAX:
            case AICommands.DONTDISCARD:
            case AICommands.PRIORITISEREVERSE:
            case AICommands.OBSOLETE: return true;
            default: return false;

        }
    }

    bool GetAICommandsRequireCondition(AICommands command)
    {
        // Only RESERVEDISCARD collects following tokens as a condition when it appears as a
        // follow-up.
        return (command == AICommands.RESERVEDISCARD);
    }

    
    /// <summary>
    /// Looks at the indexes with no planned attacker that face an enemy. It picks the strongest
    /// enemy whose power is strictly below the attacker's power plus bonus, records the attacker
    /// there, and starts a swap to move it across. For example, 5000 + 1000 against 5500, 7000 and
    /// 3000 picks the 5500 slot.
    /// </summary>
    bool AssignToHighestPowerEnemyItCanBeat(DeckCard attacker, int bonus)
    {
        int attackerPower = attacker.GetPower() + bonus;

        int result = 0;
        int index = -1;
        for (int i = 0; i < 3; i++)
        {
            if (plannedAttackers[i] == null)
            {
                if (EnemyInSlotNumber(i) != null)
                {
                    int enemyPower = EnemyInSlotNumber(i).GetPower();
                    // Because result starts at 0, an enemy with power 0 or below is never chosen.
                    if (enemyPower < attackerPower && enemyPower > result)
                    {
                        result = enemyPower;
                        index = i;
                    }
                }
            }
        }
        // The swap is started as a coroutine on the attacker and is not awaited, so the method
        // returns true before the move completes.
        if(index >= 0)
        {
            plannedAttackers[index] = attacker;
            if (index == 0 && attacker.location != player.leftCenterStage)
            {
                attacker.StartCoroutine(CardZone.SwapContents(attacker.location, player.leftCenterStage));
            }
            if (index == 1 && attacker.location != player.middleCenterStage)
            {
                attacker.StartCoroutine(CardZone.SwapContents(attacker.location, player.middleCenterStage));
            }
            if (index == 2 && attacker.location != player.rightCenterStage)
            {
                attacker.StartCoroutine(CardZone.SwapContents(attacker.location, player.rightCenterStage));
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Index 0, 1 and 2 give the opponent's right, middle and left center stage, which sit across
    /// from this player's left, middle and right. Any other index gives null.
    /// </summary>
    DeckCard EnemyInSlotNumber(int slot)
    {
        if (slot == 0) return player.opponent.rightCenterStage.topCard;
        if (slot == 1) return player.opponent.middleCenterStage.topCard;
        if (slot == 2) return player.opponent.leftCenterStage.topCard;
        return null;
    }

    /// <summary>
    /// Reads the BackstagePriority list in file order, with earlier names more wanted. For each
    /// backstage slot it walks the names and places the first available one, either by swapping it
    /// in from center stage or by playing it from hand. Only a name ranked above the slot's current
    /// card can replace it.
    /// </summary>
    protected IEnumerator MaximizeBackstage()
    {
        List<string> priorityOrder = new List<string>();
        List<string> backstageCardNames = new List<string>(); //cards marked "=1" so must stay backstage

        //read file looking for section named BackstagePriority:
        bool inBackstagePrioritySegment = false;
            for (int lineNum = 0; lineNum < aiFileLines.Length; lineNum++)
            {
                string line = aiFileLines[lineNum];
                string trimmedLine = Regex.Split(line, "//")[0];
                trimmedLine = trimmedLine.Trim();

                if (trimmedLine.Length > 0)
                {
                    if (trimmedLine == "BackstagePriority:")
                    {
                        inBackstagePrioritySegment = true;
                        continue;
                    }
                    if (trimmedLine == "AddToHand:" || trimmedLine == "MainPhase:" || trimmedLine=="Combo:" || trimmedLine == "EndSection")
                    {
                        inBackstagePrioritySegment = false;
                        continue;
                    }

                    if (inBackstagePrioritySegment)
                    {
                        string name = Regex.Split(trimmedLine, "=")[0].Trim();
                        priorityOrder.Add(name);
                        if(trimmedLine.Contains("= 1"))
                        {
                            backstageCardNames.Add(name);
                        }
                    }
                }

            }


        // Slots are handled left then right, except when right is empty and left is filled, so the
        // empty right slot is handled first.
        CardZone[] zoneOrder = new CardZone[2] { player.leftBackstage, player.rightBackstage };

        //if no card in right backstage
        if (player.rightBackstage.topCard == null && player.leftBackstage.topCard != null)
        {
            zoneOrder = new CardZone[2] { player.rightBackstage, player.leftBackstage };
        }


        foreach (CardZone backstageSlot in zoneOrder)
        {
            foreach (string cardName in priorityOrder)
            {
                bool placedACard = false;
                if (backstageSlot.topCard)
                {
                    // The loop stops once the current card ranks at or above the candidate. With
                    // the list A, B, C and B in the slot, A is still tried. On reaching B, index 1
                    // <= 1 ends the loop, so C is never considered.
                    if (priorityOrder.IndexOf(backstageSlot.topCard.name) >= 0 && priorityOrder.IndexOf(backstageSlot.topCard.name) <= priorityOrder.IndexOf(cardName))
                    {
                        //current card already good enough!
                        break;
                    }
                    // Swapping a center card in marks an outgoing Backstage-tagged card obsolete
                    // and clears the obsolete flag on the incoming card.
                    foreach (DeckCard card in player.GetCardsInLocation(GameLocation.CenterStage))
                    {
                        if (card.name == cardName && card.CanMove())
                        {
                            if (backstageSlot.topCard.HasTag(AICardTags.Backstage))
                            {
                                backstageSlot.topCard.AI_Obsolete = true;
                            }
                            card.AI_Obsolete = false;
                            yield return StartCoroutine(CardZone.SwapContents(backstageSlot, card.location));
                            assignedBackstage.Add(card);
                            placedACard = true;
                            break;
                        }
                    }

                    if (placedACard == false)
                    {
                        CardZone emptySlot = null;
                        // Later checks overwrite earlier ones, so the rightmost empty center slot
                        // is used.
                        if(player.leftCenterStage.topCard == null) emptySlot = player.leftCenterStage;
                        if (player.middleCenterStage.topCard == null) emptySlot = player.middleCenterStage;
                        if (player.rightCenterStage.topCard == null) emptySlot = player.rightCenterStage;
                        // If center stage is full but the other backstage slot is empty, the
                        // current card can be moved there instead, as long as this is the first
                        // slot handled.
                        if(emptySlot == null && backstageSlot == zoneOrder[0] && zoneOrder[1].topCard == null) //special condition, can swap before play the card in to second BS
                        {
                            emptySlot = zoneOrder[1];
                        }
                        
                        //look in hand for card to place and bounce cards we dont want there
                        foreach (DeckCard card in player.hand.GetContents())
                        {
                            if (card.name == cardName && card.CanPlayFromHand())
                            {
                                if (emptySlot != null)
                                {
                                    if(backstageSlot.topCard.HasTag(AICardTags.Backstage))
                                    {
                                        backstageSlot.topCard.AI_Obsolete = true;
                                    }
                                    // The current card is moved out first. The new card is then
                                    // paid for, placed in the freed slot, and queued effects are
                                    // processed.
                                    yield return StartCoroutine(CardZone.SwapContents(backstageSlot, emptySlot));
                                    yield return new WaitForSeconds(timeBetweenActions);

                                    if (card.GetCost() > 0) yield return player.StartCoroutine(player.PayStock(card.GetCost()));
                                    yield return player.StartCoroutine(player.PlaceCardOnStage(card, backstageSlot));
                                    assignedBackstage.Add(card);

                                    yield return player.StartCoroutine(player.game.CheckQueue());

                                    yield return new WaitForSeconds(timeBetweenActions);

                                    placedACard = true;
                                    break;
                                }
                                else
                                {
                                    // With nowhere to move the current card, the new card is
                                    // played over it. This happens only if the current card costs
                                    // 0 or is marked obsolete or useless, and the new card costs
                                    // more than 0.
                                    if (backstageSlot.topCard.GetCost() == 0 || backstageSlot.topCard.AI_Obsolete || backstageSlot.topCard.HasTag(AICardTags.Obsolete) || backstageSlot.topCard.HasTag(AICardTags.UselessAfterPlay))
                                    { //replace with this

                                        if (card.GetCost() > 0)
                                        {
                                            if (card.GetCost() > 0) yield return player.StartCoroutine(player.PayStock(card.GetCost()));
                                            yield return player.StartCoroutine(player.PlaceCardOnStage(card, backstageSlot));
                                            assignedBackstage.Add(card);

                                            yield return player.StartCoroutine(player.game.CheckQueue());

                                            yield return new WaitForSeconds(timeBetweenActions);

                                            placedACard = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // After a placement, the name loop stops for this slot and the next slot is
                    // handled.
                    if (placedACard)
                    {
                        break;
                    }
                } else
                {
                    // An empty backstage slot takes a matching center card first. Failing that, it
                    // takes a playable card from hand, paying its cost.
                    foreach (DeckCard card in player.GetCardsInLocation(GameLocation.CenterStage))
                    {
                        if (card.name == cardName && card.CanMove())
                        {
                            card.AI_Obsolete = false;
                            yield return StartCoroutine(CardZone.SwapContents(backstageSlot, card.location));
                            assignedBackstage.Add(card);
                            placedACard = true;
                            break;
                        }
                    }

                    if (placedACard == false)
                    {
                        foreach (DeckCard card in player.hand.GetContents())
                        {
                            if (card.name == cardName && card.CanPlayFromHand())
                            {
                                if (card.GetCost() > 0) yield return player.StartCoroutine(player.PayStock(card.GetCost()));
                                yield return player.StartCoroutine(player.PlaceCardOnStage(card, backstageSlot));
                                assignedBackstage.Add(card);

                                yield return new WaitForSeconds(timeBetweenActions);

                                yield return player.StartCoroutine(player.game.CheckQueue());

                                yield return new WaitForSeconds(timeBetweenActions);

                                placedACard = true;
                                break;
                            }
                        }
                    }

                    if (placedACard)
                    {
                        break;
                    }
                }
            }
        }
    }

    protected IEnumerator NewMainPhase()
    {
        IOrderedEnumerable<DeckCard> enemies = player.GetCardsInLocation(GameLocation.OpponentCenterStage).OrderByDescending(card => {
            return PredictDangerLevel(card);

        });

        int enemyAmount = enemies.Count();
        foreach (DeckCard enemy in enemies)
        {
            //active attackers and characters that could potentialy attack
            int defenderSlot = AttackerSlotNumberForEnemy(enemy);
            // AttackerSlotNumberForEnemy maps each enemy to the plannedAttackers index across from
            // it.
            if(plannedAttackers[defenderSlot] == null)
            {
                List<DeckCard> alreadyActive = new List<DeckCard>();
                foreach (DeckCard card in player.GetCardsInLocation(GameLocation.Stage))
                {
                    if (card.position == CardPosition.Stand)
                    {
                        if (plannedAttackers.Contains(card) == false)
                        {
                            alreadyActive.Add(card);
                        }
                    }

                }
            }
        }

        yield break;
    }

    /// <summary>
    /// Gives 0, 1 or 2 for an enemy on its owner's right, middle or left center stage. Any other
    /// location also gives 0.
    /// </summary>
    int AttackerSlotNumberForEnemy(DeckCard enemy)
    {
        if (enemy.location == enemy.Networkowner.rightCenterStage) return 0;
        if (enemy.location == enemy.Networkowner.middleCenterStage) return 1;
        if (enemy.location == enemy.Networkowner.leftCenterStage) return 2;

        return 0;
    }


    /// <summary>
    /// The AI file can be organized with one or more sections.  Passing one
    /// of these sections to this method will return the lines in that section
    /// of the file.  Each exists on a separate index in the returned array of strings
    /// The names of the section are case sensetive
    /// </summary>
    /// <param name="sectionName"></param>
    /// <returns></returns>
    protected List<string> GetAIFileSection(string sectionName)
    {
        // A colon is appended to the section name if it is missing. Any line ending in ':' ends
        // the section, including a "Level N:" line inside it. Returned lines are trimmed and have
        // their comments removed. A missing section gives an empty list, and repeated headers
        // concatenate their lines.
        if (sectionName.EndsWith(":") == false) sectionName += ":";
        List<string> results = new List<string>();
        //read file looking for section named sectionName:
        bool inSectionContent = false;
        for (int lineNum = 0; lineNum < aiFileLines.Length; lineNum++)
        {
            string line = aiFileLines[lineNum];
            string trimmedLine = Regex.Split(line, "//")[0];
            trimmedLine = trimmedLine.Trim();

            if (trimmedLine.Length > 0)
            {
                if (trimmedLine == sectionName)
                {
                    inSectionContent = true;
                    continue;
                }
                if (trimmedLine.EndsWith(":") || trimmedLine == "EndSection")
                {
                    inSectionContent = false;
                    continue;
                }
                    
                if (inSectionContent)
                {
                    results.Add(trimmedLine);
                }
            }

        }

        return results;
    }

    /// <summary>
    /// Examine a card to see how many more power it can get based solely
    /// on autoabilities that cost nothing and cannot be interacted with
    /// for the given card.
    /// </summary>
    /// <param name="attacker"></param>
    /// <returns></returns>
    protected int CountPotentialPowerGain(DeckCard attacker)
    {
        int valueToAdd = 0;

        // Entries read "Card Name = t0 Target Trigger Amount [condition...]". Token 0 after '=' is
        // not read, Target must be Self or Any, and Trigger must be OnPlay or OnAttack.
        List<String> powerGainers = GetAIFileSection("AutosThatGivePower");

        foreach (string givePowerLine in powerGainers)
        {
            string[] splits = Regex.Split(givePowerLine, "=");
            string cardName = splits[0].Trim();

            if (NamesMatch(cardName, attacker.name))
            {
                string[] split = Regex.Split(splits[1].Trim(), "\\s+");

                // Power is counted only while the card is still in hand. For example, an entry "X
                // = t0 Self OnAttack 1000" adds 1000 for card X in hand.
                if (attacker.location == player.hand && (split[1] == "Self" || split[1] == "Any") && ((split[2] == "OnPlay" && attacker.location == player.hand) || split[2] == "OnAttack"))
                {
                    bool meetsReq = true;
                    if (split.Length > 4)
                    {
                        // Any tokens from the fifth onward form a condition that is tested against
                        // the card itself. The amount is added only if the condition holds.
                        string condition = CombineRemainder(split, 4);

                        if (attacker.TestIfStatement(condition) == false)
                        {
                            meetsReq = false;
                        }
                    }
                    if (meetsReq)
                    {
                        // The amount token must be an integer, or Int32.Parse throws.
                        valueToAdd += Int32.Parse(split[3]);
                    }
                }

            }

        }

        return valueToAdd;
    }

    /// <summary>
    /// Joins the tokens from startIndex onward with single spaces. It returns an empty string when
    /// startIndex is at or past the end.
    /// </summary>
    string CombineRemainder(string[] split, int startIndex)
    {
        string result = "";
        for (int i = startIndex; i < split.Length; i++)
        {
            result += split[i];
            if (i != split.Length - 1) result += " ";
        }
        return result;
    }

    /// <summary>
    /// Sums independent heuristics, and AIClimaxPhase plays a climax only when the result is above
    /// 0. On the first game turn only the standby term can score.
    /// </summary>
    protected float ValueUnplannedClimaxPlay(DeckCard climax)
    {
        float score = 0;

        int climaxCount = player.hand.CountClimax();
        int climaxCountInWR = player.waitingRoom.CountClimax();

        int centerStageCount = 0;
        int charactersOnStage = player.GetCardsInLocation(GameLocation.Stage).Count;

        float oppClimaxRatio = PredictedClimaxRatio(player.opponent);

        foreach (DeckCard card in player.GetCardsInLocation(GameLocation.CenterStage))
        {
            if (card.position == CardPosition.Stand)
            {
                centerStageCount++;
            }
        }

        if (climax.HasTag(AICardTags.Climax_Standby))
        {
            // A standby climax earns 1 under two conditions. Either fewer than five characters are
            // on stage or the hand holds two or more climaxes. In addition, the waiting room must
            // hold a card of the next level, capped at 3.
            if (charactersOnStage < 5 || climaxCount >= 2)
            {
                int levelToFind = player.level + 1;
                if (levelToFind > 3) levelToFind = 3;
                foreach (DeckCard card in player.waitingRoom.GetContents()) { 
                    if(card.GetLevel() == levelToFind)
                    {
                        score += 1;
                        break;
                    }
                }
            }
        }

        if (player.game.firstTurn == false)
        {
            //If climax will help any center stage character
            foreach (DeckCard card in player.GetCardsInLocation(GameLocation.CenterStage))
            {
                if (card.position == CardPosition.Stand)
                {
                    // Each standing center card is checked in turn. Climax_All_1K1 adds 0.35 per
                    // card needing 1000, and Climax_1_2K1 adds 1 for the first card needing 2000.
                    if (climax.HasTag(AICardTags.Climax_All_1K1))
                    {
                        if (CardNeedsPower(card, card.GetFacing(), 1000))
                        {
                            score += 0.35f;
                        }
                    }

                    if (climax.HasTag(AICardTags.Climax_1_2K1))
                    {
                        if (CardNeedsPower(card, card.GetFacing(), 2000))
                        {
                            score += 1;
                            break;
                        }
                    }

                    if (climax.HasTag(AICardTags.Climax_2_2K1))
                    {
                        if (CardNeedsPower(card, card.GetFacing(), 2000))
                        {
                            // The two-target tags add 0.5 or 0.6 per qualifying card and leave the
                            // whole loop once the score reaches 1. For example, two cards needing
                            // 2000 under Climax_2_2K1 give 0.5 + 0.5 = 1.0.
                            score += 0.5f;
                            if (score >= 1) break;
                        }
                    }

                    if (climax.HasTag(AICardTags.Climax_2_2K2_Color))
                    {
                        if (card.GetColor() == climax.GetColor())
                        {
                            if (CardNeedsSoul(card, 2) || CardNeedsPower(card, card.GetFacing(), 2000))
                            {
                                score += 0.5f;
                                if (score >= 1) break;
                            }
                        }
                    }

                    if (climax.HasTag(AICardTags.Climax_2_3K1_Color) && card.GetColor() == climax.GetColor() && CardNeedsPower(card, card.GetFacing(), 3000))
                    {
                        score += 0.6f;
                        if (score >= 1) break;

                    }
                }
            }

            //2 soul climax

            if (climax.HasTag(AICardTags.Climax_2Soul) && oppClimaxRatio <= 0.14f && (centerStageCount == 3))
            {
                score += 1.1f;
            }


            //stock soul climax
            if (climax.HasTag(AICardTags.Climax_OldStockSoul))
            {
                // This scores only when the deck's top card is not knowable or is known not to be
                // a climax. Then it adds 0.3 when all three center characters are standing and
                // either three or more climaxes are in hand or the opponent's ratio is at most
                // 0.15.
                if (!player.deck.topCard.locationIsKnowable || player.deck.topCard.IsClimax() == false)
                {
                    if (centerStageCount == 3) //climax drop when all center stage are full
                    {
                        if (climaxCount >= 3 || oppClimaxRatio <= 0.15f)
                            score += 0.3f;
                    }
                }
            }

            if (climax.HasTag(AICardTags.Climax_ColorStockSoul))
            {
                // The colour-stock climax needs a non-climax card of its colour in the waiting
                // room before it can score the same 0.3.
                bool colorAvailableInWR = false;
                foreach (DeckCard card in player.waitingRoom.GetContents())
                {
                    if (card.GetColor() == climax.GetColor() && card.IsClimax() == false)
                    {
                        colorAvailableInWR = true;
                    }
                }
                if (centerStageCount == 3 && colorAvailableInWR) //climax drop when all center stage are full
                {
                    if (climaxCount >= 3 || oppClimaxRatio <= 0.15f)
                        score += 0.3f;
                }
            }


            // A deck of 10 or fewer cards earns 0.1 if it holds more cards than the standing
            // center count, plus one for Climax_OldStockSoul, and fewer than six climaxes are in
            // the waiting room. For example, a deck of 8 with three standing gives 8 > 4, so 0.1
            // is added.
            if (player.deck.size > centerStageCount + (climax.HasTag(AICardTags.Climax_OldStockSoul) ? 1 : 0) && player.deck.size <= 10 && climaxCountInWR < 6)
            {
                score += 0.1f;
            }

            // A non-standby climax earns 0.1 with three or more climaxes in hand. With exactly two
            // in hand it earns 0.1 only under the same small-deck condition as above.
            if (climax.HasTag(AICardTags.Climax_Standby) == false) //hold back if stnadby
            {
                if (climaxCount >= 3) score += 0.1f;
                else if (climaxCount >= 2 && player.deck.size <= 10)
                {
                    if (player.deck.size > centerStageCount + (climax.HasTag(AICardTags.Climax_OldStockSoul) ? 1 : 0))
                    {
                        score += 0.1f;
                    }
                }
            }
        }

        return score;
    }

    //cards with the same name
    bool NamesMatch(string name1, string name2)
    {
        // Names are compared after trimming and lowering case. ToLower follows the current
        // culture.
        if (name1.Trim().ToLower() == name2.Trim().ToLower()) return true;
        return false;
    }

    /// <summary>
    /// Flags the card and plans an attack against the strongest enemy it can beat, counting the
    /// bonus it already gets from the planned climax. If that fails, it tries to add climax power
    /// by making the card a climax target or, with no climax planned, by choosing one from hand. It
    /// does nothing when the opponent's center stage is empty.
    /// </summary>
    void PrioritiseReverse(DeckCard card)
    {
        if (player.GetCardsInLocation(GameLocation.OpponentCenterStage).Count == 0) return;
        card.AI_PrioritiseReverse = true;
        // For example, a planned Climax_All_1K1 gives a bonus of 1000. A 2000 or 3000 climax adds
        // its bonus only if the card is already one of its targets.
        int bonus = 0;
        if (plannedClimax)
        {
            if (plannedClimax.HasTag(AICardTags.Climax_All_1K1)) bonus += 1000;
            if(plannedClimax.HasTag(AICardTags.Climax_1_2K1) || plannedClimax.HasTag(AICardTags.Climax_2_2K2_Color))
            {
                if(plannedClimaxTargets.Contains(card)) bonus += 2000;
            }
            if (plannedClimax.HasTag(AICardTags.Climax_2_3K1_Color) && plannedClimaxTargets.Contains(card)) bonus += 3000;
        }

        if (AssignToHighestPowerEnemyItCanBeat(card, bonus) == false)
        {
            if (plannedClimax)
            {
                if (plannedClimaxTargets.Contains(card) == false)
                {
                    // Each climax type accepts only a limited number of targets and, for the
                    // colour tags, only cards of the climax's colour. The first plan that succeeds
                    // returns.
                    if (plannedClimax.HasTag(AICardTags.Climax_1_2K1) && plannedClimaxTargets.Count < 1)
                    {
                        if (AssignToHighestPowerEnemyItCanBeat(card, bonus + 2000))
                        {
                            plannedClimaxTargets.Add(card);
                            return;
                        }
                    }
                    if (plannedClimax.HasTag(AICardTags.Climax_2_2K2_Color) && plannedClimaxTargets.Count < 2 && plannedClimax.GetColor() == card.GetColor())
                    {
                        if (AssignToHighestPowerEnemyItCanBeat(card, bonus + 2000))
                        {
                            plannedClimaxTargets.Add(card);
                            return;
                        }
                    }
                    if (plannedClimax.HasTag(AICardTags.Climax_2_2K1) && plannedClimaxTargets.Count < 2)
                    {
                        if (AssignToHighestPowerEnemyItCanBeat(card, bonus + 2000))
                        {
                            plannedClimaxTargets.Add(card);
                            return;
                        }
                    }
                    if (plannedClimax.HasTag(AICardTags.Climax_2_3K1_Color) && plannedClimaxTargets.Count < 2 && plannedClimax.GetColor() == card.GetColor())
                    {
                        if (AssignToHighestPowerEnemyItCanBeat(card, bonus + 3000))
                        {
                            plannedClimaxTargets.Add(card);
                            return;
                        }
                    }
                }
            } else
            {
                // Climaxes in hand are tried only if the player has a matching colour and climaxes
                // are not blocked. A Climax_All_1K1 plan returns at once, while after a 2000 or
                // 3000 plan the loop goes on to later climaxes in hand.
                foreach (DeckCard climax in player.hand.GetContents())
                {
                    if (climax.IsClimax() && player.HasMatchingColor(climax) && player.climaxBlocked == false)
                    {
                        if (climax.HasTag(AICardTags.Climax_All_1K1))
                        {
                            if (AssignToHighestPowerEnemyItCanBeat(card, bonus + 1000))
                            {
                                plannedClimax = climax;
                                return;
                            }
                        }
                        if (climax.HasTag(AICardTags.Climax_1_2K1) || climax.HasTag(AICardTags.Climax_2_2K1) || (climax.HasTag(AICardTags.Climax_2_2K2_Color) && climax.GetColor() == card.GetColor()))
                        {
                            if (AssignToHighestPowerEnemyItCanBeat(card, bonus + 2000))
                            {
                                plannedClimax = climax;
                                plannedClimaxTargets.Add(card);
                            }
                        }
                        if (climax.HasTag(AICardTags.Climax_2_3K1_Color) && climax.GetColor() == card.GetColor())
                        {
                            if (AssignToHighestPowerEnemyItCanBeat(card, bonus + 3000))
                            {
                                plannedClimax = climax;
                                plannedClimaxTargets.Add(card);
                            }
                        }
                    }
                }
            }

        }
    }

    /// <summary>
    /// This override tests the "AI_" prefixed conditionals that depend on
    /// what the AI has in play, in hand and has planned.
    /// 
    /// For example: if you had a Combo attached with the card named Saki, you could write
    /// conditionals in the autos like the following:
    /// 
    /// AI_Have Saki
    /// 
    /// and have it conditional on whether the card 'Saki' is on the stage and not a climax, or in hand.
    /// 
    /// All other conditionals are passed to the base method.
    /// </summary>
    /// <param name="condition"></param>
    /// <param name="remainder"></param>
    /// <param name="target"></param>
    /// <returns></returns>
    public override bool AI_TestConditional(IfCondition condition, string remainder, DeckCard target)
    {
        // AI_Have is true when a card with the name is on stage and is not a climax, or when it is
        // in hand.
        if (condition == IfCondition.AI_Have)
        {
            foreach (DeckCard card in player.GetCardsInLocation(GameLocation.Stage))
            {
                if (NamesMatch(card.name, remainder) && card.IsClimax() == false) return true;
            }

            foreach (DeckCard card in player.GetCardsInLocation(GameLocation.Hand))
            {
                if (NamesMatch(card.name, remainder)) return true;
            }

            return false;
        }else

        if (condition == IfCondition.AI_AttackingWith)
        {
            // AI_AttackingWith is true for a planned attacker with the name. In the Climax or
            // Attack phase it is also true for a standing center card with that name.
            foreach (DeckCard attacker in plannedAttackers)
            {
                if (attacker && NamesMatch(attacker.name, remainder))
                {
                    return true;
                }
            }

            if (player.game.phase == Phase.Climax || player.game.phase == Phase.Attack)
            {
                foreach (DeckCard card in player.GetCardsInLocation(GameLocation.CenterStage))
                {
                    if (NamesMatch(card.name, remainder) && card.position == CardPosition.Stand)
                    {
                        return true;
                    }
                }
            }
            return false;
        }else

        if(condition == IfCondition.AI_NeedAntiEarlyPlay)
        {
            foreach (DeckCard card in player.GetCardsInLocation(GameLocation.OpponentCenterStage))
            {
                int level = card.GetLevel();
            }
        } else
        if(condition == IfCondition.AI_NeedSearch)
        {
            foreach(Combo combo in comboList)
            {
                // AI_NeedSearch looks at combos valid at the current or next level. It is true
                // when some but not all pieces are present and a Stage, Climax or Hand piece is
                // missing. If the combo has a climax piece, that piece must be present.
                if (combo.minLevel <= (player.level+1) && combo.maxLevel >= player.level)
                {
                    int presentComboPieces = 0;

                    bool comboHasClimax = false;
                    bool presentComboPiecesIncludeClimax = false;
                    bool missingComboPiecesIncludeNonClimax = false;

                    foreach (CardAndLocation cardAndLocation in combo.cards)
                    {
                        if (cardAndLocation.location == GameLocation.Climax) comboHasClimax = true;
                        if (cardAndLocation.location == GameLocation.Stage || cardAndLocation.location == GameLocation.Climax)
                        {
                            if (AI_TestConditional(IfCondition.AI_Have, cardAndLocation.cardName, null))
                            {
                                presentComboPieces++;
                                if (cardAndLocation.location == GameLocation.Climax) presentComboPiecesIncludeClimax = true;
                            }else
                            {
                                missingComboPiecesIncludeNonClimax = true;
                            }
                        }else
                        if (AI_TestConditional(IfCondition.LocationContains, cardAndLocation.location.ToString() + " 1 NameEquals " + cardAndLocation.cardName, null))
                        {
                            presentComboPieces++;
                        }
                        else if (cardAndLocation.location == GameLocation.Hand)
                        {
                            missingComboPiecesIncludeNonClimax = true;
                        }
                    }

                    if (presentComboPieces > 0 && presentComboPieces < combo.cards.Count && missingComboPiecesIncludeNonClimax && ((comboHasClimax && presentComboPiecesIncludeClimax) || !comboHasClimax))
                    {
                        return true;
                    }
                }
            }
        } else
        if (condition == IfCondition.AI_NeedClimax)
        {
            // AI_NeedClimax is true when exactly one piece of a combo valid at the current or next
            // level is missing, and that missing piece is the climax. For example, in a three-card
            // combo with a climax, two pieces present and the climax missing gives true.
            foreach (Combo combo in comboList)
            {
                int presentComboPieces = 0;

                bool comboHasClimax = false;
                bool presentComboPiecesIncludeClimax = false;

                foreach (CardAndLocation cardAndLocation in combo.cards)
                {
                    if (combo.minLevel <= player.level+1 && combo.maxLevel >= player.level) {
                        if (cardAndLocation.location == GameLocation.Climax) comboHasClimax = true;
                        if (cardAndLocation.location == GameLocation.Stage || cardAndLocation.location == GameLocation.Climax)
                        {
                            if (AI_TestConditional(IfCondition.AI_Have, cardAndLocation.cardName, null))
                            {
                                presentComboPieces++;
                                if (cardAndLocation.location == GameLocation.Climax) presentComboPiecesIncludeClimax = true;
                            }
                        }
                        else
                        if (AI_TestConditional(IfCondition.LocationContains, cardAndLocation.location.ToString() + " 1 NameEquals " + cardAndLocation.cardName, null))
                        {
                            presentComboPieces++;
                        }
                    }
                }

                if (presentComboPieces == combo.cards.Count -1 && comboHasClimax && !presentComboPiecesIncludeClimax)
                {
                    return true;
                }
            }
        }
        // Conditions handled above that found no match, and all other conditions, are passed on to
        // the base method.
        return base.AI_TestConditional(condition, remainder, target);
    }

    

    /// <summary>
    /// Values for the AI_ comparables used in the AI file
    /// </summary>
    /// <param name="vtype"></param>
    /// <returns></returns>
    public override int TestComparable(ComparableValue vtype)
    {
        if (vtype == ComparableValue.AI_FreeStock)
        {
            // Free stock is the stock size minus reservedStock, floored at 0.
            int stockCount = player.stock.size - reservedStock;
            if (stockCount < 0) stockCount = 0;
            return stockCount;
        }
        else
        if (vtype == ComparableValue.AI_FreeRest)
        {
            int freeRestCount = 0;
            int standingCards = 0;
            foreach (DeckCard card in player.GetCardsInLocation(GameLocation.CenterStage))
            {
                if (card.position == CardPosition.Stand)
                {
                    standingCards++;
                    if (card.AI_FreeRest) freeRestCount++;
                }
            }
            // Three standing center cards with one free-rest card give 3 - 3 + 1 = 1. The first
            // turn adds 2. In main phase, each cost-0 character in hand at or below the player's
            // level adds 1. The result is floored at 0.
            int amount = standingCards - 3 + freeRestCount; //first 3 cards arnt freeest to pay for plays and attacks
            if (player.game.firstTurn) amount += 2;

            if (player.game.phase == Phase.Main)
            {
                foreach (DeckCard card in player.hand.GetContents())
                {
                    if (card.IsCharacter() && card.GetLevel() <= player.level && card.GetCost() == 0) amount++;
                }
            }

            if(amount < 0) amount = 0;
            return amount;
        }
        return base.TestComparable(vtype);
    }

    /// <summary>
    /// Clean up all leftover data at the start of a turn
    /// </summary>
    public override void OnTurnStart()
    {
        // The base reset runs first. The per-turn plan is then cleared, and each card's own turn
        // state is reset.
        base.OnTurnStart();

        reservedStock = 0;
        // A new array is assigned instead of clearing the old one, so every slot starts empty.
        plannedAttackers = new DeckCard[3];
        plannedClimax = null;
        plannedClimaxTargets.Clear();
        obsoleteNames.Clear();
        assignedBackstage.Clear();

        foreach (DeckCard card in player.myCards)
        {
            card.AI_StartMyTurn();
        }
    }
}
