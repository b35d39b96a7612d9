/*
 * Keeps one float per map cell, changed with Increase and Decrease, and turns each cell into a
 * normalized value between 0 and 1 for charts. Each change pushes the new normalized value to the
 * chart manager when a chart name is set. The variable-max variant divides a cell by the running
 * total of every change across the grid. The fixed-max variant divides by a limit given at
 * construction. Out-of-range or nearly-0/1 results are not passed on: the code throws an exception
 * inside its own try, catches it at once, logs its Description as a warning, and returns a clamped
 * 0 or 1.
 */
using UnityEngine;


namespace AgentExceptions
{
    /// <summary>
    /// Keeps its text in the public Description field, not the exception message, and the catch
    /// blocks below log Description.
    /// </summary>
    public class AgentException : System.ApplicationException
    {
        public string Description = null;
    }
    public class VarMaxObsMoreThanOneException : AgentException
    {
        public VarMaxObsMoreThanOneException(float rawData, float totalData, float result)
        {
            Description = string.Format("VarMaxObsMoreThanOneException: raw data: {0}, total value: {1}, result: {2}",
                rawData, totalData, result);
        }
    }
    public class VarMaxObsLessThanZeroException : AgentException
    {
        public VarMaxObsLessThanZeroException(float rawData, float totalData, float result)
        {
            Description = string.Format("VarMaxObsLessThanZeroException: raw data: {0}, total value: {1}, result: {2}",
                rawData, totalData, result);
        }
    }
    public class VarMaxObsApproximatelyEqualsZeroException : AgentException
    {
        public VarMaxObsApproximatelyEqualsZeroException(float rawData, float totalData, float result)
        {
            Description = string.Format("VarMaxObsApproximatelyEqualsZeroException: raw data: {0}, total value: {1}, result: {2}",
                rawData, totalData, result);
        }
    }
    public class VarMaxObsApproximatelyEqualsOneException : AgentException
    {
        public VarMaxObsApproximatelyEqualsOneException(float rawData, float totalData, float result)
        {
            Description = string.Format("VarMaxObsApproximatelyEqualsOneException: raw data: {0}, total value: {1}, result: {2}", 
                rawData, totalData, result);
        }
    }
    /// <summary>
    /// Takes no result argument, so its text carries only the raw and total values.
    /// </summary>
    public class VarMaxObsTotalValApproximatelyEqualsZeroException : AgentException
    {
        public VarMaxObsTotalValApproximatelyEqualsZeroException(float rawData, float totalData)
        {
            Description = string.Format("VarMaxObsTotalValApproximatelyEqualsZeroException: raw data: {0}, total value: {1}",
                rawData, totalData);
        }
    }
}

namespace ObservationInfo
{
    public class FloatObservationInfo
    {
        /// <summary>
        /// Sized to the largest map and indexed [row, col]; cells outside the real map are never
        /// written by these classes and stay 0.
        /// </summary>
        protected float[,] m_FloatData = new float[ArknightSensor.MAX_MAP_HEIGHT, ArknightSensor.MAX_MAP_WIDTH];
        /// <summary>
        /// None turns off every chart update; with any other name m_ChartManager must be set, or
        /// the UpdateData calls throw a NullReferenceException.
        /// </summary>
        protected ChartName m_ChartName = ChartName.None;
        protected ChartManager m_ChartManager = null;

        /// <summary>
        /// Resets only the stored cell: it does not push a chart update and does not touch a
        /// subclass's total.
        /// </summary>
        public void Init(int row, int col)
        {
            m_FloatData[row, col] = 0.0f;
        }
        /// <summary>
        /// GetNormalizedValue is virtual, so the value pushed here comes from the subclass; the
        /// base version always gives 0.
        /// </summary>
        public virtual void Increase(int row, int col, float value)
        {
            m_FloatData[row, col] += value;
            if (m_ChartName != ChartName.None)
            {
                m_ChartManager.UpdateData(m_ChartName, row, col, GetNormalizedValue(row, col));
            }
        }
        public virtual void Decrease(int row, int col, float value)
        {
            // Floors the cell at zero, so a cell of 3 decreased by 5 becomes 0, not -2.
            m_FloatData[row, col] = m_FloatData[row, col] - value > 0.0f ? m_FloatData[row, col] - value : 0.0f;
            // Float subtraction can leave a tiny leftover such as 1e-8; this snaps it to exactly
            // 0.
            if (Mathf.Approximately(0.0f, m_FloatData[row, col]))
                m_FloatData[row, col] = 0.0f;
            if (m_ChartName != ChartName.None)
            {
                m_ChartManager.UpdateData(m_ChartName, row, col, GetNormalizedValue(row, col));
            }
        }

        public virtual float GetNormalizedValue(int row, int col)
        {
            return 0.0f;
        }
    }
    /// <summary>
    /// Normalizes a cell by the sum of all increases minus decreases over the whole grid. For
    /// example, cells of 30 and 10 give a total of 40, which normalizes to 0.75 and 0.25.
    /// </summary>
    public class VarMaxObservationInfo : FloatObservationInfo
    {
        /// <summary>
        /// Shared by every cell, so a change to one cell shifts the normalized value of all the
        /// others.
        /// </summary>
        private float m_CurrentTotalValue = 0.0f;

        public VarMaxObservationInfo(ChartName chartName = ChartName.None, ChartManager chartManager = null)
        {
            m_ChartName = chartName;
            m_ChartManager = chartManager;
        }

        public override void Increase(int row, int col, float value)
        {
            // The total is updated before the base call so that the chart update inside it divides
            // by the new total.
            m_CurrentTotalValue += value;
            base.Increase(row, col, value);
        }
        public override void Decrease(int row, int col, float value)
        {
            // Floored at zero and snapped the same way as a cell, before base.Decrease pushes the
            // chart value.
            m_CurrentTotalValue = (m_CurrentTotalValue - value > 0.0f) ? m_CurrentTotalValue - value : 0.0f;
            if (Mathf.Approximately(0.0f, m_CurrentTotalValue))
                m_CurrentTotalValue = 0.0f;
            base.Decrease(row, col, value);
        }

        public override float GetNormalizedValue(int row, int col)
        {
            // A zero total returns 0 and so avoids dividing by zero.
            if (Mathf.Approximately(m_CurrentTotalValue, 0.0f))
                return 0.0f;

            var result = m_FloatData[row, col] / m_CurrentTotalValue;

            // Exact 0 and 1 return straight away without a warning.
            if (result == 1.0f)
                return 1.0f;
            else if (result == 0.0f)
                return 0.0f;

            // Results that are near 0 or 1 but not exact are logged and snapped. Near 1 also
            // resets the shared total to this cell's value. Near 0 clears the stored cell.
            try
            {
                if (Mathf.Approximately(result, 0.0f))
                    throw new AgentExceptions.VarMaxObsApproximatelyEqualsZeroException(m_FloatData[row, col], m_CurrentTotalValue, result);
                else if (Mathf.Approximately(result, 1.0f))
                    throw new AgentExceptions.VarMaxObsApproximatelyEqualsOneException(m_FloatData[row, col], m_CurrentTotalValue, result);
            }
            catch (AgentExceptions.VarMaxObsApproximatelyEqualsOneException outException)
            {
                Debug.LogWarning(outException.Description);
                m_CurrentTotalValue = m_FloatData[row, col];
                return 1.0f;
            }
            catch (AgentExceptions.VarMaxObsApproximatelyEqualsZeroException outException)
            {
                Debug.LogWarning(outException.Description);
                m_FloatData[row, col] = 0.0f;
                return 0.0f;
            }

            // A cell can pass the total when a decrease was floored. For example: A=10, B=2, total
            // 12; Decrease(B,5) leaves B=0 and total 7; A then gives 10/7≈1.43, so the total is
            // reset to 10 and 1 is returned. A result below zero clears the cell.
            try
            {
                if (result > 1.0f) // result > 1.0
                {
                    throw new AgentExceptions.VarMaxObsMoreThanOneException(m_FloatData[row, col], m_CurrentTotalValue, result);
                }
                else if (result < 0.0f)
                {
                    throw new AgentExceptions.VarMaxObsLessThanZeroException(m_FloatData[row, col], m_CurrentTotalValue, result);
                }
                else
                {
                    return result;
                }
            }
            catch (AgentExceptions.VarMaxObsMoreThanOneException outException)
            {
                Debug.LogWarning(outException.Description);
                m_CurrentTotalValue = m_FloatData[row, col];
                return 1.0f;
            }
            catch (AgentExceptions.VarMaxObsLessThanZeroException outException)
            {
                Debug.LogWarning(outException.Description);
                m_FloatData[row, col] = 0.0f;
                return 0.0f;
            }
        }
    }
    /// <summary>
    /// Normalizes each cell against one shared limit set at construction instead of a running
    /// total.
    /// </summary>
    public class FixedMaxObservationInfo : FloatObservationInfo
    {
        /// <summary>
        /// Not fixed after construction: GetNormalizedValue moves it to a cell's value when that
        /// cell reaches or passes it, and that rescales every other cell.
        /// </summary>
        private float m_TotalMax = 0.0f;

        public FixedMaxObservationInfo(float totalMax, ChartName chartName = ChartName.None, ChartManager chartManager = null)
        {
            m_TotalMax = totalMax;
            m_ChartName = chartName;
            m_ChartManager = chartManager;
        }

        /// <summary>
        /// Overwrites the cell rather than adding to it, then pushes the normalized value.
        /// </summary>
        public void SetFullHp(int row, int col, float fullHp)
        {
            m_FloatData[row, col] = fullHp;
            if (m_ChartName != ChartName.None)
            {
                m_ChartManager.UpdateData(m_ChartName, row, col, GetNormalizedValue(row, col));
            }
        }
        public void SetZero(int row, int col)
        {
            m_FloatData[row, col] = 0.0f;
            if (m_ChartName != ChartName.None)
            {
                // Pushes 0 directly, with no normalization.
                m_ChartManager.UpdateData(m_ChartName, row, col, 0.0f);
            }
        }

        /// <summary>
        /// The try only routes the two out-of-range cases to the catch blocks below, and it reuses
        /// the variable-max exception types. For example, with a limit of 100 a cell of 150 gives
        /// 1.5, so the limit becomes 150 and 1 is returned.
        /// </summary>
        public override float GetNormalizedValue(int row, int col)
        {
            try
            {
                if (Mathf.Approximately(m_TotalMax, 0.0f))
                    return 0.0f;

                var result = m_FloatData[row, col] / m_TotalMax;

                // Snapping near 0 or 1 happens before the range checks, so a snapped result always
                // returns normally.
                if (Mathf.Approximately(result, 0.0f))
                {
                    result = 0.0f;
                    m_FloatData[row, col] = 0.0f;
                }
                else if (Mathf.Approximately(result, 1.0f))
                {
                    result = 1.0f;
                    // A cell that only just reaches the limit still moves the limit to its exact
                    // value.
                    m_TotalMax = m_FloatData[row, col];
                }

                if (result > 1.0f) // result > 1.0
                {
                    throw new AgentExceptions.VarMaxObsMoreThanOneException(m_FloatData[row, col], m_TotalMax, result);
                }
                else if (result < 0.0f)
                {
                    throw new AgentExceptions.VarMaxObsLessThanZeroException(m_FloatData[row, col], m_TotalMax, result);
                }
                else
                {
                    return result;
                }
            }
            catch (AgentExceptions.VarMaxObsMoreThanOneException outException)
            {
                Debug.LogWarning(outException.Description);
                m_TotalMax = m_FloatData[row, col];
                return 1.0f;
            }
            catch (AgentExceptions.VarMaxObsLessThanZeroException outException)
            {
                Debug.LogWarning(outException.Description);
                m_FloatData[row, col] = 0.0f;
                return 0.0f;
            }
        }
    }
}
