// Stand-in for ML-Agents' Unity.MLAgents.Policies (ML-Agents not available here).
using Unity.MLAgents.Actuators;
using UnityEngine;

namespace Unity.MLAgents.Policies
{
    public enum BehaviorType { Default, HeuristicOnly, InferenceOnly }

    public class BrainParameters
    {
        public int VectorObservationSize = 0;
        public ActionSpec ActionSpec = new ActionSpec();
    }

    /// <summary>
    /// Holds no model, so Default and InferenceOnly both get the random policy in Academy.Decide.
    /// </summary>
    public class BehaviorParameters : MonoBehaviour
    {
        public BrainParameters BrainParameters = new BrainParameters();
        public BehaviorType BehaviorType = BehaviorType.Default;
        public string BehaviorName = "My Behavior";
    }
}
