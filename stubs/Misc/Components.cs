// Stand-in for outside components that only sit on objects here: the network rigidbody smoother and the camera antialiasing image effect.
using UnityEngine;

/// <summary>
/// Smooths a remote copy's rigidbody from the network stream; CarNetworkInit only turns it on and off.
/// </summary>
public class NetworkRigidbody : MonoBehaviour {
}

/// <summary>
/// Post-process antialiasing on a camera; nothing is drawn here.
/// </summary>
public class AntialiasingAsPostEffect : MonoBehaviour {
}
