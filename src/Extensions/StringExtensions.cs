using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Calrerel.Stratus.Works.Revit.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// A null source throws NullReferenceException from IndexOf. An empty value always matches
        /// and returns true.
        /// </summary>
        public static bool Contains(this string source, string value, StringComparison comparison)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value), $"{nameof(value)} cannot be null.");
            }

            // Casts of undefined integers to StringComparison are rejected here instead of
            // reaching IndexOf.
            if (!Enum.IsDefined(typeof(StringComparison), comparison))
            {
                throw new ArgumentException($"{nameof(comparison)} is not a member of {nameof(StringComparison)}", nameof(comparison));
            }

            return source.IndexOf(value, comparison) >= 0;
        }

        /// <summary>
        /// Two-row dynamic programming: memory grows with value.Length only. For example, "kitten"
        /// against "sitting" gives 3.
        /// </summary>
        public static int GetLevenshteinDistance(this string s, string value)
        {
            // Handle string equality and empty strings
            if (s == value)
            {
                return 0;
            }
            if (s.Length == 0)
            {
                return value.Length;
            }
            if (value.Length == 0)
            {
                return s.Length;
            }

            // Create two work vectors of integer distances
            int[] v0 = new int[value.Length + 1];
            int[] v1 = new int[value.Length + 1];

            // Initialize v0 (the previous row of distances)
            // This row is A[0][i]: edit distance for an empty s
            // The distance is just the number of characters to delete from value
            for (int i = 0; i < v0.Length; i++)
            {
                v0[i] = i;
            }

            for (int i = 0; i < s.Length; i++)
            {
                // Calculate v1 (current row distances) from the previous row v0

                // First element of v1 is A[i+1][0]
                // Edit distance is delete (i+1) chars from s to match empty value
                v1[0] = i + 1;

                // Use formula to fill in the rest of the row
                for (int j = 0; j < value.Length; j++)
                {
                    var cost = (s[i] == value[j]) ? 0 : 1;
                    // The three terms are insertion, deletion and substitution. A substitution
                    // costs 0 when the characters match.
                    v1[j + 1] = Math.Min(v1[j] + 1, Math.Min(v0[j + 1] + 1, v0[j] + cost));
                }

                // Copy v1 (current row) to v0 (previous row) for next iteration
                for (int j = 0; j < v0.Length; j++)
                {
                    v0[j] = v1[j];
                }
            }

            // s is non-empty here, so the loop ran and v1 holds the last row.
            return v1[value.Length];
        }
    }
}
