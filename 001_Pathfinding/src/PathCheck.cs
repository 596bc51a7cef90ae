/*
 * Drives the tile placement brush. On Start it registers itself with Level.inst, and callers then
 * move it each time the cursor target changes. Every move re-decides whether placement is allowed
 * and writes the verdict into Level.inst.m_canPlace and lastTile. It shows that verdict by
 * swapping the brush mesh between m_meshs[0] and none.
 */
using UnityEngine;

public class PathCheck : MonoBehaviour {

	public Vector3 m_base;
	public Renderer m_renderer;
	public Mesh[] m_meshs;
	
	private Vector3 m_oldPos = Vector3.zero;
	public bool valid = true;
	
	private MeshFilter m_meshFilter;
	private Transform m_Arrow;

	private float angle;
	
	private string networkTile = string.Empty;

	private Transform m_Transform;
	

	/// <summary>
	/// Starts hidden and without shadows, and stays so until the first SetPosition call shows it.
	/// </summary>
	void Awake() {
		m_Transform = transform;
		m_renderer = GetComponent<Renderer>();
		m_renderer.castShadows = false;
		m_renderer.receiveShadows = false;
		m_renderer.enabled = false;
		m_meshFilter = GetComponent<MeshFilter>();
		m_Arrow = transform;
		m_Transform.position = Vector3.zero;
	}

	void Start() {
		Level.inst.brushCheck = this;
		Level.inst.brush = m_Transform;
		SetColor(Level.inst.placementGridColor);
		
	}

	public void SetColor(Color col) {
		// Alpha is forced to 1, so a translucent grid colour still tints the brush fully opaque.
		col.a = 1f;
		m_renderer.material.SetColor("_Color",col);
	}
	
	public void SetPosition(Vector3 pos,string tile) {
		m_Transform.position = pos;
		m_renderer.enabled = true;

		if(Level.inst.insideUI || !Level.inst.CanPlace(tile)) {
			Level.inst.m_canPlace = PlacementState.Bad;
			m_meshFilter.mesh = null;
		} else if(Level.inst.CanPlace(tile)) {
			Level.inst.m_canPlace = PlacementState.Good;
			Level.inst.lastTile = tile;
			m_meshFilter.mesh = m_meshs[0];

		}
	}
	
	public void SetPosition2(Transform t, string tile) {
		// Sits the brush on top of t, so a block at local y 0 with scale y 2 puts the brush at y
		// 2.
		Vector3 pos = t.localPosition + new Vector3(0, t.localScale.y, 0);
		m_Transform.position = pos;
		m_renderer.enabled = true;

		if(Level.inst.insideUI || !Level.inst.CanPlace(tile)) {
			Level.inst.m_canPlace = PlacementState.Bad;
			m_meshFilter.mesh = null;
		} else if(Level.inst.CanPlace(tile)) {
			Level.inst.m_canPlace = PlacementState.Good;
			Level.inst.lastTile = tile;
			m_meshFilter.mesh = m_meshs[0];

		}
	}
	
	public void TurnOff() {
		m_renderer.enabled = false;
	}


}
