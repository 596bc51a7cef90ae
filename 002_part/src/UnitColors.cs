/// <summary>
/// Ten unit colours numbered 0 to 9 in order; Blue is the default.
/// </summary>
public enum UnitColors
{
	Blue,
	Red,
	Green,
	Yellow,
	White,
	Black,
	Pink,
	Purple,
	Cyan,
	Magenta
}
