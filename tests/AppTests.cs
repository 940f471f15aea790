using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// AppController: the launch from saved progress, the end of a round, the revive, the level
/// passed, the remove-ads purchase, the day streak and the saved settings.
/// </summary>
public class AppTests
{
    [Fact]
    public void NewInstallPlaysTheTutorialThenLevelOne()
    {
        Play play = new Play("seed 1");
        Assert.Null(play.Text("LevelNow")); // the tutorial has no level bar
        play.StartRound();
        play.Run("wait 2");
        Assert.Equal("Hold and swipe!", play.Text("TutorialTitle"));

        play.Run("click MenuController.OnTutorialOkay", "wait 2");
        Assert.Null(play.Text("TutorialTitle"));
        Assert.Equal("1", play.Text("LevelNow"));
        Assert.Equal(1, PlayerPrefs.GetInt("LeveledChallengeNumber"));
    }

    [Fact]
    public void LaunchShowsTheSavedProgress()
    {
        Play play = new Play("pref BestScore 7", "pref LeveledChallengeNumber 4", "pref NoAdsPurchased 1",
            "pref LifetimeTotalRevivesUsed 2", "pref Challenge3 1", "pref Ball5 1");
        Assert.Equal("best: 7", Ui<Text>(play, "BestText").text);
        Assert.Equal("4", play.Text("LevelNow"));
        Assert.Equal("5", play.Text("LevelNext"));
        Assert.False(Ui<Image>(play, "RemoveAdsButton").gameObject.activeSelf);
        Assert.DoesNotContain("CreateBanner", play.Printed);
        Assert.Equal(2, play.scene.app.lifetimeTotalRevivesUsed);
        Assert.True(play.scene.app.challengeCompletions[3]);
        Assert.True(play.scene.app.ballCompletions[1]);
        Assert.True(play.scene.app.ballCompletions[5]);
        Assert.False(play.scene.app.ballCompletions[6]);
    }

    /// <summary>
    /// A short run ends at once; a run past revivePlatfromThreshHold gets the revive countdown, and
    /// "No Thanks" brings the home screen with the best score, which is saved.
    /// </summary>
    [Fact]
    public void DeathSavesTheBestAndReturnsHome()
    {
        Play play = new Play("seed 1", "pref LeveledChallengeNumber 1", "pref BestScore 3");
        play.StartRound();
        play.Run("wait 0.5");
        Die(play);
        Assert.Null(play.Text("ReviveText"));
        Assert.Equal("best: 3", play.Text("BestText"));

        play.StartRound();
        play.Run("wait 3");
        Die(play);
        int score = int.Parse(play.Text("ScoreText"));
        Assert.True(score > 3);
        Assert.Equal("4", play.Text("ReviveText"));
        Assert.Equal(score, PlayerPrefs.GetInt("BestScore"));

        play.Run("wait 1.2", "click MenuController.OnContinueTapped", "wait 1");
        Assert.Null(play.Text("ReviveText"));
        Assert.Equal("best: " + score, play.Text("BestText"));
        Assert.Equal(2, PlayerPrefs.GetInt("LifetimeTotalGamesPlayed"));
    }

    [Fact]
    public void ReviveGoesOnFromTheLastPlatformOncePerRound()
    {
        Play play = new Play("seed 1", "pref LeveledChallengeNumber 1", "pref LifetimeTotalRevivesUsed 2");
        play.StartRound();
        play.Run("wait 3");
        Die(play);
        int score = int.Parse(play.Text("ScoreText"));
        PlatformController ahead = play.Ahead();

        play.Run("wait 0.5", "click AppController.OnReviveButton", "wait 1");
        Assert.Null(play.Text("ReviveText"));
        Assert.Same(ahead, play.Ahead());
        Assert.InRange(Play.WorldAngle(ahead), 250f, 290f);
        Assert.Equal(3, play.scene.app.lifetimeTotalRevivesUsed);
        Assert.Equal(3, PlayerPrefs.GetInt("LifetimeTotalRevivesUsed"));

        play.Run("release", "press 0.5");
        play.Steer(3);
        int revivedScore = int.Parse(play.Text("ScoreText"));
        Assert.True(revivedScore > score);

        Die(play);
        Assert.Null(play.Text("ReviveText"));
        play.Run("wait 1");
        Assert.Equal("best: " + revivedScore, play.Text("BestText"));
    }

    /// <summary>
    /// The revive stops its countdown: a revived round that passes its level keeps the finish screen
    /// until "Tap to Continue".
    /// </summary>
    [Fact]
    public void RevivedRoundThatPassesItsLevelWaitsForTapToContinue()
    {
        Play play = new Play("seed 5", "pref LeveledChallengeNumber 1");
        play.Run("wait 1");
        play.StartRound();
        play.Run("wait 7", "click AppController.OnReviveButton", "wait 7.5");
        Assert.Equal("Level 1\nPassed!", play.Text("LevelFailText"));
        play.Run("wait 2.5");
        Assert.Equal("Level 1\nPassed!", play.Text("LevelFailText"));
        Assert.Equal("Tap to Continue", play.Text("ContinueText"));
    }

    /// <summary>
    /// The finish screen has its interstitial (a fourth death count); "Tap to Continue" must not show
    /// a second one on the way to the next level.
    /// </summary>
    [Fact]
    public void PassedLevelAdvancesAndIsSaved()
    {
        Play play = new Play("seed 1", "pref LeveledChallengeNumber 1", "set AppController.DefaultLCount 3");
        play.scene.app.totalDeathCount = 3;
        play.Run("wait 1.5");
        play.StartRound();
        play.Run("wait 4");
        Assert.Equal("Level 1\nPassed!", play.Text("LevelFailText"));
        Assert.Equal(2, PlayerPrefs.GetInt("LeveledChallengeNumber"));
        Assert.Equal(1, play.Count("ShowInterstitialAd"));
        Assert.Equal(1, play.scene.app.lifetimeTotalGamesPlayed);

        play.Run("click MenuController.OnContinueTapped", "wait 1");
        Assert.Null(play.Text("LevelFailText"));
        Assert.Equal("2", play.Text("LevelNow"));
        Assert.Equal(1, play.Count("ShowInterstitialAd"));

        play = new Play(true);
        Assert.Equal("2", play.Text("LevelNow"));
        Assert.Equal("3", play.Text("LevelNext"));
    }

    [Fact]
    public void RemoveAdsOnlyWhenTheStoreAnswersPaid()
    {
        Play play = new Play("pref LeveledChallengeNumber 1");
        play.Run("wait 1.5", "click MenuController.OnRemoveAdsButton");
        Assert.True(Ui<Image>(play, "LoadingIcon").enabled); // until the store answers
        play.Run("wait 0.5");
        Assert.False(Ui<Image>(play, "LoadingIcon").enabled);
        Assert.Contains("[Billing] Purchase remove_ads -> unpaid", play.Printed);
        Assert.False(play.scene.app.isPremium);
        Assert.False(play.scene.ads.isPremiumUser);
        Assert.True(Ui<Image>(play, "RemoveAdsButton").gameObject.activeSelf);
        Assert.DoesNotContain("DestroyBanner", play.Printed);
        Assert.False(PlayerPrefs.HasKey("NoAdsPurchased"));

        try
        {
            Billing.AnswerPaid(true);
            play.Run("click MenuController.OnRemoveAdsButton", "wait 0.5");
            Assert.True(play.scene.ads.isPremiumUser);
            Assert.False(Ui<Image>(play, "RemoveAdsButton").gameObject.activeSelf);
            Assert.Contains("[MoPub] DestroyBanner", play.Printed);
            Assert.Contains("[Tenjin] Transaction remove_ads USD 1 1.99", play.Printed);
            Assert.Equal(1, PlayerPrefs.GetInt("NoAdsPurchased"));

            // A restore on another install makes it premium too, and reports no new purchase.
            play = new Play("pref LeveledChallengeNumber 1");
            Billing.AnswerPaid(true);
            play.Run("wait 1.5", "click MenuController.OnRestoreButton", "wait 0.5");
            Assert.True(play.scene.ads.isPremiumUser);
            Assert.Equal(1, PlayerPrefs.GetInt("NoAdsPurchased"));
            Assert.DoesNotContain("Transaction", play.Printed);
        }
        finally
        {
            Billing.AnswerPaid(false);
        }
    }

    /// <summary>
    /// An inspector setting cannot pass the purchase: set refuses the hidden isPremiumUser.
    /// </summary>
    [Fact]
    public void SetCannotMakeAPlayerPremium()
    {
        Play.NewInstall();
        Host host = new Host();
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        host.Run("set AdController.isPremiumUser true");
        host.Run("wait 2");
        Assert.Contains("AdController.isPremiumUser is not shown in the inspector", output.ToString());
        Assert.False(host.scene.ads.isPremiumUser);
        Assert.Contains("[MoPub] CreateBanner", output.ToString());
    }

    /// <summary>
    /// LastDayPlayed is the day number of the last launch: the same day keeps the streak, the day
    /// before adds one, an older day starts again at 1.
    /// </summary>
    [Fact]
    public void DayStreakCountsDaysInARow()
    {
        int today = (int)(DateTime.Now.Date.Ticks / TimeSpan.TicksPerDay);
        int[][] cases = { new[] { today, 3 }, new[] { today - 1, 4 }, new[] { today - 2, 1 } };
        foreach (int[] c in cases)
        {
            Play play = new Play("pref DaysInARow 3", "pref LastDayPlayed " + c[0]);
            Assert.Equal(c[1], play.scene.app.daysInARow);
            Assert.Equal(c[1], PlayerPrefs.GetInt("DaysInARow"));
            Assert.Equal(today, PlayerPrefs.GetInt("LastDayPlayed"));
        }
    }

    [Fact]
    public void SettingsAreSavedAndRestoredAtTheNextLaunch()
    {
        Play play = new Play("pref LeveledChallengeNumber 1");
        Assert.Equal("sound-on", Ui<Image>(play, "SoundButton").sprite.name);
        Assert.Equal("vibrate-on", Ui<Image>(play, "VibrateButton").sprite.name);
        Assert.Equal("Regular Controls", play.Text("ControlsText"));

        play.Run("click MenuController.OnSettingsButton", "click MenuController.OnSoundButton",
            "click MenuController.OnVibrateButton", "click MenuController.OnInvertControlsButton");
        Assert.Equal(0, PlayerPrefs.GetInt("SoundEnabled"));
        Assert.Equal(0, PlayerPrefs.GetInt("VibrationEnabled"));
        Assert.Equal(1, PlayerPrefs.GetInt("ControlsInverted"));
        int sounds = play.scene.menu.GetComponent<AudioSource>().playCount;
        int printed = play.Printed.Length;
        play.Run("click MenuController.OnHideSettings");
        Assert.Equal(sounds, play.scene.menu.GetComponent<AudioSource>().playCount);
        Assert.DoesNotContain("HapticFeedback", play.Printed.Substring(printed));

        play = new Play(true);
        Assert.Equal("sound-off", Ui<Image>(play, "SoundButton").sprite.name);
        Assert.Equal("vibrate-off", Ui<Image>(play, "VibrateButton").sprite.name);
        Assert.Equal("Inverted Controls", play.Text("ControlsText"));
        Assert.False(play.scene.app.soundEnabled);
        Assert.False(play.scene.app.vibrationEnabled);
        Assert.True(play.scene.app.controlsInverted);
    }

    /// <summary>
    /// Holding at the middle, four quick drags turn the pole well away from the platform ahead.
    /// </summary>
    private static void Die(Play play)
    {
        play.Run("release", "press 0.5");
        play.TurnPoleAway();
        play.Run("wait 1.5");
    }

    /// <summary>
    /// A UI object of the canvas by name, active or not.
    /// </summary>
    private static T Ui<T>(Play play, string name) where T : Component
    {
        foreach (T component in play.scene.shop.transform.parent.GetComponentsInChildren<T>(true))
        {
            if (component.name == name)
                return component;
        }
        return null;
    }
}
