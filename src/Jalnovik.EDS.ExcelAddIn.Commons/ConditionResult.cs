using System.Collections.Generic;

namespace Jalnovik.EDS.ExcelAddIn.Commons
{
    /// <summary>
    /// One row of a logic table: its conditions and the results chosen when they hold.
    /// </summary>
    [System.Serializable]
    public class ConditionResult
    {
        public ConditionResult()
        {
            Conditions = new List<CustomKeyValuePair>();
            Results = new List<CustomKeyValuePair>();
        }

        /// <summary>
        /// Condition title (variable name or #expression) → condition cell text.
        /// </summary>
        public List<CustomKeyValuePair> Conditions { get; set; }

        /// <summary>
        /// Result column → result cell text.
        /// </summary>
        public List<CustomKeyValuePair> Results { get; private set; }

        /// <summary>
        /// Sheet row of the table row.
        /// </summary>
        public int RowIndex { get; set; }
    }
}
