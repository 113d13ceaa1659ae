using System.Collections.Generic;
using Jalnovik.EDS.ExcelAddIn.Core.Utils;

namespace Jalnovik.EDS.ExcelAddIn.Commons
{
    /// <summary>
    /// Helpers for the texts of comma expressions.
    /// </summary>
    public static class ConvertHelper
    {
        /// <summary>
        /// Removes the leading operator marker (how the items are combined) from a comma expression.
        /// </summary>
        public static string RemoveSpecialOperator(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            var computeType = CommaExpressItemComputeType.ComputeOneFalse;
            return new ExpressionParse().ParseItemType(value.Trim(), ref computeType);
        }

        /// <summary>
        /// Joins again the pieces of a comma-split text that belong to one bracketed item,
        /// e.g. "[1", "@X]" → "[1,@X]".
        /// </summary>
        public static List<string> CollectPartValueList(List<string> parts)
        {
            var result = new List<string>();
            string current = null;
            foreach (var part in parts)
            {
                current = current == null ? part : current + "," + part;
                if (BracketDepth(current) <= 0)
                {
                    result.Add(current);
                    current = null;
                }
            }
            if (current != null)
            {
                result.Add(current);
            }
            return result;
        }

        private static int BracketDepth(string text)
        {
            int depth = 0;
            foreach (char c in text)
            {
                if (c == '[' || c == '(')
                {
                    depth++;
                }
                else if (c == ']' || c == ')')
                {
                    depth--;
                }
            }
            return depth;
        }
    }
}
