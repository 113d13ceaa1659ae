using System;

namespace Jalnovik.EDS.ExcelAddIn.DataEntityBase
{
    /// <summary>
    /// Row of the internal parameter table.
    /// </summary>
    [Serializable]
    public class InternalParameterEntity : ParameterEntity
    {
    }
}
