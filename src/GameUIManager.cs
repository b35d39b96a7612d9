/*
 * Runs the in-game HUD. Each frame it applies Global.GameSpeed and shows the time elapsed from
 * Timer; it also keeps the map HP, kill counter and state label up to date.
 * InstantiateOperatorCard creates one card per team entry from the data given to Init, computes
 * each operator's attributes and registers them with OperatorManager and AttackManager.
 * AvailableOperatorCardIndexSet tracks which cards can currently be afforded. Placing an operator
 * goes from StartSelectOperatorToward to DropOperator, which charges the cost and attaches HP and
 * skill bars keyed by operator code; enemy HP bars are keyed by object ID and follow enemies on
 * screen.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// Holds the three handles of one instantiated bar, so a single dictionary lookup is enough to
/// move, update or destroy it.
/// </summary>
public struct UiBar
{
    public RectTransform RectTransform;
    public GameObject GameObject;
    public Slider Slider;

    public UiBar(GameObject gameObject, Slider slider, RectTransform rectTransform)
    {
        RectTransform = rectTransform;
        GameObject = gameObject;
        Slider = slider;
    }
}

public class GameUIManager : MonoBehaviour
{
    #region Fields

    public Text TimeSpendText;
    public Text MapHPText;
    public Text EnemiesCounter;
    public Text StateText;
    public Canvas Canvas;
    public GameManager GameManager;
    public CostComponent CostComponent;

    /// <summary>
    /// A card's position in this list equals its OperatorInTeamIndex, because cards are appended in
    /// the same loop that assigns the index.
    /// </summary>
    public List<OperatorCardComponent> OperatorCardComponentList { get; set; } = new List<OperatorCardComponent>();
    /// <summary>
    /// Team indices of the cards that can currently be afforded; filled by InitCostComponent and
    /// then kept up to date by TurnDroppedOperatorUiOff and TurnDroppedOperatorUiOn.
    /// </summary>
    public HashSet<int> AvailableOperatorCardIndexSet { get; set; } = new HashSet<int>();

    /// <summary>
    /// Replaced as a whole by Init. Its enumeration order defines team indices, and DropOperator
    /// reads codes from it by position through ElementAt.
    /// </summary>
    private Dictionary<string, OperatorCard> m_OperatorInTeamDict = new Dictionary<string, OperatorCard>();
    private int m_Minute;
    private int m_Second;
    private int m_Millisecond;
    private float m_TimeSpend; // 游戏已进行时间

    private OperatorManager m_OperatorManager;
    private MapManager m_MapManager;
    private EnemyManager m_EnemyManager;
    private AttackManager m_AttackManager;

    private int m_KilledEnemies;
    /// <summary>
    /// The total is set by InitEnemiesCounter and kept across resets; only the kill count goes back
    /// to zero.
    /// </summary>
    private int m_NumEnemies;

    /// <summary>
    /// Operator bars are keyed by operator code, so each code can have one bar of each kind; enemy
    /// bars are keyed by enemy object ID.
    /// </summary>
    private Dictionary<string, UiBar> m_OperatorHpBarDict = new Dictionary<string, UiBar>();
    private Dictionary<string, UiBar> m_OperatorSkillBarDict = new Dictionary<string, UiBar>();
    private Dictionary<int, UiBar> m_EnemyHpBarDict = new Dictionary<int, UiBar>();

    /// <summary>
    /// These are fractions of screen height, computed once when the component is created. On a
    /// screen 1080 pixels high, the enemy bar sits 54 pixels below its projected point, the
    /// operator HP bar 86.4 and the skill bar 97.2.
    /// </summary>
    private Vector2 m_EnemyHPBarOffset = new Vector2(0,-0.05f*Screen.height);
    private Vector2 m_OperatorHPBarOffset = new Vector2(0,-0.08f*Screen.height);
    private Vector2 m_OperatorSkillBarOffset = new Vector2(0,-0.09f*Screen.height);
    private Vector3 m_BarLocalScale = new Vector3(0.2f,0.5f,1);

    /// <summary>
    /// A list copy of AvailableOperatorCardIndexSet, refreshed in Start and in every Update.
    /// </summary>
    public List<int> Test;
    public bool IsDraggingOperator { get; set; }
    public bool CanDropOperator { get; set; }
    public bool IsOperatorOptionOn { get; set; }
    public bool IsBlockOptionOn { get; set; }
    /// <summary>
    /// Team index of the card being placed; read by StartSelectOperatorToward and by the
    /// DropOperator overload without an index.
    /// </summary>
    public int DraggingOperatorInTeamIndex { get; set; }

    public List<string> OperatorCardCodeList { get; set; }

    #endregion

    #region Initialization

    private void Awake()
    {
        // These references are cached from GameManager, so its manager fields must be assigned
        // before this Awake runs.
        m_OperatorManager = GameManager.OperatorManager;
        m_MapManager = GameManager.MapManager;
        m_EnemyManager = GameManager.EnemyManager;
        m_AttackManager = GameManager.AttackManager;
    }

    private void Start()
    {
        Test = AvailableOperatorCardIndexSet.ToList();
    }

    #endregion

    // Update is called once per frame
    void Update()
    {
        // Set every frame, so a change to Global.GameSpeed takes effect on the next Update.
        Time.timeScale = Global.GameSpeed;
        m_TimeSpend = Timer.Instance.TimeSpend;
        // Hours are computed only to take them out of the minutes and are not shown. Example:
        // 3725.25 s gives hour 1, minute 2, second 5 and millisecond 250, shown as 02:05.250.
        var hour = (int)m_TimeSpend / 3600;
        m_Minute = ((int)m_TimeSpend - hour * 3600) / 60;
        m_Second = (int)m_TimeSpend - hour * 3600 - m_Minute * 60;
        m_Millisecond = (int)((m_TimeSpend-(int)m_TimeSpend) * 1000);
        TimeSpendText.text = string.Format("Time：{0:D2}:{1:D2}.{2:D3}", m_Minute, m_Second,m_Millisecond);

        Test = AvailableOperatorCardIndexSet.ToList();
    }

    /// <summary>
    /// Only stores the team data; InstantiateOperatorCard builds the cards from it later. Returns
    /// the team size.
    /// </summary>
    public int Init(Dictionary<string, OperatorCard> operatorInTeamDict, List<string> operatorCodeList)
    {
        this.m_OperatorInTeamDict = operatorInTeamDict;
        OperatorCardCodeList = operatorCodeList;
        
        return operatorInTeamDict.Count;
    }

    public void SetMapHP(int mapHP)
    {
        // D2 pads to at least two digits, so 5 shows as 05.
        MapHPText.text = $"{mapHP:D2}";
    }

    public void InitEnemiesCounter(int total)
    {
        m_NumEnemies = total;
        EnemiesCounter.text = $"0/{total}";
    }

    public void UpdateEnemiesCounter()
    {
        // Pre-increment, so the first kill shows as 1/total.
        EnemiesCounter.text = $"{++m_KilledEnemies}/{m_NumEnemies}";
    }

    public int GetOperatorType(int operatorInTeamIndex)
    {
        return OperatorCardComponentList[operatorInTeamIndex].OperatorInTeam.OperatorType;
    }

    /// <summary>
    /// Resets every card, resets the cost to the map's start and max values, and zeroes the kill
    /// count. The state label changes only for a level-generating reset; Recover sets it back to
    /// "Solving".
    /// </summary>
    public void OnResetGame(bool isGenerateLevel)
    {
        foreach (var card in OperatorCardComponentList)
        {
            card.onResetGame();
        }

        CostComponent.OnResetGame(m_MapManager.Map.StartCost,m_MapManager.Map.MaxCost, isGenerateLevel);
        
        m_KilledEnemies = 0;
        EnemiesCounter.text = $"0/{m_NumEnemies}";
        if (isGenerateLevel)
        {
            StateText.text = "Generating";
        }
    }

    public void Recover()
    {
        CostComponent.Recover();
        StateText.text = "Solving";
    }

    public void InstantiateOperatorCard()
    {
        // Cards go left to right from this canvas-local origin, 66.66 units apart. The card at
        // index 2 sits at x = -366.66 + 133.32 = -233.34.
        var origin = new Vector3(-366.66f,-190,0);
        var index = 0;
        // Running maxima start at -1 and collect the largest HP, DEF and magic DEF across the
        // team, for InitFloatObservationInfo after the loop.
        var maxHp = -1;
        var maxDef = -1;
        var maxMDef = -1;
        
        foreach (var operatorCard in m_OperatorInTeamDict.Values)
        {
            var prefab = Resources.Load("Prefabs/UI/" + operatorCard.OperatorCode + "_StandBy");
            var go = Instantiate(prefab, Canvas.transform) as GameObject;
            go.transform.localPosition = origin + new Vector3(index * 66.66f,0,0);
            var operatorCardComponent = go.GetComponent<OperatorCardComponent>();
            operatorCardComponent.init(this,m_MapManager, Canvas, operatorCard);
            operatorCardComponent.OperatorInTeamIndex = index;

            // attr for foe
            var varOperatorInfo = m_OperatorManager.AttCal.getAttributes(operatorCard.OperatorCode, operatorCard.Elite, operatorCard.Level);
            m_OperatorManager.VarOperatorInfoDict.Add(operatorCard.OperatorCode, varOperatorInfo);
            maxDef = maxDef > varOperatorInfo.DEF ? maxDef : varOperatorInfo.DEF;
            maxMDef = maxMDef > varOperatorInfo.MagicDEF ? maxMDef : varOperatorInfo.MagicDEF;
            maxHp = maxHp > varOperatorInfo.HP ? maxHp : varOperatorInfo.HP;

            // for plain decoder
            var operatorInfo = m_OperatorManager.GetOperatorInfo(operatorCard.OperatorCode);
            var isHealer = operatorInfo.StaticOperatorInfo.IsHealer;
            var isMagic = operatorInfo.StaticOperatorInfo.IsMagicAttack;
            var type = operatorInfo.StaticOperatorInfo.OperatorType;
            // Each operator's attributes and its healer, magic and type flags are added to
            // AttackManager's totals. InitObservationInfo runs only after the loop, once every
            // operator is included.
            m_AttackManager.AddTotalDps(varOperatorInfo,isHealer, isMagic,type);
            
            OperatorCardComponentList.Add(operatorCardComponent);

            index++;
        }
        
        m_AttackManager.InitObservationInfo();
        m_OperatorManager.InitFloatObservationInfo(maxDef,maxMDef,maxHp);
        // Runs last because it reads the now-filled OperatorCardComponentList to decide which
        // cards start out available.
        InitCostComponent();
    }
    
    /// <summary>
    /// Marks a card available when its cost is at most the map's start cost. With a start cost of
    /// 10, a card costing 10 is available and one costing 11 is not.
    /// </summary>
    private void InitCostComponent()
    {
        CostComponent.Init(m_MapManager.Map.StartCost,m_MapManager.Map.MaxCost, false);
        foreach (var card in OperatorCardComponentList)
        {
            if (card.CostInt <= m_MapManager.Map.StartCost)
            {
                AvailableOperatorCardIndexSet.Add(card.OperatorInTeamIndex);
            }
        }        
    }
    
    /// <summary>
    /// The operator is created on the block at once; a direction selector is then opened at its
    /// screen position and given the dragged card and the new operator component.
    /// </summary>
    public void StartSelectOperatorToward(string blockIndex)
    {
        var operatorComponent = m_OperatorManager.InstantiateOperator(DraggingOperatorInTeamIndex,blockIndex);
        var operatorObj = operatorComponent.gameObject;
        
        var selector = Instantiate(Resources.Load("Prefabs/UI/SelectToward_UI"), Canvas.transform) as GameObject;
        selector.transform.position = Camera.main.WorldToScreenPoint(operatorObj.transform.position);
        selector.GetComponent<SelectTowardComponent>().init(this, m_OperatorManager, m_EnemyManager,m_MapManager, blockIndex,
            OperatorCardComponentList[DraggingOperatorInTeamIndex], operatorComponent);
    }
    
    /// <summary>
    /// Charges the card's cost, clears its direction-selecting state, adds bars at the operator's
    /// position and marks the card dropped. It then gives the operator the attack-area block
    /// indexes worked out from the block, its facing and its attack-area info.
    /// </summary>
    public Operator DropOperator(OperatorComponent operatorComponent, string blockIndex)
    {
        // The code is found by position in the team dictionary, which relies on that order
        // matching the card indices.
        var code = m_OperatorInTeamDict.ElementAt(DraggingOperatorInTeamIndex).Value.OperatorCode; 
        var operator_ = operatorComponent.Operator;
        
        CostComponent.DropOperator(OperatorCardComponentList[DraggingOperatorInTeamIndex].CostInt);
        OperatorCardComponentList[DraggingOperatorInTeamIndex].IsSelectingToward = false;
        AddHpAndSkillBar(code, operatorComponent.gameObject.transform.position);
        OperatorCardComponentList[DraggingOperatorInTeamIndex].IsDropped = true;

        var attackAreaIndexes = m_MapManager.Map.GetAttackAreaIndexes(blockIndex,operator_.Toward, operator_.AttackAreaInfo);
        operator_.InitByGameUIManager(OperatorCardComponentList[DraggingOperatorInTeamIndex],attackAreaIndexes);
        return operator_;
    }
    
    /// <summary>
    /// Same steps as the other overload, but with an explicit team index instead of
    /// DraggingOperatorInTeamIndex.
    /// </summary>
    public Operator DropOperator(OperatorComponent operatorComponent, string blockIndex, int operatorInTeamIndex)
    {
        var code = m_OperatorInTeamDict.ElementAt(operatorInTeamIndex).Value.OperatorCode; 
        var operator_ = operatorComponent.Operator;
        CostComponent.DropOperator(OperatorCardComponentList[operatorInTeamIndex].CostInt);
        OperatorCardComponentList[operatorInTeamIndex].IsSelectingToward = false;
        AddHpAndSkillBar(code, operatorComponent.gameObject.transform.position);
        OperatorCardComponentList[operatorInTeamIndex].IsDropped = true;
        
        var attackAreaIndexes = m_MapManager.Map.GetAttackAreaIndexes(blockIndex,operator_.Toward, operator_.AttackAreaInfo);
        operator_.InitByGameUIManager(OperatorCardComponentList[operatorInTeamIndex],attackAreaIndexes);
        return operator_;
    }
    
    /// <summary>
    /// Clears the flag, so InstantiateDroppedOperatorUi can open a new option popup.
    /// </summary>
    public void OnOperatorOut(OperatorComponent operatorComponent)
    {
        IsOperatorOptionOn = false;
    }

    // 领域内或领域外血条状态更新
    public void SetHpSliderVal(string operatorCode, float val)
    {
        // Codes without a bar, such as an operator that is not placed or has been removed, are
        // ignored.
        if (!m_OperatorHpBarDict.Keys.Contains(operatorCode)) return;
        m_OperatorHpBarDict[operatorCode].Slider.value = val;
    }

    public void SetSkillSliderVal(string operatorCode, float val)
    {
        if (!m_OperatorSkillBarDict.Keys.Contains(operatorCode)) return;
        m_OperatorSkillBarDict[operatorCode].Slider.value = val;
    }

    public void SetSkillBarColor(string operatorCode, Color color)
    {
        if (!m_OperatorSkillBarDict.Keys.Contains(operatorCode)) return;
        // Colors the slider's fill image, found through the child path "Fill Area" then "Fill".
        m_OperatorSkillBarDict[operatorCode].GameObject.transform.Find("Fill Area")
            .transform.Find("Fill").GetComponent<Image>().color = color;
    }

    /// <summary>
    /// This overload has no existence check, so an unknown enemy ID throws KeyNotFoundException.
    /// </summary>
    public void SetHpSliderVal(int enemyObjID, float val)
    {
        m_EnemyHpBarDict[enemyObjID].Slider.value = val;
    }

    // 干员血条
    public void AddHpAndSkillBar(string operatorCode, Vector3 operatorPos)
    {
        // Both bars are placed once, from the operator's position when it is dropped, using the
        // offsets computed at startup.
        var prefabHp = Resources.Load("Prefabs/UI/OperatorHpBar") as GameObject;
        var prefabSkill = Resources.Load("Prefabs/UI/SkillBar") as GameObject;
        var goHp = Instantiate(prefabHp, Canvas.transform);
        var goSkill = Instantiate(prefabSkill, Canvas.transform);
        
        var sliderHp = goHp.GetComponent<Slider>();
        var sliderSkill = goSkill.GetComponent<Slider>();
        var hpRectTransform = goHp.GetComponent<RectTransform>();
        var skillRectTransform = goSkill.GetComponent<RectTransform>();
        hpRectTransform.localScale = m_BarLocalScale;
        skillRectTransform.localScale = m_BarLocalScale;
        hpRectTransform.gameObject.SetActive(true);
        skillRectTransform.gameObject.SetActive(true);
        
        var screenPoint = (Vector2) Camera.main.WorldToScreenPoint(operatorPos);
        hpRectTransform.position = screenPoint + m_OperatorHPBarOffset;
        skillRectTransform.position = screenPoint + m_OperatorSkillBarOffset;
        
        // Dictionary.Add throws if the code already has a bar, so RemoveHpAndSkillBar must run
        // before the same operator gets new bars.
        m_OperatorHpBarDict.Add(operatorCode, new UiBar(goHp,sliderHp,hpRectTransform));
        m_OperatorSkillBarDict.Add(operatorCode,new UiBar(goSkill,sliderSkill,skillRectTransform));
    }

    /// <summary>
    /// Each bar kind is checked on its own, so removal works when only one exists, and a code with
    /// no bars is ignored.
    /// </summary>
    public void RemoveHpAndSkillBar(string operatorCode)
    {
        if (m_OperatorHpBarDict.Keys.Contains(operatorCode))
        {
            var hpBar = m_OperatorHpBarDict[operatorCode].GameObject;
            m_OperatorHpBarDict.Remove(operatorCode);
            Destroy(hpBar);
        }
            
        if (m_OperatorSkillBarDict.Keys.Contains(operatorCode))
        {
            var skillBar = m_OperatorSkillBarDict[operatorCode].GameObject;
            m_OperatorSkillBarDict.Remove(operatorCode);
            Destroy(skillBar);
        }
    }
    
    /// <summary>
    /// The new bar has no position yet; UpdateHpBarPosition places it.
    /// </summary>
    public void AddHpBar(int enemyObjID)
    {
        var prefab = Resources.Load("Prefabs/UI/EnemyHpBar") as GameObject;
        var hpbar = Instantiate(prefab, Canvas.transform);
        
        var slider = hpbar.GetComponent<Slider>();
        var rectTransform = hpbar.GetComponent<RectTransform>();
        
        rectTransform.localScale = m_BarLocalScale;
        rectTransform.gameObject.SetActive(true);
        
        m_EnemyHpBarDict.Add(enemyObjID,new UiBar(hpbar,slider,rectTransform));
    }
    
    /// <summary>
    /// Projects the world position to the screen and adds the offset. The bar is hidden when it
    /// falls outside 0 to Screen.width or 0 to Screen.height, and shown again once back inside. IDs
    /// without a bar are ignored.
    /// </summary>
    public void UpdateHpBarPosition(int enemyObjID, Vector3 position)
    {
        if (m_EnemyHpBarDict.Keys.Contains(enemyObjID))
        {
            var screenPoint = (Vector2) Camera.main.WorldToScreenPoint(position);
            var rectTransform = m_EnemyHpBarDict[enemyObjID].RectTransform;
            rectTransform.position = screenPoint + m_EnemyHPBarOffset;
            if (rectTransform.position.x < 0 || rectTransform.position.x > Screen.width
                                              || rectTransform.position.y < 0
                                              || rectTransform.position.y > Screen.height)
            {
                rectTransform.gameObject.SetActive(false);
            }
            else
            {
                rectTransform.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Reads the dictionary directly, so an unknown ID throws.
    /// </summary>
    public void RemoveHpBar(int enemyObjID)
    {
        var go = m_EnemyHpBarDict[enemyObjID].GameObject;
        m_EnemyHpBarDict.Remove(enemyObjID);
        Destroy(go);
    }

    /// <summary>
    /// A second popup is not opened while IsOperatorOptionOn is set; OnOperatorOut clears the flag.
    /// </summary>
    public void InstantiateDroppedOperatorUi(OperatorComponent operatorComponent)
    {
        if (!IsOperatorOptionOn)
        {
            var prefab = Resources.Load("Prefabs/UI/OperatorOption_UI");
            var go = Instantiate(prefab, Canvas.transform) as GameObject;
            
            go.transform.position =
                Camera.main.WorldToScreenPoint(operatorComponent.gameObject.transform.position);
            go.GetComponent<OperatorOptionComponent>().Init(this, m_OperatorManager, operatorComponent);
            IsOperatorOptionOn = true;
        }
    }

    /// <summary>
    /// Opens a block option popup at the block's screen position and passes it GameManager, the
    /// block's IInteractableBlock and the attack area, unless IsBlockOptionOn is already set.
    /// </summary>
    public void InstantiateBlockOptionUi(BlockComponent blockComponent, HashSet<string> attackArea)
    {
        if (!IsBlockOptionOn)
        {
            var prefab = Resources.Load("Prefabs/UI/BlockOption_UI");
            var go = Instantiate(prefab, Canvas.transform) as GameObject;
            
            go.transform.position =
                Camera.main.WorldToScreenPoint(blockComponent.gameObject.transform.position);
            
            go.GetComponent<BlockOptionComponent>().Init(
                GameManager, 
                blockComponent.GetComponent<IInteractableBlock>(),
                attackArea
                );
            
            IsBlockOptionOn = true;
        }
    }

    public void AddCurrentCost(int val)
    {
        CostComponent.AddCurrentCost(val);
    }

    // 费不够或者已经放置则关闭下面的干员卡片的选择性，左键点击卡片则不会出现商品图标并问招募
    public void TurnDroppedOperatorUiOff(bool mustOff)
    {
        var currentCost = CostComponent.GetCurrentCost();
        foreach (var card in OperatorCardComponentList)
        {
            if (mustOff)
            {
                card.turnOff();
                var index = card.OperatorInTeamIndex;
                if (AvailableOperatorCardIndexSet.Contains(index)) AvailableOperatorCardIndexSet.Remove(index);
            }
            else if (card.turnOffCheck(currentCost))
            {
                var index = card.OperatorInTeamIndex;
                if (AvailableOperatorCardIndexSet.Contains(index)) AvailableOperatorCardIndexSet.Remove(index);
            }
            
        }
    }

    /// <summary>
    /// Cards are added back only when no drag is in progress and fewer operators are dropped than
    /// the map's MaxOperators. With MaxOperators 8 and 8 dropped, nothing is added. Each card is
    /// added when turnOnCheck passes for the current cost.
    /// </summary>
    public void TurnDroppedOperatorUiOn()
    {
        if (!IsDraggingOperator 
            && m_MapManager.Map.MaxOperators > m_OperatorManager.DroppedOperatorList.Count)
        {
            var currentCost = CostComponent.GetCurrentCost();
            foreach (var card in OperatorCardComponentList)
            {
                if (card.turnOnCheck(currentCost))
                {
                    var index = card.OperatorInTeamIndex;
                    if (!AvailableOperatorCardIndexSet.Contains(index))
                        AvailableOperatorCardIndexSet.Add(index);
                }
            }
        }
    }

}
