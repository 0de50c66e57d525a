/*
 * Builds the game's three scenes and its prefabs in code: objects, names, child order, components,
 * colliders, and the references between scripts. Register stores the bar choice, builds the
 * prefabs, and gives the host one builder per scene name. Each builder wraps its work in Begin and
 * End. Every top-level object is created inactive and remembered in tops, and End activates them
 * in creation order. As a result, each component's Awake runs only after all the fields it reads
 * are wired. Prefabs are taken out of tops, so End never activates them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The scenes "Logo", "Lobby" and "Game" and the game's prefabs, built in code as the editor would have
// saved them: the objects, names, child order, components, colliders and field wiring the scripts use.
public static class Scenes
{
	public static bool SingleBottomA;	// the game scene with the single BottomA bar instead of BottomA1/BottomA2
	/// <summary>
	/// These are set by BuildPrefabs and read by BuildGame when it wires StageManager and
	/// BallShooter.
	/// </summary>
	public static GameObject Ball, TrackBall, Block, BombBlock, DefBlock, Explosion, Wave;
	public static GameObject[] Tri = new GameObject[4], Gems = new GameObject[5];

	/// <summary>
	/// The top-level objects created since Begin, kept in creation order, which is the order End
	/// activates them in.
	/// </summary>
	static List<GameObject> tops = new List<GameObject>();

	// Registers the three scene builders and builds the prefabs (call again after Host.Reset()).
	public static void Register(bool singleBottomA = false)
	{
		SingleBottomA = singleBottomA;
		// The prefabs are built before any scene builder can run, because BuildGame copies these
		// fields into StageManager.
		BuildPrefabs();
		Host.RegisterScene("Logo", BuildLogo);
		Host.RegisterScene("Lobby", BuildLobby);
		Host.RegisterScene("Game", BuildGame);
	}

	// ---- builder helpers: a top-level object stays inactive until End(), so every Awake sees its fields wired

	static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
	{
		var go = new GameObject(name);
		// A parentless object starts inactive and waits for End. A child needs no deactivation
		// because it is inactive in the hierarchy while its top object is.
		if (parent == null) { go.SetActive(false); tops.Add(go); }
		else go.transform.SetParent(parent, false);
		// The position is set after SetParent(parent, false), so x, y and z are local to the
		// parent.
		go.transform.localPosition = new Vector3(x, y, z);
		return go;
	}

	static T Add<T>(string name, Transform parent, float x = 0, float y = 0, float z = 0) where T : Component
	{
		return Obj(name, parent, x, y, z).AddComponent<T>();
	}

	static Text Txt(string name, Transform parent, string text = "")
	{
		var t = Add<Text>(name, parent);
		t.text = text;
		return t;
	}

	static Button Btn(string name, Transform parent, Action onClick)
	{
		var go = Obj(name, parent);
		go.AddComponent<Image>();
		var b = go.AddComponent<Button>();
		// The Action is wrapped in a lambda so that it can be added as a UnityAction listener. A
		// null onClick leaves the button with no listener.
		if (onClick != null) b.onClick.AddListener(() => onClick());
		return b;
	}

	// an ad button: child 0 icon, child 1 the text of rewarded views left
	static Button AdsBtn(string name, Transform parent, Action onClick)
	{
		var b = Btn(name, parent, onClick);
		// The icon is added before the text so that the icon is child 0 and the count is child 1.
		Add<Image>("Icon", b.transform);
		Txt("Count", b.transform, "10");
		return b;
	}

	static GameObject Hidden(GameObject go) { go.SetActive(false); return go; }

	static Sprite Spr(string name) { return new Sprite { name = name }; }	// a sprite asset the scene refers to

	static void Begin() { tops.Clear(); }

	static void End()
	{
		// The loop goes over a copy, then clears the list so the next builder starts empty.
		// Activation order follows creation order.
		foreach (var go in tops.ToArray()) go.SetActive(true);
		tops.Clear();
	}

	// ---- Logo

	static void BuildLogo()
	{
		Begin();
		// These are created in this order, so End activates SharedData first and then DataManager,
		// AudioManager and LogoManager.
		Obj("SharedData").AddComponent<SharedData>();
		Obj("DataManager").AddComponent<DataManager>();
		Obj("AudioManager").AddComponent<AudioManager>();
		Obj("LogoManager").AddComponent<LogoManager>();
		End();
	}

	// ---- Lobby

	static void BuildLobby()
	{
		Begin();
		var es = Obj("EventSystem").AddComponent<EventSystem>();
		var lmo = Obj("LobbyManager");
		var lm = lmo.AddComponent<LobbyManager>();
		// References are assigned right after AddComponent. This is safe because the object is
		// still inactive, so LobbyManager.Awake has not run yet.
		lm.EventSystem = es;
		var c = Obj("Canvas").transform;

		lm.TextRubyCount = Txt("TextRubyCount", c, "0");
		lm.TextStarCount = Txt("TextStarCount", c, "0");
		Btn("ButtonPlusJewel", c, lm.OnClickPlusJewel);
		lm.ButtonAds = AdsBtn("ButtonAds", c, lm.OnClickAds);
		Btn("ButtonShop", c, lm.OnClickShop);
		Btn("ButtonSelectBall", c, lm.OnClickSelectBall);
		Btn("ButtonClassic", c, lm.OnClickClassic);
		Btn("ButtonMulti", c, lm.OnClickMulti);
		Btn("Button100Balls", c, lm.OnClick100Ball);
		lm.ButtonQuitGame = Btn("ButtonQuitGame", c, lm.OnClickQuitButton);
		Btn("ButtonAttend", c, lm.OnClickAttend);
		lm.ImageSound = Btn("ButtonSound", c, lm.OnClickSound).GetComponent<Image>();
		lm.SpriteSoundOn = Spr("sound_on");
		lm.SpriteSoundOff = Spr("sound_off");

		// stage list: rows of four StageSlot buttons cloned from the row template
		var svo = Obj("ScrollView", c);
		var sv = svo.AddComponent<Mosframe.DynamicVScrollView>();
		lm.ScrollView = lm._levelScrollView = sv;
		var vp = Obj("Viewport", svo.transform);
		lm.RectViewport = vp.AddComponent<RectTransform>();
		var content = Obj("Content", vp.transform);
		lm.RectContent = content.AddComponent<RectTransform>();
		// The row template stays hidden. Its four slots are StageSlot0 to StageSlot3, each with a
		// Column from 0 to 3, a SlotClick pointing to the lobby, and "Number" and "Stars" labels
		// as children 0 and 1.
		var row = Hidden(Obj("Row", content.transform));
		for (int i = 0; i < 4; i++)
		{
			// The slot button gets no listener here. SlotClick adds one in Awake.
			var slot = Btn("StageSlot" + i, row.transform, null).gameObject;
			slot.AddComponent<StageSlot>().Column = i;
			slot.AddComponent<SlotClick>().Lobby = lm;
			Txt("Number", slot.transform);
			Txt("Stars", slot.transform);
		}
		// The RectTransform is added to the template only after its children exist. It is 1000 by
		// 200, and six rows are visible at once.
		sv.itemPrototype = row.AddComponent<RectTransform>();
		sv.itemPrototype.sizeDelta = new Vector2(1000, 200);
		sv.visibleRows = 6;

		// shop
		var shop = Shop(c);
		// The lambda captures the shop, so this close button hides the panel directly instead of
		// going through LobbyManager.
		Btn("ButtonShopClose", shop.transform, () => shop.gameObject.SetActive(false));
		Btn("ButtonIOSRestore", shop.transform, lm.OnClickIOSRestore);
		lm.Shop = shop;

		// daily attendance (hidden until shown)
		var dpo = Hidden(Obj("DailyPopup", c));
		var dp = dpo.AddComponent<DailyAttend>();
		dp.DayMarks = new GameObject[7];
		// Day d has mark DayMarks[d - 1], named "Day" + d, with a "DAY d" label.
		for (int i = 0; i < 7; i++) { dp.DayMarks[i] = Obj("Day" + (i + 1), dpo.transform); Txt("Label", dp.DayMarks[i].transform, "DAY " + (i + 1)); }
		dp.TextReward = Txt("TextReward", dpo.transform);
		dp.ButtonReceive = Btn("ButtonAttendReceive", dpo.transform, dp.OnClickReceive);
		dp.ButtonAds = Btn("ButtonAttendAds", dpo.transform, dp.OnClickAds);
		Btn("ButtonAttendClose", dpo.transform, dp.OnClickClose);
		dp.Lobby = lm;
		lm.DailyPopup = dp;

		// Unlike DailyPopup, the quit, message and policy panels are not wrapped in Hidden, so
		// they are built active.
		var qp = Obj("QuitPopup", c);
		Txt("TextQuit", qp.transform, "Do you want to quit?");
		Btn("ButtonQuitYes", qp.transform, lm.OnClickQuitPopupYes);
		Btn("ButtonQuitNo", qp.transform, lm.OnClickQuitPopupNo);
		lm.QuitPopup = qp;

		var po = Obj("Popup", c);
		lm.Popup = po.AddComponent<Popup>();
		lm.Popup.TextMessage = Txt("TextMessage", po.transform);
		Btn("ButtonPopupOK", po.transform, lm.OnClickPopupOK);

		var pol = Obj("Policy", c);
		Txt("TextPolicy", pol.transform, "Please read and accept the privacy policy and the terms of use.");
		Btn("ButtonPrivacyPolicy", pol.transform, lm.OnClickPrivacyPolicy);
		Btn("ButtonEULA", pol.transform, lm.OnClickEULA);
		Btn("ButtonConfirmPolicy", pol.transform, lm.OnClickConfirmPolicy);
		lm.Policy = pol;
		End();
	}

	// the shop panel of both scenes: ruby packs, the no-ads pass, balls 1-7, tabs, a close button
	static UIShop Shop(Transform parent)
	{
		var so = Obj("Shop", parent);
		var s = so.AddComponent<UIShop>();
		s.TextRubyCount = Txt("TextShopRubyCount", so.transform, "0");
		Btn("ButtonListCube", so.transform, s.OnClickListCube);
		Btn("ButtonListBall", so.transform, s.OnClickListBall);
		s.ListCube = Obj("ListCube", so.transform);
		// The copy n gives each lambda its own number. All iterations of a for loop share the
		// variable i, so capturing i itself would make every button pass 7.
		for (int i = 1; i <= 6; i++) { int n = i; Btn("ButtonRuby" + n, s.ListCube.transform, () => s.OnClickRuby(n)); }
		s.ButtonPass = Btn("ButtonPass", s.ListCube.transform, s.OnClickPass);
		s.ListBall = Obj("ListBall", so.transform);
		s.TextBallState = new Text[7];
		// For each ball button n from 1 to 7, its "State" label is stored at TextBallState[n - 1].
		for (int i = 1; i <= 7; i++) { int n = i; s.TextBallState[i - 1] = Txt("State", Btn("ButtonBall" + n, s.ListBall.transform, () => s.OnClickBall(n)).transform); }
		return s;
	}

	// ---- Game

	static void BuildGame()
	{
		Begin();
		var smo = Obj("StageManager");
		var sm = smo.AddComponent<StageManager>();
		// These prefab fields must be set before End, because they are read when StageManager
		// fills the grid.
		sm.Block = Block; sm.BombBlock = BombBlock; sm.Def_block = DefBlock;
		sm.Tri1 = Tri[0]; sm.Tri2 = Tri[1]; sm.Tri3 = Tri[2]; sm.Tri4 = Tri[3];
		sm.Gem_21_h = Gems[0]; sm.Gem_22_v = Gems[1]; sm.Gem_23_c = Gems[2]; sm.Gem_27_a = Gems[3]; sm.Gem_28_b = Gems[4];

		// walls: inner faces at x -4.5/4.5 and y -5.6/5.6, layer 0
		Wall("WallUp", 0, 6.1f, 11, 1).AddComponent<WallUp>();
		Wall("WallRight", 5, 0, 1, 13.2f).AddComponent<WallRight>();
		Wall("WallLeft", -5, 0, 1, 13.2f).AddComponent<WallLeft>();
		Wall("WallBottom", 0, -6.1f, 11, 1);

		// the field takes aim drags (layer 8, in front of the blocks)
		var board = Obj("Board", null, 0, 0, -1);
		board.layer = 8;
		// The collider is 9 by 11.2, so it exactly fills the space between the wall faces (±4.5
		// and ±5.6). z -1 puts it in front of the blocks at z 0.
		board.AddComponent<BoxCollider2D>().size = new Vector2(9, 11.2f);
		board.AddComponent<Board>();

		// The shooter sits at y -5.45, which is 0.15 above the bottom face at -5.6. That 0.15 is
		// the ball radius StageManager.GetBallRadius returns.
		var shooter = Obj("Shooter", null, 0, -5.45f, -0.2f);
		Add<SpriteRenderer>("ShooterBall", shooter.transform);
		var bs = shooter.AddComponent<BallShooter>();
		bs.ballCurrent = Ball;
		bs.ballTrackCurrent = TrackBall;
		sm.Shooter = bs;
		Obj("NumBalls", null, 0.2f, -5.35f, -0.2f).AddComponent<TextMesh>();
		Obj("DragBall", null, 0, -6.5f, -0.2f).AddComponent<SpriteRenderer>();

		// bottom bars below the field (y -8..-5.6), layer 8
		if (SingleBottomA)
		{
			// With the single bar, only BottomA is assigned, and BottomA1 and BottomA2 stay null.
			// StageManager checks those references to decide which bars to show or refresh.
			var a = sm.BottomA = Bar<BottomAHandler>("BottomA");
			Item("button_lighting", a, -3.4f, -7);
			Item("button_balls", a, 3.4f, -7);
		}
		else
		{
			var a1 = sm.BottomA1 = Bar<BottomA1Handler>("BottomA1");
			Obj("button_slide", a1.transform, -3.85f, -6.6f).AddComponent<SpriteRenderer>();
			Item("button_lighting", a1, -2.3f, -6.6f);
			Item("button_balls", a1, -0.7f, -6.6f);
			Item("button_del1line", a1, 0.8f, -6.6f);
			Item("button_lasergem", a1, 2.3f, -6.6f);
			Item("button_defense", a1, 3.8f, -6.6f);
			var a2 = sm.BottomA2 = Bar<BottomA2Handler>("BottomA2");
			Obj("button_page1", a2.transform, -3.4f, -7).AddComponent<SpriteRenderer>();
			Obj("button_aim", a2.transform, 3.4f, -7).AddComponent<SpriteRenderer>();
		}
		// BottomB is built in both layouts.
		var bb = sm.BottomB = Bar<BottomBHandler>("BottomB");
		Obj("button_recall", bb.transform, 0, -7).AddComponent<SpriteRenderer>();
		Item("button_undo", bb, 3.4f, -7);

		var c = Obj("Canvas").transform;
		var pmo = Obj("PopupMenu", c);
		var pm = sm.Menu = pmo.AddComponent<PopupMenu>();
		Btn("ButtonPause", c, pm.TogglePopupPaused);

		// Every popup under PopupMenu is hidden here and is shown later by PopupMenu.
		var pause = pm.popUpPaused = Hidden(Obj("PopupPaused", pmo.transform));
		Btn("shop_noAD", pause.transform, pm.ClickRubyShop);
		Btn("ButtonResume", pause.transform, pm.TogglePopupPaused);
		Btn("ButtonRestart", pause.transform, pm.AskRestartGame);
		Btn("ButtonQuit", pause.transform, pm.AskQuitGame);
		pm.ImageSound = Btn("ButtonSound", pause.transform, pm.ChangeSoundState).GetComponent<Image>();
		pm.SpriteSoundOn = Spr("sound_on");
		pm.SpriteSoundOff = Spr("sound_off");

		var clear = pm.resultClear = Hidden(Obj("ResultClear", pmo.transform));
		pm.textStageClear = Txt("TextStageClear", clear.transform);
		pm.textRubyNumClear = Txt("TextRubyNumClear", clear.transform);
		var stars = Obj("star_image", clear.transform);
		for (int i = 0; i < 6; i++) Add<Image>("StarBack" + i, stars.transform);
		// Stars 1 to 3 are hidden Spine graphics that follow the six StarBack images in
		// star_image.
		for (int i = 1; i <= 3; i++) Hidden(Obj("Star" + i, stars.transform)).AddComponent<Spine.Unity.SkeletonGraphic>();
		Gauge(clear);
		Btn("shop_noAD", clear.transform, pm.ClickRubyShop);
		// Each result panel's ad button passes its own number to DoViewAdsAndGetRuby: 2 for clear,
		// 3 for fail, 4 for 100 balls and 5 for classic.
		pm.ButtonAdsClear = AdsBtn("ButtonAdsClear", clear.transform, () => pm.Shop.DoViewAdsAndGetRuby(2));
		Btn("ButtonClearNext", clear.transform, sm.NextStage);
		Btn("ButtonClearMenu", clear.transform, pm.DoQuitGame);

		var fail = pm.resultFail = Hidden(Obj("ResultFail", pmo.transform));
		pm.textStageFail = Txt("TextStageFail", fail.transform);
		pm.textRubyNumFail = Txt("TextRubyNumFail", fail.transform);
		Gauge(fail);
		Btn("shop_noAD", fail.transform, pm.ClickRubyShop);
		pm.ButtonAdsFail = AdsBtn("ButtonAdsFail", fail.transform, () => pm.Shop.DoViewAdsAndGetRuby(3));
		Btn("ButtonFailRetry", fail.transform, pm.DoRestartGame);
		Btn("ButtonFailMenu", fail.transform, pm.DoQuitGame);

		var r100 = pm.result100balls = Hidden(Obj("Result100balls", pmo.transform));
		pm.textScore100balls = Txt("TextScore100balls", r100.transform);
		pm.textRubyNum100balls = Txt("TextRubyNum100balls", r100.transform);
		pm.ButtonAds100balls = AdsBtn("ButtonAds100balls", r100.transform, () => pm.Shop.DoViewAdsAndGetRuby(4));
		Btn("Button100ballsRetry", r100.transform, pm.DoRestartGame);
		Btn("Button100ballsMenu", r100.transform, pm.DoQuitGame);

		var rc = pm.resultClassic = Hidden(Obj("ResultClassic", pmo.transform));
		pm.textScoreClassic = Txt("TextScoreClassic", rc.transform);
		pm.textBestscoreClassic = Txt("TextBestscoreClassic", rc.transform);
		pm.textRubyNumClassic = Txt("TextRubyNumClassic", rc.transform);
		pm.ButtonAdsClassic = AdsBtn("ButtonAdsClassic", rc.transform, () => pm.Shop.DoViewAdsAndGetRuby(5));
		Btn("ButtonClassicRetry", rc.transform, pm.DoRestartGame);
		Btn("ButtonClassicMenu", rc.transform, pm.DoQuitGame);

		var yn = pm.popUpYesNo = Hidden(Obj("PopupYesNo", pmo.transform));
		pm.textYesNo = Txt("TextYesNo", yn.transform);
		Btn("ButtonYes", yn.transform, pm.YesClicked);
		Btn("ButtonNo", yn.transform, pm.NoClicked);

		// child 9 is the countdown gauge
		var r3 = pm.popUpRemove3lines = Hidden(Obj("PopupRemove3lines", pmo.transform));
		Txt("TextRemove3lines", r3.transform, "Remove 3 lines and continue?");
		Add<Image>("RubyIcon", r3.transform);
		pm.textRubyNumRemove3lines = Txt("TextRubyNumRemove3lines", r3.transform);
		Txt("TextPrice", r3.transform, "200");
		Btn("ButtonRemove3linesYes", r3.transform, pm.YesRemoving3lines);
		Btn("ButtonRemove3linesNo", r3.transform, pm.NoRemoving3lines);
		for (int i = 6; i < 9; i++) Add<Image>("Deco" + i, r3.transform);
		Add<Image>("CountdownGauge", r3.transform);

		var st = pm.popUpStart = Hidden(Obj("PopupStart", pmo.transform));
		var wa = pm.ButtonAdsRewardBall = Btn("WatchAdsRewardBall", st.transform, pm.AdsBonusBallDiceEffect);
		Txt("Step1", wa.transform, "Watch an ad for bonus balls");
		// Step2, which holds the reward ball count, and Effect start hidden, while Step1's label
		// starts shown.
		pm.textAdsRewardBallNum = Txt("TextAdsRewardBallNum", Hidden(Obj("Step2", wa.transform)).transform);
		Hidden(Obj("Effect", wa.transform)).AddComponent<Image>();
		var ga = Btn("ShopGoldenAim1Start", st.transform, sm.TryGoldenAim).transform;
		var gaf = Obj("Frame", ga);
		Add<Image>("BackImg", gaf.transform);
		Txt("Text", gaf.transform, "TRY");
		Add<Image>("AimIcon", gaf.transform);
		Add<Image>("RubyImg", gaf.transform);
		Txt("RubyNum", gaf.transform, "100");
		Btn("ButtonStart", st.transform, pm.DeactivePopupStart);

		var sga = pm.popUpShopGoldenAim = Hidden(Obj("PopupShopGoldenAim", pmo.transform));
		Txt("Price", Btn("BuyGoldenAim", sga.transform, sm.BuyGoldenAimPass).transform);
		Btn("ButtonGoldenAimClose", sga.transform, pm.DeactivePopupGoldenAim);

		var help = pm.popUpHelp = Hidden(Obj("PopupHelp", pmo.transform));
		Txt("TextHelp", help.transform, "Drag to aim, release to shoot.");
		Btn("ButtonHelpClose", help.transform, () => pm.OnOffPopupHelp(false));

		// One shop instance is shared by StageManager and PopupMenu, and it is hidden before End
		// so it starts closed.
		var shop = sm.Shop = pm.Shop = Shop(pmo.transform);
		Btn("ButtonShopClose", shop.transform, pm.CloseShop);
		Btn("ButtonIOSRestore", shop.transform, pm.OnClickIOSRestore);
		Hidden(shop.gameObject);
		End();
	}

	static GameObject Wall(string name, float x, float y, float w, float h)
	{
		var go = Obj(name, null, x, y);
		go.AddComponent<BoxCollider2D>().size = new Vector2(w, h);
		go.AddComponent<SpriteRenderer>();
		return go;
	}

	/// <summary>
	/// The bar is centred at y -6.8 with height 2.4, so it spans -8 to -5.6, right up to the bottom
	/// wall face. It is on layer 8, like the board.
	/// </summary>
	static GameObject Bar<T>(string name) where T : Component
	{
		var go = Obj(name, null, 0, -6.8f, -1);
		go.layer = 8;
		go.AddComponent<BoxCollider2D>().size = new Vector2(9, 2.4f);
		go.AddComponent<SpriteRenderer>();
		go.AddComponent<T>();
		return go;
	}

	// a bar button at a world point: a sprite and child 0 its count or price label
	static void Item(string name, GameObject bar, float x, float y)
	{
		var go = Obj(name, bar.transform);
		// The world position is set after parenting, so x and y are world coordinates whatever the
		// bar's own position. z is -1.
		go.transform.position = new Vector3(x, y, -1);
		go.AddComponent<SpriteRenderer>();
		Add<TextMesh>("Text", go.transform, 0, -0.4f);
	}

	// the result gauge: "Gauge" and the reward icons by name
	static void Gauge(GameObject panel)
	{
		foreach (string n in new[] { "Gauge", "GaugeReward1", "GaugeReward2_1", "GaugeReward2_2", "GaugeReward2_3" }) Add<Image>(n, panel.transform);
	}

	// ---- prefabs (kept by the host as assets; Instantiate gives live copies)

	static GameObject Prefab(GameObject go) { tops.Remove(go); Host.Prefab(go); return go; }

	static GameObject Sprite(string name) { var go = Obj(name); go.AddComponent<SpriteRenderer>(); return go; }

	static void BuildPrefabs()
	{
		Begin();
		// Explosion and Wave are built first because Cell wires them into every block prefab.
		Explosion = Prefab(Sprite("Explosion"));
		Wave = Prefab(Sprite("Wave"));
		Ball = Obj("Ball");
		Add<SpriteRenderer>("Sprite", Ball.transform);
		Ball.AddComponent<BallMover>();
		Prefab(Ball);
		TrackBall = Sprite("BallTrack");
		TrackBall.AddComponent<BallTrack>();
		Prefab(TrackBall);

		// cells are 0.96 wide: a block fills the square, a triangle one half (Tri1 top-left .. Tri4 bottom-left)
		const float h = 0.48f;
		Block = Cell<Block>("Block").gameObject;
		BombBlock = Cell<BombBlock>("BombBlock").gameObject;
		DefBlock = Cell<DefenseBlock>("Def_block").gameObject;
		Vector2 tl = new Vector2(-h, h), tr = new Vector2(h, h), br = new Vector2(h, -h), bl = new Vector2(-h, -h);
		// Each triangle drops one corner of the square: Tri1 drops bottom-right, Tri2 bottom-left,
		// Tri3 top-left and Tri4 top-right.
		Vector2[][] halves = { new[] { tl, tr, bl }, new[] { tl, tr, br }, new[] { tr, br, bl }, new[] { tl, br, bl } };
		for (int i = 0; i < 4; i++) Tri[i] = Cell<Block>("Tri" + (i + 1), halves[i]).gameObject;

		string[] gems = { "Gem_21_h", "Gem_22_v", "Gem_23_c", "Gem_27_a", "Gem_28_b" };
		for (int i = 0; i < 5; i++)
		{
			Gems[i] = Sprite(gems[i]);
			Gems[i].AddComponent<GemBase>();
			Prefab(Gems[i]);
		}
		tops.Clear();
	}

	// a block prefab: sprite, collider on layer 0, child 0 the life label, explosion and wave effects
	static T Cell<T>(string name, Vector2[] poly = null) where T : BlockBase
	{
		var go = Sprite(name);
		// A full block gets a 0.96 box collider. A triangle gets a polygon collider on its half,
		// with the points given.
		if (poly == null) go.AddComponent<BoxCollider2D>().size = new Vector2(0.96f, 0.96f);
		else go.AddComponent<PolygonCollider2D>().points = poly;
		// LifeNum is created before anything else is added, so it is child 0. At z -0.1 it draws
		// in front of the sprite.
		Add<TextMesh>("LifeNum", go.transform, 0, 0, -0.1f);
		var b = go.AddComponent<T>();
		// The effects are wired before Prefab, so every copy carries them.
		b.explosion = Explosion;
		b.waving = Wave;
		Prefab(go);
		return b;
	}
}

// A stage slot's OnClick → LobbyManager.ClickStage(the slot), set in the editor and so kept by the scroll
// view's clones of the row (listeners added at run time are not copied by Instantiate).
public class SlotClick : MonoBehaviour
{
	public LobbyManager Lobby;

	/// <summary>
	/// Awake runs only once an object is active in the hierarchy, so the slots of the hidden
	/// template row add no listener. Each active slot adds its own listener, passing its own
	/// gameObject.
	/// </summary>
	void Awake() { GetComponent<Button>().onClick.AddListener(() => Lobby.ClickStage(gameObject)); }
}
