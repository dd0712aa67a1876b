// The host's scene file for Options: a Canvas holding OptionsScreen with an On and an Off button for each of its four
// settings (the button of the current state is the disabled one, as OptionsScreen.Start sets them) and the back button.
// The Inspector's button wiring is the handler the script names, with the state the button stands for.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static void RegisterOptions()
	{
		Runtime.RegisterScene("Options", BuildOptions);
	}

	public static void BuildOptions()
	{
		Canvas canvas = UIObject<Canvas>("Canvas", null);
		OptionsScreen options = UIObject<OptionsScreen>("Options", canvas.transform);
		Transform t = options.transform;
		Transform receive = Text("ReceiveImage", t, "Show opponent's custom sleeves").transform;
		options.receiveImageOnButton = MakeButton("On", receive, "On", () => options.ReceiveImageSet(true));
		options.receiveImageOffButton = MakeButton("Off", receive, "Off", () => options.ReceiveImageSet(false));
		Transform send = Text("SendImage", t, "Send my custom sleeves").transform;
		options.sendImageOnButton = MakeButton("On", send, "On", () => options.SendImageSet(true));
		options.sendImageOffButton = MakeButton("Off", send, "Off", () => options.SendImageSet(false));
		Transform unlit = Text("UnlitShaders", t, "Unlit card shaders").transform;
		options.unlitShaderOnButton = MakeButton("On", unlit, "On", () => options.UseUnlitSet(true));
		options.unlitShaderOffButton = MakeButton("Off", unlit, "Off", () => options.UseUnlitSet(false));
		Transform music = Text("Music", t, "Music").transform;
		options.musicOnButton = MakeButton("On", music, "On", () => options.UseMusicSet(true));
		options.musicOffButton = MakeButton("Off", music, "Off", () => options.UseMusicSet(false));
		MakeButton("MainMenu", t, "Main Menu", options.MainMenuPressed);
	}
}
