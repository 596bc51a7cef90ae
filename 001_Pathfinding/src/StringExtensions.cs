/*
 * String helpers. ToIntDefault reads numbers carried as text, e.g. the shooter's player id kept
 * in a projectile's name, or the wave count in a room's custom properties.
 */
using System;

public static class StringExtensions
{
	/// <summary>
	/// The number the text holds, or defaultValue when it holds none (empty, null or not a number).
	/// </summary>
	public static int ToIntDefault(this string value, int defaultValue = 0)
	{
		int result;
		if (int.TryParse(value, out result))
		{
			return result;
		}
		return defaultValue;
	}
}
