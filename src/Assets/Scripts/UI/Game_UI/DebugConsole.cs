using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Builds buttons from DebugTools.txt in streaming assets, and Ctrl+D shows or hides them.
/// </summary>
public class DebugConsole : MonoBehaviour
{
    List<DebugConsoleButton> buttons = new List<DebugConsoleButton>();
    bool isOpen = false;

    public DebugConsoleButton buttonPrefab;

    public Player player;

    // Start is called before the first frame update
    void Start()
    {
        SetupButtons();
        Close(); //Hide the buttons
    }

    // Update is called once per frame
    void Update()
    {
        //CTRL + D toggles the console
        if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            if (Input.GetKeyDown(KeyCode.D))
            {
                if (isOpen) Close();
                else Open();
            }
        }
    }

    public void Close()
    {
        isOpen = false;
        foreach(DebugConsoleButton b in buttons)
        {
            b.gameObject.SetActive(false);
        }
    }

    public void Open()
    {
        isOpen = true;
        foreach (DebugConsoleButton b in buttons)
        {
            b.gameObject.SetActive(true);
        }
    }

    private void SetupButtons()
    {
        string filePath = Application.streamingAssetsPath + "/" + "DebugTools.txt";
        // Without the file the console has no buttons.
        if (System.IO.File.Exists(filePath))
        {
            string[] readText = System.IO.File.ReadAllLines(filePath); //Read the file into a string array 
            DebugConsoleButton b;
            for (int i = 0; i < readText.Length; i++)
            {
                // == Convert raw text into card objects and also do some error checking == //
                string sanitizedLine = System.Text.RegularExpressions.Regex.Split(readText[i], "//")[0].Trim(); //Get rid of all comments and extra whitespace

                //Parsing the lines
                if (sanitizedLine.StartsWith("Button "))
                {
                    Debug.Log(sanitizedLine);
                    b = Instantiate(buttonPrefab, transform);
                    
                    // The body is wrapped in "Effect:" and braces so it parses as a single effect.
                    List<string> linesToParse = new List<string>();
                    linesToParse.Add("Effect:");
                    linesToParse.Add("{");
                    int j = i + 1;
                    int depth = 0;
                    // The outer braces are dropped and nested ones are kept, and scanning stops at
                    // the matching close. Body lines are only trimmed, not comment-stripped. With
                    // no closing brace the body runs to the end of the file.
                    for (; j < readText.Length; j++)
                    {
                        string sanitizedLine2 = readText[j].Trim();

                        if(sanitizedLine2 == "{") {
                            depth++;
                            if(depth > 1) linesToParse.Add(sanitizedLine2);
                        }
                        else if (sanitizedLine2 == "}") {
                            depth--;
                            if (depth <= 0) break;
                            linesToParse.Add(sanitizedLine2);
                        }
                        else {
                            linesToParse.Add(sanitizedLine2);
                        }
                    }
                    linesToParse.Add("}");
                    //Continue scanning after the last line parsed
                    i = j;

                    foreach (string line in linesToParse)
                    {
                        Debug.Log(line);
                    }


                    //get the name of the button
                    string name = sanitizedLine.Substring(6);

                    b.Setup(name, linesToParse.ToArray(), player);
                    buttons.Add(b);

                }
            }
            for (int i = 0; i < buttons.Count; i++)
            {
                UIObjectScalerType2 s = buttons[i].GetComponent<UIObjectScalerType2>();
                // Lays buttons out in rows of 7, so button 9 sits in column 2 (x 0.24) of row 1 (y
                // 1.0).
                s.topLeftCorner.Set(0.12f * (i % 7), 0.05f + 0.95f * (i / 7)); //These should really be constants but whatever
                s.size.Set(0.115f, 0.9f);
            }
        }
    }
}
