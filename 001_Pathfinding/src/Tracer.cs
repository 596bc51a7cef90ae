/*
 * Trail-leaving projectile that, unlike the pooled Bullet, is instantiated and destroyed. Fire
 * pushes it once along its forward axis and schedules destruction after m_life plus up to one
 * second. It gives both the body and the trail the team's projectile material.
 */
using UnityEngine;

/// <summary>
/// Team-colored projectile with a trail.
/// </summary>
public class Tracer : MonoBehaviour {

	public Renderer m_Renderer;
	public bool m_amPlayer = false;
	public float m_speed = 5f;
	public float m_life = 2f;
	
	private int m_teamID = 0;
	public AgentMovement owner;

	public TrailRenderer m_trail;
	
	public void Fire(int teamID,Side side,AgentMovement who) {
		if(teamID < GameManager.connectionList.Count) {
			
			owner = who;
			name = teamID.ToString() ;
			m_teamID = teamID;
			
			gameObject.layer = LayerMask.NameToLayer(side + "_Projectile");
			GetComponent<Rigidbody>().AddForce(transform.forward * m_speed);
			Destroy(gameObject,m_life + UnityEngine.Random.Range(0f,1f));
			
			// Assign color of bullet based on the color of the team
			if(GameManager.connectionList.ContainsKey(teamID)) {
				m_Renderer.material = GameManager.connectionList[teamID].pPlayerProjectiles;
				m_trail.material = GameManager.connectionList[teamID].pPlayerProjectiles;
			}
			
		} else {
			D.Log(" TEAMID is less than CONNECTIONLIST : " + teamID + " - "+ GameManager.connectionList.Count);
			// An unknown team id destroys the tracer at once instead of firing it.
			Destroy(gameObject);
		}
	}
	
	public void Die() {
		Destroy(gameObject);
	}

	public AgentMovement GetOwner() {
		return owner;
	}
}
