/*
 * Draws the lobby title and a Back button that loads "__Menu". LoadLevel resets game settings,
 * then loads "_Level_" plus the name given.
 */
using UnityEngine;

public class _Lobby : MonoBehaviour {

	public GUISkin gameSkin;
	
	void Awake(){

	}

	void LoadLevel(string lname){
		GameManager.ResetGameSettings();
		Application.LoadLevel("_Level_"+lname);
	}

	void OnGUI(){

		GUI.skin = gameSkin;
		
		GUI.Label(new Rect((Screen.width/2) - (200/2), 10, 200,40), "MULTI-PLAYER LOBBY", "message_c");


		if (GUI.Button (new Rect ((Screen.width / 2) - (140 / 2), Screen.height - 55, 140, 40), "Back")) {
				Application.LoadLevel("__Menu");
				}
	}
}
