using System.Xml.Serialization;
using System;
using UnityEngine;

public partial class Level : Photon.MonoBehaviour {
	void Update() {
		if(lState == LevelState.Load || GameManager.GameState == State.LevelEditor || brush == null || !ready) return;
		GameManager.fpsCounter();
			
		if(throwCamera != CamType.POV) {
			RotateCamera();
			ZoomCamera();
		}
						
		if(brokenLevel) {
			flashColor.a = Mathf.PingPong(Time.time*2.0f,0.5f)+0.75f;
			return;
		}
							
		if(GameManager.GameState == State.Paused) {
			flashColor.a = Mathf.PingPong(Time.time*2.0f,0.5f)+0.75f;
			return;
		}
		else if(GameManager.GameState == State.GameOver || GameManager.GameState == State.Options) {
			flashColor.a = Mathf.PingPong(Time.time*2.0f,0.5f)+0.5f;
			return;
		}
		if(GameManager.GameState == State.GameOver) {
			return;
		}
		if(GameManager.GameState == State.FirstPlay) {
			return;
		}
		
		if(GameManager.show_firstPurchase || GameManager.show_firstWaveDiff) return;
		
		if(waveNumber == waves.Count-1 || waveNumberEndless >= selectedNumberOfWaves) {
			if(agentUpdates.Count == 0 && !spawningAgents) {
				ClearPlayerSelection();
				EndGame();
			}
		}
		//End level if the player has insufficient credits to buy anymore units and has no units left.
		if(GameManager.GameState != State.PreGameOver && GameManager.settings.opt_playMode == PlayModes.Defense && resources[GameManager.m_playerid] < 10 && playerUpdates.Count == 0) {
			forcedEnd = true;
			EndGame();
		}
		
		if(GameManager.GameState == State.Game) {
			if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)){
				if(Input.GetKey(KeyCode.Tab)){
					StartCoroutine(ChangeState(State.GameOver));
				}	
			}
			else if(Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)){
				//End this level now!
				if(Input.GetKey(KeyCode.Tab)) {
					StartCoroutine(ChangeState(State.GameOver));
				}
			}
			
			//Only show player details in versus mode.
			if(GameManager.settings.opt_showUIInfo && GameManager.settings.opt_playMode != PlayModes.Defense) {
				for(int i=0; i<playerNameBadges.Count; i++) {
					if(throwCamera == CamType.Normal)
						playerNameBadges[i].LookAt(cameraT);
					else if(throwCamera == CamType.Ortho)
						playerNameBadges[i].LookAt(cameraOrthT);
				}
			}
			
			if(nextSave < Time.time) {			
				GameManager.SaveSettings();
				nextSave = Time.time+20.0f;			
			}
			
			if(GameManager.settings.opt_firstPurchase && !GameManager.show_firstLevel && !changingState && GameManager.settings.opt_playMode == PlayModes.Defense) {
				GameManager.show_firstPurchase = true;	
				Time.timeScale = 0.0f;
			}
							
			//Garbage Collection - clean up the lists
			if(nextClean < Time.time) {
				nextClean = Time.time+5.0f;
				//Remove any null agents.
				for(int i=0; i<agentUpdates.Count; i++) {
					if(agentUpdates[i] == null) {
						agentUpdates.RemoveAt(i);
						i--;
					}
				}
				//Reset all the occupier data
				foreach(string key in gridOccupantsKeys) {
					gridOccupants[key] = 0;
				}
				//Then re-add the current occupants
				for(int i=0; i<playerUpdates.Count; i++) {
					if(playerUpdates[i] == null) {
						playerUpdates.RemoveAt(i);
						i--;
					}
					else {
					
						gridOccupants[playerUpdates[i].oldTile] = 1;
					}
				}
				
				if(GameManager.settings.opt_playMode == PlayModes.Mayhem && agentUpdates.Count == 0) {
					for(int i=0; i<waitForWaveToStart.Length; i++) {
						waitForWaveToStart[i] = false;
					}
				}
			}
			
			//Player Switching keys ',' and '.'
			if(playerUpdates.Count > 0) {
						if(Input.GetKeyDown(KeyCode.Comma)) {
							StartCoroutine( SetNextPlayerSelected(-1));
						}
						else if(Input.GetKeyDown(KeyCode.Period)) {
							StartCoroutine( SetNextPlayerSelected(1));
						}			
			}
		
			playTime += Time.deltaTime;
			
			//Perform the flashing in the UI for score, wave, resources, & lives.
			for(int i=0; i<resources.Length; i++) {
				flashScore[i] = Mathf.Lerp(flashScore[i],0.4f,Time.deltaTime*3.0f);
				flashResources[i] = Mathf.Lerp(flashResources[i],0.4f,Time.deltaTime*3.0f);
				flashLives[i] = Mathf.Lerp(flashLives[i],0.4f,Time.deltaTime*3.0f);
				
				if(tempScore[i] < GameManager.score[i]){
					int amount = GameManager.score[i]-tempScore[i];
					
					if(amount > 200) {
						tempScore[i] += 50;
					}
					else if(amount > 100) {					
						tempScore[i] += 10;								
					}
					else {
						tempScore[i] += 1;
					}
				}
				else if(tempScore[i] > GameManager.score[i]){
					
					int amount = tempScore[i]-GameManager.score[i];
					
					if(amount > 200) {
						tempScore[i] -= 50;
					}
					else if(amount > 100) {					
						tempScore[i] -= 10;								
					}
					else {
						tempScore[i] -= 1;
					}
				}
				
				resources[i] = (int)Mathf.Clamp(resources[i],0,1e10f);
			
				if(tempResources[i] != resources[i]) {			
					if(tempResources[i] > resources[i]){
						if(tempResources[i]-resources[i] > 100) {						
							tempResources[i] = (int)Mathf.Clamp(tempResources[i]-10,0,1e10f);	
						}
						else {
							tempResources[i] = (int)Mathf.Clamp(tempResources[i]-1,0,1e10f);	
						}
					}								
					else {
						if(resources[i]-tempResources[i] > 100) {
							tempResources[i] += 10;	
						}
						else {
							tempResources[i] += 1;					
						}
					}
				}
			}
			
			flashWave = Mathf.Lerp(flashWave,0.4f,Time.deltaTime*3.0f);

			//Check if we should display an achievement notification
			if(!showingAchievement && achievementText.Count > 0) {
				StartCoroutine(ShowAchievement());
			}
			
			//Perform the AI brain updates
			if(aiBrain != null && aiBrain.enabled) {
				aiBrain.doUpdate();
			}
			
			//Update the HUD spinners
			for(int i=0; i<spinners.Count; i++) {
				spinners[i].Rotate(Vector3.up * 15.0f * Time.deltaTime);
			}
			
			//Perform the UI unit icon animations
			if(characterTooltip < 999 || playerSpawnID < 99)  {
				if(nextAimationFrameCycle < Time.time) {
					nextAimationFrameCycle = Time.time + 0.06f;
					
					if(playerSpawnID < 99){
						characterTooltip = playerSpawnID;
					}
					
					//Animation of the hovered character icon.
					for(int i=0; i<characterIndex.Length; i++) {
						if(i != characterTooltip) {
							characterIndex[i] = 0;
						}
					}
					
					if(GameManager.settings.opt_playMode == PlayModes.Defense && GameManager.settings.opt_gameMode == GameModes.Endless) {
						characterIndex[characterTooltip] += 1;		
						if(characterIndex[characterTooltip] == imagesRocket.Length) {
							characterIndex[characterTooltip] = 0;				
						}			
					}
					else {
						switch(characterTooltip) {
							//Grunt
							case 0:					
								characterIndex[characterTooltip] += 1;
								if(characterIndex[characterTooltip] == imagesGrunt.Length) {
									characterIndex[characterTooltip] = 0;
								}							
								break;
							//Flamer
							case 1:
								characterIndex[characterTooltip] += 1;
								if(characterIndex[characterTooltip] == imagesFlamer.Length) {
									characterIndex[characterTooltip] = 0;
								}
								break;
							//Mortar
							case 2:
								characterIndex[characterTooltip] += 1;
								if(characterIndex[characterTooltip] == imagesMortar.Length) {
									characterIndex[characterTooltip] = 0;
								}		
								break;
							//Freze
							case 3:
								characterIndex[characterTooltip] += 1;
								if(characterIndex[characterTooltip] == imagesFreeze.Length) {
									characterIndex[characterTooltip] = 0;
								}													
								break;			
							//Rocket
							case 4:
								characterIndex[characterTooltip] += 1;
								if(characterIndex[characterTooltip] == imagesRocket.Length) {
									characterIndex[characterTooltip] = 0;
								}	
								break;									
							case 5:
								characterIndex[characterTooltip] += 1;
								if(characterIndex[characterTooltip] == imagesLaser.Length) {
									characterIndex[characterTooltip] = 0;
								}	
								break;									
							case 6:
								characterIndex[characterTooltip] += 1;
								if(characterIndex[characterTooltip] == imagesSniper.Length) {
									characterIndex[characterTooltip] = 0;
								}	
								break;									
							case 7:
								characterIndex[characterTooltip] += 1;
								if(characterIndex[characterTooltip] == imagesMedic.Length) {
									characterIndex[characterTooltip] = 0;
								}	
								break;									
							default:
								break;
						}
					}
				}
			}
			
			//Do the fog of war logic for single player.
			if(GameManager.settings.opt_playMode == PlayModes.Defense) {
				if(fogOfWarTime < Time.time) {
					if(selectedPlayer == null && fogOfWarState == true) {
						for(int i=0; i<inst.agentUpdates.Count; i++) {
							inst.agentUpdates[i].FogOfWar(false);
						}
						fogOfWarState = false;
					}
					else if(selectedPlayer != null) {						
						fogOfWarState = true;
						for(int i=0; i<inst.agentUpdates.Count; i++) {
							float dist = Vector3.Distance(inst.agentUpdates[i].m_Transform.position,selectedPlayer.m_Transform.position);
							inst.agentUpdates[i].FogOfWar(dist > selectedPlayer.fireRange+1.0f);
							fogOfWarTime = Time.time + 1.0f;
						}
					}
				}
			}
			//Do the teamBalance calculation
			else if(GameManager.settings.opt_playMode == PlayModes.Mayhem && GameManager.settings.opt_teams) {		
				//Check if it's time to refresh the team bar.
				if(nextStateUpdate < Time.time) {
					nextStateUpdate = Time.time + 2.0f;
					ProcessTempTeamScores();
				}
				
				//Balance Ratios and commontly used values.
				//Find out who is in the lead and on which side
				if(tempTeamScore[0] > tempTeamScore[1]) {
					teamBalance = Mathf.Lerp(teamBalance,(1.0f-((float)tempTeamScore[1]/tempTeamScore[0]))*-120.0f,Time.deltaTime);
				}
				else if(tempTeamScore[0] < tempTeamScore[1]) {
					teamBalance = Mathf.Lerp(teamBalance,(1.0f-((float)tempTeamScore[0]/tempTeamScore[1]))*120.0f,Time.deltaTime);
				}
				else {
					teamBalance = Mathf.Lerp(teamBalance,0.0f,Time.deltaTime);
				}
				teamBalance = Mathf.Clamp(teamBalance,-88.0f,88.0f);
			}
		}
		
		//Controls for setting player orders for single and multiplayer games.
		switch(lState) {
			case LevelState.None:
				brush.GetComponent<Renderer>().enabled = false;
					if(placementGrid.activeSelf) {
						StartCoroutine(ShowPlacementGrid(false));
					}

				//Check for normal left mouse clicking
				if(Input.GetMouseButtonDown(0)) {
					//Cast ray and check for hit of one of the tile colliders - these handel all click actions
					if(throwCamera == CamType.Normal)
						ray = normalCamera.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0.0f));
					else if(throwCamera == CamType.Ortho)
						ray = orthCamera.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0.0f));
					
					if(Physics.Raycast(ray, out rayHitTile, 200.0f, tileLayerMask)){
						if(rayHitTile.collider.CompareTag("Base") && GameManager.settings.opt_playMode == PlayModes.Mayhem) {							
							SpawnTower sTower = rayHitTile.collider.GetComponent<SpawnTower>();
							if(sTower != null) {
								//Tell the player base to move towards this enemy base.
								GameManager.connectionDetails.pBaseTransform.SendMessage("SetCurrentTarget",sTower.teamID);
							}
						}
						else if(!rayHitTile.collider.CompareTag("Level")) {
							selectedPlayer = rayHitTile.collider.GetComponent<AgentMovement>();
						}
						else {
							Collider[] hitColliders = Physics.OverlapSphere(rayHitTile.point, 0.5f, m_unitMask);
							
							//Only take the first unit in the list. Closest to the tile?
							if(hitColliders.Length > 0) {
								selectedPlayer = hitColliders[0].GetComponent<AgentMovement>();
							}
							else {
								//Didn't select an agent, so reset the players selected.
								ClearPlayerSelection();
								if(selectedAlternate != null) {									
									selectedAlternate = null;
								}
							}
						}
						//Show the icons and details panels
						if(selectedPlayer != null) {
							//Only selected agents that belong to the player
							if(selectedPlayer.m_amPlayer && selectedPlayer.m_myPlayerID == GameManager.connectionDetails.pIndex) {
								selectedPlayer.SetSelected(true,true,selectedPlayer.m_side);
								
								if(throwCamera == CamType.Normal)
									selectedPlayerPos = normalCamera.WorldToScreenPoint(selectedPlayer.transform.position);
								else if(throwCamera == CamType.Ortho)
									selectedPlayerPos = orthCamera.WorldToScreenPoint(selectedPlayer.transform.position);
									
								lState = LevelState.Selected;
								ShowPlayerDetailsPanel();
								if(selectedAlternate != null) {
									selectedAlternate = null;
								}
							}
							else {
								selectedAlternate = selectedPlayer;
								
								//Reset the selected player even if you clicked on a unit that doesn't belong to you.
								ClearPlayerSelection();						
								
								//Move the unit icons
								if(throwCamera == CamType.Normal)
									selectedAlternatePos = normalCamera.WorldToScreenPoint(selectedAlternate.transform.position);
								else if(throwCamera == CamType.Ortho)
									selectedAlternatePos = orthCamera.WorldToScreenPoint(selectedAlternate.transform.position);
							}
						}
						else {
							//Didn't select a unit, so remove both.
							if(selectedAlternate != null) {
								selectedAlternate = null;
							}
							ClearPlayerSelection();
						}
					}
					//Else clicked somewhere else on the map, so clear...
					else {
						ClearPlayerSelection();
						if(selectedAlternate != null) {
							selectedAlternate = null;
						}
					}
				}
				if(selectedAlternate != null) {
					if(throwCamera == CamType.Normal)
						selectedAlternatePos = Vector3.Lerp(selectedAlternatePos,normalCamera.WorldToScreenPoint(selectedAlternate.m_Transform.position),Time.deltaTime*10.0f);
					else if(throwCamera == CamType.Ortho)
						selectedAlternatePos = Vector3.Lerp(selectedAlternatePos,orthCamera.WorldToScreenPoint(selectedAlternate.m_Transform.position),Time.deltaTime*10.0f);
				}
				break;
			case LevelState.Selected:					
				//If the player hits the Space key, then clear the selection.
				if(Input.GetKeyDown(KeyCode.Space)) {
					ClearPlayerSelection();
				}
			
				//Move the player selected onscreen icon to float over the player.
				if(selectedPlayer != null) {
						if(throwCamera == CamType.Normal)
							selectedPlayerPos = Vector3.Lerp(selectedPlayerPos,normalCamera.WorldToScreenPoint(selectedPlayer.transform.position),Time.deltaTime*10.0f);
						else if(throwCamera == CamType.Ortho)
							selectedPlayerPos = Vector3.Lerp(selectedPlayerPos,orthCamera.WorldToScreenPoint(selectedPlayer.transform.position),Time.deltaTime*10.0f);
					
					//Healers don't need to keep track of placement.
					if(selectedPlayer.m_type != AgentType.Medic) {
						CheckPlacement();
						
						if(!placementGrid.activeSelf) {
								StartCoroutine(ShowPlacementGrid(true));
						}					
					}
				}
				
				//MAKE SURE IT ISN'T HTTING ANY INTERFACE COMPONENTS
				//#################################################
				if(Input.GetMouseButtonDown(0) && insideUI == false) {
					//Cast ray and check for hit of one of the tile colliders - these handel all click actions
					if(throwCamera == CamType.Normal)
						ray = normalCamera.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0.0f));
					else if(throwCamera == CamType.Ortho)
						ray = orthCamera.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0.0f));
					
					if(Physics.Raycast(ray, out rayHitTile, 400.0f, tileLayerMask)) {
						AgentMovement target = null;
						if(!rayHitTile.collider.CompareTag("Level")) {
							target = rayHitTile.collider.GetComponent<AgentMovement>();
						}
						else {
							Vector3 roundedPos = new Vector3(Mathf.Round(rayHitTile.point.x),Mathf.Round(rayHitTile.point.y),Mathf.Round(rayHitTile.point.z));
							Collider[] hitColliders = Physics.OverlapSphere(roundedPos, 0.5f, m_unitMask);
							
							//Only take the first unit in the list. Closest to the tile?
							if(hitColliders.Length > 0) {
								target = hitColliders[0].GetComponent<AgentMovement>();
							}
							else {
								lState = LevelState.None;
								ClosePlayerDetailsPanel();
							}
						}
						//Clicked on an unit - enemy or player, attack or select.
						if(target != null) {
							//Double check the player has been selected and clicked on a teammate or enemy
							if(selectedPlayer != null) {
								//Deselect same unit.
								if(selectedPlayer == target) {
									//Make sure this unit doesn't have a target
									if(selectedPlayer.Enemy_Target != null) {
										selectedPlayer.Enemy_Target.SetSelected(false,true,selectedPlayer.m_side);
									}
									selectedPlayer.SetSelected(false,true,selectedPlayer.m_side);
									selectedPlayer = null;
									
									lState = LevelState.None;
									ClosePlayerDetailsPanel();
								}
								//Touched one of your units - either deselect and select this new one, or select as an alt target.
								else if(target.m_amPlayer && target.m_side == selectedPlayer.m_side) {
									selectedPlayer.SetSelected(false,true,selectedPlayer.m_side);
									selectedPlayer = target;
									selectedPlayer.SetSelected(true,true,selectedPlayer.m_side);
								}
								else if(!target.m_amPlayer && target.m_side == selectedPlayer.m_side) {
									selectedPlayer.SetSelected(false,true,selectedPlayer.m_side);
									selectedAlternate = target;
									
									lState = LevelState.None;
									ClosePlayerDetailsPanel();
								}
								//Touched an enemy
								else if(target.m_side != selectedPlayer.m_side && selectedPlayer.m_type != AgentType.Medic) {
									//Check if the enemy is in range, if so attack.
									float dist = Vector3.Distance(selectedPlayer.m_Transform.position,target.m_Transform.position);
									if(dist <= selectedPlayer.fireRange) {
										//Make sure this unit doesn't have a target
										if(selectedPlayer.Enemy_Target != null) {
											selectedPlayer.Enemy_Target.SetSelected(false,true,selectedPlayer.m_side);
										}
										
										if(target.m_hits > 0) {
											selectedPlayer.Enemy_Target = selectedPlayer.manualTarget = target;
											
											//Tell everyone else who's the target!
											if(networkGame && selectedPlayer.photonView != null && !PhotonNetwork.offlineMode) {
												selectedPlayer.photonView.RPC("NetworkSetTarget",PhotonTargets.Others,target.m_Transform.name,selectedPlayer.nextFire,false);
											}
										}
									}
									//Target too far away, move towards it.
									else {
										MovePlayer(rayHitTile.transform.name);
									}
									ClearPlayerSelection();
									lState = LevelState.None;
								}
							}
						}
						//Didn't click on a unit, so move, if not a Medic.
						else if(selectedPlayer != null && selectedPlayer.m_type != AgentType.Medic) {
							MovePlayer(rayHitTile.transform.name);
						}
					}
					//Clicked on something unknown
					else {
						ClearPlayerSelection();
					}
				}
				break;
			case LevelState.PreSpawn:
				break;
			//Process mouse clicks while spawning some units
			case LevelState.Spawn:
				//Cancel spawning
				if(Input.GetKeyDown(KeyCode.Space)) {
					SetPlayerSpawnID(99);
						if(placementGrid.activeSelf) {
							StartCoroutine(ShowPlacementGrid(false));
						}
					lState = LevelState.None;
				}
				
					if(!placementGrid.activeSelf) {
						StartCoroutine(ShowPlacementGrid(true));
					}
				
				CheckPlacement();
				
				//Process mouse clicks
						if(Input.GetMouseButtonDown(0)) {
							StartCoroutine(SpawnPlayer());
						}
				break;
			default:
				break;
		}		
	}
	
	public void ShowPlayerDetailsPanel() {
		Go.killAllTweensWithTarget(PlayerIconsGO);
		Go.killAllTweensWithTarget(PlayerDetailsGO);
		Go.to(PlayerIconsGO,0.5f,new TweenConfig().position(new Vector3(-90.0f,10.0f,0.0f),false).setEaseType(EaseType.SineOut));

		Go.to(PlayerDetailsGO,0.5f,new TweenConfig().position(new Vector3(8.0f,sHeight-72.0f,0.0f),false).setEaseType(EaseType.SineOut));
	}
	
	public void ClosePlayerDetailsPanel() {
		if(lives[GameManager.connectionDetails.pIndex] > 0) {
			Go.killAllTweensWithTarget(PlayerIconsGO);
			Go.to(PlayerIconsGO,0.5f,new TweenConfig().position(new Vector3(8.0f,10.0f,0.0f),false).setEaseType(EaseType.SineOut));
		}
				
		Go.killAllTweensWithTarget(PlayerDetailsGO);
		Go.to(PlayerDetailsGO,0.5f,new TweenConfig().position(new Vector3(8.0f,sHeight+10.0f,0.0f),false).setEaseType(EaseType.SineOut));
	}
	
	//Update the UI tooltip and begin the spawning process.
	public void SetPlayerSpawnID(int id) {
		playerSpawnID = id;
		if(playerSpawnID < 99) {
			lState = LevelState.Spawn;
			if(brush != null) {
				brush.GetComponent<Renderer>().enabled = true;
			}
		}
		else {
			lState = LevelState.None;
			if(brush != null) {
				brush.GetComponent<Renderer>().enabled = false;
			}
		}
	}
	
	//Handle pinching of the screen in order to zoom in/out the main camera.
	void CheckPinch() {
		if(adjustingAudio) return;
		
		if(Input.touchCount == 2) {
			currentPinch = Vector2.Distance(Input.GetTouch(0).position,Input.GetTouch(1).position);
		
			if(Input.GetTouch(0).phase == TouchPhase.Began || Input.GetTouch(1).phase == TouchPhase.Began) {
				oldPinch = currentPinch;
			}
			else if(Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(1).phase == TouchPhase.Moved) {
				float amount = Mathf.Abs(currentPinch-oldPinch);
				if(amount > 0.4f) {
					if(throwCamera == CamType.Normal)
						pinchAmount = 2.0f;
					else if(throwCamera == CamType.Ortho)
						pinchAmount = 0.3f;
				
					if(currentPinch > oldPinch) {
						zState = ZoomState.ZoomIn;
						zoomAmount = amount*-pinchAmount*Time.deltaTime;
					}
					else if(currentPinch < oldPinch) {
						zState = ZoomState.ZoomOut;
						zoomAmount = amount*pinchAmount*Time.deltaTime;
					}
					else {
						zState = ZoomState.None;
						zoomAmount = 0.0f;
					}
				}
			}
		
			oldPinch = currentPinch;
		}
		else {
			oldPinch = currentPinch;
			zState = ZoomState.None;
			zoomAmount = 0.0f;
		}
	}
	
	//Zoom the main camera on mobile
	//using pinch motion.
	void ZoomCamera() {
		if(adjustingAudio) return;
	
		CheckPinch();
		
		if(throwCamera == CamType.Ortho) {
			if(zState == ZoomState.ZoomOut || zState == ZoomState.ZoomIn) {
				orthCamera.orthographicSize = Mathf.Clamp(orthCamera.orthographicSize+zoomAmount,orthographicStartSize-3.5f,orthographicStartSize);
			}
			//In order to allow the player to move around the whole level, we have to make the boundary dependant on the size of the Camera (size) plus the MIN (WindowWidth,WindowHeight).
			//If the window width < window height, the window width is the short axis.
			if(cameraMoveDistance > orthographicStartSize-orthCamera.orthographicSize){
				cameraMoveDistance = orthographicStartSize-orthCamera.orthographicSize;
				Vector3 orthP = cameraOrthT.position;
				orthP.x = Mathf.Clamp(orthP.x+Input.GetTouch(0).deltaPosition.y*0.3f,-0.5f-cameraMoveDistance,-0.5f+cameraMoveDistance);
				orthP.z = Mathf.Clamp(orthP.z+Input.GetTouch(0).deltaPosition.x*0.3f,-cameraMoveDistance,cameraMoveDistance);
				cameraOrthT.position = orthP;
			}
			else {
				cameraMoveDistance = orthographicStartSize-orthCamera.orthographicSize;
			}
		}
		else if(throwCamera == CamType.Normal) {
			if(zState == ZoomState.ZoomOut || zState == ZoomState.ZoomIn) {
				cameraZoomFOV = Mathf.Clamp(cameraZoomFOV+zoomAmount,-18,5);
			}
		}
	}
	
	//Rotate the main camera
	void RotateCamera() {
		if(adjustingAudio) return;
		
		if(Input.touchCount == 1) {
			if(throwCamera == CamType.Normal) {
				if(Input.GetTouch(0).phase == TouchPhase.Moved) {
					levelAngle.x = Mathf.Clamp(levelAngle.x-(Input.GetTouch(0).deltaPosition.y*0.3f),0,50);
					levelAngle.y += Input.GetTouch(0).deltaPosition.x*0.3f;
					cameraNull.localEulerAngles = new Vector3(levelAngle.x,levelAngle.y,0);
					
					if(selectedPlayer != null && lState == LevelState.Selected)
						selectedPlayerPos = normalCamera.WorldToScreenPoint(selectedPlayer.m_Transform.position);
					if(selectedAlternate != null)
						selectedAlternatePos = normalCamera.WorldToScreenPoint(selectedAlternate.m_Transform.position);
						
				}
			}
			else if(throwCamera == CamType.Ortho) {
				if(cameraOrthT.eulerAngles.y > 80f) {
					Vector3 orthP = cameraOrthT.position;
					orthP.x = Mathf.Clamp(orthP.x-(Input.GetTouch(0).deltaPosition.y*Time.deltaTime),-0.5f-cameraMoveDistance,-0.5f+cameraMoveDistance);
					orthP.z = Mathf.Clamp(orthP.z+(Input.GetTouch(0).deltaPosition.x*Time.deltaTime),-cameraMoveDistance,cameraMoveDistance);
					cameraOrthT.position = orthP;
				}
				else {
					Vector3 orthP = cameraOrthT.position;
					orthP.x = Mathf.Clamp(orthP.x-(Input.GetTouch(0).deltaPosition.x*Time.deltaTime),-0.5f-cameraMoveDistance,-0.5f+cameraMoveDistance);
					orthP.z = Mathf.Clamp(orthP.z-(Input.GetTouch(0).deltaPosition.y*Time.deltaTime),-cameraMoveDistance,cameraMoveDistance);
					cameraOrthT.position = orthP;
				}
				
				if(selectedPlayer != null && lState == LevelState.Selected)
					selectedPlayerPos = orthCamera.WorldToScreenPoint(selectedPlayer.m_Transform.position);
				if(selectedAlternate != null)
					selectedAlternatePos = orthCamera.WorldToScreenPoint(selectedAlternate.m_Transform.position);
			}
		}
		//Due to the addAngle.x being used to calc the cameraDefaultFOV -- we need to add here or else the FOV and the angle don't match.
		normalCamera.fieldOfView = cameraDefaultFOV+cameraZoomFOV+(levelAngle.x*0.3f);
	}
	
	//Clears the currently selected player, will remove effect under unit & hide placement indicators
	public void ClearPlayerSelection() {
		if(selectedPlayer != null) {
			selectedPlayer.SetSelected(false,true,selectedPlayer.m_side);
			selectedPlayer = null;
			
			lState = LevelState.None;
		}
		
		//Check if the player icons are onscreen
		if(GameManager.GameState == State.Game) {
			if(PlayerIconsGO.position.x < 8.0f && lives[GameManager.connectionDetails.pIndex] > 0) {
				Go.killAllTweensWithTarget(PlayerIconsGO);
				Go.to(PlayerIconsGO,0.5f,new TweenConfig().position(new Vector3(8.0f,10.0f,0.0f),false).setEaseType(EaseType.SineOut));
			}
					
			if(PlayerDetailsGO.position.y < sHeight) {
				Go.killAllTweensWithTarget(PlayerDetailsGO);
				Go.to(PlayerDetailsGO,0.5f,new TweenConfig().position(new Vector3(8.0f,sHeight+10.0f,0.0f),false).setEaseType(EaseType.SineOut));
			}
			
			if(placementGrid.activeSelf) {
				StartCoroutine(ShowPlacementGrid(false));
			}
		}	
	}
}
