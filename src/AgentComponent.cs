using System.Collections.Generic;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;

public class AgentComponent : Agent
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
    const int MAX_TOWARD = 4;
    const int MAX_OPERATORS_IN_TEAM = 12;

    public override void Initialize()
    {
    }

    /// <summary>
    /// Builds the consecutive integers start..end inclusive. When start is end + 1 the list is
    /// empty, so a map that already fills a dimension masks nothing; for example, createList(15,
    /// 14) gives an empty list.
    /// </summary>
    List<int> createList(int start, int end)
    {
        List<int> result = new List<int>(new int[end - start + 1]);
        for (int i = 0, val = start; i < end - start + 1; i++, val++)
        {
            result[i] = val;
        }

        return result;
    }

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

    public override void CollectObservations(VectorSensor sensor)
    {
        // Vector observations are cost and base HP, then 7 values per squad card (cost, 2 + 2 + 2
        // one-hot). The vector size set for the agent has to match the number of cards.
        sensor.AddObservation(GameUIManager.CostComponent.GetCurrentCost());
        sensor.AddObservation(MapManager.Map.CurrentMapHP);

        int cardIndex = 0;
        foreach (string operatorCode in GameUIManager.OperatorCardCodeList)
        {
            OperatorInfo info = OperatorManager.GetOperatorInfo(operatorCode);
            int cost = info.StaticOperatorInfo.Cost;
            int operatorType = (int)info.StaticOperatorInfo.OperatorType;
            int healer = info.StaticOperatorInfo.IsHealer ? 0 : 1;
            // cardIndex counts card positions in list order, so it has to stay in step with the
            // indices held in AvailableOperatorCardIndexSet.
            int available = GameUIManager.AvailableOperatorCardIndexSet.Contains(cardIndex++) ? 0 : 1;
            sensor.AddObservation(cost);
            // Each one-hot has size 2, so operatorType must be 0 or 1.
            sensor.AddOneHotObservation(operatorType, 2);
            sensor.AddOneHotObservation(healer, 2);
            sensor.AddOneHotObservation(available, 2);
        }
    }

    public override void WriteDiscreteActionMask(IDiscreteActionMask actionMask)
    {
        Map map = MapManager.Map;
        // Rows from the current map height up to 14 lie off the map and are disabled in branch 0.
        // Columns are treated the same way in branch 1.
        List<int> invalidRows = createList(map.Height, MAX_MAP_HEIGHT - 1);
        List<int> invalidCols = createList(map.Width, MAX_MAP_WIDTH - 1);
        foreach (int row in invalidRows)
        {
            actionMask.SetActionEnabled(0, row, false);
        }

        foreach (int col in invalidCols)
        {
            actionMask.SetActionEnabled(1, col, false);
        }

        // Branch 2 layout as masked here: action 0 is retreat, 1 is skill, and card i owns the
        // MAX_TOWARD actions starting at i * 4 + 2. For example, card 3 owns actions 14 to 17.
        if (EnableMask)
        {
            // Mask invalid cost
            for (int i = 0; i < MAX_OPERATORS_IN_TEAM; i++)
            {
                if (!GameUIManager.AvailableOperatorCardIndexSet.Contains(i))
                {
                    // Only deploy actions of cards not in AvailableOperatorCardIndexSet are
                    // disabled here. Retreat and skill stay enabled and are checked later in
                    // IsInvalidAction.
                    int start = i * MAX_TOWARD + 1 + RETREAT_ACTION + ACTIVATE_SKILL_ACTION;
                    for (int j = start; j < start + MAX_TOWARD; j++)
                    {
                        actionMask.SetActionEnabled(2, j, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Check whether the action are valid based on BlockType and whether the action type of the operator.
    /// Note: This does not check the Cost of placing Operator, that is done by the WritteDiscreteActionMask 
    /// </summary>
    /// <param name="row"></param>
    /// <param name="col"></param>
    /// <param name="action"></param>
    /// <returns></returns>
    public bool IsInvalidAction(int row, int col, int action)
    {
        Map map = MapManager.Map;
        // Indexes the map's own grid, so row and col must be inside the map. The row and column
        // masks in WriteDiscreteActionMask keep them there.
        BlockType blockType = (BlockType) map.IntBlockTypes[row, col];
        // Second check: valid block, action type, no other operator on that block
        if (blockType != BlockType.High && blockType != BlockType.Low)
        {
            return true;
        }

        if (action == RETREAT_ACTION)
        {
            return !map.HaveOperator(row, col);
        }

        if (action == ACTIVATE_SKILL_ACTION)
        {
            // A skill can only be triggered when the tile's manual skill state is Ready.
            if (OperatorManager.ManualActivateSkillStates.GetValue(row, col) != (int)ManualActivateSkillState.Ready)
            {
                return true;
            }

            return false;
        }

        // Recovers the squad card index from the deploy action so the operator type and card
        // availability can be checked.
        int operatorInTeamIndex = (action - 1 - RETREAT_ACTION - ACTIVATE_SKILL_ACTION) / MAX_TOWARD;
        OperatorType operatorType = (OperatorType) GameUIManager.OperatorCardComponentList[operatorInTeamIndex]
            .OperatorInTeam.OperatorType;
        // Deploying onto a tile that already holds an operator is always invalid.
        if (map.HaveOperator(row, col))
        {
            return true;
        }

        // A High tile accepts only High operators and a Low tile only Low operators, and in both
        // cases the card must be available.
        if (blockType == BlockType.High)
        {
            if (operatorType != OperatorType.High)
            {
                return true;
            }

            if (!GameUIManager.AvailableOperatorCardIndexSet.Contains(operatorInTeamIndex))
            {
                return true;
            }
            return false;
        }
        else
        {
            if (operatorType != OperatorType.Low)
            {
                return true;
            }

            if (!GameUIManager.AvailableOperatorCardIndexSet.Contains(operatorInTeamIndex))
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Account for invalid action. Log more information if ExtraLog is enable
    /// </summary>
    /// <param name="actionBuffers"></param>
    public override void OnActionReceived(ActionBuffers actionBuffers)
    {
        int row = actionBuffers.DiscreteActions[0];
        int col = actionBuffers.DiscreteActions[1];
        int action = actionBuffers.DiscreteActions[2];
        // An invalid action only adds the penalty. The game state is left unchanged and the step
        // is still used up.
        if (IsInvalidAction(row, col, action))
        {
            AddReward(Global.REWARD_INVALID_ACTION);
            if (ExtraLog)
            {
                string blockIndex = MapManager.Map.GetBlockIndex(row, col);
                if (action == RETREAT_ACTION)
                {
                    Debug.LogFormat("INVALID-RETREAT-{0}", blockIndex);
                }
                else if (action == ACTIVATE_SKILL_ACTION)
                {
                    Debug.LogFormat("INVALID-SKILL-{0}", blockIndex);
                }
                else
                {
                    int operatorInTeamIndex = (action - 1 - RETREAT_ACTION - ACTIVATE_SKILL_ACTION) / MAX_TOWARD;
                    Debug.LogFormat("INVALID-DROP-{0}-{1}", blockIndex, operatorInTeamIndex);
                }
            }
        }
        else
        {
            if (action == RETREAT_ACTION)
            {
                // These MyLog lines carry the episode number and are written whether or not
                // ExtraLog is set.
                Debug.LogFormat("MyLog-Episode-{0}-{1}", GameManager.EpisodeCount, Global.LOG_RETREAT_OPERATOR);
                if (ExtraLog)
                {
                    string blockIndex = MapManager.Map.GetBlockIndex(row, col);
                    Debug.LogFormat("RETREAT-{0}", blockIndex);
                }

                OperatorManager.RetreatOperatorPipeline(row, col);
            }
            else if (action == ACTIVATE_SKILL_ACTION)
            {
                Debug.LogFormat("MyLog-Episode-{0}-{1}", GameManager.EpisodeCount, Global.LOG_ACTIVATE_SKILL);
                if (ExtraLog)
                {
                    string blockIndex = MapManager.Map.GetBlockIndex(row, col);
                    Debug.LogFormat("SKILL-{0}", blockIndex);
                }

                OperatorManager.ActivateSkillPipeline(row, col);
            }
            else
            {
                int operatorInTeamIndex = (action - 1 - RETREAT_ACTION - ACTIVATE_SKILL_ACTION) / MAX_TOWARD;
                string blockIndex = MapManager.Map.GetBlockIndex(row, col);
                // Direction is taken from the same offset modulo 4, plus 1, so it falls in 1..4
                // and never takes the Toward value 0.
                Toward toward = (Toward) ((action - 1 - RETREAT_ACTION - ACTIVATE_SKILL_ACTION) % MAX_TOWARD + 1);
                Debug.LogFormat("MyLog-Episode-{0}-{1}", GameManager.EpisodeCount, Global.LOG_DROP_OPERATOR);
                if (ExtraLog)
                {
                    Debug.LogFormat("DROP-{0}-{1}", blockIndex, operatorInTeamIndex);
                }

                // The deploy call takes the block index string rather than row and column.
                OperatorManager.DropOperatorPipeline(operatorInTeamIndex, blockIndex, toward);
            }
        }
    }


    public override void Heuristic(in ActionBuffers actionsOut)
    {
    }

    /// <summary>
    /// Utilize trained model for each action with a couple of seconds in between.
    /// Require removing Decision Requester component
    /// https://forum.unity.com/threads/control-how-often-an-agent-takes-a-decision.997242/#post-6445131
    /// </summary>
    public void FixedUpdate()
    {
        // Decisions are requested only from this timer, so the agent needs no Decision Requester
        // component, or decisions would be requested twice.
        WaitTimeInference();

    }

    /// <summary>
    /// Utilize trained model for each action with a couple of seconds in between.
    /// https://forum.unity.com/threads/control-how-often-an-agent-takes-a-decision.997242/#post-6445131
    /// </summary>
    void WaitTimeInference()
    {
        // The check is strictly greater than, so with a threshold of 0 a decision is requested
        // every other fixed step. Time spent in steps that request a decision is not counted.
        if (m_TimeSinceDecision > TimeBetweenDecisionsAtInference)
        {
            m_TimeSinceDecision = 0f;

            // Request a decision
            RequestDecision();
        }
        else
        {
            // The timer uses fixed steps, so its pace follows the physics timestep, not the frame
            // rate.
            m_TimeSinceDecision += Time.fixedDeltaTime;
        }
    }
}
