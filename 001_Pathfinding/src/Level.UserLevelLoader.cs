/*
 * Builds a playable level from the selected user level's text data, spread over several frames as
 * a coroutine. The level string holds a header (width, height, count of end positions) and then
 * one record per cell, separated by '|'. Each record may add a ground block, a nav link, a base, a
 * spawner, a tower, a placement location or a bonus pickup, filling the shared lists and grid
 * dictionaries. The child meshes are then merged into the level's and the placement grid's
 * MeshFilter, and the A* graph is rescanned. Bases are then bound to players in
 * GameManager.connectionList, the wave coroutine for the play mode is started, placement distances
 * are precomputed, and LoadLevelPlacements runs last.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Pathfinding;
using JsonFx.Json;

//------------------------------------------------------
//------------------------------------------------------
public partial class Level : Photon.MonoBehaviour
{        
	//------------------------------------------------------
	//------------------------------------------------------	    
    public IEnumerator LoadLevelLocal()
    {
        loadLevelMesh = true;
        // baseCounter counts the bonus pickups placed further down and caps them at four, so it
        // must start from zero on every load.
        baseCounter = 0;                
        // With the level at unit scale, the localScale values set on parented blocks below equal
        // their world sizes, and the combined mesh matches them.
        transform.localScale = Vector3.one;
        
        string leveldat = UserLevels.selectedUserLevel.leveldata;

        // Empty level data waits one frame, logs and ends the coroutine: nothing is built and no
        // wave coroutine is started.
        if (leveldat.Length == 0)
        {
            yield return null;
            UnityEngine.Debug.Log("No level data in user level....");
            yield break;
        }

        // Header fields 0, 1 and 4 are read as width, height and the number of end positions;
        // fields 2 and 3 are not used here. The cell loop below reads parts 1 to Length-2, so the
        // final part is never read as a cell.
        string[] parts = leveldat.Split('|');
        string[] header = parts[0].Split(',');
        width = Convert.ToInt32(header[0]);
        height = Convert.ToInt32(header[1]);
        numPositions = Convert.ToInt32(header[4]);
        placementGrid.SetActive(true);
        // Random.Range with ints excludes the upper bound, so randPosition is in
        // 0..numPositions-1. numPositions is then lowered by one and counts down at each Defense
        // end cell. Example: header 3 gives randPosition 0, 1 or 2 and numPositions 2. End cells
        // then see 2, 1 and 0, and the one equal to randPosition becomes the base. With a header
        // of 1, the first end cell is the base.
        if (numPositions > 1)
        {
            randPosition = UnityEngine.Random.Range(0, numPositions);
            numPositions--;
        }
        else
        {
            randPosition = 0;
            numPositions--;
        }
        // Field of view grows with the larger side. Example: a 10 by 6 level gives 23, and
        // levelAngle.x of 30 then adds 9, for 32.
        if (width > height)
        {
            cameraDefaultFOV = 13f + width;
        }
        else
        {
            cameraDefaultFOV = 13f + height;
        }
        normalCamera.fieldOfView = cameraDefaultFOV + levelAngle.x * 0.3f;
        gridOccupants.Clear();
        gridCanPlace.Clear();
        string placementdat = UserLevels.selectedUserLevel.placementdata;
        if (placementdat.Length > 0)
        {
            // Placement data is a '|' list of grid keys. "OK" entries and repeats are skipped,
            // since Dictionary.Add would throw on a duplicate. Each key starts unoccupied (0) and
            // placeable (1), and is later matched against refnum.
            string[] cells = placementdat.Split('|');
            foreach (string cell in cells)
            {
                if (cell != "OK" && !gridOccupants.ContainsKey(cell))
                {
                    gridOccupants.Add(cell, 0);
                    gridCanPlace.Add(cell, 1);
                    gridOccupantsKeys.Add(cell);
                }
            }
        }
        yield return null;

        // Outside Defense, the base prefab is replaced by the CubeSpawnPlayer resource before any
        // base is instantiated.
        if (GameManager.settings.opt_playMode != PlayModes.Defense)
        {
            cubeBase = (Transform)(Resources.Load("CubeSpawnPlayer", typeof(Transform)));
        }
        		        
        // One floor slab covers the whole grid plus a two-unit border on each side. Its x scale
        // comes from height and its z scale from width, because cell rows map to world x and
        // columns to world z below. DestroyImmediate removes the Tile component at once rather
        // than at frame end.
        Transform ground0 = (Transform)Instantiate(cubeTile, Vector3.zero, Quaternion.identity);
        DestroyImmediate(ground0.GetComponent<Tile>());
        ground0.parent = transform;
        ground0.localPosition = Vector3.zero;                
        ground0.localScale = new Vector3(height + 4, 1, width + 4);        
        ground0.name = "0_0";
        ground0.gameObject.layer = LayerMask.NameToLayer("Level");
		ground0.gameObject.tag = "Level";
     	FixGradients(ground0);              
        //
        int sum = 0;
        int spawnCount = 0;
        int baseCount = 0;
        // Highest block top seen, used at the end to lift the camera rig.
        float maxHeight = 0;
        // Mayhem bases wait here until network position allocations are known, after the mesh
        // merge and the delay.
        List<Transform> tempBaseLocations = new List<Transform>();

        for (int i = 1; i < parts.Length - 1; i++)
        {
            string[] param = parts[i].Split(','); 
                                             
            string index = string.Empty;
            string refnum = string.Empty;
            int dex = 0;
            float depth = 1;
            float yLevel = 0;
            int cellType = 0;
            // Three fields mean index, depth and type on the floor. Four fields mean index,
            // yLevel, depth and type. Any other count leaves index empty, dex 0, depth 1 and type
            // 0. Invariant culture makes '.' the decimal separator in any locale.
            if (param.Length == 3)
            {
                index = param[0];
                dex = Convert.ToInt32(index);
                depth = float.Parse(param[1], System.Globalization.CultureInfo.InvariantCulture);
                cellType = Convert.ToInt32(param[2]);
                yLevel = 0;                
            }
            else if (param.Length == 4)
            {
                index = param[0];
                dex = Convert.ToInt32(index);
                yLevel = float.Parse(param[1], System.Globalization.CultureInfo.InvariantCulture);
                depth = float.Parse(param[2], System.Globalization.CultureInfo.InvariantCulture);
                cellType = Convert.ToInt32(param[3]);
            }            

            // The grid is centred on the origin by subtracting half the width and height. Example:
            // width 10 subtracts 5 from the column GetWidth returns.
            int x = GetWidth(dex, (int)height) - Mathf.RoundToInt(width / 2f);
            int y = GetHeight(dex, (int)height) - Mathf.RoundToInt(height / 2f);
            
            Transform groundTile = null;
            float heightOffset = depth;
            float offset = 0;
            if (yLevel + depth > maxHeight)
            {
                maxHeight = yLevel + depth;
            }
            // Blocks are built only for cells deeper than one unit, or for raised cells whose type
            // is below 50, so the marker types 96 to 99 never get a raised block. A flat floor
            // cell of depth 1 is already covered by the slab.
            if (depth > 1 || (yLevel > 0 && cellType < 50))
            {
                // A floor-level block starts at 1, on top of the slab, and is one unit shorter.
                // Example: depth 3 gives a block from y 1 of height 2, with its top at 3.
                if (yLevel == 0)
                {
                    offset = 1;                                       
                    heightOffset-=1;
                }                
                groundTile = (Transform)Instantiate(cubeTiles[UnityEngine.Random.Range(0, cubeTiles.Length)], new Vector3(y + levelOffset, yLevel + offset, x + levelOffset), Quaternion.identity);
                Destroy(groundTile.GetComponent<Tile>());
                groundTile.parent = transform;                
                // Both branches name the block index_(top - 1). Example: index 12, yLevel 0, depth
                // 3 gives "12_2".
                if (yLevel == 1)
                {
                    groundTile.name = index + "_" + ((yLevel + depth) - 1).ToString();
                }
                else
                {
                    groundTile.name = index + "_" + ((yLevel + depth) - 1).ToString();
                }
                groundTile.localScale = new Vector3(1, heightOffset, 1);
                groundTile.gameObject.layer = LayerMask.NameToLayer("Level");
				groundTile.gameObject.tag = "Level";
                FixGradients(groundTile);                                
                
                //--------------------------------
                //embed the shit....
                if (yLevel < 2)
		        {
		            refnum = param[0] + "_" + heightOffset.ToString();
                }
                else
                {
		            refnum = param[0] + "_" + (heightOffset - 1 + yLevel).ToString();
                }
                
                // An invisible nav link marks the top of the cell under _NavLinks. It is not
                // parented to the level, so it is not merged into the level mesh.
                Transform ground = (Transform)Instantiate(navLink, new Vector3(y, yLevel, x) + Vector3.up * depth, Quaternion.identity);
                ground.parent = _NavLinks.transform;
                ground.GetComponent<UnityEngine.Renderer>().enabled = false;                                
                // A placement plane appears only where the placement data listed this key, and
                // only for user level type 0.
                if (gridCanPlace.ContainsKey(refnum) && (UserLevels.selectedUserLevel.type == 0))
                {
                    Transform placementTile = (Transform)Instantiate(planeTile, new Vector3(y, yLevel, x) + Vector3.up * depth, Quaternion.identity);
                    placementTile.parent = placementGrid.transform;
                }                
            }

            // The grid index is also used as the placement cellid and as the threshold value for
            // bonus placement.
            int towerNum = dex;

            // Cell type 99: Mayhem accepts at most six of these cells; other modes accept any
            // number. Mayhem and placement option 0 make a player base. Placement option 1 makes
            // an enemy spawner tinted with connection 1's colour. All of them sit 16 units above
            // the cell top.
            if (cellType == 99) //spawn
            {
                if (GameManager.settings.opt_playMode != PlayModes.Mayhem || spawnCount < 6)
                {
                    //------------

                    Transform spawnTile = null;

                    if (GameManager.settings.opt_playMode == PlayModes.Mayhem ||
                       (GameManager.settings.opt_playMode == PlayModes.Skirmish && GameManager.settings.opt_skirmishTowerPlacement == 0) ||
                       (GameManager.settings.opt_playMode == PlayModes.Defense && GameManager.settings.opt_defenseTowerPlacement == 0))
                    {
                        spawnTile = (Transform)Instantiate(cubeBase, new Vector3(y + levelOffset, yLevel - 0.7f, x + levelOffset), Quaternion.identity);                        
                        Destroy(spawnTile.GetComponent<Special>());
                        spawnTile.GetComponent<Collider>().enabled = false;
                        spawnTile.position = spawnTile.position + new Vector3(0, depth + 16, 0);
                        spawnTile.name = param[0] + "_base";                                                                       
                        // Mayhem bases are held back so that player assignment can follow the
                        // network allocations later on.
                        if (GameManager.settings.opt_playMode == PlayModes.Mayhem)
                        {
                            tempBaseLocations.Add(spawnTile);
                        }
                        else
                        {
                            baseLocations.Add(spawnTile);
                        }
                    }
                    else if (GameManager.settings.opt_playMode == PlayModes.Skirmish && GameManager.settings.opt_skirmishTowerPlacement == 1)
                    {
                        spawnTile = (Transform)Instantiate(cubeSpawn, new Vector3(y + levelOffset, yLevel - 0.7f, x + levelOffset), Quaternion.identity);
                        Destroy(spawnTile.GetComponent<Special>());                        
                        spawnTile.position = spawnTile.position + new Vector3(0, depth + 16, 0);
                        spawnTile.name = param[0] + "_spawn";
                        spawnTile.SendMessage("SetTowerTeam", 1);
                        spawnTile.GetComponent<Renderer>().material.SetColor("_Color", GameManager.connectionList[1].pPlayerMaterial.GetColor("_Color"));
                        spawnTile.GetComponent<Renderer>().material.SetColor("_Emission", GameManager.connectionList[1].pPlayerMaterial.GetColor("_Color"));
                        spawnTile.SendMessage("SetupRings", GameManager.connectionList[1].pPlayerProjectiles);
                        spawnLocations.Add(spawnTile);
                    }
                    else if (GameManager.settings.opt_playMode == PlayModes.Defense && GameManager.settings.opt_defenseTowerPlacement == 1)
                    {
                        spawnTile = (Transform)Instantiate(cubeSpawn, new Vector3(y + levelOffset, yLevel - 0.7f, x + levelOffset), Quaternion.identity);
                        Destroy(spawnTile.GetComponent<Special>());                        
                        spawnTile.position = spawnTile.position + new Vector3(0, depth + 16, 0);
                        spawnTile.name = param[0] + "_spawn";
                        spawnTile.SendMessage("SetTowerTeam", 1);
                        spawnTile.GetComponent<Renderer>().material.SetColor("_Color", GameManager.connectionList[1].pPlayerMaterial.GetColor("_Color"));
                        spawnTile.GetComponent<Renderer>().material.SetColor("_Emission", GameManager.connectionList[1].pPlayerMaterial.GetColor("_Color"));
                        spawnTile.SendMessage("SetupRings", GameManager.connectionList[1].pPlayerProjectiles);
                        spawnLocations.Add(spawnTile);
                    }
                    // Counted for every accepted spawn cell in every mode, but the count only
                    // limits Mayhem.
                    spawnCount++;
                    //
                }
            }
            else if (cellType == 98) //end
            {
                // Cell type 98 mirrors 99. Placement option 0 makes a spawner, Skirmish option 1
                // makes a base, and Defense option 1 makes one randomly chosen end cell the base
                // and the rest spawners. In Mayhem these cells build nothing.
                Transform spawnTile = null;
                
                if ((GameManager.settings.opt_playMode == PlayModes.Skirmish && GameManager.settings.opt_skirmishTowerPlacement == 0) ||
                    (GameManager.settings.opt_playMode == PlayModes.Defense && GameManager.settings.opt_defenseTowerPlacement == 0))
                {
                    spawnTile = (Transform)Instantiate(cubeSpawn, new Vector3(y + levelOffset, yLevel - 0.7f, x + levelOffset), Quaternion.identity);
                    Destroy(spawnTile.GetComponent<Special>());
                    spawnTile.position = spawnTile.position + new Vector3(0, depth + 16, 0);
                    spawnTile.name = param[0] + "_spawn";
                    spawnTile.SendMessage("SetTowerTeam", 1);
                    spawnTile.GetComponent<Renderer>().material.SetColor("_Color", GameManager.connectionList[1].pPlayerMaterial.GetColor("_Color"));
                    spawnTile.GetComponent<Renderer>().material.SetColor("_Emission", GameManager.connectionList[1].pPlayerMaterial.GetColor("_Color"));
                    spawnTile.SendMessage("SetupRings", GameManager.connectionList[1].pPlayerProjectiles);
                    spawnLocations.Add(spawnTile);
                }
                else if (GameManager.settings.opt_playMode == PlayModes.Skirmish && GameManager.settings.opt_skirmishTowerPlacement == 1)
                {
                    spawnTile = (Transform)Instantiate(cubeBase, new Vector3(y + levelOffset, yLevel - 0.7f, x + levelOffset), Quaternion.identity);
                    Destroy(spawnTile.GetComponent<Special>());
                    spawnTile.GetComponent<Collider>().enabled = false;
                    spawnTile.position = spawnTile.position + new Vector3(0, depth + 16, 0);
                    spawnTile.name = param[0] + "_base";                    
                    baseLocations.Add(spawnTile);
                }
                else if (GameManager.settings.opt_playMode == PlayModes.Defense && GameManager.settings.opt_defenseTowerPlacement == 1)
                {
                    if (numPositions == randPosition)
                    {
                        spawnTile = (Transform)Instantiate(cubeBase, new Vector3(y + levelOffset, yLevel - 0.7f, x + levelOffset), Quaternion.identity);
                        Destroy(spawnTile.GetComponent<Special>());
                        spawnTile.GetComponent<Collider>().enabled = false;
                        spawnTile.position = spawnTile.position + new Vector3(0, depth + 16, 0);
                        spawnTile.name = param[0] + "_base";                        
                        baseLocations.Add(spawnTile);
                    }
                    else
                    {
                        spawnTile = (Transform)Instantiate(cubeSpawn, new Vector3(y + levelOffset, yLevel - 0.7f, x + levelOffset), Quaternion.identity);
                        Destroy(spawnTile.GetComponent<Special>());
                        spawnTile.position = spawnTile.position + new Vector3(0, depth + 16, 0);
                        spawnTile.name = param[0] + "_spawn";
                        spawnTile.SendMessage("SetTowerTeam", 1);
                        spawnTile.GetComponent<Renderer>().material.SetColor("_Color", GameManager.connectionList[1].pPlayerMaterial.GetColor("_Color"));
                        spawnTile.GetComponent<Renderer>().material.SetColor("_Emission", GameManager.connectionList[1].pPlayerMaterial.GetColor("_Color"));
                        spawnTile.SendMessage("SetupRings", GameManager.connectionList[1].pPlayerProjectiles);
                        spawnLocations.Add(spawnTile);
                    }
                    // Lowered for every Defense end cell, base or not, so each cell is compared
                    // against a distinct count.
                    numPositions--;
                }
            }
            else if (cellType == 97) //tower                       
            {
                // The tower is parented to the level, so its mesh is merged into the level mesh
                // below and its own renderer is removed.
                Transform spawnTile = (Transform)Instantiate(cubeTower, new Vector3(y + levelOffset, yLevel - 0.5f, x + levelOffset), Quaternion.identity);
                Destroy(spawnTile.GetComponent<Special>());
                spawnTile.position = spawnTile.position + new Vector3(0, depth, 0);
                spawnTile.name = param[0];
                spawnTile.parent = this.transform;                
            }
            else if (cellType == 96) //placement grid
            {                
                // Cell type 96: a placement plane, plus a Placement whose id is its index in
                // placementLocations. The grid dictionaries are written by indexer, so a key
                // already loaded from placement data is overwritten rather than causing a throw.
                Transform groundtile = (Transform)Instantiate(planeTile, new Vector3(y, yLevel, x), Quaternion.identity);
                groundtile.parent = placementGrid.transform;
                
                Placement p = new Placement();
                p.id = placementLocations.Count;
                p.pos = new Vector3(y + levelOffset, yLevel, x + levelOffset);
                p.cellid = towerNum;
                p.name = param[0] + "_" + (yLevel - 1);                                        
                placementLocations.Add(p);
                
                gridCanPlace[p.name] = 1;
                gridOccupants[p.name] = 0;
                p = null;
            }            
            else
            {
                // yLevel + offset is above 0.5 only for cells raised off the floor or given a
                // floor-level block. Those cells become bonus candidates if CanPlaceGrid accepts
                // their refnum.
                if (yLevel + offset > 0.5f)
                {                    
                    if (CanPlaceGrid(refnum, 1))
                    {
                       	if (baseCounter < 4)
                        {
                        	//place bonus random
	                        
	                        int rnd = (parts.Length / 5) * (baseCounter + 1);

	                        if (towerNum > rnd)
	                        {
	                            Transform bonusTile = (Transform)Instantiate(cubeBonus, new Vector3(y + levelOffset, yLevel - 0.5f, x + levelOffset), Quaternion.identity);
	                            Destroy(bonusTile.GetComponent<Special>());
	                            bonusTile.name = "Bonus_" + param[0];
	                            // The bonus is hidden and not parented, so it stays out of the
	                            // merged mesh.
	                            bonusTile.GetComponent<Renderer>().enabled = false;
	                            bonusTile.position = bonusTile.position + new Vector3(0, depth, 0);                                                                      
	                            bonusLocations.Add(bonusTile);
	                            baseCounter++;
	                        }
                        }
                    }
                }
            }           
        }        
        yield return null;
        
        //---------------
        int iCtr = 0;
        D.Log("Combine Meshes");
        // Every child MeshFilter except the level's own is copied into the combine list with its
        // world matrix. Then its renderer and filter are removed, while its GameObject and
        // collider stay for the A* scan. The slot of the level's own filter keeps its default
        // value.
        MeshFilter[] pieces = this.gameObject.GetComponentsInChildren<MeshFilter>();
        CombineInstance[] combineAccess = new CombineInstance[pieces.Length];
        while (iCtr < pieces.Length)
        {
            if (pieces[iCtr].gameObject != this.gameObject)
            {
                combineAccess[iCtr].mesh = pieces[iCtr].mesh;
                combineAccess[iCtr].transform = pieces[iCtr].transform.localToWorldMatrix;
                Destroy(pieces[iCtr].gameObject.GetComponent<MeshRenderer>());                
                Destroy(pieces[iCtr]);
            }
            iCtr++;
        }        
        MeshFilter currentMf = this.gameObject.GetComponent<MeshFilter>();
        // Without a MeshFilter on the level, only a log entry is written; the pieces' renderers
        // have already been removed either way.
        if (currentMf)//important! mainmaps break here 
        {
            currentMf.mesh = new Mesh();
            currentMf.mesh.CombineMeshes(combineAccess);        
        }
        else
        {
            UnityEngine.Debug.Log("Not got meshfilter for Level");
        }
        //
        //---------------                
        pieces = placementGrid.GetComponentsInChildren<MeshFilter>();
        combineAccess = new CombineInstance[pieces.Length];        
        
        iCtr = 0;
        while (iCtr < pieces.Length)
        {
            if (pieces[iCtr].gameObject != placementGrid)
            {
                combineAccess[iCtr].mesh = pieces[iCtr].mesh;
                combineAccess[iCtr].transform = pieces[iCtr].transform.localToWorldMatrix;
                pieces[iCtr].mesh = null;
                Destroy(pieces[iCtr].gameObject);            
            }
            iCtr++;
        }
        currentMf = placementGrid.GetComponent<MeshFilter>();
        if (currentMf)//important! mainmaps break here 
        {
            currentMf.mesh = new Mesh();
            currentMf.mesh.CombineMeshes(combineAccess);                
        }
        else
        {
            UnityEngine.Debug.Log("Not got meshfilter for Grid");
        }
        //
        //---------------
        D.Log("End Combine Meshes");        
        // The grid is hidden once merged.
        placementGrid.SetActive(false);
        
        if (astar != null)
        {
            // The scan runs after all blocks and colliders are in place, so the graph reflects the
            // final terrain.
            astar.Scan();
        }
        else
        {
            UnityEngine.Debug.Log("**ERROR: No AstarPath Component Found!");
        }
        
        yield return new WaitForSeconds(0.5f);//wait for updates before checking baseLocations

        // Mayhem: player i gets the held-back base at index positionAllocations[i], and bases
        // beyond the player count are destroyed. Example: 4 bases, 2 players and allocations
        // [2,0,3,1] give players bases 2 and 0 and destroy bases 3 and 1.
        if (GameManager.settings.opt_playMode == PlayModes.Mayhem)
        {
            for (int i = 0; i < tempBaseLocations.Count; i++)
            {
                if (i < GameManager.connectionList.Count)
                {
                    baseLocations.Add(tempBaseLocations[_NetworkManager.inst.positionAllocations[i]]);
                }
                else
                {
                	Destroy(tempBaseLocations[_NetworkManager.inst.positionAllocations[i]].gameObject);
                }
            }
            tempBaseLocations.Clear();            
        }                
                
        // Base i belongs to connectionList[i]. Its layer is named from the Side enum by team in
        // Mayhem with teams, or by list position otherwise. Outside Mayhem, bases also get
        // connection 1's projectiles as the enemy colour.
        for (int i = 0; i < baseLocations.Count; i++)
        {            	        		            
	        if (GameManager.settings.opt_playMode == PlayModes.Mayhem && GameManager.settings.opt_teams == true)	        
	        {                
                baseLocations[i].SendMessage("SetTowerTeam", GameManager.connectionList[i].pIndex);                
                baseLocations[i].SendMessage("SetTowerSide", GameManager.connectionList[i].pTeam);        		
        		baseLocations[i].gameObject.layer = LayerMask.NameToLayer(((Side)GameManager.connectionList[i].pTeam).ToString());
	        }            
	        else
	        {
                baseLocations[i].SendMessage("SetTowerTeam", GameManager.connectionList[i].pIndex);
                baseLocations[i].SendMessage("SetTowerSide", GameManager.connectionList[i].pTeam);        		
        		baseLocations[i].gameObject.layer = LayerMask.NameToLayer(((Side)i).ToString());
	        }
            
            GameManager.connectionList[i].pBaseTransform = baseLocations[i];

            baseLocations[i].GetComponent<Renderer>().material.SetColor("_Color", GameManager.connectionList[i].pPlayerMaterial.GetColor("_Color"));
            baseLocations[i].GetComponent<Renderer>().material.SetColor("_Emission", GameManager.connectionList[i].pPlayerMaterial.GetColor("_Color"));
            baseLocations[i].SendMessage("SetupRings", GameManager.connectionList[i].pPlayerProjectiles);
            if (GameManager.settings.opt_playMode != PlayModes.Mayhem)
            {
                baseLocations[i].SendMessage("SetEnemyColor", GameManager.connectionList[1].pPlayerProjectiles);
            }
        }

        // The first spawner belongs to connection 1 on layer TeamB and becomes its base transform,
        // using connection 0's projectiles as the enemy colour.
        if (spawnLocations.Count > 0)
        {
            spawnLocations[0].gameObject.layer = LayerMask.NameToLayer("TeamB");
            spawnLocations[0].SendMessage("SetTowerTeam", GameManager.connectionList[1].pIndex);
            GameManager.connectionList[1].pBaseTransform = spawnLocations[0];
            spawnLocations[0].GetComponent<Renderer>().material.SetColor("_Color", GameManager.connectionList[1].pPlayerMaterial.GetColor("_Color"));
            spawnLocations[0].GetComponent<Renderer>().material.SetColor("_Emission", GameManager.connectionList[1].pPlayerMaterial.GetColor("_Color"));
            spawnLocations[0].SendMessage("SetupRings", GameManager.connectionList[1].pPlayerProjectiles);            
            spawnLocations[0].SendMessage("SetEnemyColor", GameManager.connectionList[0].pPlayerProjectiles);              
        }        

        yield return null;
        yield return null;
        yield return null;

        UnityEngine.Debug.Log("Max Height Tile: " + maxHeight);

        // The camera rig rises by the height above 5. Example: a tallest top of 8 lifts it 3
        // units.
        if (maxHeight > 5)
        {
            cameraNull.transform.position = cameraNull.transform.position + (Vector3.up * (maxHeight - 5));
        }

        // In Defense no base is flagged with SetBase true.
        if (GameManager.settings.opt_playMode != PlayModes.Defense)
        {
            for (int i = 0; i < baseLocations.Count; i++)
            {                
                baseLocations[i].SendMessage("SetBase", true);
            }
        }

        if (bonusLocations.Count > 0)
        {
            // One occupied flag per bonus, all free. With no bonuses the array is left as it was.
            bonusOccupied = new bool[bonusLocations.Count];
            for (int i = 0; i < bonusOccupied.Length; i++)
            {
                bonusOccupied[i] = false;
            }
        }

        //---
        foreach (Transform spawnTile in spawnLocations)
        {
            // Each spawner is told it is not a base. In Skirmish, connection 1's base transform
            // ends up as the last spawner in the list, replacing the first-spawner assignment
            // above.
            spawnTile.SendMessage("SetBase", false);
            if (GameManager.settings.opt_playMode == PlayModes.Skirmish)
            {
                GameManager.connectionList[1].pBaseTransform = spawnTile;
            }
        }

        D.Log("Starting Wave Stuff for : " + GameManager.settings.opt_playMode);

        // The mode's wave coroutine is started by name, and only when LoadWaveDetails reports
        // success.
        switch (GameManager.settings.opt_playMode)
        {
            case PlayModes.Defense:
                if (LoadWaveDetails("NOTHING"))
                {                    
                    StartCoroutine("WaveStuffDefense");
                }
                else
                {
                    D.Log("*** Problem with Wave data!");
                }
                break;
            case PlayModes.Skirmish:
                if (LoadWaveDetails("NOTHING"))
                {                    
                    StartCoroutine("WaveStuffSkirmish");
                }
                else
                {
                    D.Log("*** Problem with Wave data!");
                }
                break;
            case PlayModes.Mayhem:
                if (LoadWaveDetails("NOTHING"))
                {                    
                    StartCoroutine("WaveStuffMayhem");
                }
                else
                {
                    D.Log("*** Problem with Wave data!");
                }
                break;
        }

        // Outside Defense, each placement gets distance and height-difference arrays indexed by
        // placement id. Because id equals list index, j equal to id is the placement itself and
        // gets 0. Work grows with the square of the count: 100 placements fill 10,000 entries.
        if (GameManager.settings.opt_playMode != PlayModes.Defense)
        {
            for (int i = 0; i < placementLocations.Count; i++)
            {                            
                placementLocations[i].distance = new float[placementLocations.Count];
                placementLocations[i].height = new float[placementLocations.Count];
                for (int j = 0; j < placementLocations.Count; j++)
                {
                    if (j == placementLocations[i].id)
                    {
                        placementLocations[i].distance[j] = 0;
                        placementLocations[i].height[j] = 0;                        
                    }
                    else
                    {
                        placementLocations[i].distance[j] = Vector3.Distance(placementLocations[i].pos, placementLocations[j].pos);
                        placementLocations[i].height[j] = Mathf.Abs(placementLocations[i].pos.y - placementLocations[j].pos.y);
                    }
                }                
            }
        }
        
        // Started last, after placements and their distance tables exist.
        StartCoroutine(LoadLevelPlacements("NOTHING"));               
    }    
}
