using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The shop panel (lobby and game): ruby packs, the no-ads pass, balls 1-7 and rubies for
/// rewarded ads. Rubies bought go to the SetCallback callback, rubies from an ad only to the
/// SetCallbackRewardAdsLobby callback, so the caller counts each once.
/// Buttons: packs → OnClickRuby(1..6), pass → OnClickPass(), ball i → OnClickBall(i),
/// tabs → OnClickListCube / OnClickListBall.
/// </summary>
public class UIShop : MonoBehaviour
{
	public Text TextRubyCount;		// the shop's ruby count
	public GameObject ListCube;		// the ruby pack list, shown by OnClickListCube
	public GameObject ListBall;		// the ball list, shown by OnClickListBall
	public Button ButtonPass;		// the no-ads pass button, hidden once the pass is owned
	public Text[] TextBallState;	// 7 texts, [i-1] for ball i: "USE", "OWN" or its price

	private static readonly int[] RubyPacks = { 100, 300, 500, 1000, 3000, 5000 };
	private const int BallPrice = 500;

	private Action<int> callback;
	private Action<int> callbackRewardAds;

	public void SetRubyCount(int count)
	{
		TextRubyCount.text = string.Format("{0}", count);
	}

	public void SetBallInven()
	{
		ulong bits = DataManager.Instance.GetBitBalls();
		int use = DataManager.Instance.GetUseBallIndex();
		for (int i = 1; i <= 7; i++)
		{
			if (i == use)
				TextBallState[i - 1].text = "USE";
			else if ((bits & (1UL << (i - 1))) != 0)
				TextBallState[i - 1].text = "OWN";
			else
				TextBallState[i - 1].text = "" + BallPrice;
		}
	}

	public void SetCallback(Action<int> onRuby)
	{
		callback = onRuby;
	}

	public void SetCallbackRewardAdsLobby(Action<int> onRewardAds)
	{
		callbackRewardAds = onRewardAds;
	}

	public void OnClickListCube()
	{
		ListCube.SetActive(true);
		ListBall.SetActive(false);
		RefreshPassButton();
	}

	public void OnClickListBall()
	{
		ListCube.SetActive(false);
		ListBall.SetActive(true);
		SetBallInven();
	}

	// n: 1-6, product "brick3.ruby_n.aos"
	public void OnClickRuby(int n)
	{
		AudioManager.Instance.PlayFX("button");

		int amount = RubyPacks[n - 1];
		DataManager.Instance.BuyItem("brick3.ruby_" + n + ".aos", (TORREREN_AppHelper.PurchaseResult result) =>
		{
			if (result != TORREREN_AppHelper.PurchaseResult.OK)
				return;

			DataManager.Instance.DoIncome(IncomeType.Shop, ItemType.Ruby, amount);
			SetRubyCount(DataManager.Instance.GetRubyCount());
			if (callback != null)
				callback(amount);
		});
	}

	public void OnClickPass()
	{
		AudioManager.Instance.PlayFX("button");

		DataManager.Instance.BuyItem("brick3.set_1.aos", (TORREREN_AppHelper.PurchaseResult result) =>
		{
			if (result != TORREREN_AppHelper.PurchaseResult.OK)
				return;

			DataManager.Instance.DoIncome(IncomeType.Shop, ItemType.EtcPass, 2);
			RefreshPassButton();
		});
	}

	// i: 1-7. An owned ball is put to use; another costs 500 rubies (refused without them).
	public void OnClickBall(int i)
	{
		AudioManager.Instance.PlayFX("button");

		if ((DataManager.Instance.GetBitBalls() & (1UL << (i - 1))) != 0)
		{
			DataManager.Instance.SetUseBallIndex(i);
		}
		else
		{
			if (DataManager.Instance.DoExpense(ExpenseType.UseInShop, ItemType.Ruby, BallPrice) != 0)
				return;

			DataManager.Instance.DoIncome(IncomeType.Shop, ItemType.Ball, i);
			SetRubyCount(DataManager.Instance.GetRubyCount());
			// the caller's ruby count goes down by the price
			if (callback != null)
				callback(-BallPrice);
		}
		SetBallInven();
	}

	// where: 1 lobby, 2-5 the game's result popups; passed back to the ads callback.
	public void DoViewAdsAndGetRuby(int where)
	{
		if (DataManager.Instance.GetViewCountAdsGetRuby() >= 10)
			return;

		TORREREN_AppHelper.Instance.ShowRewardAds((bool done) =>
		{
			if (!done)
				return;

			DataManager.Instance.IncViewCountAdsGetRuby();
			DataManager.Instance.DoIncome(IncomeType.RewardWatchAds, ItemType.Ruby, 20);
			SetRubyCount(DataManager.Instance.GetRubyCount());
			if (callbackRewardAds != null)
				callbackRewardAds(where);
		});
	}

	public void AllowAllInput(bool allow)
	{
		SetButtonsInteractable(transform, allow);
	}

	void SetButtonsInteractable(Transform t, bool allow)
	{
		Button b = t.GetComponent<Button>();
		if (b != null)
			b.interactable = allow;
		for (int i = 0; i < t.childCount; i++)
		{
			SetButtonsInteractable(t.GetChild(i), allow);
		}
	}

	public void RefreshPassButton()
	{
		ButtonPass.gameObject.SetActive(!DataManager.Instance.HasAdsRemovePass());
	}
}
