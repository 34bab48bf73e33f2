using UnityEngine;
using GoogleMobileAds.Api;

public enum TestMethod { EnableTestMode, DisableTestMode }

/// <summary>
/// Loads and shows the interstitials. GameController reaches it through instance.
/// </summary>
public class AdmobManager : MonoBehaviour {
	public static AdmobManager instance;
	[Tooltip ("Set by GameController at start")] public TestMethod TestMode;
	// Google's published sample ids, which only ever serve test ads.
	[HideInInspector] public string GoogleSampleAppId = "ca-app-pub-3940256099942544~3347511713";
	[HideInInspector] public string GoogleSampleTestID = "ca-app-pub-3940256099942544/1033173712";
	InterstitialAd interstitial;

	void Awake () {
		instance = this;
	}

	public void RequestInterstitial(string unitId) {
		// An interstitial is used once, so any earlier one is dropped first.
		if (interstitial != null) {interstitial.Destroy ();}
		interstitial = new InterstitialAd (unitId);
		interstitial.LoadAd (new AdRequest.Builder ().Build ());
	}

	public void ShowInterstitial() {
		if (interstitial != null && interstitial.IsLoaded ()) {
			interstitial.Show ();
		}
	}
}
