using UnityEngine;

namespace Pathfinding {
	/** Serialization interface to serialize NavGraphs.
	 * This interface is used to serialize settings related to the graph in the graph inspector.
	 * If you wish to serialize things such as the graph's nodes, see ISerializableGraph.
	 * 
	 * This interface is only used when graphs are serialized with Unity3D's serializers (see AstarSerializer.OpenSerialize).
	 * 
	 * \see AstarExtraSerializer.fullGraphSerializeMethods
	 */
	public interface ISerializableGraphEditor {
		
		/** Serializes settings which are displayed in the GraphEditor.
		 * This is called when the Serialize method is called.
		 * 
		 * See AstarExtraSerializer.fullGraphSerializeMethods for a more thorough example.
		 * 
		 * \snippet AstarExtensions.cs SerializeSettings
		 **/
		void SerializeSettings (NavGraph target, AstarSerializer serializer);
		
		/** Deserializes settings which are displayed in the GraphEditor.
		 * This is called when the Deserialize method is called.
		 * 
		 * See AstarExtraSerializer.fullGraphSerializeMethods for a more thorough example.
		 * 
		 * \snippet AstarExtensions.cs DeSerializeSettings
		 */
		void DeSerializeSettings (NavGraph target, AstarSerializer serializer);
	}
}
