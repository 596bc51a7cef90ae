/*
 * Holds one chat line: sender, display name, row count, text and colour.
 */
using UnityEngine;

public struct ChatItem
{
	public PhotonPlayer playerID;
	public string name;
	public int rows;
	public string message;
	public Color color;
}
