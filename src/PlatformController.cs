using System.Collections;
using UnityEngine;

/// <summary>
/// A platform on the circle around the pole: placed at its angle and z, scaled, coloured and
/// equipped (spot, shooter, moving swing, finish-line checker) by Setup.
/// </summary>
public class PlatformController : PlatformController_Old1 {
	public bool completed; // set by the player on landing
	public bool isChecker; // the finish line of a level or challenge

	[SerializeField] private float radius; // distance from the pole's axis
	[SerializeField] private Color[] colors; // in ColorGameObject order
	[SerializeField] private float moveAmplitude; // degrees either side of the set-up angle
	[SerializeField] private float moveSpeed; // swing phase per second
	[SerializeField] private float fadeDuration;

	[SerializeField] private Animation anim;
	[SerializeField] private TextMesh scoreText;
	[SerializeField] private TextMesh flavorText;
	[SerializeField] private GameObject spot;
	[SerializeField] private GameObject shooter;
	[SerializeField] private Transform shooterBarrel;
	[SerializeField] private GameObject checker;

	private GameController gameController;
	private bool red;

	private float angle;
	private float scale;
	private Color color;
	private float alpha;

	private bool hasSpot;
	private bool hasShooter;
	private bool shooterSpent;
	private bool hasMoving;
	private bool moving;
	private float movePhase;

	public void Setup(float zPos, float angle, float scale, bool hasShooter, bool hasStar, bool hasSpot, bool hasMoving, GameController gameController, AppController appController, int colorIndex, bool showAdShooter, bool showAdDotSequence, bool red, bool leveling) {
		base.Setup(zPos, 0f);

		this.gameController = gameController;
		this.red = red;

		transform.localPosition = new Vector3(0f, 0f, zPos);
		SetPosForAngle(angle);

		this.scale = scale;
		transform.localScale = new Vector3(scale, transform.localScale.y, scale);

		color = GetInnerColor(colorIndex);
		alpha = 1f;
		ApplyColor();
		// Platforms past the finish line are not shown: the finish line ends the visible row.
		SetSectorsVisible(!showAdDotSequence);

		this.hasSpot = hasSpot;
		spot.SetActive(hasSpot);
		this.hasShooter = hasShooter;
		shooterSpent = false;
		shooter.SetActive(hasShooter);
		isChecker = showAdShooter;
		checker.SetActive(isChecker);

		this.hasMoving = hasMoving;
		moving = hasMoving;
		movePhase = 0f;
		completed = false;

		anim.Stop();
		scoreText.text = "";
		flavorText.text = "";
	}

	/// <summary>
	/// A moving platform swings by moveAmplitude * sin(phase) around its angle. Only the change of
	/// the swing is applied each frame, so an angle set from outside (a revive) becomes the new
	/// centre.
	/// </summary>
	public override void _Update() {
		if (moving) {
			float oldSwing = moveAmplitude * Mathf.Sin(movePhase);
			movePhase += Time.deltaTime * moveSpeed;
			float newSwing = moveAmplitude * Mathf.Sin(movePhase);
			SetPosForAngle(angle + newSwing - oldSwing);
		}
	}

	public Vector3 GetPos() {
		return transform.position;
	}

	public Vector3 GetLocalPos() {
		return transform.localPosition;
	}

	public void SetLocalPos(Vector3 pos) {
		transform.localPosition = pos;
	}

	public float GetZPos() {
		return transform.position.z;
	}

	public float GetAngle() {
		return angle;
	}

	public float GetZRotation() {
		return angle;
	}

	/// <summary>
	/// Places the platform on the circle at the angle (270 is right below the pole), its top facing
	/// the pole's axis; z is kept. The angle is kept as given, not wrapped.
	/// </summary>
	public void SetPosForAngle(float angle) {
		this.angle = angle;
		float rad = angle * Mathf.Deg2Rad;
		transform.localPosition = new Vector3(radius * Mathf.Cos(rad), radius * Mathf.Sin(rad), transform.localPosition.z);
		transform.localRotation = Quaternion.Euler(0f, 0f, angle - 270f);
	}

	public float GetPlatformScale() {
		return scale;
	}

	public void SetVerticalScale(float height) {
		transform.localScale = new Vector3(scale, height, scale);
	}

	public bool GetSpotEnabled() {
		return hasSpot;
	}

	// Stays true after MakeStatic: the player reads it to know the platform was moving.
	public bool GetMovingEnabled() {
		return hasMoving;
	}

	public bool GetShooterEnabled() {
		return hasShooter;
	}

	public void MakeStatic() {
		moving = false;
	}

	public void GetSpot(bool vr) {
		spot.SetActive(false);
		anim.Play("spot-pop");
	}

	public void PlayAnim(int score, string flavor, bool hitSpot) {
		scoreText.text = "+" + score;
		flavorText.text = hitSpot ? flavor : "";
		anim.Play("score-pop");
	}

	/// <summary>
	/// Fires once per placement: the balls fly from the barrel and recolour the platforms ahead.
	/// </summary>
	public IEnumerator ShootShooter() {
		if (shooterSpent) yield break;
		shooterSpent = true;
		anim.Play("shooter-shoot");
		yield return gameController.StartCoroutine(gameController.ShootBalls(shooterBarrel, this));
	}

	/// <summary>
	/// One full turn about the platform's own y axis, then the rotation is restored.
	/// </summary>
	public IEnumerator SpinFinish() {
		Quaternion startRot = transform.localRotation;
		float dur = 0.6f;
		float time = 0f;
		while (time < dur) {
			time += Time.deltaTime;
			float perc = Tools.Juice(time / dur, Tools.Flavor.SMOOTH);
			transform.localRotation = startRot * Quaternion.AngleAxis(perc * 360f, Vector3.up);
			yield return new WaitForEndOfFrame();
		}
		transform.localRotation = startRot;
	}

	/// <summary>
	/// With red off, red and blue trade places (as MenuController.SetColorTextZone does).
	/// </summary>
	public Color GetInnerColor(int colorIndex) {
		if (!red) {
			if (colorIndex == (int)ColorGameObject.COLOR_RED) {
				colorIndex = (int)ColorGameObject.COLOR_BLUE;
			} else if (colorIndex == (int)ColorGameObject.COLOR_BLUE) {
				colorIndex = (int)ColorGameObject.COLOR_RED;
			}
		}
		return colors[colorIndex];
	}

	/// <summary>
	/// A shot ball arrived: the platform takes the colour at once (keeping its fade alpha) and eases
	/// its width to the new scale.
	/// </summary>
	public IEnumerator Revive(int colorIndex, float scale) {
		color = GetInnerColor(colorIndex);
		ApplyColor();

		float startScale = this.scale;
		this.scale = scale;
		float dur = 0.2f;
		float time = 0f;
		while (time < dur) {
			time += Time.deltaTime;
			float perc = Tools.Juice(time / dur, Tools.Flavor.SMOOTH);
			float lerpScale = Mathf.Lerp(startScale, scale, perc);
			transform.localScale = new Vector3(lerpScale, transform.localScale.y, lerpScale);
			yield return new WaitForEndOfFrame();
		}
		transform.localScale = new Vector3(scale, transform.localScale.y, scale);
	}

	public void Fade(bool tutorial) {
		StartCoroutine(FadeOut(tutorial ? fadeDuration * 2f : fadeDuration));
	}

	/// <summary>
	/// Fades the sectors out, hides them, then lets the game spawn the next platform.
	/// </summary>
	private IEnumerator FadeOut(float duration) {
		float time = 0f;
		while (time < duration) {
			time += Time.deltaTime;
			alpha = 1f - Tools.Juice(time / duration, Tools.Flavor.LINEAR);
			ApplyColor();
			yield return new WaitForEndOfFrame();
		}
		alpha = 0f;
		ApplyColor();
		SetSectorsVisible(false);
		gameController.FinishFadePlatform();
	}

	private void ApplyColor() {
		Color c = color;
		c.a = alpha;
		for (int i = 0, length = graySectors.Length; i < length; i++) {
			graySectors[i].GetComponent<MeshRenderer>().material.color = c;
		}
	}

	private void SetSectorsVisible(bool visible) {
		for (int i = 0, length = graySectors.Length; i < length; i++) {
			graySectors[i].GetComponent<MeshRenderer>().enabled = visible;
		}
	}
}
