/*
 * Keeps registries of high and low block indexes, each as a set for membership and a list for
 * order, plus a map from each index to its position in its own list. Dropping or removing an
 * operator records that position in the matching have-operator list. The getters return the live
 * lists, so callers see later changes. Clear empties everything.
 */
using System.Collections.Generic;

namespace Utils
{
    public class PlainAgentUtil : Singleton<PlainAgentUtil>
    {
        private HashSet<string> m_LowBlockIndexSet = new HashSet<string>();
        private HashSet<string> m_HighBlockIndexSet = new HashSet<string>();
        private List<string> m_LowBlockIndexList = new List<string>();
        private List<string> m_HighBlockIndexList = new List<string>();
        private List<int> m_HaveOperatorHighBlockIndexList = new List<int>();
        private List<int> m_HaveOperatorLowBlockIndexList = new List<int>();
        private Dictionary<string, int> m_HighLowListIndexDict = new Dictionary<string, int>();

        public void AddHighBlockIndex(string index)
        {
            m_HighBlockIndexSet.Add(index);
            m_HighBlockIndexList.Add(index);
            // High and low indexes share one dictionary, so adding the same index twice, or as
            // both high and low, throws ArgumentException. Positions restart at 0 in each list.
            m_HighLowListIndexDict.Add(index, m_HighBlockIndexList.Count - 1);
        }

        public void AddLowBlockIndex(string index)
        {
            m_LowBlockIndexSet.Add(index);
            m_LowBlockIndexList.Add(index);
            m_HighLowListIndexDict.Add(index, m_LowBlockIndexList.Count - 1);
        }

        public List<string> GetLowBlockIndexList() { return m_LowBlockIndexList; }
        public List<string> GetHighBlockIndexList() { return m_HighBlockIndexList; }
        public List<int> GetHaveOperatorHighBlockIndexList() { return m_HaveOperatorHighBlockIndexList; }
        public List<int> GetHaveOperatorLowBlockIndexList() { return m_HaveOperatorLowBlockIndexList; }

        public void AddDroppedIndex(string index)
        {
            // An index in neither set is ignored, and dropping the same index twice records its
            // position twice.
            if (m_HighBlockIndexSet.Contains(index))
            {
                m_HaveOperatorHighBlockIndexList.Add(m_HighLowListIndexDict[index]);
            }
            else if (m_LowBlockIndexSet.Contains(index))
            {
                m_HaveOperatorLowBlockIndexList.Add(m_HighLowListIndexDict[index]);
            }
        }

        public void RemoveDroppedIndex(string index)
        {
            if (m_HighBlockIndexSet.Contains(index))
            {
                // List.Remove takes out only the first matching position and does nothing if none
                // is found.
                m_HaveOperatorHighBlockIndexList.Remove(m_HighLowListIndexDict[index]);
            }
            else if (m_LowBlockIndexSet.Contains(index))
            {
                m_HaveOperatorLowBlockIndexList.Remove(m_HighLowListIndexDict[index]);
            }
        }

        public void Clear()
        {
            m_LowBlockIndexSet.Clear();
            m_HighBlockIndexSet.Clear();
            m_LowBlockIndexList.Clear();
            m_HighBlockIndexList.Clear();
            m_HaveOperatorHighBlockIndexList.Clear();
            m_HaveOperatorLowBlockIndexList.Clear();
            m_HighLowListIndexDict.Clear();
        }
    }
}
