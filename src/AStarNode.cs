/// <summary>
/// Empty node type; its parameterless constructor sets no state.
/// </summary>
public class AStarNode
{
	public AStarNode()
	{
	}
}
