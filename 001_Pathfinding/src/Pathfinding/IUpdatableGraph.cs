namespace Pathfinding {
	/** All graphs which can be updated during runtime must implement this interface */
	public interface IUpdatableGraph {
		/** Update the specified area.
		 * All nodes within the bounding box should be updated.
		 * 
		 * \param o Specifies the area to be updated and what should be updated in the area.
		 */
		void UpdateArea ( GraphUpdateObject o );
	}
}
