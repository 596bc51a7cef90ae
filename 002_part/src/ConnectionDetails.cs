/*
 * One player of a match, human or AI: who the player is (name, device, country, platform), which
 * slot and team it has, how its units look (colour, style and the materials made from them) and
 * the running stats that make the score. GameManager keeps them by player index in
 * connectionList (the lobby uses preConnectionList), and connectionDetails is the local player's.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConnectionDetails
{
	// Identity
	public string pName = string.Empty;
	public string pDeviceID = string.Empty;
	public string pCountry = string.Empty;
	public Texture2D pFlag;
	public Texture2D pPlatform;
	public int pPlayerID;
	public PhotonPlayer pNetworkPlayerID;
	public GameObject pConnector;
	public bool pAI;
	public bool pReady;

	// Slot, team and target
	public int pIndex;
	public int pTeam;
	/// <summary>
	/// Index of the base this player attacks; 99 means none.
	/// </summary>
	public int pCurrentTarget = 99;
	public Transform pBaseTransform;

	// Looks: an index into _NetworkManager.unitColorSwatches/unitColorNames and into unitSkins
	public int pColorIndex;
	public int pStyle;
	public Color pUIColour = Color.white;
	public Color pMenUIColour = Color.white;
	public Material pPlayerMaterial;
	public Material pPlayerWeapon;
	public Material pPlayerProjectiles;
	public Material pPlacementMaterial;
	public Material pPlayerRadius;

	// Match stats
	public int pLives = 10;
	public int pScore;
	public int pBonus;
	public int pEnemiesKilled;
	public int pAgentsKilled;
	public int pAgentsKilledSum;
	/// <summary>
	/// The score of each kill, for the end-of-match sums.
	/// </summary>
	public List<int> pAgentsKilledScore = new List<int>();
	public int pPlayersLost;
	public int pPlayersBought;
	public int pPlayersSold;
	public int pPlayersSpawned;
	public int pCubesEarned;
	public WinState pWinState = WinState.None;

	/// <summary>
	/// Clears what a previous match left: score, stats, lives, target and result.
	/// </summary>
	public void ResetStats()
	{
		pLives = 10;
		pScore = 0;
		pBonus = 0;
		pEnemiesKilled = 0;
		pAgentsKilled = 0;
		pAgentsKilledSum = 0;
		pAgentsKilledScore.Clear();
		pPlayersLost = 0;
		pPlayersBought = 0;
		pPlayersSold = 0;
		pPlayersSpawned = 0;
		pCubesEarned = 0;
		pCurrentTarget = 99;
		pWinState = WinState.None;
	}

	/// <summary>
	/// Makes this player's own copies of the unit materials from its colour and style: the body
	/// "Materials/Man<colour>" with the style's skin, the weapon "Materials/Prop<colour>", and from
	/// the weapon the tinted projectile, placement and range-ring materials. Copies, so that
	/// changing one player's materials never touches the shared assets or another player.
	/// </summary>
	public void SetMaterials()
	{
		string colourName = _NetworkManager.inst.unitColorNames[pColorIndex];
		Color colour = _NetworkManager.inst.unitColorSwatches[pColorIndex];
		colour.a = 1f;
		pUIColour = colour;
		// A lighter shade of the same colour, for the local player's labels.
		pMenUIColour = Color.Lerp(colour, Color.white, 0.5f);

		pPlayerMaterial = new Material((Material)Resources.Load("Materials/Man" + colourName, typeof(Material)));
		pPlayerMaterial.SetColor("_Color", colour);
		if (_NetworkManager.inst.unitSkins.Length > pStyle)
		{
			pPlayerMaterial.mainTexture = _NetworkManager.inst.unitSkins[pStyle];
		}

		pPlayerWeapon = new Material((Material)Resources.Load("Materials/Prop" + colourName, typeof(Material)));
		pPlayerWeapon.SetColor("_Color", colour);

		pPlayerProjectiles = new Material(pPlayerWeapon);
		pPlayerProjectiles.SetColor("_TintColor", colour);

		pPlacementMaterial = new Material(pPlayerWeapon);
		pPlacementMaterial.SetColor("_TintColor", new Color(colour.r, colour.g, colour.b, 0.5f));

		pPlayerRadius = new Material(pPlayerWeapon);
		pPlayerRadius.SetColor("_TintColor", new Color(colour.r, colour.g, colour.b, 0.25f));
	}
}
