/*
 * Makes a ranged attacker build skill points by attacking and turn each full charge into a double
 * strike, with a chance of a stronger hit. AddEnemiesInAttackArea keeps drones first in the target
 * list. DoAttackEnemy performs each attack and reschedules itself with Invoke, while OnAttack
 * counts points and reports when the skill fires. The Start elite bonus sets the chance that
 * DoAttackEnemy rolls against.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace OperatorComponents
{
    /// <summary>
    /// 克洛丝效果挂载
    /// <para></para>
    /// <para>继承于远程，触发式，攻击获得费用</para>
    /// </summary>
    public class KroosComponent : RangedAttacker, IAutoActivateSkill, IOneShotSkill, IAttackGainSkillPoint
    {
        private float m_CurrentSkillPoint = 0;      // 当前存储费用
        [BoxGroup("技能参数"), LabelText("技能费用"), PropertyRange(1, 10), PropertyOrder(1)]
        private float m_SkillCost = 4;              // 技能费用
        [BoxGroup("技能参数"), LabelText("幸运触发率"), PropertyRange(0, 1f), PropertyOrder(2)]
        private float m_TalentProbability = 0;      // 幸运概率（暂时第一天赋）
        /// <summary>
        /// This damage factor applies when the random roll falls within m_TalentProbability.
        /// </summary>
        private float m_TalentAttackModifier = 1.5f;// 幸运倍率（暂时第一天赋）

        public float SkillCost { get => m_SkillCost; set => m_SkillCost = value; }
        public float CurrentSkillPoint { get => m_CurrentSkillPoint; set => m_CurrentSkillPoint= value; }

        /// <summary>
        /// 优先打无人机
        /// </summary>
        /// <param name="enemyComponent"></param>
        public override void AddEnemiesInAttackArea(EnemyComponent enemyComponent)
        {
            // Drones go to the front of the list and others to the back, so drones come before
            // enemies already in range.
            if (enemyComponent.IsDrone)
            {
                m_EnemyInAttackAreaList.Insert(0, enemyComponent);
            }
            else
            {
                m_EnemyInAttackAreaList.Add(enemyComponent);
            }

            // A new FindEnemy choice cancels pending attacks and restarts the loop. The same
            // choice leaves the timing untouched.
            if (!FindEnemy().Equals(m_TargetEnemy))
            {
                m_TargetEnemy = FindEnemy();

                // 重置cd
                CancelInvoke(nameof(DoAttackEnemy));
                StartAttackEnemy();
            }
        }

        /// <summary>
        /// 每次攻击判定，返回true则为技能攻击
        /// </summary>
        /// <returns></returns>
        public bool OnAttack()
        {
            // Each attack adds one point. With cost 4, the first three attacks return false and
            // set the bar to 0.25, 0.5 and 0.75. The fourth resets the points to 0, empties the
            // bar and returns true.
            ++m_CurrentSkillPoint;
            if(m_CurrentSkillPoint < m_SkillCost)
            {
                float ratio = m_CurrentSkillPoint / m_SkillCost;
                m_OperatorManager.SetSkillSliderVal(Operator.OperatorInfo.StaticOperatorInfo.OperatorCode, ratio);
                return false;
            }
            m_CurrentSkillPoint = 0;
            m_OperatorManager.SetSkillSliderVal(Operator.OperatorInfo.StaticOperatorInfo.OperatorCode, 0);

            return true;
        }

        /// <summary>
        /// 重载以在每次攻击时累积技能点
        /// <para></para>
        /// <para>技能攻击连续调用两次OnDamage，任一次返回负值则不再继续攻击</para>
        /// </summary>
        public override void DoAttackEnemy()
        {
            m_OperatorManager.AddReward(Global.REWARD_DAMAGE_ENEMY);
            float buff;
            // The roll happens before OnAttack, so the talent factor can stack with the skill
            // factor: 1.5 × 1.2 = 1.8.
            if(Random.Range(0, 1f) <= m_TalentProbability)
            {
                buff = m_TalentAttackModifier;
            }
            else
            {
                buff = 1;
            }
            if (OnAttack())
            {
                buff *= 1.2f;
                // Because of the && short-circuit, the second hit happens only if the first
                // returns a non-negative value. The next attack is scheduled only if both do, so a
                // negative result ends the loop.
                if (m_TargetEnemy.OnDamage(Operator.OperatorInfo.VarOperatorInfo.ATK, m_AttackModifier * buff,
                    Operator.OperatorInfo.StaticOperatorInfo.IsMagicAttack) >= 0 && (
                    m_TargetEnemy.OnDamage(Operator.OperatorInfo.VarOperatorInfo.ATK, m_AttackModifier * buff,
                    Operator.OperatorInfo.StaticOperatorInfo.IsMagicAttack) >= 0))
                {
                    Invoke(nameof(DoAttackEnemy), Operator.OperatorInfo.StaticOperatorInfo.AttackInterval);
                }
            }
            else if (m_TargetEnemy.OnDamage(Operator.OperatorInfo.VarOperatorInfo.ATK,
                    m_AttackModifier * buff, Operator.OperatorInfo.StaticOperatorInfo.IsMagicAttack) >= 0)
            {
                // Rescheduled with the raw AttackInterval; no attack-speed modifier is applied
                // here.
                Invoke(nameof(DoAttackEnemy), Operator.OperatorInfo.StaticOperatorInfo.AttackInterval);
            }
        }

        /// <summary>
        /// 给相应的属性加成
        /// </summary>
        public override void Start()
        {
            base.Start();

            // 二阶特性：幸运触发率
            if (Operator.Elite == 1)
            {
                // Elite 1 sets the chance to 20% at level 55 and 10% at other levels.
                if (Operator.Level == 55)
                {
                    m_TalentProbability = 0.2f;
                }
                else
                {
                    m_TalentProbability = 0.1f;
                }
            }
        }
    }
}
