/*
 * Loads the Game scene and records the gameplay controller's progress and completion events. It
 * then checks how the local unit is linked to its player, its crowd and the camera. Finally it
 * checks that a restart shows the loading screen until a new controller replaces the old one.
 */
using System.Collections.Generic;
using System.Linq;
using Dordevel.UI;
using Gameplay;
using Gameplay.Units;
using Scenes;
using UI;
using UI.Screens;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void TheSceneInitialisesItsControllersInOrderThenShowsTheMainMenuAndLoadsBehindTheLoadingScreen()
    {
        SceneManager.LoadScene("Game");
        // The first frame is run before the listeners are added. The half-second run afterwards
        // must produce every progress report and the completion event.
        PlayerLoop.Frame();
        var progress = new List<float>();
        GameplayController.Instance.OnInitProgress.AddListener(progress.Add);
        GameplayController initialized = null;
        GameplayController.Instance.OnInitialized.AddListener(gameplay => initialized = gameplay);

        PlayerLoop.Run(0.5f);

        Assert.Same(GameplayController.Instance, initialized);
        Assert.Equal(10, progress.Count);
        // OrderBy is stable, so this equality holds only for non-decreasing progress. For example,
        // 0.1, 0.1, 0.3 passes and 0.3, 0.2 fails.
        Assert.Equal(progress.OrderBy(p => p), progress);
        Assert.Equal(1f, progress.Last());
        var local = UnitsController.Instance.LocalPlayerUnit;
        Assert.Same(PlayersController.Instance.LocalPlayer, local.Player);
        Assert.Same(CrowdController.Instance.LocalPlayerCrowd, local.Crowd);
        Assert.Same(local, GameplayCamera.Instance.Target);
        Assert.IsType<MainMenuScreen>(ScreenController.Top);

        ScenesController.Instance.Restart();
        // Restart shows the loading screen at once. After 0.1 seconds it must be hidden again,
        // with a different GameplayController instance in place.
        Assert.True(Loading.Instance.gameObject.activeSelf);
        PlayerLoop.Run(0.1f);
        Assert.False(Loading.Instance.gameObject.activeSelf);
        Assert.NotSame(initialized, GameplayController.Instance);
    }
}
