// The start program: builds the scene, then runs the frame loop as Unity's player would.
//   dotnet run --project example -- [key=value ...]
// seconds=N runs N seconds of game time (default: until the first game over, at most 600 s);
// seed=N seeds the engine and the policy; observation=Vector|UncompressedVisual|CompressedVisual
// sets the solver sensors' observation type in the scene. Every other key=value pair is an
// environment parameter that GameManager.readSetting reads (solver_inference=1 visual_action=1 ...).
using System;
using System.Globalization;
using Unity.MLAgents;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        float seconds = -1;
        int seed = 0;
        var observationType = ArknightObservationType.Vector;
        EngineLoop.Reset();
        foreach (var arg in args)
        {
            var parts = arg.Split('=', 2);
            if (parts.Length != 2)
            {
                Console.Error.WriteLine("arguments are key=value, got: " + arg);
                return 2;
            }
            if (parts[0] == "seconds") seconds = float.Parse(parts[1], CultureInfo.InvariantCulture);
            else if (parts[0] == "seed") seed = int.Parse(parts[1]);
            else if (parts[0] == "observation") observationType = Enum.Parse<ArknightObservationType>(parts[1]);
            else Academy.Instance.EnvironmentParameters.Set(parts[0], float.Parse(parts[1], CultureInfo.InvariantCulture));
        }
        UnityEngine.Random.InitState(seed);
        Academy.Instance.Seed = seed;

        var scene = SceneBuilder.Build(s =>
        {
            s.ArknightSensorComponent.ObservationType = observationType;
            s.PlainAgentSensorComponent.ObservationType = observationType;
        });
        if (seconds > 0)
            EngineLoop.Run(seconds);
        else
            EngineLoop.Run(600, () => scene.GameManager.EpisodeCount > 0);
        Debug.LogFormat("Run ended at {0:F2} s of game time, episodes finished: {1}, map HP: {2}",
            Time.time, scene.GameManager.EpisodeCount, scene.GameManager.MapManager.Map.CurrentMapHP);
        return 0;
    }
}
