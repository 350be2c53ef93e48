/*
 * Returns an enum value's [Description] text, or its name if it has none, and an empty string for
 * null.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace FileExtension.sdk.Tools
{
    public static class EnumExtensions
    {
        public static string ToDescription(this Enum value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // A combined flags value prints as several names and matches no field, so that printed
            // text is returned.
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttribute<DescriptionAttribute>();
            return attribute?.Description ?? value.ToString();
        }
    }
}
