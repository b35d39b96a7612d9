/*
 * Tracks the operators deployed on the map and keeps several views of them in step. These are a
 * block-index dictionary, a list in deployment order whose components store their own position, a
 * parallel card-index list, the Low and High block sets, the AttackManager's attack or heal areas,
 * and the per-cell observation grids. DropOperatorPipeline instantiates an operator from a team
 * card, updates the UI, registers the operator here and on the MapManager, then rewards the agent.
 * The retreat pipelines and OnResetGame all go through OperatorOut, which undoes each of these and
 * destroys the object. SetOperatorInfoDict and both observation Init methods must run before any
 * operator is dropped.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;
using Sirenix.OdinInspector;
 
public class OperatorManager : MonoBehaviour
{
	/// <summary>
	/// Source of every sibling manager cached in Awake and of the solver type that AddReward
	/// checks.
	/// </summary>
	public GameManager GameManager;
	/// <summary>
	/// Passed to the observation grids that are created with a chart name.
	/// </summary>
	public ChartManager ChartManager;

	private MapManager m_MapManager;
	private GameUIManager m_GameUIManager;
	private AttackManager m_AttackManager;
	private EnemyManager m_EnemyManager;
	/// <summary>
	/// Only one of the two agent components receives rewards, chosen by GameManager.SolverType.
	/// </summary>
	private AgentComponent m_AgentComponent;
	private PlainAgentComponent m_PlainAgentComponent;

	#region 与操作干员相关的映射
	/// <summary>
	/// 操作干员: 固定增长量的信息, 比如 1~5 等级, 1~3 精英化的增长
	/// </summary>
    private Dictionary<string,OperatorInfo> m_OperatorInfoDict;
    #endregion

    /// <summary>
    /// 全局变化量属性的字典
    /// key为干员代号，值为变化量属性
    /// </summary>
    public Dictionary<string,VarOperatorInfo> VarOperatorInfoDict = new();

    #region 与操作干员相关的映射
    /// <summary>
    /// index 到 干员 的映射
    /// </summary>
    private Dictionary<string, OperatorComponent> m_OperatorComponentDict = new();

    /// <summary>
    /// 摆放的地面干员的 “名字” 集合
    /// </summary>
    private HashSet<string> m_LowOperatorBlockIndexSet = new();

    /// <summary>
    /// 摆放的楼台干员的 “名字” 集合
    /// </summary>
    private HashSet<string> m_HighOperatorBlockIndexSet = new();

    /// <summary>
    /// 每个 OperatorCardIndex 只放一次干员
    /// 用此List 保存 OperatorInTeamIndex
    /// </summary>
    [field:SerializeField] public List<int> DroppedOperatorCardIndexList { get; set; } = new();

    /// <summary>
    /// 存储已经摆在地图上的干员的组件
    /// </summary>
    [field:SerializeField] public List<OperatorComponent> DroppedOperatorList { get; set; } = new();

    /// <summary>
    /// 存储可以发挥技能的干员
    /// </summary>
    public List<int> CanActivateSkillOperatorIndexList = new();
	#endregion

	/// <summary>
	/// 由于会存在各种属性增幅操作
	/// </summary>
	[field: SerializeField] public AttributesCalculator AttCal { get; set; }

    #region 观察信息
    /// <summary>
    /// Per-cell observation grids. Each gains an operator's values in updateInfoWhenDrop and loses
    /// them in updateInfoWhenOut. OperatorHp also changes through damage and healing in between,
    /// and it is read at current HP at both ends.
    /// </summary>
    public ObservationInfo.NumBaseOneHotObservationInfo<BlockCount> BlockCounts;
	public ObservationInfo.FixedMaxObservationInfo OperatorDef;
	public ObservationInfo.FixedMaxObservationInfo OperatorMagicDef;
	public ObservationInfo.FixedMaxObservationInfo OperatorHp;
	public ObservationInfo.TypeBaseOneHotObservationInfo ManualActivateSkillStates;
	/// <summary>
	/// Needs the Map, so it must run after Awake has cached m_MapManager. Both grids are sized by
	/// the map's height and width.
	/// </summary>
	public void InitOneHotObservationInfo()
    {
        Map map = m_MapManager.Map;
        BlockCounts = new(map.IntBlockTypes, map.Height, map.Width);
		ManualActivateSkillStates = new(map.IntBlockTypes,map.Height,map.Width, ChartName.ManualActivateSkillStates, ChartManager);
	}

	/// <summary>
	/// Sets the maximum value for the defence, magic defence and HP grids; only the HP grid is
	/// linked to a chart.
	/// </summary>
	public void InitFloatObservationInfo(int maxDef, int maxMagicDef, int maxHp)
    {
        OperatorDef = new(maxDef);
        OperatorMagicDef = new(maxMagicDef);
        OperatorHp = new(maxHp, ChartName.OperatorHp, ChartManager);
    }

    /// <summary>
    /// Adds the operator's NumCanBlock, DEF, MagicDEF and current HP to its cell.
    /// </summary>
    private void updateInfoWhenDrop(string blockIndex, OperatorComponent operatorComponent)
    {
        (int row,int col) = m_MapManager.Map.GetRowCol(blockIndex);
        BlockCounts.Increase(row,col, operatorComponent.Operator.OperatorInfo.StaticOperatorInfo.NumCanBlock);
        OperatorDef.Increase(row,col,operatorComponent.Operator.OperatorInfo.VarOperatorInfo.DEF);
        OperatorMagicDef.Increase(row,col,operatorComponent.Operator.OperatorInfo.VarOperatorInfo.MagicDEF);
        OperatorHp.Increase(row,col,operatorComponent.Operator.GetCurrentHp());
		// Only operators that have an IManualActivateSkill component mark the cell as
		// CoolingDown until the skill is charged; all others leave the skill state untouched.
		if(operatorComponent.GetComponent<IManualActivateSkill>()!=null)
		{
			ManualActivateSkillStates.SetValue(row,col,(int)ManualActivateSkillState.CoolingDown);
		}
	}

    /// <summary>
    /// Subtracts the same quantities as updateInfoWhenDrop. HP uses the operator's current HP, not
    /// the value added at drop.
    /// </summary>
    private void updateInfoWhenOut(string blockIndex, OperatorComponent operatorComponent)
    {
        (int row,int col) = m_MapManager.Map.GetRowCol(blockIndex);
        BlockCounts.Decrease(row,col, operatorComponent.Operator.OperatorInfo.StaticOperatorInfo.NumCanBlock);
        OperatorDef.Decrease(row,col,operatorComponent.Operator.OperatorInfo.VarOperatorInfo.DEF);
        OperatorMagicDef.Decrease(row,col,operatorComponent.Operator.OperatorInfo.VarOperatorInfo.MagicDEF);
        OperatorHp.Decrease(row,col,operatorComponent.Operator.GetCurrentHp());
		// Set to None no matter what the operator had, so every cell an operator leaves reads
		// as unusable.
		ManualActivateSkillStates.SetValue(row,col,(int)ManualActivateSkillState.None);
	}

    /// <summary>
    /// 干员受伤了的反馈
    /// </summary>
    /// <param name="blockIndex">干员方块</param>
    /// <param name="damage">受到的伤害</param>
    /// <param name="isDead">是否死亡</param>
    public void UpdateInfoWhenDamage(string blockIndex, float damage, Boolean isDead)
    {
        (int row, int col) = m_MapManager.Map.GetRowCol(blockIndex);

        // A death sets the cell to zero directly instead of subtracting the damage.
        if (isDead) {
            OperatorHp.SetZero(row,col);
        } else {
            OperatorHp.Decrease(row, col, damage);
        }
    }

    /// <summary>
    /// 干员治疗了的反馈
    /// </summary>
    /// <param name="blockIndex">干员方块</param>
    /// <param name="heal">恢复的血量</param>
    /// <param name="isFullHp">是否恢复到满血</param>
    /// <param name="fullHp">当前的最大生命值</param>
    public void UpdateInfoWhenRecover(string blockIndex, float heal, Boolean isFullHp, float fullHp = 0) {
        (int row, int col) = m_MapManager.Map.GetRowCol(blockIndex);

        // Full recovery writes fullHp outright; otherwise heal is added. fullHp is read only when
        // isFullHp is true.
        if (isFullHp) {
            OperatorHp.SetFullHp(row, col, fullHp);
        } else {
            OperatorHp.Increase(row,col, heal);
        }
    }

    /// <summary>
    /// Lets a skill write its current state, such as CoolingDown, into the operator's cell.
    /// </summary>
    public void UpdateSkillState(string blockIndex, ManualActivateSkillState skillState)
    {
        (int row,int col) = m_MapManager.Map.GetRowCol(blockIndex);
        ManualActivateSkillStates.SetValue(row,col, (int)skillState);
    }
    #endregion

    /// <summary>
    /// 读取给的 operatorCode 对应的 干员信息
    /// </summary>
    /// <param name="operatorCode">干员代号</param>
    /// <returns>干员信息</returns>
    public OperatorInfo GetOperatorInfo(string operatorCode)
    {
        // Throws KeyNotFoundException for a code that is not in the dictionary set by
        // SetOperatorInfoDict.
        return m_OperatorInfoDict[operatorCode];
    }

	/// <summary>
	/// Keeps a reference to the caller's dictionary and returns how many operators it holds.
	/// </summary>
	public int SetOperatorInfoDict(Dictionary<string, OperatorInfo> operatorInfoDict)
    {
        m_OperatorInfoDict = operatorInfoDict;
        return operatorInfoDict.Count;
    }

    /// <summary>
    /// 设置操作干员的滑块
    /// </summary>
    private void DoSetHpSliderVal(string operatorCode, float remainingHp)
    {
        // Forwards to the UI by operator code, as the skill slider and skill colour setters below
        // also do.
        m_GameUIManager.SetHpSliderVal(operatorCode, remainingHp);
    }

    /// <summary>
    /// 设置UI干员技能滑条滑块值
    /// </summary>
    public void SetSkillSliderVal(string operatorCode, float val)
    {
        m_GameUIManager.SetSkillSliderVal(operatorCode, val);
    }

    /// <summary>
    /// 设置UI干员技能滑条颜色
    /// </summary>
    public void SetSkillBarColor(string operatorCode, Color color)
    {
        m_GameUIManager.SetSkillBarColor(operatorCode, color);
    }


	/// <summary>
	/// Adds val to the cost shown in the UI.
	/// </summary>
	public void AddCurrentCost(int val)
    {
        m_GameUIManager.AddCurrentCost(val);
    }

    #region 干员动作之后触发的映射
    /// <summary>
    /// 干员恢复了的事情
    /// </summary>
    /// <param name="operatorCode">恢复的干员的代号</param>
    /// <param name="remainingHp">剩余生命值</param>
    public void OnRecover(string operatorCode, float remainingHp)
    {
        DoSetHpSliderVal(operatorCode, remainingHp);
    }

    /// <summary>
    /// 干员受伤了的事情
    /// </summary>
    /// <param name="operatorCode">受伤的干员的代号</param>
    /// <param name="remainingHp">剩余生命值</param>
    public void OnDamage(string operatorCode, float remainingHp)
    {
        DoSetHpSliderVal(operatorCode, remainingHp);
    }

    /// <summary>
    /// UI界面上的干员被点击的映射
    /// 可以放到的块中，应该增加其射击范围的显示
    /// </summary>
    public void OnOperatorClick(OperatorComponent operatorComponent)
    {
        m_GameUIManager.InstantiateDroppedOperatorUi(operatorComponent);
    }

    /// <summary>
    /// 干员放下的时候射击范围的确定
    /// </summary>
    public void OnOperatorSelectToward(string operatorIndex, Toward toward, AttackAreaInfo attackAreaInfo)
    {
        // Colours the cells of the attack area for the chosen facing orange; the cancel method
        // below sets the same cells back to the empty colour.
        m_MapManager.Map.SetBlocksColor(m_MapManager.Map.GetAttackAreaIndexes(operatorIndex, toward, attackAreaInfo), Global.COLOR_BLOCK_ORANGE);
    }

    /// <summary>
    /// 干员取消选择朝向的映射
    /// </summary>
    public void OnOperatorCancelSelectToward(string operatorIndex, Toward toward, AttackAreaInfo attackAreaInfo)
    {
        m_MapManager.Map.SetBlocksColor(m_MapManager.Map.GetAttackAreaIndexes(operatorIndex, toward, attackAreaInfo), Global.COLOR_BLOCK_EMPTY);
    }

    public void AttCalInstantiate()
    {
        // Reads m_OperatorInfoDict, so it must be called after SetOperatorInfoDict.
        AttCal = AttributesCalculator.GetInstance(m_OperatorInfoDict);
    }
    #endregion

    /// <summary>
    /// 实例化一个干员
    /// </summary>
    /// <param name="operatorInTeamIndex">在队伍中的列表的序号</param>
    /// <param name="blockIndex">方块序号</param>
    public OperatorComponent InstantiateOperator(int operatorInTeamIndex, string blockIndex)
    {
        // Code, elite and level come from the team card at operatorInTeamIndex in the UI's card
        // list.
        OperatorCard operatorCard = m_GameUIManager.OperatorCardComponentList[operatorInTeamIndex].OperatorInTeam;
        string operatorCode = operatorCard.OperatorCode;
        int elite = operatorCard.Elite;
        int level = operatorCard.Level;
        string prefabName = m_OperatorInfoDict[operatorCode].StaticOperatorInfo.PrefabName;
        GameObject operatorPrefab = Resources.Load("Prefabs/Operator/" + prefabName) as GameObject;
        Vector3 initPosition = m_MapManager.Map.BlockIndexToBlockMap[blockIndex].Position;
        // Low operators sit at height 0.3 and all others at 0.5, and every operator is moved 0.4
        // along z from the block position.
        initPosition.y = (OperatorType)operatorCard.OperatorType == OperatorType.Low ? 0.3f : 0.5f;
        initPosition.z += 0.4f;
        OperatorComponent operatorComponent = Instantiate(operatorPrefab, initPosition, new Quaternion()).GetComponent<OperatorComponent>();
        OperatorInfo operatorInfo = m_OperatorInfoDict[operatorCode];
        // The shared OperatorInfo gets the global variable attributes for this code before Init.
        // VarOperatorInfoDict must hold the code, or the lookup throws.
        operatorInfo.VarOperatorInfo = VarOperatorInfoDict[operatorCode];
        operatorComponent.Init
        (
            operatorManager: this,
            operatorCardIndex: operatorInTeamIndex,
            operatorInfo: operatorInfo, // 不会改变的属性
            elite: elite,
            level: level,
            index: blockIndex
        ) ;
        return operatorComponent;
    }

    /// <summary>
    /// 将 operatorComponent 对应的干员摆下来
    /// </summary>
    /// <param name="operatorComponent">要摆下的干员组件</param>
    public void DropOperator(OperatorComponent operatorComponent)
    {
        Operator _operator = operatorComponent.Operator;
        // Add throws if the block index already has an operator.
        m_OperatorComponentDict.Add(_operator.Index, operatorComponent);
        DroppedOperatorList.Add(operatorComponent);
        // Stores the operator's list position; OperatorOut moves it down when an earlier operator
        // leaves the list.
        operatorComponent.DroppedOperatorListIndex = DroppedOperatorList.Count - 1;
        // Kept parallel to DroppedOperatorList, and OperatorOut removes the card index again.
        DroppedOperatorCardIndexList.Add(_operator.OperatorCardIndex);
        // Low operators go into the set that BlockCheck uses; every other type goes into the High
        // set.
        if (_operator.OperatorInfo.StaticOperatorInfo.OperatorType == OperatorType.Low)
        {
            m_LowOperatorBlockIndexSet.Add(_operator.Index);
        }
        else
        {
            m_HighOperatorBlockIndexSet.Add(_operator.Index);
        }

        // Healers register heal areas and all others register attack areas; OperatorOut removes
        // them the same way.
        if (operatorComponent.Operator.OperatorInfo.StaticOperatorInfo.IsHealer)
        {
            m_AttackManager.AddUnderHeal(_operator.AttackAreaIndexes, operatorComponent.GetComponent<IHeal>());
        }
        else
        {
            m_AttackManager.AddUnderAttack(_operator.AttackAreaIndexes, operatorComponent.GetComponent<IAttack>(), _operator.OperatorInfo.StaticOperatorInfo.OperatorType);
        }

        // Heal coverage and heal need are rechecked for every deployed operator now that this one
        // is in the sets.
        UnderHealCheck();
        NeedHealCheck();
        operatorComponent.IsDropped = true;

        // The observation grids are updated last, once the operator is fully registered.
        updateInfoWhenDrop(_operator.Index, operatorComponent);
    }

    /// <summary>
    /// Runs the full deploy sequence. The facing is set right after instantiation, before any other
    /// step.
    /// </summary>
    public void DropOperatorPipeline(int operatorInTeamIndex, string blockIndex, Toward toward)
    {
        // 实例化
        OperatorComponent operatorComponent = InstantiateOperator(operatorInTeamIndex, blockIndex);
        operatorComponent.Operator.Toward = toward;
        // UI界面上的变化
        m_GameUIManager.DropOperator(operatorComponent, blockIndex, operatorInTeamIndex);
        // 干员的内部信息
        DropOperator(operatorComponent);
        // 部署地方的信息
        m_MapManager.DropOperator(blockIndex);
        // 停止显示所有摆放的方块上的天蓝色的框框
        m_GameUIManager.TurnDroppedOperatorUiOn();
        // 检查是否摆满
        if (DroppedOperatorList.Count == m_MapManager.Map.MaxOperators)
        {
            // When the deployed count reaches Map.MaxOperators, the UI is told the map is full
            // (true); otherwise it gets false.
            m_GameUIManager.TurnDroppedOperatorUiOff(true);
        }
        else
        {
            m_GameUIManager.TurnDroppedOperatorUiOff(false);
        }
        // 干员的奖励
        operatorComponent.AddAliveReward();
        // Each deploy starts the operator's alive reward and adds REWARD_TAKE_ACTION.
        AddReward(Global.REWARD_TAKE_ACTION);
    }
    
    /// <summary>
    /// Retreats by position in DroppedOperatorList; the row-and-column overload below does the same
    /// through the block-index dictionary.
    /// </summary>
    public void RetreatOperatorPipeline(int operatorListIndex)
    {
        OperatorComponent operatorComponent = DroppedOperatorList[operatorListIndex];
        // OperatorOut runs first, and only then is the alive reward cancelled.
        OperatorOut(operatorComponent);
        operatorComponent.CancelAliveReward();
        // An ALiveTime below 3 gives REWARD_RETREAT_IN_SHORT_TIME instead of REWARD_TAKE_ACTION;
        // for example, 2.5 gets the short-time reward.
        if (operatorComponent.ALiveTime < 3f)
        {
            AddReward(Global.REWARD_RETREAT_IN_SHORT_TIME);
        }
        else
        {
            AddReward(Global.REWARD_TAKE_ACTION);
        }
    }

    public void RetreatOperatorPipeline(int row, int col)
    {
        string blockIndex = m_MapManager.Map.GetBlockIndex(row, col);
        OperatorComponent operatorComponent = m_OperatorComponentDict[blockIndex];
        OperatorOut(operatorComponent);
        operatorComponent.CancelAliveReward();
        if (operatorComponent.ALiveTime < 3f)
        {
            AddReward(Global.REWARD_RETREAT_IN_SHORT_TIME);
        }
        else
        {
            AddReward(Global.REWARD_TAKE_ACTION);
        }
    }

    public void ActivateSkillPipeline(int operatorListIndex)
    {
        // Works only for operators that have an IManualActivateSkill component.
        DroppedOperatorList[operatorListIndex].GetComponent<IManualActivateSkill>().OnSkillIconClick();
    }

    public void ActivateSkillPipeline(int row, int col)
    {
        string blockIndex = m_MapManager.Map.GetBlockIndex(row, col);
        OperatorComponent operatorComponent = m_OperatorComponentDict[blockIndex];
        operatorComponent.GetComponent<IManualActivateSkill>().OnSkillIconClick();
    }

    /// <summary>
    /// Undoes everything DropOperator and the deploy pipeline set up, then destroys the object. The
    /// map, the operator, and the UI and enemy managers are notified before the local bookkeeping
    /// changes.
    /// </summary>
    public void OperatorOut(OperatorComponent operatorComponent)
    {
        m_MapManager.OnOperatorOut(operatorComponent.Operator.Index);
        operatorComponent.OnOperatorOut();
        m_GameUIManager.OnOperatorOut(operatorComponent);
        m_EnemyManager.OnOperatorOut(operatorComponent);

        // 更新相关映射
        Operator _operator = operatorComponent.Operator;
        // The card component is read before the removals so that its IsDropped flag can be cleared
        // below.
        OperatorCardComponent _operatorCardComponent = _operator.OperatorCardComponent;
        if (_operator.OperatorInfo.StaticOperatorInfo.OperatorType == OperatorType.Low)
        {
            m_LowOperatorBlockIndexSet.Remove(_operator.Index);
        }
        else
        {
            m_HighOperatorBlockIndexSet.Remove(_operator.Index);
        }

        if (_operator.OperatorInfo.StaticOperatorInfo.IsHealer)
        {
            m_AttackManager.RemoveUnderHeal(_operator.AttackAreaIndexes, operatorComponent.GetComponent<IHeal>());
        }
        else
        {
            m_AttackManager.RemoveUnderAttack(_operator.AttackAreaIndexes, operatorComponent.GetComponent<IAttack>(), _operator.OperatorInfo.StaticOperatorInfo.OperatorType);
        }

        // The leaving operator has already been removed from the Low and High sets, so only the
        // remaining operators are rechecked.
        UnderHealCheck();
        NeedHealCheck();
        _operatorCardComponent.IsDropped = false;
        _operatorCardComponent.onOperatorOut();
        m_GameUIManager.RemoveHpAndSkillBar(_operator.OperatorInfo.StaticOperatorInfo.OperatorCode);
        m_OperatorComponentDict.Remove(_operator.Index);
        // List.Remove moves every later operator down by one place.
        DroppedOperatorList.Remove(operatorComponent);
        // Removes only the first matching card index.
        DroppedOperatorCardIndexList.Remove(_operator.OperatorCardIndex);
        if (CanActivateSkillOperatorIndexList.Contains(operatorComponent.DroppedOperatorListIndex))
        {
            CanActivateSkillOperatorIndexList.Remove(operatorComponent.DroppedOperatorListIndex);
        }
        // The operators after this one moved down a place, so their stored positions and their
        // skill-ready entries move with them.
        for (int i = 0; i < CanActivateSkillOperatorIndexList.Count; i++)
        {
            // Uses the position stored before the move. For example, removing position 1 from
            // operators at 0, 1 and 2 turns skill entries [0, 2] into [0, 1].
            if (CanActivateSkillOperatorIndexList[i] > operatorComponent.DroppedOperatorListIndex)
            {
                CanActivateSkillOperatorIndexList[i]--;
            }
        }
        // Starts at the removed position, which now holds the next operator, and renumbers it and
        // every operator after it.
        for (int i = operatorComponent.DroppedOperatorListIndex; i < DroppedOperatorList.Count; i++)
        {
            DroppedOperatorList[i].DroppedOperatorListIndex = i;
        }

        // Grid values are subtracted after the bookkeeping, at the operator's block index.
        updateInfoWhenOut(_operator.Index, operatorComponent);
        //避免干员退场后上方的射击范围显示块仍在显示的问题
        m_GameUIManager.TurnDroppedOperatorUiOn();

        // Destroy runs last, after every other reference to the operator has been removed.
        Destroy(operatorComponent.gameObject);
    }

    public void NeedHealCheck()
    {
        // Union visits each deployed operator once, Low and High alike, and every index must be a
        // key of m_OperatorComponentDict.
        IEnumerable<string> operatorBlockIndexSet = m_LowOperatorBlockIndexSet.Union(m_HighOperatorBlockIndexSet);
        foreach (string operatorBlockIndex in operatorBlockIndexSet)
        {
            m_OperatorComponentDict[operatorBlockIndex].NeedHealCheck();
        }
    }

    public void UnderHealCheck()
    {
        IEnumerable<string> operatorBlockIndexSet = m_LowOperatorBlockIndexSet.Union(m_HighOperatorBlockIndexSet);
        foreach (string operatorBlockIndex in operatorBlockIndexSet)
        {
            // Asks the AttackManager to recheck heal coverage for each deployed operator.
            m_AttackManager.UnderHealCheck(m_OperatorComponentDict[operatorBlockIndex]);
        }
    }

    /// <summary>
    /// 阻挡
    /// </summary>
    /// <param name="index">干员方块index</param>
    /// <param name="enemyComponent">敌人组件</param>
    public OperatorComponent BlockCheck(string index, EnemyComponent enemyComponent)
    {
        // Only a Low operator can block, and only an enemy with an IBlockableEnemy can be blocked;
        // in every other case null is returned.
        if (enemyComponent.IBlockableEnemy != null && m_LowOperatorBlockIndexSet.Contains(index))
        {
            return m_OperatorComponentDict[index].GetComponent<IBlock>().BlockCheck(enemyComponent);
        }
        return null;
    }

    /// <summary>
    /// 给智能体的RL累加 reward
    /// </summary>
    public void AddReward(float reward)
    {
        // Rewards go to the visual or the plain agent according to the solver type; any other
        // solver type drops the reward.
        if (GameManager.SolverType == SolverType.VisualAction)
        {
            m_AgentComponent.AddReward(reward);
        }
        else if (GameManager.SolverType == SolverType.PlainAction)
        {
            m_PlainAgentComponent.AddReward(reward);
        }
    }

    public void OnResetGame()
    {
        // A copy is made because OperatorOut removes items from DroppedOperatorList while the loop
        // runs.
        List<OperatorComponent> operatorComponents = new List<OperatorComponent>(DroppedOperatorList);
        // Retreats every deployed operator through OperatorOut without the retreat rewards, then
        // clears the skill-ready list.
        foreach (OperatorComponent operatorComponent in operatorComponents)
        {
            OperatorOut(operatorComponent);
        }
        CanActivateSkillOperatorIndexList.Clear();
    }
    #region Unity Event
    private void Awake()
    {
        // GameManager must be assigned before Awake. Both agent components are cached, even though
        // AddReward uses only one of them.
        m_MapManager = GameManager.MapManager;
        m_GameUIManager = GameManager.GameUIManager;
        m_AttackManager = GameManager.AttackManager;
        m_EnemyManager = GameManager.EnemyManager;
        m_AgentComponent = GameManager.AgentComponent;
        m_PlainAgentComponent = GameManager.PlainAgentComponent;
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    #endregion
}
