using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace PeltaLin.Utils
{
    public class EnumHelper
    {
        /// <summary>
        /// Builds one model per value, in the order Enum.GetValues returns them. Entries are
        /// dropped only when removeIgnored is true and the member has IgnoreAttribute.
        /// </summary>
        public static List<EnumModel<TEnum>> GetElementsForEnum<TEnum>(bool removeIgnored = false)
            where TEnum : struct

        {
            var result = new List<EnumModel<TEnum>>();

            foreach (var enumItem in Enum.GetValues(typeof(TEnum)))
            {
                var el = GetEnumItem<TEnum>((TEnum)enumItem, removeIgnored);
                if (el != null)
                    result.Add(el);
            }

            return result;
        }

        /// <summary>
        /// If an atribute DescriptionAttribute does not exist for an enum item then it will return an empty description
        /// </summary>
        /// <param name="item">enum item. Example (EnumTest.Item1)</param>
        /// <param name="removeIgnored">Specifies whether to remove items marked with the IgnoreAttribute attribute</param>
        /// <typeparam name="TEnum"></typeparam>
        /// <returns>
        /// If removeIgnored is False, returns all enum items along with the description for them, 
        /// if True, then it removes those that are marked with the IgnoreAttribute attribute, 
        /// if descriptions do not exist then an EnumModel is created with an empty description
        /// </returns>
        public static EnumModel<TEnum> GetEnumItem<TEnum>(TEnum item, bool removeIgnored = false) where TEnum : struct
        {
            // Looks up the member by name. A value with no named member yields no members and
            // falls through to an empty description.
            foreach (MemberInfo mInfo in typeof(TEnum).GetMember(item.ToString()))
            {
                if (removeIgnored && Attribute.IsDefined(mInfo, typeof(IgnoreAttribute)))
                    return null;

                var attributes = mInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
               
                if (attributes.Length > 0)
                {
                    var attr = attributes[0] as DescriptionAttribute;
                    // Only the first DescriptionAttribute counts, and an empty description is
                    // treated as missing.
                    if (attr != null && !string.IsNullOrEmpty(attr.Description))
                        return new EnumModel<TEnum>
                        {
                            Description = attr.Description,
                            Value = item
                        };
                }
            }

            return new EnumModel<TEnum>
            {
                Description = string.Empty,
                Value = item
            };
        }
    }

    public class EnumModel<TEnum> where TEnum : struct
    {
        public string Description { get; set; }
        public TEnum Value { get; set; }
    }

    /// <summary>
    /// Marker read by GetEnumItem when removeIgnored is true.
    /// </summary>
    public class IgnoreAttribute : Attribute { }
}
