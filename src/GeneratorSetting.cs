using System.Collections.Generic;
using Sirenix.OdinInspector;

/// <summary>
/// What the map generator works towards: how its actions pick the cell to change, and the wanted
/// (closed) ranges of the map's counts that GeneratorAgentComponent rewards and ends on.
/// </summary>
public class GeneratorSetting : SerializedMonoBehaviour
{
    public Representation Representation;

    /// <summary>
    /// 连通区域个数的范围
    /// </summary>
    public (int, int) PassableRegionsRange;

    /// <summary>
    /// “起始点” 总数的范围 (DroneStart 也算)
    /// </summary>
    public (int, int) StartRange;

    /// <summary>
    /// “终止点” 总数的范围
    /// </summary>
    public (int, int) EndRange;

    /// <summary>
    /// 方块类型 到 方块数目范围 的映射; types without an entry are not rewarded.
    /// </summary>
    public Dictionary<BlockType, (int, int)> BlockTypeToCountsRangeMap = new();
}
