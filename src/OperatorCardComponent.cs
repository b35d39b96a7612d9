/*
 * Deployment card in the team bar. It shows the cost and the redeploy countdown, greys itself out
 * when it cannot be used, and drives drag-to-deploy. init must supply the UI manager, map manager,
 * canvas and card data before the card is dragged or starts a cooldown. Dragging spawns a UI
 * preview that follows the mouse and highlights map blocks; ending the drag removes both. When the
 * deployed operator leaves, onOperatorOut starts the redeploy cooldown that Update counts down.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OperatorCardComponent : MonoBehaviour
{
    public OperatorCard OperatorInTeam { get; set; }
    private GameObject m_OperatorObj_UI;
    private CanvasGroup m_CanvasGroup;
    private GameUIManager m_GameUIManager;
    private MapManager m_MapManager;
    private Canvas m_Canvas;
    public Text Cost;
    public Text Time;
    public Image BlackMask;
    public Image RedMask;
    public int CostInt { get; set; }
    public int OperatorInTeamIndex { get; set; }
    public bool IsDropped { get; set; }
    public bool IsSelectingToward { get; set; }
    public bool IsCDing { get; set; }
    private float m_timer;

    private void Awake()
    {
        m_CanvasGroup = GetComponent<CanvasGroup>();
        // The cost is read from the Cost label's text, so that text must be a plain integer or
        // int.Parse throws.
        CostInt = int.Parse(Cost.text);
    }
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (IsCDing)
        {
            m_timer -= UnityEngine.Time.deltaTime;
            if (m_timer >= 0)
            {
                // Shows whole seconds rounded up: 2.3 s left displays 3.
                Time.text = Mathf.CeilToInt(m_timer).ToString();
            }
            else
            {
                // When the cooldown is over, the red mask and the countdown are cleared and the UI
                // manager turns the dropped-operator UI back on.
                IsCDing = false;
                RedMask.color = Global.COLOR_OPERATOR_CARD_MASK_OFF;
                Time.text = "";
                m_GameUIManager.TurnDroppedOperatorUiOn();
            }
        }
    }
    #region drag card start
    public void init(GameUIManager gameUIManager, MapManager mapManager, Canvas canvas, OperatorCard operatorInTeam)
    {
        m_GameUIManager = gameUIManager;
        m_MapManager = mapManager;
        m_Canvas = canvas;
        OperatorInTeam = operatorInTeam;
    }
    public void turnOff()
    {
        BlackMask.color = Global.COLOR_OPERATOR_CARD_MASK_BLACK;
        m_CanvasGroup.blocksRaycasts = false;
    }
    public bool turnOffCheck(int cost)
    {
        // Disables the card while a direction is being chosen, once it is deployed, or when the
        // current cost is below its price; the cooldown is not part of this check.
        if (IsSelectingToward || IsDropped || cost < CostInt)
        {
            BlackMask.color = Global.COLOR_OPERATOR_CARD_MASK_BLACK;
            m_CanvasGroup.blocksRaycasts = false;
            return true;
        }
        return false;


    }
    public bool turnOnCheck(int cost)
    {
        // Enabling needs all four conditions, including no cooldown, so a card in cooldown stays
        // disabled even with enough cost.
        if (!IsSelectingToward && !IsDropped && cost >= CostInt && !IsCDing)
        {
            BlackMask.color = Global.COLOR_OPERATOR_CARD_MASK_OFF;
            m_CanvasGroup.blocksRaycasts = true;
            return true;
        }
        return false;

    }

    public void onOperatorOut()
    {
        IsCDing = true;
        // Removes this card from the available set and starts the countdown from the card's
        // RedeployTime.
        m_GameUIManager.AvailableOperatorCardIndexSet.Remove(OperatorInTeamIndex);
        BlackMask.color = Global.COLOR_OPERATOR_CARD_MASK_OFF;
        RedMask.color = Global.COLOR_OPERATOR_CARD_MASK_RED;
        m_timer = OperatorInTeam.RedeployTime;
    }

    public void onResetGame()
    {
        IsCDing = false;
        RedMask.color = Global.COLOR_OPERATOR_CARD_MASK_OFF;
        Time.text = "";
        m_GameUIManager.TurnDroppedOperatorUiOn();
        m_GameUIManager.TurnDroppedOperatorUiOff(false);
    }

    public void OnBeginDrag()
    {

        // The preview prefab is loaded from Resources under Prefabs/UI, named as the operator code
        // followed by _UI.
        m_OperatorObj_UI = (GameObject)Resources.Load("Prefabs/UI/" + OperatorInTeam.OperatorCode + "_UI");
        m_OperatorObj_UI = Instantiate(m_OperatorObj_UI, m_Canvas.transform);
        m_OperatorObj_UI.transform.position = Input.mousePosition;
        // Colours the blocks for this operator type green for the duration of the drag; OnEndDrag
        // resets them to the empty colour.
        m_MapManager.Map.SetBlocksColor(OperatorInTeam.OperatorType, Global.COLOR_BLOCK_GREEN, true);
        m_GameUIManager.DraggingOperatorInTeamIndex = OperatorInTeamIndex;
        m_GameUIManager.IsDraggingOperator = true;
        m_GameUIManager.TurnDroppedOperatorUiOff(true);
        m_GameUIManager.CanDropOperator = true;
    }

    public void OnDrag()
    {
        m_OperatorObj_UI.transform.position = Input.mousePosition;
    }

    public void OnEndDrag()
    {
        Destroy(m_OperatorObj_UI);
        m_MapManager.Map.SetBlocksColor(OperatorInTeam.OperatorType, Global.COLOR_BLOCK_EMPTY, false);
        m_GameUIManager.IsDraggingOperator = false;
        m_GameUIManager.TurnDroppedOperatorUiOn();
        m_GameUIManager.CanDropOperator = false;

    }



    #endregion drag card end

}
