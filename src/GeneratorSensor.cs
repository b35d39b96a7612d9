/*
 * Writes the generator agent's observation from the live map and cursor. For each cell of the
 * fixed MAX_MAP_HEIGHT by MAX_MAP_WIDTH grid, it sets a one-hot vector over the block type values
 * in MapManager.Map.BlockTypes. For Narrow and Turtle it then adds one channel that is 1 only at
 * the agent's CursorRow and CursorCol. The constructor fixes the shape from the representation,
 * and each Write rebuilds the whole tensor. No compression is used, and Update and Reset keep no
 * state.
 */
using Unity.MLAgents.Sensors;

/// <summary>
/// One-hot block types of the 15x15 map (0 = off the map or Invalid, as in Map.BlockTypes), plus a
/// channel marking the cursor for the Narrow and Turtle representations.
/// </summary>
public class GeneratorSensor : ISensor
{
    /// <summary>
    /// Channel i is 1 where the cell's value is i, for i from 0 to Last. The cursor channel, when
    /// present, is at index NUM_BLOCK_TYPES.
    /// </summary>
    public static int NUM_BLOCK_TYPES = (int)BlockType.Last + 1;
    private MapManager m_MapManager;
    private GeneratorAgentComponent m_GeneratorAgentComponent;
    private bool m_HasCursor;
    private ObservationSpec m_ObservationSpec;
    private string m_Name;

    public GeneratorSensor(GameManager gameManager, GeneratorAgentComponent generatorAgentComponent, Representation representation, string name)
    {
        m_MapManager = gameManager.MapManager;
        m_GeneratorAgentComponent = generatorAgentComponent;
        m_HasCursor = representation != Representation.Wide;
        m_Name = name;
        m_ObservationSpec = ObservationSpec.Visual(ArknightSensor.MAX_MAP_HEIGHT, ArknightSensor.MAX_MAP_WIDTH, NUM_BLOCK_TYPES + (m_HasCursor ? 1 : 0));
    }

    public ObservationSpec GetObservationSpec()
    {
        return m_ObservationSpec;
    }

    public int Write(ObservationWriter writer)
    {
        int numWritten = 0;
        for (int row = 0; row < ArknightSensor.MAX_MAP_HEIGHT; row++)
        {
            for (int col = 0; col < ArknightSensor.MAX_MAP_WIDTH; col++)
            {
                // A cell value outside 0 to NUM_BLOCK_TYPES - 1 leaves all of that cell's type
                // channels at 0.
                int blockType = m_MapManager.Map.BlockTypes.GetValue(row, col);
                for (int i = 0; i < NUM_BLOCK_TYPES; i++)
                {
                    writer[row, col, i] = i == blockType ? 1.0f : 0.0f;
                    numWritten++;
                }

                if (m_HasCursor)
                {
                    bool isCursor = row == m_GeneratorAgentComponent.CursorRow && col == m_GeneratorAgentComponent.CursorCol;
                    writer[row, col, NUM_BLOCK_TYPES] = isCursor ? 1.0f : 0.0f;
                    numWritten++;
                }
            }
        }
        // The count is height * width * (NUM_BLOCK_TYPES + 1 if there is a cursor, else + 0),
        // which matches the spec's size.
        return numWritten;
    }

    public byte[] GetCompressedObservation()
    {
        return null;
    }

    public void Update()
    {
    }

    public void Reset()
    {
    }

    public CompressionSpec GetCompressionSpec()
    {
        return CompressionSpec.Default();
    }

    public string GetName()
    {
        return m_Name;
    }
}
