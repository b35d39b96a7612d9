using UnityEngine;

namespace OperatorComponents
{
    /// <summary>
    /// Lava效果挂载
    /// <para></para>
    /// <para>借鉴狙击手类</para>
    /// </summary>
    public class LavaComponent : RangedAttacker
    {
    }
}
