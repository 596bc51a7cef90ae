/*
 * Switches a legacy particle emitter on and off, starting switched off; a missing emitter is
 * ignored.
 */
using UnityEngine;

public class Flame : MonoBehaviour {

	public ParticleEmitter m_flame;
	
	void Awake() {
		if(m_flame != null)
			m_flame.emit = false;
	}
	
	public void Fire(bool state) {
		if(m_flame != null) {
			m_flame.emit = state;
				
		}
	}
	


}
