// Stand-in for ML-Agents' Unity.MLAgents.Actuators (ML-Agents not available here).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.MLAgents.Actuators
{
    public readonly struct ActionSegment<T> : IEnumerable<T> where T : struct
    {
        readonly T[] m_Array;
        readonly int m_Offset;

        public ActionSegment(T[] array) : this(array, 0, array?.Length ?? 0) { }
        public ActionSegment(T[] array, int offset, int length)
        {
            m_Array = array ?? System.Array.Empty<T>();
            m_Offset = offset;
            Length = length;
        }

        public static ActionSegment<T> Empty => new ActionSegment<T>(System.Array.Empty<T>());
        public int Length { get; }

        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= Length) throw new IndexOutOfRangeException($"Index {index} out of range of ActionSegment (length {Length}).");
                return m_Array[m_Offset + index];
            }
            set
            {
                if (index < 0 || index >= Length) throw new IndexOutOfRangeException($"Index {index} out of range of ActionSegment (length {Length}).");
                m_Array[m_Offset + index] = value;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Length; i++) yield return m_Array[m_Offset + i];
        }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public readonly struct ActionBuffers
    {
        public ActionBuffers(float[] continuousActions, int[] discreteActions)
            : this(new ActionSegment<float>(continuousActions), new ActionSegment<int>(discreteActions)) { }
        public ActionBuffers(ActionSegment<float> continuousActions, ActionSegment<int> discreteActions)
        {
            ContinuousActions = continuousActions;
            DiscreteActions = discreteActions;
        }

        public static ActionBuffers Empty => new ActionBuffers(System.Array.Empty<float>(), System.Array.Empty<int>());
        public ActionSegment<float> ContinuousActions { get; }
        public ActionSegment<int> DiscreteActions { get; }
    }

    public struct ActionSpec
    {
        int[] m_BranchSizes;

        public ActionSpec(int numContinuousActions = 0, int[] discreteBranchSizes = null)
        {
            NumContinuousActions = numContinuousActions;
            m_BranchSizes = discreteBranchSizes ?? System.Array.Empty<int>();
        }

        public int NumContinuousActions { get; set; }
        public int[] BranchSizes { get => m_BranchSizes ?? System.Array.Empty<int>(); set => m_BranchSizes = value; }
        public int NumDiscreteActions => BranchSizes.Length;

        public static ActionSpec MakeContinuous(int numActions) => new ActionSpec(numActions);
        public static ActionSpec MakeDiscrete(params int[] branchSizes) => new ActionSpec(0, branchSizes);
    }

    public interface IDiscreteActionMask
    {
        void SetActionEnabled(int branch, int actionIndex, bool isEnabled);
    }

    // The mask the Academy hands to WriteDiscreteActionMask; all actions start enabled.
    public class DiscreteActionMask : IDiscreteActionMask
    {
        readonly bool[][] m_Enabled;

        public DiscreteActionMask(int[] branchSizes)
        {
            m_Enabled = new bool[branchSizes.Length][];
            for (int b = 0; b < branchSizes.Length; b++)
            {
                m_Enabled[b] = new bool[branchSizes[b]];
                System.Array.Fill(m_Enabled[b], true);
            }
        }

        public int BranchCount => m_Enabled.Length;

        public void SetActionEnabled(int branch, int actionIndex, bool isEnabled)
        {
            if (branch < 0 || branch >= m_Enabled.Length)
                throw new IndexOutOfRangeException($"Branch {branch} does not exist (action spec has {m_Enabled.Length} branches).");
            if (actionIndex < 0 || actionIndex >= m_Enabled[branch].Length)
                throw new IndexOutOfRangeException($"Action {actionIndex} is outside branch {branch} of size {m_Enabled[branch].Length}.");
            m_Enabled[branch][actionIndex] = isEnabled;
        }

        public bool IsActionEnabled(int branch, int actionIndex) => m_Enabled[branch][actionIndex];

        public List<int> EnabledActions(int branch)
        {
            var list = new List<int>();
            for (int i = 0; i < m_Enabled[branch].Length; i++)
                if (m_Enabled[branch][i]) list.Add(i);
            return list;
        }
    }
}
