using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;

namespace Common.Utilities
{
    /// <summary>
    /// A description read from a resource class (one with a static ResourceManager) by key.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        readonly string key;
        readonly Type resourceType;

        public LocalizedDescriptionAttribute(string key, Type resourceType)
        {
            this.key = key;
            this.resourceType = resourceType;
        }

        public override string Description
        {
            get
            {
                var manager = (ResourceManager)resourceType.GetProperty("ResourceManager", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                return manager.GetString(key);
            }
        }
    }

    public static class EnumExtensions
    {
        /// <summary>
        /// The value's Description attribute, or its name when it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var attribute = value.GetType().GetField(value.ToString()).GetCustomAttribute<DescriptionAttribute>();
            return attribute == null ? value.ToString() : attribute.Description;
        }
    }
}
