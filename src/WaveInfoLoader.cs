/*
 * Reads WaveInfo_Orginial_<level>.csv from the WaveInfo folder. Cell (0,0) gives the number of
 * wave rows, and the data starts at row 2. Each row becomes a WaveInfo in file order, and the
 * enemy counts of all waves are summed and returned with the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaveInfoLoader : DataLoader
{
    private const int ROW_FIRST_DATA = 2;
    private const int COL_ENEMY_CODE = 0;
    private const int COL_ENEMY_NUM = 1;
    private const int COL_INTERVAL_TIME = 2;
    private const int COL_WAVE_START_TIME = 3;
    private const int COL_LAST_WAVE_IN_STAGE = 4;
    private const int COL_STRING_ROUTE = 5;

    public WaveInfoLoader(string mapLevel)
    {
        m_FilePath = m_GameDataPath + "WaveInfo";
        m_FileName = string.Format("WaveInfo_Orginial_{0}.csv", mapLevel);
    }

    public (List<WaveInfo>, int) Load()
    {
        m_CsvReader.LoadFile(m_FilePath, m_FileName);
        List<WaveInfo> waveInfoList = new List<WaveInfo>();
        // Rows past this count are ignored.
        int numWaveInfoRows = m_CsvReader.GetInt(0, 0);
        int totalEnemyNums = 0;

        int currentRow = ROW_FIRST_DATA;
        for (int waveInfoIndex = 0; waveInfoIndex < numWaveInfoRows; waveInfoIndex++)
        {
            string enemyCode = m_CsvReader.GetString(currentRow, COL_ENEMY_CODE);
            int enemyNum = m_CsvReader.GetInt(currentRow, COL_ENEMY_NUM);
            float intervalTime = m_CsvReader.GetFloat(currentRow, COL_INTERVAL_TIME);
            float waveStartTime = m_CsvReader.GetFloat(currentRow, COL_WAVE_START_TIME);
            int lastWaveInStage = m_CsvReader.GetInt(currentRow, COL_LAST_WAVE_IN_STAGE);
            // The route stays as the raw cell text, and it can hold no commas, since every line is
            // split on each comma.
            string route = m_CsvReader.GetString(currentRow, COL_STRING_ROUTE);
            // Waves of 5 and 8 enemies give a total of 13.
            totalEnemyNums += enemyNum;

            waveInfoList.Add(new WaveInfo(enemyCode, enemyNum, intervalTime, waveStartTime, lastWaveInStage, route));
            currentRow++;
        }
        return (waveInfoList, totalEnemyNums);
    }
}
