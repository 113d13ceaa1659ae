using System;
using System.Collections.Generic;

namespace Jalnovik.EDS.ExcelAddIn.Core.Const
{
    /// <summary>
    /// Reserved words and signs of the design tables (case-insensitive, surrounding blanks ignored).
    /// </summary>
    public static class SystemKey
    {
        /// <summary>
        /// System variables the VB run-time base class declares itself (SystemVariableList).
        /// </summary>
        private static readonly HashSet<string> SystemVariables = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "PN", "CURFLOOR", "CURFLOORID", "CURRENTDOOR", "MATSUFFIX", "RUNTYPE", "PARTNUMBER", "CURNBENT"
        };

        /// <summary>
        /// VB words that may appear as bare names in a formula.
        /// </summary>
        private static readonly HashSet<string> VBKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "AND", "ANDALSO", "OR", "ORELSE", "NOT", "XOR", "MOD", "IS", "ISNOT", "LIKE",
            "TRUE", "FALSE", "NOTHING", "ME", "NEW", "FUNCTION", "IF", "THEN", "ELSE", "END", "AS", "OF"
        };

        private static bool IsWord(string text, params string[] words)
        {
            if (text == null)
            {
                return false;
            }
            string t = text.Trim();
            foreach (string w in words)
            {
                if (string.Equals(t, w, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// "NA": no value (VB Nothing).
        /// </summary>
        public static bool IsNA(string text)
        {
            return IsWord(text, "NA");
        }

        /// <summary>
        /// "X": any value, no restriction.
        /// </summary>
        public static bool IsAny(string text)
        {
            return IsWord(text, "X");
        }

        /// <summary>
        /// "ALL": every value of the parameter's range.
        /// </summary>
        public static bool IsAll(string text)
        {
            return IsWord(text, "ALL", "全部");
        }

        /// <summary>
        /// "ELSE": the remaining values.
        /// </summary>
        public static bool IsElse(string text)
        {
            return IsWord(text, "ELSE", "其他", "其它");
        }

        /// <summary>
        /// "_": leave unassigned.
        /// </summary>
        public static bool Is_(string text)
        {
            return IsWord(text, "_");
        }

        /// <summary>
        /// "R" in the ID column marks a remark row.
        /// </summary>
        public static bool IsRemark(string text)
        {
            return IsWord(text, "R");
        }

        /// <summary>
        /// Table-type / result key "PN" (part number).
        /// </summary>
        public static bool IsPN(string text)
        {
            return IsWord(text, "PN");
        }

        /// <summary>
        /// Table-type / result key "QT" (quantity).
        /// </summary>
        public static bool IsQT(string text)
        {
            return IsWord(text, "QT");
        }

        /// <summary>
        /// Table-type / result key "DELETEID".
        /// </summary>
        public static bool IsDeleteId(string text)
        {
            return IsWord(text, "DELETEID");
        }

        /// <summary>
        /// VB Boolean literal.
        /// </summary>
        public static bool IsBoolean(string text)
        {
            return IsWord(text, "True", "False");
        }

        /// <summary>
        /// Name of a system variable.
        /// </summary>
        public static bool IsSystemKey(string name)
        {
            return name != null && SystemVariables.Contains(name.Trim());
        }

        /// <summary>
        /// VB keyword (not an undefined parameter).
        /// </summary>
        public static bool IsVBKeyword(string word)
        {
            return word != null && VBKeywords.Contains(word.Trim());
        }

        /// <summary>
        /// "$": open end of an interval.
        /// </summary>
        public static bool IsDollar(char c)
        {
            return c == '$' || c == '＄';
        }

        /// <summary>
        /// "[": interval includes its left end.
        /// </summary>
        public static bool IsLeftMidBracket(char c)
        {
            return c == '[' || c == '【';
        }

        /// <summary>
        /// "]": interval includes its right end.
        /// </summary>
        public static bool IsRightMidBracket(char c)
        {
            return c == ']' || c == '】';
        }
    }
}
