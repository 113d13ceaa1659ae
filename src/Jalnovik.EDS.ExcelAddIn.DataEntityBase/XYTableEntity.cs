using System;
using System.Collections.Generic;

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

        /// <summary>
        /// Entities split from a vertical (Y) logic table, one per result row.
        /// </summary>
        public List<XYTableEntity> SubEntityList { get; set; }
    }
}
