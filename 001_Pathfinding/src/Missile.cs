/*
 * Homing projectile whose entry point is SetTarget, which stores team, side and target and then
 * runs the private Fire setup. Each frame it flies forward with rising speed, steers at its
 * target, and falls back to Retarget when the target is gone. A collision, or Retarget finding
 * overlaps but no close pivot, starts Explode once, guarded by m_Active. Explode sprays pooled
 * heavy bullets and then removes the missile.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Missle is a self guided projectile that moves forward. if it sees an enemy in close proximity,it will
/// target that target and follow it, if it hits something or the target goes out of range, it explodes,
///  
/// </summary>

public class Missile : MonoBehaviour {
	
	public Renderer m_Renderer;

	public bool m_amPlayer = false;
	public LayerMask m_enemyMask = -1;
	public Transform m_Schrapnel;
	public float m_RotationSpeed = 2f;
	public float m_Speed = 3f;
	
	
	/// <summary>
	/// Starting speed, which Update lerps toward m_Speed.
	/// </summary>
	private float m_ActualSpeed = 0.5f;
	private bool m_Active = false;
	private bool m_Retargeting = false;
	private int m_numSchrapnel = 0;
	private bool m_haveTarget = false;
	public Transform m_Transform;
	public Transform m_Target;
	private Quaternion m_LookDirection;
	public ParticleEmitter m_Smoke;
	private bool m_Ready = false;
	private int m_teamID = 0;
	private Side m_side;
	
	public AgentMovement owner;
	
	private void Fire(int teamID,Side side,AgentMovement who) {
		// Make sure network is synced
		if(teamID < GameManager.connectionList.Count) {
			
			owner = who;
			
			m_Transform = transform;
			gameObject.layer = LayerMask.NameToLayer(side + "_Projectile");
			if(m_amPlayer) {
				Destroy(gameObject,4f);
				m_numSchrapnel = 8;
				
			} else {
				Destroy(gameObject,4f);
				m_numSchrapnel = 8;
				
			}
			
			// Assign color of bullet based on the color of the team
			if(GameManager.connectionList.ContainsKey(teamID)) {
				m_Renderer.material = GameManager.connectionList[teamID].pPlayerProjectiles;
			}
			
			// Set the smoke rate to 1/4 if game settings specify Lo dropFX
			if(GameManager.settings.opt_dropFX_Active) {
				m_Smoke.minEmission /= 4f;
				m_Smoke.maxEmission /= 4f;
				m_Smoke.minEnergy /= 4f;
				m_Smoke.maxEnergy /= 4f;
			}
			
			// Setup missile to know which enemies to target
			m_enemyMask = _NetworkManager.inst.enemyMasks[teamID];
			
			
			// Update stays idle until this flag is set. The m_enemyMask taken just above from the
			// per-team masks is what Retarget's OverlapSphere filters on.
			m_Ready = true;
		} else {
			Destroy(gameObject);
		}
	}
	
	private void Update() {
		if(!m_Ready) return;
		
		
		// With m_RotationSpeed 2 at 60 fps, the first frame moves speed from 0.5 toward 3 to about
		// 0.58. The upward drift is half the remaining gap, so the climb fades as the missile
		// reaches full speed.
		m_Transform.Translate(Vector3.forward * Time.deltaTime * m_ActualSpeed );
		// Ramp up speed
		m_ActualSpeed = Mathf.Lerp(m_ActualSpeed,m_Speed,Time.deltaTime * m_RotationSpeed);
	
		// Drift upwards while speeding up
		m_Transform.Translate(Vector3.up * Time.deltaTime * (m_Speed - m_ActualSpeed) * 0.5f);
		
		
		// Without a target ever set it only flies straight and never retargets.
		if(!m_haveTarget) {
			return;
		}
		
		// If we have a target, rotate towards target
		if(m_Target != null && !m_Active) {
			// Aims a quarter unit above the target's pivot. Once m_Active is set, steering stops
			// and Update falls through to Retarget every frame until the object is destroyed.
			m_LookDirection = Quaternion.LookRotation((m_Target.position + new Vector3(0f,0.25f,0f))-m_Transform.position);
			if(m_LookDirection != Quaternion.identity) {
				m_Transform.rotation = Quaternion.Lerp(m_Transform.rotation,m_LookDirection,Time.deltaTime * m_RotationSpeed);
			}
		} else {
			// Reset if I lost sight of my target
			Retarget();
		}
	}
	
	public void SetTarget(Transform target,int teamID,Side side,AgentMovement who) {
		
		owner = who;
		name = teamID.ToString();
		m_teamID = teamID;
		m_side = side;
		m_Target = target;
		m_haveTarget = true;
		Fire(teamID,m_side,owner);
	}
	
	private void Retarget() {
		if(!m_Retargeting) {
			m_Retargeting = true;
			if(Level.inst.agentUpdates.Count > 0) {
				// Only enemy-mask colliders within 10 units are found. With no hits the target
				// stays null, and Retarget runs again next frame.
				Collider[] hits = Physics.OverlapSphere(m_Transform.position,10f,m_enemyMask);
				if(hits.Length > 0) {
					float dist = 999f;
					Transform md = null;
					Collider hit = null;
					for(int i = 0;i < hits.Length;i ++) {
						hit = hits[i];
						float d = Vector3.Distance(hit.transform.position,m_Transform.position);
						// Picks the nearest hit by transform position, so a collider whose pivot
						// lies 10 or more units away is skipped.
						if(d < dist && d < 10f) {
							dist = d;
							md = hit.transform;
						}	
					}
					// md stays null only when colliders overlapped but none had its pivot within
					// 10 units, and that is the only case where Retarget explodes.
					if(md) {
						m_Target = md;
					} else {
						// Missle is in active, no targets left, it should blow up now
						// BUT only do it once, a second is slighlty too late
						if(!m_Active) {
							m_Active = true;
							StartCoroutine(Explode());
						}
					}
				}
				
			}
			m_Retargeting = false;
		}
	}
	

	private void OnCollisionEnter(Collision col) {
		if(!m_Active) {
			m_Active = true;
			if(!col.gameObject.CompareTag("Level")) {
				// Hitting anything not tagged Level lowers the shrapnel count from 8 to 5.
				m_numSchrapnel = 5;
			}
			
			StartCoroutine(Explode());
		}
	}
	
	private IEnumerator Explode() {
		_SoundManager.inst.PlaySFX(SoundEffects.explosion,0.15f);
		
		// Detach smoke, so we can watch it go without the missle
		if(m_Smoke != null) {
			m_Smoke.emit = false;
			// Unparenting keeps the smoke trail alive after the missile object is destroyed.
			m_Smoke.transform.parent = null;
		}
		// A count of 8 fires eight bullets and 5 fires five, all within this one frame.
		while(m_numSchrapnel > 0 && m_Schrapnel != null) {
			Bullet b = _PoolManager.inst.SpawnBullet(m_Transform.position,UnityEngine.Random.rotation);
			if(b != null) {
				b.Fire(m_teamID,m_side,owner,heavy:true);
			}
			
			m_numSchrapnel--;
		}
		yield return null;

		Destroy(this.gameObject);
	}

	public AgentMovement GetOwner() {
		return owner;
	}
}
