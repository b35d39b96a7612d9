/*
 * Melee operator with a manually activated, timed skill. While dropped, each FixedUpdate adds to
 * one timer. Once the timer passes the cost, the icon is enabled and the state becomes Ready. A
 * click starts the skill, resets the timer and applies attack and attack-speed bonuses. When the
 * timer passes the duration, the bonuses are undone and the state becomes CoolingDown. Attacks
 * reschedule themselves with Invoke, scaled by attack speed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OperatorComponents
{
    public class PlumeComponent : MeleeAttacker, IManualActivateSkill, IContinuousSkill, IAutoGainSkillPoint
    {
        public float TimeSpend { get { return m_TimeSpend; } set { m_TimeSpend = value; } }
        public float SkillCost { get { return m_SkillCost; } set { m_SkillCost = value; } }
        public float SkillDuration { get { return m_SkillDuration; } set { m_SkillDuration = value; } }
        public bool IsSkillActivating { get { return m_IsSkillActivating; } set { m_IsSkillActivating = value; } }
        public bool IsSkillIconEnabled { get { return m_IsSkillIconEnabled; } set { m_IsSkillIconEnabled = value; } }
        public SpriteRenderer SkillIconSpriteRenderer
        { get { return m_SkillIconSpriteRenderer; } set { m_SkillIconSpriteRenderer = value; } }

        /// <summary>
        /// One timer serves both charging and the active skill; it is reset to 0 at each switch
        /// between them.
        /// </summary>
        private float m_TimeSpend = 0.0f;
        private float m_SkillCost = 50.0f;
        private float m_SkillDuration = 25.0f;
        private bool m_IsSkillActivating = false;

        private bool m_IsSkillIconEnabled = false;
        private SpriteRenderer m_SkillIconSpriteRenderer = null;

        public void EnableSkillIcon()
        {
            m_IsSkillIconEnabled = true;
            m_SkillIconSpriteRenderer.color = Global.COLOR_WHITE;
            // The Contains check keeps the index from being added to the list twice.
            if (!m_OperatorManager.CanActivateSkillOperatorIndexList.Contains(DroppedOperatorListIndex))
                m_OperatorManager.CanActivateSkillOperatorIndexList.Add(DroppedOperatorListIndex);
        }
        public void DisableSkillIcon()
        {
            m_IsSkillIconEnabled = false;
            m_SkillIconSpriteRenderer.color = Global.COLOR_SKILL_ICON_GRAY;
            if (m_OperatorManager.CanActivateSkillOperatorIndexList.Contains(DroppedOperatorListIndex))
                m_OperatorManager.CanActivateSkillOperatorIndexList.Remove(DroppedOperatorListIndex);
        }
        public void ActivateSkill()
        {
            // Must stay paired with DeactivateSkill: multiplying by 1.15 and adding 15 are undone
            // there, up to float rounding.
            m_AttackModifier *= 1.15f;
            m_AttackSpeedModifier += 15.0f;
        }
        public void DeactivateSkill()
        {
            m_AttackModifier /= 1.15f;
            m_AttackSpeedModifier -= 15.0f;
        }
        public override void DoAttackEnemy()
        {
            m_OperatorManager.AddReward(Global.REWARD_DAMAGE_ENEMY);
            if (m_TargetEnemy.OnDamage(Operator.OperatorInfo.VarOperatorInfo.ATK,
                m_AttackModifier,
                Operator.OperatorInfo.StaticOperatorInfo.IsMagicAttack) >= 0.0f)
            {
                // The speed modifier is clamped to 10 to 600 and read as a percentage. For
                // example, an interval of 1.2 with the modifier at 115 gives 1.2/1.15≈1.04 seconds
                // to the next hit.
                float invokeRepeatTime = Operator.OperatorInfo.StaticOperatorInfo.AttackInterval
                    / (Mathf.Clamp(m_AttackSpeedModifier, 10.0f, 600.0f) / 100.0f);
                Invoke("DoAttackEnemy", invokeRepeatTime);
            }
            else
            {
                // A negative OnDamage result stops the Invoke loop, and this branch adds 1 cost
                // instead.
                m_OperatorManager.AddCurrentCost(1);
            }
        }
        public void SkillUpdate()
        {
            m_TimeSpend += Time.fixedDeltaTime;

            // The icon check makes Ready fire once per charge. The else-if keeps reaching Ready
            // and ending the skill from happening in the same step.
            if (!m_IsSkillIconEnabled && !m_IsSkillActivating && m_TimeSpend > m_SkillCost)
            {
                EnableSkillIcon();
                m_OperatorManager.UpdateSkillState(Operator.Index, ManualActivateSkillState.Ready);
            }
            else if (m_IsSkillActivating && m_TimeSpend > m_SkillDuration)
            {
                m_IsSkillActivating = false;
                m_OperatorManager.SetSkillBarColor(Operator.OperatorInfo.StaticOperatorInfo.OperatorCode, Global.COLOR_SKILL_BAR_GREEN);
                m_TimeSpend = 0.0f;
                DeactivateSkill();
                m_OperatorManager.UpdateSkillState(Operator.Index, ManualActivateSkillState.CoolingDown);
            }

            // While active, the bar counts down from 1. For example, 10 of 25 seconds gives 0.6.
            // While charging it counts up and is capped at 1, so 25 of 50 gives 0.5.
            float ratio;
            if (m_IsSkillActivating)
                ratio = 1.0f - m_TimeSpend / m_SkillDuration;
            else
                ratio = m_TimeSpend / m_SkillCost > 1.0f ? 1.0f : m_TimeSpend / m_SkillCost;

            m_OperatorManager.SetSkillSliderVal(Operator.OperatorInfo.StaticOperatorInfo.OperatorCode, ratio);
        }
        public void OnSkillIconClick()
        {
            // The timer is reset before activation so the duration is measured from the click.
            if (m_IsSkillIconEnabled)
            {
                m_IsSkillActivating = true;
                m_OperatorManager.SetSkillBarColor(Operator.OperatorInfo.StaticOperatorInfo.OperatorCode, Global.COLOR_SKILL_BAR_ORANGE);
                m_TimeSpend = 0.0f;
                ActivateSkill();
                DisableSkillIcon();
                m_OperatorManager.UpdateSkillState(Operator.Index, ManualActivateSkillState.Activated);
            }
        }

        public override void Start()
        {
            base.Start();

            // The elite-1 bonus is applied after base.Start: ×1.08 at level 55, otherwise ×1.04.
            if (Operator.Elite == 1)
            {
                if (Operator.Level == 55)
                {
                    m_AttackModifier *= 1.08f;
                }
                else
                {
                    m_AttackModifier *= 1.04f;
                }
            }

            // Transform.Find returns null when there is no SkillIcon child, and GetComponent would
            // then throw.
            m_SkillIconSpriteRenderer = transform.Find("SkillIcon").GetComponent<SpriteRenderer>();
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (IsDropped)
                SkillUpdate();
        }
    }
}
