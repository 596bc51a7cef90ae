/*
 * Team-tinted drop that gets no launch force of its own. Fire only sets the team layer, the tint
 * and a lifetime of m_life plus up to one second, which is 2 to 3 seconds by default. An unknown
 * team id destroys it at once.
 */
using UnityEngine;

public class Rain : MonoBehaviour {

	public Renderer m_Renderer;
	public bool m_amPlayer = false;
	public float m_speed = 5f;
	public float m_life = 2f;
	
	public AgentMovement owner;
	
	public void Fire(int teamID,Side side,AgentMovement who) {
		if(teamID < GameManager.connectionList.Count) {
			
			owner = who;
			name = teamID.ToString();
			
			gameObject.layer = LayerMask.NameToLayer(side + "_Projectile");
			Destroy(gameObject,m_life + UnityEngine.Random.Range(0f,1f));
			
			if(GameManager.connectionList.ContainsKey(teamID)) {
				m_Renderer.material = GameManager.connectionList[teamID].pPlayerProjectiles;
			}
			
		} else {
			Destroy(gameObject);
		} 
	}
	
	public AgentMovement GetOwner() {
		return owner;
	}
}
