/*
 * Plain value type that bundles an enemy code, an enemy count, an interval time, a wave start
 * time, and a start and end block. PropertyOrder fixes the order in which Odin Inspector shows
 * these fields.
 */
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

public struct AgentWaveInfo
{
    [PropertyOrder(0)]
    public EnemyCode EnemyCode;
    
    [PropertyOrder(1)]
    public int EnemyNum;
    
    [PropertyOrder(2)]
    public float IntervalTime;
    
    [PropertyOrder(3)]
    public float WaveStartTime;
    
    [PropertyOrder(4)]
    public StartBlock StartBlock;
    
    [PropertyOrder(5)]
    public EndBlock EndBlock;

    /// <summary>
    /// Sets every field. Because this is a struct, default(AgentWaveInfo) bypasses this constructor
    /// and leaves every field at its default.
    /// </summary>
    public AgentWaveInfo(EnemyCode enemyCode, int enemyNum, float intervalTime, float waveStartTime, StartBlock startBlock, EndBlock endBlock)
    {
        EnemyCode = enemyCode;
        EnemyNum = enemyNum;
        IntervalTime = intervalTime;
        WaveStartTime = waveStartTime;
        StartBlock = startBlock;
        EndBlock = endBlock;
    }
}
