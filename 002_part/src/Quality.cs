/// <summary>
/// Graphics quality tiers numbered 0 to 2; OldComputer is the zero default.
/// </summary>
public enum Quality
{
	OldComputer,
	GoodComputer,
	BestComputer
}
