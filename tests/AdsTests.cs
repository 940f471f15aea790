using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Consent, ads, remote config, attribution.
/// </summary>
public class AdsTests
{
    [Fact]
    public void ConsentAnswerAndItsChangeReachAdsAnalyticsAndAttribution()
    {
        // A new install consents: the answer at start reaches every service, the banner a second later.
        Play play = new Play();
        InOrder(play.Printed, "[MoPub] InitializeSdk YOUR_INTERSTITIAL_AD_UNIT_ID", "Stored consent: True", "[MoPub] GrantConsent",
            "[GameAnalytics] Initialize", "[Fabric] Initialize", "[Tenjin] OptIn", "[Tenjin] Connect");
        Assert.DoesNotContain("CreateBanner", play.Printed);
        play.Run("wait 1");
        Assert.Contains("[MoPub] CreateBanner YOUR_BANNER_AD_UNIT_ID", play.Printed);

        // Switched off: revoked, analytics session ended, attribution opted out; the choice is saved.
        int mark = play.Printed.Length;
        play.Run("click ToggleButton.btnToggle");
        string off = play.Printed.Substring(mark);
        InOrder(off, "Changed consent: False", "[MoPub] RevokeConsent", "[GameAnalytics] EndSession", "[Tenjin] OptOut", "[Tenjin] Connect");
        Assert.DoesNotContain("Initialize", off);
        Assert.False(play.scene.app.gdprOptIn);

        // The next launch answers the saved refusal: non-personalised ads, no progression events.
        play = new Play(true);
        InOrder(play.Printed, "[MoPub] InitializeSdk YOUR_BANNER_AD_UNIT_ID npa=1", "Stored consent: False", "[MoPub] RevokeConsent", "[Tenjin] OptOut");
        Assert.DoesNotContain("GrantConsent", play.Printed);
        play.StartRound();
        Assert.DoesNotContain("NewProgressionEvent", play.Printed);

        // Switched back on.
        mark = play.Printed.Length;
        play.Run("click ToggleButton.btnToggle");
        InOrder(play.Printed.Substring(mark), "Changed consent: True", "[MoPub] GrantConsent", "[GameAnalytics] Initialize", "[Tenjin] OptIn");
        Assert.True(play.scene.app.gdprOptIn);
        Assert.Equal(1, PlayerPrefs.GetInt("isPersonalizedContentallowed"));

        // A resume before the consent answer connects nothing; a resume after it connects again.
        play = new Play(true, "pause 0");
        Assert.DoesNotContain("[Tenjin]", play.Printed.Substring(0, play.Printed.IndexOf("Stored consent")));
        int connects = play.Count("[Tenjin] Connect");
        play.Run("pause 0");
        Assert.Equal(connects + 1, play.Count("[Tenjin] Connect"));
    }

    [Fact]
    public void RemoteValuesReplaceTheAdDefaults()
    {
        // No file: the fetch fails and the defaults stay.
        Play play = new Play();
        play.Run("wait 2");
        Assert.Contains("[Firebase] FetchAsync Failure", play.Printed);
        Assert.Equal(25, play.scene.ads.maxAdDelay);
        Assert.Equal(4, DeathThreshold(play));

        play = LaunchWithRemoteConfig("{ \"int_ad_delay\": 40, \"int_ad_frequency\": 3 }");
        Assert.Equal(40, play.scene.ads.maxAdDelay);
        Assert.Equal(3, DeathThreshold(play));

        // A key not fetched keeps its default.
        play = LaunchWithRemoteConfig("{ \"int_ad_frequency\": \"2\" }");
        Assert.Equal(25, play.scene.ads.maxAdDelay);
        Assert.Equal(2, DeathThreshold(play));
    }

    [Fact]
    public void InterstitialShowsAtRoundEndWhenTheDeathCountSaysSo()
    {
        Play play = new Play("seed 1", "pref LeveledChallengeNumber 1");

        // A first short round: neither the delay nor the death count says so.
        DieAndGoHome(play);
        Assert.Equal(1, play.scene.app.totalDeathCount);
        Assert.DoesNotContain("ShowInterstitialAd", play.Printed);
        Assert.True(TimerManager.Instance.AdTimer > 0);

        // The second death brings the first ad; its dismissal resets the ad timer.
        DieAndGoHome(play);
        Assert.Equal(2, play.scene.app.totalDeathCount);
        Assert.Contains("[MoPub] ShowInterstitialAd", play.Printed);
        Assert.Equal(0, TimerManager.Instance.AdTimer);
    }

    [Fact]
    public void InterstitialRuleDelayDeathCountFirstAdAndPremium()
    {
        Play play = new Play();
        play.Run("wait 1.1");
        AdController ads = play.scene.ads;

        Assert.False(WillShow(play, 9, 1));
        // The first ad comes after 10 s of play or exactly on the second death; later ads do not.
        Assert.True(WillShow(play, 0, 2));
        Assert.False(WillShow(play, 0, 2));
        Assert.False(WillShow(play, 24, 5));
        Assert.True(WillShow(play, ads.maxAdDelay, 5));
        Assert.True(WillShow(play, 0, 8));

        play = new Play();
        play.Run("wait 1.1");
        Assert.True(WillShow(play, 10, 1));

        // A premium player (the purchase saved): no banner, and no interstitial even once one is loaded.
        play = new Play("pref NoAdsPurchased 1");
        play.Run("wait 2", "click AdController.ShowInterstitials", "click AdController.ShowInterstitials");
        Assert.Contains("RequestInterstitialAd", play.Printed);
        Assert.DoesNotContain("CreateBanner", play.Printed);
        Assert.DoesNotContain("ShowInterstitialAd", play.Printed);
    }

    [Fact]
    public void LongPauseShowsInterstitialUnlessARewardedVideoSentThePlayerAway()
    {
        Play play = new Play("set AdController.appResumeAdTime 1");
        play.Run("wait 1.1", "pause 0.2");
        Assert.DoesNotContain("ShowInterstitialAd", play.Printed);
        play.Run("pause 1.1");
        Assert.Equal(1, play.Count("[MoPub] ShowInterstitialAd"));

        // A rewarded video whose ad took the player out of the app: the return shows none, until two
        // seconds of play after the reward.
        Environment.SetEnvironmentVariable("MOPUB_CLICK", "1");
        play.Run("click AdController.ShowRewardedVideo", "pause 1.1");
        Assert.Equal(1, play.Count("[MoPub] ShowInterstitialAd"));
        play.Run("wait 2.1", "pause 1.1");
        Assert.Equal(2, play.Count("[MoPub] ShowInterstitialAd"));
    }

    [Fact]
    public void FailedAdLoadsRetryUpToTheirLimit()
    {
        Play play = new Play();
        MoPubAndroid.noFill = true;
        play.Run("wait 12");
        Assert.Equal(6, play.Count("RequestInterstitialAd"));
        Assert.Equal(6, play.Count("RequestRewardedVideo"));
        // The banner retries every 5 s without a limit.
        Assert.Equal(3, play.Count("CreateBanner"));
        // Nothing loaded: an ad that is due does not show.
        Assert.False(WillShow(play, 30, 4));

        // A rewarded video that fails to play is requested again.
        play = new Play();
        play.Run("wait 1.1");
        MoPubAndroid.failToPlay = true;
        int requests = play.Count("RequestRewardedVideo");
        play.Run("click AdController.ShowRewardedVideo");
        Assert.Equal(requests + 1, play.Count("RequestRewardedVideo"));
    }

    private static bool WillShow(Play play, float adTimer, int deaths)
    {
        TimerManager.Instance.AdTimer = adTimer;
        play.scene.app.totalDeathCount = deaths;
        return play.scene.ads.willShowInterstitialAd();
    }

    private static Play LaunchWithRemoteConfig(string json)
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, json);
        try
        {
            // After the launch (a new install clears REMOTE_CONFIG), before the fetch a second in.
            Play play = new Play();
            Environment.SetEnvironmentVariable("REMOTE_CONFIG", path);
            play.Run("wait 2");
            Assert.Contains("[Firebase] FetchAsync Success", play.Printed);
            return play;
        }
        finally
        {
            Environment.SetEnvironmentVariable("REMOTE_CONFIG", null);
            File.Delete(path);
        }
    }

    private static int DeathThreshold(Play play)
    {
        FieldInfo field = typeof(AdController).GetField("playerDeathAdThreshHold", BindingFlags.Instance | BindingFlags.NonPublic);
        return (int)field.GetValue(play.scene.ads);
    }

    /// <summary>
    /// Starts a round, drags the pole off the row so the ball misses, and waits for the home screen.
    /// </summary>
    private static void DieAndGoHome(Play play)
    {
        int deaths = play.scene.app.totalDeathCount;
        play.StartRound();
        play.Run("wait 1");
        play.TurnPoleAway();
        play.Run("wait 5", "release");
        Assert.Equal(deaths + 1, play.scene.app.totalDeathCount);
        Assert.True(play.scene.menu.startButtonClickable);
    }

    private static void InOrder(string text, params string[] parts)
    {
        int at = 0;
        foreach (string part in parts)
        {
            at = text.IndexOf(part, at, StringComparison.Ordinal);
            Assert.True(at >= 0, "missing in order: " + part);
        }
    }
}
