using System.Collections;
using UnityEngine;

// 젬: 공이 지나가면 잠깐 커졌다 돌아옴 (규칙은 StageManager.GemTouched)
public class GemBase : MonoBehaviour {
	Vector3 startScale;

	void Awake() {
		startScale = transform.localScale;
	}

	// BallMover에 의해 호출
	public void BallTouchMe() {
		StartCoroutine(Pulse());
	}

	IEnumerator Pulse() {
		transform.localScale = startScale * 1.2f;
		yield return new WaitForSeconds(0.1f);
		transform.localScale = startScale;
	}
}
