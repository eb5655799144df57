using System.Text;
using UnityEngine;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Toolbox {
    public static class StringTools {
        /// <summary>
        /// Only the first character changes, using the current culture's upper-casing. Null and
        /// empty input are returned as they are.
        /// </summary>
        public static string CapitalizeFirstLetter(this string str) {
            if(string.IsNullOrEmpty(str)) 
                return str;
            char[] a = str.ToCharArray();
            a[0] = char.ToUpper(a[0]);
            return new string(a);
        }

        /// <summary>
        /// Escapes the characters &lt;, &gt;, " and &amp;. Every character above 159 becomes a
        /// decimal entity, so the result is plain ASCII for characters in that range. Null input
        /// gives null.
        /// </summary>
        public static string HtmlEncode(string text) {
            if(text == null) {
                return null;
            }

            StringBuilder sb = new StringBuilder(text.Length);

            for(int i = 0; i < text.Length; i++) {
                switch(text[i]) {
                    case '<':
                        sb.Append("&lt;");
                        break;
                    case '>':
                        sb.Append("&gt;");
                        break;
                    case '"':
                        sb.Append("&quot;");
                        break;
                    case '&':
                        sb.Append("&amp;");
                        break;
                    default:
                        if(text[i] > 159) {
                            // decimal numeric entity
                            sb.Append("&#");
                            // The invariant culture keeps the digits plain whatever the user's
                            // locale.
                            sb.Append(((int) text[i]).ToString(CultureInfo.InvariantCulture));
                            sb.Append(";");
                        } else {
                            sb.Append(text[i]);
                        }
                        break;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Add a suffix to a value depending if the value is one or zero, of not.
        /// Uses absolution value. Add separator before/surrounding <paramref name="oneSuffix"/> or <paramref name="manySuffix"/> to remove or add more.
        /// </summary>
        /// <param name="count">Value to use.</param>
        /// <param name="oneSuffix">Suffix if value was one.</param>
        /// <param name="manySuffix">Suffix in another case.</param>
        /// <returns>Value with suffix and separator.</returns>
        public static string OneOrMany(int count, string oneSuffix, string manySuffix, string separator = " ") {
            // Both 1 and -1 take the singular form, while zero takes the plural. For example, (0,
            // "item", "items") gives "0 items".
            return count + separator + (Mathf.Abs(count) == 1 ? oneSuffix : manySuffix);
        }

        /// <summary>
        /// The first pass splits capital runs before a word, so "HTMLParser" becomes "HTML Parser".
        /// The second pass splits where a lowercase letter meets any other character, so "myValue"
        /// becomes "my Value".
        /// </summary>
        public static string SplitCamelCase(this string str) {
            return Regex.Replace( 
                Regex.Replace( 
                    str, 
                    @"(\P{Ll})(\P{Ll}\p{Ll})", 
                    "$1 $2" 
                    ), 
                @"(\p{Ll})(\P{Ll})", 
                "$1 $2" 
                );
        }
    }
}
