using UnityEngine;

// One route a spawner or base has worked out to a target base (SpawnTower.GoForBase).
public class TowerPath
{
	public int index;						// position in SpawnTower.towerPathList
	public Vector3[] path;
	public Transform target;
	public int teamID;						// the target's team, 0 or 98 when it has no SpawnTower
}
