using UnityEngine;
using Xunit;

public class MusicTests
{
	// Music on: the menu's track, then a game of the computer against itself: track 1 at the start, 2 at your first level-up, 3 at your level 3,
	// stopped at the end.
	[Fact]
	public void TheTrackChangesAtLevelUpsAndStopsAtTheEnd()
	{
		Runtime.SetRandomSeed(7);
		string output = new HostSession().Run("click Settings", "click Music/On", "click Options/MainMenu",
			"choose aiDeckChoice AI_Crimson", "click VSComputer", "click Deck(Clone)#4", "hold A", "click loadButton", "release A",
			"wait 600", "quit");
		Assert.Contains("audio BGMLoaderSingle: play bgm1", output);   // the menu's music
		int start = output.IndexOf("audio BGMLoader: play bgm1");
		int level1 = output.IndexOf("audio BGMLoader: play bgm2");
		int level3 = output.IndexOf("audio BGMLoader: play bgm3");
		int end = output.IndexOf("audio BGMLoader: stop bgm3");
		// IndexOf gives -1 for a missing line, so this chain also proves that every track line was
		// printed, in this order.
		Assert.True(0 <= start && start < level1 && level1 < level3 && level3 < end, output);
		// The stop must be printed before the return to the menu; a missing return gives -1 and
		// fails.
		Assert.True(end < output.IndexOf("Called ReturnToMainMenu()"));
	}

	[Fact]
	public void WithMusicOffNoTrackIsLoaded()
	{
		Runtime.SetRandomSeed(3);
		string output = new HostSession().Run("click VSComputer", "click Deck(Clone)#1", "click loadButton", "wait 5", "quit");
		Assert.Contains("audio SoundEffectFactory: play sound0", output);
		// Music is left at its default, so sound effects still play and only the track loader
		// stays silent.
		Assert.DoesNotContain("BGMLoader", output);
	}
}
