using UnityEngine;

// The blood burst handed out by _PoolManager.SpawnBlood: takes the colour of the player whose
// unit died, bursts for a moment and goes back to the pool.
public class Blood : MonoBehaviour
{
	public float life = 1f;

	void SetColor(int color)
	{
		GetComponent<Renderer>().material = _NetworkManager.inst.bloodMaterials[color];	// one material per unit colour
		GetComponent<ParticleEmitter>().emit = true;
		CancelInvoke("Done");
		Invoke("Done", life);
	}

	void Done()
	{
		GetComponent<ParticleEmitter>().emit = false;
		_PoolManager.inst.DespawnBlood(transform);
	}
}
