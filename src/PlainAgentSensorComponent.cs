/*
 * Unity component that hands ML-Agents a single PlainAgentSensor bound to the assigned GameManager
 * and observation type. It builds the per-group channel-count list in the order the sensor emits
 * its groups. The order is map one-hot and heat groups, one under-attack group per operator,
 * attack heat maps, operator groups, and next-wave counts last. The sensor treats that last group
 * as its unpadded final group.
 */
using System.Collections.Generic;
using Unity.MLAgents.Sensors;
using UnityEngine;

public class PlainAgentSensorComponent : SensorComponent
{
    public string SensorName = "Plain Agent Sensor";
    public GameManager GameManager;
    public ArknightObservationType ObservationType;
    
    /// <summary>
    /// Built once and passed to every sensor this component creates; the sensor constructor only
    /// reads it.
    /// </summary>
    private List<int> m_NumChannelList = new List<int>();
    private int m_NumTotalCh;
    /// <summary>
    /// Keeps repeated CreateSensors calls from appending the groups again, which would shift every
    /// channel and lengthen the shape.
    /// </summary>
    private bool isFirstTimeCreate = true;
    
    private void Awake()
    {
    }

    void Start()
    {
    }

    /// <summary>
    /// Counts come from ArknightSensor's constants, while the sensor's Write loops use
    /// PlainAgentSensor's own. The two sets must agree for the shape, the mapping and the written
    /// data to line up.
    /// </summary>
    public override ISensor[] CreateSensors()
    {

        if (isFirstTimeCreate)
        {
            //map info
            m_NumChannelList.Add(ArknightSensor.NUM_BLOCK_TYPES);
            m_NumTotalCh += ArknightSensor.NUM_BLOCK_TYPES;
            
            m_NumChannelList.Add(ArknightSensor.NUM_AIR_ENEMY_COUNTS);
            m_NumTotalCh += ArknightSensor.NUM_AIR_ENEMY_COUNTS;
            
            m_NumChannelList.Add(ArknightSensor.NUM_FLOOR_ENEMY_COUNTS);
            m_NumTotalCh += ArknightSensor.NUM_FLOOR_ENEMY_COUNTS;
            
            m_NumChannelList.Add(ArknightSensor.NUM_RANGED_ENEMY_COUNTS);
            m_NumTotalCh += ArknightSensor.NUM_RANGED_ENEMY_COUNTS;
            
            m_NumChannelList.Add(ArknightSensor.NUM_MELEE_ENEMY_COUNTS);
            m_NumTotalCh += ArknightSensor.NUM_MELEE_ENEMY_COUNTS;
            
            m_NumChannelList.Add(ArknightSensor.NUM_NO_ATTACK_ENEMY_COUNTS);
            m_NumTotalCh += ArknightSensor.NUM_NO_ATTACK_ENEMY_COUNTS;
            
            // The two enemy heat groups are separate entries so each is padded to its own texture,
            // matching the two heat textures GetCompressedObservation draws.
            m_NumChannelList.Add(ArknightSensor.NUM_HEAT_ENEMY_PHY_MAG_DPS);
            m_NumTotalCh += ArknightSensor.NUM_HEAT_ENEMY_PHY_MAG_DPS;
            m_NumChannelList.Add(ArknightSensor.NUM_HEAT_ENEMY_DEF_MAGDEF_HP);
            m_NumTotalCh += ArknightSensor.NUM_HEAT_ENEMY_DEF_MAGDEF_HP;
            
            //attackManager info
            for (int i = 0; i < ArknightSensor.NUM_OPERATOR; i++)
            {
                m_NumChannelList.Add(ArknightSensor.NUM_UNDER_OPERATOR_ATTACK);
                m_NumTotalCh += ArknightSensor.NUM_UNDER_OPERATOR_ATTACK;
            }
            m_NumChannelList.Add(ArknightSensor.NUM_HEAT_OP_MELEE_RANGEDPHY_RANGEDMAG_DPS);
            m_NumTotalCh += ArknightSensor.NUM_HEAT_OP_MELEE_RANGEDPHY_RANGEDMAG_DPS;
            m_NumChannelList.Add(ArknightSensor.NUM_HEAT_OP_HPS);
            m_NumTotalCh += ArknightSensor.NUM_HEAT_OP_HPS;

            //operatorManager info
            m_NumChannelList.Add(ArknightSensor.NUM_BLOCK_COUNTS);
            m_NumTotalCh += ArknightSensor.NUM_BLOCK_COUNTS;
            m_NumChannelList.Add(ArknightSensor.NUM_HEAT_OP_HP_DEF_MAGDEF);
            m_NumTotalCh += ArknightSensor.NUM_HEAT_OP_HP_DEF_MAGDEF;
            m_NumChannelList.Add(ArknightSensor.NUM_MANUAL_ACTIVATE_SKILL_STATES);
            m_NumTotalCh += ArknightSensor.NUM_MANUAL_ACTIVATE_SKILL_STATES;
            
            //wave Info
            m_NumChannelList.Add(ArknightSensor.NUM_NEXT_WAVE_ENEMY_COUNTS);
            m_NumTotalCh += ArknightSensor.NUM_NEXT_WAVE_ENEMY_COUNTS;

            isFirstTimeCreate = false;
        }
        
        // A new sensor is built on every call, using the current GameManager and ObservationType
        // fields.
        return new ISensor[] {new PlainAgentSensor(this.GameManager,this.ObservationType, m_NumChannelList, this.SensorName)};
    }
}
