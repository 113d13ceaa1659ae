/*
 * Table compute-result compiler for BOM tables that uses the simple statement selector. It reports
 * its two outcomes as SetStandard statements on a VBBom object created in the constructor.
 */
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.Core.Utils;
using Jalnovik.EDS.ExcelAddIn.Business.VBGen;
using Jalnovik.EDS.ExcelAddIn.Core.Const;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class TableOfBomBaseComputeResultParser : CompileForTableComputeResult
    {
        public TableOfBomBaseComputeResultParser()
        {
            GenStmtSelector = SELECT_SIMPLE;
            Bom = new VBBom();
        }

        protected VBBom Bom;

        /// <summary>
        /// A variable used before assignment is reported with the current LogValue.
        /// </summary>
        protected override void GenUsingNotBeAssignedVar(VBCompoundStatement compoundStmt)
        {
            AddSetStandardStmtForBom(
                Bom,
                compoundStmt, EnumBomTableComputeResult.USING_NOT_BE_ASSIGNMENTED_VAR, LogValue);
        }
        /// <summary>
        /// No row selected passes null in place of a log value.
        /// </summary>
        protected override void GenNoneRowSelected(VBCompoundStatement compoundStmt)
        {
            AddSetStandardStmtForBom(Bom, 
                compoundStmt, EnumBomTableComputeResult.NONE_ROW_SELECTED, null);
        }
    }
}
