/*
 * Drives the lobby scene. Start reads saved state from DataManager, PlayerPrefs and the SharedData
 * object, sizes the stage scroll view for the screen's aspect ratio, and sets up the shop, popups
 * and ad-reward button; it may also open the daily attend popup. The button handlers then route
 * input: the stage, classic and 100-ball buttons write a stage number into SharedData and load the
 * Game scene, while the shop, sound, quit and restore buttons toggle panels, banners and stored
 * options. Start finds SharedData by name, so that object must exist when the lobby starts, and
 * RefreshScroll reads it one frame later. The ruby total is kept locally and pushed to the label
 * and the shop on each change.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LobbyManager : MonoBehaviour 
{
	public EventSystem EventSystem;

	/// <summary>
	/// Start sets its totalItemCount to the stage count divided by four, so each cell stands for
	/// four stages.
	/// </summary>
	public Mosframe.DynamicVScrollView ScrollView;
	
	public UIShop Shop;

	public GameObject QuitPopup;
	public Popup Popup;
	public Button ButtonQuitGame;

	public Button ButtonAds;
	public Text TextRubyCount;
    public Text TextStarCount;
    public DailyAttend DailyPopup;

	public Image ImageSound;
	public Sprite SpriteSoundOn;
	public Sprite SpriteSoundOff;

	public RectTransform RectViewport;
	public RectTransform RectContent;
	public Mosframe.DynamicVScrollView _levelScrollView;

    /// <summary>
    /// Start finds this object by name; its SharedData component carries the selected stage into
    /// the Game scene and supplies scores and the last stage reached.
    /// </summary>
    private GameObject sharedData;
    private SharedData SharedDataScript;

    /// <summary>
    /// Local running ruby total shown in TextRubyCount. Start seeds it from DataManager, and only
    /// AddRuby raises it.
    /// </summary>
    private int RubyCount = 0;

    /// <summary>
    /// Start uses these two values to turn DragThresholdCm into pixels: 0.5 cm at 320 dpi gives 0.5
    /// * 320 / 2.54 ≈ 62.99, which is cast down to 62.
    /// </summary>
    private float InchToCm = 2.54f;
    private float DragThresholdCm = 0.5f;

    /// <summary>
    /// Day of the seven-day attend cycle that OnClickAttend passes to the popup. IsTodays1stAttend
    /// sets it, and it stays 0 after a first launch.
    /// </summary>
    private int nAttendDayToday = 0;

    void Start()
	{
		// A GOSPOLICY value of 0, including an absent key, means the policy was never confirmed;
		// OnClickConfirmPolicy stores 1. While Policy is active, Update ignores Escape and
		// RefreshScroll does not hide the top banner.
		if (PlayerPrefs.GetInt("GOSPOLICY", 0) == 0) {
			Policy.SetActive (true);
			DataManager.Instance.LogEvent ("Click_AgreePolicy");
		} else {
			Policy.SetActive (false);
		}

		// Integer division drops any remainder: 1002 stages give 250 cells.
		ScrollView.totalItemCount = DataManager.Instance.StageCount/4;

		// Adjusts the viewport once. Its shifts are added with +=, so a second call would apply
		// them twice.
		ModifyScrollViewByScreenRate ();

        RubyCount = DataManager.Instance.GetRubyCount();
        TextRubyCount.text = string.Format("{0}", RubyCount);

        // The button's second child label shows how many ad rewards are left out of 10: 3 views
        // shows 7. At 10 or more views the button is disabled.
        int nViewCount = DataManager.Instance.GetViewCountAdsGetRuby();
        ButtonAds.gameObject.transform.GetChild(1).gameObject.GetComponent<Text>().text = "" + (10 - nViewCount);

        if (nViewCount >= 10)
        {
            ButtonAds.interactable = false;
        }

		if (Shop != null)
		{
			// Screens under 1280 pixels tall and near-3:4 ratios, such as 1536 x 2048 giving 0.75,
			// get a moved, smaller shop and a smaller attend popup.
			float fRatio = Screen.width/(float)Screen.height;
			if ( (Screen.height < 1280) || ((fRatio > 0.748f) && (fRatio < 0.752f)) ) 			// 3:4 fixed raito
			{
				Shop.gameObject.transform.localPosition = new Vector3(0,450,0);
				Shop.gameObject.transform.localScale = new Vector3(0.72f, 0.72f, 1);
				DailyPopup.gameObject.transform.localScale = new Vector3(0.8f, 0.8f, 1);
			}
			Shop.SetRubyCount(RubyCount);
	        Shop.SetBallInven();
	        // AddRuby and RefreshRewardAds are the shop's callbacks back into the lobby. The shop
	        // stays hidden until a shop button opens it.
	        Shop.SetCallback(AddRuby);
            Shop.SetCallbackRewardAdsLobby(RefreshRewardAds);

			Shop.gameObject.SetActive(false);
		}

        if (QuitPopup != null)
        {
            QuitPopup.SetActive(false);
        }

		if (Popup != null)
		{
			Popup.gameObject.SetActive(false);
		}

        // Unity reports Screen.dpi as 0 when it is unknown, which makes this threshold 0 pixels.
        EventSystem.pixelDragThreshold = (int)( DragThresholdCm * Screen.dpi / InchToCm );

        // GameObject.Find returns null when no active object has this name, and the next line
        // would then throw, so SharedData must be present and active.
        sharedData = GameObject.Find("SharedData");
        SharedDataScript = sharedData.GetComponent<SharedData>();

        CheckSoundOption();

        // RefreshScroll waits one frame, so its scroll and star total run after every Start in the
        // scene has finished.
        StartCoroutine(RefreshScroll());

        // The flag is cleared before logging, so later Starts skip these events while it stays
        // false.
        if (DataManager.Instance.IsEnterLobbyFirst() == true)
        {
            DataManager.Instance.SetEnterLobbyFirst(false);

            DataManager.Instance.LogEvent("Lobby_in");
            DataManager.Instance.DoAppsFlyerTrackRichEvent("first_loading");
        }

        // SEND TODAY ATTEND!!!!!
        bool bAll7DayReward = true;

        // When cloud data was restored today, the attend popup receives false for its
        // all-seven-day flag, and DataManager records today's attend ad reward.
        if (DataManager.Instance.IsCloudDataRestoredToday() == true)
        {
            bAll7DayReward = false;
            DataManager.Instance.TodayGetAttendAdsReward();
        }

        // A positive result is a new day's step from 1 to 7. A result of 0 means the player
        // already attended today and -1 means a first launch; neither opens the popup here.
        int today = IsTodays1stAttend();
        if (today > 0)
        {
            DailyPopup.ShowAttendPopup(today, bAll7DayReward);
        }        
    }

    /// <summary>
    /// Compares today's date, as DateTime.Today.ToString() formats it, with the string stored under
    /// AttendDate, and advances the stored AttendDays counter when they differ. Returns -1 on first
    /// launch, 1 to 7 on a new day and 0 on a repeat visit the same day. The test is a string
    /// comparison, so any change in the stored text counts as a new day, not only a later date.
    /// </summary>
    private int IsTodays1stAttend()
    {
        System.DateTime dateToday = System.DateTime.Today;

        string strDateToday = dateToday.ToString();

        string strLastAttendDate = PlayerPrefs.GetString("AttendDate", "");
        if (string.IsNullOrEmpty(strLastAttendDate))
        {
            // 최초 실행 시에는 1일차 보상을 리턴하지 않는다!
            PlayerPrefs.SetString("AttendDate", "...");
            return -1;
        }

        // On any later launch the stored marker differs from today's string, so that launch counts
        // as a new day and starts the cycle at 1.
        if (string.Equals(strLastAttendDate, strDateToday) == false)
        {
            PlayerPrefs.SetString("AttendDate", strDateToday);

            int nContinueAttendCount = PlayerPrefs.GetInt("AttendDays", 0);
            nContinueAttendCount++;
            // The counter wraps after day 7: a stored 7 becomes 8 and resets to 1. Missed days do
            // not reset it, because only a change in the date string is checked.
            if (nContinueAttendCount > 7) { nContinueAttendCount = 1; }

            PlayerPrefs.SetInt("AttendDays", nContinueAttendCount);

            nAttendDayToday = nContinueAttendCount;
            return nContinueAttendCount;
        }

        // Stored on new-day and repeat visits, so the attend button can reopen today's popup. After
        // a first-launch result it keeps its default of 0.
        nAttendDayToday = PlayerPrefs.GetInt("AttendDays", 1);
        return 0;
    }

    /// <summary>
    /// Runs one frame after Start. It scrolls toward the next stage, sums the stars and counts
    /// lobby entries.
    /// </summary>
    IEnumerator RefreshScroll()
    {
        yield return null;

        // With page 0, MoveScroll takes a stage number, so passing last + 1 aims at the stage
        // after the last one reached.
        MoveScroll(SharedDataScript.GetLast()+1, 0);

        int lastStage = SharedDataScript.GetLast();
        int nTotalStarCount = 0;
        // Stars are summed only for stages 1 to the last stage reached; scores stored above it are
        // not counted.
        for (int s=1; s<=lastStage; s++)
        {
            int numStar = 0;
            SharedDataScript.GetScore(s, ref numStar);
            nTotalStarCount += numStar;
        }
        TextStarCount.text = string.Format("{0}", nTotalStarCount);

        // EnterLobby goes from 0 to 1 on the first visit and from 1 to 2 on the second, which logs
        // the last stage once. Later visits change nothing.
        if (PlayerPrefs.GetInt("EnterLobby", 0) == 0)
        {
            PlayerPrefs.SetInt("EnterLobby", 1);
        }
        else if (PlayerPrefs.GetInt("EnterLobby") == 1)
        {
            PlayerPrefs.SetInt("EnterLobby", 2);
            DataManager.Instance.LogEvent("EnterLobby", "homeCount", SharedDataScript.GetLast());
        }

        // The top banner is hidden here unless the policy panel is up or the ads-remove pass is
        // owned.
        if (!Policy.activeSelf && !DataManager.Instance.HasAdsRemovePass())
        {
            DataManager.Instance.HideBannerAdsTop();
        }
    }

    /// <summary>
    /// Reads SoundOption (1 on, 0 off) and applies it to the icon and to AudioManager. A missing
    /// key is written as 1, so sound defaults to on, and any stored value other than 0 counts as
    /// on.
    /// </summary>
    public void CheckSoundOption()
    {
        if (!PlayerPrefs.HasKey("SoundOption"))
        {
            PlayerPrefs.SetInt("SoundOption", 1);
            ImageSound.sprite = SpriteSoundOn;
            AudioManager.Instance.SetSoundOption(true);
        }
        else
        {
            int option = PlayerPrefs.GetInt("SoundOption");
            if (option == 0)
            {
                ImageSound.sprite = SpriteSoundOff;
                AudioManager.Instance.SetSoundOption(false);
            }
            else
            {
                ImageSound.sprite = SpriteSoundOn;
                AudioManager.Instance.SetSoundOption(true);
            }
        }
    }

	void Update()
	{
		// Escape closes the topmost open layer in this order: nothing while the policy panel is
		// up, then the message popup, then the shop. Otherwise it toggles the quit popup together
		// with the top banner.
		if( Input.GetKeyDown(KeyCode.Escape) )
		{
			if(Policy.activeSelf)		// 최초 로딩 시 앱 끄면 팝업 나옴.. 처리 제외;
				return;

			if(Popup.gameObject.activeSelf)
			{
				Popup.gameObject.SetActive(false);
				return;
			}

			if(Shop.gameObject.activeSelf)
			{
				Shop.gameObject.SetActive(false);
				return;
			}

			if(!QuitPopup.activeSelf)
			{
				QuitPopup.SetActive(true);
				if (!DataManager.Instance.HasAdsRemovePass()) {
					DataManager.Instance.ShowBannerAdsTop ();
				}
			}
			else
			{
				QuitPopup.SetActive(false);
				if (!DataManager.Instance.HasAdsRemovePass()) {
					DataManager.Instance.HideBannerAdsTop ();
				}
			}
		}
	}

	/// <summary>
	/// Reads the stage number from the clicked slot's StageSlot and stores it in SharedData, which
	/// survives the scene load, then loads Game. An object without a StageSlot only plays the sound
	/// and logs.
	/// </summary>
	public void ClickStage(GameObject theObj)
	{
		AudioManager.Instance.PlayFX("button");

        DataManager.Instance.LogEvent("Lobby_Close");

        StageSlot s = theObj.GetComponent<StageSlot>();
		if (s != null)
		{
            int stageNum = s.GetStageNumber();

			// send clicked stagenum
            SharedDataScript.setStageNum(stageNum);

            // load game scene
			SceneManager.LoadScene("Game");
		}
	}

	public void ClickStageNum(string theObj)
	{
	}

	/// <summary>
	/// Opens the shop on its cube list; OnClickShop takes the same steps.
	/// </summary>
	public void OnClickPlusJewel()
	{
		if (Shop != null) 
		{
			Shop.gameObject.SetActive(true);
			Shop.OnClickListCube ();

            DataManager.Instance.LogEvent("Open_Shop", "select", 1);
        }
	}

    public void OnClickAds()
    {
        AudioManager.Instance.PlayFX("button");

        DataManager.Instance.LogEvent("Click_AD_Rewards", "select", 1);
        DataManager.Instance.DoAppsFlyerTrackRichEvent("Click_AD_Rewards");

        // The shop performs the ad view. Start registered RefreshRewardAds with it through
        // SetCallbackRewardAdsLobby.
        Shop.DoViewAdsAndGetRuby(1);
    }

    /// <summary>
    /// Grants a fixed 20 rubies through AddRuby and refreshes the label showing the remaining ad
    /// views.
    /// </summary>
    public void RefreshRewardAds(int dummy)
    {
        DataManager.Instance.LogEvent("Click_AD_Complete", "select", 1);
        DataManager.Instance.DoAppsFlyerTrackRichEvent("Click_AD_Complete");

        DataManager.Instance.AppsFlyerTrackEvent_RewardAdsViewCount();

        AddRuby(20);    // reward

        int nViewCount = DataManager.Instance.GetViewCountAdsGetRuby();
        ButtonAds.gameObject.transform.GetChild(1).gameObject.GetComponent<Text>().text = "" + (10 - nViewCount);
    }

    public void OnClickShop()
	{
		if (Shop != null) 
		{
			Shop.gameObject.SetActive(true);
			Shop.OnClickListCube ();

            DataManager.Instance.LogEvent("Open_Shop", "select", 1);
        }
	}

    /// <summary>
    /// Opens the shop on its ball list and logs a different event from the cube shop.
    /// </summary>
    public void OnClickSelectBall()
    {
        if (Shop != null)
        {
            Shop.gameObject.SetActive(true);
            Shop.OnClickListBall();

            DataManager.Instance.LogEvent("Open_ballShop", "select", 1);
        }
    }

    public void OnClickClassic()
    {
        DataManager.Instance.LogEvent("classic_start");

        AudioManager.Instance.PlayFX("button");
		// for select normal ball, we send -1
        SharedDataScript.setStageNum(-1);
        SceneManager.LoadScene("Game");
    }

    public void OnClickMulti()
    {
        AudioManager.Instance.PlayFX("button");
    }

	public void OnClick100Ball()
	{
        DataManager.Instance.LogEvent("100b_start");

        AudioManager.Instance.PlayFX("button");
        // for select option, we send 99999
        SharedDataScript.setStageNum(99999);
        SceneManager.LoadScene("Game");
    }

	/// <summary>
	/// Opens the quit popup and shows the top banner unless the ads-remove pass is owned.
	/// OnClickQuitPopupNo and Escape undo both.
	/// </summary>
	public void OnClickQuitButton()
	{
		AudioManager.Instance.PlayFX("button");
		if(QuitPopup != null)
		{
			QuitPopup.SetActive(true);
			if (!DataManager.Instance.HasAdsRemovePass())
			{
				DataManager.Instance.ShowBannerAdsTop();
			}
		}
	}

	public void OnClickQuitPopupYes()
	{
        // This returns the text built by the last SaveScore rewrite, so it holds nothing from this
        // session until a score has been saved.
        string strStageScores = SharedDataScript.GetStageScoresString();
        DataManager.Instance.SaveUserAllDataCloud(strStageScores);

		AudioManager.Instance.PlayFX("button");

        DataManager.Instance.LogEvent("AppClose");

        StartCoroutine(CoOnClickQuitPopupYes());
	}

    IEnumerator CoOnClickQuitPopupYes()
    {
        // Quit waits one second of scaled game time after the save and log calls.
        yield return new WaitForSeconds(1.0f);
        Application.Quit();
    }

    public void OnClickQuitPopupNo()
	{
		AudioManager.Instance.PlayFX("button");
		if(QuitPopup != null)
		{
			QuitPopup.SetActive(false);
			if (!DataManager.Instance.HasAdsRemovePass())
			{
				DataManager.Instance.HideBannerAdsTop();
			}
		}
	}

    /// <summary>
    /// Reopens the attend popup for the day stored by IsTodays1stAttend; after a first launch that
    /// day is 0.
    /// </summary>
    public void OnClickAttend()
    {
        AudioManager.Instance.PlayFX("button");

        DailyPopup.ShowAttendPopup(nAttendDayToday, false);
    }

    /// <summary>
    /// Flips the current AudioManager setting, mirrors it in the icon and stores 0 or 1 under
    /// SoundOption for CheckSoundOption to read on the next Start. The button sound plays after the
    /// change.
    /// </summary>
    public void OnClickSound()
	{
		if( AudioManager.Instance.GetSoundOption() )
		{
			AudioManager.Instance.SetSoundOption(false);
			ImageSound.sprite = SpriteSoundOff;
            PlayerPrefs.SetInt("SoundOption", 0);
            DataManager.Instance.LogEvent("Lobby_sound", "Sound", "X");
        }
		else
		{
			AudioManager.Instance.SetSoundOption(true);
			ImageSound.sprite = SpriteSoundOn;
            PlayerPrefs.SetInt("SoundOption", 1);
            DataManager.Instance.LogEvent ("Lobby_sound", "Sound", "O");
        }
		AudioManager.Instance.PlayFX("button");
	}

	public void OnClickPopupOK()
	{
		AudioManager.Instance.PlayFX("button");
		if(Popup != null)
		{
			Popup.gameObject.SetActive(false);
			if (!DataManager.Instance.HasAdsRemovePass())
			{
				DataManager.Instance.HideBannerAdsTop();
			}
		}
	}

	/// <summary>
	/// Only iPhone builds go on. Shop input is turned off while the restore runs, and
	/// IOSRestoreDone turns it back on three seconds later.
	/// </summary>
	public void OnClickIOSRestore()
	{
		if (Application.platform != RuntimePlatform.IPhonePlayer)
			return;

		Shop.OnClickListCube ();
		Shop.AllowAllInput (false);

		AudioManager.Instance.PlayFX("button");
		DataManager.Instance.IOS_Restore_NonConsumable ();
		// Invoke finds IOSRestoreDone by this name string, so renaming that method would silently
		// stop the callback and leave shop input off.
		Invoke ("IOSRestoreDone", 3);
	}

	/// <summary>
	/// Saves user data, hides the top banner if the ads-remove pass is now owned, refreshes the
	/// pass button and turns shop input back on.
	/// </summary>
	void IOSRestoreDone()
	{
		DataManager.Instance.SaveUserData ();
		if (DataManager.Instance.HasAdsRemovePass ()) {
			DataManager.Instance.HideBannerAdsTop ();
		}

		Shop.RefreshPassButton ();
		Shop.AllowAllInput (true);
	}


	/// <summary>
	/// Adds to the local ruby total and its label, refreshes the ad button's remaining count and
	/// disables the button at 10 views. The shop is then set from DataManager's stored count rather
	/// than the local total.
	/// </summary>
	public void AddRuby(int count)
	{
		RubyCount += count;
        TextRubyCount.text = string.Format("{0}", RubyCount);

        int nViewCount = DataManager.Instance.GetViewCountAdsGetRuby();
        ButtonAds.gameObject.transform.GetChild(1).gameObject.GetComponent<Text>().text = "" + (10-nViewCount);
        if (nViewCount >= 10)
        {
            ButtonAds.interactable = false;
        }

        Shop.SetRubyCount(DataManager.Instance.GetRubyCount());
    }

	/// <summary>
	/// Resets the scroll position, then scrolls to a cell. With nPage 0, clearStage is a stage
	/// number turned into the cell two above its own: stage 38 gives 38 / 4 = 9, minus 2 = 7, and
	/// results below 0 are clamped to 0. Otherwise nPage / 4 is the target cell. Nothing happens
	/// when _levelScrollView is unset.
	/// </summary>
	public void MoveScroll(int clearStage, int nPage)
	{
		if (null == _levelScrollView)
		{
			return;
		}

		_levelScrollView.GetComponent<Mosframe.DynamicVScrollView> ().InitPostion ();

		if (nPage == 0)
		{
			clearStage /= 4;
			clearStage -= 2;
			if( clearStage <= 0 ) {
				clearStage = 0;
			}
			_levelScrollView.GetComponent<Mosframe.DynamicVScrollView> ().SrollToCell (clearStage, 1000.0f);
		}
        else
        {
            nPage /= 4;
            _levelScrollView.GetComponent<Mosframe.DynamicVScrollView>().SrollToCell(nPage, 1000.0f);
        }
	}

	/// <summary>
	/// Fits the viewport to the reduced aspect ratio from CalcScreenRate. Each branch moves the
	/// viewport by n and changes its height by twice n in the opposite sense: taller ratios move it
	/// down and enlarge it, squarer ones move it up and shrink it. The first matching branch wins,
	/// and ratios not listed, such as 9:16, leave the viewport unchanged.
	/// </summary>
	public void ModifyScrollViewByScreenRate()
	{
		ScreenRate ratioScreen = CalcScreenRate ();

		if ((ratioScreen.widthRate == 3) && (ratioScreen.heightRate == 4))			// 3:4
		{
			RectViewport.localPosition += new Vector3 (0, 150, 0);
			RectViewport.sizeDelta = new Vector2 (RectViewport.sizeDelta.x, RectViewport.sizeDelta.y - 300);
		}
		else if ((ratioScreen.widthRate == 2) && (ratioScreen.heightRate == 3))		// 2:3
		{
			RectViewport.localPosition += new Vector3 (0, 100, 0);
			RectViewport.sizeDelta = new Vector2 (RectViewport.sizeDelta.x, RectViewport.sizeDelta.y - 200);
		}
		else if ( ((ratioScreen.widthRate == 10) && (ratioScreen.heightRate == 16)) ||		// 10:16
					((ratioScreen.widthRate == 5) && (ratioScreen.heightRate == 8)) )	// 5:8
		{
            RectViewport.localPosition += new Vector3 (0, 60, 0);
			RectViewport.sizeDelta = new Vector2 (RectViewport.sizeDelta.x, RectViewport.sizeDelta.y - 120);
		}
		else if (	((ratioScreen.widthRate == 9) && (ratioScreen.heightRate == 20)) || (ratioScreen.widthRate == 375 && ratioScreen.heightRate == 812) ||
			((Screen.width  == 1125) && (Screen.height == 2436)) )				// 9:20 iPhoneX
		{
			// A 1125 x 2436 screen reduces to 375:812, so it already meets the test before the
			// explicit size check.
			RectViewport.localPosition += new Vector3 (0, -140, 0);
			RectViewport.sizeDelta = new Vector2 (RectViewport.sizeDelta.x, RectViewport.sizeDelta.y + 280);
		}
		else if (	((ratioScreen.widthRate == 3) && (ratioScreen.heightRate == 5)) ||		// 3:5
					((ratioScreen.widthRate == 6) && (ratioScreen.heightRate == 10)) )	// 6:10
		{
            RectViewport.localPosition += new Vector3(0, 35, 0);
			RectViewport.sizeDelta = new Vector2 (RectViewport.sizeDelta.x, RectViewport.sizeDelta.y - 70);
		}
		else if ( ((ratioScreen.widthRate == 1) && (ratioScreen.heightRate == 2)) ||		// 1:2
					((ratioScreen.widthRate == 9) && (ratioScreen.heightRate == 18))  )	// 9:18
		{
			RectViewport.localPosition += new Vector3 (0, -85, 0);
			RectViewport.sizeDelta = new Vector2 (RectViewport.sizeDelta.x, RectViewport.sizeDelta.y + 170);
		}
		else if (	((ratioScreen.widthRate == 18) && (ratioScreen.heightRate == 37)) ||	// 18:37 ZF : iPhoN XsMax
					((ratioScreen.widthRate == 9) && (ratioScreen.heightRate == 19)) )	// 9:19 : Samsung S10~S10+
		{
			RectViewport.localPosition += new Vector3 (0, -100, 0);
			RectViewport.sizeDelta = new Vector2 (RectViewport.sizeDelta.x, RectViewport.sizeDelta.y + 200);
		}
	}

	/// <summary>
	/// Reduces the screen size to lowest terms with Euclid's algorithm. For 1080 x 1920 the
	/// remainders run 1080, 840, 240, 120, 0, so the divisor is 120 and the result is 9:16. The
	/// first loop pass only swaps the pair, since the smaller value mod the larger is itself. Width
	/// and height keep their own order in the result, so a landscape screen gives the reversed
	/// ratio.
	/// </summary>
	public ScreenRate	CalcScreenRate()
	{
		int w = Screen.width;
		int h = Screen.height;

		int a = 0;
		int b = 0;
		if (w < h)
		{
			a = w;
			b = h;
		}
		else
		{
			a = h;
			b = w;
		}

		int tmp = 0;
		while (a%b != 0)
		{
			tmp = a%b;
			a = b;
			b = tmp;
		}
		int gcd = b;

		ScreenRate ratioScreen = new ScreenRate ();
		ratioScreen.widthRate = w / gcd;
		ratioScreen.heightRate = h / gcd;

		return ratioScreen;
	}


    /// <summary>
    /// Policy panel that Start shows until GOSPOLICY is 1; Update and RefreshScroll check whether
    /// it is active.
    /// </summary>
    public GameObject Policy;

    public void OnClickPrivacyPolicy()
    {
        Application.OpenURL("http://policy.example/privacy");
    }

    public void OnClickEULA()
    {
        Application.OpenURL("http://policy.example/eula");
    }

    /// <summary>
    /// Stores GOSPOLICY as 1 so later Starts hide the policy panel. It then starts stage 1 in the
    /// Game scene with the first-play flag set in SharedData.
    /// </summary>
    public void OnClickConfirmPolicy()
    {
        AudioManager.Instance.PlayFX("button");

        PlayerPrefs.SetInt("GOSPOLICY", 1);
        DataManager.Instance.LogEvent ("Click_AgreePolicy_click");
        DataManager.Instance.DoAppsFlyerTrackRichEvent("first_termspopup");
        DataManager.Instance.LogEvent("FirstStagePlay");

        DataManager.Instance.LogEvent("Lobby_Close");

        // send clicked stagenum
        SharedDataScript.setStageNum(1);
        SharedDataScript.setFirstPlay(true);

        // load game scene
        SceneManager.LoadScene("Game");
    }
}
