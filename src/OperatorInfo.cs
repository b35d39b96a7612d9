/*
 * Data types for an operator: fixed properties from a table, current stats, attack area shape and
 * per-elite linear growth curves. AttributesInfo splits a 24-value raw row into three
 * AttributesLine entries, one for each elite stage 0, 1 and 2. Calculate evaluates slope times
 * level plus intercept for HP, ATK, DEF and MagicDEF. OperatorInfo pairs the fixed data with the
 * computed stats.
 */
using System.Collections.Generic;
using UnityEngine;

public struct OperatorInfo
{
    public StaticOperatorInfo StaticOperatorInfo;
    public VarOperatorInfo VarOperatorInfo;
    public OperatorInfo(StaticOperatorInfo staticOperatorInfo, VarOperatorInfo varOperatorInfo)
    {
        this.StaticOperatorInfo = staticOperatorInfo;
        this.VarOperatorInfo = varOperatorInfo;
    }
}

/// <summary>
/// 干员静态属性
/// </summary>
public struct StaticOperatorInfo
{
    public string OperatorCode;
    public string PrefabName;  //在Resource文件夹的名字
    public OperatorRank Rank; //星级
    public float AttackInterval;  //攻击间隔
    public int Cost; //部署费用
    public int RedeployTime; //再部署时间
    public int NumCanBlock; //可以拦截的敌人数量
    public OperatorType OperatorType; //职业类型
    public bool IsHealer; //是否为治疗
    public bool IsMagicAttack; //是否为魔法攻击
    public AttributesInfo AttributesInfo;
    public List<AttackAreaInfo> AttackAreaInfoList;  //攻击范围list
    public StaticOperatorInfo(string operatorCode, string prefabName, OperatorRank rank, float intervalAtk, int cost, int redeployTime, int numCanBlock, AttributesInfo attributesInfo, List<AttackAreaInfo> atkAreaList, int operatorType, bool isHealer, bool isMagicAttack)
    {
        OperatorCode = operatorCode;
        PrefabName = prefabName;
        Rank = rank;
        AttackInterval = intervalAtk;
        Cost = cost;
        RedeployTime = redeployTime;
        NumCanBlock = numCanBlock;
        AttributesInfo = attributesInfo;
        AttackAreaInfoList = atkAreaList;
        // The type arrives as an int and is cast directly to OperatorType.
        OperatorType = (OperatorType)operatorType;
        IsHealer = isHealer;
        IsMagicAttack = isMagicAttack;
    }
}

/// <summary>
/// 攻击范围信息
/// </summary>
public struct AttackAreaInfo
{
    public int Left;   //左侧长度
    public int Mid;   //中间长度
    public int Right;   //右侧长度
    public int Offset;   //前偏移量

    public AttackAreaInfo(int left, int mid, int right, int offset)
    {
        Left = left;
        Mid = mid;
        Right = right;
        Offset = offset;
    }
}

/// <summary>
/// 干员可变属性
/// </summary>
public struct VarOperatorInfo
{
    public int HP;
    public int ATK;
    public int DEF;
    public int MagicDEF;
    /// <summary>
    /// Set by AttributesCalculator as ATK divided by the attack interval, not read from the table.
    /// </summary>
    public float DPS;

    public VarOperatorInfo(int hp, int atk, int def, int magDef, float dps)
    {
        HP = hp;
        ATK = atk;
        DEF = def;
        MagicDEF = magDef;
        DPS = dps;
    }
}

public class AttributesInfo
{
    /// <summary>
    /// The index is the elite stage. The 24-value constructor fills entries 0, 1 and 2 in order,
    /// and the empty constructor leaves the list empty.
    /// </summary>
    public List<AttributesLine> m_AttributesInfoList = new List<AttributesLine>();

    public AttributesInfo()
    {
    }
    /// <param name="rawData"> 表前24项 </param>
    public AttributesInfo(List<float> rawData)
    {
        //常规
        List<float> AttributesRowDataCommon = new List<float>();
        // Values 0-7 belong to elite 0, 8-15 to elite 1 and 16-23 to elite 2; fewer than 24 values
        // throws ArgumentOutOfRangeException.
        List<float> AttributesRowDataElite1 = new List<float>();
        List<float> AttributesRowDataElite2 = new List<float>();
        for (int i = 0; i < 8; i++)
        {
            AttributesRowDataCommon.Add(rawData[i]);
        }
        for (int i = 8; i < 16; i++)
        {
            AttributesRowDataElite1.Add(rawData[i]);
        }
        for (int i = 16; i < 24; i++)
        {
            AttributesRowDataElite2.Add(rawData[i]);
        }
        m_AttributesInfoList.Add(new AttributesLine(AttributesRowDataCommon));
        m_AttributesInfoList.Add(new AttributesLine(AttributesRowDataElite1));
        m_AttributesInfoList.Add(new AttributesLine(AttributesRowDataElite2));
    }
    /// <summary>
    /// 计算干员属性 hp,atk,def,mag
    /// </summary>
    public List<int> Calculate(int elite, int level)
    {
        List<int> attributes = new List<int>();
        // Each stat is linear in level: slope 10 and intercept 500 at level 30 give 800. An elite
        // outside the filled entries throws.
        float hp = m_AttributesInfoList[elite].HP.Slope * level + m_AttributesInfoList[elite].HP.Intercept;
        float atk = m_AttributesInfoList[elite].ATK.Slope * level + m_AttributesInfoList[elite].ATK.Intercept;
        float def = m_AttributesInfoList[elite].DEF.Slope * level + m_AttributesInfoList[elite].DEF.Intercept;
        float magDef = m_AttributesInfoList[elite].MagicDEF.Slope * level + m_AttributesInfoList[elite].MagicDEF.Intercept;
        // The values are rounded to whole numbers and added in the order HP, ATK, DEF, MagicDEF,
        // which callers read by index.
        attributes.Add(Mathf.RoundToInt(hp));
        attributes.Add(Mathf.RoundToInt(atk));
        attributes.Add(Mathf.RoundToInt(def));
        attributes.Add(Mathf.RoundToInt(magDef));
        return attributes;
    }
}
public struct AttributesLine
{

    public Line HP;
    public Line ATK;
    public Line DEF;
    public Line MagicDEF;
    public AttributesLine(List<float> rawData)
    {
        // Each group of eight holds four slopes for HP, ATK, DEF and MagicDEF, followed by the
        // four matching intercepts.
        HP = new Line(rawData[0], rawData[4]);
        ATK = new Line(rawData[1], rawData[5]);
        DEF = new Line(rawData[2], rawData[6]);
        MagicDEF = new Line(rawData[3], rawData[7]);
    }
}
public struct Line
{
    public float Slope;
    public float Intercept;

    public Line(float slope, float intercept)
    {
        Slope = slope;
        Intercept = intercept;
    }
}
