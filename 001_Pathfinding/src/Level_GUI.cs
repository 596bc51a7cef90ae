/*
 * Draws the end-of-round score panel with Unity's immediate-mode GUI, laid out in a virtual screen
 * size that matches the GUI scale matrix. While the score is not yet saved online, a name field is
 * shown, and an invalid name disables the save controls drawn after it. Local games upload score,
 * game mode, endless wave and medal. Other modes upload a skirmish result with the opponent's
 * score and both players' lives. Each frame the label or button shown follows the ScoreManager
 * state: saving, saved, failed with retry, or not yet attempted.
 */
using UnityEngine;

public class Level_GUI : MonoBehaviour {
private int sHeight, sWidth;

void Awake()
{
	// sWidth and sHeight are the screen size divided by the GUI matrix scale used in OnGUI (0.6 is
	// about 1/1.66 and 0.83 about 1/1.2), so centred rects land mid-screen. Example: a 1920 wide
	// screen at opt_retina 0 gives sWidth 1152, and 1152 × 1.66 ≈ 1912.
	if ( GameManager.settings.opt_retina == 0 ) {
		sHeight = Mathf.RoundToInt( Screen.height * 0.6f );
		sWidth = Mathf.RoundToInt( Screen.width * 0.6f );
	} else if ( GameManager.settings.opt_retina == 1 ) {
		sHeight = Mathf.RoundToInt( Screen.height * 0.83f );
		sWidth = Mathf.RoundToInt( Screen.width * 0.83f );
	} else {
		sWidth = Screen.width;
		sHeight = Screen.height;
	}
}

void OnGUI()
{
	GUI.skin = Level.inst.guiSkin;
	GUI.depth = -1;
	// opt_retina 2 or higher draws unscaled, which matches Awake using the full screen size.
	if ( GameManager.settings.opt_retina < 2 ) {
		float ss = GameManager.settings.opt_retina == 1 ? 1.2f : 1.66f;
		GUI.matrix = Matrix4x4.TRS( new Vector3( 0, 0, 0 ), Quaternion.identity, new Vector3( ss, ss, ss ) );
	}
	GUI.color = Color.white;

	// The panel keys off the local player's score slot.
	if ( GameManager.score[GameManager.connectionDetails.pIndex] > 0 )	// only when players score > 0.
	{
		if ( !ScoreManager.InternetSaveOK())
		{
			GUI.enabled = true;
			GUI.BeginGroup( new Rect(sWidth/2 - 260, sHeight/2-85+245, 300, 40 ));
			// The name is uppercased and capped at 12 characters, and it is written back into
			// settings every frame.
			GameManager.settings.opt_playername = GUI.TextField(new Rect(140, 5, 140, 30), GameManager.settings.opt_playername.ToUpper(), 12 );
			if ( !GameManager.CheckName())
			{
 				GUI.color = Color.red;
				GUI.Label(new Rect(0, 5, 130, 30), "YOUR NAME", "UI_Right_10" );
				// Disabling here greys out every control drawn later in this pass, including the
				// save and retry buttons below.
				GUI.enabled = false;
 			} else {
				GUI.Label(new Rect(0, 5, 130, 30), "YOUR NAME", "UI_Right_10" );
			}
			GUI.color = Color.white;
			GUI.EndGroup();
		} 
		if ( GameManager.settings.opt_playMode == PlayModes.Defense ) 
		{
			// The order matters: scoresReady false means an upload is in flight, and only after
			// that are success, failure with retry, or the first save offered.
			if ( !ScoreManager.scoresReady)
			{
				GUI.Label(new Rect(sWidth/2 + 30, sHeight/2-85+245, 220, 40), "SAVING SCORE...", "UI_Center_10" );
			} else if ( ScoreManager.InternetSaveOK()) {
				GUI.Label(new Rect(sWidth/2 - 80, sHeight/2-85+245, 220, 40), "SCORE SAVED!", "UI_Center_10" );
			} else if ( ScoreManager.scoresErrorInternet ) { 
				if ( GUI.Button(new Rect(sWidth/2 + 30, sHeight/2-85+245, 300, 40), "TRY TO SAVE AGAIN?"))
				{
					_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
					// A selected user-made level is saved under its own name, otherwise under the
					// built-in level name, both uppercased.
					if ( UserLevels.selectedUserLevel != null )
						ScoreManager.SaveInternetScore(UserLevels.selectedUserLevel.name.ToUpper(), GameManager.connectionDetails.pScore, GameManager.settings.opt_gameMode, Level.inst.waveNumberEndless, Level.inst.awardedMedal );
					else
						ScoreManager.SaveInternetScore(Level.inst.LevelName.ToUpper(), GameManager.connectionDetails.pScore, GameManager.settings.opt_gameMode, Level.inst.waveNumberEndless, Level.inst.awardedMedal );
				}
			} else if ( GUI.Button(new Rect(sWidth/2 + 30, sHeight/2-85+245, 220, 40), "SAVE GLOBAL SCORE"))
			{
				_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
				if ( UserLevels.selectedUserLevel != null )
					ScoreManager.SaveInternetScore(UserLevels.selectedUserLevel.name.ToUpper(), GameManager.connectionDetails.pScore, GameManager.settings.opt_gameMode, Level.inst.waveNumberEndless, Level.inst.awardedMedal );
				else
					ScoreManager.SaveInternetScore(Level.inst.LevelName.ToUpper(), GameManager.connectionDetails.pScore, GameManager.settings.opt_gameMode, Level.inst.waveNumberEndless, Level.inst.awardedMedal );
			}
		} else {
			if ( !ScoreManager.scoresReady)
			{
				GUI.Label(new Rect(sWidth/2 - 60, sHeight/2-85+245, 300, 40), "SAVING SCORE, PLEASE WAIT...", "UI_Center_10" );
			} else if ( ScoreManager.InternetSaveOK()) {
				GUI.Label(new Rect(sWidth/2 - 60, sHeight/2-85+245, 300, 40), "SCORE SAVED SUCCESSFULLY!", "UI_Center_10" );
			} else if ( ScoreManager.scoresErrorInternet ) { 
				
				if ( GUI.Button(new Rect(sWidth/2 - 60, sHeight/2-85+245, 300, 40), "TRY TO SAVE SCORE AGAIN"))
				{
					_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
					// Mathf.Abs(m_playerid-1) selects the other player in a two-player game: id 0
					// gives 1, id 1 gives 0.
					if ( UserLevels.selectedUserLevel != null )
						ScoreManager.SaveInternetSkirmishScore(UserLevels.selectedUserLevel.name.ToUpper(), GameManager.connectionDetails.pScore, GameManager.score[ Mathf.Abs(GameManager.m_playerid-1)], Level.inst.waveNumberEndless, Level.inst.lives[GameManager.m_playerid], Level.inst.lives[ Mathf.Abs(GameManager.m_playerid-1 )] );
					else
						ScoreManager.SaveInternetSkirmishScore(Level.inst.LevelName.ToUpper(), GameManager.connectionDetails.pScore, GameManager.score[ Mathf.Abs(GameManager.m_playerid-1)], Level.inst.waveNumberEndless, Level.inst.lives[GameManager.m_playerid], Level.inst.lives[ Mathf.Abs(GameManager.m_playerid-1 )] );
				}
			} else if ( GUI.Button(new Rect(sWidth/2 - 60, sHeight/2-85+245, 300, 40), "SAVE SCORE ON GLOBAL SERVER"))
			{
				_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
				if ( UserLevels.selectedUserLevel != null )
					ScoreManager.SaveInternetSkirmishScore(UserLevels.selectedUserLevel.name.ToUpper(),GameManager.connectionDetails.pScore, GameManager.score[ Mathf.Abs(GameManager.m_playerid-1)], Level.inst.waveNumberEndless, Level.inst.lives[GameManager.m_playerid], Level.inst.lives[ Mathf.Abs(GameManager.m_playerid-1 ) ] );
				else
					ScoreManager.SaveInternetSkirmishScore(Level.inst.LevelName.ToUpper(),GameManager.connectionDetails.pScore, GameManager.score[ Mathf.Abs(GameManager.m_playerid-1)], Level.inst.waveNumberEndless, Level.inst.lives[GameManager.m_playerid], Level.inst.lives[ Mathf.Abs(GameManager.m_playerid-1 ) ] );
				
			}
		}
	}


}
}
