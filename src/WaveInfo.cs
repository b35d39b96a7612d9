/*
 * Holds one enemy wave: the enemy code, how many enemies, their spacing, the start time and a
 * route of block indexes with a stay time per block. The string constructor splits the route on
 * dashes, and a block may carry a stay time after a colon. The list constructor gives every block
 * a stay of 0. Both leave PositionList empty.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct WaveInfo
{
    public string EnemyCode;
    public int EnemyNum;
    public float IntervalTime;
    public float WaveStartTime;
    public int LastWaveInStage;
    public Route Route;

    public string GroupName
    {
        get => $"code:{EnemyCode}, start:{WaveStartTime}";
    }

    public WaveInfo(string enemyCode, int enemyNum, float intervalTime, float waveStartTime, int lastWaveInStage, string stringRoute)
    {
        EnemyCode = enemyCode;
        EnemyNum = enemyNum;
        IntervalTime = intervalTime;
        WaveStartTime = waveStartTime;
        LastWaveInStage = lastWaveInStage;

        // For example, A1-B2:1.5-C3 gives blocks A1, B2 and C3 with stays 0, 1.5 and 0 and Length
        // 3; an empty string still yields one empty block.
        string[] blocks = stringRoute.Split('-');
        Route.BlockIndexList = new List<string>();
        Route.PositionList = new List<Vector3>();
        Route.StayTime = new List<float>();
        Route.Length = 0;
        foreach (string block in blocks)
        {
            if (block.Contains(":"))
            {
                // Text after a second colon is ignored.
                string[] items = block.Split(':');
                // Parsed with a dot as the decimal separator whatever the culture; throws on
                // malformed text.
                Route.StayTime.Add(float.Parse(items[1], System.Globalization.CultureInfo.InvariantCulture));
                Route.BlockIndexList.Add(items[0]);
            }
            else
            {
                Route.StayTime.Add(0);
                Route.BlockIndexList.Add(block);
            }
            Route.Length++;
        }
    }
    public WaveInfo(string enemyCode, int enemyNum, float intervalTime, float waveStartTime, int lastWaveInStage, List<string> routeBlocks)
    {
        EnemyCode = enemyCode;
        EnemyNum = enemyNum;
        IntervalTime = intervalTime;
        WaveStartTime = waveStartTime;
        LastWaveInStage = lastWaveInStage;
        Route.BlockIndexList = new List<string>();
        Route.PositionList = new List<Vector3>();
        Route.StayTime = new List<float>();
        Route.Length = 0;
        foreach (string block in routeBlocks)
        {
            Route.StayTime.Add(0);
            Route.BlockIndexList.Add(block);
            Route.Length++;
        }
    }
}
