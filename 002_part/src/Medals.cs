/// <summary>
/// Medal tiers numbered 0 to 4, so None is the zero default.
/// </summary>
public enum Medals
{
	None,
	Bronze,
	Silver,
	Gold,
	Platinum
}
