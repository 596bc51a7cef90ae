using UnityEngine;

namespace Pathfinding {
	/** Serialization interface to serialize NavGraphs.
	 * This interface is used to serialize NavGraphs in such a way that the same files can be deserialized on all versions of Unity.
	 * This is recommended if you wish to be able to do multiplayer with clients running different Unity versions.
	 * 
	 * This interface is also used for all graphs in the free version.
	 */
	public interface ISerializableGraph : ISerializableObject {
		
		/** Called for each graph when it is serialized.
		 * Nodes will be serialized before anything else, so if a graph type needs the references to the graphs when it is serializing.
		 * It can do this in this method. 
		 * Since all graphs are serialized after all nodes, it will have all nodes correctly serialized with references (see AstarSerializer).
		 * 
		 * \snippet AstarExtensions.cs SerializeNodes
		 */
		 void SerializeNodes (Node[] nodes, AstarSerializer serializer);
		
		/** Called for each graph when it is deserialized.
		 * The same as SerializeNodes, but called on deserialization
		 * \snippet AstarExtensions.cs DeSerializeNodes
		 */
		 void DeSerializeNodes (Node[] nodes, AstarSerializer serializer);
		
		/** Should create the specified number of nodes.
		 * This is called when deserializing the graph.
		 * 
		 * See AstarExtensions.cs in the Examples folder for an example.
		 * \snippet AstarExtensions.cs CreateNodes
		 */
		Node[] CreateNodes (int num);
	}
}
