using UnityEngine;

// A unit location of a Skirmish or Mayhem level (cell type 96), used by the AI to place its men.
public class Placement
{
	public int id;							// index in Level.placementLocations
	public Vector3 pos;
	public int cellid;						// grid index of the cell
	public string name;						// grid key "cell_height" for Level.gridOccupants
	public float[] distance;				// distance to every other placement, by id
	public float[] height;					// height difference to every other placement, by id
}
