using System;

namespace Jalnovik.EDS.ExcelAddIn.DataEntityBase
{
    /// <summary>
    /// Row of the formula script range: one VB line.
    /// </summary>
    [Serializable]
    public class ScriptEntity : EntityBase
    {
        public string Text { get; set; }
    }
}
