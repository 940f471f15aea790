using System;
using System.Collections;
using UnityEngine;
using UnityEngine.iOS;

/// <summary>
/// The start of the game: loads the saved progress, starts the menu and the first row, drives the
/// frames of the game and the menu, and brings the home screen back at the end of a round.
/// </summary>
public class AppController : MonoBehaviour
{
    private const string noAdsProductId = "remove_ads";

    [Header("Settings")]
    public bool LEVELING_ENABLED = true;
    public bool AUTO = false;
    public bool VR = false;
    public bool RED = true;
    public bool CH = false;
    public int DefaultLCount = 20;
    public int revivePlatfromThreshHold = 5;
    public bool interstitialDuringChallenge = false;

    [Header("Controllers")]
    [SerializeField]
    private GameController gameController;
    [SerializeField]
    private MenuController menuController;
    [SerializeField]
    private ChallengesController challengesController;

    [HideInInspector]
    public bool isIphoneX;

    #region Progress
    [HideInInspector]
    public int bestScore;
    [HideInInspector]
    public int coinCount;
    /// <summary>
    /// The level reached; 0 on a new install, which plays the tutorial.
    /// </summary>
    [HideInInspector]
    public int leveledChallengeNumber;
    [HideInInspector]
    public bool[] ballCompletions = new bool[18];
    [HideInInspector]
    public bool[] challengeCompletions = new bool[50];
    [HideInInspector]
    public int daysInARow;
    [HideInInspector]
    public int lifetimeTotalGamesPlayed;
    [HideInInspector]
    public int lifetimeTotalRevivesUsed;
    [HideInInspector]
    public bool soundEnabled;
    [HideInInspector]
    public bool vibrationEnabled;
    [HideInInspector]
    public bool controlsInverted;
    [HideInInspector]
    public bool isPremium;
    #endregion

    #region Session
    [HideInInspector]
    public int totalDeathCount;
    [HideInInspector]
    public int gamesPlayedThisSession;
    [HideInInspector]
    public bool gdprOptIn;
    [HideInInspector]
    public bool firstRound = true;

    private bool waitingForReviveReward;
    #endregion

    #region Life Cycle
    /// <summary>
    /// Saved values are loaded before any Start, so the other scripts read them there.
    /// </summary>
    void Awake()
    {
        isIphoneX = (float)Screen.height / Screen.width > 2f;

        bestScore = PlayerPrefs.GetInt("BestScore", 0);
        coinCount = PlayerPrefs.GetInt("CoinCount", 0);
        leveledChallengeNumber = PlayerPrefs.GetInt("LeveledChallengeNumber", 0);
        daysInARow = PlayerPrefs.GetInt("DaysInARow", 0);
        lifetimeTotalGamesPlayed = PlayerPrefs.GetInt("LifetimeTotalGamesPlayed", 0);
        lifetimeTotalRevivesUsed = PlayerPrefs.GetInt("LifetimeTotalRevivesUsed", 0);
        soundEnabled = PlayerPrefs.GetInt("SoundEnabled", 1) == 1;
        vibrationEnabled = PlayerPrefs.GetInt("VibrationEnabled", 1) == 1;
        controlsInverted = PlayerPrefs.GetInt("ControlsInverted", 0) == 1;
        isPremium = PlayerPrefs.GetInt("NoAdsPurchased", 0) == 1;

        // Balls 0 and 1 are no threshold's reward, so they are there from the start.
        for (int i = 0; i < ballCompletions.Length; i++)
        {
            ballCompletions[i] = i < 2 || PlayerPrefs.GetInt("Ball" + i, 0) == 1;
        }

        for (int i = 0; i < challengeCompletions.Length; i++)
        {
            challengeCompletions[i] = PlayerPrefs.GetInt("Challenge" + i, 0) == 1;
        }
    }

    void OnEnable()
    {
        MoPubManager.OnRewardedVideoReceivedRewardEvent += OnRewardedVideoReceivedRewardEvent;
    }

    void OnDisable()
    {
        MoPubManager.OnRewardedVideoReceivedRewardEvent -= OnRewardedVideoReceivedRewardEvent;
    }

    void Start()
    {
        menuController._Start();
        gameController._Restart(false, "0123456", false, interstitialDuringChallenge, false);
    }

    void Update()
    {
        gameController._Update();
        menuController._Update();
    }
    #endregion

    #region Rounds
    /// <summary>
    /// After a death, "No Thanks", the revive timeout or "Tap to Continue". A passed level has had
    /// its interstitial on the finish screen already.
    /// </summary>
    public void OnEndRound()
    {
        bool challengeActive = challengesController.GetChallengeActive();
        if ((!challengeActive || interstitialDuringChallenge) && !menuController.levelCompletedShown)
        {
            if (Singleton<AdController>.Instance.willShowInterstitialAd())
            {
                Singleton<AdController>.Instance.ShowInterstitials();
            }
        }
        menuController.levelCompletedShown = false;

        if (challengeActive)
        {
            challengesController.OnEndRound();
        }
        else
        {
            OnRestart();
        }
    }

    /// <summary>
    /// The home screen with a fresh row; after a passed level the row is the next level's.
    /// </summary>
    public void OnRestart()
    {
        menuController.BackToStart(false);
        gameController._Restart(false, "0123456", false, interstitialDuringChallenge, false);
    }

    public void OnReviveButton()
    {
        waitingForReviveReward = true;
        Singleton<AdController>.Instance.ShowRewardedVideo();
    }

    /// <summary>
    /// Only the reward of the video asked for by the revive button revives.
    /// </summary>
    void OnRewardedVideoReceivedRewardEvent(string adUnitId, string label, float amount)
    {
        if (!waitingForReviveReward)
        {
            return;
        }
        waitingForReviveReward = false;

        menuController.StopRevive();
        menuController.HideRevive();
        StartCoroutine(gameController.Revive());

        lifetimeTotalRevivesUsed++;
        SaveLifetimeTotalRevivesUsed();
    }

    /// <summary>
    /// Counts the days played in a row: the same day keeps the count, the next day adds one, a gap
    /// starts again at 1.
    /// </summary>
    public void UpdateDayTimer()
    {
        int today = (int)(DateTime.Now.Date.Ticks / TimeSpan.TicksPerDay);
        int lastDay = PlayerPrefs.GetInt("LastDayPlayed", -1);
        if (lastDay == today)
        {
            return;
        }

        daysInARow = lastDay == today - 1 ? daysInARow + 1 : 1;
        PlayerPrefs.SetInt("DaysInARow", daysInARow);
        PlayerPrefs.SetInt("LastDayPlayed", today);
    }
    #endregion

    #region Saving
    public void SaveBestScore()
    {
        PlayerPrefs.SetInt("BestScore", bestScore);
    }

    public void SaveCoinCount()
    {
        PlayerPrefs.SetInt("CoinCount", coinCount);
    }

    public void SaveLeveledChallengeNumber()
    {
        PlayerPrefs.SetInt("LeveledChallengeNumber", leveledChallengeNumber);
    }

    public void SaveBallCompletions(int index)
    {
        PlayerPrefs.SetInt("Ball" + index, ballCompletions[index] ? 1 : 0);
    }

    public void SaveChallengeCompletions()
    {
        for (int i = 0; i < challengeCompletions.Length; i++)
        {
            PlayerPrefs.SetInt("Challenge" + i, challengeCompletions[i] ? 1 : 0);
        }
    }

    public void SaveLifetimeTotalGamesPlayed()
    {
        PlayerPrefs.SetInt("LifetimeTotalGamesPlayed", lifetimeTotalGamesPlayed);
    }

    public void SaveLifetimeTotalRevivesUsed()
    {
        PlayerPrefs.SetInt("LifetimeTotalRevivesUsed", lifetimeTotalRevivesUsed);
    }

    public void SaveSoundEnabled()
    {
        PlayerPrefs.SetInt("SoundEnabled", soundEnabled ? 1 : 0);
    }

    public void SaveVibrationEnabled()
    {
        PlayerPrefs.SetInt("VibrationEnabled", vibrationEnabled ? 1 : 0);
    }

    public void SaveControlsInverted()
    {
        PlayerPrefs.SetInt("ControlsInverted", controlsInverted ? 1 : 0);
    }
    #endregion

    #region Store and Social
    public IEnumerator PurchaseNoAds()
    {
        return WaitForBilling(false);
    }

    public void RestorePurchases()
    {
        StartCoroutine(WaitForBilling(true));
    }

    /// <summary>
    /// The loading icon shows until the store answers; only a paid answer removes the ads.
    /// </summary>
    private IEnumerator WaitForBilling(bool restore)
    {
        menuController.ShowLoadingIcon();

        Billing.Answer answer = null;
        if (restore)
        {
            Billing.Restore(noAdsProductId, result => answer = result);
        }
        else
        {
            Billing.Purchase(noAdsProductId, result => answer = result);
        }

        while (answer == null)
        {
            yield return null;
        }

        menuController.HideLoadingIcon();

        if (answer.paid)
        {
            isPremium = true;
            PlayerPrefs.SetInt("NoAdsPurchased", 1);

            Singleton<AdController>.Instance.isPremiumUser = true;
            Singleton<AdController>.Instance.RemoveBannerAd();
            menuController.RemoveRemoveAdsButton();

            if (!restore)
            {
                Singleton<TenjinController>.Instance.CompletedAndroidPurchase(answer.productId, answer.currency, 1, answer.price, answer.receipt, answer.signature);
            }
        }
    }

    public void ShowLeaderboard()
    {
        Social.ShowLeaderboardUI();
    }

    /// <summary>
    /// The store review is asked for once per install.
    /// </summary>
    public void TryShowReviewNag()
    {
        if (PlayerPrefs.GetInt("ReviewNagShown", 0) == 0)
        {
            PlayerPrefs.SetInt("ReviewNagShown", 1);
            Device.RequestStoreReview();
        }
    }

    public void OpenSyraroInstagram()
    {
        Application.OpenURL("http://studio.example/instagram");
    }
    #endregion
}
