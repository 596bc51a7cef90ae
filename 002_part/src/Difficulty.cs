/// <summary>
/// Difficulty levels numbered 0 to 3 in order; Chicken is the default.
/// </summary>
public enum Difficulty
{
	Chicken,
	Midcore,
	Hardcore,
	CTF
}
