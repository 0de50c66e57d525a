/*
 * Shows a block's remaining life by swapping among brick sprites loaded once in Awake.
 */
using UnityEngine;

public class Block : BlockBase {

	Sprite[] bricks;

	SpriteRenderer mySpriteRenderer;

	public override void LoadMyOwnResources() {
		mySpriteRenderer = gameObject.GetComponent<SpriteRenderer>();
		bricks = Resources.LoadAll<Sprite>("sprite/bricks");
	}

	public override void SetMyOwnColor() {
		int colorIdx;
		// Under 5 life uses sprite 0, full life sprite 10; otherwise e.g. 30 of 60 gives 30*11/60
		// = 5.
		if (numLife < 5)
			colorIdx = 0;
		else if (numLife == maxNumLife)
			colorIdx = 10;
		else
			colorIdx = numLife * 11 / maxNumLife;

		mySpriteRenderer.sprite = bricks[colorIdx];
	}
}
