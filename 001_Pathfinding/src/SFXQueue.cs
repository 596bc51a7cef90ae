/*
 * Effect clip indices for moments in the flow of a match (see SoundEffects for the whole list).
 */

public static class SFXQueue
{
	/// <summary>
	/// Played as the shutters slide open when a match begins: the shutters-opening clip (7).
	/// </summary>
	public const int GameStart = 7;
}
