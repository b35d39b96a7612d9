/*
 * Maps an operator's star rank to its highest elite stage and the level cap at each stage. The
 * constructor fills the caps for ranks 1 to 6 and leaves any other rank with zero caps.
 * GetMaxLevel checks GetMaxElite first, so stages a rank cannot reach report 0.
 */
using UnityEngine;

public class OperatorRank
{
    private int m_Rank;
    private int m_MaxLevelElite0;
    private int m_MaxLevelElite1;
    private int m_MaxLevelElite2;

    public OperatorRank()
    {

        m_Rank = 0;
        m_MaxLevelElite0 = 0;
        m_MaxLevelElite1 = 0;
        m_MaxLevelElite2 = 0;
    }
    public OperatorRank(int rank)
    {
        m_Rank = rank;
        // Ranks 1 and 2 cannot promote and rank 3 cannot reach elite 2, so their unreachable caps
        // are 0.
        if (rank == 1)
        {
            m_MaxLevelElite0 = 30;
            m_MaxLevelElite1 = 0;
            m_MaxLevelElite2 = 0;
        }
        else if (rank == 2)
        {
            m_MaxLevelElite0 = 30;
            m_MaxLevelElite1 = 0;
            m_MaxLevelElite2 = 0;
        }
        else if (rank == 3)
        {
            m_MaxLevelElite0 = 40;
            m_MaxLevelElite1 = 55;
            m_MaxLevelElite2 = 0;
        }
        else if (rank == 4)
        {
            m_MaxLevelElite0 = 45;
            m_MaxLevelElite1 = 60;
            m_MaxLevelElite2 = 70;
        }
        else if (rank == 5)
        {
            m_MaxLevelElite0 = 50;
            m_MaxLevelElite1 = 70;
            m_MaxLevelElite2 = 80;
        }
        else if (rank == 6)
        {
            m_MaxLevelElite0 = 50;
            m_MaxLevelElite1 = 80;
            m_MaxLevelElite2 = 90;
        }
    }

    /// <summary>
    /// 获得特定精英阶段最大等级
    /// </summary>
    /// <param name="elite">精英阶段 0，1，2</param>
    /// <returns>返回最大等级</returns>
    public int GetMaxLevel(int elite)
    {
        int maxLevel = 0;
        // Stages above the rank's highest return 0: rank 3 at elite 2 gives 0, while rank 5 at
        // elite 1 gives 70. A negative elite matches no branch and also returns 0.
        if (elite > GetMaxElite())
        {
            return maxLevel;
        }
        if (elite == 0)
        {
            maxLevel = m_MaxLevelElite0;

        }
        else if (elite == 1)
        {
            maxLevel = m_MaxLevelElite1;
        }
        else if (elite == 2)
        {
            maxLevel = m_MaxLevelElite2;
        }
        return maxLevel;
    }

    /// <summary>
    /// 获得干员最高精英阶段数
    /// </summary>
    /// <returns></returns>
    public int GetMaxElite()
    {
        int maxElite = 0;
        // Rank 3 reaches elite 1, ranks 4-6 reach elite 2, and any other rank stays at 0.
        if (m_Rank == 3)
        {
            maxElite = 1;
        }
        else if (m_Rank == 4 || m_Rank == 5 || m_Rank == 6)
        {
            maxElite = 2;
        }
        return maxElite;
    }
}
