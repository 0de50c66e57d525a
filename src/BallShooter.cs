using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BallShooter : MonoBehaviour {
	private GameObject objNumBalls;				// 슈터 옆에 표시되는 공 개수 오브젝트
	private TextMesh objNumBallsTextMesh;
	public int numOfBalls = 50;					// 현재 가진 공개수, stageMgr에 의해 스테이지 시작전 주어진다.
	List<GameObject> MovingBalls = new List<GameObject>();
	public float manualAngle;

	public GameObject ballCurrent;				// 슈터
	public GameObject ballTrackCurrent;			// 잘 정해지지 않은 트랙볼
	Sprite[] ballSprite;
	int ballCurIdx;								// 스킨 선택됨
	Vector3 aimVector;							// 쏠 방향

	float ballRadius;							// 볼 크기
	float max_x, min_x, max_y, min_y;
	Vector2 vecUpRight, vecUpLeft,				// 맵끝
			vecBottomRight, vecBottomLeft;

	float trackAngle = 180.0f;                  // 트랙볼 그리는 각도, 이전 각도와 너무 차이나면 그리지 않기 위해.
	List<GameObject> trackBalls = new List<GameObject>();	// 트랙볼 저장 리스트
	bool enableBallTrack;						// 트랙볼 그릴수 있는 상태인취.

	bool stopShooting;							// 돌발 상황 생겨 슛 미중지필요할 때 true, 쏘는 도중 움직일 수 없게
	bool pauseShooting;							// 아주 특수한 경우... 총알 따라 가는 특수된 네모블럭에 총알이 시야 밖으로 사라져 있을 때
	int numOfBonusBalls;						// 공 얻기 보너스 옵션으로 이번 턴에 구해진 공개수
	int numOfReturnedBalls;						// 이번 턴에 슈터로 돌아온 공 개수. 하나도 돌아오지 않으면 이번 턴에 쏜 공 갯수와 일치
	int numNeedShooting;
	int numShooted;								// 한 턴에서 shot button 눌러 쏴진 공 개수.

	Vector3 shootPosition;						// numShooting 동안 이용되므로 발사후 변치 않도록 기억시킨다.
	Vector3 orgPosition;						// Restart()에서 사용. 시작 위치는 기억시켜야 한다.
	Quaternion shootRotation;					// 발사후 각도는 발사할 때 각도와 같도록 우리가 주도해서 한다.

	GameObject stageMgr;
	StageManager stageMgrScript;
	const float speedUp1st = 30.0f;
	const float speedUp2nd = 40.0f;

	GameObject tmpBallExtAim;

	/// <summary>
	/// Line-line intersection of A1-A2 with B1-B2; mu is the fraction along B1 to B2, so it can
	/// fall outside the segment. A zero denominator means parallel lines, reported with found =
	/// false.
	/// </summary>
	public Vector3 GetIntersectionPointCoordinates(Vector2 A1, Vector2 A2, Vector2 B1, Vector2 B2, out bool found) {	// 공에서 벽쪽으로 나가며 만나는 곳 구하기
		float tmp = (B2.x - B1.x) * (A2.y - A1.y) - (B2.y - B1.y) * (A2.x - A1.x);
		if (tmp == 0.0f) {
			found = false;
			return Vector3.zero;
		}

		float mu = ((A1.x - B1.x) * (A2.y - A1.y) - (A1.y - B1.y) * (A2.x - A1.x)) / tmp;
		found = true;
		// z is fixed at -0.2 so the point sits at the same depth as the shooter and track balls.
		return new Vector3(B1.x + (B2.x - B1.x) * mu, B1.y + (B2.y - B1.y) * mu, -0.2f);
	}

	// StageManager나 Board에서 호출, 쏠 준비가 끝나면
	public void EnableBallTrack() {
		transform.eulerAngles = Vector3.zero;
		transform.GetChild(0).transform.eulerAngles = Vector3.zero;
		enableBallTrack = true;

		objNumBallsTextMesh.text = "x" + numOfBalls;
	}

	public void DisableBallTrack() {
		enableBallTrack = false;
	}

	// BlockMover에 의해 호출, 공이 돌아오면
	void IncNumOfReturnedBalls(int incnum) {
		numOfReturnedBalls += incnum;
		objNumBallsTextMesh.text = "x" + numOfReturnedBalls;
	}

	// StageManager에 의해 호출, 공 얻기 blocks를 터뜨렸을 때
	public void AddBalls(int incnum) {
		numOfBalls += incnum;
		objNumBallsTextMesh.text = "x" + numOfBalls;
	}

	// StageManager에 의해 호출, 보너스 옵션으로 공 주기
	public void AddBonusBalls(int incnum) {
		numOfBalls += incnum;
		numOfBonusBalls += incnum;

		objNumBallsTextMesh.text = "x" + numOfBalls;
	}

	// 스킨 변경
	public void ChangeBallShooter(int idx) {
		ballCurIdx = idx;
		transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = ballSprite[idx];
		ballCurrent.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = ballSprite[idx];
		ballTrackCurrent.GetComponent<SpriteRenderer>().sprite = ballSprite[idx];

		// Playable bounds are the 9 x 11.2 field shrunk by the ball radius on the sides and top;
		// the bottom is not shrunk so balls can reach the floor line at -5.6.
		ballRadius = stageMgrScript.GetBallRadius();
		max_x = 4.5f - ballRadius;
		min_x = -4.5f + ballRadius;
		max_y = 5.6f - ballRadius;
		min_y = -5.6f;

		vecUpRight = new Vector2(max_x, max_y);
		vecUpLeft = new Vector2(min_x, max_y);
		vecBottomRight = new Vector2(max_x, min_y);
		vecBottomLeft = new Vector2(min_x, min_y);
	}

	// BallMover에 의해 호출, 공이 슈터로 왔을 때
	void MakeBlocksDown() {
		stageMgrScript.BlocksDown();
	}

	public void BallOut(GameObject theBall) {
		// The first ball back sets where the shooter stands for the next turn; every later ball
		// walks over to it instead of being destroyed.
		if (numOfReturnedBalls == 0) {
			transform.position = new Vector3(theBall.transform.position.x, transform.position.y, -0.2f);
			// Near the right wall the count label goes on the left of the shooter so it stays on
			// screen.
			if (theBall.transform.position.x > 3.9f) {
				objNumBalls.transform.position = new Vector3(theBall.transform.position.x - 0.7f, transform.position.y + 0.1f, -0.2f);
			} else {
				objNumBalls.transform.position = new Vector3(theBall.transform.position.x + 0.2f, transform.position.y + 0.1f, -0.2f);
			}

			Destroy(theBall);
		} else {
			BallMover script = theBall.GetComponent<BallMover>();
			script.WalkSideToShooter();
		}

		IncNumOfReturnedBalls(1);

		// The turn ends only when every ball shot this turn has come back; a stopped volley is
		// finished by WithdrawBalls instead, so it is skipped here.
		if (!stopShooting && numOfReturnedBalls == numShooted) { // StageManager에게...공들이 모두 슈터로 돌아왔음을 알림.
			if  (stageMgrScript.Is100ballsMode()) {
				stageMgrScript.CurrStatus_Result_100balls();
			} else {
				Invoke("MakeBlocksDown", 0.5f);
			}
		}
	}

	// 시간내에 다 부수지 못했을 때 되돌리기 위해.
	public void BallsJumpToShooter() {
		for (int i = 0; i < MovingBalls.Count; i++) {
			if (MovingBalls[i]) {
				BallMover script = MovingBalls[i].GetComponent<BallMover>();
				script.JumpToShooter(transform.position);
			}
		}
	}

	// StageManager에 의해서... 일시 정지
	public void PausingBalls(bool yesorno) {
		pauseShooting = yesorno;
		// Resuming restarts the coroutine, because Shooting exits rather than waits while paused;
		// one still waiting out its 0.02 s is stopped first. numNeedShooting keeps how many are
		// still to be fired.
		if (!yesorno && numNeedShooting != 0) {
			StopAllCoroutines();
			StartCoroutine(Shooting());
		}

		for (int i = 0; i < MovingBalls.Count; i++) {
			if (MovingBalls[i]) {
				BallMover script = MovingBalls[i].GetComponent<BallMover>();
				script.SetPaused(yesorno);
			}
		}
	}

	// StageManager에 의해서... 모든 볼 소멸.
	public void ClearPausingBalls() {
		for (int i = 0; i < MovingBalls.Count; i++) {
			if (MovingBalls[i]) {
				Destroy(MovingBalls[i]);
			}
		}
	}

	// StageManager에 의해서... SpeedUp(1, 2) 버튼에 의해 속도 증가
	public float SpeedUpBalls(int nSpeedUp) {
		// Only the first live ball is checked against the cap, so all balls are taken to share one
		// speed. At the cap nothing changes and its current speed is returned; otherwise every
		// ball gains 0.5 and the first ball's new speed is returned, or 0 if no ball is alive.
		bool firstBall = true;
		float firstSpeed = 0;
		for (int i = 0; i < MovingBalls.Count; i++) {
			if (MovingBalls[i]) {
				BallMover script = MovingBalls[i].GetComponent<BallMover>();
				if (firstBall) {
					firstBall = false;
					if (nSpeedUp == 1 && script.speed >= speedUp1st)
						return script.speed;
					if (nSpeedUp == 2 && script.speed >= speedUp2nd)
						return script.speed;

					firstSpeed = script.speed + 0.5f;
				}
				script.speed += 0.5f;

			}
		}
		return firstSpeed;
	}

	void Start() {
		stageMgr = GameObject.Find("StageManager");
		stageMgrScript = stageMgr.GetComponent<StageManager>();

		objNumBalls = GameObject.Find("NumBalls");
		objNumBallsTextMesh = objNumBalls.GetComponent<TextMesh>();

		ballSprite = Resources.LoadAll<Sprite>("balls/balls");

		orgPosition = transform.position;

		enableBallTrack = true;

		// A hidden, paused copy of the ball is used only to raycast the golden-aim path; alpha 0
		// keeps it invisible.
		tmpBallExtAim = Instantiate(ballCurrent, Vector3.zero, Quaternion.identity);
		tmpBallExtAim.GetComponent<BallMover>().SetPaused(true);
		tmpBallExtAim.transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
	}

	// StageManager에 의해 호출, 각스테이지에 따라 슈터가 갖게 될 공 개수 지정해주기
	public void SetNumOfBallsByStage(int _stage) {
		// Stage -1 gets a single ball; otherwise the count rises by 10 per stage band up to 100
		// above stage 700.
		if (_stage == -1) {
			numOfBalls = 1;
		} else if (_stage > 700) {
			numOfBalls = 100;
		} else if (_stage > 400) {
			numOfBalls = 90;
		} else if (_stage > 300) {
			numOfBalls = 80;
		} else if (_stage > 200) {
			numOfBalls = 70;
		} else if (_stage > 100) {
			numOfBalls = 60;
		} else {
			numOfBalls = 50;
		}
		objNumBallsTextMesh.text = "x" + numOfBalls;

		numOfBonusBalls = 0;

		// Bounds are computed here only if ChangeBallShooter has not already set ballRadius.
		if (ballRadius < 0.0001f) {
			ballRadius = stageMgrScript.GetBallRadius();
			max_x = 4.5f - ballRadius;
			min_x = -4.5f + ballRadius;
			max_y = 5.6f - ballRadius;
			min_y = -5.6f;

			vecUpRight = new Vector2(max_x, max_y);
			vecUpLeft = new Vector2(min_x, max_y);
			vecBottomRight = new Vector2(max_x, min_y);
			vecBottomLeft = new Vector2(min_x, min_y);
		}
	}

	// StageManager에 의해 호출, 스테이지 다시 시작할 때 원래 위치로 옮겨주기
	public void Restart() {
		transform.position = orgPosition;
		objNumBalls.transform.position = new Vector3(0.2f, transform.position.y + 0.1f, -0.2f);
	}

	public int GetShootPosX() {
		if (transform.position.x > 0.2f)
			return 1;
		if (transform.position.x < -0.2f)
			return -1;

		return 0;
	}

	public void DrawBallTrack(float givenAngle) { // trackball을 나타내주는 함수

		if (!enableBallTrack)
			return;
		// Atan2 gives -180..180; adding 360 to negatives makes 0 straight up, with the allowed aim
		// being 275..360 and 0..85. Angles nearer horizontal or downward draw nothing.
		if (givenAngle < 0) // Y축 아래쪽 범위는  ++  270 에서 90도
			givenAngle += 360;

		if (givenAngle > 85 && givenAngle < 275)
			return;

		// Changes under 0.2 degrees skip the redraw to avoid rebuilding the track each drag frame.
		// The starting value 180 is in the rejected range, so the first valid angle always draws.
		float angleChange = Mathf.Abs(givenAngle - trackAngle);
		if (angleChange < 0.2f)
			return;

		trackAngle = givenAngle;

		// 맵 속의 공이 벽에 부딪히기 위한 Angle 구하기
		float cal_x = transform.position.x - max_x;
		float cal_y = transform.position.y - max_y;
		// tan_angle and tan_angle2 are the aim angles pointing exactly at the top-right and
		// top-left corners, in the same 0..360 convention as givenAngle.
		float tan_angle = (Mathf.Atan2(cal_y, cal_x) * Mathf.Rad2Deg) + 90 + 360; // 원점분 公式

		cal_x = transform.position.x - min_x;   // 공이 왼쪽에서 부딪힐때...
		cal_y = transform.position.y - max_y;
		float tan_angle2 = (Mathf.Atan2(cal_y, cal_x) * Mathf.Rad2Deg) + 90;

		bool found;
		Vector3 vec = new Vector3(-Mathf.Sin(givenAngle * 3.1416f / 180f), Mathf.Cos(givenAngle * 3.1416f / 180f), -0.02f); // Shoot Angle 설정
		Vector3 newVec, newVec2;
		float diff = Mathf.Abs(givenAngle - tan_angle);
		float diff2 = Mathf.Abs(givenAngle - tan_angle2);
		// Within 1 degree of a corner the hit point is the corner itself and the bounce reverses
		// the direction.
		if (diff < 1.0f) { // Angle차이가 1이하면 DEG(벽과 45도)로 크게 차이 없으므로 직각으로 할당함.
			newVec = new Vector3(max_x, max_y, -0.2f);
			newVec2 = new Vector3(-vec.x, -vec.y, 0f);
		}
		else if (diff2 < 1.0f) {
			newVec = new Vector3(min_x, max_y, -0.2f);
			newVec2 = new Vector3(-vec.x, -vec.y, 0f);
		}
		else if (givenAngle > 180 && givenAngle < tan_angle) { // 오른쪽벽에 부딪힐 때
			newVec = GetIntersectionPointCoordinates(transform.position, transform.position + vec, vecUpRight, vecBottomRight, out found);
			// Side walls flip x of the bounce direction; the top wall flips y.
			newVec2 = new Vector3(-vec.x, vec.y, 0f);
		}
		else if (givenAngle > tan_angle2 && givenAngle < 180) { // 왼쪽벽에 부딪힐 때
			newVec = GetIntersectionPointCoordinates(transform.position, transform.position + vec, vecUpLeft, vecBottomLeft, out found);
			newVec2 = new Vector3(-vec.x, vec.y, 0f);
		}
		else {	// 윗쪽벽에 부딪힐 때...
			newVec = GetIntersectionPointCoordinates(transform.position, transform.position + vec, vecUpRight, vecUpLeft, out found);
			newVec2 = new Vector3(vec.x, -vec.y, 0f);
		}

		RemoveTrackBalls();

		GameObject newBall;
		bool goldenOption = stageMgrScript.UseGoldenAim();
		if(goldenOption == true) {
			Vector2 ballPos = Vector2.zero;
			Vector2 ballVec = Vector2.zero;

			GameObject myCollObj = null;

			tmpBallExtAim.transform.position = transform.position;
			tmpBallExtAim.transform.up = vec;

			// Golden aim follows up to four bounces, stopping early at the bottom wall. Hit
			// markers are placed for the first three; the fourth leg draws at most 5 small dots.
			for (int n = 0; n < 4; n++) {
				tmpBallExtAim.GetComponent<BallMover>().GetCheckRayResult(ref ballPos, ref ballVec, ref myCollObj);
				if (n < 3) {
					newBall = Instantiate(ballTrackCurrent, ballPos, Quaternion.identity);  // 수정해야 지워지는 볼
					trackBalls.Add(newBall);
				}

				float distance = Vector2.Distance(tmpBallExtAim.transform.position, ballPos);
				// Dots are spaced 0.5 apart, so a leg of length 3.2 gives 6 dots.
				float numBalls = distance * 2;
				int n_numBalls = (int)numBalls;
				if (n == 3 && n_numBalls > 5)
					n_numBalls = 5;
				for (; n_numBalls > 0; n_numBalls--) {
					newBall = Instantiate(ballTrackCurrent, tmpBallExtAim.transform.position + tmpBallExtAim.transform.up * 0.5f * n_numBalls, Quaternion.identity);
					trackBalls.Add(newBall);
					newBall.transform.localScale = new Vector3(0.4f, 0.4f, 1.0f);
				}

				tmpBallExtAim.transform.position = ballPos;
				tmpBallExtAim.transform.up = ballVec;
				if (myCollObj.name == "WallBottom") {
					break;
				}
			}
		} else {
			newBall = Instantiate(ballTrackCurrent, newVec, Quaternion.identity);  // 수정해야 지워지는 볼
			trackBalls.Add(newBall);


			// 출력 볼 개수 계산
			float distance = Vector2.Distance(transform.position, newVec);
			float numBalls = distance * 2;
			int n_numBalls = (int)numBalls;
			float extraNum = numBalls - n_numBalls;
			for (; n_numBalls > 0; n_numBalls--) {
				newBall = Instantiate(ballTrackCurrent, transform.position + vec * 0.5f * n_numBalls, shootRotation);
				trackBalls.Add(newBall);
				newBall.transform.localScale = new Vector3(0.4f, 0.4f, 1.0f);
			}
			// 벽 반동 볼 개수 계산
			for (n_numBalls = 6; n_numBalls > 0;) {
				var tempPos = newVec + newVec2 * 0.5f * (n_numBalls - extraNum);

				if (tempPos.x <= -4.5f || tempPos.x >= 4.5f || tempPos.y >= 5.6f) {
					n_numBalls--;
					continue;
				}

				newBall = Instantiate(ballTrackCurrent, tempPos, shootRotation);
				trackBalls.Add(newBall);
				newBall.transform.localScale = new Vector3(0.4f, 0.4f, 1.0f);
				n_numBalls--;
			}
		}

		
		// Only the angle is stored; StartShooting turns it into the shooter rotation.
		aimVector = new Vector3(0f, 0f, givenAngle);
	}

	public void RemoveTrackBalls() {
		for (int i = 0; i < trackBalls.Count; i++) {
			if (trackBalls[i]) {
				Destroy(trackBalls[i]);
			}
		}
		trackBalls.Clear();
	}

	IEnumerator Shooting() {
		while (true) {
			if (stopShooting)
				break;
			if (pauseShooting)
				break;
			
			// Balls fire one every 0.02 s from the position and rotation frozen at StartShooting,
			// so moving the shooter mid-volley does not change them.
			numNeedShooting--;

			GameObject theBall = Instantiate(ballCurrent, shootPosition, shootRotation);
			MovingBalls.Add(theBall);

			if (numNeedShooting == 0) {
				// Bonus balls last for this turn only and are taken back out of numOfBalls once
				// the last ball is fired.
				if (numOfBonusBalls > 0) {
					numOfBalls -= numOfBonusBalls;
					numOfBonusBalls = 0;
				}

				stageMgrScript.CurrStatus_ShotEnd(); // StageManager에게.... 발사 완료
				break;
			}

			yield return new WaitForSeconds(0.02f);
		}
	}

	// Button에 의해 호출, 발사 시작
	public void StartShooting() {
		if (!enableBallTrack)
			return;

		// A nonzero manualAngle overrides the dragged aim; a manual angle of exactly 0 cannot be
		// used.
		if (manualAngle != 0)
			aimVector = new Vector3(0f, 0f, manualAngle); //Depending on the input angle, at the Start of the Shooting it would be defined!

		transform.eulerAngles = aimVector;
		RemoveTrackBalls();

		MovingBalls.Clear();

		stopShooting = false;
		pauseShooting = false;

		// numShooted is the total for this turn; BallOut compares returned balls against it.
		numShooted = numNeedShooting = numOfBalls; // 주어진 만큼 모두 쏜다...
		numOfReturnedBalls = 0;

		shootRotation = transform.rotation;		// 여기서 발사할 때 각도를 고정시켜야 발사전 우리가 뺑글뺑글 돌려도 결과와 같은 각도로 쏴지게 된다.
		transform.GetChild(0).transform.eulerAngles = Vector3.zero;

		shootPosition = transform.position;

		StartCoroutine(Shooting());	// 코루틴
	}

	public void StopShootingAndWithdrawBalls() { // GameOver시 실행
		// Guarded so a second call during the 0.03 s delay does not queue a second withdrawal.
		if (stopShooting)
			return;

		stopShooting = true;
		// The short delay lets the Shooting coroutine see stopShooting and exit before the balls
		// are recalled.
		Invoke("WithdrawBalls", 0.03f);
	}

	void WithdrawBalls() {
		// If the volley was cut short, StageManager still gets the shot-end notice it would
		// otherwise miss, and the turn's bonus balls are taken back as at the last ball.
		if (numNeedShooting != 0) {
			numNeedShooting = 0;
			numOfBalls -= numOfBonusBalls;
			numOfBonusBalls = 0;
			stageMgrScript.CurrStatus_ShotEnd();
		}

		BallsJumpToShooter();

		if (!stageMgrScript.Is100ballsMode()) {
			Invoke("MakeBlocksDown", 0.8f);
		} else {
			stageMgrScript.CurrStatus_Result_100balls();
		}
	}

	public void SaveShooterStatus() {
	}

	public void RestoreShooterStatus() {
		// Undo puts the shooter back where this turn fired from and restores the full ball count,
		// which includes any bonus balls for the turn.
		transform.position = shootPosition;
				
		numOfBalls = numShooted;
		objNumBallsTextMesh.text = "x" + numOfBalls;
		objNumBalls.transform.position = new Vector3(0.2f, transform.position.y + 0.1f, -0.2f);
	}

	public void UndoShooting() {
		if (stopShooting)
			return;

		stopShooting = true;
		Invoke("WithdrawBallsUndoShot", 0.03f);
	}

	void WithdrawBallsUndoShot() {
		if (numNeedShooting != 0) {
			numNeedShooting = 0;
			stageMgrScript.CurrStatus_ShotEnd();
		}

		BallsJumpToShooter();
		// The 1.2 s wait gives the recalled balls time to reach the shooter before the stage is
		// restored.
		Invoke("DoRestoreStageStatusForUndo", 1.2f);
	}

	void DoRestoreStageStatusForUndo() {
		stageMgrScript.RestoreStageStatusForUndo();
	}

	// Undo버튼 조절 할 때...
	public bool Is1stShot() {
		// True only while exactly one ball has left in this volley.
		return (numShooted - numNeedShooting == 1);
	}
}
