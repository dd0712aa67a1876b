/*
 * Holds one card effect: its category and label, a list of script lines, a cost string and flags
 * for where it triggers automatically. Lines go in through AddLine, which, for Cont effects only,
 * checks each line's leading keyword and sets the matching cont flag; flags accumulate and nothing
 * clears them. The three-argument constructor with an Auto RevivalCounter label writes a fixed
 * revive script from the cost string. GetActCost turns stringParam into an EffectCost chain on
 * demand.
 */
using System.Collections.Generic;
using System;


[System.Serializable]
public class CardEffect
{
    public CardEffectCategory category;
    public CardEffectCategory originCategory;
    public int label;
    
    public bool autoActivatesOnTopOfClock = false;
    public bool autoActivatesInMemory = false;
    public bool autoActivatesInWaitingRoom = false;
    public EffectSpeedType effectSpeed;
    public int activationLimit = 0;
    public bool contGivesEffects = false;
    public bool contChangesTraits = false;
    public bool contChangesSoul = false;
    public bool contChangesLevel = false;
    public bool contChangesPower = false;
    public bool contChangesCost = false;
    public bool contChangesColor = false;
    public bool contChangesName = false;

    /// <summary>
    /// Second label that both HasLabel overloads accept alongside label.
    /// </summary>
    public int orLabel = -1;
    public string stringParam = "";
    public List<string> lines = new List<string>();
    public string text = "";

    public DeckCard originCard;
    public int originEffectNumber;

    public int number = 1;
    public string activationRequirement = "";
    public List<string> effectNotes = new List<string>();

    public CardEffect(CardEffectCategory category, int label)
    {
        this.category = category;
        this.label = label;
    }

    public CardEffect(CardEffectCategory category, int label, string costString)
    {
        this.category = category;
        this.label = label;
        this.stringParam = costString;
        // The braces nest Revive inside the cost payment, which sits inside the location check;
        // the flag set afterwards lets the effect trigger from the waiting room.
        if(category == CardEffectCategory.Auto && label == (int)AutoEffectLabel.RevivalCounter)//revive
        {
            AddLine("If InLocation WaitingRoom");
            AddLine("{");
            AddLine("PayCost " + costString);
            AddLine("{");
            AddLine("Revive");
            AddLine("}");
            AddLine("}");
            autoActivatesInWaitingRoom = true;
        }
    }

    public CardEffect(CardEffectCategory category, string costString)
    {
        this.category = category;
        this.stringParam = costString;
    }


    public void AddLine(string line)
    {
        lines.Add(line);

        // Keywords are matched on the trimmed line, so indented lines inside braces still set
        // flags; other categories only record the line.
        if (this.category == CardEffectCategory.Cont)
        {
            if (line.Trim().StartsWith("GainEffect"))
            {
                contGivesEffects = true;
            }
            if (line.Trim().StartsWith("GainLevel") || line.Trim().StartsWith("LoseLevel") || line.Trim().StartsWith("SetLevel"))
            {
                contChangesLevel = true;
            }
            if (line.Trim().StartsWith("GainSoul") || line.Trim().StartsWith("LoseSoul"))
            {
                contChangesSoul = true;
            }
            if (line.Trim().StartsWith("GainTrait") || line.Trim().StartsWith("LoseTrait") || line.Trim().StartsWith("GiveOtherCardsTrait") || line.Trim().StartsWith("GainSpecialEffect"))
            {
                contChangesTraits = true;
            }
            if (line.Trim().StartsWith("GainPower") || line.Trim().StartsWith("LosePower"))
            {
                contChangesPower = true;
            }
            if (line.Trim().StartsWith("GainName"))
            {
                contChangesName = true;
            }
            if (line.Trim().StartsWith("ChangeCost"))
            {
                contChangesCost = true;
            }
            if (line.Trim().StartsWith("ChangeColor") || line.Trim().StartsWith("GainColor"))
            {
                contChangesColor = true;
            }
        }
    }

    /// <summary>
    /// Parses on every call, so each call builds a new chain; an empty stringParam gives a zero
    /// Stock cost.
    /// </summary>
    public EffectCost GetActCost()
    {
        return EffectCost.ParseCost(this.stringParam);
    }

    /// <summary>
    /// Both overloads compare raw ints, so Auto and Cont labels with equal numeric values match the
    /// same effect whatever its category.
    /// </summary>
    public bool HasLabel(AutoEffectLabel label)
    {
        return this.label == (int)label || orLabel == (int)label;
    }

    public bool HasLabel(ContEffectLabel label)
    {
        return this.label == (int)label || orLabel == (int)label;
    }

    /// <summary>
    /// Shallow copy: lines, effectNotes and originCard are shared, so AddLine on a clone also grows
    /// the original's list, though not its flags.
    /// </summary>
    public CardEffect Clone()
    {
        return (CardEffect) this.MemberwiseClone();
    }
}
