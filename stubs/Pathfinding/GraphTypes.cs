// Stand-in for the A* pathfinding library's types that the kept interface files only name (no members used).
namespace Pathfinding {
	public struct Int3 { }

	public struct GraphHitInfo { }

	public class BBTree { }

	public class NavGraph { }

	public class AstarSerializer { }

	public class GraphUpdateObject { }
}
