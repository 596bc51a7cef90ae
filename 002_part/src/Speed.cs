/// <summary>
/// Game speed settings numbered 0 to 2 in order; Normal is the default.
/// </summary>
public enum Speed
{
	Normal,
	Fast,
	Fastest
}
