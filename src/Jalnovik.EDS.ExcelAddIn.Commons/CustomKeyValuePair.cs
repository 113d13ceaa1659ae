using System.Drawing;

namespace Jalnovik.EDS.ExcelAddIn.Commons
{
    /// <summary>
    /// A key/value pair read from a logic table, with the cells it came from.
    /// </summary>
    [System.Serializable]
    public class CustomKeyValuePair
    {
        public CustomKeyValuePair()
        {
        }

        /// <summary>
        /// Sets only Key and Value. RowIndex and ColumnIndex stay 0, and KeyPoint and ValuePoint
        /// stay Point.Empty (0,0), so callers that need the source cells must set them.
        /// </summary>
        public CustomKeyValuePair(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }

        public string Value { get; set; }

        public int RowIndex { get; set; }

        public int ColumnIndex { get; set; }

        /// <summary>
        /// Position of the key cell (the logic-table readers use X = column, Y = row, both relative to the table).
        /// </summary>
        public Point KeyPoint { get; set; }

        /// <summary>
        /// Position of the value cell (same convention as KeyPoint).
        /// </summary>
        public Point ValuePoint { get; set; }
    }
}
