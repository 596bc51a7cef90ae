namespace Pathfinding {
	/** Priorities for how important a node is when trying to find the nearest node.
	 * The path finding system needs to know which node is best when finding a nearest node */
	public enum NearestNodePriority {
		/** Low priority, loses to all other values */
		ReallyLow = 20,
		/** Low priority, loses to all others except ReallyLow */
		Low = 8,
		/** Default priority, loses to High and ReallyHigh */
		Normal = 5,
		/** High priority, loses only to ReallyHigh */
		High = 1,
		/** Highest priority, is never lost to any other nodes */
		ReallyHigh = 0,
	}
}
