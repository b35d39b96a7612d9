/*
 * A ground enemy that can be blocked and shoots operators from range. Each Update it measures the
 * flat distance to every dropped operator. When it is ready, it aims at the nearest operator
 * inside the attack range, or at its blocker if it is blocked. A shot runs as a timed series of
 * Invokes that sets IsAttacking, which moveCheck uses to halt movement until the shot ends.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RangedFloorEnemy : EnemyComponent, IBlockableEnemy, IRangedEnemy
{
    private bool m_IsBlocked;
    private OperatorComponent m_BlockingOperator;
    /// <summary>
    /// Compared with a strict less-than against the nearest operator's distance.
    /// </summary>
    private float m_AttackRange = 1.75f;
    /// <summary>
    /// Keyed by operator and refreshed every frame from DroppedOperatorList.
    /// </summary>
    private Dictionary<OperatorComponent, float> m_OperatorDistanceDict = new Dictionary<OperatorComponent, float>();
    private float m_MinOperatorDistance;
    private OperatorComponent m_MinDistanceOperatorComponent;
    private OperatorComponent m_TargetOperatorComponent;
    private bool m_IsAttacking;
    /// <summary>
    /// Gates findTarget. It is cleared when a shot starts and set again one AttackInterval plus
    /// 0.25 s later.
    /// </summary>
    private bool m_IsReadyToAttack = true;


    public string targetName;
    public List<float> Test;
    public bool IsBlocked { get { return m_IsBlocked; } set { m_IsBlocked = value; } }
    public OperatorComponent BlockingOperator { get { return m_BlockingOperator; } set { m_BlockingOperator = value; } }
    public Dictionary<OperatorComponent, float> OperatorDistanceDict { get { return m_OperatorDistanceDict; } set { m_OperatorDistanceDict = value; } }
    public float MinOperatorDistance { get { return m_MinOperatorDistance; } set { m_MinOperatorDistance = value; } }
    public OperatorComponent MinDistanceOperatorComponent { get { return m_MinDistanceOperatorComponent; } set { m_MinDistanceOperatorComponent = value; } }
    public OperatorComponent TargetOperatorComponent { get { return m_TargetOperatorComponent; } set { m_TargetOperatorComponent = value; } }
    public float AttackRange { get { return m_AttackRange; } set { m_AttackRange = value; } }
    public bool IsAttacking { get { return m_IsAttacking; } set { m_IsAttacking = value; } }
    
    public void BlockCheck()
    {
        if (!m_IsBlocked)
        {
            m_BlockingOperator = m_OperatorManager.BlockCheck(m_CurrentIndex, this);
        }
        // The blocker is shot through findTarget, so no second, melee attack chain starts here.
        if (m_BlockingOperator != null)
        {
            m_IsBlocked = true;
        }
    }

    /// <summary>
    /// Cancels any AttackOperator chain and lets the next block change look for a new blocker.
    /// </summary>
    public void OnBlockingOperatorDie(IAttack operatorComponent)
    {
        CancelInvoke("AttackOperator");
        m_IsBlocked = false;
        m_AttackOperatorList.Remove(operatorComponent);
    }

    public float DoAttackOperator()
    {
        // A target that left the map after the shot was aimed is no longer in the distance list.
        if (!m_OperatorDistanceDict.ContainsKey(m_TargetOperatorComponent)) return -1;
        return m_TargetOperatorComponent.Damage(EnemyInfo.ATK, EnemyInfo.IsMagicAttack);
    }

    /// <summary>
    /// Repeats every AttackInterval while the target takes the hit without a negative result.
    /// </summary>
    public void AttackOperator()
    {
        if (DoAttackOperator() >= 0)
        {
            Invoke("AttackOperator", EnemyInfo.AttackInterval);
        } 
    }

    public void AttackDone()
    {
        m_IsAttacking = false;
        turnLineOff();
    }

    public void ReadyToAttack()
    {
        m_IsReadyToAttack = true;
    }

    /// <summary>
    /// With AttackInterval 2, damage lands at 0.25 s, movement resumes and the line hides at 0.5 s,
    /// and the next aim is possible at 2.25 s.
    /// </summary>
    public void RangedAttackOperator()
    {
        m_IsAttacking = true;
        m_IsReadyToAttack = false;
        Invoke("DoAttackOperator", 0.25f);
        Invoke("AttackDone", 0.5f);
        Invoke("ReadyToAttack", EnemyInfo.AttackInterval + 0.25f);
    }

    /// <summary>
    /// Picks the nearest operator and keeps the first one met on ties. An empty dictionary leaves
    /// the minimum at infinity, so nothing is fired.
    /// </summary>
    void findTarget()
    {
        m_MinOperatorDistance = float.PositiveInfinity;
        foreach (OperatorComponent operatorComponent in m_OperatorDistanceDict.Keys){
            if (m_OperatorDistanceDict[operatorComponent] < m_MinOperatorDistance)
            {
                m_MinOperatorDistance = m_OperatorDistanceDict[operatorComponent];
                m_MinDistanceOperatorComponent = operatorComponent;
            }
        }

        if(m_MinOperatorDistance < m_AttackRange)
        {
            // When blocked, the blocker is shot as soon as any operator is in range, even if the
            // blocker is not the nearest.
            if (m_IsBlocked)
            {
                targetName = m_BlockingOperator.Operator.OperatorInfo.StaticOperatorInfo.PrefabName;
                m_TargetOperatorComponent = m_BlockingOperator;
            }
            else
            {
                targetName = m_MinDistanceOperatorComponent.Operator.OperatorInfo.StaticOperatorInfo.PrefabName;
                m_TargetOperatorComponent = m_MinDistanceOperatorComponent;
            }
            turnLineOn();
            RangedAttackOperator();
        }
        else
        {
            turnLineOff();
        }
    }

    void calculateDistance()
    {
        List<OperatorComponent> operatorComponents = new List<OperatorComponent>(m_OperatorManager.DroppedOperatorList); //컬렉션 변경으로 인한 예외처리
        foreach (OperatorComponent operatorComponent in operatorComponents)
        {
            Vector3 operPos = operatorComponent.transform.position;
            operPos.y = EnemyInfo.Y; //공중유닛과 지상까지의 XZ 면적거리
            float curDistance = Vector3.Distance(transform.position, operPos);
            if (m_OperatorDistanceDict.Keys.Contains(operatorComponent))
            {
                m_OperatorDistanceDict[operatorComponent] = curDistance;
            }
            else
            {
                m_OperatorDistanceDict.Add(operatorComponent, curDistance);
            }
        }
        if(m_IsReadyToAttack)
        {
            findTarget();
        }
        
    }

    void turnLineOn()
    {
        LineRenderer.enabled = true;
        LineRenderer.positionCount = 2;
        LineRenderer.SetPosition(0, transform.position);
        LineRenderer.SetPosition(1, m_TargetOperatorComponent.transform.position);
        LineRenderer.startColor = Color.red;
        LineRenderer.endColor = Color.red;
    }

    void turnLineOff()
    {
        if (LineRenderer.enabled)
        {
            LineRenderer.enabled = false;
            LineRenderer.SetPosition(1, transform.position);
        } 
    }



    protected override void onBlockIndexChange()
    {
        base.onBlockIndexChange();
        BlockCheck();
    }

    /// <summary>
    /// Unlike the base Update, this handles distances and a possible shot before block changes. A
    /// shot started here sets IsAttacking before moveCheck runs in the same frame.
    /// </summary>
    protected override void Update()
    {
        if (m_CurrentHP == 0f) return; // removed by Death or DeathByReset earlier in this frame
        m_CurrentIndex = m_Map.GetBlockIndex(transform.position);
        transform.forward = Camera.main.transform.forward;
        m_GameUIManager.UpdateHpBarPosition(gameObject.GetInstanceID(), transform.position);
        calculateDistance();
        Test = m_OperatorDistanceDict.Values.ToList();
        if (m_PreIndex != m_CurrentIndex)
        {
            onBlockIndexChange();
        }
        moveCheck();
    }


}
