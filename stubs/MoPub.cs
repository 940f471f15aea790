// Stand-in for the MoPub ads SDK (MoPubManager events, MoPubAndroid calls, MoPubBase types).
// Requests answer at once through the MoPubManager events: loaded, or failed with "no fill" when
// MoPubAndroid.noFill is true (starts from the environment variable MOPUB_NO_FILL = "1"). With
// MOPUB_CLICK = "1" a shown rewarded video is clicked and leaves the application before its reward;
// with MoPubAndroid.failToPlay (MOPUB_FAIL_TO_PLAY = "1") it fails to play and is gone.
using System;
using System.Collections.Generic;
using System.Linq;

public class MoPubBase
{
    public enum AdPosition
    {
        TopLeft,
        TopCenter,
        TopRight,
        Centered,
        BottomLeft,
        BottomCenter,
        BottomRight
    }

    public class Consent
    {
        public enum Status
        {
            Unknown,
            Denied,
            DoNotTrack,
            PotentialWhitelist,
            Consented
        }
    }

    public class MediationSetting : Dictionary<string, object>
    {
        public class AdMob : MediationSetting
        {
        }
    }

    public class SdkConfiguration
    {
        public string AdUnitId;
        public MediationSetting[] MediationSettings;
    }
}

public static class MoPubManager
{
#pragma warning disable CS0067 // events the game subscribes to that the stand-in never raises
    public static event Action<string> OnSdkInitializedEvent;
    public static event Action<MoPubBase.Consent.Status, MoPubBase.Consent.Status, bool> OnConsentStatusChangedEvent;
    public static event Action OnConsentDialogLoadedEvent;
    public static event Action<string> OnConsentDialogFailedEvent;
    public static event Action OnConsentDialogShownEvent;
    public static event Action<string, float> OnAdLoadedEvent;
    public static event Action<string, string> OnAdFailedEvent;
    public static event Action<string> OnAdClickedEvent;
    public static event Action<string> OnAdExpandedEvent;
    public static event Action<string> OnAdCollapsedEvent;
    public static event Action<string> OnInterstitialLoadedEvent;
    public static event Action<string, string> OnInterstitialFailedEvent;
    public static event Action<string> OnInterstitialShownEvent;
    public static event Action<string> OnInterstitialClickedEvent;
    public static event Action<string> OnInterstitialDismissedEvent;
    public static event Action<string> OnInterstitialExpiredEvent;
    public static event Action<string> OnRewardedVideoLoadedEvent;
    public static event Action<string, string> OnRewardedVideoFailedEvent;
    public static event Action<string> OnRewardedVideoExpiredEvent;
    public static event Action<string> OnRewardedVideoShownEvent;
    public static event Action<string> OnRewardedVideoClickedEvent;
    public static event Action<string, string> OnRewardedVideoFailedToPlayEvent;
    public static event Action<string, string, float> OnRewardedVideoReceivedRewardEvent;
    public static event Action<string> OnRewardedVideoClosedEvent;
    public static event Action<string> OnRewardedVideoLeavingApplicationEvent;
#pragma warning restore CS0067

    internal static void SdkInitialized(string adUnitId) { OnSdkInitializedEvent?.Invoke(adUnitId); }
    internal static void AdLoaded(string adUnitId, float height) { OnAdLoadedEvent?.Invoke(adUnitId, height); }
    internal static void AdFailed(string adUnitId, string error) { OnAdFailedEvent?.Invoke(adUnitId, error); }
    internal static void InterstitialLoaded(string adUnitId) { OnInterstitialLoadedEvent?.Invoke(adUnitId); }
    internal static void InterstitialFailed(string adUnitId, string error) { OnInterstitialFailedEvent?.Invoke(adUnitId, error); }
    internal static void InterstitialShown(string adUnitId) { OnInterstitialShownEvent?.Invoke(adUnitId); }
    internal static void InterstitialDismissed(string adUnitId) { OnInterstitialDismissedEvent?.Invoke(adUnitId); }
    internal static void RewardedVideoLoaded(string adUnitId) { OnRewardedVideoLoadedEvent?.Invoke(adUnitId); }
    internal static void RewardedVideoFailed(string adUnitId, string error) { OnRewardedVideoFailedEvent?.Invoke(adUnitId, error); }
    internal static void RewardedVideoFailedToPlay(string adUnitId, string error) { OnRewardedVideoFailedToPlayEvent?.Invoke(adUnitId, error); }
    internal static void RewardedVideoShown(string adUnitId) { OnRewardedVideoShownEvent?.Invoke(adUnitId); }
    internal static void RewardedVideoClicked(string adUnitId) { OnRewardedVideoClickedEvent?.Invoke(adUnitId); }
    internal static void RewardedVideoLeavingApplication(string adUnitId) { OnRewardedVideoLeavingApplicationEvent?.Invoke(adUnitId); }
    internal static void RewardedVideoReceivedReward(string adUnitId, string label, float amount) { OnRewardedVideoReceivedRewardEvent?.Invoke(adUnitId, label, amount); }
    internal static void RewardedVideoClosed(string adUnitId) { OnRewardedVideoClosedEvent?.Invoke(adUnitId); }
}

public static class MoPubAndroid
{
    public static bool noFill = Environment.GetEnvironmentVariable("MOPUB_NO_FILL") == "1";
    public static bool failToPlay = Environment.GetEnvironmentVariable("MOPUB_FAIL_TO_PLAY") == "1";

    private static HashSet<string> loadedInterstitials = new HashSet<string>();
    private static HashSet<string> loadedRewardedVideos = new HashSet<string>();

    public static class PartnerApi
    {
        public static void GrantConsent()
        {
            Console.WriteLine("[MoPub] GrantConsent");
        }

        public static void RevokeConsent()
        {
            Console.WriteLine("[MoPub] RevokeConsent");
        }
    }

    public static void ForceGdprApplicable()
    {
        Console.WriteLine("[MoPub] ForceGdprApplicable");
    }

    public static void InitializeSdk(string adUnitId)
    {
        Console.WriteLine("[MoPub] InitializeSdk " + adUnitId);
        MoPubManager.SdkInitialized(adUnitId);
    }

    public static void InitializeSdk(MoPubBase.SdkConfiguration configuration)
    {
        string settings = string.Join(" ", configuration.MediationSettings.SelectMany(s => s).Select(p => p.Key + "=" + p.Value));
        Console.WriteLine("[MoPub] InitializeSdk " + configuration.AdUnitId + " " + settings);
        MoPubManager.SdkInitialized(configuration.AdUnitId);
    }

    public static void LoadBannerPluginsForAdUnits(string[] adUnitIds)
    {
        Console.WriteLine("[MoPub] LoadBannerPluginsForAdUnits " + string.Join(" ", adUnitIds));
    }

    public static void LoadInterstitialPluginsForAdUnits(string[] adUnitIds)
    {
        Console.WriteLine("[MoPub] LoadInterstitialPluginsForAdUnits " + string.Join(" ", adUnitIds));
    }

    public static void LoadRewardedVideoPluginsForAdUnits(string[] adUnitIds)
    {
        Console.WriteLine("[MoPub] LoadRewardedVideoPluginsForAdUnits " + string.Join(" ", adUnitIds));
    }

    public static void CreateBanner(string adUnitId, MoPubBase.AdPosition position)
    {
        Console.WriteLine("[MoPub] CreateBanner " + adUnitId + " " + position);
        if (noFill)
        {
            MoPubManager.AdFailed(adUnitId, "no fill");
        }
        else
        {
            // The height is fixed at 50 in this stub, while MoPub passes the loaded banner's real
            // height.
            MoPubManager.AdLoaded(adUnitId, 50f);
        }
    }

    public static void ShowBanner(string adUnitId, bool shouldShow)
    {
        Console.WriteLine("[MoPub] ShowBanner " + adUnitId + " " + shouldShow);
    }

    public static void DestroyBanner(string adUnitId)
    {
        Console.WriteLine("[MoPub] DestroyBanner " + adUnitId);
    }

    public static void RequestInterstitialAd(string adUnitId, string keywords, string userDataKeywords)
    {
        Console.WriteLine("[MoPub] RequestInterstitialAd " + adUnitId);
        if (noFill)
        {
            MoPubManager.InterstitialFailed(adUnitId, "no fill");
        }
        else
        {
            loadedInterstitials.Add(adUnitId);
            MoPubManager.InterstitialLoaded(adUnitId);
        }
    }

    public static void ShowInterstitialAd(string adUnitId)
    {
        Console.WriteLine("[MoPub] ShowInterstitialAd " + adUnitId);
        if (!loadedInterstitials.Contains(adUnitId))
        {
            return;
        }
        // Shown and dismissed follow at once with no player action, unlike a real interstitial,
        // which stays up until the player closes it.
        MoPubManager.InterstitialShown(adUnitId);
        loadedInterstitials.Remove(adUnitId);
        MoPubManager.InterstitialDismissed(adUnitId);
    }

    public static void RequestRewardedVideo(string adUnitId, List<MoPubBase.MediationSetting> mediationSettings, string keywords, string userDataKeywords, double latitude, double longitude)
    {
        Console.WriteLine("[MoPub] RequestRewardedVideo " + adUnitId);
        if (noFill)
        {
            MoPubManager.RewardedVideoFailed(adUnitId, "no fill");
        }
        else
        {
            loadedRewardedVideos.Add(adUnitId);
            MoPubManager.RewardedVideoLoaded(adUnitId);
        }
    }

    public static bool HasRewardedVideo(string adUnitId)
    {
        bool loaded = loadedRewardedVideos.Contains(adUnitId);
        Console.WriteLine("[MoPub] HasRewardedVideo " + adUnitId + " " + loaded);
        return loaded;
    }

    public static void ShowRewardedVideo(string adUnitId)
    {
        Console.WriteLine("[MoPub] ShowRewardedVideo " + adUnitId);
        if (!loadedRewardedVideos.Contains(adUnitId))
        {
            return;
        }
        if (failToPlay)
        {
            loadedRewardedVideos.Remove(adUnitId);
            MoPubManager.RewardedVideoFailedToPlay(adUnitId, "failed to play");
            return;
        }
        // Shown, reward and closed all fire inside this call, so the game's handlers run before
        // ShowRewardedVideo returns; in MoPub they arrive later, as the video plays and is closed.
        MoPubManager.RewardedVideoShown(adUnitId);
        if (Environment.GetEnvironmentVariable("MOPUB_CLICK") == "1")
        {
            MoPubManager.RewardedVideoClicked(adUnitId);
            MoPubManager.RewardedVideoLeavingApplication(adUnitId);
        }
        // The reward is always an empty label and an amount of 1, while MoPub passes the reward
        // set up for the ad unit.
        MoPubManager.RewardedVideoReceivedReward(adUnitId, "", 1f);
        loadedRewardedVideos.Remove(adUnitId);
        MoPubManager.RewardedVideoClosed(adUnitId);
    }
}
