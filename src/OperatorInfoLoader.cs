/*
 * Reads two CSV tables into operator data. LoadOperatorInfo builds one OperatorInfo per row of the
 * operator table, split into static and variable parts. LoadOperatorCard builds the card
 * dictionary and list, taking each card's redeploy time from the info already loaded. Both tables
 * keep their row count in cell (0,0) and their data from row 2. LoadOperatorInfo must run first on
 * the same instance, because the cards look up the dictionary it fills.
 */
using UnityEngine;
using System.Collections.Generic;

public class OperatorInfoLoader : DataLoader
{
    /// <summary>
    /// With 3 in cell (0,0), rows 2, 3 and 4 are read.
    /// </summary>
    const int ROW_FIRST_DATA = 2;
    const int COL_OPERATOR_CODE = 0;
    const int COL_PREFAB_NAME = 1;
    const int COL_RANK = 2;
    const int COL_HP = 4;
    const int COL_ATK = 5;
    const int COL_DEF = 6;
    const int COL_MAGIC_DEF = 7;    
    const int COL_ATTACK_INTERVAL = 32;
    const int COL_REDEPLOY_TIME = 33;
    const int COL_BLOCK_NUM = 34;
    const int COL_COST = 35;
    /// <summary>
    /// Columns 8 through 31 inclusive give 24 attribute values, passed in order to AttributesInfo.
    /// </summary>
    const int COL_ATTRIBUTES_INFO_START = 8;
    const int COL_ATTRIBUTES_INFO_END = 31;
    /// <summary>
    /// Each attack area reads three consecutive columns, 36–38 and 39–41, and both areas share the
    /// offset in column 42.
    /// </summary>
    const int COL_ATTACK_AREA_INFO_0_START = 36;
    const int COL_ATTACK_AREA_INFO_1_START = 39;
    const int COL_ATTACK_AREA_OFFSET = 42;
    const int COL_OPERATOR_TYPE = 43;
    const int COL_IS_HEALER = 44;
    const int COL_IS_MAGIC_ATTACK = 45;

    /// <summary>
    /// Column numbers for the card table. Column 0 is shared with the info table's operator-code
    /// column.
    /// </summary>
    const int COL_ELITE = 1;
    const int COL_LEVEL = 2;
    const int COL_OPERATOR_CARD_OPERATOR_TYPE = 3;
    string m_OperatorInfoFileName;
    string m_OperatorCardFileName;
    /// <summary>
    /// Filled by LoadOperatorInfo and read by LoadOperatorCard. Add throws on a duplicate code,
    /// including a second LoadOperatorInfo call on the same instance.
    /// </summary>
    private Dictionary<string, OperatorInfo> m_OperatorInfoDict = new Dictionary<string, OperatorInfo>();

    public OperatorInfoLoader()
    {
        // The file location comes from the DataLoader base field m_GameDataPath.
        m_FilePath = m_GameDataPath;
        m_OperatorInfoFileName = "Operator_Database.csv";
        m_OperatorCardFileName = "OperatorsListStandBy.csv";
    }

    public Dictionary<string, OperatorInfo> LoadOperatorInfo()
    {
        m_CsvReader.LoadFile(m_FilePath, m_OperatorInfoFileName);
        int rows = m_CsvReader.GetInt(0, 0);
        for (int curRow = ROW_FIRST_DATA; curRow < (ROW_FIRST_DATA + rows); curRow++)
        {
            string operatorCode = m_CsvReader.GetString(curRow, COL_OPERATOR_CODE);
            string prefabName = m_CsvReader.GetString(curRow, COL_PREFAB_NAME);
            OperatorRank rank = new OperatorRank(m_CsvReader.GetInt(curRow, COL_RANK));
            int hp = m_CsvReader.GetInt(curRow, COL_HP);
            int atk = m_CsvReader.GetInt(curRow, COL_ATK);
            int def = m_CsvReader.GetInt(curRow, COL_DEF);
            int magDef = m_CsvReader.GetInt(curRow, COL_MAGIC_DEF);
            float attackInterval = m_CsvReader.GetFloat(curRow, COL_ATTACK_INTERVAL);
            int redeployTime = m_CsvReader.GetInt(curRow, COL_REDEPLOY_TIME);
            int blockNum = m_CsvReader.GetInt(curRow, COL_BLOCK_NUM);
            int cost = m_CsvReader.GetInt(curRow, COL_COST);
            List<float> parameters = new List<float>();
            for (int col = COL_ATTRIBUTES_INFO_START; col <= COL_ATTRIBUTES_INFO_END; col++)
            {
                parameters.Add(m_CsvReader.GetFloat(curRow, col));
            }
            AttributesInfo attributesInfo = new AttributesInfo(parameters);
            AttackAreaInfo attackAreaInfo0 = new AttackAreaInfo(
                                                m_CsvReader.GetInt(curRow, COL_ATTACK_AREA_INFO_0_START),
                                                m_CsvReader.GetInt(curRow, (COL_ATTACK_AREA_INFO_0_START + 1)),
                                                m_CsvReader.GetInt(curRow, (COL_ATTACK_AREA_INFO_0_START + 2)),
                                                m_CsvReader.GetInt(curRow, COL_ATTACK_AREA_OFFSET)
                                                );
            AttackAreaInfo attackAreaInfo1 = new AttackAreaInfo(
                                                m_CsvReader.GetInt(curRow, COL_ATTACK_AREA_INFO_1_START),
                                                m_CsvReader.GetInt(curRow, (COL_ATTACK_AREA_INFO_1_START + 1)),
                                                m_CsvReader.GetInt(curRow, (COL_ATTACK_AREA_INFO_1_START + 2)),
                                                m_CsvReader.GetInt(curRow, COL_ATTACK_AREA_OFFSET)
                                                );
            int operatorType = m_CsvReader.GetInt(curRow, COL_OPERATOR_TYPE);
            bool isHealer = m_CsvReader.GetBool(curRow, COL_IS_HEALER);
            bool isMagicAttack = m_CsvReader.GetBool(curRow, COL_IS_MAGIC_ATTACK);
            // Indices 0 and 1 of this list are the two areas read above, in that order.
            List<AttackAreaInfo> attackAreaInfos = new List<AttackAreaInfo>(
                                                        new AttackAreaInfo[] { 
                                                            attackAreaInfo0, 
                                                            attackAreaInfo1 
                                                        });
            StaticOperatorInfo staticOperatorInfo = 
                            new StaticOperatorInfo(
                                            operatorCode, 
                                            prefabName,
                                            rank, 
                                            attackInterval,
                                            cost, 
                                            redeployTime,
                                            blockNum,
                                            attributesInfo, 
                                            attackAreaInfos, 
                                            operatorType,
                                            isHealer,
                                            isMagicAttack
                                            );

            // Starting HP, ATK, DEF and magic DEF go into the variable part; the fifth argument is
            // passed as 0.
            VarOperatorInfo varOperatorInfo = 
                            new VarOperatorInfo(
                                            hp, 
                                            atk, 
                                            def, 
                                            magDef,
                                            0f
                                            );
            m_OperatorInfoDict.Add(
                                staticOperatorInfo.OperatorCode, 
                                new OperatorInfo(
                                                staticOperatorInfo,
                                                varOperatorInfo
                                                )
                                );
        }
        // Returns the instance's own dictionary, not a copy, so callers share it with
        // LoadOperatorCard.
        return m_OperatorInfoDict;
    }

    public (Dictionary<string, OperatorCard> operatorCardDict, List<string> operatorCardList) LoadOperatorCard()
    {
        Dictionary<string, OperatorCard> operatorCardDict = new Dictionary<string, OperatorCard>();
        List<string> operatorCardList = new List<string>();
        m_CsvReader.LoadFile(m_FilePath, m_OperatorCardFileName);
        int rows = m_CsvReader.GetInt(0, 0);
        for (int curRow = ROW_FIRST_DATA; curRow < (ROW_FIRST_DATA + rows); curRow++)
        {
            string operatorCode = m_CsvReader.GetString(curRow, COL_OPERATOR_CODE);
            int elite = m_CsvReader.GetInt(curRow, COL_ELITE);
            int level = m_CsvReader.GetInt(curRow, COL_LEVEL);
            int operatorType = m_CsvReader.GetInt(curRow, COL_OPERATOR_CARD_OPERATOR_TYPE);
            // A card whose code is missing from the info table throws KeyNotFoundException, and a
            // duplicate card code throws on Add.
            operatorCardDict.Add(operatorCode, new OperatorCard(operatorCode, elite, level, operatorType, (m_OperatorInfoDict[operatorCode].StaticOperatorInfo.RedeployTime)));
            // The list keeps file order, which the dictionary does not promise.
            operatorCardList.Add(operatorCode);
        }
        return (operatorCardDict, operatorCardList);
    }
}
