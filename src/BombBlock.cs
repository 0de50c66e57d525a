/*
 * A block that keeps its sprite unchanged and, when destroyed, also reports itself to the stage
 * manager as bombed.
 */
using UnityEngine;

public class BombBlock : BlockBase {

	// BallMover로 호출, 공이 이 블럭을 맞췄을 때
	// Base class에서는..... 파티클 폭발, 지속시간
	// Derived class에서는.. NormalBlock------------------------
	//                              블럭모양결정, 새애니메이션
	//                      
	//                       BombBlock----pow!!!
	// -------------------------------------------------------

	public override void LoadMyOwnResources() {
	}

	public override void SetMyOwnColor() {
	}

	/// <summary>
	/// Follows the base GotDamage but adds BlockBombed, and on survival only rewrites the life text
	/// instead of calling SetNumLife.
	/// </summary>
	public override void GotDamage(bool dieNow = false) {
		numLife--;

		// dieNow destroys the block at once whatever life is left.
		if (numLife == 0|| dieNow) {
			myCollider.enabled = false;
			if (wave_inst) Destroy(wave_inst);

			GameObject newExplosion = Instantiate(explosion, transform.position, transform.rotation);
			Destroy(newExplosion, 0.7f);

			stageMgrScript.BlockDie(transform.position);
			stageMgrScript.BlockBombed(gameObject);
			// Balls that were heading for this block are asked to recast, since its collider is
			// now off.
			MakeBallsReraycast();

			Destroy(gameObject);
		} else {
			if (wave_inst == null) {
				Vector3 waving_pos = new Vector3(transform.position.x, transform.position.y, -0.2f);
				wave_inst = Instantiate(waving, waving_pos, transform.rotation);
			}
			Destroy(wave_inst, 0.5f);

			if (AudioManager.Instance.GetSoundOption())
				stageMgrScript.PlayBlockTouchSound();

			lifeNumTextMesh.text = string.Empty + numLife;
		}
	}
}
