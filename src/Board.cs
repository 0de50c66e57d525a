/*
 * Turns a drag on the board into an aim angle for the shooter's track preview, and on release
 * either clears the preview or tells the stage manager the shot starts.
 */
using UnityEngine;

public class Board : MonoBehaviour {

	GameObject bShooter;
	BallShooter bShooterScript;

	GameObject stageMgr;
	StageManager stageMgrScript;

	// Use this for initialization
	void Start () {
		bShooter = GameObject.Find("Shooter");
		bShooterScript = bShooter.GetComponent<BallShooter>();

		stageMgr = GameObject.Find("StageManager");
		stageMgrScript = stageMgr.GetComponent<StageManager>();
	}

	void OnMouseDrag() {

		Vector3 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		float touch_x = mousePosition.x;  //쓰임.
		float touch_y = mousePosition.y;

		float dist_x = bShooter.transform.position.x - touch_x; //터치x - 발사되는 볼x 실제 위치
		float dist_y = bShooter.transform.position.y - touch_y; //터치y - 발사되는 볼y 실제 위치

		// Shooter minus touch points away from the finger; adding 90 makes straight up 0, e.g. a
		// touch directly above gives -90 + 90 = 0.
		float inv_angle = Mathf.Atan2(dist_y, dist_x) * Mathf.Rad2Deg; //inv_angle이 역DEG(미국DEG)... 
		float givenAngle = inv_angle + 90;

		bShooterScript.DrawBallTrack(givenAngle);

	}

	void OnMouseUp() {
		// Releasing below y -5.6, the floor used for the walls, cancels the aim.
		if (Camera.main.ScreenToWorldPoint(Input.mousePosition).y < -5.6f) {
			bShooterScript.RemoveTrackBalls();
		} else {
			stageMgrScript.CurrStatus_ShotStart();
		}

	}
}
