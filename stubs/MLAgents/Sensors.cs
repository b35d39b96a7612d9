// Stand-in for ML-Agents' Unity.MLAgents.Sensors (ML-Agents not available here).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.MLAgents.Sensors
{
    public enum SensorCompressionType { None, PNG }

    public struct ObservationSpec
    {
        public int[] Shape { get; private set; }
        public int Rank => Shape?.Length ?? 0;

        public static ObservationSpec Vector(int length) => new ObservationSpec { Shape = new[] { length } };
        public static ObservationSpec Visual(int height, int width, int channels) =>
            new ObservationSpec { Shape = new[] { height, width, channels } };
    }

    public struct CompressionSpec
    {
        public CompressionSpec(SensorCompressionType sensorCompressionType, int[] compressedChannelMapping = null)
        {
            SensorCompressionType = sensorCompressionType;
            CompressedChannelMapping = compressedChannelMapping;
        }
        public SensorCompressionType SensorCompressionType { get; }
        public int[] CompressedChannelMapping { get; }
        public static CompressionSpec Default() => new CompressionSpec(SensorCompressionType.None);
    }

    // Writes into a float[] laid out from the shape; rank-3 shapes are height x width x channels.
    public class ObservationWriter
    {
        readonly float[] m_Data;
        readonly int[] m_Shape;
        readonly int m_Offset;

        public ObservationWriter(float[] data, int[] shape, int offset = 0)
        {
            m_Data = data;
            m_Shape = shape;
            m_Offset = offset;
        }

        public float this[int index]
        {
            get => m_Data[m_Offset + index];
            set => m_Data[m_Offset + index] = value;
        }

        public float this[int h, int w, int ch]
        {
            get => m_Data[Index(h, w, ch)];
            set => m_Data[Index(h, w, ch)] = value;
        }

        int Index(int h, int w, int ch)
        {
            if (m_Shape.Length != 3) throw new InvalidOperationException("3D index on a writer whose shape is not rank 3.");
            if (h < 0 || h >= m_Shape[0] || w < 0 || w >= m_Shape[1] || ch < 0 || ch >= m_Shape[2])
                throw new IndexOutOfRangeException($"[{h},{w},{ch}] is outside shape [{m_Shape[0]},{m_Shape[1]},{m_Shape[2]}]");
            return m_Offset + (h * m_Shape[1] + w) * m_Shape[2] + ch;
        }
    }

    public interface ISensor
    {
        ObservationSpec GetObservationSpec();
        int Write(ObservationWriter writer);
        byte[] GetCompressedObservation();
        void Update();
        void Reset();
        CompressionSpec GetCompressionSpec();
        string GetName();
    }

    public class VectorSensor : ISensor
    {
        readonly List<float> m_Observations = new List<float>();
        readonly int m_Size;
        readonly string m_Name;

        public VectorSensor(int observationSize = 0, string name = null)
        {
            m_Size = observationSize;
            m_Name = name ?? "VectorSensor_size" + observationSize;
        }

        // Read-back of everything added so far.
        public IReadOnlyList<float> Observations => m_Observations;

        public void AddObservation(float observation) => m_Observations.Add(observation);
        public void AddObservation(int observation) => m_Observations.Add(observation);
        public void AddObservation(bool observation) => m_Observations.Add(observation ? 1f : 0f);
        public void AddOneHotObservation(int observation, int range)
        {
            for (int i = 0; i < range; i++) m_Observations.Add(i == observation ? 1f : 0f);
        }

        /// <summary>
        /// With a size of 0, the shape follows the number of observations added, so Write never
        /// cuts or pads. ML-Agents fixes the shape at the constructed size.
        /// </summary>
        public ObservationSpec GetObservationSpec() => ObservationSpec.Vector(m_Size > 0 ? m_Size : m_Observations.Count);
        public int Write(ObservationWriter writer)
        {
            int n = m_Size > 0 ? m_Size : m_Observations.Count;
            for (int i = 0; i < n; i++) writer[i] = i < m_Observations.Count ? m_Observations[i] : 0f;
            return n;
        }
        public byte[] GetCompressedObservation() => null;
        public void Update() => m_Observations.Clear();
        public void Reset() => m_Observations.Clear();
        public CompressionSpec GetCompressionSpec() => CompressionSpec.Default();
        public string GetName() => m_Name;
    }

    public abstract class SensorComponent : MonoBehaviour
    {
        public abstract ISensor[] CreateSensors();
    }
}
