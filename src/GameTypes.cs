/*
 * Shared enums and the serializable route record used by the observation, operator and enemy code.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public enum ArknightObservationType
{
    Vector,
    UncompressedVisual,
    CompressedVisual
};

#region
/// <summary>
/// Invalid is -1, so Low is 0. BlockTypeObservationInfo shifts these up by one, so Invalid is
/// stored as 0, Low as 1 and High as 2.
/// </summary>
public enum BlockType
{
    Invalid = -1,
    Low,
    High,
    Start,
    End,
    DroneStart,
    LowForbidden,
    HighForbidden,
    ShockDevice,
    Last
}
/// <summary>
/// OutOfMap takes value 0, so Zero is 1 and each count sits one above its number. EnemyCount uses
/// the same layout.
/// </summary>
public enum BlockCount
{
    OutOfMap,
    Zero,
    One,
    Two,
    Three
}
public enum ChartName
{
    None,
    OperatorHp,
    ManualActivateSkillStates,
    EnemyHp,
    BlockType
}
public enum StartBlock
{
    None,
    First,
    Second,
    Third,
    Fourth,
    Fifth,
    Last
}
public enum EndBlock
{
    None,
    First,
    Second,
    Third,
    Last
}
/// <summary>
/// As with the count enums, OutOfMap comes first and takes value 0.
/// </summary>
public enum ManualActivateSkillState
{
    OutOfMap,
    None,
    CoolingDown,
    Ready,
    Activated,
    Last
}
public enum OperatorType
{
    Low,
    High
}
public enum EnemyCode
{
    None,
    E_B1,
    E_01,
    E_D1,
    E_17,
    E_O1,
    E_19,
    E_21,
    E_B2,
    E_O2,
    E_A9,
    E_08,
    E_18,
    E_27,
    Last
}
public enum EnemyAttackType
{
    NoAttack,
    Melee,
    LongDistance
}
public enum EnemyStateID
{
    Move,
    BlockedAndAttack,
    Daze
}
public enum EnemyCount
{
    OutOfMap,
    Zero,
    One,
    Two,
    Three
}
/// <summary>
/// None must stay 0: a drop takes the facing from 1 to 4.
/// </summary>
public enum Toward
{
    None,
    Up,
    Down,
    Left,
    Right
}
public enum EnemyTransition
{
}
public enum Representation
{
    Wide,
    Narrow,
    Turtle
}
#endregion

/// <summary>
/// The per-point lists are parallel, one entry for each route point.
/// </summary>
[Serializable]
public struct Route
{
    public List<string> BlockIndexList;
    public List<Vector3> PositionList;
    public List<float> StayTime;
    public int Length;
}
