/*
 * Drives the player ball's hops from platform to platform as a chain of coroutines. StartBounce
 * launches Bounce, which moves the ball up and down between jumpBase and jumpApex while asking the
 * game controller to move the platforms. On landing, Bounce finds the platform beneath, handles a
 * spot hit or miss and scores the landing. It then starts the next bounce, freezes until
 * RestartBounce, or calls the death routine. Trigger callbacks set the onSpot and onShooter flags
 * that the next landing or launch reads. _Start must run before startPos is used, and _Restart
 * calls it on first use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class PlayerController : MonoBehaviour {
	[SerializeField] private AppController appController;
	[SerializeField] private GameController gameController;
	[SerializeField] private ChallengesController challengesController;

	[SerializeField] private ParticleSystem[] confettiParticles;

	// Movement
	[SerializeField]
	private string[] flavorStrings;
	[SerializeField]
	private float jumpVelocity;

	[SerializeField]
	private float deathBounceScalar; // how much gravity is increased while dead

	[SerializeField]
	private float maxYVelBase;
	[SerializeField]
	private float maxMaxYVel;
	[SerializeField]
	private float yVelStep;
	/// <summary>
	/// Current cap, worked out by SetMaxVel from the base, the step and the ceiling. _Restart and
	/// Revive reset it to the base.
	/// </summary>
	private float maxYVel;


	[SerializeField]
	private float jumpDuration;
	[SerializeField]
	private float jumpHeight; // height of a regular jump
	private float jumpBase; // Starting and ending height for a regular jump
	private float jumpApex; // Peak height for a regular jump

	private bool onPlatform;
	private bool platformHadSpot;
	private bool platformWasMoving;
	private bool platformHadShooter;
	/// <summary>
	/// The platform found under the ball at the last landing. It is cleared when a bounce starts or
	/// the ball leaves a platform trigger, while lastPlatform keeps the last one found.
	/// </summary>
	private PlatformController currentPlatform;
	private PlatformController lastPlatform;

	private bool onSpot; // currently on a spot piece
	private bool hitLastSpot; // hit a spot on the last landing

	private bool onShooter;

	/// <summary>
	/// Kept so StopBounce can stop the running bounce coroutine.
	/// </summary>
	private IEnumerator currentBounce;

	// Visual
	[SerializeField]
	private float twirlDuration;
	[SerializeField]
	private float floatTwirlScalar;
	private Vector3 floatTwirlAxis;

	// Components
	private Vector3 startPos;

	[SerializeField]
	private Animation ballAnim;
	[SerializeField]
	private Transform ballTransform;
	[SerializeField]
	private Transform visualTransform;
	[SerializeField]
	private MeshRenderer visualRenderer;
	[SerializeField]
	private Rigidbody ballBody;
	[SerializeField]
	private TrailRenderer trailRenderer;

	[SerializeField]
	private SphereCollider ballCollider;

	[SerializeField]
	private SphereCollider bigBallCollider;

	[SerializeField]
	private AudioSource playerSource;
	[SerializeField]
	private AudioClip bounceSound;
	[SerializeField]
	private AudioClip deathSound;
	[SerializeField]
	private AudioClip starSound;
	[SerializeField]
	private AudioClip spotSound;
	[SerializeField]
	private AudioClip shooterUpSound;

	[SerializeField]
	private GameObject[] balls;
	/// <summary>
	/// Starts at 0, so ball 0 counts as the visible one until SwitchBall changes it.
	/// </summary>
	private int previouslySelectedBallIndex;

	// swipe action
	private bool justSwished;

	private int upAndUpIndex;

	// Hacky stuff
	private bool started;

	private float lastJumpTime;
	private bool slidingLocked;
	private bool stoppedOnPlatform;

	/// <summary>
	/// Example: a start height of 1 and a jumpHeight of 2 give a hop from 1 up to 3 and back.
	/// </summary>
	public void _Start() {
		startPos = transform.localPosition;
		jumpBase = startPos.y;
		jumpApex = jumpBase + jumpHeight;

		started = true;
	}

	/// <summary>
	/// Returns the ball to its start pose and clears all landing state without starting a bounce.
	/// </summary>
	public void _Restart() {
		// Bring back players
		if (!started) {
			_Start();
		}

		ballAnim.Stop();
		maxYVel = maxYVelBase;
		transform.localPosition = startPos;
		transform.localRotation = Quaternion.identity;
		ballTransform.localRotation = Quaternion.identity;
		ballCollider.enabled = true;
		ballCollider.enabled = true;
		bigBallCollider.enabled = false;
		visualRenderer.enabled = true;
		justSwished = false;

		onPlatform = true;
		platformHadSpot = false;
		platformWasMoving = false;
		platformHadShooter = false;
		currentPlatform = null;

		onSpot = false;
		hitLastSpot = false;
		upAndUpIndex = 0;
		lastJumpTime = -100f;
	}

	public void Pause() {
		gameObject.SetActive(false);
	}

	public void Resume() {
		gameObject.SetActive(true);
	}

	public void SetJumpDuration(float jumpDur) {
		jumpDuration = jumpDur;
	}

	/// <summary>
	/// Unlike _Restart, places the ball at the given height and starts a bounce with sound at once.
	/// </summary>
	public void Revive(float yPos) {
		ballAnim.Stop();
		maxYVel = maxYVelBase;
		// Set start position
		Vector3 newPos = startPos;
		newPos.y = yPos;
		transform.localPosition = newPos;
		transform.localRotation = Quaternion.identity;
		ballCollider.enabled = true;
		ballCollider.enabled = true;
		bigBallCollider.enabled = false;
		visualRenderer.enabled = true;
		justSwished = false;

		lastJumpTime = -100f;
		StartBounce(true);
	}

	/// <summary>
	/// A bounce takes 2 × jumpDuration (rise then fall), so the twirl and flip span the whole hop.
	/// A normal hop plays the bounce sound, while a silent hop, started after a spot hit, twirls
	/// instead. onShooter is read before it is cleared, so touching a shooter on the last hop turns
	/// this launch into a frontflip.
	/// </summary>
	public void StartBounce(bool playSound) {
		stoppedOnPlatform = false;
		RandomizeFloatTwirlDir();
		ballAnim.Play("squash", PlayMode.StopAll);
		currentBounce = Bounce(jumpDuration);
		StartCoroutine(currentBounce);

		if (playSound) {
			gameController.PlaySound(playerSource, bounceSound, upAndUpIndex, true);
		}

		if (!playSound) {
			StartCoroutine(Twirl(jumpDuration * 2f));
		}

		if (onShooter) {
			StartCoroutine(Frontflip(jumpDuration * 2f));
		}

		// Cleared at launch; GetPlatformBelow sets them again when Bounce lands.
		currentPlatform = null;
		onPlatform = false;
		onShooter = false;
	}

	/// <summary>
	/// Bounces with moveForward false, so no platform move, scoring, landing or death check runs.
	/// The two feedback calls happen only after the bounce finishes.
	/// </summary>
	public IEnumerator FlipInPlace() {
		StartCoroutine(Frontflip(jumpDuration * 2f));
		StartCoroutine(Twirl(jumpDuration * 2f));
		currentBounce = Bounce(jumpDuration, false);
		yield return StartCoroutine(currentBounce);

		// Double thud for the easy flip
		if (appController.vibrationEnabled) {
			Native.HapticFeedback(2);
			yield return new WaitForSeconds(0.05f);
			Native.HapticFeedback(1);
		}
	}

	public void SetMaxVel(float value) {
		// Example: a base of 10, a step of 0.5 and a value of 4 give 12, which is then capped at
		// maxMaxYVel.
		maxYVel = maxYVelBase + (value * yVelStep);
		maxYVel = Mathf.Min(maxYVel, maxMaxYVel);
	}

	public Vector3 GetPos() {
		return transform.position;
	}

	public Rigidbody GetBody() {
		return ballBody;
	}

	public int GetUpAndUpIndex() {
		return upAndUpIndex;
	}

	public PlatformController GetLastPlatform() {
		return lastPlatform;
	}

	/// <summary>
	/// Compares the full 3D distance to each spawned platform against 0.66 × its scale, and the
	/// first platform in range wins. For example, a scale of 1.5 gives a radius of 0.99. When none
	/// is in range, currentPlatform stays null and onPlatform keeps its value.
	/// </summary>
	private void GetPlatformBelow() {
		List<PlatformController> platforms = gameController.GetSpawnedPlatforms();
		int numPlatforms = platforms.Count;
		currentPlatform = null;
		for (int i = 0; i < numPlatforms; i++) {
			Vector3 platformPos = platforms[i].GetPos();
			float dist = Vector3.Distance(platformPos, transform.position);
			float platformRadius = 0.66f * platforms[i].GetPlatformScale();
			if (dist < platformRadius) {
				currentPlatform = platforms[i];
				lastPlatform = platforms[i];
				onPlatform = true;
				platformHadSpot = currentPlatform.GetSpotEnabled();
				platformWasMoving = currentPlatform.GetMovingEnabled();
				platformHadShooter = currentPlatform.GetShooterEnabled();
				// In AUTO mode the platform is not made static.
				if (!appController.AUTO) {
					currentPlatform.MakeStatic();
				}
				currentPlatform.completed = true;
				break;
			}
		}
	}

	public void OnTriggerEnter(Collider other) {
		if (other.tag == "shooter") {
			// The shooter collider sits two levels below the platform, so the controller is taken
			// from its grandparent.
			PlatformController currPlat = other.transform.parent.transform.parent.GetComponent<PlatformController>();
			StartCoroutine(currPlat.ShootShooter());
			gameController.PlaySound(playerSource, shooterUpSound);

			gameController.OnShooter();
			onShooter = true;
		} else if (other.tag == "spot") {
			onSpot = true;
		}
	}

	public void OnTriggerExit(Collider other) {
		if (other.tag == "platform") {
			currentPlatform = null;
			onPlatform = false;
		}
	}

	public void SwitchBall(int index) {
		// Choosing the ball already shown returns early; otherwise it would be switched on and
		// then straight off again.
		if (index == previouslySelectedBallIndex) return;
		balls[index].SetActive(true);
		balls[previouslySelectedBallIndex].SetActive(false);
		visualTransform = balls[index].transform;
		previouslySelectedBallIndex = index;
	}

	/// <summary>
	/// Reads the metallic and smoothness floats from the ball's material. It looks in the children
	/// when the ball object has no renderer of its own.
	/// </summary>
	public void GetMaterialValuesForBall(int ballIndex, ref float metallic, ref float smoothness) {
		MeshRenderer balRend = balls[ballIndex].GetComponent<MeshRenderer>();
		if (balRend == null) {
			balRend = balls[ballIndex].GetComponentInChildren<MeshRenderer>();
		}
		metallic = balRend.material.GetFloat("_Metallic");
		smoothness = balRend.material.GetFloat("_Glossiness");
	}

	public void Confetti() {
		for (int i = 0; i < confettiParticles.Length; i++) {
			confettiParticles[i].Play();
		}
	}

	/// <summary>
	/// Stops only the bounce coroutine; platform moves, twirls and flips started with it keep
	/// running.
	/// </summary>
	public void StopBounce() {
		if (currentBounce != null) {
			StopCoroutine(currentBounce);
		}
	}

	/// <summary>
	/// Rises for duration and then falls for duration. The platform move is requested at launch so
	/// it plays during the hop. With moveForward false, platform moves, slider updates and all
	/// landing logic are skipped.
	/// </summary>
	private IEnumerator Bounce(float duration, bool moveForward = true) {
		float bottom = jumpBase;
		float apex = jumpApex;

		float time = 0f;
		if (moveForward) {
			// Tutorial pacing goes by platforms hit so far. The first hop moves platforms over the
			// whole hop and the second over half of it. From the third hop on, one move starts at
			// launch and another starts at the apex once the right input arrives.
			if (gameController.tutorialActive) {
				if (gameController.tutorialPlatformsHit == 0) {
					// rotate back and forth before the first jump
					StartCoroutine(gameController.MovePlatforms(jumpDuration * 2f, currentPlatform, hitLastSpot, duration * 2f));
				} else if (gameController.tutorialPlatformsHit == 1) {
					// Instantly rotate if we've done the rotate back and forth ourselves and only jump forward to next platform
					StartCoroutine(gameController.MovePlatforms(jumpDuration * 1f, currentPlatform, hitLastSpot, duration * 1f));
				} else if (gameController.tutorialPlatformsHit >= 2) {
					// Last platforms to hit, rotate the same, and create animation to glow the next platform. All has to be played before a swipe to hit the next platform
					StartCoroutine(gameController.MovePlatforms(jumpDuration * 1f, currentPlatform, hitLastSpot, duration * 1f));
					hitLastSpot = false;
					gameController.tutorialAllowRotation = true;
				}
			} else {
				StartCoroutine(gameController.MovePlatforms(jumpDuration * 2f, currentPlatform, hitLastSpot, duration * 2f));
				hitLastSpot = false;
			}
		}

		while (time < duration) {
			time += Time.deltaTime;
			float perc = Tools.Juice((time / duration), Tools.Flavor.CUBE_UP);
			float lerpY = Mathf.Lerp(bottom, apex, perc);
			transform.localPosition = new Vector3(transform.localPosition.x, lerpY, transform.localPosition.z);
			if (moveForward && appController.LEVELING_ENABLED) {
				// The slider runs from 0 to 0.5 on the rise and from 0.5 to 1 on the fall. For
				// example, halfway up gives 0.25 and halfway down gives 0.75.
				gameController.SetSliderPos(time / (duration * 2f));
			}
			yield return new WaitForEndOfFrame();
		}

		if (moveForward && gameController.tutorialActive && gameController.tutorialPlatformsHit >= 2) {
			gameController.TutPlayAnimToNextPlatform();
			// Holds the ball at the apex, marking tutorialMoving false each frame, until the
			// controller reports the correct input.
			while (!gameController.tutorialGotCorrectInput) {
				gameController.tutorialMoving = false;
				yield return null;
			}
			gameController.tutorialMoving = true;
			StartCoroutine(gameController.MovePlatforms(jumpDuration * 1f, currentPlatform, hitLastSpot, duration * 1f));
			hitLastSpot = false;
			gameController.tutorialGotCorrectInput = false;
			gameController.tutorialStepIndex++;
		}

		time = 0f;
		while (time < duration) {
			time += Time.deltaTime;
			float perc = Tools.Juice((time / duration), Tools.Flavor.CUBE_DOWN);
			float lerpY = Mathf.Lerp(apex, bottom, perc);
			transform.localPosition = new Vector3(transform.localPosition.x, lerpY, transform.localPosition.z);
			if (moveForward && appController.LEVELING_ENABLED) {
				gameController.SetSliderPos((duration + time) / (duration * 2f));
			}
			yield return new WaitForEndOfFrame();
		}

		if (moveForward) {
			// Must run before the spot check, so currentPlatform and the platform flags describe
			// the platform just landed on.
			GetPlatformBelow();

			// On a spot hit, hitLastSpot is set, so the next launch is silent with a twirl and the
			// next platform move is told a spot was hit.
			if (onSpot) {
				if (currentPlatform != null) {
					currentPlatform.GetSpot(appController.VR);
				}
				gameController.OnSpot(platformHadSpot, platformWasMoving, platformHadShooter);
				gameController.IncrementProgressionIndex();
				gameController.PlaySound(playerSource, spotSound);
				onSpot = false;
				hitLastSpot = true;
			} else {
				// Landing on a spot platform without hitting the spot resets progression. On the
				// listed challenge levels it also ends the run at once, before any scoring.
				if (platformHadSpot) {
					gameController.ResetProgressionIndex();

					switch (challengesController.GetCurrentLevel()) {
						case 24:
						case 25:
						case 27:
						case 28:
						case 1:
						case 10:
						case 15:
						case 19:
						case 37:
						case 47:
							Die();
							yield break;
					}
				}
			}

			bool finishedChallenge = false;
			// Is on a platform
			if (currentPlatform != null) {
				int scoreToAdd = gameController.GetScoreDelta();
				finishedChallenge = gameController.AddToScore(scoreToAdd); // return true if finished the challenge, so don't have the avatar animate
				if (!finishedChallenge && !gameController.tutorialActive) {
					// Picks a random entry, so flavorStrings must not be empty when a platform is
					// scored.
					string flavorString = flavorStrings[Random.Range(0, flavorStrings.Length)];
					currentPlatform.PlayAnim(scoreToAdd, flavorString, hitLastSpot);
				}
			}

			// platform exists and is not the finish line
			if (onPlatform && !finishedChallenge) {
				// The ball keeps hopping only while a finger is down or AUTO is on; otherwise it
				// waits on the platform until RestartBounce.
				if (appController.AUTO || gameController.fingerDown) {
					StartBounce(!hitLastSpot);
				} else {
					FreezeMovement();
				}
				if (!onSpot) {
					// Play land on platform sound
					gameController.OnLandedOnPlatform(platformHadSpot, platformWasMoving, platformHadShooter);
				}
			} else if (!onPlatform) {
				// Death logic
				StartCoroutine(gameController.OnPlayerDeath());
				gameController.PlaySound(playerSource, deathSound);
			}

			// Cleared so the next landing starts from fresh platform flags.
			platformHadSpot = false;
			platformWasMoving = false;
			platformHadShooter = false;
		}
	}

	/// <summary>
	/// Does nothing unless FreezeMovement stopped the ball, and StartBounce clears that stopped
	/// flag.
	/// </summary>
	public void RestartBounce() {
		if (stoppedOnPlatform) {
			gameController.gameplayFrozen = false;
			// Free up gameplay
			// Start new bounce
			StartBounce(true);
		}
	}

	private void FreezeMovement() {
		gameController.gameplayFrozen = true;
		stoppedOnPlatform = true;
	}

	public void Die() {
		StartCoroutine(gameController.OnPlayerDeath());
		gameController.PlaySound(playerSource, deathSound);
	}

	private IEnumerator Twirl(float duration) {
		Quaternion start = ballTransform.localRotation;
		// Picks a random direction about the ball's up axis. The turn is a half turn, or a full
		// turn with a one-in-ten chance.
		Vector3 turnDir = Random.value < 0.5 ? transform.up : -transform.up;
		float turns = Random.value < 0.1f ? 1f : 0.5f;
		turns *= 360;

		float time = 0f;
		while (time < duration) {
			time += Time.deltaTime;
			float perc = Tools.Juice((time / duration), Tools.Flavor.SIN);
			float lerp = perc * turns;
			// The rotation is built from the starting rotation each frame rather than added up, so
			// the end pose depends only on the last eased value.
			ballTransform.localRotation = start * Quaternion.AngleAxis(lerp, turnDir);
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Like Twirl, but always one full turn about the forward axis.
	/// </summary>
	private IEnumerator Frontflip(float duration) {
		Quaternion start = ballTransform.localRotation;
		Vector3 turnDir = transform.forward;
		float turns = 1f;
		turns *= 360;

		float time = 0f;
		while (time < duration) {
			time += Time.deltaTime;
			float perc = Tools.Juice((time / duration), Tools.Flavor.SIN);
			float lerp = perc * turns;
			ballTransform.localRotation = start * Quaternion.AngleAxis(lerp, turnDir);
			yield return new WaitForEndOfFrame();
		}
	}

	private void FloatTwirl() {
		// Adds floatTwirlScalar degrees per call, about the axis chosen at the last launch.
		visualTransform.localRotation = visualTransform.localRotation * Quaternion.AngleAxis(floatTwirlScalar, floatTwirlAxis);
	}

	private void RandomizeFloatTwirlDir() {
		// Each component lies between -0.5 and 0.5, giving a random axis that is not normalized.
		floatTwirlAxis = new Vector3(-0.5f + Random.value,
			-0.5f + Random.value,
			-0.5f + Random.value);
	}
}
