/*
 * Names for the effect clips in _SoundManager.sfxClips, int constants passed straight to PlaySFX.
 * The clip list, judged from the literal indices played at the same moments:
 *   0 score tally beep, 1 error buzz, 2 sell/cash, 3 gun shot, 4 rocket launch, 5 freeze,
 *   6 shutters closing, 7 shutters opening, 8 button click, 9 start/total chime,
 *   10 air strike launch, 11 explosion, 12 base pulse.
 */

/// <summary>
/// Effect clips named by what they sound like.
/// </summary>
public static class SoundEffects
{
	public const int beep = 0;
	public const int error = 1;
	public const int doorsDown = 6;
	public const int slideOut = 7;
	public const int click = 8;
	public const int total = 9;
	public const int explosion = 11;
}
