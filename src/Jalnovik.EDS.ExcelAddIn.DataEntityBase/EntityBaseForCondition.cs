using System;
using System.Collections.Generic;
using Jalnovik.EDS.ExcelAddIn.Commons;

namespace Jalnovik.EDS.ExcelAddIn.DataEntityBase
{
    /// <summary>
    /// Entity whose row holds an embedded logic table (the Condition column).
    /// </summary>
    [Serializable]
    public class EntityBaseForCondition : EntityBase
    {
        /// <summary>
        /// Rows of the logic table; null when the entity has no condition table.
        /// </summary>
        public List<ConditionResult> Condition { get; set; }
    }
}
