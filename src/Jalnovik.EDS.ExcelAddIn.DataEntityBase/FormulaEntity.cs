using System;

namespace Jalnovik.EDS.ExcelAddIn.DataEntityBase
{
    /// <summary>
    /// Row of the Formula / PropFormula range. Formula1..FormulaN columns stay in Data.
    /// </summary>
    [Serializable]
    public class FormulaEntity : EntityBaseForCondition
    {
        /// <summary>
        /// Variable (or comma list of variables) assigned by the row.
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Formula text when the row has a single formula column.
        /// </summary>
        public string FormulaDetailLinkupValue { get; set; }

        /// <summary>
        /// True for rows of the product-formula range.
        /// </summary>
        public bool IsPropFormula { get; set; }

        /// <summary>
        /// Per result column, the comma-joined identifiers used by its expressions.
        /// </summary>
        public string[] ValueParams { get; set; }
    }
}
