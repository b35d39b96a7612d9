/*
 * Editor-side test harness that runs single agent actions by hand. Each test method turns the
 * inspector's BlockIndex into a row and column and asks the AgentComponent on the same GameObject
 * whether the action code is invalid. It runs the matching OperatorManager pipeline only when the
 * code is valid. The AgentComponent reference is fetched in Start, so Start has to run before any
 * test method is used.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

public class AgentTestComponent : MonoBehaviour
{
    public OperatorManager OperatorManager;
    public MapManager MapManager;
    public GameManager GameManager;
    AgentComponent m_AgentComponent;
    public string BlockIndex;
    public Toward Toward;
    public int OperatorInTeamIndex;

    public void ActivateSkillTest()
    {
        (int row, int col) = MapManager.Map.GetRowCol(BlockIndex);
        if (m_AgentComponent.IsInvalidAction(row, col, 1))
        {
            Debug.Log("TEST: INVALID SKILL");
            return;
        }

        Debug.Log("TEST: VALID SKILL");
        OperatorManager.ActivateSkillPipeline(row, col);
    }

    public void DropOperatorTest()
    {

        (int row, int col) = MapManager.Map.GetRowCol(BlockIndex);
        // Drop codes start at 2, after retreat (0) and skill (1), and take four codes per team
        // slot, one per direction; for example, slot 3 gives codes 14 to 17.
        int firstAction = 2 + OperatorInTeamIndex * 4;
        List<int> actions = new List<int>();
        actions.Add(firstAction);
        actions.Add(firstAction + 1);
        actions.Add(firstAction + 2);
        actions.Add(firstAction + 3);
        foreach (int action in actions)
        {
            if (m_AgentComponent.IsInvalidAction(row, col, action))
            {
                Debug.LogFormat("TEST: INVALID ACTION {0}", action);
            }
            else
            {
                Debug.LogFormat("TEST: VALID ACTION {0}", action);
            }
        }

        // For drops, IsInvalidAction looks only at the team slot, so the four codes above give the
        // same answer and firstAction stands for all of them; the drop itself uses the inspector's
        // Toward.
        if (m_AgentComponent.IsInvalidAction(row, col, firstAction))
        {
            Debug.Log("TEST: INVALID DROP");
            return;
        }

        Debug.Log("TEST: VALID DROP");
        OperatorManager.DropOperatorPipeline(OperatorInTeamIndex, BlockIndex, Toward);
    }

    public void RetreatOperatorTest()
    {
        (int row, int col) = MapManager.Map.GetRowCol(BlockIndex);
        if (m_AgentComponent.IsInvalidAction(row, col, 0))
        {
            Debug.Log("TEST: INVALID RETREAT");
            return;
        }

        Debug.Log("TEST: VALID RETREAT");
        OperatorManager.RetreatOperatorPipeline(row, col);
    }

    public void PrintEnemyHp()
    {
        (int row, int col) = MapManager.Map.GetRowCol(BlockIndex);
        float result = MapManager.Map.EnemyHp.GetNormalizedValue(row, col);
        Debug.LogFormat("INDEX: {0}, VALUE: {1}", BlockIndex, result);
    }
    public void ResetGame()
    {
        GameManager.ResetGame(false);
    }

    public void TempTest()
    {
        Debug.Log(Mathf.Approximately(0, 0));
    }

    void Start()
    {
        m_AgentComponent = this.gameObject.GetComponent<AgentComponent>();
    }

    void Update()
    {

    }
}
