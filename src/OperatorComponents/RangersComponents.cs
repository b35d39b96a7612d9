/*
 * A ranged attacker type that adds nothing to RangedAttacker.
 */
using UnityEngine;

namespace OperatorComponents
{
    public class RangersComponents : RangedAttacker
    {
        
    }
}
