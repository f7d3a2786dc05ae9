using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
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

    private void OnLog(string message, string stackTrace, LogType type)
    {
        if (type == LogType.Error || type == LogType.Exception)
            errors.Add(message);
    }
}
