/*
 * Runs one player's spawn tower: it finds and stores A* routes from itself to other bases, records
 * which opponent's route is current, and handles the tower's effects and destruction. SetBase
 * starts GoForBase, which asks the Seeker for one path per destination in turn and appends a
 * TowerPath whose index matches its list position. The targeting methods then map a player id to
 * one of those entries through currentTarget. Explode sets amDead once, after which most effect
 * and targeting calls do nothing. Choices made here are sent to other clients by RPC, and
 * SetCurrentTargetNetwork applies received choices without sending them on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pathfinding;

public class SpawnTower : MonoBehaviour
{
    public ParticleEmitter sparks;
    public ParticleEmitter fire;
    public Light spawnLight;

    public Transform myRings;
    public GameObject[] myTargets;             //list of targets its connected to

    Renderer myRenderer;

    public Material myShadowMaterial;
    public Material myTowerMaterial;

    public Collider myCollider;

    public LineRenderer myPath;

    public Renderer[] myRenderers;

    /// <summary>
    /// Filled by GoForBase. Each entry's index equals its position, so currentTarget can index the
    /// list directly.
    /// </summary>
    public List<TowerPath> towerPathList = new List<TowerPath>();

    public Light myExplodeLight;

    /// <summary>
    /// Stays 100 until SetTowerTeam assigns a connectionList key.
    /// </summary>
    public int teamID = 100;

    /// <summary>
    /// Holds a towerPathList index. 99 means none chosen yet, which makes GetCurrentTarget pick one
    /// at random in modes other than Defense and Skirmish.
    /// </summary>
    int currentTarget = 99;
    /// <summary>
    /// Holds the chosen player's connectionList key, where currentTarget holds that player's path
    /// index. 99 means none.
    /// </summary>
    int currentTargetIndex = 99;

    Color goodColor;
    Color enemyColor;

    public Seeker seeker;
    /// <summary>
    /// Most recent path requested by GoForBase; it is replaced for each destination.
    /// </summary>
    public Path p;

    public TextMesh playerName;

    public Vector3[] actualPath;

    public Side side;

    /// <summary>
    /// Set only by Explode, and never cleared here.
    /// </summary>
    bool amDead = false;

    /// <summary>
    /// Keeps SetRandomTarget from starting a second search while one is running.
    /// </summary>
    bool findingTarget = false;


    private void Awake()
    {
        // Effects, the spawn light and the collider start off. GoForBase enables the collider only
        // in Mayhem.
        sparks.emit = false;
        fire.emit = false;
        spawnLight.gameObject.SetActive(false);
        if (myCollider != null)
        {
            myCollider.enabled = false;
        }
        myExplodeLight.enabled = false;

        // Uses the Seeker on the same GameObject when the field is unset.
        if (seeker == null)
        {
            seeker = GetComponent<Seeker>();
        }
    }


    /// <summary>
    /// SETUP
    /// </summary>

    public void SetTowerTeam(int t)
    {
        teamID = t;

        if (GameManager.connectionList.ContainsKey(teamID))
        {
            playerName.text = GameManager.connectionList[teamID].pName;
            Color c = _NetworkManager.inst.unitColorSwatches[GameManager.connectionList[teamID].pColorIndex];
            // Player colour at half alpha for the name label.
            c.a = 0.5f;
            playerName.GetComponent<Renderer>().material.SetColor("_Color", c);
            // Each marker takes the player's projectile material and starts hidden.
            // SetTargetIndicator later shows marker 1.
            foreach (GameObject g in myTargets)
            {
                g.GetComponent<Renderer>().material = GameManager.connectionList[teamID].pPlayerProjectiles;
                g.SetActive(false);
            }

            if (myPath != null)
            {
                myPath.material = GameManager.connectionList[teamID].pPlayerProjectiles;
            }

            if (t == GameManager.connectionDetails.pIndex && GameManager.settings.opt_playMode == PlayModes.Mayhem)
            {
                myTargets[0].SetActive(false);
            }

            //adding for player name visbility update
            Level.inst.playerNameBadges.Add(playerName.transform.parent);

            // The badge is hidden when UI info is off or the mode is Defense. ChangeVisibility can
            // show it again.
            if (!GameManager.settings.opt_showUIInfo || GameManager.settings.opt_playMode == PlayModes.Defense)
            {
                playerName.transform.parent.gameObject.SetActive(false);
            }

        }
        else
        {
            Debug.LogError(" Cant set TowerBase " + name + "Team!");
        }
    }

    /// <summary>
    /// Has an effect only in Mayhem. Turning it on here first turns off the base stored in
    /// Level.inst.currentTargetBase, then records this one.
    /// </summary>
    public void SetTargetIndicator(bool state)
    {
        if (GameManager.settings.opt_playMode == PlayModes.Mayhem)
        {
            if (myTargets[1] != null)
            {
                myTargets[1].SetActive(state);
            }

            if (state)
            {
                if (Level.inst.currentTargetBase != null && Level.inst.currentTargetBase != this)
                {
                    Level.inst.currentTargetBase.SetTargetIndicator(false);
                }

                Level.inst.currentTargetBase = this;
            }
        }
    }

    public void SetTowerSide(int s)
    {
        side = (Side)s;
    }

    /// <summary>
    /// Returns the player id stored with a path. An index past the list end returns 0, the same id
    /// GoForBase gives regular destinations without a SpawnTower.
    /// </summary>
    public int GetTeam(int pathID)
    {
        if (pathID < towerPathList.Count)
        {
            return towerPathList[pathID].teamID;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// A dead tower never shows fire, and sparks are switched off in every case.
    /// </summary>
    public void SetFire(bool state)
    {
        if (amDead)
        {
            state = false;
        }

        fire.emit = state;
        sparks.emit = false;
    }

    public void SetSparks()
    {
        if (!amDead)
        {
            sparks.emit = false;
            sparks.emit = true;

            StartCoroutine(SetLight());
        }
    }

    /// <summary>
    /// Intensity drops from 4 at 2 per second, about two seconds. The final assignment clears any
    /// overshoot below zero.
    /// </summary>
    IEnumerator SetLight()
    {
        spawnLight.intensity = 4;

        while (spawnLight.intensity > 0)
        {
            spawnLight.intensity -= Time.deltaTime * 2;
            yield return null;
        }

        spawnLight.intensity = 0;
    }

    public void SetupRings(Material mat)
    {
        myRenderer = myRings.GetComponent<Renderer>();
        myRenderer.material = mat;
        // Resting tint that FlashLife blends from and back to.
        goodColor = mat.GetColor("_TintColor");
        Level.inst.spinners.Add(myRings);
    }


	public void SetEnemyColor(Material mat)
	{
		enemyColor = mat.GetColor("_TintColor");
	}


    public void Pulse()
    {
        //check for dead
        if (amDead) return;

        Go.killAllTweensWithTarget(myRings);
        myRings.shake(.5f, new Vector3(1, 0, 1));
    }

    /// <summary>
    /// Showing the badge requires the owner to be a known player with lives left. Hiding it has no
    /// condition.
    /// </summary>
    public void ChangeVisibility(bool state)
    {
        if (state)
        {
            //check for dead
            if (GameManager.connectionList.ContainsKey(teamID))
            {
                if (GameManager.connectionList[teamID].pLives > 0)
                {
                    playerName.transform.parent.gameObject.SetActive(state);
                }
            }
        }
        else
        {
            playerName.transform.parent.gameObject.SetActive(state);
        }
    }

    /// <summary>
    /// The flash uses the attacker's projectile tint. It is skipped once this tower's owner has no
    /// lives left.
    /// </summary>
    public void LoseLife(int id)
    {
        if (amDead) return;

        if (GameManager.connectionList.ContainsKey(id))
        {
            if (GameManager.connectionList[teamID].pLives > 0)
            {
                enemyColor = GameManager.connectionList[id].pPlayerProjectiles.GetColor("_TintColor");
                StartCoroutine(FlashLife());
            }
            else
            {
                D.Log(base.name + "Skipping cause already at 0 lives");
            }
        }
    }

    /// <summary>
    /// Does nothing when SetupRings has not run or the ring renderer is disabled. Otherwise it
    /// blends to the enemy tint in about 0.2 s, holds 0.5 s, then blends back.
    /// </summary>
    IEnumerator FlashLife()
    {
        if (myRenderer != null && myRenderer.enabled)
        {

            float timer = 0;
            while (timer < 1)
            {
                timer += Time.deltaTime * 5;
                myRenderer.material.SetColor("_TintColor", Color.Lerp(goodColor, enemyColor, timer));
                yield return null;
            }

            yield return new WaitForSeconds(.5f);

            while (timer > 0)
            {
                timer -= Time.deltaTime * 5;
                myRenderer.material.SetColor("_TintColor", Color.Lerp(goodColor, enemyColor, timer));
                yield return null;
            }
        }
        else
        {
            yield return null;
        }



    }



    /// <summary>
    /// TARGETING  
    /// </summary>
    public int GetCurrentTarget()
    {
        // Defense and Skirmish always use path 0. Other modes keep the chosen path and pick a
        // random one only while none is set.
        if (GameManager.settings.opt_playMode == PlayModes.Defense)
        {
            currentTarget = 0;
        }
        else if (GameManager.settings.opt_playMode == PlayModes.Skirmish)
        {
            currentTarget = 0;
        }
        else
        {
            if (currentTarget == 99)//pick random target
            {
                SetRandomTarget();
            }
        }
        return currentTarget;
    }

    /// <summary>
    /// A player id is accepted only if it is known, not on this tower's side, alive, and matched by
    /// a stored path.
    /// </summary>
    public void SetCurrentTarget(int t)
    {
        //is it in the connected list
        if (GameManager.connectionList.ContainsKey(t) && GameManager.connectionList[t].pTeam != (int)side)
        {
            //check if target alive
            if (GameManager.connectionList[t].pLives > 0)
            {
                //path
                TowerPath p = towerPathList.Find(delegate(TowerPath p1) { return p1.teamID == t; });
                if (p != null)
                {

                    // The owner's record also stores the chosen player id in pCurrentTarget.
                    currentTarget = p.index;
                    currentTargetIndex = t;
                    GameManager.connectionList[teamID].pCurrentTarget = t;

                    //if local player create visual aid
                    if (GameManager.connectionDetails.pIndex == teamID)
                    {
                        // SendMessage reaches SetTargetIndicator on the target player's base
                        // transform.
                        GameManager.connectionList[currentTargetIndex].pBaseTransform.SendMessage("SetTargetIndicator", true);
                        CreatePlayerVisualPath();
                    }



                    // The last RPC argument is 0 here and 1 in SetRandomTarget.
                    if (!PhotonNetwork.offlineMode)
                    {
                        _NetworkManager.inst.photonView.RPC("SendTeamTarget", PhotonTargets.Others, teamID, t, 0);
                    }


                    if (GameManager.GameState == State.Game)
                    {
                        _SoundManager.inst.PlaySFX(12);
                    }


                }
                else
                {
                    D.Log("No path for " + (Side)t);
                }

            }
            else
            {
                D.Log("Selected Team is Dead!");

            }
        }
        else
        {
            D.Log("Can't choose your own team!!!");
        }
    }

    //network method
    public void SetCurrentTargetNetwork(int t)
    {
        //path
        TowerPath p = towerPathList.Find(delegate(TowerPath p1) { return p1.teamID == t; });
        if (p != null)
        {
            currentTarget = p.index;
            currentTargetIndex = t;
            if (GameManager.connectionList.ContainsKey(teamID))
            {
                GameManager.connectionList[teamID].pCurrentTarget = t;
            }


        }
        else
        {
            D.Log("No path for " + (Side)t);
        }

    }

    /// <summary>
    /// Picks a new random target once the current target's player falls below one life. It does
    /// nothing while no target is set (index 99) or the game is ending.
    /// </summary>
    public void CheckPlayerTarget()
    {
        if (amDead) return;

        if (GameManager.GameState == State.GameOver || GameManager.GameState == State.PreGameOver) return;

        if (currentTargetIndex < 99)
        {
            if (GameManager.connectionList.ContainsKey(currentTargetIndex))
            {
                //target is dead
                if (GameManager.connectionList[currentTargetIndex].pLives < 1)
                {
                    SetRandomTarget();
                }
            }

        }
    }

    public void SetRandomTarget()
    {
        if (amDead || findingTarget) return;

        findingTarget = true;

        // if the currentTarget is null pick one for them
        int nextTarget = Random.Range(0, GameManager.connectionList.Count);
        bool canGo = false;
        // Candidates must be known, alive, and on neither this tower's side nor the owner's team.
        // The Any check ends the search when no such player remains.
        while (!canGo && !amDead && GameManager.GameState != State.GameOver && GameManager.GameState != State.PreGameOver
            && GameManager.connectionList.Values.Any(c => c.pTeam != (int)side && c.pTeam != GameManager.connectionList[teamID].pTeam && c.pLives > 0))     // a living opponent is left to pick
        {
            if (GameManager.connectionList.ContainsKey(nextTarget) && GameManager.connectionList[nextTarget].pTeam != (int)side && GameManager.connectionList[nextTarget].pTeam != GameManager.connectionList[teamID].pTeam && GameManager.connectionList[nextTarget].pLives > 0)
            {
                canGo = true;
            }
            else
            {
                nextTarget = Random.Range(0, GameManager.connectionList.Count);
            }
        }

        // The loop can also end through death or game over, so these conditions are checked again
        // before the result is applied.
        if (canGo && !amDead && GameManager.GameState != State.GameOver && GameManager.GameState != State.PreGameOver)
        {
            if (GameManager.connectionList.ContainsKey(nextTarget))
            {
                // Paths are matched by the chosen player's pIndex.
                TowerPath p = towerPathList.Find(delegate(TowerPath p1) { return p1.teamID == GameManager.connectionList[nextTarget].pIndex; });
                if (p != null)
                {

                    currentTarget = p.index;
                    currentTargetIndex = nextTarget;
                    GameManager.connectionList[teamID].pCurrentTarget = nextTarget;

                    //if local player create visual aid
                    if (GameManager.connectionDetails.pIndex == teamID)
                    {
                        GameManager.connectionList[currentTargetIndex].pBaseTransform.SendMessage("SetTargetIndicator", true);
                        CreatePlayerVisualPath();
                    }

                    if (!PhotonNetwork.offlineMode)
                    {
                        _NetworkManager.inst.photonView.RPC("SendTeamTarget", PhotonTargets.Others, teamID, nextTarget, 1);
                    }


                }
                else
                {
                    D.Log("No path for " + (Side)nextTarget);

                }
            }
        }

        // Cleared at the end of every call that passes the guard, so later calls can search again.
        findingTarget = false;
    }



    /// <summary>
    /// DESTROY 
    /// </summary>

    public void Explode()
    {
        // Runs at most once. It removes the collider, clears the target marker and the drawn
        // route, and stops the effects before the animation starts.
        if (amDead) return;

        amDead = true;
        Destroy(myCollider);

        D.Log("BANG!!");
        if (GameManager.connectionList.ContainsKey(currentTargetIndex))
        {
            GameManager.connectionList[currentTargetIndex].pBaseTransform.SendMessage("SetTargetIndicator", false);
        }

        if (myPath != null)
        {
            myPath.SetVertexCount(0);
        }
        SetFire(false);
        sparks.gameObject.SetActive(false);
        fire.gameObject.SetActive(false);
        _SoundManager.inst.TowerExplode();

        StartCoroutine(Exploding());

    }

    /// <summary>
    /// Hides the renderers, spawns three bursts 0.3 s apart and 0.25 higher each time, then fades
    /// the light at 5 per second.
    /// </summary>
    IEnumerator Exploding()
    {

        Vector3 pos = transform.position;

        foreach (Renderer r in myRenderers)
        {
            r.enabled = false;
        }
        myExplodeLight.enabled = true;

        int lp = 0;
        while (lp < 3)
        {
            _PoolManager.inst.SpawnBlood(pos, GameManager.connectionList[teamID].pColorIndex);
            yield return new WaitForSeconds(.3f);
            pos.y += .25f;
            lp++;
        }

        while (myExplodeLight.intensity > 0)
        {
            myExplodeLight.intensity -= Time.deltaTime * 5;
            yield return null;
        }
        myExplodeLight.enabled = false;
    }

    public void SetBase(bool b)
    {
        StartCoroutine(GoForBase(b));
    }

    /// <summary>
    /// Builds towerPathList one destination at a time and waits for each Seeker result before the
    /// next. With b false it uses every base location. With b true it uses spawn locations in
    /// Skirmish and the other base locations in Mayhem, and adds nothing in other modes.
    /// </summary>
    IEnumerator GoForBase(bool b)
    {
        D.Log("BASE " + name + " is looking for a path: " + b);

        //regular
        if (b == false)
        {

            // loop though all bases
            foreach (Transform dest in Level.inst.baseLocations)
            {

                //#1 check my own path
                Vector3 start = this.transform.position;
                Vector3 end = dest.position;

                // Both endpoints are lowered by 16 and rounded; for example, y 17.4 becomes 1.
                start.y = Mathf.Round(start.y - 16);
                end.y = Mathf.Round(end.y - 16);

                p = seeker.GetNewPath(start, end);
                // NNConstraint.None places no limits on which graph node counts as nearest to each
                // endpoint.
                p.nnConstraint = NNConstraint.None;
                seeker.StartPath(p);

                // Polls once per frame until the search finishes.
                while (!p.IsDone())
                {
                    yield return null;
                }

                // A failed search adds no entry, so stored indices stay equal to list positions.
                if (p.error)
                {
                    Debug.Log(name + " Tower could not find valid path");
                }
                else
                {
                    TowerPath tp = new TowerPath();
                    tp.index = towerPathList.Count;
                    tp.path = new Vector3[p.vectorPath.Length];
                    // Waypoints are copied into an array owned by the TowerPath.
                    p.vectorPath.CopyTo(tp.path, 0);
                    tp.target = dest;

                    SpawnTower s = dest.GetComponent<SpawnTower>();
                    if (s != null)
                    {
                        tp.teamID = s.teamID;
                    }
                    else
                    {
                        tp.teamID = 0;//base is 0
                    }

                    towerPathList.Add(tp);
                    tp = null;
                }


                //we are good, pause for a moment looking like we are doing work then next target
                yield return new WaitForSeconds(0.1f);
            }
        }
        //no end game
        else if (GameManager.settings.opt_playMode == PlayModes.Skirmish)
        {
            foreach (Transform dest in Level.inst.spawnLocations)
            {

                //#1 check my own path
                Vector3 start = this.transform.position;
                Vector3 end = dest.position;

                start.y = Mathf.Round(start.y - 16);
                end.y = Mathf.Round(end.y - 16);

                p = seeker.GetNewPath(start, end);
                p.nnConstraint = NNConstraint.None;
                seeker.StartPath(p);

                while (!p.IsDone())
                {
                    yield return null;
                }

                if (p.error)
                {
                    Debug.Log(name + " Tower could not find valid path");
                }
                else
                {
                    TowerPath tp = new TowerPath();
                    tp.index = towerPathList.Count;
                    tp.path = new Vector3[p.vectorPath.Length];
                    p.vectorPath.CopyTo(tp.path, 0);
                    tp.target = dest;

                    SpawnTower s = dest.GetComponent<SpawnTower>();
                    if (s != null)
                    {
                        tp.teamID = s.teamID;
                    }
                    else
                    {
                        // In Skirmish, a spawn point without a SpawnTower gets id 98.
                        tp.teamID = 98;
                    }

                    towerPathList.Add(tp);
                    tp = null;
                }
                //we are good, pause for a moment looking like we are doing work then next target
                yield return new WaitForSeconds(0.1f);
            }
        }
        //target everyone
        else if (GameManager.settings.opt_playMode == PlayModes.Mayhem)
        {


            // The collider is enabled only in Mayhem.
            myCollider.enabled = true;

            //regular bases
            foreach (Transform dest in Level.inst.baseLocations)
            {
                if (dest == this.transform) continue; // skip me

                //#1 check my own path
                Vector3 start = this.transform.position;
                Vector3 end = dest.position;

                start.y = Mathf.Round(start.y - 16);
                end.y = Mathf.Round(end.y - 16);

                p = seeker.GetNewPath(start, end);
                p.nnConstraint = NNConstraint.None;
                seeker.StartPath(p);

                while (!p.IsDone())
                {
                    yield return null;
                }

                if (p.error)
                {
                    Debug.Log(name + " Tower could not find valid path");
                }
                else
                {
                    TowerPath tp = new TowerPath();
                    tp.index = towerPathList.Count;
                    tp.path = new Vector3[p.vectorPath.Length];
                    p.vectorPath.CopyTo(tp.path, 0);
                    tp.target = dest;

                    SpawnTower s = dest.GetComponent<SpawnTower>();
                    if (s != null)
                    {
                        tp.teamID = s.teamID;
                    }
                    else
                    {

                        // In Mayhem, a base without a SpawnTower gets id 98.
                        tp.teamID = 98;
                    }
                    towerPathList.Add(tp);
                    tp = null;
                }

                // Mayhem waits one frame between destinations instead of 0.1 s.
                yield return null;
            }
        }


        // A tower with no stored route marks the level broken.
        if (towerPathList.Count < 1)
        {
            Debug.Log("**ERROR: " + name + " now has 0 paths!");
            Level.inst.brokenLevel = true;
        }

    }

    /// <summary>
    /// Draws the route to the current target on the LineRenderer, raised 0.1. Where the height
    /// changes between waypoints, an extra point is inserted so the line steps at the edge instead
    /// of cutting diagonally.
    /// </summary>
    public void CreatePlayerVisualPath()
    {
        if (myPath == null) return;

        // Returns when currentTarget, possibly still 99, is out of range or its route is empty.
        if (towerPathList.Count <= currentTarget || towerPathList[currentTarget].path.Length == 0)
        {
            return;
        }

        List<Vector3> pl = new List<Vector3>();
        myPath.SetVertexCount(0);

        // Starts at 1 because each step compares with the previous waypoint. For example, going
        // from y 0 to y -1 adds (x1, 0.1, z1) and then (x1, -0.9, z1).
        for (int i = 1; i < towerPathList[currentTarget].path.Length; i++)
        {

            if (towerPathList[currentTarget].path[i].y < towerPathList[currentTarget].path[i - 1].y)//down ramps
            {
                pl.Add(new Vector3(towerPathList[currentTarget].path[i].x, towerPathList[currentTarget].path[i - 1].y + .1f, towerPathList[currentTarget].path[i].z));
            }

            // An up step adds a point at the previous x and z at the new height, except at the
            // last waypoint.
            if (towerPathList[currentTarget].path[i].y > towerPathList[currentTarget].path[i - 1].y && i < towerPathList[currentTarget].path.Length - 1)//up ramps
            {
                pl.Add(new Vector3(towerPathList[currentTarget].path[i - 1].x, towerPathList[currentTarget].path[i].y + .1f, towerPathList[currentTarget].path[i - 1].z));
            }


            pl.Add(towerPathList[currentTarget].path[i] + new Vector3(0, .1f, 0));
        }

        if (pl.Count > 0)
        {
            myPath.SetVertexCount(pl.Count);
            // Vertex 0 is the tower's own position raised 0.1, and the loop fills the rest from
            // index 1.
            myPath.SetPosition(0, transform.position + new Vector3(0, .1f, 0));
            for (int i = 1; i < pl.Count; i++)
            {
                myPath.SetPosition(i, pl[i]);
            }
        }


    }


}
