using System;
using System.Collections.Generic;
using LogicType = Jalnovik.EDS.ExcelAddIn.Core.Const.TableType;

namespace Jalnovik.EDS.ExcelAddIn.DataEntityBase
{
    /// <summary>
    /// Row of a configurable range (a range that is not one of the four standard tables),
    /// e.g. a table entity row whose TableType text is PN/QT/DELETEID.
    /// </summary>
    [Serializable]
    public class ConfigableEntity : EntityBaseForCondition
    {
        /// <summary>
        /// This is free text from the sheet and is not an enum. The alias LogicType names
        /// Core.Const.TableType, which is the type LogicTableType holds, so the two "TableType"
        /// names refer to different things.
        /// </summary>
        public string TableType { get; set; }

        public string Batch { get; set; }

        public string Loop { get; set; }

        public string Remark { get; set; }

        public string Code { get; set; }

        public string ReferencePartNumber { get; set; }

        /// <summary>
        /// Kind of the logic table read from the Condition column.
        /// </summary>
        public LogicType LogicTableType { get; set; }

        /// <summary>
        /// Entities split from a vertical (Y) logic table, one per result row group.
        /// </summary>
        public List<ConfigableEntity> SubEntityList { get; set; }
    }
}
