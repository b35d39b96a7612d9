using System.Collections.Generic;
using System.Linq;
using Unity.MLAgents.Sensors;
using UnityEngine;

/// <summary>
/// Builds the channel-count list that ArknightSensor reads to get its shape and its PNG channel
/// mapping, in the order its Write and GetCompressedObservation emit the channels.
/// </summary>
public class ArknightSensorComponent : SensorComponent
{
    public string SensorName = "Arknight Sensor";
    public GameManager GameManager;
    public ArknightObservationType ObservationType;

    public override ISensor[] CreateSensors()
    {
        var numChannelList = new List<int>
        {
            //map info
            ArknightSensor.NUM_BLOCK_TYPES,
            ArknightSensor.NUM_AIR_ENEMY_COUNTS,
            ArknightSensor.NUM_FLOOR_ENEMY_COUNTS,
            ArknightSensor.NUM_RANGED_ENEMY_COUNTS,
            ArknightSensor.NUM_MELEE_ENEMY_COUNTS,
            ArknightSensor.NUM_NO_ATTACK_ENEMY_COUNTS,
            ArknightSensor.NUM_HEAT_ENEMY_PHY_MAG_DPS,
            ArknightSensor.NUM_HEAT_ENEMY_DEF_MAGDEF_HP,
        };
        //attackManager info
        numChannelList.AddRange(Enumerable.Repeat(ArknightSensor.NUM_UNDER_OPERATOR_ATTACK, ArknightSensor.NUM_OPERATOR));
        numChannelList.AddRange(new[]
        {
            ArknightSensor.NUM_HEAT_OP_MELEE_RANGEDPHY_RANGEDMAG_DPS,
            ArknightSensor.NUM_HEAT_OP_HPS,
            //operatorManager info
            ArknightSensor.NUM_BLOCK_COUNTS,
            ArknightSensor.NUM_HEAT_OP_HP_DEF_MAGDEF,
            ArknightSensor.NUM_MANUAL_ACTIVATE_SKILL_STATES,
            //wave Info
            ArknightSensor.NUM_NEXT_WAVE_ENEMY_COUNTS,
        });

        return new ISensor[] { new ArknightSensor(GameManager, ObservationType, numChannelList, SensorName) };
    }
}
