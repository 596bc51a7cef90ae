/*
 * Handles the end of a match, unit spawning, camera switching, the fade of the placement grid and
 * the game speed setting for the Level class. EndGame runs first. It stops the wave coroutine for
 * the current mode and hands control to EndGameBegin, then EndGameMiddle, then EndGameEnd, and in
 * Defense also to EndGameDefenseScoreCalc. Along the way these compute ladder scores and win
 * states, sort the ladder, save scores and award medals. An achievement that
 * AchievementManager.Award reports as newly earned is added to achievementsThisSession. Spawning
 * uses PhotonNetwork.Instantiate in network games and plain Instantiate offline, and only the
 * offline paths charge resources here.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

public partial class Level : Photon.MonoBehaviour
{
    /// <summary>
    /// Fills each pre-sized portrait array from Resources under "CharAnims/&lt;Type&gt;_&lt;i&gt;",
    /// with i running from 0 to the array's length minus one. An imagesGrunt of length 4 loads
    /// Grunt_0 to Grunt_3. A missing texture leaves a null in its slot, because the "as" cast
    /// yields null.
    /// </summary>
    void LoadGUIStuff()
    {
        int i = 0;

        for (i = 0; i < imagesGrunt.Length; i++)
        {
            imagesGrunt[i] = Resources.Load("CharAnims/Grunt_" + i, typeof(Texture2D)) as Texture2D;
        }

        for (i = 0; i < imagesFlamer.Length; i++)
        {
            imagesFlamer[i] = Resources.Load("CharAnims/Flamer_" + i, typeof(Texture2D)) as Texture2D;
        }

        for (i = 0; i < imagesMortar.Length; i++)
        {
            imagesMortar[i] = Resources.Load("CharAnims/Mortar_" + i, typeof(Texture2D)) as Texture2D;
        }

        for (i = 0; i < imagesFreeze.Length; i++)
        {
            imagesFreeze[i] = Resources.Load("CharAnims/Freeze_" + i, typeof(Texture2D)) as Texture2D;
        }

        for (i = 0; i < imagesRocket.Length; i++)
        {
            imagesRocket[i] = Resources.Load("CharAnims/Rocket_" + i, typeof(Texture2D)) as Texture2D;
        }

        for (i = 0; i < imagesLaser.Length; i++)
        {
            imagesLaser[i] = Resources.Load("CharAnims/Laser_" + i, typeof(Texture2D)) as Texture2D;
        }

        for (i = 0; i < imagesMedic.Length; i++)
        {
            imagesMedic[i] = Resources.Load("CharAnims/Medic_" + i, typeof(Texture2D)) as Texture2D;
        }

        for (i = 0; i < imagesSniper.Length; i++)
        {
            imagesSniper[i] = Resources.Load("CharAnims/Sniper_" + i, typeof(Texture2D)) as Texture2D;
        }
    }

    /// <summary>
    /// Public entry point for a camera change. Only one change can start per second of game time,
    /// so repeated clicks do not stack overlapping fade coroutines.
    /// </summary>
    public void ThrowTheCamera(CamType cameraType)
    {
        if (nextClick < Time.time)
        {
            // Time.time is scaled by Time.timeScale, so at the Slow speed of 0.5 the wait is
            // longer in real time.
            nextClick = Time.time + 1f;
            StartCoroutine(ThrowCamera(cameraType));
        }
    }

    /// <summary>
    /// Fades cameraSwapColor's alpha up to 1, switches the active camera while the screen is
    /// covered, then fades back to 0. throwingCamera stays true for the whole sequence.
    /// </summary>
    IEnumerator ThrowCamera(CamType cameraType)
    {
        throwingCamera = true;

        // Alpha rises by 5 per second, so each half of the fade takes about 0.2 seconds of game
        // time. It is set to exactly 1 afterwards because the last step can overshoot.
        while (cameraSwapColor.a < 1f)
        {
            cameraSwapColor.a += Time.deltaTime * 5f;
            yield return null;
        }
        cameraSwapColor.a = 1f;

        switch (cameraType)
        {
            case CamType.Normal:
                // Turn on the right stuff
                cameraGO.SetActive(true);
                cameraOrthGO.SetActive(false);
                povCamera.gameObject.SetActive(false);

                // Just to make sure
                povCamera.parent = null;
                povCamera.position = Vector3.zero;

                // Reset stuff to as it began
                Screen.lockCursor = false;
                break;
            case CamType.Ortho:
                // Turn on the right stuff
                cameraGO.SetActive(false);
                cameraOrthGO.SetActive(true);
                povCamera.gameObject.SetActive(false);

                // Just to make sure
                povCamera.parent = null;
                povCamera.position = Vector3.zero;

                // Reset stuff to as it began
                Screen.lockCursor = false;
                break;
            case CamType.POV:
                // Turn on the right stuff
                cameraGO.SetActive(false);
                cameraOrthGO.SetActive(false);
                // The POV case reads selectedPlayer.m_camPOV, so a unit must be selected when this
                // case runs. The camera is parented to that point with zeroed local position and
                // rotation, so it follows the unit.
                povCamera.parent = selectedPlayer.m_camPOV;
                povCamera.localPosition = Vector3.zero;
                povCamera.localEulerAngles = Vector3.zero;
                povCamera.gameObject.SetActive(true);
                // Only the POV view locks the cursor. Both other cases unlock it again.
                Screen.lockCursor = true;
                break;
            default:
                break;
        }
        
        // The new camera type is recorded only after the switch, while the screen is still
        // covered.
        throwCamera = cameraType;

        while (cameraSwapColor.a > 0f)
        {
            cameraSwapColor.a -= Time.deltaTime * 5f;
            yield return null;
        }
        cameraSwapColor.a = 0f;
        throwingCamera = false;
    }

    /// <summary>
    /// Starts the end-of-match sequence. It sets the state to PreGameOver, stops the wave
    /// coroutine, restores normal speed, disables the AI, clears the selection and hides the grid,
    /// then hands off to EndGameBegin.
    /// </summary>
    void EndGame()
    {
        // A second call during the same ending returns here, so the sequence and its coroutines
        // run once.
        if (GameManager.GameState == State.PreGameOver)
            return;

        D.Log("Calling end of game!!!!!");
        CloseHint();

        GameManager.GameState = State.PreGameOver;
        // Stop all timed services
        switch (GameManager.settings.opt_playMode)
        {
            case PlayModes.Defense:
                // Stopping by name only affects coroutines that were started by that string name.
                StopCoroutine("WaveStuffDefense");
                break;
            case PlayModes.Skirmish:
                StopCoroutine("WaveStuffSkirmish");
                break;
            case PlayModes.Mayhem:
                StopCoroutine("WaveStuffMayhem");
                break;
            default:
                break;
        }

        // Force game speed to normal
        gSpeed = GameSpeeds.Normal;
        // Normal speed sets Time.timeScale back to 1, so the WaitForSeconds delays later in the
        // sequence run at their stated length.
        SetGameSpeed();

        // The network flag is saved before the match ends.
        wasNetworkGame = networkGame;

        if (aiBrain != null && aiBrain.enabled)
            aiBrain.enabled = false;
        D.Log("AI Off");

        if (selectedPlayer != null)
        {
            selectedPlayer.SetSelected(false, false, selectedPlayer.m_side);
            selectedPlayer = null;
        }
        if (selectedAlternate != null)
        {
            selectedAlternate = null;
        }
        D.Log("Selected PLayers Off");

        // Also clears insideUI, so no placement or move input is treated as inside the UI after
        // the match.
        placementGrid.SetActive(false);
        insideUI = false;
        D.Log("Grid Off");

        // The rest of the ending is a coroutine, so the delays below do not block the frame.
        StartCoroutine(EndGameBegin());
    }

    /// <summary>
    /// Awards package achievements from the lifetime counts in GameManager.settings, recording each
    /// newly earned id for the end screen. Award returns false for ids already held, so calling
    /// this repeatedly adds nothing twice.
    /// </summary>
    public void CheckPackageAchievements()
    {
        int tempPackageBonus = GameManager.settings.stat_bonus_destroy + GameManager.settings.stat_bonus_freeze + GameManager.settings.stat_bonus_heal;

        // Only the single total tier the sum falls into is tried in one call. A total of 160 tries
        // BONUS_150 and no lower total tier.
        if (tempPackageBonus > 149)
        {
            if (AchievementManager.Award("BONUS_150"))
                achievementsThisSession.Add("BONUS_150");
        }
        else if (tempPackageBonus > 99)
        {
            if (AchievementManager.Award("BONUS_100"))
                achievementsThisSession.Add("BONUS_100");
        }
        else if (tempPackageBonus > 49)
        {
            if (AchievementManager.Award("BONUS_050"))
                achievementsThisSession.Add("BONUS_050");
        }
        else if (tempPackageBonus > 9)
        {
            if (AchievementManager.Award("BONUS_010"))
                achievementsThisSession.Add("BONUS_010");
        }

        // Above 49 of a type, both the 50 and 20 ids are tried, so a player who skipped past 20
        // gets both. With 30 destroy packages, only BONUS_D_020 is tried.
        if (GameManager.settings.stat_bonus_destroy > 49)
        {
            if (AchievementManager.Award("BONUS_D_050"))
                achievementsThisSession.Add("BONUS_D_050");
            if (AchievementManager.Award("BONUS_D_020"))
                achievementsThisSession.Add("BONUS_D_020");
        }
        else if (GameManager.settings.stat_bonus_destroy > 19)
        {
            if (AchievementManager.Award("BONUS_D_020"))
                achievementsThisSession.Add("BONUS_D_020");
        }

        if (GameManager.settings.stat_bonus_freeze > 49)
        {
            if (AchievementManager.Award("BONUS_F_050"))
                achievementsThisSession.Add("BONUS_F_050");
            if (AchievementManager.Award("BONUS_F_020"))
                achievementsThisSession.Add("BONUS_F_020");
        }
        else if (GameManager.settings.stat_bonus_freeze > 19)
        {
            if (AchievementManager.Award("BONUS_F_020"))
                achievementsThisSession.Add("BONUS_F_020");
        }

        if (GameManager.settings.stat_bonus_heal > 49)
        {
            if (AchievementManager.Award("BONUS_H_050"))
                achievementsThisSession.Add("BONUS_H_050");
            if (AchievementManager.Award("BONUS_H_020"))
                achievementsThisSession.Add("BONUS_H_020");
        }
        else if (GameManager.settings.stat_bonus_heal > 19)
        {
            if (AchievementManager.Award("BONUS_H_020"))
                achievementsThisSession.Add("BONUS_H_020");
        }
    }

    /// <summary>
    /// Waits one second of game time, destroys the network connector objects, then continues into
    /// EndGameMiddle.
    /// </summary>
    IEnumerator EndGameBegin()
    {
        yield return new WaitForSeconds(1f);

        // Destroying the connectors is skipped only when the mode is not Mayhem and the list is
        // empty.
        if (GameManager.settings.opt_playMode == PlayModes.Mayhem || networkConnectors.Count > 0)
        {
            foreach (GameObject go in networkConnectors)
            {
                Destroy(go);
            }
        }
        D.Log("Start EndGameBegin");

        EndGameMiddle();
    }

    /// <summary>
    /// Builds finalLadder from GameManager.connectionList and gives each entry its end score and a
    /// win or lose state. It then works out the local win state for the mode, shows the win or loss
    /// text, starts the end animations, awards first-win achievements and sorts the ladder before
    /// EndGameEnd.
    /// </summary>
    void EndGameMiddle()
    {
        D.Log("Start EndGameMiddle");

        // In a skirmish against the computer, scores and lives are copied into both connection
        // entries first, so the ladder formula below reads them. This uses keys 0 and 1 of
        // connectionList.
        if (GameManager.settings.opt_playMode == PlayModes.Skirmish && GameManager.settings.opt_versus == Versus.Computer)
        {
            GameManager.connectionList[0].pScore = GameManager.score[0];
            GameManager.connectionList[1].pScore = GameManager.score[1];
            GameManager.connectionList[0].pLives = lives[0];
            GameManager.connectionList[1].pLives = lives[1];
        }
        // The ladder is rebuilt on each call from whatever connectionList holds at this point.
        finalLadder = new List<ConnectionDetails>();
        foreach (KeyValuePair<int, ConnectionDetails> kvp in GameManager.connectionList)
        {
            finalLadder.Add(kvp.Value);
        }
        D.Log("ladder copied");

        int topScore = 0;
        int sum = 0;

        for (int i = 0; i < finalLadder.Count; i++)
        {
            sum = 0;
            if (finalLadder[i].pAgentsKilledScore.Count > 0)
                sum = finalLadder[i].pAgentsKilledScore.Sum();
            // Example: 3 enemies killed, kill scores summing to 450, 2 lives, 30 resources and 4
            // units lost give 300 + 450 + 400 + 300 - 40 = 1410.
            finalLadder[i].pBonus = finalLadder[i].pEnemiesKilled * 100 + sum + finalLadder[i].pLives * 200 + resources[finalLadder[i].pIndex] * 10 - finalLadder[i].pPlayersLost * 10;            
            // Only players with lives left can set topScore. If nobody has lives, topScore stays 0
            // and the check below marks every entry as a loss.
            if (topScore < finalLadder[i].pBonus && finalLadder[i].pLives > 0)
            {
                topScore = finalLadder[i].pBonus;
            }
        }

        for (int i = 0; i < finalLadder.Count; i++)
        {
            finalLadder[i].pScore = finalLadder[i].pBonus;
            GameManager.score[finalLadder[i].pIndex] = finalLadder[i].pScore;
            // Every living player whose score equals the top score wins, so a tie between living
            // players gives several winners.
            if (finalLadder[i].pScore == topScore && finalLadder[i].pLives > 0)
                finalLadder[i].pWinState = WinState.Win;
            else
                finalLadder[i].pWinState = WinState.Lose;
        }

        D.Log("ladder scores calculated");

        // The stored rating for this level is read before the end screens are built.
        savedRate = RatingManager.GetUserRating(LevelName);

        //Reset stuff for Online use
        ScoreManager.ClearInternetSaveFlags();

        //Campaign Mode
        if (GameManager.settings.opt_playMode == PlayModes.Defense)
        {
            //Player Wins
            if (lives[0] > 0 && !forcedEnd)
            {
                // Defense is won only with lives left and without a forced end. A forced end
                // counts as a loss even with lives remaining.
                GameManager.connectionDetails.pWinState = WinState.Win;
            }
            else //Player Loses
            {
                GameManager.connectionDetails.pWinState = WinState.Lose;
            }
        }
        //Skirmish
        else if (GameManager.settings.opt_playMode == PlayModes.Skirmish)
        {
            // The skirmish result is decided here only when both sides have no lives left.
            // Otherwise the local win state is left unchanged by this block.
            if (lives[0] == 0 && lives[1] == 0)
            {
                if (GameManager.score[0] > GameManager.score[1])
                {
                    GameManager.connectionDetails.pWinState = WinState.Win;
                }
                else if (GameManager.score[0] == GameManager.score[1])
                {
                    GameManager.connectionDetails.pWinState = WinState.Draw;
                }
                else
                {
                    GameManager.connectionDetails.pWinState = WinState.Lose;
                }
            }
        }
        //Mayhem
        else if (GameManager.settings.opt_playMode == PlayModes.Mayhem)
        {
            //Mayhem team mode
            if (GameManager.settings.opt_teams == true)
            {
                D.Log("Checking team win state");
                int teamLives_0 = 0;
                int teamLives_1 = 0;

                int teamScore_0 = 0;
                int teamScore_1 = 0;

                foreach (ConnectionDetails c in finalLadder)
                {
                    if (c.pTeam == 0)
                    {
                        teamLives_0 += c.pLives;
                        teamScore_0 += c.pBonus;
                    }
                    else
                    {
                        teamLives_1 += c.pLives;
                        teamScore_1 += c.pBonus;
                    }
                }

                // Team results are checked in order. If one team has no lives and the other does,
                // the team with lives wins. After that, the higher total score wins, then the
                // higher total lives. For example, team lives of 0 and 3 give team 1 the win even
                // if team 0 scored more.
                if (teamLives_0 == 0 && teamLives_1 > 0)//Team 1 wins, Team 0 loses
                {
                    foreach (ConnectionDetails c in finalLadder)
                    {
                        if (c.pTeam == 0)
                            c.pWinState = WinState.Lose;
                        else
                            c.pWinState = WinState.Win;
                    }
                    firstPlaceTeam = 1;
                    secondPlaceTeam = 0;
                }
                else if (teamLives_0 > 0 && teamLives_1 == 0)//Team 0 wins, Team 1 loses
                {
                    foreach (ConnectionDetails c in finalLadder)
                    {
                        if (c.pTeam == 1)
                            c.pWinState = WinState.Lose;
                        else
                            c.pWinState = WinState.Win;
                    }
                    firstPlaceTeam = 0;
                    secondPlaceTeam = 1;
                }
                else if (teamScore_0 > teamScore_1)//Team 0 wins due to score
                {
                    foreach (ConnectionDetails c in finalLadder)
                    {
                        if (c.pTeam == 1)
                            c.pWinState = WinState.Lose;
                        else
                            c.pWinState = WinState.Win;
                    }
                    firstPlaceTeam = 0;
                    secondPlaceTeam = 1;
                }
                else if (teamScore_0 < teamScore_1)//Team 1 wins due to score
                {
                    foreach (ConnectionDetails c in finalLadder)
                    {
                        if (c.pTeam == 0)
                            c.pWinState = WinState.Lose;
                        else
                            c.pWinState = WinState.Win;
                    }
                    firstPlaceTeam = 1;
                    secondPlaceTeam = 0;
                }
                else if (teamScore_0 == teamScore_1)//Score tie so match lives
                {
                    if (teamLives_0 > teamLives_1)//Team 0 wins due to lives
                    {
                        foreach (ConnectionDetails c in finalLadder)
                        {
                            if (c.pTeam == 1)
                                c.pWinState = WinState.Lose;
                            else
                                c.pWinState = WinState.Win;
                        }
                        firstPlaceTeam = 0;
                        secondPlaceTeam = 1;
                    }
                    else if (teamLives_0 < teamLives_1)//Team 1 wins due to lives
                    {
                        foreach (ConnectionDetails c in finalLadder)
                        {
                            if (c.pTeam == 0)
                                c.pWinState = WinState.Lose;
                            else
                                c.pWinState = WinState.Win;
                        }
                        firstPlaceTeam = 1;
                        secondPlaceTeam = 0;
                    }
                    else//Draw
                    {
                        // If both score totals and both life totals are equal, every player gets a
                        // draw and teamsDrawn is set to 1. The first and second team indexes are
                        // still filled, as 0 and 1.
                        foreach (ConnectionDetails c in finalLadder)
                        {
                            c.pWinState = WinState.Draw;
                        }
                        firstPlaceTeam = 0;
                        secondPlaceTeam = 1;
                        teamsDrawn = 1;
                    }
                }
                D.Log("Win state done");
            }
        }

        D.Log("Launching Win/Loss Message");
        Transform winLossMessage = null;

        // The message follows only the local player's connectionDetails. A draw or a loss both
        // load the game-over text.
        if (GameManager.connectionDetails.pWinState == WinState.Win)
            winLossMessage = Resources.Load("UI/Text_Congratulations", typeof(Transform)) as Transform;
        else
            winLossMessage = Resources.Load("UI/Text_GameOver", typeof(Transform)) as Transform;

        if (winLossMessage != null)
            Instantiate(winLossMessage, Vector3.zero, Quaternion.identity);

        D.Log("Celebration Animation Message");
        int i2 = 0;

        // Null entries in the update lists are skipped, so destroyed units do not stop the end
        // animations of the others.
        for (i2 = 0; i2 < playerUpdates.Count; i2++)
        {
            if (playerUpdates[i2] != null)
                playerUpdates[i2].SetEndAnimationMayhem();
        }

        for (i2 = 0; i2 < agentUpdates.Count; i2++)
        {
            if (agentUpdates[i2] != null)
                agentUpdates[i2].SetEndAnimationMayhem();
        }

        // Defense hands off to the score count-up coroutine, which awards FIRST_WIN itself. The
        // skirmish and mayhem first-win achievements are awarded only when the local player's
        // state is Win.
        if (GameManager.settings.opt_playMode == PlayModes.Defense)
        {
            StartCoroutine(EndGameDefenseScoreCalc());
        }
        else if (GameManager.connectionDetails.pWinState == WinState.Win && GameManager.settings.opt_playMode == PlayModes.Skirmish)
        {
            if (AchievementManager.Award("FIRST_WIN_S"))
                achievementsThisSession.Add("FIRST_WIN_S");
        }
        else if (GameManager.connectionDetails.pWinState == WinState.Win && GameManager.settings.opt_playMode == PlayModes.Mayhem)
        {
            if (GameManager.settings.opt_teams)
            {
                if (AchievementManager.Award("FIRST_WIN_TM"))
                    achievementsThisSession.Add("FIRST_WIN_TM");
            }
            else
            {
                if (AchievementManager.Award("FIRST_WIN_IM"))
                    achievementsThisSession.Add("FIRST_WIN_IM");
            }
        }

        D.Log("EndGameTimer start");

        D.Log("Start Score Sort");

        //Order araay based upon living or not
        finalLadder.Sort(delegate(ConnectionDetails p1, ConnectionDetails p2)
         {
             // The sort key adds 100000 for players with lives, so living players come before dead
             // ones in descending score order. Living 500 becomes 100500 and ranks above a dead
             // 90000. A dead score above 100000 plus the living score would still rank first.
             int i1 = p1.pScore;
             int i2 = p2.pScore;
        
             if (p1.pLives > 0)
                 i1 += 100000;
             if (p2.pLives > 0)
                 i2 += 100000;
        
             return i2.CompareTo(i1);
         });

        D.Log("Final Scores Sorted");

        // Now that the final ladder is ordered and calced, if its a team game then do team win/lose screens
        if (GameManager.settings.opt_playMode == PlayModes.Mayhem && GameManager.settings.opt_teams == true)
        {
            // This runs after the sort, so team processing sees the final order.
            ProcessTempTeamScoresFinal();
        }

        StartCoroutine(EndGameEnd());
    }

    /// <summary>
    /// After four seconds of game time, switches to the GameOver state and uploads the local result
    /// for Skirmish or Mayhem.
    /// </summary>
    IEnumerator EndGameEnd()
    {
        D.Log("Start EndGameEnd");
        yield return new WaitForSeconds(4f);

        // Switch gamestates so that we can activate that GUI system!
        GameManager.GameState = State.GameOver;

        // A selected user level's name replaces the built-in level name, in upper case in both
        // cases.
        string lname = inst.LevelName.ToUpper();
        if (UserLevels.selectedUserLevel != null)
            lname = UserLevels.selectedUserLevel.name.ToUpper();

        if (GameManager.settings.opt_playMode == PlayModes.Skirmish)
        {
            // Mathf.Abs(m_playerid - 1) maps player 0 to 1 and player 1 to 0, giving the
            // opponent's slot in a two-player skirmish.
            ScoreManager.SaveInternetSkirmishScore(lname,
                               GameManager.score[GameManager.m_playerid],
                               GameManager.score[Mathf.Abs(GameManager.m_playerid - 1)],
                               inst.waveNumberEndless,
                               inst.lives[GameManager.m_playerid],
                               inst.lives[Mathf.Abs(GameManager.m_playerid - 1)]);
        }

        if (GameManager.settings.opt_playMode == PlayModes.Mayhem)
        {
            // The place is the local player's index in the sorted finalLadder, with 0 meaning
            // first. The entry count is sent alongside it.
            ScoreManager.SaveInternetMayhemScore(lname,
                               GameManager.connectionDetails.pScore,
                               inst.waveNumberEndless,
                               GameManager.connectionDetails.pLives,
                               finalLadder.IndexOf(GameManager.connectionDetails),
                               finalLadder.Count());
        }
        D.Log("Done end game timer");

    }

    /// <summary>
    /// Counts the Defense results up on screen stat by stat, with a beep per step. It then computes
    /// the final score, saves it, checks medals and turns on the level GUI.
    /// </summary>
    IEnumerator EndGameDefenseScoreCalc()
    {
        // tempFinalScore stays at -1 throughout the count-up and gets its real value only at the
        // end.
        tempFinalScore = -1;
        yield return new WaitForSeconds(5f);
        while (tempCubesEarned < GameManager.connectionDetails.pCubesEarned)
        {
            // Each frame adds at most 15. Counting up to 40 cubes goes 15, 30, 40 over three
            // frames, and the clamp keeps the last step from overshooting.
            tempCubesEarned += Mathf.Clamp((GameManager.connectionDetails.pCubesEarned - tempCubesEarned), 0, 15);
            _SoundManager.inst.PlaySFX(SoundEffects.beep, .5f);
            yield return null;
        }
        yield return new WaitForSeconds(.5f);
        while (tempPlayersBought < GameManager.connectionDetails.pPlayersBought)
        {
            tempPlayersBought += Mathf.Clamp((GameManager.connectionDetails.pPlayersBought - tempPlayersBought), 0, 15);
            _SoundManager.inst.PlaySFX(SoundEffects.beep, .5f);
            yield return null;
        }
        yield return new WaitForSeconds(.5f);
        while (tempPlayersSold < GameManager.connectionDetails.pPlayersSold)
        {
            tempPlayersSold += Mathf.Clamp((GameManager.connectionDetails.pPlayersSold - tempPlayersSold), 0, 15);
            _SoundManager.inst.PlaySFX(SoundEffects.beep, .5f);
            yield return null;
        }
        yield return new WaitForSeconds(.5f);
        D.Log(GameManager.connectionDetails.pAgentsKilledScore.Count + " - " + GameManager.connectionDetails.pAgentsKilled);
        int cnt = 0;
        // Kills count up one per frame. Each step adds the next stored kill score while any
        // remain, so tempAgentsKilledScore ends as the sum of at most the recorded entries.
        while (tempAgentsKilled < GameManager.connectionDetails.pAgentsKilled)
        {
            tempAgentsKilled += 1;
            if (GameManager.connectionDetails.pAgentsKilledScore.Count > cnt)
            {
                tempAgentsKilledScore += GameManager.connectionDetails.pAgentsKilledScore[cnt];
                cnt++;
            }
            _SoundManager.inst.PlaySFX(SoundEffects.beep, .5f);
            yield return null;
        }
        yield return new WaitForSeconds(.5f);
        while (tempLivesLeft < lives[0])
        {
            tempLivesLeft += Mathf.Clamp((lives[0] - tempLivesLeft), 0, 15);
            _SoundManager.inst.PlaySFX(SoundEffects.beep, .5f);
            yield return null;
        }
        yield return new WaitForSeconds(.5f);
        while (tempResourcesLeft < resources[0])
        {
            tempResourcesLeft += Mathf.Clamp((resources[0] - tempResourcesLeft), 0, 15);
            _SoundManager.inst.PlaySFX(SoundEffects.beep, .5f);
            yield return null;
        }
        yield return new WaitForSeconds(.5f);
        while (tempPlayersKilled < GameManager.connectionDetails.pPlayersLost)
        {
            tempPlayersKilled += Mathf.Clamp((GameManager.connectionDetails.pPlayersLost - tempPlayersKilled), 0, 15);
            _SoundManager.inst.PlaySFX(SoundEffects.beep, .5f);
            yield return null;
        }
        yield return new WaitForSeconds(.5f);

        _SoundManager.inst.PlaySFX(SoundEffects.total, .5f);
        // Example: kill scores of 1200, 10 lives, 50 resources and 3 units lost give 1200 + 2000 +
        // 500 - 30 = 3670. The result is clamped between 0 and 10000000.
        tempFinalScore = Mathf.Clamp((((tempAgentsKilledScore) + (tempLivesLeft * 200) + (tempResourcesLeft * 10)) - (tempPlayersKilled * 10)), 0, 10000000);

        GameManager.connectionDetails.pScore = tempFinalScore;
        // beatScore and prevBestScore are read before SaveScore writes the new result.
        beatScore = ScoreManager.DidBeatScore(LevelName, GameManager.settings.opt_gameMode, GameManager.connectionDetails.pScore);
        prevBestScore = ScoreManager.GetBestScore(LevelName, GameManager.settings.opt_gameMode);
        if (UserLevels.selectedUserLevel != null)
        {
            ScoreManager.SaveScore(UserLevels.selectedUserLevel.name.ToUpper(), tempFinalScore, GameManager.settings.opt_gameMode, false, waveNumberEndless, awardedMedal);
        }
        else
        {
            ScoreManager.SaveScore(LevelName.ToUpper(), tempFinalScore, GameManager.settings.opt_gameMode, false, waveNumberEndless, awardedMedal);
        }

        previousMedal = ScoreManager.GetMedalName(LevelName, GameManager.settings.opt_gameMode);

        if (GameManager.connectionDetails.pWinState == WinState.Win && !forcedEnd)
        {
            // The medal comes from lives kept as a share of starting lives. With 20 starting
            // lives, 20 left earns platinum, 15 gold, 14 silver (0.7) and 5 bronze. 4 left (0.2)
            // earns no medal.
            float percent = (float)lives[GameManager.m_playerid] / (float)startLives[GameManager.m_playerid];
            if (startLives[GameManager.m_playerid] == lives[GameManager.m_playerid])
            {
                StartCoroutine(ShowMedalAward(LevelName, Medals.Platinum));
            }
            else if (percent >= (3f / 4f))
            {
                StartCoroutine(ShowMedalAward(LevelName, Medals.Gold));
            }
            else if (percent >= (2f / 4f))
            {
                StartCoroutine(ShowMedalAward(LevelName, Medals.Silver));
            }
            else if (percent >= (1f / 4f))
            {
                StartCoroutine(ShowMedalAward(LevelName, Medals.Bronze));
            }

            // FIRST_WIN and WIN_ALL_LEVELS are tried only on a Defense win without a forced end.
            if (AchievementManager.Award("FIRST_WIN"))
                achievementsThisSession.Add("FIRST_WIN");
            if (ScoreManager.CheckAllDefenseLevelsPlayed())
            {
                if (AchievementManager.Award("WIN_ALL_LEVELS"))
                    achievementsThisSession.Add("WIN_ALL_LEVELS");
            }
        }

        // The level GUI is turned on only after the score and medal work above, and only if the
        // object is set.
        if (Level_GUI)
            Level_GUI.SetActive(true);

    }

    IEnumerator SaveScoreDefense()
    {
        Debug.LogError("START");

        Debug.LogError(
            "END");

        yield return null;
    }

    /// <summary>
    /// Awards a medal for the level through ScoreManager. Only when that award succeeds are the
    /// matching achievements tried.
    /// </summary>
    IEnumerator ShowMedalAward(string id, Medals medal)
    {
        // Award a medal
        if (ScoreManager.AwardMedal(id.ToUpper(), GameManager.settings.opt_gameMode, medal))
        {
            awardedMedal = (int)medal;

            // The enum name in upper case forms the id, so Medals.Gold gives "FIRST_GOLD", one of
            // AchievementManager's fixed ids.
            string medalString = "FIRST_" + medal.ToString().ToUpper();
            if (AchievementManager.Award(medalString))
                achievementsThisSession.Add(medalString);

            // PLATINUM_5
            if (awardedMedal == (int)Medals.Platinum)
            {
                // PLATINUM_5 is tried only when the platinum count equals exactly 5 at the moment
                // a platinum is awarded.
                if(ScoreManager.GetPlatinumMedalCount() == 5)
                {
                    if (AchievementManager.Award("PLATINUM_5"))
                        achievementsThisSession.Add("PLATINUM_5");
                }
            }
        }
        yield return null;
    }

    /// <summary>
    /// Fades the placement grid's tint in or out. Hiding also disables the grid and clears
    /// insideUI. While a fade runs, changingGrid makes any other call return without doing
    /// anything.
    /// </summary>
    IEnumerator ShowPlacementGrid(bool state)
    {
        if (!changingGrid)
        {
            float fader = 0.3f;
            changingGrid = true;
            float col = 0f;
            if (state)
            {
                col = 0f;
                placementRenderer.material.SetColor("_TintColor", placementGridColor);
                placementGrid.SetActive(true);
                // Fading in raises alpha from 0 to the 0.3 cap over 0.3 seconds of game time, then
                // sets exactly 0.3.
                while (col < fader)
                {
                    col += Time.deltaTime;
                    placementRenderer.material.SetColor("_TintColor", new Color(placementGridColor.r, placementGridColor.g, placementGridColor.b, col));
                    yield return null;
                }
                placementRenderer.material.SetColor("_TintColor", new Color(placementGridColor.r, placementGridColor.g, placementGridColor.b, 0.3f));
            }
            else
            {
                // Fading out starts at alpha 1 for one frame, then drops from 0.3 to 0 over 0.3
                // seconds before the grid is disabled.
                col = fader;
                placementRenderer.material.SetColor("_TintColor", new Color(placementGridColor.r, placementGridColor.g, placementGridColor.b, 1f));
                while (col > 0f)
                {
                    col -= Time.deltaTime;
                    placementRenderer.material.SetColor("_TintColor", new Color(placementGridColor.r, placementGridColor.g, placementGridColor.b, col));
                    yield return null;
                }

                placementRenderer.material.SetColor("_TintColor", new Color(placementGridColor.r, placementGridColor.g, placementGridColor.b, 0f));
                placementGrid.SetActive(false);
                insideUI = false;
            }
            changingGrid = false;
        }
        yield return null;
    }

    /// <summary>
    /// Maps the mouse speed option to the camera rotation speed: Normal 2.5, Fast 5, and 1 for any
    /// other value. Settings are then saved, so each call writes them.
    /// </summary>
    void AdjustCameraRotationSpeed()
    {
        switch (GameManager.settings.opt_mouseSpeed)
        {
            case Speed.Normal:
                rotSpeed = 2.5f;
                break;
            case Speed.Fast:
                rotSpeed = 5f;
                break;
            default:
                rotSpeed = 1f;
                break;
        }

        GameManager.SaveSettings();
    }

    /// <summary>
    /// Applies gSpeed to Time.timeScale: Slow 0.5, Normal 1, Fast 1.5, and 1 for any other value.
    /// This scales every timed wait and Time.deltaTime step in this class.
    /// </summary>
    void SetGameSpeed()
    {

        switch (gSpeed)
        {
            case GameSpeeds.Slow:
                Time.timeScale = 0.5f;
                break;
            case GameSpeeds.Normal:
                Time.timeScale = 1f;
                break;
            case GameSpeeds.Fast:
                Time.timeScale = 1.5f;
                break;
            default:
                Time.timeScale = 1f;
                break;
        }
    }

    /// <summary>
    /// Places the chosen unit at the brush position if placement is valid. Network games
    /// instantiate through Photon. Offline games instantiate locally, send the unit walking to the
    /// spot and charge its cost. An invalid spot returns to the Spawn state with an error sound.
    /// </summary>
    IEnumerator SpawnPlayer()
    {
        if (selectedPlayer != null)
        {
            ClearPlayerSelection();
        }

        CheckPlacement();
        // The placement check can take several frames to settle, so the coroutine waits until it
        // leaves the Waiting state.
        while (m_canPlace == PlacementState.Waiting)
        {
            yield return null;
        }

        if (m_canPlace == PlacementState.Good)
        {
            GameManager.connectionDetails.pBaseTransform.SendMessage("Pulse");

            _SoundManager.inst.PlaySFX(SoundEffects.click);

            AgentMovement go = null;
            GameObject go1 = null;
            if (networkGame)
            {
                if (GameManager.settings.opt_playMode == PlayModes.Skirmish)
                {
                    // The receiving side reads these values by position: the mode marker, the
                    // owner index, the unit number, the target position and the tile. Their order
                    // must match what the spawned unit expects.
                    object[] instanceData =
                    {
                    2,
                    GameManager.connectionDetails.pIndex, // For ownership
                    playerIndex++, // Which player
                    brush.position,
                    lastTile			
                };
                    go1 = PhotonNetwork.Instantiate(units_Players[playerSpawnID].name, GameManager.connectionDetails.pBaseTransform.position, Quaternion.identity, 0, instanceData);
                }
                else if (GameManager.settings.opt_playMode == PlayModes.Mayhem)
                {
                    // The Mayhem data adds the team as a sixth entry and uses the marker 3 instead
                    // of 2.
                    object[] instanceData =
                    {
                   3,
                    GameManager.connectionDetails.pIndex, // For ownership
                    playerIndex++, // Which player
                    brush.position,
                    lastTile,
                    GameManager.connectionDetails.pTeam
                };
                    go1 = PhotonNetwork.Instantiate(units_Players[playerSpawnID].name, GameManager.connectionDetails.pBaseTransform.position, Quaternion.identity, 0, instanceData);
                }
            }
            else
            {
                // Offline, the unit starts at the player's base and walks to the brush position
                // and tile.
                go = Instantiate(units_Players[playerSpawnID], GameManager.connectionDetails.pBaseTransform.position, Quaternion.identity) as AgentMovement;
                if (go != null)
                {
                    go.SetupOnline(GameManager.connectionDetails.pIndex, GameManager.connectionDetails.pIndex);
                    go.WalkTo(brush.position, lastTile);
                    go.SetSelected(false, false, go.m_side);

                    playerUpdates.Add(go);
                    go.name = string.Format("Player {0} {1}", go.m_side, go.m_type);

                    int cost = units_Players[playerSpawnID].m_cost;
                    if (GameManager.settings.opt_playMode == PlayModes.Defense)
                    {
                        // In Defense, each spawn of a unit type costs its base cost plus the
                        // current increment, which then rises by one. With a base of 100 and an
                        // increment of 2, this spawn costs 102 and the next costs 103.
                        cost = units_Players[playerSpawnID].m_cost + unitCostIncrementer[playerSpawnID];
                        unitCostIncrementer[playerSpawnID]++;
                    }

                    SpendResources(GameManager.connectionDetails.pIndex, cost);
                    go.m_spent = cost;
                    go = null;
                }
                else
                {
                    D.LogError("Problem spawning a player!");
                }
            }

            lState = LevelState.None;
            SetPlayerSpawnID(99);

            if (aiBrain != null && aiBrain.enabled)
                aiBrain.ReduceNextMove();

            // The first Defense spawn with the option set records the spot and clears the option,
            // so the FirstPlay state is entered once.
            if (GameManager.settings.opt_firstPlayerSpawn && GameManager.settings.opt_playMode == PlayModes.Defense)
            {
                firstKillPos = brush.position;
                GameManager.show_firstPlayerSpawn = true;
                GameManager.settings.opt_firstPlayerSpawn = false;
                StartCoroutine(ChangeState(State.FirstPlay));
            }
        }
        else
        {
            // A failed placement stays in the Spawn state so the player can pick another spot.
            lState = LevelState.Spawn;
            _SoundManager.inst.PlaySFX(SoundEffects.error, .5f);
        }



        yield return null;
    }

    /// <summary>
    /// Network spawn for a computer player in Mayhem. teamID is the connectionList key, the owner
    /// and the base the unit starts from.
    /// </summary>
    public void SpawnPlayerAI_Mayhem(Vector3 location, string tile, int playerid, int teamID)
    {
        // Vector3.zero marks that no spot was found, so nothing is spawned or played.
        if (location == Vector3.zero)
            return;// no move spot found, abort
        _SoundManager.inst.PlaySFX(SoundEffects.click);
        object[] instanceData =
        {
            3,
            teamID, // For ownership
            playerIndex++, // Which player
            location,			
			tile,	
            GameManager.connectionList[teamID].pTeam
        };
        PhotonNetwork.Instantiate(units_Players[playerid].name, GameManager.connectionList[teamID].pBaseTransform.position, Quaternion.identity, 0, instanceData);
    }

    /// <summary>
    /// Offline spawn for a computer player. The unit starts at the first spawn location, takes its
    /// side from teamID and is charged its base cost with no Defense increment.
    /// </summary>
    public void SpawnPlayerAI(Vector3 location, string tile, int playerid, int teamID, int index)
    {
        if (location == Vector3.zero)
            return;// no move spot found, abort
        _SoundManager.inst.PlaySFX(SoundEffects.click);

        AgentMovement go = Instantiate(units_Players[playerid], spawnLocations[0].position, Quaternion.identity) as AgentMovement;
        go.m_side = (Side)teamID;
        go.SetupOnline(teamID, index);
        go.WalkTo(location, tile);
        go.SetSelected(false, false, go.m_side);

        playerUpdates.Add(go);
        SpendResources(teamID, units_Players[playerid].m_cost);
    }

    /// <summary>
    /// Sends the selected unit to the brush position if the placement check reports Good right
    /// away. Any other state, including Waiting, counts as an invalid spot. The selection is
    /// cleared and the AI move delay is reduced in both cases.
    /// </summary>
    void MovePlayer(string tile)
    {
        CheckPlacement();
        if (m_canPlace == PlacementState.Good)
        {
            selectedPlayer.WalkTo(brush.position, tile);
            brushCheck.TurnOff();
        }
        else
        {
            D.Log("Non valid move spot");
        }
        ClearPlayerSelection();

        if (aiBrain != null && aiBrain.enabled)
            aiBrain.ReduceNextMove();
    }

    /// <summary>
    /// Lowers the Defense price increment by one for the HUD slot of the given unit type, never
    /// going below 0. An increment of 3 becomes 2, and 0 stays 0.
    /// </summary>
    public void ReduceIncrementer(int index)
    {
        index = System.Array.FindIndex(units_Players, u => (int)u.m_type == index);	// callers pass the unit type; the price was raised at its HUD slot
        if (index < unitCostIncrementer.Length)
        {
            unitCostIncrementer[index] = Mathf.Clamp(unitCostIncrementer[index] - 1, 0, 1000);
        }
    }
}
