/*
 * Adds a manually triggered, timed attack-modifier buff to a healer. Once the operator is dropped,
 * FixedUpdate calls SkillUpdate, where one timer charges toward m_SkillCost. After
 * OnSkillIconClick, the same timer measures the buff against m_SkillDuration and then resets for
 * the next charge. EnableSkillIcon and DisableSkillIcon keep the icon colour and the manager's
 * activatable list matched to m_IsSkillIconEnabled. ActivateSkill and DeactivateSkill are paired
 * so the modifier returns to its earlier value.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace OperatorComponents
{
    /// <summary>
    /// 芙蓉效果挂载
    /// <para></para>
    /// <para>继承于治疗师，有手动触发和持续时间的技能，自动获得费用</para>
    /// </summary>
    public class HibiscusComponent : Healer, IManualActivateSkill, IContinuousSkill, IAutoGainSkillPoint
    {
        /// <summary>
        /// Shared by both phases and reset to 0 at each change, so its meaning depends on
        /// m_IsSkillActivating.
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

            // The index is added only if absent, so it is never listed twice.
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
            // The buff is multiplicative so the matching division undoes it: a modifier of 1.04
            // becomes 1.352 and returns to 1.04.
            m_AttackModifier *= 1.3f;
        }

        public void DeactivateSkill()
        {
            m_AttackModifier /= 1.3f;
        }

        /// <summary>
        /// 技能Update
        /// </summary>
        public void SkillUpdate()
        {
            m_TimeSpend += Time.fixedDeltaTime;

            // Ready fires once per charge, on the first tick past 35 s with the defaults. The
            // enabled guard stops repeats while the timer keeps running until the click.
            if (!m_IsSkillIconEnabled && !m_IsSkillActivating && m_TimeSpend > m_SkillCost)
            {
                EnableSkillIcon();
                m_OperatorManager.UpdateSkillState(Operator.Index, ManualActivateSkillState.Ready);
            }
            else if (m_IsSkillActivating && m_TimeSpend > m_SkillDuration)
            {
                // When the buff ends, the timer resets so the cooldown counts from 0. The modifier
                // is restored, then CoolingDown is reported.
                m_IsSkillActivating = false;
                m_OperatorManager.SetSkillBarColor(Operator.OperatorInfo.StaticOperatorInfo.OperatorCode, Global.COLOR_SKILL_BAR_GREEN);
                m_TimeSpend = 0;
                DeactivateSkill();
                m_OperatorManager.UpdateSkillState(Operator.Index, ManualActivateSkillState.CoolingDown);
            }

            // While active, the bar drains as 1 - t/duration, so 10 of 20 gives 0.5. While idle,
            // it is t/cost capped at 1, since t passes the cost while the icon waits.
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
        /// 此干员的技能点击后为持续时间，但持续结束后不会再自动开启（设计如此），因此监测点击
        /// </summary>
        public void OnSkillIconClick()
        {
            if (m_IsSkillIconEnabled)
            {
                m_IsSkillActivating = true;
                m_OperatorManager.SetSkillBarColor(Operator.OperatorInfo.StaticOperatorInfo.OperatorCode, Global.COLOR_SKILL_BAR_ORANGE);
                // The timer restarts here to time the buff. DisableSkillIcon then removes the
                // operator from the activatable list.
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

            // 二阶特性：初始攻击力加成
            if (Operator.Elite == 1)
            {
                // Elite 1 scales the attack modifier by 1.08 at level 55 and by 1.04 at other
                // levels.
                if (Operator.Level == 55)
                {
                    m_AttackModifier *= 1.08f;
                }
                else
                {
                    m_AttackModifier *= 1.04f;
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
        private float m_SkillCost = 35;
        [BoxGroup("技能参数"), LabelText("技能费用"), PropertyRange(1, 60), PropertyOrder(2)]
        private float m_SkillDuration = 20;
    }
}
