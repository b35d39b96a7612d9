/*
 * Keeps an integer code per map cell for categorical observations. Code 0 marks cells that are off
 * the map or of Invalid block type, and valid cells use codes from 1 upward. The subclasses differ
 * in how a code is set: written directly, bucketed from a running count by an enum's values,
 * mapped from a block type, or offset by one. Some push changed codes to a chart manager when a
 * chart name is given.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObservationInfo
{
    public class OneHotObservationInfo
    {
        protected int[,] m_OneHotData = new int[ArknightSensor.MAX_MAP_HEIGHT, ArknightSensor.MAX_MAP_WIDTH];
        /// <summary>
        /// 0 is reserved for off-map and Invalid cells; every valid state is shifted to start at 1
        /// so the two never collide.
        /// </summary>
        protected int INVALID_VALUE = 0;
        protected ChartName m_ChartName = ChartName.None;
        protected ChartManager m_ChartManager = null;

        public int GetValue(int row, int col)
        {
            return m_OneHotData[row, col];
        }
    }
    public class TypeBaseOneHotObservationInfo : OneHotObservationInfo
    {
        /// <summary>
        /// rawBlockTypeData is read only inside mapHeight by mapWidth, because the bounds checks
        /// short-circuit first.
        /// </summary>
        public TypeBaseOneHotObservationInfo(int[,] rawBlockTypeData, int mapHeight, int mapWidth,
            ChartName chartName = ChartName.None, ChartManager chartManager = null)
        {
            for (int i = 0; i < ArknightSensor.MAX_MAP_HEIGHT; ++i)
            {
                for (int j = 0; j < ArknightSensor.MAX_MAP_WIDTH; ++j)
                {
                    if (i >= mapHeight || j >= mapWidth || rawBlockTypeData[i, j] == (int)BlockType.Invalid)
                    {
                        m_OneHotData[i, j] = INVALID_VALUE;
                    }
                    else
                    {
                        m_OneHotData[i, j] = 1;
                    }
                }
            }

            m_ChartName = chartName;
            m_ChartManager = chartManager;
        }

        /// <summary>
        /// Stores the value as given, with no +1 shift, so the caller chooses the code.
        /// </summary>
        public void SetValue(int row, int col, int value)
        {
            m_OneHotData[row, col] = value;
            if (m_ChartName != ChartName.None)
                m_ChartManager.UpdateData(m_ChartName, row, col, GetValue(row, col));
        }
    }
    /// <summary>
    /// T must be an enum with an int underlying type, because the constructor unboxes each value to
    /// int.
    /// </summary>
    public class NumBaseOneHotObservationInfo<T> : OneHotObservationInfo
    {
        private int[] m_EnumValues = new int[System.Enum.GetNames(typeof(T)).Length];
        private int m_NumEnumValues = System.Enum.GetNames(typeof(T)).Length;
        private int m_MapHeight = 0;
        private int m_MapWidth = 0;
        private int[,] m_RawData = new int[ArknightSensor.MAX_MAP_HEIGHT, ArknightSensor.MAX_MAP_WIDTH];
        private int[,] m_RawBlockTypeData = null;

        /// <summary>
        /// Takes no chart manager, and no method here pushes chart updates; chartName is only
        /// stored.
        /// </summary>
        public NumBaseOneHotObservationInfo(int[,] rawBlockTypeData, int mapHeight, int mapWidth,
            ChartName chartName = ChartName.None)
        {
            System.Array enumValues = System.Enum.GetValues(typeof(T));
            m_MapHeight = mapHeight;
            m_MapWidth = mapWidth;
            m_RawBlockTypeData = rawBlockTypeData;

            int enumIndex = 0;
            foreach (int enumValue in enumValues)
            {
                m_EnumValues[enumIndex++] = enumValue;
            }

            for (int i = 0; i < ArknightSensor.MAX_MAP_HEIGHT; ++i)
            {
                for (int j = 0; j < ArknightSensor.MAX_MAP_WIDTH; ++j)
                {
                    if (i >= mapHeight || j >= mapWidth || rawBlockTypeData[i, j] == (int)BlockType.Invalid)
                    {
                        m_OneHotData[i, j] = INVALID_VALUE;
                    }
                    else
                    {
                        m_OneHotData[i, j] = 1;
                    }
                    m_RawData[i, j] = 0;
                }
            }

            m_ChartName = chartName;
        }

        /// <summary>
        /// Buckets a raw count by the enum's values. With BlockCount (values 0 to 4, five names),
        /// counts 0, 1, 2 and 3 become codes 1, 2, 3 and 4, and any count of 4 or more becomes 5. A
        /// negative count matches no branch and leaves the code unchanged.
        /// </summary>
        private void updateOneHotData(int row, int col)
        {
            if (m_RawData[row, col] > m_EnumValues[m_NumEnumValues - 1] - 1)
            {
                m_OneHotData[row, col] = m_NumEnumValues;
                return;
            }

            if (m_RawData[row, col] == m_EnumValues[m_NumEnumValues - 1] - 1)
            {
                m_OneHotData[row, col] = m_NumEnumValues - 1;
                return;
            }

            for (int i = 1; i < m_NumEnumValues; ++i)
            {
                if (m_RawData[row, col] >= m_EnumValues[i - 1] &&
                    m_RawData[row, col] < m_EnumValues[i])
                {
                    m_OneHotData[row, col] = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Only cells inside the map are reset; cells outside keep the constructor's 0.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < m_MapHeight; ++i)
            {
                for (int j = 0; j < m_MapWidth; ++j)
                {
                    if (m_RawBlockTypeData[i, j] == (int)BlockType.Invalid)
                    {
                        m_OneHotData[i, j] = INVALID_VALUE;
                    }
                    else
                    {
                        m_OneHotData[i, j] = 1;
                    }
                    m_RawData[i, j] = 0;
                }
            }
        }
        /// <summary>
        /// Increase and Decrease change the raw count and recompute the code, but push no chart
        /// update.
        /// </summary>
        public void Increase(int row, int col, int value)
        {
            m_RawData[row, col] += value;
            updateOneHotData(row, col);
        }
        public void Decrease(int row, int col, int value)
        {
            m_RawData[row, col] -= value;
            updateOneHotData(row, col);
        }
    }
    /// <summary>
    /// Builds the reference list -1, 0, 1 and so on, with blockTypes entries. A cell's code is the
    /// position of its raw value in that list, so Invalid becomes 0, Low 1 and High 2. A raw value
    /// not in the list leaves the cell at the array's default 0.
    /// </summary>
    public class BlockTypeObservationInfo : OneHotObservationInfo
    {
        public BlockTypeObservationInfo(int[,] rawData, int mapHeight, int mapWidth, int blockTypes,
            ChartName chartName = ChartName.None, ChartManager chartManager = null)
        {
            List<int> firstReferenceValue = new List<int>();

            int numBlockTypes = 0;
            int firstValue = (int)BlockType.Invalid;

            while (numBlockTypes < blockTypes)
            {
                firstReferenceValue.Add(firstValue);
                ++numBlockTypes;
                ++firstValue;
            }

            for (int i = 0; i < ArknightSensor.MAX_MAP_HEIGHT; ++i)
            {
                for (int j = 0; j < ArknightSensor.MAX_MAP_WIDTH; ++j)
                {
                    if (i >= mapHeight || j >= mapWidth)
                    {
                        m_OneHotData[i, j] = INVALID_VALUE;
                    }
                    else
                    {
                        int value = 0;
                        foreach (var referValue in firstReferenceValue)
                        {
                            if (rawData[i, j] == referValue)
                            {
                                m_OneHotData[i, j] = value;
                                break;
                            }
                            ++value;
                        }
                    }
                }
            }

            m_ChartName = chartName;
            m_ChartManager = chartManager;
        }

        /// <summary>
        /// Compares against the stored code minus one, so setting the type a cell already has
        /// neither writes nor pushes a chart update. For example, High is stored as 2 and a change
        /// to Low stores 1.
        /// </summary>
        public void ChangeBlockType(int row, int col, BlockType dstType)
        {
            if (m_OneHotData[row, col] - 1 != (int)dstType)
            {
                m_OneHotData[row, col] = (int)dstType + 1;
                if (m_ChartName != ChartName.None)
                    m_ChartManager.UpdateData(m_ChartName, row, col, m_OneHotData[row, col]);
            }
        }
    }
    public class UnderAttackObservationInfo : OneHotObservationInfo
    {
        public UnderAttackObservationInfo(int[,] rawBlockTypeData, int mapHeight, int mapWidth)
        {
            for (int i = 0; i < ArknightSensor.MAX_MAP_HEIGHT; ++i)
            {
                for (int j = 0; j < ArknightSensor.MAX_MAP_WIDTH; ++j)
                {
                    if (i >= mapHeight || j >= mapWidth || rawBlockTypeData[i, j] == (int)BlockType.Invalid)
                    {
                        m_OneHotData[i, j] = INVALID_VALUE;
                    }
                    else
                    {
                        m_OneHotData[i, j] = 1;
                    }
                }
            }
        }

        /// <summary>
        /// The +1 shift keeps 0 for invalid cells, so a value of 0 is stored as 1, the same code
        /// the constructor gives valid cells.
        /// </summary>
        public void SetOneHotData(int row, int col, int value)
        {
            m_OneHotData[row, col] = value + 1;
        }
    }
}
