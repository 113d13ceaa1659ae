using System;

namespace Jalnovik.EDS.ExcelAddIn.DataEntityBase
{
    /// <summary>
    /// Row of the XY table range.
    /// </summary>
    [Serializable]
    public class XYTableEntity : EntityBaseForCondition
    {
        /// <summary>
        /// Table number.
        /// </summary>
        public string TNo { get; set; }
    }
}
