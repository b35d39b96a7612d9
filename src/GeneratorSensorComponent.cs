using Unity.MLAgents.Sensors;

/// <summary>
/// Gives the generator agent the map's block types, and the cursor where the representation has
/// one.
/// </summary>
public class GeneratorSensorComponent : SensorComponent
{
    public string SensorName = "Generator Sensor";
    public GameManager GameManager;

    public override ISensor[] CreateSensors()
    {
        return new ISensor[] { new GeneratorSensor(GameManager, GetComponent<GeneratorAgentComponent>(), GetComponent<GeneratorSetting>().Representation, SensorName) };
    }
}
