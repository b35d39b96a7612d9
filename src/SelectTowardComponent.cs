/*
 * Handles the direction-picking step while an operator is being placed. init hands each arrow the
 * operator's game object and this component, points the cancel button back here, stores the
 * managers and marks the team card as selecting; it has to run before either ending. cancelDrop
 * clears that mark and destroys the operator object along with this one. DropOperator registers
 * the operator with the UI, operator and map managers, then destroys only this picker.
 */
using System.Collections.Generic;
using UnityEngine;

public class SelectTowardComponent : MonoBehaviour
{
    public List<ArrowComponent> ArrowComponents;
    public CancelDropOperatorButtonComponent CancelDropOperatorButtonComponent;

    OperatorComponent m_OperatorComponent;
    GameUIManager m_GameUIManager;
    OperatorManager m_OperatorManager;
    MapManager m_MapManager;
    EnemyManager m_EnemyManager;
    string m_Index;
    OperatorCardComponent m_operatorInTeamComponent;

    void Start()
    {
    }

    void Update()
    {
    }

    public void init(GameUIManager gameUIManager, OperatorManager operatorManager, EnemyManager enemyManager, MapManager mapManager, string index, OperatorCardComponent operatorInTeamComponent, OperatorComponent operatorComponent)
    {
        foreach (ArrowComponent arrow in ArrowComponents)
        {
            arrow.Init(operatorComponent.gameObject, this);
        }
        CancelDropOperatorButtonComponent.SelectTowardComponent = this;
        m_Index = index;
        m_GameUIManager = gameUIManager;
        m_OperatorManager = operatorManager;
        m_EnemyManager = enemyManager;
        m_MapManager = mapManager;
        m_operatorInTeamComponent = operatorInTeamComponent;
        m_OperatorComponent = operatorComponent;
        operatorInTeamComponent.IsSelectingToward = true;
    }

    public void cancelDrop()
    {
        m_operatorInTeamComponent.IsSelectingToward = false;
        m_GameUIManager.TurnDroppedOperatorUiOn();
        Destroy(m_OperatorComponent.gameObject);
        Destroy(gameObject);
    }

    public void DropOperator()
    {
        // The returned Operator supplies the attack area indexes whose blocks are reset to the
        // empty color below.
        Operator droppedOperator = m_GameUIManager.DropOperator(m_OperatorComponent, m_Index);
        m_OperatorManager.DropOperator(m_OperatorComponent);
        m_MapManager.DropOperator(m_Index);
        m_MapManager.Map.SetBlocksColor(droppedOperator.AttackAreaIndexes, Global.COLOR_BLOCK_EMPTY);
        m_GameUIManager.TurnDroppedOperatorUiOn();
        // Once the dropped count reaches the map's limit, the UI that was just turned on is turned
        // off again.
        if (m_OperatorManager.DroppedOperatorList.Count == m_MapManager.Map.MaxOperators)
        {
            m_GameUIManager.TurnDroppedOperatorUiOff(true);
        }
        Destroy(gameObject);
    }
}
