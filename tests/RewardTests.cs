/*
 * Checks the rewards after a match, the interstitial ads and the popups. The first test walks from
 * the finish screen through the rank-up and kind rewards to the restart with an interstitial; ad
 * shows are read from standard output, where the ad layer prints them. Another test turns a skin
 * pack into an initial one through reflection and restores it afterwards, so that later tests see
 * the data unchanged.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Data;
using Data.Skins;
using Dordevel;
using Dordevel.UI;
using Gameplay;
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
        // Experience and owned skins are saved before the scene is reloaded, so the game starts
        // from these values; the match's reward then leads to a rank-up.
        Users.Instance.Local[Users.Score.Experience] = 29;
        SavePrefs.Set("Users_Local_OwnedSkins", "Sprinter_Red,Sprinter_Blue,Sprinter_Green,Sprinter_Yellow");
        GameScene.Load();
        Commands.Execute("click Play");
        LoseTheLocalMaster();
        Assert.IsType<FinishScreen>(ScreenController.Top);

        // Each back moves on one step: first the rank-up reward with the levelup event, then the
        // delivered kind, after which Ghost_White is owned.
        Commands.Execute("back");
        Assert.Equal("reward_Experience", Title());
        Assert.Equal("levelup", Amplitude.Instance.Events.Last().name);

        Commands.Execute("back");
        Assert.Equal("reward_kind", Title());
        Assert.True(Users.Instance.Local.IsOwned(Skins.Instance["Ghost_White"]));

        // The third back shows the loading screen and an interstitial, and half a second later the
        // main menu.
        var printed = Printed(() => Commands.Execute("back"));
        Assert.True(Loading.Instance.gameObject.activeSelf);
        Assert.Contains("[ads] interstitial shown", printed);
        PlayerLoop.Run(0.5f);
        Assert.IsType<MainMenuScreen>(ScreenController.Top);
    }

    [Fact]
    public void AnInterstitialIsHeldBackWithinTheMinimalDelayAfterTheLastOneShown()
    {
        var ads = new AdsManager();

        // Worked: the call at 0 s shows an ad, the one 4 s later is held back, and the one at 5.5
        // s shows again, two in all.
        var printed = Printed(() =>
        {
            ads.ShowInterstitial();
            PlayerLoop.Run(4f);
            ads.ShowInterstitial();
            PlayerLoop.Run(1.5f);
            ads.ShowInterstitial();
        });
        Assert.Equal(2, Regex.Matches(printed, "interstitial shown").Count);
    }

    [Fact]
    public void DisabledInterstitialsStayDisabledWhenNewDelaysAreSet()
    {
        var ads = new AdsManager();

        ads.DisableInterstitialAds();
        // Setting new values after the ads are disabled must not turn them on again.
        ads.SetValues(0f, 20);
        Assert.DoesNotContain("interstitial shown", Printed(ads.ShowInterstitial));
    }

    [Fact]
    public void EveryInitialPackIsDeliveredOnTheFirstLaunch()
    {
        // A second pack made initial: the first commit's data has one.
        const BindingFlags field = BindingFlags.NonPublic | BindingFlags.Instance;
        // Reads ContentController's private skins array, then the private condition field declared
        // in the base type of its elements.
        var packs = (Array)typeof(ContentController).GetField("skins", field).GetValue(ContentController.Instance);
        var condition = packs.GetType().GetElementType().BaseType.GetField("condition", field);
        var second = packs.GetValue(1);
        var kept = condition.GetValue(second);
        // Sets the second pack's condition to the enum's zero value; the finally block puts the
        // old value back even when an assertion fails.
        condition.SetValue(second, Enum.ToObject(condition.FieldType, 0));
        try
        {
            // Without saved owned skins, the reload counts as a first launch, so every initial
            // pack is delivered.
            SavePrefs.DeleteKey("Users_Local_OwnedSkins");
            GameScene.Load();
            Assert.True(Users.Instance.Local.IsOwned(Skins.Instance["Sprinter_Red"]));
            Assert.True(Users.Instance.Local.IsOwned(Skins.Instance["Sprinter_Green"]));
        }
        finally
        {
            condition.SetValue(second, kept);
        }
    }

    [Fact]
    public void PopupsShownWithoutArgumentsShowAndTheKillPopupStillClosesItself()
    {
        Commands.Execute("click Play");

        // A kill popup shown without arguments still closes itself within 2.5 seconds.
        ScreenController.Show<KillPopup>();
        PlayerLoop.Run(2.5f);
        Assert.IsType<GameplayScreen>(ScreenController.Top);
        ScreenController.Show<RewardPopup>();
        Assert.IsType<RewardPopup>(ScreenController.Top);
    }

    // What the game prints to stdout meanwhile, as the ad stand-in prints the ads it shows.
    private static string Printed(Action action)
    {
        var output = new StringWriter();
        var console = Console.Out;
        // Output is captured only while the action runs, and the finally block restores the
        // console even when the action throws.
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    /// <summary>
    /// The reward popup's LocalizeText ID tells which reward it shows.
    /// </summary>
    private static string Title() => Assert.IsType<RewardPopup>(ScreenController.Top).GetComponentInChildren<LocalizeText>().ID;
}
