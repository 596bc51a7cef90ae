using UnityEngine;

public class _CameraEffectsManager : MonoBehaviour {

	void Start () {
	    AntialiasingAsPostEffect aapfx = this.gameObject.AddComponent<AntialiasingAsPostEffect>() as AntialiasingAsPostEffect;
	}

}
