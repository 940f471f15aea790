/*
 * Runs banner, interstitial and rewarded-video ads through the MoPub Android SDK, with a premium
 * flag read from PlayerPrefs. Awake sets the premium flag, Start initializes the SDK with or
 * without personalized consent, and delayed Invoke calls then request the first ads. SDK events
 * drive the shared availability flags and retry counters: a load sets a flag and resets its
 * counter, a failure retries up to five times, and dismiss, expire or close clears the flag and
 * requests the next ad. Remote config can later replace the delay and death-frequency thresholds,
 * and resuming the app may show an interstitial.
 */
using System;
using UnityEngine;
using Firebase.RemoteConfig;

public class AdController : Singleton<AdController>
{
    #region VARIABLES

    /// <summary>
    /// Set from the NoAdsPurchased preference in Awake. When true, banners are not created and
    /// interstitials are not shown, but rewarded videos still load and show.
    /// </summary>
    [HideInInspector]
	public bool isPremiumUser;
	/// <summary>
	/// Seconds of counted play on TimerManager.AdTimer after which willShowInterstitialAd allows an
	/// ad; remote key int_ad_delay can replace it.
	/// </summary>
	public int maxAdDelay = 25;
	public int bannerSize;
	/// <summary>
	/// An interstitial is allowed on every death count that is a multiple of this value; remote key
	/// int_ad_frequency can replace it.
	/// </summary>
	private int playerDeathAdThreshHold = 4;
	public int appResumeAdTime = 60; //to avoid too much fustration for player, we are not showing app resume ad to player for 60secs.

	/// <summary>
	/// Caps on retries after failed loads. The counters below reset to 0 on each successful load,
	/// so each cap limits consecutive failures.
	/// </summary>
	private int maxInterstitialRetryCount = 5;
	private int maxRewardedRetryCount = 5;
	private int interstitialRetryCount;
	private int rewardedRetryCount;

	/// <summary>
	/// Set when a rewarded video sends the user out of the app, and it blocks the resume
	/// interstitial while set. It is cleared 2 seconds after a reward is received.
	/// </summary>
	public bool hasShownRewardedVideo;
	/// <summary>
	/// Once willShowInterstitialAd has approved one ad, the looser first-ad rule (10 seconds or
	/// exactly 2 deaths) stops applying.
	/// </summary>
	private bool isFirstAdShown;
	private bool isTabletDevice;

	/// <summary>
	/// Set by the loaded event and cleared on dismiss or expire. isInterstitialAvailable reads only
	/// this flag and does not ask the SDK.
	/// </summary>
	private bool _isInterstitialAvailable;
    private bool _isRewardedVideoAvailable;

    /// <summary>
    /// Local clock time at the last pause. It is only written for non-premium users and is compared
    /// against the clock on resume.
    /// </summary>
    private System.DateTime pauseTime;

    #endregion

    #region MOPUB_AD_CONTROL

    /// <summary>
    /// Each ID is used both to initialize the SDK and to request, show or destroy ads of its type.
    /// </summary>
    private readonly string bannerAdUnit = "YOUR_BANNER_AD_UNIT_ID";
    private readonly string interstitialAdUnit = "YOUR_INTERSTITIAL_AD_UNIT_ID";
    private readonly string rewardedVideoAdUnit = "YOUR_REWARDED_VIDEO_AD_UNIT_ID";

    /// <summary>
    /// Each subscription pairs with a removal in OnDisable. A handler added here but not removed
    /// there leaves the static event holding this object after it is disabled.
    /// </summary>
    private void OnEnable()
    {
        // Listen to all events for illustration purposes
        MoPubManager.OnSdkInitializedEvent += OnSdkInitializedEvent;
        MoPubManager.OnConsentStatusChangedEvent += OnConsentStatusChangedEvent;
        MoPubManager.OnConsentDialogLoadedEvent += OnConsentDialogLoadedEvent;
        MoPubManager.OnConsentDialogFailedEvent += OnConsentDialogFailedEvent;
        MoPubManager.OnConsentDialogShownEvent += OnConsentDialogShownEvent;
        MoPubManager.OnAdLoadedEvent += OnAdLoadedEvent;
        MoPubManager.OnAdFailedEvent += OnAdFailedEvent;
        MoPubManager.OnAdClickedEvent += OnAdClickedEvent;
        MoPubManager.OnAdExpandedEvent += OnAdExpandedEvent;
        MoPubManager.OnAdCollapsedEvent += OnAdCollapsedEvent;
        MoPubManager.OnInterstitialLoadedEvent += OnInterstitialLoadedEvent;
        MoPubManager.OnInterstitialFailedEvent += OnInterstitialFailedEvent;
        MoPubManager.OnInterstitialShownEvent += OnInterstitialShownEvent;
        MoPubManager.OnInterstitialClickedEvent += OnInterstitialClickedEvent;
        MoPubManager.OnInterstitialDismissedEvent += OnInterstitialDismissedEvent;
        MoPubManager.OnInterstitialExpiredEvent += OnInterstitialExpiredEvent;
        MoPubManager.OnRewardedVideoLoadedEvent += OnRewardedVideoLoadedEvent;
        MoPubManager.OnRewardedVideoFailedEvent += OnRewardedVideoFailedEvent;
        MoPubManager.OnRewardedVideoExpiredEvent += OnRewardedVideoExpiredEvent;
        MoPubManager.OnRewardedVideoShownEvent += OnRewardedVideoShownEvent;
        MoPubManager.OnRewardedVideoClickedEvent += OnRewardedVideoClickedEvent;
        MoPubManager.OnRewardedVideoFailedToPlayEvent += OnRewardedVideoFailedToPlayEvent;
        MoPubManager.OnRewardedVideoReceivedRewardEvent += OnRewardedVideoReceivedRewardEvent;
        MoPubManager.OnRewardedVideoClosedEvent += OnRewardedVideoClosedEvent;
        MoPubManager.OnRewardedVideoLeavingApplicationEvent += OnRewardedVideoLeavingApplicationEvent;
        GDPRConsentManager.OnGDPRVerified += OnGDPRVerifiedEvent;
        FirebaseController.OnFirebaseRemoteConfigServiceReady += OnFirebaseRemoteConfigServiceReadyEvent;
    }

    private void OnDisable()
    {
        // Remove all event handlers
        MoPubManager.OnSdkInitializedEvent -= OnSdkInitializedEvent;
        MoPubManager.OnConsentStatusChangedEvent -= OnConsentStatusChangedEvent;
        MoPubManager.OnConsentDialogLoadedEvent -= OnConsentDialogLoadedEvent;
        MoPubManager.OnConsentDialogFailedEvent -= OnConsentDialogFailedEvent;
        MoPubManager.OnConsentDialogShownEvent -= OnConsentDialogShownEvent;
        MoPubManager.OnAdLoadedEvent -= OnAdLoadedEvent;
        MoPubManager.OnAdFailedEvent -= OnAdFailedEvent;
        MoPubManager.OnAdClickedEvent -= OnAdClickedEvent;
        MoPubManager.OnAdExpandedEvent -= OnAdExpandedEvent;
        MoPubManager.OnAdCollapsedEvent -= OnAdCollapsedEvent;
        MoPubManager.OnInterstitialLoadedEvent -= OnInterstitialLoadedEvent;
        MoPubManager.OnInterstitialFailedEvent -= OnInterstitialFailedEvent;
        MoPubManager.OnInterstitialShownEvent -= OnInterstitialShownEvent;
        MoPubManager.OnInterstitialClickedEvent -= OnInterstitialClickedEvent;
        MoPubManager.OnInterstitialDismissedEvent -= OnInterstitialDismissedEvent;
        MoPubManager.OnInterstitialExpiredEvent -= OnInterstitialExpiredEvent;
        MoPubManager.OnRewardedVideoLoadedEvent -= OnRewardedVideoLoadedEvent;
        MoPubManager.OnRewardedVideoFailedEvent -= OnRewardedVideoFailedEvent;
        MoPubManager.OnRewardedVideoExpiredEvent -= OnRewardedVideoExpiredEvent;
        MoPubManager.OnRewardedVideoShownEvent -= OnRewardedVideoShownEvent;
        MoPubManager.OnRewardedVideoClickedEvent -= OnRewardedVideoClickedEvent;
        MoPubManager.OnRewardedVideoFailedToPlayEvent -= OnRewardedVideoFailedToPlayEvent;
        MoPubManager.OnRewardedVideoReceivedRewardEvent -= OnRewardedVideoReceivedRewardEvent;
        MoPubManager.OnRewardedVideoClosedEvent -= OnRewardedVideoClosedEvent;
        MoPubManager.OnRewardedVideoLeavingApplicationEvent -= OnRewardedVideoLeavingApplicationEvent;
        GDPRConsentManager.OnGDPRVerified -= OnGDPRVerifiedEvent;
        FirebaseController.OnFirebaseRemoteConfigServiceReady -= OnFirebaseRemoteConfigServiceReadyEvent;
    }

    /// <summary>
    /// Reads the purchase flag before Start runs, so InitMopub already sees the premium state.
    /// </summary>
    void Awake()
    {
        if (PlayerPrefs.GetInt("NoAdsPurchased", 0) == 1)
        {
            isPremiumUser = true;
        }
    }

    /// <summary>
    /// A stored value of 0, or no stored value, means no personalized consent. Any other value
    /// counts as consent.
    /// </summary>
    void Start()
    {
        // Check for GDPR Status
        bool consentStatus = (PlayerPrefs.GetInt("isPersonalizedContentallowed", 0) == 0) ? false : true;

        // Initialize MoPUB SDK
        InitMopub(consentStatus);
    }

    /// <summary>
    /// With consent, the SDK is initialized once for each of the three ad units. Without consent,
    /// only the banner unit is initialized, with an AdMob mediation setting attached. Plugins for
    /// all three units load either way. The first requests are delayed 1 second by Invoke, which
    /// finds the methods by their names, so renaming LoadInterstitials or LoadRewardedVideo
    /// silently stops those requests.
    /// </summary>
    private void InitMopub(bool consentStatus)
    {
        // Set Debug settings
        if (Debug.isDebugBuild)
        {
            // Only debug builds force GDPR to apply.
            MoPubAndroid.ForceGdprApplicable();
        }

        // Initialize SDK Network - AdUnit IDs
        if (consentStatus)
        {
            MoPubAndroid.InitializeSdk(bannerAdUnit);
            MoPubAndroid.InitializeSdk(interstitialAdUnit);
            MoPubAndroid.InitializeSdk(rewardedVideoAdUnit);
        }
        else
        {
            MoPubAndroid.InitializeSdk(new MoPubBase.SdkConfiguration
            {
                AdUnitId = bannerAdUnit,
                MediationSettings = new[] { new MoPubBase.MediationSetting.AdMob { { "npa", "1" } } }
            });
        }

        // Load AD Plugins
        MoPubAndroid.LoadBannerPluginsForAdUnits(new[] { bannerAdUnit });
        MoPubAndroid.LoadInterstitialPluginsForAdUnits(new[] { interstitialAdUnit });
        MoPubAndroid.LoadRewardedVideoPluginsForAdUnits(new[] { rewardedVideoAdUnit });

        // Load Ads
        if (!isPremiumUser)
        {
            Invoke("LoadInterstitials", 1f);
        }
        Invoke("LoadRewardedVideo", 1f);
    }

    /// <summary>
    /// Returns the cached flag. When the flag is false, the call also sends a new load request, so
    /// polling it sends one request per call until the loaded event arrives.
    /// </summary>
    public bool isInterstitialAvailable()
    {
        if (_isInterstitialAvailable) return true;

        // Load Interstitial
        LoadInterstitials();

        return false;
    }

    public bool isRewardedVideoAvailable()
    {
        // Either the SDK's own check or the cached flag counts as available. Otherwise a load is
        // requested and false is returned.
        if (MoPubAndroid.HasRewardedVideo(rewardedVideoAdUnit) || _isRewardedVideoAvailable) return true;

        // Load Video
        LoadRewardedVideo();

        return false;
    }

    /// <summary>
    /// Places the banner at bottom center. OnAdFailedEvent and OnGDPRVerifiedEvent reach this
    /// method by name through Invoke.
    /// </summary>
    public void LoadBanner()
    {
        if (!isPremiumUser)
        {
            // Create Banner - "BottomCenter" refers to the ad banner position
            MoPubAndroid.CreateBanner(bannerAdUnit, MoPubBase.AdPosition.BottomCenter);

            // Show Banner
            MoPubAndroid.ShowBanner(bannerAdUnit, true);
        }
    }

    /// <summary>
    /// Runs whether or not the user is premium.
    /// </summary>
    public void RemoveBannerAd()
    {
        // Destroy Banner
        MoPubAndroid.DestroyBanner(bannerAdUnit);
    }

    void LoadInterstitials()
    {
        // Load Interstitial
        MoPubAndroid.RequestInterstitialAd(interstitialAdUnit, string.Empty, string.Empty);
    }

    /// <summary>
    /// The availability check runs first, so a premium user with no loaded ad still triggers a load
    /// request here.
    /// </summary>
    public void ShowInterstitials()
    {
        // Show Interstitial
        if (isInterstitialAvailable() && !isPremiumUser)
        {
            MoPubAndroid.ShowInterstitialAd(interstitialAdUnit);
        }
    }

    public void LoadRewardedVideo()
    {
        // Load RV
        MoPubAndroid.RequestRewardedVideo(rewardedVideoAdUnit, null, null, null, 99999, 99999);
    }

    public void ShowRewardedVideo()
    {
        if (isRewardedVideoAvailable())
        {
            MoPubAndroid.ShowRewardedVideo(rewardedVideoAdUnit);
        }
    }

    /// <summary>
    /// Decides whether gameplay may show an interstitial now and does not show it itself. With a
    /// loaded ad, it allows one when AdTimer has reached maxAdDelay or the death count is a
    /// multiple of playerDeathAdThreshHold; before the first approval, 10 seconds or exactly 2
    /// deaths also suffice. Example with the defaults 25 and 4: AdTimer 12 with 3 deaths is true
    /// only before the first approval, and AdTimer 12 with 8 deaths is true because 8 % 4 == 0. A
    /// death count of 0 also passes the modulo test.
    /// </summary>
    public bool willShowInterstitialAd ()
	{
		if (isInterstitialAvailable ()) {
			if (TimerManager.Instance.AdTimer >= maxAdDelay || Singleton<AppController>.Instance.totalDeathCount % playerDeathAdThreshHold == 0) {
				isFirstAdShown = true;
				return true;
			}

			if (!isFirstAdShown) {
				if (TimerManager.Instance.AdTimer >= 10 || Singleton<AppController>.Instance.totalDeathCount == 2) {
					isFirstAdShown = true;
					return true;
				}
			}
		}
		return false;
	}

    // Event handlers
    // https://developers.mopub.com/docs/mediation/networks/unity/android/#event-listeners
    void OnSdkInitializedEvent(string adUnitId) { }
    void OnConsentStatusChangedEvent(MoPubBase.Consent.Status oldStatus, MoPubBase.Consent.Status newStatus, bool canCollectPersonalInfo) { }
    void OnConsentDialogLoadedEvent() { }
    void OnConsentDialogFailedEvent(string err) { }
    void OnConsentDialogShownEvent() { }
    void OnAdLoadedEvent(string adUnitId, float height) { }
    /// <summary>
    /// Any banner failure schedules LoadBanner 5 seconds later. Unlike the interstitial and
    /// rewarded paths, it has no retry counter.
    /// </summary>
    void OnAdFailedEvent(string adUnitId, string error)
    {
        if (!isPremiumUser)
        {
            Invoke("LoadBanner", 5f);
        }
    }
    void OnAdClickedEvent(string adUnitId) { }
    void OnAdExpandedEvent(string adUnitId) { }
    void OnAdCollapsedEvent(string adUnitId) { }
    /// <summary>
    /// Resetting the counter here makes maxInterstitialRetryCount a limit on consecutive failures.
    /// </summary>
    void OnInterstitialLoadedEvent(string adUnitId)
    {
        _isInterstitialAvailable = true;
        interstitialRetryCount = 0;
    }

    /// <summary>
    /// Example: after five failures in a row the counter is 5, the check fails, and retries stop
    /// until something else calls LoadInterstitials, such as isInterstitialAvailable.
    /// </summary>
    void OnInterstitialFailedEvent(string adUnitId, string error)
    {
        // Retry Loading
        if (interstitialRetryCount < maxInterstitialRetryCount)
        {
            interstitialRetryCount++;
            Invoke("LoadInterstitials", 1f);
        }
    }

    void OnInterstitialShownEvent(string adUnitId) { }
    void OnInterstitialClickedEvent(string adUnitId) { }
    /// <summary>
    /// Clearing the flag before the new request keeps a used ad from being reported as ready.
    /// Zeroing AdTimer restarts the maxAdDelay countdown in willShowInterstitialAd.
    /// </summary>
    void OnInterstitialDismissedEvent(string adUnitId)
    {
        _isInterstitialAvailable = false;
        LoadInterstitials();

        // Reset Ad Timer
        TimerManager.Instance.AdTimer = 0;
    }
    void OnInterstitialExpiredEvent(string adUnitId)
    {
        _isInterstitialAvailable = false;
        LoadInterstitials();
    }
    void OnRewardedVideoLoadedEvent(string adUnitId)
    {
        _isRewardedVideoAvailable = true;
        rewardedRetryCount = 0;
    }

    /// <summary>
    /// Mirrors the interstitial retry: at most maxRewardedRetryCount consecutive retries, each 1
    /// second apart.
    /// </summary>
    void OnRewardedVideoFailedEvent(string adUnitId, string error)
    {
        // Retry Loading
        if (rewardedRetryCount < maxRewardedRetryCount)
        {
            rewardedRetryCount++;
            Invoke("LoadRewardedVideo", 1f);
        }
    }

    void OnRewardedVideoExpiredEvent(string adUnitId)
    {
        _isRewardedVideoAvailable = false;
        LoadRewardedVideo();
    }
    void OnRewardedVideoShownEvent(string adUnitId) { }
    void OnRewardedVideoClickedEvent(string adUnitId) { }
    /// <summary>
    /// Failed playback, expiry and close all clear the flag and request the next video.
    /// </summary>
    void OnRewardedVideoFailedToPlayEvent(string adUnitId, string error)
    {
        _isRewardedVideoAvailable = false;
        LoadRewardedVideo();
    }
    /// <summary>
    /// Two seconds later ActivateOnResumeInterstitial clears hasShownRewardedVideo, so the resume
    /// interstitial can show again.
    /// </summary>
    void OnRewardedVideoReceivedRewardEvent(string adUnitId, string label, float amount)
    {
        // Lets check users for app resume ad
        Invoke("ActivateOnResumeInterstitial", 2f);
    }

    void OnRewardedVideoClosedEvent(string adUnitId)
    {
        _isRewardedVideoAvailable = false;
        LoadRewardedVideo();
    }

    /// <summary>
    /// Leaving the app through a rewarded ad sets the flag that blocks the resume interstitial, so
    /// coming back from that ad does not show one.
    /// </summary>
    void OnRewardedVideoLeavingApplicationEvent(string adUnitId)
    {
        hasShownRewardedVideo = true;
    }

    private void ActivateOnResumeInterstitial()
    {
        // Lets check users for app resume ad
        Singleton<AdController>.Instance.hasShownRewardedVideo = false;
    }

    /// <summary>
    /// A pause records the time. A resume shows an interstitial when the app was away at least
    /// appResumeAdTime seconds, an ad is loaded and the rewarded-leave flag is clear. Example: a
    /// resume 65 seconds after the pause passes the 60-second default. The int cast truncates, so
    /// 59.9 seconds does not qualify.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (!isPremiumUser)
        {
            if (pauseStatus)
            {
                pauseTime = System.DateTime.Now;
            }
            else
            {
                // Calculate Tinmer
                var diffTime = System.DateTime.Now - pauseTime;

                // Show app resume Ad if user has not watched any RV
                if ((int)diffTime.TotalSeconds >= appResumeAdTime && isInterstitialAvailable() && !hasShownRewardedVideo)
                {
                    ShowInterstitials();
                }
            }
        }
    }

    /// <summary>
    /// Passes the consent answer to AppController, MoPub and the analytics SDKs, then requests a
    /// banner one second later for non-premium users. Granting starts GameAnalytics and Fabric.
    /// Revoking ends the GameAnalytics session and makes no Fabric call.
    /// </summary>
    void OnGDPRVerifiedEvent(bool status)
    {
        // Update GDPR Confent status
        Singleton<AppController>.Instance.gdprOptIn = status;

        // Initialize Analytics SDK
        if (status)
        {
            // Authorize GDPR in MoPub SDK 
            MoPubAndroid.PartnerApi.GrantConsent();

            // Start Game Analytics if consent is already received
            GameAnalyticsSDK.GameAnalytics.Initialize();

            // Start Crashlytics is consent is already received
            Fabric.Runtime.Fabric.Initialize();
        }
        else
        {
            // Revoke GDPR in MoPub SDK 
            MoPubAndroid.PartnerApi.RevokeConsent();

            // Stop Game Analytics if user dont want to participate in GDPR
            GameAnalyticsSDK.GameAnalytics.EndSession();
        }

        if (!isPremiumUser)
        {
            Invoke("LoadBanner", 1);
        }
    }

    #endregion

    #region ADS_ON_REMOTE

    /// <summary>
    /// RemoteConfig.GetLong returns the current field value when the key was not fetched, so unset
    /// keys keep the defaults. The long result is narrowed with an int cast.
    /// </summary>
    void OnFirebaseRemoteConfigServiceReadyEvent()
    {
        maxAdDelay = (int)FirebaseController.remoteConfig.GetLong("int_ad_delay", maxAdDelay);
        playerDeathAdThreshHold = (int)FirebaseController.remoteConfig.GetLong("int_ad_frequency", playerDeathAdThreshHold);
    }

    #endregion
}
