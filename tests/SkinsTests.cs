/*
 * Drives the skins screen through text commands and checks the result in the UI, the saved user
 * skin, the analytics events and the local player's unit. Each test opens the screen with the
 * Skins click. Swipes then page through skin kinds, and clicks select a skin button before Confirm
 * is tried.
 */
using System.Linq;
using Data;
using Data.Skins;
using Dordevel;
using Dordevel.UI;
using Gameplay;
using Gameplay.Units;
using UI;
using UI.Screens;
using UnityEngine.UI;
using Xunit;

public class SkinsTests : GameTest
{
    [Fact]
    public void ConfirmSavesAnOwnedSkinWhileALockedOneShowsTheProgressOfItsCondition()
    {
        var local = Users.Instance.Local;
        // Sprinter_Red and Sprinter_Blue are seeded as owned in prefs, so Skin 2 can be confirmed
        // while Skin 3 is expected to stay locked.
        SavePrefs.Set("Users_Local_OwnedSkins", "Sprinter_Red,Sprinter_Blue");
        local.Skin = Skins.Instance["Sprinter_Red"];
        Commands.Execute("click Skins");

        Commands.Execute("swipe left");
        Assert.Contains(Localizator.s("ability_noclip"), Text("Ability"), System.StringComparison.OrdinalIgnoreCase);
        Commands.Execute("swipe left");
        Commands.Execute("click Skin 3");
        // A locked skin disables Confirm. Its Count text shows how often the first kind was used
        // against a target of 2, for example "1/2".
        Assert.False(Commands.Find<Button>("Confirm").Single().interactable);
        var used = local.Statistics.GetSkinKindUsed(Skins.Instance.Kinds[0]);
        Assert.Equal($"{used}/2", Text("Count"));
        // Clicking the disabled Confirm must leave the skins screen on top.
        Commands.Execute("click Confirm");
        Assert.IsType<SkinsScreen>(ScreenController.Top);

        Commands.Execute("click Skin 2");
        Commands.Execute("click Confirm");
        // Confirming an owned skin returns to the main menu, stores the skin on the local user,
        // logs change_skin and reskins the view under the local crowd's master.
        Assert.IsType<MainMenuScreen>(ScreenController.Top);
        Assert.Equal("Sprinter_Blue", local.Skin.name);
        Assert.Equal("change_skin", Amplitude.Instance.Events.Last().name);
        var view = CrowdController.Instance.LocalPlayerCrowd.Master.GetComponentInChildren<UnitView>();
        Assert.Equal("Sprinter_Blue", view.Skin.name);
    }

    [Fact]
    public void AKindThatLeavesTheLastRowShortKeepsEveryButtonInsideTheAtlas()
    {
        Commands.Execute("click Skins");
        // Three columns are forced so the next kind leaves the last row short. Every button's
        // atlas UV y must still lie within 0..1.
        Commands.Find<GridLayoutGroup>(null).Single().constraintCount = 3;

        Commands.Execute("swipe left");
        Assert.All(Commands.Find<SkinButton>("Skin"), button => Assert.InRange(button.View.uvRect.y, 0f, 1f));
    }

    /// <summary>
    /// Single throws unless exactly one Text has this name.
    /// </summary>
    private static string Text(string name) => Commands.Find<Text>(name).Single().text;
}
