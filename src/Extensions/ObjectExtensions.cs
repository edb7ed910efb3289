/*
 * Compares two values of unknown type at run time. Each comparison helper returns true only when
 * both values are non-null, have the same runtime type and implement IComparable; otherwise it
 * returns false. A false result can therefore mean the values could not be compared. There is also
 * a check on string length against a loosely typed maximum, and a reflection read of a property by
 * name.
 */
using System;
using System.Reflection;

namespace RapidServiceRequest.Extensions
{
    // Common static classes to make C# pretty AF & not require extra injection for existing goodies:
    // https://stackoverflow.com/questions/474789/com-vs-c-sharp-comparing-generic-objects

    public static class ObjectExtensions
    {
        public static bool IsLessThan(this object lhs, object rhs)
        {
            // The types must match exactly. For example, int 5 against long 6 returns false, even
            // though 5 < 6.
            if (lhs == null || rhs == null || lhs.GetType() != rhs.GetType()) return false;
            if (!(lhs is IComparable comparableLhs) || !(rhs is IComparable comparableRhs)) return false;
            return comparableLhs.CompareTo(comparableRhs) < 0;
        }

        /// <summary>
        /// Uses the same guards as IsLessThan, so null or mixed types also give false here. That
        /// means IsLessThanOrEqual and IsGreaterThan can both be false for the same pair.
        /// </summary>
        public static bool IsLessThanOrEqual(this object lhs, object rhs)
        {
            if (lhs == null || rhs == null || lhs.GetType() != rhs.GetType()) return false;
            if (!(lhs is IComparable comparableLhs) || !(rhs is IComparable comparableRhs)) return false;
            return comparableLhs.CompareTo(comparableRhs) <= 0;
        }

        public static bool IsGreaterThan(this object lhs, object rhs)
        {
            if (lhs == null || rhs == null || lhs.GetType() != rhs.GetType()) return false;
            if (!(lhs is IComparable comparableLhs) || !(rhs is IComparable comparableRhs)) return false;
            return comparableLhs.CompareTo(comparableRhs) > 0;
        }

        public static bool IsGreaterThanOrEqual(this object lhs, object rhs)
        {
            if (lhs == null || rhs == null || lhs.GetType() != rhs.GetType()) return false;

            if (!(lhs is IComparable comparableLhs) || !(rhs is IComparable comparableRhs)) return false;
            return comparableLhs.CompareTo(comparableRhs) >= 0;
        }

        /// <summary>
        /// Unlike the ordering checks, two nulls count as equal. Equality is decided by CompareTo
        /// returning 0, not by Equals.
        /// </summary>
        public static bool IsEqualTo(this object lhs, object rhs)
        {
            if (lhs == null && rhs == null) return true;
            if (lhs == null || rhs == null || lhs.GetType() != rhs.GetType()) return false;
            if (!(lhs is IComparable comparableLhs) || !(rhs is IComparable comparableRhs)) return false;
            return comparableLhs.CompareTo(comparableRhs) == 0;
        }

        /// <summary>
        /// A null string always passes. A null maximum, a value that is not a string, or a maximum
        /// whose ToString does not parse as int all fail. For example, "abcd" against "3" or 3
        /// gives 4 &lt;= 3, which is false.
        /// </summary>
        public static bool IsStringsLengthLessOrEqual(this object stringToCheckObject, object maxLengthObject)
        {
            if (stringToCheckObject == null) return true;
            if (maxLengthObject == null) return false;
            if (!(stringToCheckObject is string stringToCheck)) return false;
            if (!int.TryParse(maxLengthObject?.ToString(), out var maxLength)) return false;
            return stringToCheck.Length <= maxLength;
        }

        public static Object GetPropertyValueOrTypeDefault<T>(this T src, string propName)
        {
            // The property is looked up on the compile-time type T, not on the runtime type of
            // src. A null src returns null before GetValue is called.
            var prop = typeof(T).GetProperty(propName);
            return src == null ? null : prop.GetValue(src);
        }
    }
}
