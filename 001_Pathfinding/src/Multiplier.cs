/*
 * Shows a floating label that rises and fades out, then destroys its own object. SetValue picks
 * the text, colour and rise height, then starts DoIt, which runs both tweens over two seconds.
 */
using UnityEngine;
using System.Collections;

public class Multiplier : MonoBehaviour {

	public TextMesh textMesh;
	public bool amMultiplier;

	void SetValue(int val){

		Vector3 pos = transform.position;
		pos.y += 0.5f;
		float time = 2;

		if (amMultiplier){
			textMesh.font.material.color = Color.yellow;
			textMesh.text = string.Format("{0}x",val );

			
			time = 2f;
			pos.y += time;
		}else{
			textMesh.font.material.color = Color.white;
			textMesh.text = string.Format("+{0}",val );

			// Additive labels rise higher for larger values, e.g. val 5 gives 1 + 5 * 0.2 = 2
			// units above the 0.5 offset.
			time = 1 + (val * 0.2f);
			pos.y += time;
		}


		StartCoroutine(DoIt(pos));
	}

	IEnumerator DoIt(Vector3 pos){

		Go.to ( transform, 2 , new TweenConfig().position( pos ).setEaseType(EaseType.SineIn)
		       );
		Go.to ( textMesh.GetComponent<Renderer>(), 2, new TweenConfig ().materialColor ( Color.clear, MaterialColorType.Color ) );

		yield return new WaitForSeconds(2);
		Destroy(this.gameObject);

	}

}
