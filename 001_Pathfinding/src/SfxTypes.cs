/*
 * Effect clip indices for the unit buttons, pressed by mouse or by their number key (see
 * SoundEffects for the whole clip list).
 */

public static class SfxTypes
{
	/// <summary>
	/// The button click, the same clip the other GUI buttons play (8).
	/// </summary>
	public const int KEY_PRESS = 8;
}
