// Stand-in for the Unity engine: legacy networking types the game names.
namespace UnityEngine
{
	public enum NetworkDisconnection { LostConnection = 20, Disconnected = 19 }
}
