/*
 * Destroys its own object twenty seconds after Start runs.
 */
using UnityEngine;

public class BallTrack : MonoBehaviour {
	void Start () {
		Destroy(gameObject, 20f);
	}
}
