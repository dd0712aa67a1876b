/*
 * Options screen where the player turns four settings on or off: receiving the opponent's sleeve
 * images, sending their own sleeve images, unlit shaders and music. Each setting has an On and an
 * Off button. At start, the button states are read from the shared MainMenuSingleton instance.
 * Each setter writes the value to PlayerPrefs and to the singleton, then updates its two buttons.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class OptionsScreen : MonoBehaviour
{    
    /// <summary>
    /// Each On/Off pair is kept so that only one button is interactable: the one that would change
    /// the current value.
    /// </summary>
    public Button receiveImageOnButton;
    public Button receiveImageOffButton;

    public Button sendImageOnButton;
    public Button sendImageOffButton;

    public Button unlitShaderOnButton;
    public Button unlitShaderOffButton;

    public Button musicOnButton;
    public Button musicOffButton;

    /// <summary>
    /// MainMenuSingleton.instance must already exist here, since its fields are read without a null
    /// check.
    /// </summary>
    void Start(){

      receiveImageOnButton.interactable = !MainMenuSingleton.instance.opponentCustomSleevesVisible;
      receiveImageOffButton.interactable = MainMenuSingleton.instance.opponentCustomSleevesVisible;
      
      sendImageOnButton.interactable = !MainMenuSingleton.instance.myCustomSleevesVisibleToOpponent;
      sendImageOffButton.interactable = MainMenuSingleton.instance.myCustomSleevesVisibleToOpponent;

      unlitShaderOnButton.interactable = !MainMenuSingleton.instance.useUnlitShaders;
      unlitShaderOffButton.interactable = MainMenuSingleton.instance.useUnlitShaders;

      musicOnButton.interactable = !MainMenuSingleton.instance.useMusic;
      musicOffButton.interactable = MainMenuSingleton.instance.useMusic;
    }

    public void MainMenuPressed(){
            SceneManager.LoadScene("MainMenu");
        }
    
    /// <summary>
    /// The flag is stored in PlayerPrefs as 1 or 0; for example, state true saves 1 and leaves only
    /// the Off button clickable.
    /// </summary>
    public void ReceiveImageSet(bool state){
      //set playerprefs
      PlayerPrefs.SetInt("opponentCustomSleevesVisible", state ? 1 : 0);
      //set singleton
      MainMenuSingleton.instance.opponentCustomSleevesVisible = state;
      //set interractivity
      receiveImageOnButton.interactable = ! state;
      receiveImageOffButton.interactable = state;
    }

    public void SendImageSet(bool state){
      //set playerprefs
      PlayerPrefs.SetInt("myCustomSleevesVisibleToOpponent", state ? 1 : 0);
      //set singleton
      MainMenuSingleton.instance.myCustomSleevesVisibleToOpponent = state;
      //set interractivity
      sendImageOnButton.interactable = ! state;
      sendImageOffButton.interactable = state;
    }

      public void UseUnlitSet(bool state){
      //set playerprefs
      PlayerPrefs.SetInt("useUnlitShaders", state ? 1 : 0);
      //set singleton
      MainMenuSingleton.instance.useUnlitShaders = state;
      //set interractivity
      unlitShaderOnButton.interactable = ! state;
      unlitShaderOffButton.interactable = state;
    }

    /// <summary>
    /// Follows the same pattern as the other setters, using the useMusic key.
    /// </summary>
    public void UseMusicSet(bool state){
      //set playerprefs
      PlayerPrefs.SetInt("useMusic", state ? 1 : 0);
      //set singleton
      MainMenuSingleton.instance.useMusic = state;
      //set interractivity
      musicOnButton.interactable = ! state;
      musicOffButton.interactable = state;
    }
}
