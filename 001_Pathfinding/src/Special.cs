/*
 * Represents a placed special object in the level generator. Setup records its type and registers
 * it in LevelGenerator.inst.specials, and AttatchToParent links it to the Tile directly beneath.
 * Remove undoes those links and destroys the object, also removing types 99, 98 and 96 from the
 * bases, spawners or locations list.
 */
using UnityEngine;

public class Special : MonoBehaviour
{
    public Material[] materials;

    public int type = 1;

    public string tileName = string.Empty;



    public void Setup(int newtype, string name)
    {
        type = newtype;

        LevelGenerator.inst.specials.Add(this);
        tileName = name;

    }

    public void hilight(bool on)
    {
        // Index 1 is the highlighted material and 0 the normal one, so materials needs at least
        // two entries.
        GetComponent<Renderer>().material = materials[on ? 1 : 0];
    }

    public void Push(float dir)
    {
        transform.localPosition += Vector3.up * dir;
    }

    public void AttatchToParent()
    {
        RaycastHit hit;
        Vector3 checkPos = transform.position + Vector3.up * .5f;
        // The ray starts 0.5 above the pivot and runs 0.75 down, reaching 0.25 below it. Only a
        // Tile on the Level layer is linked.
        if (Physics.Raycast(checkPos, -Vector3.up, out hit, .75f))
        {
            if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Level"))
            {
                Tile t = hit.collider.GetComponent<Tile>();
                if (t != null)
                {
                    t.attatchedType = this;
                }
            }
        }
    }

    public void Remove(Tile owner)
    {

        // A null owner skips the tile unlink, but the lists are still updated.
        if (owner != null)
            owner.attatchedType = null;

        LevelGenerator.inst.specials.Remove(this);

        switch (type)
        {
            case 99:
                LevelGenerator.inst.bases.Remove(transform);
                break;

            case 98:
                LevelGenerator.inst.spawners.Remove(transform);
                break;

            case 96:
                LevelGenerator.inst.locations.Remove(transform);
                break;
        }


        Destroy(gameObject);
    }


    /// <summary>
    /// Unlike Remove, it leaves the tile link and the generator lists unchanged.
    /// </summary>
    public void Kill()
    {

        Destroy(gameObject);
    }




}
