/*
 * Plain data holders for AI decisions: AISettings keeps a planned climax card and note lines split
 * from a text block. AIChoiceSettings bundles a choice context, a value and an effect number with
 * an effect's category and text, taken from a CardEffect or passed in directly.
 */
using System.Text.RegularExpressions;
using UnityEngine;

public class AISettings
{
    public DeckCard plannedClimax;

    public string[] aiNoteLines;

    public void WriteNotes(string fullText)
    {
        // Splits only on "\n", so text with "\r\n" endings keeps a trailing "\r" on each line.
        aiNoteLines = Regex.Split(fullText, "\\n");
    }

    public AISettings() { }
}

public class AIChoiceSettings
{
    public AIChoiceContext context;

    public int value;

    public string ifCondition;

    public int effectNumber;

    public string cardEffectText;

    public CardEffectCategory cardEffectCategory = CardEffectCategory.None;

    public AIChoiceSettings(AIChoiceContext context, int value, int effectNumber, CardEffect cardEffect)
    {
        this.context = context;
        this.value = value;
        this.effectNumber = effectNumber;

        // With a null cardEffect the category stays None and the text stays null.
        if (cardEffect != null)
        {
            cardEffectCategory = cardEffect.category;
            cardEffectText = cardEffect.text;
        }
    }

    public AIChoiceSettings(AIChoiceContext context, int value, int effectNumber, CardEffectCategory category, string effectText)
    {
        this.context = context;
        this.value = value;
        this.effectNumber = effectNumber;

        cardEffectCategory = category;
        cardEffectText = effectText;
    }
}
