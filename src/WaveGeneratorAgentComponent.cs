/*
 * ML-Agents agent that edits the WaveManager's wave list. It observes each wave as a fixed-size
 * encoding padded to 25 slots. Each decision adds, replaces or removes one wave, and the route
 * comes from AStarPathFinderUtil.FindPath between the chosen start and end blocks. Nothing happens
 * until StartTrain clears the freeze flag; after that each episode begins with random waves, and
 * FixedUpdate requests decisions at a set interval.
 */
using System.Collections.Generic;
using Utils;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using Unity.MLAgents.Sensors;
using UnityEngine;

public class WaveGeneratorAgentComponent : Agent
{
    public WaveManager WaveManager;
    public MapManager MapManager;

    /// <summary>
    /// Sizes of the one-hot blocks in each observed wave.
    /// </summary>
    private const int NUM_ENEMY_CODES = 14;
    private const int NUM_START_BLOCKS = 6;
    private const int NUM_END_BLOCKS = 4;

    private const int MAX_BRANCH_0_SIZE = 25;
    private const int MAX_BRANCH_1_SIZE = 100;
    private const int MAX_NUM_WAVES = 25; // 最大Wave数
    private const int MAX_WAVE_START_TIME = 120; // 120秒
    private const int MAX_INTERVAL_TIME = 20; // 20秒

    public float TimeBetweenDecisionsAtInference;
    private float m_TimeSinceDecision;
    /// <summary>
    /// Template used to pad the unused wave slots in the observations.
    /// </summary>
    private AgentWaveInfo m_EmptyAgentWaveInfo = new AgentWaveInfo(EnemyCode.None, 0, -1f, -1f, StartBlock.None, EndBlock.None);
    /// <summary>
    /// Starts true, so there are no random waves and no decisions until StartTrain runs.
    /// </summary>
    private bool m_IsFreeze = true;

    public override void Initialize()
    {
        // とりあえずマップは固定(確率的に全てを確かめるわけではないので。。。)
    }

    public override void OnEpisodeBegin()
    {
        if (!m_IsFreeze)
        {
            WaveManager.GenerateRandomWaveInfo();
        }
    }

    public override void CollectObservations(VectorSensor sensor)
    {
        // pos0 NUM_ENEMY_CODES  ... EnemyCode       : one_hot (空のWaveInfoはエンコードしない)
        // pos1 1                ... EnemyNum        : 0~50?
        // pos2 1                ... IntervalTime    : 0(-1) or 0~20
        // pos3 1                ... WaveStartTime   : 0(-1) or 1~120
        // pos4 NUM_START_BLOCKS ... StartBlock      : one_hot
        // pos5 NUM_END_BLOCKS   ... EndBlock        : one_hot
        int numEncodedWaves = 0;
        foreach (WaveInfo waveInfo in WaveManager.WaveInfoList)
        {
            // Wave codes are stored without the E_ prefix, so it is added back to find the enum
            // member; a code with no such member throws.
            EnemyCode enemyCode = (EnemyCode)System.Enum.Parse(typeof(EnemyCode), "E_" + waveInfo.EnemyCode);
            sensor.AddOneHotObservation((int)enemyCode, NUM_ENEMY_CODES);
            sensor.AddObservation(waveInfo.EnemyNum);
            sensor.AddObservation(waveInfo.IntervalTime);
            sensor.AddObservation(waveInfo.WaveStartTime);

            // The value is the position in the map's start list plus one, so the first start block
            // encodes as 1 and a route start missing from the list encodes as 0.
            StartBlock startBlock = (StartBlock)(MapManager.Map.StartBlockIndexList.FindIndex(x => x == waveInfo.Route.BlockIndexList[0]) + 1);
            sensor.AddOneHotObservation((int)startBlock, NUM_START_BLOCKS);

            // The last route block is encoded the same way against the end list.
            EndBlock endBlock = (EndBlock)(MapManager.Map.EndBlockIndexList.FindIndex(x => x == waveInfo.Route.BlockIndexList[waveInfo.Route.BlockIndexList.Count - 1]) + 1);
            sensor.AddOneHotObservation((int)endBlock, NUM_END_BLOCKS);
            ++numEncodedWaves;
        }

        // 存在するWaveの残りは空のWaveの情報を作ってEncode (固定長にマスク)
        for (; numEncodedWaves < MAX_NUM_WAVES; ++numEncodedWaves)
        {
            sensor.AddOneHotObservation((int)m_EmptyAgentWaveInfo.EnemyCode, NUM_ENEMY_CODES);
            sensor.AddObservation(m_EmptyAgentWaveInfo.EnemyNum);
            sensor.AddObservation(m_EmptyAgentWaveInfo.IntervalTime);
            sensor.AddObservation(m_EmptyAgentWaveInfo.WaveStartTime);
            sensor.AddOneHotObservation((int)m_EmptyAgentWaveInfo.StartBlock, NUM_START_BLOCKS);
            sensor.AddOneHotObservation((int)m_EmptyAgentWaveInfo.EndBlock, NUM_END_BLOCKS);
        }
    }

    List<int> createList(int start, int end)
    {
        // start ~ end の list を作成 [start, end]
        List<int> returnList = new List<int>(new int[end - start + 1]);
        for (int i = 0, value = start; i < end - start + 1; ++i, ++value)
        {
            returnList[i] = value;
        }
        return returnList;
    }

    public override void WriteDiscreteActionMask(IDiscreteActionMask actionMask)
    {
        // ex) createList(2, 5) -> [2,3,4,5] を返す

        // Wave番号は、存在するWaveInfoの番号以降False(Null: options.Count == 0) (0: 追加)
        foreach (int waveIndex in createList(WaveManager.WaveInfoList.Count + 1, MAX_NUM_WAVES))
        {
            // index, actionClass, Enable
            actionMask.SetActionEnabled(0, waveIndex, false);
        }

        // Options 14 and above are disabled on branch 1, leaving 0 for the empty wave and 1 to 13
        // for enemy codes.
        foreach (int enemyCodeOption in createList(NUM_ENEMY_CODES, MAX_BRANCH_1_SIZE))
        {
            actionMask.SetActionEnabled(1, enemyCodeOption, false);
        }

        // An enemy count of 0 can't be chosen.
        actionMask.SetActionEnabled(2, 0, false);
    }

    public override void OnActionReceived(ActionBuffers actionBuffers)
    {
        //三次元配列でやってもよかったけど。。とりあえず愚直に
        int waveIndex = actionBuffers.DiscreteActions[0]; // [0, 25]
        int enemyCode = actionBuffers.DiscreteActions[1]; // (0: WaveInfo.Empty)
        int enemyNum = actionBuffers.DiscreteActions[2];
        // The start and end actions index the map lists directly, unlike the plus-one encoding
        // used in the observations.
        int startBlock = actionBuffers.DiscreteActions[3];
        int endBlock = actionBuffers.DiscreteActions[4];

        // The first continuous action is clamped to [0, 1] and scaled, so 0.5 gives a 60-second
        // start; the second gives the interval the same way.
        float waveStartTimeVal = MAX_WAVE_START_TIME * Mathf.Clamp(actionBuffers.ContinuousActions[0], 0, 1);
        float intervalTimeVal = MAX_INTERVAL_TIME * Mathf.Clamp(actionBuffers.ContinuousActions[1], 0, 1);

        // 空のWaveInfo = ゲーム上のWave要素削除
        if (enemyCode == 0)
        {
            // An empty code removes an existing wave; at the new-wave index it changes nothing.
            if (waveIndex < WaveManager.WaveInfoList.Count) WaveManager.RemoveWave(waveIndex);
            return;
        }

        // Takes the two characters after the E_ prefix, the form in which the wave list stores
        // codes.
        string enemyCodeString = System.Enum.GetName(typeof(EnemyCode), (EnemyCode)enemyCode).Substring(2, 2);
        AStarPathFinderUtil pathFinderUtil = Singleton<AStarPathFinderUtil>.GetInstance();
        // Map info is reloaded on every action before the route search.
        pathFinderUtil.LoadMapInfo(MapManager.Map, HeuristicFunctionType.Euclidian);
        List<string> route = pathFinderUtil.FindPath(MapManager.Map.StartBlockIndexList[startBlock], MapManager.Map.EndBlockIndexList[endBlock], false, false);

        if (waveIndex == WaveManager.WaveInfoList.Count)
        {
            // A new wave gets 1 as its fifth constructor argument; a changed wave gets 0.
            WaveManager.AddWave(new WaveInfo(enemyCodeString, enemyNum, intervalTimeVal, waveStartTimeVal, 1, route));
        }
        else
        {
            WaveManager.ChangeWave(waveIndex, new WaveInfo(enemyCodeString, enemyNum, intervalTimeVal, waveStartTimeVal, 0, route));
        }
    }

    public override void Heuristic(in ActionBuffers actionsOut)
    {
    }
    public void StartTrain()
    {
        m_IsFreeze = false;
    }

    public void FixedUpdate()
    {
        if (!m_IsFreeze)
        {
            waitTimeInference();
        }
    }

    /// <summary>
    /// Time builds up one fixed step at a time. Once it passes TimeBetweenDecisionsAtInference, a
    /// decision is requested and the count restarts, and that step adds no time.
    /// </summary>
    void waitTimeInference()
    {
        if (m_TimeSinceDecision > TimeBetweenDecisionsAtInference)
        {
            m_TimeSinceDecision = 0f;
            RequestDecision();
        }
        else
        {
            m_TimeSinceDecision += Time.fixedDeltaTime;
        }
    }
}
