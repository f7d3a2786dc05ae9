/*
 * Plays matches to their end and checks the finish screen and the state the finish leaves behind.
 * A timed match runs out the clock and is checked for its outcome, nine leaderboard rows, the
 * experience reward, the difficulty change, the game_over event and statistics read back from
 * saved data. A match where the local master is taken ends at once as a loss.
 */
using System.Linq;
using Data;
using Data.Statistics;
using Dordevel.UI;
using Gameplay;
using UI.Gameplay;
using UI.Screens;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FinishTests : GameTest
{
    [Fact]
    public void ATimedMatchEndsOnTheLeaderboardAndRewardsAndSavesTheLocalPlayer()
    {
        var local = Users.Instance.Local;
        var games = local.Statistics.Get(UserStat.GameOver);
        var experience = local[Users.Score.Experience];
        var difficulty = GameModeController.Difficulty;
        Commands.Execute("click Play");
        var crowds = CrowdController.Instance;
        int place = -1, size = -1;
        // Recorded when the match finishes, so the checks below use the place and size the match
        // ended with.
        GameplayController.Instance.OnFinished.AddListener(() =>
        {
            place = crowds.GetCrowdIndexInRating(crowds.LocalPlayerCrowd);
            size = crowds.LocalPlayerCrowd.Count;
        });
        Place(crowds.LocalPlayerCrowd.Master, 100, 100);

        // Half a second past the 1:30 the timer shows when a match starts.
        PlayerLoop.Run(90.5f);

        var mode = GameModeController.Instance;
        Assert.Equal(place == 0 ? GameModeController.Outcome.Win : GameModeController.Outcome.TimeOut, mode.GameResult);
        var rows = Assert.IsType<FinishScreen>(ScreenController.Top).GetComponentsInChildren<LeaderboardRow>();
        Assert.Equal(9, rows.Length);
        Assert.Equal(mode.GetRewardExperience(8), int.Parse(rows[8].GetComponentsInChildren<Text>().Single(t => t.name == "Experience").text));
        Assert.Equal(experience + mode.GetRewardExperience(place), local[Users.Score.Experience]);
        // Worked: place 0 gives (2 - 0) / 2 = 1, so a third is added; place 2 adds nothing; place
        // 8 gives -3, clamped to -1, so a third is taken off; the sum is then kept within 0 to 1.
        Assert.Equal(Mathf.Clamp01(difficulty + Mathf.Clamp((2 - place) / 2f, -1f, 1f) / 3f), GameModeController.Difficulty, 4);
        Assert.Equal("game_over", Amplitude.Instance.Events.Last().name);
        // A new instance reads the statistics back from storage, so this proves they were saved
        // and not only kept in memory.
        var saved = new LocalUserStatistics();
        saved.Init();
        Assert.Equal(games + 1, saved.Get(UserStat.GameOver));
        Assert.True(saved.Get(UserStat.ScoreMax) >= size);
    }

    [Fact]
    public void LosingTheLocalMasterEndsTheMatchAtOnceWithTheWinnersNameAndOnlyTheLocalRow()
    {
        Commands.Execute("click Play");

        var winner = LoseTheLocalMaster();

        Assert.Equal(GameModeController.Outcome.Lose, GameModeController.Instance.GameResult);
        var screen = Assert.IsType<FinishScreen>(ScreenController.Top);
        Assert.Single(screen.GetComponentsInChildren<LeaderboardRow>());
        // The winner's name appears in the title directly between a '>' and a '<' character.
        Assert.Contains($">{winner.Player.User.Name}<", screen.GetComponentsInChildren<Text>().First(t => t.name == "Title").text);
    }
}
