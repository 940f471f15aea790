using Xunit;

public class SmokeTests
{
    [Fact]
    public void LevelOnePassesWhenSteered()
    {
        Play play = new Play("seed 5", "pref LeveledChallengeNumber 1");
        play.StartRound();
        play.Steer(25);
        Assert.Contains("Passed", play.Text("LevelFailText"));
    }
}
