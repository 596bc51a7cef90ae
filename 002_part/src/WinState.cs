/// <summary>
/// Round outcomes numbered 0 to 3 in order; None is the zero default.
/// </summary>
public enum WinState
{
	None,
	Lose,
	Draw,
	Win
}
