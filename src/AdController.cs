/*
 * Starts the Appodeal SDK for interstitial ads when the scene starts, and shows one on request
 * only if one is loaded.
 */
using AppodealAds.Unity.Api;
using UnityEngine;

public class AdController : MonoBehaviour
{
	void  Start ()
	{
		string appKey = "YOUR_APPODEAL_APP_KEY";

		Appodeal.disableLocationPermissionCheck();
		Appodeal.initialize(appKey, Appodeal.INTERSTITIAL);
	}
	
	internal void showAd()
	{
		bool isLoaded = Appodeal.isLoaded(Appodeal.INTERSTITIAL);
		
		if (isLoaded)
		{
			Appodeal.show(Appodeal.INTERSTITIAL);
		}
	}

}
