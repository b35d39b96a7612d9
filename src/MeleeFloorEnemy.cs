/*
 * A ground enemy that an operator can block. On each block change it asks for a blocker, and once
 * held it starts a timed melee chain against that operator.
 */
using System.Collections.Generic;
using UnityEngine;

public class MeleeFloorEnemy : EnemyComponent , IBlockableEnemy, IMeleeEnemy
{
    private bool m_IsBlocked;
    private OperatorComponent m_BlockingOperator;
    public bool IsBlocked { get { return m_IsBlocked; } set { m_IsBlocked = value; } }
    public OperatorComponent BlockingOperator { get { return m_BlockingOperator; }  set { m_BlockingOperator = value; } }
    protected override void onBlockIndexChange()
    {
        base.onBlockIndexChange();
        BlockCheck();
    }


    /// <summary>
    /// Keeps the current blocker and its attack chain if already blocked. The first hit lands
    /// 0.5 s after blocking starts.
    /// </summary>
    public void BlockCheck()
    {
        if (!m_IsBlocked)
        {
            m_BlockingOperator = m_OperatorManager.BlockCheck(m_CurrentIndex, this);
        }
        if(m_BlockingOperator != null && !m_IsBlocked)
        {
            m_IsBlocked = true;
            Invoke("AttackOperator", 0.5f);
        }
    }

    public void OnBlockingOperatorDie(IAttack operatorComponent)
    {
        // Cancelling first stops a pending hit on the dead blocker. The next block change can find
        // a new one.
        CancelInvoke("AttackOperator");
        m_IsBlocked = false;
        m_AttackOperatorList.Remove(operatorComponent);
    }

    public void AttackOperator()
    {
        // The chain repeats every AttackInterval while Damage returns zero or more; a negative
        // result ends it.
        if (m_BlockingOperator.Damage(EnemyInfo.ATK, EnemyInfo.IsMagicAttack) >= 0)
        {
            Invoke("AttackOperator", EnemyInfo.AttackInterval);
        }
    }

}
