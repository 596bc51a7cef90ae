namespace Pathfinding {
	/** Determines which direction to use for raycasting */
	public enum RayDirection {
		/** Raycast in the up direction */
		Up,
		/** Raycast in the Down direction */
		Down,
		/** Raycast in both directions */
		Both
	}
}
