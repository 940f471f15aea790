/*
 * Recycles a platform when its collider tagged "platform" enters this trigger, then tells the game
 * controller which platform went.
 */
using UnityEngine;

public class DeathZone : MonoBehaviour {
	// Recycles platforms that fall below screen range
	[SerializeField] private GameController gameController;

	public void OnTriggerEnter(Collider other) {
		if (other.tag == "platform") {
			// The tagged collider sits on a piece of the platform, so the controller is found by
			// searching upward from it.
			PlatformController platform = other.gameObject.GetComponentInParent<PlatformController>();
			platform._Recycle();

			gameController.OnDeathZoneDestroyPlatform(platform);
		}
	}
}
