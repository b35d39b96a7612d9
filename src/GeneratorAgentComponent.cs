using Unity.MLAgents;

public class GeneratorAgentComponent : Agent
{
}
