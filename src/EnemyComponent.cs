/*
 * Drives one enemy from spawn to death. Init wires the managers and builds world positions for the
 * route, Start reads stats and the components on the same object, and each Update finds the map
 * block under the enemy, keeps the map's per-block enemy totals in step and moves it toward the
 * current waypoint. Operators hit it through OnDamage, which either lowers HP and the block's HP
 * total or ends in Death. Slows, dazes and waypoint stay times are timed with Invoke, and the daze
 * and stay timers check each other so neither clears a stop the other still needs.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyComponent : MonoBehaviour
{
    protected string m_CurrentIndex;
    protected Map m_Map;
    /// <summary>
    /// Start sets m_CurrentIndex but leaves this empty, so the first Update always calls
    /// onBlockIndexChange, which then has no previous block to leave.
    /// </summary>
    protected string m_PreIndex = "";
    protected List<IAttack> m_AttackOperatorList = new List<IAttack>();
    protected GameUIManager m_GameUIManager;
    protected EnemyManager m_EnemyManager;
    protected OperatorManager m_OperatorManager;
    /// <summary>
    /// Death notifies the wave manager only when this is 1.
    /// </summary>
    public int LastOne { get; set; }
    public LineRenderer LineRenderer { get; set; }
    public EnemyInfo EnemyInfo { get; set; }
    public OperatorComponent UnderAttackingOperator { get; set; }
    public IBlockableEnemy IBlockableEnemy { get; set; }
    public bool IsDrone { get; set; }
    private bool m_IsBlockable;
    /// <summary>
    /// Starts at 1, so the first waypoint walked to is the route's second entry.
    /// </summary>
    private int m_RouteIndex = 1;
    /// <summary>
    /// Move speed is EnemyInfo.Speed times this: Speed 2 gives 1.2 units per second.
    /// </summary>
    private float m_SpeedScale = 0.6f;
    private IRangedEnemy m_IRangedEnemy;
    private GameManager m_GameManager;
    private WaveManager m_WaveManager;
    private AttackManager m_AttackManager;
    /// <summary>
    /// Distance to the current waypoint, refreshed only while the enemy stands in that waypoint's
    /// block, so elsewhere it keeps its last value.
    /// </summary>
    private float m_Distance;
    private Route m_Route;
    public string CurrentIndex { get { return m_CurrentIndex; } set { m_CurrentIndex = value; } }
    public string PreIndex { get { return m_PreIndex; } set { m_PreIndex = value; }  }
    public Map Map { get { return m_Map; } set { m_Map = value; } }
    private bool m_IsArrive = false;
    /// <summary>
    /// True while dazed or waiting at a waypoint; it halts motion and arrival handling in move.
    /// </summary>
    private bool m_IsStop = false;
    private bool m_IsGoal = false;
    protected float m_CurrentHP;
    private float m_TotalHP;
    private float m_Speed;
    private SpriteRenderer m_SpriteRenderer;
    /// <summary>
    /// Must run before Start, which reads m_GameUIManager, m_Map and EnemyInfo set here. Appends
    /// one world position per block index of the route to its PositionList, raised to this enemy's
    /// height Y.
    /// </summary>
    public void Init(Route route, EnemyInfo enemyInfo, GameManager gameManager, int lastOne)
    {
        EnemyInfo = enemyInfo;
        m_GameManager = gameManager;
        m_GameUIManager = gameManager.GameUIManager;
        m_EnemyManager = gameManager.EnemyManager;
        m_WaveManager = gameManager.WaveManager;
        m_OperatorManager = gameManager.OperatorManager;
        LastOne = lastOne;
        m_Map = gameManager.MapManager.Map;
        m_AttackManager = gameManager.AttackManager;
        m_Speed = enemyInfo.Speed * m_SpeedScale;
        foreach (string blockIndex in route.BlockIndexList)
        {
            Vector3 position = m_Map.BlockIndexToBlockMap[blockIndex].Position;
            position.y = enemyInfo.Y;
            route.PositionList.Add(position);
        }
        m_Route = route;
    }

    public void AddAttackOperatorList(IAttack operatorComponent)
    {
        m_AttackOperatorList.Add(operatorComponent);
    }

    public void RemoveAttackOperatorList(IAttack operatorComponent)
    {
        m_AttackOperatorList.Remove(operatorComponent);
    }

    public void UnderAttackCheck()
    {
        m_AttackManager.UnderAttackCheck(m_CurrentIndex, this, m_AttackOperatorList);
    }

    /// <summary>
    /// Undoes updateObsInfoWhenEnter for one block. It subtracts the current HP, which equals what
    /// was added on entry minus every amount already taken off by updateObsInfoWhenDamage, so the
    /// block's HP total balances: entering at 100 adds 100, a 30 hit takes 30, and exit takes the
    /// remaining 70.
    /// </summary>
    void updateObsInfoWhenExit(string index)
    {
        var (r, c) = m_Map.GetRowCol(index);
        m_Map.EnemyDef.Decrease(r, c, EnemyInfo.DEF);
        m_Map.EnemyMagicDef.Decrease(r, c, EnemyInfo.MagicDEF);
        m_Map.EnemyHp.Decrease(r, c, m_CurrentHP);
        if (IsDrone)
        {
            m_Map.AirEnemyCounts.Decrease(r, c, 1);
        }
        else
        {
            m_Map.FloorEnemyCounts.Decrease(r, c, 1);
        }
        // Any attack type other than LongDistance and Melee is counted as no-attack, here and on
        // entry.
        if (EnemyInfo.AttackType == EnemyAttackType.LongDistance)
        {
            m_Map.RangedEnemyCounts.Decrease(r, c, 1);
        }
        else if (EnemyInfo.AttackType == EnemyAttackType.Melee)
        {
            m_Map.MeleeEnemyCounts.Decrease(r, c, 1);
        }
        else
        {
            m_Map.NoAttackEnemyCounts.Decrease(r, c, 1);
        }
        if (EnemyInfo.IsMagicAttack)
        {
            m_Map.EnemyMagicDps.Decrease(r, c, EnemyInfo.DPS);
        }
        else
        {
            m_Map.EnemyPhysicalDps.Decrease(r, c, EnemyInfo.DPS);
        }
    }

    /// <summary>
    /// Adds this enemy to the block's totals: both defenses, current HP, one count each by air or
    /// floor and by attack type, and its DPS under magic or physical.
    /// </summary>
    void updateObsInfoWhenEnter(string index)
    {
        var (r, c) = m_Map.GetRowCol(index);
        m_Map.EnemyDef.Increase(r, c, EnemyInfo.DEF);
        m_Map.EnemyMagicDef.Increase(r, c, EnemyInfo.MagicDEF);
        m_Map.EnemyHp.Increase(r, c, m_CurrentHP);
        if (IsDrone)
        {
            m_Map.AirEnemyCounts.Increase(r, c, 1);
        }
        else
        {
            m_Map.FloorEnemyCounts.Increase(r, c, 1);
        }
        if (EnemyInfo.AttackType == EnemyAttackType.LongDistance)
        {
            m_Map.RangedEnemyCounts.Increase(r, c, 1);
        }
        else if (EnemyInfo.AttackType == EnemyAttackType.Melee)
        {
            m_Map.MeleeEnemyCounts.Increase(r, c, 1);
        }
        else
        {
            m_Map.NoAttackEnemyCounts.Increase(r, c, 1);
        }
        if (EnemyInfo.IsMagicAttack)
        {
            m_Map.EnemyMagicDps.Increase(r, c, EnemyInfo.DPS);
        }
        else
        {
            m_Map.EnemyPhysicalDps.Increase(r, c, EnemyInfo.DPS);
        }

    }

    public void updateObsInfoWhenDamage(float damageHp)
    {
        var (r, c) = m_Map.GetRowCol(m_CurrentIndex);
        m_Map.EnemyHp.Decrease(r, c, damageHp);
    }

    /// <summary>
    /// Returns the HP left, or -1 when the hit kills. Damage never drops below 5% of ATK times
    /// modifier: physical with ATK 100, modifier 1 and DEF 30 gives max(5, 70) = 70, with DEF 120
    /// gives 5; magic with MagicDEF 20 gives max(5, 100 × 0.8) = 80, and MagicDEF 100 or more gives
    /// 5. Negative defenses count as 0.
    /// </summary>
    public float OnDamage(float operatorATK, float attackModifier, bool isMagicAttack)
    {
        float damage;
        if (isMagicAttack)
        {
            damage = Mathf.Max(0.05f * operatorATK * attackModifier, 0.01f * operatorATK * attackModifier * Mathf.Max(0f, (100f - 1f * Mathf.Max(0f, EnemyInfo.MagicDEF))));
        }
        else
        {
            damage = Mathf.Max(0.05f * operatorATK * attackModifier, operatorATK * attackModifier - 1f*Mathf.Max(0f, EnemyInfo.DEF));
        }

        // A hit equal to the remaining HP kills. The block's HP total is not lowered on that path
        // because Death's exit update subtracts the whole current HP.
        if(m_CurrentHP > damage)
        {
            m_CurrentHP -= damage;
            m_GameUIManager.SetHpSliderVal(gameObject.GetInstanceID(), m_CurrentHP / m_TotalHP);
            updateObsInfoWhenDamage(damage);
            return m_CurrentHP;
        }
        else
        {
            m_OperatorManager.AddReward(Global.REWARD_KILL_ENEMY);
            Debug.LogFormat("MyLog-Episode-{0}-{1}", m_GameManager.EpisodeCount, Global.LOG_KILL_ENEMY);
            Death();
            return -1;
        }
    }

    /// <summary>
    /// Slows multiply (base 0.6, then two 50% slows give 0.15). Each recovery restores full speed,
    /// so the first one to expire ends every overlapping slow.
    /// </summary>
    public void OnSlowDown(float duration, float slowDownPercentage)
    {
        m_Speed *= (1f - slowDownPercentage);
        m_SpriteRenderer.color = Global.COLOR_SLOW_DOWN_BLUE;
        Invoke("recoverSpeed", duration);
    }

    /// <summary>
    /// Each overlapping daze schedules its own recovery, so the earliest one clears the stop,
    /// unless the enemy is still waiting out a stay time at a waypoint.
    /// </summary>
    public void OnDaze(float duration)
    {
        m_IsStop = true;
        Invoke("recoverDaze", duration);
    }

    void recoverDaze()
    {
        m_IsStop = IsInvoking("increaseRouteIndex");
    }

    /// <summary>
    /// The exit update runs while m_CurrentHP still holds the remaining HP, and only then is HP
    /// zeroed. The method then releases the blocker, the ranged-list entry, the pending melee hit
    /// and the line material before destroying the object.
    /// </summary>
    public void Death()
    {   
        updateObsInfoWhenExit(m_CurrentIndex);
        m_CurrentHP = 0f;
        m_EnemyManager.EnemyInGameList.Remove(this);
        m_Map.BlockIndexToEnemyComponentListMap[m_CurrentIndex].Remove(this);
        foreach (IAttack attackOperator in m_AttackOperatorList)
        {
            attackOperator.RemoveEnemiesInAttackArea(this);
        }
        if (m_IsBlockable && IBlockableEnemy.IsBlocked)
        {
            IBlockableEnemy.BlockingOperator.GetComponent<IBlock>().BlockingEnemyDie(this);
            m_EnemyManager.BlockCheck();
        }
        if (m_IRangedEnemy != null)
        {
            m_EnemyManager.RangedEnemyInGameList.Remove(m_IRangedEnemy);
        }
        CancelInvoke("AttackOperator");
        Destroy(LineRenderer.material);
        m_GameUIManager.RemoveHpBar(gameObject.GetInstanceID());
        m_GameUIManager.UpdateEnemiesCounter();
        if(LastOne == 1)
        {
            m_WaveManager.OnLastEnemyInWaveDeath();
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Same cleanup as Death, but it does not update the enemies counter or notify the wave
    /// manager.
    /// </summary>
    public void DeathByReset()
    {
        updateObsInfoWhenExit(m_CurrentIndex);
        m_CurrentHP = 0f;
        m_EnemyManager.EnemyInGameList.Remove(this);
        foreach (IAttack attackOperator in m_AttackOperatorList)
        {
            attackOperator.RemoveEnemiesInAttackArea(this);
        }
        if (m_IsBlockable && IBlockableEnemy.IsBlocked)
        {
            IBlockableEnemy.BlockingOperator.GetComponent<IBlock>().BlockingEnemyDie(this);
            m_EnemyManager.BlockCheck();
        }
        if (m_IRangedEnemy != null)
        {
            m_EnemyManager.RangedEnemyInGameList.Remove(m_IRangedEnemy);
        }
        CancelInvoke("AttackOperator");
        Destroy(LineRenderer.material);
        m_GameUIManager.RemoveHpBar(gameObject.GetInstanceID());
        Destroy(gameObject);
    }

    void recoverSpeed()
    {
        m_Speed = EnemyInfo.Speed * m_SpeedScale;
        m_SpriteRenderer.color = Global.COLOR_WHITE;
    }

    /// <summary>
    /// Advances while another waypoint remains: with Length 4 the index goes 1, 2, 3, and the call
    /// at 3 sets m_IsGoal instead. The stop stays on if a daze recovery is still pending.
    /// </summary>
    void increaseRouteIndex()
    {
        if(m_RouteIndex+1 < m_Route.Length)
        {
            m_RouteIndex += 1;
            m_IsStop = IsInvoking("recoverDaze");
            m_IsArrive = false;
        }
        else
        {
            m_IsGoal = true;
        }
    }

    /// <summary>
    /// Arrival needs the enemy inside the waypoint's block and within 0.1 units of its position,
    /// not stopped and not at the goal. It then either waits out the stay time under m_IsStop or
    /// advances at once.
    /// </summary>
    void move()
    {
        if(m_CurrentIndex == m_Route.BlockIndexList[m_RouteIndex])
        {
            m_Distance = Vector3.Distance(transform.position, m_Route.PositionList[m_RouteIndex]);
        }

        if (!m_IsStop) transform.position = Vector3.MoveTowards(transform.position, m_Route.PositionList[m_RouteIndex], m_Speed * Time.deltaTime);
        if(!m_IsGoal)
        {
            if (m_Distance < 0.1f && m_RouteIndex < m_Route.Length && !m_IsStop && m_CurrentIndex == m_Route.BlockIndexList[m_RouteIndex])
            {
                m_IsArrive = true;
            }
            if (m_IsArrive && !m_IsStop)
            {
                if (m_Route.StayTime[m_RouteIndex] != 0f)
                {
                    m_IsStop = true;
                    Invoke("increaseRouteIndex", m_Route.StayTime[m_RouteIndex]);
                }
                else
                {
                    increaseRouteIndex();
                }
            }
        }
        else
        {
            // At the goal this runs every frame, and Death follows on the first frame DamageMapHP
            // returns false.
            if (!m_GameManager.MapManager.DamageMapHP())
            {
                Death();
            }
        }

    }

    /// <summary>
    /// Movement pauses while a blocker holds the enemy or while a ranged enemy is mid-attack.
    /// </summary>
    protected void moveCheck()
    {
        if (m_IsBlockable)
        {
            if (!IBlockableEnemy.IsBlocked && (m_IRangedEnemy == null || !m_IRangedEnemy.IsAttacking))
            {
                move();
            }
        }
        else
        {
            if (m_IRangedEnemy == null || !m_IRangedEnemy.IsAttacking)
            {
                move();
            }
        }
    }




    /// <summary>
    /// Leaves the previous block's list and totals before joining the new block, so each enemy is
    /// counted in one block at a time.
    /// </summary>
    protected virtual void onBlockIndexChange()
    {
        UnderAttackCheck();
        if (m_PreIndex != "")
        {
            m_Map.BlockIndexToEnemyComponentListMap[m_PreIndex].Remove(this);
            updateObsInfoWhenExit(m_PreIndex);
        }
        m_Map.BlockIndexToEnemyComponentListMap[m_CurrentIndex].Add(this);
        updateObsInfoWhenEnter(m_CurrentIndex);
        m_PreIndex = m_CurrentIndex;
    }

    /// <summary>
    /// Drone, blockable and ranged roles come from the components on the same object, not from
    /// EnemyInfo; HP starts full.
    /// </summary>
    protected void Start()
    {
        m_GameUIManager.AddHpBar(gameObject.GetInstanceID());
        m_CurrentIndex = m_Map.GetBlockIndex(transform.position);
        LineRenderer = GetComponent<LineRenderer>();
        LineRenderer.enabled = false;
        LineRenderer.material = new Material(Shader.Find("Legacy Shaders/Particles/Additive"));
        LineRenderer.startColor = Color.cyan;
        LineRenderer.endColor = Color.cyan;
        LineRenderer.startWidth = 0.05f;
        LineRenderer.endWidth = 0.05f;
        m_TotalHP = EnemyInfo.HP;
        m_CurrentHP = m_TotalHP;
        m_SpriteRenderer = GetComponent<SpriteRenderer>();
        IBlockableEnemy blockableEnemy = GetComponent<IBlockableEnemy>();
        if (blockableEnemy == null)
        {
            m_IsBlockable = false;
        }
        else
        {
            m_IsBlockable = true;
            IBlockableEnemy = blockableEnemy;
        }
        m_IRangedEnemy = GetComponent<IRangedEnemy>();
        if(m_IRangedEnemy != null)
        {
            m_EnemyManager.RangedEnemyInGameList.Add(m_IRangedEnemy);
        }
        if (GetComponent<DroneEnemy>() != null)
        {
            IsDrone = true;
        }
        else
        {
            IsDrone = false;
        }
    }

    protected virtual void Update()
    {
        if (m_CurrentHP == 0f) return; // removed by Death or DeathByReset earlier in this frame
        transform.forward = Camera.main.transform.forward;
        m_GameUIManager.UpdateHpBarPosition(gameObject.GetInstanceID(), transform.position);
        m_CurrentIndex = m_Map.GetBlockIndex(transform.position);
        if (m_PreIndex != m_CurrentIndex)
        {
            onBlockIndexChange();
        }
        moveCheck();
    }




}
