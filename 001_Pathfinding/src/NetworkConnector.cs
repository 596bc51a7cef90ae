/*
 * Gives each player one Photon-instantiated connector that carries the player id in its
 * instantiation data. On spawn it names itself, links into GameManager.connectionList and joins
 * Level.inst.networkConnectors. Update does nothing until that has set amReady. The owning copy
 * recomputes its player's score and wave-wait flag every frame and broadcasts lives, resources,
 * score and kill counts to other clients once a second through UpdateMe. Receiving copies write
 * those values into the shared level and connection tables.
 */
using UnityEngine;

public class NetworkConnector : Photon.MonoBehaviour {
	public PhotonView pv;
	private bool amReady = false;
	private bool amWaiting = false;

	/// <summary>
	/// 99 marks the id as unassigned until instantiation data arrives.
	/// </summary>
	private int playerID = 99;
	private float nextUpdate = 0;
	private double lastUpdate = 0;

void OnPhotonInstantiate(PhotonMessageInfo info)
{
	if ( photonView.instantiationData != null ){
		// The first instantiation-data element is expected to be the boxed int player id.
		playerID = (int) photonView.instantiationData[0];
		if ( GameManager.connectionList.ContainsKey( playerID ))
		{
			if ( pv.isMine )
			{
				if ( PhotonNetwork.isMasterClient ) {
					if ( GameManager.connectionList[playerID].pAI ) {
						name = "_NetworkConnector_Me "+playerID+" (Server AI)";
					} else {
						name = "_NetworkConnector_Me "+playerID+" (Server REAL)";
					}
				} else {
					name = "_NetworkConnector_Me "+playerID+" (Client)";
				}
			}
			else
			{
				if ( PhotonNetwork.isMasterClient ) {
					name = "_NetworkConnector_Them (Client)";
				} else {
					name = "_NetworkConnector_Them (Server)";
				}
			}
			GameManager.connectionList[playerID].pConnector = gameObject;
		} else {
			Debug.Log("*** No Player Connection found matching KEY #"+playerID);
		}
	} else {
		Debug.Log("*** No Network Instantiation Data Found!");
	}

	// The connector is added to the level list even when no matching connection was found.
	Level.inst.networkConnectors.Add( gameObject );

	amReady = true;
}

void Update()
{
	if ( amReady && GameManager.GameState != State.Options ) {
		if ( pv.isMine ) {
			if ( GameManager.connectionList.ContainsKey( playerID ))
			{
				if ( GameManager.connectionList[playerID].pAI ){
					// AI players never hold the wave; a human holds it while any agent updates are
					// queued.
					amWaiting = Level.inst.waitForWaveToStart[playerID] = false;
				} else {
					amWaiting = Level.inst.waitForWaveToStart[playerID] = Level.inst.agentUpdates.Count > 0;
				}
				Level.inst.CalculateScore(playerID);
				GameManager.connectionList[playerID].pScore = GameManager.score[playerID];
				GameManager.connectionList[playerID].pLives = Level.inst.lives[playerID];

				// The broadcast is throttled to one per second and only sent while online.
				if ( nextUpdate < Time.time && _NetworkManager.inst.IsOnline() ) {
					nextUpdate = Time.time+1;
					pv.RPC("UpdateMe", PhotonTargets.Others, 
						playerID,
						amWaiting,
						Level.inst.lives[playerID],
						Mathf.Clamp(Level.inst.resources[playerID],0,999999999),
						GameManager.score[playerID],
						GameManager.connectionList[playerID].pEnemiesKilled,
						GameManager.connectionList[playerID].pAgentsKilled,
						GameManager.connectionList[playerID].pAgentsKilledSum,
						GameManager.connectionList[playerID].pPlayersLost
					);
				}
			}
			// we dont own this object! get values from the player! (UpdateMe keeps its wave-wait flag)
		}
	}
}

[RPC]
void UpdateMe( int pID, bool waiting, int lives, int cubes, int score, 
	int kills, int akills, int akillsum, int lost,
	PhotonMessageInfo info )
{
	// Messages for another connector's id, an unknown player, or arriving with no level loaded are
	// ignored.
	if ( pID != playerID || !GameManager.connectionList.ContainsKey( pID ) || Level.inst == null ) return;
	lastUpdate = info.timestamp;
	Level.inst.waitForWaveToStart[pID] = waiting;
	// Lives and score are stored both in the level and in the connection entry so either table
	// reads the same value.
	GameManager.connectionList[pID].pLives = Level.inst.lives[pID] = lives;
	Level.inst.resources[pID] = Mathf.Clamp(cubes, 0, 999999999);
	GameManager.connectionList[pID].pScore = GameManager.score[pID] = score;
	GameManager.connectionList[pID].pEnemiesKilled = kills;
	GameManager.connectionList[pID].pAgentsKilled = akills;
	GameManager.connectionList[pID].pAgentsKilledSum = akillsum;
	GameManager.connectionList[pID].pPlayersLost = lost;
	if ( Level.inst != null ) {
		Level.inst.CalculateScore(pID);
	}
}

void OnDestroy()
{
	D.Log("Killing NetworkConnector: "+name);
}
}
