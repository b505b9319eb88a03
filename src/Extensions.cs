/*
 * Adds EqualsAny overloads that test whether a string equals any value in a collection, plus a
 * title-case helper. The params overloads cast their array to IEnumerable<string> and forward to
 * the sequence overloads. Overloads without a comparer use StringComparer.OrdinalIgnoreCase. All
 * of them use LINQ Contains with the comparer, so a HashSet's own equality is not used for the
 * match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Eco.Welbeto.ChatTags
{
    public static class Extensions
    {
        public static bool EqualsAny(this string target, StringComparer comparer, params string[] values)
        {
            // Without the cast, the array would bind to this same params overload again.
            return EqualsAny(target, comparer, (IEnumerable<string>)values);
        }
        
        public static bool EqualsAny(this string target, params string[] values)
        {
            return EqualsAny(target, (IEnumerable<string>)values);
        }
        
        public static bool EqualsAny(this string target, StringComparer comparer, IEnumerable<string> values)
        {            
            return values.Contains(target, comparer);
        }
        
        public static bool EqualsAny(this string target, IEnumerable<string> values)
        {
            return values.Contains(target, StringComparer.OrdinalIgnoreCase);
        }
        
        public static bool EqualsAny(this string target, StringComparer comparer, HashSet<string> values)
        {
            // With an explicit comparer, matching follows that comparer and not the set's own one.
            return values.Contains(target, comparer);
        }
        
        public static bool EqualsAny(this string target, HashSet<string> values)
        {
            return values.Contains(target, StringComparer.OrdinalIgnoreCase);
        }
        public static bool EqualsAny(this string target, StringComparer comparer, List<string> values)
        {
            return values.Contains(target, comparer);
        }
        
        public static bool EqualsAny(this string target, List<string> values)
        {
            return values.Contains(target, StringComparer.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Lowercasing first matters because TextInfo.ToTitleCase leaves all-capital words as they
        /// are. With it, "ADMIN TAG" becomes "Admin Tag". The result depends on the current
        /// culture.
        /// </summary>
        public static string ToTitleCase(this string title)
        {
            var info = CultureInfo.CurrentCulture.TextInfo;
            return info.ToTitleCase(title.ToLower());
        }

    }
}
