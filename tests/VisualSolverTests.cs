/*
 * Drives a level through the solver agent in visual-action mode and checks what reaches the game
 * and what the agent sees. Each test starts a fresh scene through TestScene.Start, which resets
 * the engine loop, so tests share no state. Actions are three discrete values, row, column and
 * action code, fed straight to OnActionReceived. Code 0 retreats and 1 fires a skill; the rest
 * follow 2 + card * 4 + facing, so card 0 facing 3 is 5 and card 9 spans 38..41. Observations are
 * checked as a vector, an uncompressed 15 x 15 x 103 map and its PNG form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OperatorComponents;
using StbImageSharp;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;
using Xunit;

public class VisualSolverTests
{
    /// <summary>
    /// Values per map cell; the map is 15 rows by 15 columns.
    /// </summary>
    const int CHANNELS = 103;
    static readonly Dictionary<string, float> s_Solver = new Dictionary<string, float>
        { { "solver_inference", 1 }, { "visual_action", 1 } };
    /// <summary>
    /// Same as s_Solver plus enable_mask, which turns on the action mask.
    /// </summary>
    static readonly Dictionary<string, float> s_SolverWithMask = new Dictionary<string, float>
        { { "solver_inference", 1 }, { "visual_action", 1 }, { "enable_mask", 1 } };

    // A solver that decides only when a test acts for it.
    static SceneBuilder startQuiet(Action<SceneBuilder> configure = null) =>
        TestScene.Start(s_Solver, s =>
        {
            // configure runs inside SceneBuilder.Build, so this long interval is already set
            // before Start runs the first frame.
            s.AgentComponent.TimeBetweenDecisionsAtInference = 1000;
            configure?.Invoke(s);
        });

    /// <summary>
    /// No continuous actions; the discrete branches are row, column and action code in that order.
    /// </summary>
    static void act(SceneBuilder scene, int row, int col, int action) =>
        scene.AgentComponent.OnActionReceived(new ActionBuffers(new float[0], new[] { row, col, action }));

    static float[] write(ISensor sensor) => TestScene.Write(sensor, CHANNELS);

    [Fact]
    public void TheSolverPlacesOperatorsThatFightUntilGameOverAndStartsTheNextEpisode()
    {
        // scene is assigned inside the lambda so that Start's logging is captured too.
        SceneBuilder scene = null;
        var rewards = new List<float>();
        var log = TestScene.CaptureLog(() =>
        {
            scene = TestScene.Start(s_SolverWithMask, seed: 2);
            // Records the cumulative reward each frame and stops once the fourth episode has
            // ended, or after 300 frames.
            EngineLoop.Run(300, () =>
            {
                rewards.Add(scene.AgentComponent.GetCumulativeReward());
                return scene.GameManager.EpisodeCount > 3;
            });
        });
        Assert.Empty(EngineLoop.Exceptions);
        Assert.Contains("MyLog-Episode-0-2", log);
        Assert.Matches("MyLog-Episode-[0-3]-5", log);
        // Kills and hits pay 1 and 0.05, so the reward leaves the grid of whole action costs.
        Assert.Contains(rewards, r => Math.Abs(r * 2 - Math.Round(r * 2)) > 0.01);
        // After four episodes the next one has begun from scratch: reward 0, no operators on the
        // map, map HP back to its start value of 3.
        Assert.Equal(4, scene.AgentComponent.CompletedEpisodes);
        Assert.Contains("MyLog-Episode-4-0", log);
        Assert.Equal(0, scene.AgentComponent.GetCumulativeReward());
        Assert.Empty(scene.GameManager.OperatorManager.DroppedOperatorList);
        Assert.Equal(3, scene.GameManager.MapManager.Map.CurrentMapHP);
    }

    [Fact]
    public void ObservationsOfTheStartStateInVectorAndVisualForm()
    {
        // With no gap between decisions the agent decides on a frame; Start's frame plus these two
        // give exactly one step.
        var scene = TestScene.Start(s_Solver, s => s.AgentComponent.TimeBetweenDecisionsAtInference = 0);
        EngineLoop.Step();
        EngineLoop.Step();
        var agent = scene.AgentComponent;
        Assert.Equal(1, agent.StepCount);

        // Cost, map HP, then per card: cost, Low/High, healer/not, available/not.
        var vector = agent.LastVectorObservation;
        // 86 values: the two globals, then seven for each of the 12 cards.
        Assert.Equal(2 + 12 * 7, vector.Count);
        Assert.Equal(new float[] { 10, 3, 9, 1, 0, 0, 1, 1, 0 }, vector.Take(9));
        Assert.Equal(new float[] { 12, 0, 1, 0, 1, 0, 1 }, vector.Skip(2 + 9 * 7).Take(7)); // Lava, too dear
        Assert.Equal(new float[] { 8, 0, 1, 1, 0, 1, 0 }, vector.Skip(2 + 10 * 7).Take(7)); // Ansel, healer

        var map = Assert.Single(agent.LastSensorObservations);
        Assert.Equal(15 * 15 * CHANNELS, map.Length);
        // Cells lie row by row with the 103 channels innermost, so cell(1, 0, 0, 8) reads from (1
        // * 15 + 0) * 103 = 1545.
        float[] cell(int row, int col, int from, int count) => map.Skip((row * 15 + col) * CHANNELS + from).Take(count).ToArray();
        Assert.Equal(new float[] { 0, 0, 0, 1, 0, 0, 0, 0 }, cell(1, 0, 0, 8)); // D1 Start
        Assert.Equal(new float[] { 1, 0, 0, 0, 0, 0, 0, 0 }, cell(5, 0, 0, 8)); // off the map
        Assert.Equal(new float[] { 0, 1, 0, 0, 0, 0 }, cell(1, 1, 8, 6)); // D2: no drone
        Assert.Equal(new float[] { 0, 1, 0, 0, 0 }, cell(1, 1, 92, 5)); // D2: no manual skill

        // A sensor built for the uncompressed form must write exactly what the agent last
        // observed.
        scene.ArknightSensorComponent.ObservationType = ArknightObservationType.UncompressedVisual;
        var visual = scene.ArknightSensorComponent.CreateSensors()[0];
        Assert.Equal(new[] { 15, 15, CHANNELS }, visual.GetObservationSpec().Shape);
        Assert.Equal(map, write(visual));
    }

    [Fact]
    public void TheMaskHidesRowsAndColumnsOffTheMapAndCardsWithoutCost()
    {
        var scene = TestScene.Start(s_SolverWithMask, s => s.AgentComponent.TimeBetweenDecisionsAtInference = 0);
        EngineLoop.Step();
        EngineLoop.Step();
        var mask = scene.AgentComponent.LastActionMask;
        // With the mask on, the row branch allows 0..4 and the column branch 0..7.
        Assert.Equal(Enumerable.Range(0, 5), mask.EnabledActions(0));
        Assert.Equal(Enumerable.Range(0, 8), mask.EnabledActions(1));
        // Lava (card 9) costs 12 of the 10 in hand: its actions 38..41 are off, the rest stay.
        Assert.Equal(Enumerable.Range(0, 50).Where(a => a < 38 || a > 41), mask.EnabledActions(2));

        // Without enable_mask every card action stays open, even Lava's, which the hand cannot pay
        // for.
        scene = TestScene.Start(s_Solver, s => s.AgentComponent.TimeBetweenDecisionsAtInference = 0);
        EngineLoop.Step();
        EngineLoop.Step();
        Assert.False(scene.AgentComponent.EnableMask);
        Assert.Equal(Enumerable.Range(0, 50), scene.AgentComponent.LastActionMask.EnabledActions(2));
        Assert.Equal(Enumerable.Range(0, 5), scene.AgentComponent.LastActionMask.EnabledActions(0));
    }

    [Fact]
    public void DropSkillRetreatAndInvalidActionsReachTheGame()
    {
        var scene = startQuiet();
        var agent = scene.AgentComponent;
        var operators = scene.GameManager.OperatorManager;
        var map = scene.GameManager.MapManager.Map;

        // 5 = 2 + 0 * 4 + 3, so card 0 with facing 3, which lands as Toward.Right.
        var log = TestScene.CaptureLog(() => act(scene, 1, 1, 5)); // card 0 (Vanilla) on D2, last facing
        Assert.Contains("MyLog-Episode-0-2", log);
        var vanilla = Assert.IsType<VanillaComponent>(Assert.Single(operators.DroppedOperatorList));
        Assert.Equal("D2", vanilla.Operator.Index);
        Assert.Equal(Toward.Right, vanilla.Operator.Toward);
        Assert.Equal(Global.REWARD_TAKE_ACTION, agent.GetCumulativeReward());

        // 6 = 2 + 1 * 4 + 0, card 1 with facing 0, on a High cell.
        act(scene, 0, 0, 6); // Plume is Low, E1 is High
        act(scene, 1, 2, 3); // Vanilla's card is spent
        act(scene, 1, 1, 1); // its skill is still cooling down
        act(scene, 1, 2, 0); // nobody to retreat on D3
        Assert.Single(operators.DroppedOperatorList);
        // Each invalid action costs its own penalty and leaves the dropped list alone.
        Assert.Equal(Global.REWARD_TAKE_ACTION + 4 * Global.REWARD_INVALID_ACTION, agent.GetCumulativeReward());

        // Spending the full skill cost lets one frame turn the skill state at D2 to Ready.
        vanilla.TimeSpend = vanilla.SkillCost;
        EngineLoop.Step();
        Assert.Equal((int)ManualActivateSkillState.Ready, operators.ManualActivateSkillStates.GetValue(1, 1));
        log = TestScene.CaptureLog(() => act(scene, 1, 1, 1));
        Assert.Contains("MyLog-Episode-0-4", log);
        Assert.True(vanilla.IsSkillActivating);

        // Retreat clears the operator from the list, the map cell and the skill-state grid.
        log = TestScene.CaptureLog(() => act(scene, 1, 1, 0));
        Assert.Contains("MyLog-Episode-0-3", log);
        Assert.Empty(operators.DroppedOperatorList);
        Assert.False(map.HaveOperator(1, 1));
        Assert.Equal((int)ManualActivateSkillState.None, operators.ManualActivateSkillStates.GetValue(1, 1));
    }

    [Fact]
    public void ThePngObservationDecodesToTheMapChannels()
    {
        // Card 0 goes down on D2 and three frames pass, so the map holds the fractional values
        // AssertDecodedEqualsWrite requires.
        var scene = startQuiet(s => s.ArknightSensorComponent.ObservationType = ArknightObservationType.CompressedVisual);
        act(scene, 1, 1, 2);
        EngineLoop.Run(3);
        var decoded = TestScene.DecodePng(scene.ArknightSensorComponent.CreateSensors()[0], CHANNELS);
        // The uncompressed sensor is the reference the decoded PNGs must match to within 0.003.
        scene.ArknightSensorComponent.ObservationType = ArknightObservationType.UncompressedVisual;
        TestScene.AssertDecodedEqualsWrite(decoded, write(scene.ArknightSensorComponent.CreateSensors()[0]), CHANNELS);
    }

    [Fact]
    public void HeatMapsFollowTheMapAndAnOperatorsHp()
    {
        var scene = startQuiet();
        var charts = scene.GameManager.ChartManager.ChartNameToHeatmapChartMap;
        var operatorHp = scene.GameManager.OperatorManager.OperatorHp;
        // Cells go column by column, bottom row first: D1 is cell 0 * 5 + 3, D2 cell 1 * 5 + 3.
        var start = charts[ChartName.BlockType].series.GetData(0, 3);
        // Each point is column, row, value; D1's block-type value is 3 and its label is Sta.
        Assert.Equal(new float[] { 0, 3, 3 }, start.data);
        Assert.Equal("Sta", start.name);
        var own = scene.OperatorHpHeatmapComponent.GetComponent<XCharts.HeatmapChart>();
        // 40 cells, 8 columns of 5 rows; cell 8 = 1 * 5 + 3 is D2.
        Assert.Equal(40, own.series.list[0].data.Count);
        Assert.Equal("D2", own.series.GetData(0, 8).name);

        // Placing card 0 on D2 writes its normalised HP and a cooling-down skill state into the D2
        // point.
        act(scene, 1, 1, 2);
        var hp = charts[ChartName.OperatorHp].series.GetData(0, 8);
        float full = operatorHp.GetNormalizedValue(1, 1);
        Assert.True(full > 0);
        Assert.Equal(new float[] { 1, 3, full }, hp.data);
        Assert.Equal((float)ManualActivateSkillState.CoolingDown, charts[ChartName.ManualActivateSkillStates].series.GetData(0, 8).data[2]);

        // The point must follow the live HP down once it drops below full within 30 frames.
        EngineLoop.Run(30, () => hp.data[2] < full);
        Assert.True(hp.data[2] < full);
        Assert.Equal(operatorHp.GetNormalizedValue(1, 1), hp.data[2]);
    }
}
