/*
 * Drives the game's menu and in-round HUD. It shows and hides home-screen buttons, score and level
 * widgets, the revive countdown, and the unlock and loading overlays, and it forwards button taps
 * to the app, game, challenges and shop controllers. Its _Start and _Update methods are not Unity
 * message names, so another component must call them, _Start once before _Update. The private
 * currentPage field ties the parts together: StartGame, HideRevive and OnShopButton set it to
 * Null, which makes the shop and challenges buttons ignore taps; BackToStart, BackToLevel and
 * OnCloseShop return it to Home; ShowInterstitial, EndGame and _ShowRevive set After, which lets
 * _Update run the revive timer. Progress flows from SetTotalDistance and SetProgressPerc through
 * SlideProgressPerc into SetSliderPos, which drives both the in-level slider and the level
 * progress bar.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class MenuController : MonoBehaviour
{
    /// <summary>
    /// Set by ShowFinishChallenge and never cleared within this class. NonSerialized keeps this
    /// public flag out of Unity's serialization, so it starts false rather than taking an Inspector
    /// value.
    /// </summary>
    [System.NonSerialized]
    public bool levelCompletedShown = false;

    [SerializeField] private Animation settingsAnimation;

    /// <summary>
    /// Tracks which clip OnSettingsButton plays next. StartGame also reads it to choose between
    /// closing an open settings panel and shrinking the closed button.
    /// </summary>
    private bool settingsOpen = false;

    [SerializeField] private LoadingIcon loadingIcon;
    [SerializeField] private GameObject blackFrost;
    /// <summary>
    /// While true, _Update ticks the loading icon each frame. ShowLoadingIcon sets it and
    /// HideLoadingIcon clears it.
    /// </summary>
    private bool loading = false;

    //DEBUG 
    [SerializeField] private InputField colorOrderInputField;
    [SerializeField] private InputField tubeColorField;

    [Header("Controllers")]
    [SerializeField] private AppController appController;
    [SerializeField] private GameController gameController;
    [SerializeField] private ChallengesController challengesController;
    [SerializeField] private ShopController shopController;
    public delegate void ButtonCallback(int index);
    public delegate void PicCallback(PicInfo info, int catIndex, int rowIndex, int picIndex);

    [Header("Info panel")]
    [SerializeField] private Animation infoFrostAnim;
    [SerializeField] private Animation infoAnim;
    [SerializeField] private ScrollRect infoScroll;

    [SerializeField] private AudioSource clipPlayer;
    [SerializeField] private AudioClip buttonSound;
    [SerializeField] private AudioClip unlockSound;

    [SerializeField] private GameObject tapToRestartTextObject;

    [Header("Home settings")]
    [SerializeField] private GameObject removeAdsButtonObject;
    [SerializeField] private GameObject leaderboardButtonObject;
    [SerializeField] private GameObject controlsButtonObject;

    [SerializeField] private RectTransform leaderButtonHolder;
    [SerializeField] private RectTransform settingsHolder;
    [SerializeField] private Image settingsPanel;
    [SerializeField] private Animation settingsPanelAnim;
    [SerializeField] private Image soundButtonImage;
    /// <summary>
    /// Indexed by the sound flag, 0 for off and 1 for on, so the array needs at least two sprites.
    /// The vibrate sprites below follow the same rule.
    /// </summary>
    [SerializeField] private Sprite[] soundButtonSprites;
    [SerializeField] private Image vibrateButtonImage;
    [SerializeField] private Sprite[] vibrateButtonSprites;
    [SerializeField] private Text controlsInvertedText;
    [SerializeField] private Image controlsInvertedImage;
    private Rect ballViewerRect = new Rect(0, 0, 504, 512);

    [SerializeField] private Text starText;
    [SerializeField] private Text titleText;
    [SerializeField] private Text scoreText;
    [SerializeField] private Text bestText;
    [SerializeField] private Text tutorialTitleText;
    [SerializeField] private Text levelFailText;
    [SerializeField] private Text pointsScoredText;
    [SerializeField] private Text pointsGoalText;
    [SerializeField] private Text colorZoneText;
    [SerializeField] private Color[] colorZoneColors;
    [SerializeField] private Slider progressSlider;
    [SerializeField] private RectTransform[] sliderEndpoints;
    [SerializeField] private Image handleImage;
    [SerializeField] private Image progressMask;

    /// <summary>
    /// Divisor for SetProgressPerc. SetTotalDistance sets it per level, BackToLevel always zeroes
    /// it, and BackToStart zeroes it only when leveling is off. A zero here makes the fraction NaN
    /// or infinite, and SetSliderPos turns the mask fill into 0 or 1 respectively.
    /// </summary>
    public int totalDistance;    

    [SerializeField] private Slider levelProgressSlider;
    [SerializeField] private Text[] levelProgressEndpoints;

    [SerializeField] private Animation radialCircleAnim;
    [SerializeField] private Image radialCircleGreenImage;
    [SerializeField] private Text radialCircleText;

    [SerializeField] private Button unlockUseButton;

    private int recordPopupsActiveCount = 0;
    /// <summary>
    /// Current slider fraction that SlideProgressPerc eases from. It persists between calls, so a
    /// new slide starts where the last one stopped.
    /// </summary>
    private float progressValue;
    /// <summary>
    /// Handle of the running slide coroutine. SetProgressPerc keeps it so it can stop the old slide
    /// before starting another, which stops two coroutines from writing progressValue at once.
    /// </summary>
    private Coroutine slideProgress;

    [SerializeField] private Image reviveImage;
    [SerializeField] private Image reviveFill;
    [SerializeField] private Animation reviveAnim;
    [SerializeField] private Text reviveText;
    [SerializeField] private Animation reviveFadeAnim;
    [SerializeField] private Animation continueTextAnim;
    /// <summary>
    /// Starting value for reviveTimeLeft. The fill formula in _Update measures from 4.3 seconds, so
    /// the ring covers its full range only when this is about 4.3.
    /// </summary>
    [SerializeField] private float reviveDuration;
    /// <summary>
    /// Seconds left on the revive offer. _Update counts it down only while it is positive, and
    /// StopRevive sets it to -1 to halt the countdown.
    /// </summary>
    private float reviveTimeLeft;
    /// <summary>
    /// Latch with two jobs: it stops the timeout in _Update from firing twice, and once set it ends
    /// the number countdown in _ShowRevive at its next step.
    /// </summary>
    private bool reviveAlmostDone = false;

    [SerializeField] private GameObject startButtonObject;
    [SerializeField] private GameObject restartButtonObject;
    [SerializeField] private GameObject restartText;
    [SerializeField] private GameObject restartButton;

    [SerializeField] private GameObject fingerInstruction;
    [SerializeField] private RectTransform fingerTransform;
    private Vector2 fingerCenterPos;
    private float fingerMaxDistFromCenter;

    public RectTransform challengeBannerTransform;

    [SerializeField] private Animation frostAnim;

    private Page currentPage;

    /// <summary>
    /// Debounce for OnStartButton. The first tap clears it. Within this class, only
    /// OnReviveExpiration and _FinishChallengeBackToMenu set it back to true, but other code may
    /// also write it because it is public.
    /// </summary>
    public bool startButtonClickable = true;

    /// <summary>
    /// One-time menu setup. It moves widgets for the alternate layout, fills the score and level
    /// labels, picks the sound and vibration sprites from the saved flags, styles the controls
    /// label, and lands on the Home page.
    /// </summary>
    public void _Start()
    {
        // The values below are absolute anchored y positions, plus one height set through
        // sizeDelta, written over whatever the scene holds. Only pos.y is overwritten, so every x
        // value is kept, and running the block twice gives the same result.
        if (appController.isIphoneX)
        {
            Vector2 pos = Vector2.zero;

            RectTransform fingerInstructionTransform = fingerInstruction.GetComponent<RectTransform>();
            pos = fingerInstructionTransform.anchoredPosition;
            pos.y = 380;
            fingerInstructionTransform.anchoredPosition = pos;

            RectTransform controlsInvertedTextTransform = controlsInvertedText.GetComponent<RectTransform>();
            pos = controlsInvertedTextTransform.anchoredPosition;
            pos.y = 500;
            controlsInvertedTextTransform.anchoredPosition = pos;

            RectTransform tapToRestartTextObjectTransform = tapToRestartTextObject.GetComponent<RectTransform>();
            // The tap-to-restart object gets both its height (sizeDelta) and its y position set;
            // every other widget here changes only y.
            pos = tapToRestartTextObjectTransform.sizeDelta;
            pos.y = 3926;
            tapToRestartTextObjectTransform.sizeDelta = pos;

            pos = tapToRestartTextObjectTransform.anchoredPosition;
            pos.y = 0;
            tapToRestartTextObjectTransform.anchoredPosition = pos;



            pos = challengeBannerTransform.anchoredPosition;
            pos.y = 928.3f;
            challengeBannerTransform.anchoredPosition = pos;

            RectTransform levelProgressSliderTransform = levelProgressSlider.gameObject.GetComponent<RectTransform>();
            pos = levelProgressSliderTransform.anchoredPosition;
            pos.y = -332;
            levelProgressSliderTransform.anchoredPosition = pos;

            RectTransform titleTextTransform = titleText.gameObject.GetComponent<RectTransform>();
            pos = titleTextTransform.anchoredPosition;
            pos.y = 927;
            titleTextTransform.anchoredPosition = pos;

            RectTransform levelFailTextTransform = levelFailText.gameObject.GetComponent<RectTransform>();
            pos = levelFailTextTransform.anchoredPosition;
            pos.y = 484;
            levelFailTextTransform.anchoredPosition = pos;

            RectTransform scoreTextTransform = scoreText.gameObject.GetComponent<RectTransform>();
            pos = scoreTextTransform.anchoredPosition;
            pos.y = 866;
            scoreTextTransform.anchoredPosition = pos;

            RectTransform pointScoreTransform = pointsScoredText.gameObject.GetComponent<RectTransform>();
            pos = pointScoreTransform.anchoredPosition;
            pos.y = 950;
            pointScoreTransform.anchoredPosition = pos;

            RectTransform colorZoneTransform = colorZoneText.gameObject.GetComponent<RectTransform>();
            pos = colorZoneTransform.anchoredPosition;
            pos.y = 900;
            colorZoneTransform.anchoredPosition = pos;

            RectTransform bestTextTransform = bestText.gameObject.GetComponent<RectTransform>();
            pos = bestTextTransform.anchoredPosition;
            pos.y = 701;
            bestTextTransform.anchoredPosition = pos;

            pos = settingsHolder.anchoredPosition;
            pos.y = -215;
            settingsHolder.anchoredPosition = pos;
        }

        UpdateBestScore(appController.bestScore);

        if (appController.LEVELING_ENABLED)
        {
            UpdateLevelSquares();
            levelProgressSlider.gameObject.SetActive(true);
        }

        if (appController.CH)
        {
            UpdateRadialCircle();
            radialCircleAnim.gameObject.SetActive(true);
        }

        // This check runs after the LEVELING_ENABLED block above, so a saved level number of 0
        // hides the level bar even when leveling is on. The else branch re-shows the bar for any
        // other number.
        if (appController.leveledChallengeNumber == 0){
            levelProgressSlider.gameObject.SetActive(false);
        }
        else if (appController.LEVELING_ENABLED) {
            levelProgressSlider.gameObject.SetActive(true);
        }

        UpdateAlerts();

        UpdateMenuButtonsProgress();
        UpdateMenuButtonsColor();

        // Booleans map to sprite indexes 0 and 1; for example, sound on selects
        // soundButtonSprites[1].
        int vis = appController.soundEnabled ? 1 : 0;
        soundButtonImage.sprite = soundButtonSprites[vis];

        vis = appController.vibrationEnabled ? 1 : 0;
        vibrateButtonImage.sprite = vibrateButtonSprites[vis];

        if (appController.controlsInverted)
        {
            controlsInvertedText.text = "Inverted Controls";
            // The COLOR_BLUE entry of colorZoneColors doubles as the highlight tint, so that array
            // must reach the COLOR_BLUE index.
            controlsInvertedImage.color = colorZoneColors[(int)ColorGameObject.COLOR_BLUE];
        }
        else
        {
            controlsInvertedText.text = "Regular Controls";
            controlsInvertedImage.color = Color.white;
        }

        if (appController.isPremium)
        {
            RemoveRemoveAdsButton();
        }

        if (appController.LEVELING_ENABLED)
        {
            challengesController.HideChallengeButton();
        }

        titleText.gameObject.GetComponent<Animation>().Play("text-grow");

        challengesController.ResetTubeColor();

        // Setting Home here lets _Update start its finger-hint branch on the next frame.
        currentPage = Page.Home;
    }

    /// <summary>
    /// Per-frame work, driven by another component. On Home it animates the finger hint; on After
    /// it runs the revive timer; on any page it ticks the loading icon while loading is true.
    /// </summary>
    public void _Update()
    {
        if (currentPage == Page.Home)
        {
            // Level number 0 hides the finger hint. BackToStart moves the number to 1, and after
            // that the hint animates.
            if (appController.leveledChallengeNumber == 0)
            {
                fingerInstruction.GetComponent<Image>().enabled = false;
                fingerTransform.gameObject.SetActive(false);
            }
            else
            {
                fingerInstruction.GetComponent<Image>().enabled = true;
                fingerTransform.gameObject.SetActive(true);

                Vector2 fingerPos = fingerTransform.anchoredPosition;
                // PingPong bounces Time.time * 1.3 between 0 and 1, so one sweep takes about 0.77
                // s. Juice shapes that value, and subtracting 0.5 before scaling by 550 centres
                // the motion on x = 0, reaching -275 or 275 when the shaped value is 0 or 1.
                fingerPos.x = (-0.5f + Tools.Juice(Mathf.PingPong(Time.time * 1.3f, 1), Tools.Flavor.SMOOTH)) * 550;
                fingerTransform.anchoredPosition = fingerPos;
            }
        }
        else if (currentPage == Page.After)
        {
            if (reviveTimeLeft > 0)
            {
                reviveTimeLeft -= Time.deltaTime;

                // Worked values: with reviveTimeLeft at 4.3 the fraction is 0 and the fill 1; at
                // 2.3 both are 0.5; at 0.3 the fill reaches 0. The clamp then holds the fill
                // between 0.01 and 0.99.
                float perc = (4.3f - reviveTimeLeft) / 4f;
                float rotation = 1 - perc;

                rotation = Mathf.Clamp(rotation, 0.01f, 0.99f);

                reviveFill.fillAmount = rotation;
                
                // Fires once when 0.3 s remain, the point where the fill formula reaches zero. The
                // latch prevents repeats, and StopRevive, called at the start of
                // OnReviveExpiration, also sets the timer to -1 so this branch stops running.
                if (reviveTimeLeft <= 0.3f && (!reviveAlmostDone))
                {
                    StartCoroutine(OnReviveExpiration(false, true));
                    reviveAlmostDone = true;
                }
            }
        }

        if (loading)
        {
            loadingIcon._Update();
        }
    }

    /// <summary>
    /// Routes the start tap. With a challenge level chosen, it hands off to the challenges
    /// controller. Otherwise, if the challenge or shop drawer is out, the tap closes that drawer
    /// instead of starting a round. Only with both drawers in does it try to start a round.
    /// </summary>
    public void OnStartButton()
    {
        if(!startButtonClickable)
        {
            return;
        }

        // Cleared before branching, so any further tap returns early until something sets the flag
        // back.
        startButtonClickable = false;

        if (challengesController.GetChallengeActive())
        {
            challengesController.OnLevelMenuStartButton();
            startButtonObject.SetActive(false);
            Debug.Log("disable");
            fingerInstruction.SetActive(false);

            return;
        }

        bool drawerOut = challengesController.GetChallengePanelOut() || shopController.GetShopPanelOut();
        if (!drawerOut)
        {
            bool state = gameController.TryStartRound();

            // The start button is hidden only when the game controller reports that the round
            // actually began.
            if (state)
            {
                startButtonObject.SetActive(false);
            }
        }
        else
        {
            // The challenge drawer is checked first, so if both drawers reported out, only the
            // challenge drawer would be toggled.
            if (challengesController.GetChallengePanelOut())
            {
                challengesController.OnChallengeButton();
            }
            else if (shopController.GetShopPanelOut())
            {
                shopController.OnShopButton();
            }
        }
    }

    public void OnTutorialOkay()
    {
        gameController.EndTutorial(true);
    }

    public void OnEndTutorial()
    {
        tutorialTitleText.gameObject.SetActive(false);
    }

    public void EndTutorialFrost()
    {
        frostAnim.gameObject.SetActive(true);
        frostAnim.Play("frost-out");
    }

    public void OnContinueTapped()
    {
        Debug.Log("continue tapped");
        StartCoroutine(OnReviveExpiration(true, false));
    }

    public void ImmediateEndRound()
    {
        StartCoroutine(OnReviveExpiration(false, false));
    }

    /// <summary>
    /// Ends the revive phase and the round. Callers choose the path by flag: OnContinueTapped
    /// passes tapped, the _Update timer passes timeOut, and ImmediateEndRound passes neither, which
    /// adds a 0.3 s pause before the frost covers the screen. The method then calls
    /// gameController.PanUp, waits another 0.4 s when leveling is off, re-arms the start button,
    /// and hands off to appController.OnEndRound.
    /// </summary>
    private IEnumerator OnReviveExpiration(bool tapped, bool timeOut)
    {
        restartButtonObject.SetActive(false);
        // Runs before any wait so the timer and countdown stop first. Without it, _Update could
        // fire a second expiration during the 0.3 s pause.
        StopRevive();

        if (!tapped && !timeOut) yield return new WaitForSeconds(0.3f);

        frostAnim.gameObject.SetActive(true);
        // StopAll cancels any clip still playing on the frost, so frost-in starts cleanly.
        frostAnim.Play("frost-in", PlayMode.StopAll);

        gameController.PanUp();

        if (!appController.LEVELING_ENABLED)
        {
            yield return new WaitForSeconds(0.4f);
        }

        startButtonClickable = true;
        appController.OnEndRound();
    }

    /// <summary>
    /// Sets how many platforms count as full progress for a level index. The listed indexes match
    /// the two progress-slider groups in StartGame and HideRevive; any other index leaves
    /// totalDistance unchanged. With leveling on, -1 selects appController.DefaultLCount, and
    /// because -1 matches no case, the switch keeps that value.
    /// </summary>
    public void SetTotalDistance(int levelIndex)
    {
        if (appController.LEVELING_ENABLED && levelIndex == -1)
        {
            totalDistance = appController.DefaultLCount;
        }

        // For example, index 12 sets 60, so reaching 15 platforms later gives 0.25 in
        // SetProgressPerc.
        switch (levelIndex)
        {
            case 0:
                totalDistance = 10;
                break;
            case 9:
                totalDistance = 40;
                break;
            case 12:
                totalDistance = 60;
                break;
            case 17:
                totalDistance = 20;
                break;
            case 18:
                totalDistance = 50;
                break;
            case 20:
                totalDistance = 45;
                break;
            case 23:
                totalDistance = 60;
                break;
            case 26:
                totalDistance = 50;
                break;
            case 33:
                totalDistance = 40;
                break;
            case 38:
                totalDistance = 50;
                break;
            case 40:
                totalDistance = 50;
                break;
            case 41:
                totalDistance = 50;
                break;
            case 43:
                totalDistance = 51;
                break;

            case 1:
                totalDistance = 5;
                break;
            case 10:
                totalDistance = 15;
                break;
            case 15:
                totalDistance = 15;
                break;
            case 19:
                totalDistance = 20;
                break;
            case 24:
                totalDistance = 25;
                break;
            case 25:
                totalDistance = 30;
                break;
            case 27:
                totalDistance = 7;
                break;
            case 28:
                totalDistance = 30;
                break;
            case 37:
                totalDistance = 25;
                break;
            case 47:
                totalDistance = 10;
                break;
        }
    }

    /// <summary>
    /// Switches the menu into in-round mode. In free play it shrinks the home labels and settings,
    /// tells the challenge and shop panels that a game started, and shows the score, or the
    /// tutorial title when the level number is 0. With a challenge active, it instead reveals the
    /// one HUD widget that the current level uses.
    /// </summary>
    public void StartGame()
    {
        bool challengeActive = challengesController.GetChallengeActive();
        if (!challengeActive)
        {
            fingerInstruction.SetActive(false);

            if (appController.LEVELING_ENABLED)
            {
                bestText.gameObject.GetComponent<Animation>().Play("text-shrink");
            }
            else
            {
                bestText.gameObject.GetComponent<Animation>().Play("text-shrink");
            }

            titleText.gameObject.GetComponent<Animation>().Play("text-shrink");

            // An open settings panel gets its own closing clip. settingsOpen is cleared here so
            // the next OnSettingsButton tap plays the open clip.
            if (settingsOpen)
            {
                settingsAnimation.Play("settings-shrink-close");
                settingsOpen = false;
            }
            else
            {
                settingsAnimation.Play("text-shrink");
            }

            challengesController.OnStartGame();
            shopController.OnStartGame();

            scoreText.gameObject.SetActive(true);
            if (appController.firstRound)
            {
                scoreText.gameObject.GetComponent<Animation>().Play("text-grow");
            }

            // Level number 0 swaps the score for the tutorial title. BackToStart later hides the
            // title and moves the number to 1.
            if (appController.leveledChallengeNumber == 0)
            {
                scoreText.gameObject.SetActive(false);
                tutorialTitleText.gameObject.SetActive(true);
            }
        }
        else
        {
            int levelIndex = challengesController.GetCurrentLevel();
            Debug.Log("select level index: " + levelIndex);
            // Level indexes fall into groups: a points counter, a colour-zone label, or the
            // progress slider with the equipped ball sprite as its handle. An index in no group
            // shows nothing extra. HideRevive repeats these groups without the grow clip, so a
            // level added here must be added there too and, for slider levels, in
            // SetTotalDistance.
            switch (levelIndex)
            {
                default:
                    break;
                case 2:
                case 3:
                case 5:
                case 6:
                case 7:
                case 11:
                case 13:
                case 14:
                case 16:
                case 21:
                case 29:
                case 31:
                case 32:
                case 35:
                case 36:
                case 42:
                case 44:
                case 46:
                case 49:
                    pointsScoredText.gameObject.SetActive(true);
                    pointsScoredText.gameObject.GetComponent<Animation>().Play("text-grow");
                    break;
                case 4:
                case 8:
                case 22:
                case 30:
                case 34:
                case 39:
                case 45:
                case 48:
                    colorZoneText.gameObject.SetActive(true);
                    colorZoneText.gameObject.GetComponent<Animation>().Play("text-grow");
                    break;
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
                    progressSlider.gameObject.SetActive(true);
                    progressSlider.gameObject.GetComponent<Animation>().Play("text-grow");
                    handleImage.sprite = shopController.GetCurrentBallSprite();
                    break;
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
                    progressSlider.gameObject.SetActive(true);
                    progressSlider.gameObject.GetComponent<Animation>().Play("text-grow");
                    handleImage.sprite = shopController.GetCurrentBallSprite();
                    break;
            }
        }

        // Null makes OnShopButton and OnChallengesButton ignore taps, and it stops _Update's home
        // and revive branches until the page changes again.
        currentPage = Page.Null;
    }

    /// <summary>
    /// Clears the in-level widgets. With leveling on, it advances and saves the level number,
    /// colours the next level square like the current one, and replays that square's animation.
    /// With leveling off, it reuses the fail label to show a completion message.
    /// </summary>
    public void FinishChallenge()
    {
        pointsScoredText.gameObject.SetActive(false);
        colorZoneText.gameObject.SetActive(false);
        progressSlider.gameObject.SetActive(false);

        if (appController.LEVELING_ENABLED)
        {
            appController.leveledChallengeNumber++;
            appController.SaveLeveledChallengeNumber();
            // The two squares are the parents of the endpoint labels, so those parents must carry
            // Image and Animation components.
            levelProgressEndpoints[1].gameObject.transform.parent.gameObject.GetComponent<Image>().color = levelProgressEndpoints[0].gameObject.transform.parent.gameObject.GetComponent<Image>().color;
            levelProgressEndpoints[1].gameObject.transform.parent.gameObject.GetComponent<Animation>().Play();
            UpdateBestScore(appController.bestScore);
        }
        else
        {
            levelFailText.text = "COMPLETE!";
            levelFailText.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Labels the current and next level; for example, level number 7 gives 7 and 8.
    /// </summary>
    private void UpdateLevelSquares()
    {
        levelProgressEndpoints[0].text = "" + appController.leveledChallengeNumber;
        levelProgressEndpoints[1].text = "" + (appController.leveledChallengeNumber + 1);
    }

    /// <summary>
    /// Shows progress through a block of four levels. Level 6 gives 6 % 4 = 2, a half-filled ring
    /// labelled 2, while level 8 gives 0 and hides the circle. The pop clip replays only when the
    /// label text changes, so repeated calls for the same level stay still.
    /// </summary>
    private void UpdateRadialCircle()
    {
        int num = appController.leveledChallengeNumber % 4;

        if (num == 0)
        {
            radialCircleAnim.gameObject.SetActive(false);
        }
        else
        {
            radialCircleGreenImage.fillAmount = num / 4.0f;

            string textString = "" + num;

            if (!radialCircleText.text.Equals(textString))
            {
                radialCircleAnim.Play("level-square-pop-delayed");
            }

            radialCircleText.text = textString;
        }
    }

    /// <summary>
    /// Converts a platform count into a fraction of totalDistance and slides the bar there over dur
    /// seconds; for example, 15 of 60 gives 0.25. The float cast avoids integer division, which
    /// would give 0 for every count below the total.
    /// </summary>
    public void SetProgressPerc(int platformCount, float dur)
    {
        float perc = (float)platformCount / totalDistance;

        // Stopping the previous slide first leaves only one coroutine writing progressValue.
        if (slideProgress != null)
            StopCoroutine(slideProgress);
        slideProgress = StartCoroutine(SlideProgressPerc(perc, dur));
    }

    /// <summary>
    /// Eases progressValue from its current value to toPerc over dur seconds, one step per frame. A
    /// positive duration marks the move as lockstep, which lets the level bar follow. A duration of
    /// 0 skips the loop and jumps straight to the target in non-lockstep mode, which SetSliderPos
    /// treats as a reset of the level bar.
    /// </summary>
    private IEnumerator SlideProgressPerc(float toPerc, float dur)
    {
        bool lockstep = dur > 0 ? true : false;
        float startPerc = progressValue;
        float time = 0;
        while (time < dur)
        {
            time += Time.deltaTime;
            float perc = Tools.Juice(time / dur, Tools.Flavor.LINEAR);
            progressValue = Mathf.Lerp(startPerc, toPerc, perc);

            SetSliderPos(progressValue, lockstep);

            yield return new WaitForEndOfFrame();
        }

        // Writing the target after the loop closes any gap between the last eased frame and
        // toPerc.
        progressValue = toPerc;
        SetSliderPos(progressValue, lockstep);
    }

    /// <summary>
    /// Moves the handle between the two endpoint markers and sets the mask fill to the cleaned
    /// value: NaN becomes 0, and anything outside 0 to 1 is clamped, so 1.4 shows as full. With
    /// leveling on, a lockstep call only ever raises the level bar. A non-lockstep call resets the
    /// bar to 0, whitens the next-level square and refreshes both level labels.
    /// </summary>
    public void SetSliderPos(float value, bool lockstep)
    {
        if (float.IsNaN(value))
        {
            value = 0;
        }

        value = Mathf.Clamp(value, 0, 1);

        // The handle takes its y from the first endpoint. Its x is interpolated between the two
        // endpoints' x positions by the clamped progressValue field.
        Vector2 handlePos = sliderEndpoints[0].anchoredPosition + Vector2.right * (sliderEndpoints[1].anchoredPosition.x - sliderEndpoints[0].anchoredPosition.x) * Mathf.Clamp(progressValue, 0, 1);
        // A NaN result is not written, so the handle stays where it was.
        if (!(float.IsNaN(handlePos.x) || float.IsNaN(handlePos.y)))
        {
            handleImage.gameObject.GetComponent<RectTransform>().anchoredPosition = handlePos;
        }

        progressMask.fillAmount = value;

        if (appController.LEVELING_ENABLED)
        {

            if (lockstep)
            {
                if (value > levelProgressSlider.value) levelProgressSlider.value = value;
            }
            else
            {
                levelProgressSlider.value = 0;
                levelProgressEndpoints[1].gameObject.transform.parent.gameObject.GetComponent<Image>().color = Color.white;
                UpdateLevelSquares();
            }
        }
    }

    /// <summary>
    /// Clears the whole menu, including the challenge and shop panels, for the unlock presentation,
    /// then reveals the use button after 0.7 s. BackToStart, reached through OnUnlockUseButton,
    /// re-enables these objects.
    /// </summary>
    public void ShowUnlockBall()
    {
        Debug.Log("hide for show unlock");
        shopController.gameObject.SetActive(false);
        challengesController.gameObject.SetActive(false);

        removeAdsButtonObject.SetActive(false);
        leaderboardButtonObject.SetActive(false);
        controlsButtonObject.SetActive(false);

        startButtonObject.SetActive(false);
        restartButtonObject.SetActive(false);
        fingerInstruction.SetActive(false);

        titleText.gameObject.SetActive(false);
        scoreText.gameObject.SetActive(false);
        bestText.gameObject.SetActive(false);
        settingsAnimation.gameObject.SetActive(false);

        if (appController.LEVELING_ENABLED)
        {
            levelProgressSlider.gameObject.SetActive(false);
        }

        if (appController.CH)
        {
            radialCircleAnim.gameObject.SetActive(false);
        }

        challengesController.OnShowUnlock();

        StartCoroutine(_ShowUnlockBall());
    }

    private IEnumerator _ShowUnlockBall()
    {
        yield return new WaitForSeconds(0.7f);
        unlockUseButton.transform.parent.gameObject.SetActive(true);
        unlockUseButton.transform.parent.gameObject.GetComponent<Animation>().Play("text-grow");
    }

    /// <summary>
    /// Equips the ball just unlocked, hides the unlock view, and returns to the home screen with
    /// game input re-enabled after the game controller's delay. firstRound is cleared before
    /// BackToStart, so the home screen shows the best and score labels instead of the title.
    /// </summary>
    public void OnUnlockUseButton()
    {
        Debug.Log("equip");
        shopController.OnBallButton(gameController.currentUnlockingIndex);

        unlockUseButton.transform.parent.gameObject.SetActive(false);
        gameController.HideUnlockBall();

        appController.firstRound = false;

        // Relayering happens only when the game controller requests it after an equip.
        if (gameController.shouldRelayerAfterEquip)
        {
            challengesController.ReLayer(false);
        }

        BackToStart(true);
    }

    public void ShowFinishChallenge()
    {
        levelCompletedShown = true;
        StartCoroutine(_ShowFinishChallenge());
    }

    private IEnumerator _ShowFinishChallenge()
    {
        // The shown number is leveledChallengeNumber - 1, which assumes FinishChallenge has
        // already incremented it. For example, finishing level 5 stores 6 and displays "Level 5
        // Passed!".
        levelFailText.text = "Level " + (appController.leveledChallengeNumber - 1) + "\nPassed!";
        levelFailText.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.3f);
        ShowInterstitial();
    }

    /// <summary>
    /// Asks for an interstitial ad when the ad controller reports one is due, otherwise tries the
    /// review prompt, so each call requests at most one of them. Setting After lets _Update run the
    /// revive timer if one is pending.
    /// </summary>
    public void ShowInterstitial()
    {
        if (Singleton<AdController>.Instance.willShowInterstitialAd())
        {
            Singleton<AdController>.Instance.ShowInterstitials();
        }
        else
        {
            appController.TryShowReviewNag();
        }

        currentPage = Page.After;
    }

    public void ShowEmptyRevive()
    {
        StartCoroutine(_ShowEmptyRevive());
    }

    /// <summary>
    /// Shows only the continue prompt: the restart panel is activated with its button and text
    /// hidden. Its image takes taps and the text reads Tap to Continue.
    /// </summary>
    private IEnumerator _ShowEmptyRevive()
    {
        restartButtonObject.SetActive(true);
        restartButton.SetActive(false);
        restartText.SetActive(false);

        restartButtonObject.GetComponent<Image>().raycastTarget = false;
        continueTextAnim.gameObject.SetActive(false);

        restartButtonObject.GetComponent<Image>().raycastTarget = true;
        continueTextAnim.gameObject.SetActive(true);
        continueTextAnim.gameObject.GetComponent<Text>().text = "Tap to Continue";
        continueTextAnim.Play("continue-text-in");

        yield return new WaitForSeconds(0.35f);
    }

    /// <summary>
    /// Starts the revive offer only for a round not yet revived. A caller passing alreadyRevived
    /// true gets no offer from here.
    /// </summary>
    public void ShowRevive(bool newBest, bool alreadyRevived)
    {
        if (!alreadyRevived)
        {
            StartCoroutine(_ShowRevive(newBest, alreadyRevived));
        }
    }

    /// <summary>
    /// Removes the revive overlay and fail label and restores the in-round HUD: the score in free
    /// play, or the level's widget in a challenge. It uses the same level groups as StartGame but
    /// without grow clips.
    /// </summary>
    public void HideRevive()
    {
        restartButtonObject.SetActive(false);
        reviveImage.gameObject.SetActive(false);
        levelFailText.gameObject.SetActive(false);

        bool isChallenge = challengesController.GetChallengeActive();
        if (!isChallenge)
        {
            scoreText.gameObject.SetActive(true);
        }
        else
        {
            int levelIndex = challengesController.GetCurrentLevel();
            Debug.Log("select level index: " + levelIndex);
            switch (levelIndex)
            {
                default:
                    break;
                case 2:
                case 3:
                case 5:
                case 6:
                case 7:
                case 11:
                case 13:
                case 14:
                case 16:
                case 21:
                case 29:
                case 31:
                case 32:
                case 35:
                case 36:
                case 42:
                case 44:
                case 46:
                case 49:
                    pointsScoredText.gameObject.SetActive(true);
                    break;
                case 4:
                case 8:
                case 22:
                case 30:
                case 34:
                case 39:
                case 45:
                case 48:
                    colorZoneText.gameObject.SetActive(true);
                    break;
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
                    progressSlider.gameObject.SetActive(true);
                    handleImage.sprite = shopController.GetCurrentBallSprite();
                    break;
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
                    progressSlider.gameObject.SetActive(true);
                    handleImage.sprite = shopController.GetCurrentBallSprite();
                    break;
            }
        }

        currentPage = Page.Null;
    }

    public void ShowRecordText(string text)
    {
    }

    /// <summary>
    /// Stops both revive timers. The value -1 ends _Update's countdown branch, and the latch ends
    /// _ShowRevive's number loop at its next check and keeps the timeout from firing.
    /// </summary>
    public void StopRevive()
    {
        reviveTimeLeft = -1;
        reviveAlmostDone = true; //stop reviveAnim

        restartButtonObject.SetActive(false);
    }

    public void EndGame()
    {
        currentPage = Page.After;
    }

    public void StartFrostToLevel()
    {
        frostAnim.gameObject.SetActive(true);
        frostAnim.Play("frost-in");
    }

    /// <summary>
    /// Hides every home and HUD label and resets the in-level slider's value to 0. It pairs with
    /// StartFrostToLevel, which only starts the frost clip.
    /// </summary>
    public void FrostToLevel()
    {
        bestText.gameObject.SetActive(false);
        titleText.gameObject.SetActive(false);
        scoreText.gameObject.SetActive(false);
        pointsScoredText.gameObject.SetActive(false);
        colorZoneText.gameObject.SetActive(false);
        progressSlider.gameObject.SetActive(false);
        progressSlider.value = 0;
        settingsAnimation.gameObject.SetActive(false);
    }

    public void FinishChallengeBackToMenu()
    {
        StartCoroutine(_FinishChallengeBackToMenu());
    }

    /// <summary>
    /// Covers the screen with frost and waits 0.5 s. It then rebuilds the home screen without
    /// re-enabling input, tells the challenges controller the level finished, and restarts the game
    /// with a fixed order string and the app controller's interstitial setting. Only then is the
    /// start button re-armed.
    /// </summary>
    private IEnumerator _FinishChallengeBackToMenu()
    {
        frostAnim.gameObject.SetActive(true);
        frostAnim.Play("frost-in");
        yield return new WaitForSeconds(0.5f);
        BackToStart(false);
        challengesController.OnBackFromFinished(true);
        gameController._Restart(false, "0123456", true, appController.interstitialDuringChallenge, true);
        startButtonClickable = true;
    }

    public void CancelLevelMenu()
    {
        StartCoroutine(FrostToLevelMenu());
    }

    private IEnumerator FrostToLevelMenu()
    {
        frostAnim.gameObject.SetActive(true);
        frostAnim.Play("frost-in");
        yield return new WaitForSeconds(0.5f);
        BackToStart(false);
    }

    /// <summary>
    /// Rebuilds the home screen after a round, an unlock or a cancelled level. It hides round
    /// widgets, re-shows the panels and buttons, picks the title or the best and score labels by
    /// firstRound, zeroes the progress bars, plays frost-out and returns to Home. Passing true also
    /// re-enables game input after 0.5 s through the game controller.
    /// </summary>
    public void BackToStart(bool enableStartButton)
    {
        // Leaving the tutorial moves the saved number from 0 to 1 once. The tutorial rules in
        // _Update and StartGame apply only before the first return home.
        if (appController.leveledChallengeNumber == 0)
        {
            appController.leveledChallengeNumber = 1;
            appController.SaveLeveledChallengeNumber();
            tutorialTitleText.gameObject.SetActive(false);
        }


        restartButtonObject.SetActive(false);
        reviveImage.gameObject.SetActive(false);

        titleText.gameObject.SetActive(false);

        if (appController.LEVELING_ENABLED)
        {
            levelProgressSlider.gameObject.SetActive(true);
            if (appController.CH)
            {
                UpdateRadialCircle();
                radialCircleAnim.gameObject.SetActive(true);
            }
        }
        else
        {
            challengesController.gameObject.SetActive(true);
        }

        shopController.gameObject.SetActive(true);

        leaderboardButtonObject.SetActive(true);
        controlsButtonObject.SetActive(true);

        // The remove-ads button comes back only for non-premium players, matching its removal in
        // _Start.
        if (!appController.isPremium)
        {
            removeAdsButtonObject.gameObject.SetActive(true);
        }

        
        levelFailText.gameObject.SetActive(false);
        pointsScoredText.gameObject.SetActive(false);
        colorZoneText.gameObject.SetActive(false);
        progressSlider.gameObject.SetActive(false);

        if (!appController.firstRound)
        {
            if (appController.LEVELING_ENABLED)
            {
                bestText.gameObject.SetActive(true);
                bestText.GetComponent<Animation>().Play("text-grow");

                scoreText.gameObject.SetActive(true);
                scoreText.GetComponent<Animation>().Play("text-grow");
            }
            else
            {
                bestText.gameObject.SetActive(true);
                bestText.gameObject.GetComponent<Animation>().Play("text-grow");

                scoreText.gameObject.SetActive(true);
                scoreText.GetComponent<Animation>().Play("text-grow");
            }
        }
        else
        {
            titleText.gameObject.SetActive(true);
            titleText.GetComponent<Animation>().Play("text-grow");
        }

        challengesController.OnBackToStart();
        shopController.OnBackToStart();

        // The zero-duration slide stops any running slide and completes at once in non-lockstep
        // mode. The direct SetSliderPos call that follows resets the bar and level labels again.
        SetProgressPerc(0, 0);
        SetSliderPos(0, false);

        if (!appController.LEVELING_ENABLED)
        {
            totalDistance = 0;
        }

        if (appController.LEVELING_ENABLED)
        {
            levelProgressSlider.gameObject.SetActive(true);
            if (appController.CH)
            {
                radialCircleAnim.gameObject.SetActive(true);
            }
        }
        else
        {
            if (!appController.firstRound)
            {
                bestText.gameObject.SetActive(true);
            }
            levelProgressSlider.gameObject.SetActive(false);
            radialCircleAnim.gameObject.SetActive(false);
        }

        settingsAnimation.gameObject.SetActive(true);
        settingsAnimation.Play("text-appear");

        recordPopupsActiveCount = 0;

        // frost-out uncovers the rebuilt screen. FrostToLevelMenu and _FinishChallengeBackToMenu
        // start frost-in and wait 0.5 s before calling here.
        frostAnim.Play("frost-out");

        if(enableStartButton)
        {
            StartCoroutine(gameController.WaitThenEnableInput(0.5f));
        }

        fingerInstruction.SetActive(true);

        currentPage = Page.Home;
    }

    /// <summary>
    /// Coroutine for other components to start. It shows the start button after t seconds, 0.3 by
    /// default.
    /// </summary>
    public IEnumerator WaitThenEnableStartButton(float t = 0.3f)
    {
        yield return new WaitForSeconds(t);
        startButtonObject.SetActive(true);
    }

    public void SetStartButtonActive(bool value)
    {
        startButtonObject.SetActive(value);
    }

    /// <summary>
    /// Like BackToStart, but for returning from a finished level. It always shows the best and
    /// score labels, calls OnBackFromFinished(false), and zeroes totalDistance whether or not
    /// leveling is on. It plays no frost clip and schedules no input delay.
    /// </summary>
    public void BackToLevel()
    {
        Debug.Log("menu back to level (after doing level)");

        restartButtonObject.SetActive(false);
        reviveImage.gameObject.SetActive(false);

        titleText.gameObject.SetActive(false);

        if (!appController.LEVELING_ENABLED)
        {
            challengesController.gameObject.SetActive(true);
        }

        shopController.gameObject.SetActive(true);

        leaderboardButtonObject.SetActive(true);
        controlsButtonObject.SetActive(true);

        if (!appController.isPremium)
        {
            removeAdsButtonObject.gameObject.SetActive(true);
        }


        levelFailText.gameObject.SetActive(false);
        pointsScoredText.gameObject.SetActive(false);
        colorZoneText.gameObject.SetActive(false);
        progressSlider.gameObject.SetActive(false);

        if (appController.LEVELING_ENABLED)
        {
            levelProgressSlider.gameObject.SetActive(true);
            if (appController.CH)
            {
                radialCircleAnim.gameObject.SetActive(true);
            }

            bestText.gameObject.SetActive(true);
            bestText.GetComponent<Animation>().Play("text-grow");

            scoreText.gameObject.SetActive(true);
            scoreText.GetComponent<Animation>().Play("text-grow");
        }
        else
        {
            bestText.gameObject.SetActive(true);
            bestText.GetComponent<Animation>().Play("text-grow");

            scoreText.gameObject.SetActive(true);
            scoreText.GetComponent<Animation>().Play("text-grow");
        }

        settingsAnimation.gameObject.SetActive(true);
        settingsAnimation.gameObject.GetComponent<Animation>().Play("text-grow");

        challengesController.OnBackFromFinished(false);
        shopController.OnBackToStart();

        SetProgressPerc(0, 0);
        SetSliderPos(0f, false);
        totalDistance = 0; Debug.Log("Totaldistance set to ZERO 0 0 0");

        recordPopupsActiveCount = 0;

        fingerInstruction.SetActive(true);

        currentPage = Page.Home;
    }

    public void UpdateStarText()
    {
        starText.text = "" + appController.coinCount;
    }

    /// <summary>
    /// Names and tints the colour-zone label. The zone is first wrapped into the remap table's
    /// range by repeated subtraction; for example, zone 9 with a table of 7 becomes 2. Negative
    /// zones are not wrapped. When remap is true, the wrapped zone is looked up in
    /// platformColorRemap.
    /// </summary>
    public void SetColorTextZone(int colorZone, bool remap)
    {
        while (colorZone >= gameController.platformColorRemap.Length)
        {
            colorZone -= gameController.platformColorRemap.Length;
        }

        int remappedColorZone = remap ? gameController.platformColorRemap[colorZone] : colorZone;

        // With appController.RED false, the red and blue entries swap before naming, so both the
        // text and the tint use the swapped colour.
        if (!appController.RED)
        {
            if (remappedColorZone == (int)ColorGameObject.COLOR_RED)
            {
                remappedColorZone = (int)ColorGameObject.COLOR_BLUE;
            }
            else if (remappedColorZone == (int)ColorGameObject.COLOR_BLUE)
            {
                remappedColorZone = (int)ColorGameObject.COLOR_RED;
            }
        }

        // A value outside the listed colours keeps the old text but still indexes colorZoneColors,
        // which must cover it.
        switch (remappedColorZone)
        {
            case (int)ColorGameObject.COLOR_RED:
                colorZoneText.text = "red";
                break;
            case (int)ColorGameObject.COLOR_BLUE:
                colorZoneText.text = "blue";
                break;
            case (int)ColorGameObject.COLOR_YELLOW:
                colorZoneText.text = "yellow";
                break;
            case (int)ColorGameObject.COLOR_PINK:
                colorZoneText.text = "pink";
                break;
            case (int)ColorGameObject.COLOR_ORANGE:
                colorZoneText.text = "orange";
                break;
            case (int)ColorGameObject.COLOR_TEAL:
                colorZoneText.text = "teal";
                break;
            case (int)ColorGameObject.COLOR_GREEN:
                colorZoneText.text = "green";
                break;
        }
        colorZoneText.color = colorZoneColors[remappedColorZone];
    }

    /// <summary>
    /// A colorZone other than -1 means a colour-zone update: only the zone label changes and the
    /// score is ignored. Otherwise the score goes to the main score label, except in a challenge
    /// with leveling off, where it goes to the points counter.
    /// </summary>
    public void UpdateScore(int score, bool newBest, int colorZone)
    {
        if (colorZone != -1)
        {
            SetColorTextZone(colorZone, true);
            return;
        }

        if (appController.LEVELING_ENABLED)
        {
            scoreText.text = "" + score;
        }
        else if(challengesController.GetChallengeActive())
        {
            pointsScoredText.text = "" + score;
        }
        else
        {
            scoreText.text = "" + score;
        }
    }

    public void UpdateBestScore(int score)
    {
        bestText.text = "best: " + score;
    }

    /// <summary>
    /// Plays the clip for the current state and then flips settingsOpen, so open and close
    /// alternate on each tap.
    /// </summary>
    public void OnSettingsButton()
    {
        if (!settingsOpen)
        {
            settingsAnimation.Play("settings-open");
        }
        else
        {
            settingsAnimation.Play("settings-close");
        }
        settingsOpen = !settingsOpen;
        PlayButtonSound();
    }

    public void RemoveRemoveAdsButton()
    {
        removeAdsButtonObject.SetActive(false);
    }

    /// <summary>
    /// Saves the sound and vibration flags and makes the panel ignore taps at once. The panel is
    /// deactivated 0.166 s later, giving the out clip time to play. Game input is enabled both
    /// immediately and again inside WaitThenSetActive.
    /// </summary>
    public void OnHideSettings()
    {
        appController.SaveSoundEnabled();
        appController.SaveVibrationEnabled();

        settingsPanel.raycastTarget = false;
        settingsPanelAnim.Play("settings-out");

        StartCoroutine(WaitThenSetActive(0.166f, settingsPanel.gameObject, false));

        PlayButtonSound();

        gameController.SetInputEnabled(true);
    }

    public void OnShopButton()
    {
        // Ignored while currentPage is Null, which covers a running round and an already-open
        // shop. Opening sets Null until OnCloseShop returns to Home.
        if(currentPage == Page.Null)
        {
            return;
        }

        gameController.HideForShop();
        fingerInstruction.SetActive(false);
        PlayButtonSound();
        currentPage = Page.Null;
    }

    public void OnCloseShop()
    {
        fingerInstruction.SetActive(true);
        currentPage = Page.Home;
    }

    public void OnChallengesButton()
    {
        if (currentPage == Page.Null)
        {
            return;
        }

        ShowRecordText("Challenges\nComing Soon!");

        PlayButtonSound();
    }

    public void OnGamecenterButton()
    {
        appController.ShowLeaderboard();
        PlayButtonSound();
    }

    public void OnSoundButton()
    {
        // The flag flips before PlayButtonSound, so the click is heard only when sound is being
        // switched on.
        appController.soundEnabled = !appController.soundEnabled;

        int vis = appController.soundEnabled ? 1 : 0;
        soundButtonImage.sprite = soundButtonSprites[vis];

        appController.SaveSoundEnabled();
        PlayButtonSound();
    }

    public void OnVibrateButton()
    {
        // Vibrate runs after the flip, so switching vibration on gives a heavy buzz and switching
        // it off gives none.
        appController.vibrationEnabled = !appController.vibrationEnabled;

        int vis = appController.vibrationEnabled ? 1 : 0;
        vibrateButtonImage.sprite = vibrateButtonSprites[vis];

        appController.SaveVibrationEnabled();
        Vibrate();
    }

    public void OnRestoreButton()
    {
        appController.RestorePurchases();
        PlayButtonSound();
    }

    /// <summary>
    /// Opens the info panel over a black frost whose image now catches taps, and pins the scroll to
    /// the top while the panel grows.
    /// </summary>
    public void OnInfoButton()
    {
        infoAnim.Play("text-grow");
        infoFrostAnim.Play("black-frost-in");
        infoFrostAnim.gameObject.GetComponent<Image>().raycastTarget = true;
        StartCoroutine(WaitThenSetInfoScrollPos());
        PlayButtonSound();
    }

    /// <summary>
    /// Re-pins the scroll every frame for 0.3 s and once more at the end. A vertical normalized
    /// position of 1 is the top of a Unity ScrollRect.
    /// </summary>
    private IEnumerator WaitThenSetInfoScrollPos()
    {
        float dur = 0.3f;
        float time = 0;
        while(time < dur)
        {
            time += Time.deltaTime;
            infoScroll.verticalNormalizedPosition = 1;
            yield return new WaitForEndOfFrame();
        }

        infoScroll.verticalNormalizedPosition = 1;
    }

    /// <summary>
    /// Reverses OnInfoButton. Turning off raycastTarget lets taps pass through the fading frost.
    /// </summary>
    public void OnHideInfo()
    {
        infoAnim.Play("text-shrink");
        infoFrostAnim.Play("black-frost-out");
        infoFrostAnim.gameObject.GetComponent<Image>().raycastTarget = false;
        PlayButtonSound();
    }

    public void OnLeaderboardButton()
    {
        appController.ShowLeaderboard();
        PlayButtonSound();
    }

    public void OnRemoveAdsButton()
    {
        StartCoroutine(appController.PurchaseNoAds());
        PlayButtonSound();
    }

    public void OnSyraroButton()
    {
        appController.OpenSyraroInstagram();
        PlayButtonSound();
    }

    public void OnPrivacyPolicyButton()
    {
        Application.OpenURL("http://studio.example/terms/privacypolicy.html");
    }

    /// <summary>
    /// Toggles and saves the inverted-controls flag, then tints the label and image blue when
    /// inverted or white otherwise. StopAll restarts the notify clip from its beginning even if it
    /// is mid-play.
    /// </summary>
    public void OnInvertControlsButton()
    {
        appController.controlsInverted = !appController.controlsInverted;
        appController.SaveControlsInverted();

        if (appController.controlsInverted)
        {
            controlsInvertedText.text = "Inverted Controls";
            controlsInvertedText.color = colorZoneColors[(int)ColorGameObject.COLOR_BLUE];
            controlsInvertedImage.color = colorZoneColors[(int)ColorGameObject.COLOR_BLUE];
        }
        else
        {
            controlsInvertedText.text = "Regular Controls";
            controlsInvertedText.color = Color.white;
            controlsInvertedImage.color = Color.white;
        }

        controlsInvertedText.gameObject.GetComponent<Animation>().Play("notify-text-out", PlayMode.StopAll);

        PlayButtonSound();
    }

    /// <summary>
    /// Builds a seven-entry colour order. The characters of orderString are read into the array
    /// first, so the string must not exceed seven characters. Every slot is then overwritten by an
    /// alternating pair chosen from the level number. Level 9 gives (9 - 1) % 7 = 1, colours 2 and
    /// 3, and the order 2,3,2,3,2,3,2.
    /// </summary>
    public int[] GetColorOrder(string orderString)
    {
        int[] colorSequence = new int[7];
        int index = 0;
        foreach (char c in orderString)
        {
            // Each character becomes a digit by subtracting '0'; for example, '4' becomes 4.
            int colorInt = c - '0';
            colorSequence[index] = colorInt;
            index++;
        }

        // For level number 0, C#'s remainder gives -1, no case matches, and both colours stay 0.
        int levelIndex = (appController.leveledChallengeNumber - 1) % 7;
        int tubeColorA = 0;
        int tubeColorB = 0;
        switch (levelIndex)
        {
            case 0:
                tubeColorA = 0;
                tubeColorB = 1;
                break;
            case 1:
                tubeColorA = 2;
                tubeColorB = 3;
                break;
            case 2:
                tubeColorA = 4;
                tubeColorB = 5;
                break;
            case 3:
                tubeColorA = 6;
                tubeColorB = 0;
                break;
            case 4:
                tubeColorA = 1;
                tubeColorB = 2;
                break;
            case 5:
                tubeColorA = 3;
                tubeColorB = 4;
                break;
            case 6:
                tubeColorA = 5;
                tubeColorB = 6;
                break;
        }

        colorSequence[0] = tubeColorA;
        colorSequence[2] = tubeColorA;
        colorSequence[4] = tubeColorA;
        colorSequence[6] = tubeColorA;
        colorSequence[1] = tubeColorB;
        colorSequence[3] = tubeColorB;
        colorSequence[5] = tubeColorB;

        return colorSequence;
    }

    /// <summary>
    /// Shows the spinner over a black frost and sets loading so _Update animates the spinner each
    /// frame.
    /// </summary>
    public void ShowLoadingIcon()
    {
        loadingIcon.Show();
        blackFrost.SetActive(true);
        blackFrost.GetComponent<Animation>().Play("black-frost-in");
        loading = true;
    }

    /// <summary>
    /// Hides the spinner, starts the frost-out clip and deactivates the frost 0.2 s later. Clearing
    /// loading stops _Update from ticking the icon.
    /// </summary>
    public void HideLoadingIcon()
    {
        loadingIcon.Hide();
        StartCoroutine(WaitThenDisableBlackFrost());
        blackFrost.GetComponent<Animation>().Play("black-frost-out");
        loading = false;
    }

    private IEnumerator WaitThenDisableBlackFrost()
    {
        yield return new WaitForSeconds(0.2f);
        blackFrost.SetActive(false);
    }

    /// <summary>
    /// Re-enables game input before applying the active state, so the input change happens even if
    /// obj is the object being hidden.
    /// </summary>
    private IEnumerator WaitThenSetActive(float duration, GameObject obj, bool active)
    {
        yield return new WaitForSeconds(duration);
        gameController.SetInputEnabled(true);
        obj.SetActive(active);
    }

    private IEnumerator WaitThenEnableGameInput(float duration)
    {
        yield return new WaitForSeconds(duration);
        gameController.SetInputEnabled(true);
    }

    public void UpdateAlerts()
    {
    }

    private void UpdateMenuButtonsProgress()
    {
    }

    private void UpdateMenuButtonsColor()
    {
    }

    /// <summary>
    /// Waits 0.05 s and gives up if game input has been enabled by then. Otherwise it fills the
    /// ring, shows the fade and the skip controls, and switches to After. For a fresh offer, it
    /// starts reviveTimeLeft and counts 4, 3, 2, 1 in one-second steps. ShowRevive calls only with
    /// alreadyRevived false, so the inner check always passes on that path.
    /// </summary>
    private IEnumerator _ShowRevive(bool newBest, bool alreadyRevived, bool isEmpty = false)
    {
        yield return new WaitForSeconds(0.05f);
        if (gameController.GetInputEnabled()) yield break;

        reviveFill.fillAmount = 1;
        
        reviveFadeAnim.gameObject.SetActive(true);

        StartCoroutine(WaitToShowSkip());
        currentPage = Page.After;

        if (!alreadyRevived)
        {
            reviveImage.gameObject.SetActive(true);
            reviveTimeLeft = reviveDuration;
            reviveAlmostDone = false;

            for (int i = 4; i >= 1; i--)
            {
                // StopRevive sets the latch on a tap or a timeout, which ends the countdown before
                // the next number shows.
                if (reviveAlmostDone) yield break; // for tap to continue

                reviveText.text = "" + i;
                reviveAnim.Play("revive-anim", PlayMode.StopAll);

                yield return new WaitForSeconds(1);
            }
        }
    }

    /// <summary>
    /// Shows the restart panel with its button and text but keeps it from catching taps for one
    /// second. It then enables taps and slides in the No Thanks text, so a tap in that first second
    /// cannot dismiss the offer.
    /// </summary>
    private IEnumerator WaitToShowSkip()
    {
        restartButtonObject.SetActive(true);
        restartButton.SetActive(true);
        restartText.SetActive(true);

        restartButtonObject.GetComponent<Image>().raycastTarget = false;
        continueTextAnim.gameObject.SetActive(false);

        yield return new WaitForSeconds(1f);

        restartButtonObject.GetComponent<Image>().raycastTarget = true;
        continueTextAnim.gameObject.SetActive(true);
        continueTextAnim.gameObject.GetComponent<Text>().text = "No Thanks";
        continueTextAnim.Play("continue-text-in");
    }

    /// <summary>
    /// The click depends on the sound flag and the light haptic on the vibration flag; each is
    /// checked on its own.
    /// </summary>
    public void PlayButtonSound()
    {
        _PlaySound(buttonSound);

        if (appController.vibrationEnabled)
        {
            Native.HapticFeedback(Native.HapticFeedbackStyle.ImpactLight);
        }
    }

    private void Vibrate()
    {
        if (appController.vibrationEnabled)
        {
            Native.HapticFeedback(Native.HapticFeedbackStyle.ImpactHeavy);
        }
    }

    private void _PlaySound(AudioClip clip)
    {
        if (appController.soundEnabled)
        {
            clipPlayer.PlayOneShot(clip);
        }
    }
}
