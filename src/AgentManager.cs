/*
 * Unity component whose Start and Update are empty, so it does nothing.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using Utils;

public class AgentManager : MonoBehaviour
{

    void Start()
    {
    }


    void Update()
    {
    }
}
