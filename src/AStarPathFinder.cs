/// <summary>
/// Stores the given Map in a field and does no other work.
/// </summary>
public class AStarPathFinder
{
	private Map m_Map;
	public AStarPathFinder(Map map)
	{
		m_Map = map;
	}
}
