/*
 * Drives the game scene through pointer, tap and drag commands and UI clicks, then checks board
 * rows, the ball label, StageManager status and DataManager balances. The static helpers turn
 * state into strings or counts (Row, Board, Balls, Flying, Markers) so that snapshots taken before
 * and after an action can be compared. Until and Turn advance the host clock. Load and Play.Game
 * begin every test from a fresh install, so no balance or save carries over between tests. Most
 * tests follow the same steps: load a stage, act, run host time, assert.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The game scene played as a player would: pointer on the board and the bars, UI buttons.
public class GameTests
{
	/// <summary>
	/// Keeps only the text of Program.Show from the first "+5 |" onward, so two snapshots compare
	/// the board and not whatever precedes it; if that marker is absent, IndexOf gives -1 and
	/// Substring throws.
	/// </summary>
	static string Board() { string s = Program.Show(); return s.Substring(s.IndexOf("+5 |")); }
	/// <summary>
	/// Nine cells, x from -4 to 4, at row y, each written as "code:life". The code is the out value
	/// of getCellInfo, and life is read from BlockBase only for codes 1 to 19, otherwise 0, so
	/// "10:2" is a code-10 cell with two lives.
	/// </summary>
	static string Row(StageManager sm, int y) { return string.Join(" ", Enumerable.Range(-4, 9).Select(x => { int v; var o = sm.getCellInfo(x, y, out v); return v + ":" + (v > 0 && v < 20 ? o.GetComponent<BlockBase>().GetNumLife() : 0); })); }
	/// <summary>
	/// The Row string of a row whose nine cells all have code 0 and life 0.
	/// </summary>
	static readonly string Empty = string.Join(" ", Enumerable.Repeat("0:0", 9));
	/// <summary>
	/// The ball label as shown, such as "x50".
	/// </summary>
	static string Balls() { return Play.Get<TextMesh>("NumBalls").text; }
	/// <summary>
	/// A ball counts only when its first child's sprite has alpha above zero; objects without a
	/// BallMover are dropped before that check.
	/// </summary>
	static BallMover[] Moving() { return Host.Objects.Select(o => o.GetComponent<BallMover>()).Where(b => b != null && b.transform.GetChild(0).GetComponent<SpriteRenderer>().color.a > 0).ToArray(); }	// not the hidden aim ball
	static int Flying() { return Moving().Length; }
	/// <summary>
	/// Only BallTrack clones at local x scale exactly 1 are counted; clones at any other scale are
	/// left out.
	/// </summary>
	static int Markers() { return Host.Objects.Count(o => o.name == "BallTrack(Clone)" && o.transform.localScale.x == 1); }
	/// <summary>
	/// Invariant formatting keeps a '.' decimal separator in the command whatever the machine's
	/// culture.
	/// </summary>
	static void Tap(float x, float y) { Program.Run(FormattableString.Invariant($"tap {x} {y}")); }

	/// <summary>
	/// Steps the host `step` seconds at a time for at most `most` seconds, stopping as soon as done
	/// holds; the final assert turns a timeout into a failure. With the defaults that is up to 300
	/// steps of 0.1 s.
	/// </summary>
	static void Until(Func<bool> done, float most = 30, float step = 0.1f) { for (float t = 0; t < most && !done(); t += step) Host.Run(step); Assert.True(done()); }

	// A turn without play: shoot, recall at once (BottomB's recall button), wait for the turn end.
	static void Turn() { Program.Run("drag 0 -4 -3 1"); Tap(0, -7); Host.Run(1.5f); }

	// A new install with `rubies` (and `setup` done), in the game scene at `stage`, start popup left open.
	static StageManager Load(int stage, int rubies = 0, Action setup = null)
	{
		// Play.Game runs this after the lobby is up and before the stage loads, so the stored
		// items and ruby balance are in place when the game scene starts.
		return Play.Game(stage, setup: () => {
			setup?.Invoke();
			// With rubies at 0 no income is recorded.
			if (rubies > 0) DataManager.Instance.DoIncome(IncomeType.Shop, ItemType.Ruby, rubies);
		}, closeStart: false);
	}

	[Fact]
	public void StageStartShowsLayoutBallsSkinAndDiceBonus()
	{
		StageManager sm = Load(1);
		Assert.Equal("0:0 0:0 10:1 10:2 10:1 10:2 10:1 0:0 0:0", Row(sm, 5));
		Assert.Equal("x50", Balls());
		Assert.Equal("ball3", GameObject.Find("Shooter").transform.GetChild(0).GetComponent<SpriteRenderer>().sprite.name);
		Assert.Equal("item_lighting00", GameObject.Find("button_lighting").GetComponent<SpriteRenderer>().sprite.name);
		Assert.True(Play.Active("PopupStart"));
		Play.Click("WatchAdsRewardBall");
		Host.Run(2);
		// The label reads "x" plus the bonus; Substring(1) drops that first character before
		// parsing.
		int n = int.Parse(Play.Get<UnityEngine.UI.Text>("TextAdsRewardBallNum").text.Substring(1));
		Assert.InRange(n, 5, 20);
		// The bonus adds to the 50 balls, e.g. n = 12 shows "x62".
		Assert.Equal("x" + (50 + n), Balls());
		Assert.EndsWith("not interactable", Program.Click("WatchAdsRewardBall"));	// one dice a stage
		Play.Click("ButtonStart");
		Assert.False(sm.IsAnyPopup());
		// Zero seconds here, so Until below plays out the volley and stops at Ready.
		Play.Shoot(0.3f, 2, 0);
		Until(() => sm.Get_CurrStatus() == StageStatus.Ready);
		Assert.Equal("x50", Balls());	// bonus balls last one turn
	}

	[Fact]
	public void ShotBouncesHitsBlocksAndBallsComeBack()
	{
		StageManager sm = Play.Game(1);
		Program.Run("drag 0 -4 0.3 2");
		// The status changes inside the drag command itself, before any host time has passed.
		Assert.Equal(StageStatus.ShotStarted, sm.Get_CurrStatus());
		Assert.True(Play.Active("BottomB"));
		Host.Run(0.5f);
		Assert.True(Flying() > 0);
		Until(() => sm.Get_CurrStatus() == StageStatus.Ready);
		Assert.Equal(0, Flying());
		Assert.Equal("x50", Balls());
		Transform shooter = GameObject.Find("Shooter").transform;
		Assert.NotEqual(0f, shooter.position.x);	// stands where the first ball came back
		// The count label sits 0.2 to the right of the shooter, compared to three decimals.
		Assert.Equal(shooter.position.x + 0.2f, GameObject.Find("NumBalls").transform.position.x, 3);
		// The first row has moved down to row 4 and no longer matches stage 1's starting row,
		// because the volley changed it.
		Assert.NotEqual("0:0 0:0 10:1 10:2 10:1 10:2 10:1 0:0 0:0", Row(sm, 4));
	}

	[Fact]
	public void ReleaseBelowFloorCancelsAim()
	{
		StageManager sm = Play.Game(1);
		Host.PointerDown(0, -4); Host.Step();
		Host.PointerMove(-1, 0); Host.Step();
		Assert.True(Markers() > 0);
		// Moving to y -5.9 before release cancels the shot: the markers clear and no ball leaves.
		Host.PointerMove(-1, -5.9f); Host.Step();
		Host.PointerUp(); Host.Run(1);
		Assert.Equal(0, Markers());
		Assert.Equal(0, Flying());
		Assert.Equal(StageStatus.Ready, sm.Get_CurrStatus());
	}

	[Fact]
	public void TurnEndMovesBlocksDownOneRow()
	{
		StageManager sm = Play.Game(95);
		// Rows 0 to 5 are taken before the turn so each can be looked for one row lower
		// afterwards.
		string[] rows = Enumerable.Range(0, 6).Select(y => Row(sm, y)).ToArray();
		Turn();
		Assert.Equal(StageStatus.Ready, sm.Get_CurrStatus());
		Assert.True(Play.Active("BottomA1"));
		Assert.Equal(Empty, Row(sm, 5));
		// Row y before the turn is row y-1 after it, e.g. the old row 5 is now row 4.
		for (int y = 0; y < 6; y++) Assert.Equal(rows[y], Row(sm, y - 1));
		GameObject o = sm.getCellInfo(4, -1, out _);
		// At row -1 the cell's grid row and its world y agree.
		Assert.Equal(-1f, o.transform.position.y);
	}

	[Fact]
	public void StageClearSavesScoreStarsLastAndRubiesThenNext()
	{
		StageManager sm = Play.Game(1);
		int shots = 0;
		// The && stops shots++ once ResultClear shows, so shots equals the number of volleys
		// fired; a fifth check ends the loop and the assert below fails.
		while (!Play.Active("ResultClear") && shots++ < 4)
		{
			GameObject b = Host.Objects.First(o => o.name == "Block(Clone)" && o.activeInHierarchy);	// aim at a block left
			Play.Shoot(b.transform.position.x, b.transform.position.y - 0.3f, 0);
			Until(() => sm.Get_CurrStatus() == StageStatus.Ready || sm.Get_CurrStatus() == StageStatus.Result);
			Host.Run(2);
		}
		Assert.True(Play.Active("ResultClear"));
		int stars = 0;
		Assert.Equal(7, Play.Shared.GetScore(1, ref stars));
		// Three stars for one or two shots, two for three or four.
		Assert.Equal(shots <= 2 ? 3 : shots <= 4 ? 2 : 1, stars);
		Assert.Equal(1, Play.Shared.GetLast());
		// Ten rubies per star, e.g. 3 stars give 30.
		Assert.Equal(10 * stars, DataManager.Instance.GetRubyCount());
		Assert.Equal("STAGE - 1", Play.Get<UnityEngine.UI.Text>("TextStageClear").text);
		Play.Click("ButtonClearNext");
		Assert.Equal(2, sm.GetSelectedStage());
		Assert.False(Play.Active("ResultClear"));
		// The top row of stage 2, loaded by the Next button without leaving the scene.
		Assert.Equal("0:0 10:3 0:0 10:2 4:2 0:0 3:3 0:0 10:3", Row(sm, 5));
	}

	// Stage 95 fills rows 5..0 with strong blocks: five turns bring them to the bottom row.
	[Theory]
	[InlineData("paid")]
	[InlineData("refused")]
	[InlineData("timeout")]
	public void BottomRowOffersRemove3LinesElseFails(string answer)
	{
		// Only "paid" starts with the 200 rubies the removal costs.
		StageManager sm = Load(95, answer == "paid" ? 200 : 0);
		Play.Click("ButtonStart");
		for (int i = 0; i < 5; i++) Turn();
		Host.Run(1);
		Assert.True(Play.Active("PopupRemove3lines"));
		// While the offer is shown, the stage is already in Result.
		Assert.Equal(StageStatus.Result, sm.Get_CurrStatus());
		if (answer == "paid")
		{
			Play.Click("ButtonRemove3linesYes");
			// The three lowest rows, -5 to -3, are empty, and the balance below falls from 200 to
			// 0.
			for (int y = -5; y <= -3; y++) Assert.Equal(Empty, Row(sm, y));
			Assert.Equal(0, DataManager.Instance.GetRubyCount());
			Assert.Equal(StageStatus.Ready, sm.Get_CurrStatus());
			// Twelve seconds pass without a fail screen, since play goes on.
			Host.Run(12);
			Assert.False(Play.Active("ResultFail"));
			return;
		}
		if (answer == "refused") Play.Click("ButtonRemove3linesNo");
		else Host.Run(11);
		Until(() => Play.Active("ResultFail"), 1, 1 / 60f);	// frame by frame, to retry before a second fail could show
		Assert.False(Play.Active("PopupRemove3lines"));
		Assert.Equal("STAGE - 95", Play.Get<UnityEngine.UI.Text>("TextStageFail").text);
		Play.Click("ButtonFailRetry");	// the stage fails once: no fail screen comes back
		Host.Run(1);
		Assert.False(Play.Active("ResultFail"));
	}

	// Each booster: a stored item first, then its ruby price, then the shop; three of them once a turn.
	[Theory]
	[InlineData(-2.3f, ItemType.Lightening, 100, false)]
	[InlineData(-0.7f, ItemType.AddBalls, 200, true)]
	[InlineData(0.8f, ItemType.Del1Line, 100, false)]
	[InlineData(2.3f, ItemType.LaserGem, 100, true)]
	[InlineData(3.8f, ItemType.Defense, 100, true)]
	public void BoosterUsesItemThenRubiesThenShop(float x, ItemType item, int price, bool oncePerTurn)
	{
		// A new install holds 3 of each item; spending 2 here leaves one, so the first tap uses it
		// and the ruby balance stays at price.
		Load(95, price, () => DataManager.Instance.DoExpense(ExpenseType.UseInGame, item, 2));
		Play.Click("ButtonStart");
		Func<int> count = () => item == ItemType.Lightening ? DataManager.Instance.GetLighteningCount() : item == ItemType.AddBalls ? DataManager.Instance.GetBallAddCount()
			: item == ItemType.Del1Line ? DataManager.Instance.GetDel1LineCount() : item == ItemType.LaserGem ? DataManager.Instance.GetLaserGemCount() : DataManager.Instance.GetDefenseCount();
		// Taps the booster at (x, -6.6) and reports whether the ball label or the board changed;
		// an unchanged screen means the tap did nothing.
		Func<bool> used = () => { string before = Balls() + Board(); Tap(x, -6.6f); return before != Balls() + Board(); };
		Assert.True(used());
		Assert.Equal(0, count());
		Assert.Equal(price, DataManager.Instance.GetRubyCount());
		// A second tap in the same turn is refused for once-per-turn boosters; the others go ahead
		// and charge price, leaving 0.
		Assert.Equal(!oncePerTurn, used());
		Assert.Equal(oncePerTurn ? price : 0, DataManager.Instance.GetRubyCount());
		if (oncePerTurn)
		{
			Turn();
			Assert.True(used());
			Assert.Equal(0, DataManager.Instance.GetRubyCount());
		}
		// With no items and no rubies left, the tap changes nothing and opens the Shop instead.
		Turn();
		Assert.False(used());
		Assert.True(Play.Active("Shop"));
	}

	[Fact]
	public void RecallWithdrawsBallsAndEndsTurn()
	{
		StageManager sm = Play.Game(95);
		string top = Row(sm, 5);
		Program.Run("drag 0 -4 -3 1");
		Host.Run(0.2f);
		Assert.True(Flying() > 0);
		// (0, -7) is the recall button on the BottomB bar shown during a volley.
		Tap(0, -7);
		Host.Run(1.5f);
		Assert.Equal(0, Flying());
		Assert.Equal(StageStatus.Ready, sm.Get_CurrStatus());
		// The recall still ends the turn: the old top row is now row 4.
		Assert.Equal(top, Row(sm, 4));
		Assert.Equal("x50", Balls());
	}

	[Fact]
	public void UndoFor200RubiesRestoresBoardAndBalls()
	{
		StageManager sm = Load(1, 100);
		Play.Click("ButtonStart");
		DataManager.Instance.DoIncome(IncomeType.RewardClearStage, ItemType.Ruby, 100);	// won in this game
		string before = Board();
		Program.Run("drag 0 -4 0.3 2");
		Host.Run(1.5f);
		Assert.NotEqual(before, Board());
		// (3.4, -7) is the undo button; it spends the 100 bought and the 100 won, 200 in all.
		Tap(3.4f, -7);
		Host.Run(2);
		Assert.Equal(before, Board());
		Assert.Equal("x50", Balls());
		// The shooter is back at x 0 along with the board.
		Assert.Equal(0f, GameObject.Find("Shooter").transform.position.x);
		Assert.Equal(0, DataManager.Instance.GetRubyCount());
		Assert.Equal(StageStatus.Ready, sm.Get_CurrStatus());
		Assert.True(Play.Active("BottomA1"));
	}

	// Golden aim: tried for 100 rubies on the start popup (none: the shop), it draws the track with its bounces.
	[Fact]
	public void GoldenAimTryDrawsBouncesAndToggles()
	{
		StageManager sm = Load(1);
		// With no rubies the try opens the Shop instead.
		Play.Click("ShopGoldenAim1Start");
		Assert.True(Play.Active("Shop"));
		Play.Click("ButtonShopClose");
		DataManager.Instance.DoIncome(IncomeType.Shop, ItemType.Ruby, 100);
		Play.Click("ShopGoldenAim1Start");
		Assert.Equal(0, DataManager.Instance.GetRubyCount());
		Assert.True(sm.UseGoldenAim());
		Play.Click("ButtonStart");
		// Presses at the shooter, moves to (x, -1), counts markers, then drags down to y -6 before
		// release so that no shot fires, as in ReleaseBelowFloorCancelsAim, and returns the count.
		Func<float, int> aim = x => { Host.PointerDown(0, -4); Host.Step(); Host.PointerMove(x, -1); Host.Step(); int n = Markers(); Host.PointerMove(0, -6); Host.Step(); Host.PointerUp(); Host.Step(); return n; };
		Assert.Equal(3, aim(-3));
		// This tap switches to the BottomA2 bar, where (3.4, -7) turns the golden aim off.
		Tap(-3.85f, -6.6f);
		Assert.True(Play.Active("BottomA2"));
		Tap(3.4f, -7);
		Assert.False(sm.UseGoldenAim());
		Assert.Equal("button_golden_aim_off", GameObject.Find("button_aim").GetComponent<SpriteRenderer>().sprite.name);
		Assert.Equal(1, aim(-2.5f));
	}

	[Fact]
	public void PauseBlocksAimThenRestartResetsAndQuitGoesToLobby()
	{
		StageManager sm = Play.Game(1);
		string start = Board();
		Turn();
		Assert.NotEqual(start, Board());
		Play.Click("ButtonPause");
		Assert.True(Play.Active("PopupPaused"));
		Assert.Equal(StageStatus.Paused, sm.Get_CurrStatus());
		// A drag while paused fires nothing.
		Program.Run("drag 0 -4 0.3 2");
		Assert.Equal(0, Flying());
		Play.Click("ButtonRestart");
		// A confirmed restart brings back the stage's starting board and its start popup.
		Play.Click("ButtonYes");
		Assert.False(Play.Active("PopupPaused"));
		Assert.Equal(start, Board());
		Assert.True(Play.Active("PopupStart"));
		Play.Click("ButtonStart");
		Program.Run("drag 0 -4 -3 1");
		Assert.Equal(StageStatus.ShotStarted, sm.Get_CurrStatus());
		Host.Run(0.1f);
		Play.Click("ButtonPause");
		Play.Click("ButtonResume");	// in the same frame: the volley still fires its 50 balls once
		Until(() => sm.Get_CurrStatus() == StageStatus.Ready);
		Host.Run(1);
		Assert.Equal(0, Flying());
		Assert.Equal("x50", Balls());
		Play.Click("ButtonPause");
		Play.Click("ButtonQuit");
		Play.Click("ButtonYes");
		Host.Run(0.2f);
		Assert.Equal("Lobby", Host.CurrentScene);
	}

	[Fact]
	public void ClassicAddsARowEachTurnAndSavesBestAtTheEnd()
	{
		// A fixed seed makes the random rows, and so the turn count, the same on every run.
		UnityEngine.Random.InitState(5);
		StageManager sm = Play.Game(-1);
		Assert.False(Play.Active("PopupStart"));
		Assert.Equal("x1", Balls());
		string first = Row(sm, 5);
		// Every cell of the first row is one of three codes, and blocks there have one life.
		Assert.Matches("^((10:1|0:0|28:0) ){8}(10:1|0:0|28:0)$", first);
		Turn();
		Assert.Equal(first, Row(sm, 4));
		// The next generated row's blocks have two lives: new rows grow with the turn.
		Assert.Matches("^((10:2|0:0|28:0) ){8}(10:2|0:0|28:0)$", Row(sm, 5));
		int turns = 2;
		// Up to 15 turns; turns holds the turn at which the removal offer appeared.
		for (; turns < 15; turns++) { Turn(); Host.Run(1); if (Play.Active("PopupRemove3lines")) break; }
		// Refusing the offer ends the classic game with the turn count as its score.
		Play.Click("ButtonRemove3linesNo");
		Host.Run(1.5f);
		Assert.True(Play.Active("ResultClassic"));
		Assert.Equal("" + turns, Play.Get<UnityEngine.UI.Text>("TextScoreClassic").text);
		Assert.Equal(turns, DataManager.Instance.GetClassicBestScore());
	}

	[Fact]
	public void HundredBallsPlaysOneVolleyToAScore()
	{
		UnityEngine.Random.InitState(2);
		StageManager sm = Play.Game(99999);
		Assert.Equal("x100", Balls());
		Assert.False(Play.Active("PopupStart"));
		// Row -1 is empty before the volley and stays empty after it, so no turn end moved the
		// board.
		Assert.Equal(Empty, Row(sm, -1));
		Play.Shoot(0.3f, 2, 0);
		Until(() => Play.Active("Result100balls"));
		Assert.Equal(StageStatus.Result, sm.Get_CurrStatus());
		Assert.True(int.Parse(Play.Get<UnityEngine.UI.Text>("TextScore100balls").text) > 0);
		Assert.Equal(Empty, Row(sm, -1));	// no turn end
		Program.Run("drag 0 -4 0.3 2");
		// A drag after the result changes nothing.
		Assert.Equal(StageStatus.Result, sm.Get_CurrStatus());
	}

	[Fact]
	public void SingleBottomABarAimsByDragAndFiresLightning()
	{
		StageManager sm = Play.Game(1, singleBottomA: true);
		Assert.True(Play.Active("BottomA"));
		// (-3.4, -7) fires lightning from the single bar: the count drops from 3 to 2, each top
		// block loses one life, and those at one life go, e.g. "10:2" becomes "10:1" and "10:1"
		// becomes "0:0".
		Tap(-3.4f, -7);
		Assert.Equal(2, DataManager.Instance.GetLighteningCount());
		Assert.Equal("0:0 0:0 0:0 10:1 0:0 10:1 0:0 0:0 0:0", Row(sm, 5));
		// A drag along the bar at y -6.5 aims and fires.
		Program.Run("drag 0 -6.5 0.5 -6.5");
		Assert.Equal(StageStatus.ShotStarted, sm.Get_CurrStatus());
		Assert.True(Play.Active("BottomB"));
		Assert.False(Play.Active("BottomA"));
	}

	// After 4 s of a volley the balls speed up, to 30.
	[Fact]
	public void LongVolleySpeedsBallsUp()
	{
		UnityEngine.Random.InitState(5);	// a board that keeps this volley going for 11 s
		Play.Game(99999);
		Program.Run("drag 0 -4 0.3 2");
		Host.Run(3.5f);
		// Still 20 at 3.5 s, and 30 by 5.5 s.
		Assert.Equal(20f, Moving()[0].speed);
		Host.Run(2);
		Assert.Equal(30f, Moving()[0].speed);
	}
}
