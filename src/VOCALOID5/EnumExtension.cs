/*
 * Lets enum members carry a display name and numeric values as attributes, which the extension
 * methods read back by reflection on the field that declares the member.
 */
using System;
using System.Reflection;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// Attributes on enum members and the extension methods that read them.
    /// </summary>
    public static class EnumExtension
    {
        /// <summary>
        /// Display text of a member, returned by GetItemName.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field)]
        public sealed class ItemName : Attribute
        {
            public string Value { get; }

            public ItemName(string value)
            {
                Value = value;
            }
        }

        [AttributeUsage(AttributeTargets.Field)]
        public sealed class Numer : Attribute
        {
            public double Value { get; }

            public Numer(double value)
            {
                Value = value;
            }
        }

        /// <summary>
        /// Number read back by GetDenom.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field)]
        public sealed class Denom : Attribute
        {
            public double Value { get; }

            public Denom(double value)
            {
                Value = value;
            }
        }

        public static string GetItemName(this Enum value)
        {
            return GetAttribute<ItemName>(value)?.Value;
        }

        /// <summary>
        /// Every member this is called on must carry Denom: without it the attribute lookup gives
        /// null and reading Value throws.
        /// </summary>
        public static double GetDenom(this Enum value)
        {
            return GetAttribute<Denom>(value).Value;
        }

        /// <summary>
        /// Looks up the field named by value.ToString(); a value that is not a single declared
        /// member, such as an undefined number or a flag combination, names no field and gives
        /// null.
        /// </summary>
        private static T GetAttribute<T>(Enum value) where T : Attribute
        {
            return value.GetType().GetField(value.ToString())?.GetCustomAttribute<T>();
        }
    }
}
