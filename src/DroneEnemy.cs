/*
 * Marker type: EnemyComponent.Start sets IsDrone when this component is present.
 */
using UnityEngine;

public class DroneEnemy : EnemyComponent
{
    
}
