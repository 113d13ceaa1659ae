using System;

namespace Jalnovik.EDS.ExcelAddIn.DataEntityBase
{
    /// <summary>
    /// Row of the change-record range.
    /// </summary>
    [Serializable]
    public class ChangeRecordEntity : EntityBase
    {
    }
}
