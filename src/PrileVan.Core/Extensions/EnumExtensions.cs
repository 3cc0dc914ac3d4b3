/*
 * ToDescription returns a member's Description attribute text, else its name. A value with no
 * single matching field, such as combined flags, also gives its ToString text.
 */
using System.ComponentModel;
using System.Reflection;

namespace PrileVan.Core.Extensions
{
    /// <summary>
    /// 枚举扩展
    /// </summary>
    public static class EnumExtensions
    {
        public static int ToInt(this Enum value) => Convert.ToInt32(value);

        public static string ToDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }
    }
}
