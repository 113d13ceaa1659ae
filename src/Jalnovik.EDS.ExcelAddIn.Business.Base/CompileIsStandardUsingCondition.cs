/*
 * Emits a guard into a generated function that returns USING_NOT_BE_ASSIGNMENTED_VAR when any
 * variable in UsingVariableList has not been assigned. The guard tests each variable's assign flag
 * and logs the names of the variables it checked. When the system option forces one result and the
 * owner is a table-entity result, it first emits the first data row's result assignments inside
 * the guard. CompileBomResult and subclasses create it, passing themselves as the owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Commons;

using Jalnovik.EDS.ExcelAddIn.Commons.Config;
using Jalnovik.EDS.ExcelAddIn.Core.Const;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class CompileIsStandardUsingCondition
    {
        readonly CompileResult _result;
        public CompileIsStandardUsingCondition(CompileResult result)
        {
            _result = result;
        }

        public List<VBVariable> UsingVariableList
        {
            get;
            set;
        }

        /// <summary>
        /// UsingVariableList must be set before this runs; a null list makes the foreach throw.
        /// </summary>
        public virtual void Compile(VBCompoundStatement ownerFunction, List<ConditionResult> dataList)
        {
            VBAnd ifNnot = new VBAnd();
            IList<VBVariable> notFoundList = new List<VBVariable>();
            foreach (var v in UsingVariableList)
            {
                ifNnot.AddItem(new VBLogicTextFactor(v.AssignFlagProperty.VariableObj.Name));
                notFoundList.Add(v);
            }
            // With no using variables the AND is empty and no guard is emitted.
            if (ifNnot.ItemList.Count > 0)
            {
                VBIf ifFalse = new VBIf(); 
                // NOT over the AND of all flags, so the block runs if at least one flag is false.
                ifFalse.LogicExpression = new VBNot(ifNnot);

                if (SystemOption.ForceSelectOneResult && _result is TableEntityCompileResult && ifFalse.Else == null )
                {
                    // Uses only the first data row, and only when none of its values is NA.
                    if (dataList != null && dataList.Count > 0 && dataList[0].Results.Any(o=> SystemKey.IsNA(o.Value)) == false)
                    {
                        TableEntityCompileResult table = _result as TableEntityCompileResult;
                        VBElse ifFalse2 = new VBElse();
                        // This overwrites the owner's Data with that first row as a side effect.
                        table.Data = dataList[0];
                        // Result code is generated into a throwaway VBElse and then copied into
                        // the guard.
                        table.GenResultCode(ifFalse2, true);
                        // Return statements are stripped only when other statements exist, so the
                        // assignments fall through to the log and return below; if every statement
                        // is a return, they stay and end the block before the log.
                        if (ifFalse2.Statements.All(o => o is VBReturnStatement) == false)
                        {
                            ifFalse2.Statements.RemoveAll(o => o is VBReturnStatement);
                        }
                        foreach (var cc in ifFalse2.Statements)
                        {
                            ifFalse.AddStatement(cc);
                        }
                    }
                }

                string logTxt = "";
                foreach (var cc in notFoundList)
                {
                    logTxt += string.Format("\"{0},\" & ", cc.GetFullName(true), string.Format(" _ValueToString(Function() {0})", cc.GetFullName(true)));
                }
                // Example with variables a and b: "\"a,\" & \"b,\" & " trims to "\"a,\" & \"b,\" "
                // after the trailing ampersand is removed.
                logTxt = logTxt.Trim();
                logTxt = logTxt.TrimEnd('&');

                ifFalse.AddStatement(new VBStatementConst("log=" + logTxt));
                ifFalse.AddStatement(new VBReturnStatement(EnumBomTableComputeResult.USING_NOT_BE_ASSIGNMENTED_VAR));
                ownerFunction.AddStatement(ifFalse);
            }
        }
    }
}
