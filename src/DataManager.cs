/*
 * Keeps the player's currencies, items, owned balls and passes in a persistent singleton, and runs
 * the ads, analytics, push, purchase and remote-config plumbing around them. Startup is chained:
 * Awake fixes the day keys, InitHelper's callback starts a coroutine that initialises purchases,
 * then InitConfig, InitAds and LoadUserData, and only then looks up SharedData. Player data is one
 * slash-separated string: SaveUserData writes it to PlayerPrefs, SaveUserAllDataCloud adds a G
 * stage-score segment for the cloud, and ParseUserData reads either form back. DoIncome and
 * DoExpense change a counter and then save both copies, so they need SharedDataScript set first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GoogleMobileAds.Api;
using GoogleMobileAds.Api.Mediation.AppLovin;
using UnityEngine;
using UnityEngine.Purchasing;

public class DataManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; other scripts reach this object through it, and DontDestroyOnLoad keeps
    /// it across scene loads.
    /// </summary>
    public static DataManager Instance;
    private SharedData SharedDataScript;
    public int StageCount = 100;

    /// <summary>
    /// Remote-config values; ad_config_interad is the number of wins between interstitial rolls,
    /// and ad_config_active must be above zero for any banner or interstitial to show.
    /// </summary>
    public int ad_config_moregame;//=0;
    public int ad_config_review;//=0;	
    public int ad_config_interad;//=0;
    public int ad_config_active;
    int stage_ad_rate_clear_size;
    int stage_ad_rate_other_size;
    /// <summary>
    /// Stage/rate tables stored as flat pairs: even index is an inclusive stage bound, odd index
    /// the show percentage; the size fields count used slots, so 20 slots hold at most ten pairs.
    /// </summary>
    long[] stage_ad_rate_clear = new long[20];
    long[] stage_ad_rate_other = new long[20];

    /// <summary>
    /// Push times as HHMM integers (2130 means 21:30); -1 leaves that push unscheduled, which stays
    /// so if the config download fails.
    /// </summary>
    private int push_config_daily = -1;
    private int push_config_return = -1;
    private int push_config_return_day = 4;

    private string URLConfigDev = "https://config.example/BrickBreakerCrash/DEV/config.json";
    private string URLConfigLive = "https://config.example/BrickBreakerCrash/LIVE/config.json";
    private string MGOCloud = "http://game1.example:38003/mgo/login";

    private int win_count_for_interad = 0;
    private int num_passed_days_since_app_install = 0;
    private int view_count_ads_get_ruby = 0;
    private bool ads_remove_pass = false;

    /// <summary>
    /// Raised only by LoadUserData once player data is in memory, whether parsed or defaulted;
    /// InitCompleted exposes it.
    /// </summary>
    private bool init_completed = false;

    // device file
    private int nRuby;
    private int nLightening;
    private int nBallAdd;
    private int nDel1Line;
    private int nLaserGem;
    private int nDefense;
    private ulong bitBalls;
    private int useBallIndex;
    private int nClassicBestScore;
    private int bitEtcPass;
    /// <summary>
    /// The first ten characters of today's date string, used as the day key for the daily ad cap,
    /// attendance reward and cloud-restore checks.
    /// </summary>
    private string strDateOnly;

    /// <summary>
    /// Handed to the ads helper in InitAds before any ad unit is created.
    /// </summary>
    private List<string> _testDevices = new List<string>()
    {
        "36F929015E67D5FD8A01ED332AFADF13", "39859f7f7346faa9084aa4d3277e270c", "E8A0AF15C297154327D9D570CAE48CE8", "ED406971308E57AA584F0C059FCC7AC8", 
        "4D1CD592BC4903ED5EE191C5D218FD05", "E1C15D077DE19B7F17AC2E000F699AD2", "d395ef1398a4c2824f01c083987ce97a", "9a016198301cb97f11ff877aea39f82d", "97471de1c1be02d8ca729da613fe0d96",
        "570ac4c02387e67fcca3db4edbcc6d1d", "9139008f2b1e56649ba8163d9064cf9e", "806957A697CDB86752D86CE95771E385", "89239F849681F406DB2B574D1746F307", 
        "1c2666d55e9f7f04f07a358f95b23652", "4e2d690c7950321e37e073071bbbbc13", "6EFC15EB6CCE9181781566701C2D095C", "122364D719F5C3E3C7ADB084D9172B13",
        "029de77a160ea234df3818690beafccb", "faedbc08bdb0ca8d3073c7cddbf14f70", "342bac296ad33beb9893875caa6dfc89", "a1a5531fb93cefb76c2371919938ad59", 
        "c660e1942805464ea4b13cbdd3ef0198", "4b65927ebb84dd5b067047bb12910888", "628BE911AA86C4BB76827EA8788BFFBA", "805E09979DE84B4C86C0F052A582DCC8",
        "6EE27053D3DA8ECE709579AC5BD80304", "7C94A865A1B14B64B4ADAF4B83E3E324", "F9B226B11CB488258713ED76E7BABEB0", "2DC05D981DEF47FDFB90E0BBCEF3F77E", 
        "D293426FDABCC665B673E06B15C1CB20", "130E64CB97C6CE51D9220E6FEBFFEAA2", "0ec6537af1d15fc6b8d91e05ed3d9cdf", "fe1207b79735f54f628ed5b32bcf705b",
        "EBBF7F05A18A7D28DBEA729E07DE2F45"
    };

    // Awake is called when the script instance is being loaded.
    void Awake()
    {
	// Set before anything else so other objects' Awake or Start can already use Instance.
	Instance = this;
	
	DontDestroyOnLoad(this);
	// Runs here so strDateOnly is ready before any daily check or LoadUserData reads it.
	ReadPassedDaysSinceAppInstall();
    }

	/// <summary>
	/// Stores the install day on first run and derives whole days since then; also restores today's
	/// rewarded-ad count from a "day:count" string, resetting it to zero when the stored day is not
	/// today.
	/// </summary>
	void ReadPassedDaysSinceAppInstall() {
		DateTime todayDate = DateTime.Today;
		string strTodayDate = todayDate.ToString();
		string appInstallDate = PlayerPrefs.GetString("AppInstallDate", String.Empty);
		
		if (String.IsNullOrEmpty(appInstallDate)) {
			PlayerPrefs.SetString("AppInstallDate", strTodayDate);
			num_passed_days_since_app_install = 0;
		} else {
			// Subtracting two midnight values gives whole days, so installing yesterday yields 1
			// and the same day yields 0.
			DateTime oldDate = DateTime.Parse(appInstallDate);
			num_passed_days_since_app_install = (int)(todayDate - oldDate).TotalDays;
		}
		
		//영상보고 루비 받은 횟수
		strDateOnly = strTodayDate.Substring(0, 10);
		string strDateViewCount = PlayerPrefs.GetString("DateAdsViewCount", String.Empty);
		if (String.IsNullOrEmpty(strDateViewCount) == true) {
			string strValue = strDateOnly + ":" + 0;
			PlayerPrefs.SetString("DateAdsViewCount", strValue);
			view_count_ads_get_ruby = 0;
		} else {
			// words[0] is the stored day and words[1] the count, as written by
			// IncViewCountAdsGetRuby.
			string[] words = strDateViewCount.Split(':');
			
			if (strDateOnly.Equals(words[0])) {
				view_count_ads_get_ruby = int.Parse(words[1]);
			} else {
				string strValue = strDateOnly + ":" + 0;
				PlayerPrefs.SetString("DateAdsViewCount", strValue);
				view_count_ads_get_ruby = 0;
			}
		}
	}

	/// <summary>
	/// True only when LoadUserData restored cloud data on the current day key.
	/// </summary>
	public bool IsCloudDataRestoredToday() {
		string cloudRestoreDate = PlayerPrefs.GetString("CloudDataRestoreDate", String.Empty);
		if (!String.IsNullOrEmpty(cloudRestoreDate) && cloudRestoreDate.Equals(strDateOnly)) {
			return true;
		} else {
			return false;
		}
	}
	
	/// <summary>
	/// Caps ruby-for-ad views at ten per day: the eleventh call returns false and leaves the count
	/// and PlayerPrefs unchanged.
	/// </summary>
	public bool IncViewCountAdsGetRuby() {
		if (view_count_ads_get_ruby >= 10) {
			return false;
		}
		
		view_count_ads_get_ruby++;
		
		string strValue = strDateOnly + ":" + view_count_ads_get_ruby;
		PlayerPrefs.SetString("DateAdsViewCount", strValue);
		return true;
	}
	
    // 출석
	public bool IsTodayGetAttendAdsReward() {
		string attendAdsRewardDate = PlayerPrefs.GetString("DateAttendAdsReward", String.Empty);
		if (String.IsNullOrEmpty(attendAdsRewardDate) == true) {
			return false;
		} else {
			if (strDateOnly.Equals(attendAdsRewardDate)) {
				return true;
			} else {
				return false;
			}
		}
	}
	
	public void TodayGetAttendAdsReward() {
		PlayerPrefs.SetString("DateAttendAdsReward", strDateOnly);
	}
		
	public int GetViewCountAdsGetRuby() {
		return view_count_ads_get_ruby;
	}
	
	public bool HasAdsRemovePass()
	{
		return ads_remove_pass;
	}
	
	public int GetPassedDaysSinceAppInstall()
	{
		return num_passed_days_since_app_install;
	}

	/// <summary>
	/// Each overload sends the same event to both FB_ and FA_ channels of the helper.
	/// </summary>
	public void LogEvent(string _eventName)
	{
		TORREREN_AppHelper.Instance.FB_LogEvent(_eventName);
		TORREREN_AppHelper.Instance.FA_LogEvent(_eventName);
	}
	
	public void LogEvent(string _eventName, string _paramKey, string _paramValue)
	{
		TORREREN_AppHelper.Instance.FB_LogEvent(_eventName, _paramKey, _paramValue);
		TORREREN_AppHelper.Instance.FA_LogEvent(_eventName, _paramKey, _paramValue);
	}

	public void LogEvent(string _eventName, string _paramKey, int _paramValue)
	{
		TORREREN_AppHelper.Instance.FB_LogEvent(_eventName, _paramKey, _paramValue);
		TORREREN_AppHelper.Instance.FA_LogEvent(_eventName, _paramKey, _paramValue);
	}

	public void InitHelper()
	{
        // Everything else in startup hangs off this completion callback, so nothing below runs
        // until the helper reports ready.
        TORREREN_AppHelper.Instance.InitHelper("YOUR_HELPER_APP_ID", () =>
	    {
	        Debug.Log("TORREREN_Helper Init Complete!");
	
            TORREREN_AppHelper.Instance.AppsFlyer_SendInfo("YOUR_APPSFLYER_DEV_KEY", "YOUR_APPLE_APP_ID", "com.obberex.swipe.brick.breaker.crash");

            TORREREN_AppHelper.Instance.FB_Init();
	        TORREREN_AppHelper.Instance.FA_Init();
	        TORREREN_AppHelper.Instance.Init_LocalPushUse();
			
			// The coroutine continues startup half a second later rather than inside the callback.
			StartCoroutine(CoProcessInitFBEvent());
	    });
	}

	private IEnumerator CoProcessInitFBEvent() {
		yield return new WaitForSeconds(.5f);
		
		// The PlayerPrefs flag makes the first-open events fire once per install, while App_Open
		// fires on every launch.
		if (PlayerPrefs.GetInt("AppOpenFirst", 0) == 0) {
			PlayerPrefs.SetInt("AppOpenFirst", 1);
			LogEvent("App_Open_First");
			DoAppsFlyerTrackRichEvent("first_open", String.Empty);
		}
		LogEvent("App_Open");

		if (PlayerPrefs.GetInt("LogoFirst", 0) == 0) {
			PlayerPrefs.SetInt("LogoFirst", 1);
			LogEvent("Logo_First");
			DoAppsFlyerTrackRichEvent("first_splash", String.Empty);
		}
		LogEvent("Logo");
		
		// Every listed product id is registered with true; Check_UnFinishedPurchase receives any
		// purchase left pending from an earlier session.
		Dictionary<string, bool> iap_products = new Dictionary<string, bool>();
		iap_products.Add("brick3.ruby_1.aos", true);
		iap_products.Add("brick3.ruby_2.aos", true);
		iap_products.Add("brick3.ruby_3.aos", true);
		iap_products.Add("brick3.ruby_4.aos", true);
		iap_products.Add("brick3.ruby_5.aos", true);
		iap_products.Add("brick3.ruby_6.aos", true);

		iap_products.Add("brick3.set_1.aos", true);
		iap_products.Add("brick3.set_2.aos", true);
		iap_products.Add("brick3.aim_1.aos", true);
		iap_products.Add("brick3.add_1.aos", true);

		TORREREN_AppHelper.Instance.IAP_Init(iap_products, Check_UnFinishedPurchase);

	    InitConfig();
		InitAds();
		LoadUserData();
        // SharedDataScript is assigned only after LoadUserData, so DoIncome and DoExpense fail
        // with a null reference if called before this coroutine finishes.
        SharedDataScript = GameObject.Find("SharedData").GetComponent<SharedData>();
	}

    /// <summary>
    /// Seconds from now until to_hour:to_min, where to_hour may exceed 23 to reach later days.
    /// First rounds up to the next whole minute, then borrows an hour if the minute would go
    /// negative. Example: now 14:30:20, target 33:00 (09:00 tomorrow): diff 40, minute 31; 31 &gt;
    /// 0 so minute -29, hour 15; 40 + 29*60 + 18*3600 = 66580 s.
    /// </summary>
    int CalcDiffSeconds(int now_hour, int now_min, int now_sec, int to_hour, int to_min)
    {
        int diff = 0;
        if (now_sec != 0)
        {
            diff = 60 - now_sec;
            now_min = now_min + 1;
            if (now_min == 60)
            {
                now_min = 0;
                now_hour = now_hour + 1;
            }
        }
        if (now_min > to_min)
        {
            now_min = now_min - 60;
            now_hour = now_hour + 1;
        }
        diff += (to_min - now_min) * 60 + (to_hour - now_hour) * 3600;
        return diff;
    }

    /// <summary>
    /// Cancels every pending local push and reschedules from config; called only after a successful
    /// config download.
    /// </summary>
    void SetLocalPush()
    {
        TORREREN_AppHelper.Instance.LocalPushCalcelAll();

        DateTime date = DateTime.Now;
        Debug.Log("@@@ now) " + date.Hour + ":" + date.Minute + ":" + date.Second);
        if (push_config_daily > -1)
        {
            int hour = push_config_daily / 100;
            int minute = push_config_daily % 100;
            Debug.Log("@@@ daily push) " + hour + ":" + minute);
            // Hours up to 24 are accepted, with 24 treated as midnight.
            if (hour < 25 && minute < 60)
            {
                int sec = 0;
                hour = hour == 24 ? 0 : hour;
                // Adding 24 always targets the next day's time, even when today's time is still
                // ahead.
                sec = CalcDiffSeconds(date.Hour, date.Minute, date.Second, hour + 24, minute);
                Debug.Log("daily push sec:" + sec);
                TORREREN_AppHelper.Instance.LocalPushSend(sec, 11, "Today's free reward!", "");
            }
        }

        if (push_config_return > -1)
        {
            int hour = push_config_return / 100;
            int minute = push_config_return % 100;
            Debug.Log("@@@ return push) " + hour + ":" + minute);
            if (hour < 25 && minute < 60)
            {
                int sec = 0;
                hour = hour == 24 ? 0 : hour;
                // The return push is placed push_config_return_day days ahead at the configured
                // time; 11 and 33 are the two push ids.
                sec = CalcDiffSeconds(date.Hour, date.Minute, date.Second, hour + 24 * push_config_return_day, minute);
                Debug.Log("return push sec:" + sec);
                TORREREN_AppHelper.Instance.LocalPushSend(sec, 33, "Play Brick Breaker Crash!", "");
            }
        }
    }

    public bool InitCompleted()
	{
		return init_completed;
	}

	public void IOS_Restore_NonConsumable()
	{
	}

	/// <summary>
	/// Completes any purchase that was left open, so the store stops redelivering it; ignored
	/// unless the result is OK and a product is present.
	/// </summary>
	void Check_UnFinishedPurchase(TORREREN_AppHelper.PurchaseResult _ckResult, Product _UnFinish)
	{
		if (_ckResult == TORREREN_AppHelper.PurchaseResult.OK && _UnFinish != null)
		{
			string unfinProduct = _UnFinish.definition.id;
	        Debug.Log("unfinished purchase. product:" + unfinProduct);
			TORREREN_AppHelper.Instance.IAP_FinishPurchase(unfinProduct);
		}
	}

	/// <summary>
	/// On OK the purchase is finished using the id the store returned; onComplete gets every
	/// result, success or not, so callers grant goods themselves.
	/// </summary>
	public void BuyItem(string productID, Action<TORREREN_AppHelper.PurchaseResult> onComplete)
	{
		TORREREN_AppHelper.Instance.IAP_BuyProductID(productID, delegate(TORREREN_AppHelper.PurchaseResult _iapResult, Product _data)
		{
			if (_iapResult == TORREREN_AppHelper.PurchaseResult.OK)
			{
				string productKey = _data.definition.id;
				TORREREN_AppHelper.Instance.IAP_FinishPurchase(productKey);
				Debug.Log("buy result ok. product:" + productID);
			}
			else if (_iapResult == TORREREN_AppHelper.PurchaseResult.Cancel ||
					 _iapResult == TORREREN_AppHelper.PurchaseResult.Failed ||
					 _iapResult == TORREREN_AppHelper.PurchaseResult.SignatureInvalid ||
					 _iapResult == TORREREN_AppHelper.PurchaseResult.NotInitialized)
			{
			}
			
			onComplete(_iapResult);
		});
	}

	public void InitConfig()
	{
		// Zeroed first so no banner or interstitial shows until the config answer arrives.
		ad_config_active = 0;
		TORREREN_AppHelper.Instance.NetRequestUrl(URLConfigLive, null, (bool _result, object _data) =>
		{
			if (_result == false)
			{
				// On failure the local defaults give one pair per table, stage 99999 at rate 100,
				// so every stage rolls at 100 percent.
				TORREREN_AppHelper.Instance.NetRequestRetry(false);
				ad_config_moregame = 3;
				ad_config_review = 5;
				ad_config_interad = 3;
				ad_config_active = 1;
				stage_ad_rate_clear[0] = 99999;
				stage_ad_rate_clear[1] = 100;
				stage_ad_rate_other[0] = 99999;
				stage_ad_rate_other[1] = 100;
				stage_ad_rate_clear_size = 2;
				stage_ad_rate_other_size = 2;
				LogEvent("DownloadJson", "Success", "False");
			}
			else
			{
				Dictionary<string, object> root = _data as Dictionary<string, object>;
				// Values go through string.Format so any numeric type the JSON parser returns can
				// be parsed as int; a missing key throws here and later fields stay unset.
				ad_config_moregame = int.Parse(string.Format("{0}", root["moregame"]));
				ad_config_review = int.Parse(string.Format("{0}", root["Review"]));
				ad_config_interad = int.Parse(string.Format("{0}", root["interad"]));
				ad_config_active = int.Parse(string.Format("{0}", root["ad_active"]));
				push_config_daily = int.Parse(string.Format("{0}", root["push_daily"]));
				push_config_return = int.Parse(string.Format("{0}", root["push_return"]));
				push_config_return_day = int.Parse(string.Format("{0}", root["push_return_days"]));
				string platform = ((Application.platform == RuntimePlatform.IPhonePlayer) ? "iOS" : "AOS");
				// Per-platform section: iPhone builds read "iOS", all others "AOS".
				Dictionary<string, object> ad_info = root[platform] as Dictionary<string, object>;
				int suc_idx = 0;
				int fail_idx = 0;
				// Entries are appended in dictionary iteration order, and InterAdsRateByStage uses
				// the first bound that fits, so the pairs must arrive in ascending stage order.
				foreach (KeyValuePair<string, object> kv in ad_info)
				{
					List<object> suc = kv.Value as List<object>;
					if (kv.Key.Contains("suc"))
					{
						// Each entry is a list whose index 1 is the stage bound and index 2 the
						// rate; the cast requires the parser to yield long values.
						long stage = (long)suc[1];
						long rate = (long)suc[2];
						stage_ad_rate_clear[suc_idx++] = stage;
						stage_ad_rate_clear[suc_idx++] = rate;
						Debug.Log("config ad suc) stage:" + stage + ", rate:" + rate);
					}
					else if (kv.Key.Contains("fail"))
					{
						long stage = (long)suc[1];
						long rate = (long)suc[2];
						stage_ad_rate_other[fail_idx++] = stage;
						stage_ad_rate_other[fail_idx++] = rate;
						Debug.Log("config ad fail) stage:" + stage + ", rate:" + rate);
					}
				}
				stage_ad_rate_clear_size = suc_idx;
				stage_ad_rate_other_size = fail_idx;
				Debug.Log("config ad size) suc:" + suc_idx + ", fail:" + fail_idx);
                SetLocalPush();
                LogEvent("DownloadJson", "Success", "True");
			}
		});
	}

//-------------------------------------------------------------------

	public void InitAds()
	{
		// Test device ids must be registered before the ad units below are initialised.
		TORREREN_AppHelper.Instance.Add_AdsTestDeviceIDs(_testDevices);

		// Three banners are created: a bottom smart banner, a top medium rectangle and a top smart
		// banner, each driven by its own Show/Hide pair.
		TORREREN_AppHelper.Instance.Init_AdMobBannerAds(
			"ca-app-pub-XXXXXXXXXXXXXXXX/BANNER_UNIT_1", 
			"ca-app-pub-XXXXXXXXXXXXXXXX/BANNER_UNIT_2",
			AdSize.SmartBanner, AdPosition.Bottom);

		TORREREN_AppHelper.Instance.Init_AdMobBannerAds2(
			"ca-app-pub-XXXXXXXXXXXXXXXX/BANNER_UNIT_1", 
			"ca-app-pub-XXXXXXXXXXXXXXXX/BANNER_UNIT_2",
			AdSize.MediumRectangle, AdPosition.Top);

		TORREREN_AppHelper.Instance.Init_AdMobBannerAds3(
			"ca-app-pub-XXXXXXXXXXXXXXXX/BANNER_UNIT_1", 
			"ca-app-pub-XXXXXXXXXXXXXXXX/BANNER_UNIT_2",
			AdSize.SmartBanner, AdPosition.Top);

			TORREREN_AppHelper.Instance.Init_AdMobRewardAds(
				"ca-app-pub-XXXXXXXXXXXXXXXX/REWARD_UNIT_1",
				"ca-app-pub-XXXXXXXXXXXXXXXX/REWARD_UNIT_2");

			TORREREN_AppHelper.Instance.Init_AdMobInterstitialAds(
				"ca-app-pub-XXXXXXXXXXXXXXXX/INTERSTITIAL_UNIT_1",
				"ca-app-pub-XXXXXXXXXXXXXXXX/INTERSTITIAL_UNIT_2");

		// AppLovin 미디에이션 초기화
		AppLovin.Initialize ();
				
		if (Variables.m_IsDebug) {
			Debug.Log("Init AD!!!!!!");
		}
	}

	/// <summary>
	/// If the banner is not loaded yet, retries once per second until it is; nothing shows while
	/// ad_config_active is zero.
	/// </summary>
	public void ShowBannerAdsBottom()
	{
		if (ad_config_active > 0)
		{
			if (TORREREN_AppHelper.Instance.isBannerLoaded == true)
			{
				TORREREN_AppHelper.Instance.SetVisibleBannerAds(true);
			}
			else
			{
				Invoke("ShowBannerAdsBottom", 1);
			}
		}
	}

	public void HideBannerAdsBottom()
	{
		// Cancelling the pending retry stops a later load from re-showing a banner the caller just
		// hid.
		CancelInvoke("ShowBannerAdsBottom");
		TORREREN_AppHelper.Instance.SetVisibleBannerAds(false);
	}

	public void ShowBannerAdsTop()
	{
		if (ad_config_active > 0)
		{
			if (TORREREN_AppHelper.Instance.isBannerLoaded2 == true)
			{
				TORREREN_AppHelper.Instance.SetVisibleBannerAds2(true);
			}
			else
			{
				Invoke("ShowBannerAdsTop", 1);
			}
		}
	}

	public void HideBannerAdsTop()
	{
		CancelInvoke("ShowBannerAdsTop");
		TORREREN_AppHelper.Instance.SetVisibleBannerAds2(false);
	}

	public void ShowBannerAdsTop2()
	{
		if (ad_config_active > 0)
		{
			if (TORREREN_AppHelper.Instance.isBannerLoaded3 == true)
			{
				TORREREN_AppHelper.Instance.SetVisibleBannerAds3(true);
			}
			else
			{
				Invoke("ShowBannerAdsTop2", 1);
			}
		}
	}

	public void HideBannerAdsTop2()
	{
		CancelInvoke("ShowBannerAdsTop2");
		TORREREN_AppHelper.Instance.SetVisibleBannerAds3(false);
	}

	/// <summary>
	/// Uses the non-clear stage table; Random.Range with ints gives 1 to 99, so a rate of 100
	/// always shows and 0 never does.
	/// </summary>
	public void ShowInterstitialAds(int nStage)
	{
		if (ad_config_active > 0)
		{
			if (TORREREN_AppHelper.Instance.isViewInterAdsAble == true)
			{
				int rand = UnityEngine.Random.Range(1, 100);
				long benchMark = InterAdsRateByStage(nStage, false);
				if (rand <= benchMark)
				{
					TORREREN_AppHelper.Instance.ShowInterAds();
					LogEvent("Result_AD_Complete");
					DoAppsFlyerTrackRichEvent("Result_Ads_Complete", String.Empty);
				}
			}
		}
	}

	/// <summary>
	/// Only every ad_config_interad-th win rolls for an ad, using the clear table. With a value of
	/// 3, wins one and two do nothing and the third resets the counter and rolls; the reset happens
	/// whether or not an ad is shown.
	/// </summary>
	public void IncWinCountShowInterAds(int nStage)
	{
		win_count_for_interad++;
		if (win_count_for_interad == ad_config_interad)
		{
			win_count_for_interad = 0;
			if (ad_config_active > 0)
			{
				if (TORREREN_AppHelper.Instance.isViewInterAdsAble == true)
				{
					int rand = UnityEngine.Random.Range(1, 100);
					long benchMark = InterAdsRateByStage(nStage, true);
					if (rand <= benchMark)
					{
						TORREREN_AppHelper.Instance.ShowInterAds();
						LogEvent("Result_AD_Complete");
						DoAppsFlyerTrackRichEvent("Result_Ads_Complete", String.Empty);
					}
				}
			}
		}
	}

	public void ResetWinCount()
	{
		win_count_for_interad = 0;
	}

	/// <summary>
	/// Returns the rate of the first pair whose bound is at least nStage, else 100. Example table
	/// 10,0,50,30: stage 5 gives 0, stage 25 gives 30, stage 60 gives 100.
	/// </summary>
	long InterAdsRateByStage(int nStage, bool bClear)
	{
		if (bClear)
		{
			for (int i = 0; i < stage_ad_rate_clear_size; i+=2)
			{
				if (nStage <= stage_ad_rate_clear[i])
				{
					return stage_ad_rate_clear[i + 1];
				}
			}
			return 100;
		}
		else
		{
			for (int i = 0; i < stage_ad_rate_other_size; i += 2)
			{
				if (nStage <= stage_ad_rate_other[i])
				{
					return stage_ad_rate_other[i + 1];
				}
			}
			return 100;
		}
	}

	void OnApplicationQuit()
	{
		GC.Collect();
		Resources.UnloadUnusedAssets();
		Application.CancelQuit();
		// Prefs are flushed before the process is killed on the next line, which ends the app at
		// once.
		PlayerPrefs.Save();

		System.Diagnostics.Process.GetCurrentProcess().Kill();
	}

	/// <summary>
	/// Starts true on each launch; nothing here persists it.
	/// </summary>
	bool EnterLobbyFirst = true;
	public void SetEnterLobbyFirst(bool enterLobbyFirst)
	{
		EnterLobbyFirst = enterLobbyFirst;
	}

	public bool IsEnterLobbyFirst()
	{
		return EnterLobbyFirst;
	}
	
	/// <summary>
	/// Cloud form of the data: the local string plus a G segment with the stage scores; the result
	/// is only logged.
	/// </summary>
	public void SaveUserAllDataCloud(string _strStageScores) {
		string strData = string.Format("C{0}/B{1}U{2}/E{3}/S{4}/L{5}A{6}D{7}R{8}F{9}/G{10}", 
			nRuby, bitBalls, useBallIndex, bitEtcPass, nClassicBestScore, nLightening, nBallAdd, nDel1Line, nLaserGem, nDefense, _strStageScores);
		TORREREN_AppHelper.Instance.SaveGameDataCloud(strData, (bool _result) =>
		{
			Debug.Log("cloud save result:" + _result);
		});
	}

	public void SaveUserData() {
		// Layout read back by ParseUserData: segments split on '/', each tagged by its first
		// letter, with B/U and L/A/D/R/F sharing one segment each.
		string strData = string.Format("C{0}/B{1}U{2}/E{3}/S{4}/L{5}A{6}D{7}R{8}F{9}", 
			nRuby, bitBalls, useBallIndex, bitEtcPass, nClassicBestScore, nLightening, nBallAdd, nDel1Line, nLaserGem, nDefense);
		PlayerPrefs.SetString("UserData", strData);
	}

	/// <summary>
	/// New-player state: ball 3 owned (bit 4 = 2^(3-1)) and selected, three of each item, no
	/// rubies; saved locally and to the cloud with no stage scores.
	/// </summary>
	void GiveDefaultGoodsAndSave() {
		nRuby = 0;
		bitBalls = 4; useBallIndex = 3;
		bitEtcPass = 0;
		nClassicBestScore = 0;
		nLightening = 3; nBallAdd = 3;
		nDel1Line = 3; nLaserGem = 3; nDefense = 3;
		SaveUserData();
		SaveUserAllDataCloud(String.Empty);
	}
	
	void ParseUserDataCube(string data_str_cube) {
		nRuby = int.Parse(data_str_cube.Substring(1));
	}
	
	/// <summary>
	/// Splitting "B4U3" on B and U gives "", "4", "3", so words[1] is the ball bits and words[2]
	/// the selected ball.
	/// </summary>
	void ParseUserDataBall(string data_str_ball) {
		char[] delimiterChars = {'B', 'U'};
		string[] words = data_str_ball.Split(delimiterChars);
		bitBalls = ulong.Parse(words[1]);
		useBallIndex = int.Parse(words[2]);
		// No owned balls would leave nothing to select, so the default ball 3 is restored.
		if (bitBalls == 0) {
			bitBalls = 4;
			useBallIndex = 3;
		}
	}
	
	void ParseUserDataEtcPass(string data_str_etcpass) {
		bitEtcPass = int.Parse(data_str_etcpass.Substring(1));
		// The bit worth 2 marks the ads-remove pass, the same test DoIncome uses.
		ads_remove_pass = ((bitEtcPass & 2) == 2);
	}
	
	void ParseUserDataClassicBestScore(string data_str_CBScore) {
		nClassicBestScore = int.Parse(data_str_CBScore.Substring(1));
	}
	
	/// <summary>
	/// "L3A3D3R3F3" splits into an empty first word and five counts in the order lightening,
	/// add-ball, delete-line, laser gem, defense.
	/// </summary>
	void ParseUserDataItems(string data_str_items) {
		char[] delimiterChars = {'L', 'A', 'D', 'R', 'F'};
		string[] words = data_str_items.Split(delimiterChars);
		nLightening = int.Parse(words[1]);
		nBallAdd = int.Parse(words[2]);
		nDel1Line = int.Parse(words[3]);
		nLaserGem = int.Parse(words[4]);
		nDefense = int.Parse(words[5]);
	}

	/// <summary>
	/// Dispatches each segment by its first letter; unknown letters are skipped, and a G segment is
	/// handed to SharedData as stage scores. The return value is always 0.
	/// </summary>
	int ParseUserData(string row_data) {
		string[] words = row_data.Split('/');
		
		for (int i = 0; i < words.Length; i++)
		{
			char type_char = words[i][0];
		    switch (type_char)
			{
			    case 'C':
			        ParseUserDataCube(words[i]);
					break;
			    case 'B':
			        ParseUserDataBall(words[i]);
			        break;
			    case 'E':
			        ParseUserDataEtcPass(words[i]);
					break;
			    case 'S':
			        ParseUserDataClassicBestScore(words[i]);
			        break;
			    case 'L':
			        ParseUserDataItems(words[i]);
					break;
			    case 'G':
			        GameObject.Find("SharedData").GetComponent<SharedData>().ParseStageScoresString(words[i].Substring(1));
					break;
			    default:
					break;
			}
		}
		
		return 0;
	}
	
	/// <summary>
	/// Local data is preferred; with none, the cloud is tried when online. Data not starting with
	/// 'C' is treated as an older format and replaced with defaults. Every path ends by setting
	/// init_completed, the cloud path only inside its callback.
	/// </summary>
	public void LoadUserData() {
		string row_data = PlayerPrefs.GetString("UserData", String.Empty);
		if (String.IsNullOrEmpty(row_data))
		{
			//cloud data
			if (Application.internetReachability == NetworkReachability.NotReachable) 
			{
				GiveDefaultGoodsAndSave();
				
				init_completed = true;
				
				Debug.Log("app install 1st play, give default ruby:" + nRuby + ", lightening:" + nLightening + ", balladd:" + nBallAdd + ", bitBall:" + bitBalls + ", use:" + useBallIndex + ", c_best:" + nClassicBestScore);
				Debug.Log("app install 1st play, give default del1:" + nDel1Line + ", lasergem:" + nLaserGem + ", defense:" + nDefense + ", bitEtc:" + bitEtcPass);
				return;
			}
			
			Debug.Log("device data load failed, trying to load from cloud...");
			TORREREN_AppHelper.Instance.LoadGameDataCloud((bool _result, string _data) =>
			{
				// Cloud data is used only on non-iPhone platforms and only when the load succeeded
				// with a non-empty string; otherwise defaults are given.
				if (Application.platform != RuntimePlatform.IPhonePlayer && _result && !string.IsNullOrEmpty(_data))
				{
					if (_data[0] != 'C')
					{
						Debug.Log("cloud data is old format. give default to " + TORREREN_AppHelper.Instance.TORREREN_UserID);
						GiveDefaultGoodsAndSave();
						init_completed = true;
					}
					else
					{
						// Records the restore day read by IsCloudDataRestoredToday.
						PlayerPrefs.SetString("CloudDataRestoreDate", strDateOnly);

						ParseUserData(_data);
						// Writes the restored values back locally so the next launch takes the
						// local path.
						SaveUserData();
						init_completed = true;
						
						Debug.Log("cloud load ok, ruby:" + nRuby + ", lightening:" + nLightening + ", balladd:" + nBallAdd + ", bitBall:" + bitBalls + ", use:" + useBallIndex + ", c_best:" + nClassicBestScore);
						Debug.Log("cloud load ok, del1:" + nDel1Line + ", lasergem:" + nLaserGem + ", defense:" + nDefense + ", bitEtc:" + bitEtcPass);
					}
				}
				else
				{
				    GiveDefaultGoodsAndSave();
					init_completed = true;
					
					Debug.Log("cloud load failed, give default ruby:" + nRuby + ", lightening:" + nLightening + ", balladd:" + nBallAdd + ", bitBall:" + bitBalls + ", use:" + useBallIndex + ", c_best:" + nClassicBestScore);
					Debug.Log("cloud load failed, give default del1:" + nDel1Line + ", lasergem:" + nLaserGem + ", defense:" + nDefense + ", bitEtc:" + bitEtcPass);
				}
			});
		}
		else
		{
			if (row_data[0] != 'C')
			{
				Debug.Log("device data is old format. give default to " + TORREREN_AppHelper.Instance.TORREREN_UserID);
				GiveDefaultGoodsAndSave();
				init_completed = true;
			}
			else
			{
				ParseUserData(row_data);
				init_completed = true;
				
				Debug.Log("device data load ok, ruby:" + nRuby + ", lightening:" + nLightening + ", balladd:" + nBallAdd + ", bitBall:" + bitBalls + ", use:" + useBallIndex + ", c_best:" + nClassicBestScore);
				Debug.Log("device data load ok, del1:" + nDel1Line + ", lasergem:" + nLaserGem + ", defense:" + nDefense + ", bitEtc:" + bitEtcPass);
			}
		}
	}
	
	// type : income or expense, item : type of item, amount : amount of items
	public int DoIncome(IncomeType _type, ItemType _item, int _amount) {
		int ret_amount = 0;
		Debug.Log("DoIncome: type:" + _type + ", item:" + _item + " * " + _amount);
	    if (_item == ItemType.Ruby)
		{
			ret_amount = nRuby = (nRuby + _amount);
		}
		else if (_item == ItemType.Lightening)
		{
			ret_amount = nLightening = (nLightening + _amount);
		}
		else if (_item == ItemType.AddBalls)
		{
			ret_amount = nBallAdd = (nBallAdd + _amount);
		}
		else if (_item == ItemType.Del1Line)
		{
			ret_amount = nDel1Line = (nDel1Line + _amount);
		}
		else if (_item == ItemType.LaserGem)
		{
			ret_amount = nLaserGem = (nLaserGem + _amount);
		}
		else if (_item == ItemType.Defense)
		{
			ret_amount = nDefense = (nDefense + _amount);
		}
		else if (_item == ItemType.Ball)
		{
			// Example: amount 5 gives bit 16; owning a ball again leaves the bits unchanged.
			float pow = Mathf.Pow(2, _amount - 1);
			ulong bit = (ulong)pow;
			bitBalls |= bit;
			ret_amount = _amount;
		}
		else
		{
			float pow = Mathf.Pow(2, _amount - 1);
			int bit = (int)pow;
			bitEtcPass |= bit;
			ads_remove_pass = ((bitEtcPass & 2) == 2);
			ret_amount = _amount;
		}
		
		SaveUserData();
		SaveUserAllDataCloud(SharedDataScript.GetStageScoresString ());

		return ret_amount;
	}

	// 0 : ok, -1 : fail type : income or expense, item : type of item, amount : amount of items
	public int DoExpense(ExpenseType _type, ItemType _item, int _amount) {
		Debug.Log("DoExpense: type:" + _type + ", item:" + _item + " * " + _amount);
	    if (_item == ItemType.Ruby)
		{
			if (nRuby < _amount)
			{
				return -1;
			}
			nRuby -= _amount;
		}
		else if (_item == ItemType.Lightening)
		{
			if (nLightening < _amount)
			{
				return -1;
			}
			nLightening -= _amount;
		}
		else if (_item == ItemType.AddBalls)
		{
			if (nBallAdd < _amount)
			{
				return -1;
			}
			nBallAdd -= _amount;
		}
		else if (_item == ItemType.Del1Line)
		{
			if (nDel1Line < _amount)
			{
				return -1;
			}
			nDel1Line -= _amount;
		}
		else if (_item == ItemType.LaserGem)
		{
			if (nLaserGem < _amount)
			{
				return -1;
			}
			nLaserGem -= _amount;
		}
		else if (_item == ItemType.Defense)
		{
			if (nDefense < _amount)
			{
				return -1;
			}
			nDefense -= _amount;
		}
		
		SaveUserData();
		SaveUserAllDataCloud(SharedDataScript.GetStageScoresString ());
		
		return 0;
	}

	public int GetRubyCount()
	{
		return nRuby;
	}

	public int GetLighteningCount()
	{
		return nLightening;
	}

	public int GetBallAddCount()
	{
		return nBallAdd;
	}

	public int GetDel1LineCount()
	{
		return nDel1Line;
	}

	public int GetLaserGemCount()
	{
		return nLaserGem;
	}

	public int GetDefenseCount()
	{
		return nDefense;
	}

	public int GetEtcPass()
	{
		return bitEtcPass;
	}

	public ulong GetBitBalls()
	{
		return bitBalls;
	}		

	public int GetUseBallIndex()
	{
		return useBallIndex;
	}
	/// <summary>
	/// Saves locally only; the cloud copy catches up on the next DoIncome or DoExpense.
	/// </summary>
	public void SetUseBallIndex(int idx)
	{
		useBallIndex = idx;
		SaveUserData();
	}

	public int GetClassicBestScore()
	{
		return nClassicBestScore;
	}
		
	public void SetClassicBestScore(int score)
	{
		nClassicBestScore = score;
		SaveUserData();
	}

	/// <summary>
	/// Sends the event once per install, using the named PlayerPrefs key as the sent flag; returns
	/// whether it fired this time.
	/// </summary>
	public bool AppsFlyerTrackEventOnlyOnce(string strPlayerPrefs, string strEventName) {
		if (PlayerPrefs.GetInt(strPlayerPrefs, 0) == 0) {
			PlayerPrefs.SetInt(strPlayerPrefs, 1);
			DoAppsFlyerTrackRichEvent(strEventName, String.Empty);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Counts rewarded-ad views across sessions and sends milestone events at exactly 1, 5, 10 and
	/// 30 views.
	/// </summary>
	public void AppsFlyerTrackEvent_RewardAdsViewCount() {
		int view_count = PlayerPrefs.GetInt("RewardAdsViewCount", 0);
		view_count++;
		PlayerPrefs.SetInt("RewardAdsViewCount", view_count);
		if (view_count == 1) {
			DoAppsFlyerTrackRichEvent("first_ad", String.Empty);
			Debug.Log("reward ads view count:" + view_count);
		} else if (view_count == 5) {
			DoAppsFlyerTrackRichEvent("ad_bu_light", String.Empty);
			Debug.Log("reward ads view count:" + view_count);
		} else if (view_count == 10) {
			DoAppsFlyerTrackRichEvent("ad_bu_mid", String.Empty);
			Debug.Log("reward ads view count:" + view_count);
		} else if (view_count == 30) {
			DoAppsFlyerTrackRichEvent("ad_bu_heavy", String.Empty);
			Debug.Log("reward ads view count:" + view_count);
		}
	}

	/// <summary>
	/// On install day each of the first ten plays sends a numbered event; on days 1 to 7, 14 and 30
	/// a single per-day event is sent once.
	/// </summary>
	public void AppsFlyerTrackEvent_PlayCount() {
		int day_after_install = GetPassedDaysSinceAppInstall();
		if (day_after_install == 0) {
			int day0_play_count = PlayerPrefs.GetInt("Day0PlayCount", 0);
			day0_play_count++;
			PlayerPrefs.SetInt("Day0PlayCount", day0_play_count);
			if (day0_play_count <= 10) {
				DoAppsFlyerTrackRichEvent("as_d0_play" + day0_play_count, String.Empty);
				Debug.Log("day0 play count:" + day0_play_count);
			}
		} else if (day_after_install < 8 || (day_after_install == 14 || day_after_install == 30)) {
			AppsFlyerTrackEventOnlyOnce("Day" + day_after_install + "Play", "as_d" + day_after_install + "_play");
		}
	}
	
	/// <summary>
	/// Wraps the event into a one-entry dictionary of name to value, as the AppsFlyer call expects.
	/// </summary>
	public void DoAppsFlyerTrackRichEvent(string strEventName, string strValue = "") {
		Dictionary<string, string> eventValue = new Dictionary<string, string>();
		eventValue.Add(strEventName, strValue);
		AppsFlyer.trackRichEvent(strEventName, eventValue);
	}
}
