/*
 * Melee operator with the same manual, timed skill cycle as PlumeComponent, with its own numbers.
 * The timer charges only while dropped, one fixed step at a time. Activation raises attack by 1.2
 * times and grants 6 cost at once. After 10 seconds the attack bonus is undone and charging starts
 * again from 0.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OperatorComponents
{
    public class VanillaComponent : MeleeAttacker, IManualActivateSkill, IContinuousSkill, IAutoGainSkillPoint
    {
        public float TimeSpend { get { return m_TimeSpend; } set { m_TimeSpend = value; } }
        public float SkillCost { get { return m_SkillCost; } set { m_SkillCost = value; } }
        public float SkillDuration { get { return m_SkillDuration; } set { m_SkillDuration = value; } }
        public bool IsSkillActivating { get { return m_IsSkillActivating; } set { m_IsSkillActivating = value; } }
        public bool IsSkillIconEnabled { get { return m_IsSkillIconEnabled; } set { m_IsSkillIconEnabled = value; } }
        public SpriteRenderer SkillIconSpriteRenderer
        { get { return m_SkillIconSpriteRenderer; } set { m_SkillIconSpriteRenderer = value; } }

        /// <summary>
        /// Starting at 3 makes the first charge reach the cost of 23 after about 20 seconds. Later
        /// charges take the full 23, because the timer is reset to 0.
        /// </summary>
        private float m_TimeSpend = 3.0f;
        private float m_SkillCost = 23.0f;
        private float m_SkillDuration = 10.0f;
        private bool m_IsSkillActivating = false;

        private bool m_IsSkillIconEnabled = false;
        private SpriteRenderer m_SkillIconSpriteRenderer = null;

        public void EnableSkillIcon()
        {
            m_IsSkillIconEnabled = true;
            m_SkillIconSpriteRenderer.color = Global.COLOR_WHITE;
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
            // The 6 cost is granted once per activation and is not taken back in DeactivateSkill.
            m_AttackModifier *= 1.2f;
            m_OperatorManager.AddCurrentCost(6);
        }
        public void DeactivateSkill()
        {
            // Undoes the multiply in ActivateSkill, so the two calls must stay paired.
            m_AttackModifier /= 1.2f;
        }
        public void SkillUpdate()
        {
            m_TimeSpend += Time.fixedDeltaTime;

            // Ready is reached once per charge, and the else-if keeps readiness and expiry from
            // happening in the same step.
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

            // While active, the bar counts down over the 10-second duration. For example, 4
            // seconds gives 0.6. While charging it rises toward 1, and 11.5 of 23 gives 0.5.
            float ratio;
            if (m_IsSkillActivating)
                ratio = 1.0f - m_TimeSpend / m_SkillDuration;
            else
                ratio = m_TimeSpend / m_SkillCost > 1.0f ? 1.0f : m_TimeSpend / m_SkillCost;

            m_OperatorManager.SetSkillSliderVal(Operator.OperatorInfo.StaticOperatorInfo.OperatorCode, ratio);
        }
        public void OnSkillIconClick()
        {
            // A click is ignored unless the icon is enabled; the timer resets before the skill
            // starts.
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

            // Needs a child named SkillIcon, or Find returns null and GetComponent throws.
            m_SkillIconSpriteRenderer = transform.Find("SkillIcon").GetComponent<SpriteRenderer>();
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Before the operator is dropped the skill timer does not advance.
            if (IsDropped)
                SkillUpdate();
        }
    }
}
