/*
 * Holds the fields of one drawing referenced by the document, as plain settable properties for
 * saving.
 */
using System;

namespace Jalnovik.EDS.ExcelAddIn.DataEntityBase
{
    /// <summary>
    /// A drawing referenced by the document, collected for saving.
    /// </summary>
    [Serializable]
    public class RefDrawingNo
    {
        public string ChildDrawing { get; set; }

        /// <summary>
        /// Nullable, so the type id can stay unset (null) while the other fields are filled.
        /// </summary>
        public int? ChildDrawingTypeId { get; set; }

        public string ChildPartNo { get; set; }

        public int BranchType { get; set; }

        public string MFGAssemblyNoList { get; set; }

        public string MFGMPList { get; set; }

        public string EnterNoList { get; set; }

        public string PackageNoList { get; set; }

        public string PartMPList { get; set; }

        public string WorkStationNo { get; set; }

        public string ECAssemblyNo { get; set; }
    }
}
