/*
 * Three collider shapes in the Pathfinding namespace; Sphere is the zero default.
 */
using UnityEngine;

namespace Pathfinding {
	public enum ColliderType {
		Sphere,
		Capsule,
		Ray
	}
}
