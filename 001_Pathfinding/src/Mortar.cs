/*
 * Arcing shell with two launch modes. Shoot pushes it with a force scaled from a clamped distance,
 * while ShootNew sets its velocity straight from BallisticVel to land on a target point. Both
 * record team and side for the shrapnel, set the lifetime and tint the shell by team. On first
 * collision Explode fires pooled heavy bullets, one per frame.
 */
using UnityEngine;
using System.Collections;

public class Mortar : MonoBehaviour {

	public Transform m_Schrapnel;
	public Renderer m_Renderer;
	public bool m_amPlayer = true;
	
	private bool m_Active = false;
	private int m_numSchrapnel = 0;
	public Transform m_Transform;
	public Rigidbody m_Rigidbody;
	private int m_teamID;
	private Side m_side;
	
	public AgentMovement owner;
	
	public void Shoot(float dist, int teamID, Side side, AgentMovement who) {
		if(teamID < GameManager.connectionList.Count) {
			
			owner = who;
			name = teamID.ToString();
			
			m_side = side;
			gameObject.layer = LayerMask.NameToLayer(m_side + "_Projectile");
			m_teamID = teamID;
			
			if(m_amPlayer) {
				// Force constraints and lerp results between 2-8
				dist = Mathf.Clamp(dist + 0.25f,2f,8f);
				// Example: dist 5 becomes 5.25, giving a forward force of 1.05 and an upward force
				// of about 0.89.
				m_Rigidbody.AddForce(m_Transform.forward * (dist * 0.2f) + (Vector3.up * (dist * 0.17f)));
				m_numSchrapnel = 10;
				
				Destroy(gameObject,3f);
			} else {
				// Force Contraints and lerp results between 2-8.5
				dist = Mathf.Clamp(dist + 1f,2f,8.5f);
				
				// Example: dist 5 becomes 6 here, so the non-player shell is pushed further than a
				// player shell at the same distance.
				m_Rigidbody.AddForce(m_Transform.forward * (dist * 0.2f) + (Vector3.up * (dist * 0.17f)));
				m_numSchrapnel = 8;
				
				Destroy(gameObject,2.5f);
			}
			
			// Assign color of bullet based on the color of the team
			if(GameManager.connectionList.ContainsKey(teamID)) {
				m_Renderer.material = GameManager.connectionList[teamID].pPlayerProjectiles;
			}
			
		} else {
			Destroy(gameObject);
		} 
	}
	
	public void ShootNew(Vector3 target,float dist, int teamID, Side side, AgentMovement who) {
		if(teamID < GameManager.connectionList.Count) {
			
			owner = who;
			name = teamID.ToString();
			
			m_side = side;
			gameObject.layer = LayerMask.NameToLayer(m_side + "_Projectile");
			m_teamID = teamID;
			
			if(m_amPlayer) {
				m_numSchrapnel = 10;
				Destroy(gameObject,3f);
			} else {
			
				m_numSchrapnel = 8;
				Destroy(gameObject,2.5f);
			}
			
			// Assign color of bullet based on the color of the team
			if(GameManager.connectionList.ContainsKey(teamID)) {
				m_Renderer.material = GameManager.connectionList[teamID].pPlayerProjectiles;
			}
			
			Vector3 predicted = Vector3.zero;
			
			float diff = target.y - m_Transform.position.y;
			// The launch angle changes 6 degrees per unit of height gap. A target 2 units lower
			// gives 33 degrees beyond 16 units, but 57 within, because the near case takes the
			// absolute value.
			if(dist > 16) {
				predicted = BallisticVel(target,45f + (diff * 6f),0);
			} else {
				predicted = BallisticVel(target,45f + Mathf.Abs(diff * 6f),0);
				
			}
			
			m_Rigidbody.velocity = predicted;

		} else {
			Destroy(gameObject);
		} 
	}
	
	private void OnCollisionEnter(Collision col) {
		if(!m_Active) {
			m_Active = true;
			StartCoroutine(Explode());
		}
	}
	
	private IEnumerator Explode() {
		_SoundManager.inst.PlaySFX(SoundEffects.explosion,0.25f);
		
		while(m_numSchrapnel > 0 && m_Schrapnel != null) {
			
			Bullet bo = _PoolManager.inst.SpawnBullet(m_Transform.position,UnityEngine.Random.rotation);
			
			if(bo != null) {
				bo.Fire(m_teamID,m_side,owner,heavy:true);
			}
			
			
			m_numSchrapnel--;
			yield return null;
		}
		
		// Player shells are not removed here; the timed Destroy set in Shoot or ShootNew clears
		// them.
		if(!m_amPlayer) {
			Destroy(this.gameObject);
		}
	}
	
	/// <summary>
	/// Worked case on flat ground with gravity 9.81: a target 10 units away at 45 degrees gives
	/// dir.y 10 and a speed of sqrt(10 × 9.32 / 1), about 9.65, along the 45 degree direction.
	/// </summary>
	private Vector3 BallisticVel(Vector3 target, float angle,float posYoffset) {
	    var dir = target-m_Transform.position;  // get target direction
	    float h = dir.y;                         // get height difference
	    dir.y = 0.0f;                            // remove height
	    float dist = dir.magnitude;              // get horizontal distance
	    float a = (angle * Mathf.Deg2Rad);    // Convert angle to radians
	    dir.y = (dist * Mathf.Tan(a))+posYoffset;                // set dir to the elevation angle
	    // This can turn dist negative when the target is far below. For example, dist 2 and h -4
	    // at 45 degrees give -2, and the square root below then yields NaN.
	    dist += h/Mathf.Tan(a);                  // correct for small height differences
	
	    // Calculate velocity 
	    float vel = Mathf.Sqrt(dist*(Physics.gravity.magnitude*0.95f)/Mathf.Sin(2.0f*a));
	    
	    // Return a NaN Fix of a fraction of direction
		if (float.IsNaN (vel)) { 
			// On NaN the shot uses 0.35 of the unnormalised elevated direction instead of a solved
			// speed.
			return (dir*0.35f); //or some other rough value to fix the problem
					 
		}
		
		return vel * dir.normalized;             // Return vector
	}

}
