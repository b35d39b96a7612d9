using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageSharp;
using Unity.MLAgents;
using Unity.MLAgents.Sensors;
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

    public static float[] Write(ISensor sensor, int channels)
    {
        var data = new float[15 * 15 * channels];
        Assert.Equal(data.Length, sensor.Write(new ObservationWriter(data, sensor.GetObservationSpec().Shape)));
        return data;
    }

    /// <summary>
    /// Decodes a PNG observation the way the trainer does: the PNGs follow one another, each holds
    /// three channels, and the sensor's mapping places them or drops them (-1).
    /// </summary>
    public static float[] DecodePng(ISensor sensor, int channels)
    {
        var spec = sensor.GetCompressionSpec();
        Assert.Equal(SensorCompressionType.PNG, spec.SensorCompressionType);
        var png = sensor.GetCompressedObservation();
        var signature = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
        var starts = Enumerable.Range(0, png.Length - 7).Where(i => png.AsSpan(i, 8).SequenceEqual(signature)).ToList();
        starts.Add(png.Length);
        var mapping = spec.CompressedChannelMapping;
        Assert.NotNull(mapping);
        Assert.Equal(3 * (starts.Count - 1), mapping.Length);
        var decoded = new float[15 * 15 * channels];
        for (int image = 0; image < starts.Count - 1; image++)
        {
            var pixels = ImageResult.FromMemory(png[starts[image]..starts[image + 1]], ColorComponents.RedGreenBlue).Data;
            for (int c = 0; c < 3; c++)
            {
                int channel = mapping[image * 3 + c];
                if (channel < 0) continue;
                for (int p = 0; p < 15 * 15; p++)
                    decoded[p * channels + channel] = pixels[p * 3 + c] / 255f;
            }
        }
        return decoded;
    }

    public static void AssertDecodedEqualsWrite(float[] decoded, float[] expected, int channels)
    {
        Assert.Contains(expected, v => v > 0 && v < 1); // the float channels are in play
        for (int i = 0; i < expected.Length; i++)
            Assert.True(Math.Abs(expected[i] - decoded[i]) < 0.003f, $"channel {i % channels} of cell {i / channels}: {expected[i]} vs {decoded[i]}");
    }
}
