using System;

namespace Jalnovik.EDS.ExcelAddIn.DataEntityBase
{
    /// <summary>
    /// Row of the limitation table.
    /// </summary>
    [Serializable]
    public class LimitationEntity : EntityBaseForCondition
    {
    }
}
