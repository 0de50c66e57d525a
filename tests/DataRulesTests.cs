using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;

public class DataRulesTests
{
	/// <summary>
	/// Formats one stage as "score/stars"; GetScore returns the score and fills stars through the
	/// ref. A stage with no stored entry reads as 0/0 in these tests.
	/// </summary>
	static string Score(int stage) { int stars = 0; int s = Play.Shared.GetScore(stage, ref stars); return s + "/" + stars; }

	// Restarts the saved install with the PlayerPrefs string `key` set to `value`.
	static void RestartWith(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
		Play.Start(Play.Data);
	}

	// Steps frames until the condition holds or a few seconds of wall clock pass (the config download is real HTTP).
	static void StepUntil(Func<bool> done)
	{
		DateTime end = DateTime.Now.AddSeconds(8);
		// Steps one frame, then sleeps 5 ms so the background download can finish. If the
		// condition never holds, it gives up after 8 seconds without failing, and the assertion
		// that follows reports the problem.
		while (!done() && DateTime.Now < end) { Host.Step(); System.Threading.Thread.Sleep(5); }
	}

	[Fact]
	public void ScoreFileRules()
	{
		Play.Start();
		SharedData sd = Play.Shared;
		// Lines are "stage score stars". "2 40" has no star count and loads as one star. The lone
		// "7" stops the later "3 30 2" from loading, so stage 3 stays 0/0.
		File.WriteAllLines(Path.Combine(Play.Data, "score"), new[] { "1 50 3", "2 40", "7", "3 30 2" });
		File.WriteAllText(Path.Combine(Play.Data, "last"), "2");
		sd.ReadFilesOrCreateThem();
		Assert.Equal("50/3 40/1 0/0", Score(1) + " " + Score(2) + " " + Score(3));
		Assert.Equal(2, sd.GetLast());

		// A lower score (45 < 50) leaves 50/3 in place. A higher one (60) replaces both score and
		// stars, so the stars drop to 2. The file is then rewritten from what was loaded: stages 1
		// and 2 only, with stage 2's single star now written out.
		sd.SaveScore(1, 45, 2);
		Assert.Equal("50/3", Score(1));
		sd.SaveScore(1, 60, 2);
		Assert.Equal(new[] { "1 60 2", "2 40 1" }, File.ReadAllLines(Path.Combine(Play.Data, "score")));
		Assert.Equal("1 60 2,2 40 1", sd.GetStageScoresString());

		// SaveLast keeps the highest stage: 1 does not lower 2, while 4 raises it and is written
		// to the last file.
		sd.SaveLast(1);
		Assert.Equal(2, sd.GetLast());
		sd.SaveLast(4);
		Assert.Equal(4, sd.GetLast());
		Assert.Equal("4", File.ReadAllText(Path.Combine(Play.Data, "last")));
	}

	[Fact]
	public void CloudScoresStringRules()
	{
		Play.Start();
		SharedData sd = Play.Shared;
		// An empty string returns 1 and sets no last stage. The three-entry string below returns
		// 3, makes 3 the last stage and writes one score-file line per stage.
		Assert.Equal(1, sd.ParseStageScoresString(""));
		Assert.Equal(0, sd.GetLast());
		Assert.Equal(3, sd.ParseStageScoresString("1 50 3,2 40,3 30 2"));
		Assert.Equal("50/3 40/1 30/2", Score(1) + " " + Score(2) + " " + Score(3));
		Assert.Equal(3, sd.GetLast());
		Assert.Equal(3, File.ReadAllLines(Path.Combine(Play.Data, "score")).Length);
		// As in the file, the malformed "6" stops parsing: stage 9 stays 0/0 and last is 5, not 9.
		sd.ParseStageScoresString("5 20 1,6,9 10 1");
		Assert.Equal("20/1 0/0", Score(5) + " " + Score(9));
		Assert.Equal(5, sd.GetLast());
	}

	// summary: ruby bits use adsRemoved classicBest L A D R F last stage2
	[Theory]
	[InlineData("C120/B0U5/E2/S33/L1A2D3R4F5", "120 4 3 True 33 1 2 3 4 5 0 0/0")]
	[InlineData("C7/B24U4/E1/S0/L0A0D9R0F0", "7 24 4 False 0 0 0 9 0 0 0 0/0")]
	[InlineData("X9/B24U4", "0 4 3 False 0 3 3 3 3 3 0 0/0")]
	[InlineData("C5/B4U3/E0/S0/L3A3D3R3F3/G1 50 3,2 40 2", "5 4 3 False 0 3 3 3 3 3 2 40/2")]
	public void UserDataParsing(string data, string expected)
	{
		Play.Start();
		// The stored string is read at restart. In the first case C120 gives 120 rubies, E2
		// removes ads, S33 is the classic best, and L, A, D, R, F give the five item counts in
		// order, while B0 and U5 still come out as 4 and 3. A string not starting with C yields
		// every default, and a /G part is read as a score string (last 2, stage 2 at 40/2).
		RestartWith("UserData", data);
		DataManager dm = DataManager.Instance;
		Assert.Equal(expected, $"{dm.GetRubyCount()} {dm.GetBitBalls()} {dm.GetUseBallIndex()} {dm.HasAdsRemovePass()} {dm.GetClassicBestScore()} "
			+ $"{dm.GetLighteningCount()} {dm.GetBallAddCount()} {dm.GetDel1LineCount()} {dm.GetLaserGemCount()} {dm.GetDefenseCount()} {Play.Shared.GetLast()} {Score(2)}");
		// Even the rejected "X9..." input leaves a saved UserData that begins with C.
		Assert.StartsWith("C", PlayerPrefs.GetString("UserData"));
	}

	[Fact]
	public void IncomeAndExpense()
	{
		Play.Start();
		DataManager dm = DataManager.Instance;
		string saved = PlayerPrefs.GetString("UserData");
		// With too small a balance, an expense returns -1 and saves nothing: there are no rubies
		// yet, and 4 lightenings are asked against the 3 held.
		Assert.Equal(-1, dm.DoExpense(ExpenseType.UseInShop, ItemType.Ruby, 1));
		Assert.Equal(-1, dm.DoExpense(ExpenseType.UseInGame, ItemType.Lightening, 4));
		Assert.Equal(saved, PlayerPrefs.GetString("UserData"));
		// Spending exactly the 3 held succeeds and returns the 0 left.
		Assert.Equal(0, dm.DoExpense(ExpenseType.UseInGame, ItemType.Lightening, 3));
		Assert.Equal(50, dm.DoIncome(IncomeType.Shop, ItemType.Ruby, 50));
		dm.DoIncome(IncomeType.Shop, ItemType.Ball, 5);
		Assert.False(dm.HasAdsRemovePass());
		dm.DoIncome(IncomeType.Shop, ItemType.EtcPass, 2);
		Assert.True(dm.HasAdsRemovePass());
		// The final string shows every change: C50 rubies, B20 after the Ball income from the
		// default 4, E2 from the pass, L0 after the lightenings were spent, and the other items
		// still at 3.
		Assert.Equal("C50/B20U3/E2/S0/L0A3D3R3F3", PlayerPrefs.GetString("UserData"));
	}

	[Fact]
	public void AdViewCountAndDaysSinceInstall()
	{
		Play.Start();
		DataManager dm = DataManager.Instance;
		Assert.Equal(0, dm.GetPassedDaysSinceAppInstall());
		// The ruby ad counts ten views a day; the eleventh IncViewCountAdsGetRuby returns false
		// and the count stays 10.
		for (int i = 0; i < 10; i++) Assert.True(dm.IncViewCountAdsGetRuby());
		Assert.False(dm.IncViewCountAdsGetRuby());
		Assert.Equal(10, dm.GetViewCountAdsGetRuby());

		// Restarting with an install date five days back keeps today's count of 10 and reports 5
		// days.
		RestartWith("AppInstallDate", DateTime.Today.AddDays(-5).ToString());
		Assert.Equal(10, DataManager.Instance.GetViewCountAdsGetRuby());
		Assert.Equal(5, DataManager.Instance.GetPassedDaysSinceAppInstall());
		// A stored count whose date part is not today is dropped at restart, so the count is 0.
		RestartWith("DateAdsViewCount", "old:10");
		Assert.Equal(0, DataManager.Instance.GetViewCountAdsGetRuby());
	}

	[Fact]
	public void ConfigDownloadFallbackAndSuccess()
	{
		Play.Start();
		DataManager dm = DataManager.Instance;
		StepUntil(() => dm.ad_config_active != 0);
		// These come from the default URL's attempt, the fallback path; under them stage 50 with
		// success gives 100.
		Assert.Equal("3 5 3 1", $"{dm.ad_config_moregame} {dm.ad_config_review} {dm.ad_config_interad} {dm.ad_config_active}");
		Assert.Equal(100L, Play.Call(dm, "InterAdsRateByStage", 50, true));

		// Binding port 0 lets the system pick a free port, which is released at once so
		// HttpListener can claim it; the listener answers a single request.
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
		free.Stop();
		using HttpListener http = new HttpListener();
		http.Prefixes.Add(url);
		http.Start();
		http.GetContextAsync().ContinueWith(t =>
		{
			byte[] body = Encoding.UTF8.GetBytes("{\"moregame\":1,\"Review\":2,\"interad\":4,\"ad_active\":1,\"push_daily\":-1,\"push_return\":-1,"
				+ "\"push_return_days\":4,\"AOS\":{\"suc1\":[0,10,50],\"fail1\":[0,20,30]}}");
			t.Result.Response.OutputStream.Write(body);
			t.Result.Response.Close();
		});
		// URLConfigLive is private, so reflection points it at the local listener before
		// InitConfig downloads again.
		typeof(DataManager).GetField("URLConfigLive", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dm, url);
		dm.InitConfig();
		StepUntil(() => dm.ad_config_active != 0);
		Assert.Equal("1 2 4 1", $"{dm.ad_config_moregame} {dm.ad_config_review} {dm.ad_config_interad} {dm.ad_config_active}");
		// With AOS suc1 [0,10,50] and fail1 [0,20,30], success gives 50 at stage 10 and 100 at
		// stage 11, and failure gives 30 at stage 20.
		Assert.Equal("50 100 30", $"{Play.Call(dm, "InterAdsRateByStage", 10, true)} {Play.Call(dm, "InterAdsRateByStage", 11, true)} {Play.Call(dm, "InterAdsRateByStage", 20, false)}");
	}

	[Fact]
	public void LobbyScreenRateAndAttendDay()
	{
		Play.Start();
		LobbyManager lm = Play.Get<LobbyManager>("LobbyManager");
		ScreenRate r = lm.CalcScreenRate();
		Assert.Equal("9:16", r.widthRate + ":" + r.heightRate);

		Assert.Equal("...", PlayerPrefs.GetString("AttendDate"));	// the lobby's first launch
		// IsTodays1stAttend returns 1 on the day's first call, then 0. A stale date gives 2, but 1
		// when AttendDays is 7, and a missing date gives -1.
		Assert.Equal(1, Play.Call(lm, "IsTodays1stAttend"));
		Assert.Equal(0, Play.Call(lm, "IsTodays1stAttend"));
		PlayerPrefs.SetString("AttendDate", "old");
		Assert.Equal(2, Play.Call(lm, "IsTodays1stAttend"));
		PlayerPrefs.SetString("AttendDate", "old");
		PlayerPrefs.SetInt("AttendDays", 7);
		Assert.Equal(1, Play.Call(lm, "IsTodays1stAttend"));
		PlayerPrefs.DeleteKey("AttendDate");
		Assert.Equal(-1, Play.Call(lm, "IsTodays1stAttend"));
	}
}
