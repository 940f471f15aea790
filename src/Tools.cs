using UnityEngine;

public static class Tools {
	public enum Flavor { LINEAR, SIN, COS, SMOOTH, CUBE_UP, CUBE_DOWN }

	/// <summary>
	/// Easing curves from 0 at t = 0 to 1 at t = 1; t is clamped to [0, 1]. SIN and CUBE_UP start
	/// fast and end slow, COS and CUBE_DOWN start slow and end fast.
	/// </summary>
	public static float Juice(float t, Flavor f) {
		t = Mathf.Clamp01(t);
		switch (f) {
			case Flavor.SIN:
				return Mathf.Sin(t * Mathf.PI * 0.5f);
			case Flavor.COS:
				return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
			case Flavor.SMOOTH:
				return t * t * (3f - 2f * t);
			case Flavor.CUBE_UP:
				return 1f - (1f - t) * (1f - t) * (1f - t);
			case Flavor.CUBE_DOWN:
				return t * t * t;
			default:
				return t;
		}
	}
}
