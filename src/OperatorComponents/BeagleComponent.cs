/*
 * Gives a melee attacker a manually triggered, timed defence buff that rewrites the operator's DEF
 * value directly. After the operator is dropped, each FixedUpdate calls SkillUpdate. SkillUpdate
 * advances one shared timer while charging toward m_SkillCost, then, once OnSkillIconClick starts
 * the buff, while it runs through m_SkillDuration. The icon methods keep the icon colour and the
 * manager's activatable list in step with m_IsSkillIconEnabled. DEF is restored from m_OriginalDef
 * rather than by dividing, so ActivateSkill must run before each DeactivateSkill.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace OperatorComponents
{
    /// <summary>
    /// 比格尔效果挂载
    /// <para></para>
    /// <para>继承于近卫，涉及到加防</para>
    /// </summary>
    public class BeagleComponent : MeleeAttacker, IManualActivateSkill, IContinuousSkill, IAutoGainSkillPoint
    {
        private float m_TimeSpend;                              // 计时
        private bool m_IsSkillActivating;                       // 技能正在加成中
        private bool m_IsSkillIconEnabled;                      // 技能标志是否ready
        private SpriteRenderer m_SkillIconSpriteRenderer;       // 标志渲染器
        /// <summary>
        /// Holds the DEF captured at activation, which already includes any Start bonus.
        /// DeactivateSkill can then restore an exact integer instead of dividing a rounded one.
        /// </summary>
        private int m_OriginalDef; // 避免二阶生成误差，在这边存一个原值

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

            // Contains keeps the index unique in the manager's list if the icon is enabled again.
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
            m_OriginalDef = Operator.OperatorInfo.VarOperatorInfo.DEF;
            // Applies a rounded 30% raise to the captured value: a DEF of 201 becomes 261, since
            // 201 × 1.3 = 261.3.
            Operator.OperatorInfo.VarOperatorInfo.DEF = Mathf.RoundToInt(m_OriginalDef * 1.3f);
        }

        public void DeactivateSkill()
        {
            // Writing back the saved value undoes the buff exactly, whatever rounding
            // ActivateSkill applied.
            Operator.OperatorInfo.VarOperatorInfo.DEF = m_OriginalDef;
        }

        /// <summary>
        /// 技能Update
        /// </summary>
        public void SkillUpdate()
        {
            m_TimeSpend += Time.fixedDeltaTime;

            // The charge completes only while the icon is off and no buff runs, so Ready is sent
            // once. With cost 45 that is the first tick past 45 s, and the timer then keeps
            // running until the click.
            if (!m_IsSkillIconEnabled && !m_IsSkillActivating && m_TimeSpend > m_SkillCost)
            {
                EnableSkillIcon();
                m_OperatorManager.UpdateSkillState(Operator.Index, ManualActivateSkillState.Ready);
            }
            else if (m_IsSkillActivating && m_TimeSpend > m_SkillDuration)
            {
                // After 30 s of buff, the timer resets so the next charge starts from zero. DEF is
                // restored before CoolingDown is reported.
                m_IsSkillActivating = false;
                m_OperatorManager.SetSkillBarColor(Operator.OperatorInfo.StaticOperatorInfo.OperatorCode, Global.COLOR_SKILL_BAR_GREEN);
                m_TimeSpend = 0;
                DeactivateSkill();
                m_OperatorManager.UpdateSkillState(Operator.Index, ManualActivateSkillState.CoolingDown);
            }

            // While active, the ratio is 1 - t/duration, so 15 of 30 gives 0.5. While charging, it
            // is t/cost capped at 1, since t can exceed the cost while waiting for a click.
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
        /// 点击技能标志后开始持续技能
        /// </summary>
        public void OnSkillIconClick()
        {
            if (m_IsSkillIconEnabled)
            {
                m_IsSkillActivating = true;
                m_OperatorManager.SetSkillBarColor(Operator.OperatorInfo.StaticOperatorInfo.OperatorCode, Global.COLOR_SKILL_BAR_ORANGE);
                // The timer resets first so it measures the buff from the click. A click while the
                // icon is off does nothing.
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

            // 二阶特性：初始防御力加成
            if (Operator.Elite == 1)
            {
                // Elite 1 raises DEF by a rounded 10% at level 55 or 5% at other levels, so a DEF
                // of 400 becomes 440 or 420. Other elite values leave DEF unchanged.
                m_OriginalDef = Operator.OperatorInfo.VarOperatorInfo.DEF;
                if (Operator.Level == 55)
                {
                    Operator.OperatorInfo.VarOperatorInfo.DEF = Mathf.RoundToInt(m_OriginalDef * 1.1f);
                }
                else
                {
                    Operator.OperatorInfo.VarOperatorInfo.DEF = Mathf.RoundToInt(m_OriginalDef * 1.05f);
                }
            }

            // Needs a child named SkillIcon carrying a SpriteRenderer.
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
        private float m_SkillDuration = 30;
    }
}
