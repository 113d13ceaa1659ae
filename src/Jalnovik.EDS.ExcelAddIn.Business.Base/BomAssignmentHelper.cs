/*
 * Generates VB statements that write one compiled property value onto a BOM variable, choosing the
 * form of each statement from the property's CompileAttribute. The entity and result compilers
 * call GenStatementForOnePropHelper once per property. It can append to the given compound
 * statement, return one new statement, or do both, and it returns null when there is no single
 * statement to hand back. GenColorStyleAndOutputParamList builds a guarded SetStandard call for a
 * variable whose assign flag is not set.
 */
using System;
using System.Collections.Generic;
using Jalnovik.EDS.ExcelAddIn.Business.VBGen;
using Jalnovik.EDS.ExcelAddIn.Core.Utils;
using Jalnovik.EDS.ExcelAddIn.Core.Const;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class BomAssignmentHelper
    {
        /// <summary>
        /// The If tests Not(&lt;name&gt;), where the name comes from useVariable's assign-flag
        /// property. Its body calls SetStandard with false, USE_UNSTANDARD_PARAMTER and
        /// useVariable's name in quotes, for example "Width" for a variable named Width.
        /// </summary>
        public static VBStatement GenColorStyleAndOutputParamList(VBVariable bomVar, VBVariable useVariable)
        {
            return new VBIf()
            {
                LogicExpression = new VBLogicTextFactor(
                    string.Format("Not({0})",
                    (useVariable).AssignFlagProperty.VariableObj.Name)),
                Statements=
                {
                    new VBStatementConst(new VBBom().SetStandard("false",
                        "USE_UNSTANDARD_PARAMTER",
                        "\""+useVariable.Name+"\""))
                }
            };
        }
        public static VBStatement GenStatementForOnePropHelper(VBCompoundStatement stmts, VBVariable bomVar, string value, CompileAttribute info)
        {
            // A null info or a condition attribute produces nothing and returns null.
            if (info != null && !info.IsCondition())
            {
                // A string-variable-only property with an empty value is skipped entirely.
                if (info.DataType == PropDataType.StringVariableOnly
                    && string.IsNullOrEmpty(value))
                {
                    return null;
                }
                // Dictionary values go through OutputParamListGenerator, which writes its
                // statements straight into stmts. Null is returned because there is no single
                // statement to return.
                if (info.DataType == PropDataType.Dictionary)
                {
                    VBDictionaryVariable vbvar = new VBDictionaryVariable(info.BomMemberName, new ClassType("Dictionary(Of String, String)"));
                    vbvar.IsBomMemberVariable = info.IsInMember();
                    vbvar.Owner = bomVar;
                    new OutputParamListGenerator(CompileContext.Instance().AllVariable, vbvar, null)
                    { ParamsListString = value }.AddFunctionBodyStatement(stmts, false, true);
                    return null;
                }

                string prop = info.BomMemberName;
                
                //BOM属性
                string expression = string.Empty;
                if (info.IsInDictionary())
                {
                    expression = bomVar.CallFunction("AddItem",
                        VBCodeGenMisc.StringLiteral(prop), 
                        VBFunctionLibrary.BomValueToString(value, info.DataType));
                }
                else if (info.IsQty())
                {
                    // A quantity is set only when the value text differs from the property
                    // expression. If the value equals that expression, no statement is made.
                    if (bomVar.GetProperty(prop) != value)
                    {
                        expression = VBCodeGenMisc.GetSetBomItemValueText(bomVar.GetProperty(prop), value);
                    }
                }
                else if (info.IsInMember())
                {
                    // Material uses the set-item-value form. Every other member gets a plain
                    // assignment, with the value decorated for its data type.
                    if (prop == @"Material")
                    {
                        expression = VBCodeGenMisc.GetSetBomItemValueText(bomVar.GetProperty(prop), value);
                    }
                    else
                    {
                        expression = VBCodeGenMisc.Assigment(bomVar.GetProperty(prop), ValueDecorator.Instance().DecorateBomValue(value, info.DataType));
                    }
                }
                else if (info.IsParaTo())
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        // ParseParaTo gets ',' and '>' as separators, and each key becomes a
                        // BomItem.TempParams assignment. A value with a V: prefix loses it, so
                        // V:Width is emitted as Width. Unlike the other branches, this one returns
                        // stmts itself, even when value is empty and nothing was added.
                        Dictionary<string, string> paramTo = SerializationHelper.ParseParaTo(value, ",", ">");
                        foreach (var key in paramTo.Keys)
                        {
                            stmts.AddStatement(new VBStatementConst(
                                string.Format(@"BomItem.TempParams(""{0}"") = {1}",
                                key, paramTo[key].StartsWith(@"V:")?paramTo[key].Substring(2):paramTo[key])));
                        }
                    }
                    //为了得到足够的注释，提前返回。
                    return stmts;
                }
                //编译最终成果
                if (string.IsNullOrWhiteSpace(expression))
                {
                    // An empty expression yields null. This happens for an unchanged quantity or
                    // for an attribute that matches none of the branches above.
                    return null;
                }
                VBStatementConst resultstmts = new VBStatementConst(expression);
                // stmts may be null here; the statement is still built and returned so the caller
                // can place it.
                if (stmts != null)
                {
                    stmts.AddStatement(resultstmts);
                }
                return resultstmts;
            }
            return null;
        }
    }
}
