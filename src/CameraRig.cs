/*
 * Shakes a camera rig around a snapshot of its pose and sets the camera's field of view and
 * projection. Shake records the current position and rotation and sets an intensity that
 * LateUpdate spends down each frame, jittering around the snapshot and then restoring it exactly.
 * SetupFollow records the offset from the followed transform, and ResetFollow reapplies it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraRig : MonoBehaviour {
	private Vector3 originPosition;
	private Quaternion originRotation;
	private float shakeDecay;
	private float shakeIntensity;

	[SerializeField]
	private Camera cam;

	[SerializeField]
	private Transform transformToFollow;
	private Vector3 followOffset;
	private float maxYReached;

	[SerializeField]
	private Vector3 cameraZoomInPos;

	/// <summary>
	/// Runs after every Update in a frame. Intensity starts at 0.07 and drops by 0.005 per frame,
	/// so a shake lasts about 14 frames (0.07 / 0.005) at any frame rate.
	/// </summary>
	public void LateUpdate() {
		if (shakeIntensity > 0) {
			transform.position = originPosition + Random.insideUnitSphere * shakeIntensity;

			transform.rotation = new Quaternion(
				originRotation.x + Random.Range(-shakeIntensity, shakeIntensity) * .2f,
				originRotation.y + Random.Range(-shakeIntensity, shakeIntensity) * .2f,
				originRotation.z + Random.Range(-shakeIntensity, shakeIntensity) * .2f,
				originRotation.w + Random.Range(-shakeIntensity, shakeIntensity) * .2f);
			shakeIntensity -= shakeDecay;

			// Putting the snapshot back removes the last random offset, so the rig doesn't stay
			// displaced.
			if (shakeIntensity <= 0f) {
				transform.position = originPosition;
				transform.rotation = originRotation;
			}
		}
	}

	public void SetFOV(float fov) {
		cam.fieldOfView = fov;
	}

	public void SetOrthographic(bool ortho) {
		cam.orthographic = ortho;
	}

	public void Shake() {
		originPosition = transform.position;
		originRotation = transform.rotation;
		shakeIntensity = 0.07f;
		shakeDecay = 0.005f;
	}

	public void SetupFollow() {
		// Must run before ResetFollow, which reapplies this offset.
		followOffset = transform.position - transformToFollow.position;
		maxYReached = transformToFollow.position.y;
	}

	public void ResetFollow() {
		maxYReached = transformToFollow.position.y;
		transform.position = transformToFollow.position + followOffset;
	}


	private bool shouldFollow = true;
	public void SetFollowEnabled(bool value) {
		shouldFollow = value;
	}

	[SerializeField]
	private Animation panAnim;

	public void PanUp() {
	}

	public void PanDown() {
		panAnim.Play("camera-pan-down");
	}

	private Quaternion initialRotation;
	void Awake() {
		initialRotation = transform.localRotation;
	}

	/// <summary>
	/// Moves over 0.3 seconds toward the start position plus cameraZoomInPos, using Tools.Juice of
	/// the elapsed fraction. It then sets the end position exactly, because the loop stops on the
	/// time check rather than on reaching the target.
	/// </summary>
	IEnumerator _DollyIn() {
		Vector3 startPos = transform.position;
		Vector3 stopPos = startPos + cameraZoomInPos;
		float time = 0f;
		float dur = 0.3f;
		while (time < dur) {
			time += Time.deltaTime;
			float perc = Tools.Juice(time / dur, Tools.Flavor.SMOOTH);
			Vector3 lerpPos = Vector3.Lerp(startPos, stopPos, perc);
			transform.localPosition = lerpPos;
			yield return new WaitForEndOfFrame();
		}
		transform.localPosition = stopPos;
	}
}
