/*
 * Compile result for table-entity rows, driven by a slash-separated table type text.
 * CreateFunction builds the function and, according to the table type, creates by-reference PN, QT
 * and delete-id parameters. GenResultCode then assigns the row's values to them and returns
 * ONE_ROW_SELECTED. CreateFunction must therefore run before GenResultCode and CollectPnQt, whose
 * properties are null until then. The standard-variable guard may also call GenResultCode with the
 * first data row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Core.Const;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class TableEntityCompileResult : CompileBomResult
    {
        public TableEntityCompileResult(string tableTypeText)
        {
            // Example: "PN/QT" and "PN//QT/" both give two entries, because empty parts are
            // dropped.
            TableType = tableTypeText.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            TableTypeText = tableTypeText;
        }

        public List<String> TableType { get; set; }
        string TableTypeText { get; set; }

        public VBFunctionParam PN
        {
            get
            {
                return _pn;
            }
        }
        VBFunctionParam _pn;

        public VBFunctionParam QT
        {
            get
            {
                return _qt;
            }
        }
        VBFunctionParam _qt;


        public VBFunctionParam DeleteId
        {
            get
            {
                return _deleteId;
            }
        }
        VBFunctionParam _deleteId;

        public bool IsHasPn()
        {
            return TableType.Exists(pp => SystemKey.IsPN(pp));
        }

        public bool IsHasQt()
        {
            return TableType.Exists(pp => SystemKey.IsQT(pp));
        }

        public bool IsHasDeleteId()
        {
            return TableType.Exists(pp => SystemKey.IsDeleteId(pp));
        }

        /// <summary>
        /// Adds only the parameters CreateFunction created; Dictionary.Add throws if the same key
        /// is already present, so pass a fresh dictionary or one without these keys.
        /// </summary>
        public void CollectPnQt(Dictionary<String, VBFunctionParam> pnQt)
        {
            if (PN != null)
            {
                pnQt.Add("PN", PN);
            }
            if (QT != null)
            {
                pnQt.Add("QT", QT);
            }
            if (DeleteId != null)
            {
                pnQt.Add("DELETEID", DeleteId);
            }
        }

        /// <summary>
        /// PN takes priority over QT when both parameters exist, so a PN-and-QT table returns
        /// NONE_ROW_SELECTED_PN.
        /// </summary>
        public override void GenAllConditionFalseCode(VBCompoundStatement stmts)
        {
            if (PN != null)
            {
                stmts.AddStatement(new VBReturnStatement(EnumBomTableComputeResult.NONE_ROW_SELECTED_PN));
            }
            else if (QT != null)
            {
                stmts.AddStatement(new VBReturnStatement(EnumBomTableComputeResult.NONE_ROW_SELECTED_QT));
            }
            else
            {
                stmts.AddStatement(new VBReturnStatement(EnumBomTableComputeResult.NONE_ROW_SELECTED));
            }
        }

        /// <summary>
        /// 生成返回时的结果语句，一类为bom表找中，另一类则为用单位对应属性找行
        /// </summary>
        public override void GenResultCode(VBCompoundStatement stmts, bool isFormula3D)
        {
            if (IsHasPn())
            {
                // First throws if Data has no result whose key is a PN key; Data must be set and
                // contain one.
                var theOnly = Data.Results.Where(pp => SystemKey.IsPN(pp.Key)).First();
                if (SystemKey.IsNA(theOnly.Value))
                {
                    stmts.AddStatement(new VBReturnStatement(EnumBomTableComputeResult.NA_ROW_SELECTED));
                    // An NA value ends generation here, so QT, delete-id and ONE_ROW_SELECTED code
                    // are not emitted.
                    return;
                }
                VBStatementConst stmt = new VBStatementConst(PN.VariableObj.AssignInTable(theOnly.Value));
                stmts.AddStatement(stmt);
            }
            if (IsHasQt())
            {
                var theOnly = Data.Results.Where(pp => SystemKey.IsQT(pp.Key)).First();
                if (SystemKey.IsNA(theOnly.Value))
                {
                    stmts.AddStatement(new VBReturnStatement(EnumBomTableComputeResult.NA_ROW_SELECTED));
                    return;
                }

                // The placeholder value assigns -9999 to the quantity variable instead of writing
                // a table value.
                if (SystemKey.Is_(theOnly.Value))
                {
                    VBStatementConst stmt = new VBStatementConst(QT.VariableObj.AssignNotInTable("-9999"));
                    stmts.AddStatement(stmt);
                }
                else
                {
                    // The quantity is written through the BOM item setter rather than through the
                    // parameter variable.
                    VBStatementConst stmt = new VBStatementConst(VBCodeGenMisc.GetSetBomItemValueText("BomItem.Qty", theOnly.Value));
                    stmts.AddStatement(stmt);
                }
            }

            if (IsHasDeleteId())
            {
                var theOnly = Data.Results.Where(pp => SystemKey.IsDeleteId(pp.Key)).First();
                // The delete id has no NA check, unlike PN and QT.
                VBStatementConst stmt = new VBStatementConst(_deleteId.VariableObj.AssignInTable(theOnly.Value));
                stmts.AddStatement(stmt);
            }

            stmts.AddStatement(new VBReturnStatement(EnumBomTableComputeResult.ONE_ROW_SELECTED));
        }

        public override VBFunction CreateFunction(String name)
        {
            _createdFunction = new VBFunction(name);
            if (Has3DLoop)
            {
                _createdFunction.AddParameter(LoopIndexer);
            }
            _createdFunction.ReturnType = EnumBomTableComputeResult.GetDataType();
            // PN and QT are created by reference but not added as parameters here; they are handed
            // out through CollectPnQt, while DeleteId is added directly.
            if (IsHasPn())
            {
                _pn = new VBFunctionParam(new VBVariable("BomItem.PN", new StringDataType()));
                PN.ByVal = false;
            }
            if (IsHasQt())
            {
                _qt = new VBFunctionParam(new VBVariable("BomItem.Qty", new NullableNumberDataType()));
                QT.ByVal = false;
            }
            if (IsHasDeleteId())
            {
                _deleteId = new VBFunctionParam(new VBVariable("deleteId1", new IntegerDataType()));
                DeleteId.ByVal = false;
                _createdFunction.AddParameter(DeleteId);
            }
            return _createdFunction;
        }
    }
}
