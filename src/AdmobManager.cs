/*
 * Keeps a single ad object alive across scene loads. On start it creates three ads: a smart banner
 * at the bottom, a medium rectangle in the center that starts hidden, and an interstitial. Other
 * scripts find this object by the name "AdmobManager" and switch the banner or rectangle with
 * BannerShowHide or RectanShowHide, and call InsteShow to display the interstitial. Whenever the
 * interstitial closes, fails to load or sends the user out of the app, the old one is destroyed
 * and a new one requested, so another is usually being prepared.
 */
using UnityEngine;
using GoogleMobileAds.Api;

public class AdmobManager : MonoBehaviour
{
	
	private BannerView bannerView;
	private BannerView rectangleView;
	/// <summary>
	/// Replaced by a new instance on every RequestInterstitial call, with the handlers attached
	/// again to each new instance.
	/// </summary>
	private InterstitialAd interstitial;

	void Awake()
	{
		DontDestroyOnLoad (gameObject); //これをシーン変更をした場合にも残すようにという指示となります	
	}
	
	void Start ()
	{
		requestBanner ();
		requestRectangle ();
		RequestInterstitial();
	}


	void OnDestroy ()
	{
		//BannerをDestoryにする理由は、
		//Requestのタイミング次第では、Bannerが二重で重なる可能性もあるため
		bannerView.Destroy ();

	}

	void requestBanner ()
	{
		string adUnitId = "ca-app-pub-0000000000000000/0000000000";

		bannerView = new BannerView (adUnitId, AdSize.SmartBanner, AdPosition.Bottom);

		AdRequest request = new AdRequest.Builder ().
			AddTestDevice ("YOUR_TEST_DEVICE_ID").
				Build ();

		bannerView.LoadAd (request);
	}

	void requestRectangle ()
	{
		string adUnitId = "ca-app-pub-0000000000000000/1111111111";

		rectangleView = new BannerView (adUnitId, AdSize.MediumRectangle, AdPosition.Center);

		AdRequest request = new AdRequest.Builder ().
			AddTestDevice ("YOUR_TEST_DEVICE_ID").
				Build ();

		rectangleView.LoadAd (request);

		// The rectangle loads in advance while hidden, so RectanShowHide(0) can show it later
		// without making a new request.
		rectangleView.Hide ();
	}


	public void RequestInterstitial()
	{
		string adUnitId = "ca-app-pub-0000000000000000/2222222222";

		//フルスクリを作成
		interstitial = new InterstitialAd(adUnitId);
		
		AdRequest request = new AdRequest.Builder()
			.AddTestDevice("YOUR_TEST_DEVICE_ID")
				.Build();
		
		// The handlers are attached before LoadAd, so a failure that arrives quickly still leads
		// to the retry.
		interstitial.OnAdFailedToLoad += HandleInterstitialFailedToLoad;		
		interstitial.OnAdClosed += HandleInterstitialClosed;		
		interstitial.OnAdLeavingApplication += HandleInterstitialLeftApplication;
		
		interstitial.LoadAd(request);
	}

	void HandleInterstitialClosed(object sender, System.EventArgs args)
	{


		if (interstitial != null)
		{
		interstitial.Destroy();
		}

		//このふるスクリクラスがもう一度フルスクリ広告が呼び出されるように貯めて置ける広告の数だけるメソッドを呼び出す
		//イベントドリクン型
		RequestInterstitial ();
	}

	void HandleInterstitialFailedToLoad(object sender, System.EventArgs args)
	{
	
		if (interstitial != null) {
			interstitial.Destroy ();
		}

		RequestInterstitial ();
	}

	void HandleInterstitialLeftApplication(object sender, System.EventArgs args)
	{


		if (interstitial != null) {
			interstitial.Destroy ();
		}

		RequestInterstitial ();
	}
	
	//これを呼び出して、フルスクリを表示します

	public void InsteShow()
	{
		// When the ad is not loaded yet, this call does nothing and does not queue a later show.
		if (interstitial.IsLoaded ()) {
			interstitial.Show ();
		}
	}

	//バナーオブジェクトを呼び出して、動作をさせる
	public void BannerShowHide(int key)
	{

		// Key 0 shows the banner and any other value hides it: StageSelect passes 0 and
		// CountManager passes 1.
		if (key == 0) {
			bannerView.Show () ;
		} 

		else {
			bannerView.Hide () ;
		}
	}

	public void RectanShowHide(int key)
	{

		if (key == 0) {
			rectangleView.Show () ;
		} 

		else {
			rectangleView.Hide () ;
		}
	}

}
