using UnityEngine;

/// <summary>
/// Scene hook holding manager references; the map size constants cap a 15 by 15 grid.
/// </summary>
public class Test : MonoBehaviour
{
    public MapManager MapManager;
    public AttackManager AttackManager;
    public OperatorManager OperatorManager;
    public WaveManager WaveManager;

    private const int MAX_MAP_HEIGHT = 15;
    private const int MAX_MAP_WIDTH = 15;

    /// <summary>
    /// Provider that returns zero for every cell.
    /// </summary>
    public float DumbProvider(int row, int col)
    {
        return 0;
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    static void DestroyTexture(Texture2D texture)
    {
        // Destroy is deferred and unavailable outside play mode in the editor, so DestroyImmediate
        // is used there.
        if (Application.isEditor)
        {
            DestroyImmediate(texture);
        }
        else
        {
            Destroy(texture);
        }
    }
}
