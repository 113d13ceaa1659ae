using System;

namespace Jalnovik.EDS.ExcelAddIn.DataEntityBase
{
    /// <summary>
    /// Row of the title (CA) range.
    /// </summary>
    [Serializable]
    public class TitleCAEntity : EntityBase
    {
    }
}
