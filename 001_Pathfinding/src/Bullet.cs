/*
 * Pooled projectile. Fire revives it from the pool, sets its mass for a normal or heavy shot,
 * gives it one push along its forward axis, tints it by team and schedules Die. Die stops the body
 * and hands it back to _PoolManager.
 */
using UnityEngine;

/// <summary>
/// Primary projectile for Agent attacks.
/// </summary>
public class Bullet : MonoBehaviour,IProjectile {
	// Set this bullet color when it spawns
	
	public Renderer m_Renderer;
	public bool m_amPlayer = false;
	public float m_speed = 5f;
	public float m_life = 2f;
	
	public AgentMovement owner;

	public Rigidbody _rigidbody;
	
	public void Fire(int teamID,Side side,AgentMovement who,bool heavy) {
		if(teamID < GameManager.connectionList.Count) {
			SetHeavy(heavy);
			gameObject.SetActive(true);
			owner = who;
			m_amPlayer = who.m_amPlayer;
			name = teamID.ToString();
			gameObject.layer = LayerMask.NameToLayer(side + "_Projectile");
			// A single default-mode force with m_speed 5, so a light bullet of mass 0.01 gains 7.5
			// times the velocity of a heavy one of mass 0.075.
			GetComponent<Rigidbody>().AddForce(transform.forward * m_speed);
			Invoke("Die",m_life + Random.Range(0f,1f));
			// Assign color of bullet based on the color of the team
			if(GameManager.connectionList.ContainsKey(teamID)) {
				m_Renderer.material = GameManager.connectionList[teamID].pPlayerProjectiles;
			}
			
		} else {
			D.Log(" TEAMID is less than CONNECTIONLIST : " + teamID + " - "+ GameManager.connectionList.Count);
			_PoolManager.inst.DespawnBullet(this);
		}
	}
	
	private void SetHeavy(bool heavy) {
		if(heavy) {
			_rigidbody.mass = 0.075f;
			_rigidbody.drag = 0.075f;
		} else {
			_rigidbody.mass = 0.01f;
			_rigidbody.drag = 0.0f;
		}
	}
	
	public void Die() {
		// Velocity is cleared so a reused bullet does not keep the momentum of its last shot.
		_rigidbody.velocity = Vector3.zero;
		_rigidbody.angularVelocity = Vector3.zero;
		_rigidbody.Sleep();
		_PoolManager.inst.DespawnBullet(this);
	}

	public AgentMovement GetOwner() {
		return owner;
	}
}
