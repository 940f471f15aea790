/*
 * Spins and pulses a loading icon that Show and Hide switch on and off. Its owner must call
 * _Update every frame.
 */
using UnityEngine.UI;
using UnityEngine;

public class LoadingIcon : MonoBehaviour {
	private const float speed = -350f;
	private const float inOutSpeed = 3f;

	[SerializeField]
	private Image icon;

	private Vector3 initialScale = Vector3.one;

	public void _Update() {
		transform.Rotate(Vector3.forward * Time.deltaTime * speed);
		// The scale swings between 5/6 and 7/6 of initialScale, since (2 + sin/3) × 0.5 ranges
		// from about 0.833 to 1.167.
		transform.localScale = ((initialScale * 2f) + (initialScale / 3f) * Mathf.Sin(Time.time * inOutSpeed)) * 0.5f;
	}

	public void Show() {
		icon.enabled = true;
	}

	public void Hide() {
		icon.enabled = false;
	}
}
