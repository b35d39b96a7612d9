using Unity.MLAgents;

public class PlainAgentComponent : Agent
{
}
