/*
 * Menu preview of a saved level. Awake gathers the Level-tagged blocks and hides them. LoadLevel
 * then reads the level text, scales the base to the grid size and tweens each listed block to its
 * stored height and position.
 */
using UnityEngine;
using System.Collections;
using System.Globalization;

public class ShowLevel : MonoBehaviour {
	
	public Transform levelRoot;
	public Transform levelBase;
	
	private Transform[] levelPieces;
	
	
	void Awake() {
		
		FixGradients(levelBase,1f);
		
		
		GameObject[] levelParts = GameObject.FindGameObjectsWithTag("Level");
		
		if(levelParts.Length > 0) {
			levelPieces = new Transform[levelParts.Length];
			
			foreach(GameObject g in levelParts) {
				// Each block's name must parse to a distinct integer below the block count,
				// because it becomes the array index.
				levelPieces[System.Convert.ToInt32(g.name)] = g.transform;
			}
		}
		
		ShrinkAll();
	}
	
	/// <summary>
	/// Turns 20 degrees per second, so it is meant to be called every frame.
	/// </summary>
	public void SpinLevel() {
		levelRoot.Rotate(Vector3.up * 20 * Time.deltaTime);
	}
	
	public void ShrinkAll() {
		levelBase.gameObject.SetActive(false);
		foreach(Transform t in levelPieces) {
			t.gameObject.SetActive(false);
			t.localScale = Vector3.one;
		}
		
	}
	
	private void GrowBlock(int index,float height,float posy) {
		levelPieces[index].gameObject.SetActive(true);
		
		Vector3 pos = levelPieces[index].position;
		pos.y = posy;
		
		Vector3 scale = levelPieces[index].localScale;
		scale.y = height;
		
		Go.to(levelPieces[index],.5f,new TweenConfig().position(pos,useLocalPosition:false).scale(scale,useLocalScale:false));
		
		FixGradients(levelPieces[index],height);
		
	}
	
	public IEnumerator LoadLevel(string level) {
		ShrinkAll();
		string result = fileIO.LoadLevel(level);
		
		string[] build = result.Split('|');
		
		// The first record holds two sizes: "10,6" scales the base to 8 by 1 by 12, two units
		// larger on each axis.
		string[] firstIndex = build[0].Split(',');
		
		int levelx = System.Convert.ToInt32(firstIndex[0]);
		int levelz = System.Convert.ToInt32(firstIndex[1]);
		
		levelBase.gameObject.SetActive(true);
		Go.to(levelBase,0.2f,new TweenConfig().scale(new Vector3(levelz+2,1,levelx+2),useLocalScale: false).setEaseType(EaseType.BackOut));
		
		yield return new WaitForSeconds(0.2f);
		
		// Builds records from the second to the one before last; the final split element is never
		// built.
		for(int i=1;i<build.Length - 1;i++) {
			
			string[] go = build[i].Split(',');
			
			int go_Index = 0;
			float go_Height = 1f;
			float go_posy = 0f;
			// Three fields give index and height on the floor, and four give index, y position and
			// height. Any other count grows block 0 at height 1.
			switch(go.Length) {
			case 3:
				go_Index = System.Convert.ToInt32(go[0]);
				go_Height = float.Parse(go[1],CultureInfo.InvariantCulture);
				go_posy = 0f;
				break;
			case 4:
				gameObject.name = go[0];
				go_Index = System.Convert.ToInt32(go[0]);
				go_posy = float.Parse(go[1],CultureInfo.InvariantCulture);
				go_Height = float.Parse(go[2],CultureInfo.InvariantCulture);
				break;
			}
			GrowBlock(go_Index,go_Height,go_posy);
		}
		
		yield return null;
	}
	
		
	private static void FixGradients(Transform go,float height) {
		Mesh mesh = go.GetComponent<MeshFilter>().mesh;
		Vector2[] uv = mesh.uv;
		for(int i=0;i<uv.Length;i++) {
			if(uv[i].y > 0) {
				// Upper vertices get v = height / 10, so a block 3 high stretches its gradient to
				// 0.3, and the base, fixed at 1, gets 0.1.
				uv[i].y = height/10;
			}
		}

		mesh.uv = uv;
	}
}
