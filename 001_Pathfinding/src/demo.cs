// Sound clip indices into _SoundManager.sfxClips.
public static class demo
{
	public const int mortar = 11;			// shell explosion
}
