/*
 * Plays stage 1 and checks its gameplay rules: ball and circle intersection, ray hits in the crack
 * between blocks, gem pickup, the aiming track, bonus balls, block colours by life, grid queries,
 * bomb patterns, the bottom-row popup, stars by turns, undo, the clear gauge and the
 * remove-3-lines countdown. Each test starts with Play.Game(1) and keeps the StageManager in sm.
 * It then places cells with Place, shoots through Program.Run scripts or Play.Shoot, and advances
 * time with Host.Run or Host.Step. Private members are reached with Play.Call or reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameRulesTests
{
	const BindingFlags Priv = BindingFlags.NonPublic | BindingFlags.Instance;
	StageManager sm;

	// A cell made by StageManager's own (private) MakeCell, as it loads a stage.
	void Place(int x, int y, int v, int life = 0) { Play.Call(sm, "MakeCell", x + 4, y + 5, v, life, life); }
	int Val(int x, int y) { int v; sm.getCellInfo(x, y, out v); return v; }
	/// <summary>
	/// getCellInfo returns null for an empty cell, so this throws there; Val is the one to use for
	/// cells that may be empty.
	/// </summary>
	int Life(int x, int y) { int v; return sm.getCellInfo(x, y, out v).GetComponent<BlockBase>().GetNumLife(); }
	static BallMover Mover() { return Host.Objects.First(o => o.name == "Ball(Clone)").GetComponent<BallMover>(); }
	static int Count(string name) { return Host.Objects.Count(o => o.name == name); }
	static void Near(Vector2 e, object a) { Assert.True(Vector2.Distance(e, (Vector2)a) < 0.001f, e + " vs " + a); }
	static float Fill(string name) { return GameObject.Find(name).GetComponent<Image>().fillAmount; }

	[Fact]
	public void LineCircleIntersectionsCountNearerPointAndReflection()
	{
		sm = Play.Game(1);
		BallMover b = Mover();
		// Arguments are centre (0,0), radius 0.5, the two segment ends and two out slots. The
		// returned count goes into a[0], and the outputs land in a[5] and a[6].
		Func<Vector2, Vector2, object[]> find = (s, e) => { var a = new object[] { 0f, 0f, 0.5f, s, e, null, null }; a[0] = (int)Play.Call(b, "FindLineCircleIntersections", a); return a; };
		Assert.Equal(0, find(new Vector2(-1, 1), new Vector2(1, 1))[0]);
		var one = find(new Vector2(-1, 0.5f), new Vector2(1, 0.5f));
		Assert.Equal(1, one[0]);
		Near(new Vector2(0, 0.5f), one[5]);
		// The call expects 2 although x = 0.4 lies past the segment's end at x = 0. a[6] is the
		// reflected direction: the normal (-0.8, 0.6) at (-0.4, 0.3) turns (1, 0) into (-0.28,
		// 0.96).
		var two = find(new Vector2(-2, 0.3f), new Vector2(0, 0.3f));
		Assert.Equal(2, two[0]);
		Near(new Vector2(-0.4f, 0.3f), two[5]);
		Near(new Vector2(-0.28f, 0.96f), two[6]);
	}

	[Fact]
	public void RayIntoCrackMovesPointOntoFaceLine()
	{
		sm = Play.Game(1);
		Place(1, 0, 10, 5);
		BallMover b = Mover();
		// The ray starts just left of x = 0.5, the seam between cells (0,0) and (1,0), and leans
		// right, so on its own it meets block (1,0)'s left face.
		Vector2 src = new Vector2(0.49f, -1), dir = new Vector2(0.05f, 1).normalized;
		Func<object[]> crack = () => new object[] { new Ray2D(src, dir), Physics2D.Raycast(src, dir, 15, 0xff), src };
		var alone = crack();
		Assert.Equal(new Vector2(-1, 0), ((RaycastHit2D)alone[1]).normal);	// the left face of the block at (1,0)
		Assert.Equal(0, Play.Call(b, "CheckAndModHitInCrack", alone));
		Place(0, 0, 10, 5);
		var gap = crack();
		// With a block at (0,0) too, the ray enters the crack. The call returns 1 and rewrites the
		// hit in the array onto the bottom face line: the ray rises 0.52 to y = -0.48 and drifts
		// 0.05 × 0.52 = 0.026 right, giving (0.516, -0.48).
		Assert.Equal(1, Play.Call(b, "CheckAndModHitInCrack", gap));
		RaycastHit2D hit = (RaycastHit2D)gap[1];
		Assert.Equal(Vector2.down, hit.normal);
		Near(new Vector2(0.516f, -0.48f), hit.point);
	}

	[Theory]
	[InlineData(28)]
	[InlineData(27)]
	public void GemOnTheBallsPathIsTouched(int gem)
	{
		sm = Play.Game(1);
		// A fixed seed makes the volley repeatable.
		UnityEngine.Random.InitState(7);
		Place(0, 0, gem);
		Place(1, -1, 27);	// off the path
		Program.Run("drag 0 -4 0 2");
		Host.Run(0.6f);
		// Gem 27 deflects balls, so some ball tilts more than 0.05 off vertical and the gem stays
		// in its cell. Gem 28 adds one ball (51) and leaves the grid. The 27 at (1,-1) must stay
		// untouched, or the 28 case would see turned balls too.
		bool turned = Host.Objects.Any(o => o.name == "Ball(Clone)" && Mathf.Abs(o.transform.up.x) > 0.05f);
		Assert.Equal(gem == 27, turned);
		Assert.Equal(gem == 28 ? 51 : 50, sm.Shooter.numOfBalls);
		Assert.Equal(gem == 28 ? 0 : 27, Val(0, 0));
	}

	[Fact]
	public void TrackIsDrawnOnlyOutsideTheDownwardArc()
	{
		sm = Play.Game(1);
		// The track appears at 0° and up to ±85°, but not from ±86° through 180°.
		foreach (var (angle, draws) in new[] { (85f, true), (86f, false), (180f, false), (-86f, false), (-85f, true), (0f, true) })
		{
			// Each angle starts from a cleared track, and a frame is stepped after removing and
			// after drawing so scheduled destroys and new objects settle before counting.
			sm.Shooter.RemoveTrackBalls();
			Host.Step();
			sm.Shooter.DrawBallTrack(angle);
			Host.Step();
			Assert.True(draws == Count("BallTrack(Clone)") > 0, "angle " + angle);
		}
	}

	[Fact]
	public void BonusBallsLastOneVolley()
	{
		sm = Play.Game(1);
		Program.Run("tap -0.7 -6.6");
		// Tapping (-0.7, -6.6) doubles the balls to 100 for one volley; after it fires, 50 remain.
		Assert.Equal(100, sm.Shooter.numOfBalls);
		Play.Shoot(0.3f, 2, 6);
		Assert.Equal(50, sm.Shooter.numOfBalls);
		Program.Run("tap -0.7 -6.6");
		Program.Run("drag 0 -4 0.3 2");
		Host.Run(0.2f);
		Program.Run("tap 0 -7");	// recalled before the last ball is fired
		Host.Run(3);
		// Recalling mid-volley still uses up the bonus, so the count is back to 50.
		Assert.Equal(50, sm.Shooter.numOfBalls);
	}

	[Fact]
	public void BlockColourFollowsLife()
	{
		sm = Play.Game(1);
		int v;
		Block b = sm.getCellInfo(0, 5, out v).GetComponent<Block>();
		// At life 5 or less the sprite is b00 whatever the max, even at 4/4. Above that the test
		// expects 30/60 → b05, 6/10 → b06, and both 60/60 and 59/60 → b10.
		foreach (var (life, max, sprite) in new[] { (4, 60, "b00"), (4, 4, "b00"), (5, 60, "b00"), (60, 60, "b10"), (30, 60, "b05"), (59, 60, "b10"), (6, 10, "b06") })
		{
			b.SetNumLife(life, max);
			Assert.Equal(sprite, b.GetComponent<SpriteRenderer>().sprite.name);
		}
	}

	[Fact]
	public void GridQueries()
	{
		sm = Play.Game(1);
		Assert.Equal(0, sm.GetNumOfGems());
		int v;
		Assert.Equal("Block(Clone)", sm.getCellInfo(0, 5, out v).name);
		Assert.Equal(10, v);
		Assert.Null(sm.getCellInfo(0, 4, out v));
		// v is preset to 7 to show that an off-grid query, (±5, 0) or (0, ±6), overwrites it with
		// 0 as well as returning null.
		foreach (var (x, y) in new[] { (5, 0), (-5, 0), (0, 6), (0, -6) }) { v = 7; Assert.Null(sm.getCellInfo(x, y, out v)); Assert.Equal(0, v); }

		// solid corner and open corner of Tri1 (top-left) .. Tri4 (bottom-left), at x -4..-1
		float[,] solid = { { -0.3f, 0.3f }, { 0.3f, 0.3f }, { 0.3f, -0.3f }, { -0.3f, -0.3f } };
		for (int t = 0; t < 4; t++)
		{
			Place(t - 4, 0, t + 1, 3);
			// For Tri1 at x = -4, the solid sample is (-4.3, 0.3) and the open one (-3.7, -0.3).
			Assert.Equal(t + 1, sm.checkPosInBlockTriArea(t - 4 + solid[t, 0], solid[t, 1]));
			Assert.Equal(0, sm.checkPosInBlockTriArea(t - 4 - solid[t, 0], -solid[t, 1]));
		}
		Place(1, 0, 28);
		// Values 28 and 23 are counted by GetNumOfGems (2 at the end), and the 28 at (1,0) reads 0
		// at its centre.
		Place(2, 0, 23);
		// a ball of radius 0.15 that overlaps a block or a triangle's solid half; touching a face is no overlap
		Assert.Equal(1, sm.checkPosInBlockTriArea(-3.9f, -0.1f));	// 0.14 from Tri1's slanted face
		Assert.Equal(0, sm.checkPosInBlockTriArea(-3.89f, -0.11f));	// 0.156 from it
		Assert.Equal(10, sm.checkPosInBlockTriArea(0.45f, 4.6f));
		Assert.Equal(10, sm.checkPosInBlockTriArea(0.5f, 5));	// the gap between two blocks
		// The blocks' bottom face is at 5 - 0.48 = 4.52. A centre 0.15 below it, at 4.37, only
		// touches and reads 0; 4.38 overlaps by 0.01.
		Assert.Equal(10, sm.checkPosInBlockTriArea(0.5f, 4.38f));
		Assert.Equal(0, sm.checkPosInBlockTriArea(0.5f, 4.37f));	// touching their bottom faces
		Assert.Equal(0, sm.checkPosInBlockTriArea(1, 0));
		Assert.Equal(0, sm.checkPosInBlockTriArea(3, 0));
		Assert.Equal(2, sm.GetNumOfGems());
	}

	[Theory]
	[InlineData(11, "1100000")]
	[InlineData(12, "0011000")]
	[InlineData(13, "1111000")]
	[InlineData(14, "1010110")]
	public void BombClearsItsPattern(int bomb, string gone)
	{
		sm = Play.Game(1);
		var cells = new[] { (-1, 0), (2, 0), (0, 1), (0, -2), (1, 1), (-1, -1), (2, 2) };
		foreach (var (x, y) in cells) Place(x, y, 10, 5);
		// The bomb has 1 life, so a single GotDamage sets it off. The seven 5-life blocks then
		// show its pattern: 11 clears the row cells (-1,0) and (2,0), 12 the column cells (0,1)
		// and (0,-2), 13 all four, and 14 only the ring next to it.
		Place(0, 0, bomb, 1);
		int v;
		sm.getCellInfo(0, 0, out v).GetComponent<BlockBase>().GotDamage();
		// One frame lets the scheduled destroys take effect before the cells are read.
		Host.Step();
		Assert.Equal(0, Val(0, 0));
		for (int i = 0; i < cells.Length; i++)
			Assert.True(gone[i] == '1' ? Val(cells[i].Item1, cells[i].Item2) == 0 : Life(cells[i].Item1, cells[i].Item2) == 5, "cell " + cells[i]);
	}

	[Theory]
	[InlineData(-4, true)]
	[InlineData(-3, false)]
	public void BlockReachingBottomRowOpensRemove3Lines(int row, bool popup)
	{
		sm = Play.Game(1);
		Place(4, row, 10, 9);
		// One turn moves the block down a row, found at row - 1. From -4 it reaches -5, opening
		// the popup and leaving the stage in Result. From -3 it only reaches -4, and play returns
		// to Ready.
		Play.Shoot(0.3f, 2, 4);
		Assert.Equal(popup, Play.Active("PopupRemove3lines"));
		Assert.Equal(popup ? StageStatus.Result : StageStatus.Ready, sm.Get_CurrStatus());
		Assert.Equal(10, Val(4, row - 1));
	}

	[Theory]
	[InlineData(2, 3)]
	[InlineData(3, 2)]
	[InlineData(4, 2)]
	[InlineData(5, 1)]
	public void StarsByTurns(int turn, int stars)
	{
		sm = Play.Game(1);	// stage 1: "2 4"
		// turn is set directly before DoDel1Line clears the stage. Turn 2 gives 3 stars, turns 3
		// and 4 give 2, and turn 5 gives 1, always with score 7 and 10 rubies per star.
		typeof(StageManager).GetField("turn", Priv).SetValue(sm, turn);
		sm.DoDel1Line();
		Host.Run(2);
		int n = 0;
		Assert.Equal(7, Play.Shared.GetScore(1, ref n));
		Assert.Equal(stars, n);
		Assert.Equal(10 * stars, DataManager.Instance.GetRubyCount());
		Assert.True(Play.Active("ResultClear"));
	}

	[Fact]
	public void UndoRestoresBoardAndScore()
	{
		sm = Play.Game(1);
		DataManager.Instance.DoIncome(IncomeType.Shop, ItemType.Ruby, 200);
		// The undo is priced at 200, matching the 200 rubies just added, so tapping (3.4, -7)
		// spends them all.
		sm.BottomB.GetComponent<BottomBHandler>().SetButtonUndo(200);
		Program.Run("drag 0 -4 0.3 2");
		Host.Run(0.7f);
		Assert.Equal(0, Val(0, 5));
		Program.Run("tap 3.4 -7");
		Host.Run(2);
		Assert.Equal(StageStatus.Ready, sm.Get_CurrStatus());
		Assert.Equal(0, DataManager.Instance.GetRubyCount());
		// Row 5 lives return to their start: 1 at even x (-2, 0, 2) and 2 at odd x.
		for (int x = -2; x <= 2; x++) Assert.Equal(x % 2 == 0 ? 1 : 2, Life(x, 5));
		sm.DoDel1Line();
		Host.Run(2);
		int n = 0;
		Assert.Equal(7, Play.Shared.GetScore(1, ref n));
	}

	[Theory]
	[InlineData(0, 0f, 0.5f, 0.5f)]
	[InlineData(75, 0.25f, 0.5f, 0.5f)]
	[InlineData(100, 40f / 60, 1f, 0.5f)]
	[InlineData(120, 1f, 1f, 1f)]
	public void ClearGaugeByTotalStars(int total, float fill, float reward1, float reward2)
	{
		sm = Play.Game(1);
		// The expected fills fit (total - 60) / 60: 75 gives 15/60 = 0.25, 100 gives 40/60 and 120
		// gives 1, while 0 stays 0. Reward icons are alpha 1 once reached and 0.5 otherwise:
		// GaugeReward1 from 100, GaugeReward2_1 only at 120.
		sm.Menu.ShowStageClear(1, 3, total, 0);
		Host.Run(1.5f);
		Assert.Equal(fill, Fill("Gauge"), 4);
		Assert.Equal(reward1, GameObject.Find("GaugeReward1").GetComponent<Image>().color.a);
		Assert.Equal(reward2, GameObject.Find("GaugeReward2_1").GetComponent<Image>().color.a);
	}

	[Fact]
	public void Remove3LinesCountdownFailsAndShopPausesIt()
	{
		sm = Play.Game(1);
		Place(4, -4, 10, 9);
		Play.Shoot(0.3f, 2, 4);
		Assert.True(Play.Active("PopupRemove3lines"));
		float start = Fill("CountdownGauge");
		Host.Run(5);
		float half = Fill("CountdownGauge");
		// About half the gauge drains in 5 s, so the whole countdown lasts about 10 s.
		Assert.InRange(start - half, 0.45f, 0.55f);
		Play.Click("ButtonRemove3linesYes");	// no rubies: the shop
		Assert.True(Play.Active("Shop"));
		// With the shop open for 15 s, the gauge holds its value and no failure result appears.
		Host.Run(15);
		Assert.Equal(half, Fill("CountdownGauge"), 2);
		Assert.False(Play.Active("ResultFail"));
		Play.Click("ButtonShopClose");
		// This leaves about one second of countdown, so the popup is still up; two more seconds
		// end it in ResultFail.
		Host.Run(half * 10 - 1);
		Assert.True(Play.Active("PopupRemove3lines"));
		Host.Run(2);
		Assert.False(Play.Active("PopupRemove3lines"));
		Assert.True(Play.Active("ResultFail"));
	}
}
