using UnityEngine;

public class GeneratorSetting : MonoBehaviour
{
}
