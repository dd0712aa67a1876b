using System.Collections.Generic;
using UnityEngine;

public class RevealedCardsRecord : MonoBehaviour
{
    /// <summary>
    /// Pairs a title with its list of cards.
    /// </summary>
    class RecordEntry
    {
    public string title;
    public List<DeckCard> cards;
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
