/*
 * Runs the popup layer of a play stage: the pause menu, a yes/no confirm box, the result screens
 * for normal, 100-balls and classic modes, a paid remove-three-lines offer with a countdown, the
 * start popup and the golden aim shop. Awake and Start find child objects by name and child index
 * and hide the panels. Start also finds the shooter and stage manager, so public methods that call
 * into them need Start to have run first. Result screens are filled at once and shown after a
 * delay through Invoke or a coroutine. popUpYesNoMode picks what YesClicked does, and
 * stopCountdown links the countdown to the yes, no and shop handlers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PopupMenu : MonoBehaviour
{
	GameObject bShooter;
	BallShooter bShooterScript;
	GameObject stageMgr;
	StageManager stageMgrScript;

	public UIShop Shop;

	public Button ButtonAdsClear;
	public Button ButtonAdsFail;
	public Button ButtonAds100balls;
	public Button ButtonAdsClassic;
	public Button ButtonAdsRewardBall;

	public Text textStageClear;
	public Text textStageFail;
	public Text textRubyNumClear;        // ruby text
	public Text textRubyNumFail;         // ruby text
    public Text textRubyNum100balls;     // ruby text
    public Text textRubyNumRemove3lines;     // ruby text
	public Text textRubyNumClassic;
	public Text textYesNo;
    public Text textScore100balls;
	public Text textScoreClassic;
	public Text textBestscoreClassic;
    public Text textAdsRewardBallNum;

	/// <summary>
	/// Static, so the value lives across scene loads; Start and RestartGame clear it,
	/// TogglePopupPaused flips it, and IsAnyPopup counts it as an open popup.
	/// </summary>
	public static bool isPaused;
	public GameObject popUpPaused;
	public GameObject resultClear;
	public GameObject resultFail;
    public GameObject result100balls;
	public GameObject resultClassic;
	public GameObject popUpYesNo;
    public GameObject popUpRemove3lines;
	public GameObject popUpStart;
	public GameObject popUpShopGoldenAim;
	public GameObject popUpHelp;

	public Image ImageSound;                    // frame menu image
	public Sprite SpriteSoundOn;
	public Sprite SpriteSoundOff;

	int NumStarOn;
	/// <summary>
	/// Set from ShowStageClear's numstar; ActiveStageClear always plays star 1, plays star 2 when
	/// this is above 1 and star 3 when it is above 2.
	/// </summary>
	int NumStarEffect;
	GameObject resultStars;
	GameObject resultStarObj01;
	GameObject resultStarObj02;
	GameObject resultStarObj03;

	GameObject resultGauge;
	GameObject resultGaugeReward1;
	GameObject resultGaugeReward2_1;
	GameObject resultGaugeReward2_2;
	GameObject resultGaugeReward2_3;

	GameObject FresultGauge;
	GameObject FresultGaugeReward1;
	GameObject FresultGaugeReward2_1;
	GameObject FresultGaugeReward2_2;
	GameObject FresultGaugeReward2_3;
	/// <summary>
	/// Set by SetGaugeReward; 2 selects the _1 reward icon, 3 selects _2, and any other value
	/// selects _3, on both the clear and fail screens.
	/// </summary>
	int nResultGaugeReward2;

	GameObject countdownGauge;

    GameObject btnAdsBonusBall;
    GameObject btnAdsBonusBallStep1;
    GameObject btnAdsBonusBallStep2;
    GameObject btnAdsBonusBallEffect;
	GameObject btnTryGoldenAim;
	GameObject btnTryGoldenAimBackImg;
	GameObject btnTryGoldenAimText;
	GameObject btnTryGoldenAimRubyImg;
	GameObject btnTryGoldenAimRubyNumText;
	GameObject btnBuyGoldenAimPass;
	GameObject btnBuyGoldenAimPassText;

	/// <summary>
	/// Countdown state: 0 running, 1 paused because the shop was opened for lack of rubies, 2
	/// declined, 3 paid; any nonzero value ends the Countdown loop at its next tick.
	/// </summary>
	int stopCountdown;
	/// <summary>
	/// 1 restart, 2 quit, 3 rate; set by the Ask methods just before the shared yes/no popup is
	/// shown.
	/// </summary>
	int popUpYesNoMode;
	/// <summary>
	/// Ruby count checked against the 200 cost in YesRemoving3lines; set by ShowPopupRemove3lines
	/// and refreshed in CloseShop.
	/// </summary>
	int numTotalRuby = 0;
	/// <summary>
	/// Countdown ticks so far; only a yes or a no resets it, so a countdown resumed after the shop
	/// carries on from where it stopped.
	/// </summary>
	int gauge_count;

	void Awake()
	{
        // Lookups by name and child index depend on the prefab hierarchy; reordering children
        // makes these point at the wrong objects.
        btnAdsBonusBall = popUpStart.transform.Find ("WatchAdsRewardBall").gameObject;
        btnAdsBonusBallStep1 = btnAdsBonusBall.transform.GetChild (0).gameObject;
        btnAdsBonusBallStep2 = btnAdsBonusBall.transform.GetChild (1).gameObject;
        btnAdsBonusBallEffect = btnAdsBonusBall.transform.GetChild (2).gameObject;
		btnTryGoldenAim = popUpStart.transform.Find("ShopGoldenAim1Start").gameObject;
		// Back image, label, ruby icon and ruby count are children 0, 1, 3 and 4 of the button's
		// first child.
		btnTryGoldenAimBackImg = btnTryGoldenAim.transform.GetChild(0).gameObject.transform.GetChild(0).gameObject;
		btnTryGoldenAimText = btnTryGoldenAim.transform.GetChild(0).gameObject.transform.GetChild(1).gameObject;
		btnTryGoldenAimRubyImg = btnTryGoldenAim.transform.GetChild(0).gameObject.transform.GetChild(3).gameObject;
		btnTryGoldenAimRubyNumText = btnTryGoldenAim.transform.GetChild(0).gameObject.transform.GetChild(4).gameObject;
		// Needs the try button references found just above, so it must stay after them.
		RefreshTryGoldenAimButton();
		btnBuyGoldenAimPass = popUpShopGoldenAim.transform.Find("BuyGoldenAim").gameObject;
		btnBuyGoldenAimPassText = btnBuyGoldenAimPass.transform.GetChild(0).gameObject;

		// The price label is picked by the device language: Korean gets the won label, every other
		// language the dollar label.
		if (Application.systemLanguage == SystemLanguage.Korean) {
			btnBuyGoldenAimPassText.GetComponent<Text>().text = "KRW 5500";
		} else {
			btnBuyGoldenAimPassText.GetComponent<Text>().text = "USD 4.99";
		}
	}

	/// <summary>
	/// Reads GetEtcPass as bit flags: bit value 1 greys out and disables the try button, relabels
	/// it and hides its ruby cost; bit value 2 hides the shop buttons. A pass value of 3 does both.
	/// </summary>
	void RefreshTryGoldenAimButton()
	{
		if ((DataManager.Instance.GetEtcPass() & 1) == 1) {
			btnTryGoldenAim.GetComponent<Button>().interactable = false;
			btnTryGoldenAimBackImg.GetComponent<Image>().color = new Color(0.4f, 0.4f, 0.4f, 1f);
			btnTryGoldenAimText.GetComponent<Text>().text = "INVEN";
			btnTryGoldenAimRubyImg.SetActive(false);
			btnTryGoldenAimRubyNumText.SetActive(false);
		}
		if ((DataManager.Instance.GetEtcPass() & 2) == 2) {
			HideButtonShopNoAds();
		}
	}

	// Use this for initialization
	void Start()
	{
        // The static flag would otherwise carry a paused state over from an earlier scene.
        isPaused = false;
		popUpPaused.SetActive(false);
		resultClear.SetActive(false);
		resultFail.SetActive(false);
        result100balls.SetActive(false);
		popUpYesNo.SetActive(false);
        popUpRemove3lines.SetActive(false);
		resultClassic.SetActive(false);
		popUpShopGoldenAim.SetActive(false);

		// Only screens near 3:4 portrait (a width to height ratio between 0.748 and 0.752, e.g.
		// 1536 by 2048 = 0.75) get the yes/no popup scaled to 85%.
		float ratio = (float)Screen.width / Screen.height;
		if(0.748f < ratio && ratio < 0.752f) {
			popUpYesNo.transform.localScale = new Vector3(0.85f, 0.85f, 1);
		}

		resultStars = resultClear.transform.Find("star_image").gameObject;
		// The three animated stars are children 6, 7 and 8 of star_image.
		resultStarObj01 = resultStars.transform.GetChild(6).gameObject;
		resultStarObj02 = resultStars.transform.GetChild(7).gameObject;
		resultStarObj03 = resultStars.transform.GetChild(8).gameObject;

		resultGauge = resultClear.transform.Find("Gauge").gameObject;
		resultGaugeReward1 = resultClear.transform.Find("GaugeReward1").gameObject;
		resultGaugeReward2_1 = resultClear.transform.Find("GaugeReward2_1").gameObject;
		resultGaugeReward2_2 = resultClear.transform.Find("GaugeReward2_2").gameObject;
		resultGaugeReward2_3 = resultClear.transform.Find("GaugeReward2_3").gameObject;
		// All second reward variants start hidden; ShowStageClear and ShowStageFail turn on the
		// one chosen by nResultGaugeReward2.
		resultGaugeReward2_1.SetActive(false);
		resultGaugeReward2_2.SetActive(false);
		resultGaugeReward2_3.SetActive(false);

		FresultGauge = resultFail.transform.Find("Gauge").gameObject;
		FresultGaugeReward1 = resultFail.transform.Find("GaugeReward1").gameObject;
		FresultGaugeReward2_1 = resultFail.transform.Find("GaugeReward2_1").gameObject;
		FresultGaugeReward2_2 = resultFail.transform.Find("GaugeReward2_2").gameObject;
		FresultGaugeReward2_3 = resultFail.transform.Find("GaugeReward2_3").gameObject;
        FresultGaugeReward2_1.SetActive(false);
		FresultGaugeReward2_2.SetActive(false);
		FresultGaugeReward2_3.SetActive(false);

		// Child 9 of the offer popup is the Image whose fillAmount Countdown drains.
		countdownGauge = popUpRemove3lines.transform.GetChild(9).gameObject;

		// Objects named Shooter and StageManager must exist in the scene; if Find returns null the
		// GetComponent call on the next line throws.
		bShooter = GameObject.Find("Shooter");
		bShooterScript = bShooter.GetComponent<BallShooter>();
		stageMgr = GameObject.Find("StageManager");
		stageMgrScript = stageMgr.GetComponent<StageManager>();

		InitSoundPopup();
	}

	public void HideButtonShopNoAds()
	{
		resultClear.transform.Find("shop_noAD").gameObject.SetActive(false);
		resultFail.transform.Find("shop_noAD").gameObject.SetActive(false);
		popUpPaused.transform.Find("shop_noAD").gameObject.SetActive(false);
	}

	/// <summary>
	/// The new pause state goes to both the shooter and the stage manager; the ball track is off
	/// while paused and back on when resumed.
	/// </summary>
	public void TogglePopupPaused()
	{
		AudioManager.Instance.PlayFX ("button", false);
		isPaused = !isPaused;
		popUpPaused.SetActive (isPaused);
		bShooterScript.PausingBalls (isPaused);
		stageMgrScript.CurrStatus_Paused (isPaused);

		if (isPaused) {
			DataManager.Instance.LogEvent("Click_Stage_Options");
			bShooterScript.DisableBallTrack();
		} else {
			bShooterScript.EnableBallTrack();
		}
	}

	public void AskRestartGame()
	{
		AudioManager.Instance.PlayFX ("button", false);
		textYesNo.text = "Do you want to forfeit and restart the game?";
		popUpYesNoMode = 1;
		popUpYesNo.SetActive(true);
	}

	public void AskQuitGame()
	{
		AudioManager.Instance.PlayFX ("button", false);
		textYesNo.text = "Do you want to forfeit the game?";
		popUpYesNoMode = 2;
		popUpYesNo.SetActive(true);
	}

	/// <summary>
	/// Modes 1 and 2 show an interstitial unless the remove-ads pass is owned; the rate prompt
	/// (mode 3) never does. Analytics then branch by game mode, and classic always logs stage 0.
	/// </summary>
	public void YesClicked() {
		AudioManager.Instance.PlayFX ("button", false);
		// show interstitial ads
		if (popUpYesNoMode != 3) {
			if (!DataManager.Instance.HasAdsRemovePass()) {
				DataManager.Instance.ShowInterstitialAds(stageMgrScript.GetSelectedStage());
			}
		}
		// Retry
		if (popUpYesNoMode == 1) {
			if (stageMgrScript.IsClassicMode()) {
				DataManager.Instance.LogEvent("classic_Options_Retry", "Stage_count", 0);
			} else if (stageMgrScript.Is100ballsMode()) {
				DataManager.Instance.LogEvent("100b_Options_Retry", "Stage_count", stageMgrScript.GetSelectedStage());
			} else {
				DataManager.Instance.LogEvent("Stage_Options_Retry", "Stage_count", stageMgrScript.GetSelectedStage());
				// Extra day-tagged events only in the first three days after install, e.g. day 1
				// logs D1_Stage_Options_Retry.
				if (stageMgrScript.GetPassedDaysSinceInstall () < 3) {
					DataManager.Instance.LogEvent("D" + stageMgrScript.GetPassedDaysSinceInstall () + "_Stage_Options_Retry", "Stage_count", stageMgrScript.GetSelectedStage());
				}
			}
			RestartGame();
		}
		// Exit
		else if (popUpYesNoMode == 2) {
			if (stageMgrScript.IsClassicMode()) {
				DataManager.Instance.LogEvent("classic_Options_Exit", "Stage_count", 0);
			} else if (stageMgrScript.Is100ballsMode()) {
				DataManager.Instance.LogEvent("100b_Options_Exit", "Stage_count", stageMgrScript.GetSelectedStage());
			} else {
				DataManager.Instance.LogEvent("Stage_Options_Exit", "Stage_count", stageMgrScript.GetSelectedStage());
				if (stageMgrScript.GetPassedDaysSinceInstall () < 3) {
					DataManager.Instance.LogEvent("D" + stageMgrScript.GetPassedDaysSinceInstall () + "_Stage_Options_Exit", "Stage_count", stageMgrScript.GetSelectedStage());
				}
			}
			QuitGame();
		}
		// Rate
		else {
			RateApp();
		}
    }

	public void NoClicked() {
		AudioManager.Instance.PlayFX ("button", false);
		popUpYesNo.SetActive(false);
		// A decline is logged only for the rate prompt; declining restart or quit just closes the
		// box.
		if (popUpYesNoMode == 3) DataManager.Instance.LogEvent("Click_review", "Success", "false");
	}

	void AskRateApp() {
		// The RateApp pref is set to 1 by RateApp, so once the store page has been opened this
		// prompt never shows again.
		if (PlayerPrefs.GetInt("RateApp", 0) == 1) {
			return;
		}
		AudioManager.Instance.PlayFX ("button", false);
		textYesNo.text = "If you Like it, please Rate it";
		popUpYesNoMode = 3;
		popUpYesNo.SetActive(true);
	}

	void RateApp() {
		popUpYesNo.SetActive(false);
		// The store page opens first, then the flag is saved and the acceptance logged.
		Application.OpenURL("market://details?id=com.obberex.swipe.brick.breaker.crash");
		PlayerPrefs.SetInt("RateApp", 1);
		DataManager.Instance.LogEvent("Click_review", "Success", "true");
	}

	/// <summary>
	/// If the shop was opened from the remove-three-lines offer (stopCountdown 1), the ruby count
	/// is read again, because it may have changed in the shop, and the offer is reopened with its
	/// countdown resuming from gauge_count.
	/// </summary>
	public void CloseShop()
	{
		stageMgrScript.PopupShop(false, 1);
		if (stopCountdown == 1) {
			Debug.Log("resume countdown");
			numTotalRuby = DataManager.Instance.GetRubyCount();
			textRubyNumRemove3lines.text = string.Empty + numTotalRuby;
			ActivePopupRemove3lines();
		}
	}

    public void NoRemoving3lines()
    {
		// Set before the fail is processed so a Countdown coroutine still running exits at its
		// next tick without calling this method again.
		stopCountdown = 2;
		gauge_count = 0;
		popUpRemove3lines.SetActive (false);
		stageMgrScript.ProcessStaggeFail ();
    }

    public void YesRemoving3lines()
    {
		// The && short-circuits, so DoExpense is tried only when the stored count is at least 200,
		// and a return of 0 is taken as success. With 150 rubies the else branch pauses the
		// countdown and opens the shop.
		if (numTotalRuby >= 200 && DataManager.Instance.DoExpense(ExpenseType.UseInGame, ItemType.Ruby, 200) == 0) {
			stopCountdown = 3;
			gauge_count = 0;
			popUpRemove3lines.SetActive(false);
			stageMgrScript.Remove3lines();
		} else {
			stopCountdown = 1;
			// stopCountdown 1 stops the running countdown; CloseShop checks it to bring the offer
			// back.
			stageMgrScript.PopupShop(true, 1);
			DataManager.Instance.LogEvent("Open_Shop", "select", 2);
		}
    }

	/// <summary>
	/// Normal stages show no interstitial here, while classic and 100-balls do unless the
	/// remove-ads pass is owned. FirstPlayEndSelect makes the first-choice event fire once per
	/// install.
	/// </summary>
	public void DoRestartGame(){
		if (stageMgrScript.IsClassicMode ()) {
			if (!DataManager.Instance.HasAdsRemovePass()) {
				DataManager.Instance.ShowInterstitialAds(stageMgrScript.GetSelectedStage());
			}
			DataManager.Instance.LogEvent ("classicMoveRetry", "Stage_count", 0);
		} else if (!stageMgrScript.Is100ballsMode()) {
			if (PlayerPrefs.GetInt("FirstPlayEndSelect", 0) == 0) {
				PlayerPrefs.SetInt("FirstPlayEndSelect", 1);
				DataManager.Instance.LogEvent("FirstPlayClearMenu", "menu select", "retry");
			}
			DataManager.Instance.LogEvent ("StageMoveRetry", "Stage_count", stageMgrScript.GetSelectedStage());
			if(stageMgrScript.GetPassedDaysSinceInstall() < 3){
				DataManager.Instance.LogEvent ("D"+stageMgrScript.GetPassedDaysSinceInstall()+"_StageMoveRetry", "Stage_count", stageMgrScript.GetSelectedStage());
			}
		} else {
			if (!DataManager.Instance.HasAdsRemovePass()) {
				DataManager.Instance.ShowInterstitialAds(stageMgrScript.GetSelectedStage());
			}
			DataManager.Instance.LogEvent ("100bMoveRetry", "Stage_count", stageMgrScript.GetSelectedStage());
		}
        AudioManager.Instance.PlayFX ("button", false);
        RestartGame();
    }

	/// <summary>
	/// Pending paused balls are cleared only if the game was paused; isPaused is then reset before
	/// the shooter and stage manager restart.
	/// </summary>
	void RestartGame() {
		popUpYesNo.SetActive(false);

		if (isPaused) {
            bShooterScript.ClearPausingBalls();
        }

		AudioManager.Instance.PlayFX ("button", false);
		isPaused = false;

        popUpPaused.SetActive(false);
		resultFail.SetActive(false);
        result100balls.SetActive(false);
		resultClassic.SetActive(false);

		bShooterScript.Restart();
		stageMgrScript.Restart();
    }

	/// <summary>
	/// Same mode branching and ad rule as DoRestartGame, with menu events in place of retry events.
	/// </summary>
	public void DoQuitGame()
	{
		if (stageMgrScript.IsClassicMode ()) {
			if (!DataManager.Instance.HasAdsRemovePass()) {
				DataManager.Instance.ShowInterstitialAds(stageMgrScript.GetSelectedStage());
			}
			DataManager.Instance.LogEvent ("classicMoveMenu", "Stage_count", 0);
		} else if (!stageMgrScript.Is100ballsMode()) {
			if (PlayerPrefs.GetInt("FirstPlayEndSelect", 0) == 0) {
				PlayerPrefs.SetInt("FirstPlayEndSelect", 1);
				DataManager.Instance.LogEvent("FirstPlayClearMenu", "menu select", "menu");
			}
			DataManager.Instance.LogEvent ("StageMoveMenu", "Stage_count", stageMgrScript.GetSelectedStage());
			if(stageMgrScript.GetPassedDaysSinceInstall() < 3){
				DataManager.Instance.LogEvent ("D"+stageMgrScript.GetPassedDaysSinceInstall()+"_StageMoveMenu", "Stage_count", stageMgrScript.GetSelectedStage());
			}
		} else {
			if (!DataManager.Instance.HasAdsRemovePass()) {
				DataManager.Instance.ShowInterstitialAds(stageMgrScript.GetSelectedStage());
			}
			DataManager.Instance.LogEvent ("100bMoveMenu", "Stage_count", stageMgrScript.GetSelectedStage());
		}

		AudioManager.Instance.PlayFX ("button", false);
		QuitGame();
	}

	/// <summary>
	/// QuitPlay runs before the Lobby scene load, since loading the scene destroys this stage.
	/// </summary>
	void QuitGame() {
		popUpYesNo.SetActive(false);

		stageMgrScript.QuitPlay();
		SceneManager.LoadScene("Lobby");
	}

	/// <summary>
	/// The option is toggled first, so the sprite and the logged O or X show the new setting.
	/// </summary>
	public void ChangeSoundState()
	{
		AudioManager.Instance.ProcessSoundOption();
		AudioManager.Instance.PlayFX ("button", false);
		if (AudioManager.Instance.GetSoundOption())
		{
			ImageSound.sprite = SpriteSoundOn;
			DataManager.Instance.LogEvent("stage_sound", "Sound", "O");
		}
		else
		{
			ImageSound.sprite = SpriteSoundOff;
			DataManager.Instance.LogEvent("stage_sound", "Sound", "X");
		}
	}

	/// <summary>
	/// Waits 1.2 s, then shows the screen and plays the Spine star animation once on track 0, 0.2 s
	/// apart. With numstar 2 the second star appears at 1.4 s and the third is skipped. Clearing
	/// stage 5 may prompt for a rating.
	/// </summary>
	IEnumerator ActiveStageClear()
	{
		yield return new WaitForSeconds(1.2f);
		resultClear.SetActive(true);

		var skeletonGraphic = resultStarObj01.GetComponent<Spine.Unity.SkeletonGraphic>();
		resultStarObj01.SetActive(true);
		if (skeletonGraphic != null) {
			skeletonGraphic.AnimationState.SetAnimation(0, "star", false);
		}

		if (NumStarEffect > 1) {
			yield return new WaitForSeconds(0.2f);
			skeletonGraphic = resultStarObj02.GetComponent<Spine.Unity.SkeletonGraphic>();
			resultStarObj02.SetActive(true);
			if (skeletonGraphic != null) {
				skeletonGraphic.AnimationState.SetAnimation(0, "star", false);
			}
		}

		if (NumStarEffect > 2) {
			yield return new WaitForSeconds(0.2f);
			skeletonGraphic = resultStarObj03.GetComponent<Spine.Unity.SkeletonGraphic>();
			resultStarObj03.SetActive(true);
			if (skeletonGraphic != null) {
				skeletonGraphic.AnimationState.SetAnimation(0, "star", false);
			}
		}

        if (AudioManager.Instance.GetSoundOption())
        {
            stageMgrScript.PlayResultClearSound();
        }
		if (stageMgrScript.GetSelectedStage () == 5) {
			AskRateApp ();
		}
	}
	/// <summary>
	/// Shown with a plus sign, e.g. 3 becomes "+3".
	/// </summary>
	public void SetAdsRewardBallNum(int numAdsRewardBall)
	{
		textAdsRewardBallNum.text = "+" + numAdsRewardBall;
	}

	/// <summary>
	/// Each opening resets the reward-ball button to its first step and makes it clickable again.
	/// </summary>
	public void ActivePopupStart()
	{
		popUpStart.SetActive (true);
		ButtonAdsRewardBall.interactable = true;
        btnAdsBonusBallStep1.SetActive (true);
        btnAdsBonusBallStep2.SetActive (false);
	}

	public void DeactivePopupStart()
	{
		popUpStart.SetActive (false);
	}

	public void OnOffPopupHelp(bool on)
	{
		popUpHelp.SetActive (on);
	}

	/// <summary>
	/// The button is disabled so it can't be pressed again during the 1.5 s effect, after which
	/// AdsBonusBallDiceEffectEnd runs.
	/// </summary>
	public void AdsBonusBallDiceEffect()
	{
		ButtonAdsRewardBall.interactable = false;
		btnAdsBonusBallEffect.SetActive (true);
		Invoke ("AdsBonusBallDiceEffectEnd", 1.5f);
	}

	/// <summary>
	/// Step 1 and the effect are hidden, the stage manager rolls the reward ball count, then step 2
	/// is shown.
	/// </summary>
	void AdsBonusBallDiceEffectEnd()
	{
		btnAdsBonusBallStep1.SetActive (false);
		btnAdsBonusBallEffect.SetActive (false);

		stageMgrScript.DiceRewardBallNum ();

		btnAdsBonusBallStep2.SetActive (true);
	}

	public void ActivePopupGoldenAim()
	{
		popUpShopGoldenAim.SetActive (true);
	}

	public void DeactivePopupGoldenAim()
	{
		popUpShopGoldenAim.SetActive (false);
	}

	/// <summary>
	/// Stars 2 and 3 are hidden so the next clear shows only as many as it earns; star 1 is turned
	/// on every time anyway.
	/// </summary>
	public void DeactiveStageClear()
	{
		resultClear.SetActive(false);
		resultStarObj02.SetActive(false);
		resultStarObj03.SetActive(false);
	}

	void ActiveStageFail()
	{
		resultFail.SetActive(true);
        if (AudioManager.Instance.GetSoundOption())
        {
            stageMgrScript.PlayResultFailSound();
        }
	}

    void Active100ballsResult()
    {
        result100balls.SetActive(true);
        if (AudioManager.Instance.GetSoundOption())
        {
            stageMgrScript.PlayResultClearSound();
        }
    }

	void ActiveClassicResult()
	{
		DataManager.Instance.LogEvent ("classic_Clear", "Stage_count", 0);

		resultClassic.SetActive(true);
		if (AudioManager.Instance.GetSoundOption())
		{
			stageMgrScript.PlayResultClearSound();
		}
	}

	/// <summary>
	/// Every 0.2 s the fill drops by 0.02, so it goes from 1 to 0 over 50 ticks, about 10 s, and
	/// the loop ends on the tick that goes below zero. stopCountdown is checked before each tick.
	/// </summary>
	IEnumerator Countdown()
	{
		while(true) {
			if (stopCountdown != 0) break;
			float now_val = 1.0f - (0.02f * (++gauge_count));
			countdownGauge.GetComponent<Image>().fillAmount = now_val;
			if (now_val < 0.0f) break;
			yield return new WaitForSeconds(0.2f);
		}
		// A timeout (still 0) counts as a stage fail; a decline (2) has already failed it. State 1
		// (shop open) and 3 (paid) end the loop without failing.
		if (stopCountdown == 0) {
			NoRemoving3lines ();
		}
	}

	void ActivePopupRemove3lines()
	{
		popUpRemove3lines.SetActive(true);
		// Must be reset before the coroutine starts, or a leftover nonzero value would end the
		// loop on its first check.
		stopCountdown = 0;
		StartCoroutine(Countdown());
	}

	/// <summary>
	/// The ad button shows the views left out of 10 (4 views shown gives 6) and is disabled at 10
	/// or more. The gauge is the star total modulo 60: 75 stars gives 15/60 = 0.25, 120 gives a
	/// full gauge, and 0 gives an empty one.
	/// </summary>
	public void ShowStageClear(int stage, int numstar, int totalnumstar, int totalnumruby)
	{
		textStageClear.text = "STAGE - " + stage;
		textRubyNumClear.text = string.Empty + totalnumruby;
		int count_showAds = DataManager.Instance.GetViewCountAdsGetRuby ();
		ButtonAdsClear.gameObject.transform.GetChild (1).gameObject.GetComponent<Text> ().text = string.Empty + (10 - count_showAds);
		if (count_showAds >= 10) {
			ButtonAdsClear.interactable = false;
		} else {
			ButtonAdsClear.interactable = true;
		}


		NumStarEffect = numstar;

		float gauge;
		if (totalnumstar == 0) {
			gauge = 0;
		} else if (totalnumstar % 60 == 0) {
			gauge = 1;
		} else {
			gauge = (float)(totalnumstar % 60) / 60;
		}
		resultGauge.GetComponent<Image>().fillAmount = gauge;
		// The first reward lights only above half: 30 stars (exactly 0.5) stay dim, 31 light it.
		// The second reward lights only when the gauge is full.
		if (gauge < 0.5001f) {
			resultGaugeReward1.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.5f);
		} else {
			resultGaugeReward1.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
		}
		if (nResultGaugeReward2 == 2) {
			resultGaugeReward2_1.SetActive(true);
			if (gauge < 0.9999f) {
				resultGaugeReward2_1.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.5f);
			} else {
				resultGaugeReward2_1.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
			}
		} else if (nResultGaugeReward2 == 3) {
			resultGaugeReward2_2.SetActive(true);
			if (gauge < 0.9999f) {
				resultGaugeReward2_2.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.5f);
			} else {
				resultGaugeReward2_2.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
			}
		} else {
			resultGaugeReward2_3.SetActive(true);
			if (gauge < 0.9999f) {
				resultGaugeReward2_3.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.5f);
			} else {
				resultGaugeReward2_3.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
			}
		}

        StartCoroutine(ActiveStageClear());
	}

	/// <summary>
	/// Fills the gauge the same way as ShowStageClear, but the second reward icon always stays
	/// dimmed. The panel appears 0.4 s later.
	/// </summary>
	public void ShowStageFail(int stage, int totalnumstar, int totalnumruby)
	{
		textStageFail.text = "STAGE - " + stage;
		textRubyNumFail.text = string.Empty + totalnumruby;
		int count_showAds = DataManager.Instance.GetViewCountAdsGetRuby ();
		ButtonAdsFail.gameObject.transform.GetChild (1).gameObject.GetComponent<Text> ().text = string.Empty + (10 - count_showAds);
		if (count_showAds >= 10) {
			ButtonAdsFail.interactable = false;
		} else {
			ButtonAdsFail.interactable = true;
		}

		float gauge;
		if (totalnumstar == 0) {
			gauge = 0;
		} else if (totalnumstar % 60 == 0) {
			gauge = 1;
		} else {
			gauge = (float)(totalnumstar % 60) / 60;
		}
		FresultGauge.GetComponent<Image>().fillAmount = gauge;
		if (gauge < 0.5001f) {
			FresultGaugeReward1.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.5f);
		} else {
			FresultGaugeReward1.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
		}
		if (nResultGaugeReward2 == 2) {
			FresultGaugeReward2_1.SetActive(true);
			FresultGaugeReward2_1.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.5f);
		} else if (nResultGaugeReward2 == 3) {
			FresultGaugeReward2_2.SetActive(true);
			FresultGaugeReward2_2.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.5f);
		} else {
			FresultGaugeReward2_3.SetActive(true);
			FresultGaugeReward2_3.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.5f);
		}

		Invoke("ActiveStageFail", 0.4f);
	}

    /// <summary>
    /// The result panel appears 1.0 s later through Active100ballsResult.
    /// </summary>
    public void Show100ballsResult(int score, int totalnumruby)
    {
        textRubyNum100balls.text = string.Empty + totalnumruby;
        textScore100balls.text = string.Empty + score;
		int count_showAds = DataManager.Instance.GetViewCountAdsGetRuby ();
		ButtonAds100balls.gameObject.transform.GetChild (1).gameObject.GetComponent<Text> ().text = string.Empty + (10 - count_showAds);
		if (count_showAds >= 10) {
			ButtonAds100balls.interactable = false;
		} else {
			ButtonAds100balls.interactable = true;
		}

        Invoke("Active100ballsResult", 1.0f);
    }

	public void ShowClassicResult(int score, int best_score, int totalnumruby)
	{
		textRubyNumClassic.text = string.Empty + totalnumruby;
		textScoreClassic.text = string.Empty + score;
		textBestscoreClassic.text = string.Empty + best_score;
		int count_showAds = DataManager.Instance.GetViewCountAdsGetRuby ();
		ButtonAdsClassic.gameObject.transform.GetChild (1).gameObject.GetComponent<Text> ().text = string.Empty + (10 - count_showAds);
		if (count_showAds >= 10) {
			ButtonAdsClassic.interactable = false;
		} else {
			ButtonAdsClassic.interactable = true;
		}

		Invoke("ActiveClassicResult", 1.0f);
	}

	/// <summary>
	/// The gauge is refilled to full before the popup appears 0.6 s later.
	/// </summary>
	public void ShowPopupRemove3lines(int totalnumruby)
	{
		numTotalRuby = totalnumruby;
        textRubyNumRemove3lines.text = string.Empty + totalnumruby;
        countdownGauge.GetComponent<Image>().fillAmount = 1f;
        Invoke("ActivePopupRemove3lines", 0.6f); 
	}

	/// <summary>
	/// The field numTotalRuby used by YesRemoving3lines is not changed here.
	/// </summary>
	public void RefreshPopupRubyNum()
	{
		int numRuby = DataManager.Instance.GetRubyCount();
		textRubyNumClear.text = string.Empty + numRuby;
		textRubyNumFail.text = string.Empty + numRuby;
        textRubyNum100balls.text = string.Empty + numRuby;
		textRubyNumClassic.text = string.Empty + numRuby;
		SetTextTodayViewCount();
	}

	/// <summary>
	/// Sets the views-left label on all four ad buttons, e.g. 7 views gives 3; the buttons are
	/// disabled here when the count equals 10.
	/// </summary>
	void SetTextTodayViewCount()
	{
		int count_showAds = DataManager.Instance.GetViewCountAdsGetRuby();
		if (count_showAds == 10) {
			ButtonAdsClear.interactable = false;
			ButtonAdsFail.interactable = false;
			ButtonAds100balls.interactable = false;
			ButtonAdsClassic.interactable = false;
		}
		ButtonAdsClear.gameObject.transform.GetChild(1).gameObject.GetComponent<Text>().text = string.Empty + (10 - count_showAds);
		ButtonAdsFail.gameObject.transform.GetChild(1).gameObject.GetComponent<Text>().text = string.Empty + (10 - count_showAds);
		ButtonAds100balls.gameObject.transform.GetChild(1).gameObject.GetComponent<Text>().text = string.Empty + (10 - count_showAds);
		ButtonAdsClassic.gameObject.transform.GetChild(1).gameObject.GetComponent<Text>().text = string.Empty + (10 - count_showAds);
	}

	public void InitSoundPopup()
	{
		if (AudioManager.Instance.GetSoundOption())
		{
			ImageSound.sprite = SpriteSoundOn;
		}
		else
		{
			ImageSound.sprite = SpriteSoundOff;
		}
	}

	/// <summary>
	/// Pause is counted through isPaused; the shop counts through its own GameObject's activeSelf.
	/// </summary>
	public bool IsAnyPopup()
	{
		if (isPaused || resultClear.activeSelf || resultFail.activeSelf || result100balls.activeSelf || popUpRemove3lines.activeSelf || popUpHelp.activeSelf
			|| popUpStart.activeSelf || popUpShopGoldenAim.activeSelf || resultClassic.activeSelf || Shop.gameObject.activeSelf)
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Stores the second reward choice and hides every variant on both screens, so that only the
	/// one picked by the next result screen shows.
	/// </summary>
	public void SetGaugeReward(int rwd1, int rwd2)
	{
		nResultGaugeReward2 = rwd2;
		resultGaugeReward2_1.SetActive(false);
		resultGaugeReward2_2.SetActive(false);
		resultGaugeReward2_3.SetActive(false);
        FresultGaugeReward2_1.SetActive(false);
        FresultGaugeReward2_2.SetActive(false);
        FresultGaugeReward2_3.SetActive(false);
	}

	/// <summary>
	/// Opens the shop without touching stopCountdown, so closing it resumes the offer only if the
	/// countdown was already paused.
	/// </summary>
	public void ClickRubyShop()
	{
		stageMgrScript.PopupShop(true, 1);
		DataManager.Instance.LogEvent ("buy_no_ads", "select", 3);
	}

	/// <summary>
	/// Runs only in the iPhone player. Shop input is blocked while the restore runs, and
	/// IOSRestoreDone runs 3 s later through Invoke.
	/// </summary>
	public void OnClickIOSRestore()
	{
		if (Application.platform != RuntimePlatform.IPhonePlayer) return;
		Shop.OnClickListCube();
		Shop.AllowAllInput(false);
		AudioManager.Instance.PlayFX ("button", false);
		DataManager.Instance.IOS_Restore_NonConsumable();
		Invoke ("IOSRestoreDone", 3.0f);
	}

	/// <summary>
	/// Saves user data, hides the top banner when the remove-ads pass is owned, and reapplies the
	/// pass bits to the buttons before letting shop input back in.
	/// </summary>
	void IOSRestoreDone()
	{
		DataManager.Instance.SaveUserData();
		if (DataManager.Instance.HasAdsRemovePass()) {
			DataManager.Instance.HideBannerAdsTop2();
		}
		RefreshTryGoldenAimButton();
		Shop.RefreshPassButton();
		Shop.AllowAllInput(true);
	}
}
