/*
 * Runs the game scene. It fills a 9 by 11 grid of blocks and gems from a stage file, from a random
 * classic row, or from random 100-ball rows. It also tracks turn, score and status and reacts to
 * callbacks from the shooter, blocks and gems. cellVal holds each cell's type number, cellMax
 * holds the life the cell started with (added to score when the block dies), and cellObj holds the
 * instance, all indexed [x + 4, y + 5]. A turn runs: CurrStatus_ShotStart snapshots the grid for
 * undo, balls fly, BlocksDown moves every row down one step, and then the result or NextTurn
 * follows. Items and the golden aim change the grid or the shooter between shots.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

// 게임씬 관리자: 스테이지 로딩, 블럭 그리드, 턴, 결과, 아이템
public class StageManager : MonoBehaviour {
	public GameObject Block;				// prefab "Block" (Block), cell 10
	public GameObject BombBlock;			// prefab "BombBlock" (BombBlock), cells 11-14
	public GameObject Tri1, Tri2, Tri3, Tri4;	// prefabs "Tri1".."Tri4" (Block), cells 1-4
	public GameObject Def_block;			// prefab "Def_block" (DefenseBlock), cell 15
	public GameObject Gem_21_h, Gem_22_v, Gem_23_c, Gem_27_a, Gem_28_b;	// gem prefabs (GemBase), cells 21/22/23/27/28
	public GameObject BottomA1, BottomA2;	// aim bars page 1 and 2 (null when the scene has the single BottomA); built active, hidden here after the first frame
	public GameObject BottomA;				// the single aim bar (null when BottomA1/BottomA2 exist); built active
	public GameObject BottomB;				// the bar while balls fly; built active, hidden here after the first frame
	public PopupMenu Menu;					// the scene's PopupMenu
	public UIShop Shop;						// the scene's shop (the same one PopupMenu.Shop holds)
	public BallShooter Shooter;				// the "Shooter" object

	/// <summary>
	/// For example, world cell (-4, -5) is [0, 0] and world cell (4, 5) is [8, 10].
	/// </summary>
	const int W = 9, H = 11;				// columns x -4..4, rows y -5..5
	int[,] cellVal = new int[W, H];
	int[,] cellMax = new int[W, H];
	GameObject[,] cellObj = new GameObject[W, H];
	/// <summary>
	/// These are filled at every shot start and read by RestoreStageStatusForUndo. Life is stored
	/// only for block cells; the others store 0.
	/// </summary>
	int[,] undoVal = new int[W, H], undoLife = new int[W, H], undoMax = new int[W, H];
	int undoScore, undoTurn;
	List<GameObject> usedGems = new List<GameObject>();	// 레이저 젬: 턴이 끝나면 사라짐

	SharedData sharedData;
	/// <summary>
	/// diedValue is written by BlockDie and read by BlockBombed right after it. lastPage is the aim
	/// bar page that NextTurn shows again.
	/// </summary>
	int stage, turn, score, turns3star, turns2star, lastPage = 1, gaugeReward2, diedValue;
	StageStatus status, pausedStatus;
	SpeedStatus speedStatus;
	float shotTime;
	bool turnRunning, usedAddBalls, usedLaserGem, usedDefense, goldenTried, goldenOn = true;

	void Start() {
		StartCoroutine(StartStage());
	}

	// 한 프레임 기다려 슈터, 팝업, 바들의 Start가 먼저 끝나게 한다.
	IEnumerator StartStage() {
		yield return null;
		sharedData = GameObject.Find("SharedData").GetComponent<SharedData>();
		stage = sharedData.getStageNum();
		// Both shop callbacks only refresh the popup ruby counts.
		Shop.SetCallback(RubyChanged);
		Shop.SetCallbackRewardAdsLobby(RubyChanged);
		Shop.gameObject.SetActive(false);
		// Restart fills the board and the shooter's ball count before the ball skin is changed.
		Restart();
		Shooter.ChangeBallShooter(DataManager.Instance.GetUseBallIndex());
		Menu.OnOffPopupHelp(sharedData.isFirstPlay());
		sharedData.setFirstPlay(false);
		if (!DataManager.Instance.HasAdsRemovePass())
			DataManager.Instance.ShowBannerAdsTop2();
		DataManager.Instance.AppsFlyerTrackEvent_PlayCount();
	}

	void RubyChanged(int n) {
		Menu.RefreshPopupRubyNum();
	}

	// ---- modes, status ------------------------------------------------

	public bool IsClassicMode() { return stage == -1; }
	/// <summary>
	/// A stage number of -1 marks classic mode and 99999 marks 100-ball mode. Any other number is a
	/// stage file.
	/// </summary>
	public bool Is100ballsMode() { return stage == 99999; }
	public int GetSelectedStage() { return stage; }
	public int GetPassedDaysSinceInstall() { return DataManager.Instance.GetPassedDaysSinceAppInstall(); }
	public float GetBallRadius() { return 0.15f; }
	public BallType GetBallType() { return (BallType)DataManager.Instance.GetUseBallIndex(); }
	public StageStatus Get_CurrStatus() { return status; }
	public bool IsAnyPopup() { return Menu.IsAnyPopup(); }

	void SetStatus(StageStatus s) {
		// While paused, a new status is kept for the resume. For example, if the shot ends during
		// a pause, pausedStatus becomes ShotCompleted and CurrStatus_Paused(false) restores it.
		if (status == StageStatus.Paused) pausedStatus = s;
		else status = s;
	}

	public void CurrStatus_ShotStart() {
		// A shot starts only when the stage is Ready and no popup is open.
		if (status != StageStatus.Ready || IsAnyPopup())
			return;
		for (int ix = 0; ix < W; ix++) for (int iy = 0; iy < H; iy++) {
			undoVal[ix, iy] = cellVal[ix, iy];
			undoMax[ix, iy] = cellMax[ix, iy];
			undoLife[ix, iy] = IsBlock(cellVal[ix, iy]) ? cellObj[ix, iy].GetComponent<BlockBase>().GetNumLife() : 0;
		}
		undoScore = score;
		undoTurn = turn;
		SwitchBottomUI(false, 0);
		// The undo button is set up from the current ruby count as the B bar appears.
		BottomB.GetComponent<BottomBHandler>().SetButtonUndo(DataManager.Instance.GetRubyCount());
		turnRunning = true;
		shotTime = 0;
		speedStatus = SpeedStatus.Normal;
		// status is set directly, not through SetStatus, because Ready is not Paused.
		status = StageStatus.ShotStarted;
		Shooter.StartShooting();
	}

	public void CurrStatus_ShotEnd() {
		SetStatus(StageStatus.ShotCompleted);
	}

	public void CurrStatus_Paused(bool paused) {
		// A second pause does nothing, so pausedStatus is never overwritten with Paused.
		if (paused && status != StageStatus.Paused) {
			pausedStatus = status;
			status = StageStatus.Paused;
		} else if (!paused && status == StageStatus.Paused) {
			status = pausedStatus;
		}
	}

	// 공이 오래 날면 속도 올리기
	void Update() {
		if (!turnRunning || status == StageStatus.Paused)
			return;
		shotTime += Time.deltaTime;
		// The timer counts only while a turn runs and the game is not paused. For example, at 4.2
		// s a Normal speed becomes Up1st, and past 10 s it moves to Up2nd.
		if (shotTime > 10f && speedStatus < SpeedStatus.Up2nd) speedStatus = SpeedStatus.Up2nd;
		else if (shotTime > 4f && speedStatus == SpeedStatus.Normal) speedStatus = SpeedStatus.Up1st;

		if (speedStatus == SpeedStatus.Up1st) {
			float v = Shooter.SpeedUpBalls(1);
			// Speed-up repeats every frame until SpeedUpBalls returns 30 or more (40 in the second
			// step) or returns 0. The step then moves to its end state and stops.
			if (v >= 30f || v == 0f) speedStatus = SpeedStatus.Up1stEnd;
		} else if (speedStatus == SpeedStatus.Up2nd) {
			float v = Shooter.SpeedUpBalls(2);
			if (v >= 40f || v == 0f) speedStatus = SpeedStatus.Up2ndEnd;
		}
	}

	// ---- grid ---------------------------------------------------------

	bool IsBlock(int v) { return v > 0 && v < (int)ObjType.RectDefense; }

	public GameObject getCellInfo(int x, int y, out int value) {
		value = 0;
		// Outside the board, this returns null with value 0, so callers can probe neighbouring
		// cells without checking bounds.
		if (x < -4 || x > 4 || y < -5 || y > 5)
			return null;
		value = cellVal[x + 4, y + 5];
		return cellObj[x + 4, y + 5];
	}

	// (x, y)에 중심을 둔 공(반지름 GetBallRadius())이 블럭이나 삼각형의 채워진 부분과 겹치면 그 값, 면에 닿기만 하거나 떨어져 있으면 0
	public int checkPosInBlockTriArea(float x, float y) {
		int rx = Mathf.RoundToInt(x), ry = Mathf.RoundToInt(y);
		// Only the 3 by 3 cells around the nearest cell centre are checked. Empty cells and gems
		// are skipped, so defense blocks and bombs count as solid.
		for (int cx = rx - 1; cx <= rx + 1; cx++) for (int cy = ry - 1; cy <= ry + 1; cy++) {
			int v;
			getCellInfo(cx, cy, out v);
			if (v == 0 || v > (int)ObjType.GemStart)
				continue;
			Vector2 p = new Vector2(x - cx, y - cy);
			// p is the ball centre relative to the cell centre. For example, a ball at (0.5, 0)
			// next to a Rect at (0, 0) gives p (0.5, 0), q (0.48, 0), distance 0.02, which is
			// under 0.1499, so it returns 10.
			Vector2 q = new Vector2(Mathf.Clamp(p.x, -0.48f, 0.48f), Mathf.Clamp(p.y, -0.48f, 0.48f));	// 사각형에서 가장 가까운 점
			// For example, Tri1 gives n (-1, 1), pointing to its top-left filled half.
			Vector2 n = new Vector2(v == (int)ObjType.Tri1 || v == (int)ObjType.Tri4 ? -1 : 1, v <= (int)ObjType.Tri2 ? 1 : -1);	// 삼각형의 채워진 쪽
			if (v <= (int)ObjType.Tri4 && Vector2.Dot(q, n) < 0) {	// 그 점이 빈 쪽이면 가장 가까운 점은 대각선 위
				Vector2 d = new Vector2(n.y, -n.x);
				// d = (n.y, -n.x) runs along the diagonal and has length √2, so (p·d)/2 is p's
				// coordinate along d. Clamping it to ±0.48 keeps q between the diagonal's two
				// corners, for example (-0.48, -0.48) and (0.48, 0.48) for Tri1.
				q = d * Mathf.Clamp(Vector2.Dot(p, d) / 2, -0.48f, 0.48f);
			}
			// The comparison is strict with a 0.0001 margin, so a ball exactly touching a face
			// returns 0.
			if ((p - q).magnitude < GetBallRadius() - 0.0001f)
				return v;
		}
		return 0;
	}

	public int GetNumOfGems() {
		int n = 0;
		foreach (int v in cellVal) if (v > (int)ObjType.GemStart) n++;
		return n;
	}

	int CountBlocks() {
		int n = 0;
		// Defense blocks and gems are not counted, so only real blocks decide a clear.
		foreach (int v in cellVal) if (IsBlock(v)) n++;
		return n;
	}

	GameObject PrefabOf(int v) {
		switch ((ObjType)v) {
			case ObjType.Tri1: return Tri1;
			case ObjType.Tri2: return Tri2;
			case ObjType.Tri3: return Tri3;
			case ObjType.Tri4: return Tri4;
			case ObjType.Rect: return Block;
			case ObjType.RectDefense: return Def_block;
			case ObjType.GemHorz: return Gem_21_h;
			case ObjType.GemVert: return Gem_22_v;
			case ObjType.GemCross: return Gem_23_c;
			case ObjType.GemAngle: return Gem_27_a;
			case ObjType.GemBall: return Gem_28_b;
		}
		// Any value not listed, such as the bomb values 11 to 14, gets the BombBlock prefab.
		return BombBlock;
	}

	void MakeCell(int ix, int iy, int v, int life, int max) {
		// The world position is (ix - 4, iy - 5), the inverse of the grid index.
		GameObject o = Instantiate(PrefabOf(v), new Vector3(ix - 4, iy - 5, 0f), Quaternion.identity);
		// Only blocks take a life. Gems and defense blocks are made with life 0.
		if (IsBlock(v))
			o.GetComponent<BlockBase>().SetNumLife(life, max);
		cellObj[ix, iy] = o;
		cellVal[ix, iy] = v;
		cellMax[ix, iy] = max;
	}

	void ClearCell(int ix, int iy) {
		// Unity's bool test on the object is false once it has been destroyed, so a block that has
		// already died is not destroyed again.
		if (cellObj[ix, iy]) Destroy(cellObj[ix, iy]);
		cellObj[ix, iy] = null;
		cellVal[ix, iy] = 0;
		cellMax[ix, iy] = 0;
	}

	void ClearBoard() {
		for (int ix = 0; ix < W; ix++) for (int iy = 0; iy < H; iy++) ClearCell(ix, iy);
		usedGems.Clear();
	}

	// stage/N.txt: "t3 t2", 그 다음 위(y 5)부터 9칸씩 최대 8줄: "." 빈칸, "type:life" 블럭, "type" 젬
	void LoadBoard() {
		if (IsClassicMode()) {
			GenClassicRow(1);
		} else if (Is100ballsMode()) {
			// Rows iy 5 to 10 are world y 0 to 5. Each cell has a one-in-two chance of a Rect with
			// life 10 to 59, since Random.Range's int upper bound is excluded.
			for (int iy = 5; iy < H; iy++) for (int ix = 0; ix < W; ix++)
				if (Random.Range(0, 2) == 0) {
					int life = Random.Range(10, 60);
					MakeCell(ix, iy, (int)ObjType.Rect, life, life);
				}
		} else {
			string[] lines = Resources.Load<TextAsset>("stage/" + stage).text.Split('\n');
			string[] t = lines[0].Trim().Split(' ');
			turns3star = int.Parse(t[0]);
			turns2star = int.Parse(t[1]);
			for (int r = 1; r < lines.Length && r <= 8; r++) {
				string[] tok = lines[r].Trim().Split(' ');
				for (int ix = 0; ix < W && ix < tok.Length; ix++) {
					if (tok[ix] == "." || tok[ix] == "") continue;
					string[] p = tok[ix].Split(':');
					int life = p.Length > 1 ? int.Parse(p[1]) : 0;
					MakeCell(ix, H - r, int.Parse(p[0]), life, life);
				}
			}
		}
	}

	// 클래식: 맨 윗줄에 반반 확률로 블럭(life = turn), 빈칸 하나에 공 젬
	void GenClassicRow(int life) {
		List<int> empty = new List<int>();
		for (int ix = 0; ix < W; ix++) {
			// A new row always goes into the top row, iy 10, which BlocksDown has just emptied.
			if (Random.Range(0, 2) == 0) MakeCell(ix, H - 1, (int)ObjType.Rect, life, life);
			else empty.Add(ix);
		}
		// At most one ball gem is placed, and only in a column left empty. A full row gets no gem.
		if (empty.Count > 0)
			MakeCell(empty[Random.Range(0, empty.Count)], H - 1, (int)ObjType.GemBall, 0, 0);
	}

	// ---- blocks, gems -------------------------------------------------

	public void BlockDie(Vector3 pos) {
		// Only the cell is forgotten here; the object is left for the block itself. Score gains
		// the block's starting life. For example, a block loaded as "10:25" adds 25 however many
		// hits it took.
		int ix = Mathf.RoundToInt(pos.x) + 4, iy = Mathf.RoundToInt(pos.y) + 5;
		if (ix < 0 || ix >= W || iy < 0 || iy >= H)
			return;
		diedValue = cellVal[ix, iy];
		score += cellMax[ix, iy];
		cellObj[ix, iy] = null;
		cellVal[ix, iy] = 0;
		cellMax[ix, iy] = 0;
		if (CountBlocks() == 0)
			AllBlocksGone();
	}

	void AllBlocksGone() {
		// The Invoke calls check turnRunning, so it is set to true first. In classic mode an empty
		// board does not end the stage.
		if (status == StageStatus.Ready) {	// 아이템으로 다 깼을 때
			if (IsClassicMode()) return;
			turnRunning = true;
			status = StageStatus.ShotCompleted;
			Invoke(Is100ballsMode() ? "CurrStatus_Result_100balls" : "BlocksDown", 0.8f);
		} else {
			// Clearing all blocks during a shot recalls the balls, which ends the shot.
			Shooter.StopShootingAndWithdrawBalls();
		}
	}

	// 고른 칸의 블럭마다 한 대씩 (dieNow면 즉사). 맞는 동안 다른 블럭이 죽어도 칸을 다시 확인한다.
	void HitCells(System.Func<int, int, bool> pick, bool dieNow) {
		List<int> idx = new List<int>();
		List<GameObject> objs = new List<GameObject>();
		for (int x = 0; x < W; x++) for (int y = 0; y < H; y++)
			if (pick(x, y) && IsBlock(cellVal[x, y])) {
				// Each cell's index and its object are recorded before any hit, because a hit can
				// set off bombs that clear or refill other cells. For example, (3, 7) is stored as
				// 40, and 40 / 11 = 3 and 40 % 11 = 7.
				idx.Add(x * H + y);
				objs.Add(cellObj[x, y]);
			}
		// A cell whose object has changed since it was recorded is skipped.
		for (int i = 0; i < objs.Count; i++)
			if (cellObj[idx[i] / H, idx[i] % H] == objs[i])
				objs[i].GetComponent<BlockBase>().GotDamage(dieNow);
	}

	// 11 가로줄, 12 세로줄, 13 둘 다, 14 주변 8칸
	public void BlockBombed(GameObject bomb) {
		ObjType v = (ObjType)diedValue;	// BlockDie가 바로 전에 이 폭탄의 값을 남겼다
		int ix = Mathf.RoundToInt(bomb.transform.position.x) + 4, iy = Mathf.RoundToInt(bomb.transform.position.y) + 5;
		// The 3 by 3 area includes the bomb's own cell, which BlockDie has already emptied, so it
		// is not hit.
		HitCells((x, y) => ((v == ObjType.RectHorz || v == ObjType.RectCross) && y == iy) || ((v == ObjType.RectVert || v == ObjType.RectCross) && x == ix)
			|| (v == ObjType.RectNeigb && Mathf.Abs(x - ix) <= 1 && Mathf.Abs(y - iy) <= 1), true);
	}

	public void GemTouched(GameObject gem) {
		int ix = Mathf.RoundToInt(gem.transform.position.x) + 4, iy = Mathf.RoundToInt(gem.transform.position.y) + 5;
		ObjType v = (ObjType)cellVal[ix, iy];
		// A ball gem gives one ball and disappears at once. A horizontal, vertical or cross gem
		// hits blocks without killing them and stays until BlocksDown. Other gem values do nothing
		// here.
		if (v == ObjType.GemBall) {
			Shooter.AddBalls(1);
			ClearCell(ix, iy);
		} else if (v >= ObjType.GemHorz && v <= ObjType.GemCross) {
			if (!usedGems.Contains(gem)) usedGems.Add(gem);
			HitCells((x, y) => (v != ObjType.GemVert && y == iy) || (v != ObjType.GemHorz && x == ix), false);
		}
	}

	// ---- turn end -----------------------------------------------------

	public void BlocksDown() {
		// turnRunning is cleared at once, so a second call in the same turn returns without moving
		// anything.
		if (!turnRunning)
			return;
		turnRunning = false;
		if (!IsClassicMode() && CountBlocks() == 0) {
			StageClear();
			return;
		}
		for (int ix = 0; ix < W; ix++) for (int iy = 0; iy < H; iy++)
			if (cellVal[ix, iy] == (int)ObjType.RectDefense || usedGems.Contains(cellObj[ix, iy])) ClearCell(ix, iy);
		usedGems.Clear();

		// Rows are walked upward, so each row moves into the row below, which has just been
		// emptied. Anything still in row 0 is destroyed. iy - 6 is the world y of row iy - 1.
		for (int iy = 0; iy < H; iy++) for (int ix = 0; ix < W; ix++) {
			if (cellObj[ix, iy] == null) continue;
			if (iy == 0) { ClearCell(ix, iy); continue; }
			cellObj[ix, iy - 1] = cellObj[ix, iy];
			cellVal[ix, iy - 1] = cellVal[ix, iy];
			cellMax[ix, iy - 1] = cellMax[ix, iy];
			cellObj[ix, iy - 1].transform.position = new Vector3(ix - 4, iy - 6, 0f);
			cellObj[ix, iy] = null;
			cellVal[ix, iy] = 0;
			cellMax[ix, iy] = 0;
		}
		if (IsClassicMode())
			GenClassicRow(turn + 1);

		bool reached = false;
		for (int ix = 0; ix < W; ix++) {
			// Gems that reach the bottom row are removed. A block there ends the turn with the
			// remove-3-lines offer instead of a new turn.
			if (cellVal[ix, 0] > (int)ObjType.GemStart) ClearCell(ix, 0);
			if (IsBlock(cellVal[ix, 0])) reached = true;
		}
		if (reached) {
			SetStatus(StageStatus.Result);
			Menu.ShowPopupRemove3lines(DataManager.Instance.GetRubyCount());
			return;
		}
		NextTurn();
	}

	void NextTurn() {
		turn++;
		// Every item can be used once per turn, so each turn resets all three item flags.
		usedAddBalls = usedLaserGem = usedDefense = false;
		speedStatus = SpeedStatus.Normal;
		SetStatus(StageStatus.Ready);
		Shooter.EnableBallTrack();
		SwitchBottomUI(true, lastPage);
		if (BottomA1) {
			BottomA1Handler h = BottomA1.GetComponent<BottomA1Handler>();
			h.SetButtonBallAdd(DataManager.Instance.GetBallAddCount(), true);
			h.SetButtonLaserGem(DataManager.Instance.GetLaserGemCount(), true);
			h.SetButtonDefense(DataManager.Instance.GetDefenseCount(), true);
		} else if (BottomA) {
			BottomA.GetComponent<BottomAHandler>().SetButtonBallAdd(DataManager.Instance.GetBallAddCount(), true);
		}
	}

	void StageClear() {
		SetStatus(StageStatus.Result);
		// For example, with turns3star 5 and turns2star 8, clearing on turn 7 gives 2 stars and 20
		// rubies.
		int stars = turn <= turns3star ? 3 : (turn <= turns2star ? 2 : 1);
		int before = sharedData.GetTotalNumStar();
		sharedData.SaveScore(stage, score, stars);
		sharedData.SaveLast(stage);
		int after = sharedData.GetTotalNumStar();
		DataManager.Instance.DoIncome(IncomeType.RewardClearStage, ItemType.Ruby, 10 * stars);
		// 별 게이지: 60개 주기에서 30개 루비 50, 60개 두번째 보상
		for (int k = before + 1; k <= after; k++) {
			if (k % 60 == 30)
				DataManager.Instance.DoIncome(IncomeType.RewardClearStage, ItemType.Ruby, 50);
			else if (k % 60 == 0 && gaugeReward2 == 2)
				DataManager.Instance.DoIncome(IncomeType.RewardClearStage, ItemType.Lightening, 1);
			else if (k % 60 == 0 && gaugeReward2 == 3)
				DataManager.Instance.DoIncome(IncomeType.RewardClearStage, ItemType.AddBalls, 1);
			else if (k % 60 == 0)
				DataManager.Instance.DoIncome(IncomeType.RewardClearStage, ItemType.Ruby, 100);
		}
		DataManager.Instance.IncWinCountShowInterAds(stage);
		Menu.ShowStageClear(stage, stars, after, DataManager.Instance.GetRubyCount());
	}

	public void NextStage() {
		Menu.DeactiveStageClear();
		// If there is no file for the next stage, play ends and the game returns to the lobby.
		if (Resources.Load<TextAsset>("stage/" + (stage + 1)) == null) {	// 마지막 스테이지 다음은 로비로
			QuitPlay();
			SceneManager.LoadScene("Lobby");
			return;
		}
		stage++;
		sharedData.setStageNum(stage);
		goldenTried = false;
		Shooter.Restart();
		Restart();
	}

	public void Remove3lines() {
		// This clears rows iy 0 to 2, that is, world y -5 to -3, including any gems and defense
		// blocks there.
		for (int ix = 0; ix < W; ix++) for (int iy = 0; iy < 3; iy++) ClearCell(ix, iy);
		if (!IsClassicMode() && CountBlocks() == 0) {
			StageClear();
			return;
		}
		NextTurn();
	}

	public void ProcessStaggeFail() {
		SetStatus(StageStatus.Result);
		if (IsClassicMode()) {
			int best = DataManager.Instance.GetClassicBestScore();
			// In classic mode the score is the number of turns reached.
			if (turn > best) {
				best = turn;
				DataManager.Instance.SetClassicBestScore(best);
			}
			Menu.ShowClassicResult(turn, best, DataManager.Instance.GetRubyCount());
		} else {
			DataManager.Instance.ResetWinCount();
			Menu.ShowStageFail(stage, sharedData.GetTotalNumStar(), DataManager.Instance.GetRubyCount());
		}
	}

	public void CurrStatus_Result_100balls() {
		if (!turnRunning)
			return;
		turnRunning = false;
		SetStatus(StageStatus.Result);
		Menu.Show100ballsResult(score, DataManager.Instance.GetRubyCount());
	}

	// 보드, 턴, 점수 처음부터
	public void Restart() {
		// This cancels a pending BlocksDown or 100-ball result queued by AllBlocksGone, so it
		// cannot fire on the new board.
		CancelInvoke();
		ClearBoard();
		LoadBoard();
		turn = 0;
		score = 0;
		turnRunning = false;
		Shooter.SetNumOfBallsByStage(stage);
		// This cycles 2, 3, 4 every 60 stars. For example, a total of 0 to 59 gives 2, 60 to 119
		// gives 3, and 120 to 179 gives 4.
		gaugeReward2 = 2 + (sharedData.GetTotalNumStar() / 60) % 3;
		Menu.SetGaugeReward(1, gaugeReward2);
		if (IsClassicMode() || Is100ballsMode()) Menu.DeactivePopupStart();
		else Menu.ActivePopupStart();
		// status is assigned directly, so even a paused state is replaced. NextTurn then sets
		// Ready and turn 1.
		status = StageStatus.None;
		lastPage = 1;
		NextTurn();
	}

	public void RestoreStageStatusForUndo() {
		CancelInvoke();
		ClearBoard();
		for (int ix = 0; ix < W; ix++) for (int iy = 0; iy < H; iy++)
			if (undoVal[ix, iy] != 0) MakeCell(ix, iy, undoVal[ix, iy], undoLife[ix, iy], undoMax[ix, iy]);
		score = undoScore;
		turnRunning = false;
		Shooter.RestoreShooterStatus();
		// One is subtracted because NextTurn adds one back.
		turn = undoTurn - 1;
		NextTurn();
	}

	public void QuitPlay() {
		Shooter.StopShootingAndWithdrawBalls();
		DataManager.Instance.HideBannerAdsTop2();
	}

	// ---- items ----------------------------------------------------------

	public void DoDamageLightening() {
		HitCells((x, y) => true, false);
	}

	public bool CanUseAddBallsItem() { return status == StageStatus.Ready && !usedAddBalls; }

	public void DoAddBalls() {
		usedAddBalls = true;
		// The bonus equals the current ball count, so this doubles the balls for the shot.
		Shooter.AddBonusBalls(Shooter.numOfBalls);
	}

	public void DoDel1Line() {
		// Only the lowest row holding a block is affected. Every block in that row is killed, not
		// just hit.
		for (int iy = 0; iy < H; iy++)
			for (int ix = 0; ix < W; ix++)
				if (IsBlock(cellVal[ix, iy])) {
					HitCells((x, y) => y == iy, true);
					return;
				}
	}

	public bool CanUseLaserGemItem() { return status == StageStatus.Ready && !usedLaserGem; }

	public void DoLaserGem() {
		usedLaserGem = true;
		List<int> empty = new List<int>();
		// Row 0 is left out. The cross gem placed here joins usedGems only once a ball touches it.
		for (int x = 0; x < W; x++) for (int y = 1; y < H; y++)
			if (cellVal[x, y] == 0) empty.Add(x * H + y);
		if (empty.Count > 0) {
			int c = empty[Random.Range(0, empty.Count)];
			MakeCell(c / H, c % H, (int)ObjType.GemCross, 0, 0);
		}
	}

	public bool CanUseDefenseItem() { return status == StageStatus.Ready && !usedDefense; }

	// 맨 아랫줄의 빈칸에, 이번 턴만. 슈터(y -5.45)에 겹치는 칸은 공이 나가도록 비워 둔다.
	public void DoGenDefenseBlocks() {
		usedDefense = true;
		for (int x = 0; x < W; x++)
			if (cellVal[x, 0] == 0 && Mathf.Abs(x - 4 - Shooter.transform.position.x) > 0.48f + GetBallRadius() + 0.01f)
				MakeCell(x, 0, (int)ObjType.RectDefense, 0, 0);
	}

	public int DiceRewardBallNum() {
		// This gives 5 to 20 balls, because the upper bound is excluded.
		int n = Random.Range(5, 21);
		Shooter.AddBonusBalls(n);
		Menu.SetAdsRewardBallNum(n);
		return n;
	}

	// ---- golden aim -----------------------------------------------------

	public int CanUseGoldenAim() {
		// The aim is usable if bit 1 of the extra pass is set or a try was paid for on this stage.
		// NextStage resets goldenTried.
		return ((DataManager.Instance.GetEtcPass() & 1) == 1 || goldenTried) ? 1 : 0;
	}

	public bool UseGoldenAim() { return CanUseGoldenAim() != 0 && goldenOn; }

	public void ToggleUseGoldenAim() {
		goldenOn = !goldenOn;
		RefreshGoldenAimButton();
	}

	void RefreshGoldenAimButton() {
		if (BottomA2) BottomA2.GetComponent<BottomA2Handler>().SetButtonGoldenAim(UseGoldenAim());
	}

	public void PopupShopGoldenAim(bool on) {
		if (on) Menu.ActivePopupGoldenAim();
		else Menu.DeactivePopupGoldenAim();
	}

	// 시작 팝업의 버튼: 루비 100으로 이번 스테이지만
	public void TryGoldenAim() {
		AudioManager.Instance.PlayFX("button");
		if (CanUseGoldenAim() != 0)
			return;
		// A result of 0 from DoExpense is treated as paid. Any other result opens the shop
		// instead.
		if (DataManager.Instance.DoExpense(ExpenseType.UseInGame, ItemType.Ruby, 100) == 0) {
			goldenTried = goldenOn = true;
			RefreshGoldenAimButton();
		} else {
			PopupShop(true, 1);
		}
	}

	public void BuyGoldenAimPass() {
		AudioManager.Instance.PlayFX("button");
		DataManager.Instance.BuyItem("brick3.aim_1.aos", (TORREREN_AppHelper.PurchaseResult r) => {
			if (r == TORREREN_AppHelper.PurchaseResult.OK) {
				DataManager.Instance.DoIncome(IncomeType.Shop, ItemType.EtcPass, 1);
				goldenOn = true;
				RefreshGoldenAimButton();
				PopupShopGoldenAim(false);
			}
		});
	}

	// ---- UI ---------------------------------------------------------------

	public void PopupShop(bool on, int where) {
		Shop.gameObject.SetActive(on);
		if (on) {
			// Opening the shop shows the ruby pack list. Closing it refreshes the ruby displays
			// that a purchase may have changed.
			Shop.SetRubyCount(DataManager.Instance.GetRubyCount());
			Shop.OnClickListCube();
		} else {
			Menu.RefreshPopupRubyNum();
			BottomB.GetComponent<BottomBHandler>().SetButtonUndo(DataManager.Instance.GetRubyCount());
		}
	}

	// false: B바, true: 해당 페이지의 A바 (A바 하나인 씬은 어느 페이지든 BottomA)
	public void SwitchBottomUI(bool aimBar, int page) {
		// lastPage changes only when an aim bar is shown. SwitchBottomUI(false, 0) at shot start
		// keeps it, so NextTurn brings back the page that was open.
		if (aimBar) lastPage = page;
		if (BottomA1) BottomA1.SetActive(aimBar && page == 1);
		if (BottomA2) BottomA2.SetActive(aimBar && page == 2);
		if (BottomA) BottomA.SetActive(aimBar);
		BottomB.SetActive(!aimBar);
	}

	public void PlayBlockTouchSound() { AudioManager.Instance.PlayFX("block"); }
	public void PlayUndoTurnSound() { AudioManager.Instance.PlayFX("undo"); }
	public void PlayResultClearSound() { AudioManager.Instance.PlayFX("clear"); }
	public void PlayResultFailSound() { AudioManager.Instance.PlayFX("fail"); }
}
