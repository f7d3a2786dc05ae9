using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Data;
using Data.Skins;
using Dordevel;
using Dordevel.UI;
using UI;
using UI.Screens;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RewardTests : GameTest
{
    [Fact]
    public void BackAfterAMatchGivesTheRankUpThenTheDeliveredKindThenRestartsWithAnInterstitial()
    {
        Users.Instance.Local[Users.Score.Experience] = 29;
        SavePrefs.Set("Users_Local_OwnedSkins", "Sprinter_Red,Sprinter_Blue,Sprinter_Green,Sprinter_Yellow");
        GameScene.Load();
        Commands.Execute("click Play");
        LoseTheLocalMaster();
        Assert.IsType<FinishScreen>(ScreenController.Top);
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);

        try
        {
            Commands.Execute("back");
            Assert.Equal("reward_Experience", Title());
            Assert.Equal("levelup", Amplitude.Instance.Events.Last().name);

            Commands.Execute("back");
            Assert.Equal("reward_kind", Title());
            Assert.True(Users.Instance.Local.IsOwned(Skins.Instance["Ghost_White"]));

            Commands.Execute("back");
            Assert.True(Loading.Instance.gameObject.activeSelf);
            Assert.Contains("[ads] interstitial shown", output.ToString());
        }
        finally
        {
            Console.SetOut(console);
        }
        PlayerLoop.Run(0.5f);
        Assert.IsType<MainMenuScreen>(ScreenController.Top);
    }

    [Fact]
    public void AnInterstitialIsHeldBackWithinTheMinimalDelayAfterTheLastOneShown()
    {
        var ads = new AdsManager();
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);

        try
        {
            ads.ShowInterstitial();
            PlayerLoop.Run(4f);
            ads.ShowInterstitial();
            PlayerLoop.Run(1.5f);
            ads.ShowInterstitial();
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Equal(2, Regex.Matches(output.ToString(), "interstitial shown").Count);
    }

    private static string Title() => Assert.IsType<RewardPopup>(ScreenController.Top).GetComponentInChildren<LocalizeText>().ID;
}
