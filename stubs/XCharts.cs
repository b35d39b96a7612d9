// Stand-in for the XCharts HeatmapChart (XCharts not available here): keeps its axes and series data, draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace XCharts
{
    public class Axis
    {
        public int splitNumber;
        public List<string> data = new List<string>();
    }

    public class VisualMap
    {
        public float min;
        public float max = 100;
    }

    public class SerieData
    {
        public string name;
        public List<float> data = new List<float>();
    }

    public class Serie
    {
        public List<SerieData> data = new List<SerieData>();
    }

    public class Series
    {
        public List<Serie> list = new List<Serie>();

        internal Serie Ensure(int serieIndex)
        {
            while (list.Count <= serieIndex) list.Add(new Serie());
            return list[serieIndex];
        }

        // Read-back: the cell at dataIndex of serie serieIndex, or null.
        public SerieData GetData(int serieIndex, int dataIndex)
        {
            if (serieIndex < 0 || serieIndex >= list.Count) return null;
            var d = list[serieIndex].data;
            return dataIndex >= 0 && dataIndex < d.Count ? d[dataIndex] : null;
        }

        public bool UpdateData(int serieIndex, int dataIndex, List<float> values)
        {
            var d = GetData(serieIndex, dataIndex);
            if (d == null) return false;
            d.data = new List<float>(values);
            return true;
        }

        public bool UpdateDataName(int serieIndex, int dataIndex, string dataName)
        {
            var d = GetData(serieIndex, dataIndex);
            if (d == null) return false;
            d.name = dataName;
            return true;
        }
    }

    public class HeatmapChart : MonoBehaviour
    {
        public Axis xAxis0 = new Axis();
        public Axis yAxis0 = new Axis();
        public VisualMap visualMap = new VisualMap();
        public Series series = new Series();

        public void AddXAxisData(string category) => xAxis0.data.Add(category);
        public void AddYAxisData(string category) => yAxis0.data.Add(category);

        public SerieData AddData(int serieIndex, List<float> data, string dataName = null)
        {
            var d = new SerieData { name = dataName, data = new List<float>(data) };
            series.Ensure(serieIndex).data.Add(d);
            return d;
        }
    }
}
