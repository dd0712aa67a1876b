/*
 * One row in an import list. Setup stores a file name and shows it, and a click hands that name to
 * the scene's DeckEditorRedo, doing nothing if none is found.
 */
using UnityEngine;
using TMPro;

public class ImportMenuEntry : MonoBehaviour
{

    private string fileName;

    public TMP_Text text;

    public void Setup(string fileName)
    {
        this.fileName = fileName;
        text.SetText(fileName);
    }

    public void Clicked()
    {
        DeckEditorRedo editor = FindObjectOfType<DeckEditorRedo>();
        if (editor)
        {
            editor.ImportMenuButtonClicked(this.fileName);
        }
    }
}
