/*
 * Turns a compiled formula's right-hand expression into VB statements that assign it to a target
 * variable and then report that the variable was set. GenResultCode passes the first entry of
 * Data.Results to GenAssignCode. GenAssignCode rewrites the expression through
 * FormulaSpecialAnalyze, then tokenizes it again to replace ALL placeholders, record referenced
 * variables in SpecialCompile.UsingVariableList and gather assign-flag conditions.
 * CheckReferenceParamList is shared between calls: each target with IsGenAssignFlag is appended to
 * it, which changes how later formulas that reference that target are handled. IsSigleValue,
 * IsLoopValue and isFormula3D together choose the assignment target and the closing statement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Core;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class FormulaCompileResult : CompileResult
    {
        /// <summary>
        /// Tokenizer reused by every GenAssignCode call on this instance.
        /// </summary>
        private ExpressionTokenizer Parser = new ExpressionTokenizer();

        /// <summary>
        /// Target of the generated assignment; GenAssignCode dereferences it without a null check,
        /// so it must be set before code generation.
        /// </summary>
        public VBVariable VariableResult { get; set; }

        public VBClass ClassObject { get; set; }

        /// <summary>
        /// Identifiers and quoted text in the expression are looked up here by exact name; it must
        /// be non-null unless the expression is a boolean literal.
        /// </summary>
        public List<VBVariable> AllVariables { get; set; }
        //检查那些变量已经generate了_isset函数.

        public List<VBVariable> CheckReferenceParamList { get; set; }

        /// <summary>
        /// Rewrites the expression before tokenizing; on each call it receives ClassObject and a
        /// non-array copy of the target's type.
        /// </summary>
        FormulaSpecialAnalyze SpecialAnalyze { get; set; }

        public bool IsLoopValue { get; set; }

        /// <summary>
        /// When true, GenAssignCode also sets IsLoopValue to true and leaves it set for later
        /// calls; array targets are then assigned through their plain Name.
        /// </summary>
        public bool IsSigleValue { get; set; }

        /// <summary>
        /// A value starting with "#" lets getvaluesfromgl( expressions skip all further processing.
        /// </summary>
        public string PropertyName { get; set; }

        public FormulaCompileResult()
        {
            SpecialAnalyze = new FormulaSpecialAnalyze();
        }

        public FormulaCompileResult(VBVariable vari)
            : this()
        {
            VariableResult = vari;
        }

        /// <summary>
        /// 这只是生成赋值逻辑.里面会包含表达式解析，生成调用.
        /// </summary>
        public void GenAssignCode(VBCompoundStatement assignCode, string rightOper, bool isFormula3D)
        {
            // The call is emitted verbatim with no assignment and no closing statement; only the
            // right side is matched case-insensitively, so "GetValuesFromGL(x)" qualifies.
            if (PropertyName != null 
                && PropertyName.StartsWith("#") 
                && rightOper != null 
                && rightOper.ToLower().StartsWith("getvaluesfromgl("))
            {
                assignCode.AddStatement(new VBStatementConst(rightOper));
                return;
            }
            // The system blank key means there is no value: in a 3D loop the current item is
            // skipped, otherwise the generated function returns False.
            if (Jalnovik.EDS.ExcelAddIn.Core.Const.SystemKey.Is_(rightOper))
            {
                assignCode.AddStatement(new VBStatementConst(isFormula3D ? "Continue For" : "Return False"));
                return;
            }
            string name = VariableResult.GetFullName(isFormula3D);
            // The type is cloned so that clearing IsArray does not change the variable's own type;
            // the analyzer receives the element type.
            DataType type = VariableResult.Type.Clone(); type.IsArray = false;
            this.SpecialAnalyze.ClassObject = this.ClassObject;
            this.SpecialAnalyze.ReturnType = type;
            rightOper = this.SpecialAnalyze.Parse(rightOper);
            VBFor.GetFor_i_0();
            VBFunction directCast = new VBFunction("DirectCast");
            if (IsSigleValue)
            {
                IsLoopValue = true;
            }
            // Outside a loop an array target is addressed as a whole, without an indexer.
            if ((VariableResult is VBArrayVariable) && !IsLoopValue)
            {
                name = ((VariableResult as VBArrayVariable).GetFullNameNoIndexer());
            }
            //rightOper 中存在前置 Obj.Property
            //进行替换,相关 __isset变量置为true.
            VBVariable tempVar = null;

            // Collects the flag conditions found while scanning the tokens.
            VBAnd result = new VBAnd();
            // Boolean literals skip tokenization and are assigned unchanged.
            if (!Jalnovik.EDS.ExcelAddIn.Core.Const.SystemKey.IsBoolean(rightOper))
            {
                var list = this.Parser.Parser(rightOper);
                string newOper = string.Empty;
                foreach (var item in list)
                {
                    if (item.Key == TokenType.Identifier)
                    {
                        if (item.Value.Equals("UseConfig"))
                        {
                            result.AddItem(new VBLogicTextFactor(VBCodeGenMisc.NotEqual(name, "\"" + "_" + "\"")));
                        }
                        if (item.Value.Equals("CountCover"))
                        {
                            result.AddItem(new VBLogicTextFactor(VBCodeGenMisc.NotEqual(name, "0")));
                        }
                        // ALL stands for the variable named by the preceding identifier or quoted
                        // text. It is replaced by that variable's ValueRangeText in quotes, so a
                        // ValueRangeText of A|B is written as "A|B".
                        if (item.Value.ToUpper() == "ALL" && tempVar != null)
                        {
                            newOper = newOper + "\"" + tempVar.ValueRangeText + "\"";
                            continue;
                        }
                        tempVar = null;
                        // Any other identifier resets tempVar to the variable with that exact,
                        // case-sensitive name, or to null.
                        tempVar = AllVariables.Where(p => p.Name == item.Value).FirstOrDefault();
                        if (tempVar != null
                            && CheckReferenceParamList != null) 
                        {
                            //已经生成过了.则不再生成了.替换_isset()调用处理.
                            if (!CheckReferenceParamList.Exists(p => p == tempVar))
                            {
                                // A variable not yet in the shared list contributes its
                                // assign-flag property name as a condition; variables already
                                // listed add nothing.
                                if (tempVar.AssignFlagProperty != null)
                                {
                                    result.AddItem(new VBLogicTextFactor(tempVar.AssignFlagProperty.VariableObj.Name));
                                }
                            }
                        }
                        if (tempVar != null) 
                        {
                            // The list on the base SpecialCompile is created on first use; a
                            // variable referenced twice is added twice.
                            if (this.SpecialCompile.UsingVariableList == null)
                            {
                                this.SpecialCompile.UsingVariableList = new List<VBVariable>();
                            }
                            this.SpecialCompile.UsingVariableList.Add(tempVar);
                        }
                    }
                    else if (item.Key == TokenType.Text)
                    {
                        // Quoted text is matched with its first and last characters removed, so
                        // "Size" looks up Size. The token itself is still appended unchanged
                        // below.
                        tempVar = AllVariables.Where(p => p.Name == item.Value.Substring(1, item.Value.Length - 2)).FirstOrDefault();
                    }
                    if (item.Key == TokenType.Other && item.Value == "&")
                    {
                        // Trailing spaces already in newOper are dropped and the ampersand gets
                        // one space on each side, so "A  " followed by "&" becomes "A & ".
                        newOper = newOper.TrimEnd(new char[] { ' ' }) + string.Format(" {0} ", item.Value);
                    }
                    else
                    {
                        newOper += item.Value;
                    }
                }
                rightOper = newOper;
            }
            // Registering the target here means later formulas that reference it no longer add its
            // flag condition.
            if (VariableResult.IsGenAssignFlag && CheckReferenceParamList != null)
            {
                CheckReferenceParamList.Add(VariableResult);
            }

            if (IsSigleValue && (VariableResult) is VBArrayVariable)
            {
                assignCode.AddStatement(new VBStatementConst(VBCodeGenMisc.AssigmentValue(this.VariableResult.Name, rightOper, null)));
            }
            else if ((VariableResult) is VBArrayVariable)
            {
                assignCode.AddStatement(new VBStatementConst(VBCodeGenMisc.AssigmentValue((((VBArrayVariable)VariableResult).GetShortVisitor(isFormula3D)), rightOper, null)));
            }
            else
            {
                if (VariableResult.Type is StringDataType)
                {
                    // For string targets a numeric expression such as 12 is wrapped as "12", so
                    // the VB code assigns text rather than a number.
                    double _val = 0.0;
                    if (double.TryParse(rightOper,out _val))
                    {
                        rightOper = "\"" + rightOper + "\"";
                    }
                }
                assignCode.AddStatement(new VBStatementConst(VBCodeGenMisc.AssigmentValue(name, rightOper, VariableResult.Alias)));
            }
            if (result.ItemList.Count > 0)
            {
                // Inside a 3D loop, an indexed array element marks its slot in result as set
                // instead of returning.
                if (((!IsSigleValue && (VariableResult) is VBArrayVariable)) && isFormula3D)
                {
                    assignCode.AddStatement(new VBStatementConst(VBCodeGenMisc.AssigmentValue2("result(index)", "True")));
                }
                else if (!((VariableResult) is VBArrayVariable))
                {
                    //复合表达式.
                    assignCode.AddStatement(new VBReturnStatement(string.Format("Me.__{0}isset", name)));
                }
                else if (IsSigleValue && (VariableResult) is VBArrayVariable)
                {
                    assignCode.AddStatement(new VBReturnStatement(string.Format("Me.__{0}isset", VariableResult.Name)));
                }
                else
                {
                    // This calls the base method, not the override below, so it does not re-enter
                    // GenAssignCode.
                    base.GenResultCode(assignCode, true);
                }
            }
            else
            {
                // When no conditions were collected, the closing statement is chosen by the same
                // target cases.
                if (((!IsSigleValue && (VariableResult) is VBArrayVariable)) && isFormula3D)
                {
                    assignCode.AddStatement(new VBStatementConst(VBCodeGenMisc.AssigmentValue2("result(index)", "True")));
                }
                else if (!((VariableResult) is VBArrayVariable))
                {
                    //非复合表达式.
                    assignCode.AddStatement(new VBReturnStatement(string.Format("Me.__{0}isset", name)));
                }
                else if (IsSigleValue && (VariableResult) is VBArrayVariable)
                {
                    assignCode.AddStatement(new VBReturnStatement(string.Format("Me.__{0}isset", VariableResult.Name)));
                }
                else
                {
                    base.GenResultCode(assignCode, true);
                }
            }


        }
        public override void GenResultCode(VBCompoundStatement stmts, bool isFormula3D)
        {
            // Data.Results must contain at least one entry; only the first value is compiled.
            GenAssignCode(stmts, this.Data.Results[0].Value, isFormula3D);
        }
    }
}
