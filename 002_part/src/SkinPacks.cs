/// <summary>
/// Colour skin packs numbered 0 to 4 in order; BlueRed is the default.
/// </summary>
public enum SkinPacks
{
	BlueRed,
	GreenYellow,
	WhiteBlack,
	PinkPurple,
	CyanMagenta
}
