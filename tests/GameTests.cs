/*
 * Each test starts a scene through TestScene and then either advances it with EngineLoop or calls
 * managers and utilities directly. It then checks the resulting state, the captured log or a
 * written file. The first test lets a level play undefended to its first game over and checks that
 * the reset restores the next-wave observation; the report test forces that game over in one call.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Utils;
using Xunit;

public class GameTests
{
    [Fact]
    public void LevelTestPlaysToGameOverAndStartsTheNextEpisode()
    {
        // Declared outside the lambda so the asserts can read what was built inside CaptureLog.
        SceneBuilder scene = null;
        string firstCounts = null;
        var log = TestScene.CaptureLog(() =>
        {
            // The long decision interval keeps the agent from acting during the run, so the level
            // plays undefended.
            scene = TestScene.Start(configure: s => s.AgentComponent.TimeBetweenDecisionsAtInference = 1000);
            firstCounts = nextWaveCounts(scene);
            // Stops at the first game over, when EpisodeCount leaves 0, or when the 120 limit runs
            // out.
            EngineLoop.Run(120, () => scene.GameManager.EpisodeCount > 0);
        });
        Assert.Empty(EngineLoop.Exceptions);
        Assert.Equal(1, scene.GameManager.EpisodeCount);
        // Nobody defends, so every enemy that reaches the end block costs one of the three HP.
        Assert.Contains("MyLog-Episode-0-6-0", log);
        Assert.Contains("MyLog-Episode-0-1", log);
        Assert.Contains("MyLog-Episode-1-0", log);
        // After the reset, HP and its two-digit label are back at 3 and no enemy is left on the
        // map.
        Assert.Equal(3, scene.GameManager.MapManager.Map.CurrentMapHP);
        Assert.Equal("03", scene.GameManager.GameUIManager.MapHPText.text);
        Assert.Empty(scene.GameManager.EnemyManager.EnemyInGameList);
        // The next round's observation shows the first waves' enemies again.
        Assert.Equal(firstCounts, nextWaveCounts(scene));
    }

    /// <summary>
    /// Flattens the next-wave counts row by row into one comma-separated string, so two snapshots
    /// compare with one Equal; a 5x8 map gives 40 numbers.
    /// </summary>
    static string nextWaveCounts(SceneBuilder scene)
    {
        var map = scene.GameManager.MapManager.Map;
        var counts = new List<int>();
        for (int row = 0; row < map.Height; row++)
            for (int col = 0; col < map.Width; col++)
                counts.Add(scene.GameManager.WaveManager.NextWaveEnemyCounts.GetValue(row, col));
        return string.Join(",", counts);
    }

    [Fact]
    public void GameOverAppendsAReportRow()
    {
        var file = Path.Combine(Application.streamingAssetsPath, "Reports", "Beta2.3-4-3-5-4-1-2.csv");
        // Deleting first means the file holds only what this run writes, header included.
        if (File.Exists(file)) File.Delete(file);
        var scene = TestScene.Start(new Dictionary<string, float> { { "write_report", 1 }, { "id", 1 } });
        // With HP at 1, one DamageMapHP call reaches 0, and the report row is written with no
        // engine step in between.
        scene.GameManager.MapManager.Map.CurrentMapHP = 1;
        scene.GameManager.MapManager.DamageMapHP();
        Assert.Equal(new[] { "Episode,HP", "0,0" }, File.ReadAllLines(file));
    }

    [Fact]
    public void TheFirstFlagSetPicksTheModeAndTheSolver()
    {
        // All four flags are set and the first of each pair wins: training over inference, plain
        // over visual actions.
        var scene = TestScene.Start(new Dictionary<string, float>
            { { "solver_train", 1 }, { "solver_inference", 1 }, { "plain_action", 1 }, { "visual_action", 1 } });
        Assert.Equal(RunningMode.SolverOnly_Train, scene.GameManager.RunningMode);
        Assert.Equal(SolverType.PlainAction, scene.GameManager.SolverType);
        Assert.True(scene.PlainAgentComponent.enabled);
        Assert.False(scene.AgentComponent.enabled);
    }

    [Fact]
    public void PathFinderJoinsStartAndEndAroundHighGround()
    {
        TestScene.Start();
        var map = new MapLoader("test", null).Load();
        var finder = Singleton<AStarPathFinderUtil>.GetInstance();
        finder.LoadMapInfo(map, HeuristicFunctionType.Manhattan);
        // An index is a row letter plus a column counted from 1, so D1 is row 3, column 0 in
        // zero-based calls.
        var path = finder.FindPath("D1", "B8", false, false);
        Assert.Equal("D1", path[0]);
        Assert.Equal("B8", path[path.Count - 1]);
        // The only way down from row D to row B passes C3 or C6, as the row between is high ground.
        Assert.True(path.Contains("C3") || path.Contains("C6"));
        Assert.DoesNotContain(path, index => map.BlockIndexToBlockMap[index].Type == BlockType.High);
        // A second search on the same nodes, back from the end.
        var back = finder.FindPath("B8", "D1", false, false);
        Assert.Equal(("B8", "D1"), (back[0], back[back.Count - 1]));
        // High ground can't be reached; a path to where it starts is that one block.
        Assert.Empty(finder.FindPath("D1", "E1", false, false));
        Assert.Equal(new[] { "D1" }, finder.FindPath("D1", "D1", false, true));
    }

    [Fact]
    public void RangeRewardCountsStepsTowardTheRange()
    {
        var util = GeneratorUtil.GetInstance();
        // Range 5..8, reading the first value as the new count and the second as the old. The flag
        // is true when the new count is inside the range; 2 to 4 gains 2, 11 to 8 gains 3, and a
        // jump across the range either way gives -5.
        Assert.Equal((0, true), util.GetRangeReward(6, 7, 5, 8));
        Assert.Equal((2, false), util.GetRangeReward(4, 2, 5, 8));
        Assert.Equal((3, true), util.GetRangeReward(8, 11, 5, 8));
        Assert.Equal((-5, false), util.GetRangeReward(10, 2, 5, 8));
        Assert.Equal((-5, false), util.GetRangeReward(3, 11, 5, 8));
    }
}
