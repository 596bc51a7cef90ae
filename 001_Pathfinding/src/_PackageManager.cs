/*
 * Drops queued bonus packages into the level and manages the three bonus slots. doUpdate, called
 * from outside, checks only the head of packages and sends it one wave early. SendPackage loads a
 * prefab by type, places it at a free bonus location with a bounce tween and always removes the
 * entry. AddBonus fills the first empty slot and makes it blink; UseBonus clears a slot and
 * triggers the matching Level effect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class _PackageManager : MonoBehaviour {
	public static _PackageManager				inst;
	
	public Texture2D							bonusPlaceholder;
	public Color[]								bonusColours;
	
	/// <summary>
	/// Indexed by the PackageTypes value minus one, since Random is 0; Health (1) loads
	/// "Packages/BonusPackage_Health".
	/// </summary>
	private string[]							packageNames		= new string[] { "Health", "Destroy", "Freeze" };
	public string[]								packageInitials		= new string[] { "He", "Da", "Fr" };
	public string[]								packageStrings		= new string[] { "Heal", "Damage", "Freeze" };
	
	
	public List<Package>						packages			= new List<Package>();
	/// <summary>
	/// AddBonus stores a PackageTypes value here as an int and UseBonus casts it back.
	/// </summary>
	public int[]								bonusSlots			= new int[] { 99,99,99 }; 	// 0 = no bonus, greater than 0 is next wave number to appear, 99 is no more left, 98 is blink
		
	[System.Serializable]
	public class Package {
		public PackageTypes						_type;
		public int								_wave;
		/// <summary>
		/// Index into Level.inst.bonusLocations; values out of range pick a random location.
		/// </summary>
		public int								_location;
		public float							_life				= 10.0f;
	}
	
	private void Awake () {
		inst = this;
	}
	
	public void doUpdate () {
		if ( packages.Count == 0 || Level.inst.bonusLocations.Count == 0 ) {
			return;
		}
		// Example: a package with _wave 3 is sent while waveNumber is 2. Only packages[0] is
		// checked, so entries must be in wave order.
		if ( packages[0]._wave-1 == Level.inst.waveNumber ) {
			SendPackage();
		}
	}
	
	private void SendPackage () {
		Transform packagePrefab					= null;
		if ( packages[0]._type == PackageTypes.Random ) {
			string randomPackageName			= "Packages/BonusPackage_"+packageNames[ Random.Range( 0, packageNames.Length )];
			packagePrefab						= ( Resources.Load( randomPackageName, typeof( Transform ) ) as Transform );

		} else {
			packagePrefab						= ( Resources.Load( "Packages/BonusPackage_" + packageNames[(int)packages[0]._type-1], typeof( Transform ) ) as Transform );
		}
		
		
		int targetLocation;
		if ( packages[0]._location < Level.inst.bonusLocations.Count ) {
			targetLocation						= packages[0]._location;
		} else {
			targetLocation						= Random.Range( 0, Level.inst.bonusLocations.Count );
		}
		
		
		// A missing prefab or an occupied location skips the drop, and the entry is still removed
		// below, so it is not retried.
		if ( packagePrefab != null && !Level.inst.bonusOccupied[ targetLocation ] ) {
			// The package spawns 16.5 units above the location and is tweened down 16 over 1.5 s,
			// landing 0.5 above it.
			Transform newPackage				= ( Transform ) Object.Instantiate( packagePrefab, new Vector3( Level.inst.bonusLocations[targetLocation].position.x, Level.inst.bonusLocations[targetLocation].position.y + 16.5f, Level.inst.bonusLocations[targetLocation].position.z ), Quaternion.identity );
			PackageController packageController	= newPackage.GetComponent<PackageController>();
			packageController.Setup( targetLocation, packages[0]._life );
			
			Vector3 setPos						= newPackage.position;
			setPos.y							-= 16;
			
			Go.to( newPackage, 1.5f, new TweenConfig().position( setPos, false ).setEaseType( EaseType.BounceOut ) );
			
			Level.inst.bonusOccupied[ targetLocation ] = true;
		} else {
			D.Log("Skipping this package becaue either it doesnt exist or the location is already occupied");
		}
		
		
		packages.RemoveAt( 0 );
	}
	
	public void AddBonus ( int bonusType ) {
		StartCoroutine( AddBonusFlash( bonusType ) );
	}
	
	private IEnumerator AddBonusFlash ( int bonusType ) {
		// 99 also means no free slot was found, because with three slots a slot index is never 99.
		int nextslot					= 99;
		for ( int b=0;b<bonusSlots.Length;b++) {
			if ( bonusSlots[b] == 99 ) {
				nextslot				= b;
				break;
			}
		}
		
		if ( nextslot < 99 ) {
			bonusSlots[ nextslot ]		= bonusType;
			
			// Blinks by switching between the type and 98 every 0.1 s, ending on the type after
			// 0.4 s; a bonus used meanwhile (slot freed to 99) ends the blink.
			yield return new WaitForSeconds( 0.1f );
			if ( bonusSlots[ nextslot ] == 99 ) yield break;
			bonusSlots[ nextslot ]		= 98;
			yield return new WaitForSeconds( 0.1f );
			bonusSlots[ nextslot ]		= bonusType;
			yield return new WaitForSeconds( 0.1f );
			if ( bonusSlots[ nextslot ] == 99 ) yield break;
			bonusSlots[ nextslot ]		= 98;
			yield return new WaitForSeconds( 0.1f );
			bonusSlots[ nextslot ]		= bonusType;
	
		}
	}
	
	public void UseBonus ( int bonusSlot ) {
		PackageTypes usePackage			= ( PackageTypes )bonusSlots[ bonusSlot ];
		// The slot is freed before the effect runs; values other than 1–3 match no case, so only
		// the slot is cleared.
		bonusSlots[ bonusSlot ]			= 99;
		
		switch ( usePackage ) {
			case PackageTypes.Health:
				Level.inst.BonusHealPlayers();
				break;
			case PackageTypes.Destroy:
				Level.inst.BonusDamageAgents();
				break;
			case PackageTypes.Freeze:
				Level.inst.BonusFreezeAgents();
				break;
		}
	}
}
