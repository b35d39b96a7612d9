/*
 * Close-range attacker that damages enemies in its attack area and also blocks enemies up to its
 * NumCanBlock limit. Enemies entering or leaving the area update a list whose first entry is the
 * target. DoAttackEnemy then repeats via Invoke while OnDamage reports the enemy alive. Blocked
 * enemies are tracked in a separate list and are told when this operator leaves the field.
 */
using System.Collections.Generic;
using UnityEngine;

public class MeleeAttacker : OperatorComponent, IAttack, IBlock
{
    private List<EnemyComponent> m_EnemyInAttackAreaList = new List<EnemyComponent>();
    public List<EnemyComponent> EnemyInAttackAreaList { get => m_EnemyInAttackAreaList; set => m_EnemyInAttackAreaList = value; }
    private List<EnemyComponent> m_BlockingEnemyList = new List<EnemyComponent>();
    public List<EnemyComponent> BlockingEnemyList { get => m_BlockingEnemyList; set => m_BlockingEnemyList = value; }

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
            // The first hit lands 0.5 s after a target is set, independent of the attack interval.
            Invoke("DoAttackEnemy", 0.5f);
        }
    }

    /// <summary>
    /// 攻击当前目标,目标存活时按攻击间隔继续攻击
    /// </summary>
    public virtual void DoAttackEnemy()
    {
        m_OperatorManager.AddReward(Global.REWARD_DAMAGE_ENEMY);
        // The reward is added before the hit, whether or not it kills; a negative OnDamage result
        // ends the repeat chain.
        if (m_TargetEnemy.OnDamage(Operator.OperatorInfo.VarOperatorInfo.ATK, m_AttackModifier, Operator.OperatorInfo.StaticOperatorInfo.IsMagicAttack) >= 0)
        {
            float time = Operator.OperatorInfo.StaticOperatorInfo.AttackInterval / (Mathf.Clamp(m_AttackSpeedModifier, 10, 600) / 100);
            Invoke("DoAttackEnemy", time);
        }
    }

    public void AddEnemiesInAttackArea(EnemyComponent enemyComponent)
    {
        m_EnemyInAttackAreaList.Add(enemyComponent);
        //如果目前攻击目标为null或者定位目标更改则定位目标发生变化
        if (!FindEnemy().Equals(m_TargetEnemy))
        {
            // FindEnemy cannot be null right after the add, and since the first entry only changes
            // when the list was empty, a new arrival only becomes the target in that case.
            m_TargetEnemy = FindEnemy();
            StartAttackEnemy();
        }
    }

    public void RemoveEnemiesInAttackArea(EnemyComponent enemyComponent)
    {
        // Cancel first so the pending attack cannot hit the departed enemy; with an empty list the
        // new target is null and no attack is scheduled.
        CancelInvoke("DoAttackEnemy");
        m_LineRenderer.enabled = false;
        m_EnemyInAttackAreaList.Remove(enemyComponent);
        m_TargetEnemy = FindEnemy();
        StartAttackEnemy();

    }

    public OperatorComponent BlockCheck(EnemyComponent enemyComponent)
    {
        // Returns this operator as the blocker while capacity remains: with NumCanBlock 2 and two
        // enemies already held, a third gets null and is not added.
        if (m_BlockingEnemyList.Count >= Operator.OperatorInfo.StaticOperatorInfo.NumCanBlock)
        {
            return null;
        }
        else
        {
            m_BlockingEnemyList.Add(enemyComponent);
            return this;
        }
    }

    public void BlockingEnemyDie(EnemyComponent enemyComponent)
    {
        m_BlockingEnemyList.Remove(enemyComponent);
    }

    public override void OnOperatorOut()
    {
        base.OnOperatorOut();
        //通知被阻挡的敌人阻挡者已离场
        foreach (var enemyComponent in m_BlockingEnemyList)
        {
            // Each blocked enemy receives the IAttack component on this same object as the blocker
            // that left.
            enemyComponent.IBlockableEnemy.OnBlockingOperatorDie(GetComponent<IAttack>());
        }
    }
}
