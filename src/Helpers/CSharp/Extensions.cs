using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Dalleno.Helpers.CSharp
{
    public static class Extensions
    {
        public static string Join(this IEnumerable<string> thisStrings, string separator)
        {
            return string.Join(separator, thisStrings);
        }

        /// <summary>
        /// Joins the strings that are neither null nor empty.
        /// </summary>
        public static string JoinNonEmpty(this IEnumerable<string> thisStrings, string separator)
        {
            return thisStrings.Where(str => !string.IsNullOrEmpty(str)).Join(separator);
        }

        public static IEnumerable<T> Flatten<T>(this IEnumerable<IEnumerable<T>> thisEnumerables)
        {
            return thisEnumerables.SelectMany(enumerable => enumerable);
        }

        /// <summary>
        /// The value rounded to the given count of significant digits, in invariant culture and
        /// without trailing zeros, e.g. 0.012345 gives "0.0123" and 12345 gives "12300" for 3.
        /// </summary>
        public static string ToStringWithSignificantDigits(this double thisValue, int digits)
        {
            if (thisValue == 0 || double.IsNaN(thisValue) || double.IsInfinity(thisValue))
            {
                return thisValue.ToString(CultureInfo.InvariantCulture);
            }
            var decimals = digits - 1 - (int)Math.Floor(Math.Log10(Math.Abs(thisValue)));
            var rounded = decimals >= 0
                ? Math.Round(thisValue, Math.Min(decimals, 15))
                : Math.Round(thisValue / Math.Pow(10, -decimals)) * Math.Pow(10, -decimals);
            return rounded.ToString("0.###############", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// How many steps up the base types of thisType still fit baseType: 0 when thisType is
        /// the closest fit, e.g. a class to itself or to an interface it declares.
        /// </summary>
        public static int DepthOfInheritance(this Type thisType, Type baseType)
        {
            var depth = 0;
            for (var type = thisType; type.BaseType != null && baseType.IsAssignableFrom(type.BaseType); type = type.BaseType)
            {
                depth++;
            }
            return depth;
        }
    }
}
