// Stand-in for ML-Agents' Unity.MLAgents.Agent, Academy and EnvironmentParameters (ML-Agents not available here).
using System;
using System.Collections.Generic;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using Unity.MLAgents.Sensors;
using UnityEngine;

namespace Unity.MLAgents
{
    public class Agent : MonoBehaviour
    {
        bool m_Initialized;
        internal bool m_EpisodeBegun;
        internal bool m_DecisionRequested;
        float m_Reward;
        float m_CumulativeReward;
        internal readonly Dictionary<SensorComponent, ISensor[]> m_Sensors = new Dictionary<SensorComponent, ISensor[]>();

        public int StepCount { get; internal set; }
        public int CompletedEpisodes { get; private set; }

        // Read-back of the last decision served by the Academy.
        public IReadOnlyList<float> LastVectorObservation { get; internal set; } = new List<float>();
        public List<float[]> LastSensorObservations { get; } = new List<float[]>();
        public List<byte[]> LastCompressedObservations { get; } = new List<byte[]>();
        public DiscreteActionMask LastActionMask { get; internal set; }
        public ActionBuffers LastActions { get; internal set; } = ActionBuffers.Empty;

        public virtual void Initialize() { }
        public virtual void OnEpisodeBegin() { }
        public virtual void CollectObservations(VectorSensor sensor) { }
        public virtual void WriteDiscreteActionMask(IDiscreteActionMask actionMask) { }
        public virtual void OnActionReceived(ActionBuffers actions) { }
        public virtual void Heuristic(in ActionBuffers actionsOut) { }

        public void AddReward(float increment)
        {
            m_Reward += increment;
            m_CumulativeReward += increment;
        }

        public void SetReward(float reward)
        {
            // m_Reward is cleared only by EndEpisode here, so SetReward replaces everything added
            // since the episode began. ML-Agents clears it after each decision, so there it
            // replaces only the current step's reward.
            m_CumulativeReward += reward - m_Reward;
            m_Reward = reward;
        }

        public float GetCumulativeReward() => m_CumulativeReward;

        public void EndEpisode()
        {
            CompletedEpisodes++;
            StepCount = 0;
            m_Reward = 0;
            m_CumulativeReward = 0;
            m_DecisionRequested = false;
            foreach (var sensors in m_Sensors.Values)
                foreach (var s in sensors) s.Reset();
            m_EpisodeBegun = true;
            OnEpisodeBegin();
        }

        public void RequestDecision()
        {
            m_DecisionRequested = true;
            Academy.Instance.QueueDecision(this);
        }

        internal override void EngineOnEnable()
        {
            Academy.Instance.RegisterAgent(this);
            if (m_Initialized) return;
            m_Initialized = true;
            Initialize();
        }

        internal override void EngineOnDestroy() => Academy.Instance.UnregisterAgent(this);
    }

    public class EnvironmentParameters
    {
        readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();

        public float GetWithDefault(string key, float defaultValue) =>
            m_Values.TryGetValue(key, out var v) ? v : defaultValue;

        // Driver: what the Python side would send.
        public void Set(string key, float value) => m_Values[key] = value;
        public void Clear() => m_Values.Clear();
    }

    public class Academy
    {
        static Academy s_Instance;
        public static Academy Instance => s_Instance ??= new Academy();

        readonly List<Agent> m_Agents = new List<Agent>();
        readonly List<Agent> m_Queue = new List<Agent>();
        int m_Seed;
        System.Random m_PolicyRandom = new System.Random(0);

        public EnvironmentParameters EnvironmentParameters { get; } = new EnvironmentParameters();

        // Seed of the stand-in policy (the random "trainer"); setting it reseeds.
        public int Seed
        {
            get => m_Seed;
            set { m_Seed = value; m_PolicyRandom = new System.Random(value); }
        }

        // Called by EngineLoop.Reset: forgets agents and queued decisions,
        // clears the environment parameters and reseeds the policy from Seed.
        public void Reset()
        {
            m_Agents.Clear();
            m_Queue.Clear();
            EnvironmentParameters.Clear();
            m_PolicyRandom = new System.Random(m_Seed);
        }

        internal void RegisterAgent(Agent a)
        {
            if (!m_Agents.Contains(a)) m_Agents.Add(a);
        }

        internal void UnregisterAgent(Agent a)
        {
            m_Agents.Remove(a);
            m_Queue.Remove(a);
        }

        internal void QueueDecision(Agent a)
        {
            if (!m_Queue.Contains(a)) m_Queue.Add(a);
        }

        // One Academy step (EngineLoop.Step calls it before the FixedUpdates): first OnEpisodeBegin for
        // newly enabled agents, then every queued decision.
        public void EnvironmentStep()
        {
            foreach (var a in m_Agents.ToArray())
            {
                if (a == null || a.m_EpisodeBegun || !a.isActiveAndEnabled) continue;
                a.m_EpisodeBegun = true;
                EngineLoop.Guard(a.OnEpisodeBegin, a.GetType().Name + ".OnEpisodeBegin");
            }
            var queue = m_Queue.ToArray();
            m_Queue.Clear();
            foreach (var a in queue)
            {
                if (a == null || !a.m_DecisionRequested || !a.isActiveAndEnabled) continue;
                a.m_DecisionRequested = false;
                EngineLoop.Guard(() => Decide(a), a.GetType().Name + " decision");
            }
        }

        void Decide(Agent agent)
        {
            var bp = agent.GetComponent<BehaviorParameters>();
            // An agent without BehaviorParameters gets an empty action spec and no vector
            // observation size here. ML-Agents requires that component on every Agent.
            var spec = bp != null ? bp.BrainParameters.ActionSpec : new ActionSpec();

            var vector = new VectorSensor(bp != null ? bp.BrainParameters.VectorObservationSize : 0);
            agent.CollectObservations(vector);
            agent.LastVectorObservation = new List<float>(vector.Observations);

            agent.LastSensorObservations.Clear();
            agent.LastCompressedObservations.Clear();
            foreach (var component in agent.GetComponents<SensorComponent>())
            {
                if (!component.enabled) continue;
                // Sensors are created at the first decision that finds their component enabled,
                // and are then cached per component. ML-Agents creates them when the agent
                // initializes.
                if (!agent.m_Sensors.TryGetValue(component, out var sensors))
                {
                    sensors = component.CreateSensors() ?? Array.Empty<ISensor>();
                    agent.m_Sensors[component] = sensors;
                }
                foreach (var sensor in sensors)
                {
                    sensor.Update();
                    if (sensor.GetCompressionSpec().SensorCompressionType == SensorCompressionType.PNG)
                    {
                        agent.LastCompressedObservations.Add(sensor.GetCompressedObservation());
                    }
                    else
                    {
                        var shape = sensor.GetObservationSpec().Shape;
                        int size = 1;
                        foreach (var d in shape) size *= d;
                        var data = new float[size];
                        sensor.Write(new ObservationWriter(data, shape));
                        agent.LastSensorObservations.Add(data);
                    }
                }
            }

            var mask = new DiscreteActionMask(spec.BranchSizes);
            agent.WriteDiscreteActionMask(mask);
            agent.LastActionMask = mask;

            var actions = new ActionBuffers(new float[spec.NumContinuousActions], new int[spec.NumDiscreteActions]);
            if (bp != null && bp.BehaviorType == BehaviorType.HeuristicOnly)
            {
                agent.Heuristic(in actions);
            }
            else
            {
                // Instead of a trained model or the Python trainer, every behavior type but
                // HeuristicOnly gets random actions. Continuous values are uniform in [-1, 1), and
                // each branch takes a uniform pick among its enabled actions, or 0 when the mask
                // leaves none.
                var cont = actions.ContinuousActions;
                for (int i = 0; i < cont.Length; i++) cont[i] = (float)(m_PolicyRandom.NextDouble() * 2.0 - 1.0);
                var disc = actions.DiscreteActions;
                for (int b = 0; b < disc.Length; b++)
                {
                    var allowed = mask.EnabledActions(b);
                    disc[b] = allowed.Count == 0 ? 0 : allowed[m_PolicyRandom.Next(allowed.Count)];
                }
            }
            agent.LastActions = actions;
            agent.OnActionReceived(actions);
            agent.StepCount++;
        }
    }
}
