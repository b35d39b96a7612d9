using System;
using System.Collections.Generic;
using System.IO;
using Unity.MLAgents;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts level "test" the way the start program does: a fresh engine, the given environment
/// parameters, the scene builder, then frames.
/// </summary>
public static class TestScene
{
    public static SceneBuilder Start(Dictionary<string, float> parameters = null, Action<SceneBuilder> configure = null, int seed = 0)
    {
        EngineLoop.Reset();
        UnityEngine.Random.InitState(seed);
        Academy.Instance.Seed = seed;
        foreach (var pair in parameters ?? new Dictionary<string, float>())
            Academy.Instance.EnvironmentParameters.Set(pair.Key, pair.Value);
        var scene = SceneBuilder.Build(configure);
        EngineLoop.Step();
        return scene;
    }

    /// <summary>
    /// Captures what the game logs while action runs.
    /// </summary>
    public static string CaptureLog(Action action)
    {
        var old = Console.Out;
        var writer = new StringWriter();
        Console.SetOut(writer);
        try { action(); }
        finally { Console.SetOut(old); }
        return writer.ToString();
    }
}
