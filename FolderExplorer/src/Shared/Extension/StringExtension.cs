using System;

namespace Shared.Extension
{
    public static class StringExtension
    {
        /// <summary>
        /// string.Contains with a comparison, which .NET Framework lacks.
        /// </summary>
        public static bool Contains(this string source, string value, StringComparison comparisonType)
        {
            return source.IndexOf(value, comparisonType) >= 0;
        }
    }
}
