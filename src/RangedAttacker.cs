/*
 * Ranged attacker without blocking. Enemies entering or leaving the attack area update a list, and
 * its first entry becomes the target. DoAttackEnemy repeats via Invoke at the speed-adjusted
 * attack interval while the target survives.
 */
using System.Collections.Generic;
using UnityEngine;

public class RangedAttacker : OperatorComponent, IAttack
{
    protected List<EnemyComponent> m_EnemyInAttackAreaList = new List<EnemyComponent>();
    public List<EnemyComponent> EnemyInAttackAreaList { get => m_EnemyInAttackAreaList; set => m_EnemyInAttackAreaList = value; }

    /// <summary>
    /// 获得基本属性，
    /// </summary>
    /// <returns></returns>
    public Operator GetBaseOperator()
    {
        return Operator;
    }

    /// <summary>
    /// 以某种规则查找攻击目标
    /// </summary>
    public EnemyComponent FindEnemy()
    {
        if (m_EnemyInAttackAreaList.Count > 0)
        {
            return m_EnemyInAttackAreaList[0];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// 开始攻击敌方单位
    /// </summary>
    public void StartAttackEnemy()
    {
        if (m_TargetEnemy != null)
        {
            TurnEnemyLineOn();
            Invoke("DoAttackEnemy", 0.5f);
        }
    }

    /// <summary>
    /// 攻击当前目标,目标存活时按攻击间隔继续攻击
    /// </summary>
    public virtual void DoAttackEnemy()
    {
        m_OperatorManager.AddReward(Global.REWARD_DAMAGE_ENEMY);
        // The reward is counted before the hit; any negative OnDamage result stops the chain.
        if (m_TargetEnemy.OnDamage(Operator.OperatorInfo.VarOperatorInfo.ATK, m_AttackModifier, Operator.OperatorInfo.StaticOperatorInfo.IsMagicAttack) >= 0)
        {
            // The interval is divided by the clamped percentage over 100: 1.2 s at 150 gives 0.8
            // s.
            float time = Operator.OperatorInfo.StaticOperatorInfo.AttackInterval / (Mathf.Clamp(m_AttackSpeedModifier, 10, 600) / 100);
            Invoke("DoAttackEnemy", time);
        }
    }

    public virtual void AddEnemiesInAttackArea(EnemyComponent enemyComponent)
    {
        m_EnemyInAttackAreaList.Add(enemyComponent);
        //如果目前攻击目标为null或者定位目标更改则定位目标发生变化
        if (!FindEnemy().Equals(m_TargetEnemy))
        {
            // FindEnemy is not null after the add, and the target changes only when the arrival
            // became the first entry, meaning the list had been empty.
            m_TargetEnemy = FindEnemy();
            StartAttackEnemy();
        }
    }

    public void RemoveEnemiesInAttackArea(EnemyComponent enemyComponent)
    {
        // Cancel before retargeting so the queued attack cannot hit the departed enemy; an empty
        // list leaves the target null and nothing is scheduled.
        CancelInvoke("DoAttackEnemy");
        m_LineRenderer.enabled = false;
        m_EnemyInAttackAreaList.Remove(enemyComponent);
        m_TargetEnemy = FindEnemy();
        StartAttackEnemy();

    }
}
