/*
 * Table compute-result compiler for part information that uses the simple statement selector. It
 * reports its two outcomes as SetStandard statements on a VBBomItem created in the constructor.
 */
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.Core.Utils;
using Jalnovik.EDS.ExcelAddIn.Business.VBGen;
using Jalnovik.EDS.ExcelAddIn.Core.Const;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class TableOfPartInfoComputeResultParser : CompileForTableComputeResult
    {
        public TableOfPartInfoComputeResultParser()
        {
            GenStmtSelector = SELECT_SIMPLE;
            BomItem = new VBBomItem();
        }

        protected VBBomItem BomItem;

        /// <summary>
        /// A variable used before assignment is reported with the current LogValue.
        /// </summary>
        protected override void GenUsingNotBeAssignedVar(VBCompoundStatement compoundStmt)
        {
            AddSetStandardStmt(
                BomItem, 
                compoundStmt, EnumBomTableComputeResult.USING_NOT_BE_ASSIGNMENTED_VAR, LogValue);
        }

        /// <summary>
        /// No row selected passes null in place of a log value.
        /// </summary>
        protected override void GenNoneRowSelected(VBCompoundStatement compoundStmt)
        {
            AddSetStandardStmt(BomItem, 
                compoundStmt, EnumBomTableComputeResult.NONE_ROW_SELECTED, null);
        }

    }
}
