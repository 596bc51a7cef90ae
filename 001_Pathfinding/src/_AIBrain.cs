/*
 * Drives computer-controlled sides on a timer. Setup must run first, because doUpdate does nothing
 * until it sets m_ready. Each due doUpdate starts doSpawnUnits. For every connection flagged pAI
 * with lives left, that coroutine spawns a unit when resources allow and redirects idle defenders,
 * yielding frames between actions. The location pickers scan Level.inst.placementLocations for
 * entries where IsOccupied(name, 0) is true, choose one by distance or hits, and order the agent
 * there with WalkTo.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class _AIBrain : MonoBehaviour {
	/// <summary>
	/// Seconds between AI turns; Setup overwrites it for the three listed difficulties.
	/// </summary>
	public float 	m_nextMoveStep=1;
	private float 	m_nextMove;

	private bool 	m_ready = false;
	
	public int 		m_playerid=1;

	/// <summary>
	/// Threshold for a 1–10 roll, used for the attack chance in doSpawnUnits and the target choice
	/// in the spawn and alternate pickers.
	/// </summary>
	private int 	m_randomrangemax;
	
	private int 	m_freezercounter=4;

	private int 	m_attackThreshold=7;
	
	public void Setup()
	{

		switch(GameManager.settings.opt_difficulty)
		{
			// Other difficulties keep the inspector step and leave m_randomrangemax at 0, so no
			// defender is sent to attack and the base position is always targeted.
			default:
				break;
			case Difficulty.Chicken:
				m_nextMoveStep 	= 8.0f;
				m_randomrangemax = 2;
				m_freezercounter = 4;
				break;
			case Difficulty.Midcore:
				m_nextMoveStep 	= 5.0f;
				m_randomrangemax = 4;
				m_freezercounter = 8;
				break;
			case Difficulty.Hardcore:
				m_nextMoveStep 	= 3.0f;
				m_randomrangemax = 7;
				m_freezercounter = 16;
				break;
		}
	
		// The first turn comes one full step after Setup.
		m_nextMove 		= Time.time + m_nextMoveStep;
		m_ready 		= true;
	}

	public void doUpdate()
	{
	    if (!m_ready) return;

		// Turns run only in State.Game. The timer is reset before the coroutine starts, so the
		// next frame does not start another.
		if (m_nextMove < Time.time && GameManager.GameState == State.Game)
		{
			m_nextMove = Time.time + m_nextMoveStep;
			StartCoroutine(doSpawnUnits());

		}
	}


	bool spawning = false;
	private IEnumerator doSpawnUnits()
	{
		//adding this so we dont overflow on the base id
		if(spawning) yield break;
		// While this run is yielding, any further run exits at once.
		spawning = true;

		foreach (KeyValuePair<int, ConnectionDetails> cd in GameManager.connectionList) 
		{
			if(cd.Value.pAI && cd.Value.pLives > 0)
			{
				//SPAWN NORMALLY
				if(Level.inst.resources[cd.Value.pIndex] >= Level.inst.units_Players[0].m_cost)
				{

					//Spawn end base
					string tile;
					// Arguments are evaluated left to right, so GetSpawnLocation fills tile
					// through its out parameter before tile is passed on.
					Level.inst.SpawnPlayerAI_Mayhem(GetSpawnLocation(cd.Value.pIndex, out tile), tile, GetPlayerIDToSpawn(cd.Value.pIndex), cd.Value.pIndex);

					// This count raises the index limit in GetPlayerIDToSpawn, so later spawns can
					// pick costlier units.
					cd.Value.pPlayersSpawned ++;
					// Waiting a few frames spreads the spawn work out before the next action.
					yield return null;
					yield return null;
					yield return null;
					yield return null;

					// Each action pushes the next turn back by a full step.
					m_nextMove = Time.time + m_nextMoveStep;
				}

				//Reset defenders ++
				for (int i=0;i<Level.inst.playerUpdates.Count;i++)
				{
					// Only this side's defenders that have no Enemy_Target are redirected.
					if(Level.inst.playerUpdates[i] != null && Level.inst.playerUpdates[i].m_myPlayerID == cd.Value.pIndex 
					   && Level.inst.playerUpdates[i].m_state == AgentState.Defending 
					   && Level.inst.playerUpdates[i].Enemy_Target == null)
					{
					    // Random.Range with ints excludes the maximum, so num is 1 to 10. On
					    // Midcore (4) that is a 4 in 10 chance to attack; on Hardcore (7), the
					    // other 3 in 10 go to GetNewInjuredLocation.
					    int num = Random.Range(1, 11);

					    if (num <= m_randomrangemax)
					    {
					        GetNewAttackLocation(Level.inst.playerUpdates[i]);
					        yield return null;
							yield return null;
							yield return null;

							m_nextMove = Time.time + m_nextMoveStep;
					    }
					    else if (GameManager.settings.opt_difficulty == Difficulty.Hardcore)
					    {
					    	GetNewInjuredLocation(Level.inst.playerUpdates[i]);
							yield return null;
							yield return null;
							yield return null;

							m_nextMove = Time.time + m_nextMoveStep;
						}
					}
				}

			}
		}
		// The flag clears only after every connection has been handled.
		spawning = false;
	}

	public int GetPlayerIDToSpawn(int id)
	{
		int pid = 0;
		
		if(GameManager.connectionList.ContainsKey(id))
		{
			// The loop limit is min(round(spawned / 2), length - 1). For example, 6 spawned with 5
			// unit types gives min(3, 4) = 3, so indexes 0–2 are tried. The loop never breaks, so
			// the highest affordable index wins.
			for (int i=0;i<Mathf.Min(Mathf.RoundToInt(GameManager.connectionList[id].pPlayersSpawned/2f), Level.inst.units_Players.Length-1);i++)
			{
			    if (Level.inst.resources[id] >= Level.inst.units_Players[i].m_cost)
			    {
			    	// Index 3 is swapped for 4 above Midcore and for 2 below Hardcore.
			    	if(i == 3 && GameManager.settings.opt_difficulty > Difficulty.Midcore)
				    {
				    	pid = 4;
				    }
				    else if(i == 3 && GameManager.settings.opt_difficulty < Difficulty.Hardcore)
				    {
				    	pid = 2;
				    }
				    else
				    {
				    	pid = i;
				    }
			    }
			}
		}
		// Returns 0 for an unknown id or when nothing in range is affordable.
		return pid;
	}

	public void ReduceNextMove()
	{
		// Adds time to m_nextMove, delaying the next turn by 2 seconds on Chicken and 1 on
		// Midcore, with no change on Hardcore.
		switch(GameManager.settings.opt_difficulty)
		{
			default:
				break;
			case Difficulty.Chicken:
				m_nextMove += 2;
				break;
			case Difficulty.Midcore:
				m_nextMove += 1;
				break;
			case Difficulty.Hardcore:
				m_nextMove = m_nextMove;
				break;
		}

	}

	//For spawn location
	public Vector3 GetSpawnLocation(int id, out string tile)
	{
		// If no placement qualifies, the method returns Vector3.zero and leaves tile as this
		// default.
		tile = "0_0";
		
		float picked = 999.9f;
		int locationID = -1;
		
		if(GameManager.connectionList.ContainsKey(id))
		{
			Vector3 enemyBase;

			//Logic using the SpawnTower (happens to currently be 1 of the 2 base types)
			SpawnTower st = GameManager.connectionList[id].pBaseTransform.GetComponent<SpawnTower>();
			if(st != null)
			{
			    // Rolls at or above m_randomrangemax aim at pBaseTransform, otherwise at the
			    // tower's current path target. On Hardcore (7) that is 4 in 10; on Chicken (2) it
			    // is 9 in 10.
			    bool targetEndBase = Random.Range(1, 11) >= m_randomrangemax;
			    enemyBase = targetEndBase ? GameManager.connectionList[id].pBaseTransform.position : st.towerPathList[st.GetCurrentTarget()].target.position;
			}
			else
			{
				enemyBase = GameManager.connectionList[id].pBaseTransform.position; 
			}
			
			float dist = 999f;
			for (int j=0;j<Level.inst.placementLocations.Count;j++)
			{			
				if(Level.inst.IsOccupied(Level.inst.placementLocations[j].name,0))
				{
					dist = Vector3.Distance(enemyBase, Level.inst.placementLocations[j].pos);
									
					// Keeps the qualifying placement nearest the chosen point; anything 999.9
					// units or farther away is never picked.
					if (dist < picked)
					{
						locationID = j;
						picked = dist;
					}
				}
			}	
		}
		
		if(locationID > -1)
		{
			tile = Level.inst.placementLocations[locationID].name;
			return Level.inst.placementLocations[locationID].pos;
		}
		else
		{
			Debug.LogError("Cant get AI unit spawn location!");
			return Vector3.zero;
		}
		
	}

	//Dont do it for everyone, dont need to
	public void GetNewAttackLocation(AgentMovement agent)
	{
	    // Hold is set first, so the agent stays in Hold if no spot is found.
	    agent.m_state = AgentState.Hold;
	    for (int i = 0; i < Level.inst.playerUpdates.Count; i++)
	    {
	        AgentMovement a = Level.inst.playerUpdates[i];
	        if (a != null)
	        {
	            float picked = 999.9f;
	            int locationID = -1;

	            // Uses the first opposing Defending agent in list order that has a qualifying
	            // placement within this agent's fireRange, and takes the placement nearest it.
	            if (a.m_side != agent.m_side && a.m_state == AgentState.Defending)
	            {

	                for (int j = 0; j < Level.inst.placementLocations.Count; j++)
	                {
	                    if (Level.inst.IsOccupied(Level.inst.placementLocations[j].name, 0))
	                    {
	                        if (a != null && a.m_hits > 0)
	                        {
	                            float dist = Vector3.Distance(a.m_Transform.position, Level.inst.placementLocations[j].pos);
	                            if (dist < agent.fireRange)
	                            {
	                                if (dist < picked) { locationID = j; picked = dist; }
	                            }
	                        }
	                        else
	                        {
	                            // When that agent has no hits left, the scan over placements ends
	                            // for it.
	                            j = 10000;
	                        }

	                    }
	                }

	                if (locationID > -1)
	                {
	                    agent.WalkTo(Level.inst.placementLocations[locationID].pos, Level.inst.placementLocations[locationID].name);
	                    agent.m_state = AgentState.Walking;
	                    // Stops after the first successful order.
	                    break;
	                }
	            }
	        }
	    }
	}

	public void GetNewInjuredLocation(AgentMovement agent)
	{
	    agent.m_state = AgentState.Hold;
	    for (int i = 0; i < Level.inst.playerUpdates.Count; i++)
	    {
	        AgentMovement a = Level.inst.playerUpdates[i];
	        if (a != null)
	        {
	            float picked = 999.9f;
	            int locationID = -1;

	            if (a.m_side != agent.m_side && a.m_state == AgentState.Defending)
	            {
	                for (int j = 0; j < Level.inst.placementLocations.Count; j++)
	                {
	                    if (Level.inst.IsOccupied(Level.inst.placementLocations[j].name, 0))
	                    {
	                        if (a != null && a.m_hits > 0)
	                        {
	                            float dist = Vector3.Distance(a.m_Transform.position, Level.inst.placementLocations[j].pos);
	                            if (dist < agent.fireRange)
	                            {
	                                // Since a is the same throughout the inner loop, later
	                                // placements compare equal hits, so the first in-range
	                                // placement in list order is kept.
	                                if (a.m_hits < picked) { locationID = j; picked = a.m_hits; }
	                            }
	                        }
	                        else
	                        {
	                            j = 10000;
	                        }

	                    }
	                }

	                if (locationID > -1)
	                {
	                    agent.WalkTo(Level.inst.placementLocations[locationID].pos, Level.inst.placementLocations[locationID].name);
	                    agent.m_state = AgentState.Walking;
	                    break;
	                }
	            }
	        }
	    }
	}

	public void GetNewDefenseLocation(AgentMovement agent)
	{
		// Picks the qualifying placement nearest this agent's own base, looked up by (int)m_side,
		// within 9999.9 units. On failure the agent stays in Hold.
		agent.m_state = AgentState.Hold;
		float picked = 9999.9f;		
		int locationID = -1;
		
		if(GameManager.connectionList.ContainsKey((int)agent.m_side))
		{
			Vector3 baseLocal = GameManager.connectionList[(int)agent.m_side].pBaseTransform.position; 
		
			for (int j=0;j<Level.inst.placementLocations.Count;j++)
			{			
				if(Level.inst.IsOccupied(Level.inst.placementLocations[j].name,0))
				{
					float dist = Vector3.Distance(baseLocal, Level.inst.placementLocations[j].pos);
									
					if (dist < picked)
					{
						locationID = j;
						picked = dist;
					}
				}
			}
		}
		
		if(locationID > -1)
		{
			agent.WalkTo(Level.inst.placementLocations[locationID].pos, Level.inst.placementLocations[locationID].name);
			agent.m_state = AgentState.Walking;
		}
		else
		{
			Debug.LogError("Cant get new AI Defense Location");
		}
	}

	/// <summary>
	/// Works like GetSpawnLocation but uses the agent's side, and its alternative point comes from
	/// Level.inst.baseLocations. It does not set Hold, so on failure the agent's state is
	/// unchanged.
	/// </summary>
	public void GetNewAltLocation(AgentMovement agent)
	{
		float picked = 999.9f;	
		int locationID = -1;

		int id = (int)agent.m_side;
		
		if(GameManager.connectionList.ContainsKey(id))
		{
			Vector3 enemyBase;
			
			//Logic using the SpawnTower (happens to currently be 1 of the 2 base types)
			SpawnTower st = GameManager.connectionList[id].pBaseTransform.GetComponent<SpawnTower>();
			if(st != null)
			{
			    bool targetEndBase = Random.Range(1, 11) >= m_randomrangemax;
			    enemyBase = targetEndBase ? GameManager.connectionList[id].pBaseTransform.position : Level.inst.baseLocations[st.GetCurrentTarget()].position;
			}
			else
			{
				enemyBase = GameManager.connectionList[id].pBaseTransform.position; 
			}
			
			for (int j=0;j<Level.inst.placementLocations.Count;j++)
			{			
				if(Level.inst.IsOccupied(Level.inst.placementLocations[j].name,0))
				{
					float dist = Vector3.Distance(enemyBase, Level.inst.placementLocations[j].pos);
					
					if (dist < picked)
					{
						locationID = j;
						picked = dist;
					}
				}
			}	
		}
		
		if(locationID > -1)
		{
			agent.WalkTo(Level.inst.placementLocations[locationID].pos, Level.inst.placementLocations[locationID].name);
			agent.m_state = AgentState.Walking;
		}
		else
		{
			Debug.LogError("Cant get AI ALternate Spawn Location");
		}

	}


}
