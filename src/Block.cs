/*
 * Holds one map cell read from a file grid, with its world position and letter-number label once
 * SetPositionAndIndex runs; until then Index is null and Position is zero.
 */
using System.Text;
using UnityEngine;

public class Block
{
    public string Index { get; set; }
    public Vector3 Position { get; set; }
    public BlockType Type { get; set; }
    public BlockComponent BlockComponent { get; set; }
    public bool IsAvailable { get; set; }
    public bool HaveOperator { get; set; }
    private int m_FileRow;
    private int m_FileCol;

    public Block(int row, int col, BlockType blockType)
    {
        m_FileRow = row; m_FileCol = col;
        Type = blockType;
    }

    public BlockType SetPositionAndIndex(int mapWidth, int mapHeight)
    {
        // Centres the grid on the origin at one unit per cell: with width 5 and height 3, file row
        // 0 col 0 lands at x -2, z 1, and row 2 col 4 lands at x 2, z -1.
        float x = -(mapWidth - 1) / 2f + m_FileCol * 1;
        float z = (mapHeight - 1) / 2f - m_FileRow * 1;
        float y;
        // Height above ground depends only on the type; unlisted types sit at 0.
        switch (Type)
        {
            case BlockType.Invalid:
                y = 0.25f; break;
            case BlockType.Low:
                y = 0f; break;
            case BlockType.LowForbidden:
                y = 0f; break;
            case BlockType.High:
                y = 0.25f; break;
            case BlockType.HighForbidden:
                y = 0.25f; break;
            case BlockType.Start:
                y = 0.5f; break;
            case BlockType.End:
                y = 0.5f; break;
            case BlockType.DroneStart:
                y = 0.5f; break;
            default:
                y = 0f; break;
        }
        Position = new Vector3(x, y, z);
        Index = getMapBlockIndex(mapHeight, m_FileRow, m_FileCol);
        return Type;
    }

    // 数字をアルファベットに変換
    private string numberToChar(int number)
    {
        // Maps 1..26 to A..Z through ASCII (1 + 64 = 65 = 'A'); any other number yields a fixed
        // text instead of a letter.
        if (1 <= number && number <= 26)
        {
            int code = number + 64;
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
            byte[] byteArray = new byte[] { (byte)code };
            return asciiEncoding.GetString(byteArray);
        }
        return "数字不在转换范围内";
    }

    private string getMapBlockIndex(int mapHeight, int row, int col)
    {
        // Row 0 gets the highest letter, so with height 3, row 0 col 1 becomes C2 and row 2 col 1
        // becomes A2.
        int numberCol = col + 1;
        return numberToChar(mapHeight - row) + numberCol.ToString();
    }
}
