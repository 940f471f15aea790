using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Play, spots, shooters and moving platforms: a round as the player plays it, and the rules under
/// it (easing ends, the row's removal at the back).
/// </summary>
public class RoundTests
{
    private const string FreePlay = "set AppController.LEVELING_ENABLED false";
    private const string LevelOne = "pref LeveledChallengeNumber 1";

    /// <summary>
    /// A drag turns the pole and the platforms with it; steering lands platform after platform, each
    /// landing scores 1 (no spot taken), and the row ahead keeps its length as platforms fade and new
    /// ones come from the pool (recycled ones are reused).
    /// </summary>
    [Fact]
    public void SteeredRoundLandsPlatformAfterPlatform()
    {
        Play play = new Play("seed 3", FreePlay, LevelOne);
        play.Run("wait 0.5");
        play.StartRound();
        PlatformController ahead = play.Ahead();
        float worldAngle = Play.WorldAngle(ahead);
        float angle = ahead.GetAngle();
        play.Run("move 0.6");
        Assert.Equal(worldAngle + 18f, Play.WorldAngle(ahead), 2);
        Assert.Equal(angle, ahead.GetAngle());

        List<PlatformController> row = play.scene.game.GetSpawnedPlatforms();
        HashSet<PlatformController> instances = new HashSet<PlatformController>(row);
        PlatformController last = row[row.Count - 1];
        int landings = 0;
        int spawned = row.Count;
        int score = 0;
        for (int frame = 0; frame < 15 * 60; frame++)
        {
            play.Steer(1f / 60f);
            int now = Score(play);
            if (now != score)
            {
                Assert.Equal(score + 1, now);
                landings++;
                score = now;
            }
            if (row[row.Count - 1] != last)
            {
                last = row[row.Count - 1];
                spawned++;
            }
            if (frame > 120)
            {
                Assert.InRange(row.FindAll(p => p.GetZPos() > 0.01f).Count, 5, 6);
                Assert.InRange(last.GetZPos(), 12f, 18f);
            }
            instances.UnionWith(row);
        }
        Assert.True(landings >= 25, "landings: " + landings);
        Assert.True(spawned >= 8 + landings - 1, "spawned: " + spawned);
        Assert.InRange(instances.Count, 8, 14);
    }

    /// <summary>
    /// Spots taken on two landings in a row score 2 then 3 and grow every platform a step each; the
    /// next spot missed scores 1 again and shrinks them back.
    /// </summary>
    [Fact]
    public void SpotsRaiseTheComboAndAMissResetsIt()
    {
        Play play = new Play("seed 3", FreePlay, LevelOne);
        play.StartRound();
        for (int i = 0; i < 4; i++)
            Assert.Equal(1, Land(play, false));
        List<PlatformController> row = play.scene.game.GetSpawnedPlatforms();

        Assert.Equal(2, Land(play, true));
        play.Steer(0.4f);
        Assert.All(row, p => Assert.Equal(0.20f, p.transform.localScale.y, 3));

        Assert.Equal(3, Land(play, true));
        play.Steer(0.4f);
        Assert.All(row, p => Assert.Equal(0.25f, p.transform.localScale.y, 3));

        Assert.True(play.Ahead().GetSpotEnabled());
        Assert.Equal(1, Land(play, false));
        play.Steer(0.4f);
        Assert.All(row, p => Assert.Equal(0.15f, p.transform.localScale.y, 3));
    }

    /// <summary>
    /// The shooter trigger shoots balls that give the shooter's platform and every platform ahead the
    /// next colour (red to blue); those behind keep theirs. A second trigger on the same platform
    /// shoots nothing more.
    /// </summary>
    [Fact]
    public void ShooterRecoloursThePlatformsAhead()
    {
        Play play = new Play("seed 3", FreePlay, LevelOne, "set GameController.shooterInterval 1");
        play.StartRound();
        while (!play.Ahead().GetShooterEnabled())
            Land(play, false);
        PlatformController shooter = play.Ahead();
        List<PlatformController> row = play.scene.game.GetSpawnedPlatforms();
        Color red = new Color(1f, 0f, 0f);
        Assert.All(row, p => Assert.Equal(red, Colour(p)));

        play.Run("trigger shooter", "wait 0.05", "trigger shooter");
        play.Steer(1f);
        Color blue = new Color(0f, 0f, 1f);
        for (int i = 0; i < row.Count; i++)
            Assert.Equal(row[i].GetZPos() < shooter.GetZPos() ? red : blue, Colour(row[i]));
        Assert.Equal(blue, Colour(row[row.Count - 1]));
    }

    /// <summary>
    /// Challenge 44 swings every other platform; the one the ball lands on stops where it was caught
    /// while those ahead keep swinging.
    /// </summary>
    [Fact]
    public void MovingPlatformsSwingUntilLandedOn()
    {
        Play play = new Play(FreePlay, LevelOne);
        play.Run("click ChallengesController.OnChallengeButton", "click ChallengesController.OnLevelButton 43", "wait 1",
            "click ChallengesController.OnLevelMenuStartButton", "wait 0.6");
        List<PlatformController> row = play.scene.game.GetSpawnedPlatforms();
        PlatformController landed = row.Find(p => p.completed);
        PlatformController swinging = row.FindLast(p => p.GetMovingEnabled());
        Assert.True(landed.GetMovingEnabled());
        Assert.NotEqual(270f, landed.GetAngle());
        float landedAngle = landed.GetAngle();
        float swingAngle = swinging.GetAngle();

        play.Run("wait 0.3");
        Assert.Equal(landedAngle, landed.GetAngle());
        Assert.NotEqual(swingAngle, swinging.GetAngle());
        Assert.InRange(swinging.GetAngle(), 245f, 295f);
    }

    /// <summary>
    /// The finish line pulls the row 0.8 further, so two platforms pass the threshold at the back in
    /// one move: both leave, and the rest stay in the row, 3 apart behind the ball.
    /// </summary>
    [Fact]
    public void TwoPlatformsPastTheBackLeaveInOneMove()
    {
        Play play = new Play("seed 5", LevelOne, "set AppController.DefaultLCount 8");
        play.StartRound();
        for (int frame = 0; frame < 10 * 60 && !(play.Text("LevelFailText") ?? "").Contains("Passed"); frame++)
            play.Steer(1f / 60f);
        Assert.Contains("Passed", play.Text("LevelFailText"));

        List<PlatformController> row = play.scene.game.GetSpawnedPlatforms();
        Assert.All(row, p => Assert.True(p.gameObject.activeSelf && p.GetZPos() >= -15f, "z " + p.GetZPos()));
        List<PlatformController> behind = row.FindAll(p => p.GetZPos() < 0f);
        Assert.Equal(4, behind.Count);
        for (int i = 1; i < behind.Count; i++)
            Assert.Equal(3f, behind[i].GetZPos() - behind[i - 1].GetZPos(), 3);
    }

    /// <summary>
    /// Every easing runs from 0 to 1 and holds its ends outside [0, 1] (a hop's last frame can pass
    /// its duration); the hop rises fast (CUBE_UP) and falls slow first (CUBE_DOWN).
    /// </summary>
    [Fact]
    public void EasingsRunFromZeroToOneAndHoldTheirEnds()
    {
        foreach (Tools.Flavor flavor in System.Enum.GetValues(typeof(Tools.Flavor)))
        {
            Assert.Equal(0f, Tools.Juice(0f, flavor), 5);
            Assert.Equal(1f, Tools.Juice(1f, flavor), 5);
            Assert.Equal(0f, Tools.Juice(-0.2f, flavor), 5);
            Assert.Equal(1f, Tools.Juice(1.04f, flavor), 5);
        }
        Assert.True(Tools.Juice(0.5f, Tools.Flavor.CUBE_UP) > 0.8f);
        Assert.True(Tools.Juice(0.5f, Tools.Flavor.CUBE_DOWN) < 0.2f);
    }

    /// <summary>
    /// Steers until the ball lands on the platform ahead, taking its spot on the way when asked, and
    /// returns what the landing scored.
    /// </summary>
    private static int Land(Play play, bool takeSpot)
    {
        PlatformController target = play.Ahead();
        int score = Score(play);
        if (takeSpot)
            play.Run("trigger spot");
        while (!target.completed)
            play.Steer(1f / 60f);
        return Score(play) - score;
    }

    private static int Score(Play play)
    {
        return int.Parse(play.Text("ScoreText"));
    }

    private static Color Colour(PlatformController platform)
    {
        Color c = platform.GetComponentInChildren<MeshRenderer>().material.color;
        return new Color(c.r, c.g, c.b);
    }
}
