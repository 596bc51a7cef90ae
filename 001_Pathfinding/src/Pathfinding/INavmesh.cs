/*
 * Navmesh graphs expose their Int3 vertex array and BBTree as read-write properties.
 */
using UnityEngine;

namespace Pathfinding {
	/** Common interface for a navmesh type graph */
	public interface INavmesh {
		Int3[] vertices { get; set; }
		
		BBTree bbTree { get; set; }
	}
}
