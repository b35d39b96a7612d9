/*
 * Drives an XCharts heatmap with one cell per map block. Start reads the map size from MapManager
 * and fills every cell with zero. UpdateData later writes one block's value, turning the map row
 * and column into chart coordinates.
 */
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using XCharts;

public class OperatorHpHeatmapComponent : MonoBehaviour
{
    public MapManager MapManager;
    public int Height;
    public int Width;
    public int MinValue;
    public int MaxValue;
    private HeatmapChart m_Chart;

    private string numberToChar(int number)
    {
        if (1 <= number && number <= 26)
        {
            int code = number + 64;
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
            byte[] byteArray = new byte[] { (byte)code };
            return asciiEncoding.GetString(byteArray);
        }
        return "数字不在转换范围内";
    }

    private void initHeatmap()
    {
        Width = MapManager.Map.Width;
        Height = MapManager.Map.Height;

        m_Chart.xAxis0.splitNumber = Width;
        m_Chart.yAxis0.splitNumber = Height;
        m_Chart.visualMap.max = MaxValue;
        m_Chart.visualMap.min = MinValue;
        // x runs outside y, so the point for column x and chart row y sits at series index x *
        // Height + y, which UpdateData relies on.
        for (int x = 0; x < Width; x++)
        {
            m_Chart.AddXAxisData((x + 1).ToString());
            for (int y = 0; y < Height; y++)
            {
                if (x == 0)
                {
                    m_Chart.AddYAxisData(numberToChar(y + 1));
                }
                m_Chart.AddData(0, new List<float> { x, y, 0 }, numberToChar(y + 1) + (x + 1).ToString());
            }
        }
    }

    public void UpdateData(int row, int col, float value)
    {
        // Map row 0 is the top row, so it goes to chart row Height - 1: with height 5, row 0 col 2
        // updates index 2 * 5 + 4 = 14.
        int heatmapChartY = Height - (row + 1);
        m_Chart.series.UpdateData(0, col * Height + heatmapChartY, new List<float> { col, heatmapChartY, value });
    }

    // Start is called before the first frame update
    void Start()
    {

        m_Chart = GetComponent<HeatmapChart>();
        initHeatmap();
    }

    // Update is called once per frame
    void Update()
    {

    }
}
