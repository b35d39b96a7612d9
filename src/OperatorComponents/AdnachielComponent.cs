/*
 * Adds a manually triggered, timed attack buff and drone-first targeting to a ranged attacker.
 * After the operator is dropped, each FixedUpdate runs SkillUpdate. SkillUpdate advances one timer
 * that first charges toward m_SkillCost and, after OnSkillIconClick, measures the buff against
 * m_SkillDuration. EnableSkillIcon and DisableSkillIcon keep the icon colour and the manager's
 * activatable list in step with m_IsSkillIconEnabled. ActivateSkill and DeactivateSkill must run
 * in pairs.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace OperatorComponents
{
    /// <summary>
    /// 阿达纳希尔效果挂载
    /// <para></para>
    /// <para>手动，持续，自动获得费用</para>
    /// </summary>
    public class AdnachielComponent : RangedAttacker, IManualActivateSkill, IContinuousSkill, IAutoGainSkillPoint
    {
        /// <summary>
        /// One timer serves both phases: charge time while idle, and elapsed buff time while
        /// m_IsSkillActivating is true. Each phase change resets it to 0.
        /// </summary>
        private float m_TimeSpend;                              // 计时
        private bool m_IsSkillActivating;                       // 技能正在加成中
        private bool m_IsSkillIconEnabled;                      // 技能标志是否ready
        private SpriteRenderer m_SkillIconSpriteRenderer;       // 标志渲染器

        public float TimeSpend { get => m_TimeSpend; set => m_TimeSpend = value; }
        public float SkillCost { get => m_SkillCost; set => m_SkillCost = value; }
        public float SkillDuration { get => m_SkillDuration; set => m_SkillDuration = value; }
        public bool IsSkillActivating { get => m_IsSkillActivating; set => m_IsSkillActivating = value; }
        public bool IsSkillIconEnabled { get => m_IsSkillIconEnabled; set => m_IsSkillIconEnabled = value; }
        public SpriteRenderer SkillIconSpriteRenderer { get => m_SkillIconSpriteRenderer; set => m_SkillIconSpriteRenderer = value; }

        /// <summary>
        /// 激活技能标志并移到队列
        /// <para></para>
        /// <para>加到对应队列</para>
        /// </summary>
        public void EnableSkillIcon()
        {
            m_IsSkillIconEnabled = true;
            m_SkillIconSpriteRenderer.color = Global.COLOR_WHITE;

            // The Contains check keeps this operator's index in the manager's list at most once.
            if (!m_OperatorManager.CanActivateSkillOperatorIndexList.Contains(DroppedOperatorListIndex))
            {
                m_OperatorManager.CanActivateSkillOperatorIndexList.Add(DroppedOperatorListIndex);
            }
        }

        /// <summary>
        /// 关闭技能标志并移除队列
        /// </summary>
        public void DisableSkillIcon()
        {
            m_IsSkillIconEnabled = false;
            m_SkillIconSpriteRenderer.color = Global.COLOR_SKILL_ICON_GRAY;
            if (m_OperatorManager.CanActivateSkillOperatorIndexList.Contains(DroppedOperatorListIndex))
            {
                m_OperatorManager.CanActivateSkillOperatorIndexList.Remove(DroppedOperatorListIndex);
            }
        }

        public void ActivateSkill()
        {
            // The modifier is multiplied so that DeactivateSkill can undo it by dividing: a
            // modifier of 1.0 becomes 1.3 and returns to 1.0, up to float rounding.
            m_AttackModifier *= 1.3f;
        }

        public void DeactivateSkill()
        {
            m_AttackModifier /= 1.3f;
        }

        /// <summary>
        /// 优先打无人机
        /// </summary>
        /// <param name="enemyComponent"></param>
        public override void AddEnemiesInAttackArea(EnemyComponent enemyComponent)
        {
            // Drones are inserted at the front of the list and other enemies are appended, so
            // drones stay ahead of ground enemies already in range.
            if (enemyComponent.IsDrone)
            {
                m_EnemyInAttackAreaList.Insert(0, enemyComponent);
            }
            else
            {
                m_EnemyInAttackAreaList.Add(enemyComponent);
            }

            // Only a change in the enemy FindEnemy picks cancels pending DoAttackEnemy calls and
            // restarts the attack loop. An unchanged target keeps its running attack timing.
            if (!FindEnemy().Equals(m_TargetEnemy))
            {
                m_TargetEnemy = FindEnemy();

                // 重置cd
                CancelInvoke(nameof(DoAttackEnemy));
                StartAttackEnemy();
            }
        }

        /// <summary>
        /// 技能Update
        /// </summary>
        public void SkillUpdate()
        {
            m_TimeSpend += Time.fixedDeltaTime;

            // The guards make Ready report once per charge: with cost 45 it fires on the first
            // tick past 45 s. While the icon waits for a click, neither branch runs and the timer
            // keeps growing.
            if (!m_IsSkillIconEnabled && !m_IsSkillActivating && m_TimeSpend > m_SkillCost)
            {
                EnableSkillIcon();
                m_OperatorManager.UpdateSkillState(Operator.Index, ManualActivateSkillState.Ready);
            }
            else if (m_IsSkillActivating && m_TimeSpend> m_SkillDuration)
            {
                m_IsSkillActivating = false;
                m_OperatorManager.SetSkillBarColor(Operator.OperatorInfo.StaticOperatorInfo.OperatorCode, Global.COLOR_SKILL_BAR_GREEN);
                m_TimeSpend = 0;
                DeactivateSkill();
                m_OperatorManager.UpdateSkillState(Operator.Index, ManualActivateSkillState.CoolingDown);
            }

            // While active, the bar drains as 1 - t/duration, so 5 of 20 gives 0.75. Otherwise it
            // fills as t/cost capped at 1, because the timer keeps running while the icon waits.
            float ratio = 0; // 技能指示条长度
            if (m_IsSkillActivating)
            {
                ratio = 1 - m_TimeSpend / m_SkillDuration;
            } else
            {
                ratio = m_TimeSpend / m_SkillCost > 1 ? 1 : m_TimeSpend / m_SkillCost;
            }
            m_OperatorManager.SetSkillSliderVal(Operator.OperatorInfo.StaticOperatorInfo.OperatorCode, ratio);
        }

        /// <summary>
        /// 点击技能标志后开始持续技能
        /// </summary>
        public void OnSkillIconClick()
        {
            if (m_IsSkillIconEnabled)
            {
                m_IsSkillActivating = true;
                m_OperatorManager.SetSkillBarColor(Operator.OperatorInfo.StaticOperatorInfo.OperatorCode, Global.COLOR_SKILL_BAR_ORANGE);
                // Resetting before ActivateSkill makes the same timer measure the duration.
                // DisableSkillIcon drops the operator from the activatable list, so a second click
                // is ignored.
                m_TimeSpend = 0;
                ActivateSkill();
                DisableSkillIcon();
                m_OperatorManager.UpdateSkillState(Operator.Index, ManualActivateSkillState.Activated);
            }
        }

        /// <summary>
        /// 给相应的属性加成
        /// </summary>
        public override void Start()
        {
            base.Start();

            // 二阶特性：初始攻击速度加成
            if (Operator.Elite == 1)
            {
                if (Operator.Level == 55)
                {
                    m_AttackSpeedModifier += 8;
                }
                else
                {
                    m_AttackSpeedModifier += 4;
                }
            }

            // Requires a child named SkillIcon with a SpriteRenderer; both icon methods use this
            // reference.
            m_SkillIconSpriteRenderer = transform.Find("SkillIcon").GetComponent<SpriteRenderer>();
        }
        public override void FixedUpdate()
        {
            // 继承父类里的Update
            base.FixedUpdate();

            if (IsDropped)
            {
                SkillUpdate();
            }
        }

        [Title("技能参数")]
        [BoxGroup("技能参数"), LabelText("技能冷却"), PropertyRange(1, 60), PropertyOrder(1)]
        private float m_SkillCost = 45;
        [BoxGroup("技能参数"), LabelText("技能持续时间"), PropertyRange(1, 60), PropertyOrder(2)]
        private float m_SkillDuration = 20;

    }
}
