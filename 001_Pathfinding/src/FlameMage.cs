/*
 * Keeps a flame emitter always burning and only changes its strength. Fire(true) gives a dense
 * forward jet, Fire(false) a faint idle flicker, and only TurnOff stops emission.
 */
using UnityEngine;

public class FlameMage : MonoBehaviour {

	public ParticleEmitter m_flame;
	
	void Awake() {
		m_flame.emit = true;
		Fire(false);
	}
	
	public void Fire(bool state) {
		if(m_flame != null) {
			if(state) {
				m_flame.minEmission = 30f;
				m_flame.maxEmission = 40f;
				m_flame.localVelocity = new Vector3(0f,0f,2f);
				m_flame.rndVelocity = new Vector3(.4f,.4f,.4f);
			} else {
				m_flame.minEmission = 5f;
				m_flame.maxEmission = 10f;
				m_flame.localVelocity = new Vector3(0f,0f,.2f);
				m_flame.rndVelocity = Vector3.zero;
			}
		}
	}
	
	public void TurnOff() {
		if(m_flame != null)
			m_flame.emit = false;
	}

}
