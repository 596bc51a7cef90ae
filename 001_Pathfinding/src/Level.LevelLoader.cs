/*
 * Builds a level at runtime from a text layout: the header gives grid size, camera field of view
 * and a count of start positions, one picked at random; the placeable list fills the grid
 * dictionaries; then each cell record makes column tiles with nav links, bases, spawn towers,
 * towers, placement slots or hidden bonus markers. Bases and spawn points are bound to
 * GameManager.connectionList entries, which needs an entry for every base index and for key 1
 * whenever a spawn or non-Mayhem base exists. After a few yielded frames it arms bases, starts the
 * wave coroutine, fills placement distances outside Defense and starts LoadLevelPlacements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

using UnityEngine;

public partial class Level : Photon.MonoBehaviour {
	/// <summary>
	/// Runs as a coroutine; the first yield comes only after the placeables are read, so header
	/// parsing and camera setup happen in the frame it is started.
	/// </summary>
	IEnumerator LoadLevel (string levelName) {
		
		// get the level layout file
		string data = fileIO.LoadLevel( levelName );
		string placements = "";
		string[] placementsArray;
		
		// An empty layout logs a message and ends the coroutine in the else branch, so no wave
		// coroutine or placement load is started.
		if (data.Length > 0) {
			// Segment 0 of the "|"-separated layout is a comma-separated header; fields 0, 1 and 4
			// give width, height and the number of candidate start positions.
			string[] levelArray = data.Split(new[]{"|"}, StringSplitOptions.None);
			string[] sizeArray = levelArray[0].Split(new[]{","}, StringSplitOptions.None);
			width = Convert.ToInt32(sizeArray[0]);
			height = Convert.ToInt32(sizeArray[1]);
			
			numPositions = Convert.ToInt32(sizeArray[4]);
			// Random.Range with integers excludes its upper bound, so randPosition is in
			// 0..numPositions-1; numPositions is then lowered by one in both branches so it counts
			// down through that same range as type-98 cells are met. Example: 3 positions give
			// randPosition 0, 1 or 2 and leave numPositions at 2.
			if (numPositions>1) {
				randPosition = UnityEngine.Random.Range(0,numPositions);
				numPositions-=1;
			} else {
				randPosition = 0;
				numPositions-=1;
			}
			
			// Field of view grows with the larger grid side: a 10 by 8 grid gives 23, and a
			// levelAngle.x of 20 then adds 6 for 29 on the normal camera.
			if (width>height) {
				cameraDefaultFOV = 13.0f + width;
			} else {
				cameraDefaultFOV = 13.0f + height;
			}
			
			normalCamera.fieldOfView = cameraDefaultFOV + (levelAngle.x*0.3f);
			
			// next the placeables
			placements = fileIO.LoadPlaceable( levelName );
			// Each decrypted "|"-separated entry other than "OK" becomes a cell key with occupant
			// 0 and can-place 1; the ContainsKey check skips repeats so both dictionaries hold one
			// entry per key.
			gridOccupants.Clear();
			gridCanPlace.Clear();
			if (placements.Length > 0) {
				string[] pArray = fileIO.Decrypt(placements).Split(new[]{"|"}, StringSplitOptions.None);
				foreach(string p in pArray) {
					if (p!="OK") {
						if (!gridOccupants.ContainsKey(p)) {
							gridOccupants.Add(p,0);
							gridCanPlace.Add(p,1);
							gridOccupantsKeys.Add(p);
						}
					}
				}
			}
			
			// One frame passes between reading the placeables and building the cells.
			yield return null;
			
			// then get the data
			placementsArray = levelArray;
			
			int placeCount = 0;
			int baseCount = 0;
			int spawnCount = 0;
			
			List<Transform> tempBaseLocations = new List<Transform>();
			
			// Starts at 1 to skip the header and stops before the final segment, which is never
			// parsed as a cell.
			for (int i=1; i<placementsArray.Length-1; i++) {
				
				string[] placementArray = placementsArray[i].Split(new[]{","}, StringSplitOptions.None);
				
				
				string groupName = string.Empty;
				int cellId = 0;
				float heightStart = 1.0f;
				float heightStart2 = 0.0f;
				int cellType = 0;
				
				// Three fields are id, height and type with base height 0; four fields put a base
				// height before the height. groupName becomes "id_baseheight", for example "12_0"
				// for a three-field row of cell 12.
				if (placementArray.Length==3) {
					groupName = placementArray[0];
					cellId = Convert.ToInt32(groupName);
					heightStart = float.Parse(placementArray[1],CultureInfo.InvariantCulture);
					cellType = Convert.ToInt32(placementArray[2]);
					heightStart2 = 0.0f;
					groupName = groupName + "_" + heightStart2;
				} else if (placementArray.Length==4) {
					groupName = placementArray[0];
					cellId = Convert.ToInt32(groupName);
					heightStart2 = float.Parse(placementArray[1],CultureInfo.InvariantCulture);
					heightStart = float.Parse(placementArray[2],CultureInfo.InvariantCulture);
					cellType = Convert.ToInt32(placementArray[3]);
					groupName = groupName + "_" + heightStart2;
				}
				
				// this is the equation to work out location
				int w = GetWidth(cellId, (int)height) - Mathf.RoundToInt(width/2.0f);
				int h = GetHeight(cellId, (int)height) - Mathf.RoundToInt(height/2.0f);
				
				Transform t = null;
				
				if(loadLevelMesh) {
					float heightStart1 = heightStart;
					float levelHeight = 0;
					// A column is built for cells taller than 1, or for cells on a raised base
					// with a type below 50. At ground level the cube is lifted by 1 and its Y
					// scale cut by 1: height 3 gives a cube at Y 1 with scale 2, named "id_0_3".
					if(heightStart > 1 || (heightStart2 > 0 && cellType<50)) {
						if(heightStart2 == 0) {
							levelHeight = 1;
							heightStart1 -= 1;
						}
						t = (Transform)Instantiate(cubeTile, new Vector3(h, heightStart2 + levelHeight, w), Quaternion.identity);
						// The Tile component is removed so the copy serves only as geometry on the
						// Level layer and tag.
						Destroy(t.GetComponent<Tile>());
						t.parent = transform;
						if(heightStart2 == 1) t.name = groupName + "_" + (heightStart2 + levelHeight + heightStart-2);
						else t.name = groupName + "_" + (heightStart2 + levelHeight + heightStart-1);
						t.localScale = new Vector3(1, heightStart1, 1);
							
						t.gameObject.layer = LayerMask.NameToLayer("Level");
						t.gameObject.tag = "Level";
						FixGradients(t);
						
						// The nav link sits on the top surface of the column, at base height plus
						// height, under _NavLinks.
						Transform navLinkInst = (Transform)Instantiate(navLink,new Vector3(h, heightStart2, w) + Vector3.up * heightStart,Quaternion.identity);
						navLinkInst.parent = _NavLinks.transform;
					}
				}
				
				if (cellType==99) {
					// For type 99 cells Mayhem uses at most six, counted by baseCount; the other
					// modes use every one.
					if (GameManager.settings.opt_playMode!=PlayModes.Mayhem || baseCount < 6) {
						
						Transform tb = null;
						
						// Mayhem, or a tower placement setting of 0, makes the cell a base; a
						// setting of 1 in Skirmish or Defense makes it a spawn tower coloured and
						// ringed from connection entry 1. Mayhem bases are held in
						// tempBaseLocations until they are allocated after the loop.
						if (GameManager.settings.opt_playMode == PlayModes.Mayhem || (GameManager.settings.opt_playMode == PlayModes.Skirmish && GameManager.settings.opt_skirmishTowerPlacement==0) || (GameManager.settings.opt_playMode == PlayModes.Defense && GameManager.settings.opt_defenseTowerPlacement==0) ) {
							tb = (Transform)Instantiate(cubeBase, new Vector3(h+levelOffset, heightStart2 - 0.7f, w+levelOffset), Quaternion.identity);
							Destroy(tb.GetComponent<Special>());
							// Bases start 0.7 below the base height and are then raised by the
							// cell height plus 16, with their collider off.
							tb.GetComponent<Collider>().enabled=false;
							
							tb.position += new Vector3(0,heightStart + 16.0f,0);
							tb.name = groupName + "_base";
							
							if (GameManager.settings.opt_playMode == PlayModes.Mayhem) {
								tempBaseLocations.Add(tb);
							} else {
								baseLocations.Add(tb);
							}
						} else if (GameManager.settings.opt_playMode == PlayModes.Skirmish && GameManager.settings.opt_skirmishTowerPlacement==1) {
							tb = (Transform)Instantiate(cubeSpawn,  new Vector3(h+levelOffset, heightStart2 - 0.7f, w+levelOffset), Quaternion.identity);
							Destroy(tb.GetComponent<Special>());
							tb.position += new Vector3(0,heightStart + 16.0f,0);
							tb.name = groupName + "_spawn";
							tb.SendMessage("SetTowerTeam",1);
							tb.GetComponent<Renderer>().material.SetColor("_Color",GameManager.connectionList[1].pPlayerMaterial.GetColor("_Color")); 
							tb.GetComponent<Renderer>().material.SetColor("_Emission",GameManager.connectionList[1].pPlayerMaterial.GetColor("_Color"));
							tb.SendMessage("SetupRings",GameManager.connectionList[1].pPlayerProjectiles);
							
							spawnLocations.Add(tb);
						} else if (GameManager.settings.opt_playMode == PlayModes.Defense && GameManager.settings.opt_defenseTowerPlacement==1) {
							tb = (Transform)Instantiate(cubeSpawn,  new Vector3(h+levelOffset, heightStart2 - 0.7f, w+levelOffset), Quaternion.identity);
							Destroy(tb.GetComponent<Special>());
							tb.position += new Vector3(0,heightStart + 16.0f,0);
							tb.name = groupName + "_spawn";
							tb.SendMessage("SetTowerTeam",1);
							tb.GetComponent<Renderer>().material.SetColor("_Color",GameManager.connectionList[1].pPlayerMaterial.GetColor("_Color"));
							tb.GetComponent<Renderer>().material.SetColor("_Emission",GameManager.connectionList[1].pPlayerMaterial.GetColor("_Color"));
							tb.SendMessage("SetupRings",GameManager.connectionList[1].pPlayerProjectiles);
							
							spawnLocations.Add(tb);
						}
						
						baseCount++;
					}
					
				} else if (cellType==98) {
					
					// Type 98 cells swap the roles of type 99: spawn towers when placement is 0,
					// bases in Skirmish with placement 1, and in Defense with placement 1 only the
					// cell whose countdown equals randPosition becomes a base. Example: with 3
					// positions and randPosition 1, the second type-98 cell is the base and the
					// first and third are spawns. In Mayhem these cells create nothing.
					Transform ts = null;
					
					if((GameManager.settings.opt_playMode == PlayModes.Skirmish && GameManager.settings.opt_skirmishTowerPlacement==0) || (GameManager.settings.opt_playMode == PlayModes.Defense && GameManager.settings.opt_defenseTowerPlacement==0) ) {
						ts = (Transform)Instantiate(cubeSpawn,  new Vector3(h+levelOffset, heightStart2 - 0.7f, w+levelOffset), Quaternion.identity);
						Destroy(ts.GetComponent<Special>());
						ts.position += new Vector3(0,heightStart + 16.0f,0);
						ts.name = groupName + "_spawn";
						ts.SendMessage("SetTowerTeam",1);
						ts.GetComponent<Renderer>().material.SetColor("_Color",GameManager.connectionList[1].pPlayerMaterial.GetColor("_Color"));
						ts.GetComponent<Renderer>().material.SetColor("_Emission",GameManager.connectionList[1].pPlayerMaterial.GetColor("_Color"));
						ts.SendMessage("SetupRings",GameManager.connectionList[1].pPlayerProjectiles);
						
						spawnLocations.Add(ts);
					} else if (GameManager.settings.opt_playMode == PlayModes.Skirmish && GameManager.settings.opt_skirmishTowerPlacement==1) {
						ts = (Transform)Instantiate(cubeBase,  new Vector3(h+levelOffset, heightStart2 - 0.7f, w+levelOffset), Quaternion.identity);
						Destroy(ts.GetComponent<Special>());
						ts.GetComponent<Collider>().enabled=false;
						
						ts.position += new Vector3(0,heightStart + 16.0f,0);
						ts.name = groupName + "_base";
						baseLocations.Add(ts);
					} else if (GameManager.settings.opt_playMode == PlayModes.Defense && GameManager.settings.opt_defenseTowerPlacement==1) {
						if(numPositions==randPosition) {
							ts = (Transform)Instantiate(cubeBase,  new Vector3(h+levelOffset, heightStart2 - 0.7f, w+levelOffset), Quaternion.identity);
							Destroy(ts.GetComponent<Special>());
							ts.GetComponent<Collider>().enabled=false;
							
							ts.position += new Vector3(0,heightStart + 16.0f,0);
							ts.name = groupName + "_base";
							baseLocations.Add(ts);
						} else {
							ts = (Transform)Instantiate(cubeSpawn,  new Vector3(h+levelOffset, heightStart2 - 0.7f, w+levelOffset), Quaternion.identity);
							Destroy(ts.GetComponent<Special>());
							ts.position += new Vector3(0,heightStart + 16.0f,0);
							ts.name = groupName + "_spawn";
							ts.SendMessage("SetTowerTeam",1);
							ts.GetComponent<Renderer>().material.SetColor("_Color",GameManager.connectionList[1].pPlayerMaterial.GetColor("_Color"));
							ts.GetComponent<Renderer>().material.SetColor("_Emission",GameManager.connectionList[1].pPlayerMaterial.GetColor("_Color"));
							ts.SendMessage("SetupRings",GameManager.connectionList[1].pPlayerProjectiles);
							
							spawnLocations.Add(ts);
						}
						numPositions-=1;
					}
					
				} else if (cellType==97) {
					// Type 97 places a tower parented to the level, starting 0.5 below the base
					// height and raised by the cell height.
					Transform tt = (Transform)Instantiate(cubeTower, new Vector3(h+levelOffset, heightStart2 - 0.5f, w+levelOffset), Quaternion.identity);
					Destroy(tt.GetComponent<Special>());
					tt.position += new Vector3(0,heightStart,0);
					tt.name = groupName;
					tt.parent = transform;
				} else if (cellType==96) {
					// Type 96 records a placement slot instead of an object; its id equals its
					// list index, which the distance table below depends on. The name uses base
					// height minus 1, so cell 12 with base height 1 becomes "12_0", and the
					// indexers add or reset its grid entries to free.
					Placement p = new Placement();
					p.id = placementLocations.Count;
					p.pos = new Vector3(h+levelOffset, heightStart2, w+levelOffset);
					p.cellid = cellId;
					p.name = placementArray[0] + "_" + (heightStart2-1);
					placementLocations.Add(p);
					gridCanPlace[p.name] = 1;
					gridOccupants[p.name] = 0;
					p = null;
				} else if (cellType== 95) {
					
					// Type 95 adds a bonus marker whose renderer is hidden.
					Transform tbonus = (Transform)Instantiate(cubeBonus, new Vector3(h+levelOffset, heightStart2 - 0.5f, w+levelOffset), Quaternion.identity);
					Destroy(tbonus.GetComponent<Special>());
					tbonus.name = "Bonus_" + groupName;
					
					tbonus.GetComponent<Renderer>().enabled = false;
					
					bonusLocations.Add(tbonus);
				}
				
								
			}
			
			// Mayhem bases are kept only for as many connections as exist: for each i below the
			// connection count the base at positionAllocations[i] is kept, otherwise that base is
			// destroyed. With six bases and four connections, four are kept in allocation order
			// and two are removed.
			if (GameManager.settings.opt_playMode == PlayModes.Mayhem) {
				// now add available positions for mayhem based on max players
				for (int i=0;i<tempBaseLocations.Count; i++) {
					// ok we know how many connections, so chose these eh?
					if (i<GameManager.connectionList.Count) {
						baseLocations.Add(tempBaseLocations[_NetworkManager.inst.positionAllocations[i]]);
					} else {
						Destroy(tempBaseLocations[_NetworkManager.inst.positionAllocations[i]].gameObject);
					}
				}
				tempBaseLocations.Clear();
			}
			
			// finally lastly, lets add the scripts
			for (int i=0; i<baseLocations.Count; i++) {
				
				if ( GameManager.settings.opt_playMode == PlayModes.Mayhem && GameManager.settings.opt_teams) {
					baseLocations[i].SendMessage("SetTowerTeam",GameManager.connectionList[i].pIndex);
					baseLocations[i].SendMessage("SetTowerSide",GameManager.connectionList[i].pTeam);
					baseLocations[i].gameObject.layer = LayerMask.NameToLayer(((Side)GameManager.connectionList[i].pTeam).ToString());
				} else {
					baseLocations[i].SendMessage("SetTowerTeam",GameManager.connectionList[i].pIndex);
					baseLocations[i].SendMessage("SetTowerSide",GameManager.connectionList[i].pTeam);
					baseLocations[i].gameObject.layer = LayerMask.NameToLayer(((Side)i).ToString());
				}
				GameManager.connectionList[i].pBaseTransform = baseLocations[i];
				baseLocations[i].GetComponent<Renderer>().material.SetColor("_Color",GameManager.connectionList[i].pPlayerMaterial.GetColor("_Color"));
				baseLocations[i].GetComponent<Renderer>().material.SetColor("_Emission",GameManager.connectionList[i].pPlayerMaterial.GetColor("_Color"));
				baseLocations[i].SendMessage("SetupRings",GameManager.connectionList[i].pPlayerProjectiles);
				
				if (GameManager.settings.opt_playMode!=PlayModes.Mayhem) {
					// Outside Mayhem every base takes its enemy colour from connection entry 1.
					baseLocations[i].SendMessage("SetEnemyColor",GameManager.connectionList[1].pPlayerProjectiles);
				}
			}
			
			// The first spawn point is bound to entry 1 as its base, on the TeamB layer, with
			// entry 0's projectiles as its enemy colour.
			if (spawnLocations.Count>0) {
				spawnLocations[0].gameObject.layer = LayerMask.NameToLayer("TeamB");
				spawnLocations[0].SendMessage("SetTowerTeam",GameManager.connectionList[1].pIndex);
				GameManager.connectionList[1].pBaseTransform = spawnLocations[0];
				
				spawnLocations[0].GetComponent<Renderer>().material.SetColor("_Color",GameManager.connectionList[1].pPlayerMaterial.GetColor("_Color"));
				spawnLocations[0].GetComponent<Renderer>().material.SetColor("_Emission",GameManager.connectionList[1].pPlayerMaterial.GetColor("_Color"));
				spawnLocations[0].SendMessage("SetupRings",GameManager.connectionList[1].pPlayerProjectiles);
				spawnLocations[0].SendMessage("SetEnemyColor",GameManager.connectionList[0].pPlayerProjectiles);
			}	
		} else {
			D.Log("*** NO LEVEL DATA FOUND!!!");
			yield break;
		}
		
		
		// base stuff
		yield return null;
		
		yield return null;
		
		yield return null;
		
		// add attack towers to bases
		if (GameManager.settings.opt_playMode!=PlayModes.Defense) {
			// if not defense mode, place some cubes on newly created bases
			for (int i=0; i<baseLocations.Count; i++) {
				// SetBase(true) arms the bases in every mode but Defense; spawn points get
				// SetBase(false) below.
				baseLocations[i].SendMessage("SetBase",true);
			}
		}

		if (bonusLocations.Count>0) {
			// One occupied flag per bonus marker, all false at the start.
			bonusOccupied = new bool[bonusLocations.Count];
			for (int i=0; i<bonusOccupied.Length; i++) {
				bonusOccupied[i] = false;
			}
		}
		
		// positin the players bases to spawn locations
		for (int i=0; i<spawnLocations.Count; i++) {
			Transform baseTransPos = spawnLocations[i];
			baseTransPos.SendMessage("SetBase",false);
			if (GameManager.settings.opt_playMode == PlayModes.Skirmish) {
				// In Skirmish entry 1's base transform is overwritten on each pass, so the last
				// spawn point in the list wins.
				GameManager.connectionList[1].pBaseTransform = baseTransPos;
			}
		}
		
		D.Log("Starting Wave Stuff for : " + GameManager.settings.opt_playMode );
		// The wave coroutine is started by name only when LoadWaveDetails succeeds for LevelName.
		switch(GameManager.settings.opt_playMode) {
			case PlayModes.Defense:			
				if(LoadWaveDetails(LevelName)) StartCoroutine("WaveStuffDefense");
				else D.Log("*** Problem with Wave data!");
				break;
			case PlayModes.Skirmish:			
				if(LoadWaveDetails(LevelName)) StartCoroutine("WaveStuffSkirmish");
				else D.Log("*** Problem with Wave data!");
				break;
			case PlayModes.Mayhem:			
				if(LoadWaveDetails(LevelName)) StartCoroutine("WaveStuffMayhem");
				else D.Log("*** Problem with Wave data!");
				break;
		}
		
		// Outside Defense each placement gets an n-by-n row of straight-line distances and
		// absolute height gaps, zero at its own id. Example: positions (0,1,0) and (3,2,4) give
		// distance √26 ≈ 5.10 and height 1.
		if (GameManager.settings.opt_playMode!=PlayModes.Defense) {
			// add the distances to each placement
			for (int i=0; i<placementLocations.Count; i++) {
				
				placementLocations[i].distance = new float[placementLocations.Count];
				placementLocations[i].height = new float[placementLocations.Count];
				
				for (int j=0; j<placementLocations.Count; j++) {
					if (j==placementLocations[i].id) {
						placementLocations[i].distance[j] = 0.0f;
						placementLocations[i].height[j] = 0.0f;
					} else {
						placementLocations[i].distance[j] = Vector3.Distance(placementLocations[i].pos,placementLocations[j].pos);
						placementLocations[i].height[j] = Mathf.Abs(placementLocations[i].pos.y - placementLocations[j].pos.y);
					}
				}
			}	
			
			
		}
		
		// LoadLevelPlacements runs as its own coroutine, so this one ends without waiting for it.
		StartCoroutine(LoadLevelPlacements( LevelName ));
	}
}
