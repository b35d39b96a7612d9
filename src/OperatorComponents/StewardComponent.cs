/*
 * Ranged operator whose skill charges by one point per attack and fires automatically on the
 * attack that completes the charge, dealing 1.7 times damage. The skill slider shows the charge,
 * and every attack reschedules itself at the base interval while OnDamage returns zero or more.
 */
using UnityEngine;

namespace OperatorComponents
{
    public class StewardComponent : RangedAttacker, IAutoActivateSkill, IOneShotSkill, IAttackGainSkillPoint
    {
        public float SkillCost { get { return m_SkillCost; } set { m_SkillCost = value; } }
        public float CurrentSkillPoint { get { return m_CurrentSkillPoint; } set { m_CurrentSkillPoint = value; } }

        private float m_SkillCost = 4.0f;
        private float m_CurrentSkillPoint = 0;

        public bool OnAttack()
        {
            // With a cost of 4, attacks one to three set the slider to 0.25, 0.5 and 0.75; the
            // fourth resets the points to 0 and returns true.
            ++m_CurrentSkillPoint;
            if (m_CurrentSkillPoint >= m_SkillCost)
            {
                m_CurrentSkillPoint = 0.0f;
                m_OperatorManager.SetSkillSliderVal(Operator.OperatorInfo.StaticOperatorInfo.OperatorCode, 0.0f);
                return true;
            }
            else
            {
                float ratio = m_CurrentSkillPoint / m_SkillCost;
                m_OperatorManager.SetSkillSliderVal(Operator.OperatorInfo.StaticOperatorInfo.OperatorCode, ratio);
                return false;
            }
        }
        public override void DoAttackEnemy()
        {
            m_OperatorManager.AddReward(Global.REWARD_DAMAGE_ENEMY);
            // OnAttack runs before the damage, so the boosted hit is the one that completes the
            // charge.
            if (OnAttack())     // skill
            {
                float skillFactor = 1.7f;

                if (m_TargetEnemy.OnDamage(Operator.OperatorInfo.VarOperatorInfo.ATK,
                    m_AttackModifier * skillFactor,
                    Operator.OperatorInfo.StaticOperatorInfo.IsMagicAttack) >= 0.0f)
                {
                    // The delay is the base interval with no attack-speed scaling; a negative
                    // OnDamage result ends the loop.
                    Invoke("DoAttackEnemy", Operator.OperatorInfo.StaticOperatorInfo.AttackInterval);
                }
            }
            else        // normal attack
            {
                if (m_TargetEnemy.OnDamage(Operator.OperatorInfo.VarOperatorInfo.ATK,
                    m_AttackModifier,
                    Operator.OperatorInfo.StaticOperatorInfo.IsMagicAttack) >= 0.0f)
                {
                    Invoke("DoAttackEnemy", Operator.OperatorInfo.StaticOperatorInfo.AttackInterval);
                }
            }
        }
        public override void Start()
        {
            base.Start();

            // The elite-1 bonus is applied after base.Start: ×1.06 at level 55, otherwise ×1.03.
            if (Operator.Elite == 1)
            {
                if (Operator.Level == 55)
                {
                    m_AttackModifier *= 1.06f;
                }
                else
                {
                    m_AttackModifier *= 1.03f;
                }
            }
        }
    }
}
