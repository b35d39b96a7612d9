/*
 * Base behaviour for a deployed operator, shared by attackers and healers. It holds the Operator
 * model and draws a target line with its LineRenderer. It relays damage, healing and direction
 * choices to the OperatorManager and keeps the list of healers that can reach it. Init must run
 * before Start, since Start reads the operator's static info. Subclasses drive targeting through
 * the protected target and modifier fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OperatorComponent : MonoBehaviour
{
    public Operator Operator { get; set; }
    /// <summary>
    /// Guards the death branch of Damage, so OperatorOut and the death reward happen once even if
    /// hits keep arriving.
    /// </summary>
    private bool m_IsDead = false;
    protected OperatorManager m_OperatorManager;
    protected EnemyComponent m_TargetEnemy;
    protected OperatorComponent m_TargetOperator;
    protected LineRenderer m_LineRenderer;
    public float ALiveTime = 0.0f;
    public bool IsDropped { get; set; }
    public int DroppedOperatorListIndex { get; set; }

    public List<IHeal> HealerOperatorList { get; set; } = new List<IHeal>();
    /// <summary>
    /// Multiplies ATK for both attacks and heals; 1 leaves ATK unchanged.
    /// </summary>
    protected float m_AttackModifier = 1;
    /// <summary>
    /// Attack speed as a percentage, with 100 as normal; subclasses clamp it to 10..600 when they
    /// schedule the next action.
    /// </summary>
    protected float m_AttackSpeedModifier = 100;

    #region effect
    public void SelectToward(Toward toward)
    {
        Operator.Toward = toward;
        m_OperatorManager.OnOperatorSelectToward(Operator.Index, toward, Operator.AttackAreaInfo);
    }
    public void CancelSelectToward(Toward toward)
    {
        m_OperatorManager.OnOperatorCancelSelectToward(Operator.Index, toward, Operator.AttackAreaInfo);
    }

    protected void TurnEnemyLineOn()
    {
        if (m_TargetEnemy != null)
        {
            // Point 0 is set once in Start on the operator; only the far end moves to the target.
            m_LineRenderer.SetPosition(1, m_TargetEnemy.transform.position);
            m_LineRenderer.enabled = true;
        }
    }

    protected void TurnOperatorLineOn()
    {
        if (m_TargetOperator != null)
        {
            m_LineRenderer.SetPosition(1, m_TargetOperator.transform.position);
            m_LineRenderer.enabled = true;
        }
    }

    //治疗
    public void AddHealerOperator(IHeal healer)
    {
        HealerOperatorList.Add(healer);
    }
    public void RemoveHealerOperator(IHeal healer)
    {
        HealerOperatorList.Remove(healer);
    }
    public void NeedHealCheck()
    {
        // Only hurt operators are offered to healers, and each healer ignores duplicates.
        if (Operator.IsNeedHeal())
        {
            foreach (var healer in HealerOperatorList)
            {
                healer.AddOperatorNeedHeal(this);
            }
        }
    }
    public bool Recover(float heal)
    {
        float hpRatio = Operator.OnRecover(heal);
        // A ratio of exactly 1 means full HP: every healer drops this operator, and the manager is
        // told the heal reached max HP.
        if (hpRatio == 1)
        {
            m_OperatorManager.OnRecover(Operator.OperatorInfo.StaticOperatorInfo.OperatorCode, hpRatio);
            foreach (var healer in HealerOperatorList)
            {
                healer.RemoveOperatorNeedHeal(this);
            }
            m_OperatorManager.UpdateInfoWhenRecover(Operator.Index, heal, true, Operator.GetMaxHp());
            return true;
        }
        m_OperatorManager.OnRecover(Operator.OperatorInfo.StaticOperatorInfo.OperatorCode, hpRatio);
        m_OperatorManager.UpdateInfoWhenRecover(Operator.Index, heal, false, 0f);
        return false;
    }


    #endregion

    public void Init(OperatorManager operatorManager, int operatorCardIndex, OperatorInfo operatorInfo, int elite, int level, string index)
    {
        m_OperatorManager = operatorManager;
        Operator = new Operator();
        Operator.InitByOperatorComponent(operatorInfo, elite, level, index, operatorCardIndex);

    }

    #region MonoBehaviour生命周期
    private void Awake()
    {
        m_LineRenderer = GetComponent<LineRenderer>();
    }

    public virtual void Start()
    {
        m_LineRenderer.enabled = false;
        //使用内建shader
        m_LineRenderer.material = new Material(Shader.Find("Legacy Shaders/Particles/Additive"));

        // Healer lines are green and all others red; both ends start on the operator, so nothing
        // is visible until a target is set.
        if (Operator.OperatorInfo.StaticOperatorInfo.IsHealer)
        {
            m_LineRenderer.startColor = Color.green;
            m_LineRenderer.endColor = Color.green;
        }
        else
        {
            m_LineRenderer.startColor = Color.red;
            m_LineRenderer.endColor = Color.red;
        }
        m_LineRenderer.startWidth = 0.05f;
        m_LineRenderer.endWidth = 0.05f;
        m_LineRenderer.SetPosition(0, transform.position);
        m_LineRenderer.SetPosition(1, transform.position);
    }

    private void Update()
    {
        // Keeps the object facing the same way as the main camera. The line end follows a moving
        // enemy each frame, while a heal target's position is set only when healing starts.
        transform.forward = Camera.main.transform.forward;
        if (m_LineRenderer.enabled && m_TargetEnemy != null)
        {
            m_LineRenderer.SetPosition(1, m_TargetEnemy.transform.position);
        }
    }

    public virtual void FixedUpdate()
    {
        ALiveTime += Time.fixedDeltaTime;
    }
    #endregion

    public void OnPointerClick()
    {
        m_OperatorManager.OnOperatorClick(this);
    }

    /// <summary>
    /// 自身受到伤害
    /// </summary>
    /// <param name="enemyATK"></param>
    /// <returns>伤害计算,阵亡时返回-1，否则返回实际伤害</returns>
    public float Damage(float enemyATK, bool isMagicAttack)
    {
        (float hpRatio, float damageTaken) = Operator.OnDamage(enemyATK, isMagicAttack);
        // A negative result from OnDamage means the unit died; otherwise it gives the HP fraction
        // left and the damage actually taken.
        if (hpRatio >= 0)
        {
            // Hurt but alive: the new ratio is reported, this operator is offered to every healer
            // in range, and the damage actually taken is returned.
            m_OperatorManager.OnDamage(Operator.OperatorInfo.StaticOperatorInfo.OperatorCode, hpRatio);
            //扣血后加入血检查列表
            foreach (var healer in HealerOperatorList)
            {
                healer.AddOperatorNeedHeal(this);
            }
            m_OperatorManager.UpdateInfoWhenDamage(Operator.Index, damageTaken, false);
            return damageTaken;
        }
        else
        {
            if (!m_IsDead)
            {
                m_IsDead = true;
                // Death hands this operator to the manager's OperatorOut and records the death
                // reward, both only once.
                m_OperatorManager.OperatorOut(this);
                m_OperatorManager.AddReward(Global.REWARD_OPERATOR_DIE);
                m_OperatorManager.UpdateInfoWhenDamage(Operator.Index, damageTaken, true);
            }
            return -1;
        }
    }

    /// <summary>
    /// 被击杀死亡
    /// </summary>
    public virtual void OnOperatorOut()
    {
        // Every healer drops this operator so none keeps healing it after it leaves.
        foreach (var healer in HealerOperatorList)
        {
            healer.RemoveOperatorNeedHeal(this);
        }
    }



    public void AddAliveReward()
    {
        // The first alive reward comes after 1 s, then DoAddAliveReward repeats every 0.5 s until
        // CancelAliveReward.
        Invoke("DoAddAliveReward", 1.0f);
    }

    public void CancelAliveReward()
    {
        CancelInvoke("DoAddAliveReward");
    }

    private void DoAddAliveReward()
    {
        m_OperatorManager.AddReward(Global.REWARD_ALIVE);
        Invoke("DoAddAliveReward", 0.5f);
    }
}
