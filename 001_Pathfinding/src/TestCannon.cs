/*
 * Test rig for the ballistic formula. Each Space press aims at the next transform in targets,
 * wrapping to the first after the last, turns the cannon only around Y, and launches a fresh
 * projectile with velocity from BallisticVel. Fire picks the elevation: 65 degrees for a target
 * above the cannon, otherwise 35 beyond 16 units and 50 within.
 */
using UnityEngine;

public class TestCannon: MonoBehaviour {
 
	// Use this for initialization
	public Transform[] targets;
	
	Transform target;
	public Transform projectile;
	public Transform barrel;
	public Transform shoot;
	private float nextfire;
	public float maxDistance = 50f;
	public float posYoffset = -0.5f;
	
	int nextTarget;
	
	void Start () {
		nextTarget = 0;
	}
	 
	// Update is called once per frame
	void Update () {
	    if(Input.GetKeyDown(KeyCode.Space))
	    {
	      target = targets[nextTarget]; 
	        nextTarget++;
	      if(nextTarget == targets.Length) nextTarget = 0;
	     
	        transform.LookAt(target);
	        // Keeps only yaw, so the cannon never tilts toward a higher or lower target.
	        transform.eulerAngles = new Vector3(0, transform.eulerAngles.y);
	        Fire();
	    }
	}
	 
	void Fire()
	{
	    Transform cannonBall =  Instantiate(projectile,shoot.position,shoot.rotation) as Transform;
	 
	    // Compared by height alone, so any target even slightly above takes the steep 65 degree
	    // path whatever its distance.
	    if(target.position.y > transform.position.y)
	    {
	        cannonBall.GetComponent<Rigidbody>().velocity = BallisticVel(target,65f);
	    }
	    else
	    {

	        float dist = Vector3.Distance(target.position,transform.position);
			Debug.Log("Dist: " + dist);
			
			if(dist > 16) {
	    		cannonBall.GetComponent<Rigidbody>().velocity = BallisticVel(target,35f);
			} else {
				cannonBall.GetComponent<Rigidbody>().velocity = BallisticVel(target,50f);
			}

	    }
	}
	 
	/// <summary>
	/// Returns an elevation in degrees from a fixed launch speed of 20 and twice the scene's
	/// gravity y; a negative discriminant is clamped to 0 rather than reported.
	/// </summary>
	float CalculateProjectileFiringSolution(Transform gunMuzzlePoint,Transform target) 
	{
	    Vector3 tp = target.position;
	    Vector3 sp = gunMuzzlePoint.position;
	 
	    // Assume same y
	    float dy = sp.y - tp.y;
	     
	    // Nullify y
	    tp.y = 0f;
	    sp.y = 0f;
	 
	    // Obtain distance based on x/z axis
	    float d = (tp - sp).magnitude;
	     
	    // Determine target initial velocity
	    float v0 = 20f;
	     
	    // Determine gravity magnitude
	    float g = Physics.gravity.y * 2f;
	     
	    // Determined quadratic equation
	    float n = v0 * v0 * v0 * v0 - g * (g * d * d + 2f * dy * v0 * v0);
	     
	    // Clamp n to positive numbers
	    if (n < 0f)
	        n = 0;
	     
	    // Obtain square root
	    n = Mathf.Sqrt(n);
	     
	    // Obtain reciprocal
	    float r = Mathf.Atan((v0 * v0 + n) / (g * d)) * Mathf.Rad2Deg;
	     
	    return r;
	}
	
	Vector3 BallisticVel(Transform target, float angle) {
	    var dir = target.position - transform.position;  // get target direction
	    float h = dir.y;                         // get height difference
	    dir.y = 0;                            // remove height
	    float dist = dir.magnitude;              // get horizontal distance
	    float a = angle * Mathf.Deg2Rad;    // Convert angle to radians
	    // posYoffset, -0.5 by default, lowers the elevation component before normalising, which
	    // flattens the shot slightly.
	    dir.y = dist * Mathf.Tan(a)+posYoffset;                // set dir to the elevation angle
	    dist += h / Mathf.Tan(a);                  // correct for small height differences
	 
	// Calculate velocity 
	    float vel = Mathf.Sqrt(dist * (Physics.gravity.magnitude * 0.95f) / Mathf.Sin(2 * a));
	   
		// If the formula yields NaN, 0.3 of the elevated direction is used instead of a solved
		// speed.
		if (float.IsNaN (vel)) { 
			Debug.Log("Vel: " + vel);
			return (dir*0.3f); //or some other rough value to fix the problem
		}
		
		return vel * dir.normalized;             // Return vector
	}
}
