/*
 * Starts matches from the main menu and checks the rules of a match through the game's own
 * controllers. The tests shape each situation by hand: they strip followers, hand units to crowds,
 * place units and touch them together for a physics step, then compare crowd membership,
 * statistics, abilities and screens. Others call UnitsController and PathsController directly to
 * check the unit scan, kills and path turns.
 */
using System.Linq;
using Data.Skins;
using Data.Statistics;
using Dordevel.UI;
using Gameplay;
using Gameplay.Bonuses;
using Gameplay.Paths;
using Gameplay.Units;
using UI.Gameplay;
using UI.Screens;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MatchTests : GameTest
{
    [Fact]
    public void PlayStartsAMatchOfNineCrowdsOnTheGameplayScreen()
    {
        Commands.Execute("click Play");

        var crowds = CrowdController.Instance.Crowds;
        Assert.Equal(9, crowds.Count);
        Assert.All(crowds, crowd => Assert.True(crowd.Master.enabled));
        Assert.True(UnitsController.Instance.Units.Count(u => u.Crowd == null) > 0);
        var screen = Assert.IsType<GameplayScreen>(ScreenController.Top);
        var texts = screen.GetComponentsInChildren<Text>();
        Assert.Equal(9, texts.Count(t => t.name.StartsWith("Score")));
        Assert.Equal("1:30", texts.Single(t => t.name == "TimeLeft").text);
        Assert.Equal("0", texts.Single(t => t.name == "KillsCount").text);
        Assert.Equal(8 * 2 + 1 + 1, screen.GetComponentInChildren<HUDMarks>().transform.childCount);
        Assert.Equal("game_start", Amplitude.Instance.Events.Last().name);
        var localColor = CrowdController.Instance.LocalPlayerCrowd.Player.User.Skin.Color;
        var botColors = crowds.Where(c => !c.Player.IsLocal).Select(c => c.Player.User.Skin.Color).ToArray();
        // Of the eight bots at least seven colors differ, and no more than one bot wears the local
        // player's color.
        Assert.True(botColors.Distinct().Count() >= 7);
        Assert.True(botColors.Count(c => c == localColor) <= 1);

        var gameplay = GameplayController.Instance;
        // Restart goes through a reload, so after half a second a new GameplayController exists
        // and the main menu is on top.
        Commands.Execute("click Restart");
        PlayerLoop.Run(0.5f);
        Assert.NotSame(gameplay, GameplayController.Instance);
        Assert.IsType<MainMenuScreen>(ScreenController.Top);
    }

    [Fact]
    public void ALargerCrowdTakesFollowersEqualOnesBounceAndAMasterIsTakenOnlyWhenAlone()
    {
        Commands.Execute("click Play");
        LeaveMastersAlone();
        var local = CrowdController.Instance.LocalPlayerCrowd;
        var bots = CrowdController.Instance.Crowds.Where(c => c != local).ToArray();
        var victim = bots[0];
        var free = UnitsController.Instance.Units.Where(u => u.Crowd == null).ToArray();
        // The local crowd now has three units and the victim two, each made of its master and free
        // units.
        local.Add(free[0]);
        local.Add(free[1]);
        victim.Add(free[2]);
        Place(local.Master, 100, 100);
        Place(free[0], 100, 103);
        Place(free[1], 103, 100);
        Place(victim.Master, 90, 90);
        Place(free[2], 80, 100);

        // Two lone masters are equal in size, so neither takes the other and both stay at one
        // unit.
        Touch(bots[1].Master, bots[2].Master, 70, 70);
        Assert.Equal(1, bots[1].Count);
        Assert.Equal(1, bots[2].Count);

        // The victim still has a follower, so its master is not taken even by the larger crowd.
        Touch(free[1], victim.Master, 103, 100);
        Assert.Same(victim, victim.Master.Crowd);

        var consumed = local.Player.User.Statistics.Get(UserStat.MobConsume);
        // Three against two: the local follower takes the victim's follower, which counts as one
        // mob consumed.
        Touch(free[0], free[2], 100, 103);
        Assert.Same(local, free[2].Crowd);
        Assert.Equal(consumed + 1, local.Player.User.Statistics.Get(UserStat.MobConsume));

        var size = local.Count;
        // Now the victim is its master alone, so the master is taken, the local crowd gains it and
        // five units more, and the kill popup opens.
        Touch(free[1], victim.Master, 103, 100);
        Assert.Same(local, victim.Master.Crowd);
        Assert.Equal(size + 1 + 5, local.Count);
        Assert.Equal(1, victim.Player.User.Statistics.Get(UserStat.Death));
        Assert.IsType<KillPopup>(ScreenController.Top);
        // The kill popup is gone by 2.5 seconds, with the gameplay screen back on top.
        PlayerLoop.Run(2.5f);
        Assert.IsType<GameplayScreen>(ScreenController.Top);
    }

    [Fact]
    public void TheAbilityRunsItsKindsPerkUntilTheChargeDrainsAndABonusTakenMeanwhileIsKept()
    {
        Commands.Execute("click Play");
        var bot = CrowdController.Instance.Crowds.First(c => !c.Player.IsLocal);
        // A bot with the Ghost_White skin and its ability in use has its master on the noclip
        // layer.
        bot.Player.User.Skin = Skins.Instance["Ghost_White"];
        bot.AbilityCharge = 1f;
        bot.IsAbilityInUse = true;
        Assert.Equal(Layers.UnitNoclip, bot.Master.gameObject.layer);

        var crowd = CrowdController.Instance.LocalPlayerCrowd;
        var speed = crowd.Master.MoveSpeed;
        crowd.AbilityCharge = 1f;
        PlayerLoop.Frame();
        Commands.Execute("click Ability");
        Assert.True(crowd.IsAbilityInUse);
        // While the ability runs, the master's speed is its normal speed times the skin kind's
        // speedRatio.
        Assert.Equal(speed * crowd.Player.User.Skin.Kind.Ability.speedRatio, crowd.Master.MoveSpeed);

        var bonus = BonusesController.Instance.Bonuses[0];
        var spawn = bonus.transform.position;
        // Standing on the first bonus takes it, which moves it away from its spawn; the charge it
        // gives goes to the reserve, as the charge is in use.
        Place(crowd.Master, spawn.x, spawn.y);
        PlayerLoop.Run(0.1f);
        Assert.NotEqual(spawn, bonus.transform.position);
        Assert.Equal(1f, crowd.AbilityChargeReserve);

        Place(crowd.Master, 100, 100);
        // After 5.5 seconds the charge has drained: the speed is back to normal and the ability
        // can be used again.
        PlayerLoop.Run(5.5f);
        Assert.False(crowd.IsAbilityInUse);
        Assert.Equal(speed, crowd.Master.MoveSpeed);
        Assert.True(crowd.IsAbilityCanUse);
    }

    [Fact]
    public void AnAbilityButtonWithoutAProgressImageStaysStillAndStillUsesTheAbility()
    {
        Commands.Execute("click Play");
        var crowd = CrowdController.Instance.LocalPlayerCrowd;
        crowd.AbilityCharge = 1f;
        var button = new GameObject("Ability").AddComponent<Button>();

        // With no progress image the AbilityButton turns itself off at once, yet the click below
        // still starts the ability.
        Assert.False(button.gameObject.AddComponent<AbilityButton>().enabled);
        PlayerLoop.Frame();
        button.onClick.Invoke();
        Assert.True(crowd.IsAbilityInUse);
    }

    [Fact]
    public void GetExaminesTheUnitWhereTheLastScanStopped()
    {
        Commands.Execute("click Play");
        LeaveMastersAlone();
        var units = UnitsController.Instance;
        var master = CrowdController.Instance.LocalPlayerCrowd.Master;
        // Get steps through the units one call at a time; stopping when it returns the master
        // leaves the scan on it, so the local-player query must return that same unit.
        while (units.Get() != master) { }

        Assert.Same(master, units.Get(crowdLocalPlayer: true));
    }

    [Fact]
    public void APathPointLeadsStraightOnOrTurnsWhenAsked()
    {
        // Runs without starting a match: the path point at the origin leads on along the given
        // direction, 20 units further right, or turns when asked, to a point with x of 0.
        var center = PathsController.Instance.GetPathPoint(Vector3.zero);

        Assert.Equal(new Vector3(20f, 0f), center.GetNext(Vector3.right, false).transform.position);
        Assert.Equal(0f, center.GetNext(Vector3.right, true).transform.position.x);
    }

    [Fact]
    public void KillRecyclesACreepUnderTheLimitRemovesItOverTheLimitAndOnlyHidesAMaster()
    {
        Commands.Execute("click Play");
        var units = UnitsController.Instance;
        var bot = CrowdController.Instance.Crowds.First(c => !c.Player.IsLocal);
        var creeps = units.Units.Where(u => u.Crowd == null).Take(2).ToArray();
        bot.Add(creeps[0]);

        // With the limit equal to the unit count, a killed creep is recycled: it leaves the bot's
        // crowd, stays in the list and gets its creep AI back.
        units.UnitsCountLimit = units.Units.Count;
        units.Kill(creeps[0]);
        Assert.Null(creeps[0].Crowd);
        Assert.Contains(creeps[0], units.Units);
        Assert.True(creeps[0].GetComponent<UnitControllerAICreep>().enabled);

        // One under the limit, a killed creep leaves the list and is destroyed by the end of the
        // next frame, so the Unity object tests false.
        units.UnitsCountLimit = units.Units.Count - 1;
        units.Kill(creeps[1]);
        Assert.DoesNotContain(creeps[1], units.Units);
        PlayerLoop.Frame();
        Assert.False(creeps[1]);

        // A killed master leaves the list but is only deactivated, so the object still exists.
        units.Kill(bot.Master);
        Assert.DoesNotContain(bot.Master, units.Units);
        Assert.False(bot.Master.gameObject.activeSelf);
        Assert.True(bot.Master);
    }
}
