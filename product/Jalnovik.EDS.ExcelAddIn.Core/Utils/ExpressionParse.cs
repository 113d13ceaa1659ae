using System.Collections.Generic;
using System.Text;

namespace Jalnovik.EDS.ExcelAddIn.Core.Utils
{
    /// <summary>
    /// Splits and classifies comma expressions of value ranges and conditions,
    /// e.g. "1,7,[10,20),(30,$],[1,9]/2,NA". ASCII and full-width signs are both accepted.
    /// </summary>
    public class ExpressionParse
    {
        private const string OpenBrackets = "[(【（";
        private const string CloseBrackets = "])】）";
        private const string Commas = ",，";
        private const string NotMarks = "!！";

        /// <summary>
        /// Splits the text at the commas outside brackets; items are trimmed, empty ones dropped.
        /// </summary>
        public List<string> ParseCommaExpr(string commaExpr)
        {
            var items = new List<string>();
            var item = new StringBuilder();
            int depth = 0;
            foreach (char c in commaExpr)
            {
                if (OpenBrackets.IndexOf(c) >= 0)
                {
                    depth++;
                }
                else if (CloseBrackets.IndexOf(c) >= 0 && depth > 0)
                {
                    depth--;
                }
                else if (Commas.IndexOf(c) >= 0 && depth == 0)
                {
                    AddItem(items, item);
                    continue;
                }
                item.Append(c);
            }
            AddItem(items, item);
            return items;
        }

        private static void AddItem(List<string> items, StringBuilder item)
        {
            string text = item.ToString().Trim();
            if (text.Length > 0)
            {
                items.Add(text);
            }
            item.Clear();
        }

        /// <summary>
        /// Reads the compute-type mark in front of the first item of a condition: "!" means the
        /// condition holds when no item matches (ComputeAllFalse). Returns the item without the mark.
        /// </summary>
        public string ParseItemType(string item, ref CommaExpressItemComputeType computeType)
        {
            string text = item.Trim();
            if (text.Length > 1 && NotMarks.IndexOf(text[0]) >= 0)
            {
                computeType = CommaExpressItemComputeType.ComputeAllFalse;
                return text.Substring(1).Trim();
            }
            return text;
        }

        /// <summary>
        /// Classifies an item: an item opening with a bracket is an interval, "[a,b)" style, or a stepped
        /// interval when "/step" follows its closing bracket; any other item is a single value.
        /// </summary>
        public CommaExpressItemType ParseItem(string item)
        {
            string text = item.Trim();
            if (text.Length == 0)
            {
                return CommaExpressItemType.Unknown;
            }
            if (OpenBrackets.IndexOf(text[0]) < 0)
            {
                return CommaExpressItemType.SingleValueItem;
            }
            int close = text.LastIndexOfAny(CloseBrackets.ToCharArray());
            if (close >= 0 && text.Substring(close + 1).TrimStart().StartsWith("/"))
            {
                return CommaExpressItemType.DiscreteRangeItem;
            }
            return CommaExpressItemType.ContinousRangeItem;
        }
    }
}
