/*
 * Builds the enemy stat table from Enemy_Database.csv. Cell (0,0) gives how many enemy rows
 * follow, and the data starts at row 2. Each row becomes an EnemyInfo keyed by its enemy code.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyInfoLoader : DataLoader
{
    /// <summary>
    /// Row 1 is skipped, and column 1 of each data row is never read.
    /// </summary>
    private const int ROW_FIRST_DATA = 2;
    private const int COL_ENEMY_CODE = 0;
    private const int COL_HP = 2;
    private const int COL_RECOVERY = 3;
    private const int COL_ATK = 4;
    private const int COL_ATTACK_INTERVAL = 5;
    private const int COL_DEF = 6;
    private const int COL_MAGIC_DEF = 7;
    private const int COL_SPEED = 8;
    private const int COL_Y = 9;
    private const int COL_ATTACK_TYPE = 10;
    private const int COL_IS_MAGIC_ATTACK = 11;
    public EnemyInfoLoader()
    {
        m_FilePath = m_GameDataPath;
        m_FileName = "Enemy_Database.csv";
    }

    public Dictionary<string, EnemyInfo> Load()
    {
        m_CsvReader.LoadFile(m_FilePath, m_FileName);
        // The count, not the file length, bounds the loop; fewer data rows than the count make
        // GetString throw on the missing row.
        int numEnemyCodeRows = m_CsvReader.GetInt(0, 0);
        var enemiesInfo = new Dictionary<string, EnemyInfo>();

        int currentRow = ROW_FIRST_DATA;
        for (int enemyCodeIndex = 0; enemyCodeIndex < numEnemyCodeRows; enemyCodeIndex++)
        {
            string enemyCode = m_CsvReader.GetString(currentRow, COL_ENEMY_CODE);
            int hp = m_CsvReader.GetInt(currentRow, COL_HP);
            int recovery = m_CsvReader.GetInt(currentRow, COL_RECOVERY);
            int attack = m_CsvReader.GetInt(currentRow, COL_ATK);
            float attackInterval = m_CsvReader.GetFloat(currentRow, COL_ATTACK_INTERVAL);
            int def = m_CsvReader.GetInt(currentRow, COL_DEF);
            int magicDef = m_CsvReader.GetInt(currentRow, COL_MAGIC_DEF);
            float speed = m_CsvReader.GetFloat(currentRow, COL_SPEED);
            float y = m_CsvReader.GetFloat(currentRow, COL_Y);
            int attackType = m_CsvReader.GetInt(currentRow, COL_ATTACK_TYPE);
            bool isMagicAttack = m_CsvReader.GetBool(currentRow, COL_IS_MAGIC_ATTACK);
            // For code S1 the prefab name is Enemy_S1.
            string enemyPrefabName = string.Format("Enemy_{0}", enemyCode);

            // Dictionary.Add throws if two rows share a code.
            enemiesInfo.Add(enemyCode, new EnemyInfo(enemyCode, enemyPrefabName, hp, recovery, attack, attackInterval, def, magicDef, speed, y, attackType, isMagicAttack));
            currentRow++;
        }
        return enemiesInfo;
    }
}
