/*
 * Generates VB statements that write a table lookup result for an entity type T into a BOM item,
 * by filling the hooks of CompileForTableComputeResult. The no-row, NA-row and unassigned-variable
 * cases each add a standard-result or return statement to the compound statement passed in.
 * GenIDAssignment builds the ID assignment from T's attribute info for RangeName and reads the
 * value from AssistantInfo, which must be set before it runs.
 */
using System;
using Velririx.EDS.ExcelAddIn.LanguagePackage;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Jalnovik.EDS.ExcelAddIn.Core.Utils;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class TableEntityReturnValueParser<T> : CompileForTableComputeResult
    {
        public TableEntityReturnValueParser(string rangeName)
        {
            BomItem = new VBBomItem();
            GenStmtSelector = AssignmentClass.ParseEntityToVB;
            RangeName = rangeName;
            IsDeleteId = false;
        }

        protected VBBom Bom { get; set; }

        public T AssistantInfo { get; set; }

        /// <summary>
        /// 我们是否生成删除Id的语句
        /// </summary>
        public bool IsDeleteId { get; set; }

        protected VBBomItem BomItem { get; set; }

        protected override void GenNaRowSelected(VBCompoundStatement compoundStmt)
        {
            compoundStmt.AddStatement(new VBReturnStatement(""));
        }

        protected VBStatement GenIDAssignment()
        {
            // Returns null when IsDeleteId is set, so callers must handle getting no statement.
            if (IsDeleteId)
            {
                return null;
            }

            var compileInfoList = AttributeFinder.CollectCompileInfo(typeof(T), RangeName);
            foreach (var info in compileInfoList)
            {
                // The member name is upper-cased before comparison, while the ID field name is
                // used exactly as returned. The first match wins, and a value that is not a string
                // becomes null through 'as'. When nothing matches, an exception with a localized
                // message is thrown.
                if (info.BomMemberName.ToUpper() == VBBomItem.GetIDFieldName())
                {
                    string value = info.FetchValue(AssistantInfo) as string;
                    return BomAssignmentHelper.GenStatementForOnePropHelper(null, BomItem, value, info);
                }
            }

            throw new Exception(LanguageHelper.GetString("TableEntityCompile_DidNotFindId"));
        }

        protected override void GenNoneRowSelected(VBCompoundStatement compoundStmt)
        {
            // PN is checked before QT, so a table typed as both gets the PN result.
            if (TableType.Exists(pp => SystemKey.IsPN(pp)))
            {
                AddSetStandardStmt(BomItem, compoundStmt, EnumBomTableComputeResult.NONE_ROW_SELECTED_PN, null);
            }
            else if (TableType.Exists(pp => SystemKey.IsQT(pp)))
            {
                AddSetStandardStmt(BomItem, compoundStmt, EnumBomTableComputeResult.NONE_ROW_SELECTED_QT, null);
            }
            else
            {
                AddSetStandardStmt(BomItem, compoundStmt, EnumBomTableComputeResult.NONE_ROW_SELECTED, null);
            }
        }

        protected override void GenUsingNotBeAssignedVar(VBCompoundStatement compoundStmt)
        {
            AddSetStandardStmt(BomItem, compoundStmt, EnumBomTableComputeResult.USING_NOT_BE_ASSIGNMENTED_VAR, LogValue);
        }

        public override void SetRunTimeValue(object obj)
        {
            // An object that is not a VBBom leaves Bom null.
            Bom = obj as VBBom;
        }
    }
}
