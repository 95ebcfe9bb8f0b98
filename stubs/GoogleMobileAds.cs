// Stand-in for the AdMob plug-in, an ad service not rebuilt here: no network and no ads. Loading
// succeeds; show, hide and destroy print a line; an interstitial's Show prints, then raises
// OnAdClosed, as a player closing it would.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public enum AdPosition { Bottom, Center }

	public class AdSize
	{
		string name;
		AdSize(string name) { this.name = name; }
		public static readonly AdSize SmartBanner = new AdSize("SmartBanner"), MediumRectangle = new AdSize("MediumRectangle");
		public override string ToString() => name;
	}

	public class AdRequest
	{
		public class Builder
		{
			public Builder AddTestDevice(string deviceId) => this;
			public AdRequest Build() => new AdRequest();
		}
	}

	public class BannerView
	{
		string ad;
		public BannerView(string adUnitId, AdSize size, AdPosition position) { ad = size + " at " + position; }
		public void LoadAd(AdRequest request) => Engine.Log(ad + " loaded");
		public void Show() => Engine.Log(ad + " shown");
		public void Hide() => Engine.Log(ad + " hidden");
		public void Destroy() => Engine.Log(ad + " destroyed");
	}

	public class InterstitialAd
	{
		bool loaded;
		public event EventHandler OnAdFailedToLoad, OnAdClosed, OnAdLeavingApplication;
		public InterstitialAd(string adUnitId) { }
		public void LoadAd(AdRequest request) { loaded = true; Engine.Log("interstitial loaded"); }
		public bool IsLoaded() => loaded;
		public void Destroy() => Engine.Log("interstitial destroyed");

		public void Show()
		{
			Engine.Log("interstitial shown");
			OnAdClosed?.Invoke(this, EventArgs.Empty);
		}
	}
}
