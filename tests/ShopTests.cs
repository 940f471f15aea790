using UnityEngine;
using Xunit;

/// <summary>
/// The ball shop and ball unlocks, played through the example's scene.
/// </summary>
public class ShopTests
{
    [Fact]
    public void ShopEquipsAnUnlockedBallAndRefusesALockedOne()
    {
        Play play = new Play("seed 5", "pref LeveledChallengeNumber 1", "pref Ball5 1");
        play.Run("wait 1", "click ShopController.OnShopButton");
        Assert.True(play.scene.shop.GetShopPanelOut());

        play.Run("click ShopController.OnBallButton 7", "click ShopController.OnShopButton");
        Assert.Equal(0, ActiveBall(play));
        Assert.False(play.scene.shop.GetShopPanelOut());

        // A tap on start closes the shop with the chosen ball; the next one starts the round.
        play.Run("wait 1", "click ShopController.OnShopButton", "click ShopController.OnBallButton 5", "click MenuController.OnStartButton");
        Assert.False(play.scene.shop.GetShopPanelOut());
        Assert.Equal(5, ActiveBall(play));
        play.Run("wait 1");
        play.StartRound();
        play.Run("wait 1");
        Assert.Matches("^[1-9]", play.Text("ScoreText"));

        play = new Play(true);
        Assert.Equal(5, ActiveBall(play));
    }

    /// <summary>
    /// The games-played unlock (ball 2) fires when the third game ends, not the second; "use"
    /// equips it and brings the home screen back.
    /// </summary>
    [Fact]
    public void ThirdGameShowsTheUnlockScreenAndUseEquipsTheBall()
    {
        Play play = new Play("seed 5", "pref LeveledChallengeNumber 1", "pref LifetimeTotalGamesPlayed 1");
        Lose(play);
        Assert.False(Play.Shown("UnlockUse"));
        Assert.True(Play.Shown("StartButton"));

        Lose(play);
        Assert.True(Play.Shown("UnlockUse"));
        Assert.Equal(0, ActiveBall(play));

        play.Run("click MenuController.OnUnlockUseButton", "wait 1");
        Assert.Equal(2, ActiveBall(play));
        Assert.False(Play.Shown("UnlockUse"));
        Assert.True(Play.Shown("StartButton") && Play.Shown("Player") && Play.Shown("Pole"));

        play = new Play(true);
        Assert.Equal(2, ActiveBall(play));
    }

    /// <summary>
    /// A round that ends on the first landings: the pole is turned away from the platform ahead.
    /// </summary>
    private static void Lose(Play play)
    {
        play.Run("wait 1");
        play.StartRound();
        play.TurnPoleAway();
        play.Run("wait 3", "release", "wait 2");
    }

    private static int ActiveBall(Play play)
    {
        Transform balls = play.scene.player.transform.Find("Ball");
        int active = -1;
        for (int i = 0; i < balls.childCount; i++)
        {
            if (balls.GetChild(i).gameObject.activeSelf)
            {
                Assert.Equal(-1, active);
                active = i;
            }
        }
        return active;
    }
}
