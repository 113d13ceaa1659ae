/*
 * Recognises a formula text that calls GetValueFromGL or GetValuesFromGL and splits its arguments
 * into up to three named values; also turns any object into UTF-8 JSON bytes. The regex captures
 * the argument text, and a character scan then splits it on commas outside double quotes.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Jalnovik.EDS.ExcelAddIn.Core.Utils
{
    /// <summary>
    /// Extension helpers on strings and objects.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Case-insensitive and Singleline, so arguments may span lines; the greedy capture runs to
        /// the last ')', keeping nested parentheses inside.
        /// </summary>
        private static readonly Regex GetValueFromGLCall = new Regex(@"^\s*GetValues?FromGL\s*\((.*)\)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static readonly string[] ParameterKeys = { "FirstParameter", "SecondParameter", "ThirdParameter" };

        /// <summary>
        /// If the text is a call GetValuesFromGL("drawingNo","a&lt;b,...","...") returns its arguments
        /// (unquoted) under "FirstParameter", "SecondParameter" and "ThirdParameter"; otherwise null.
        /// </summary>
        public static Dictionary<string, string> IsGetValueFromGL(this string text)
        {
            Match match = GetValueFromGLCall.Match(text);
            if (!match.Success)
            {
                return null;
            }
            var result = new Dictionary<string, string>();
            var arg = new StringBuilder();
            bool inQuote = false;
            int index = 0;
            // The added comma lets the last argument be stored by the same branch; "D1", "a<b,c"
            // gives FirstParameter=D1, SecondParameter=a<b,c.
            string args = match.Groups[1].Value + ",";
            foreach (char c in args)
            {
                if (c == '"')
                {
                    inQuote = !inQuote;
                }
                else if (c == ',' && !inQuote)
                {
                    // Arguments past the third are dropped; an empty call still yields
                    // FirstParameter="".
                    if (index < ParameterKeys.Length)
                    {
                        result[ParameterKeys[index]] = arg.ToString().Trim();
                    }
                    index++;
                    arg.Clear();
                }
                else
                {
                    arg.Append(c);
                }
            }
            return result;
        }

        /// <summary>
        /// Serialises the object to UTF-8 JSON.
        /// </summary>
        public static byte[] SerializeToJsonBuf(this object obj)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj));
        }
    }
}
