/*
 * Shows a spinning mesh preview of a level that tweens in from a flat scale and flattens out
 * again, swapping visibility with a child object. LoadLevel loads the mesh from Resources and
 * tweens the Y scale from 0 to 0.7. ShrinkAll reverses that, then hides the renderer and shows the
 * child. SpinLevel rotates by a per-frame step, so it has to be called every frame.
 */
using System.Collections;
using UnityEngine;

public class LevelShow : MonoBehaviour {
public MeshFilter filter;
public GameObject child;

	IEnumerator Start()
	{
		// The child is revealed after this short delay unless the game is in the level-load state.
		yield return new WaitForSeconds(0.05f);
		if ( GameManager.GameState != State.GameSelection )
			child.SetActive(true);
	}

	public void LoadLevel(string level)
	{
		GetComponent<Renderer>().enabled = true;
		child.SetActive(false);
	
		// Y scale starts at 0 so the mesh grows up out of a flat disc over 0.25 seconds.
		transform.localScale = new Vector3(0.7f,0,0.7f);
		filter.mesh = Resources.Load(string.Format("Levels/Meshes/{0}",level), typeof(Mesh)) as Mesh;
		transform.scaleTo(0.25f, new Vector3(0.7f,0.7f,0.7f));
	}

	public void SpinLevel()
	{
		transform.Rotate(Vector3.up * 20 * Time.deltaTime);
		child.transform.Rotate(Vector3.up * 10 * Time.deltaTime);
	}

	public void ShrinkAll( )
	{
		StartCoroutine(ShrinkAllNow());
	}
	IEnumerator ShrinkAllNow()
	{
		transform.scaleTo(0.5f, new Vector3(0.7f,0,0.7f));
		yield return new WaitForSeconds(0.5f);
		TurnOff();
	}


	public void TurnOff()
	{
		GetComponent<Renderer>().enabled = false;
		child.SetActive(true);
	}
	public void ChildOff()
	{
		child.SetActive(false);
	}
}
