/*
 * Turns an operator's static growth table into concrete stats for a given elite stage and level.
 * One shared instance is kept. getAttributes looks up the operator by code, takes the four rounded
 * stats from AttributesInfo.Calculate and adds a damage-per-second figure.
 */
using System.Collections.Generic;
using UnityEngine;

public class AttributesCalculator
{
    private static AttributesCalculator instance;
    private Dictionary<string, OperatorInfo> operatorInfoDict;
    /// <summary>
    /// Only the first call's dictionary is stored; later calls return the existing instance and
    /// ignore their argument.
    /// </summary>
    public static AttributesCalculator GetInstance(Dictionary<string, OperatorInfo> operatorInfoDict)
    {
        if (instance == null)
        {
            instance = new AttributesCalculator(operatorInfoDict);
        }
        return instance;
    }
    /// <summary>
    /// 计算干员不同精英和等级下的属性
    /// </summary>
    /// <param name="operatorInfoDict">   干员静态属性图表 </param>
    public AttributesCalculator(Dictionary<string, OperatorInfo> operatorInfoDict)
    {
        this.operatorInfoDict = operatorInfoDict;
    }

    /// <summary>
    /// 获得某精英和等级下的属性
    /// </summary>
    /// <param name="operatorCode">  干员名 </param>
    /// <param name="elite">     精英 </param>
    /// <param name="level">     等级 </param>
    public VarOperatorInfo getAttributes(string operatorCode, int elite, int level)
    {
        // An unknown operator code throws KeyNotFoundException. The list comes back as HP, ATK,
        // DEF, MagicDEF in that order, which the indexes below rely on.
        List<int> varData = operatorInfoDict[operatorCode].StaticOperatorInfo.AttributesInfo.Calculate(elite, level);
        // The int ATK is divided by the float interval, so the result is a float: ATK 500 with an
        // interval of 1.25 seconds gives 400.
        float dps = varData[1] / operatorInfoDict[operatorCode].StaticOperatorInfo.AttackInterval;
        return new VarOperatorInfo(varData[0], varData[1], varData[2], varData[3], dps);
    }
}
