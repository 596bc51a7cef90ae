/// <summary>
/// Play modes numbered 0 to 2 in order; Defense is the default value.
/// </summary>
public enum PlayModes
{
	Defense,
	Skirmish,
	Mayhem
}
