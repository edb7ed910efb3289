using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RapidServiceRequest.Extensions
{
    public static class StringExtensions
    {
        public static bool IsNullOrWhitespace(this string v) => string.IsNullOrWhiteSpace(v);

        /// <summary>
        /// Returns the first string that is not null or whitespace, or null if there is none.
        /// </summary>
        public static string Coalesce(this string[] strings) => strings.FirstOrDefault(s => !s.IsNullOrWhitespace());

        public static IList<int> AllIndexOf(this string text, string str, StringComparison comparisonType)
        {
            IList<int> allIndex = new List<int>();

            // Each search restarts one character after the previous match, so overlapping matches
            // are counted. "aaa" searched for "aa" gives 0 and 1.
            int index = text.IndexOf(str, comparisonType);
            while (index != -1)
            {
                allIndex.Add(index);
                index = text.IndexOf(str, index + 1, comparisonType);
            }

            return allIndex;
        }

        /// <summary>
        /// Splits case-insensitively and keeps each delimiter as its own item. The delimiter text
        /// keeps the source's casing. For example, "aXbxc" split on "x" gives "a","X","b","x","c".
        /// </summary>
        public static IEnumerable<string> SplitAndKeepDelimeter(this string s, string delimeter)
        {
            int startIndex = 0;
            int currentIndex;

            var totalMatches = new List<string>();

            // An empty delimiter would match at the same index on every pass, and startIndex would
            // never advance.
            while (startIndex < s.Length && (currentIndex = s.IndexOf(delimeter, startIndex, StringComparison.InvariantCultureIgnoreCase)) != -1)
            {
                if (currentIndex - startIndex > 0)
                {
                    string nonMatchedContent = s.Substring(startIndex, currentIndex - startIndex);
                    totalMatches.Add(nonMatchedContent);
                }
                var delimeterContent = s.Substring(currentIndex, delimeter.Length);
                totalMatches.Add(delimeterContent);
                startIndex = currentIndex + delimeter.Length;
            }

            if (startIndex < s.Length)
            {
                string finalNonMatchedContent = s.Substring(startIndex);
                totalMatches.Add(finalNonMatchedContent);
            }

            return totalMatches;
        }

        /// <summary>
        /// Extracts a single RSR custom variable from a string.
        /// 
        /// The rule to extract an object property is:
        /// "{ObjectName.ObjectPropertyName}"
        /// 
        /// If ignoreWhiteSpace is true, "{ ObjectName.ObjectPropertyName }" evaluates the same way.
        /// If ignoreCase is true, "{objectname.objectpropertyname}" evaluates the same way.
        /// Please see internal GetDictionaryName() function for an updated, full list of object evaluator names.
        /// DEPRECATED(08/13/2020) 
        /// </summary>
        /// <param name="v">The string to search and extract.</param>
        public static StringWithObjectAndProperty ExtractSingleObjectAndProperty(this string v)
        {
            var set = v.ExtractAllObjectAndProperty();
            return set.FirstOrDefault();
        }

        /// <summary>
        /// Extracts all RSR custom variables from a string.
        /// 
        /// The rule to extract an object property is:
        /// "{ObjectName.ObjectPropertyName}"
        /// 
        /// If ignoreWhiteSpace is true, "{ ObjectName.ObjectPropertyName }" evaluates the same way.
        /// If ignoreCase is true, "{objectname.objectpropertyname}" evaluates the same way.
        /// Please see internal GetDictionaryName() function for an updated, full list of object evaluator names.
        /// DEPRECATED(08/13/2020) 
        /// </summary>
        /// <param name="v">The string to search and extract.</param>
        public static List<StringWithObjectAndProperty> ExtractAllObjectAndProperty(this string v)
        {
            // Scans one character at a time. A new '{' drops any unfinished token, so "{a{B.c}"
            // yields only B.c. Text outside braces is ignored.
            StringBuilder bldr = null;
            List<StringWithObjectAndProperty> results = new List<StringWithObjectAndProperty>();

            for (int i = 0; i < v.Length; i++)
            {
                var ch = v[i];

                if(ch == '{')
                {
                    if(bldr != null)
                    {
                        bldr.Clear();
                        bldr = null;
                    }
                    bldr = new StringBuilder();
                }
                else if(ch == '}')
                {
                    if (bldr != null)
                    {
                        if (bldr.Length > 0)
                        {
                            var matchedStr = bldr.ToString();
                            var split = matchedStr.Split(new char[] { '.' });
                            // Only tokens with exactly one dot are kept. Spaces are kept as they
                            // are, and "{A.B.C}" or "{AB}" is skipped.
                            if (split.Length == 2)
                            {
                                results.Add(
                                    new StringWithObjectAndProperty
                                    {
                                        OriginalString = matchedStr,
                                        Object = split[0],
                                        Property = split[1]
                                    });
                            }
                        }
                    }
                    bldr = null;
                }
                else
                {
                    bldr?.Append(ch);
                }
            }

            return results;
        }
    }

    /// <summary>
    /// Describes a variable that is associated to one rsr dictionary object and its specified property.
    /// 
    /// For example:
    /// 1) Obj = "Client", Prop = "Flag2"
    /// 
    /// A string "{Client.Flag2}" would map to the above Is2MILocationHeader flag in the Request app, where Obj is a Request Object Name and the Prop is a Request Object Property Name.
    /// </summary>
    public class StringWithObjectAndProperty
    {
        public string OriginalString { get; set; }

        /// <summary>
        /// refers to a rsr dictionary object. One property supported: "ClientID"
        /// </summary>
        public string Object { get; set; }

        /// <summary>
        /// refers to a rsr dictionary object's associated property. One example: Object: "Client", Property: "Flag2" maps to: Settings.Is2MILocationHeader
        /// </summary>
        public string Property { get; set; }
    }
}
