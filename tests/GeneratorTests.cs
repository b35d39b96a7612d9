using System.Collections.Generic;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using UnityEngine;
using Xunit;

public class GeneratorTests
{
    static ActionBuffers actions(params int[] discrete) => new ActionBuffers(new float[2], discrete);

    static SceneBuilder start(string mode, System.Action<SceneBuilder> configure = null) =>
        TestScene.Start(new Dictionary<string, float> { { mode, 1 } }, configure);

    [Fact]
    public void ShowMapGeneratesTheMapThenPlaysIt()
    {
        var scene = start("generator_show_map");
        var ui = scene.GameManager.GameUIManager;
        Assert.Equal("Generating", ui.StateText.text);
        Assert.Equal(0, Timer.Instance.TimeSpend);
        EngineLoop.Run(60, () => ui.StateText.text == "Solving");
        Assert.True(scene.GeneratorAgentComponent.StepCount > 0);
        int steps = scene.GeneratorAgentComponent.StepCount;

        EngineLoop.Run(3);
        Assert.Empty(EngineLoop.Exceptions);
        Assert.Equal(steps, scene.GeneratorAgentComponent.StepCount);
        Assert.True(Timer.Instance.TimeSpend > 2);
        Assert.NotEmpty(scene.GameManager.EnemyManager.EnemyInGameList);

        // The solver stays disabled, yet its game over resets the level for the next round.
        EngineLoop.Run(60, () => scene.GameManager.EpisodeCount > 0);
        Assert.Equal(3, scene.GameManager.MapManager.Map.CurrentMapHP);
        Assert.Equal("03", ui.MapHPText.text);
    }

    [Fact]
    public void RegionsAndStartEndTotalsFollowTheMap()
    {
        var scene = start("generator_train_map");
        var mapManager = scene.GameManager.MapManager;
        Assert.Equal(1, mapManager.GetPassableRegionsNum());
        // D1 Start and B1 DroneStart; D8 and B8 End; the drone start lies outside the region.
        Assert.Equal(new List<(int, int)> { (1, 2) }, mapManager.RegionStartEndList);
        Assert.Equal((1, 2, 2), (mapManager.NumDroneStart, mapManager.TotalNumStart, mapManager.TotalNumEnd));

        // High on C3 and C6 cuts row D from row B.
        mapManager.ChangeBlockType(2, 2, BlockType.High);
        mapManager.ChangeBlockType(2, 5, BlockType.High);
        mapManager.ChangeBlockType(1, 0, BlockType.Low);
        Assert.Equal(2, mapManager.GetPassableRegionsNum());
        Assert.Equal(new List<(int, int)> { (0, 1), (0, 1) }, mapManager.RegionStartEndList);
        Assert.Equal((1, 2), (mapManager.TotalNumStart, mapManager.TotalNumEnd));
        Assert.Equal(new List<string> { "B1" }, mapManager.Map.StartBlockIndexList);
        Assert.Equal(23, mapManager.BlockTypeToCountsMap[BlockType.High]);
    }

    [Fact]
    public void RangeRewardsDriveTheEpisode()
    {
        var scene = start("generator_train_map");
        var agent = scene.GeneratorAgentComponent;
        var mapManager = scene.GameManager.MapManager;
        // Level test is in range, so the first change leaves it: High on D8 (action 2 is High)
        // leaves one end where two to four are wanted.
        agent.OnActionReceived(actions(1, 7, 2));
        Assert.Equal(-1, agent.GetCumulativeReward());
        // High on C3 and then C6: two regions where one is wanted.
        agent.OnActionReceived(actions(2, 2, 2));
        agent.OnActionReceived(actions(2, 5, 2));
        Assert.Equal(-2, agent.GetCumulativeReward());
        // End on D8 again; the regions are still out of range.
        agent.OnActionReceived(actions(1, 7, 4));
        Assert.Equal(-1, agent.GetCumulativeReward());
        Assert.Equal(0, agent.CompletedEpisodes);
        // Low on C6: all counts in range end the episode, and the next begins on a random map.
        agent.OnActionReceived(actions(2, 5, 1));
        Assert.Equal(1, agent.CompletedEpisodes);
        Assert.Equal(0, agent.GetCumulativeReward());
        Assert.Equal(0, mapManager.BlockTypeToCountsMap[BlockType.ShockDevice]);
    }

    [Fact]
    public void EachRepresentationChangesItsCell()
    {
        // Five starts are wanted, so no change here ends the episode.
        var scene = start("generator_train_map", s => (s.GeneratorSetting.Representation, s.GeneratorSetting.StartRange) = (Representation.Narrow, (5, 5)));
        var agent = scene.GeneratorAgentComponent;
        var blocks = scene.GameManager.MapManager.Map.BlockIndexToBlockMap;
        // Narrow: the action is the type, for the cursor's cell; the cursor then walks the row.
        agent.OnActionReceived(actions(6));
        agent.OnActionReceived(actions(7));
        Assert.Equal((BlockType.LowForbidden, BlockType.HighForbidden), (blocks["E1"].Type, blocks["E2"].Type));
        Assert.Equal((0, 2), (agent.CursorRow, agent.CursorCol));

        scene = start("generator_train_map", s => (s.GeneratorSetting.Representation, s.GeneratorSetting.StartRange) = (Representation.Turtle, (5, 5)));
        agent = scene.GeneratorAgentComponent;
        blocks = scene.GameManager.MapManager.Map.BlockIndexToBlockMap;
        // Turtle: up stays on the map, down then right move, the rest change the cursor's cell.
        agent.OnActionReceived(actions(0));
        agent.OnActionReceived(actions(1));
        agent.OnActionReceived(actions(3));
        agent.OnActionReceived(actions(4 + 2));
        Assert.Equal((1, 1), (agent.CursorRow, agent.CursorCol));
        Assert.Equal(BlockType.High, blocks["D2"].Type);

        // The sensor shows the block types and the cursor, which sits on D2 before the next action.
        EngineLoop.Run(1, () => agent.StepCount > 4);
        float[] observation = agent.LastSensorObservations[0];
        Assert.Equal(15 * 15 * 10, observation.Length);
        Assert.Equal(1, observation[(1 * 15 + 1) * 10 + 9]);
        Assert.Equal(1, observation[(0 * 15 + 0) * 10 + (int)BlockType.High + 1]);
    }

    [Fact]
    public void WaveGeneratorChangesTheWavesOnceTheMapIsGenerated()
    {
        SceneBuilder scene = null;
        List<WaveInfo> randomWaves = null;
        var log = TestScene.CaptureLog(() =>
        {
            scene = start("generator_train_map_wave", s =>
                s.WaveGeneratorAgentComponent.GetComponent<BehaviorParameters>().BehaviorType = BehaviorType.HeuristicOnly);
            EngineLoop.Run(60, () => scene.GameManager.GameUIManager.StateText.text == "Solving");
            randomWaves = new List<WaveInfo>(scene.GameManager.WaveManager.WaveInfoList);
        });
        Assert.Contains("[Random Wave 0]", log);
        Assert.Equal(0, scene.WaveGeneratorAgentComponent.StepCount);
        // The heuristic's zero actions remove wave 0.
        EngineLoop.Run(1.5f, () => scene.WaveGeneratorAgentComponent.StepCount > 0);
        Assert.Equal(randomWaves.GetRange(1, randomWaves.Count - 1), scene.GameManager.WaveManager.WaveInfoList);
        // Every random wave spawns, also those past the five of the level's own list.
        scene.WaveGeneratorAgentComponent.enabled = false;
        EngineLoop.Run(125);
        Assert.True(randomWaves.Count > 5);
        Assert.Empty(EngineLoop.Exceptions);
    }

    static SceneBuilder solvingWithFrozenWaveGenerator()
    {
        var scene = start("generator_train_map_wave");
        EngineLoop.Run(60, () => scene.GameManager.GameUIManager.StateText.text == "Solving");
        scene.WaveGeneratorAgentComponent.enabled = false;
        return scene;
    }

    [Fact]
    public void AStageEndsWithTheLastWaveWhenTheFlaggedOneIsChanged()
    {
        var scene = solvingWithFrozenWaveGenerator();
        var waves = scene.GameManager.WaveManager.WaveInfoList;
        // A change writes LastWaveInStage 0 over the only flagged wave, the last one.
        scene.WaveGeneratorAgentComponent.OnActionReceived(actions(waves.Count - 1, 1, 1, 0, 0));
        Assert.DoesNotContain(waves, w => w.LastWaveInStage == 1);
        // The game over's reset schedules the stage again, and the next round plays.
        EngineLoop.Run(300, () => scene.GameManager.EpisodeCount > 0);
        EngineLoop.Run(5);
        Assert.Empty(EngineLoop.Exceptions);
        Assert.NotEmpty(scene.GameManager.EnemyManager.EnemyInGameList);
    }

    [Fact]
    public void OnTheAddSlotARemoveDoesNothingAndAnAddTakesItsOwnTimes()
    {
        var scene = solvingWithFrozenWaveGenerator();
        var waves = new List<WaveInfo>(scene.GameManager.WaveManager.WaveInfoList);
        scene.WaveGeneratorAgentComponent.OnActionReceived(actions(waves.Count, 0, 1, 0, 0));
        Assert.Equal(waves, scene.GameManager.WaveManager.WaveInfoList);
        // The start time (of 120 s) and the interval (of 20 s) come from the two continuous actions.
        scene.WaveGeneratorAgentComponent.OnActionReceived(new ActionBuffers(new[] { 0.5f, 0.25f }, new[] { waves.Count, 1, 3, 0, 0 }));
        var added = scene.GameManager.WaveManager.WaveInfoList[waves.Count];
        Assert.Equal((3, 60f, 5f), (added.EnemyNum, added.WaveStartTime, added.IntervalTime));
    }
}
