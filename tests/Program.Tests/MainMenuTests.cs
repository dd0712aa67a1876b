using Xunit;

public class MainMenuTests
{
	[Fact]
	public void StartUpShowsVersionAndFillsTheDeckLists()
	{
		string screen = new HostSession().Run("show", "quit");
		Assert.Contains("Loading Default Decks", screen);
		Assert.Contains("Version ", screen);
		Assert.Matches(@"playerDeckChoice: dropdown \[.*Azure Starter", screen);
		Assert.Contains("AI_Crimson", screen);
	}
}
