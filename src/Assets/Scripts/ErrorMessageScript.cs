/*
 * Dismissable error popup: SetMessage fills in the text, and once Start has run, clicking the done
 * button destroys the whole popup object.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
public class ErrorMessageScript : MonoBehaviour
{
    public TMP_Text messageText;
    public Button doneButton;
    // Start is called before the first frame update
    void Start()
    {
        doneButton.onClick.AddListener(
            call: () =>
            {
                Destroy(this.gameObject);
            }
        );
    }

    public void SetMessage(string txt)
    {
        this.messageText.SetText(txt);
    }
}
