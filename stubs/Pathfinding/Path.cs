// Stand-in for the A* pathfinding library's path types: Path, NNConstraint and the graph Node.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding {

	/// <summary>
	/// One search from a start point to an end point. vectorPath holds the node positions from the
	/// node nearest the start to the node nearest the end; error and errorLog tell when there is none.
	/// </summary>
	public class Path {
		public Vector3 startPoint;
		public Vector3 endPoint;
		public OnPathDelegate callback;
		public NNConstraint nnConstraint;
		public bool processed;
		public bool error;
		public string errorLog = "";
		public Vector3[] vectorPath;

		private bool done;

		public Path (Vector3 start, Vector3 end, OnPathDelegate callback) {
			Reset(start, end, callback);
		}

		/// <summary>
		/// Makes the path ready to be searched again with new end points.
		/// </summary>
		public void Reset (Vector3 start, Vector3 end, OnPathDelegate callback, bool reset = true) {
			startPoint = start;
			endPoint = end;
			this.callback = callback;
			processed = false;
			error = false;
			errorLog = "";
			vectorPath = null;
			done = false;
		}

		public bool IsDone () {
			return done;
		}

		// A* over the point graph, straight-line distance as cost and as estimate
		internal void Search (AstarPath astar) {
			done = true;
			processed = true;
			Node from = astar != null ? astar.GetNearest(startPoint) : null;
			Node to = astar != null ? astar.GetNearest(endPoint) : null;
			if (from == null || to == null) {
				Fail("No graph nodes: no AstarPath has scanned any NavLink");
				return;
			}

			Dictionary<Node, float> cost = new Dictionary<Node, float>();
			Dictionary<Node, Node> cameFrom = new Dictionary<Node, Node>();
			HashSet<Node> closed = new HashSet<Node>();
			PriorityQueue<Node, float> open = new PriorityQueue<Node, float>();
			cost[from] = 0f;
			open.Enqueue(from, Vector3.Distance(from.position, to.position));

			while (open.TryDequeue(out Node n, out float _)) {
				if (n == to) {
					List<Vector3> points = new List<Vector3>();
					for (Node step = to; step != from; step = cameFrom[step]) {
						points.Add(step.position);
					}
					points.Add(from.position);
					points.Reverse();
					vectorPath = points.ToArray();
					return;
				}
				if (!closed.Add(n)) {
					continue;
				}
				foreach (Node next in n.connections) {
					float c = cost[n] + Vector3.Distance(n.position, next.position);
					if (cost.TryGetValue(next, out float old) && old <= c) {
						continue;
					}
					cost[next] = c;
					cameFrom[next] = n;
					open.Enqueue(next, c + Vector3.Distance(next.position, to.position));
				}
			}
			Fail("No route from " + from.position + " to " + to.position);
		}

		private void Fail (string message) {
			error = true;
			errorLog = message;
		}
	}

	/// <summary>
	/// Limits on which node counts as nearest; None puts no limit, which is all this graph does.
	/// </summary>
	public class NNConstraint {
		public static NNConstraint None { get; } = new NNConstraint();
	}

	/// <summary>
	/// A graph point and the points one tile away from it.
	/// </summary>
	public class Node {
		public Vector3 position;
		public List<Node> connections = new List<Node>();
	}
}
