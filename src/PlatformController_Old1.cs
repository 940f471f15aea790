/*
 * Manages a platform built from child pieces that can be reset, blown apart and recycled. _Start
 * sorts children tagged "red" and "platform" into two arrays and stores each piece's local pose.
 * Setup runs _Start once on first use, then restores every piece to that pose, parents it back,
 * makes it kinematic and places the platform. Explode detaches each piece and throws it with
 * physics, and a coroutine hides the piece two seconds later. _Recycle brings the pieces back
 * under the platform before recycling the whole object, and Setup clears both the recycled and
 * exploded flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Base class
public class PlatformController_Old1 : MonoBehaviour {
	// Visibility and props
	protected bool started = false;
	/// <summary>
	/// Set by _Recycle and cleared by Setup, so repeated recycle calls act only once.
	/// </summary>
	protected bool recycled = false;
	/// <summary>
	/// Guards Explode, so a platform can be blown apart only once per Setup.
	/// </summary>
	protected bool exploded = false;

	protected GameObject[] graySectors;
	[SerializeField] private GameObject[] redSectors;

	/// <summary>
	/// Local pose of each piece, index-aligned with the matching sector array. It is taken in
	/// _Start and reapplied by Setup.
	/// </summary>
	protected PosRot[] grayPosRot;
	protected PosRot[] redPosRot;

	private const float throwMagnitude = 10f;
	private const float torqueMagnitude = 6f;

	/// <summary>
	/// Thrown pieces are unparented and driven by physics, so they are made kinematic and parented
	/// back first. That way they move with the platform object again.
	/// </summary>
	public void _Recycle() {
		if (!recycled) {
			for (int i = 0, length = graySectors.Length; i < length; i++) {
				graySectors[i].GetComponent<Rigidbody>().useGravity = false;
				graySectors[i].GetComponent<Rigidbody>().isKinematic = true;
				graySectors[i].transform.SetParent(transform);
			}
			for (int i = 0, length = redSectors.Length; i < length; i++) {
				redSectors[i].GetComponent<Rigidbody>().useGravity = false;
				redSectors[i].GetComponent<Rigidbody>().isKinematic = true;
				redSectors[i].transform.SetParent(transform);
			}
			gameObject.Recycle();
		}
		recycled = true;
	}

	public float GetYPos() {
		return transform.position.y;
	}

	public float GetY() {
		return transform.position.y;
	}

	public virtual void _Start() {
		// Counts first so each array can be sized exactly. Children with any other tag are
		// ignored.
		int numGrays = 0;
		int numReds = 0;
		int childCount = transform.childCount;
		for (int i = 0; i < childCount; i++) {
			string tag = transform.GetChild(i).tag;
			switch (tag) {
				case "red":
					numReds++;
					break;
				case "platform":
					numGrays++;
					break;
			}
		}

		graySectors = new GameObject[numGrays];
		redSectors = new GameObject[numReds];

		int grayIndex = 0;
		int redIndex = 0;
		for (int i = 0; i < childCount; i++) {
			GameObject child = transform.GetChild(i).gameObject;
			string tag = child.tag;
			switch (tag) {
				case "red":
					redSectors[redIndex] = child;
					redIndex++;
					break;
				case "platform":
					graySectors[grayIndex] = child;
					grayIndex++;
					break;
			}
		}

		grayPosRot = new PosRot[numGrays];
		redPosRot = new PosRot[numReds];

		// Set default pos / rots for child sectors (relative to the platform)
		for (int i = 0; i < numGrays; i++) {
			grayPosRot[i] = new PosRot(
				graySectors[i].transform.localPosition,
				graySectors[i].transform.localRotation);
		}
		for (int i = 0; i < numReds; i++) {
			redPosRot[i] = new PosRot(
				redSectors[i].transform.localPosition,
				redSectors[i].transform.localRotation);
		}
		started = true;
	}

	public virtual void _Update() { }

	public virtual void Setup(float yPos, float angle) {
		// Runs _Start lazily on first use, so the pose arrays exist before they are read below.
		if (!started) _Start();
		int numGrays = graySectors.Length;
		int numReds = redSectors.Length;
		for (int i = 0; i < numGrays; i++) {
			graySectors[i].SetActive(true);
			graySectors[i].transform.SetParent(transform);
			graySectors[i].transform.localPosition = grayPosRot[i].pos;
			graySectors[i].transform.localRotation = grayPosRot[i].rot;
			graySectors[i].GetComponent<MeshCollider>().enabled = true;
			graySectors[i].GetComponent<Rigidbody>().useGravity = false;
			graySectors[i].GetComponent<Rigidbody>().isKinematic = true;
		}
		for (int i = 0; i < numReds; i++) {
			redSectors[i].SetActive(true);
			redSectors[i].transform.SetParent(transform);
			redSectors[i].transform.localPosition = redPosRot[i].pos;
			redSectors[i].transform.localRotation = redPosRot[i].rot;
			redSectors[i].GetComponent<MeshCollider>().enabled = true;
			redSectors[i].GetComponent<Rigidbody>().useGravity = false;
			redSectors[i].GetComponent<Rigidbody>().isKinematic = true;
		}

		// Set position / rotation
		Vector3 localAngles = transform.localEulerAngles;
		// Only the yaw is replaced; the x and z rotations stay as they were.
		localAngles.y = angle;
		transform.localEulerAngles = localAngles;

		// The x and z positions are forced to zero and only the height comes from yPos.
		Vector3 newPos = Vector3.zero;
		newPos.y = yPos;
		gameObject.transform.position = newPos;

		recycled = false;
		exploded = false;
	}

	public virtual bool Explode() {
		if (exploded) return false;
		int numGrays = graySectors.Length;
		int numReds = redSectors.Length;
		for (int i = 0; i < numGrays; i++)
			ThrowSector(graySectors[i]);
		for (int i = 0; i < numReds; i++)
			ThrowSector(redSectors[i]);

		exploded = true;
		return true;
	}

	public virtual void ShrinkHoop() { }

	public virtual void ReviveHoop(bool fullRevive) { }

	public virtual bool IsHoop() { return false; }

	public virtual void DisableHoop() { }

	public virtual bool HasExploded() {
		return exploded;
	}

	private void ThrowSector(GameObject sector) {
		// A piece already hidden by an earlier timer is reactivated and its collider enabled, so
		// the collider's bounds are valid to read.
		bool startedDeactive = !sector.active;
		if (startedDeactive) {
			sector.SetActive(true);
			sector.GetComponent<MeshCollider>().enabled = true;
		}

		// The push runs from the piece's pivot toward its collider centre. For example, a pivot at
		// the origin and a centre at (0.5, 0, 0) give an impulse of 10 along +x.
		Vector3 centerPoint = sector.GetComponent<MeshCollider>().bounds.center;
		Vector3 ogPoint = sector.transform.position;
		Vector3 dir = (centerPoint - ogPoint).normalized;

		sector.transform.SetParent(null);
		MeshCollider sectorMesh = sector.GetComponent<MeshCollider>();
		// The collider is disabled after its centre is read, so the flying piece has no collider
		// while it falls.
		sectorMesh.enabled = false;
		sector.GetComponent<Rigidbody>().useGravity = true;
		sector.GetComponent<Rigidbody>().isKinematic = false;
		sector.GetComponent<Rigidbody>().AddForce(dir * throwMagnitude, ForceMode.Impulse);
		// Each component is between -0.5 and 0.5 before scaling, so the spin impulse per axis lies
		// between -3 and 3.
		Vector3 randomSpin = new Vector3(-0.5f + UnityEngine.Random.value, -0.5f + UnityEngine.Random.value, -0.5f + UnityEngine.Random.value);
		randomSpin *= torqueMagnitude;
		sector.GetComponent<Rigidbody>().AddTorque(randomSpin, ForceMode.Impulse);

		StartCoroutine(WaitThenStopExplosion(sector, transform));
	}

	/// <summary>
	/// After two seconds the piece is frozen and hidden, and Setup later reactivates it.
	/// </summary>
	private IEnumerator WaitThenStopExplosion(GameObject sector, Transform parent) {
		yield return new WaitForSeconds(2.0f);
		sector.GetComponent<Rigidbody>().useGravity = false;
		sector.GetComponent<Rigidbody>().isKinematic = true;
		sector.SetActive(false);
	}
}

/// <summary>
/// Pairs a local position with a local rotation, to restore a piece's place on its platform.
/// </summary>
public struct PosRot {
	public Vector3 pos;
	public Quaternion rot;

	public PosRot(Vector3 pos, Quaternion rot) {
		this.pos = pos;
		this.rot = rot;
	}
}
