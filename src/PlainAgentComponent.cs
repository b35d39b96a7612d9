using System.Collections.Generic;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using UnityEngine;
using Utils;

/// <summary>
/// Solver that acts on lists rather than on map cells: branch 0 is the action (retreat, skill, or
/// a card with a facing), branches 1 and 2 a position in PlainAgentUtil's low and high block
/// lists, branch 3 the n-th dropped operator for retreat or the n-th usable skill.
/// </summary>
public class PlainAgentComponent : Agent
{
    private bool m_FirstStart = true;
    public GameManager GameManager;
    public GameUIManager GameUIManager;
    public OperatorManager OperatorManager;
    public MapManager MapManager;
    public bool ExtraLog;
    public bool EnableMask;
    public float TimeBetweenDecisionsAtInference;
    private float m_TimeSinceDecision;
    const int MAX_MAP_HEIGHT = 15;
    const int MAX_MAP_WIDTH = 15;
    const int RETREAT_ACTION = 0;
    const int ACTIVATE_SKILL_ACTION = 1;
    const int DROP_ACTION = 2;
    const int MAX_TOWARD = 4;
    const int MAX_OPERATORS_IN_TEAM = 12;

    /// <summary>
    /// The first episode runs on the game as it was set up. Every later episode resets the game
    /// here before observations are collected, and so does every game over of the generator modes,
    /// where the agent stays disabled and has no first episode of its own.
    /// </summary>
    public override void OnEpisodeBegin()
    {
        Debug.LogFormat("MyLog-Episode-{0}-{1}", GameManager.EpisodeCount, Global.LOG_EPISODE_START);
        if (m_FirstStart && enabled)
        {
            m_FirstStart = false;
        }
        else
        {
            GameManager.ResetGame(false);
        }
    }

    public override void WriteDiscreteActionMask(IDiscreteActionMask actionMask)
    {
        PlainAgentUtil plainAgentUtil = Singleton<PlainAgentUtil>.GetInstance();
        // Positions past the end of each block list and operator indexes past the map's maximum
        // are disabled, like the rows and columns off the map in AgentComponent.
        for (int i = plainAgentUtil.GetLowBlockIndexList().Count; i < MAX_MAP_HEIGHT * MAX_MAP_WIDTH; i++)
        {
            actionMask.SetActionEnabled(1, i, false);
        }

        for (int i = plainAgentUtil.GetHighBlockIndexList().Count; i < MAX_MAP_HEIGHT * MAX_MAP_WIDTH; i++)
        {
            actionMask.SetActionEnabled(2, i, false);
        }

        for (int i = MapManager.Map.MaxOperators; i < MAX_OPERATORS_IN_TEAM; i++)
        {
            actionMask.SetActionEnabled(3, i, false);
        }

        if (EnableMask)
        {
            // Deploy actions of cards not available and blocks that hold an operator are disabled.
            // Retreat and skill stay enabled and are checked later in IsInvalidAction.
            for (int i = 0; i < MAX_OPERATORS_IN_TEAM; i++)
            {
                if (!GameUIManager.AvailableOperatorCardIndexSet.Contains(i))
                {
                    int start = i * MAX_TOWARD + DROP_ACTION;
                    for (int j = start; j < start + MAX_TOWARD; j++)
                    {
                        actionMask.SetActionEnabled(0, j, false);
                    }
                }
            }

            foreach (int i in plainAgentUtil.GetHaveOperatorLowBlockIndexList())
            {
                actionMask.SetActionEnabled(1, i, false);
            }

            foreach (int i in plainAgentUtil.GetHaveOperatorHighBlockIndexList())
            {
                actionMask.SetActionEnabled(2, i, false);
            }
        }
    }

    /// <summary>
    /// The block of a drop is taken from the list of the card's operator type.
    /// </summary>
    string getBlockIndex(int operatorInTeamIndex, ActionSegment<int> discreteActions)
    {
        if ((OperatorType)GameUIManager.GetOperatorType(operatorInTeamIndex) == OperatorType.Low)
        {
            return Singleton<PlainAgentUtil>.GetInstance().GetLowBlockIndexList()[discreteActions[1]];
        }
        return Singleton<PlainAgentUtil>.GetInstance().GetHighBlockIndexList()[discreteActions[2]];
    }

    /// <summary>
    /// Retreat needs the n-th dropped operator, skill the n-th usable skill, and a drop an
    /// available card on a block without an operator.
    /// </summary>
    public bool IsInvalidAction(int action, int operatorIndex, string blockIndex)
    {
        if (action == RETREAT_ACTION)
        {
            return operatorIndex >= OperatorManager.DroppedOperatorList.Count;
        }

        if (action == ACTIVATE_SKILL_ACTION)
        {
            return operatorIndex >= OperatorManager.CanActivateSkillOperatorIndexList.Count;
        }

        int operatorInTeamIndex = (action - DROP_ACTION) / MAX_TOWARD;
        if (MapManager.Map.BlockIndexToBlockMap[blockIndex].HaveOperator)
        {
            return true;
        }

        return !GameUIManager.AvailableOperatorCardIndexSet.Contains(operatorInTeamIndex);
    }

    /// <summary>
    /// Account for invalid action. Log more information if ExtraLog is enable
    /// </summary>
    public override void OnActionReceived(ActionBuffers actionBuffers)
    {
        int action = actionBuffers.DiscreteActions[0];
        int operatorIndex = actionBuffers.DiscreteActions[3];
        int operatorInTeamIndex = (action - DROP_ACTION) / MAX_TOWARD;
        string blockIndex = action >= DROP_ACTION ? getBlockIndex(operatorInTeamIndex, actionBuffers.DiscreteActions) : null;
        if (IsInvalidAction(action, operatorIndex, blockIndex))
        {
            AddReward(Global.REWARD_INVALID_ACTION);
            if (ExtraLog)
            {
                if (action == RETREAT_ACTION)
                {
                    Debug.LogFormat("INVALID-RETREAT-{0}", operatorIndex);
                }
                else if (action == ACTIVATE_SKILL_ACTION)
                {
                    Debug.LogFormat("INVALID-SKILL-{0}", operatorIndex);
                }
                else
                {
                    Debug.LogFormat("INVALID-DROP-{0}-{1}", blockIndex, operatorInTeamIndex);
                }
            }
        }
        else
        {
            if (action == RETREAT_ACTION)
            {
                Debug.LogFormat("MyLog-Episode-{0}-{1}", GameManager.EpisodeCount, Global.LOG_RETREAT_OPERATOR);
                if (ExtraLog)
                {
                    Debug.LogFormat("RETREAT-{0}", OperatorManager.DroppedOperatorList[operatorIndex].Operator.Index);
                }

                OperatorManager.RetreatOperatorPipeline(operatorIndex);
            }
            else if (action == ACTIVATE_SKILL_ACTION)
            {
                int operatorListIndex = OperatorManager.CanActivateSkillOperatorIndexList[operatorIndex];
                Debug.LogFormat("MyLog-Episode-{0}-{1}", GameManager.EpisodeCount, Global.LOG_ACTIVATE_SKILL);
                if (ExtraLog)
                {
                    Debug.LogFormat("SKILL-{0}", OperatorManager.DroppedOperatorList[operatorListIndex].Operator.Index);
                }

                OperatorManager.ActivateSkillPipeline(operatorListIndex);
            }
            else
            {
                Toward toward = (Toward) ((action - DROP_ACTION) % MAX_TOWARD + 1);
                Debug.LogFormat("MyLog-Episode-{0}-{1}", GameManager.EpisodeCount, Global.LOG_DROP_OPERATOR);
                if (ExtraLog)
                {
                    Debug.LogFormat("DROP-{0}-{1}", blockIndex, operatorInTeamIndex);
                }

                OperatorManager.DropOperatorPipeline(operatorInTeamIndex, blockIndex, toward);
            }
        }
    }

    /// <summary>
    /// Decisions are requested only from this timer, so the agent needs no Decision Requester
    /// component.
    /// </summary>
    public void FixedUpdate()
    {
        WaitTimeInference();
    }

    void WaitTimeInference()
    {
        if (m_TimeSinceDecision > TimeBetweenDecisionsAtInference)
        {
            m_TimeSinceDecision = 0f;
            RequestDecision();
        }
        else
        {
            m_TimeSinceDecision += Time.fixedDeltaTime;
        }
    }
}
