using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One stage button in a row of the lobby's stage list (four to a row). Children: "Number" (Text,
/// the stage number) and "Stars" (Text, one '*' per star earned); the Button on this object is
/// not interactable for stages above the last cleared one + 1.
/// </summary>
public class StageSlot : MonoBehaviour, Mosframe.IDynamicScrollViewItem
{
	public int Column;				// 0-3, place in the row

	private int nStage;
	private SharedData SharedDataScript;

	public void onUpdateItem(int row)
	{
		if (SharedDataScript == null)
		{
			SharedDataScript = GameObject.Find("SharedData").GetComponent<SharedData>();
		}

		nStage = row * 4 + Column + 1;

		int numStar = 0;
		SharedDataScript.GetScore(nStage, ref numStar);

		transform.Find("Number").GetComponent<Text>().text = "" + nStage;
		transform.Find("Stars").GetComponent<Text>().text = new string('*', numStar);
		GetComponent<Button>().interactable = (nStage <= SharedDataScript.GetLast() + 1);
	}

	public int GetStageNumber()
	{
		return nStage;
	}
}
