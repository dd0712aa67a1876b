/// <summary>
/// Names the game phases; declaration order gives underlying values from StartingHand at 0 to End
/// at 8.
/// </summary>
public enum Phase {
	StartingHand,
	Stand,
	Draw,
	Clock,
	Main,
	Climax,
	Attack,
	Encore,
	End
}
