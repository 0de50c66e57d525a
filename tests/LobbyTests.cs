/*
 * Runs the lobby through Play.Start, button clicks and the escape key, and checks DataManager
 * balances, UI texts and PlayerPrefs. Play.Start(Play.Data) relaunches on the same data folder,
 * which is how these tests see what is kept across launches. Deleting files from that folder sets
 * up the new-device and unreadable-save cases.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LobbyTests
{
	static string Txt(string name) { return Play.Get<Text>(name).text; }
	/// <summary>
	/// The State child's text on ball button n, such as "USE", "OWN" or a price.
	/// </summary>
	static string State(int ball) { return GameObject.Find("ButtonBall" + ball).transform.Find("State").GetComponent<Text>().text; }
	static void Escape() { Program.Run("key escape"); }

	[Fact]
	public void StartGivesDefaultsThenKeepsSavedData()
	{
		Play.Start();
		DataManager dm = DataManager.Instance;
		// Order: rubies, lightning, add balls, delete line, laser gem, defense, the owned-ball
		// bits, then the ball in use.
		Assert.Equal("0 3 3 3 3 3 4 3", $"{dm.GetRubyCount()} {dm.GetLighteningCount()} {dm.GetBallAddCount()} {dm.GetDel1LineCount()} {dm.GetLaserGemCount()} {dm.GetDefenseCount()} {dm.GetBitBalls()} {dm.GetUseBallIndex()}");
		Assert.Equal("0", Txt("TextRubyCount"));
		Play.Shared.SaveScore(1, 50, 3);
		Play.Shared.SaveLast(1);
		dm.DoIncome(IncomeType.Shop, ItemType.Ruby, 77);

		// A relaunch on the same folder keeps the 77 rubies and stage 1's three stars.
		Play.Start(Play.Data);
		Assert.Equal(77, DataManager.Instance.GetRubyCount());
		Assert.Equal("77", Txt("TextRubyCount"));
		Assert.Equal("3", Txt("TextStarCount"));
		Assert.Equal(1, Play.Shared.GetLast());

		// A new phone: the device data gone, the cloud save kept.
		foreach (string f in System.IO.Directory.GetFiles(Play.Data)) if (!f.EndsWith("cloudsave.txt")) System.IO.File.Delete(f);
		Play.Start(Play.Data);
		Assert.Equal(77, DataManager.Instance.GetRubyCount());
		Assert.Equal("3", Txt("TextStarCount"));

		// A cloud save in the old format: the defaults, and the lobby still opens.
		foreach (string f in System.IO.Directory.GetFiles(Play.Data)) System.IO.File.Delete(f);
		// With every file gone and the cloud save holding only "X", Play.Start still reaches the
		// lobby and the balance is back to 0.
		System.IO.File.WriteAllText(System.IO.Path.Combine(Play.Data, "cloudsave.txt"), "X");
		Play.Start(Play.Data);
		Assert.Equal(0, DataManager.Instance.GetRubyCount());
	}

	[Fact]
	public void PolicyConfirmStartsStageOneWithHelp()
	{
		Play.Start(policy: false);
		Assert.True(Play.Active("Policy"));
		// Escape while the policy is shown does not open the quit popup.
		Escape();
		Assert.False(Play.Active("QuitPopup"));
		Play.Click("ButtonConfirmPolicy");
		Host.Run(0.5f);
		Assert.Equal("Game", Host.CurrentScene);
		Assert.Equal(1, Play.Get<StageManager>("StageManager").GetSelectedStage());
		Assert.True(Play.Active("PopupHelp"));
		Assert.Equal(1, PlayerPrefs.GetInt("GOSPOLICY"));
	}

	[Fact]
	public void StageListOpensOnlyUnlockedStages()
	{
		Play.Start();
		// With no stage cleared, stage 2's button can't be pressed and the scene stays in the
		// lobby.
		Assert.Equal("2: not interactable", Program.Click("2"));
		Host.Run(0.2f);
		Assert.Equal("Lobby", Host.CurrentScene);
		// A last cleared stage of 9 unlocks stage 10 after a relaunch.
		Play.Shared.SaveLast(9);
		Play.Start(Play.Data);
		Assert.Equal("clicked StageSlot1", Program.Click("10"));	// not the ad button's count, also 10
		Host.Run(0.5f);
		Assert.Equal("Game", Host.CurrentScene);
		Assert.Equal(10, Play.Get<StageManager>("StageManager").GetSelectedStage());
		// Stage 10 opens without the help popup that stage 1 shows after the policy.
		Assert.False(Play.Active("PopupHelp"));
	}

	[Fact]
	public void RubyPackGrantedOnlyWhenPaid()
	{
		Play.Start();
		Play.Click("ButtonShop");
		// Before the purchase answer is set to OK, buying the pack grants nothing.
		Play.Click("ButtonRuby2");
		Assert.Equal(0, DataManager.Instance.GetRubyCount());
		Assert.Equal("0", Txt("TextShopRubyCount"));
		TORREREN_AppHelper.Instance.PurchaseAnswer = TORREREN_AppHelper.PurchaseResult.OK;
		Play.Click("ButtonRuby2");
		Assert.Equal(300, DataManager.Instance.GetRubyCount());
		Assert.Equal("300", Txt("TextShopRubyCount"));
		Assert.Equal("300", Txt("TextRubyCount"));
	}

	[Fact]
	public void BallBuyNeedsRubiesAndOwnedBallIsSelected()
	{
		Play.Start();
		Play.Click("ButtonSelectBall");
		Assert.Equal("USE", State(3));
		Play.Click("ButtonBall5");
		// Owned balls are bits: 4 is bit 2 for ball 3, and after buying ball 5 the value is 20 (4
		// + 16), bit 4 being ball 5.
		Assert.Equal(4UL, DataManager.Instance.GetBitBalls());
		Assert.Equal("500", State(5));

		TORREREN_AppHelper.Instance.PurchaseAnswer = TORREREN_AppHelper.PurchaseResult.OK;
		Play.Click("ButtonListCube");
		// The ruby pack funds the ball; the balance is 0 once the ball is bought.
		Play.Click("ButtonRuby3");
		Play.Click("ButtonListBall");
		Play.Click("ButtonBall5");
		Assert.Equal(20UL, DataManager.Instance.GetBitBalls());
		Assert.Equal(0, DataManager.Instance.GetRubyCount());
		Assert.Equal("0", Txt("TextRubyCount"));
		Assert.Equal("OWN", State(5));
		// Clicking an owned ball selects it, and ball 3 goes back to OWN.
		Play.Click("ButtonBall5");
		Assert.Equal(5, DataManager.Instance.GetUseBallIndex());
		Assert.Equal("USE", State(5));
		Assert.Equal("OWN", State(3));
	}

	[Fact]
	public void RewardedAdGivesRubiesTenTimesADay()
	{
		Play.Start();
		Play.Click("ButtonAds");
		// Each ad gives 20 rubies, and the counter beside the button drops from 10.
		Assert.Equal("20", Txt("TextRubyCount"));
		Assert.Equal("9", GameObject.Find("ButtonAds").transform.GetChild(1).GetComponent<Text>().text);
		for (int i = 0; i < 9; i++) Play.Click("ButtonAds");
		Assert.Equal("0", GameObject.Find("ButtonAds").transform.GetChild(1).GetComponent<Text>().text);
		Assert.Equal("ButtonAds: not interactable", Program.Click("ButtonAds"));
		// After ten ads, a direct call adds nothing: the balance stays at 200.
		Play.Get<LobbyManager>("LobbyManager").Shop.DoViewAdsAndGetRuby(2);
		Assert.Equal(200, DataManager.Instance.GetRubyCount());
		Assert.Equal("200", Txt("TextRubyCount"));
	}

	[Fact]
	public void DailyAttendRewardsOnceADay()
	{
		Play.Start();
		// The daily popup shows on the install day's second lobby, on day 1.
		Play.Start(Play.Data);	// the install day's second lobby
		Assert.True(Play.Active("DailyPopup"));
		Assert.True(Play.Active("Day1"));
		Assert.False(Play.Active("Day2"));
		Assert.Equal("10", Txt("TextReward"));
		Play.Click("ButtonAttendReceive");
		Assert.False(Play.Active("ButtonAttendReceive"));
		Play.Click("ButtonAttendAds");
		Assert.False(Play.Active("ButtonAttendAds"));
		// The receive and ad rewards give 10 each, 20 in all.
		Assert.Equal(20, DataManager.Instance.GetRubyCount());
		Assert.Equal("20", Txt("TextRubyCount"));
		Play.Click("ButtonAttendClose");
		Play.Click("ButtonAttend");
		Assert.True(Play.Active("Day1"));
		Play.Click("ButtonAttendClose");

		// A third lobby the same day shows no popup, and both reward buttons stay hidden.
		Play.Start(Play.Data);
		Assert.False(Play.Active("DailyPopup"));
		Play.Click("ButtonAttend");
		Assert.True(Play.Active("Day1"));
		Assert.False(Play.Active("ButtonAttendReceive"));
		Assert.False(Play.Active("ButtonAttendAds"));
		Assert.Equal(20, DataManager.Instance.GetRubyCount());
	}

	[Fact]
	public void SoundToggleKeptAcrossRestart()
	{
		Play.Start();
		Assert.Equal("sound_on", Play.Get<Image>("ButtonSound").sprite.name);
		Play.Click("ButtonSound");
		Assert.False(AudioManager.Instance.GetSoundOption());
		Play.Start(Play.Data);
		// The sound option off survives the relaunch, and the button shows sound_off.
		Assert.False(AudioManager.Instance.GetSoundOption());
		Assert.Equal("sound_off", Play.Get<Image>("ButtonSound").sprite.name);
		Play.Click("ButtonSound");
		Assert.True(AudioManager.Instance.GetSoundOption());
	}

	[Fact]
	public void BackKeyClosesShopThenTogglesQuitPopup()
	{
		Play.Start();
		Play.Click("ButtonShop");
		// The first escape only closes the Shop; later escapes open and close the quit popup.
		Escape();
		Assert.False(Play.Active("Shop"));
		Assert.False(Play.Active("QuitPopup"));
		Escape();
		Assert.True(Play.Active("QuitPopup"));
		Escape();
		Assert.False(Play.Active("QuitPopup"));
		Play.Click("ButtonQuitGame");
		Assert.True(Play.Active("QuitPopup"));
		Play.Click("ButtonQuitNo");
		Assert.False(Play.Active("QuitPopup"));
		// Answering No does not set the host to quit.
		Assert.False(Host.Quitting);
	}
}
