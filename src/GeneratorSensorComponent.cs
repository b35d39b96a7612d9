using Unity.MLAgents.Sensors;

public class GeneratorSensorComponent : SensorComponent
{
    public override ISensor[] CreateSensors()
    {
        return new ISensor[0];
    }
}
