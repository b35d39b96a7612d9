/*
 * Reads Map_Original_<level>.csv from the Maps folder and builds a Map. Row 1 holds the size,
 * operator limit, HP and cost settings, and the block grid starts at row 3, column 1. Each cell
 * becomes a Block keyed by a letter-number index and is registered in lookup tables in both
 * directions. Cells whose type marks a start or an end are also added to the matching list.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapLoader : DataLoader
{
    public MapLoader(string mapLevel, ChartManager chartManager)
    {
        m_FilePath = m_GameDataPath + "Maps";
        m_FileName = string.Format("Map_Original_{0}.csv", mapLevel);
        m_ChartManager = chartManager;
    }

    // 数字をアルファベットに変換
    private string NumberToChar(int number)
    {
        // 1..26 become A..Z through ASCII codes 65..90; other numbers give a fixed text instead.
        if (1 <= number && number <= 26)
        {
            int code = number + 64;
            System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();
            byte[] byteArray = new byte[] { (byte)code };
            return asciiEncoding.GetString(byteArray);
        }
        return "数字不在转换范围内";
    }

    private string GetBlockIndex(int mapHeight, int row, int col)
    {
        // Letters count down from the top of the file: with height 4, file row 0 col 0 is D1 and
        // row 3 col 2 is A3.
        int numberCol = col + 1;
        return NumberToChar(mapHeight - row) + numberCol.ToString();
    }

    private const int ROW_MAPINFO = 1;
    private const int COL_MAP_HEIGHT = 0;
    private const int COL_MAP_WIDTH = 1;
    private const int COL_MAX_OPERATORS = 2;
    private const int COL_MAP_HP = 3;
    private const int COL_INITIAL_COST = 4;
    private const int COL_MAX_COST = 5;
    private const int COL_COST_RECOVERY_TIME = 6;
    /// <summary>
    /// Offsets from a grid cell to its CSV cell, so block (0,0) is read from row 3, column 1.
    /// </summary>
    private const int PADDING_MAP_ROW = 3;
    private const int PADDING_MAP_COL = 1;
    private ChartManager m_ChartManager;

    public Map Load()
    {
        m_CsvReader.LoadFile(m_FilePath, m_FileName);

        int mapHeight = m_CsvReader.GetInt(ROW_MAPINFO, COL_MAP_HEIGHT);
        int mapWidth = m_CsvReader.GetInt(ROW_MAPINFO, COL_MAP_WIDTH);
        int maxOperators = m_CsvReader.GetInt(ROW_MAPINFO, COL_MAX_OPERATORS);
        int mapHp = m_CsvReader.GetInt(ROW_MAPINFO, COL_MAP_HP);
        int initialCost = m_CsvReader.GetInt(ROW_MAPINFO, COL_INITIAL_COST);
        int maxCost = m_CsvReader.GetInt(ROW_MAPINFO, COL_MAX_COST);
        int costRecoveryTime = m_CsvReader.GetInt(ROW_MAPINFO, COL_COST_RECOVERY_TIME);

        // blockの情報を取得するため
        Dictionary<string, Block> blocksDict = new Dictionary<string, Block>();

        // 【重要】haveOperatorにブロックの情報を書いていますので
        int[,] blockTypeArray = new int[Global.MAP_MAX_HEIGHT, Global.MAP_MAX_WIDTH];

        // blockTypeArray is sized by the global maximums, so only its top-left mapHeight by
        // mapWidth part gets filled.
        Dictionary<(int row, int col), string> mapPositionToIndexDict = new Dictionary<(int row, int col), string>();
        Dictionary<string, (int row, int col)> mapIndexToPositionDict = new Dictionary<string, (int row, int col)>();
        // Every block index gets its own empty EnemyComponent list.
        Dictionary<string, List<EnemyComponent>> blockIndexToEnemyComponentListMap = new Dictionary<string, List<EnemyComponent>>();
        List<string> startBlockIndexList = new List<string>();
        List<string> endBlockIndexList = new List<string>();
        int blockRow = 0;
        // blockRow and blockCol always equal localRow and localCol. The scan runs row by row, left
        // to right, so the start and end lists keep that order.
        for (int localRow = 0; localRow < mapHeight; localRow++)
        {
            int blockCol = 0;
            for (int localCol = 0; localCol < mapWidth; localCol++)
            {
                string blockIndex = GetBlockIndex(mapHeight, blockRow, blockCol);
                BlockType blockType = (BlockType)m_CsvReader.GetInt(blockRow + PADDING_MAP_ROW, blockCol + PADDING_MAP_COL);
                // A repeated index, as happens when heights over 26 fall back to the fixed text,
                // makes Add throw.
                blocksDict.Add(blockIndex, new Block(blockRow, blockCol, blockType));
                blockTypeArray[blockRow, blockCol] = (int)blockType;
                mapPositionToIndexDict.Add((blockRow, blockCol), blockIndex);
                mapIndexToPositionDict.Add(blockIndex, (blockRow, blockCol));
                blockIndexToEnemyComponentListMap.Add(blockIndex, new List<EnemyComponent>());
                if (blockType == BlockType.End)
                {
                    endBlockIndexList.Add(blockIndex);
                }
                else if (blockType == BlockType.Start || blockType == BlockType.DroneStart)
                {
                    startBlockIndexList.Add(blockIndex);
                }
                blockCol++;
            }
            blockRow++;
        }
        return new Map(mapHeight, mapWidth, blocksDict, blockTypeArray, mapPositionToIndexDict, mapIndexToPositionDict, blockIndexToEnemyComponentListMap, startBlockIndexList, endBlockIndexList, maxOperators, mapHp, initialCost, maxCost, costRecoveryTime, m_ChartManager);
    }
}
