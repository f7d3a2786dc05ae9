/*
 * Checks the main menu's nickname field, its rank and experience labels and the local statistics
 * kept between sessions. The nickname and label tests drive the on-screen widgets and read what
 * they show. The statistics test makes several LocalUserStatistics instances in a row, each Init
 * counting a new session, and checks that logged values survive Save and a later Init.
 */
using System.Linq;
using Data;
using Data.Skins;
using Data.Statistics;
using Dordevel;
using Dordevel.UI;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void AnEndedNicknameEditIsSavedAndAnEmptyOneFallsBackToAGeneratedName()
    {
        // Right after the scene loads, the main menu is on top and its first input field is the
        // nickname field.
        var field = ScreenController.Top.GetComponentInChildren<InputField>();

        field.onEndEdit.Invoke("Bob");
        Assert.Equal("Bob", Users.Instance.Local.Name);
        Assert.Equal("Bob", field.text);
        Assert.Equal("change_nickname", Amplitude.Instance.Events.Last().name);

        // An empty nickname removes the saved name, and the field shows a generated "Player#" name
        // with four hexadecimal digits.
        field.onEndEdit.Invoke("");
        Assert.False(SavePrefs.HasKey("Users_Local_Name"));
        Assert.Matches("^Player#[0-9A-F]{4}$", field.text);
    }

    [Fact]
    public void TheMenuShowsTheExperienceInsideTheRankAndFullAtTheLastRank()
    {
        var local = Users.Instance.Local;
        var before = local[Users.Score.Experience];
        var labels = ScreenController.Top.GetComponentsInChildren<Text>();
        string Label(string name) => labels.First(l => l.name == name).text;

        // 100 experience sits at the start of rank 3, which shows 0 of the 100 it needs.
        local[Users.Score.Experience] = 100;
        Assert.Equal("3", Label("Rank"));
        Assert.Equal("0/100", Label("Experience"));

        // 5000 experience reaches rank 10, where the label reads FULL instead of a fraction.
        local[Users.Score.Experience] = 5000;
        Assert.Equal("10", Label("Rank"));
        Assert.Equal("FULL", Label("Experience"));
        local[Users.Score.Experience] = before;
    }

    [Fact]
    public void EachSessionAndTheSavedStatisticsAreReadBackByTheNextSession()
    {
        var first = new LocalUserStatistics();
        first.Init();
        var second = new LocalUserStatistics();
        second.Init();
        // Each Init counts one more session, so the second reads one more than the first.
        Assert.Equal(first.Get(UserStat.Session) + 1, second.Get(UserStat.Session));

        var kind = Skins.Instance.Kinds[0];
        second.Log(UserStat.Kill, 3);
        second.Log(UserStat.ScoreMax, 7);
        second.LogSkinKindUsed(kind);
        second.Save();
        var third = new LocalUserStatistics();
        third.Init();
        Assert.Equal(second.Get(UserStat.Kill), third.Get(UserStat.Kill));
        Assert.Equal(second.Get(UserStat.ScoreMax), third.Get(UserStat.ScoreMax));
        Assert.Equal(second.GetSkinKindUsed(kind), third.GetSkinKindUsed(kind));
    }
}
