using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Gameplay;
using Gameplay.Units;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Tests that run the game scene: the engine is one per process, so they run one at a time, and each starts from a
// freshly loaded scene and fails when the game logs an error or an exception.
public abstract class GameTest : IDisposable
{
    private readonly List<string> errors = new List<string>();

    [ModuleInitializer]
    internal static void UseOwnSaveFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), $"game-tests-{Environment.ProcessId}");
        if (Directory.Exists(folder))
            Directory.Delete(folder, true);
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", folder);
    }

    protected GameTest()
    {
        Application.logMessageReceived += OnLog;
        GameScene.Load();
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        Assert.Empty(errors);
    }

    // Takes the followers that ranks gave the crowds, so every crowd is its master alone.
    protected static void LeaveMastersAlone()
    {
        foreach (var crowd in CrowdController.Instance.Crowds)
            foreach (var unit in crowd.Units.Where(u => !u.IsMaster).ToArray())
                crowd.Remove(unit);
    }

    // A bot's crowd of two takes the local master, left alone; returns the winner.
    protected static CrowdController.Crowd LoseTheLocalMaster()
    {
        LeaveMastersAlone();
        var local = CrowdController.Instance.LocalPlayerCrowd;
        var winner = CrowdController.Instance.Crowds.First(c => c != local);
        winner.Add(UnitsController.Instance.Units.First(u => u.Crowd == null));
        Touch(winner.Master, local.Master, 100, 100);
        return winner;
    }

    protected static void Place(Unit unit, float x, float y) => unit.Position = new Vector2(x, y);

    // Puts the second unit against the first one, with both crowds able to interact, for one physics step.
    protected static void Touch(Unit unit, Unit other, float x, float y)
    {
        unit.Crowd.InteractionsCountLimit = other.Crowd.InteractionsCountLimit = 2f;
        Place(unit, x, y);
        Place(other, x + 0.8f, y);
        PlayerLoop.Frame();
        PlayerLoop.Frame();
    }

    private void OnLog(string message, string stackTrace, LogType type)
    {
        if (type == LogType.Error || type == LogType.Exception)
            errors.Add(message);
    }
}
