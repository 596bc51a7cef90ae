// Stand-in for the ad services (interstitial ads and the Chartboost Android plugin): they only log.
using UnityEngine;

public class AdManager {

	public static AdManager inst = new AdManager();

	/// <summary>
	/// True when an interstitial ad was shown; no ads here, so always false.
	/// </summary>
	public bool ShowInterstitial () {
		Debug.Log("AdManager: ShowInterstitial (no ads)");
		return false;
	}
}

public static class ChartBoostAndroid {

	public static void init (string appId, string appSignature) {
		Debug.Log("ChartBoostAndroid: init " + appId);
	}
}
