/*
 * Runs in the editor too and each frame sets the font size of the text, and of any input field on
 * this object, to base size times screen height over 600. A base of 14 at 900 pixels gives 21.
 */
using UnityEngine;
using TMPro;


[ExecuteAlways]
public class ScaleTextSizeWithScreenHeight : MonoBehaviour
{
	public float baseSize = 14.0f;

	// Update is called once per frame
	void Update ()
	{
		TMP_Text text = GetComponent<TMP_Text> ();

		if (text) 
		{
			text.fontSize = baseSize * Screen.height / 600.0f;
		}

		TMP_InputField input = GetComponent<TMP_InputField>();
		if(input)
		{
			input.pointSize = baseSize * Screen.height / 600.0f;
		}
	}
}
