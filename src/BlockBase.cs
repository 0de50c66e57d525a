using System.Collections.Generic;
using UnityEngine;

public class BlockBase : MonoBehaviour {

	GameObject stageMgr;
	protected StageManager stageMgrScript;

	public GameObject explosion, waving;
	protected GameObject wave_inst;

	protected AudioSource audioSrc;

	List<GameObject> BallsTargetingMe = new List<GameObject>();	// 이 블럭을 공격하는 공들의 리스트

	protected int numLife;
	protected int maxNumLife;
	GameObject objLifeNum;
	protected TextMesh lifeNumTextMesh;

	protected Collider2D myCollider;
	Vector3 startScale;

	/// <summary>
	/// Loading runs in Awake so SetNumLife can be called right after the block is instantiated.
	/// </summary>
	void Awake() {	// 리소스 로딩
		LoadCommonResources();
		LoadMyOwnResources();
	}

	void LoadCommonResources() {
		objLifeNum = gameObject.transform.GetChild(0).gameObject;

		lifeNumTextMesh = objLifeNum.GetComponent<TextMesh>();
		myCollider = gameObject.GetComponent<Collider2D>();

		startScale = transform.localScale;

		audioSrc = gameObject.GetComponent<AudioSource>();

		stageMgr = GameObject.Find("StageManager");
		stageMgrScript = stageMgr.GetComponent<StageManager>();
	}

	public virtual void LoadMyOwnResources() {
	}

	public virtual void SetMyOwnColor() {
	}

	// setter, getter--------------------------------------------------

	public int GetNumLife() {
		return numLife;
	}
	public void SetNumLife(int _numLife, int _maxNumLife = 0) {
		// Zero or negative life leaves numLife and the label unchanged, and a zero max keeps the
		// old max; the colour is still refreshed.
		if (_numLife > 0) {
			numLife = _numLife;
			if (lifeNumTextMesh)
				lifeNumTextMesh.text = string.Empty + numLife;
		}

		if (_maxNumLife != 0)
			maxNumLife = _maxNumLife;

		SetMyOwnColor();
	}
	//------------------------------------------------------------------

	// BallMover로 호출, 공이 이 블럭을 맞췄을 때
	// Base class에서는..... 파티클 폭발, 지속시간
	// Derived class에서는.. Block----------------------------
	//                              블럭모양결정, 블럭애니메이션
	//                      
	//                       BombBlock----pow!!!
	// -------------------------------------------------------
	public virtual void GotDamage(bool dieNow = false) {
		numLife--;

		// dieNow destroys the block whatever life it has left. The collider is turned off first so
		// no other ball can hit it during the same frame.
		if (numLife == 0 || dieNow) {
			myCollider.enabled = false;
			if (wave_inst) Destroy(wave_inst);

			GameObject newExplosion = Instantiate(explosion, transform.position, transform.rotation);
			Destroy(newExplosion, 0.7f);
			stageMgrScript.BlockDie(transform.position);

			// Balls aimed at this block must find a new target, or they would fly toward a block
			// that no longer exists.
			MakeBallsReraycast();

			Destroy(gameObject);
		} else {
			// One wave effect is reused while hits keep coming, and each hit pushes back its
			// destruction by 0.5 s.
			if (wave_inst == null) {
				Vector3 waving_pos = new Vector3(transform.position.x, transform.position.y, -0.2f);
				wave_inst = Instantiate(waving, waving_pos, transform.rotation);
			}
			Destroy(wave_inst, 0.5f);
			if (AudioManager.Instance.GetSoundOption())
				stageMgrScript.PlayBlockTouchSound();

			SetNumLife(numLife);
		}
	}

	// BallMover에 의해 호출.. 새 공이 이 블럭을 타겟으로 하게 됨.
	public void AddBall(GameObject theBall) {
		BallsTargetingMe.Add(theBall);
	}

	// BallMover에 의해 호출.. 공이 이 블럭을 맞췄거나, 다른 블럭을 맞췄을 때.
	public void RemoveBall(GameObject theBall) {
		// Removing a ball that is not in the list does nothing.
		BallsTargetingMe.Remove(theBall);
	}


	// 자신을 타겟하는 볼들에게 다시 날라가서 무언갈 맞출 수 있게 요구함.
	public void MakeBallsReraycast() {
		for(int i = 0; i < BallsTargetingMe.Count; i++) {
			if (BallsTargetingMe[i]) {
				BallMover script = BallsTargetingMe[i].GetComponent<BallMover>();
				script.CheckRay(false);
			}
		}
	}
}
