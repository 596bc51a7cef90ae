/*
 * Runs a Mayhem match and its scoring, plus some in-match UI. WaveStuffMayhem waits for the Game
 * state, then each frame counts down the wave delay, spawns agents per tick for the local player
 * and, on the master client with network fill AI, for each living AI, and advances or repeats
 * waves until the selected count is reached. KillEnemy turns kills into score from distance and a
 * short chain multiplier, awards kill achievements and calls CalculateScore. ChangeState fades
 * around each state switch and sets time scale; the rest cycle selection, raycast placement and
 * draw first-play hints.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class Level : Photon.MonoBehaviour
{
    IEnumerator WaveStuffMayhem()
    {
        // Polls once per frame until the match has started.
        while (GameManager.GameState != State.Game)
        {
            yield return null;
        }

        _SoundManager.inst.PlayNewWave();

        GetWaveData();

        // The first wave of a match waits 8 seconds before spawning.
        waves[waveNumber].waveCountdown = 8.0f;

        Transform baseTransform = null;

        spawningAgents = true;

        // Without a base for the local connection the level is flagged broken and no waves run.
        if (GameManager.connectionDetails != null && GameManager.connectionDetails.pBaseTransform != null)
        {
            GameManager.connectionDetails.pBaseTransform.SendMessage("SetRandomTarget");
        }
        else
        {
            brokenLevel = true;
            yield break;
        }

        // Only the master client drives AI players, and only those with lives left pick a target.
        if (PhotonNetwork.isMasterClient && GameManager.settings.opt_networkFillAI)
        {
            for (int i = 0; i < GameManager.connectionList.Count; i++)
            {
                if (GameManager.connectionList[i].pAI && GameManager.connectionList[i].pLives > 0)
                {
                    GameManager.connectionList[i].pBaseTransform.SendMessage("SetRandomTarget");
                }
            }
        }

        // A local player with no lives gets target 99 instead of a target check.
        if (GameManager.connectionDetails.pLives > 0)
        {
            GameManager.connectionDetails.pBaseTransform.SendMessage("CheckPlayerTarget");
        }
        else
        {
            GameManager.connectionDetails.pCurrentTarget = 99;
        }

        // One pass per frame through the yield at the loop's end; it stops when the endless
        // counter reaches selectedNumberOfWaves, on forcedEnd, or in either game-over state.
        while (waveNumberEndless < selectedNumberOfWaves && !forcedEnd && GameManager.GameState != State.GameOver && GameManager.GameState != State.PreGameOver)
        {
            // Three phases per wave: count down the wave delay, spend spawnCount ticks spaced
            // spawnCountdown apart, then move on to the next wave.
            if (waves[waveNumber].waveCountdown > 0)
            {
                waves[waveNumber].waveCountdown -= Time.deltaTime;
            }
            else
            {
                if (spawnCount > 0)
                {
                    if (spawnCountdown > 0)
                    {
                        spawnCountdown -= Time.deltaTime;
                    }
                    else
                    {
                        WaveAgents w = null;
                        // Each tick spawns the entry at spawnIndex from every wave group that
                        // still has one, so groups of different lengths run out at different
                        // ticks.
                        for (int i = 0; i < waves[waveNumber].waveAgents.Count; i++)
                        {
                            w = waves[waveNumber].waveAgents[i];
                            if (spawnIndex < w.agents.Length)
                            {
                                baseTransform = GameManager.connectionDetails.pBaseTransform;

                                #region playerSpawn

                                AgentMovement agentMove = null;
                                GameObject tempAgentObj = null;

                                spawnIndex = Mathf.Clamp(spawnIndex, 0, units_Agents.Length - 1);

                                // escalate shifts the group's unit index by endlessEscalate and
                                // clamps it into units_Agents. Example: 5 unit types, an entry of
                                // 3 and escalation 2 give 5, clamped to 4.
                                int escalate = Mathf.Clamp((w.agents[spawnIndex] + endlessEscalate), 0, units_Agents.Length - 1);

                                string name;

                                // The local player spawns only while it has lives;
                                // PhotonNetwork.Instantiate makes this client the owner, and data
                                // carries team, name, base name and player index to the new agent.
                                if (GameManager.connectionDetails.pLives > 0)
                                {
                                    // Names follow "Agent <side> <type> <n>", with agentIndex
                                    // rising for every agent spawned here.
                                    name = string.Format("Agent {0} {1} {2}", (Side)GameManager.connectionDetails.pTeam, units_Agents[escalate].m_type, agentIndex++);
                                    object[] data = { 1, GameManager.connectionDetails.pTeam, name, baseTransform.name, GameManager.connectionDetails.pIndex };
                                    tempAgentObj = PhotonNetwork.Instantiate(units_Agents[escalate].name, baseTransform.position, baseTransform.rotation, 0, data);

                                    baseTransform.SendMessage("SetSparks");
                                }
                                #endregion

                                agentMove = null;

                                if (PhotonNetwork.isMasterClient && GameManager.settings.opt_networkFillAI)
                                {
                                    for (int j = 0; j < GameManager.connectionList.Count; j++)
                                    {
                                        ConnectionDetails cd = GameManager.connectionList[j];

                                        if (cd.pAI && cd.pLives > 0)
                                        {
                                            baseTransform = cd.pBaseTransform;

                                            // Clamps the stored entry in place; escalate was
                                            // already clamped above, so this only changes later
                                            // reads of the list.
                                            if (w.agents[spawnIndex] >= units_Agents.Length)
                                            {
                                                w.agents[spawnIndex] = units_Agents.Length - 1;
                                            }

                                            name = string.Format("Agent {0} {1} {2}", (Side)cd.pTeam, units_Agents[escalate].m_type, agentIndex++);
                                            object[] data = { 1, cd.pTeam, name, baseTransform.name, cd.pIndex };
                                            // InstantiateSceneObject makes AI agents belong to the
                                            // room rather than to this player.
                                            tempAgentObj = PhotonNetwork.InstantiateSceneObject(units_Agents[escalate].name, baseTransform.position, baseTransform.rotation, 0, data);

                                            baseTransform.SendMessage("SetSparks");
                                        }
                                    }
                                }
                            }
                        }

                        // After a tick the next one waits waveSpawnTime, one tick is spent and
                        // every group moves to its next entry.
                        spawnCountdown = waves[waveNumber].waveSpawnTime;
                        spawnCount--;
                        spawnIndex++;
                    }
                }
                else if (waveNumber < waves.Count - 1 && GameManager.GameState == State.Game && waveNumberEndless < selectedNumberOfWaves)
                {
                    // With ticks used up and more waves in the list, the next wave waits until
                    // agentUpdates is empty; every 5 seconds null entries are pruned so destroyed
                    // agents do not hold the wait open.
                    float cleantime = 5.0f;
                    while (agentUpdates.Count > 0)
                    {
                        cleantime -= Time.deltaTime;
                        yield return null;
                        if (cleantime < 0)
                        {
                            for (int i = 0; i < agentUpdates.Count; i++)
                            {
                                if (agentUpdates[i] == null)
                                {
                                    agentUpdates.RemoveAt(i);
                                    i--;
                                }
                            }
                            cleantime = 5.0f;
                        }
                    }

                    // Online, it also waits at least one frame and until every waitForWaveToStart
                    // flag is false.
                    if (_NetworkManager.inst.IsOnline())
                    {
                        bool waiting = true;

                        while (waiting)
                        {
                            yield return null;
                            waiting = false;
                            for (int w = 0; w < waitForWaveToStart.Length; w++)
                            {
                                waiting = waiting || waitForWaveToStart[w];
                            }
                        }
                    }

                    waveNumber++;
                    waveNumberEndless++;
                    _SoundManager.inst.PlayNewWave();

                    flashWave = 1;

                    GetWaveData();

                    // The wave reward is 10, plus 10 on Midcore or 20 on Hardcore, plus the new
                    // wave number: Hardcore wave 3 pays 33.
                    int startAmount = 10;
                    switch (lDiff)
                    {
                        case (Difficulty.Midcore): startAmount += 10; break;
                        case (Difficulty.Hardcore): startAmount += 20; break;
                    }

                    if (GameManager.connectionDetails.pLives > 0)
                    {
                        GameManager.connectionDetails.pBaseTransform.SendMessage("CheckPlayerTarget");
                        EarnResources(GameManager.connectionDetails.pIndex, startAmount + waveNumber);
                    }
                    else
                    {
                        GameManager.connectionDetails.pCurrentTarget = 99;
                    }

                    //target spawn points
                    if (PhotonNetwork.isMasterClient && GameManager.settings.opt_networkFillAI)
                    {
                        for (int i = 0; i < GameManager.connectionList.Count; i++)
                        {
                            if (GameManager.connectionList[i].pAI && GameManager.connectionList[i].pLives > 0)
                            {
                                // AI players pick a new random target with argument 1 and receive
                                // the same reward.
                                GameManager.connectionList[i].pBaseTransform.SendMessage("SetRandomTarget", 1);
                                EarnResources(GameManager.connectionList[i].pIndex, startAmount + waveNumber);
                            }
                        }
                    }
                }
                else if (GameManager.GameState == State.Game)
                {
                    // Past the last wave in the list, remaining endless waves replay the list from
                    // index 5; otherwise spawning stops and the loop ends.
                    if (waveNumberEndless < selectedNumberOfWaves)
                    {
                        waveNumber = 5;
                    }
                    else
                    {
                        spawningAgents = false;
                        break;
                    }
                }
                else
                {
                    // Leaving the Game state mid-wave exits here, skipping the end-of-waves steps
                    // below.
                    D.Log("WaveStuffMayhem early exit");
                    yield break;
                }
            }

            yield return null;
        }

        D.Log("End of waves");

        // The endless counter is pinned to selectedNumberOfWaves, and one second later each spawn
        // point that still exists gets SetFire(false).
        spawningAgents = false;
        waveNumberEndless = selectedNumberOfWaves;

        yield return new WaitForSeconds(1.0f);
        for (int i = 0; i < spawnLocations.Count; i++)
        {
            if (spawnLocations[i] != null)
            {
                spawnLocations[i].SendMessage("SetFire", false);
            }
        }

    }

    /// <summary>
    /// Friendly means m_amPlayer with a side equal to the local player index; the search below
    /// checks at most one entry per frame.
    /// </summary>
    IEnumerator SetNextPlayerSelected(int direction)
    {
        // With nothing selected, the first friendly entry is selected, its screen position taken
        // from the active camera, and the details panel shown; setting i to 1000 leaves the loop.
        if (selectedPlayer == null)
        {
            //find first friendly player in the list
            for (int i = 0; i < playerUpdates.Count; i++)
            {
                if (playerUpdates[i].m_amPlayer && (int)playerUpdates[i].m_side == GameManager.connectionDetails.pIndex)
                {
                    selectedPlayer = playerUpdates[i];
                    selectedPlayer.SetSelected(true, true, selectedPlayer.m_side) ;
                    if (throwCamera == CamType.Normal)
                    {
                        selectedPlayerPos = normalCamera.WorldToScreenPoint(selectedPlayer.m_Transform.position);
                    }
                    else if (throwCamera == CamType.Ortho)
                    {
                        selectedPlayerPos = orthCamera.WorldToScreenPoint(selectedPlayer.m_Transform.position);
                    }
                    lState = LevelState.Selected;
                    ShowPlayerDetailsPanel();
                    i = 1000;//out loop
                }
            }
        }
        else
        {
            // Otherwise the list is walked from the current entry in the given direction, wrapping
            // at either end, until a friendly entry is found or the walk returns to the current
            // one. Example: with 4 entries, forward from index 3 goes to 0 and backward from 0
            // goes to 3.
            int index = playerUpdates.IndexOf(selectedPlayer);
            bool found = false;

            if (direction > 0)
            {
                index += direction;
                if (index == playerUpdates.Count)
                {
                    index = 0;
                }

                while (!found && playerUpdates[index] != selectedPlayer)
                {
                    if (playerUpdates[index].m_amPlayer && (int)playerUpdates[index].m_side == GameManager.connectionDetails.pIndex)
                    {
                        found = true;
                    }
                    else
                    {
                        index += direction;

                        if (index == playerUpdates.Count)
                        {
                            index = 0;
                        }
                        yield return null;
                    }
                }
            }
            else if (direction < 0)
            {
                index += direction;

                if (index < 0)
                {
                    index = playerUpdates.Count - 1;
                }

                while (!found && playerUpdates[index] != selectedPlayer)
                {
                    if (playerUpdates[index].m_amPlayer && (int)playerUpdates[index].m_side == GameManager.connectionDetails.pIndex)
                    {
                        found = true;
                    }
                    else
                    {
                        index += direction;

                        if (index < 0)
                        {
                            index = playerUpdates.Count - 1;
                        }
                        yield return null;
                    }
                }
            }

            // When the walk comes back to the current player, found stays false and the selection
            // is unchanged.
            if (found)
            {
                selectedPlayer.SetSelected(false, false, selectedPlayer.m_side);
                selectedPlayer = playerUpdates[index];
                selectedPlayer.SetSelected(true, true, selectedPlayer.m_side);
            if (throwCamera == CamType.Normal)
            {
                selectedPlayerPos = normalCamera.WorldToScreenPoint(selectedPlayer.m_Transform.position);
            }
            else if (throwCamera == CamType.Ortho)
            {
                selectedPlayerPos = orthCamera.WorldToScreenPoint(selectedPlayer.m_Transform.position);
            }
                lState = LevelState.Selected;
            }
        }
    }

    public void KillEnemy(int teamID, Vector3 pos, int score, float dist, bool mult)
    {
        // Team ids of 90 and above are ignored entirely.
        if (teamID < 90)
        {
            // Closer kills score more: distance 20 gives RoundToInt(8.1) = 8, distance 0 gives 10,
            // and distances of 96 or more give 0 or less.
            int distMul = Mathf.RoundToInt((101 - dist) / 10);

            if (GameManager.connectionList.ContainsKey(teamID))
            {
                GameManager.connectionList[teamID].pAgentsKilled++;
            }

            // Only the local player's kills count toward stats, achievements and the chain
            // multiplier; other teams get the plain distance score.
            if (teamID == GameManager.connectionDetails.pIndex)
            {
                GameManager.settings.stat_kills++;

                // Only the highest tier reached is checked; when Award returns true for it, its
                // name is queued for display and every lower tier is awarded too, so passing
                // several thresholds at once still grants them all.
                if (GameManager.settings.stat_kills >= 50000)
                {
                    if (AchievementManager.Award("KILLS_50000"))
                    {
                        achievementText.Add(AchievementManager.GetName("KILLS_50000"));
                        achievementsThisSession.Add("KILLS_50000");
                        AchievementManager.Award("KILLS_10000");
                        AchievementManager.Award("KILLS_05000");
                        AchievementManager.Award("KILLS_01500");
                        AchievementManager.Award("KILLS_00250");
                        AchievementManager.Award("KILLS_00025");
                    }
                }
                else if (GameManager.settings.stat_kills >= 10000)
                {
                    if (AchievementManager.Award("KILLS_10000"))
                    {
                        achievementText.Add(AchievementManager.GetName("KILLS_10000"));
                        achievementsThisSession.Add("KILLS_10000");
                        AchievementManager.Award("KILLS_05000");
                        AchievementManager.Award("KILLS_01500");
                        AchievementManager.Award("KILLS_00250");
                        AchievementManager.Award("KILLS_00025");
                    }
                }
                else if (GameManager.settings.stat_kills >= 5000)
                {
                    if (AchievementManager.Award("KILLS_05000"))
                    {
                        achievementText.Add(AchievementManager.GetName("KILLS_05000"));
                        achievementsThisSession.Add("KILLS_05000");
                        AchievementManager.Award("KILLS_01500");
                        AchievementManager.Award("KILLS_00250");
                        AchievementManager.Award("KILLS_00025");
                    }
                }
                else if (GameManager.settings.stat_kills >= 1500)
                {
                    if (AchievementManager.Award("KILLS_01500"))
                    {
                        achievementText.Add(AchievementManager.GetName("KILLS_01500"));
                        achievementsThisSession.Add("KILLS_01500");
                        AchievementManager.Award("KILLS_00250");
                        AchievementManager.Award("KILLS_00025");
                    }
                }
                else if (GameManager.settings.stat_kills >= 250)
                {
                    if (AchievementManager.Award("KILLS_00250"))
                    {
                        achievementText.Add(AchievementManager.GetName("KILLS_00250"));
                        achievementsThisSession.Add("KILLS_00250");
                        AchievementManager.Award("KILLS_00025");
                    }
                }
                else if (GameManager.settings.stat_kills >= 25)
                {
                    if (AchievementManager.Award("KILLS_00025"))
                    {
                        achievementText.Add(AchievementManager.GetName("KILLS_00025"));
                        achievementsThisSession.Add("KILLS_00025");
                    }
                }

                // A kill within 0.9 seconds of the previous one extends the chain; the multiplier
                // rises only when mult is set and dontMultiply is off, and a popup shows from 2
                // upward, facing the active camera, unless drop effects are active.
                if (Time.time - lastEnemyKillTime < 0.9f)
                {
                    lastEnemyKillTime = Time.time;

                    if (!dontMultiply&&mult)
                    {
                        enemyScoreMulitplier++;
                    }

                    if (enemyScoreMulitplier > 1 && enemyMultipierText != null && !GameManager.settings.opt_dropFX_Active)
                    {
                        GameObject si = (GameObject)Object.Instantiate(enemyMultipierText, pos + Vector3.up * 0.5f, Quaternion.identity);

                        if (si != null)
                        {
                            if (throwCamera == CamType.Normal)
                            {
                                si.transform.LookAt(cameraT);
                            }
                            else if (throwCamera == CamType.Ortho)
                            {
                                si.transform.LookAt(cameraOrthT);
                            }
                            else if (throwCamera == CamType.POV)
                            {
                                si.transform.LookAt(povCamera);
                            }

                            si.SendMessage("SetValue", enemyScoreMulitplier);
                        }
                    }

                    // Example: score 10 at multiplier 3 with distance multiplier 8 adds 240.
                    AddKills(teamID, score * enemyScoreMulitplier * distMul);

                    // A multiplier above GameManager.highestMultiplier awards "MULTIPLIER_<n>"
                    // and, the first time in Defense, opens the first-multiplier hint at the kill
                    // position.
                    if (mult && enemyScoreMulitplier > GameManager.highestMultiplier)
                    {
                        GameManager.highestMultiplier = enemyScoreMulitplier;

                        string name = "MULTIPLIER_" + enemyScoreMulitplier;
                        if (AchievementManager.Award(name))
                        {
                            achievementText.Add(AchievementManager.GetName(name));
                            achievementsThisSession.Add(name);
                        }

                        if (GameManager.settings.opt_firstMultiplier && GameManager.settings.opt_playMode == PlayModes.Defense)
                        {
                            firstKillPos = pos;
                            GameManager.show_firstMultiplier = true;
                            GameManager.settings.opt_firstMultiplier = false;
                            StartCoroutine(ChangeState(State.FirstPlay));
                        }
                    }
                }
                else
                {
                    // A broken chain resets the multiplier to 1 and scores without it.
                    enemyScoreMulitplier = 1;
                    lastEnemyKillTime = Time.time;

                    AddKills(teamID, score * distMul);
                }

                flashScore[teamID] = 1f;
            }
            else
            {
                AddKills(teamID, score * distMul);

                flashScore[teamID] = 1f;
            }

            // The total is recomputed after every counted kill.
            CalculateScore(teamID);
        }
    }

    void AddKills(int teamID, int score)
    {
        // Adds to the running sum and keeps each award in pAgentsKilledScore; unknown ids are
        // logged and skipped.
        if (GameManager.connectionList.ContainsKey(teamID))
        {
            GameManager.connectionList[teamID].pAgentsKilledSum += score;
            GameManager.connectionList[teamID].pAgentsKilledScore.Add(score);
        }
        else
        {
            Debug.Log("----->Skipping for id "+teamID+" when ading scores");
        }
    }

    [RPC]
    void Network_SetWaveNumber(int wave, int endless)
    {
        // Called by RPC so remote clients hold the same wave and endless counters as the sender.
        waveNumber = wave;
        waveNumberEndless = endless;
    }

    public void CalculateScore(int id)
    {
        if (GameManager.score.Length > id && GameManager.connectionList.ContainsKey(id))
        {
            // Score is enemies killed × 100 plus the kill sum plus lives × 200 plus resources × 10
            // minus players lost × 10, clamped to 0..100,000,000. Example: 5, 240, 3, 20 and 2
            // give 500 + 240 + 600 + 200 − 20 = 1520.
            GameManager.score[id] = Mathf.Clamp((
                (GameManager.connectionList[id].pEnemiesKilled * 100) +
                GameManager.connectionList[id].pAgentsKilledSum +
                (lives[id] * 200) + (resources[id] * 10) -
                (GameManager.connectionList[id].pPlayersLost * 10)), 0, 100000000);
        }
        else
        {
            Debug.LogError("Missing id " + id + " when calcing score!!!");
        }
    }

    public void CheckPlacement()
    {
        // Resets to Waiting on each call; with exactly one touch the mouse position is cast
        // through the active camera for up to 100 units against placeLayerMask, and the brush
        // moves onto the hit tile by name, or to the origin with name "0" on a miss; any other
        // touch count turns the brush off.
        m_canPlace = PlacementState.Waiting;

        if (Input.touchCount == 1)
        {
            if (throwCamera == CamType.Normal)
            {
                ray = normalCamera.ScreenPointToRay(
                    new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));

            }
            else if (throwCamera == CamType.Ortho)
            {
                ray = orthCamera.ScreenPointToRay(
                        new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
            }

            if (Physics.Raycast(ray, out rayHitTile, 100, placeLayerMask))
            {
                brushCheck.SetPosition2(rayHitTile.transform, rayHitTile.transform.name);
            }
            else
            {
                brushCheck.SetPosition(Vector3.zero, "0");
            }
        }
        else
        {
            brushCheck.TurnOff();
        }
    }

    void ShowPlayerNameTags()
    {
        for (int i = 0; i < playerNameBadges.Count; i++)
        {
            // Every badge root gets ChangeVisibility with the current opt_showUIInfo value.
            playerNameBadges[i].root.SendMessage("ChangeVisibility", GameManager.settings.opt_showUIInfo);
        }
    }

    IEnumerator ChangeState(State state)
    {
        // A call made while another change is running does nothing but yield once.
        if (!changingState)
        {
            changingState = true;
            // Alpha changes by 3 per second, so each fade takes about a third of a second; the new
            // state is set between fading out and fading in.
            while (colorFader.a > 0)
            {
                colorFader.a -= Time.deltaTime * 3;
                yield return null;
            }
            colorFader.a = 0;

            if (GameManager.settings.opt_playMode == PlayModes.Defense)
            {
                // In Defense, when leaving a first-play state or while a purchase or
                // wave-difficulty hint is showing, every hint flag that is showing is cleared for
                // the session and in saved settings.
                if (GameManager.GameState == State.FirstPlay ||
                    GameManager.show_firstPurchase ||
                    GameManager.show_firstWaveDiff)
                {
                    if (GameManager.show_firstLevel)
                    {
                        GameManager.show_firstLevel = false;
                        GameManager.settings.opt_firstLevel = false;
                    }
                    if (GameManager.show_firstKill)
                    {
                        GameManager.show_firstKill = false;
                        GameManager.settings.opt_firstKill = false;
                    }
                    if (GameManager.show_firstMultiplier)
                    {
                        GameManager.show_firstMultiplier = false;
                        GameManager.settings.opt_firstMultiplier = false;
                    }
                    if (GameManager.show_firstPlayerSpawn)
                    {
                        GameManager.show_firstPlayerSpawn = false;
                        GameManager.settings.opt_firstPlayerSpawn = false;
                    }
                    if (GameManager.show_firstLifeLost)
                    {
                        GameManager.show_firstLifeLost = false;
                        GameManager.settings.opt_firstLifeLost = false;
                    }
                    if (GameManager.show_firstPurchase)
                    {
                        GameManager.show_firstPurchase = false;
                        GameManager.settings.opt_firstPurchase = false;
                    }
                    if (GameManager.show_firstWaveDiff)
                    {
                        GameManager.show_firstWaveDiff = false;
                        GameManager.settings.opt_firstWaveDiff = false;
                    }

                    GameManager.SaveSettings();
                }
            }

            // Entering Game activates the AI before GameState changes.
            if (state == State.Game)
            {
                ActivateAIBrain();
            }

            GameManager.GameState = state;

            while (colorFader.a < 1)
            {
                colorFader.a += Time.deltaTime * 3;
                yield return null;
            }
            colorFader.a = 1;

            changingState = false;

            // In Defense or offline, the paused, first-play and hint states freeze time at scale 0
            // after a garbage collection; other states, and all online non-Defense states, go
            // through SetGameSpeed.
            if (GameManager.settings.opt_playMode == PlayModes.Defense || PhotonNetwork.offlineMode)
            {
                if (state == State.Paused ||
                    state == State.FirstPlay ||
                    GameManager.show_firstPurchase ||
                    GameManager.show_firstWaveDiff)
                {
                    System.GC.Collect();
                    Time.timeScale = 0;
                }
                else
                {
                    SetGameSpeed();
                }
            }
            else
            {
                SetGameSpeed();
            }
        }

        yield return null;
    }

    void ShowFirstPlayWindow(Vector3 pos, float w, float h, bool skip, string txt)
    {
        // Draws with IMGUI, so it only works when called from OnGUI.
        Vector3 p;

        if (throwCamera == CamType.Normal)
        {
            p = normalCamera.WorldToScreenPoint(pos);
        }
        else if (throwCamera == CamType.Ortho)
        {
            p = orthCamera.WorldToScreenPoint(pos);
        }
        else
        {
            p = povCamera.GetComponent<Camera>().WorldToScreenPoint(pos);
        }

        float x;
        float xD;
        float y;
        bool up = false;

        // GUI Y runs down from the top, so the screen Y is flipped against sHeight; on retina iPad
        // both coordinates are halved first.
        if (GameManager.isIpadRetina)
        {
            p.y = sHeight - (p.y / 2);
            p.x = p.x / 2;
        }
        else
        {
            p.y = sHeight - (p.y);
        }

        // Points in the lower half get the bubble above with a down arrow, points in the upper
        // half get it below with an up arrow. Example: sHeight 768, a point at 600 and h 200 put
        // the bubble top at 355 and the arrow at 555.
        if (p.y > sHeight / 2)
        {
            y = p.y - h - 45;
            up = false;
        }
        else
        {
            y = p.y + 25;
            up = true;
        }

        // xD shifts the box left of the point: in the left half by at most half the width less 10,
        // in the right half by at least half the width plus 10.
        if (p.x < sWidth / 2)
        {
            x = p.x;
            xD = Mathf.Min((w / 2), p.x) - 10;
        }
        else
        {
            x = p.x;
            xD = Mathf.Max(w / 2, Mathf.Abs(sWidth - (p.x + w))) + 10;
        }


        GUI.BeginGroup(new Rect(x - xD, y, w, h));
        GUI.Label(new Rect(0, 0, w, h), "", "FirstPlayWindow");
        // With skip the bubble holds text, an image and an OK button that restores time scale 1
        // and switches to Game.
        if (skip)
        {
            GUI.Label(new Rect(10, 10, w - 30, h - 80), txt, "Hint_Left_10");
            GUI.Label(new Rect((w - 160), h - (211 - 132), (338 - 182), 75), "", "FirstPlayMan");

            if (GUI.Button(new Rect(10, h - (130 - 80), 60, 40), "OK", "FirstPlayWindow"))
            {
                Time.timeScale = 1;
                StartCoroutine(ChangeState(State.Game));
            }
        }
        else
        {
            GUI.Label(new Rect(10, 10, w - 20, h), txt, "Hint_Left_10");
        }
        GUI.EndGroup();

        if (up)
        {
            GUI.Label(new Rect(x - 25, y - 25, 50, 25), "", "FirstPlayArrowUp");
        }
        else
        {
            GUI.Label(new Rect(x - 25, y + h, 50, 25), "", "FirstPlayArrowDown");
        }
    }

    void ShowFirstPlayWindow(Vector2 p, float w, float h, float push, bool skip, bool left, string txt)
    {
        float x;
        float xD;
        float y;
        float iPhoneRetinaOffsetX = 0;
        bool up = false;

        // p is taken as GUI coordinates with no Y flip; on retina iPad it is halved and moved 25
        // right, and the arrow gets the same 25.
        if (GameManager.isIpadRetina)
        {
            p.x = (p.x / 2) + 25;
            p.y = p.y / 2;

            iPhoneRetinaOffsetX = 25;
        }

        if (p.y > sHeight / 2)
        {
            y = p.y - h - 45;
            up = false;
        }
        else
        {
            y = p.y + 25;
            up = true;
        }

        if (p.x < sWidth / 2)
        {
            x = p.x;
            // push moves left-half bubbles further right.
            xD = Mathf.Min((w / 2), p.x) - 10 - push;
        }
        else
        {
            x = p.x;
            xD = Mathf.Max(w / 2, Mathf.Abs(sWidth - (p.x + w))) + 10;
        }

        // left puts the box's left edge on the point, with a left arrow at mid height instead of
        // an up or down arrow.
        if (left)
        {
            xD = 0;
        }


        GUI.BeginGroup(new Rect(x - xD, y, w, h));
        GUI.Label(new Rect(0, 0, w, h), "", "FirstPlayWindow");
        if (skip)
        {
            GUI.Label(new Rect(10, 10, w - 30, h - 80), txt, "Hint_Left_10");
            GUI.Label(new Rect((w - 160), h - (211 - 132), (338 - 182), 75), "", "FirstPlayMan");

            if (GUI.Button(new Rect(10, h - (130 - 80), 60, 40), "OK", "FirstPlayWindow"))
            {
                Time.timeScale = 1;
                StartCoroutine(ChangeState(State.Game));
            }
        }
        else
        {
            GUI.Label(new Rect(10, 10, w - 20, h), txt, "Hint_Left_10");
        }
        GUI.EndGroup();

        if (left)
        {
            GUI.Label(new Rect(x - 25, (y + h / 2) - 25, 25, 50), "", "FirstPlayArrowLeft");
        }
        else
        {
            if (up)
            {
                GUI.Label(new Rect(x - 25 + iPhoneRetinaOffsetX, y - 25, 50, 25), "", "FirstPlayArrowUp");
            }
            else
            {
                GUI.Label(new Rect(x - 25 + iPhoneRetinaOffsetX, y + h, 50, 25), "", "FirstPlayArrowDown");
            }
        }
    }
}
