/*
 * Tracks which operators reach which map blocks, so enemies learn who can attack them and
 * operators learn who heals them, and keeps per-block observation grids in step. Init fills one
 * empty list per block in each of the three dictionaries and creates twelve per-card grids; it
 * must run before any Add or Remove call. AddTotalDps sums DPS into four totals, which
 * InitObservationInfo hands to the four FixedMaxObservationInfo grids. Each Add or Remove call
 * edits the block dictionaries and marks or clears the operator's cells; attack calls then make
 * EnemyManager recheck every enemy's attackers and blocking.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Utils;


public class AttackManager : MonoBehaviour
{

    /// <summary>
    /// Must be set in the inspector; Awake reads its EnemyManager from it.
    /// </summary>
    public GameManager GameManager;
    private EnemyManager m_EnemyManager;

    /// <summary>
    /// Per-block grids, one per damage category, replaced by InitObservationInfo and updated as
    /// operators enter and leave blocks.
    /// </summary>
    public ObservationInfo.FixedMaxObservationInfo MeleePhysicalDps;
    public ObservationInfo.FixedMaxObservationInfo RangedPhysicalDps;
    public ObservationInfo.FixedMaxObservationInfo RangedMagicDps;
    public ObservationInfo.FixedMaxObservationInfo Hps;
    /// <summary>
    /// Keyed by block index string; each list holds the High operators whose attack area covers
    /// that block, and drones can only be reached from here.
    /// </summary>
    Dictionary<string, List<IAttack>> m_UnderAirAttackDict = new Dictionary<string, List<IAttack>>();
    /// <summary>
    /// Same as m_UnderAirAttackDict for Low operators; non-drone enemies are checked against both.
    /// </summary>
    Dictionary<string, List<IAttack>> m_UnderGroundAttackDict = new Dictionary<string, List<IAttack>>();
    Dictionary<string, List<IHeal>> m_UnderHealDict = new Dictionary<string, List<IHeal>>();
    /// <summary>
    /// One grid per operator card slot, indexed by OperatorCardIndex; Init adds twelve, so card
    /// indexes must fall in 0 to 11.
    /// </summary>
    public List<ObservationInfo.UnderAttackObservationInfo> UnderAttackObservationInfoList { get; set; } = new List<ObservationInfo.UnderAttackObservationInfo>();

    /// <summary>
    /// Running sums built by AddTotalDps; nothing in this class lowers them.
    /// </summary>
    float m_TotalMeleePhysicalDps;
    float m_TotalRangedPhysicalDps;
    float m_TotalRangedMagicDps;
    float m_TotalHps;

    Map m_Map;
    /// <summary>
    /// Healers go to Hps, Low to melee physical, High to ranged magic or ranged physical by
    /// isMagicAttack, and any other type adds nothing. A High magic operator with DPS 30 raises
    /// m_TotalRangedMagicDps by 30.
    /// </summary>
    public void AddTotalDps(VarOperatorInfo varOperatorInfo, bool isHealer, bool isMagicAttack, OperatorType operatorType)
    {
        if (isHealer)
        {
            m_TotalHps += varOperatorInfo.DPS;
        }
        else
        {
            if (operatorType == OperatorType.Low)
            {
                m_TotalMeleePhysicalDps += varOperatorInfo.DPS;
            }
            else if (operatorType == OperatorType.High)
            {
                if (isMagicAttack)
                {
                    m_TotalRangedMagicDps += varOperatorInfo.DPS;
                }
                else
                {
                    m_TotalRangedPhysicalDps += varOperatorInfo.DPS;
                }
            }
        }
    }

    /// <summary>
    /// Call after all wanted AddTotalDps calls: each total is passed once to a new grid, and later
    /// additions don't reach grids already built.
    /// </summary>
    public void InitObservationInfo()
    {
        MeleePhysicalDps = new ObservationInfo.FixedMaxObservationInfo(m_TotalMeleePhysicalDps);
        RangedPhysicalDps = new ObservationInfo.FixedMaxObservationInfo(m_TotalRangedPhysicalDps);
        RangedMagicDps = new ObservationInfo.FixedMaxObservationInfo(m_TotalRangedMagicDps);
        Hps = new ObservationInfo.FixedMaxObservationInfo(m_TotalHps);
    }

    /// <summary>
    /// For each block in the area, sets the operator's card grid cell to 1 and adds its DPS to the
    /// matching category grid at that cell, using the same category rules as AddTotalDps. GetRowCol
    /// turns the block index string into row and column.
    /// </summary>
    void updateInfoWhenDrop(HashSet<string> attackAreaIndexes, Operator _operator)
    {
        foreach (var index in attackAreaIndexes)
        {
            var operatorDeckId = _operator.OperatorCardIndex;
            (int row, int col) = m_Map.GetRowCol(index);
            UnderAttackObservationInfoList[operatorDeckId].SetOneHotData(row, col, 1);

            var isHealer = _operator.OperatorInfo.StaticOperatorInfo.IsHealer;
            var isMagicAttack = _operator.OperatorInfo.StaticOperatorInfo.IsMagicAttack;
            var operatorType = _operator.OperatorInfo.StaticOperatorInfo.OperatorType;
            var dps = _operator.OperatorInfo.VarOperatorInfo.DPS;
            if (isHealer)
            {
                Hps.Increase(row, col, dps);
            }

            else
            {
                if (operatorType == OperatorType.Low)
                {
                    MeleePhysicalDps.Increase(row, col, dps);
                }
                else if (operatorType == OperatorType.High)
                {
                    if (isMagicAttack)
                    {
                        RangedMagicDps.Increase(row, col, dps);
                    }
                    else
                    {
                        RangedPhysicalDps.Increase(row, col, dps);
                    }
                }
            }


        }

    }

    /// <summary>
    /// Mirror of updateInfoWhenDrop: clears the card grid cell to 0 and subtracts the DPS read from
    /// the operator at call time.
    /// </summary>
    void updateInfoWhenOut(HashSet<string> attackAreaIndexes, Operator _operator)
    {
        foreach (var index in attackAreaIndexes)
        {
            var operatorDeckId = _operator.OperatorCardIndex;
            (int row, int col) = m_Map.GetRowCol(index);
            UnderAttackObservationInfoList[operatorDeckId].SetOneHotData(row, col, 0);

            var isHealer = _operator.OperatorInfo.StaticOperatorInfo.IsHealer;
            var isMagicAttack = _operator.OperatorInfo.StaticOperatorInfo.IsMagicAttack;
            var operatorType = _operator.OperatorInfo.StaticOperatorInfo.OperatorType;
            var dps = _operator.OperatorInfo.VarOperatorInfo.DPS;
            if (isHealer)
            {
                Hps.Decrease(row, col, dps);
            }

            else
            {
                if (operatorType == OperatorType.Low)
                {
                    MeleePhysicalDps.Decrease(row, col, dps);
                }
                else if (operatorType == OperatorType.High)
                {
                    if (isMagicAttack)
                    {
                        RangedMagicDps.Decrease(row, col, dps);
                    }
                    else
                    {
                        RangedPhysicalDps.Decrease(row, col, dps);
                    }
                }
            }


        }

    }

    /// <summary>
    /// Dictionary.Add throws on a block index already present, so Init can run only once per
    /// instance.
    /// </summary>
    public void Init(Map map)
    {
        m_Map = map;
        foreach (var blockIndex in map.BlockIndexToBlockMap.Keys)
        {
            m_UnderAirAttackDict.Add(blockIndex, new List<IAttack>());
            m_UnderGroundAttackDict.Add(blockIndex, new List<IAttack>());
            m_UnderHealDict.Add(blockIndex, new List<IHeal>());
        }


        for (int i = 0; i < 12; i++)
        {
            UnderAttackObservationInfoList.Add(new ObservationInfo.UnderAttackObservationInfo(map.IntBlockTypes, map.Height, map.Width));
        }

    }

    /// <summary>
    /// Every index must be a block key added by Init, or the lookup throws.
    /// </summary>
    public void AddUnderHeal(HashSet<string> attackAreaIndexes, IHeal operatorComponent)
    {
        foreach (var attackAreaIndex in attackAreaIndexes)
        {
            m_UnderHealDict[attackAreaIndex].Add(operatorComponent);
        }
        updateInfoWhenDrop(attackAreaIndexes, operatorComponent.GetBaseOperator());
    }

    /// <summary>
    /// List.Remove takes out one occurrence, so a healer added twice on a block needs two removals.
    /// </summary>
    public void RemoveUnderHeal(HashSet<string> attackAreaIndexes, IHeal operatorComponent)
    {
        foreach (var attackAreaIndex in attackAreaIndexes)
        {
            m_UnderHealDict[attackAreaIndex].Remove(operatorComponent);
        }
        updateInfoWhenOut(attackAreaIndexes, operatorComponent.GetBaseOperator());
    }

    /// <summary>
    /// High operators go to the air dictionary and Low to the ground one; any other type is stored
    /// in neither but still updates the grids. The enemy rechecks run last so they see the updated
    /// lists.
    /// </summary>
    public void AddUnderAttack(HashSet<string> attackAreaIndexes, IAttack operatorComponent, OperatorType operatorType)
    {
        if (operatorType == OperatorType.High)
        {
            foreach (var attackAreaIndex in attackAreaIndexes)
            {
                m_UnderAirAttackDict[attackAreaIndex].Add(operatorComponent);
            }
        }
        else if (operatorType == OperatorType.Low)
        {
            foreach (var attackAreaIndex in attackAreaIndexes)
            {
                m_UnderGroundAttackDict[attackAreaIndex].Add(operatorComponent);
            }
        }
        updateInfoWhenDrop(attackAreaIndexes, operatorComponent.GetBaseOperator());
        m_EnemyManager.UnderAttackCheck();
        m_EnemyManager.BlockCheck();
    }

    public void RemoveUnderAttack(HashSet<string> attackAreaIndexes, IAttack operatorComponent, OperatorType operatorType)
    {
        if (operatorType == OperatorType.High)
        {
            foreach (var attackAreaIndex in attackAreaIndexes)
            {
                m_UnderAirAttackDict[attackAreaIndex].Remove(operatorComponent);
            }
        }
        else if (operatorType == OperatorType.Low)
        {
            foreach (var attackAreaIndex in attackAreaIndexes)
            {
                m_UnderGroundAttackDict[attackAreaIndex].Remove(operatorComponent);
            }
        }
        updateInfoWhenOut(attackAreaIndexes, operatorComponent.GetBaseOperator());
        m_EnemyManager.UnderAttackCheck();
        m_EnemyManager.BlockCheck();
    }

    /// <summary>
    /// Brings attackOperatorList in line with the operators covering block index. Example: air {A},
    /// ground {B}, current list {B, C} for a non-drone gives new {A} and out {C}, so A is linked to
    /// the enemy both ways and C is unlinked.
    /// </summary>
    public void UnderAttackCheck(string index, EnemyComponent enemyComponent, List<IAttack> attackOperatorList)
    {
        List<IAttack> underAttackOperatorList;
        if (enemyComponent.IsDrone)
        {
            underAttackOperatorList = m_UnderAirAttackDict[index];
        }
        else
        {
            underAttackOperatorList = m_UnderAirAttackDict[index].Union(m_UnderGroundAttackDict[index]).ToList();
        }
        // Except runs lazily inside the loops, so this snapshot keeps the comparison fixed while
        // the add and remove calls run.
        var oldList = new List<IAttack>(attackOperatorList);

        var newOperatorList = underAttackOperatorList.Except(oldList);
        var outOperatorList = oldList.Except(underAttackOperatorList);

        foreach (var _operator in newOperatorList)
        {
            enemyComponent.AddAttackOperatorList(_operator);
            _operator.AddEnemiesInAttackArea(enemyComponent);

        }

        foreach (var _operator in outOperatorList)
        {
            enemyComponent.RemoveAttackOperatorList(_operator);
            _operator.RemoveEnemiesInAttackArea(enemyComponent);
        }

    }

    /// <summary>
    /// Same diff as UnderAttackCheck for healers, looked up by the block the operator stands on;
    /// only the operator side is updated.
    /// </summary>
    public void UnderHealCheck(OperatorComponent operatorComponent)
    {
        List<IHeal> underHealOperatorList = m_UnderHealDict[operatorComponent.Operator.Index];

        var oldList = new List<IHeal>(operatorComponent.HealerOperatorList);

        var newOperatorList = underHealOperatorList.Except(oldList);
        var outOperatorList = oldList.Except(underHealOperatorList);

        foreach (var _operator in newOperatorList)
        {
            operatorComponent.AddHealerOperator(_operator);

        }

        foreach (var _operator in outOperatorList)
        {
            operatorComponent.RemoveHealerOperator(_operator);
        }
    }
    /// <summary>
    /// Awake runs before any Start, so m_EnemyManager is set before Start methods can lead to Add
    /// or Remove calls.
    /// </summary>
    private void Awake()
    {
        m_EnemyManager = GameManager.EnemyManager;
    }
    void Start()
    {

    }
    void Update()
    {
    }
}
