using System;
using System.Collections.Generic;

namespace Jalnovik.EDS.ExcelAddIn.Core.Utils
{
    /// <summary>
    /// Parsing of texts stored in design-table cells.
    /// </summary>
    public static class SerializationHelper
    {
        /// <summary>
        /// Parses a parameter-transfer text such as "A>B, C>V:D" into {A: B, C: V:D}.
        /// Items without the key separator are skipped; a repeated key keeps its last value.
        /// </summary>
        public static Dictionary<string, string> ParseParaTo(string text, string itemSeparator, string keySeparator)
        {
            var result = new Dictionary<string, string>();
            foreach (string item in text.Split(new[] { itemSeparator }, StringSplitOptions.RemoveEmptyEntries))
            {
                int index = item.IndexOf(keySeparator, StringComparison.Ordinal);
                if (index <= 0)
                {
                    continue;
                }
                string key = item.Substring(0, index).Trim();
                if (key.Length > 0)
                {
                    result[key] = item.Substring(index + keySeparator.Length).Trim();
                }
            }
            return result;
        }
    }
}
