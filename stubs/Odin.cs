// Stand-in for Sirenix Odin Inspector/Serializer attributes, ValueDropdownList and SerializedMonoBehaviour (Odin not available here).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    /// <summary>
    /// These attributes ignore their arguments here, and they do nothing beyond shaping Odin's
    /// inspector.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class BoxGroupAttribute : Attribute { public BoxGroupAttribute(string group) { } }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class LabelTextAttribute : Attribute { public LabelTextAttribute(string text) { } }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PropertyRangeAttribute : Attribute { public PropertyRangeAttribute(double min, double max) { } }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PropertyOrderAttribute : Attribute { public PropertyOrderAttribute(float order = 0) { } }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PropertyTooltipAttribute : Attribute { public PropertyTooltipAttribute(string tooltip) { } }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class TitleAttribute : Attribute { public TitleAttribute(string title) { } }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ValueDropdownAttribute : Attribute
    {
        public ValueDropdownAttribute(string valuesGetter) { }
        public bool IsUniqueList { get; set; }
    }

    public struct ValueDropdownItem<T>
    {
        public string Text;
        public T Value;
        public ValueDropdownItem(string text, T value) { Text = text; Value = value; }
    }

    public class ValueDropdownList<T> : List<ValueDropdownItem<T>>
    {
        public void Add(string text, T value) => Add(new ValueDropdownItem<T>(text, value));
    }

    /// <summary>
    /// This is only a plain MonoBehaviour here. Odin's class also serializes fields that Unity
    /// cannot, such as dictionaries.
    /// </summary>
    public class SerializedMonoBehaviour : MonoBehaviour { }
}

namespace Sirenix.Serialization
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class OdinSerializeAttribute : Attribute { }
}
