/*
 * Turns Music and UnlitShaders on in one session, then starts a second session on the same prefs
 * folder. The second session checks that both settings are read back, that the Settings screen
 * shows the chosen On button disabled, and that the game draws card faces with an unlit material.
 */
using UnityEngine;
using Xunit;

public class OptionsTests
{
	[Fact]
	public void ASettingSurvivesARestartAndReachesTheGamesFlag()
	{
		Runtime.SetRandomSeed(3);
		HostSession first = new HostSession();
		first.Run("click Settings", "click Music/On", "click UnlitShaders/On", "click Options/MainMenu", "quit");
		Assert.True(MainMenuSingleton.instance.useMusic);

		string screen = new HostSession(first.PrefsFolder).Run("click Settings", "show", "click Options/MainMenu",
			"click VSComputer", "click \"Azure Starter\"", "click loadButton", "wait 2", "quit");
		Assert.True(MainMenuSingleton.instance.useMusic);
		Assert.True(MainMenuSingleton.instance.useUnlitShaders);
		Assert.Contains("Music: \"Music\"\n      On: button (disabled)\n        Label: \"On\"\n      Off: button\n", screen.Replace("\r", ""));
		// In the game, the card faces are drawn with the unlit material.
		DeckCard card = UnityEngine.Object.FindObjectsOfType<DeckCard>()[0];
		Assert.Contains(card.GetComponentsInChildren<UnityEngine.MeshRenderer>(true), r => r.material.name.StartsWith("Unlit"));
	}
}
