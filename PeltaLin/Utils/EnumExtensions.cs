/*
 * Returns the DescriptionAttribute text of ModeType and FanType values through EnumHelper, or an
 * empty string when a value has none.
 */
using PeltaLin.Services;

namespace PeltaLin.Utils
{
    public static class EnumExtensions
    {
        public static string Description(this ModeType enItem)
        {
            return EnumHelper.GetEnumItem(enItem).Description;
        }
        public static string Description(this FanType enItem)
        {
            return EnumHelper.GetEnumItem(enItem).Description;
        }
    }
}
