using System;
using UnityEngine;
using Xunit;

/// <summary>
/// Challenge mode, played through the example's scene; the level mode finish is in AppTests.
/// </summary>
public class ChallengeTests
{
    private static readonly string[] ChallengeMode = { "seed 5", "set AppController.LEVELING_ENABLED false", "pref LeveledChallengeNumber 1" };

    [Fact]
    public void ChallengePlayedToItsGoalIsCompletedSavedAndMarked()
    {
        Play play = new Play(ChallengeMode);
        play.Run("click ChallengesController.OnChallengeButton", "wait 0.5", "click ChallengesController.OnLevelButton 1", "wait 1");
        Assert.Equal("Reach 5 platforms", play.Text("Goal"));

        play.StartRound();
        Assert.True(Play.Shown("ProgressSlider"));
        Assert.Null(play.Text("Goal"));
        Until(play, "spot", () => play.Text("LevelFailText") == "COMPLETE!");
        Until(play, null, () => play.Text("ContinueText") == "Tap to Continue");

        play.Run("click MenuController.OnContinueTapped", "wait 1");
        Assert.False(play.scene.challenges.GetChallengeActive());
        Assert.True(play.scene.challenges.GetChallengePanelOut());
        Assert.True(Mark(play, 1));
        Assert.False(Mark(play, 27));

        // A tap on start closes the panel to the home screen; the next one starts free play.
        play.Run("click MenuController.OnStartButton", "wait 1");
        Assert.False(play.scene.challenges.GetChallengePanelOut());
        Assert.True(Play.Shown("StartButton"));
        play.StartRound();
        play.Run("wait 1");
        Assert.Matches("^[1-9]", play.Text("ScoreText"));

        // Completions are saved 3 s after the finish (GameController.WaitThenSaveChallengeCompletions).
        play.Run("wait 3");
        play = new Play(true, "set AppController.LEVELING_ENABLED false");
        play.Run("click ChallengesController.OnChallengeButton");
        Assert.True(Mark(play, 1));
    }

    /// <summary>
    /// Dot and shooter challenges show their count in their own display and finish at the scoring
    /// event after the goal is reached (GameController.AddToScore's completed flag).
    /// </summary>
    [Fact]
    public void DotAndShooterChallengesShowTheirCountAndFinishAtTheirGoal()
    {
        Play play = new Play(ChallengeMode);
        play.Run("click ChallengesController.OnChallengeButton", "click ChallengesController.OnLevelButton 3", "wait 1");
        play.StartRound();
        Assert.True(Play.Shown("PointsScored") && !Play.Shown("ColorZone") && !Play.Shown("ProgressSlider"));
        Until(play, "spot", () => play.Text("PointsScored") == "10");
        Assert.Null(play.Text("LevelFailText"));
        Until(play, "spot", () => play.Text("LevelFailText") == "COMPLETE!");

        play = new Play(ChallengeMode);
        play.Run("click ChallengesController.OnChallengeButton", "click ChallengesController.OnLevelButton 4", "wait 1");
        play.StartRound();
        Assert.True(Play.Shown("ColorZone") && !Play.Shown("PointsScored"));
        Until(play, "shooter", () => play.Text("ColorZone") == "blue");
        Assert.Null(play.Text("LevelFailText"));
        Until(play, "shooter", () => play.Text("LevelFailText") == "COMPLETE!");
        Assert.True(play.scene.app.challengeCompletions[4]);
    }

    /// <summary>
    /// A missed spot kills on challenge 1; "No Thanks" and the level menu's cancel both go home
    /// without a completion, and the start button then starts free play.
    /// </summary>
    [Fact]
    public void FailedOrCancelledChallengeIsNotCompleted()
    {
        Play play = new Play(ChallengeMode);
        play.Run("click ChallengesController.OnChallengeButton", "click ChallengesController.OnLevelButton 1", "wait 1");
        play.StartRound();
        Until(play, null, () => play.Text("ContinueText") == "No Thanks");
        play.Run("click MenuController.OnContinueTapped", "wait 2");
        Assert.False(play.scene.challenges.GetChallengeActive());
        Assert.False(play.scene.app.challengeCompletions[1]);
        Assert.NotEqual(1, PlayerPrefs.GetInt("Challenge1", 0));
        play.Run("click ChallengesController.OnChallengeButton");
        Assert.False(Mark(play, 1));

        play.Run("click ChallengesController.OnLevelButton 1", "wait 1");
        Assert.Equal("Reach 5 platforms", play.Text("Goal"));
        play.Run("click ChallengesController.OnLevelMenuCancelButton", "wait 1");
        Assert.Null(play.Text("Goal"));
        Assert.Equal(-1, play.scene.challenges.GetCurrentLevel());
        // A free play row again: challenge 1's row has a spot on every platform after the first.
        Assert.False(play.Ahead().GetSpotEnabled());
        play.StartRound();
        play.Run("wait 1");
        Assert.True(Play.Shown("ScoreText") && !Play.Shown("PointsScored"));
        Assert.Matches("^[1-9]", play.Text("ScoreText"));
    }

    /// <summary>
    /// Holds the finger and steers frame by frame until done; the ball enters the tag's trigger
    /// (spot or shooter) of each platform that has one, late in the hop toward it.
    /// </summary>
    private static void Until(Play play, string tag, Func<bool> done)
    {
        PlatformController triggered = null;
        for (int frame = 0; !done(); frame++)
        {
            Assert.True(frame < 60 * 40, "not done in 40 s");
            PlatformController ahead = play.Ahead();
            if (tag != null && ahead != null && ahead != triggered && ahead.GetZPos() < 2f)
            {
                triggered = ahead;
                if (tag == "spot" ? ahead.GetSpotEnabled() : ahead.GetShooterEnabled())
                    play.Run("trigger " + tag);
            }
            play.Steer(1f / 60f);
        }
    }

    private static bool Mark(Play play, int challenge)
    {
        return play.scene.challenges.transform.Find("Panel").Find("Level" + challenge).Find("Completed").gameObject.activeSelf;
    }
}
