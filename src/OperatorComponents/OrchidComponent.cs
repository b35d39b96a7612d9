/*
 * Gives a ranged attacker a slowing attack and a manually triggered, timed buff to attack and
 * attack speed. Its own DoAttackEnemy damages the target, slows it on a non-negative result and
 * reschedules itself. The delay is shortened by m_AttackSpeedModifier. After the operator is
 * dropped, FixedUpdate calls SkillUpdate, whose single timer charges toward m_SkillCost and, after
 * OnSkillIconClick, times the buff against m_SkillDuration. ActivateSkill and DeactivateSkill
 * change both modifiers and must stay paired.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace OperatorComponents
{
    /// <summary>
    /// Orchid效果挂载
    /// <para></para>
    /// <para>继承于狙击，有持续技能，需要手动开启，自动获得技力</para>
    /// </summary>
    public class OrchidComponent : RangedAttacker, IManualActivateSkill, IContinuousSkill, IAutoGainSkillPoint
    {
        /// <summary>
        /// Reused for both charge time and buff time; it resets to 0 at each phase change.
        /// </summary>
        private float m_TimeSpend;                          // 计时
        private bool m_IsSkillActivating;                   // 技能正在加成中
        private bool m_IsSkillIconEnabled;                  // 技能标志是否ready
        private SpriteRenderer m_SkillIconSpriteRenderer;   // 标志渲染器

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

            // The index is added only when absent, so it appears once.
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
            // Attack scales by 1.15 and speed rises by 15 points. DeactivateSkill divides and
            // subtracts the same amounts, restoring both.
            m_AttackModifier *= 1.15f;
            m_AttackSpeedModifier += 15;
        }

        public void DeactivateSkill()
        {
            m_AttackModifier /= 1.15f;
            m_AttackSpeedModifier -= 15;
        }

        /// <summary>
        /// 技能Update
        /// </summary>
        public void SkillUpdate()
        {
            m_TimeSpend += Time.fixedDeltaTime;

            // Ready is sent once, on the first tick past 50 s with the defaults. After that the
            // guards skip both branches and the timer keeps running until the click.
            if (!m_IsSkillIconEnabled && !m_IsSkillActivating && m_TimeSpend > m_SkillCost)
            {
                EnableSkillIcon();
                m_OperatorManager.UpdateSkillState(Operator.Index, ManualActivateSkillState.Ready);
            }
            else if (m_IsSkillActivating && m_TimeSpend > m_SkillDuration)
            {
                // When the buff ends after 25 s, the timer resets and both modifiers are restored.
                m_IsSkillActivating = false;
                m_OperatorManager.SetSkillBarColor(Operator.OperatorInfo.StaticOperatorInfo.OperatorCode, Global.COLOR_SKILL_BAR_GREEN);
                m_TimeSpend = 0;
                DeactivateSkill();
                m_OperatorManager.UpdateSkillState(Operator.Index, ManualActivateSkillState.CoolingDown);
            }

            // While active, the ratio is 1 - t/duration, so 12.5 of 25 gives 0.5. While idle, it
            // is t/cost capped at 1, as t exceeds the cost while the icon waits.
            float ratio = 0; // 技能指示条长度
            if (m_IsSkillActivating)
            {
                ratio = 1 - m_TimeSpend / m_SkillDuration;
            }
            else
            {
                ratio = m_TimeSpend / m_SkillCost > 1 ? 1 : m_TimeSpend / m_SkillCost;
            }
            m_OperatorManager.SetSkillSliderVal(Operator.OperatorInfo.StaticOperatorInfo.OperatorCode, ratio);
        }

        /// <summary>
        /// 减速效果
        /// </summary>
        public override void DoAttackEnemy()
        {
            m_OperatorManager.AddReward(Global.REWARD_DAMAGE_ENEMY);
            // Only a non-negative OnDamage result applies the slow and schedules the next attack;
            // a negative result ends the loop.
            if (m_TargetEnemy.OnDamage(Operator.OperatorInfo.VarOperatorInfo.ATK, m_AttackModifier,
                    Operator.OperatorInfo.StaticOperatorInfo.IsMagicAttack) >= 0)
            {
                // 减速80%，持续0.8s
                m_TargetEnemy.OnSlowDown(0.80f, 0.8f);
                // The attack speed modifier is clamped to 10 to 600 and divided by 100, and the
                // base interval is divided by the result. A higher modifier therefore means a
                // shorter delay between attacks.
                float interval = Operator.OperatorInfo.StaticOperatorInfo.AttackInterval / (Mathf.Clamp(m_AttackSpeedModifier, 10, 600) / 100);
                Invoke(nameof(DoAttackEnemy), interval);
            }

        }
        /// <summary>
        /// 此干员的技能点击后为持续时间，但持续结束后不会再自动开启（设计如此），因此监测点击
        /// </summary>
        public void OnSkillIconClick()
        {
            if (m_IsSkillIconEnabled)
            {
                m_IsSkillActivating = true;
                m_OperatorManager.SetSkillBarColor(Operator.OperatorInfo.StaticOperatorInfo.OperatorCode, Global.COLOR_SKILL_BAR_ORANGE);
                // Restarted so the timer measures the buff from the click.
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
                // Elite 1 adds 9 attack speed at level 55 and 5 at other levels.
                if (Operator.Level == 55)
                {
                    m_AttackSpeedModifier += 9;
                }
                else
                {
                    m_AttackSpeedModifier += 5;
                }
            }

            // Requires a child named SkillIcon with a SpriteRenderer.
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
        private float m_SkillCost = 50;
        [BoxGroup("技能参数"), LabelText("技能费用"), PropertyRange(1, 60), PropertyOrder(2)]
        private float m_SkillDuration = 25;
    }
}
