/*
 * Component with empty Start and Update hooks, so attaching it changes nothing.
 */
using UnityEngine;

public class CheckValidPaths : MonoBehaviour {
	
	void Start () {
		   
	}
	
	// Update is called once per frame
	void Update () {
	   
	}
}
