// Replacement for NaughtyAttributes: inspector attributes, markers only.
using System;

namespace NaughtyAttributes
{
    /// <summary>
    /// These derive from plain Attribute, whereas the library's attributes derive from Unity's
    /// PropertyAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ReorderableListAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ReadOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class MinMaxSliderAttribute : Attribute
    {
        public MinMaxSliderAttribute(float minValue, float maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public float MinValue { get; }

        public float MaxValue { get; }
    }
}
