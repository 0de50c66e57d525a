// Stand-in for the publisher's helper SDK (analytics, ads, in-app purchase, cloud save, push, config download).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Purchasing;

public class TORREREN_AppHelper : MonoBehaviour
{
	public enum PurchaseResult { OK, Cancel, Failed, SignatureInvalid, NotInitialized }

	static TORREREN_AppHelper instance;
	static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };

	// A new one after the old one was destroyed (Host.Reset), so each test starts fresh.
	public static TORREREN_AppHelper Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("TORREREN_AppHelper");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<TORREREN_AppHelper>();
			}
			return instance;
		}
	}

	// Test hook: the answer IAP_BuyProductID gives. Unpaid unless a test sets it.
	public PurchaseResult PurchaseAnswer = PurchaseResult.Failed;

	public bool isBannerLoaded, isBannerLoaded2, isBannerLoaded3;
	public bool isBannerVisible, isBannerVisible2, isBannerVisible3;
	public bool isViewInterAdsAble = true;

	static void Log(string s) { Debug.Log("[helper] " + s); }

	public void InitHelper(string appId, Action done) { Log("InitHelper " + appId); done(); }

	// analytics
	public void FB_Init() { Log("FB_Init"); }
	public void FA_Init() { Log("FA_Init"); }
	public void FB_LogEvent(string name) { Log("FB_LogEvent " + name); }
	public void FA_LogEvent(string name) { Log("FA_LogEvent " + name); }
	public void FB_LogEvent(string name, string key, string value) { Log("FB_LogEvent " + name + " " + key + "=" + value); }
	public void FA_LogEvent(string name, string key, string value) { Log("FA_LogEvent " + name + " " + key + "=" + value); }
	public void FB_LogEvent(string name, string key, int value) { Log("FB_LogEvent " + name + " " + key + "=" + value); }
	public void FA_LogEvent(string name, string key, int value) { Log("FA_LogEvent " + name + " " + key + "=" + value); }
	public void AppsFlyer_SendInfo(string devKey, string appleAppId, string packageName) { Log("AppsFlyer_SendInfo " + packageName); }

	// push
	public void Init_LocalPushUse() { Log("Init_LocalPushUse"); }
	public void LocalPushCalcelAll() { Log("LocalPushCalcelAll"); }
	public void LocalPushSend(int sec, int id, string title, string message) { Log("LocalPushSend " + id + " in " + sec + " s: " + title); }

	// ads
	public void Add_AdsTestDeviceIDs(List<string> ids) { }
	public void Init_AdMobBannerAds(string unit1, string unit2, AdSize size, AdPosition pos) { isBannerLoaded = true; }
	public void Init_AdMobBannerAds2(string unit1, string unit2, AdSize size, AdPosition pos) { isBannerLoaded2 = true; }
	public void Init_AdMobBannerAds3(string unit1, string unit2, AdSize size, AdPosition pos) { isBannerLoaded3 = true; }
	public void Init_AdMobRewardAds(string unit1, string unit2) { }
	public void Init_AdMobInterstitialAds(string unit1, string unit2) { }
	public void SetVisibleBannerAds(bool on) { isBannerVisible = on; }
	public void SetVisibleBannerAds2(bool on) { isBannerVisible2 = on; }
	public void SetVisibleBannerAds3(bool on) { isBannerVisible3 = on; }
	public void ShowInterAds() { Log("ShowInterAds"); }
	public void ShowRewardAds(Action<bool> done) { Log("ShowRewardAds"); done(true); }

	// purchases
	public void IAP_Init(Dictionary<string, bool> products, Action<PurchaseResult, Product> unfinished) { Log("IAP_Init " + products.Count + " products"); }
	public void IAP_FinishPurchase(string productID) { Log("IAP_FinishPurchase " + productID); }
	public void IAP_BuyProductID(string productID, Action<PurchaseResult, Product> done)
	{
		Log("IAP_BuyProductID " + productID + ": " + PurchaseAnswer);
		Product p = null;
		if (PurchaseAnswer == PurchaseResult.OK)
			p = new Product { definition = new ProductDefinition { id = productID }, receipt = "" };
		done(PurchaseAnswer, p);
	}

	// config download (param unused: the caller passes none): GET, JSON as Dictionary<string, object> / List<object> / long / double / string / bool
	public void NetRequestUrl(string url, Dictionary<string, string> param, Action<bool, object> done)
	{
		StartCoroutine(CoRequest(Task.Run(() => http.GetStringAsync(url)), done));
	}

	IEnumerator CoRequest(Task<string> task, Action<bool, object> done)
	{
		do yield return null;	// the answer comes on a later frame
		while (!task.IsCompleted);
		object data = null;
		bool ok = task.Status == TaskStatus.RanToCompletion;
		if (ok)
		{
			try { using (JsonDocument doc = JsonDocument.Parse(task.Result)) data = Convert(doc.RootElement); }
			catch (JsonException) { ok = false; }
		}
		if (!ok)
			Log("NetRequestUrl failed: " + (task.Exception != null ? task.Exception.GetBaseException().Message : "bad JSON"));
		done(ok, data);
	}

	static object Convert(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				Dictionary<string, object> d = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject()) d[p.Name] = Convert(p.Value);
				return d;
			case JsonValueKind.Array:
				List<object> l = new List<object>();
				foreach (JsonElement x in e.EnumerateArray()) l.Add(Convert(x));
				return l;
			case JsonValueKind.Number:
				long n;
				if (e.TryGetInt64(out n)) return n;
				return e.GetDouble();
			case JsonValueKind.String: return e.GetString();
			case JsonValueKind.True: return true;
			case JsonValueKind.False: return false;
			default: return null;
		}
	}

	public void NetRequestRetry(bool retry) { Log("NetRequestRetry " + retry); }

	// cloud save: a file in the data folder
	static string DataFile(string name) { return Path.Combine(Application.persistentDataPath, name); }

	public void SaveGameDataCloud(string data, Action<bool> done)
	{
		File.WriteAllText(DataFile("cloudsave.txt"), data);
		done(true);
	}

	public void LoadGameDataCloud(Action<bool, string> done)
	{
		string f = DataFile("cloudsave.txt");
		if (File.Exists(f)) done(true, File.ReadAllText(f));
		else done(false, null);
	}

	public string TORREREN_UserID
	{
		get
		{
			string f = DataFile("userid.txt");
			if (!File.Exists(f))
				File.WriteAllText(f, Guid.NewGuid().ToString("N"));
			return File.ReadAllText(f);
		}
	}
}
