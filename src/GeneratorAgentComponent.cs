using System.Collections.Generic;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using UnityEngine;
using Utils;

/// <summary>
/// ML-Agents agent that generates the map block by block, from the level's map first and then
/// from random maps. Each change is rewarded by how far the map's counts move toward the wanted
/// ranges of GeneratorSetting; once all of them are in range the map is generated: in TrainMap the
/// next episode begins, otherwise the game leaves "Generating" and the level is played on it.
/// </summary>
public class GeneratorAgentComponent : Agent
{
    public GameManager GameManager;
    public WaveGeneratorAgentComponent WaveGeneratorAgentComponent;

    /// <summary>
    /// The types a cell can be changed to are the ones Map.GenerateRandomMap draws, Invalid to
    /// HighForbidden; action a stands for type a - 1.
    /// </summary>
    public const int NUM_DST_BLOCK_TYPES = 8;
    /// <summary>
    /// Turtle actions 0 to 3 move the cursor up, down, left and right; the rest change its cell.
    /// </summary>
    public const int NUM_TURTLE_MOVES = 4;
    const int MAX_MAP_HEIGHT = 15;
    const int MAX_MAP_WIDTH = 15;

    private GeneratorSetting m_GeneratorSetting;
    private MapManager m_MapManager;
    private bool m_FirstStart = true;
    private bool m_IsGenerating;
    private int m_NumRegions;
    private int m_NumStart;
    private int m_NumEnd;
    private Dictionary<BlockType, int> m_BlockTypeToCountsMap = new();

    /// <summary>
    /// 光标 (Narrow, Turtle) 所在的 行 列
    /// </summary>
    public int CursorRow { get; private set; }
    public int CursorCol { get; private set; }

    public override void Initialize()
    {
        m_GeneratorSetting = GetComponent<GeneratorSetting>();
        m_MapManager = GameManager.MapManager;
    }

    /// <summary>
    /// The first episode changes the level's own map, as loaded; every later one starts from a
    /// random map.
    /// </summary>
    public override void OnEpisodeBegin()
    {
        if (m_FirstStart)
        {
            m_FirstStart = false;
        }
        else
        {
            m_MapManager.GenerateRandomMap();
        }
        CursorRow = 0;
        CursorCol = 0;
        recordCounts();
        m_IsGenerating = true;
    }

    /// <summary>
    /// Builds the consecutive integers start..end inclusive; empty when start is end + 1.
    /// </summary>
    List<int> createList(int start, int end)
    {
        List<int> result = new List<int>(new int[end - start + 1]);
        for (int i = 0, val = start; i < end - start + 1; i++, val++)
        {
            result[i] = val;
        }

        return result;
    }

    /// <summary>
    /// Only Wide picks the row and column; rows and columns off the map are disabled.
    /// </summary>
    public override void WriteDiscreteActionMask(IDiscreteActionMask actionMask)
    {
        if (m_GeneratorSetting.Representation != Representation.Wide)
        {
            return;
        }

        foreach (int row in createList(m_MapManager.Map.Height, MAX_MAP_HEIGHT - 1))
        {
            actionMask.SetActionEnabled(0, row, false);
        }

        foreach (int col in createList(m_MapManager.Map.Width, MAX_MAP_WIDTH - 1))
        {
            actionMask.SetActionEnabled(1, col, false);
        }
    }

    public override void OnActionReceived(ActionBuffers actionBuffers)
    {
        var actions = actionBuffers.DiscreteActions;
        switch (m_GeneratorSetting.Representation)
        {
            case Representation.Wide:
                // 行, 列, 类型
                changeBlockType(actions[0], actions[1], actions[2]);
                break;
            case Representation.Narrow:
                // 改光标处的方块, 光标再按行往后移一格
                changeBlockType(CursorRow, CursorCol, actions[0]);
                CursorCol = (CursorCol + 1) % m_MapManager.Map.Width;
                if (CursorCol == 0)
                {
                    CursorRow = (CursorRow + 1) % m_MapManager.Map.Height;
                }
                break;
            case Representation.Turtle:
                if (actions[0] < NUM_TURTLE_MOVES)
                {
                    moveCursor(actions[0]);
                }
                else
                {
                    changeBlockType(CursorRow, CursorCol, actions[0] - NUM_TURTLE_MOVES);
                }
                break;
        }

        var (reward, isInRange) = getRangeReward();
        AddReward(reward);
        if (isInRange)
        {
            onMapGenerated();
        }
    }

    /// <summary>
    /// The cursor stays on the map.
    /// </summary>
    private void moveCursor(int move)
    {
        int[] rowDelta = { -1, 1, 0, 0 };
        int[] colDelta = { 0, 0, -1, 1 };
        CursorRow = Mathf.Clamp(CursorRow + rowDelta[move], 0, m_MapManager.Map.Height - 1);
        CursorCol = Mathf.Clamp(CursorCol + colDelta[move], 0, m_MapManager.Map.Width - 1);
    }

    private void changeBlockType(int row, int col, int action)
    {
        BlockType dstType = (BlockType)(action - 1);
        Debug.LogFormat("[Change Block {0}], {1} -> {2}", m_MapManager.Map.GetBlockIndex(row, col),
            m_MapManager.Map.BlockIndexToBlockMap[m_MapManager.Map.GetBlockIndex(row, col)].Type, dstType);
        m_MapManager.ChangeBlockType(row, col, dstType);
    }

    private void recordCounts()
    {
        m_NumRegions = m_MapManager.GetPassableRegionsNum();
        m_NumStart = m_MapManager.TotalNumStart;
        m_NumEnd = m_MapManager.TotalNumEnd;
        m_BlockTypeToCountsMap = new Dictionary<BlockType, int>(m_MapManager.BlockTypeToCountsMap);
    }

    /// <summary>
    /// Sums the range rewards of the region, start, end and block type counts from before the
    /// action to after it; in range only when every count is.
    /// </summary>
    private (int, bool) getRangeReward()
    {
        GeneratorUtil generatorUtil = GeneratorUtil.GetInstance();
        int oldNumRegions = m_NumRegions;
        int oldNumStart = m_NumStart;
        int oldNumEnd = m_NumEnd;
        Dictionary<BlockType, int> oldBlockTypeToCountsMap = m_BlockTypeToCountsMap;
        recordCounts();

        var (reward, isInRange) = generatorUtil.GetRangeReward(m_NumRegions, oldNumRegions,
            m_GeneratorSetting.PassableRegionsRange.Item1, m_GeneratorSetting.PassableRegionsRange.Item2);
        var (startReward, isStartInRange) = generatorUtil.GetRangeReward(m_NumStart, oldNumStart,
            m_GeneratorSetting.StartRange.Item1, m_GeneratorSetting.StartRange.Item2);
        var (endReward, isEndInRange) = generatorUtil.GetRangeReward(m_NumEnd, oldNumEnd,
            m_GeneratorSetting.EndRange.Item1, m_GeneratorSetting.EndRange.Item2);
        reward += startReward + endReward;
        isInRange = isInRange && isStartInRange && isEndInRange;
        foreach (var pair in m_GeneratorSetting.BlockTypeToCountsRangeMap)
        {
            var (countReward, isCountInRange) = generatorUtil.GetRangeReward(m_BlockTypeToCountsMap[pair.Key],
                oldBlockTypeToCountsMap[pair.Key], pair.Value.Item1, pair.Value.Item2);
            reward += countReward;
            isInRange = isInRange && isCountInRange;
        }

        Debug.LogFormat("[Generator Reward {0}], regions: {1}, starts: {2}, ends: {3}", reward, m_NumRegions, m_NumStart, m_NumEnd);
        return (reward, isInRange);
    }

    /// <summary>
    /// In TrainMapAndWave the wave generator starts with random waves on the new map and changes
    /// them while the level is played.
    /// </summary>
    private void onMapGenerated()
    {
        Debug.LogFormat("[Map Generated], steps: {0}, reward: {1}", StepCount + 1, GetCumulativeReward());
        if (GameManager.RunningMode == RunningMode.GeneratorOnly_TrainMap)
        {
            EndEpisode();
            return;
        }

        m_IsGenerating = false;
        if (GameManager.RunningMode == RunningMode.GeneratorOnly_TrainMapAndWave)
        {
            WaveGeneratorAgentComponent.StartTrain();
            WaveGeneratorAgentComponent.EndEpisode();
        }
        GameManager.GameUIManager.Recover();
        Timer.Instance.Recover();
        GameManager.WaveManager.StartWave(0);
    }

    public override void Heuristic(in ActionBuffers actionsOut)
    {
    }

    /// <summary>
    /// While generating, a decision is requested every fixed step, so the map changes one block a
    /// step.
    /// </summary>
    public void FixedUpdate()
    {
        if (m_IsGenerating)
        {
            RequestDecision();
        }
    }
}
