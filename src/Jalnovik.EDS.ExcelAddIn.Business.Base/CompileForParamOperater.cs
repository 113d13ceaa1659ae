/*
 * Generates the VB members that move incoming string parameters into class fields:
 * SetInputParameter, CheckInputParaRange and GetInputParams. The VBClass constructor adds a
 * DicInputParams dictionary property to the class. GenSetInputParameterValue then writes
 * SetInputParameter, which copies each present key into its variable, stores the raw string in
 * DicInputParams, records ParamOrders and can end with the range check. GenGetInputParams returns
 * that stored dictionary. ClassObject and InputVariableList are set by different constructors, so
 * whichever one is not supplied by the chosen constructor must be assigned before generating.
 */
using System;
using System.Collections.Generic;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Jalnovik.EDS.ExcelAddIn.Core.VbComplier.VariablesType;
using Jalnovik.EDS.ExcelAddIn.Core.VbComplier.VBModel;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class CompileForParamOperate
    {

        public CompileForParamOperate(List<VBVariable> inputVariableList)
        {
            this.InputVariableList = inputVariableList;
        }

        public List<VBVariable> InputVariableList { get; set; }
        public List<VBVariable> InternalVariableList { get; set; }

        public VBClass ClassObject { get; set; }

        /// <summary>
        /// This field is always created, but only the VBClass constructor adds it to the class. Its
        /// variable name is used by GetInputParams and by the DicInputParams assignments in
        /// SetInputParameter.
        /// </summary>
        private VBProperty DicInputParamsProp = new VBProperty();
        /// <summary>
        /// 1. input； 2. input + Internal
        /// </summary>
        public int InputParamsType { get; set; }

        public CompileForParamOperate(VBClass classObj)
        {
            this.ClassObject = classObj;
            VBDictionaryVariable dic = new VBDictionaryVariable("DicInputParams", new ClassType("Dictionary(Of String, String)"));
            dic.IsGenAssignFlag = false;
            DicInputParamsProp.VariableObj = dic;
            DicInputParamsProp.IsNewDeclare = true;
            this.ClassObject.AddProperty(DicInputParamsProp);
        }

        /// <summary>
        /// 生成输入参数的赋值语句
        /// </summary>
        public VBFunction GenSetInputParameterValue()
        {
            // Uses the BOM form, so the range check call is appended through VBBom.
            return GenSetInputParameterValue(true);
        }

        public VBFunction GenGetInputParams()
        {
            VBFunction retFun = new VBFunction("GetInputParams");
            retFun.IsOverride = true;
            retFun.IsPublic = true;
            ClassType rtnType = new ClassType("Dictionary(Of String,String)");
            retFun.ReturnType = rtnType;
            // GetInputParams returns the dictionary that SetInputParameter fills. It therefore
            // relies on the property having been added by the VBClass constructor.
            VBReturnStatement retState = new VBReturnStatement(this.DicInputParamsProp.VariableObj.Name);
            retFun.AddStatement(retState);

            this.ClassObject.AddFucntion(retFun);
            return retFun;
        }

        public VBFunction GenSetInputParameterValue(bool isBomOperate)
        {


            VBDictionaryVariable input = new VBDictionaryVariable("input", new ClassType("Dictionary(Of String, String)"));

            VBBom bom = new VBBom();

            VBFunction funSetInputParam = new VBFunction("SetInputParameter");
            funSetInputParam.IsOverride = true;
            funSetInputParam.IsSub = true;
            funSetInputParam.IsPublic = true;
            VBFunctionParam iParam = new VBFunctionParam(input);
            funSetInputParam.AddParameter(iParam);

            // The incoming dictionary is first assigned to the library's input-parameter
            // dictionary, before any per-parameter If block runs.
            funSetInputParam.AddStatement(new VBStatementConst(VBCodeGenMisc.Assigment(VBFunctionLibrary.GetInputParamDic().Name, input.Name)));

            foreach (VBVariable para in this.InputVariableList)
            {
                VBIf ifStatement = GenSetInputFunIf(input, para);
                funSetInputParam.AddStatement(ifStatement);
                // The ParamOrders line maps each name to its PropertyId, for example
                // ParamOrders("H")=3. It is written for each input variable whether or not
                // GenSetInputFunIf produced an If block.
                funSetInputParam.AddStatement(new VBStatementConst(string.Format("ParamOrders(\"{0}\")={1}", para.Name, para.PropertyId)));
            }

            if (this.InternalVariableList != null && this.InputParamsType == 2)
            {
                foreach (VBVariable para in this.InternalVariableList)
                {
                    // Only internal variables that have a ClassProperty get an assignment block.
                    if (para.ClassProperty != null)
                    {
                        VBIf ifStatement = GenSetInputFunIf(input, para);
                        funSetInputParam.AddStatement(ifStatement);
                        funSetInputParam.AddStatement(new VBStatementConst(string.Format("ParamOrders(\"{0}\")={1}", para.Name, para.PropertyId)));
                    }
                }
            }

            this.ClassObject.AddFucntion(funSetInputParam);
            // CheckInputParaRange is always added to the class. isBomOperate only decides whether
            // SetInputParameter calls it through the BOM standard statement.
            VBFunction checkInputFun = this.GenCheckInputParaRange();
            this.ClassObject.AddFucntion(checkInputFun);
            if (isBomOperate)
            {
                string setInputParamStandard = bom.SetInputParamStandard(checkInputFun.GenCallStatement().GenCode());
                funSetInputParam.AddStatement(new VBStatementConst(setInputParamStandard));
            }
            return funSetInputParam;
        }

        /// <summary>
        /// Emits If input.ContainsKey("name"), which converts the string into the variable. A
        /// nested If for the value "_" clears the isset flag and calls NotifyNotInRange. The raw
        /// string is copied into DicInputParams, and for arrays an Else branch ReDims the array.
        /// System key names get null instead of a block.
        /// </summary>
        private VBIf GenSetInputFunIf(VBDictionaryVariable input, VBVariable para)
        {
            if (!Jalnovik.EDS.ExcelAddIn.Core.Const.SystemKey.IsSystemKey(para.Name))
            {
                VBIf ifStatement = new VBIf();
                VBLogicTextFactor condition = new VBLogicTextFactor(input.CallFunction("ContainsKey", VBCodeGenMisc.StringLiteral(para.Name)));
                ifStatement.LogicExpression = condition;
                // InputStringToValue chooses the string conversion from para.Type, so a numeric
                // variable receives a converted value rather than the raw text.
                VBStatementConst state1 = new VBStatementConst(VBCodeGenMisc.Assigment(para.Name, VBFunctionLibrary.InputStringToValue(input[VBCodeGenMisc.StringLiteral(para.Name)], para.Type)));
                ifStatement.AddStatement(state1);

                VBIf subif = new VBIf();
                VBLogicTextFactor subcond = new VBLogicTextFactor(VBCodeGenMisc.Equal(input[VBCodeGenMisc.StringLiteral(para.Name)], "\"_\""));
                subif.LogicExpression = subcond;
                // For a variable H this emits Me.__Hisset = False.
                subif.AddStatement(new VBStatementConst("Me.__" + para.Name + "isset = False"));
                // This VBFunction is created only to produce the call text
                // NotifyNotInRange("name", "_"). It is never added to the class.
                VBFunction notifyNotInRange = new VBFunction("NotifyNotInRange");
                subif.AddStatement(notifyNotInRange.GenCallStatement("\"" + para.Name + "\"", "\"_\""));
                ifStatement.AddStatement(subif);

                VBStatementConst dicInputStrStatement = new VBStatementConst(VBCodeGenMisc.Assigment(((VBDictionaryVariable)DicInputParamsProp.VariableObj)[VBCodeGenMisc.StringLiteral(para.Name)], input[VBCodeGenMisc.StringLiteral(para.Name)]));
                ifStatement.AddStatement(dicInputStrStatement);

                if (para.Type.IsArray)
                {
                    VBElse elseResize = new VBElse();
                    elseResize.Statements.Add(new VBStatementConst(VBCodeGenMisc.RedimArrayLength(para.Name)));
                    ifStatement.Else = elseResize;
                }
                // The " {Function:SetInputParameter}" suffix is appended to the clone, not to
                // para.AnnotationForProperty itself.
                ifStatement.Annotation = para.AnnotationForProperty.Clone();
                ifStatement.Annotation.ConstStmt += " {Function:SetInputParameter}";
                return ifStatement;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Starts ParaInRange at True and ANDs in the in-range call of each scalar input. Arrays
        /// are checked element by element in For loops. The function returns ParaInRange, and its
        /// annotation lists the input names.
        /// </summary>
        private VBFunction GenCheckInputParaRange()
        {
            VBFunction retFun = new VBFunction("CheckInputParaRange");
            retFun.ReturnType = new BooleanType();
            retFun.IsPublic = true;
            retFun.IsSub = false;
            retFun.IsOverride = false;
            List<VBVariable> arrayList = new List<VBVariable>();
            VBAnd andBoolean = new VBAnd();
            retFun.AddStatement(new VBStatementConst(VBCodeGenMisc.Assigment(VBFunctionLibrary.ParaInRange, "True")));
            foreach (VBVariable var in this.InputVariableList)
            {
                if (!var.Type.IsArray)
                {
                    // VB And is not short-circuiting, so every in-range function runs even after
                    // one has returned False.
                    retFun.AddStatement(new VBStatementConst(VBCodeGenMisc.Assigment(VBFunctionLibrary.ParaInRange, var.GenCallInRangeFunction(var.Name) + " And " + VBFunctionLibrary.ParaInRange)));
                }
                else if (var.Type.IsArray)
                {
                    arrayList.Add(var);
                }
            }

            if (arrayList.Count > 0)
            {
                // The loop variable is declared once, from the first GetFor_i_0. Each array then
                // gets its own For from a new GetFor_i_0 and points its indexer at that loop
                // variable's name.
                VBFor forLoop = VBFor.GetFor_i_0();
                VBLocalVariablaDeclare forDec = new VBLocalVariablaDeclare();
                forDec.Data = new VBVariable(forLoop.LoopFactor);
                retFun.AddStatement(forDec);
                foreach (VBVariable var in arrayList)
                {
                    VBArrayVariable arr = var as VBArrayVariable;
                    forLoop = VBFor.GetFor_i_0();
                    arr.IndexerName = forLoop.LoopFactor.Name;
                    // The loop ends at Length - 1, so an array of length 5 is checked at indices 0
                    // through 4.
                    forLoop.LoopEndValue = arr.Length + " - 1";
                    forLoop.AddStatement(new VBStatementConst(VBCodeGenMisc.Assigment(VBFunctionLibrary.ParaInRange, arr.GenCallInRangeFunction(arr.GetArrayVisitor()) + " And " + VBFunctionLibrary.ParaInRange)));
                    retFun.AddStatement(forLoop);
                }
            }
            string funAnn = "InputParas Info: {0}";
            string tempVarName = string.Empty;
            foreach (VBVariable para in this.InputVariableList)
            {
                // Inputs A and B give "[A],[B]" once the trailing comma is trimmed.
                tempVarName += string.Format("[{0}],", para.Name);
            }
            retFun.Annotation = new VBStatementAnnotation(string.Format(funAnn, tempVarName.TrimEnd(',')), new[] { GenAnnotationInfoForEntity.GenVBFunctionAnnotation("CheckInputParaRange") });

            VBReturnStatement retState = new VBReturnStatement(VBFunctionLibrary.ParaInRange);
            retFun.AddStatement(retState);

            return retFun;


        }




    }
}
