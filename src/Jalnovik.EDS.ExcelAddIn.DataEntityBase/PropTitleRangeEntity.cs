using System;

namespace Jalnovik.EDS.ExcelAddIn.DataEntityBase
{
    /// <summary>
    /// Row of a property title range.
    /// </summary>
    [Serializable]
    public class PropTitleRangeEntity : EntityBase
    {
        public int OrderId { get; set; }

        public string PropName { get; set; }

        public int PropId { get; set; }

        public string PropInternalPara { get; set; }
    }
}
