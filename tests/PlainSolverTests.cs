/*
 * Drives the plain solver by calling OnActionReceived directly, with its own decisions pushed far
 * apart, then checks operators, the action mask and sensor output. Discrete actions use four
 * branches: the action, an index into the low block list, an index into the high block list, and
 * an operator number used by retreat and skill. The sensor tests write one observation and read
 * single channels at cell offsets, or compare a decoded PNG with the plain write of the same
 * state.
 */
using System.Collections.Generic;
using Unity.MLAgents.Actuators;
using UnityEngine;
using Utils;
using Xunit;

public class PlainSolverTests
{
    const int RETREAT = 0, SKILL = 1;
    /// <summary>
    /// Deploy actions follow retreat and skill, four per card with one per facing. drop(5, 3) is 2
    /// + 20 + 3 = 25, and twelve cards end at 49, giving the 50 actions of branch 0.
    /// </summary>
    static int drop(int card, int toward) => 2 + card * 4 + toward;

    /// <summary>
    /// The plain solver with its decisions left to the caller (cards 0..4 are low, 5..11 high).
    /// </summary>
    static SceneBuilder start(bool enableMask = false, System.Action<SceneBuilder> configure = null)
    {
        var parameters = new Dictionary<string, float> { { "solver_inference", 1 }, { "plain_action", 1 } };
        if (enableMask) parameters["enable_mask"] = 1;
        return TestScene.Start(parameters, s =>
        {
            // The long interval stops the agent from deciding on its own between the test's act
            // calls.
            s.PlainAgentComponent.TimeBetweenDecisionsAtInference = 1000;
            configure?.Invoke(s);
        });
    }

    static void act(SceneBuilder scene, int action, int low = 0, int high = 0, int n = 0)
    {
        // No continuous actions; the four discrete values are action, low-list index, high-list
        // index and operator number, in that order.
        scene.PlainAgentComponent.OnActionReceived(new ActionBuffers(new float[0], new[] { action, low, high, n }));
    }

    static void addCost(SceneBuilder scene, int cost)
    {
        scene.GameManager.GameUIManager.AddCurrentCost(cost);
        scene.GameManager.GameUIManager.TurnDroppedOperatorUiOn();
    }

    [Fact]
    public void PlainSolverPlaysLevelTestAndStartsTheNextEpisode()
    {
        SceneBuilder scene = null;
        var log = TestScene.CaptureLog(() =>
        {
            scene = TestScene.Start(new Dictionary<string, float> { { "solver_inference", 1 }, { "plain_action", 1 }, { "enable_mask", 1 } });
            // Six game overs; the solver's completed episodes keep pace with the game's count.
            EngineLoop.Run(120, () => scene.GameManager.EpisodeCount > 5);
        });
        Assert.Empty(EngineLoop.Exceptions);
        Assert.Equal(6, scene.PlainAgentComponent.CompletedEpisodes);
        Assert.Contains("MyLog-Episode-0-2", log);
        Assert.Contains("MyLog-Episode-5-1", log);
        Assert.Contains("MyLog-Episode-6-0", log);
        Assert.Matches("MyLog-Episode-[0-5]-3", log);
    }

    [Fact]
    public void MaskFollowsTheBlockListsAndTheCards()
    {
        var scene = start(enableMask: true);
        var util = Singleton<PlainAgentUtil>.GetInstance();
        var lowList = util.GetLowBlockIndexList();
        var highList = util.GetHighBlockIndexList();
        // On this map the lists hold 13 low and 21 high blocks, and the index branches point into
        // them.
        Assert.Equal(13, lowList.Count);
        Assert.Equal(21, highList.Count);
        addCost(scene, 80);
        // drop(0, 3) is action 5, a low card onto lowList[4]; drop(5, 0) is action 22, a high card
        // onto highList[7].
        act(scene, drop(0, 3), low: 4);
        act(scene, drop(5, 0), high: 7);
        Assert.True(scene.GameManager.MapManager.Map.BlockIndexToBlockMap[lowList[4]].HaveOperator);
        // The occupied lists hold list positions, not block indices.
        Assert.Equal(new[] { 4 }, util.GetHaveOperatorLowBlockIndexList());
        Assert.Equal(new[] { 7 }, util.GetHaveOperatorHighBlockIndexList());

        // Branch sizes match the agent: 50 actions, 225 = 15 * 15 positions for each block list,
        // and 12 operator numbers.
        var mask = new DiscreteActionMask(new[] { 50, 225, 225, 12 });
        scene.PlainAgentComponent.WriteDiscreteActionMask(mask);
        var lowEnabled = mask.EnabledActions(1);
        // With the mask on, the 13 low entries lose the occupied position 4, leaving 12 enabled,
        // the last being position 12; positions past the list end stay masked.
        Assert.Equal(12, lowEnabled.Count);
        Assert.DoesNotContain(4, lowEnabled);
        Assert.Equal(12, lowEnabled[11]);
        var highEnabled = mask.EnabledActions(2);
        // The same for the high list: 21 entries minus position 7.
        Assert.Equal(20, highEnabled.Count);
        Assert.DoesNotContain(7, highEnabled);
        Assert.Equal(20, highEnabled[19]);
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7 }, mask.EnabledActions(3));
        // Dropped cards lose their four deploy actions; retreat and skill stay enabled.
        var enabled = mask.EnabledActions(0);
        Assert.Contains(RETREAT, enabled);
        Assert.Contains(SKILL, enabled);
        Assert.DoesNotContain(drop(0, 0), enabled);
        Assert.DoesNotContain(drop(5, 3), enabled);
        Assert.Contains(drop(1, 0), enabled);
        // Two dropped cards times four facings: 8 actions masked.
        Assert.Equal(50 - 8, enabled.Count);

        // Without enable_mask only the ends of the lists are masked.
        scene = start();
        act(scene, drop(0, 3), low: 4);
        mask = new DiscreteActionMask(new[] { 50, 225, 225, 12 });
        scene.PlainAgentComponent.WriteDiscreteActionMask(mask);
        // All 50 actions stay enabled, and of the 225 positions only as many as the list lengths,
        // 13 and 21.
        Assert.Equal(50, mask.EnabledActions(0).Count);
        Assert.Equal(13, mask.EnabledActions(1).Count);
        Assert.Equal(21, mask.EnabledActions(2).Count);
    }

    [Fact]
    public void DropRetreatAndSkillActionsReachTheGame()
    {
        var scene = start();
        var operatorManager = scene.GameManager.OperatorManager;
        var map = scene.GameManager.MapManager.Map;
        var lowList = Singleton<PlainAgentUtil>.GetInstance().GetLowBlockIndexList();
        var highList = Singleton<PlainAgentUtil>.GetInstance().GetHighBlockIndexList();
        addCost(scene, 80);
        // A low card takes its block from the low list, a high card from the high list.
        act(scene, drop(0, 3), low: 2, high: 5);
        act(scene, drop(6, 0), low: 2, high: 5);
        Assert.Equal(2, operatorManager.DroppedOperatorList.Count);
        Assert.Equal(lowList[2], operatorManager.DroppedOperatorList[0].Operator.Index);
        Assert.Equal(Toward.Right, operatorManager.DroppedOperatorList[0].Operator.Toward);
        Assert.Equal(highList[5], operatorManager.DroppedOperatorList[1].Operator.Index);
        Assert.Equal(Toward.Up, operatorManager.DroppedOperatorList[1].Operator.Toward);

        // Dropping on an occupied block, or a skill nobody has ready, only costs the penalty.
        float reward = scene.PlainAgentComponent.GetCumulativeReward();
        // lowList[2] already holds an operator.
        act(scene, drop(1, 0), low: 2);
        act(scene, SKILL);
        Assert.Equal(2, operatorManager.DroppedOperatorList.Count);
        // Two penalties on top of the earlier reward, compared to four decimal places.
        Assert.Equal(reward + 2 * Global.REWARD_INVALID_ACTION, scene.PlainAgentComponent.GetCumulativeReward(), 4);

        var vanilla = operatorManager.DroppedOperatorList[0].GetComponent<IManualActivateSkill>();
        // A zero skill cost plus one engine step makes the skill ready, so dropped-list index 0
        // appears.
        vanilla.SkillCost = 0;
        EngineLoop.Step();
        Assert.Equal(new[] { 0 }, operatorManager.CanActivateSkillOperatorIndexList);
        // For skill, n picks an entry of CanActivateSkillOperatorIndexList, here operator 0; its
        // state is then read at that operator's cell.
        act(scene, SKILL, n: 0);
        var (row, col) = map.GetRowCol(lowList[2]);
        Assert.Equal((int)ManualActivateSkillState.Activated, operatorManager.ManualActivateSkillStates.GetValue(row, col));
        Assert.Empty(operatorManager.CanActivateSkillOperatorIndexList);

        // For retreat, n is the dropped-list position, so 1 removes the high operator and frees
        // highList[5].
        act(scene, RETREAT, n: 1);
        Assert.Single(operatorManager.DroppedOperatorList);
        Assert.False(map.BlockIndexToBlockMap[highList[5]].HaveOperator);
        Assert.Empty(Singleton<PlainAgentUtil>.GetInstance().GetHaveOperatorHighBlockIndexList());
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void SkillOfALaterOperatorStillFiresAfterAnEarlierOneRetreats()
    {
        var scene = start();
        var operatorManager = scene.GameManager.OperatorManager;
        addCost(scene, 80);
        act(scene, drop(0, 0), low: 0);
        act(scene, drop(1, 0), low: 1);
        act(scene, drop(3, 0), low: 2);
        var cardigan = operatorManager.DroppedOperatorList[2];
        // Retreating the first operator shifts the later ones down, so the third dropped operator
        // now sits at index 1.
        act(scene, RETREAT, n: 0);
        cardigan.GetComponent<IManualActivateSkill>().SkillCost = 0;
        EngineLoop.Step();
        Assert.Equal(new[] { 1 }, operatorManager.CanActivateSkillOperatorIndexList);
        Assert.Equal(1, cardigan.DroppedOperatorListIndex);
        // Ready entry 0 maps to index 1 and must reach that operator's skill, which turns its icon
        // off.
        act(scene, SKILL, n: 0);
        Assert.False(cardigan.GetComponent<IManualActivateSkill>().IsSkillIconEnabled);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void PlainSensorWritesTheCellsOfAKnownState()
    {
        var scene = start();
        var map = scene.GameManager.MapManager.Map;
        var lowList = Singleton<PlainAgentUtil>.GetInstance().GetLowBlockIndexList();
        // Card 0 facing Right on lowList[0], with no cost added first.
        act(scene, drop(0, 3), low: 0);
        var sensor = scene.PlainAgentSensorComponent.CreateSensors()[0];
        var shape = sensor.GetObservationSpec().Shape;
        const int channels = 103;
        Assert.Equal(new[] { 15 * 15 * channels }, shape);
        var data = new float[15 * 15 * channels];
        // Write reports how many floats it filled, the full 15 * 15 * 103.
        Assert.Equal(data.Length, sensor.Write(new Unity.MLAgents.Sensors.ObservationWriter(data, shape)));

        var (row, col) = map.GetRowCol(lowList[0]);
        // Cells are laid out row by row on a 15-wide grid, each with 103 channels; row 2, column 1
        // would start at (2 * 15 + 1) * 103 = 3193.
        int cell = (row * 15 + col) * channels;
        // Per cell: block type one-hot (0 is off the map), enemy counts and heat, 12 under-attack
        // groups from 43, operator heat, block counts from 83, operator HP/DEF/magic DEF from 89,
        // skill states from 92, next-wave counts from 97.
        Assert.Equal(1f, data[cell + 1 + (int)BlockType.Low]);
        Assert.Equal(1f, data[cell + 43 + 2]);
        Assert.Equal(1f, data[cell + 83 + (int)BlockCount.Two]);
        Assert.True(data[cell + 89] > 0f);
        // A freshly dropped operator's skill reads as cooling down, not as none.
        Assert.Equal(1f, data[cell + 92 + (int)ManualActivateSkillState.CoolingDown]);
        Assert.Equal(0f, data[cell + 92 + (int)ManualActivateSkillState.None]);
        // A cell off the 5x8 map reads off map in every one-hot group.
        int offMap = (10 * 15 + 10) * channels;
        // Channel 0 marks the cell as off the map, and its HP channel stays 0.
        Assert.Equal(1f, data[offMap]);
        Assert.Equal(1f, data[offMap + 83 + (int)BlockCount.OutOfMap]);
        Assert.Equal(1f, data[offMap + 92 + (int)ManualActivateSkillState.OutOfMap]);
        Assert.Equal(0f, data[offMap + 89]);
    }

    [Fact]
    public void ThePlainPngObservationDecodesToTheChannelsThatWriteGives()
    {
        // Compressed visual output is PNG data.
        var scene = start(configure: s => s.PlainAgentSensorComponent.ObservationType = ArknightObservationType.CompressedVisual);
        act(scene, drop(0, 3), low: 0);
        EngineLoop.Run(3);
        // The decoded PNG must match, channel by channel, the uncompressed write of the same state
        // taken after the type is switched.
        var decoded = TestScene.DecodePng(scene.PlainAgentSensorComponent.CreateSensors()[0], 103);
        scene.PlainAgentSensorComponent.ObservationType = ArknightObservationType.UncompressedVisual;
        TestScene.AssertDecodedEqualsWrite(decoded, TestScene.Write(scene.PlainAgentSensorComponent.CreateSensors()[0], 103), 103);
    }
}
