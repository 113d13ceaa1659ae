using System;

namespace Jalnovik.EDS.ExcelAddIn.DataEntityBase
{
    /// <summary>
    /// A parameter of the document (input/internal, main or branch), collected for saving.
    /// </summary>
    [Serializable]
    public class RefParameter
    {
        /// <summary>
        /// Nothing here is checked. Name may be null, and UsageType accepts any int, whether or not
        /// it is a ConstParameter code.
        /// </summary>
        public string Name { get; set; }

        public string ValueRange { get; set; }

        /// <summary>
        /// One of the ConstParameter codes.
        /// </summary>
        public int UsageType { get; set; }

        public int OrderId { get; set; }
    }
}
