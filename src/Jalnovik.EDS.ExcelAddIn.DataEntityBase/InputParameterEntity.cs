using System;

namespace Jalnovik.EDS.ExcelAddIn.DataEntityBase
{
    /// <summary>
    /// Row of the input parameter table.
    /// </summary>
    [Serializable]
    public class InputParameterEntity : ParameterEntity
    {
    }
}
