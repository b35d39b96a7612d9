/*
 * Draws map-sized heatmap charts for a set of observation grids. Start registers the data names
 * and source grids for the two one-hot charts, then calls initCharts, which sets each chart's
 * axes, color range and one data point per cell. UpdateData later rewrites a single cell using the
 * same cell-to-index layout initCharts built. Map row 0 is drawn at the top, since grid rows are
 * flipped against the chart's y axis.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XCharts;

public class ChartManager : SerializedMonoBehaviour
{
    public MapManager MapManager;
    public OperatorManager OperatorManager;
    public Dictionary<ChartName, HeatmapChart> ChartNameToHeatmapChartMap = new Dictionary<ChartName, HeatmapChart>();
    int m_MapWidth;
    int m_MapHeight;
    /// <summary>
    /// Category count per one-hot chart, used as the top of its color range; it equals the length
    /// of the matching names list.
    /// </summary>
    Dictionary<ChartName, int> m_OneHotChartNameToNumMap = new Dictionary<ChartName, int>()
    {
        {ChartName.ManualActivateSkillStates,5},
        {ChartName.BlockType,9},
    };


    /// <summary>
    /// Index i names one-hot value i, so values must stay within 0 to 4 here and 0 to 8 for block
    /// types.
    /// </summary>
    List<string> m_ManualActivateSkillStateDataNames = new List<string>()
    {
        "Out","None","CD","Ready","Act"
    };

    List<string> m_BlockTypeDataNames = new List<string>()
    {
        "Inv","Low","High","Sta","End","DSta","LForb","HForb","SDev"
    };

    /// <summary>
    /// Maps 1 to 26 onto A to Z by adding 64 to get the ASCII code, so 3 gives 67, which is C. Any
    /// other number returns a fixed message text, so a map taller than 26 gets that text as labels.
    /// </summary>
    string numberToChar(int number)
    {
        if (1 <= number && 26 >= number)
        {
            int asciiCode = number + 64;
            System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();
            byte[] byteArray = new byte[] { (byte)asciiCode };
            return asciiEncoding.GetString(byteArray);
        }
        else
        {
            return "数字不在转换范围内";
        }
    }
    Dictionary<ChartName, ObservationInfo.OneHotObservationInfo> m_ChartNameToOneHotObsInfoMap = new Dictionary<ChartName, ObservationInfo.OneHotObservationInfo>();
    Dictionary<ChartName, List<string>> m_OneHotChartNameToDataNames = new Dictionary<ChartName, List<string>>();
    /// <summary>
    /// Charts in neither set keep their own color range and get axis labels but no data points.
    /// </summary>
    HashSet<ChartName> m_OneHotChart = new HashSet<ChartName>()
    {
        ChartName.ManualActivateSkillStates,ChartName.BlockType
    };
    HashSet<ChartName> m_FloatChart = new HashSet<ChartName>()
    {
        ChartName.OperatorHp,ChartName.EnemyHp
    };

    /// <summary>
    /// Columns are the outer loop and rows the inner, so the point for column i and chart row j
    /// sits at position i * height + j, the layout UpdateData relies on. Y labels are added only
    /// during the first column so each appears once.
    /// </summary>
    void initCharts()
    {
        m_MapWidth = MapManager.Map.Width;
        m_MapHeight = MapManager.Map.Height;
        foreach (var chartName in ChartNameToHeatmapChartMap.Keys)
        {
            var heatmapChart = ChartNameToHeatmapChartMap[chartName];

            heatmapChart.xAxis0.splitNumber = m_MapWidth;
            heatmapChart.yAxis0.splitNumber = m_MapHeight;

            if (m_OneHotChart.Contains(chartName))
            {
                heatmapChart.visualMap.max = m_OneHotChartNameToNumMap[chartName];
                heatmapChart.visualMap.min = 0;
            }

            else if (m_FloatChart.Contains(chartName))
            {
                heatmapChart.visualMap.max = 1;
                heatmapChart.visualMap.min = 0;
            }
            for (int i = 0; i < m_MapWidth; i++)
            {
                heatmapChart.AddXAxisData((i + 1).ToString());

                for (int j = 0; j < m_MapHeight; j++)
                {
                    if (i == 0)
                        heatmapChart.AddYAxisData(numberToChar(j + 1));

                    if (m_OneHotChart.Contains(chartName))
                    {
                        // Chart row j shows grid row height - (j + 1): with height 5, chart row 0
                        // shows grid row 4.
                        var heatmapChartY = m_MapHeight - (j + 1);
                        var dataNameInt = m_ChartNameToOneHotObsInfoMap[chartName].GetValue(heatmapChartY, i);
                        heatmapChart.AddData(0,new List<float>() { i, j, dataNameInt }, m_OneHotChartNameToDataNames[chartName][dataNameInt]);
                    }

                    else if (m_FloatChart.Contains(chartName))
                    {
                        // Float cells start at 0 and are named by row letter and column number,
                        // such as A1 for j = 0, i = 0.
                        heatmapChart.AddData(0, new List<float>() { i, j, 0 }, numberToChar(j + 1)+(i + 1));
                    }

                }
            }

        }

    }

    /// <summary>
    /// Example with height 5: row 0, col 2 gives chart y 4 and index 2 * 5 + 4 = 14. For one-hot
    /// charts value is cast to int to pick the name, so it must be a whole category index.
    /// </summary>
    public void UpdateData(ChartName chartName, int row, int col, float value)
    {
        var heatmapChart = ChartNameToHeatmapChartMap[chartName];
        var heatmapChartY = m_MapHeight - (row + 1);

        var index = col * m_MapHeight + heatmapChartY;
        heatmapChart.series.UpdateData(0, index, new List<float>() { col, heatmapChartY, value });
        if (m_OneHotChart.Contains(chartName))
        {
            heatmapChart.series.UpdateDataName(0, index, m_OneHotChartNameToDataNames[chartName][(int)value]);
        }
    }

    /// <summary>
    /// Both maps must be filled before initCharts reads them, and OperatorManager and
    /// MapManager.Map must already hold their grids when Start runs.
    /// </summary>
    void Start()
    {
        m_OneHotChartNameToDataNames.Add(ChartName.ManualActivateSkillStates, m_ManualActivateSkillStateDataNames);
        m_ChartNameToOneHotObsInfoMap.Add(ChartName.ManualActivateSkillStates, OperatorManager.ManualActivateSkillStates);

        m_OneHotChartNameToDataNames.Add(ChartName.BlockType, m_BlockTypeDataNames);
        m_ChartNameToOneHotObsInfoMap.Add(ChartName.BlockType, MapManager.Map.BlockTypes);

        initCharts();
    }


    void Update()
    {

    }
}
