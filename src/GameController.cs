/*
 * Runs the core loop of a game in which the player's ball bounces along a rotating pole onto
 * platforms and tubes that are pooled, spawned ahead and scrolled toward negative z, while
 * horizontal touch drags turn the pole. A round is built by _Restart, which on first use calls
 * _Start to create the pools and lists, and then begins with StartRound or StartLevelRound.
 * _Update is not a Unity message, so input, platform updates and tube scrolling run only when
 * another component calls it. The player and platforms call back into OnLandedOnPlatform, OnSpot,
 * AddToScore, MovePlatforms, ShootBalls and OnPlayerDeath, which update the shared counters,
 * difficulty values, menus and saved progress. Per-challenge tuning comes from switch tables keyed
 * by challengesController.GetCurrentLevel(), while the starting difficulty curves key off
 * appController.leveledChallengeNumber.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using UnityEngine.UI;

/// <summary>
/// Holds the state of a single run (platform and tube lists, difficulty counters, score counters,
/// touch state) and coordinates the player, camera, menus, shop, challenges and app-level saved
/// data.
/// </summary>
public class GameController : MonoBehaviour
{
    /// <summary>
    /// Static, so other classes can read it without a reference; _Update sets it true on frames
    /// where tubes scroll and false on every other frame.
    /// </summary>
    public static bool isGamePlay = false;
    public static bool isRescue = false;

    #region Unlocks
    [Header("Unlocks")]
    [SerializeField]
    private GameObject[] unlockViewBalls;
    [SerializeField]
    private ParticleSystem[] unlockViewParticles;
    [SerializeField]
    private TextMesh unlockText;
    [SerializeField]
    private AudioClip unlockSound;
    /// <summary>
    /// Set by ShowUnlockBall to the ball index currently being presented.
    /// </summary>
    public int currentUnlockingIndex;

    /// <summary>
    /// Queue of ball indices waiting to be shown; the front entry is shown, and entries already
    /// marked in ballCompletions are pruned after each show.
    /// </summary>
    private List<int> indicesToUnlock = new List<int>();

    /// <summary>
    /// Snapshots taken at the previous unlock check, first set in _Start. A threshold unlock is
    /// queued only when the value crosses it between two checks, so each crossing is queued once.
    /// </summary>
    private int lastChallengeCount;
    private int lastHighScore;

    /// <summary>
    /// Set by ShowUnlockBall from its cameFromLevel argument: true when the unlock follows a level,
    /// false otherwise.
    /// </summary>
    public bool shouldRelayerAfterEquip = false;
    #endregion

    #region Challenges
    /// <summary>
    /// Indexed by levelIndex / 3, clamped to 15, in _RestartWithLevel, so reaching theme 15 needs
    /// at least 16 entries.
    /// </summary>
    [SerializeField]
    private string[] challengeOrderStrings;
    #endregion

    #region Marketing
    private bool bgEnabled;
    private float initialFingerHeight;
    [Header("Marketing")]
    [SerializeField]
    private Transform fingerTransform;
    [SerializeField]
    private SpriteRenderer backgroundSprite;
    [SerializeField]
    private InputField backgroundInput;
    #endregion

    #region Mechanics, Level Progression
    private int completionPercentage;
    /// <summary>
    /// Set once the displayed progress reaches the goal for challenges not counted by platforms;
    /// the next AddToScore call then finishes the challenge.
    /// </summary>
    private bool completed;
    /// <summary>
    /// Guards the one-time setup in _Start, which must run before any list is touched.
    /// </summary>
    private bool started;
    /// <summary>
    /// When false, _Update skips CheckInput entirely, so drags and coasting rotation both stop.
    /// </summary>
    private bool inputEnabled;
    /// <summary>
    /// True from StartRound or Revive until death or finish. It gates tube scrolling, drag rotation
    /// and TryStartRound.
    /// </summary>
    private bool roundActive;
    /// <summary>
    /// Allows at most one revive per round; OnPlayerDeath ends the round at once when it is set,
    /// and _Restart clears it.
    /// </summary>
    private bool revivedOnce;
    private bool shopActive;

    /// <summary>
    /// True on any frame where at least one touch is present.
    /// </summary>
    public bool fingerDown;

    /// <summary>
    /// While true, _Update stops scrolling tubes, but platforms still receive their _Update.
    /// </summary>
    public bool gameplayFrozen = false;

    /// <summary>
    /// Turned on by SpawnPlatform when the second platform of challenge number 0 spawns, and off by
    /// _EndTutorial. While on, rotation is gated and scores are ignored.
    /// </summary>
    public bool tutorialActive = false;
    /// <summary>
    /// Set by RotateBy once the next platform is brought within 0.1 units of x = 0 during the
    /// tutorial.
    /// </summary>
    public bool tutorialGotCorrectInput = false;
    /// <summary>
    /// Opened by TutPlayAnimToNextPlatform and closed by RotateBy once the correct alignment is
    /// reached.
    /// </summary>
    public bool tutorialAllowRotation = false;
    public int tutorialStepIndex = 0;
    /// <summary>
    /// Set by StartRound during the tutorial. Tube scrolling runs only while it is true, and
    /// _EndTutorial waits for it to clear before restarting.
    /// </summary>
    public bool tutorialMoving = false;
    /// <summary>
    /// Two hint animations: entry 0 is used when the next platform lies at negative x, entry 1
    /// otherwise.
    /// </summary>
    public Animation[] tutorialAnim;
    /// <summary>
    /// Landings counted during challenge number 0. RotateBy blocks rotation until two platforms are
    /// hit, and MovePlatforms halves the step after the first hit.
    /// </summary>
    public int tutorialPlatformsHit = 0;

    private float tutorialFloatProgress;
    private float tutorialFloatTarget = 40f;
    private float tutorialFloatDir = 1f;

    /// <summary>
    /// Starts true, so the first leveled restart zeroes the score. A finished challenge sets it
    /// false, which carries the score into the next restart.
    /// </summary>
    private bool lostPreviousRound = true;

    /// <summary>
    /// Per-round statistics, zeroed by _Restart and FinishChallenge. platformCount counts landings
    /// (plus one per revive); dotHitCount and shooterHitCount count spot and shooter hits.
    /// </summary>
    private long platformCount = 0;
    private long dotCount = 0;
    private long dotHitCount = 0;
    private long shooterCount = 0;
    private long shooterHitCount = 0;
    private long movingCount = 0;
    /// <summary>
    /// Encoded platform kind of the latest landing, 0 to 5, as produced by GetPlatformType.
    /// </summary>
    private long lastType = 0;
    private long missedType = 0;
    
    float roundStartTime;

    /// <summary>
    /// Spawns since the last restart. Spawn 0 is forced to angle 270, and the tutorial path and the
    /// ad flags key off this count.
    /// </summary>
    int platformsSpawnedThisLevel = 0;
    #endregion

    #region References
    [Header("Explosion Particles")]
    [SerializeField]
    private ParticleSystem[] checkerParticles;
    [Header("Platform Scale")]
    [SerializeField]
    private float minPlatformScale;
    [SerializeField]
    private int platformScaleDownCount;
    /// <summary>
    /// Scale passed to each new platform. It restarts from startPlatformScale on restart and in
    /// ShootBalls.
    /// </summary>
    private float currentPlatformScale;
    int platformScaleDownCounter;


    [Header("Platform Speed")]
    [SerializeField]
    private float startPlatformSpeed;
    [SerializeField]
    private float minPlatformSpeed;
    [SerializeField]
    private float platformSpeedDelta;
    [SerializeField]
    int platformSpeedCount;
    /// <summary>
    /// Passed to player.SetJumpDuration, so a smaller value means quicker jumps. CompletedPlatform
    /// lowers it by platformSpeedDelta every platformSpeedCount landings, down to minPlatformSpeed.
    /// </summary>
    public float currentPlatformSpeed;
    int platformSpeedCounter;

    [Header("Platform Angle Range")]
    [SerializeField]
    private float maxAngleRange;
    [SerializeField]
    int platformAngleRangeCount;
    /// <summary>
    /// Width of the random window around the previous platform's angle. For example, 20 gives an
    /// offset in [-10, 10]. It widens by angleRangeDelta every platformAngleRangeCount spawns, up
    /// to maxAngleRange.
    /// </summary>
    private float currentAngleRange = 0;
    int platformAngleRangeCounter;

    [Header("Shooter")]
    [SerializeField]
    int shooterInterval;
    /// <summary>
    /// Countdowns in spawns; a feature appears when its counter reaches zero or below, and the
    /// counter is then reset.
    /// </summary>
    int shooterCounter;
    int currentShooterInterval;

    [Header("Procedural")]
    int starCounter = 0;
    int spotCounter = 0;
    int movingCounter = 0;

    /// <summary>
    /// Drives the score delta (value + 1) and is reset by ResetProgressionIndex.
    /// </summary>
    int platformProgressionIndex = 0;
    /// <summary>
    /// Drives platform height 0.15 + 0.05 * index and is capped at 8, so the tallest height is
    /// 0.55.
    /// </summary>
    int platformHeightIndex = 0;
    int score = 0;

    [SerializeField]
    private AudioSource clipPlayer;
    [SerializeField]
    private AudioClip popSound;
    [SerializeField]
    private AudioClip levelSound;

    [SerializeField]
    private float platformPitchStep;

    [SerializeField]
    private float rotationDampening;
    [SerializeField]
    private float revolutionsToScreenWidths;
    [SerializeField]
    private float maxRotationSpeedInDegrees;
    [SerializeField]
    private float rotationVelocityScalar;

    private Vector2 oldTouchPosition;
    /// <summary>
    /// Degrees turned by the latest drag step, reused by OnRubber as coasting speed after the
    /// finger lifts.
    /// </summary>
    private float rotationVelocity;

    [Header("Controllers")]
    [SerializeField]
    private AppController appController;
    [SerializeField]
    private MenuController menuController;
    [SerializeField]
    private ChallengesController challengesController;
    [SerializeField]
    private ShopController shopController;
    [SerializeField]
    private Transform poleRotator;
    [SerializeField]
    private PlayerController player;
    [SerializeField]
    private CameraRig cameraRig;
    /// <summary>
    /// ShootBalls wraps platformColorIndex back to 0 when it reaches this count.
    /// </summary>
    [SerializeField]
    private int platformColorCount = 0;
    int platformColorIndex;

    /// <summary>
    /// Maps platformColorIndex to the colour index handed to platforms. It is loaded in _Restart
    /// from the order string, before any platform spawns.
    /// </summary>
    public int[] platformColorRemap;

    [SerializeField]
    private GameObject ballPrefab;
    [SerializeField]
    private GameObject[] _prefabs;
    /// <summary>
    /// Built in _Start from _prefabs keyed by object name. Two prefabs with the same name make
    /// Dictionary.Add throw.
    /// </summary>
    Dictionary<string, GameObject> prefabs;

    [SerializeField]
    private float platformZSeparation;
    [SerializeField]
    private int initialPlatformCount;
    [SerializeField]
    private float firstPlatZPos;

    /// <summary>
    /// Angle of the most recent platform; the next random angle is centred on it.
    /// </summary>
    float lastPlatformAngle;
    /// <summary>
    /// Kept in spawn order, so index 0 is the front platform. The front-run removal scans and the
    /// next-platform lookups rely on this order.
    /// </summary>
    List<PlatformController> spawnedPlatforms;
    /// <summary>
    /// Scratch list, filled and cleared within a single MovePlatforms call.
    /// </summary>
    List<PlatformController> platformsToRemove;
    PlatformController lastSpawnedPlatform;

    [Header("Tubes")]
    [SerializeField]
    private GameObject tubePrefab;
    [SerializeField]
    private float tubeLength;
    [SerializeField]
    private float tubeSpeed;
    [SerializeField]
    private int tubeCount;
    /// <summary>
    /// Tubes in spawn order. Front tubes are removed and, for each one, a new tube is appended
    /// behind the last.
    /// </summary>
    List<GameObject> spawnedTubes;
    List<GameObject> tubesToRemove;
    GameObject lastSpawnedTube;

    float m_rotationValue;

    /// <summary>
    /// Reused each RotateBy call; only its z component is ever set.
    /// </summary>
    Vector3 deltaRotation;

    private bool touchDown;
    #endregion

    #region Life Cycle
    /// <summary>
    /// Shows hint 0 and hides hint 1. Stop before Play rewinds the animation, so it always starts
    /// from the beginning.
    /// </summary>
    public void PlayTutorialAnim0()
    {
        tutorialAnim[1].gameObject.SetActive(false);
        tutorialAnim[0].gameObject.SetActive(true);
        tutorialAnim[0].Stop();
        tutorialAnim[0].Play();
    }
    public void PlayTutorialAnim1()
    {
        tutorialAnim[0].gameObject.SetActive(false);
        tutorialAnim[1].gameObject.SetActive(true);
        tutorialAnim[1].Stop();
        tutorialAnim[1].Play();
    }

    /// <summary>
    /// Hides both hints; called when the tutorial ends.
    /// </summary>
    private void HideTutorialAnim()
    {
        tutorialAnim[0].gameObject.SetActive(false);
        tutorialAnim[1].gameObject.SetActive(false);
    }

    /// <summary>
    /// Rebuilds a round from scratch. It zeroes statistics, loads the colour order, resets score
    /// per the leveling rule, recycles every platform and tube, restores difficulty to its starting
    /// curve, applies per-challenge overrides, spawns tubes and initial platforms, resets the
    /// player and pole, then either shows an unlock or enables input after a delay.
    /// </summary>
    public void _Restart(bool withLevel, string orderString, bool finishedLevel, bool interstitialDuringChallenge, bool cameFromLevel)
    {
        if (appController.LEVELING_ENABLED)
            menuController.SetTotalDistance(-1);

        appController.UpdateDayTimer();

        platformCount = 0;
        dotCount = 0;
        dotHitCount = 0;
        shooterCount = 0;
        shooterHitCount = 0;
        movingCount = 0;
        lastType = 0;
        missedType = 0;

        completed = false;

        int tubeIndex = -1;

        if (!challengesController.GetChallengeActive())
            tubeIndex = challengesController.ResetTubeColor();

        // Must come before any spawn, because SpawnPlatform indexes platformColorRemap.
        platformColorRemap = menuController.GetColorOrder(orderString);

        // The lists recycled below are created by _Start, so this must run before them.
        if (!started)
            _Start();

        platformsSpawnedThisLevel = 0;

        // With leveling, the score survives a restart only after a finished challenge
        // (lostPreviousRound false); without leveling it is always zeroed.
        if (appController.LEVELING_ENABLED)
        {
            if (lostPreviousRound)
                score = 0;
        }
        else
        {
            score = 0;
        }

        platformProgressionIndex = 0;
        platformHeightIndex = 0;

        menuController.UpdateStarText();

        platformColorIndex = 0;
        // Recycles everything from the old round back to the pool before the lists are cleared.
        for (int i = 0, len = spawnedPlatforms.Count; i < len; i++)
        {
            spawnedPlatforms[i]._Recycle();
        }

        spawnedPlatforms.Clear();
        platformsToRemove.Clear();

        for (int i = 0, len = spawnedTubes.Count; i < len; i++)
        {
            spawnedTubes[i].Recycle();
        }

        spawnedTubes.Clear();
        tubesToRemove.Clear();

        // With these null, SpawnNextTube starts again at z 0, and SpawnNextPlatform does nothing
        // until SpawnPlatform sets a first platform.
        lastSpawnedPlatform = null;
        lastSpawnedTube = null;

        // startPlatformScale and startAngleRange are derived from leveledChallengeNumber each time
        // they are read.
        currentPlatformScale = startPlatformScale;
        platformScaleDownCounter = platformScaleDownCount;

        currentAngleRange = startAngleRange;
        platformAngleRangeCounter = platformAngleRangeCount;

        // Random.Range(int, int) excludes the max, so the first moving platform comes after 40 to
        // 59 spawns and the first shooter after shooterInterval plus 0 to 9.
        movingCounter = 40 + UnityEngine.Random.Range(0, 20);
        shooterCounter = shooterInterval + UnityEngine.Random.Range(0, 10);

        // Per-challenge overrides applied after the defaults. They can set a fixed first moving or
        // shooter countdown, scale or zero the angle range, or change the jump-duration range.
        // Cases that only break, and unlisted values, keep the defaults. Value -1 gets its own
        // tuning.
        switch (challengesController.GetCurrentLevel())
        {
            case -1:
                {
                    shooterInterval = 20;

                    startPlatformSpeed = 0.25f;
                    minPlatformSpeed = 0.18f;

                    break;
                }
            case 2: { break; }
            case 3: { break; }
            case 5: { break; }
            case 6: { movingCounter = 10; break; }
            case 7: { break; }
            case 11: { break; }
            case 13: { currentAngleRange = startAngleRange * 3f; break; }
            case 14: { movingCounter = 10; break; }
            case 16: { break; }
            case 21: { break; }
            case 29: { break; }
            case 31: {
                    currentAngleRange = 0;
                    shooterCounter = 5;
                    startPlatformSpeed = 0.18f;
                    minPlatformSpeed = 0.18f;
                    break;
                }
            case 32: { shooterCounter = 2; break; }
            case 35: { currentAngleRange = 0; movingCounter = 15; break; }
            case 36: { currentAngleRange = 0; break; }
            case 42: {
                    startPlatformSpeed = 0.2f;
                    minPlatformSpeed = 0.18f;
                    break;
                }
            case 44: { currentAngleRange = startAngleRange * 3f; break; }
            case 46: { movingCounter = 10; break; }
            case 49: {
                    currentAngleRange = 0;
                    shooterCounter = 5;
                    startPlatformSpeed = 0.18f;
                    minPlatformSpeed = 0.18f;
                    break;
                }
            case 4: { shooterCounter = 10; break; }
            case 8: { shooterCounter = 10; break; }
            case 22: { shooterCounter = 5; break; }
            case 30: { shooterCounter = 15; break; }
            case 34: { movingCounter = 10; shooterCounter = 10; break; }
            case 39: { movingCounter = 5; shooterCounter = 10; break; }
            case 45: { shooterCounter = 15; break; }
            case 48: {
                    shooterCounter = 10;
                    currentAngleRange = startAngleRange * 3f;
                    break;
                }
            case 0: { break; }
            case 9: { currentAngleRange = startAngleRange * 1.5f; break; }
            case 12: {
                    startPlatformSpeed = 0.2f;
                    minPlatformSpeed = 0.18f;
                    break;
                }
            case 17: {
                    startPlatformSpeed = 0.5f;
                    minPlatformSpeed = 0.18f;
                    break;
                }
            case 18: {
                    startPlatformSpeed = 0.18f;
                    minPlatformSpeed = 0.18f;
                    break;
                }
            case 20: { movingCounter = 5; break; }
            case 23: {
                    currentAngleRange = startAngleRange * 2f;
                    startPlatformSpeed = 0.23f;
                    minPlatformSpeed = 0.18f;
                    break;
                }
            case 26: {
                    currentAngleRange = startAngleRange * 3f;
                    startPlatformSpeed = 0.23f;
                    minPlatformSpeed = 0.18f;
                    break;
                }
            case 33: {
                    currentAngleRange = startAngleRange * 2f;
                    startPlatformSpeed = 0.2f;
                    minPlatformSpeed = 0.18f;
                    break;
                }
            case 38: { currentAngleRange = startAngleRange * 4f; break; }
            case 40: { currentAngleRange = startAngleRange * 4f; movingCounter = 10; break; }
            case 41: { currentAngleRange = startAngleRange * 5f; movingCounter = 5; break; }
            case 43: { currentAngleRange = 0; movingCounter = 2; break; }
            case 1: { break; }
            case 10: { currentAngleRange = startAngleRange * 1.5f; break; }
            case 15: { currentAngleRange = startAngleRange * 3f; break; }
            case 19: { currentAngleRange = startAngleRange * 2f; break; }
            case 24: { break; }
            case 25: { movingCounter = 5; break; }
            case 27: { movingCounter = 2; break; }
            case 28: { movingCounter = 2; break; }
            case 37: {
                    currentAngleRange = 0;
                    startPlatformSpeed = 0.5f;
                    minPlatformSpeed = 0.18f;
                    movingCounter = 2;
                    break;
                }
            case 47: {
                    startPlatformSpeed = 0.5f;
                    minPlatformSpeed = 0.18f;
                    movingCounter = 2;
                    break;
                }
            default: { break; }
        }

        // Star countdown 20 to 34, spot countdown 5 to 14.
        currentShooterInterval = shooterCounter;
        starCounter = 20 + UnityEngine.Random.Range(0, 15);
        spotCounter = 5 + UnityEngine.Random.Range(0, 10);

        // Speed is copied from startPlatformSpeed only after the switch, so challenge overrides of
        // the start value take effect this round.
        currentPlatformSpeed = startPlatformSpeed;
        platformSpeedCounter = platformSpeedCount;

        // Tubes are laid first, then the first platform at firstPlatZPos, then
        // initialPlatformCount - 1 more, each chained 1.3 separations behind the previous one.
        for (int i = 0; i < tubeCount; i++)
        {
            SpawnNextTube();
        }

        SpawnPlatform("p_reg", firstPlatZPos);

        for (int i = 1; i < initialPlatformCount; i++)
        {
           SpawnNextPlatform();
        }

        player._Restart();
        // The player's jump duration must match the reset speed before the round starts.
        player.SetJumpDuration(currentPlatformSpeed);
        SetPoleRotation(0);

        deltaRotation = Vector3.zero;

        bool didUnlockAnyBall = false;

        // Unlocks are checked only on restarts that are not level starts. When an unlock is shown,
        // or when cameFromLevel is set, input is not enabled here.
        if (!withLevel)
        {
            didUnlockAnyBall = CheckForUnlock(cameFromLevel);
        }

        roundActive = false;
        revivedOnce = false;

        if (!didUnlockAnyBall && !cameFromLevel)
            StartCoroutine(WaitThenEnableInput());
    }

    /// <summary>
    /// StartCoroutine runs ShowUnlockBall synchronously up to its first yield, so the ball is
    /// marked complete before the entry inserted at the front is removed again, and the queue ends
    /// up as it was.
    /// </summary>
    public void UnlockNowAtIndex(int ballIndex)
    {
        indicesToUnlock.Insert(0, ballIndex);
        StartCoroutine(ShowUnlockBall(indicesToUnlock[0], true, false));
        indicesToUnlock.RemoveAt(0);
    }

    /// <summary>
    /// Queues every ball whose condition is newly met, shows only the front one, and returns
    /// whether anything was queued, including leftovers from earlier calls.
    /// </summary>
    public bool CheckForUnlock(bool cameFromLevel)
    {
        // Challenge thresholds fire only when crossed since the last check. For example, a
        // snapshot of 5 and a current value of 6 queues ball 12, while 6 to 7 queues nothing.
        if (appController.leveledChallengeNumber > lastChallengeCount)
        {
            if (lastChallengeCount < 6 && appController.leveledChallengeNumber >= 6)
                indicesToUnlock.Add(12);

            if (lastChallengeCount < 26 && appController.leveledChallengeNumber >= 26)
                indicesToUnlock.Add(13);

            if (lastChallengeCount < 51 && appController.leveledChallengeNumber >= 51)
                indicesToUnlock.Add(14);
        }

        // For example, a previous best of 400 and a new best of 1200 queue balls 6 and 7. Only 6
        // is shown now; 7 stays queued and is shown on a later call.
        if (appController.bestScore > lastHighScore)
        {
            if (lastHighScore < 500 && appController.bestScore >= 500)
                indicesToUnlock.Add(6);

            if (lastHighScore < 1000 && appController.bestScore >= 1000)
                indicesToUnlock.Add(7);

            if (lastHighScore < 5000 && appController.bestScore >= 5000)
                indicesToUnlock.Add(8);
        }

        // Streak, revive and games-played unlocks are checked against ballCompletions, so they are
        // queued again on each call until shown; showing one drops its queued copies.
        if (appController.daysInARow >= 2 && !appController.ballCompletions[9])
            indicesToUnlock.Add(9);

        if (appController.daysInARow >= 5 && !appController.ballCompletions[10])
            indicesToUnlock.Add(10);

        if (appController.daysInARow >= 10 && !appController.ballCompletions[11])
            indicesToUnlock.Add(11);

        if (appController.lifetimeTotalRevivesUsed >= 5 && !appController.ballCompletions[15])
            indicesToUnlock.Add(15);

        if (appController.lifetimeTotalRevivesUsed >= 10 && !appController.ballCompletions[16])
            indicesToUnlock.Add(16);

        if (appController.lifetimeTotalRevivesUsed >= 25 && !appController.ballCompletions[17])
            indicesToUnlock.Add(17);

        if (appController.lifetimeTotalGamesPlayed >= 3 && !appController.ballCompletions[2])
            indicesToUnlock.Add(2);

        if (appController.lifetimeTotalGamesPlayed >= 50 && !appController.ballCompletions[3])
            indicesToUnlock.Add(3);

        if (appController.lifetimeTotalGamesPlayed >= 250 && !appController.ballCompletions[4])
            indicesToUnlock.Add(4);

        if (appController.lifetimeTotalGamesPlayed >= 500 && !appController.ballCompletions[5])
            indicesToUnlock.Add(5);

        // Leftover entries make this true even when no new condition was met on this call.
        bool unlockAvailable = indicesToUnlock.Count > 0;

        if (unlockAvailable)
        {
            StartCoroutine(ShowUnlockBall(indicesToUnlock[0], false, cameFromLevel));
            // ShowUnlockBall has already marked the shown index complete by this point, so every
            // queued copy of it is dropped, while other pending balls stay.
            indicesToUnlock.RemoveAll(index => appController.ballCompletions[index]);
        }
        
        // Updating the snapshots after queuing keeps threshold unlocks from being queued twice.
        lastChallengeCount = appController.leveledChallengeNumber;
        lastHighScore = appController.bestScore;

        return unlockAvailable;
    }

    /// <summary>
    /// Marks the ball complete and saves it, then hides the pole and player and presents the unlock
    /// view. The code before the first yield runs inside the caller's StartCoroutine, and the rest
    /// runs 0.1 s later.
    /// </summary>
    private IEnumerator ShowUnlockBall(int index, bool instant, bool cameFromLevel)
    {
        appController.ballCompletions[index] = true;
        appController.SaveBallCompletions(index);

        if (cameFromLevel)
            shouldRelayerAfterEquip = true;
        else
            shouldRelayerAfterEquip = false;

        shopController.UpdateAll();

        currentUnlockingIndex = index;

        poleRotator.gameObject.SetActive(false);
        player.gameObject.SetActive(false);

        menuController.ShowUnlockBall();

        // text
        unlockText.transform.parent.gameObject.SetActive(true);
        unlockText.gameObject.GetComponent<Animation>().Play("3d-text-pop");

        yield return new WaitForSeconds(.1f);

        // balls
        int ballCount = 18;
        // unlockViewBalls needs at least 18 entries; only the entry matching the unlocked index is
        // left active.
        for (int i = 0; i < ballCount; i++)
        {
            bool activeBall = i == index;
            unlockViewBalls[i].SetActive(activeBall);
        }

        unlockViewBalls[0].transform.parent.gameObject.GetComponent<Animation>().Play("view-ball-pop");

        for (int i = 0; i < unlockViewParticles.Length; i++)
        {
            unlockViewParticles[i].Play();
        }

        PlaySound(clipPlayer, unlockSound);
    }

    /// <summary>
    /// Undoes ShowUnlockBall's view: it re-enables shop and challenge interaction, hides all 18
    /// preview balls and the text, and brings back the pole and player.
    /// </summary>
    public void HideUnlockBall()
    {
        shopController.SetInteractable(true);
        shopController.SetOut(false);
        
        challengesController.SetInteractable(true);
        challengesController.SetOut(false);

        int ballCount = 18;
        for (int i = 0; i < ballCount; i++)
        {
            unlockViewBalls[i].SetActive(false);
        }

        unlockText.transform.parent.gameObject.SetActive(false);

        poleRotator.gameObject.SetActive(true);
        player.gameObject.SetActive(true);
    }

    public void RestartWithLevel(int levelIndex, bool challengeRestart)
    {
        StartCoroutine(_RestartWithLevel(levelIndex, challengeRestart));
    }

    /// <summary>
    /// A non-challenge restart first plays the frost effect and waits 0.3 s. Theme = levelIndex /
    /// 3, clamped to 15; for example, level 7 uses theme 2, and level 50 would be 16 and is clamped
    /// to 15.
    /// </summary>
    IEnumerator _RestartWithLevel(int levelIndex, bool challengeRestart)
    {
        if (!challengeRestart)
        {
            menuController.StartFrostToLevel();

            yield return new WaitForSeconds(0.3f);
        }
        StartCoroutine(challengesController.AfterStartButton(challengeRestart));
        
        menuController.FrostToLevel();

        int themeIndex = levelIndex / 3;
        if (themeIndex > 15)
            themeIndex = 15;

        string orderString = challengeOrderStrings[themeIndex];
        _Restart(true, orderString, false, false, false);
    }

    /// <summary>
    /// Refuses while a round is already running or a challenge is active; StartLevelRound skips
    /// these checks.
    /// </summary>
    public bool TryStartRound()
    {
        if (!roundActive && !challengesController.GetChallengeActive())
        {
            StartRound();
            return true;
        }

        return false;
    }

    public void StartLevelRound()
    {
        StartRound();
    }

    /// <summary>
    /// Starts the menu's start-button delay with the same duration, so the button and the input
    /// come back together.
    /// </summary>
    public IEnumerator WaitThenEnableInput(float t = 0.5f)
    {
        StartCoroutine(menuController.WaitThenEnableStartButton(t));
        yield return new WaitForSeconds(t);
        SetInputEnabled(true);
    }

    /// <summary>
    /// Pauses the run for the shop: the pole is hidden, the player paused and input turned off
    /// until Show is called.
    /// </summary>
    public void HideForShop()
    {
        poleRotator.gameObject.SetActive(false);
        player.Pause();
        shopActive = true;
        SetInputEnabled(false);
    }

    /// <summary>
    /// An index of -1 keeps the current ball; any other index switches the player's ball before
    /// resuming.
    /// </summary>
    public void Show(int ballIndex)
    {
        if (ballIndex != -1)
            player.SwitchBall(ballIndex);

        player.Resume();
        poleRotator.gameObject.SetActive(true);
        shopActive = false;
        SetInputEnabled(true);
    }

    public void GetMaterialValuesForBall(int ballIndex, ref float metallic, ref float smoothness)
    {
        player.GetMaterialValuesForBall(ballIndex, ref metallic, ref smoothness);
    }

    /// <summary>
    /// Input is read first so this frame's rotation applies. Platforms update every frame
    /// regardless of round state. Tubes scroll only while the round is active, not frozen, and,
    /// during the tutorial, only while tutorialMoving is set.
    /// </summary>
    public void _Update()
    {
        if (inputEnabled)
        {
            CheckInput();
        }

        for (int i = 0, count = spawnedPlatforms.Count; i < count; i++)
        {
            if (spawnedPlatforms[i] != null)
                spawnedPlatforms[i]._Update();
        }

        // && binds tighter than ||, so this is true outside the tutorial, or inside it while
        // tutorialMoving is set.
        bool shouldUpdate = tutorialActive && tutorialMoving || !tutorialActive;

        if (roundActive && !gameplayFrozen && shouldUpdate)
        {
            isGamePlay = true;

            Vector3 pos;
            for (int i = 0, len = spawnedTubes.Count; i < len; i++)
            {
                if (i < spawnedTubes.Count && spawnedTubes[i] != null)
                {
                    pos = spawnedTubes[i].transform.localPosition;
                    // tubeSpeed is applied per call, not scaled by Time.deltaTime.
                    pos.z -= tubeSpeed;
                    spawnedTubes[i].transform.localPosition = pos;

                    // Tubes are children of poleRotator, so this resets their world rotation each
                    // frame to keep them from turning with the pole.
                    spawnedTubes[i].transform.rotation = Quaternion.identity;
                }
            }

            // Scans from the front and stops at the first tube still in range, which relies on the
            // list being in z order.
            float tubeDestroyZThreshold = -30;
            for (int i = 0; i < spawnedTubes.Count; i++)
            {
                if (spawnedTubes[i].transform.position.z < tubeDestroyZThreshold)
                    tubesToRemove.Add(spawnedTubes[i]);
                else
                    break;
            }

            int tubeRemoveCount = tubesToRemove.Count;
            // Same front-of-list removal as for platforms: the tubes collected by the threshold
            // scan are recycled and taken out of the list.
            for (int i = 0; i < tubeRemoveCount; i++)
            {
                tubesToRemove[i].Recycle();
                spawnedTubes.Remove(tubesToRemove[i]);
            }

            tubesToRemove.Clear();
            // One new tube is appended behind the last for each one removed, so the tube count
            // stays as spawned in _Restart.
            for (int i = 0; i < tubeRemoveCount; i++)
            {
                SpawnNextTube();
            }
        }
        else
        {
            isGamePlay = false;
        }

    }

    public void OnFingerEnabled(bool value)
    {
        fingerTransform.gameObject.SetActive(value);
    }

    public void OnFingerHeight(float height)
    {
    }

    /// <summary>
    /// When the background sprite is shown, the mesh of every current tube is hidden, and the
    /// reverse when it is turned off.
    /// </summary>
    public void OnBackgroundEnabled(bool value)
    {
        backgroundSprite.gameObject.SetActive(value);
        for (int i = 0; i < spawnedTubes.Count; i++)
        {
            spawnedTubes[i].GetComponentInChildren<MeshRenderer>().enabled = !value;
        }
        bgEnabled = value;
    }

    /// <summary>
    /// Takes the URL from the input field and loads it as the background sprite.
    /// </summary>
    public void LoadBackground()
    {
        string url = backgroundInput.text;

        StartCoroutine(RetrieveBackground(url));
    }

    /// <summary>
    /// LoadImageIntoTexture replaces the texture's size and contents with the downloaded image, so
    /// the sprite rect is read from the texture after loading, with its pivot at the centre.
    /// </summary>
    IEnumerator RetrieveBackground(string url)
    {
        Texture2D tex = new Texture2D(2048, 2048, TextureFormat.RGBA32, false);

        using (WWW www = new WWW(url))
        {
            yield return www;
            www.LoadImageIntoTexture(tex);
            backgroundSprite.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one * 0.5f);
        }
    }

    public bool GetInputEnabled()
    {
        return inputEnabled;
    }

    public void SetInputEnabled(bool value)
    {
        inputEnabled = value;
    }

    /// <summary>
    /// Each of these save helpers waits 3 s before writing its value.
    /// </summary>
    IEnumerator WaitThenSaveLifetimeTotalGamesPlayed()
    {
        yield return new WaitForSeconds(3f);
        appController.SaveLifetimeTotalGamesPlayed();
    }
    public IEnumerator WaitThenSaveChallengeCompletions()
    {
        yield return new WaitForSeconds(3f);
        appController.SaveChallengeCompletions();
    }
    IEnumerator WaitThenSaveBestScore()
    {
        yield return new WaitForSeconds(3f);
        appController.SaveBestScore();
    }

    /// <summary>
    /// Runs the finish sequence. It zeroes statistics, stops input and clears touch and coast state
    /// so the next drag starts fresh, then plays the finishing effects. The revive and finish
    /// panels appear about 0.95 s in.
    /// </summary>
    public IEnumerator FinishChallenge(int levelIndex)
    {
        if (appController.gdprOptIn)
        {
            // Reports the challenge number minus one as the completed progression.
            GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "game", (appController.leveledChallengeNumber-1).ToString());
        }
        
        platformCount = 0;
        dotCount = 0;
        dotHitCount = 0;
        shooterCount = 0;
        shooterHitCount = 0;
        movingCount = 0;
        lastType = 0;
        missedType = 0;

        SetInputEnabled(false);
        oldTouchNull = true;
        oldTouchPosition = Vector2.zero;
        rotationVelocity = 0;
        roundActive = false;

        // With leveling, UpdateBest has already counted this game.
        if (!appController.LEVELING_ENABLED)
            appController.lifetimeTotalGamesPlayed++;
        StartCoroutine(WaitThenSaveLifetimeTotalGamesPlayed());

        if (appController.vibrationEnabled) { Native.HapticFeedback(2); }

        // The spin and checker particles are placed on the platform the player last landed on.
        StartCoroutine(player.GetLastPlatform().SpinFinish());

        for (int i = 0; i < checkerParticles.Length; i++)
        {
            checkerParticles[i].gameObject.transform.position = player.GetLastPlatform().gameObject.transform.position;
            checkerParticles[i].Play();
        }

        StartCoroutine(player.FlipInPlace());
        // WaitForSeconds(0) still waits a frame, so the sound starts one frame after the flip.
        yield return new WaitForSeconds(0f);

        PlaySound(clipPlayer, levelSound);
        yield return new WaitForSeconds(0.4f);

        player.Confetti();
        yield return new WaitForSeconds(0.1f);

        yield return new WaitForSeconds(0.45f);

        menuController.ShowEmptyRevive();

        menuController.ShowFinishChallenge();
        yield return new WaitForSeconds(0.7f);
    }
    
    /// <summary>
    /// Does nothing outside challenge number 0, so calling it on every death only has an effect
    /// during the tutorial.
    /// </summary>
    public void EndTutorial(bool restart)
    {
        if (appController.leveledChallengeNumber == 0)
            StartCoroutine(_EndTutorial(restart));
    }

    /// <summary>
    /// On restart it waits, one frame at a time, until tutorialMoving clears. It then marks
    /// challenge number 1, saves it, closes the tutorial UI and makes the start button clickable
    /// 0.1 s later.
    /// </summary>
    IEnumerator _EndTutorial(bool restart)
    {
        if (restart)
        {
            while (tutorialMoving)
            {
                yield return null;
            }
            player.StopBounce();
        }

        tutorialActive = false;
        appController.leveledChallengeNumber = 1;
        appController.SaveLeveledChallengeNumber();

        menuController.OnEndTutorial();
        HideTutorialAnim();

        if (restart)
            appController.OnRestart();

        if (restart)
            menuController.EndTutorialFrost();

        yield return new WaitForSeconds(0.1f);

        menuController.startButtonClickable = true;
    }

    /// <summary>
    /// Handles a death. It counts the death outside the tutorial, stops input and rotation, saves
    /// best score and coins, then after 0.3 s either ends the round or offers a revive.
    /// </summary>
    public IEnumerator OnPlayerDeath()
    {
        if (appController.gdprOptIn)
        {
            GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Fail, "game", appController.leveledChallengeNumber.ToString());
        }

        if (appController.leveledChallengeNumber != 0)
        {
            appController.gamesPlayedThisSession++;
            appController.totalDeathCount++;
        }
        // Must be read before EndTutorial. With restart false, _EndTutorial sets the challenge
        // number to 1 before its first yield, and that part runs inside this call.
        bool wasTutorial = appController.leveledChallengeNumber == 0;

        EndTutorial(false);
        cameraRig.Shake();

        if (appController.vibrationEnabled) { Native.HapticFeedback(2); }

        SetInputEnabled(false);
        oldTouchNull = true;
        oldTouchPosition = Vector2.zero;
        rotationVelocity = 0;
        roundActive = false;
        OnEndTouch();

        // UpdateBest also counts the game and saves coins, so this runs on every death.
        bool hasNewBest = UpdateBest();
        lostPreviousRound = true;

        yield return new WaitForSeconds(0.3f);

        // Outside a challenge, a run with no more than revivePlatfromThreshHold landings is too
        // short to offer a revive.
        bool belowScoreThreshold;
        if (!challengesController.GetChallengeActive())
            belowScoreThreshold = platformCount <= appController.revivePlatfromThreshHold;
        else
            belowScoreThreshold = false;
        // The round ends without a revive if one was already used, the run was too short, or no
        // rewarded video is available; the tutorial always ends this way.
        bool immediateEnd = revivedOnce || belowScoreThreshold || !AdController.Instance.isRewardedVideoAvailable();
        if (immediateEnd || wasTutorial)
        {
            yield return new WaitForSeconds(0.1f);
            menuController.ImmediateEndRound();
        }
        else
        {
            menuController.ShowRevive(hasNewBest, revivedOnce);
        }
    }

    public void OnStar()
    {
        appController.coinCount++;
        menuController.UpdateStarText();
    }
    public void OnShooter()
    {
        shooterHitCount++;
    }



    /// <summary>
    /// Counts a spot hit and, below the height cap of 8, grows every platform one height step. The
    /// index itself is raised by IncrementProgressionIndex.
    /// </summary>
    public void OnSpot(bool hadSpot, bool wasMoving, bool hadShooter)
    {
        dotHitCount += 1;
        if (platformHeightIndex < 8)
        {
            StartCoroutine(GrowAllPlatforms());
        }

        if (appController.vibrationEnabled) { Native.HapticFeedback(4); }
    }

    /// <summary>
    /// Animates all platforms from the current height step to the next, overshooting by 20% over
    /// 0.2 s and then settling over 0.1 s. For example, at index 2 it goes 0.25 to 0.36, then back
    /// to 0.30.
    /// </summary>
    IEnumerator GrowAllPlatforms()
    {
        float initialScale = .15f;
        float scaleDelta = .05f;

        float startScale = initialScale + platformHeightIndex * scaleDelta;
        float stopScale = initialScale + (platformHeightIndex + 1) * scaleDelta;
        float overshoot = 1.2f;

        float dur = 0.2f;
        float time = 0;

        while (time < dur)
        {
            time += Time.deltaTime;
            float perc = Tools.Juice(time / dur, Tools.Flavor.COS);

            float lerpScale = Mathf.Lerp(startScale, stopScale * overshoot, perc);

            int platCount = spawnedPlatforms.Count;
            for (int i = 0; i < platCount; i++)
            {

                spawnedPlatforms[i].SetVerticalScale(lerpScale);
            }

            yield return new WaitForEndOfFrame();
        }

        dur = 0.1f;
        time = 0;

        while (time < dur)
        {
            time += Time.deltaTime;
            float perc = Tools.Juice(time / dur, Tools.Flavor.SIN);

            float lerpScale = Mathf.Lerp(stopScale * overshoot, stopScale, perc);

            int platCount = spawnedPlatforms.Count;
            for (int i = 0; i < platCount; i++)
            {

                spawnedPlatforms[i].SetVerticalScale(lerpScale);
            }

            yield return new WaitForEndOfFrame();
        }

    }

    /// <summary>
    /// Animates all platforms back to base height over 0.3 s. The index is zeroed immediately, so
    /// platforms spawned during the animation already use base height.
    /// </summary>
    IEnumerator ShrinkAllPlatforms()
    {
        float initialScale = .15f;
        float scaleDelta = .05f;

        float startScale = initialScale + platformHeightIndex * scaleDelta;
        float stopScale = initialScale;

        platformHeightIndex = 0;

        float dur = 0.3f;
        float time = 0;

        while (time < dur)
        {
            time += Time.deltaTime;
            float perc = Tools.Juice(time / dur, Tools.Flavor.SMOOTH);

            float lerpScale = Mathf.Lerp(startScale, stopScale, perc);

            int platCount = spawnedPlatforms.Count;
            for (int i = 0; i < platCount; i++)
            {

                spawnedPlatforms[i].SetVerticalScale(lerpScale);
            }

            yield return new WaitForEndOfFrame();
        }

        // The eased loop can stop just short of the target, so every platform is set to the exact
        // base height at the end.
        int platCount2 = spawnedPlatforms.Count;
        for (int i = 0; i < platCount2; i++)
        {

            spawnedPlatforms[i].SetVerticalScale(stopScale);
        }
    }

    /// <summary>
    /// Encodes a platform as 0 to 5: static plain 0, spot 1, shooter 2; a moving platform adds 3
    /// (3, 4, 5). A spot takes precedence over a shooter.
    /// </summary>
    long GetPlatformType(bool hadSpot, bool wasMoving, bool hadShooter)
    {
        long type = 0;
        if (!wasMoving)
        {
            type = 0;
            if (hadSpot)
            {
                type = 1;
            }

            else if (hadShooter)
            {
                type = 2;
            }

        }
        else
        {
            type = 3;
            if (hadSpot)
            {
                type = 4;
            }

            else if (hadShooter)
            {
                type = 5;
            }
        }

        return type;
    }

    /// <summary>
    /// Updates the landing statistics, then every platformSpeedCount landings shortens the jump
    /// duration. For example, with a count of 10 and a delta of 0.01, a speed of 0.25 becomes 0.24
    /// on the tenth landing, never going below minPlatformSpeed.
    /// </summary>
    void CompletedPlatform(bool hadSpot, bool wasMoving, bool hadShooter)
    {

        platformCount++;
        if (hadSpot)
        {
            dotCount++;
        }
        if (wasMoving)
        {
            movingCount++;
        }

        if (hadShooter)
        {
            shooterCount++;
        }

        lastType = GetPlatformType(hadSpot, wasMoving, hadShooter);

        platformSpeedCounter--;
        if (platformSpeedCounter == 0)
        {
            currentPlatformSpeed -= platformSpeedDelta;
            if (currentPlatformSpeed < minPlatformSpeed)
            {
                currentPlatformSpeed = minPlatformSpeed;
            }

            player.SetJumpDuration(currentPlatformSpeed);
            platformSpeedCounter = platformSpeedCount;
        }

        // Sends the landing count and current speed to the progress display.
        menuController.SetProgressPerc((int)platformCount, currentPlatformSpeed);
    }

    public void OnLandedOnPlatform(bool hadSpot, bool wasMoving, bool hadShooter)
    {
        if (appController.vibrationEnabled) { Native.HapticFeedback(1); }
        if(appController.leveledChallengeNumber == 0)
        {
            tutorialPlatformsHit += 1;
        }
        CompletedPlatform(hadSpot, wasMoving, hadShooter);
    }

    /// <summary>
    /// Adds delta to the score, picks the challenge goal and the counter that measures it, updates
    /// the score display, and finishes the challenge when the goal is met. Returns true only on the
    /// call that finishes. The tutorial ignores scoring.
    /// </summary>
    public bool AddToScore(int delta)
    {
        if (tutorialActive)
            return false;
        score += delta;

        bool isNewBest = score > appController.bestScore;
        int challengeIndex = challengesController.GetCurrentLevel();

        int maxScore = -1;
        int scoreToDisplay = score;
        bool displayCombo = false;
        bool hasBeenIncremented = false;

        // With leveling and value -1, the goal is DefaultLCount and progress is measured by
        // landings.
        if (appController.LEVELING_ENABLED)
        {
            if (challengeIndex == -1)
            {
                maxScore = appController.DefaultLCount;
                scoreToDisplay = (int)platformCount;
                hasBeenIncremented = true;
            }
        }
        // Goal per challenge; any value not listed keeps -1, meaning no goal, and then nothing is
        // ever finished here.
        switch (challengeIndex)
        {
            case 2: { maxScore = 50; break; }
            case 3: { maxScore = 10; break; }
            case 5: { maxScore = 15; break; }
            case 6: { maxScore = 18; break; }
            case 7: { maxScore = 100; break; }
            case 11: { maxScore = 150; break; }
            case 13: { maxScore = 100; break; }
            case 14: { maxScore = 15; break; }
            case 16: { maxScore = 200; break; }
            case 21: { maxScore = 50; break; }
            case 29: { maxScore = 300; break; }
            case 31: { maxScore = 20; break; }
            case 32: { maxScore = 100; break; }
            case 35: { maxScore = 20; break; }
            case 36: { maxScore = 10; break; }
            case 42: { maxScore = 100; break; }
            case 44: { maxScore = 300; break; }
            case 46: { maxScore = 400; break; }
            case 49: { maxScore = 500; break; }
            case 4: { maxScore = 2; break; }
            case 8: { maxScore = 4; break; }
            case 22: { maxScore = 8; break; }
            case 30: { maxScore = 4; break; }
            case 34: { maxScore = 4; break; }
            case 39: { maxScore = 4; break; }
            case 45: { maxScore = 6; break; }
            case 48: { maxScore = 8; break; }
            case 0: { maxScore = 10; break; }
            case 9: { maxScore = 40; break; }
            case 12: { maxScore = 60; break; }
            case 17: { maxScore = 20; break; }
            case 18: { maxScore = 50; break; }
            case 20: { maxScore = 45; break; }
            case 23: { maxScore = 60; break; }
            case 26: { maxScore = 50; break; }
            case 33: { maxScore = 40; break; }
            case 38: { maxScore = 50; break; }
            case 40: { maxScore = 50; break; }
            case 41: { maxScore = 50; break; }
            case 43: { maxScore = 51; break; }
            case 1: { maxScore = 5; break; }
            case 10: { maxScore = 15; break; }
            case 15: { maxScore = 15; break; }
            case 19: { maxScore = 20; break; }
            case 24: { maxScore = 25; break; }
            case 25: { maxScore = 30; break; }
            case 27: { maxScore = 7; break; }
            case 28: { maxScore = 30; break; }
            case 37: { maxScore = 25; break; }
            case 47: { maxScore = 10; break; }
            
            default:
                {
                    break;
                }
        }

        // Chooses the counter that measures progress: raw score, spot hits, shooter hits (also
        // shown as a combo), or landings. For landing-counted goals hasBeenIncremented makes the
        // goal check immediate.
        switch (challengeIndex)
        {
            case 2:
            case 7:
            case 11:
            case 13:
            case 16:
            case 21:
            case 29:
            case 32:
            case 42:
            case 44:
            case 46:
            case 49:
                {
                    scoreToDisplay = score;
                    break;
                }
            case 3:
            case 5:
            case 6:
            case 14:
            case 31:
            case 35:
            case 36:
                {
                    scoreToDisplay = (int)dotHitCount;
                    break;
                }
            case 4:
            case 8:
            case 22:
            case 30:
            case 34:
            case 39:
            case 45:
            case 48:
                {
                    scoreToDisplay = (int)shooterHitCount;
                    displayCombo = true;
                    break;
                }
            case 0:
            case 9:
            case 12:
            case 17:
            case 18:
            case 20:
            case 23:
            case 26:
            case 33:
            case 38:
            case 40:
            case 41:
            case 43:
            case 1:
            case 10:
            case 15:
            case 19:
            case 24:
            case 25:
            case 27:
            case 28:
            case 37:
            case 47:
                {
                    scoreToDisplay = (int)platformCount;
                    hasBeenIncremented = true;
                    break;
                }
            default:
                {
                    break;
                }
        }

        if (challengesController.GetChallengeActive())
        {
            completionPercentage = (int)((float)scoreToDisplay / maxScore);
        }
        int currentComboStreakCount = displayCombo ? (int)shooterHitCount : -1;
        // The display is clamped to the goal except for value -1, and leveling always shows the
        // raw score.
        int scoreToSet = challengeIndex == -1 ? scoreToDisplay : Mathf.Min(scoreToDisplay, maxScore);

        if (appController.LEVELING_ENABLED)
        {
            scoreToSet = score;
        }

        menuController.UpdateScore(scoreToSet, isNewBest, currentComboStreakCount);

        // Landing-counted goals finish on the call that reaches them. Other goals use the
        // completed flag set by an earlier call, so with goal 10 dots, the call after the tenth
        // spot hit finishes the challenge.
        bool isScoreMax = hasBeenIncremented ? scoreToDisplay >= maxScore : completed;

        if (maxScore != -1 && isScoreMax)
        {

            challengesController.FinishChallenge();
            appController.totalDeathCount++;

            if (appController.LEVELING_ENABLED)
            {
                UpdateBest(true);
            }

            lostPreviousRound = false;
            StartCoroutine(FinishChallenge(challengeIndex));

            challengesController.UpdatePanel();

            return true;
        }
        if (scoreToDisplay >= maxScore)
            completed = true;

        return false;
    }

    /// <summary>
    /// Removes a platform that reached the death zone and returns it to the pool.
    /// </summary>
    public void OnDeathZoneDestroyPlatform(PlatformController pc)
    {
        pc._Recycle();
        spawnedPlatforms.Remove(pc);
    }

    public void PanUp()
    {
        cameraRig.PanUp();
    }

    public void PanDown()
    {
        cameraRig.PanDown();
    }

    /// <summary>
    /// Grows with consecutive progression. For example, after three increments each score is worth
    /// 4, and after a reset 1 again.
    /// </summary>
    public int GetScoreDelta()
    {
        return platformProgressionIndex + 1;
    }

    /// <summary>
    /// The height index follows the progression index but stops at 8, which matches the 0.55 height
    /// cap.
    /// </summary>
    public void IncrementProgressionIndex()
    {
        platformProgressionIndex += 1;
        platformHeightIndex += 1;

        if (platformHeightIndex > 8)
        {
            platformHeightIndex = 8;
        }
    }

    /// <summary>
    /// Only the progression index is zeroed here; ShrinkAllPlatforms zeroes the height index when
    /// it starts.
    /// </summary>
    public void ResetProgressionIndex()
    {
        platformProgressionIndex = 0;

        StartCoroutine(ShrinkAllPlatforms());
    }

    /// <summary>
    /// Sets pitch even when sound is off. An index of 0 or below gives pitch 1; for example, a step
    /// of 0.05 and index 4 give 1.2.
    /// </summary>
    public void PlaySound(AudioSource source, AudioClip clip, int pitchIndex = 0, bool shouldVibrate = false)
    {
        if (pitchIndex > 0)
        {
            source.pitch = 1 + pitchIndex * platformPitchStep;
        }
        else
        {
            source.pitch = 1;
        }

        if (appController.soundEnabled) { source.PlayOneShot(clip); }
    }

    /// <summary>
    /// Starting platform scale by challenge number: below 11 it is 2.6, 11 to 30 it is 2.3, and 31
    /// or more it is 2.0.
    /// </summary>
    float startPlatformScale
    {
        get
        {
            if(appController.leveledChallengeNumber >= 31)
                return 2.0f;
            else
            {
                if (appController.leveledChallengeNumber >= 11 && appController.leveledChallengeNumber < 31)
                    return 2.3f;
            }
            return 2.6f;
        }
    }

    /// <summary>
    /// Shrink step per platformScaleDownCount spawns: 0.01 below 11, 0.03 for 11 to 30, 0.05 from
    /// 31.
    /// </summary>
    float platformScaleDelta
    {
        get
        {
            if (appController.leveledChallengeNumber >= 31)
                return 0.05f;
            else
            {
                if (appController.leveledChallengeNumber >= 11 && appController.leveledChallengeNumber < 31)
                    return 0.03f;
            }
            return 0.01f;
        }
    }

    /// <summary>
    /// Angle-range growth per step, interpolated within bands. For example, number 5 gives lerp(5,
    /// 7, 0.5) = 6, and number 31 falls in the 11 to 31 band at 5. Numbers 0 and above 50 get 7.
    /// Mathf.Lerp clamps its t.
    /// </summary>
    float angleRangeDelta
    {
        get
        {
            if (appController.leveledChallengeNumber == 1)
                return 5;
            else if (appController.leveledChallengeNumber > 1 && appController.leveledChallengeNumber <= 10)
            {
                float ch1Dif = 5f;
                float ch5Dif = 7;
                float range = Mathf.Lerp(ch1Dif, ch5Dif, appController.leveledChallengeNumber / 10f);

                return range;
            }
            else if (appController.leveledChallengeNumber > 10 && appController.leveledChallengeNumber <= 31)
            {
                float ch1Dif = 4;
                float ch5Dif = 5;
                float range = Mathf.Lerp(ch1Dif, ch5Dif, (appController.leveledChallengeNumber - 10) / 21f);

                return range;
            }
            else if (appController.leveledChallengeNumber > 31 && appController.leveledChallengeNumber <= 50)
            {
                float ch1Dif = 3f;
                float ch5Dif = 4f;
                float range = Mathf.Lerp(ch1Dif, ch5Dif, (appController.leveledChallengeNumber - 31) / 19f);

                return range;
            }
            else
            {
                return 7;
            }
        }
    }

    /// <summary>
    /// Starting angle window by challenge number, banded like angleRangeDelta. For example, number
    /// 4 gives lerp(15, 25, 0.4) = 19; 0 and above 50 give 23.
    /// </summary>
    float startAngleRange
    {
        get
        {
            if (appController.leveledChallengeNumber == 1)
                return 15;
            else if (appController.leveledChallengeNumber > 1 && appController.leveledChallengeNumber <= 10)
            {
                float ch1Dif = 15f;
                float ch5Dif = 25;
                float range = Mathf.Lerp(ch1Dif, ch5Dif, appController.leveledChallengeNumber / 10f);

                return range;
            }
            else if (appController.leveledChallengeNumber > 10 && appController.leveledChallengeNumber <= 31)
            {
                float ch1Dif = 25;
                float ch5Dif = 30;
                float range = Mathf.Lerp(ch1Dif, ch5Dif, (appController.leveledChallengeNumber - 10) / 21f);

                return range;
            }
            else if (appController.leveledChallengeNumber > 31 && appController.leveledChallengeNumber <= 50)
            {
                float ch1Dif = 20f;
                float ch5Dif = 23f;
                float range = Mathf.Lerp(ch1Dif, ch5Dif, (appController.leveledChallengeNumber - 31) / 19f);

                return range;
            }
            else
            {
                return 23;
            }
        }
    }
    #endregion

    #region Game Logic
    /// <summary>
    /// One-time setup. It starts the checker particles, takes the unlock snapshots, builds the
    /// prefab dictionary with a pool of 10 per prefab and 20 balls, and creates the lists.
    /// </summary>
    void _Start()
    {
        for (int i = 0; i < checkerParticles.Length; i++)
        {
            checkerParticles[i].Play();
        }
        lastChallengeCount = appController.leveledChallengeNumber;
        lastHighScore = appController.bestScore;

        prefabs = new Dictionary<string, GameObject>();

        for (int i = 0, len = _prefabs.Length; i < len; i++)
        {
            prefabs.Add(_prefabs[i].name, _prefabs[i]);
        }

        foreach (KeyValuePair<string, GameObject> pair in prefabs)
        {
            GameObject prefab = pair.Value;
            prefab.CreatePool(10);
        }

        ballPrefab.CreatePool(20);

        spawnedPlatforms = new List<PlatformController>();
        platformsToRemove = new List<PlatformController>();

        spawnedTubes = new List<GameObject>();
        tubesToRemove = new List<GameObject>();

        started = true;
    }

    /// <summary>
    /// Puts the round into play: it starts tutorial movement if the tutorial is on, switches the
    /// menu to gameplay and restarts the bounce. Outside a challenge it clears firstRound, and it
    /// sends a start event only for challenge numbers above 0.
    /// </summary>
    void StartRound()
    {

        if (tutorialActive)
        {
            tutorialMoving = true;
        }

        menuController.StartGame();
        menuController.UpdateScore(score, false, -1);
        roundActive = true;
        player.StopBounce();
        player.StartBounce(true);

        if (!challengesController.GetChallengeActive())
        {
            appController.firstRound = false;
        }
        if (appController.gdprOptIn)
        {
            if (appController.leveledChallengeNumber > 0)
                GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, "game", appController.leveledChallengeNumber.ToString());
        }
        completionPercentage = 0;
    }

    /// <summary>
    /// Only the first touch is used. With no touch the pole coasts. A touch's first frame records
    /// the position and restarts the bounce, and later Moved frames turn the pole by the horizontal
    /// change. Rotation needs exactly one touch.
    /// </summary>
    void CheckInput()
    {
        fingerDown = Input.touchCount > 0;

        if (Input.touchCount == 0)
        {
            oldTouchPosition = Vector2.zero;
            oldTouchNull = true;

            OnRubber();
        }
        else if (Input.touchCount > 0)
        {
            Touch singleTouch = Input.touches[0];

            switch (singleTouch.phase)
            {
                case TouchPhase.Began:
                    rotationVelocity = 0;
                    break;

                case TouchPhase.Canceled:
                    OnEndTouch();
                    break;

                case TouchPhase.Ended:
                    OnEndTouch();
                    break;
            }

            if (Input.touchCount == 1)
            {
                if (oldTouchNull)
                {
                    oldTouchPosition = Input.GetTouch(0).position;
                    oldTouchNull = false;
                    OnBeginDrag(singleTouch.position);
                }
                else
                {
                    if (singleTouch.phase == TouchPhase.Moved)
                    {
                        Vector2 newTouchPosition = singleTouch.position;

                        // Dividing by negative screen width turns pixels into a signed fraction of
                        // the screen. For example, a 108 px rightward drag on a 1080 px screen
                        // gives -0.1.
                        float deltaX = (newTouchPosition.x - oldTouchPosition.x) / -Screen.width;

                        if (roundActive)
                            OnDrag(deltaX);

                        oldTouchPosition = newTouchPosition;
                        oldTouchNull = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// True when there is no previous touch sample, so the next touch starts a new drag instead of
    /// producing a jump in delta.
    /// </summary>
    bool oldTouchNull = true;

    void OnEndTouch()
    {
    }

    void OnBeginDrag(Vector2 fingerPos)
    {
        player.RestartBounce();
    }

    /// <summary>
    /// Converts screen fraction to degrees, flipped when controls are inverted. For example, -0.1
    /// with revolutionsToScreenWidths 1 gives -36 degrees, which RotateBy applies as +36 about z.
    /// </summary>
    void OnDrag(float deltaX)
    {
        deltaX *= appController.controlsInverted ? -1 : 1;
        float degrees = deltaX * (revolutionsToScreenWidths * 360);

        RotateBy(degrees);

        rotationVelocity = degrees;
    }

    /// <summary>
    /// Coasting. For example, with a dampening of 0.9 a velocity of 10 degrees turns 9, then 8.1,
    /// shrinking each frame.
    /// </summary>
    void OnRubber()
    {
        rotationVelocity *= rotationDampening;
        RotateBy(rotationVelocity);
    }

    /// <summary>
    /// Sets an absolute z angle, unlike RotateBy, which turns relative to the current angle.
    /// </summary>
    void SetPoleRotation(float rotationZ)
    {

        Vector3 rot = poleRotator.eulerAngles;
        rot.z = rotationZ;


        poleRotator.eulerAngles = rot;
    }
    /// <summary>
    /// Finds the platform after the one last landed on and plays the hint for the side it lies on
    /// (negative x uses hint 0), then opens tutorial rotation.
    /// </summary>
    public void TutPlayAnimToNextPlatform()
    {
        if (spawnedPlatforms.Contains(player.GetLastPlatform()) && spawnedPlatforms.Count > spawnedPlatforms.IndexOf(player.GetLastPlatform()) + 1)
        {
            PlatformController platform = spawnedPlatforms[spawnedPlatforms.IndexOf(player.GetLastPlatform()) + 1];
            GameObject pivot = platform.gameObject;
            if (pivot.transform.position.x < 0)
            {
                PlayTutorialAnim0();
            }
            else
            {
                PlayTutorialAnim1();
            }

        }
        tutorialAllowRotation = true;
    }
    /// <summary>
    /// Turns the pole by a clamped step. In the tutorial, turning is blocked until two platforms
    /// are hit and rotation is allowed, and it closes again once the next platform sits within 0.1
    /// units of x = 0.
    /// </summary>
    void RotateBy(float deltaX)
    {
        if (tutorialActive)
        {
            if (!tutorialAllowRotation)
            {
                return;
            }
            if (tutorialPlatformsHit < 2)
            {
                return;
            }
        }

        if (deltaX > maxRotationSpeedInDegrees)
        {
            deltaX = maxRotationSpeedInDegrees;
        }
        else if (deltaX < -maxRotationSpeedInDegrees)
        {
            deltaX = -maxRotationSpeedInDegrees;
        }

        // The sign flip is what turns a negative (rightward) drag into a positive z rotation.
        deltaRotation.z = -deltaX;
        poleRotator.Rotate(deltaRotation);
        if (tutorialActive)
        {
            if (spawnedPlatforms.Contains(player.GetLastPlatform()) && spawnedPlatforms.Count > spawnedPlatforms.IndexOf(player.GetLastPlatform()) + 1)
            {


                PlatformController platform = spawnedPlatforms[spawnedPlatforms.IndexOf(player.GetLastPlatform()) + 1];
                GameObject pivot = platform.gameObject;
                if (Mathf.Abs(pivot.transform.position.x) < 0.1f)
                {
                    tutorialAllowRotation = false;
                    tutorialGotCorrectInput = true;
                }
            }
        }
    }

    /// <summary>
    /// Eases one platform to a target angle over 0.5 s, starting index * 0.03 s later so the
    /// platforms move one after another, and snaps to the exact angle at the end.
    /// </summary>
    IEnumerator RotatePlatformTo(PlatformController pc, float stopAngle, int index)
    {
        float wait = 0.03f;
        yield return new WaitForSeconds(index * wait);

        float startAngle = pc.GetZRotation();
        float dur = 0.5f;
        float time = 0;

        while (time < dur)
        {
            time += Time.deltaTime;
            float perc = Tools.Juice(time / dur, Tools.Flavor.SMOOTH);
            float lerpAngle = Mathf.Lerp(startAngle, stopAngle, perc);
            pc.SetPosForAngle(lerpAngle);

            yield return new WaitForEndOfFrame();
        }

        pc.SetPosForAngle(stopAngle);
    }

    /// <summary>
    /// Resumes a lost round. Outside a challenge, platforms from the one last landed on are
    /// re-angled randomly in a chain from 270 and made static. In a challenge, the layout keeps its
    /// shape but is shifted so platform 0 sits at 270. Play resumes after 0.8 s.
    /// </summary>
    public IEnumerator Revive()
    {
        Debug.Log("Reviving...");

        revivedOnce = true;
        SetPoleRotation(0);

        lastPlatformAngle = 270;

        int firstIndex = spawnedPlatforms.IndexOf(player.GetLastPlatform());
        Debug.Log("first ind " + firstIndex);
        float angleRangeStart = 0;
        float angleOffset = 270;

        if (challengesController.GetChallengeActive())
        {
            PlatformController lastLeveledPlatform = spawnedPlatforms[0];
            // Offset that moves platform 0 to 270. For example, if it is at 300 the offset is 30,
            // and a platform at 320 is moved to 290 (plus 360).
            angleOffset = lastLeveledPlatform.GetAngle() - 270;

        }

        int platCount = spawnedPlatforms.Count;

        for (int i = firstIndex; i < platCount; i++)
        {
            if (!challengesController.GetChallengeActive())
            {
                // The window grows from 0 at the list start toward currentAngleRange at the end,
                // so the first re-angled platforms stay near 270.
                float angleRange = Mathf.Lerp(angleRangeStart, currentAngleRange, i / (float)platCount);

                float angle = -angleRange * 0.5f + UnityEngine.Random.value * angleRange;
                float centeredAngle = lastPlatformAngle + angle;
                lastPlatformAngle = centeredAngle;

                PlatformController pc = spawnedPlatforms[i];
                pc.MakeStatic();
                StartCoroutine(RotatePlatformTo(pc, centeredAngle, i));
            }
            else
            {
                float lastLeveledAngle = spawnedPlatforms[i].GetAngle() - angleOffset;
                lastPlatformAngle = lastLeveledAngle;

                PlatformController pc = spawnedPlatforms[i];
                StartCoroutine(RotatePlatformTo(pc, lastLeveledAngle + 360, i));
            }
        }

        // Adds one landing for the revive, which also moves the progress display on.
        platformCount++;

        // 0.8 s covers the 0.5 s rotation plus the per-index 0.03 s stagger for about ten
        // platforms before play resumes.
        yield return new WaitForSeconds(0.8f);

        roundActive = true;
        
        SetInputEnabled(true);
        player.StartBounce(true);
    }

    /// <summary>
    /// Spawns one platform at zPos. In order, it advances the scale, angle-range, shooter, star,
    /// spot and moving countdowns, applies challenge rules to the features, picks the angle (with
    /// tutorial overrides), sets the ad flags, then sets up the platform and appends it to the
    /// list.
    /// </summary>
    private PlatformController SpawnPlatform(string prefabName, float zPos)
    {
        PlatformController result = null;

        int challengeIndex = challengesController.GetCurrentLevel();

        // The scale shrinks one step every platformScaleDownCount spawns, but only from challenge
        // number 15 on.
        if (appController.leveledChallengeNumber >= 15)
        {
            platformScaleDownCounter--;

            if (platformScaleDownCounter == 0)
            {
                currentPlatformScale -= platformScaleDelta;
                if (currentPlatformScale < minPlatformScale)
                {
                    currentPlatformScale = minPlatformScale;
                }
                platformScaleDownCounter = platformScaleDownCount;
            }
        }

        platformAngleRangeCounter--;

        if (platformAngleRangeCounter == 0)
            {
            currentAngleRange += angleRangeDelta;
            if (currentAngleRange > maxAngleRange)
            {
                currentAngleRange = maxAngleRange;
            }
            platformAngleRangeCounter = platformAngleRangeCount;
        }

        bool hasShooter = false;
        

        // After a shooter, the next comes in shooterInterval plus 0 to 9 spawns. For example, an
        // interval of 20 gives 20 to 29, unless the challenge sets its own gap.
        shooterCounter--;
        if (shooterCounter <= 0)
        {
            hasShooter = true;
            shooterCounter = shooterInterval + UnityEngine.Random.Range(0, 10);

            if (challengeIndex == 8)
            {
                shooterCounter = 10;
            }

            else if (challengeIndex == 22)
            {
                shooterCounter = 5;
            }

            else if (challengeIndex == 30)
            {
                shooterCounter = 15;
            }

            else if (challengeIndex == 32)
            {
                shooterCounter = 2;
            }

            else if (challengeIndex == 48)
            {
                shooterCounter = UnityEngine.Random.Range(8,20);
            }

            else if (challengeIndex == 49)
            {
                shooterCounter = 3;
            }

            currentShooterInterval = shooterCounter;

        }

        bool hasStar = false;

        starCounter--;
        if (starCounter <= 0 && !hasShooter)
        {
            hasStar = true;
            starCounter = 1 + UnityEngine.Random.Range(0, 20);
        }

        hasStar = false;

        bool hasSpot = false;

        // A spot is never placed on a shooter or star platform. After a spot, Random.Range(0, 1)
        // is always 0, so 70% of the time the next spot is on the very next spawn, and otherwise 1
        // to 15 spawns later.
        spotCounter--;
        if (spotCounter <= 0 && !hasShooter && !hasStar)
        {
            hasSpot = true;
            bool useChance = UnityEngine.Random.value < 0.7f;
            if (useChance)
            {
                spotCounter = 1 + UnityEngine.Random.Range(0, 1);

            }
            else
            {
                spotCounter = 1 + UnityEngine.Random.Range(0, 15);

            }
        }

        if (challengeIndex == 21 || challengeIndex == 42) // no dot platforms
        {
            hasSpot = false;
        }

        // For these challenges every platform after the first has a spot.
        switch (challengeIndex)
        {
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
                if (platformsSpawnedThisLevel > 0)
                {
                    hasSpot = true;
                }
                break;
        }

        bool hasMoving = false;

        // After a moving platform, the next comes in 5 to 24 spawns unless the challenge sets a
        // fixed gap.
        movingCounter--;
        if (movingCounter <= 0)
        {
            hasMoving = true;
            movingCounter = 5 + UnityEngine.Random.Range(0, 20);

            if (challengeIndex == 6)
            {
                movingCounter = 10;
            }

            else if (challengeIndex == 14)
            {
                movingCounter = 10;
            }

            else if (challengeIndex == 20)
            {
                movingCounter = 5;
            }

            else if (challengeIndex == 27)
            {
                movingCounter = 2;
            }

            else if (challengeIndex == 28)
            {
                movingCounter = 29;
            }

            else if (challengeIndex == 34)
            {
                movingCounter = 10;
            }

            else if (challengeIndex == 35)
            {
                movingCounter = 10;
            }

            else if (challengeIndex == 40)
            {
                movingCounter = 10;
            }

            else if (challengeIndex == 41)
            {
                movingCounter = 5;
            }

            else if (challengeIndex == 43)
            {
                movingCounter = 2;
            }
            
            else if (challengeIndex == 45)
            {
                movingCounter = 15;
            }

            else if (challengeIndex == 46)
            {
                movingCounter = 10;
            }

            else if (challengeIndex == 47)
            {
                movingCounter = 1;
            }
        }

        // Challenges 36 and 49 make every spot platform move; challenge 48 makes a platform move
        // exactly when it has a shooter.
        if (challengeIndex == 36)
        {
            if (hasSpot)
            {
                hasMoving = true;
            }
        }

        else if (challengeIndex == 48)
        {
            if (hasShooter)
            {
                hasMoving = true;
            }
            else
            {
                hasMoving = false;
            }
        }

        else if (challengeIndex == 49)
        {
            if (hasSpot)
            {
                hasMoving = true;
            }

        }

        GameObject platObj = prefabs[prefabName].Spawn(poleRotator, Vector3.zero);
        result = platObj.GetComponent<PlatformController>();

        float angleRange = currentAngleRange;
        // Random offset within the window centred on the previous angle. For example, a previous
        // angle of 270 and a range of 20 give 260 to 280.
        float angle = -angleRange * 0.5f + UnityEngine.Random.value * angleRange;
        float centeredAngle = lastPlatformAngle + angle;

        if (platformsSpawnedThisLevel == 0)
        {
            centeredAngle = 270;
        }

        // In the tutorial the first two platforms sit at 270, then angles swing ±40 on an
        // 8-platform sine. For example, spawn 3 gives about 298 and spawn 4 gives 310.
        if (appController.leveledChallengeNumber == 0) // first challenge
        {
            if (platformsSpawnedThisLevel < 2)
            {
                centeredAngle = 270;
            }
            else
            {
                float swingAmount = 40;
                float initialAngle = 270;

                centeredAngle = initialAngle + Mathf.Sin((platformsSpawnedThisLevel - 2) * 0.25f * Mathf.PI) * swingAmount;
            }

            if (platformsSpawnedThisLevel == 1)
            {
                // The tutorial switches on when the second platform of challenge number 0 spawns.
                tutorialActive = true;
                tutorialGotCorrectInput = false;
                tutorialStepIndex = 0;
                
            }
        }

        lastPlatformAngle = centeredAngle;

        int platColorIndex = platformColorRemap[platformColorIndex];

        // The ad shooter goes on the platform whose spawn index equals totalDistance + 1 (never
        // index 1), and the dot-sequence flag on every later one when totalDistance is above 3.
        // For example, with 10 it is platform 11, then 12 onward.
        bool showAdShooter = platformsSpawnedThisLevel == menuController.totalDistance + 1 && platformsSpawnedThisLevel != 1;
        bool showAdDotSequence = platformsSpawnedThisLevel > menuController.totalDistance + 1 && menuController.totalDistance > 3;

        if (appController.leveledChallengeNumber == 0)
        {
            showAdShooter = false;
            showAdDotSequence = false;
            hasSpot = false;
            hasMoving = false;
            hasShooter = false;
        }

        result.Setup(zPos, centeredAngle, currentPlatformScale, hasShooter, hasStar, hasSpot, hasMoving, this,
                        appController, platColorIndex, showAdShooter, showAdDotSequence,appController.RED,appController.LEVELING_ENABLED);

        // New platforms take the current height step, so they match platforms already grown by
        // spot hits.
        float minHeight = .15f;
        float scaleDelta = .05f;

        float currentHeight = minHeight + platformHeightIndex * scaleDelta;
        result.SetVerticalScale(currentHeight);

        lastSpawnedPlatform = result;

        platformsSpawnedThisLevel++;

        spawnedPlatforms.Add(result);

        return result;
    }

    /// <summary>
    /// Places the new tube directly behind the last one, or at z 0 when there is none.
    /// </summary>
    private void SpawnNextTube()
    {
        float tubeStartZ = 0;
float startZ = lastSpawnedTube == null ? tubeStartZ : lastSpawnedTube.transform.localPosition.z + tubeLength * 1f;

SpawnTube(startZ);

    }

    private void SpawnTube(float zPos)
    {
        Vector3 tubePosition = Vector3.zero;
        tubePosition.z = zPos;

        GameObject tubeObj = tubePrefab.Spawn(poleRotator, Vector3.zero);
        tubeObj.transform.localPosition = tubePosition;

        lastSpawnedTube = tubeObj;
        spawnedTubes.Add(tubeObj);
    }

    /// <summary>
    /// Chains 1.3 separations behind the last spawned platform; does nothing before a first
    /// platform exists.
    /// </summary>
    void SpawnNextPlatform()
    {
        if (lastSpawnedPlatform != null)
        {
            float zPos =  lastSpawnedPlatform.GetZPos() + platformZSeparation * 1.3f;
            SpawnPlatform("p_reg", zPos);
        }
    }

    /// <summary>
    /// Returns the live list, so callers see later spawns and removals.
    /// </summary>
    public List<PlatformController> GetSpawnedPlatforms()
    {
        return spawnedPlatforms;
    }

    /// <summary>
    /// Advances the colour (wrapping at platformColorCount) and restarts the scale from the
    /// starting value. It then sends one ball from the shooter to each platform from the hit one
    /// onward, each later ball 0.05 s later, one pitch step higher and at a re-stepped scale.
    /// </summary>
    public IEnumerator ShootBalls(Transform shooterTransform, PlatformController platform)
    {
        platformColorIndex++;
        if (platformColorIndex >= platformColorCount)
        {
            platformColorIndex = 0;
        }

        currentPlatformScale = startPlatformScale;
        platformScaleDownCounter = platformScaleDownCount;

        int platformIndex = spawnedPlatforms.IndexOf(platform);

        int pitchIndex = 0;

        for (int i = platformIndex; i < spawnedPlatforms.Count; i++)
        {
            PlatformController pc = spawnedPlatforms[i];
            GameObject ballObj = ballPrefab.Spawn();

            Color color = pc.GetInnerColor(platformColorRemap[platformColorIndex]);

            ballObj.GetComponent<MeshRenderer>().material.color = color;

            ballObj.GetComponent<TrailRenderer>().startColor = color;
            // The trail fades from the ball colour to the same colour at alpha 0.
            color.a=0;
            ballObj.GetComponent<TrailRenderer>().endColor = color;

            if (appController.leveledChallengeNumber >= 15)
            {
                platformScaleDownCounter--;

                if (platformScaleDownCounter == 0)
                {
                    currentPlatformScale -= platformScaleDelta;
                    if (currentPlatformScale < minPlatformScale)
                    {
                        currentPlatformScale = minPlatformScale;
                    }
                    platformScaleDownCounter = platformScaleDownCount;
                }
            }

            StartCoroutine(ShootBall(ballObj, pc, shooterTransform, pitchIndex, currentPlatformScale));
            pitchIndex++;
        }
        yield break;
    }

    /// <summary>
    /// Flies a ball from the shooter to a platform in 0.4 s, re-reading both ends every frame so it
    /// follows moving objects. On arrival it recycles the ball, plays the pop and revives the
    /// platform with the colour index current at that moment.
    /// </summary>
    IEnumerator ShootBall(GameObject ball, PlatformController pc, Transform shooterT, int pitchIndex, float platformScale)
    {
        ball.SetActive(false);

        float delay = 0.05f;
        yield return new WaitForSeconds(delay * pitchIndex);

        ball.SetActive(true);

        float dur = 0.4f;
        float time = 0;

        while (time < dur)
        {
            Vector3 start = shooterT.position;
            Vector3 stop = pc.GetPos();

            time += Time.deltaTime;
            float perc = Tools.Juice(time / dur, Tools.Flavor.SIN);
            Vector3 lerpPos = Vector3.Lerp(start, stop, perc);
            ball.transform.position = lerpPos;

            yield return new WaitForEndOfFrame();
        }

        ball.Recycle();

        PlaySound(clipPlayer, popSound, pitchIndex);

        StartCoroutine(pc.Revive(platformColorRemap[platformColorIndex], platformScale));
    }

    /// <summary>
    /// The tutorial flag is passed through to the platform's fade.
    /// </summary>
    private void FadePlatform(PlatformController platform)
    {
        if (tutorialActive)
        {
            platform.Fade(true);
        }
        else
        {
            platform.Fade(false);
        }
    }

    /// <summary>
    /// Called when a platform finishes fading; it spawns a replacement at the back.
    /// </summary>
    public void FinishFadePlatform()
    {
        SpawnNextPlatform();
    }

    /// <summary>
    /// Moves the slider between the fractions for the current and next landing. For example, with
    /// totalDistance 9 and 3 landings it goes from 0.3 to 0.4, so perc 0.5 gives 0.35.
    /// </summary>
    public void SetSliderPos(float perc)
    {
        float oldPerc = (float)platformCount / (menuController.totalDistance + 1);
        float newPerc = (float)(platformCount + 1) / (menuController.totalDistance + 1);


        float lerpPerc = Mathf.Lerp(oldPerc, newPerc, perc);
        menuController.SetSliderPos(lerpPerc, true);
    }



    /// <summary>
    /// Steps every platform forward one separation over dur, rebuilding positions from platform 0
    /// at fixed spacing (checkers are placed one unit further). It then removes the run of front
    /// platforms past z -15 and fades the platform that was hit.
    /// </summary>
    public IEnumerator MovePlatforms(float dur, PlatformController hitPlatform, bool hitLastSpot, float bounceDur)
    {
        int platCount = spawnedPlatforms.Count;

        if (platCount == 0)
        {

            yield break;
        }

        float startZ = spawnedPlatforms[0].GetLocalPos().z;
        float stopZ = startZ - platformZSeparation;

        
        // When the next platform is a checker, the step is 0.8 units longer.
        if (player.GetLastPlatform() != null && spawnedPlatforms.Contains(player.GetLastPlatform()) && spawnedPlatforms.IndexOf(player.GetLastPlatform()) + 1 < spawnedPlatforms.Count)
        {
            if (spawnedPlatforms[spawnedPlatforms.IndexOf(player.GetLastPlatform()) + 1].isChecker)
            {
                stopZ -= 0.8f;
            }
        }

        

        float tubeStartZ = spawnedTubes[0].transform.localPosition.z;
        float tubeStopZ = tubeStartZ - tubeLength;

        // After the first tutorial hit the step is half a separation.
        if (tutorialActive)
        {
            if (tutorialPlatformsHit >= 1)
            {
                 stopZ = startZ - platformZSeparation * 0.5f;
                    tubeStopZ = tubeStartZ - tubeLength * 0.5f;
            }
        }
        float time = 0;

        while (time < dur)
        {
            time += Time.deltaTime;
            float perc = Tools.Juice(time / dur, Tools.Flavor.LINEAR);

            float zLerp = Mathf.Lerp(startZ, stopZ, perc);
           

            // platCount is taken before the animation, so platforms removed meanwhile are skipped
            // by the bounds and null checks.
            for (int i = 0; i < platCount; i++)
            {
                if (i >= spawnedPlatforms.Count || spawnedPlatforms[i] == null)
                    continue;

                Vector3 platPos = spawnedPlatforms[i].GetLocalPos();

                platPos.z = zLerp + platformZSeparation * i + (spawnedPlatforms[i].isChecker ? 1f : 0.0f);
                spawnedPlatforms[i].SetLocalPos(platPos);
            }
            yield return new WaitForEndOfFrame();
        }

        float destroyZThreshold = -15.0f;
        for (int i = 0; i < spawnedPlatforms.Count; i++)
        {
            if (spawnedPlatforms[i].GetZPos() < destroyZThreshold)
                platformsToRemove.Add(spawnedPlatforms[i]);
            else
                break;
        }

        int removeCount = platformsToRemove.Count;
        // The removed platforms are a run at the front of the list (the scan stops at the first
        // one still in range); each one collected is recycled and taken out of the list.
        for (int i = 0; i < removeCount; i++)
        {
            
            platformsToRemove[i]._Recycle();
            spawnedPlatforms.Remove(platformsToRemove[i]);
        }

        platformsToRemove.Clear();
        if (hitPlatform != null)
        {
            FadePlatform(hitPlatform);
        }
    }
    #endregion

    /// <summary>
    /// Unlike the four-argument overload, this leaves the pitch as the last call set it.
    /// </summary>
    void PlaySound(AudioClip clip)
    {
        if (appController.soundEnabled) { clipPlayer.PlayOneShot(clip); }
    }

    /// <summary>
    /// Saves the new best immediately, or after 3 s when waitToSave is set (the finish path),
    /// updates the best-score display, and returns whether the score beat the old best.
    /// </summary>
    bool UpdateBest(bool waitToSave = false)
    {
        // Besides the best score, this always saves coins and counts a game played (on the finish
        // path too, which then leaves the count to this method).
        bool newBestScore = score > appController.bestScore;

        if (newBestScore)
        {
            appController.bestScore = score;
            if (waitToSave)
            {
                StartCoroutine(WaitThenSaveBestScore());
            }
            else
            {
                appController.SaveBestScore();
            }

            menuController.UpdateBestScore(score);
        }

        appController.SaveCoinCount();
        appController.lifetimeTotalGamesPlayed++;
        appController.SaveLifetimeTotalGamesPlayed();

        return newBestScore;
    }
}
