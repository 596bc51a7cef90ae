// Stand-in for the A* pathfinding library's scene components: AstarPath (the graph) and Seeker (the searcher).
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

/// <summary>
/// Holds one point graph: a node on every active object tagged "NavLink", linked to the nodes one
/// tile away. The levels put one nav link on top of each ground column, on a grid of 1 unit.
/// </summary>
public class AstarPath : MonoBehaviour {

	public static AstarPath active;

	// Nodes of the last Scan
	public List<Node> nodes = new List<Node>();
	public bool scanned;

	// Agents climb or drop at most one block between neighbouring tiles
	const float maxStep = 1.01f;

	void Awake () {
		active = this;
	}

	/// <summary>
	/// Rebuilds the graph from the nav links now in the scene.
	/// </summary>
	public void Scan () {
		active = this;
		scanned = true;
		nodes.Clear();
		foreach (GameObject link in GameObject.FindGameObjectsWithTag("NavLink")) {
			nodes.Add(new Node { position = link.transform.position });
		}
		for (int i = 0; i < nodes.Count; i++) {
			for (int j = i + 1; j < nodes.Count; j++) {
				Vector3 d = nodes[i].position - nodes[j].position;
				// One tile along x or along z, never diagonal
				bool oneTile = Mathf.Abs(Mathf.Abs(d.x) + Mathf.Abs(d.z) - 1f) < 0.1f && Mathf.Min(Mathf.Abs(d.x), Mathf.Abs(d.z)) < 0.1f;
				if (oneTile && Mathf.Abs(d.y) <= maxStep) {
					nodes[i].connections.Add(nodes[j]);
					nodes[j].connections.Add(nodes[i]);
				}
			}
		}
	}

	public Node GetNearest (Vector3 position) {
		Node best = null;
		float bestDist = float.MaxValue;
		foreach (Node n in nodes) {
			float dist = (n.position - position).sqrMagnitude;
			if (dist < bestDist) {
				bestDist = dist;
				best = n;
			}
		}
		return best;
	}
}

/// <summary>
/// Finds paths on AstarPath.active. Searches run at once, so a path is done when StartPath returns.
/// </summary>
public class Seeker : MonoBehaviour {

	private Path lastPath;

	public Path GetNewPath (Vector3 start, Vector3 end) {
		return new Path(start, end, null);
	}

	public Path StartPath (Path p, OnPathDelegate callback = null, int graphMask = -1) {
		lastPath = p;
		// Built-in levels never call Scan: their graph is made at the first search
		AstarPath astar = AstarPath.active;
		if (astar != null && !astar.scanned) {
			astar.Scan();
		}
		p.Search(astar);
		OnPathDelegate done = callback ?? p.callback;
		if (done != null) {
			done(p);
		}
		return p;
	}

	public bool IsDone () {
		return lastPath == null || lastPath.IsDone();
	}
}
