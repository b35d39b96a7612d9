using UnityEngine;

namespace OperatorComponents
{
    /// <summary>
    /// 安塞尔
    /// <para></para>
    /// <para>借鉴治疗师类</para>
    /// </summary>
    public class AnselComponent : Healer
    {
    }
}
