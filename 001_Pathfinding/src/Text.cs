/*
 * Draws a texture centred on screen as a splash. It fades in while growing, holds for 2.5 seconds
 * while growing slowly, then fades out while growing fast and destroys its object.
 */
using UnityEngine;
using System.Collections;

public class Text : MonoBehaviour
{
	public Texture2D	text;
	private Rect		rect;
	private Color		alpha = Color.white;
	
	private float		scale = 0.1f;
	
	void Start()
	{
		if(text != null)
		{
			// Offsets by half the scaled size so the texture stays centred at the current scale.
			rect = new Rect((Screen.width / 2) - (text.width / 2 * scale), (Screen.height / 2) - (text.height / 2) * scale, text.width * scale, text.height * scale);
			// Alpha starts at zero, so OnGUI draws nothing visible until the fade-in advances it.
			alpha.a = 0.0f;
			StartCoroutine(DoSplash());
		}
		else
		{
			D.Log(name + " is missing text");
		}
	}
	
	IEnumerator DoSplash()
	{
		while(alpha.a < 1.0f)
		{
			// Alpha climbs 2 per second, so the fade-in takes about half a second while scale
			// grows from 0.1 to roughly 0.6.
			alpha.a += Time.deltaTime * 2;
			scale += Time.deltaTime * 1;
			rect = new Rect((Screen.width / 2) - (text.width / 2 * scale), (Screen.height / 2) - (text.height / 2) * scale, text.width * scale, text.height * scale);
			yield return null;
		}
		if(GameManager.canSFX()) GetComponent<AudioSource>().Play();

		float timer = 2.5f;
		while(timer > 0.0f)
		{
			scale += Time.deltaTime * 0.1f;
			rect = new Rect((Screen.width / 2) - (text.width / 2 * scale), (Screen.height / 2) - (text.height / 2) * scale, text.width * scale, text.height * scale);
			timer -= Time.deltaTime;
			yield return null;
		}
		while(alpha.a > 0.0f)
		{
			// Fading at 3 per second takes about a third of a second.
			alpha.a -= Time.deltaTime * 3;
			scale += Time.deltaTime * 4;
			rect = new Rect((Screen.width / 2) - (text.width / 2 * scale), (Screen.height / 2) - (text.height / 2) * scale, text.width * scale, text.height * scale);
			yield return null;
		}
		
		Destroy(gameObject);
	}
	
	void OnGUI()
	{
		GUI.color = alpha;
		GUI.DrawTexture(rect, text);
	}
}
