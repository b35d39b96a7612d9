/*
 * Lets a melee attacker heal itself by 30% of max HP when its ready icon is clicked. After the
 * operator is dropped, FixedUpdate drives SkillUpdate, which grows m_TimeSpend toward m_SkillCost
 * and marks the skill Ready once the cost is passed. OnSkillIconClick heals, resets the timer and
 * returns to CoolingDown. The icon methods keep m_IsSkillIconEnabled, the icon colour and the
 * manager's activatable list together.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace OperatorComponents
{
    /// <summary>
    /// Cardigan效果挂载
    /// <para></para>
    /// <para>继承于近卫，触发有延迟，自动获得费用</para>
    /// </summary>
    public class CardiganComponent : MeleeAttacker, IManualActivateSkill, IOneShotSkill, IAutoGainSkillPoint
    {
        /// <summary>
        /// The timer starts at 5 instead of 0, giving a head start. With cost 23, the first charge
        /// completes after about 18 s and later ones after 23 s.
        /// </summary>
        [BoxGroup("技能参数"), LabelText("技能延时"), PropertyRange(1, 60), PropertyOrder(1)]
        private float m_TimeSpend = 5;    // 计时
        [BoxGroup("技能参数"), LabelText("技能费用"), PropertyRange(1, 60), PropertyOrder(2)]
        private float m_SkillCost = 23;     // 技能费用

        private bool m_IsSkillIconEnabled;                      // 技能标志是否ready
        private SpriteRenderer m_SkillIconSpriteRenderer;       // 标志渲染器

        public float TimeSpend { get => m_TimeSpend; set => m_TimeSpend = value; }
        public float SkillCost { get => m_SkillCost; set => m_SkillCost = value; }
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

        /// <summary>
        /// 技能Update
        /// </summary>
        public void SkillUpdate()
        {
            m_TimeSpend += Time.fixedDeltaTime;

            // No enabled guard applies here, so every tick past the cost calls EnableSkillIcon and
            // reports Ready until the click resets the timer. The Contains check keeps the list
            // entry single.
            if (m_TimeSpend > m_SkillCost)
            {
                EnableSkillIcon();
                m_OperatorManager.UpdateSkillState(Operator.Index, ManualActivateSkillState.Ready);
            }
            else
            {
                // This branch runs only while t is at most the cost, so the ratio stays between 0
                // and 1; for example, 11.5 of 23 gives 0.5. The bar is not updated while Ready.
                float ratio = m_TimeSpend / m_SkillCost > 1 ? 1 : m_TimeSpend / m_SkillCost;
                m_OperatorManager.SetSkillSliderVal(Operator.OperatorInfo.StaticOperatorInfo.OperatorCode, ratio);
            }
        }

        /// <summary>
        /// 点击技能标志后回复生命并重新计时
        /// </summary>
        public void OnSkillIconClick()
        {
            if (m_IsSkillIconEnabled)
            {
                // Heals 30% of the current max HP, for example 600 when max HP is 2000.
                Recover(Operator.GetMaxHp() * 0.30f);
                m_TimeSpend = 0;
                DisableSkillIcon();
                m_OperatorManager.UpdateSkillState(Operator.Index, ManualActivateSkillState.CoolingDown);
            }
        }

        /// <summary>
        /// 给相应的属性加成
        /// </summary>
        public override void Start()
        {
            base.Start();

            // 二阶特性：初始最大hp加成
            if (Operator.Elite == 1)
            {
                // Elite 1 passes 1.12 to SetMaxHp at level 55 and 1.06 at other levels.
                if (Operator.Level == 55)
                {
                    Operator.SetMaxHp(1.12f);
                }
                else
                {
                    Operator.SetMaxHp(1.06f);
                }
            }

            m_SkillIconSpriteRenderer = transform.Find("SkillIcon").GetComponent<SpriteRenderer>();
        }

        public override void FixedUpdate()
        {
            // 继承父类里的Update
            base.FixedUpdate();

            // Charging starts only once the operator is dropped.
            if (IsDropped)
            {
                SkillUpdate();
            }
        }
    }
}
