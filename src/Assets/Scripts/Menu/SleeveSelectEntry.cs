/*
 * One selectable sleeve choice: Setup fills in the file name and picture, and a click hands both
 * back to the deck editor in the scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class SleeveSelectEntry : MonoBehaviour
{
    public string fileName = "";

    RawImage image;

    void Awake()
    {
        image = GetComponent<RawImage>();
    }

    public void Setup(string fileName, Texture2D texture)
	{
        this.fileName = fileName;
        image.texture = texture;
	}

    public void Clicked()
	{
        FindObjectOfType<DeckEditorRedo>().SleeveSelectButtonClicked(fileName, (Texture2D)image.texture);
	}
}
