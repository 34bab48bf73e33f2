// Stand-in for the Google Mobile Ads plug-in (GoogleMobileAds.Api): it shows no ad, and writes one
// line for the app id initialised, each interstitial loaded and each one shown.
using UnityEngine;

namespace GoogleMobileAds.Api {
	public static class MobileAds {
		public static void Initialize(string appId) {
			Engine.Log ("Ads: initialised " + appId);
		}
	}

	public class AdRequest {
		public class Builder {
			public AdRequest Build() {
				return new AdRequest ();
			}
		}
	}

	/// <summary>
	/// An interstitial is shown once: after Show it is no longer loaded.
	/// </summary>
	public class InterstitialAd {
		string unitId;
		bool loaded;

		public InterstitialAd(string adUnitId) {
			unitId = adUnitId;
		}

		public void LoadAd(AdRequest request) {
			loaded = true;
			Engine.Log ("Ads: interstitial " + unitId + " loaded");
		}

		public bool IsLoaded() {
			return loaded;
		}

		public void Show() {
			loaded = false;
			Engine.Log ("Ads: interstitial " + unitId + " shown");
		}

		public void Destroy() {
			loaded = false;
		}
	}
}
