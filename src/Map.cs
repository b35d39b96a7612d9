/*
 * Holds one grid level: blocks keyed by string index, two-way maps between index and (row, col), a
 * world x-z lookup, block-type and enemy-count observation grids, start and end block lists, and
 * cost and HP settings. The constructor hands the grid to the shared BlockUtil singleton, which
 * GetAttackAreaIndexes then uses to step between cells. SetPositionAndIndex must run before
 * GetBlockIndex(Vector3) can resolve a position. It also fills the low and high block lists in the
 * PlainAgentUtil singleton, which the operator-type SetBlocksColor reads. ChangeBlockType keeps
 * the block, both type grids and the start and end lists in step.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utils;

public class Map
{
    private BlockUtil m_BlockUtil;
    /// <summary>
    /// Key is a block's world x and z. Only SetPositionAndIndex fills it, and only
    /// GetBlockIndex(Vector3) reads it.
    /// </summary>
    private Dictionary<Vector2, string> m_BlockPosXZBlockIndexMap = new Dictionary<Vector2, string>();
    private const string INVALID_INDEX = "INVALID";
    private HashSet<string> m_InvalidBlockIndexSet = new HashSet<string>();
    private ChartManager m_ChartManager;
    /// <summary>
    /// Both lookups come from the caller and are never filled or changed here, so a row-col pair or
    /// index they lack throws KeyNotFoundException.
    /// </summary>
    private Dictionary<(int, int), string> m_RowColToBlockIndexMap;
    private Dictionary<string, (int, int)> m_BlockIndexToRowColMap;
    private int m_RecoverTime;
    public int Height { get; set; }
    public int Width { get; set; }
    public int[,] IntBlockTypes { get; set; }
    public ObservationInfo.BlockTypeObservationInfo BlockTypes { get; set; }
    public ObservationInfo.NumBaseOneHotObservationInfo<EnemyCount> AirEnemyCounts { get; set; }
    public ObservationInfo.NumBaseOneHotObservationInfo<EnemyCount> FloorEnemyCounts { get; set; }
    public ObservationInfo.NumBaseOneHotObservationInfo<EnemyCount> RangedEnemyCounts { get; set; }
    public ObservationInfo.NumBaseOneHotObservationInfo<EnemyCount> MeleeEnemyCounts { get; set; }
    public ObservationInfo.NumBaseOneHotObservationInfo<EnemyCount> NoAttackEnemyCounts { get; set; }
    public ObservationInfo.VarMaxObservationInfo EnemyPhysicalDps { get; set; } = new ObservationInfo.VarMaxObservationInfo(ChartName.None, null);
    public ObservationInfo.VarMaxObservationInfo EnemyMagicDps { get; set; } = new ObservationInfo.VarMaxObservationInfo(ChartName.None, null);
    public ObservationInfo.VarMaxObservationInfo EnemyDef { get; set; } = new ObservationInfo.VarMaxObservationInfo(ChartName.None, null);
    public ObservationInfo.VarMaxObservationInfo EnemyMagicDef { get; set; } = new ObservationInfo.VarMaxObservationInfo(ChartName.None, null);
    public ObservationInfo.VarMaxObservationInfo EnemyHp { get; set; } = new ObservationInfo.VarMaxObservationInfo(ChartName.None, null);
    public Dictionary<string, Block> BlockIndexToBlockMap { get; set; }
    public Dictionary<string, List<EnemyComponent>> BlockIndexToEnemyComponentListMap { get; set; }

    public List<string> StartBlockIndexList { get; set; }
    public List<string> EndBlockIndexList { get; set; }

    public int MaxOperators { get; set; }
    public int CurrentMapHP { get; set; }
    public int MaxMapHP { get; set; }
    public int StartCost { get; set; }
    public int MaxCost { get; set; }

    /// <summary>
    /// The dictionaries, lists and type array are kept by reference, not copied. GenerateRandomMap
    /// and ChangeBlockType therefore change the caller's start and end lists and int grid as well.
    /// </summary>
    public Map(int height, int width, Dictionary<string, Block> blockIndexToBlockMap, int[,] blockTypes, 
        Dictionary<(int, int), string> rowCol2IndexDict, Dictionary<string, (int, int)> index2RowColDict, 
        Dictionary<string, List<EnemyComponent>> blockIndexToEnemyComponentListMap, List<string> startBlockIndexList, List<string> endBlockIndexList,
        int maxOperators, int mapHP, int startCost, int maxCost, int recoverTime,
        ChartManager chartManager)
    {
        Height = height;
        Width = width;
        BlockIndexToBlockMap = blockIndexToBlockMap;
        MaxOperators = maxOperators;
        CurrentMapHP = mapHP;
        MaxMapHP = mapHP;
        StartCost = startCost;
        MaxCost = maxCost;
        m_RecoverTime = recoverTime;
        m_RowColToBlockIndexMap = rowCol2IndexDict;
        m_BlockIndexToRowColMap = index2RowColDict;
        BlockIndexToEnemyComponentListMap = blockIndexToEnemyComponentListMap;
        IntBlockTypes = blockTypes;
        StartBlockIndexList = startBlockIndexList;
        EndBlockIndexList = endBlockIndexList;
        m_ChartManager = chartManager;

        // GetAttackAreaIndexes walks cells through this shared BlockUtil, so it needs this load of
        // the grid size, blocks and index-to-row-col map.
        m_BlockUtil = Singleton<BlockUtil>.GetInstance();
        m_BlockUtil.LoadBlockInfo(height, width, blockIndexToBlockMap, index2RowColDict);

        BlockTypes = new ObservationInfo.BlockTypeObservationInfo(blockTypes, Height, Width, 9, ChartName.BlockType, chartManager);
        AirEnemyCounts = new ObservationInfo.NumBaseOneHotObservationInfo<EnemyCount>(blockTypes, Height, Width, ChartName.None);
        FloorEnemyCounts = new ObservationInfo.NumBaseOneHotObservationInfo<EnemyCount>(blockTypes, Height, Width, ChartName.None);
        RangedEnemyCounts = new ObservationInfo.NumBaseOneHotObservationInfo<EnemyCount>(blockTypes, Height, Width, ChartName.None);
        MeleeEnemyCounts = new ObservationInfo.NumBaseOneHotObservationInfo<EnemyCount>(blockTypes, Height, Width, ChartName.None);
        NoAttackEnemyCounts = new ObservationInfo.NumBaseOneHotObservationInfo<EnemyCount>(blockTypes, Height, Width, ChartName.None);

        // Only EnemyHp is rebuilt with a chart. The other four stat grids keep the ChartName.None
        // instances from their initializers.
        EnemyHp = new ObservationInfo.VarMaxObservationInfo(ChartName.EnemyHp, m_ChartManager);
    }

    /// <summary>
    /// Visits every cell in row-major order and gives each a random type. The int overload of
    /// Random.Range excludes its upper bound, so the cast values run from -1 to 6.
    /// </summary>
    public void GenerateRandomMap()
    {
        // Emptied first because ChangeBlockType removes an index only when its old type was start
        // or end. After the clear those removals do nothing, and the Add calls rebuild both lists
        // from the new types alone.
        StartBlockIndexList.Clear();
        EndBlockIndexList.Clear();

        int row = 0;
        for (int i = 0; i < Height; i++)
        {
            int col = 0;
            for (int j = 0; j < Width; j++)
            {
                string index = GetBlockIndex(row, col);
                BlockType dstType = (BlockType)Random.Range(-1, 7);
                ChangeBlockType(row, col, index, dstType);
                col++;
            }
            row++;
        }
    }

    /// <summary>
    /// The lists are updated by removing according to the old type, then adding according to the
    /// new one. Example: End to Start moves the index from EndBlockIndexList to
    /// StartBlockIndexList; End to End removes and re-adds it, which leaves one entry.
    /// </summary>
    public void ChangeBlockType(int row, int col, string blockIndex, BlockType dstType)
    {
        Block block = BlockIndexToBlockMap[blockIndex];
        BlockType srcType = block.Type;
        block.Type = dstType;
        block.SetPositionAndIndex(Width, Height);
        BlockTypes.ChangeBlockType(row, col, dstType);
        IntBlockTypes[row, col] = (int) dstType;

        if (srcType == BlockType.End)
        {
            EndBlockIndexList.Remove(blockIndex);
        }
        else if (srcType == BlockType.Start || srcType == BlockType.DroneStart)
        {
            StartBlockIndexList.Remove(blockIndex);
        }

        if (dstType == BlockType.End)
        {
            EndBlockIndexList.Add(blockIndex);
        }
        else if (dstType == BlockType.Start || dstType == BlockType.DroneStart)
        {
            StartBlockIndexList.Add(blockIndex);
        }
    }

    /// <summary>
    /// Puts an Init call into each of the five enemy-stat grids at the block's cell. An index
    /// missing from the index-to-row-col map throws KeyNotFoundException.
    /// </summary>
    private void initObservationInfo(string index)
    {
        int row = m_BlockIndexToRowColMap[index].Item1;
        int col = m_BlockIndexToRowColMap[index].Item2;

        EnemyPhysicalDps.Init(row, col);
        EnemyMagicDps.Init(row, col);
        EnemyDef.Init(row, col);
        EnemyMagicDef.Init(row, col);
        EnemyHp.Init(row, col);
    }

    /// <summary>
    /// Each block is sorted once: invalid ones into m_InvalidBlockIndexSet, low and high ones into
    /// the PlainAgentUtil lists, and then its world x-z key is recorded. Dictionary.Add throws
    /// ArgumentException on a repeated key, so a second call, or two blocks at the same x and z,
    /// stops at the first duplicate.
    /// </summary>
    public void SetPositionAndIndex()
    {
        foreach (Block block in BlockIndexToBlockMap.Values)
        {
            BlockType blockType = block.SetPositionAndIndex(Width, Height);
            if (blockType == BlockType.Invalid)
            {
                m_InvalidBlockIndexSet.Add(block.Index);
            }
            else if (blockType == BlockType.Low)
            {
                Singleton<PlainAgentUtil>.GetInstance().AddLowBlockIndex(block.Index);
            }
            else if (blockType == BlockType.High)
            {
                Singleton<PlainAgentUtil>.GetInstance().AddHighBlockIndex(block.Index);
            }
            initObservationInfo(block.Index);
            m_BlockPosXZBlockIndexMap.Add(new Vector2(block.Position.x, block.Position.z), block.Index);
        }
    }

    /// <summary>
    /// An operatorType other than Low or High leaves the list empty and colors nothing. The lists
    /// come from PlainAgentUtil, so SetPositionAndIndex must have filled them first.
    /// </summary>
    public void SetBlocksColor(int operatorType, Color color, bool availableFlag)
    {
        List<string> plainAgentIndexes = new List<string>();
        if (operatorType == (int)OperatorType.Low)
        {
            plainAgentIndexes = Singleton<PlainAgentUtil>.GetInstance().GetLowBlockIndexList();
        }
        else if (operatorType == (int)OperatorType.High)
        {
            plainAgentIndexes = Singleton<PlainAgentUtil>.GetInstance().GetHighBlockIndexList();
        }
        
        foreach (string index in plainAgentIndexes)
        {
            BlockIndexToBlockMap[index].BlockComponent.SetPlaneColor(color, availableFlag);
        }
    }

    public void SetBlocksColor(HashSet<string> attackAreaIndexes, Color color)
    {
        foreach (string index in attackAreaIndexes)
        {
            // Indexes that are not in the block map are skipped instead of throwing.
            if (BlockIndexToBlockMap.Keys.Contains(index))
            {
                BlockIndexToBlockMap[index].BlockComponent.SetPlaneColor(color);
            }
        }
    }

    /// <summary>
    /// Throws KeyNotFoundException for an index that is not in the map given to the constructor;
    /// the row-col overload below does the same for an unknown cell.
    /// </summary>
    public (int, int) GetRowCol(string index)
    {
        return m_BlockIndexToRowColMap[index];
    }

    public string GetBlockIndex(int row, int col)
    {
        return m_RowColToBlockIndexMap[(row, col)];
    }

    /// <summary>
    /// Snaps x and z to the nearest cell center: whole numbers when the dimension is odd,
    /// half-numbers when it is even. Example with an even Width: x = 1.2 rounds to 1, which is not
    /// above 1.2, so x becomes 1.5; x = 1.7 rounds to 2, which is above, so x also becomes 1.5. The
    /// snapped pair must equal a stored block position exactly for the lookup to succeed.
    /// </summary>
    public string GetBlockIndex(Vector3 position)
    {
        float x = position.x;
        float z = position.z;
        if (Height % 2 == 0)
        {
            float roundedZ = Mathf.Round(z);
            z = roundedZ > z ? roundedZ - 0.5f : roundedZ + 0.5f;
        }
        else
        {
            z = Mathf.Round(z);
        }

        if (Width % 2 == 0)
        {
            float roundedX = Mathf.Round(x);
            x = roundedX > x ? roundedX - 0.5f : roundedX + 0.5f;
        }
        else
        {
            x = Mathf.Round(x);
        }

        return m_BlockPosXZBlockIndexMap[new Vector2(x, z)];
    }

    // 判断某个格子上是否放置了干员
    public bool HaveOperator(int row, int col)
    {
        // A row and col outside the map throw KeyNotFoundException.
        return BlockIndexToBlockMap[m_RowColToBlockIndexMap[(row, col)]].HaveOperator;
    }


    /// <summary>
    /// Builds up to three lanes that run in the facing direction. The mid lane starts at the
    /// operator's cell, and the left and right lanes start at the cells beside it on the facing's
    /// left and right. Each lane first moves Offset cells forward, then adds one more cell per step
    /// until it holds Left, Mid or Right cells; a value of 0 skips that lane. Cells that BlockUtil
    /// rejects are left out, but the walk continues past them, and the HashSet drops cells that
    /// lanes share.
    /// </summary>
    public HashSet<string> GetAttackAreaIndexes(string operatorIndex, Toward toward, AttackAreaInfo attackAreaInfo)
    {
        HashSet<string> indexSet = new HashSet<string>();
        // 不要让ij溢出，算合法范围内
        string leftIndexTemp;
        string midIndexTemp;
        string rightIndexTemp;

        // Left and right are relative to the facing, and the defaults fit Up. Example: facing
        // Left, the operator's left is Down and its right is Up.
        Toward leftRelativeTowardTemp = Toward.Left;
        Toward rightRelativeTowardTemp = Toward.Right;
        switch (toward)
        {
            case Toward.Down:
                leftRelativeTowardTemp = Toward.Right;
                rightRelativeTowardTemp = Toward.Left;
                break;

            case Toward.Left:
                leftRelativeTowardTemp = Toward.Down;
                rightRelativeTowardTemp = Toward.Up;
                break;

            case Toward.Right:
                leftRelativeTowardTemp = Toward.Up;
                rightRelativeTowardTemp = Toward.Down;
                break;

            case Toward.Up:
                // same
                break;
        }

        if (attackAreaInfo.Left != 0)
        {
            // offest
            leftIndexTemp = m_BlockUtil.GetBlockIndex(operatorIndex, leftRelativeTowardTemp, 1);
            // Example, facing Right with Offset 1 and Left 2: the lane takes one step Up, one step
            // Right for the offset, then one more Right, which gives two cells.
            leftIndexTemp = m_BlockUtil.GetBlockIndex(leftIndexTemp, toward, attackAreaInfo.Offset);
            if (m_BlockUtil.IsBlockIndexValid(leftIndexTemp))
            {
                indexSet.Add(leftIndexTemp);
            }

            // 剩下的
            for (int i = 1; i < attackAreaInfo.Left; i++)
            {
                leftIndexTemp = m_BlockUtil.GetBlockIndex(leftIndexTemp, toward, 1);
                if (m_BlockUtil.IsBlockIndexValid(leftIndexTemp))
                {
                    indexSet.Add(leftIndexTemp);
                }
            }
        }

        if (attackAreaInfo.Mid != 0)
        {
            // offest
            midIndexTemp = m_BlockUtil.GetBlockIndex(operatorIndex, toward, attackAreaInfo.Offset);
            if (m_BlockUtil.IsBlockIndexValid(midIndexTemp))
            {
                indexSet.Add(midIndexTemp);
            }

            // 剩下的
            for (int i = 1; i < attackAreaInfo.Mid; i++)
            {
                midIndexTemp = m_BlockUtil.GetBlockIndex(midIndexTemp, toward, 1);
                if (m_BlockUtil.IsBlockIndexValid(midIndexTemp))
                {
                    indexSet.Add(midIndexTemp);
                }
            }
        }

        if (attackAreaInfo.Right != 0)
        {
            // offest
            rightIndexTemp = m_BlockUtil.GetBlockIndex(operatorIndex, rightRelativeTowardTemp, 1);
            rightIndexTemp = m_BlockUtil.GetBlockIndex(rightIndexTemp, toward, attackAreaInfo.Offset);
            if (m_BlockUtil.IsBlockIndexValid(rightIndexTemp))
            {
                indexSet.Add(rightIndexTemp);
            }

            // 剩下的
            for (int i = 1; i < attackAreaInfo.Right; i++)
            {
                rightIndexTemp = m_BlockUtil.GetBlockIndex(rightIndexTemp, toward, 1);
                if (m_BlockUtil.IsBlockIndexValid(rightIndexTemp))
                {
                    indexSet.Add(rightIndexTemp);
                }
            }
        }

        return indexSet;
    }
}
