/*
 * Tracks one placed operator: its facing, block index, elite and level, the attack area picked by
 * elite, and its current and maximum HP. InitByOperatorComponent sets the stats and fills HP, and
 * InitByGameUIManager later attaches the card and the set of attacked blocks. OnDamage and
 * OnRecover move current HP and report it as a fraction of maximum HP.
 */
using System.Collections.Generic;
using UnityEngine;

public class Operator
{
    public Toward Toward { get; set; }
    public string Index { get; set; }
    public OperatorInfo OperatorInfo;
    public AttackAreaInfo AttackAreaInfo { get; set; }
    public int Elite { get; set; }
    public int Level { get; set; }
    public int OperatorCardIndex { get; set; }

    public OperatorCardComponent OperatorCardComponent { get; set; }
    public HashSet<string> AttackAreaIndexes { get; set; }

    private float m_CurrentHp;
    private float m_MaxHp;

    public void InitByOperatorComponent(OperatorInfo operatorInfo, int elite, int level, string index, int operatorCardIndex)
    {
        OperatorInfo = operatorInfo;
        Index = index;
        m_MaxHp = OperatorInfo.VarOperatorInfo.HP;
        m_CurrentHp = m_MaxHp;
        // Elite 0 takes the first attack area entry and any other elite takes the second, so
        // AttackAreaInfoList needs two entries for elite operators.
        if (elite == 0)
        {
            AttackAreaInfo = operatorInfo.StaticOperatorInfo.AttackAreaInfoList[0];
        }
        else
        {
            AttackAreaInfo = operatorInfo.StaticOperatorInfo.AttackAreaInfoList[1];
        }
        Elite = elite;
        Level = level;
        OperatorCardIndex = operatorCardIndex;
    }

    public void InitByGameUIManager(OperatorCardComponent operatorCardComponent, HashSet<string> attackAreaIndexes)
    {
        OperatorCardComponent = operatorCardComponent;
        AttackAreaIndexes = attackAreaIndexes;
    }

    /// <summary>
    /// Multiplies the current maximum, so repeated calls compound (1.2 then 1.5 gives 1.8 times the
    /// base), and refills HP to the new maximum.
    /// </summary>
    public void SetMaxHp(float maxHpModifier)
    {
        m_MaxHp *= maxHpModifier;
        m_CurrentHp = m_MaxHp;
    }

    public float GetMaxHp()
    {
        return m_MaxHp;
    }

    public float GetCurrentHp()
    {
        return m_CurrentHp;
    }

    public bool IsNeedHeal()
    {
        if (m_MaxHp == m_CurrentHp)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Magic damage scales ATK by the share of MagicDEF missing from 100, and physical damage
    /// subtracts DEF; both are at least 5% of ATK. Example: ATK 500 against MagicDEF 20 gives 400;
    /// ATK 300 against DEF 350 gives 15. Damage that would take HP to zero or below returns (-1,
    /// -1) and leaves HP unchanged.
    /// </summary>
    public (float, float) OnDamage(float enemyATK, bool isMagicAttack)
    {
        float damageCaused;
        if (isMagicAttack)
        {
            damageCaused = Mathf.Max(0.05f * enemyATK, 0.01f * enemyATK * Mathf.Max(0, 100 - Mathf.Max(0, OperatorInfo.VarOperatorInfo.MagicDEF)));
        }
        else
        {
            damageCaused = Mathf.Max(0.05f * enemyATK, enemyATK - Mathf.Max(0, OperatorInfo.VarOperatorInfo.DEF));
        }

        if (m_CurrentHp > damageCaused)
        {
            m_CurrentHp -= damageCaused;
            return (m_CurrentHp / m_MaxHp, damageCaused);
        }
        else
        {
            return (-1, -1);
        }
    }

    public float OnRecover(float heal)
    {
        if (m_CurrentHp + heal >= m_MaxHp)
        {
            m_CurrentHp = m_MaxHp;
            return 1;
        }
        else
        {
            m_CurrentHp += heal;
            return m_CurrentHp / m_MaxHp;
        }
    }
}
