/*
 * Reuses bullet and blood objects through two queues. The Spawn methods take a parked object and
 * move it into place, instantiating a new one only when the queue is empty. The Despawn methods
 * park objects back in the queue. The count fields record the current queue size and its peak.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class _PoolManager : MonoBehaviour {
	public static _PoolManager							inst;
	
	public Bullet										_bullet;
	public Transform									_blood;
	
	Queue<Bullet>										queueBullets								= new Queue<Bullet>();
	Queue<Transform>									queueBlood									= new Queue<Transform>();
	
	public int											bulletCount;
	public int											maxBulletCount;
	public int											bloodCount;
	public int											maxBloodCount;

	private void Awake() {
		inst											= this;
	}
	
	public Bullet SpawnBullet ( Vector3 pos, Quaternion rot ) {
		
		if ( queueBullets.Count == 0 ) {
			Bullet newBullet							= ( Bullet ) GameObject.Instantiate( _bullet, pos, rot );
			newBullet.gameObject.SetActive( true );
			return newBullet;
		}
		
		Bullet obj										= queueBullets.Dequeue();
		// Skips queued bullets that were destroyed elsewhere; if every entry was, null is
		// returned.
		while ( obj == null && queueBullets.Count > 0 ) {
			obj											= queueBullets.Dequeue();
		}
		
		if ( obj != null ) {
			obj.transform.position						= pos;
			obj.transform.rotation						= rot;
				
			obj.gameObject.SetActive( true );
		
			return obj;
		} else {
			return null;	
		}
	}
	
	public void DespawnBullet ( Bullet b ) {
		
		// A bullet is parked only while fewer than 150 are queued and it is not already in the
		// queue; any other live one is destroyed.
		if ( queueBullets.Count < 150 && b != null && !queueBullets.Contains( b ) ) {
			b.gameObject.SetActive( false );
			// Parked below the level and deactivated until the next spawn.
			b.transform.position						= new Vector3( 0, -10, 0 );
			queueBullets.Enqueue( b );
		} else if ( b != null ) {
			Bullet.Destroy( b.gameObject );	
		}
		
		bulletCount										= queueBullets.Count;
		
		if ( bulletCount > maxBulletCount ) {
			maxBulletCount								= bulletCount;
		}		
	}
	
	public Transform SpawnBlood ( Vector3 pos, int color ) {
		if ( queueBlood.Count == 0 ) {
			Transform newBlood							= ( Transform ) GameObject.Instantiate( _blood, pos, Quaternion.identity );
			// SetColor is sent to the object's components on both new and reused blood.
			newBlood.SendMessage( "SetColor", color );
			return newBlood;
		}
			
		Transform obj									= queueBlood.Dequeue();
		
		obj.position									= pos;
		obj.rotation									= Quaternion.identity;
		
		obj.SendMessage( "SetColor", color );
		
		return obj;
	}
	
	public void DespawnBlood ( Transform b ) {
		// Blood is moved out of view rather than deactivated; there is no size cap, only a
		// duplicate check.
		b.position										= new Vector3( 0, -10, 0 );
		if ( !queueBlood.Contains( b ) ) {
			queueBlood.Enqueue( b );
		}
		
		bloodCount										= queueBlood.Count;
		if ( bloodCount > maxBloodCount ) {
			maxBloodCount								= bloodCount;
		}
	}
}
