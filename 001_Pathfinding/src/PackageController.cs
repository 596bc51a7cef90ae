/*
 * Runs a bonus pickup that destroys itself after its lifetime, starting its particle stream after
 * one second. The first TeamA-layer Player collider to touch it awards the bonus, bumps the
 * matching stat counter, checks achievements and destroys the box. OnDestroy then frees the spawn
 * slot passed to Setup.
 */
using System.Collections;
using UnityEngine;

public class PackageController : MonoBehaviour {
public PackageTypes type;
public ParticleEmitter stream;
bool pickedup = false;
int location = 99;

public void Setup( int loc, float life)
{
	location = loc;
	pickedup = false;
	Destroy( gameObject, life );
	StartCoroutine( SetParticles() );
}

IEnumerator SetParticles()
{
	if ( stream != null )
	{
		yield return new WaitForSeconds(1);
		stream.emit = true;
	}
}

public void AmReady()
{
}

void OnTriggerEnter(Collider trigger)
{
	if ( trigger.CompareTag("Player") ) DoPackage(trigger);
}
void OnTriggerStay(Collider trigger)
{
	// Stay and Exit also route here, so a contact missed on enter can still collect the box;
	// DoPackage checks the tag itself.
	DoPackage(trigger);
}
void OnTriggerExit(Collider trigger)
{
	DoPackage(trigger);
}
void DoPackage( Collider trigger )
{
	// Guards against the Enter, Stay and Exit callbacks awarding the bonus more than once before
	// destruction completes.
	if ( pickedup ) return;
	if ( trigger.CompareTag("Player") && trigger.gameObject.layer == LayerMask.NameToLayer("TeamA"))
	{
		pickedup = true;
		Go.killAllTweensWithTarget( transform );
		_PackageManager.inst.AddBonus( (int) type );
		switch ( type )
		{
			case PackageTypes.Destroy:
				GameManager.settings.stat_bonus_destroy += 1;
				break;
			case PackageTypes.Freeze:
				GameManager.settings.stat_bonus_freeze += 1;
				break;
			case PackageTypes.Health:
				GameManager.settings.stat_bonus_heal += 1;
				break;
		}
		Level.inst.CheckPackageAchievements();
		if ( stream )
		{
			stream.transform.parent = null;	// detach the stream from the box to let it linger and die off.
			stream.emit = false;
		}
		Destroy(gameObject);
	} 
}
void OnDestroy()
{
	// 99 means no slot was assigned; otherwise the slot is marked free.
	if ( location < 99 ) Level.inst.bonusOccupied[location] = false;
	pickedup = false;
}
}
