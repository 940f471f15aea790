using System;
using Xunit;
using Xunit.Abstractions;

public class AdsTests
{
    private readonly ITestOutputHelper log;
    public AdsTests(ITestOutputHelper log) { this.log = log; }

    [Fact]
    public void Scratch()
    {
        Play play = new Play("pref LeveledChallengeNumber 1");
        play.Run("wait 1.5");
        play.StartRound();
        play.Run("move 0.8");
        for (int i = 0; i < 40; i++)
        {
            play.Run("wait 0.25");
            log.WriteLine(i * 0.25 + " timer " + TimerManager.Instance.AdTimer + " deaths " + play.scene.app.totalDeathCount + " gp " + GameController.isGamePlay);
        }
        play.Run("click MenuController.OnContinueTapped", "wait 2");
        log.WriteLine("timer " + TimerManager.Instance.AdTimer);
        log.WriteLine(play.Printed.Substring(play.Printed.IndexOf("Fail")));
    }
}
