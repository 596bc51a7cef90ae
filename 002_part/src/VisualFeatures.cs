/// <summary>
/// Cosmetic look options numbered 0 to 4 in order; Normal is the default.
/// </summary>
public enum VisualFeatures
{
	Normal,
	BigHeads,
	EyePatch,
	MACvsPC,
	Smiley
}
