/*
 * Drives one networked combat unit. The unit is either a player-placed unit that pathfinds to a
 * grid tile and holds it, or an AI attacker that walks a spawn tower's route towards an enemy
 * base. Photon instantiation data picks the kind and routes through SetDestination,
 * SetDestinationMayhem or WalkTo. SetupOnline then sets team layers, masks, skins, hit points and
 * weapons, and marks the unit ready. Each LateUpdate runs StepAlongPath, which does its heavy work
 * only every few frames, then MoveTowardWaypoint and AimUpperBody. Targeting, firing coroutines
 * and medic healing branch from there. Damage funnels into Death, which on the owning client
 * settles score, grid occupancy and Level's update lists, then broadcasts NetworkKill and destroys
 * the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;

//Solders fight each other...
//Automatically faces target
//Moves from point a to point b - can use arbitrary speed
public class AgentMovement : Photon.MonoBehaviour 
{
	public string m_agentName;
	public string m_agentWeapon;
	public string m_agentDescription;
	public AgentType m_type;
	public AgentState m_state;
	public Side m_side;
	/// <summary>
	/// Hides the inherited member and is filled from the attached component in Awake; every RPC and
	/// ownership check in this class goes through it.
	/// </summary>
	public new PhotonView photonView;
	/// <summary>
	/// Once set, LateUpdate stops running and Death refuses to run again; Sell, Death, OnArrived
	/// and NetworkKill all set it.
	/// </summary>
	private bool m_Dead;
	/// <summary>
	/// Set when a client that does not own the unit has asked the others to kill it, so that client
	/// forwards the request at most once.
	/// </summary>
	private bool m_PreDead = false;
	
	public Vector3 m_destination;
	public float m_distanceToArrival;
	public float m_totalPathLength;
	/// <summary>
	/// Charged to the owner at instantiation and copied into m_spent; Sell refunds half of m_spent,
	/// so a cost of 10 returns 5.
	/// </summary>
	public int m_cost = 10;
	public int m_spent = 0;
	/// <summary>
	/// Current hit points; SetupOnline scales them before m_starthits and m_hitsHealed snapshot the
	/// result.
	/// </summary>
	public int m_hits = 1;
	private int m_hitsOld = 1;
	public int m_starthits = 1;
	/// <summary>
	/// Key into GameManager.connectionList, set by SetupOnline; also written into the special
	/// weapon's name so projectile collisions can recover it.
	/// </summary>
	public int m_myPlayerID = 99;
	/// <summary>
	/// The player who loses a life when this AI unit reaches the end of its route, and whose lives
	/// Mayhem mode checks.
	/// </summary>
	public int m_oppPlayerID = 99;
	public bool m_amPlayer = false;
	public bool m_amAI = false;
	/// <summary>
	/// Last position reported by the owner through NetworkSync; remote copies speed up in
	/// proportion to how far they lag behind it.
	/// </summary>
	public Vector3 networkFixPos = Vector3.zero;
	
	//***** TOWER VARIABLES *****
	private SpawnTower sp;
	/// <summary>
	/// Index of the current waypoint, in the seeker path for player units or in the tower route for
	/// AI units.
	/// </summary>
	private int pathIndex = 0;
	/// <summary>
	/// Squared distance to seekPos, refreshed only on the frames when StepAlongPath does its full
	/// work.
	/// </summary>
	private float distMag = 0;
	private float wpAngle;
	/// <summary>
	/// Time spent far from the next waypoint in Defense mode; StepAlongPath kills the unit once it
	/// exceeds 2.
	/// </summary>
	private float distMagTimer = 0.0f;
	
	//****** PATHFINDING STUFF ****
	private Path path;
	/// <summary>
	/// Team credited when StepAlongPath, rather than a damage call, notices the hits have run out.
	/// </summary>
	private int lastDamageTeam = 99;

	public float m_forwardSpeed = 0.7f;
	public float m_climbRate = 0.9f;
	public float m_rotationSpeed = 1.0f;
	public float m_arrivalDistance = 0.25f;
	public float m_maxSpeed = 2.0f;
	public float m_lookAheadDistance = 0.5f;
	public Color m_debugPathColor = Color.yellow;
	public Color m_debugGoalColor = Color.red;
	public bool m_debugShowPath = true;
	/// <summary>
	/// Which route in sp.towerPathList this AI unit follows; it comes from the tower's
	/// GetCurrentTarget.
	/// </summary>
	private int towerPathIndex = 99;
	public Transform myIndicator = null;
	public bool viewIsMine = false;
	
	//****** MOVEMENT VARIABLES ***
	private Seeker seeker;
	/// <summary>
	/// Counts consecutive failed path requests for the log message, and resets to 0 on success.
	/// </summary>
	private int pathfindingAttempts = 0;
	/// <summary>
	/// Position at SetupOnline; player units that drop too low or stray too far are put back here
	/// and sent along their path again.
	/// </summary>
	private Vector3 towerStartPos;
	private int towerPathLength;
	/// <summary>
	/// Current waypoint; Vector3.zero is treated as no waypoint, so distMag keeps its old value
	/// while seekPos is zero.
	/// </summary>
	private Vector3 seekPos = Vector3.zero;
	/// <summary>
	/// True picks the nearest enemy in range, false the farthest.
	/// </summary>
	public bool targetClose = true;
	/// <summary>
	/// Time of the next allowed NetworkSync broadcast; the 9999 default blocks syncing until
	/// SetupOnline sets it.
	/// </summary>
	public float nextNetworkSync = 9999f;

	//**** ANIMATION VARIABLES ****
	private Animation m_Animation;
	public Transform m_Transform;
	private Rigidbody m_Rigidbody;
	public SkinnedMeshRenderer m_Renderer;
	public Renderer m_selected;
	public Renderer m_radius;
	/// <summary>
	/// Frame countdown for StepAlongPath: its full body runs when this reaches 0, then the
	/// countdown reloads from m_stepStart (4 for players, 5 for AI).
	/// </summary>
	private int m_step = 0;
	/// <summary>
	/// Resources and score given to whoever kills this unit; outside Defense mode, SetupOnline sets
	/// it for player units to (type index + 1) * 4.
	/// </summary>
	public int m_value = 1;
	public float currentDistAlongPath = 0;
	private int m_stepStart = 7;
	private float futureDist;
	
	//**** TARGETING VARIABLES ****
	public float fireRate = 0.5f;
	public float fireRange = 5.0f;
	/// <summary>
	/// Frames FirePrimary waits after starting the fire animation before the projectile or effect
	/// is launched.
	/// </summary>
	public int waitFireFrame = 18;
	public float nextFire;
	public float nextTarget;
	/// <summary>
	/// Cleared while climbing and for snipers on the move; targeting only engages while it is true.
	/// </summary>
	private bool m_canShoot = true;
	/// <summary>
	/// Layers that OverlapSphere searches for enemies; m_laserMask adds the Level layer so
	/// line-of-sight casts can be stopped by walls.
	/// </summary>
	public LayerMask m_enemyMask = -1;
	public LayerMask m_laserMask = -1;
	private Collider[] m_enemiesInRange;
	private Color startColor;
	public ParticleEmitter healParticles;
	/// <summary>
	/// Sideways nudge from touching a Player-tagged collider; MoveTowardWaypoint applies it and
	/// decays it to 0.
	/// </summary>
	private float sidewaysMovement = 0;
	/// <summary>
	/// Seconds of melee animation left, set to 1 by a collision and counted down while walking.
	/// </summary>
	private float playMelee = 0;
	private bool takingDamage = false;
	public bool isBeingHealed = false;
	public bool m_bArrived = false;
	public LineRenderer m_pathLine;
	public Collider _collider;
	private bool isReady = false;
	/// <summary>
	/// Hit ceiling used by NeedsHealing, fixed at the starting hits in SetupOnline.
	/// </summary>
	private int m_hitsHealed;
	
	//**** WEAPON VARIABLES ****
	public Transform m_shoot;
	public Transform m_camPOV;
	public Transform m_bodySpine;
	public Transform m_bodyLook;
	public Transform m_headLook;
	public Transform m_bullet;
	public GameObject m_specialWeapon;
	public Renderer[] m_weapon;
	private bool m_inFog;
	private AgentMovement _enemyTarget;
	/// <summary>
	/// The getter returns null for a destroyed Unity object as well as a null reference, and the
	/// setter stores null for any target without hits left. Assigning a dead unit therefore clears
	/// the target.
	/// </summary>
	public AgentMovement Enemy_Target
	{
       get 
       {
            if (_enemyTarget != null && !_enemyTarget.Equals(null)) 
            {
                return _enemyTarget;
            }
            return null;
        }
       set 
       {
            if ( value != null && !value.Equals(null) && value.m_hits > 0) 
			{
                _enemyTarget = value;
            } else {
                _enemyTarget = null;
            }
        }
    }
	private AgentMovement _healTarget;
	/// <summary>
	/// Same rule as Enemy_Target on assignment, but the getter does no destroyed-object check.
	/// </summary>
	public AgentMovement Heal_Target{
       get 
       {
            return _healTarget;
        }
       set {
            if (value != null && value.m_hits > 0) {
                _healTarget = value;
            } else {
                _healTarget = null;
            }
        }
    }
	private bool m_laserFiring = false;
	private LineRenderer m_laser;
	/// <summary>
	/// Throttle for laser hits: LaserDamage subtracts frame time each call and applies one hit when
	/// this drops below 0, then resets it to 0.2, giving about five hits per second of beam.
	/// </summary>
	private float m_laserDamage = 0.2f;
	/// <summary>
	/// Throttle for flame particles: contact wears this down, and once it drops below 0 the unit
	/// catches fire a single time.
	/// </summary>
	private float m_fireDamage = 0.2f;
	private bool m_onFire = false;
	public ParticleEmitter m_fireEmitter;
	private bool firingFlame = false;
	private int oldGap = 0;
	/// <summary>
	/// Grid key of the tile this unit holds in Level.inst.gridOccupants; every removal path writes
	/// 0 back to it.
	/// </summary>
	public string oldTile = "0_0";
	/// <summary>
	/// Medic home tile and position, captured on the first successful path; "0_0" means no home has
	/// been recorded yet.
	/// </summary>
	private string medicTile = "0_0";
	private Vector3 medicStart = Vector3.zero;
	/// <summary>
	/// True while the medic is at or heading home, so HealPlayer does not repeatedly send it home.
	/// </summary>
	private bool medicHome = false;
	public Renderer medicIcon = null;
	public Transform medicTileIcon = null;
	/// <summary>
	/// Guard that stops HealPlayer from re-entering itself.
	/// </summary>
	private bool medicHealingCheck = false;
	public Renderer photoFace = null;
	public bool manualControl = false;
	public AgentMovement manualTarget = null;
	public Transform targetLookat = null;
	/// <summary>
	/// Set by NetworkKill so OnDestroy can tell whether a remote copy was destroyed without the
	/// kill RPC arriving first.
	/// </summary>
	private bool networkKilled = false;
	
	private void Awake()
	{
		// Caches components and fixes animation layers; gameplay stays off until SetupOnline sets
		// isReady.
		m_bArrived = false;
		manualControl = false;
		// The selection ring's transform doubles as the aim point for laser and line-of-sight
		// casts against this unit.
		targetLookat = m_selected.transform;
		_collider = GetComponent<Collider>();
		if(myIndicator == null)
			myIndicator = transform.Find("PlayerTarget");
		
		m_Animation = GetComponent<Animation>();
		m_Transform = transform;
		m_Rigidbody = GetComponent<Rigidbody>();
		nextFire = nextTarget = Time.time;
		
		//Setup animations
		m_Animation["Climb"].layer = 0;
		m_Animation["Idle02"].layer = 0;
		if(m_type == AgentType.Medic)
			m_Animation["Heal"].layer = 0;
		if(m_fireEmitter != null)
			m_fireEmitter.emit = false;
		
		photonView = gameObject.GetComponent<PhotonView>();
		if(photonView == null){
			D.Log(name + " !photonView");
		}
		// Overrides the earlier assignment so the first shot waits at least one fire interval;
		// SetupOnline overrides this again for AI units.
		nextFire = Time.time + fireRate;
	}
	
	public void SetupOnline(int teamID, int index)
	{
		// Called last from OnPhotonInstantiate. teamID is the side number, and it indexes the
		// enemy masks. index is the connection key used for skins and ownership. The unit does
		// nothing in LateUpdate until this finishes and sets isReady.
		m_myPlayerID = index;
		m_side = (Side)teamID;
		gameObject.layer = LayerMask.NameToLayer(m_side.ToString());
		m_enemyMask = _NetworkManager.inst.enemyMasks[teamID];
		// Enemy layers plus Level, so linecasts in FindTarget, FirePrimary and FireLaser stop at
		// level geometry.
		m_laserMask = m_enemyMask | (1 << LayerMask.NameToLayer("Level"));
		// Captured here so the teleport-back branches in StepAlongPath have a start position.
		towerStartPos = m_Transform.position;
		
		if(m_amPlayer)
		{
			// Walk animation speed tracks movement speed plus 0.3, so 0.7 plays at 1.0;
			// NetworkSync, TempSlow and freeze particles keep the same relation.
			m_Animation["Walk"].speed = m_forwardSpeed + 0.3f; 
			m_Animation["Walk"].layer = 0;
			m_Animation["IntoStance"].layer = 0;
			m_Animation["StandAndFire"].layer = 0;
			// Firing plays on layer 1 and blends over the walk; the mixing transform restricts it
			// to the bodyLook bone chain so the legs keep walking.
			m_Animation["WalkAndFire"].layer = 1;
			m_Animation["WalkAndFire"].blendMode = AnimationBlendMode.Blend;
			if(m_bodyLook != null)
			{
				m_Animation["WalkAndFire"].AddMixingTransform(m_bodyLook);
				if(m_Animation["WalkAndMelee"] != null)
				{
					m_Animation["WalkAndMelee"].AddMixingTransform(m_bodyLook);
					m_Animation["WalkAndMelee"].layer = 1;
					m_Animation["WalkAndMelee"].blendMode = AnimationBlendMode.Blend;
					m_Animation["WalkAndMelee"].wrapMode = WrapMode.Once;
				}
			}
			m_stepStart = 4;
			m_step = 0;
			m_Rigidbody.mass = 3;
			m_Rigidbody.drag = 0;
			//***
			//  CHANGE PRICE DEPENDING ON WHAT PLAY MODE THIS IS
			//***
			if(GameManager.settings.opt_playMode != PlayModes.Defense)
			{
				m_value = ((int)m_type + 1) * 4;
			}
			// Player units get ten times their configured hits; a configured 1 becomes 10.
			m_hits = m_hits * 10;
			if(photoFace != null)
				photoFace.gameObject.SetActive(false);
			
			//Set Player Skins on PLAYER Agents
			m_selected.material = GameManager.connectionList[index].pPlayerProjectiles;
			m_Renderer.material = GameManager.connectionList[index].pPlayerMaterial;
			// The skin texture is only swapped when the connection's style index is inside the
			// unitSkins array.
			if(_NetworkManager.inst.unitSkins.Length > GameManager.connectionList[index].pStyle)
				m_Renderer.material.mainTexture = _NetworkManager.inst.unitSkins[GameManager.connectionList[index].pStyle];
			for(int i = 0; i < m_weapon.Length; i++)
			{
				m_weapon[i].material = GameManager.connectionList[index].pPlayerWeapon;
			}
			m_pathLine.material = GameManager.connectionList[index].pPlayerProjectiles;
			myIndicator.gameObject.GetComponent<Renderer>().material = GameManager.connectionList[index].pPlacementMaterial;
			if(medicIcon != null)
				medicIcon.material = GameManager.connectionList[index].pPlayerProjectiles;
			if(m_radius != null)
				m_radius.material = GameManager.connectionList[index].pPlayerRadius;
			
			if(healParticles)
			{
				healParticles.emit = false;
				ParticleAnimator pa = healParticles.gameObject.GetComponent<ParticleAnimator>();
				if(pa)
				{
					// Recolors the first two stops of the heal particle gradient to the team
					// color.
					Color[] colorArray = pa.colorAnimation;
					colorArray[0] = m_Renderer.material.GetColor("_Color");
					colorArray[1] = m_Renderer.material.GetColor("_Color");
					pa.colorAnimation = colorArray;
				}
			}
			
			if(m_type == AgentType.Laser)
			{
				m_laser = m_specialWeapon.GetComponent<LineRenderer>();
				if(m_laser == null)
				{
					D.Log("Error getting laser component!");
				}else
				{
					Color col = m_Renderer.material.GetColor("_Color");
					// The line color is made fully opaque, whatever the material's alpha is.
					col.a = 1;
					m_laser.SetColors(col, col);
				}
			}
			else if(m_type == AgentType.Flame)
			{
				// The scene weapon object is replaced by a side-specific prefab loaded from
				// Resources. The prefab is reparented at zero local position and rotation so it
				// sits where the old one did.
				Transform parent = m_specialWeapon.transform.parent;
				Destroy(m_specialWeapon);
				m_specialWeapon = (GameObject)Instantiate((GameObject)Resources.Load("Flamer/Flamer_" + m_side.ToString(), typeof(GameObject)), Vector3.zero, Quaternion.identity);
				if(m_specialWeapon != null)
				{
					m_specialWeapon.transform.parent = parent;
					m_specialWeapon.transform.localPosition = Vector3.zero;
					m_specialWeapon.transform.localRotation = Quaternion.identity;
				}else
				{
					Debug.Log ("Flamer has no weapon!");
				}
			}
			else if(m_type == AgentType.Freeze)
			{
				Transform parent = m_specialWeapon.transform.parent;
				Destroy(m_specialWeapon);
				m_specialWeapon = (GameObject)Instantiate((GameObject)Resources.Load("Flamer/Freeze_" + m_side.ToString(), typeof(GameObject)), Vector3.zero, Quaternion.identity);
				if(m_specialWeapon != null)
				{
					m_specialWeapon.transform.parent = parent;
					m_specialWeapon.transform.localPosition = Vector3.zero;
					m_specialWeapon.transform.localRotation = Quaternion.identity;
				}else
				{
					Debug.Log ("Flamer has no weapon!");
				}
			}
		}else
		{
			m_Animation["Walk"].speed = m_forwardSpeed + 0.3f; 
			m_Animation["Walk"].layer = 0;
			m_Animation["WalkAndFire"].layer = 1;
			m_Animation["WalkAndFire"].blendMode = AnimationBlendMode.Blend;
			if(m_bodyLook != null)
			{
				m_Animation["WalkAndFire"].AddMixingTransform(m_bodyLook);
				if(m_Animation["WalkAndMelee"] != null)
				{
					m_Animation["WalkAndMelee"].AddMixingTransform(m_bodyLook);
					m_Animation["WalkAndMelee"].layer = 1;
					m_Animation["WalkAndMelee"].blendMode = AnimationBlendMode.Blend;
					m_Animation["WalkAndMelee"].wrapMode = WrapMode.Once;
				}
			}
			// AI units run StepAlongPath's full body every sixth frame, against every fifth for
			// players.
			m_stepStart = 5;
			m_step = 0;
			m_Rigidbody.mass = 1;
			if(GameManager.settings.opt_playMode == PlayModes.Defense)
			{
				// In Defense mode each escalation level adds 5 hits; at level 3 a 1-hit unit
				// starts with 16.
				if(Level.inst.endlessEscalate > 0)
				{
					m_hits += Level.inst.endlessEscalate * 5;
				}
			}
			// The AI's selection ring stays hidden, though it still gets the team material below.
			if(m_selected != null)
				m_selected.enabled = false;
			
			//Set Player Skins on AI Agents
			m_selected.material = GameManager.connectionList[index].pPlayerProjectiles;
			m_Renderer.material = GameManager.connectionList[index].pPlayerMaterial;
			if(_NetworkManager.inst.unitSkins.Length > GameManager.connectionList[index].pStyle)
				m_Renderer.material.mainTexture = _NetworkManager.inst.unitSkins[GameManager.connectionList[index].pStyle];
			for(int i = 0; i < m_weapon.Length; i++)
			{
				m_weapon[i].material = GameManager.connectionList[index].pPlayerWeapon;
			}
			
			if(m_type == AgentType.Flame)
			{
				Transform parent = m_specialWeapon.transform.parent;
				Destroy(m_specialWeapon);
				m_specialWeapon = (GameObject)Instantiate((GameObject)Resources.Load("Flamer/Mage_" + m_side.ToString(), typeof(GameObject)), Vector3.zero, Quaternion.identity);
				if(m_specialWeapon != null)
				{
					m_specialWeapon.transform.parent = parent;
					m_specialWeapon.transform.localPosition = Vector3.zero;
					m_specialWeapon.transform.localRotation = Quaternion.identity;
					// The spawned mage weapon becomes the fire origin for this AI unit.
					m_shoot = m_specialWeapon.transform;
				}else
				{
					Debug.Log ("Mage has no weapon!");
				}
			}
			
			// In Defense mode the first AI shot waits 0.2 s; in other modes nextFire is already in
			// the past, so the AI can fire on its first targeting pass.
			if(GameManager.settings.opt_playMode == PlayModes.Defense)
				nextFire = Time.time + 0.2f;
			else
				nextFire = Time.time - 1;
		}
		
		// Snapshots come after all hit scaling. GetHealth, NeedsHealing and damage flashes all
		// compare against these values.
		startColor = m_Renderer.material.GetColor("_Color");
		m_hitsHealed = m_hits;
		m_starthits = m_hits;
		m_hitsOld = m_hits;
		
		if(m_radius != null)
		{
			// The range ring is scaled to the firing diameter; its yaw is set to the negative of
			// the unit's yaw to counter the unit's rotation.
			m_radius.transform.localScale = new Vector3(fireRange * 2.0f, fireRange * 2.0f, fireRange * 2.0f);
			m_radius.transform.localEulerAngles = new Vector3(m_radius.transform.localEulerAngles.x, -m_Transform.localEulerAngles.y, m_radius.transform.localEulerAngles.z);
			m_radius.enabled = false;
		}
		
		// Flame and freeze particles take their team id from the emitting object's name, so the
		// special weapon is named after the owner's id.
		if(m_specialWeapon != null && m_specialWeapon.name != m_myPlayerID.ToString())
			m_specialWeapon.name = m_myPlayerID.ToString();
		
		// The first position sync goes out no earlier than 2 s after setup.
		nextNetworkSync = Time.time + 2f;
		networkFixPos = m_Transform.position;
		m_Renderer.enabled = true;
		for(int i = 0; i < m_weapon.Length; i++)
		{
			m_weapon[i].enabled = true;
		}
		if(m_Renderer.sharedMesh == null)
			Debug.Log ("**** NO MESH ON " + name);
		
		isReady = true;
	}
	
	/// <summary>
	/// Runs every frame but only decrements m_step until it reaches 0. With m_stepStart 5 the full
	/// body runs once, then is skipped for five frames. The full body handles falling, death,
	/// waypoint advance, arrival, network sync and targeting.
	/// </summary>
	private void StepAlongPath()
	{
		//***** Distance left until the end of the path *****
		if(m_step > 0)
		{
			m_step--;
		}else
		{
			m_step = m_stepStart;
			//********** A.1 AGENTS FALLING OUT OF WORLD *************
			if(m_Transform.position.y < 0.0f)
			{
				if(m_amPlayer)
					Level.inst.playerUpdates.Remove(this);
				else
					Level.inst.agentUpdates.Remove(this);
				
				if(_NetworkManager.inst.IsOnline() && photonView.isMine)
				{
					photonView.RPC("NetworkKill", PhotonTargets.Others, oldTile, 99, true, false);
					PhotonNetwork.Destroy(gameObject);
				}else if(!_NetworkManager.inst.IsOnline())
				{
					Destroy(gameObject);
				}
			}else if(m_Transform.position.y < 1.0f && m_amPlayer && path != null && path.vectorPath != null && path.vectorPath.Length > 0)
			{
				m_Transform.position = towerStartPos;
				WalkTo(path.vectorPath[path.vectorPath.Length -1], oldTile);
			}else if(m_Transform.position.y < 1.1f && !m_amPlayer)
			{
				Level.inst.agentUpdates.Remove(this);
				if(_NetworkManager.inst.IsOnline() && photonView.isMine)
				{
					photonView.RPC("NetworkKill", PhotonTargets.Others, oldTile, 99, true, false);
					PhotonNetwork.Destroy(gameObject);
				}else if(!_NetworkManager.inst.IsOnline())
				{
					Destroy(gameObject);
				}
			}
			//********** DEATH SEQUENCE *************
			if(m_hits < 1 && !m_Dead && !m_PreDead)
			{
				Death(lastDamageTeam);
				return;
			}

			//*********** A.1 Time to next Target CALCULATIONS ***********
			//***** Distance left until he has reached his destination *****

			if(seekPos != Vector3.zero)
				distMag = (seekPos - m_Transform.position).sqrMagnitude;

			//********** A.3 PLAYER HAS ARRIVED AT DESTINATION *************
			if(m_bArrived) //Only gets hit on a change from FALSE --> TRUE
			{
				if(m_pathLine != null)
					m_pathLine.SetVertexCount(0);
				if(m_amPlayer)
				{
					if(m_type != AgentType.Medic)
						m_state = AgentState.Defending;
					else
						m_state = AgentState.Healing;

					if(m_state == AgentState.Healing)
					{
						// The coroutine is started by name so that StopCoroutine by name can
						// cancel a heal already running before restarting it.
						if(Heal_Target != null)
						{
							StopCoroutine("HealPlayerAgent");
							StartCoroutine("HealPlayerAgent");
						}else if(nextFire < Time.time)
						{
							nextFire = Time.time + fireRate;
							HealPlayer();
						}
					}
					
					//Teleported from back to origin
					if(distMag > 0.175f)
					{
						m_bArrived = false;
					}
				}
			}
			else //TARGET ISN'T HIT - KEEP MOVING
			{
				//***** PLAYER POINTS TOWARDS TARGET *****
				if(m_amPlayer)
				{
					if(path != null && !path.error && path.vectorPath != null)
					{
						// Waypoint reached when the squared distance is under 0.155 times the time
						// scale, clamped to 0.5–2. At time scale 2 the threshold is 0.31, about
						// 0.56 units, because faster units cover more ground between active steps.
						if(distMag < 0.155f * Mathf.Clamp(Time.timeScale, 0.5f, 2.0f))
						{
							pathIndex++;
							distMagTimer = 0.0f;
							// With a 4-point path, indexes 1 to 3 set seekPos. Index 4 changes
							// nothing, so the unit keeps the last waypoint. Index 5 exceeds the
							// length, marks arrival and resets the index to 3.
							if(pathIndex > path.vectorPath.Length)
							{
								pathIndex = path.vectorPath.Length - 1;
								m_bArrived = true;
								OnArrived();
							}else if(pathIndex < path.vectorPath.Length)
							{
								seekPos = path.vectorPath[pathIndex];
							}
							
							// Position syncs go out at most once a second, only from the owner of
							// a connected online game, and only on waypoint changes.
							if( nextNetworkSync < Time.time && 
								Level.inst.networkGame &&
								photonView.isMine &&
								!PhotonNetwork.offlineMode && 
								PhotonNetwork.connectionState == ConnectionState.Connected)
							{
								photonView.RPC("NetworkSync", PhotonTargets.Others, m_forwardSpeed, m_Transform.position, seekPos, pathIndex);
								nextNetworkSync = Time.time + 1f;
							}
						}else if(distMag > 4.0f)
						{
							m_Transform.position = towerStartPos;
							WalkTo(path.vectorPath[path.vectorPath.Length -1], oldTile);
						}

						// The path line is redrawn on every active step so it shrinks as pathIndex
						// advances.
						CreatePlayerVisualPath();
					
						// A medic with nobody to heal rescans for wounded allies once per fire
						// interval.
						if(m_type == AgentType.Medic && Heal_Target == null)
						{
							if(nextFire < Time.time)
							{
								nextFire = Time.time + fireRate;
								HealPlayer();
							}
						}
					}
				}else //***** AI POINTS TO NEXT WAYPOINT AND HEADS THAT WAY ***** AI
				{
					if(sp != null)
					{
						if(distMag < 0.155f * Mathf.Clamp(Time.timeScale, 0.5f, 2.0f))
						{
							pathIndex++;
							distMagTimer = 0.0f;
							// Arrival comes when the index passes the route length, and OnArrived
							// then takes a life from m_oppPlayerID.
							if(pathIndex > towerPathLength)
							{
								m_bArrived = true;
								OnArrived();
							}else if(pathIndex < towerPathLength)
							{
								seekPos = GetPathPos(pathIndex);
							}
							
							if( nextNetworkSync < Time.time && 
								Level.inst.networkGame &&
								photonView.isMine &&
								!PhotonNetwork.offlineMode && 
								PhotonNetwork.connectionState == ConnectionState.Connected)
							{
								photonView.RPC("NetworkSync", PhotonTargets.Others, m_forwardSpeed, m_Transform.position, seekPos, pathIndex);
								nextNetworkSync = Time.time + 1f;
							}
						}
						// Time only accrues on active steps, so with AI units' six-frame cycle the
						// 2-second limit takes roughly 12 s of real time at a steady frame rate.
						// Death receives 94, which is not below 90, so nobody is credited.
						if(!m_bArrived && distMag > 0.5f && GameManager.settings.opt_playMode == PlayModes.Defense)
						{
							distMagTimer += Time.deltaTime;
							if(distMagTimer > 2.0f)
							{
								Death(94);
							}
						}
					}
					// In Mayhem, an AI unit whose targeted player has no lives left destroys
					// itself with an uncredited team id.
					if(GameManager.settings.opt_playMode == PlayModes.Mayhem && !m_amPlayer)
					{
						if(GameManager.connectionList.ContainsKey(m_oppPlayerID) && GameManager.connectionList[m_oppPlayerID].pLives == 0)
						{
							D.Log("Killing myself cause my targeted base is dead!");
							Death(99);
						}
					}
				}
			}
			
			// ***** PLAYER AND AI TARGETS AN ENEMY ******* PLAYER/AI
			if(!manualControl)
			{
				if(!m_Dead)
				{
					UpdateTargeting();
				}
			}
		}
	}
	
	void FindTarget()
	{
		// Scans are throttled by nextTarget. In Defense mode the scan is skipped while the
		// opposing update list is empty.
		if(nextTarget < Time.time)
		{
			if( GameManager.settings.opt_playMode != PlayModes.Defense ||
				(m_amPlayer && Level.inst.agentUpdates.Count > 0) ||
				(!m_amPlayer && Level.inst.playerUpdates.Count > 0)
			  )
			{
			//Enemy--> Player
			m_enemiesInRange = Physics.OverlapSphere(m_Transform.position, fireRange, m_enemyMask);
			if(m_enemiesInRange.Length > 0)
			{
				float distance = 999;
				float distTarget = 999;
				// For farthest-first selection both running values start at 0 so any positive
				// distance wins.
				if(!targetClose) //Highest Dist = 0 
				{
					distance = 0;
					distTarget = 0;
				}
				Collider closestCol = null;
				Vector3 colPos = Vector3.zero;
				RaycastHit laserHit;
				
				Collider nextCol = null;
				// Line-of-sight casts start at the top of this unit's collider, above its own
				// position.
				Vector3 fireStart = new Vector3(m_Transform.position.x, _collider.bounds.max.y, m_Transform.position.z);
				
				for(int i = 0; i < m_enemiesInRange.Length; i++)
				{
					nextCol = m_enemiesInRange[i];
					// Bases and colliders on this unit's own layer are never chosen, even if the
					// enemy mask includes them.
					if(	nextCol != null && nextCol.transform != null && m_Transform != null && 
						!nextCol.CompareTag("Base") && nextCol.gameObject.layer != gameObject.layer)
					{
						colPos = nextCol.transform.position;
						distance = Vector3.Distance(colPos, m_Transform.position); 

						if(	(targetClose && distance < distTarget) || 
							(!targetClose && distance > distTarget) )
						{
							// Player units other than mortars need line of sight to a corner of
							// the enemy's bounds. The candidate is rejected only when the first
							// hit is tagged Level; a clear cast or any other hit accepts it.
							if(m_amPlayer && m_type != AgentType.Mortar && m_shoot != null)
							{
								if(Physics.Linecast(fireStart, new Vector3(nextCol.bounds.max.x, nextCol.bounds.center.y, nextCol.bounds.max.z), out laserHit, m_laserMask))
								{
									if(!laserHit.collider.CompareTag("Level"))
									{
										distTarget = distance;
										closestCol = nextCol;
									}
								}
								else{
									distTarget = distance;
									closestCol = nextCol;
								}
							}else
							{
								distTarget = distance;
								closestCol = nextCol;
							}
						}
					}
				}
				
				if(closestCol != null)
				{
					// The setter rejects units with no hits left; in that case the search retries
					// after 0.5 s.
					Enemy_Target = closestCol.GetComponent<AgentMovement>();
					if(Enemy_Target != null)
					{
						// An AI unit waits a full fire interval after acquiring a target before
						// shooting.
						if(!m_amPlayer)
							nextFire = Time.time + fireRate;

						if(!PhotonNetwork.offlineMode && PhotonNetwork.connectionState == ConnectionState.Connected)
						{
							if(Enemy_Target.gameObject != null)
							{
								// Sent with fire set to false, so remote copies aim at the same
								// unit without shooting yet.
								photonView.RPC("NetworkSetTarget", PhotonTargets.Others, Enemy_Target.gameObject.name, nextFire, false);
							}
						}
					}else
					{
						Enemy_Target = null;
						nextTarget = Time.time + 0.5f;
					}
				}else //AI can't see any enemies
				{
					// No candidate passed the filters, so the search retries after 1 s. A player
					// unit turns towards colPos, which holds the last candidate examined or
					// Vector3.zero if none was examined.
					nextTarget = Time.time + 1.0f;
					if(m_amPlayer)
					{
						m_Transform.LookAt(new Vector3(colPos.x, m_Transform.position.y, colPos.z));
					}
				}
			}else
			{
				// Nothing of the enemy layers was within range, so the scan backs off for 2 s.
				nextTarget = Time.time + 2.0f;
			}
		}
		}
	}
	
	void DropTarget()
	{
		// Clears highlights when this is the selected unit, drops the target locally and remotely,
		// and lets the unit retarget sooner. Any exception is logged and swallowed.
		try{
			if(Level.inst.selectedPlayer != null && Level.inst.selectedPlayer == this)
			{
				Enemy_Target.SetSelected(false, true, m_side);
				
				if(Level.inst.lastTarget != null)
					Level.inst.lastTarget.SetSelected(false, true, m_side);
			}
			if(Enemy_Target != null)
				Enemy_Target.SetSelected(false, false, m_side);
			
			Enemy_Target = null;
			if(!PhotonNetwork.offlineMode && PhotonNetwork.connectionState == ConnectionState.Connected)
			{
				photonView.RPC("NetworkClearTarget", PhotonTargets.Others);
			}
				
			nextFire = Time.time + 0.1f; //Try again quicker than usual
		}catch{
			D.Log ("Caught the flu in target stuff");
		}
	}

	void SendFireAtTarget()
	{
		try{
			// Tells remote copies to fire at the same unit, found by object name. nextFire is
			// included so they can line up their timing.
			if(	PhotonNetwork.connectionState == ConnectionState.Connected && 
				!PhotonNetwork.offlineMode && 
				photonView.isMine &&
				Enemy_Target != null &&
				Enemy_Target.gameObject != null )
			{
				photonView.RPC("NetworkSetTarget", PhotonTargets.Others, Enemy_Target.gameObject.name, nextFire, true);
			}
		}catch{
			D.Log ("Caught the loogy in target stuff");
		}		
	}

	void EngageTarget()
	{
		// Faces the target while defending. Once the fire timer elapses, the target is dropped if
		// it is beyond fireRange + 1 (6 units for the default 5); otherwise the unit fires and
		// broadcasts the shot.
		if(Enemy_Target != null)
		{
			Vector3 colPos = Enemy_Target.m_Transform.position;
			
			if(m_state == AgentState.Defending && m_Transform != null)
				m_Transform.LookAt(new Vector3(colPos.x, m_Transform.position.y, colPos.z));
				
			if(m_shoot != null)
			{
				if(nextFire < Time.time && m_Transform != null)
				{
					if(Vector3.Distance(colPos, m_Transform.position) > fireRange + 1)
					{
						DropTarget();
					}
					else if(Enemy_Target != null && nextFire < Time.time)
					{
						StartCoroutine(FirePrimary());
						SendFireAtTarget();
					}
				}

			}
		}
	}
	
	void UpdateTargeting()
	{
		// Only the authority for this unit searches and fires: offline, or its owner online.
		// Remote copies only turn towards a target set by NetworkSetTarget, and their shots arrive
		// through that RPC with fire set to true. Medics never target.
		viewIsMine = photonView.isMine;
		//****** SHOOT AT TARGET IF READY *****
		if(m_type != AgentType.Medic && m_shoot != null){
			if(	!Level.inst.networkGame || 
				PhotonNetwork.offlineMode ||
				(!PhotonNetwork.offlineMode && photonView.isMine)    
			  )
			{
				if(Enemy_Target == null)
				{
					FindTarget();
				}
				else if(m_canShoot && Enemy_Target != null) //WE HAVE A TARGET...
				{
					EngageTarget();
				}
			}else{ //Hold the fire frame because this is someone elses...
				if(m_canShoot && Enemy_Target != null) //WE HAVE A TARGET...
				{
					Vector3 colPos = Enemy_Target.m_Transform.position;
					if(m_state == AgentState.Defending && m_Transform != null)
						m_Transform.LookAt(new Vector3(colPos.x, m_Transform.position.y, colPos.z));
				}
			}	
		}
	}
	
	void MoveTowardWaypoint()
	{
		//RISE UP - Moving to you
		if(!m_bArrived)
		{
			// Picks among climbing, descending and walking by the waypoint's height relative to
			// the unit, within squared distances 1.7 and 1.2.
			if(seekPos.y > m_Transform.position.y + 0.075f && distMag < 1.7f)
			{
				// Climbing adds drag and moves mostly upward at 1.5 × m_climbRate with a slow
				// forward creep. The climb animation and the shooting lockout apply only while the
				// waypoint is still more than 0.1 above.
				m_Rigidbody.drag = 5;
				m_Transform.LookAt(new Vector3(seekPos.x, m_Transform.position.y, seekPos.z));
				m_Transform.Translate(0, Time.deltaTime * m_climbRate * 1.5f, Time.deltaTime * 0.6f);
				if(seekPos.y - m_Transform.position.y > 0.1f)
				{
					m_Animation.CrossFade("Climb", 0.3f);
					m_state = AgentState.Climbing;
					m_canShoot = false;
				}else
				{
					m_canShoot = true;
				}
			}else if ( seekPos.y < m_Transform.position.y && distMag < 1.2f )
			{
				//GO DOWN
				m_state = AgentState.Walking;
				m_Rigidbody.drag = 0;
				m_Transform.LookAt(new Vector3(seekPos.x, m_Transform.position.y, seekPos.z));
				// Descending drops at a fixed 1.35 units per second while moving forward at normal
				// speed.
				m_Transform.Translate(0, -Time.deltaTime * 1.35f, Time.deltaTime * m_forwardSpeed);
				m_canShoot = true;
			}else
			{
				m_state = AgentState.Walking;
				//WALK TOWARDS
				Vector3 seekPosNoY = seekPos + m_Transform.forward;
				m_Transform.LookAt(new Vector3(seekPosNoY.x, m_Transform.position.y, seekPosNoY.z));
				
				if(Level.inst.networkGame && !photonView.isMine)
				{
					// Remote copies speed up by a tenth of their lag behind the owner's last
					// reported position, capped at 2. Being 5 units behind gives 0.5 and 1.5×
					// speed; lags under 1.5 units are ignored.
					float catchUpDist = Mathf.Clamp(Vector3.Distance(networkFixPos, m_Transform.position) * 0.1f, 0, 2);
					float addSpeed = 1;
					if(catchUpDist < 0.15)
					{
						addSpeed = 1;
					}else{
						addSpeed = 1 + catchUpDist;
					}
					m_Transform.Translate(sidewaysMovement, 0, Time.deltaTime * m_forwardSpeed * addSpeed);
				}else
				{
					m_Transform.Translate(sidewaysMovement, 0, Time.deltaTime * m_forwardSpeed);
				}
				if(sidewaysMovement > 0)
				{
					// The sideways nudge decays at 0.3 per second and is clamped to at most 0.2.
					sidewaysMovement = Mathf.Clamp(sidewaysMovement - Time.deltaTime * 0.3f, 0, 0.2f);
				}
				if(playMelee > 0)
				{
					playMelee -= Time.deltaTime;
					m_Animation.CrossFade("WalkAndMelee", 0.1f);
				}else if(!firingFlame)
					m_Animation.CrossFade("Walk", 0.3f);
				m_Rigidbody.drag = 0;
				if(m_type != AgentType.Sniper)
					m_canShoot = true;
				else
					m_canShoot = false;
			}
		}else
		{
			//AT DESTINATION
			m_canShoot = true;
		}
	}
	
	void AimUpperBody()
	{
		//Move Gun Arm and Head To Point
		if(Enemy_Target != null && m_state != AgentState.Climbing && m_state != AgentState.Defending)
		{
			m_bodyLook.LookAt(new Vector3(Enemy_Target.m_Transform.position.x, m_bodyLook.position.y, Enemy_Target.m_Transform.position.z));
		}else
		{
			m_bodyLook.localEulerAngles = Vector3.zero;
		}
	}
	
	// Do Agent Facing, Rotation and Movement
	public void LateUpdate()
	{
		// Does nothing until SetupOnline has run, after death, during PreGameOver, and offline
		// outside the Game state. StepAlongPath goes first so movement uses the freshly updated
		// seekPos and distMag.
		if(!isReady || GameManager.GameState == State.PreGameOver || m_Dead || (GameManager.GameState != State.Game && PhotonNetwork.offlineMode))
			return;

		StepAlongPath();

		MoveTowardWaypoint();
		
		AimUpperBody();

	}//END OF LATE UPDATE FUNCTION
	
	[RPC] public void NetworkSync(float speed, Vector3 pos, Vector3 seek, int path)
	{
		// Remote copies adopt the owner's speed, keep the walk animation in step, and record the
		// owner's position for catch-up.
		m_forwardSpeed = speed;
		m_Animation["Walk"].speed = m_forwardSpeed + 0.3f;
		networkFixPos = pos;
	}
	
	public void SetEndAnimationMayhem()
	{
		// Clearing isReady stops LateUpdate at once; the coroutine then plays the end pose.
		isReady = false;
		StartCoroutine(SetEndAnimationMayhemGo());
	}
	
	IEnumerator SetEndAnimationMayhemGo()
	{
		// After a second the unit celebrates if its player won, otherwise idles. It then leaves
		// Level's update list, drops its path and seeker, and disables this component.
		yield return new WaitForSeconds(1.0f);
		m_Animation.Stop();
		if(GameManager.connectionList.ContainsKey(m_myPlayerID))
		{
			if(GameManager.connectionList[m_myPlayerID].pWinState == WinState.Win)
				m_Animation.Play("Celebrate01");
			else
				m_Animation.Play("Idle02");
		}
		if(m_amPlayer)
			Level.inst.playerUpdates.Remove(this);
		else
			Level.inst.agentUpdates.Remove(this);
		if(path != null) path = null;
		if(seeker != null) Destroy (seeker);
		enabled = false;
	}
	
	//Used to clear a path
	public void KillPlayerVisualPath()
	{
		m_pathLine.SetVertexCount(0);
	}
	
	//****** PLAYER AND AI: PATHFIND YOUR WAYS
	//Takes the m_theAgent's Zero-reference Path list and Transforms it with each y = 0.1f also considering the height of the ground (m_Transform.position.y)
	public void CreatePlayerVisualPath()
	{
		// Rebuilds the line from pathIndex onward. A step down adds a point at the new x/z but the
		// old height, and a step up adds one at the old x/z but the new height, so slopes render
		// as stairs. For heights 1, 1, 2, 2 at x 0 to 3, the points come out as (1,1.1), (1,2.1),
		// (2,2.1), (3,2.1).
		if(path == null || m_pathLine == null)
		{
			return;
		}
		
		if (path.vectorPath == null)
		{
			return;
		}else
		{
			if(path.vectorPath.Length > 0)
			{
				List<Vector3> verts = new List<Vector3>();
				
				m_pathLine.SetVertexCount(0);
				for(int i = Mathf.Max(1,pathIndex); i < path.vectorPath.Length; i++)
				{
					if(path.vectorPath[i].y < path.vectorPath[i-1].y)
					{
						verts.Add(new Vector3(path.vectorPath[i].x, path.vectorPath[i-1].y + 0.1f, path.vectorPath[i].z));
					}
					if(path.vectorPath[i].y > path.vectorPath[i-1].y && i < path.vectorPath.Length - 1)
					{
						verts.Add(new Vector3(path.vectorPath[i-1].x, path.vectorPath[i].y + 0.1f, path.vectorPath[i-1].z));
					}
					
					verts.Add(path.vectorPath[i] + new Vector3(0, 0.1f, 0));
				}
				
				if(verts.Count > 0)
				{
					m_pathLine.SetVertexCount(verts.Count);
					// The first collected point is replaced by the unit's own position so the line
					// starts at the unit.
					m_pathLine.SetPosition(0, m_Transform.position + new Vector3(0, 0.1f, 0));
					for(int i = 1; i < verts.Count; i++)
					{
						m_pathLine.SetPosition(i, verts[i]);
					}
				}
			}
		}
	}
	
	public float GetHealth()
	{
		// Percentage of starting hits; 7 of 10 gives 70.
		return (float)m_hits / (float)m_starthits * 100.0f;
	}
	
	public int GetHealthBar()
	{
		// Tenths of starting hits rounded and clamped to 1–10, so 4 of 10 gives 4 and a unit on 0
		// still shows 1.
		return Mathf.Clamp(Mathf.RoundToInt((float)m_hits / (float)m_starthits * 10.0f), 1, 10);
	}
	
	//Boss fires when YOU are here
	IEnumerator FireBoss()
	{
		// The target position is captured once, then 20 rain projectiles drop, one per frame, from
		// 15 units above it with up to 0.5 of jitter on each axis. Without a living target only
		// the sound plays. The target is cleared at the end.
		Vector3 pos = Vector3.zero;
		Vector3 target = Vector3.zero;
		int rainCounter = -1;
		if(Enemy_Target != null && Enemy_Target.m_hits > 0)
		{
			target = Enemy_Target.m_Transform.position;
			rainCounter = 20;
		}

		_SoundManager.inst.PlaySFX(10, 0.8f);
		
		while(rainCounter > 0)
		{
			pos = new Vector3(target.x + Random.Range(-0.5f, 0.5f), target.y + 15.0f, target.z + Random.Range(-0.5f, 0.5f));
			Transform t = (Transform)Instantiate(m_bullet, pos, Quaternion.identity);
			if(t != null)
			{
				Rain r = t.GetComponent<Rain>();
				if(r != null)
				{
					r.Fire(m_myPlayerID, m_side, this);
				}
			}
			rainCounter--;
			yield return null;
		}
		yield return null;
		Enemy_Target = null;
	}
	
	//PRIMARY WEAPON FIRE! - All AI is effect, Player is Object THIS MUST BE THE FIRST RUN FUNCTION OR WEAPONS FIRE WONT ASSIGN CORRECTLY
	IEnumerator FirePrimary()
	{
		// Shared by local firing and NetworkSetTarget. A player unit other than a mortar whose
		// shot is blocked by level geometry drops its target and stops. Otherwise the method
		// resets the fire timer and waits a random 0–0.2 s so shots spread out. It plays the fire
		// animation, waits waitFireFrame frames, re-checks the target and launches the weapon for
		// this type.
		if(m_shoot != null)
		{
			//Don't hit level if laser is a player
			RaycastHit hit;
			if(m_amPlayer && m_type != AgentType.Mortar && Enemy_Target != null)
			{
				if(Physics.Linecast(m_shoot.position, Enemy_Target.targetLookat.position, out hit, m_laserMask))
				{
					if(hit.collider.CompareTag("Level"))
					{
						if(Enemy_Target != null && Enemy_Target.m_hits > 0)
						{
							Enemy_Target.SetSelected(false, false, m_side);
							Enemy_Target = null;
						}
						
						if(	Level.inst.networkGame &&
							photonView.isMine &&
							!PhotonNetwork.offlineMode && 
							PhotonNetwork.connectionState == ConnectionState.Connected)
						{
							photonView.RPC("NetworkClearTarget", PhotonTargets.Others);
						}
				
						yield break;
					}
				}
			}

			// Set before the waits so UpdateTargeting does not start a second volley while this
			// one is pending.
			nextFire = Time.time + fireRate;
			
			if(Level.inst.selectedPlayer != null && Level.inst.selectedPlayer == this)
				SetSelected(true, true, m_side);
			
			yield return new WaitForSeconds(Random.Range(0.0f, 0.2f));
			if(m_state == AgentState.Defending) //Stationary shoot
			{
				m_Animation.Play("StandAndFire");
			}else //(AgentState.Walking) //moving shoot
			{
				m_Animation.Play("WalkAndFire");
			}

			//***SHOOT*** - FIRE VISUAL EFFECT - Defender = 5, Bashers = 7 ***
			if(waitFireFrame > 0)
			{
				int lp = 0;
				while(lp < waitFireFrame)
				{
					yield return new WaitForEndOfFrame();
					lp++;
				}
			}
			
			// The target can die or be cleared during the waits above, so it is checked again
			// before launching.
			if(Enemy_Target != null)
			{
				if(m_state != AgentState.Climbing)
				{
					// Aims half a unit above the target's feet, except while climbing.
					m_shoot.LookAt(Enemy_Target.m_Transform.position + new Vector3(0, 0.5f, 0));
				}
				
				if(m_type == AgentType.Boss)
				{
					StartCoroutine(FireBoss());
				}else if(m_type == AgentType.Laser)
				{
					StartCoroutine(FireLaser());
				}else if(m_type == AgentType.Flame || m_type == AgentType.Freeze)
				{
					StartCoroutine(FireFlamer());
				}else
				{
					if(m_type == AgentType.Rocket) //AI[E3]
					{
						_SoundManager.inst.PlaySFX(4, 0.25f);
						Transform t = (Transform)Instantiate(m_bullet, m_shoot.position, m_shoot.rotation);
						if(t != null)
						{
							Missile m = t.GetComponent<Missile>();
							if(m != null)
							{
								m.SetTarget(Enemy_Target.m_Transform, m_myPlayerID, m_side, this);
							}
							// The missile keeps its own reference, so the shooter's target is
							// cleared two frames later to let it pick a fresh one.
							StartCoroutine(ClearTarget());
						}
					}
					else if(m_type == AgentType.Sapper) //AI[E8]
					{
						Death(m_myPlayerID);	// Death spawns the bomb, here and (by NetworkKill) on the other clients
					}
					else if(m_type == AgentType.Mortar) //AI[E11]
					{
						Vector3 M_Target;
						float dist = 0.5f;
						// A mortar leads a moving target by 0.75 units along its facing; a target
						// that has arrived at its tile is hit where it stands.
						if(Enemy_Target.m_bArrived)
						{
							M_Target = Enemy_Target.m_Transform.position + new Vector3(0f, dist, 0f);
						}else
						{
							M_Target = Enemy_Target.m_Transform.position + new Vector3(0f, dist, 0f) + Enemy_Target.m_Transform.forward * 0.75f;
						}

						m_shoot.LookAt(M_Target);
						_SoundManager.inst.PlaySFX(3, 0.2f);
						Transform t = (Transform)Instantiate(m_bullet, m_shoot.position, m_shoot.rotation);
						if(t != null)
						{
							Mortar m = t.GetComponent<Mortar>();
							if(m != null)
							{
								m.ShootNew(M_Target, Vector3.Distance(Enemy_Target.m_Transform.position, m_Transform.position), m_myPlayerID, m_side, this);
							}
						}
					}
					else if(m_type == AgentType.Grenade) //AI[E10]
					{
						_SoundManager.inst.PlaySFX(3, 0.2f);
						// Grenades reuse the Mortar component but only pass the distance to the
						// target, not a target point.
						Transform t = (Transform)Instantiate(m_bullet, m_shoot.position, m_shoot.rotation);
						if(t != null)
						{
							Mortar m = t.GetComponent<Mortar>();
							if(m != null)
							{
								m.Shoot(Vector3.Distance(Enemy_Target.m_Transform.position, m_Transform.position), m_myPlayerID, m_side, this);
							}
						}
					}
					else if(m_type == AgentType.Sniper) //AI[E7]
					{
						_SoundManager.inst.PlaySFX(3, 0.2f);
						Transform t = (Transform)Instantiate(m_bullet, m_shoot.position, m_shoot.rotation);
						if(t != null)
						{
							Tracer tr = t.GetComponent<Tracer>();
							if(tr != null)
							{
								tr.Fire(m_myPlayerID, m_side, this);
							}
						}
					}else
					{//OTHER / EXL[], AI[E2], E4, E5, E6, E9
						_SoundManager.inst.PlaySFX(3, 0.2f);
						// All other types fire a bullet taken from the shared pool.
						Bullet b = _PoolManager.inst.SpawnBullet(m_shoot.position, m_shoot.rotation);
						if(b != null)
						{
							b.Fire(m_myPlayerID, m_side, this, false);
						}
					}
				}
			}
		}
	}
	
	IEnumerator FireLaser()
	{
		// m_laserFiring stops beams from overlapping. The beam lasts up to 2 s and is cast every
		// frame; Death, Sell and NetworkKill clear the flag, which ends the loop.
		if(!m_laserFiring && m_laser != null)
		{
			m_laserFiring = true;
			m_laser.SetVertexCount(2);
			float laserTime = 2f;
			_SoundManager.inst.PlayLaser(true);
			while(laserTime > 0 && m_laserFiring && GameManager.GameState != State.PreGameOver && Enemy_Target != null && Enemy_Target.m_hits > 0)
			{
				if(Enemy_Target != null)
				{
					m_laser.SetPosition(0, m_shoot.position);
					RaycastHit laserHit;
					if(Physics.Linecast(m_shoot.position, Enemy_Target.targetLookat.position, out laserHit, m_laserMask))
					{
						// Only a cast whose first hit is the target's own collider does damage,
						// through the throttled LaserDamage.
						if(laserHit.collider == Enemy_Target.GetComponent<Collider>() && Enemy_Target != null && Enemy_Target.m_hits > 0)
						{
							m_laser.SetPosition(1, Enemy_Target.targetLookat.position);
							Enemy_Target.LaserDamage(m_myPlayerID, this);
						}else
						{
							// When blocked, the beam ends at the obstacle and the target is
							// dropped. A past nextFire and zeroed m_step make the next frame's
							// StepAlongPath retarget at once.
							m_laser.SetPosition(1, laserHit.point);
							if(Enemy_Target != null && Enemy_Target.m_hits > 0)
							{
								Enemy_Target.SetSelected(false, false, m_side);
								Enemy_Target = null;
							}
							laserTime = 0f;
							nextFire = Time.time - fireRate;
							m_step = 0;
						}
					}
					laserTime -= Time.deltaTime;
					if(Enemy_Target != null && Enemy_Target.m_hits == 0)
						Enemy_Target = null;
						
					yield return null;
				}else
				{
					laserTime = 0f;
					m_step = 0;
				}
			}
			_SoundManager.inst.PlayLaser(false);
			m_laser.SetVertexCount(0);
			m_laserFiring = false;
		}
	}
	
	IEnumerator FireFlamer()
	{
		// Switches the weapon on by message for up to 2 s. Pushing nextFire forward every frame
		// keeps UpdateTargeting from starting another volley during the stream. The nozzle aims a
		// third of a unit ahead of the target.
		if(m_specialWeapon != null)
		{
			m_specialWeapon.SendMessage("Fire", true);
			firingFlame = true;
			float timer = 2;
			while(timer > 0 && GameManager.GameState != State.PreGameOver && Enemy_Target != null && Enemy_Target.m_hits > 0)
			{
				timer -= Time.deltaTime;
				nextFire += Time.deltaTime;
				if(Enemy_Target != null && Enemy_Target.m_hits > 0)
				{
					m_shoot.LookAt(Enemy_Target.m_Transform.position + new Vector3(0, 0.5f, 0) + (Enemy_Target.m_Transform.forward * 0.33f));
				}else
				{
					timer = 0;
				}
				m_Animation.Play("WalkAndFire");
				yield return null;
			}
			m_specialWeapon.SendMessage("Fire", false);
			firingFlame = false;
		}
	}
	
	IEnumerator ClearTarget()
	{
		// Waits two frames before clearing the target, giving the launched missile time to take
		// its own reference first.
		yield return null;
		yield return null;
		Enemy_Target = null;
	}

	public bool NeedsHealing()
	{
		// True while hits are below the starting value captured in SetupOnline.
		return m_hits < m_hitsHealed;
	}
	
	IEnumerator HealPlayerAgent()
	{
		// Transfers hits one per frame: the target gains 1 while the medic takes a hit through
		// DoDamage with team 99. Healing stops when the target is full, gone or dead, or the medic
		// runs out. The heal particles start only if the target is not already showing them.
		m_Animation.Play("Heal");
		if(Heal_Target != null && Heal_Target.NeedsHealing() && !Heal_Target.isBeingHealed)
		{
			//Show Particle Effect ONLY ONCE!
			Heal_Target.SendMessage("ShowHealParticles", SendMessageOptions.DontRequireReceiver);
		}
		
		while(Heal_Target != null && Heal_Target.NeedsHealing() && m_hits > 0)
		{
			Heal_Target.m_hits++;
			DoDamage(99, null);
			yield return null;
		}
		
		Heal_Target = null;
		yield return null;
		// A medic drained to exactly 0 by healing dies here without credit to anyone.
		if(m_hits == 0)
		{
			Death(92);
		}
	}
	
	public void HealMyself()
	{
		// Full restore to the starting hits, with the heal effect.
		m_hits = m_starthits;
		StartCoroutine(ShowHealParticles());
	}
	
	IEnumerator ShowHealParticles()
	{
		// isBeingHealed guards the 2-second effect so overlapping heals do not restart it.
		if(healParticles != null && !isBeingHealed)
		{
			isBeingHealed = true;
			healParticles.emit = true;
			yield return new WaitForSeconds(2);
			healParticles.emit = false;
			isBeingHealed = false;
		}
	}
	
	public void HealPlayer()
	{
		// Picks the same-side, non-medic ally with the fewest hits that needs healing and has
		// under 100 hits; allies on 7 and 4 hits give 4. The medic walks to that ally. With no
		// candidate it walks home once, because medicHome blocks repeat trips.
		if(medicHealingCheck)
			return;
		
		medicHealingCheck = true;
		int myhealth = 100;
		AgentMovement tHeal = null;
		AgentMovement player = null;
		for(int i = 0; i < Level.inst.playerUpdates.Count; i++)
		{
			player = Level.inst.playerUpdates[i];
			if( player != null && player != this && player.m_type != AgentType.Medic && player.m_side == m_side && player.NeedsHealing() && player.m_hits < myhealth)
			{
				myhealth = player.m_hits; 
				tHeal = player;
			}
		}
		
		if(tHeal != null && tHeal.m_hits > 0)
		{
			Heal_Target = tHeal;
			WalkTo(Heal_Target.m_Transform.position, Heal_Target.oldTile);
			m_bArrived = false;
			medicHome = false;
		}else if(!medicHome)
		{
			Heal_Target = null;
			WalkTo(medicStart, medicTile);
			m_bArrived = false;
			medicHome = true;
		}
		nextFire = Time.time + fireRate;
		medicHealingCheck = false;
	}
	
	public void DoDamage(int teamID, AgentMovement who)
	{
		// Player units under endless escalation lose the escalation level clamped to 1–20 per hit,
		// so level 3 costs 3; everything else loses 1.
		if(m_amPlayer && Level.inst.endlessEscalate > 0)
		{
			m_hits -= Mathf.Clamp(Level.inst.endlessEscalate, 1, 20);
		}else
		{
			m_hits--;
		}
		lastDamageTeam = teamID;
		if(m_hits > 0)
		{
			StartCoroutine(FlashDamageHit());
			// A surviving unit retaliates against an attacker from another side unless it has a
			// manual target.
			if(who != null && manualTarget == null)
			{
				if(who.m_side != m_side)
					Enemy_Target = who;
			}
		}else if(!Level.inst.networkGame || photonView.isMine)
		{
			Death(teamID);
		}
	}
	
	private void DoMegaDamage(int teamID)
	{
		// At least 5 per hit; with escalation level 12 a player unit loses 12.
		if(m_amPlayer && Level.inst.endlessEscalate > 0)
		{
			m_hits -= Mathf.Clamp(Level.inst.endlessEscalate, 5, 20);
		}else
		{
			m_hits -= 5;
		}
		lastDamageTeam = teamID;
		if(m_hits > 0)
		{
			StartCoroutine(FlashDamageHit());
		}else if(!Level.inst.networkGame || photonView.isMine)
		{
			Death(teamID);
		}
	}	
	
	public void DoDamageKill(int teamID)
	{
		// Takes 1000 hits, enough to finish any unit whose hits are at or below that.
		m_hits -= 1000;
		lastDamageTeam = teamID;
		if(m_hits > 0)
		{
			StartCoroutine(FlashDamageHit());
		}else if(!Level.inst.networkGame || photonView.isMine)
		{
			Death(teamID);
		}
	}
	
	private IEnumerator FlashDamageHit()
	{
		// Skipped while already flashing or hidden in fog. With the drop-FX option on, the flash
		// is a 0.1 s snap; otherwise it fades back to the start color with a 0.2 s tween.
		if(!takingDamage && !m_inFog)
		{
			takingDamage = true;
			if(GameManager.settings.opt_dropFX_Active)
			{
				m_Renderer.material.SetColor("_Color", Color.white);
				yield return new WaitForSeconds(0.1f);
				m_Renderer.material.SetColor("_Color", startColor);
			}else
			{
				m_Renderer.material.SetColor("_Color", Color.white);
				yield return null;
				Go.killAllTweensWithTarget(m_Renderer);
				m_Renderer.material.colorTo(0.2f, startColor);
				yield return new WaitForSeconds(0.2f);
			}
			yield return null;
			takingDamage = false;
		}
	}
	
	[RPC] public void SetHitsDamage(int hits, int teamID)
	{
		// Hits can only go down here, so a stale or out-of-order value cannot heal the unit. The
		// -1 sent by Death forces the receiver into Death.
		if(hits < m_hits)
			m_hits = hits;
		
		if(m_hits <= 0)
			Death(teamID);
	}
	
	public void TakeDamageFromBonus()
	{
		// Three hits, and at zero the unit dies without credit on every client that calls this,
		// owner or not.
		m_hits -= 3;
		if(m_hits > 0)
		{
			StartCoroutine(FlashDamageHit());
		}else{
			Death(96);
		}
	}
	
	private void LaserDamage(int teamID, AgentMovement who)
	{
		// Damage is throttled by accumulated frame time rather than applied on each call.
		if(m_laserDamage < 0)
		{
			DoDamage(teamID, who);
			m_laserDamage = 0.2f;
		}else
		{
			m_laserDamage -= Time.deltaTime;
		}
	}
	
	public void TempSlowDown()
	{
		StartCoroutine(TempSlow());
	}
	
	public void FogOfWar(bool hide)
	{
		// Running tweens are killed first so the fade does not fight a damage flash. The flag
		// skips fades into the state the unit is already in.
		Go.killAllTweensWithTarget(m_Renderer);
		if(hide && !m_inFog)
		{
			m_inFog = true;
			m_Renderer.material.colorTo(0.15f, Color.black);	
		}else if(!hide && m_inFog)
		{
			m_inFog = false;
			m_Renderer.material.colorTo(0.15f, startColor);
		}
	}
	
	private IEnumerator TempSlow()
	{
		// Speed falls by 1 per second towards half its value, clamped to 0.15–2; from 0.7 it
		// reaches 0.35 after 0.35 s. Fire rate grows 1.5× and climb rate shrinks to 0.9×. These
		// multipliers stack on every call and are never undone here.
		m_Renderer.material.SetColor("_Color", Color.blue);
		m_Renderer.material.colorTo(0.5f, startColor);
		_SoundManager.inst.PlaySFX(5, 0.7f, true);
		float tSpeed = Mathf.Clamp(m_forwardSpeed * 0.5f, 0.15f, 2.0f);
		fireRate *= 1.5f;
		m_climbRate *=0.9f;
		while(m_forwardSpeed > tSpeed)
		{
			m_forwardSpeed -= Time.deltaTime;
			m_Animation["Walk"].speed = m_forwardSpeed + 0.3f;
			yield return null;
		}
	}
	
	//If a bullet comes in contact with me take my hit!
	private void OnCollisionEnter(Collision col)
	{
		// Dead units ignore contacts, so one projectile cannot trigger a second Death.
		if(m_hits < 1)
			return;
		
		Collider c = col.collider;
		
		if(c.CompareTag("Projectile"))
		{
			// Credit goes to the projectile's owner if it reports one; otherwise the collider's
			// name is parsed as the team id.
			IProjectile proj = c.GetComponent(typeof(IProjectile)) as IProjectile;
			if(proj != null)
			{
				AgentMovement who = proj.GetOwner();
				if(who != null)
				{
					DoDamage(who.m_myPlayerID, who);
				}else
				{
					DoDamage(c.name.ToIntDefault(), null);
				}
			}else
			{
				DoDamage(c.name.ToIntDefault(), null);
			}
			c.SendMessage("Die", SendMessageOptions.DontRequireReceiver);
			return;
		}
		
		if(c.CompareTag("Tracer"))
		{
			// A tracer hit counts as two hits for the team named by the tracer object.
			int enemyID = c.name.ToIntDefault();
			DoDamage(enemyID, null);
			DoDamage(enemyID, null);
			c.SendMessage("Die", SendMessageOptions.DontRequireReceiver);
			return;
		}
		
		if(c.CompareTag("Player"))
		{
			// Touching another unit pushes this one sideways, and AI units that have a melee
			// animation play it for a second.
			sidewaysMovement = Time.deltaTime * 0.5f;
			if(!m_amPlayer && m_Animation["WalkAndMelee"] != null)
				playMelee = 1;
		}
	}
	
	//******* FORCE PARTICLES COLLIDE WITH UNITS **** NEED A PARTICLE = OBJECT; AS WELL AS * PARTICLE = PLAYER ****
	private void OnParticleCollision(GameObject other)
	{
		if(other.CompareTag("Projectile"))
		{
			// A unit with a fire emitter catches fire once about 0.2 s of particle contact has
			// built up, and DeathByFire then ticks damage. A unit without one takes a hit per
			// collision callback.
			if(m_fireEmitter != null)
			{
				if(m_fireDamage < 0 && !m_onFire)
				{
					m_fireEmitter.emit = true;
					m_onFire = true;
					StartCoroutine(DeathByFire(other.name));
				}else
				{
					m_fireDamage -= Time.deltaTime;
				}
			}else
			{
				DoDamage(System.Convert.ToInt32(other.name), null);
			}
		}else if(other.CompareTag("Freeze"))
		{
			// Freeze contact slows the unit by 2 per second down to 0.15. Range(1,11) returns
			// 1–10, so the 8-or-more check deals a hit 30% of the time. Freezing also puts out
			// fire.
			m_forwardSpeed = Mathf.Clamp(m_forwardSpeed - (Time.deltaTime * 2), 0.15f, 10);
			m_Animation["Walk"].speed = m_forwardSpeed + 0.3f;
			if(UnityEngine.Random.Range(1,11) >= 8)
			{
				DoDamage(System.Convert.ToInt32(other.name), null);
			}
			if(m_onFire && m_fireEmitter != null)
			{
				m_onFire = false;
				m_fireEmitter.emit = false;
			}
		}
	}
	
	//User choices to sell this unit
	public void Sell()
	{
		// Only the owner can sell online. The unit is marked dead and any beam or flame is
		// stopped. Half of m_spent is refunded, rounded, and the tile is freed before the object
		// is destroyed.
		if(Level.inst.networkGame && !photonView.isMine)
			return;

		if(!m_Dead)
		{
			m_Dead = true;
			Level.inst.selectedPlayer = null;
			Level.inst.ClearPlayerSelection();

			if(m_laserFiring)
			{
				m_laserFiring = false;
				_SoundManager.inst.PlayLaser(false);
			}
			if(m_onFire && m_fireEmitter != null)
			{
				m_fireEmitter.transform.parent = null;
				m_fireEmitter.emit = false;
			}
			//This is part of the flamer, if I turn off here we have to shut the emitter down first in another function
			if(m_type == AgentType.Flame && !m_amPlayer && m_specialWeapon != null)
			{
				m_specialWeapon.transform.parent = null;
				m_specialWeapon.SendMessage("TurnOff");
			}
			_PoolManager.inst.SpawnBlood(m_Transform.position + new Vector3(0, 0.5f, 0), GameManager.connectionList[m_myPlayerID].pColorIndex);
			m_bArrived = true;
			if(m_amPlayer)
			{
				Level.inst.ReduceIncrementer((int)m_type);
				if(GameManager.connectionList.ContainsKey(m_myPlayerID))
				{
					GameManager.connectionList[m_myPlayerID].pPlayersSold++;
				}
				Level.inst.gridOccupants[oldTile] = 0; //There is no agent there, Good Spot
				Level.inst.EarnResources(m_myPlayerID, Mathf.RoundToInt((float)m_spent * 0.5f), m_Transform.position);
				_SoundManager.inst.PlaySFX(2, 0.4f, true);
				
				Level.inst.playerUpdates.Remove(this);
				
				if(_NetworkManager.inst.IsOnline() && photonView.isMine)
				{
					photonView.RPC("NetworkKill", PhotonTargets.Others, oldTile, 99, true, false);
					PhotonNetwork.Destroy(gameObject);
				}
			}
			if(!_NetworkManager.inst.IsOnline())
			{
				Destroy(gameObject);
			}
		}
	}
	
	//AgentMovement gets killed both by local means and network 
	private void Death(int teamID)
	{
		// Non-owners do not destroy the unit themselves: they set m_PreDead and ask the others,
		// including the owner, to run Death through SetHitsDamage.
		if(!m_Dead && !m_PreDead)
		{
			//To be handled by Master
			if(_NetworkManager.inst.IsOnline() && !photonView.isMine)
			{
				m_PreDead = true;
				photonView.RPC("SetHitsDamage", PhotonTargets.Others, -1, teamID);
				return;
			}

			//If You Reach here, this is yours to handle
			m_Dead = true;
			// From here the unit is this client's to finish; tweens, beam sound and flames are
			// stopped before the object goes away.
			Go.killAllTweensWithTarget(m_Renderer);
			if(m_laserFiring)
			{
				m_laserFiring = false;
				_SoundManager.inst.PlayLaser(false);
			}
			if(m_onFire && m_fireEmitter != null)
			{
				m_fireEmitter.transform.parent = null;
				m_fireEmitter.emit = false;
			}
			//This is part of the flamer, if I turn off here we have to shut the emitter down first in another function
			if(m_type == AgentType.Flame && !m_amPlayer && m_specialWeapon != null)
			{
				m_specialWeapon.transform.parent = null;
				m_specialWeapon.SendMessage("TurnOff");
			}
			if(m_type == AgentType.Sapper)
			{
				// A Sapper's bomb is spawned at its death position, which is how its attack in
				// FirePrimary takes effect.
				Transform t = (Transform)Instantiate(m_bullet, m_Transform.position, Quaternion.identity);
				if(t != null)
				{
					Sapper s = t.GetComponent<Sapper>();
					if(s != null)
					{
						s.Fire(m_myPlayerID, m_side, this);
					}
				}
			}//Spawn bomb sapper, quits and kins self (die process executes missile)
			
			_PoolManager.inst.SpawnBlood(m_Transform.position + new Vector3(0, 0.5f, 0), GameManager.connectionList[m_myPlayerID].pColorIndex);
			m_bArrived = true;
			
			//***** YOU ARE A PLAYER DIE
			if(m_amPlayer)
			{
				Level.inst.ReduceIncrementer((int)m_type);
				if(GameManager.connectionList.ContainsKey(m_myPlayerID))
				{
					GameManager.connectionList[m_myPlayerID].pPlayersLost++;
				}
				//***** YOU ARE KILLED BY AI
				if(teamID != m_myPlayerID && teamID < 90)
				{
					if(GameManager.connectionList.ContainsKey(teamID))
					{
						GameManager.connectionList[teamID].pEnemiesKilled++;
					}
					Level.inst.EarnResources(teamID, m_value, m_Transform.position);
					Level.inst.CalculateScore(teamID);
				}
				Level.inst.gridOccupants[oldTile] = 0; //There is no agent there, Good Spot
				if(Level.inst.selectedPlayer != null && Level.inst.selectedPlayer == this)
				{
					Level.inst.ClearPlayerSelection();
				}
			}

			//***** XP EARNING && WAVE BONUS CALCULATIONS - KILLED BY PLAYER *****
			else if(teamID != m_myPlayerID && teamID < 90) //Player that killed me
			{
				Level.inst.EarnResources(teamID, m_value, m_Transform.position);
				_SoundManager.inst.PlaySFX(2, 0.4f, true);
				// The last argument is true when the killer's team number differs from this unit's
				// side number.
				Level.inst.KillEnemy(teamID, m_Transform.position, m_value, currentDistAlongPath, (int)m_side != teamID);
			}
			
			if(m_amPlayer)
			{
				Level.inst.playerUpdates.Remove(this);
			}else
			{
				Level.inst.agentUpdates.Remove(this);
			}
			
			if(medicTileIcon != null)
			{
				Destroy(medicTileIcon.gameObject);
			}
			
			// Online, the owner tells the others to mirror the death before destroying the
			// networked object; offline, a plain Destroy is enough.
			if(_NetworkManager.inst.IsOnline() && photonView.isMine)
			{
				photonView.RPC("NetworkKill", PhotonTargets.Others, oldTile, teamID, true, !m_amPlayer);
				PhotonNetwork.Destroy(gameObject);
			}else if(!_NetworkManager.inst.IsOnline()) //Offline Handling
			{
				Destroy(gameObject);
			}
		}else
		{
			D.Log("*** " + name + " has had Death Called Twice!");
		}
	}//END OF DESTROY UNIT ROUTINE
	
	private IEnumerator DeathByFire(string teamID)
	{
		// One hit every half second while alive and burning. Freeze contact clears m_onFire, which
		// ends the loop.
		while(m_hits > 0 && m_onFire)
		{
			yield return new WaitForSeconds(0.5f);
			DoDamage(System.Convert.ToInt32(teamID), null);
		}
	}
	
	public void SetSelected(bool state, bool target, Side team)
	{
		// The range ring only shows for viewers on this unit's side. For a player unit, a
		// highlight request flows once to its target, because target is cleared before the
		// recursive call, and the target is remembered as Level's last target.
		if(m_selected != null)
		{
			m_selected.enabled = state;
		}
		if(m_radius != null && team == m_side)
		{
			m_radius.enabled = state;
		}
		if(m_amPlayer && Enemy_Target != null && Enemy_Target.m_hits > 0)
		{
			if(target)
			{
				target = false;
				Enemy_Target.SetSelected(state, false, m_side);
			}
			Level.inst.lastTarget = Enemy_Target;
		}
	}

	[RPC] public void WalkTo(Vector3 dest, string tile)
	{
		// Also invoked remotely by the owner's relay. Frees the old tile and claims the new one,
		// except for medics, whose home tile is claimed in WalkToStart. The indicator is
		// unparented and moved to the destination, a fresh seeker path is requested, and
		// WalkToStart waits for it.
		m_state = AgentState.Walking;
		if(m_type != AgentType.Medic)
		{
			Level.inst.gridOccupants[oldTile] = 0; //There is no agent there, Good Spot
			Level.inst.gridOccupants[tile] = 1; //There is an agent there, Bad Spot
		}
		if(myIndicator != null)
		{
			if(myIndicator.parent != null)
			{
				myIndicator.parent = null;
			}
			myIndicator.GetComponent<Renderer>().enabled = true;
			myIndicator.position = dest;
		}
		
		if(seeker == null)
		{
			seeker = GetComponent<Seeker>();
		}
		
		path = null;
		
		if(path == null)
		{
			path = seeker.GetNewPath(m_Transform.position, dest);
			if(path != null)
			{	
				// No constraint on the nearest-node lookup, so the start and end snap to any graph
				// node.
				path.nnConstraint = NNConstraint.None;
				seeker.StartPath(path);
			}else{
				// A null path request is retried at once.
				WalkTo(dest, tile);
			}
		}else
		{
			m_bArrived = true;
			path.Reset(base.transform.position, dest, null, true);
			path.processed = false;
			seeker.StartPath(path);
		}
		
		if(	Level.inst.networkGame && 
			photonView.isMine &&
			!PhotonNetwork.offlineMode && 
			PhotonNetwork.connectionState == ConnectionState.Connected)
		{
			// The owner relays the move so remote copies compute the same path.
			photonView.RPC("WalkTo", PhotonTargets.Others, dest, tile);
		}
		
		StartCoroutine(WalkToStart(dest, tile));
	}
	
	private IEnumerator WalkToStart(Vector3 dest, string tile)
	{
		// Waits for the seeker to finish. Point 0 is the start, so a path of 2 or more points
		// seeks point 1, and a single-point path seeks point 0. The first successful medic path
		// records the home tile. Every other unit adopts the destination as its held tile.
		if(path == null)
		{
			yield return null;
			WalkTo(dest, tile);
		}else
		{
			m_state = AgentState.Walking;
			while(!path.IsDone())
			{
				yield return null;
			}

			if(!path.error && path.vectorPath != null)
			{
				if(path.vectorPath.Length > 1)
				{
					seekPos = path.vectorPath[1];
					m_Transform.LookAt(new Vector3(path.vectorPath[1].x, m_Transform.position.y, path.vectorPath[1].z));
					if(m_type == AgentType.Medic)
					{
						if(medicTile == "0_0")
						{
							medicTile = tile;
							medicStart = dest;
							Level.inst.gridOccupants[tile] = 1;
							oldTile = tile;
							medicHome = true;
							if(medicTileIcon != null)
							{
								medicTileIcon.parent = null;
								medicTileIcon.position = dest;
								medicTileIcon.localScale = Vector3.one * 2;
							}
						}else if(tile == medicTile)
						{
							D.Log ("Medic walking home!");
						}else
						{
							D.Log ("Medic walking to " + tile + " to heal someone!");
						}
					}else
					{
						oldTile = tile;
					}
					
					if(pathfindingAttempts > 0)
					{
						D.Log (name + " Successfully got a path to it's location in " + (pathfindingAttempts + 1) + " Attempt");
					}
					pathfindingAttempts = 0;
				}else
				{
					seekPos = path.vectorPath[0];
				}
				
				pathIndex = 0;
				m_bArrived = false;
				
			}else{
				// A failed path undoes the claim: the old tile is marked occupied again and the
				// target tile freed, then the request is repeated.
				D.Log (name + " has failed to get a path to it's location - Retry " + (++pathfindingAttempts));
				D.Log (name + " ERROR: " + path.errorLog);
				Level.inst.gridOccupants[oldTile] = 1; //There is an agent there, Don't use it!
				Level.inst.gridOccupants[tile] = 0; //There is no agent there, Good Spot
				WalkTo(dest, tile);
			}
		}
	}
	
	[RPC] public void SetDestination(int spawnID, bool spawn)
	{
		// Turns the unit into an AI walker on a route of the tower, taken from the spawn list or
		// the base list. In Defense mode the opponent is always player 0; otherwise it is the team
		// owning the chosen route. The unit faces the second waypoint when the route has more than
		// two points.
		if(!Level.inst)
		{
			D.Log ("No Level.inst");
			return;
		}
		
		if(spawn)
		{
			sp = Level.inst.spawnLocations[spawnID].GetComponent<SpawnTower>();
		}else
		{
			sp = Level.inst.baseLocations[spawnID].GetComponent<SpawnTower>();
		}
		
		if(sp != null)
		{
			m_amPlayer = false;
			m_step = 0;
			towerPathIndex = sp.GetCurrentTarget();
			pathIndex = 0;
			
			//Endless Mode - this is 0
			if(GameManager.settings.opt_playMode == PlayModes.Defense)
			{
				m_oppPlayerID = 0; 
			}else{
				m_oppPlayerID = sp.GetTeam(towerPathIndex);
			}
			
			seekPos = GetPathPos(pathIndex);
			towerPathLength = GetPathLength();
			if(towerPathLength > 2)
			{
				Vector3 seekPosNoY = GetPathPos(1);
				m_Transform.LookAt(new Vector3(seekPosNoY.x, m_Transform.position.y, seekPosNoY.z));
			}
		}else
		{
			D.Log ("Agent Spawn Tower " + spawnID + "NOT FOUND!");
		}
	}
	
	[RPC] public void SetDestinationMayhem(string spawnName)
	{
		// Same as SetDestination, but the tower is found by object name, and the opponent always
		// comes from the route's team.
		if(!Level.inst)
		{
			D.Log ("No Level.inst");
			return;
		}
		
		GameObject g = GameObject.Find(spawnName);
		
		if(g != null)
		{
			sp = g.GetComponent<SpawnTower>();
			if(sp != null)
			{
				m_amPlayer = false;
				m_step = 0;
				towerPathIndex = sp.GetCurrentTarget();
				pathIndex = 0;
				
				m_oppPlayerID = sp.GetTeam(towerPathIndex);
				
				seekPos = GetPathPos(pathIndex);
				towerPathLength = GetPathLength();
				if(towerPathLength > 2)
				{
					Vector3 seekPosNoY = GetPathPos(1);
					m_Transform.LookAt(new Vector3(seekPosNoY.x, m_Transform.position.y, seekPosNoY.z));
				}
			}else
			{
				D.Log ("Agent Spawn Tower " + spawnName + " NOT FOUND!");
			}
		}else
		{
			D.Log ("GameObject " + spawnName + " NOT FOUND!");
		}
	}
	
	//Get path length of current path this unit is assigned
	private int GetPathLength()
	{
		// Number of waypoints in the assigned tower route; needs sp and towerPathIndex set.
		return sp.towerPathList[towerPathIndex].path.Length;
	}
	
	//Get a specific location in a path
	private Vector3 GetPathPos(int index)
	{
		// Out-of-range requests are logged and return Vector3.zero, which StepAlongPath treats as
		// no waypoint.
		if(towerPathIndex < sp.towerPathList.Count)
		{
			if(index < sp.towerPathList[towerPathIndex].path.Length)
			{
				return sp.towerPathList[towerPathIndex].path[index];
			}else
			{
				D.Log ("******> Path index out of range " + index + "/" + sp.towerPathList[towerPathIndex].path.Length);
				return Vector3.zero;
			}
		}else
		{
			D.Log ("******> towerPathIndex < towerPathList: " + sp.towerPathList.Count);
			return Vector3.zero;
		}
	}
	
	//****** PLAYER/AI: GETS CALLED ONCE ARRIVED AT DESTINATION WAYPOINT
	private void OnArrived()
	{
		//AI
		if(!m_amPlayer)
		{
			// An AI unit reaching its goal costs m_oppPlayerID a life. Online, the owner raises it
			// on all clients through Level's RPC; offline it is removed directly. The unit is then
			// destroyed without any kill credit.
			m_Dead = true;
			Level.inst.agentUpdates.Remove(this);
			if(_NetworkManager.inst.IsOnline() && photonView.isMine)
			{
				Level.inst.photonView.RPC("RemoveLife", PhotonTargets.All, m_oppPlayerID, m_myPlayerID);
				photonView.RPC("NetworkKill", PhotonTargets.Others, oldTile, 99, false, false);
				PhotonNetwork.Destroy(gameObject);
			}else if(!_NetworkManager.inst.IsOnline())
			{
				Level.inst.RemoveLife(m_oppPlayerID, m_myPlayerID);
				Destroy(gameObject);
			}
		}else
		{
			// A player unit settles into its stance and hides the destination indicator.
			if(m_type != AgentType.Medic)
				m_Animation.Play("IntoStance");
			else
				m_Animation.Play("Idle02");
			
			if(myIndicator != null)
			{
				myIndicator.GetComponent<Renderer>().enabled = false;
			}
			// Snaps x and z to whole numbers so the unit sits on its grid tile; (3.48, 2.6)
			// becomes (3, 3).
			m_Transform.position = new Vector3(Mathf.Round(m_Transform.position.x), m_Transform.position.y, Mathf.Round(m_Transform.position.z));
		}
	}
	
	[RPC] void NetworkSetTarget(string target, float t, bool fire, PhotonMessageInfo info)
	{
		// Finds the target by object name and sets the fire time minus the message's age on
		// Photon's clock, so the shot lands about when it did on the sender. With fire true it
		// shoots at once.
		GameObject g = GameObject.Find(target);
		if(g != null)
		{
			Enemy_Target = g.GetComponent<AgentMovement>();
			if(Enemy_Target != null)
			{
				nextFire = t - (float)(PhotonNetwork.time - info.timestamp);
				if(fire)
				{
					StartCoroutine(FirePrimary());
				}
			}
		}
	}
	
	[RPC] void NetworkClearTarget()
	{
		// Clears the highlight as well as the target.
		if(Enemy_Target != null)
			Enemy_Target.SetSelected(false, false, m_side);
		Enemy_Target = null;
	}
	
	void OnPhotonInstantiate(PhotonMessageInfo info) 
	{
		// instantiationData holds the kind at [0] and the team at [1]. Kinds 0 and 1 are AI
		// walkers routed by tower index or tower name; kinds 2 and 3 are player units sent to a
		// tile. The owner is charged m_cost for player units. SetupOnline runs last with the side
		// number and the connection index.
		if(photonView.instantiationData != null)
		{
			int type = (int)photonView.instantiationData[0];
			int teamID = (int)photonView.instantiationData[1];
		    if(type == 0) //Agent
			{
				m_side = (Side)teamID;
				name = photonView.instantiationData[2] as string;
				SetDestination((int)photonView.instantiationData[3], (bool)photonView.instantiationData[4]);
				Level.inst.agentUpdates.Add(this);
			}else if(type == 1) //Mayhem Agent
			{
				m_side = (Side)teamID;
				name = photonView.instantiationData[2] as string;
				SetDestinationMayhem(photonView.instantiationData[3] as string);
				Level.inst.agentUpdates.Add(this);
				// For kind 1 the connection index comes from [4], so it can differ from the side
				// set above.
				teamID = (int)photonView.instantiationData[4];
			}else if(type == 2) //Player
			{
				m_side = (Side)teamID;
				name = string.Format("Player {0} {1} {2}", m_side, m_type, (int)photonView.instantiationData[2]);
				WalkTo((Vector3)photonView.instantiationData[3], (photonView.instantiationData[4] as string));
				SetSelected(false, false, m_side);
				Level.inst.playerUpdates.Add(this);
				if(photonView.isMine)
				{
					Level.inst.SpendResources((int)m_side, m_cost);
					m_spent = m_cost;
				}
			}else if(type == 3)
			{
				if(GameManager.settings.opt_playMode == PlayModes.Mayhem && GameManager.settings.opt_teams)
				{
					// In team Mayhem the side comes from [5], while teamID stays the player index
					// used for the charge below.
					m_side = (Side)((int)photonView.instantiationData[5]);
				}else
				{
					m_side = (Side)teamID;
				}
				name = string.Format("Player {0} {1} {2}", m_side, m_type, (int)photonView.instantiationData[2]);
				WalkTo((Vector3)photonView.instantiationData[3], (photonView.instantiationData[4] as string));
				SetSelected(false, false, m_side);
				Level.inst.playerUpdates.Add(this);
				if(photonView.isMine)
				{
					Level.inst.SpendResources(teamID, m_cost);
					m_spent = m_cost;
				}
			}
			
			SetupOnline((int)m_side, teamID);
			
		}else{
			Debug.LogError ("*** ERROR: Missing instantiatedData for " + name);
		}
	}
	
	[RPC] void NetworkKill(string tile, int teamID, bool blood, bool doCubes)
	{
		//Turn off all game logic
		m_Dead = true;
		m_PreDead = true;
		if(m_onFire && m_fireEmitter != null)
		{
			m_fireEmitter.transform.parent = null;
			m_fireEmitter.emit = false;
		}
		if(m_laserFiring)
		{
			m_laserFiring = false;
			_SoundManager.inst.PlayLaser(false);
		}
		if(m_type == AgentType.Flame && !m_amPlayer && m_specialWeapon != null)
		{
			m_specialWeapon.transform.parent = null;
			m_specialWeapon.SendMessage("TurnOff");
		}
		if(m_type == AgentType.Sapper)
		{
			Transform t = (Transform)Instantiate(m_bullet, transform.position, Quaternion.identity);
			
			if(t != null)
			{
				Sapper s = t.GetComponent<Sapper>();
				if(s != null)
				{
					s.Fire(m_myPlayerID, m_side, this);
				}
			}
		}//Spawn bomb sapper, quits and kins self (die process executes missile)		

		if(blood)
			_PoolManager.inst.SpawnBlood(m_Transform.position + new Vector3(0, 0.5f, 0), GameManager.connectionList[m_myPlayerID].pColorIndex);
		m_bArrived = true;
		if(m_amPlayer)
		{
			if(teamID < 90 && teamID != m_myPlayerID)
			{
				//Record stat killed
				if(GameManager.connectionList.ContainsKey(teamID))
				{
					GameManager.connectionList[teamID].pEnemiesKilled++;
				}else{
					// When the killer has no connection entry, only the score is recalculated.
					Level.inst.CalculateScore(teamID);
				}
			}else
			{
				//Cool down
				Level.inst.gridOccupants[oldTile] = 0; //There is no agent there, Good Spot
			}
			Level.inst.gridOccupants[tile] = 0; //There is no agent there, Good Spot
			SetSelected(false, false, m_side);
			if(Level.inst.selectedPlayer != null && Level.inst.selectedPlayer == this)
			{
				Level.inst.lState = LevelState.None;
			}
		}else
		{
			_SoundManager.inst.PlaySFX(2, 0.4f, true);
			if(doCubes && teamID < 90 && teamID != m_myPlayerID)
			{
				Level.inst.KillEnemy(teamID, m_Transform.position, m_value, currentDistAlongPath, (int)m_side != teamID);
				Level.inst.EarnResources(teamID, m_value, m_Transform.position);
			}
		}
		
		if(m_amPlayer)
		{
			Level.inst.playerUpdates.Remove(this);
		}else
		{
			Level.inst.agentUpdates.Remove(this);
		}
		
		// Lets OnDestroy know that the kill RPC arrived before the object was destroyed.
		networkKilled = true;
	}
	
	void OnDestroy()
	{
		// Runs on every destroy path, so a player's tile is always freed and both lists drop the
		// unit. The indicators were unparented in WalkTo and WalkToStart, so they would not be
		// destroyed with the unit; they are destroyed here.
		if(m_amPlayer)
		{
			Level.inst.gridOccupants[oldTile] = 0; //There is no agent there, Good Spot
			Level.inst.playerUpdates.Remove(this);
		}else
		{
			Level.inst.agentUpdates.Remove(this);
		}
		//Clear indicator
		if(myIndicator != null)
		{
			Destroy(myIndicator.gameObject);
		}
		//Clear medic indicator
		if(medicTileIcon != null)
		{
			Destroy(medicTileIcon.gameObject);
		}
		
		if(_NetworkManager.inst.IsOnline() && !photonView.isMine && !networkKilled)
		{
			Debug.LogError ("GOT KILLED BEFORE I COULD RUN NETWORKKILL SCRIPT");
		}
	}
}
