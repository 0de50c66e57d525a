/*
 * Flashes a wall's sprite pale yellow for 0.1 seconds, then restores the colour read in Awake; the
 * three wall subclasses add only their own types.
 */
using System.Collections;
using UnityEngine;

// 벽: 공이 부딪히면 잠깐 번쩍임
public class WallBase : MonoBehaviour {
	SpriteRenderer sprRenderer;
	Color orgColor;

	void Awake() {
		sprRenderer = GetComponent<SpriteRenderer>();
		if (sprRenderer) orgColor = sprRenderer.color;
	}

	// BallMover에 의해 호출
	public void Wave() {
		// Unity won't start a coroutine on an inactive object.
		if (sprRenderer && gameObject.activeInHierarchy)
			StartCoroutine(Flash());
	}

	IEnumerator Flash() {
		sprRenderer.color = new Color(1f, 1f, 0.6f, 1f);
		yield return new WaitForSeconds(0.1f);
		sprRenderer.color = orgColor;
	}
}

public class WallUp : WallBase {
}

public class WallRight : WallBase {
}

public class WallLeft : WallBase {
}
