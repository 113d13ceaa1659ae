/*
 * Compiles a sheet of condition/result rows into one VB function on ClassObject, structured as an
 * If/ElseIf chain. Each row's condition cells become an And of logic factors, and ResultDealer
 * writes that row's result statements into the branch. Compile creates the function and adds a
 * ByRef log parameter for table and XResult dealers. In 3D formula mode it wraps the chain in a
 * For loop over a Boolean result array. It emits the parameter-list statements once, adds an
 * optional forced Else, and splits chains longer than 100 ElseIfs into helper functions. Finally
 * it appends the failure handling. _firstConditonInFunction is shared with GenAllNormalCode and
 * decides whether a row becomes the If or an ElseIf.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.Commons.Config;
using Jalnovik.EDS.ExcelAddIn.Core.Utils;
using Jalnovik.EDS.ExcelAddIn.Business.VBGen;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Velririx.EDS.ExcelAddIn.LanguagePackage;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
	public class ComplieConditionResultList
    {
        public CompileResult ResultDealer { get; set; }
        public VBDictionaryVariable ConditionParaList { get; set; }

        private bool _IsConditionParaListCorrespondMember = true;

        public bool IsConditionParaListCorrespondMember
        {
            get { return _IsConditionParaListCorrespondMember; }
            set { _IsConditionParaListCorrespondMember = value; }
        }
        public List<ConditionResult> DataList { get; set; }
        public string FunctionNamePrefix { get; set; }
        public VBClass ClassObject { get; set; }
        public List<VBVariable> VariableList { get; set; }

        public VBStatementAnnotation IfStmtsAnnotation { get; set; }

        /// <summary>
        /// When true, ResultDealer is read as a FormulaCompileResult for its VariableResult, so 3D
        /// mode needs that dealer type.
        /// </summary>
        public bool IsFormula3D = false;

        /// <summary>
        /// Only IsNeedCompile produces these values. A ComputeNone row gets no branch at all.
        /// </summary>
        private enum AnalyzableCase
        {
            ComputeNone,        //表示不能用来计算
            ComputeNormal,      //普通的计算,需要执行
            ComputeElse         //Else情况,需要Else情况执行
        }

        protected const string _ArrayIndexer = "i";
        /// <summary>
        /// Stays true until the first branch is built. GenAllNormalCode reads it to choose between
        /// VBIf and VBElseIf.
        /// </summary>
        private bool _firstConditonInFunction = true;

        public void Compile()
        {
            // The flag is reset so each Compile starts a new chain.
            _firstConditonInFunction = true;
            VBFunction fun = ResultDealer.CreateFunction(FunctionNamePrefix);
            if (ResultDealer is TableEntityCompileResult)
            {
                fun.AddParameter(new VBFunctionParam(
                    new VBVariable("log", new StringDataType()))
                {
                    ByVal = false
                });
                var tableType = (ResultDealer as TableEntityCompileResult).TableType;
                // The table types are joined with commas, so ["A","B"] emits Me.BomItem.TableType
                // = "A,B", guarded by a Nothing check.
                if (tableType != null && tableType.Count > 0)
                {
                    var str = string.Join(",", tableType);
                    VBIf vb_if = new VBIf();
                    vb_if.LogicExpression = new VBLogicTextFactor("Not(Me.BomItem is Nothing)");
                    vb_if.Statements.Add(new VBStatementConst("Me.BomItem.TableType = \""+str+"\""));
                    fun.AddStatement(vb_if);
                }           
            }
            else if (ResultDealer.GetType().Name.StartsWith(@"XResultCompileResult"))
            {
                fun.AddParameter(new VBFunctionParam(
                    new VBVariable("log", new StringDataType()))
                {
                    ByVal = false
                });
                VBIf vb_if = new VBIf();
                vb_if.LogicExpression = new VBLogicTextFactor("Not(Me.BomItem is Nothing)");
                vb_if.Statements.Add(new VBStatementConst("Me.BomItem.TableType = \"PN\""));
                fun.AddStatement(vb_if);
            }
            // The function is added to the class now. Its body keeps growing through the same
            // object afterwards.
            ClassObject.AddFucntion(fun);

            VBIf @if = null;

            // forStmt is always created but is placed in the body only in 3D mode.
            VBFor forStmt = VBFor.GetFor_i_0();
            bool paramStmtsGenerated = false;
            if (IsFormula3D)
            {
                // The first row's condition keys, except #expression, size the arrays. For
                // example, conditions W, H and #expression pass W and H to SetCurArrayLength.
                if (DataList.Count > 0 && DataList[0].Conditions.Count > 0)
                {
                    List<string> curArrayOneDimensionalVars = new List<string>();
                    foreach (CustomKeyValuePair p in DataList[0].Conditions)
                    {
                        if (p.Key != null && p.Key.ToLower() != "#expression")
                        {
                            curArrayOneDimensionalVars.Add(p.Key);
                        }
                    }
                    VBFunction setCurArrayLengthFun = new VBFunction(VBFunctionLibrary.SetCurArrayLength);
                    fun.AddStatement(setCurArrayLengthFun.GenCallStatement(curArrayOneDimensionalVars));
                }
                // The result array and the formula result variable are both redimensioned to
                // CurArrayLength. The loop then runs index from 0 to CurArrayLength - 1.
                VBArrayVariable resultAry = new VBArrayVariable("result", new BooleanType() { IsArray = true }, "index");
                fun.AddStatement(new VBLocalVariablaDeclare() { Data = resultAry });
                fun.AddStatement(new VBStatementConst(VBCodeGenMisc.RedimArrayLength(resultAry.Name, VBFunctionLibrary.CurArrayLength)));
                fun.AddStatement(new VBStatementConst(VBCodeGenMisc.RedimArrayLength(
                    (ResultDealer as FormulaCompileResult).VariableResult.Name, VBFunctionLibrary.CurArrayLength)));

                VBVariable indexVar = new VBVariable("index", new IntegerDataType());
                fun.AddStatement(new VBLocalVariablaDeclare() { Data = indexVar }); 
                fun.AddStatement(forStmt);
                forStmt.LoopFactor = indexVar;
                forStmt.LoopEndValue = VBFunctionLibrary.CurArrayLength + " - 1";
            }
            // Rows are compiled in RowIndex order, so the branch order follows the rows rather
            // than the list order.
            foreach (ConditionResult item in DataList.OrderBy(o => o.RowIndex).ToList())
            {
                // Parameter statements are skipped when the first row has exactly one condition
                // and it is #expression.
                if (!(DataList.Count > 0 && DataList[0].Conditions.Count == 1
                    && DataList[0].Conditions[0].Key != null && DataList[0].Conditions[0].Key.ToLower() == "#expression"))
                {
                    // This runs once per Compile, using the condition keys of the first processed
                    // row. FindVariable throws if any key is not in VariableList.
                    if (_firstConditonInFunction && !paramStmtsGenerated)
                    {
                        paramStmtsGenerated = true;
                        List<VBVariable> usingVariableList = new List<VBVariable>();
                        foreach (CustomKeyValuePair p in item.Conditions.Where(o=>o.Key!=null))
                        {
                                usingVariableList.Add(FindVariable(p.Key));
                        }
                        if (ConditionParaList != null)
                        {
                            OutputParamListGenerator g = new OutputParamListGenerator(null, ConditionParaList, null);
                            g.UsingVariableList = usingVariableList;
                            if (ResultDealer.Has3DLoop)
                            {
                                g.ArrayIndexerName = ResultDealer.LoopIndexer.VariableObj.Name;
                            }
                            g.AddFunctionStatement(fun, ResultDealer.Has3DLoop);
                        }
                        if (ResultDealer.SpecialCompile != null)
                        {
                            ResultDealer.SpecialCompile.UsingVariableList = usingVariableList;
                            ResultDealer.SpecialCompile.Compile(fun.Body, DataList);
                        }
                    }
                }
                // Normal and Else rows are handled the same way here. A row that mixes Else and
                // non-Else cells gets no branch.
                AnalyzableCase analyzableCase = IsNeedCompile(item);
                VBCompoundStatement stmts = null;
                switch (analyzableCase)
                {
                    case AnalyzableCase.ComputeNormal:
                        stmts = GenAllNormalCode(item, forStmt);
                        if (_firstConditonInFunction)
                        {
                            // The first compiled row becomes the If, and each later row is
                            // appended to it as an ElseIf.
                            @if = stmts as VBIf;
                            _firstConditonInFunction = false;
                        }
                        else
                        {
                            @if.AddElseIf(stmts as VBElseIf);
                        }
                        break;
                    case AnalyzableCase.ComputeElse:
                        stmts = GenAllNormalCode(item, forStmt);
                        if (_firstConditonInFunction)
                        {
                            @if = stmts as VBIf;
                            _firstConditonInFunction = false;
                        }
                        else
                        {
                            @if.AddElseIf(stmts as VBElseIf);
                        }
                        break;
                }
            }

            //当前的结果如果没有选出来，那么如果配置了ForceSelectOneResult，那么强制用Else的配置字符
            if (SystemOption.ForceSelectOneResult && @if != null && @if.Else == null && DataList != null && 
                DataList.Count > 0 && ResultDealer is TableEntityCompileResult)
            {
                //首先第一行内没有NA,

                if (!DataList[0].Results.Any(o => SystemKey.IsNA(o.Value)))
                {
                    // This runs only when ForceSelectOneResult is set, no Else exists yet, and the
                    // first row has no NA result. In that case the first row's results are
                    // generated again as the Else, so some row is always chosen. trc.Data is
                    // overwritten with that first row.
                    var trc = ResultDealer as TableEntityCompileResult;
                    if (trc != null)
                    {
                        var @else = new VBElse();
                        trc.Data = DataList[0];
                        // The Else keeps its return statements only when it consists of nothing
                        // but returns. Otherwise the returns are removed so the Else falls
                        // through.
                        trc.GenResultCode(@else, IsFormula3D);
                        //如果不是全部都是Return语句
                        if (!@else.Statements.All(o => o is VBReturnStatement))
                        {
                            //kill the return
                            @else.Statements.RemoveAll(o => o is VBReturnStatement);
                        }
                        //赋值给Else
                        @if.Else = @else;
                    }
                }

            }

            // Chains with more than 100 ElseIfs are split into helper functions. For example, 250
            // ElseIfs give c = 0, 100 and 200, with helpers named <fun>_100, <fun>_200 and
            // <fun>_300. The first helper also holds the original If, so it has 101 branches.
            int countInOneFunction = 100;
            if (@if != null && @if.ElseIfList.Count > countInOneFunction)
            {
                // The helper calls and the tempRet and ret declarations go into the loop body in
                // 3D mode and into the function body otherwise.
                List<VBStatement> trueStmts = new List<VBStatement>();
                if (IsFormula3D)
                {
                    trueStmts = forStmt.Statements;
                }
                else
                {
                    trueStmts = fun.Body.Statements;
                }
                VBVariable tempRet = new VBVariable("tempRet", fun.ReturnType);
                VBVariable ret = new VBVariable("ret", new BooleanType());
                trueStmts.Add(new VBLocalVariablaDeclare() { Data = tempRet });
                trueStmts.Add(new VBLocalVariablaDeclare() { Data = ret });

                for (int c = 0; c < @if.ElseIfList.Count; c += countInOneFunction)
                {
                    List<VBElseIf> elseifList = @if.ElseIfList.Skip(c).Take(countInOneFunction).ToList();
                    VBFunction funSub = new VBFunction(fun.Name + "_" + (c + countInOneFunction));
                    funSub.ReturnType = fun.ReturnType;
                    // ret is ByRef. It is set True on entry and False after the If, so it remains
                    // True only when a branch left through a return.
                    funSub.ParamList.Add(new VBFunctionParam(ret) { ByVal = false });
                    if (IsFormula3D)
                    {
                        funSub.ParamList.Add(new VBFunctionParam(new VBVariable("index", new IntegerDataType())) { ByVal = true });
                        funSub.ParamList.Add(new VBFunctionParam(new VBArrayVariable("result", new BooleanType() { IsArray = true }, "index")){ByVal= false});
                    }
                    funSub.AddStatement(new VBStatementConst("ret = True"));
                    VBIf tmpIf = new VBIf();
                    for (int i = 0; i < elseifList.Count; i++)
                    {
                        if (i == 0)
                        {
                            // The first chunk reuses the original If head with its first ElseIf.
                            // Each later chunk turns its first ElseIf into the If head.
                            if (c == 0)
                            {
                                tmpIf.LogicExpression = @if.LogicExpression;
                                tmpIf.Statements = @if.Statements;
                                tmpIf.Annotation = @if.Annotation;
                                tmpIf.ElseIfList.Add(elseifList[i]);
                            }
                            else
                            {
                                tmpIf.LogicExpression = elseifList[i].LogicExpression;
                                tmpIf.Statements = elseifList[i].Statements;
                                tmpIf.Annotation = elseifList[i].Annotation;
                            }
                            // In 3D mode each branch gets an explicit Return ret, so the helper
                            // exits with ret still True.
                            if (IsFormula3D)
                            {
                                tmpIf.Statements.Add(new VBReturnStatement(ret.Name));
                                if (c == 0)
                                {
                                    elseifList[i].Statements.Add(new VBReturnStatement(ret.Name));
                                }
                            }
                        }
                        else
                        {
                            tmpIf.ElseIfList.Add(elseifList[i]);
                            if (IsFormula3D)
                            {
                                elseifList[i].Statements.Add(new VBReturnStatement(ret.Name));
                            }
                        }
                    }
                    // Only the last chunk receives the original Else.
                    if (c + countInOneFunction >= @if.ElseIfList.Count)
                    {
                        tmpIf.Else = @if.Else;
                    }
                    funSub.AddStatement(tmpIf);
                    funSub.AddStatement(new VBStatementConst("ret = False"));
                    funSub.AddStatement(new VBReturnStatement("Nothing"));
                    ClassObject.AddFucntion(funSub);
                    if (IsFormula3D)
                    {
                        // In 3D mode the helper also gets the loop index and the result array.
                        trueStmts.Add(new VBStatementConst("tempRet = " + funSub.GenCallString(ret.Name, "index", "result")));
                    }
                    else
                    {
                        trueStmts.Add(new VBStatementConst("tempRet = " + funSub.GenCallString(ret.Name)));
                    }
                    // When ret is True, a branch matched: 3D mode moves to the next index, and
                    // otherwise the helper's return value is returned.
                    VBIf finalIf = new VBIf();
                    finalIf.LogicExpression = new VBLogicTextFactor(ret.Name);
                    if (IsFormula3D)
                    {
                        finalIf.AddStatement(new VBStatementConst("Continue For"));
                    }
                    else
                    {
                        finalIf.AddStatement(new VBReturnStatement(tempRet.Name));
                    }
                    trueStmts.Add(finalIf);
                }
            }
            else if (@if != null)
            {
                // An unsplit chain is placed directly and takes IfStmtsAnnotation.
                @if.Annotation = IfStmtsAnnotation;
                if (IsFormula3D)
                {
                    forStmt.Statements.Add(@if);   
                }
                else
                {
                    fun.AddStatement(@if);
                }                
            }
            if (IsFormula3D)
            {
                // failCond is true only when no element of result is False. It is assigned to the
                // result variable's IsParaSet property, the change handler fires, and failCond is
                // returned.
                string failCond = VBCodeGenMisc.Not(VBFunctionLibrary.IsValueInArray(new VBArrayVariable() { Name = "result", Type = new BooleanType() { IsArray = true } }, "False"));
                fun.AddStatement(new VBStatementConst(VBCodeGenMisc.Assigment(
                    VBCodeGenMisc.IsParaSetProperty((ResultDealer as FormulaCompileResult).VariableResult.Name),
                    failCond)));
                fun.AddStatement(new VBStatementConst(string.Format("OnParameterChangedHandler(\"{0}\", \"_\")", (ResultDealer as FormulaCompileResult).VariableResult.Name)));
                fun.AddStatement(new VBReturnStatement(failCond));
            }
            else
            {
                // Outside 3D mode, formula results fire the change handler before ResultDealer
                // appends its code for when all conditions fail.
                if (ResultDealer is FormulaCompileResult)
                {
                    fun.AddStatement(new VBStatementConst(string.Format("OnParameterChangedHandler(\"{0}\", \"_\")", (ResultDealer as FormulaCompileResult).VariableResult.Name)));
                }
                GenAllConditionFail(fun);
            }
        }

        public virtual void GenAllConditionFail(VBFunction fun)
        {
            ResultDealer.GenAllConditionFalseCode(fun.Body);
        }

		/// <summary>
		/// Builds the And for one row. An #expression cell is used as raw text, with Any or Else
		/// becoming True. Every other cell is parsed according to its variable's type. The parsed
		/// items are cut at the first Any, so [1, 2, Any, 3] keeps [1, 2], and a leading Any adds
		/// nothing. An empty And becomes true.
		/// </summary>
		public VBCompoundStatement GenAllNormalCode(ConditionResult obj, VBCompoundStatement forstmt)
        {
            Parser parser = new Parser();
            parser.IsParserConditionValue = true;
            VBAnd vb_and = new VBAnd();
            
            
            foreach (CustomKeyValuePair p in obj.Conditions.Where(o => o.Key != null))
            {
                if (p.Key.ToLower() == "#expression")
                {
                    if (SystemKey.IsAny(p.Value) || SystemKey.IsElse(p.Value))
                    {
                        vb_and.ItemList.Add(new VBLogicTextFactor("True"));
                    }
                    else
                    {
                        vb_and.ItemList.Add(new VBLogicTextFactor(p.Value));
                    }
                }
                else
                {
                    List<CommaExpressItem> resultOfParser;
                    VBVariable variable = FindVariable(p.Key);
                    // This changes the indexer on the shared variable from VariableList. In 3D
                    // formula mode the indexer is then forced to index.
                    if (variable is VBArrayVariable && ResultDealer.Has3DLoop)
                    {
                        (variable as VBArrayVariable).IndexerName = ResultDealer.LoopIndexer.VariableObj.Name;
                    }
                    // String-typed variables use ParseStringExpr; all other types use
                    // ParseCommaExpr.
                    if (variable.Type.IsStringType())
                    {
                        resultOfParser = parser.ParseStringExpr(p.Value);
                    }
                    else
                    {
                        resultOfParser = parser.ParseCommaExpr(p.Value);
                    }

                    LogicExpressionGenerator lg = LogicExpressionGeneratorSelector.Select(parser);
                    lg.Variable = variable;
                    lg.Has3DLoop = ResultDealer.Has3DLoop;
                    if (IsFormula3D && variable is VBArrayVariable)
                    {
                        lg.Has3DLoop = true;
                        (lg.Variable as VBArrayVariable).IndexerName = "index";
                    }

                    if (resultOfParser != null)
                    {
                        List<CommaExpressItem> resultItemList = new List<CommaExpressItem>();
                        foreach (CommaExpressItem item in resultOfParser)
                        {
                            if (SystemKey.IsAny(item.Text)) break;
                            resultItemList.Add(item);
                        }
                        resultOfParser = resultItemList;
                    }

                    if (resultOfParser != null && resultOfParser.Count > 0)
                    {
                        lg.ItemList = resultOfParser;
                        VBLogicFactor logicFactorOfItemAll = lg.Generate();
                        if (logicFactorOfItemAll != null)
                        {
                            vb_and.AddItem(logicFactorOfItemAll);
                        }
                    }
                }
            }

            if (!vb_and.ItemList.Any())
            {
                vb_and.AddItem(new VBLogicTextFactor("true"));
            }

            VBCompoundStatement stmts;
            if (_firstConditonInFunction)
            {
                stmts = new VBIf()
                {
                    LogicExpression = vb_and
                };
            }
            else
            {
                stmts = new VBElseIf()
                {
                    LogicExpression = vb_and
                };
            }
            GenResultCode(stmts, obj);
            return stmts;
        }

        /// <summary>
        /// ResultDealer.Data is set before generation, so after Compile it holds the last row
        /// compiled.
        /// </summary>
        private void GenResultCode(VBCompoundStatement stmts, ConditionResult obj)
        {
            ResultDealer.Data = obj;
            ResultDealer.GenResultCode(stmts, IsFormula3D);
        }

        public VBVariable FindVariable(string name)
        {
            // Names are compared ignoring case. An unknown name throws a localized exception.
            VBVariable variable = VariableList.FirstOrDefault(p => p.Name.ToUpper() == name.ToUpper());
            if (variable == null)
            {
                throw new Exception(LanguageHelper.GetString("ConditionListCompile_RangeUseParaNoDefine"));
            }
            return variable;
        }

        /// <summary>
        /// Classifies a row by its keyed cells: all Else gives ComputeElse, none Else gives
        /// ComputeNormal, and a mix gives ComputeNone. For example, [Else, Else] is ComputeElse and
        /// [Else, 5] is ComputeNone. A row with no keyed cells is ComputeNormal.
        /// </summary>
        private AnalyzableCase IsNeedCompile(ConditionResult obj)
        {
            bool bolOfFirstCondition = false;
            bool blnIsFirstCondition = true;
            foreach (CustomKeyValuePair p in obj.Conditions.Where(o => o.Key != null))
            {
                bool itemIsElse = SystemKey.IsElse(p.Value);
                if (blnIsFirstCondition)
                {
                    bolOfFirstCondition = itemIsElse;
                    blnIsFirstCondition = false;
                }
                else if (itemIsElse != bolOfFirstCondition)
                {
                    return AnalyzableCase.ComputeNone;
                }
            }
            if (bolOfFirstCondition)
            {
                return AnalyzableCase.ComputeElse;
            }
            else
            {
                return AnalyzableCase.ComputeNormal;
            }
        }
    }
}
