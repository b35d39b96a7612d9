/*
 * Heals friendly operators that report themselves as hurt. A damaged operator calls
 * AddOperatorNeedHeal, and the first entry of the queue becomes the target. DoHealOperator then
 * reschedules itself with Invoke until the target's Recover reports full HP. The healed operator
 * then calls RemoveOperatorNeedHeal on its healers, which cancels the pending heal and moves on to
 * the next queued operator.
 */
using System.Collections.Generic;
using UnityEngine;

public class Healer : OperatorComponent, IHeal
{
    protected List<OperatorComponent> m_OperatorNeedHealList = new List<OperatorComponent>();
    public List<OperatorComponent> OperatorNeedHealList { get => m_OperatorNeedHealList; set => m_OperatorNeedHealList = value; }
    /// <summary>
    /// 获得基本属性，
    /// </summary>
    /// <returns></returns>
    public Operator GetBaseOperator()
    {
        return Operator;
    }

    /// <summary>
    /// 以某种规则查找治疗目标
    /// </summary>
    public OperatorComponent FindOperator()
    {
        if (m_OperatorNeedHealList.Count > 0)
        {
            return m_OperatorNeedHealList[0];
        }
        else
        {
            return null;
        }
    }

    public void AddOperatorNeedHeal(OperatorComponent operatorComponent)
    {
        // Duplicates are ignored, and an operator only enters the queue if it still needs healing
        // at this moment.
        if (!m_OperatorNeedHealList.Contains(operatorComponent))
        {
            if (operatorComponent.Operator.IsNeedHeal())
            {
                m_OperatorNeedHealList.Add(operatorComponent);
            }
            var target = FindOperator();
            // Healing restarts only when the first queued operator differs from the current
            // target, so repeated reports from the same target do not start extra Invoke chains.
            if (target != null && !target.Equals(m_TargetOperator))
            {
                m_TargetOperator = FindOperator();
                StartHealOperator();
            }
        }

    }
    public void RemoveOperatorNeedHeal(OperatorComponent operatorComponent)
    {
        m_LineRenderer.enabled = false;
        m_OperatorNeedHealList.Remove(operatorComponent);
        m_TargetOperator = FindOperator();
        // Cancelling before restarting keeps a single pending heal; with an empty queue the target
        // becomes null and StartHealOperator does nothing.
        CancelInvoke("DoHealOperator");
        StartHealOperator();

    }

    /// <summary>
    /// 治疗当前目标,未满血时按攻击间隔继续治疗
    /// </summary>
    public void DoHealOperator()
    {
        m_OperatorManager.AddReward(Global.REWARD_HEAL_OPERATOR);
        // The heal amount is ATK times the attack modifier; Recover returns true once the target
        // is at full HP, which ends the chain.
        if (!m_TargetOperator.Recover(m_AttackModifier * Operator.OperatorInfo.VarOperatorInfo.ATK))
        {
            // The speed modifier is a percentage clamped to 10..600: an interval of 1.0 s at 100
            // gives 1.0 s, at 200 gives 0.5 s, and at 5 it is treated as 10, giving 10 s.
            float time = Operator.OperatorInfo.StaticOperatorInfo.AttackInterval / (Mathf.Clamp(m_AttackSpeedModifier, 10, 600) / 100);
            Invoke("DoHealOperator", time);
        }
    }


    /// <summary>
    /// 开始治疗
    /// </summary>
    public void StartHealOperator()
    {
        if (m_TargetOperator != null)
        {
            TurnOperatorLineOn();
            Invoke("DoHealOperator", 0.5f);
        }
    }
}
