using UnityEngine;
using System.Collections.Generic;

// One block of the level editor's grid (the cubeTile prefab). LevelGenerator sends it the tool
// messages: sculpt (Push), float (Lift), bases and locations, erase. Its pivot is at its foot, so
// its top is at localPosition.y + localScale.y. Block heights stay within the editor's 9 units.
public class Tile : MonoBehaviour
{
	public Material[] materials;			// 0 = normal, 1 = highlighted

	public int tileID;						// grid index, also the object's name
	public int type = 1;					// block style, saved with the level
	public string tileName = string.Empty;	// "tileID_height", set by LevelGenerator.MapLevel
	public Special attatchedType;			// the base, spawner or location standing on this block
	public bool hasVertical;				// set on blocks added with LevelGenerator.AddNewTile

	const float maxTop = 9f;

	public void Setup()
	{
		tileID = System.Convert.ToInt32(name);
		FixGradients();
	}

	public void hilight(bool on)
	{
		GetComponent<Renderer>().material = materials[on ? 1 : 0];
		if (on)
			LevelGenerator.inst.tileInfo = string.Format("TILE {0}  HEIGHT {1}", tileID, transform.localPosition.y + transform.localScale.y);
	}

	// Sculpt: grow or shrink the block by dir, never below one unit; what stands on it moves along.
	public void Push(float dir)
	{
		Vector3 scale = transform.localScale;
		scale.y += dir;
		if (scale.y < 1f || transform.localPosition.y + scale.y > maxTop)
			return;
		transform.localScale = scale;
		if (attatchedType != null)
			attatchedType.Push(dir);
		FixGradients();
	}

	// Float: move the block up or down by dir. A floor block that rises leaves a new floor block behind.
	public void Lift(float dir)
	{
		Vector3 pos = transform.localPosition;
		if (pos.y + dir < 1f || pos.y + transform.localScale.y + dir > maxTop)
			return;
		if (pos.y == 0f)
			LevelGenerator.inst.AddNewTile(transform.position, name, this);
		transform.localPosition = pos + Vector3.up * dir;
		if (attatchedType != null)
			attatchedType.Push(dir);
		FixGradients();
	}

	public void MoveFixGradients(Vector3 pos)
	{
		transform.position = pos;
		FixGradients();
	}

	public void SpawnPlayerBase()
	{
		Attach(LevelGenerator.inst.cubeBase, 99, LevelGenerator.inst.bases);
	}

	public void SpawnEnemyBase()
	{
		Attach(LevelGenerator.inst.cubeSpawn, 98, LevelGenerator.inst.spawners);
	}

	public void SpawnPlacement()
	{
		if (LevelGenerator.inst.locations.Count < 100)
			Attach(LevelGenerator.inst.cubeSniper, 96, LevelGenerator.inst.locations);
	}

	// Erase: take off what stands on the block; else drop a floating block, or flatten a floor block.
	public void Erase()
	{
		if (attatchedType != null) {
			attatchedType.Remove(this);
		} else if (transform.localPosition.y > 0f) {
			LevelGenerator.inst.tiles.Remove(this);
			Destroy(gameObject);
		} else {
			transform.localScale = Vector3.one;
			FixGradients();
		}
	}

	public void Kill()
	{
		Destroy(gameObject);
	}

	// Put a marker on top of the block, in place of any marker already there, as EditUserLevel would load it.
	void Attach(Transform prefab, int kind, List<Transform> list)
	{
		if (attatchedType != null)
			attatchedType.Remove(this);
		float top = transform.localPosition.y + transform.localScale.y;
		Transform t = Instantiate(prefab, transform.position + Vector3.up * transform.localScale.y, Quaternion.identity) as Transform;
		t.name = name;
		t.parent = LevelGenerator.inst.transform;
		attatchedType = t.GetComponent<Special>();
		attatchedType.Setup(kind, string.Format("{0}_{1}", name, top - 1));
		list.Add(t);
	}

	// Stretch the side gradient over the block's height (the same UV fix the game's Level applies).
	public void FixGradients()
	{
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		Vector2[] uv = mesh.uv;
		float bottom = transform.localPosition.y / 10f;
		float top = (transform.localPosition.y + transform.localScale.y) / 10f;
		for (int i = 0; i < uv.Length; i++) {
			if (uv[i].x < 0.85f)
				uv[i].y = uv[i].y > 0f ? top : bottom;
			else if (uv[i].y > 0.95f)
				uv[i].y = top;
			else
				uv[i].y = top - .1f;
		}
		mesh.uv = uv;
	}
}
