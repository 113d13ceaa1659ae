using System;
using System.Collections.Generic;
using Jalnovik.EDS.ExcelAddIn.Commons;

namespace Jalnovik.EDS.ExcelAddIn.DataEntityBase
{
    /// <summary>
    /// CAD command range: key/value option pairs of one CAD type.
    /// </summary>
    [Serializable]
    public class CADCommandInfo : EntityBase
    {
        public string CadType { get; set; }

        public string CommandTypeString { get; set; }

        public List<CustomKeyValuePair> CommandCondition { get; set; }
    }
}
