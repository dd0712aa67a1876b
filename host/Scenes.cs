// The host's scene files: one builder per scene the scripts load. Each builder creates the scene's objects and
// wires what the scene file would wire.
using UnityEngine;

public static partial class Scenes
{
	public static void RegisterAll()
	{
		RegisterMainMenu();
		RegisterDeckEditor();
		RegisterOptions();
		RegisterDuel();
		RegisterOnline();
		RegisterSteam();
	}
}
