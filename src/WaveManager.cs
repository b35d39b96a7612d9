/*
 * Runs the enemy waves of a level and keeps a next-wave enemy count grid for observations.
 * setWaveInfoList stores the wave list and builds one count grid per group of adjacent waves that
 * share a start time, tracing each route between checkpoints with getRouteIndexList. StartWave
 * rebuilds those grids and schedules one stage of waves on Timer, and each spawn moves
 * NextWaveEnemyCounts to the following group. OnLastEnemyInWaveDeath counts down the stage's final
 * wave, then starts the next stage or ends the game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utils;

public class WaveManager : MonoBehaviour
{
    public GameManager GameManager;
    public ObservationInfo.NumBaseOneHotObservationInfo<EnemyCount> NextWaveEnemyCounts { get; set; }
    /// <summary>
    /// One grid per start-time group in order, followed by one that stays empty for after the last
    /// group. Example: start times 0, 0, 10, 20 give [g0, g1, g2, empty].
    /// </summary>
    private List<ObservationInfo.NumBaseOneHotObservationInfo<EnemyCount>> m_NextWaveEnemyCountList = new List<ObservationInfo.NumBaseOneHotObservationInfo<EnemyCount>>();
    /// <summary>
    /// Maps a wave index to its group's position plus one, which is the entry shown once that wave
    /// spawns. For the example above, waves 0 and 1 map to 1, wave 2 to 2, and wave 3 to 3.
    /// </summary>
    private Dictionary<int, int> m_NextWaveEnemyCountListIndexDict = new Dictionary<int, int>();

    /// <summary>
    /// Reads WaveInfoList[0] first, so an empty list throws. Nothing is cleared here; StartWave
    /// clears both collections before calling this.
    /// </summary>
    private void initObservationInfoList()
    {
        Map map = m_MapManager.Map;

        float waveStartTime = WaveInfoList[0].WaveStartTime;
        ObservationInfo.NumBaseOneHotObservationInfo<EnemyCount> enemyCounts = new ObservationInfo.NumBaseOneHotObservationInfo<EnemyCount>(map.IntBlockTypes, map.Height, map.Width);
        for (int i = 0; i < WaveInfoList.Count; i++)
        {
            // find next wave counts start index
            if (i != 0 && WaveInfoList[i].WaveStartTime != waveStartTime)
            {
                // A group closes only when the start time differs from the wave just before, so
                // equal times that are not adjacent land in separate groups.
                m_NextWaveEnemyCountList.Add(enemyCounts);
                enemyCounts = new ObservationInfo.NumBaseOneHotObservationInfo<EnemyCount>(map.IntBlockTypes, map.Height, map.Width);
                waveStartTime = WaveInfoList[i].WaveStartTime;
            }

            // get all block index in this wave route
            List<string> checkPointRoute = WaveInfoList[i].Route.BlockIndexList;
            HashSet<string> currentWaveRoute = new HashSet<string>();
            for (int j = 0; j < checkPointRoute.Count - 1; j++)
            {
                var segment = getRouteIndexList(checkPointRoute[j], checkPointRoute[j + 1]);
                List<string> blockIndexList = segment.Item2;
                int start, end;
                // getRouteIndexList orders cells by rising row, so when the start row is larger
                // the list runs from checkpoint j + 1 back to checkpoint j. Every segment but the
                // last drops checkpoint j + 1, at index 0 if reversed or at the end if not,
                // because the next segment includes it. The HashSet check also keeps any cell from
                // being counted twice.
                if (segment.Item1)
                {
                    start = j == checkPointRoute.Count - 2 ? 0 : 1;
                    end = blockIndexList.Count;
                }
                else
                {
                    start = 0;
                    end = j == checkPointRoute.Count - 2 ? blockIndexList.Count : blockIndexList.Count - 1;
                }
                
                for (int k = start; k < end; k++)
                {
                    if (!currentWaveRoute.Contains(blockIndexList[k]))
                    {
                        (int row, int col) = m_MapManager.Map.GetRowCol(blockIndexList[k]);
                        // Every route cell of this wave gains the wave's EnemyNum once, even where
                        // the route crosses itself.
                        enemyCounts.Increase(row, col, WaveInfoList[i].EnemyNum);
                        currentWaveRoute.Add(blockIndexList[k]);
                    }
                }
            }
            // Count + 1 is the position of the group after this wave's group, which
            // updateObservationInfo shows when the wave spawns.
            m_NextWaveEnemyCountListIndexDict.Add(i, m_NextWaveEnemyCountList.Count + 1);
        }

        // 一波也没有启动
        m_NextWaveEnemyCountList.Add(enemyCounts);
        enemyCounts = new ObservationInfo.NumBaseOneHotObservationInfo<EnemyCount>(map.IntBlockTypes, map.Height, map.Width);

        // 最后一波已经结束，没有NextWaveCount了，num一直都必须为0
        m_NextWaveEnemyCountList.Add(enemyCounts);
    }

    /// <summary>
    /// Runs on every spawn and only moves the reference. A wave index added after the last StartWave
    /// has no entry in the map and throws KeyNotFoundException.
    /// </summary>
    private void updateObservationInfo(int waveInfoIndex)
    {
        NextWaveEnemyCounts = m_NextWaveEnemyCountList[m_NextWaveEnemyCountListIndexDict[waveInfoIndex]];
    }

    /// <summary>
    /// Must run before StartWave and OnResetGame, which read the list and the grids built here.
    /// Returns the number of waves.
    /// </summary>
    public int setWaveInfoList(List<WaveInfo> waveInfoList, int numEnemies)
    {
        WaveInfoList = waveInfoList;
        m_NumEnemies = numEnemies;
        m_GameUIManager.InitEnemiesCounter(numEnemies);

        initObservationInfoList();
        NextWaveEnemyCounts = m_NextWaveEnemyCountList[0];

        return waveInfoList.Count;
    }

    /// <summary>
    /// Reads the managers from the GameManager field, which must already be set when this object
    /// wakes.
    /// </summary>
    void Awake()
    {
        m_EnemyManager = GameManager.EnemyManager;
        m_MapManager = GameManager.MapManager;
        m_GameUIManager = GameManager.GameUIManager;
    }
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    // 默认行就是一直一行一行往下推，就是沿y轴负方向走 （应该不用斜推）
    public void BresenhamTest()
    {
        // Logs each cell of a fixed checkpoint route, trimming segments the same way
        // initObservationInfoList does.
        List<string> testList = new List<string>();
        testList.Add("C1"); // start block
        testList.Add("C2");
        testList.Add("B2");
        testList.Add("D4");
        testList.Add("D9");

        for (int i = 0; i < testList.Count - 1; i++)
        {
            var segment = getRouteIndexList(testList[i], testList[i + 1]);
            List<string> blockIndexList = segment.Item2;
            int start, end;
            if (segment.Item1)
            {
                start = i == testList.Count - 2 ? 0 : 1;
                end = blockIndexList.Count;
            }
            else
            {
                start = 0;
                end = i == testList.Count - 2 ? blockIndexList.Count : blockIndexList.Count - 1;
            }

            for (int j = start; j < end; j++)
            {
                Debug.LogFormat("{0} - {1}: {2}", testList[i], testList[i + 1], blockIndexList[j]);
            }
        }
    }

    /// <summary>
    /// Lists the cells on the line between two blocks, always walking with rows increasing; the
    /// bool is true when the endpoints were swapped to get that order. Vertical and horizontal
    /// lines are stepped directly. Other lines use an error term d that decides when the slower
    /// coordinate moves. Example, row 0 col 0 to row 2 col 4: d starts at 0 and the cells are
    /// (0,0), (1,1), (1,2), (2,3), (2,4).
    /// </summary>
    private (bool, List<string>) getRouteIndexList(string indexA, string indexB)
    {
        List<string> result = new List<string>();
        // y = kx + d
        bool updown = false; 
        Map map = m_MapManager.Map;
        
        (int startRow, int startCol) = map.GetRowCol(indexA);
        (int endRow, int endCol) = map.GetRowCol(indexB);

        int x1, x2, y1, y2;
        if (startRow <= endRow)
        {
            x1 = startCol;
            x2 = endCol;
            y1 = startRow;
            y2 = endRow;
        }
        else
        {
            updown = true;
            x1 = endCol;
            x2 = startCol;
            y1 = endRow;
            y2 = startRow;
        }
        int dX = x2 - x1;
        int dY = y2 - y1;
        if (dX == 0)
        {
            // vertical, only row will update
            int jj = x1;
            int ii = y1;
            for (int i = 0; i <= dY; i++)
            {
                result.Add(map.GetBlockIndex(ii, jj));
                ii++;
            }
        }
        else if (dY == 0)
        {
            // horizontal, only col will update
            if (dX < 0)
            {
                // 往左
                int jj = 2 * x2 - x1;
                int ii = y1;
                for (int i = 0; i <= -dX; i++)
                {
                    // Leftward lines are walked as if mirrored about x2: jj counts up while 2 * x2
                    // - jj gives the real column. Example: x1 = 5, x2 = 2 makes jj run from -1 to
                    // 2, and the columns are 5, 4, 3, 2.
                    result.Add(map.GetBlockIndex(ii, 2 * x2 - jj));
                    jj++;
                }
            }
            else
            {
                
                int jj = x1;
                int ii = y1;
                for (int i = 0; i <= dX; i++)
                {
                    result.Add(map.GetBlockIndex(ii, jj));
                    jj++;
                }
            }
        }
        else
        {
            // not horizontal or vertical, some one will update 1 time in every mid steps

            float k = (float)dY / dX;
            
            if (dX > 0)
            {
                int jj = x1;
                int ii = y1;
                k = k < 0 ? -k : k;
                if (k <= 1 && k > 0)
                {
                    // col 每次都加1，若d >= 0, 则row也加1
                    int d = 2 * dY - dX;
                    int endLoop = x2 + 1;
                    while (jj != endLoop)
                    {
                        result.Add(map.GetBlockIndex(ii, jj));
                        if (d < 0)
                        {
                            d = d + 2 * dY;
                        }
                        else
                        {
                            d = d + (2 * dY - 2 * dX);
                            ii++;
                        }
                        jj++;
                    }
                }
                else if (k >= 1)
                {
                    // row 每次都加1，若d >= 0, col 加1
                    int d = 2 * dX - dY;
                    int endLoop = y2 + 1;
                    while (ii != endLoop)
                    {
                        result.Add(map.GetBlockIndex(ii, jj));
                        if (d < 0)
                        {
                            d = d + 2 * dX;
                        }
                        else
                        {
                            d = d + (2 * dX - 2 * dY);
                            jj++;
                        }
                        ii++;
                    }
                }
            }
            else
            {
                // 往左
                int jj = 2 * x2 - x1;
                int ii = y1;
                k = k < 0 ? -k : k;
                // A slope of exactly 1 lands here, since the steep leftward branch below needs k
                // above 1.
                if (k <= 1 && k > 0)
                {
                    // col 每次都加1，若d >= 0, 则row也加1
                    int d = 2 * dY + dX;
                    int endLoop = x2 + 1;
                    while (jj != endLoop)
                    {
                        result.Add(map.GetBlockIndex(ii, 2 * x2 - jj));
                        if (d < 0)
                        {
                            d = d + 2 * dY;
                        }
                        else
                        {
                            d = d + (2 * dY + 2 * dX); // dx < 0
                            ii++;
                        }
                        jj++;
                    }
                }
                else if (k > 1)
                {
                    // row 每次都加1，若d >= 0, col 加1
                    int d = -2 * dX - dY;
                    int endLoop = y2 + 1;
                    while (ii != endLoop)
                    {
                        result.Add(map.GetBlockIndex(ii, 2 * x2 - jj));
                        if (d < 0)
                        {
                            d = d + (-2 * dX); // dx < 0
                        }
                        else
                        {
                            d = d + (-2 * dX - 2 * dY);
                            jj++;
                        }
                        ii++;
                    }
                }
            }
        }

        return (updown, result);
    }

    /// <summary>
    /// Resets the Timer with the same flag. Unless a level is being generated, it then starts again
    /// from wave 0.
    /// </summary>
    public void OnResetGame(bool isGenerateLevel)
    {
        Timer.Instance.onResetGame(isGenerateLevel);
        // reset observation info
        NextWaveEnemyCounts.Clear();

        if (!isGenerateLevel)
        {
            StartWave(0);
        }
    }

    /// <summary>
    /// Spawns through EnemyManager, then moves NextWaveEnemyCounts to the group after this wave's
    /// group.
    /// </summary>
    private void instantiateEnemy(string enemyCode, Route route, int lastOne, int waveInfoIndex)
    {
        m_EnemyManager.InstantiateEnemy(enemyCode, route, lastOne);
        updateObservationInfo(waveInfoIndex);
    }

    /// <summary>
    /// Schedules waves from index up to and including the first one with LastWaveInStage == 1, or
    /// the list's last wave if none is flagged.
    /// </summary>
    public void StartWave(int index)
    {
        // The wave generator changes WaveInfoList after setWaveInfoList, so the grids and the index
        // map are built again for the list as it stands, showing the group of wave index.
        m_NextWaveEnemyCountList.Clear();
        m_NextWaveEnemyCountListIndexDict.Clear();
        initObservationInfoList();
        // The stored value is the group position plus one, so subtracting one selects the group
        // that contains wave index. Example: StartWave(2) with start times 0, 0, 10, 20 shows g1.
        NextWaveEnemyCounts = m_NextWaveEnemyCountList[m_NextWaveEnemyCountListIndexDict[index] - 1];
        int i = index; // i 和 waveInfoIndex
        bool flagEnd = false;
        // Walks from index to the first wave flagged LastWaveInStage, or to the list's last wave,
        // scheduling each one. That final wave sets the countdown to its EnemyNum and records the
        // next stage's first index.
        while (!flagEnd)
        {
            if (WaveInfoList[i].LastWaveInStage == 1 || i == WaveInfoList.Count - 1) // last one
            {
                flagEnd = true;
                m_LastEnemiesInStage = WaveInfoList[i].EnemyNum;
                m_NextWaveStartIndex = i + 1;
            }
            // Copies this wave's values into locals declared inside the loop so the Timer callback
            // keeps them. Capturing i instead would see its value after later increments.
            string enemyCode = WaveInfoList[i].EnemyCode;
            Route route = WaveInfoList[i].Route;
            // Only enemies of the stage's final wave are spawned with lastOne 1.
            int lastOne = flagEnd ? 1 : 0;
            int waveInfoIndex = i;
            
            Timer.Instance.AddTimeTask(() => instantiateEnemy(enemyCode, route, lastOne, waveInfoIndex), WaveInfoList[i].WaveStartTime, WaveInfoList[i].IntervalTime, WaveInfoList[i].EnemyNum);
            i++;
        }
    }

    /// <summary>
    /// Removing a wave shifts later indexes down by one; the grids follow the new list only after
    /// the next StartWave rebuilds them.
    /// </summary>
    public void RemoveWave(int index)
    {
        WaveInfo removedWaveInfo = WaveInfoList[index];
        WaveInfoList.RemoveAt(index);
        Debug.LogFormat("[Remove Wave {0}], EnemeyCode: {1}, EnemyNum: {2}, WaveStartTime: {3}",
            index, removedWaveInfo.EnemyCode, removedWaveInfo.EnemyNum, removedWaveInfo.WaveStartTime);
    }

    public void AddWave(WaveInfo waveInfo)
    {
        // The logged number is the new count, which is one more than the added wave's index.
        WaveInfoList.Add(waveInfo);
        Debug.LogFormat("[Add Wave {0}], EnemeyCode: {1}, EnemyNum: {2}, WaveStartTime: {3}", 
            WaveInfoList.Count, waveInfo.EnemyCode, waveInfo.EnemyNum, waveInfo.WaveStartTime);
    }

    /// <summary>
    /// Replaces the list with a random number of waves from MIN_WAVE to MAX_WAVE inclusive. Only
    /// the last wave is flagged, so the whole list runs as one stage.
    /// </summary>
    public void GenerateRandomWaveInfo()
    {
        WaveInfoList.Clear();
        int waveNum = UnityEngine.Random.Range(Constants.MIN_WAVE, Constants.MAX_WAVE + 1);
        for (int i = 0; i < waveNum; i++)
        {
            // Takes the third and fourth characters of the enum value's name as the enemy code; a
            // name shorter than four characters throws.
            string enemyCode = ((EnemyCode)UnityEngine.Random.Range(Constants.MIN_ENEMY_CODE, Constants.MAX_ENEMY_CODE + 1)).ToString().Substring(2, 2);
            int enemyNum = UnityEngine.Random.Range(Constants.MIN_ENEMY_NUM, Constants.MAX_ENEMY_NUM + 1);
            float waveStartTime = UnityEngine.Random.Range(Constants.MIN_WAVE_START_TIME, Constants.MAX_WAVE_START_TIME + 1);
            float intervalTime = UnityEngine.Random.Range(Constants.MIN_INTERVAL_TIME, Constants.MAX_INTERVAL_TIME + 1);
            // The int Range excludes its top, so any start or end block can be picked; an empty
            // list makes the indexing below throw.
            int startIndex = UnityEngine.Random.Range(0, m_MapManager.Map.StartBlockIndexList.Count);
            int endIndex = UnityEngine.Random.Range(0, m_MapManager.Map.EndBlockIndexList.Count);
            int lastWaveInStage = i == waveNum - 1 ? 1 : 0;

            AStarPathFinderUtil aStarPathFinderUtil = Singleton<AStarPathFinderUtil>.GetInstance();
            aStarPathFinderUtil.LoadMapInfo(m_MapManager.Map, HeuristicFunctionType.Euclidian);
            List<string> checkPointList = aStarPathFinderUtil.FindPath(m_MapManager.Map.StartBlockIndexList[startIndex], m_MapManager.Map.EndBlockIndexList[endIndex], false, false);

            WaveInfo waveInfo = new WaveInfo(enemyCode, enemyNum, intervalTime, waveStartTime, lastWaveInStage, checkPointList);

            WaveInfoList.Add(waveInfo);
            Debug.LogFormat("[Random Wave {0}], EnemeyCode: {1}, EnemyNum: {2}, WaveStartTime: {3}",
            i, waveInfo.EnemyCode, waveInfo.EnemyNum, waveInfo.WaveStartTime);
        }
    }

    public void ChangeWave(int index, WaveInfo waveInfo)
    {
        WaveInfo oldWaveInfo = WaveInfoList[index];
        WaveInfoList[index] = waveInfo;
        Debug.LogFormat("[Change Wave {0}], [old], EnemeyCode: {1}, EnemyNum: {2}, WaveStartTime: {3}",
            index, oldWaveInfo.EnemyCode, oldWaveInfo.EnemyNum, oldWaveInfo.WaveStartTime);
        Debug.LogFormat("[Change Wave {0}], [new], EnemeyCode: {1}, EnemyNum: {2}, WaveStartTime: {3}",
            index, waveInfo.EnemyCode, waveInfo.EnemyNum, waveInfo.WaveStartTime);
    }

    /// <summary>
    /// Counts down the final-wave enemies of the current stage. At zero, if every enemy is dead,
    /// the next stage starts, or the game ends when no waves remain. Otherwise the counter is
    /// reloaded from SetRemainingEnemies and the countdown goes on.
    /// </summary>
    public void OnLastEnemyInWaveDeath()
    {
        m_LastEnemiesInStage--;
        if (m_LastEnemiesInStage == 0)
        {
            // 先检查是否敌人全死了
            if (m_EnemyManager.IsAllEnemiesDead())
            {
                if (m_NextWaveStartIndex < WaveInfoList.Count)
                {
                    StartWave(m_NextWaveStartIndex);
                }
                else
                {
                    GameManager.GameOver();
                }
            }
            // 还有拿着盾牌的怪没死光
            else
            {
                m_LastEnemiesInStage = m_EnemyManager.SetRemainingEnemies();
            }
        }
    }

    private int m_NumEnemies;
    private int m_NextWaveStartIndex;
    private int m_LastEnemiesInStage;
    public List<WaveInfo> WaveInfoList;


    private int m_CurrentWaveInfoIndex;


    #region config params
    private EnemyManager m_EnemyManager;
    private MapManager m_MapManager;
    private GameUIManager m_GameUIManager;
    #endregion
}
