/*
 * Defines what a graph provides so that funnel-based smoothing can get the corridor around a path.
 * Both methods take two caller-supplied Vector3 lists and write points into them rather than
 * returning new ones. The caller owns those lists and can clear and reuse them between calls.
 */
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

/** All graphs which supports the funnel algorithm (used by the FunnelModifier) must implement this interface.
 * Supporting the funnel algorithm allows getting high quality paths which has been post processed to make
 * then look nice. It also allows getting the exact positions of the nodes for movement scripts which need that.
 *
 * \see FunnelModifier 
 * \astarpro
*/
public interface IFunnelGraph {
	
	/** This method should add funnel data for the specified part of the path \a path
	 * to the input lists left and right. The result should be such that the two lists create a funnel like this:
	 *
	 * \code
	 *  \\                 /
	 *   \\               /
	 *    \\             /
	 *     \\           /
	 *      \\         /
	 *       \\       /
	 *        \\     /      <--- Proper funnel shape
	 *         \\   /
	 *          \\ /
	 *           \/
	 * -------------------
	 * 
	 *  ---//-----/-------
	 *     //     /       <--- Not proper funnel shapes
	 *    //     /
	 *   //     /
	 *  //     /
	 *  ---/---/
	 *   --/--/
	 *     \\ /
	 *       \
	 * -------------------
	 * \endcode
	 * 
	 * The funnel is used in the Simple Stupid Funnel Algorithm used by the FunnelModifier which is an algorithm used to
	 * simplify a path while keeping the path optimal.
	 * 
	 * \param path The path to get corridor data for
	 * \param sIndex The start of the part of the path to get corridor data for. The following code
	 * should work for all implementations of the IFunnelGraph interface.
	 * \code
	 * // Assuming the "graph" variable is set
	 * // Get funnel data for the whole path
	 * graph.BuildFunnelCorridor (path.path, 0, path.path.Length-1, left, right);
	 * \endcode
	 * 
	 * However since this is an interface the actual graph implementation may support getting
	 * funnel data for a subpart of a path. So setting \a sIndex and \a eIndex to values other than
	 * the start and end of the path may work for some graph types, but could give undefined
	 * behaviour for others.
	 * 
	 * To determine what kind of paths the graph you are using supports read about each specific
	 * graph type.
	 * 
	 * \param eIndex The end of the part of the part of the path to get corridor data for
	 * \see start
	 * \param left This list will be filled with points along the left side of the path.
	 * \param right This list will be filled with points along the right side of the path.
	 * 
	 */
	void BuildFunnelCorridor(Node[] path, int sIndex, int eIndex, List<Vector3> left, List<Vector3> right);
	
	/// <summary>
	/// Takes two path nodes and the same left and right lists as BuildFunnelCorridor, so an
	/// implementation can write the points for one pair of nodes into the lists the corridor is
	/// built in.
	/// </summary>
	void AddPortal(Node n1, Node n2, List<Vector3> left, List<Vector3> right);
}
