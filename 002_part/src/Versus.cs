/// <summary>
/// Opponent kinds: Computer is 0 and the default, and Human is 1.
/// </summary>
public enum Versus
{
	Computer,
	Human
}
