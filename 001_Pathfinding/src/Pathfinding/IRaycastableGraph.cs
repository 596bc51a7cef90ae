/*
 * Graphs that support line checks; the overloads add a Node hint and GraphHitInfo output.
 */
using UnityEngine;

namespace Pathfinding {
	public interface IRaycastableGraph {
		bool Linecast (Vector3 start, Vector3 end);
		bool Linecast ( Vector3 start, Vector3 end, Node hint );
		bool Linecast ( Vector3 start, Vector3 end, Node hint, out GraphHitInfo hit );
	}
}
