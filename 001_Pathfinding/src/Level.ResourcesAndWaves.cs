/*
 * Tracks each player's cube balance and lives and drives the spawn loops for Defense and Skirmish
 * waves. EarnResources and RemoveLife update arrays indexed by player id, copy the result into the
 * matching GameManager.connectionList entry and local stats, and set a flash value to 1 for that
 * slot. Earnings feed CheckEarnAchievement, which awards every earnings tier reached. The wave
 * coroutines wait for State.Game, then on each frame count down timers, spawn agents and advance
 * waveNumber, calling GetWaveData for each wave. RemoveLife sets spawnCount to 0 when it ends the
 * game, which stops the current wave's spawning.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class Level : Photon.MonoBehaviour {
	// ACTIONS
	public void SpendResources (int id, int amount){
		// There is no floor, so a balance can go below zero. An id outside resources or
		// flashResources is caught and logged instead of throwing.
		try{
			resources[id] -= amount;
			flashResources[id] = 1f;
		}
		catch{
			D.LogError("** ERROR: NO RESOURCE HOLDER FOR " + id);
		}
		
		// Both counters sit outside the try, so they still increase when the resource update
		// failed. stat_bought goes up by one per call, whatever the amount.
		if(id == GameManager.connectionDetails.pIndex){
			GameManager.settings.stat_bought++;
		}
		
		// The ContainsKey check makes ids with no connection entry skip the per-player purchase
		// tally.
		if(GameManager.connectionList.ContainsKey(id)){
			GameManager.connectionList[id].pPlayersBought++;
		}
	}
	
	/// <summary>
	/// In Defense play with LimitedCubes, nothing is credited. Every other combination credits the
	/// amount, doubled first for SuddenDeath in Defense. For example, 5 cubes in Defense
	/// SuddenDeath adds 10 to resources and to stat_earned.
	/// </summary>
	[RPC] public void EarnResources (int id, int amount){
		if(GameManager.settings.opt_playMode != PlayModes.Defense || GameManager.settings.opt_gameMode != GameModes.LimitedCubes){
			if(GameManager.settings.opt_gameMode == GameModes.SuddenDeath && GameManager.settings.opt_playMode == PlayModes.Defense){ amount *= 2; }//Cubes given double in deathmatch

			try{
				// A bad id is caught and logged, as in SpendResources. The stat and connection
				// updates below still run.
				resources[id] += amount;
				flashResources[id] = 1f;
			}
			catch{
				D.LogError("** ERROR: NO RESOURCE HOLDER FOR " + id);
			}
			
			if(id == GameManager.connectionDetails.pIndex){
				// stat_earned receives the already doubled amount, and CheckEarnAchievement reads
				// this running total.
				GameManager.settings.stat_earned += amount;
			}
			
			if(GameManager.connectionList.ContainsKey(id)){
				GameManager.connectionList[id].pCubesEarned += amount;
			}
			
			// This runs after every credit, so a tier is awarded on the same call that pushes the
			// total past its threshold.
			CheckEarnAchievement();
		}
	}
	
	/// <summary>
	/// This overload has the same gate and crediting as the two-argument overload. Its condition
	/// reduces to the same test, not (Defense and LimitedCubes). It also handles the first-kill tip
	/// and spawns a floating value text at pos.
	/// </summary>
	[RPC] public void EarnResources (int id, int amount, Vector3 pos){
		if(GameManager.settings.opt_playMode != PlayModes.Defense || GameManager.settings.opt_playMode == PlayModes.Defense && GameManager.settings.opt_gameMode != GameModes.LimitedCubes){
			if(GameManager.settings.opt_gameMode == GameModes.SuddenDeath && GameManager.settings.opt_playMode == PlayModes.Defense){ amount *= 2; }//Cubes given double in deathmatch

			try{
				resources[id] += amount;
				flashResources[id] = 1f;
			}
			catch{
				D.LogError("** ERROR: NO RESOURCE HOLDER FOR " + id);
			}
			
			if(id == GameManager.connectionDetails.pIndex){
				GameManager.settings.stat_earned += amount;
			}
			
			if(GameManager.connectionList.ContainsKey(id)){
				GameManager.connectionList[id].pCubesEarned += amount;
			}
			
			CheckEarnAchievement();
			
			// opt_firstKill is cleared straight away, so the FirstPlay state change starts only
			// once until the setting is set again.
			if(GameManager.settings.opt_firstKill && GameManager.settings.opt_playMode == PlayModes.Defense){
				firstKillPos = pos;
				
				GameManager.show_firstKill = true;
				GameManager.settings.opt_firstKill = false;
				StartCoroutine(ChangeState(State.FirstPlay));
			}
		
			// The popup is spawned only when opt_dropFX_Active is false.
			if(!GameManager.settings.opt_dropFX_Active){
				GameObject point = (GameObject)Instantiate(enemyCubesText, pos, Quaternion.identity);
				
				if(point != null){
					// The text faces whichever camera transform matches throwCamera. If that
					// camera is null, the text keeps its spawn rotation.
					if(throwCamera == CamType.Normal){
						if(cameraT != null){
							point.transform.LookAt(cameraT);
						}
					}
					else if(throwCamera == CamType.Ortho){
						if(cameraOrthT != null){
							point.transform.LookAt(cameraOrthT);
						}
					}
					else if(throwCamera == CamType.POV){
						if(povCamera != null){
							point.transform.LookAt(povCamera);
						}
					}
					
					// The value sent is the amount after any SuddenDeath doubling. By default
					// Unity's SendMessage logs an error if no SetValue receiver exists on the
					// object.
					point.SendMessage("SetValue", amount);
				
				}
			}
		}
	}
	
	/// <summary>
	/// The else-if chain picks the highest threshold reached, and that branch then tries every
	/// lower tier as well. A total that first appears at 12000 therefore tries EARN_10000,
	/// EARN_5000, EARN_1500, EARN_0500, EARN_0150 and EARN_0050 in one call.
	/// </summary>
	public void CheckEarnAchievement(){
        if(GameManager.settings.stat_earned >= 90000)
		{	
			// Within a branch, tiers are tried from highest to lowest. When several unlock
			// together, achievementText receives their names in descending order. A name is added
			// only when Award returns true.
			if(AchievementManager.Award("EARN_90000"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_90000"));
				achievementsThisSession.Add("EARN_90000");
			}
			if(AchievementManager.Award("EARN_50000"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_50000"));
				achievementsThisSession.Add("EARN_50000");
			}
			if(AchievementManager.Award("EARN_25000"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_25000"));
				achievementsThisSession.Add("EARN_25000");
			}
			if(AchievementManager.Award("EARN_10000"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_10000"));
				achievementsThisSession.Add("EARN_10000");
			}
			if(AchievementManager.Award("EARN_5000"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_5000"));
				achievementsThisSession.Add("EARN_5000");
			}
			if(AchievementManager.Award("EARN_1500"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_1500"));
				achievementsThisSession.Add("EARN_1500");
			}
			if(AchievementManager.Award("EARN_0500"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_0500"));
				achievementsThisSession.Add("EARN_0500");
			}
			if(AchievementManager.Award("EARN_0150"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_0150"));
				achievementsThisSession.Add("EARN_0150");
			}
			if(AchievementManager.Award("EARN_0050"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_0050"));
				achievementsThisSession.Add("EARN_0050");
			}
		}
        else if(GameManager.settings.stat_earned >= 50000)
		{
			if(AchievementManager.Award("EARN_50000"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_50000"));
				achievementsThisSession.Add("EARN_50000");
			}
			if(AchievementManager.Award("EARN_25000"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_25000"));
				achievementsThisSession.Add("EARN_25000");
			}
			if(AchievementManager.Award("EARN_10000"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_10000"));
				achievementsThisSession.Add("EARN_10000");
			}
			if(AchievementManager.Award("EARN_5000"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_5000"));
				achievementsThisSession.Add("EARN_5000");
			}
			if(AchievementManager.Award("EARN_1500"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_1500"));
				achievementsThisSession.Add("EARN_1500");
			}
			if(AchievementManager.Award("EARN_0500"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_0500"));
				achievementsThisSession.Add("EARN_0500");
			}
			if(AchievementManager.Award("EARN_0150"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_0150"));
				achievementsThisSession.Add("EARN_0150");
			}
			if(AchievementManager.Award("EARN_0050"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_0050"));
				achievementsThisSession.Add("EARN_0050");
			}
		}
        else if(GameManager.settings.stat_earned >= 25000)
		{
			if(AchievementManager.Award("EARN_25000"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_25000"));
				achievementsThisSession.Add("EARN_25000");
			}
			if(AchievementManager.Award("EARN_10000"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_10000"));
				achievementsThisSession.Add("EARN_10000");
			}
			if(AchievementManager.Award("EARN_5000"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_5000"));
				achievementsThisSession.Add("EARN_5000");
			}
			if(AchievementManager.Award("EARN_1500"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_1500"));
				achievementsThisSession.Add("EARN_1500");
			}
			if(AchievementManager.Award("EARN_0500"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_0500"));
				achievementsThisSession.Add("EARN_0500");
			}
			if(AchievementManager.Award("EARN_0150"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_0150"));
				achievementsThisSession.Add("EARN_0150");
			}
			if(AchievementManager.Award("EARN_0050"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_0050"));
				achievementsThisSession.Add("EARN_0050");
			}
		}
		else if(GameManager.settings.stat_earned >= 10000)
		{
			if(AchievementManager.Award("EARN_10000"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_10000"));
				achievementsThisSession.Add("EARN_10000");
			}
			if(AchievementManager.Award("EARN_5000"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_5000"));
				achievementsThisSession.Add("EARN_5000");
			}
			if(AchievementManager.Award("EARN_1500"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_1500"));
				achievementsThisSession.Add("EARN_1500");
			}
			if(AchievementManager.Award("EARN_0500"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_0500"));
				achievementsThisSession.Add("EARN_0500");
			}
			if(AchievementManager.Award("EARN_0150"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_0150"));
				achievementsThisSession.Add("EARN_0150");
			}
			if(AchievementManager.Award("EARN_0050"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_0050"));
				achievementsThisSession.Add("EARN_0050");
			}
		}
		else if(GameManager.settings.stat_earned >= 5000)
		{
			if(AchievementManager.Award("EARN_5000"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_5000"));
				achievementsThisSession.Add("EARN_5000");
			}
			if(AchievementManager.Award("EARN_1500"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_1500"));
				achievementsThisSession.Add("EARN_1500");
			}
			if(AchievementManager.Award("EARN_0500"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_0500"));
				achievementsThisSession.Add("EARN_0500");
			}
			if(AchievementManager.Award("EARN_0150"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_0150"));
				achievementsThisSession.Add("EARN_0150");
			}
			if(AchievementManager.Award("EARN_0050"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_0050"));
				achievementsThisSession.Add("EARN_0050");
			}
		}
		else if(GameManager.settings.stat_earned >= 1500)
		{
			if(AchievementManager.Award("EARN_1500"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_1500"));
				achievementsThisSession.Add("EARN_1500");
			}
			if(AchievementManager.Award("EARN_0500"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_0500"));
				achievementsThisSession.Add("EARN_0500");
			}
			if(AchievementManager.Award("EARN_0150"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_0150"));
				achievementsThisSession.Add("EARN_0150");
			}
			if(AchievementManager.Award("EARN_0050"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_0050"));
				achievementsThisSession.Add("EARN_0050");
			}
		}
		else if(GameManager.settings.stat_earned >= 500)
		{
			if(AchievementManager.Award("EARN_0500"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_0500"));
				achievementsThisSession.Add("EARN_0500");
			}
			if(AchievementManager.Award("EARN_0150"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_0150"));
				achievementsThisSession.Add("EARN_0150");
			}
			if(AchievementManager.Award("EARN_0050"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_0050"));
				achievementsThisSession.Add("EARN_0050");
			}
		}
		else if(GameManager.settings.stat_earned >= 150)
		{
			if(AchievementManager.Award("EARN_0150"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_0150"));
				achievementsThisSession.Add("EARN_0150");
			}
			if(AchievementManager.Award("EARN_0050"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_0050"));
				achievementsThisSession.Add("EARN_0050");
			}
		}
		else if(GameManager.settings.stat_earned >= 50){
			// This is the lowest tier. A total under 50 matches no branch and awards nothing.
			if(AchievementManager.Award("EARN_0050"))
			{
				achievementText.Add(AchievementManager.GetName("EARN_0050"));
				achievementsThisSession.Add("EARN_0050");
			}	
		}
	}
	
	/// <summary>
	/// Ids of 90 and above are only logged. Lives are decremented and clamped to 0..100, so further
	/// hits on a dead player leave the value at 0 and reach the death branch again.
	/// </summary>
	[RPC] public void RemoveLife(int id, int from)
	{
        if(id < 90)
        {
    		lives[id] = Mathf.Clamp(lives[id] - 1, 0, 100);
    		flashLives[id] = 1f;
    		// The score is recalculated after the decrement and before death handling, so it
    		// already reflects the new life count.
    		CalculateScore(id);
    		
    		// opt_firstLifeLost is cleared straight away, so this Defense tip is shown once.
    		if(GameManager.settings.opt_firstLifeLost && GameManager.settings.opt_playMode == PlayModes.Defense){
    			GameManager.show_firstLifeLost = true;
    			GameManager.settings.opt_firstLifeLost = false;
    			StartCoroutine(ChangeState(State.FirstPlay));
    		}
    		
    		if(lives[id] == 0)//Dead!
    		{
    			if(GameManager.connectionList.ContainsKey(id)){
    				GameManager.connectionList[id].pLives = 0;
    				
    				GameManager.connectionList[id].pBaseTransform.SendMessage("Explode");
    				
    				// This compares against the local player's own details. Only the local
    				// player's icons slide to (-90, 10, 0) over 0.5 seconds, and an open placement
    				// grid is hidden.
    				if(GameManager.connectionList[id] == GameManager.connectionDetails){
    					D.Log("It's me, cant buy any more units!!!!");
    					
    					Go.to(PlayerIconsGO, 0.5f, new TweenConfig().position(new Vector3(-90, 10, 0), false).setEaseType(EaseType.SineOut));
    					
    					if(placementGrid.activeSelf){
    		   				StartCoroutine(ShowPlacementGrid(false));
    					}
    				}
    				
                    // Only the Normal and Ortho cameras shake. A POV camera gets no shake here.
                    if(throwCamera == CamType.Normal){
						cameraT.shake(0.6f, new Vector3(0.2f, 0.2f, 0f), ShakeType.Position, 1, true);
					}
					else if(throwCamera == CamType.Ortho){
						cameraOrthT.shake(0.6f, new Vector3(0.2f, 0.2f, 0f), ShakeType.Position, 1, true);
					}
					
					
					// Mayhem continues while at least two sides can still fight. In every other
					// play mode, the first player to reach zero lives ends the game.
					if(GameManager.settings.opt_playMode == PlayModes.Mayhem)
					{
		    			if(GameManager.settings.opt_teams)
		    			{
		    				// The two-slot array expects pTeam to be 0 or 1. The loop uses
		    				// 0..Count-1 as connectionList keys, so it needs player ids to run
		    				// without gaps from 0.
		    				int[] teamAmount = new int[2];

		    				for(int i=0; i<GameManager.connectionList.Count; i++)
		    				{
		    					teamAmount[GameManager.connectionList[i].pTeam] += GameManager.connectionList[i].pLives;
		    				}
		    				
		    				// Example: team 0 has players with 3 and 0 lives and team 1 has 0 and
		    				// 0. teamAmount is {3, 0}, so the game ends.
		    				if(teamAmount[0] == 0 || teamAmount[1] == 0)
		    				{
		    					 EndGame();
		    					 
		    					 // With spawnCount at 0, the wave coroutine stops spawning the
		    					 // current wave on its next frame and takes its end-of-wave
		    					 // branch.
		    					 spawnCount = 0;
		    				}   				
		    				else if(id != GameManager.connectionDetails.pIndex)
		    				{
		    					// When another player died, the local player's base is sent
		    					// CheckPlayerTarget.
		    					GameManager.connectionDetails.pBaseTransform.SendMessage("CheckPlayerTarget");
		    				}
		    			}
		    			else
		    			{
		    				int canAttack = 0;
		    				
		    				// This counts every slot in lives that is above zero, whether or not a
		    				// connection entry exists for that slot.
		    				for(int i=0; i<lives.Length;i++){
		    					if(lives[i] > 0){
		    						canAttack++;
		    					}
		    				}
		    				
		    				// Fewer than two surviving players, for example one left of four, ends
		    				// the free-for-all match.
		    				if(canAttack < 2){
		    					EndGame();
		    					
		    					spawnCount = 0;
		    				}
		    				else if(id != GameManager.connectionDetails.pIndex)
		    				{
		    					GameManager.connectionDetails.pBaseTransform.SendMessage("CheckPlayerTarget");
		    				}
		    			}
		    		}
		    		else//Single Player
		    		{
		    			EndGame();
		    			
		    			spawnCount = 0;
		    		}
    			}
    			else//If player does not exist in list, this means they disconnected, this can be a crash situation, so just end the game.
    			{
        			EndGame();
        			
    	 			spawnCount = 0;
    			}
    		}
    		else//Still have lives
    		{
    			//SOUND
    			_SoundManager.inst.PlayLostLife();
    			
    			// The remaining life count is copied into the connection entry. The base is sent
    			// LoseLife with the from id, and this is skipped when the base transform is null.
    			if(GameManager.connectionList.ContainsKey(id)){
    				GameManager.connectionList[id].pLives = lives[id];
    			
    				if(GameManager.connectionList[id].pBaseTransform != null){
    					GameManager.connectionList[id].pBaseTransform.SendMessage("LoseLife", from);
    				}
    			}
    		}
    	}
    	else{
    		// This is reached for ids of 90 and above; no life is removed.
    		D.Log("---> Error trying to take life from ID " + id);
    	}
	}
	
	// ACTIONS
	IEnumerator WaveStuffDefense() {
		// endlessEscalate is reset for each run. Endless mode raises it each time the waves wrap,
		// which shifts every spawned agent to a later prefab in units_Agents.
		endlessEscalate = 0;

		while(GameManager.GameState != State.Game) {
			yield return null;
		}
		
		_SoundManager.inst.PlayNewWave();

		// GetWaveData runs before the first wave and again after each advance. This coroutine
		// never resets spawnCount, spawnIndex or spawnCountdown itself.
		GetWaveData();
		
		Transform destination = null;
		spawningAgents = true;
		// Each frame, the wave countdown ticks down first. After it, every waveSpawnTime seconds
		// one tick spawns an agent from each WaveAgents group. When spawnCount ticks are used up,
		// the wave advances. Setting forcedEnd leaves the loop.
		while(waveNumber < (waves.Count) && !forcedEnd) {
			if(waves[waveNumber].waveCountdown > 0) {
				waves[waveNumber].waveCountdown -= Time.deltaTime;
			}
			else {
				if(spawnCount > 0) {
					if(spawnCountdown > 0) {
						spawnCountdown -= Time.deltaTime;
					}
					else {
						WaveAgents wave = null;
						for(int i = 0; i < waves[waveNumber].waveAgents.Count; i++) {
							wave = waves[waveNumber].waveAgents[i];
							// A group whose agents array is shorter than spawnIndex is skipped, so
							// groups of different lengths finish on different ticks.
							if(spawnIndex < wave.agents.Length) {
								int spawnerIndex = 0;
								// A spawner index beyond spawnLocations falls back to location 0.
								if(wave.spawner < spawnLocations.Count) {
									spawnerIndex = wave.spawner;
								}
								destination = spawnLocations[spawnerIndex];
								
								AgentMovement a = null;
								
								spawnIndex = Mathf.Clamp(spawnIndex, 0, (units_Agents.Length-1));
								// Example: an agents entry of 2 with endlessEscalate 3 and four
								// prefabs gives 5, which is clamped to 3, the last prefab.
								// spawnIndex itself is clamped to the prefab range on the line
								// above.
								int escalate = Mathf.Clamp(wave.agents[spawnIndex]+endlessEscalate, 0, (units_Agents.Length-1)); 
								
								// SuddenDeath in Defense always spawns prefab 0. SuddenDeath in
								// any other play mode leaves a null, so nothing spawns.
								if(GameManager.settings.opt_gameMode != GameModes.SuddenDeath){
									a = (AgentMovement)Instantiate(units_Agents[escalate], destination.position, destination.rotation);
									
									// firstEnemyIndex keeps the highest unescalated agent type
									// seen so far. Each higher type starts ShowNewEnemy once.
									if(wave.agents[spawnIndex] > GameManager.firstEnemyIndex && GameManager.settings.opt_playMode == PlayModes.Defense){
										GameManager.firstEnemyIndex = wave.agents[spawnIndex];
										StartCoroutine(ShowNewEnemy());
									}
								}
								else if(GameManager.settings.opt_gameMode == GameModes.SuddenDeath && GameManager.settings.opt_playMode == PlayModes.Defense){
									a = (AgentMovement)Instantiate(units_Agents[0], destination.position, destination.rotation);
								}
								
								if(a != null) {
									a.SetupOnline(1, 1);
									destination.SendMessage("SetSparks");
									a.SetDestination(spawnerIndex, true);
									// agentUpdates gathers every spawned agent. The Skirmish loop
									// waits on this list between waves.
									agentUpdates.Add(a);
								}
							}
						}
						
						// Example: with spawnCount 3 and waveSpawnTime 2, ticks fall at 0, 2 and 4
						// seconds after the countdown ends, using agents[0], [1] and [2] of each
						// group.
						spawnCountdown = waves[waveNumber].waveSpawnTime;
						spawnCount--;
						spawnIndex++;
					}
				}
				else {
					// The wave advances unless this is the last wave or the game is over.
					if(waveNumber < waves.Count - 1 && GameManager.GameState != State.GameOver) {
			    		waveNumber++;
			    		waveNumberEndless++;
					
						_SoundManager.inst.PlayNewWave();
						
						flashWave = 1f;
						
						GetWaveData();
						
						// This tip shows once, when waveNumber passes 3. timeScale 0 makes
						// Time.deltaTime 0, so every countdown here stalls until timeScale is
						// raised elsewhere.
						if(GameManager.settings.opt_firstWaveDiff && waveNumber > 3){
							GameManager.show_firstWaveDiff = true;
							GameManager.settings.opt_firstWaveDiff = false;
							Time.timeScale = 0;
						}
					}
					else if(GameManager.settings.opt_gameMode == GameModes.Endless){
						// Endless play wraps to wave index 5 and raises endlessEscalate, so later
						// spawns use stronger prefabs.
						waveNumber = 5;
						
						endlessEscalate++;
					}
					else{
						// Clearing spawningAgents and breaking out ends spawning for this level.
						spawningAgents = false;
						break;
					}
				}
			}
			
			yield return null;
		}
		
		// One second after the loop ends, SetFire false is sent to every non-null spawn location.
		yield return new WaitForSeconds(1.0f);
		
		for(int fr=0;fr<spawnLocations.Count;fr++){
			if(spawnLocations[fr] != null){
				spawnLocations[fr].SendMessage("SetFire", false);
			}
		}
	}
	
	// ACTIONS
	IEnumerator WaveStuffSkirmish() {
		// The Skirmish loop spawns a pair for each group entry: a Team B agent at spawnLocations
		// and a Team A agent at baseLocations. It also exits when a network game drops its
		// connection.
		while(GameManager.GameState != State.Game) {
			yield return null;
		}
		
		_SoundManager.inst.PlayNewWave();

		GetWaveData();

		D.Log("Starting Skirmish Wave Manager");
		
		Transform destination = null;
		spawningAgents = true;
		while(waveNumber < waves.Count && !forcedEnd && (!networkGame || (networkGame && PhotonNetwork.connectionState == ConnectionState.Connected))) {
			
			if(waves[waveNumber].waveCountdown > 0){
				//Slow down the countdown if we are forcing no stop wave and its in single player mode.
				if(GameManager.settings.opt_versus == Versus.Computer && GameManager.settings.opt_nonStopWaves && waveNumber > 0){
					// With the 0.2 factor, a 10-second countdown takes 50 seconds of play.
					waves[waveNumber].waveCountdown -= Time.deltaTime * 0.2f;
				}
				else{
					waves[waveNumber].waveCountdown -= Time.deltaTime;
				}
			}
			else {
				if(spawnCount > 0) {
					if(spawnCountdown > 0) {
						spawnCountdown -= Time.deltaTime;
					}
					else {
						WaveAgents wave = null;
						for(int i = 0; i < waves[waveNumber].waveAgents.Count; i++) {
							wave = waves[waveNumber].waveAgents[i];
							if(spawnIndex < wave.agents.Length) {
								int spawnerIndex = 0;
								if(wave.spawner < spawnLocations.Count) {
									spawnerIndex = wave.spawner;
								}
								destination = spawnLocations[spawnerIndex];

								AgentMovement a = null;
								GameObject go = null;
								
								spawnIndex = Mathf.Clamp(spawnIndex, 0, (units_Agents.Length-1));
								int escalate = Mathf.Clamp(wave.agents[spawnIndex]+endlessEscalate, 0, (units_Agents.Length-1)); 
								
								// In a network game, only a connected master client instantiates
								// agents, as scene objects. The name gets a unique suffix from
								// agentIndex++, and the param array is passed as instantiation
								// data. Other clients spawn nothing here.
								if(networkGame)
								{
									if(PhotonNetwork.isMasterClient && PhotonNetwork.connectionState == ConnectionState.Connected)
									{
										string s = "Agent Team B " + units_Agents[escalate].m_type + " " + agentIndex++;
									
										// Team B's data ends with true and Team A's with false.
										// The offline path passes the same booleans to
										// SetDestination.
										object[] param = new object[] { 0, 1, s, spawnerIndex, true };

										go = PhotonNetwork.InstantiateSceneObject(units_Agents[escalate].name, destination.position, destination.rotation, 0, param);
									}
								}
								else
								{
									a = (AgentMovement)Instantiate(units_Agents[escalate], destination.position, destination.rotation);
								
									if(a != null) {
										a.SetupOnline(1, 1);
										a.SetDestination(spawnerIndex, true);
										agentUpdates.Add(a);
									}
								}
								
								// SetSparks is sent on every client, including those that spawned
								// nothing.
								destination.SendMessage("SetSparks");
								
								a = null;
								
								// The Team A agent uses baseLocations, with the same fallback to
								// index 0 when the spawner is out of range.
								spawnerIndex = 0;
								if(wave.spawner < baseLocations.Count) {
									spawnerIndex = wave.spawner;
								}
								destination = baseLocations[spawnerIndex];
								
								// This writes the clamped value back into the stored wave data.
								// escalate was already computed above, so only later reads see the
								// change.
								if(wave.agents[spawnIndex] >= units_Agents.Length){
									wave.agents[spawnIndex] = (units_Agents.Length-1);
								}
								
								if(networkGame)
								{
									if(PhotonNetwork.isMasterClient && PhotonNetwork.connectionState == ConnectionState.Connected)
									{
										string s = "Agent Team A " + units_Agents[escalate].m_type + " " + agentIndex++;
									
										object[] param = new object[] { 0, 0, s, spawnerIndex, false };
									
										go = PhotonNetwork.InstantiateSceneObject(units_Agents[escalate].name, destination.position, destination.rotation, 0, param);
									}
								}
								else
								{
									a = (AgentMovement)Instantiate(units_Agents[escalate], destination.position, destination.rotation);
								
									if(a != null) {
										// Offline Team A mirrors Team B: SetupOnline(0, 0) and a
										// false destination flag against (1, 1) and true.
										a.SetupOnline(0, 0);
										a.SetDestination(spawnerIndex, false);
										agentUpdates.Add(a);
									}
								}
								
								
								destination.SendMessage("SetSparks");
							}
						}
						
						spawnCountdown = waves[waveNumber].waveSpawnTime;
						spawnCount--;
						spawnIndex++;
					}
				}
				else {
					
					if(waveNumber < waves.Count - 1 && GameManager.GameState != State.GameOver) {
						// Connected network games and human versus matches wait for agentUpdates
						// to empty. Every 5 seconds, entries that compare equal to null (destroyed
						// objects in Unity) are removed, so the wait can end without other
						// cleanup.
						if((networkGame && PhotonNetwork.connectionState == ConnectionState.Connected) || GameManager.settings.opt_versus == Versus.Human){
							// WAIT FOR ALL AGENTS TO DIE FIRST!
							float cleantime = 5.0f;
							while(agentUpdates.Count > 0) {
								cleantime -= Time.deltaTime;
								yield return null;
								if(cleantime < 0) {
									for(int i = 0; i < agentUpdates.Count; i++) {
										if(agentUpdates[i] == null) {
											agentUpdates.RemoveAt(i);
											i--;
										}
									}
									cleantime = 5.0f;
								}
							}
							
							//In versus, we have to wait for the players to reply back on their end if they died, dont want to wave when a player has a bunch of units left to fight.
							bool waiting = true;
							// The wait lasts until every waitForWaveToStart flag is false. Those
							// flags are set outside this method. An empty array ends the wait
							// after one frame.
							while(waiting){
								yield return null;
								
								waiting = false;
								for(int i=0;i < waitForWaveToStart.Length; i++){
									waiting = waiting || waitForWaveToStart[i];
								}
							}
						}
						else if(GameManager.settings.opt_versus == Versus.Computer && !GameManager.settings.opt_nonStopWaves){
							// Against the computer with nonStopWaves off, the next wave waits for
							// every agent to go. With nonStopWaves on, the wave advances at once
							// and its countdown runs at a fifth of normal speed.
							while(agentUpdates.Count > 0) {
							
								yield return null;
							}
						}
						
				   		waveNumber++;
				   		waveNumberEndless++;
						
						_SoundManager.inst.PlayNewWave();
						
						flashWave = 1f;
						
						GetWaveData();
						
						//Credit both both players with wave amounts;
						int startAmount = 10;
						// The base grant is 10, or 20 for Midcore and 30 for Hardcore, plus the
						// new waveNumber. Example: Hardcore entering wave 4 credits each side 34,
						// and EarnResources then applies its own mode gate and doubling.
						switch(lDiff)
						{
							case Difficulty.Midcore:
								startAmount = 20;
								break;
								
							case Difficulty.Hardcore:
								startAmount = 30;
								break;
						}
						
						EarnResources(0, (startAmount + waveNumber));
						EarnResources(1, (startAmount + waveNumber));
					}
					else if(waveNumberEndless < selectedNumberOfWaves) {
						// Below selectedNumberOfWaves, play wraps to wave index 5. endlessEscalate
						// is not raised here, unlike in Defense.
						waveNumber = 5;
					}
					else{
						spawningAgents = false;
						break;
					}
					
					//TELL OTHER THAT CURRENT WAVE HAS STARTED
					//THIS ALLOWS BOTH PLAYERS TO WAIT TILL BOTH ARE READY BEFORE STARTING A NEW WAVE
					if(!PhotonNetwork.offlineMode && PhotonNetwork.connectionState == ConnectionState.Connected && PhotonNetwork.isMasterClient){
						// After an advance or wrap, a connected master client sends both wave
						// counters to the other clients. A break above skips this.
						photonView.RPC("Network_SetWaveNumber", PhotonTargets.Others, waveNumber, waveNumberEndless);
					}
				}
			}
			
			yield return null;
		}
		
		// After the loop ends, there is the same one-second delay and the same SetFire false sweep
		// as in Defense.
		yield return new WaitForSeconds(1.0f);
		
		for(int fr=0;fr<spawnLocations.Count;fr++){
			if(spawnLocations[fr] != null){
				spawnLocations[fr].SendMessage("SetFire", false);
			}
		}
	}
}
