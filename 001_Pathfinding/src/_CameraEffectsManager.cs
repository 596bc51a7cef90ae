/*
 * Adds an AntialiasingAsPostEffect component to this object on start.
 */
using UnityEngine;

public class _CameraEffectsManager : MonoBehaviour {

	void Start () {
	    this.gameObject.AddComponent<AntialiasingAsPostEffect>();
	}

}
