/*
 * Drives the look of a team's base. The rings are tinted, and their renderer is flashed toward an
 * attacker's colour when a life is lost. Pulse shakes the rings, and Explode hides the base's
 * renderers while effects spawn and a light fades. SetupRings must run before LoseLife, because it
 * supplies both the renderer and the resting colour that FlashLife blends from. SetTowerTeam,
 * SetTowerSide and SetCurrentTarget have empty bodies.
 */
using UnityEngine;
using System.Collections;

public class SpawnBase : MonoBehaviour
{
    public Transform myRings;
    Color goodColor;
    Renderer myRenderer;

    public Material myShadowMaterial;
    public Material myTowerMaterial;
    public Renderer[] myRenderers;

    public Light myExplodeLight;

    public int teamID = 0;

    /// <summary>
    /// Stays black until SetEnemyColor or LoseLife supplies an attacker's tint.
    /// </summary>
    Color enemyColor = Color.black;

    private void Awake()
    {
        // Starts off so the light shows only while Exploding runs.
        myExplodeLight.enabled = false;
    }


    public void SetTeam(int t)
    {
        teamID = t;
    }

    public void SetupRings(Material mat)
    {
        myRenderer = myRings.GetComponent<Renderer>();
        myRenderer.material = mat;
		// Resting tint that FlashLife blends away from and back to.
		goodColor = mat.GetColor("_TintColor");
		Level.inst.spinners.Add(myRings);
    }

    public void SetTowerTeam(int t)
    {

    }

    public void SetTowerSide(int s)
    {

    }

    public void SetCurrentTarget(int t)
    {
    }


	public void SetEnemyColor(Material mat)
	{
		enemyColor = mat.GetColor("_TintColor");
	}



    public void Pulse()
    {
        Go.killAllTweensWithTarget(myRings);
        myRings.shake(.5f, new Vector3(1, 0, 1));
    }





    public void LoseLife(int id)
    {
		if (GameManager.connectionList.ContainsKey(id))
		{
			// An unknown attacker id keeps the previous enemy colour for the flash.
			enemyColor = GameManager.connectionList[id].pPlayerProjectiles.GetColor("_TintColor");
		}

		StartCoroutine(FlashLife());
    }

    IEnumerator FlashLife()
    {
        float timer = 0;
        // timer rises at 5 per second, so the blend to the enemy tint takes about 0.2 s. It then
        // holds for 0.5 s and returns over about 0.2 s.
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

    public void Explode()
    {
        D.Log("BANG!!");
        _SoundManager.inst.TowerExplode();

        StartCoroutine(Exploding());
        foreach (Renderer r in myRenderers)
        {
            r.enabled = false;
        }
    }

    IEnumerator Exploding()
    {
        Vector3 pos = transform.position;
        myExplodeLight.enabled = true;
        int lp = 0;
        while (lp < 3)
        {
            // Three bursts 0.3 s apart, each 0.25 higher than the last. The colour lookup needs
            // teamID to be a key in connectionList.
            _PoolManager.inst.SpawnBlood(pos, GameManager.connectionList[teamID].pColorIndex);
            yield return new WaitForSeconds(.3f);
            pos.y += .25f;
            lp++;
        }

        // Fades at 5 per second, so an intensity of 1 goes dark in about 0.2 s.
        while (myExplodeLight.intensity > 0)
        {
            myExplodeLight.intensity -= Time.deltaTime * 5;
            yield return null;
        }
        myExplodeLight.enabled = false;
    }

}
