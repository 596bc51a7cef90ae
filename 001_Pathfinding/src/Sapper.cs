/*
 * Short-lived charge that hops up and then bursts into shrapnel. Fire records team and side, adds
 * a small upward force and starts Explode. Explode waits 0.2 seconds, fires one pooled heavy
 * bullet per frame for 10 frames, then destroys the object. m_Schrapnel is only tested for null,
 * since the bullets come from _PoolManager.
 */
using UnityEngine;
using System.Collections;

public class Sapper : MonoBehaviour {

	public Transform m_Schrapnel;
	public bool m_amPlayer = true;
	private int m_numSchrapnel = 0;
	
	private int m_teamID = 0;
	private Side m_side;
	private Transform m_Transform;
	public AgentMovement owner;
	
	public void Fire(int teamID,Side side,AgentMovement who) {
		if(teamID < GameManager.connectionList.Count) {

			m_Transform = transform;
			
			owner = who;
			name = teamID.ToString();
			m_teamID = teamID;
			m_side = side;
			
			
			gameObject.layer = LayerMask.NameToLayer(m_side + "_Projectile");
			
			GetComponent<Rigidbody>().AddForce(Vector3.up * 2f);
			
			m_numSchrapnel = 10;
			
			StartCoroutine(Explode());
			
		} else {
			D.Log("Problem with " + name);
			Destroy(gameObject);
		}
	}
	
	private IEnumerator Explode() {
		yield return new WaitForSeconds(0.2f);
		while(m_numSchrapnel > 0 && m_Schrapnel != null) {
			
			Bullet bo = _PoolManager.inst.SpawnBullet(m_Transform.position,UnityEngine.Random.rotation);
			if(bo != null) {
				bo.Fire(m_teamID,m_side,owner,heavy:true);
			}
			
			m_numSchrapnel--;
			yield return null;
		}
		
		Destroy(this.gameObject);
	}
}
