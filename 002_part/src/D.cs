/*
 * Debug logging used all over the game: one short name to write a line to the log.
 */
using UnityEngine;

/// <summary>
/// Thin wrapper over Debug, so debug output goes through one place.
/// </summary>
public static class D
{
	public static void Log(string message)
	{
		Debug.Log(message);
	}

	public static void LogError(string message)
	{
		Debug.LogError(message);
	}
}
