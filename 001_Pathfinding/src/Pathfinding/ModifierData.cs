using System;
using System.Collections.Generic;

namespace Pathfinding {
	/** Determines which data in a path gets modified by a path modifier */
	[Flags]
	public enum ModifierData
	{
		/** All data fields available */
		All             = -1,
		/** The list of nodes from the Path.path list might be modified */
		StrictNodePath 		= (1 << 0),
		/** The nodes of the path might be modified */
		NodePath 			= (1 << 1),
		/** The positions for the path might be modified */
		StrictVectorPath 	= (1 << 2),
		/** The vectorPath might be modified */
		VectorPath 			= (1 << 3),
		/** The original path data might be modified. E.g the exact start and end points.
		 * With this value (or the '+' versions if needed) the output will never be immediately overriden.
		 */
		Original			= (1 << 4),
		/** No data */
		None            = 0,
	 
		/** List of path nodes might be modified. \see StrictNodePath \see NodePath */
		Nodes			= StrictNodePath | NodePath,
		/** List of all points in the path might be modified. \see StrictVectorPath \see VectorPath */
		Vector			= StrictVectorPath | VectorPath,
	};
}
