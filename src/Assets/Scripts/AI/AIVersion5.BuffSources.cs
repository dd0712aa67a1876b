/*
 * Plans how an attacking character can reach a required power increase. CreateBuffSourcePlan asks
 * GetUsableBuffSources for candidates from every stage and hand card. Each card's entries are read
 * from the AI file's PowerSources section through FindPowerSourceSection and
 * GetPossibleBuffSourcesFrom, and then turned into BuffSource objects. The planner then adds a
 * planned climax, assists and other boosts in free backstage slots, and a climax from hand, until
 * the target is met. Planning fields (attackers, backstage, claimed buff sources, overplayed
 * characters) are shared across these calls. The file also parses the Variables section into
 * name/value pairs and checks the hand for a low-value card.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class AIVersion5 : AI
{
    /// <summary>
    /// Three attacker slots and two backstage slots; in CreateBuffSourcePlan index 0 of
    /// plannedBackstage is the left backstage and index 1 the right, and a null entry means the
    /// slot is still free.
    /// </summary>
    private DeckCard[] plannedAttackers = new DeckCard[3];
    private DeckCard[] plannedBackstage = new DeckCard[2];
    private List<DeckCard> heldBackstage = new List<DeckCard>();
    private List<SavedResource> savedResources = new List<SavedResource>();
    private List<DeckCard> overplayableCharacters = new List<DeckCard>();

    /// <summary>
    /// Buff sources already committed in this plan; GetUsableBuffSources drops any candidate that
    /// compares equal to one of these, so one effect is not counted twice.
    /// </summary>
    List<BuffSource> plannedBuffSources = new List<BuffSource>();
    private List<PlannedEffectTarget> plannedEffectTargets = new List<PlannedEffectTarget>();

    /// <summary>
    /// While above zero, the planned climax's power boost is counted first in every buff plan;
    /// CreateBuffSourcePlan reads it but does not decrement it.
    /// </summary>
    int plannedClimaxUnassignedPowerBoostTargets = 3;
    CardColor plannedClimaxRequiredColor = CardColor.Undefined;

    List<string> plannedSearchTargets = new List<string>();

    int idealStockNextTurn = 3;
    string strategyString = "";

    private static string[] beneficialEffects = new string[] { "BlindStock", "Burn", "DrawCard", "SearchDeck", "PlaceOnStage", "PlaceOnRememberedSlot", "Reverse", "SearchWaitingRoom", "Heal", "Peek", "PeekTop", "RevealUpTo", "Rest" };
    private static string[] beneficialLines = new string[] { "MoveCard Memory", "MoveCard Stock", "MoveCard Hand", "MoveCard OpponentClock" };

    /// <summary>
    /// Play and act priorities start at -1 and stay there until a value is set.
    /// </summary>
    class PriorityResult
    {
        public DeckCard card;
        public int playPriority = -1;
        public bool preferBackstage;

        public int actPriority = -1;
        public int actNumber = -1;

        public PriorityResult(DeckCard card)
        {
            this.card = card;
        }
    }

    List<AIFileVariable> userVariables = new List<AIFileVariable>();

    List<ActUsePerTurnTracker> actUsePerTurnTrackers = new List<ActUsePerTurnTracker>();

    /// <summary>
    /// Counts how often an act effect, keyed by card name and act number, has been used.
    /// </summary>
    class ActUsePerTurnTracker
    {
        public string cardName;
        public int actNumber;
        public int timesUsed;

        public ActUsePerTurnTracker(string cardName, int actNumber)
        {
            this.cardName = cardName;
            this.actNumber = actNumber;
        }
    }

    class DefendingCardZoneData
    {
        public int power;
        public int level;
        public DeckCard character;
        public CardZone attackerZone;
        public CardZone defenderZone;
        public int zoneNumber;

        public List<ZoneTagAndInt> zoneTags = new List<ZoneTagAndInt>();
    }

    struct ZoneTagAndInt
    {
        public ZoneTag tag;
        public int value;

        public ZoneTagAndInt(ZoneTag tag, int value = 0)
        {
            this.tag = tag;
            this.value = value;
        }
    }

    /// <summary>
    /// One way to raise a character's power. Equals compares only owner, timing, effect number and
    /// function, so a source re-parsed with a different power or destination still matches one
    /// already in plannedBuffSources.
    /// </summary>
    class BuffSource
    {
        public DeckCard effectOwner;
        public BuffTiming timing;
        public PowerSourcesFunction function;
        public int effectNumber;

        public int power;
        public EffectCost actCost;

        public string requirement;
        public bool uncertain;
        public CardZone destinationZone;

        public override bool Equals(object obj)
        {
            if (obj is BuffSource other)
            {
                return other.effectOwner == effectOwner && other.timing == timing && other.effectNumber == effectNumber && other.function == function;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Mixes the same four fields that Equals compares, so equal sources give equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return ((((unchecked(707112952 * -1521134295) + EqualityComparer<DeckCard>.Default.GetHashCode(effectOwner)) * -1521134295 + timing.GetHashCode()) * -1521134295 + function.GetHashCode()) * -1521134295 + effectNumber.GetHashCode());
        }
    }

    /// <summary>
    /// Values are stored as float, although ParseUserVariables only produces whole numbers.
    /// </summary>
    class AIFileVariable
    {
        public string name;
        public float value;

        public AIFileVariable(string name, float value)
        {
            this.name = name;
            this.value = value;
        }
    }

    class PlannedEffectTarget
    {
        public DeckCard effectOwner;
        public CardEffectCategory effectCategory;
        public int effectNumber;
        public DeckCard target;
    }

    class SavedResource
    {
        public string cardSavedFor;
        public ResourceUsage usage;
        public int effectNumber;
        public int gainedEffectNumber;
        public ResourceType resourceType;
        public int amount;
        public CardRequirement handRequirement;
    }

    /// <summary>
    /// Builds up the plan in stages: planned climax, assists, other boosts in free backstage slots,
    /// then a climax from hand. After each stage it returns early once minPowerIncrease is reached,
    /// unless getMaximumPower is set. Example: min 2000, planned climax 1000 and best assist 1000
    /// gives [climax, assist] with total 2000. The result is all or nothing: if the total falls
    /// short, an empty list is returned, but totalPowerIncrease still holds the sum that was
    /// reached.
    /// </summary>
    private List<BuffSource> CreateBuffSourcePlan(DeckCard card, CardZone zone, int minPowerIncrease, out int totalPowerIncrease, bool getMaximumPower = false)
    {
        List<BuffSource> plan = new List<BuffSource>();
        totalPowerIncrease = 0;

        List<BuffSource> usableBuffSources = GetUsableBuffSources(card, zone);

        // Only backstage slots behind the target and not reserved in plannedBackstage can host a
        // helper. Left center reaches the left backstage, right center the right one, and middle
        // center both, so only the middle can receive two.
        List<CardZone> assistZones = new List<CardZone>();
        if (plannedBackstage[0] == null)
        {
            if (zone == player.leftCenterStage || zone == player.middleCenterStage)
                assistZones.Add(player.leftBackstage);
        }
        if (plannedBackstage[1] == null)
        {
            if (zone == player.rightCenterStage || zone == player.middleCenterStage)
                assistZones.Add(player.rightBackstage);
        }
        int numAttackers = 0;
        for (int i = 0; i < 3; i++)
        {
            if (plannedAttackers[i] == null)
                numAttackers++;
        }

        // The planned climax is counted without taking a backstage slot.
        if (plannedClimax != null && plannedClimaxPowerBoost > 0 && plannedClimaxUnassignedPowerBoostTargets > 0)
        {
            BuffSource climaxSource = new BuffSource();
            climaxSource.power = plannedClimaxPowerBoost;
            climaxSource.timing = BuffTiming.PlayClimaxForPower;
            climaxSource.function = PowerSourcesFunction.PlayClimaxForPower;
            climaxSource.effectOwner = plannedClimax;
            plan.Add(climaxSource);
            totalPowerIncrease += plannedClimaxPowerBoost;
        }

        if (totalPowerIncrease >= minPowerIncrease && !getMaximumPower)
            return plan;

        if (assistZones.Count > 0)
        {
            // Assists are ranked by power, with ties going to owners already on stage. The query
            // is deferred, so Count, First and ToArray each evaluate it again.
            var sortedSources = usableBuffSources.Where((source) => source.function == PowerSourcesFunction.Assist).OrderByDescending((source) => source.power).ThenByDescending((source)=> { if (source.effectOwner.onStage) return 1; else return 0; });
            if (sortedSources.Count() > 0)
            {
                BuffSource sourceToUse = sortedSources.First();
                sourceToUse.destinationZone = assistZones[0];
                plan.Add(sourceToUse);
                totalPowerIncrease += sourceToUse.power;

                assistZones.RemoveAt(0);

                // A second assist is only possible for the middle, because only it has two
                // reachable backstage slots.
                if (zone == player.middleCenterStage && sortedSources.Count() > 1 && assistZones.Count() > 0)
                {
                    BuffSource sourceToUse2 = sortedSources.ToArray()[1];
                    sourceToUse2.destinationZone = assistZones[0];
                    plan.Add(sourceToUse2);
                    totalPowerIncrease += sourceToUse2.power;

                    assistZones.RemoveAt(0);
                }
            }
        }

        if (totalPowerIncrease >= minPowerIncrease && !getMaximumPower)
            return plan;

        var sortedActSources = usableBuffSources.Where((source) => source.timing == BuffTiming.Act && source.actCost != null && source.actCost.OnlyResting() && source.effectOwner.onStage).OrderByDescending((source) => source.power / source.actCost.CountRests()).ThenByDescending((source) => source.actCost.CountRests()).ThenBy((source) => UnityEngine.Random.value);
        sortedActSources.Count();

        if (assistZones.Count > 0)
        {
            // Slots still free after assists take other power functions, ranked by power and then
            // by lower owner cost. Plain Assist is not in this list, so assists already chosen are
            // not picked again. The chosen source gets the next free backstage zone as its
            // destinationZone.
            var sortedOtherSources = usableBuffSources.Where((source) => source.function == PowerSourcesFunction.ActGivePower || source.function == PowerSourcesFunction.ActGiveSelfPower || source.function == PowerSourcesFunction.LevelAssist || source.function == PowerSourcesFunction.ContGivePower || source.function == PowerSourcesFunction.ContSelf || source.function == PowerSourcesFunction.ContSelfTimesOther || source.function == PowerSourcesFunction.OnAttackGivePower || source.function == PowerSourcesFunction.OnDirectAttackGivePower || source.function == PowerSourcesFunction.OnPlayGivePower || source.function == PowerSourcesFunction.OnPlayGiveSelfPower || source.function == PowerSourcesFunction.OnUseActGivePower || source.function == PowerSourcesFunction.StartClimaxPhaseGivePower || source.function == PowerSourcesFunction.OnClimaxPlayGivePower).OrderByDescending((source) => source.power).ThenBy((source) => source.effectOwner.GetCost(null));
            if(sortedOtherSources.Count() > 0)
            {
                BuffSource sourceToUse = sortedOtherSources.First();
                sourceToUse.destinationZone = assistZones[0];
                plan.Add(sourceToUse);
                totalPowerIncrease += sourceToUse.power;

                assistZones.RemoveAt(0);

                if (sortedOtherSources.Count() > 1 && assistZones.Count() > 0)
                {
                    BuffSource sourceToUse2 = sortedOtherSources.ToArray()[1];
                    sourceToUse2.destinationZone = assistZones[0];
                    plan.Add(sourceToUse2);
                    totalPowerIncrease += sourceToUse2.power;

                    assistZones.RemoveAt(0);
                }
            }
        }
        

        if (totalPowerIncrease >= minPowerIncrease && !getMaximumPower)
            return plan;

        // With no climax planned, the hand card ranked lowest by HandNumber value among matching
        // climax names is added, with power taken from its ClimaxPower value.
        if (plannedClimax == null)
        {
            var sortedClimaxes = player.hand.GetContents().Where((climax) => climax.name == "Memory Maze" || climax.name.EndsWith(" Climax") && climax.CanPlayFromHand()).OrderBy((climax) => GetValueFromCard(climax, CardValue.HandNumber, new List<DeckCard>()));
            if (sortedClimaxes.Count() > 0)
            {
                BuffSource fromClimax = new BuffSource();
                fromClimax.effectOwner = sortedClimaxes.First();
                fromClimax.function = PowerSourcesFunction.PlayClimaxForPower;
                fromClimax.timing = BuffTiming.PlayClimaxForPower;
                fromClimax.power = GetValueFromCard(sortedClimaxes.First(), CardValue.ClimaxPower, new List<DeckCard>());
                plan.Add(fromClimax);
                totalPowerIncrease += fromClimax.power;
            }
        }

        if (totalPowerIncrease >= minPowerIncrease && !getMaximumPower)
            return plan;

        // Without a maximum-power request, a plan that cannot reach the minimum is dropped as a
        // whole.
        if (totalPowerIncrease >= minPowerIncrease)
            return plan;
        else
            return new List<BuffSource>();
    }

    /// <summary>
    /// Reads "name = value" lines from the Variables section into userVariables, replacing earlier
    /// contents. Lines without '=' or starting with it are skipped. A value that is not a whole
    /// number, such as "1.5", is stored as 0, because TryParse writes 0 on failure. Duplicate names
    /// are kept as separate entries.
    /// </summary>
    void ParseUserVariables()
    {
        userVariables.Clear();

        List<string> subLines = FindFileSection(FileSection.Variables);

        foreach(string line in subLines)
        {
            int equalsIndex = line.IndexOf('=');

            if(equalsIndex > 0)
            {
                string nameOfVariable = line.Substring(0, equalsIndex).Trim();
                int valueOfVariable = 0;
                Int32.TryParse(line.Substring(equalsIndex + 1).Trim(), out valueOfVariable);

                userVariables.Add(new AIFileVariable(nameOfVariable, valueOfVariable));
            }
        }
    }

    /// <summary>
    /// Collects candidate buffs for card in zone from every stage card and hand card, leaving out
    /// sources already in plannedBuffSources.
    /// </summary>
    private List<BuffSource> GetUsableBuffSources(DeckCard card, CardZone zone)
    {
        List<BuffSource> possibleSources = new List<BuffSource>();

        foreach (DeckCard stageCard in player.GetCardsInLocation(GameLocation.Stage))
        {
            List<BuffSource> sourcesFromStageCard = GetPossibleBuffSourcesFrom(stageCard, card, zone);

            foreach (BuffSource source in sourcesFromStageCard)
            {
                // For stage owners, GlobalCont and Self sources are dropped. Hand owners keep
                // them.
                if (!plannedBuffSources.Contains(source) && source.timing != BuffTiming.GlobalCont && source.timing != BuffTiming.Self)
                    possibleSources.Add(source);
            }            
        }
        foreach (DeckCard handCard in player.hand.GetContents())
        {
            List<BuffSource> sourcesFromHandCard = GetPossibleBuffSourcesFrom(handCard, card, zone);

            foreach (BuffSource source in sourcesFromHandCard)
            {
                if (!plannedBuffSources.Contains(source))
                    possibleSources.Add(source);
            }
        }

        return possibleSources;
    }

    /// <summary>
    /// Interprets one card's PowerSources block line by line for a given target and zone. Lines
    /// have the form Function(args). The names If, IfFacing and ToMiddle gate the brace block that
    /// follows them: when the test fails, lines are skipped until brace depth returns to the level
    /// where the test stood. Every other known function becomes one BuffSource, taking its power
    /// and other fields from the arguments.
    /// </summary>
    private List<BuffSource> GetPossibleBuffSourcesFrom(DeckCard effectOwner, DeckCard target, CardZone zone)
    {
        List<BuffSource> sources = new List<BuffSource>();
        int currentCurlyBraceLayer = 0;
        bool skipToIndex = false;
        int skipUntilXLayers = 0;

        bool brokeOnce = false;

        Stack<bool> brokeStack = new Stack<bool>();

        // An overplayed target gets no sources at all.
        if (overplayableCharacters.Contains(target))//Don't pump a character that's being overplayed.
            return sources;

        List<string> cardPowerSourcesEntries = FindPowerSourceSection(effectOwner.name);
        foreach (string line in cardPowerSourcesEntries)
        {
            if (line == "{")
            {
                ++currentCurlyBraceLayer;

                brokeStack.Push(brokeOnce);
            }
            else if (line == "}")
            {
                --currentCurlyBraceLayer;
                if (currentCurlyBraceLayer < 0)
                    Debug.LogError("Unexpected } in AI file's PowerSources section");

                brokeOnce = brokeStack.Pop();

                // Example: an If at depth 1 fails, so skipUntilXLayers becomes 1. The next "{"
                // raises depth to 2, and the matching "}" brings it back to 1, which ends the
                // skipping.
                if (skipUntilXLayers == currentCurlyBraceLayer)
                    skipToIndex = false;

                continue;
            }

            if (skipToIndex)
                continue;

            // The function name is matched case-insensitively against PowerSourcesFunction. Lines
            // with no name before '(' or with an unknown name are ignored.
            int firstParenthesis = line.IndexOf('(');

            string inParenthesesString = "";
            if (firstParenthesis > 0)
                inParenthesesString = GetInsideOfParentheses(line, firstParenthesis);

            PowerSourcesFunction powerSourcesFunction = default(PowerSourcesFunction);

            bool lineIsUsable = firstParenthesis > 0 && Enum.TryParse(line.Substring(0, firstParenthesis), true, out powerSourcesFunction);

            if (!lineIsUsable)
                continue;



            if (powerSourcesFunction == PowerSourcesFunction.If)
            {
                if (TestIfStatement(inParenthesesString, target))
                {
                    brokeOnce = false;
                }                    
                else
                {
                    skipToIndex = true;
                    skipUntilXLayers = currentCurlyBraceLayer;
                    brokeOnce = true;
                }
            }
            else if (powerSourcesFunction == PowerSourcesFunction.IfFacing)
            {
                // Zones are mirrored across the field: our left center faces the opponent's right
                // center, and the middles face each other.
                CardZone opponentZone = null;
                if (zone == player.leftCenterStage)
                    opponentZone = player.opponent.rightCenterStage;
                if (zone == player.middleCenterStage)
                    opponentZone = player.opponent.middleCenterStage;
                if (zone == player.rightCenterStage)
                    opponentZone = player.opponent.leftCenterStage;

                // If the target is not in a center zone, or nothing faces it, no test is made and
                // the block is not skipped.
                if (opponentZone != null && opponentZone.topCard != null)
                {
                    if (TestIfStatement(inParenthesesString, opponentZone.topCard))
                    {
                        brokeOnce = false;
                    }
                    else
                    {
                        skipToIndex = true;
                        skipUntilXLayers = currentCurlyBraceLayer;
                        brokeOnce = true;
                    }
                }
            }
            else if (powerSourcesFunction == PowerSourcesFunction.ToMiddle && zone != player.middleCenterStage)
            {
                skipToIndex = true;
                skipUntilXLayers = currentCurlyBraceLayer;
            }
            else if (powerSourcesFunction == PowerSourcesFunction.ActGivePower || powerSourcesFunction == PowerSourcesFunction.ActGiveSelfPower)
            {
                // Expects three comma-separated arguments: effect number, power and act cost.
                BuffSource buffSource = new BuffSource();
                buffSource.effectOwner = effectOwner;
                buffSource.timing = BuffTiming.Act;
                buffSource.function = powerSourcesFunction;

                List<string> parentheticalContents = SplitAtCommas(inParenthesesString);
                Int32.TryParse(parentheticalContents[0], out buffSource.effectNumber);
                Int32.TryParse(parentheticalContents[1], out buffSource.power);
                buffSource.actCost = EffectCost.ParseCost(parentheticalContents[2]);

                sources.Add(buffSource);
            }
            else if (powerSourcesFunction == PowerSourcesFunction.Assist)
            {
                BuffSource buffSource = new BuffSource();
                buffSource.effectOwner = effectOwner;
                buffSource.timing = BuffTiming.Assist;
                buffSource.function = powerSourcesFunction;

                Int32.TryParse(inParenthesesString, out buffSource.power);

                sources.Add(buffSource);
            }
            else if(powerSourcesFunction == PowerSourcesFunction.LevelAssist)
            {
                // Power scales with the target's level, using the current level on stage or the
                // base level otherwise. Example: LevelAssist(500) on a level 2 target gives 1000.
                // A level 0 target yields no source.
                int targetLevel;
                if(target.onStage)
                    targetLevel = target.GetLevel();
                else
                    targetLevel = target.GetIdentity().level;

                if (targetLevel == 0)
                    continue;

                BuffSource buffSource = new BuffSource();
                buffSource.effectOwner = effectOwner;
                buffSource.timing = BuffTiming.Assist;
                buffSource.function = powerSourcesFunction;

                buffSource.power = Int32.Parse(inParenthesesString) * targetLevel;

                sources.Add(buffSource);
            }
            else if(powerSourcesFunction == PowerSourcesFunction.ContGivePower)
            {
                // GlobalCont timing means GetUsableBuffSources keeps this source only when its
                // owner is in hand.
                BuffSource buffSource = new BuffSource();
                buffSource.effectOwner = effectOwner;
                buffSource.timing = BuffTiming.GlobalCont;
                buffSource.function = powerSourcesFunction;

                buffSource.power = Int32.Parse(inParenthesesString);

                sources.Add(buffSource);
            }
            else if (powerSourcesFunction == PowerSourcesFunction.ContSelf && effectOwner == target)
            {
                BuffSource buffSource = new BuffSource();
                buffSource.effectOwner = effectOwner;
                buffSource.timing = BuffTiming.Self;
                buffSource.function = powerSourcesFunction;

                buffSource.power = Int32.Parse(inParenthesesString);

                sources.Add(buffSource);
            }
            else if (powerSourcesFunction == PowerSourcesFunction.ContSelfTimesOther && effectOwner == target)
            {
                // Arguments are a power and a requirement string. The requirement is stored as
                // given and is not evaluated here.
                BuffSource buffSource = new BuffSource();
                buffSource.effectOwner = effectOwner;
                buffSource.timing = BuffTiming.Self;
                buffSource.function = powerSourcesFunction;

                List<string> exploded = SplitAtCommas(inParenthesesString);
                buffSource.power = Int32.Parse(exploded[0]);
                buffSource.requirement = exploded[1];

                sources.Add(buffSource);
            }
            else if (powerSourcesFunction == PowerSourcesFunction.OnAttackGivePower || powerSourcesFunction == PowerSourcesFunction.OnDirectAttackGivePower)
            {
                BuffSource buffSource = new BuffSource();
                buffSource.effectOwner = effectOwner;
                buffSource.timing = BuffTiming.OnAttack;
                buffSource.function = powerSourcesFunction;

                buffSource.power = Int32.Parse(inParenthesesString);

                sources.Add(buffSource);
            }
            else if (powerSourcesFunction == PowerSourcesFunction.OnPlayGivePower && !effectOwner.onStage)
            {
                BuffSource buffSource = new BuffSource();
                buffSource.effectOwner = effectOwner;
                buffSource.timing = BuffTiming.OnPlay;
                buffSource.function = powerSourcesFunction;

                List<string> exploded = SplitAtCommas(inParenthesesString);
                if(exploded.Count >= 2)
                {
                    buffSource.effectNumber = Int32.Parse(exploded[0]);
                    buffSource.power = Int32.Parse(exploded[1]);
                }
                else
                {
                    Debug.LogError("OnPlayGivePower needs 2 parameters (autoNumber, amount)");
                }

                sources.Add(buffSource);
            }
            else if (powerSourcesFunction == PowerSourcesFunction.OnPlayGiveSelfPower && !effectOwner.onStage && effectOwner == target)
            {
                BuffSource buffSource = new BuffSource();
                buffSource.effectOwner = effectOwner;
                buffSource.timing = BuffTiming.SelfOnPlay;
                buffSource.function = powerSourcesFunction;

                buffSource.power = Int32.Parse(inParenthesesString);

                sources.Add(buffSource);
            }
            else if (powerSourcesFunction == PowerSourcesFunction.OnUseActGivePower)
            {
                BuffSource buffSource = new BuffSource();
                buffSource.effectOwner = effectOwner;
                buffSource.timing = BuffTiming.OnUseAct;
                buffSource.function = powerSourcesFunction;

                buffSource.power = Int32.Parse(inParenthesesString);

                sources.Add(buffSource);
            }
            else if (powerSourcesFunction == PowerSourcesFunction.StartClimaxPhaseGivePower)
            {
                BuffSource buffSource = new BuffSource();
                buffSource.effectOwner = effectOwner;
                buffSource.timing = BuffTiming.StartClimaxPhase;
                buffSource.function = powerSourcesFunction;

                buffSource.power = Int32.Parse(inParenthesesString);

                sources.Add(buffSource);
            }
            else if (powerSourcesFunction == PowerSourcesFunction.OnClimaxPlayGivePower)
            {
                BuffSource buffSource = new BuffSource();
                buffSource.effectOwner = effectOwner;
                buffSource.timing = BuffTiming.OnClimaxPlay;
                buffSource.function = powerSourcesFunction;

                buffSource.power = Int32.Parse(inParenthesesString);

                sources.Add(buffSource);
            }
        }

        return sources;
    }

    /// <summary>
    /// Returns the lines inside the named card's block, matching the name case-insensitively at
    /// brace depth 1 and scanning from powerSourceStartLine. A "}" is handled before the line is
    /// collected and a "{" after. As a result the card's own braces are left out, while nested
    /// braces, at depth 2 or more, are kept for GetPossibleBuffSourcesFrom to track. Scanning stops
    /// when depth returns to 1 after the card was found, or falls to 0 at the section's end. A
    /// missing card yields an empty list.
    /// </summary>
    private List<string> FindPowerSourceSection(string cardName)
    {
        List<string> sectionLines = new List<string>();
        bool foundCard = false;
        int currentCurlyBraceLayer = 0;

        for (int i = powerSourceStartLine; i < AIFileLines.Length; i++)
        {
            string line = AIFileLines[i].Trim();

            if (currentCurlyBraceLayer == 1 && line.ToLower() == cardName.ToLower())
                foundCard = true;

            if (line == "}")
            {
                --currentCurlyBraceLayer;
                if (currentCurlyBraceLayer == 1 && foundCard)
                    return sectionLines;
                if (currentCurlyBraceLayer == 0)
                    return sectionLines;
            }

            if (foundCard && currentCurlyBraceLayer > 1)
                sectionLines.Add(line);

            if (line == "{")
                ++currentCurlyBraceLayer;
        }

        return sectionLines;
    }

    /// <summary>
    /// Returns true at the first hand card whose Hand value is below highValue. Each card is valued
    /// against the stage plus the hand cards already checked, since each checked card is appended
    /// to that list.
    /// </summary>
    private bool HasLowValueCardInHand(int highValue)
    {
        List<DeckCard> onStage = player.GetCardsInLocation(GameLocation.Stage);
        foreach (DeckCard card in player.hand.GetContents())
        {
            if (GetValueFromCard(card, CardValue.Hand, onStage) < highValue)
            {
                return true;
            }
            onStage.Add(card);
        }

        return false;
    }

    public AIVersion5()
    {
        
    }
}
