/*
 * Base serialization contract that ISerializableGraph extends: each object writes and reads its
 * own settings through an AstarSerializer.
 */
namespace Pathfinding {
	public interface ISerializableObject {
		/** Serialize object fields.
		 * Called before DeSerializeSettings
		*/
		void SerializeSettings (AstarSerializer serializer);
		
		/** Called to serialize node references.
		 * Called after DeSerializeSettings and after DeSerializeNodeLinks
		*/
		void DeSerializeSettings (AstarSerializer serializer);
	}
}
