/*
 * Runs the deck builder's card search panel. On start it initializes the card library, fills the
 * series and level dropdowns, and rebuilds the set dropdown whenever the series selection changes.
 * The search handler passes the selected option texts and typed field texts to CardLibrary.Search.
 * It may then drop cards that are clones of a same-named card, and orders the rest by the mode
 * picked in the sorting dropdown. The ordered list goes to a DeckEditorRedo on the same
 * GameObject, if one is attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DeckBuilderSearch : MonoBehaviour
{
    public Button searchButton;
    public TMP_Dropdown seriesSelect;
    public TMP_InputField nameField;
    public TMP_Dropdown levelSelect;
    public TMP_Dropdown costSelect;
    public TMP_Dropdown typeSelect;
    public TMP_Dropdown colorSelect;
    public TMP_InputField traitField;
    public TMP_Dropdown setSelect;
    public TMP_InputField textSearchField;
    public Toggle altArtToggle;

    public TMP_Dropdown sortingTypeDropdown;

    // Start is called before the first frame update
    void Start()
    {
        // Setup is called before GetAllSeries and the set lookup below, so the library is
        // initialized before its series and set names are read.
        CardLibrary.Setup();

        seriesSelect.ClearOptions();
        seriesSelect.AddOptions(CardLibrary.GetAllSeries());
        levelSelect.ClearOptions();
        levelSelect.AddOptions(new List<string> { "Any", "0", "1", "2", "3" });
        

        // The new index passed to the listener is ignored; the set list is rebuilt from the series
        // option text that is selected now.
        seriesSelect.onValueChanged.AddListener((a) =>
        {
            UpdateSetSelectOptions();
        });

        // Called once directly so the set dropdown matches the initial series before the user
        // changes it.
        UpdateSetSelectOptions();
    }

    public void SearchButtonClicked()
    {
        // Option text is passed rather than the index, so a choice like "Any" reaches Search as a
        // literal string. Note the argument order: color comes before type here.
        List<WeissCard> results = CardLibrary.Search(
            seriesSelect.options[seriesSelect.value].text,
            setSelect.options[setSelect.value].text,
            nameField.text,
            levelSelect.options[levelSelect.value].text,
            costSelect.options[costSelect.value].text,
            colorSelect.options[colorSelect.value].text,
            typeSelect.options[typeSelect.value].text,
            traitField.text,
            textSearchField.text
            );

        // With the toggle off, a card is dropped when it is a clone of a card with the same name.
        // The loop walks a ToArray copy so removing from results does not break the enumeration.
        if (!altArtToggle.isOn)
        {
            foreach (WeissCard c in results.ToArray())
            {
                if (c.cloneOf != null && c.cloneOf.name == c.name)
                {
                    results.Remove(c);
                }
            }
        }

        List<WeissCard> sortedResults = new List<WeissCard>();
        // The four mode checks are independent ifs; a dropdown value outside 0 to 3 leaves
        // sortedResults empty, and an empty list is sent to the editor.
        if (sortingTypeDropdown.value == 0)
        {
            foreach (WeissCard card in results.OrderBy(card => card.color).ThenBy(card => card.category).ThenBy(card => card.level).ThenBy(card => card.cost).ThenBy(card => card.power).ThenBy(card => card.name)) // Normal sorting
            {
                sortedResults.Add(card);
            }
        }
        if (sortingTypeDropdown.value == 1)
        {
            // The id is normalised before comparing: "-E" becomes "-", "-PE" becomes "-P", then
            // lower case, so "AB-E01" and "ab-01" sort as the same key.
            foreach (WeissCard card in results.OrderBy(card => card.id.Replace("-E", "-").Replace("-PE", "-P").ToLower()))
            {
                sortedResults.Add(card);
            }
        }
        if (sortingTypeDropdown.value == 2)
        {
            // Double quotes are stripped so a quoted name sorts by its first letter rather than
            // ahead of every other name.
            foreach (WeissCard card in results.OrderBy(card => card.name.ToLower().Replace("\"", "")))
            {
                sortedResults.Add(card);
            }
        }

        // Trait grouping mode: characters are grouped by lower-cased trait and the groups are
        // emitted alphabetically. After them come characters left out of every group, then
        // characters with no first trait, then all non-characters.
        if (sortingTypeDropdown.value == 3)
        {
            List<WeissCard> events = new List<WeissCard>();
            List<string> traitOrder = new List<string>();
            List<List<WeissCard>> traitGroups = new List<List<WeissCard>>();
            List<WeissCard> noTraitCharacters = new List<WeissCard>();
            // Counts only characters that have a first trait; it is the base for the 80% group
            // limit below.
            int characterCount = 0;
            foreach (WeissCard card in results)
            {
                if (card.category == CardCategory.Character)
                {
                    // Traits are read at indexes 0 to 2, so every character card needs at least
                    // three trait entries; an empty first trait marks the card as having none.
                    if (card.traits[0] == "")
                    {
                        noTraitCharacters.Add(card);
                    }
                    else
                    {
                        characterCount++;
                        // A card with several traits is added to every matching group. traitOrder
                        // and traitGroups grow together, so the same index names a trait and holds
                        // its cards.
                        for (int trait = 0; trait < 3; trait++)
                        {
                            if (card.traits[trait] != "")
                            {
                                string traitWithFewerCaps = card.traits[trait].ToLower();
                                if (traitOrder.Contains(traitWithFewerCaps))
                                {
                                    traitGroups[traitOrder.IndexOf(traitWithFewerCaps)].Add(card);
                                }
                                else
                                {
                                    traitOrder.Add(traitWithFewerCaps);
                                    List<WeissCard> newTrait = new List<WeissCard>();
                                    newTrait.Add(card);
                                    traitGroups.Add(newTrait);
                                }
                            }
                        }
                    }
                }
                else
                {
                    events.Add(card);
                }
            }

            // Only a sorted copy is sorted; traitOrder keeps its order so IndexOf still finds the
            // matching entry in traitGroups.
            List<string> sortedTraitOrder = new List<string>(traitOrder.ToArray());
            sortedTraitOrder.Sort();
            foreach (string traitName in sortedTraitOrder)
            {
                List<WeissCard> traitGroup = traitGroups[traitOrder.IndexOf(traitName)];
                // Groups covering more than 80% of traited characters are skipped as too broad.
                // With 10 such characters the limit is 8, so a trait on 9 cards is ignored. The
                // Contains check keeps each card only in the first group, alphabetically, that
                // takes it.
                if (traitGroup.Count <= (0.8f * characterCount))
                {
                    Debug.Log("Group " + traitName);
                    foreach (WeissCard card in traitGroup.OrderBy(card => card.color).ThenBy(card => card.level).ThenBy(card => card.cost).ThenBy(card => card.power).ThenBy(card => card.name))
                    {
                        if (!sortedResults.Contains(card))
                            sortedResults.Add(card);
                    }
                }
                else
                {
                    Debug.Log("ignoring " + traitName);
                }
            }
            {   // to scope the variables
                // Collects characters whose traits all fell into ignored groups, so they still
                // appear once in the output.
                List<WeissCard> otherCharacters = new List<WeissCard>();
                foreach (WeissCard card in results)
                {
                    if (card.category == CardCategory.Character && !sortedResults.Contains(card) && !noTraitCharacters.Contains(card))
                    {
                        otherCharacters.Add(card);
                    }
                }

                foreach (WeissCard card in otherCharacters.OrderBy(card => card.color).ThenBy(card => card.level).ThenBy(card => card.cost).ThenBy(card => card.power).ThenBy(card => card.name))
                {
                    sortedResults.Add(card);
                }

                foreach (WeissCard card in noTraitCharacters.OrderBy(card => card.color).ThenBy(card => card.level).ThenBy(card => card.cost).ThenBy(card => card.power).ThenBy(card => card.name))
                {
                    sortedResults.Add(card);
                }

                // Non-characters are ordered by category first, then by trigger instead of power.
                foreach (WeissCard card in events.OrderBy(card => card.category).ThenBy(card => card.color).ThenBy(card => card.level).ThenBy(card => card.cost).ThenBy(card => card.trigger).ThenBy(card => card.name))
                {
                    sortedResults.Add(card);
                }
            }
        }

        // If no DeckEditorRedo is on this GameObject, the sorted results are discarded.
        DeckEditorRedo editor = gameObject.GetComponent<DeckEditorRedo>();
        if (editor)
        {
            editor.SetSearchResults(sortedResults);
        }
    }

    /// <summary>
    /// Index 0 is always "Any", followed by the set names of the selected series.
    /// SetValueWithoutNotify selects "Any" without raising the set dropdown's own change event.
    /// </summary>
    void UpdateSetSelectOptions()
    {
        setSelect.ClearOptions();
        setSelect.AddOptions(new List<string> { "Any" });
        setSelect.AddOptions(CardLibrary.GetSetNamesInSeries(seriesSelect.options[seriesSelect.value].text));
        setSelect.SetValueWithoutNotify(0); // reset it :/
    }
}
