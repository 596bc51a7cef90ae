using UnityEngine;

// Put on every nav link when a level starts; enters the link in the level's tile list.
public class TileMove : MonoBehaviour
{
	void Awake()
	{
		Level.inst.TilePositions.Add(this);
	}
}
