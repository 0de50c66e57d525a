using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Daily attendance popup of the lobby. Day 1-6 gives 10 rubies a day of the streak, day 7 gives
/// 100; the same again once a day for watching a rewarded ad.
/// </summary>
public class DailyAttend : MonoBehaviour
{
	public GameObject[] DayMarks;	// 7 marks, [d-1] for day d: only the shown day's is active
	public Text TextReward;			// the day's reward in rubies
	public Button ButtonReceive;	// → OnClickReceive, shown only when the reward can be taken
	public Button ButtonAds;		// → OnClickAds, shown while today's ad reward is not taken
	public LobbyManager Lobby;		// its ruby count is refreshed after a reward

	private int nReward;

	public void ShowAttendPopup(int day, bool canReceive)
	{
		nReward = (day == 7) ? 100 : 10 * day;

		for (int i = 0; i < DayMarks.Length; i++)
		{
			DayMarks[i].SetActive(i + 1 == day);
		}
		TextReward.text = "" + nReward;

		ButtonReceive.gameObject.SetActive(canReceive);
		ButtonAds.gameObject.SetActive(!DataManager.Instance.IsTodayGetAttendAdsReward());

		gameObject.SetActive(true);
	}

	public void OnClickReceive()
	{
		AudioManager.Instance.PlayFX("button");

		ButtonReceive.gameObject.SetActive(false);
		DataManager.Instance.DoIncome(IncomeType.RewardDailyAttend, ItemType.Ruby, nReward);
		Lobby.AddRuby(nReward);
	}

	public void OnClickAds()
	{
		AudioManager.Instance.PlayFX("button");

		TORREREN_AppHelper.Instance.ShowRewardAds((bool done) =>
		{
			if (!done)
				return;

			ButtonAds.gameObject.SetActive(false);
			DataManager.Instance.TodayGetAttendAdsReward();
			DataManager.Instance.DoIncome(IncomeType.RewardDailyAttend, ItemType.Ruby, nReward);
			Lobby.AddRuby(nReward);
		});
	}

	public void OnClickClose()
	{
		AudioManager.Instance.PlayFX("button");
		gameObject.SetActive(false);
	}
}
