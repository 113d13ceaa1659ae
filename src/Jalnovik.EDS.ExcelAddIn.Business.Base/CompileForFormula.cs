using MathMLToCSharp;
using MathMLToCSharp.Entities;
using Velririx.EDS.ExcelAddIn.LanguagePackage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.Commons.Config;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
  public class CompileForFormula : CopmileClassBase, ISplitMulitParas<FormulaEntity>
  {

    public List<VBVariable> AllVariables
    {
      get;
      set;
    }

    private List<FormulaEntity> propFoumlas;
    private const string FormulaValueConstStr = "FormulaDetailLinkupValue";
    private static int loopIndex;

    public List<FormulaEntity> Formulas
    {
      get;
      set;
    }

    public VBFunction CreateFormulaFunc
    {
      get;
      set;
    }

    public int InputParamType
    {
      get;
      set;
    }

    public List<VBVariable> CheckReferenceParamList
    {
      get;
      set;
    }

    public EpdRangeInfoDto MainConfig { get; set; }

    public EpdRangeInfoDto PropConfig { get; set; }

    public CompileForFormula(List<FormulaEntity> FormulaList, EpdRangeInfoDto config, EpdRangeInfoDto propConfig)
    {
      if (config == null)
        throw new Exception(string.Format("{0}", LanguageHelper.GetString("FormulaRangeConfigurationEmptyOrNotFind")));
      this.MainConfig = config;
      this.PropConfig = propConfig;
      this.Formulas = this.DealFormulas(FormulaList);
      this.propFoumlas = this.Formulas.Where(o => o.PropertyName.StartsWith("PartPropAssignDic(")).ToList();
      this.propFoumlas.ForEach(o => this.Formulas.Remove(o));
      this.InputParamType = 1;
      this.CheckReferenceParamList = new List<VBVariable>();
    }

    private List<FormulaEntity> DealFormulas(List<FormulaEntity> formulas)
    {
      List<FormulaEntity> formulaEntityList = new List<FormulaEntity>();
      if (formulas == null)
        return formulaEntityList;
      List<FormulaEntity> collection = new List<FormulaEntity>();
      foreach (FormulaEntity entity in formulas)
      {
        if (!IsRemark(entity))
        {
          List<FormulaEntity> formulaEntityList1 = DealFormularEntity(entity);
          foreach (FormulaEntity entity1 in formulaEntityList1)
          {
            if (!string.IsNullOrEmpty(entity1.FormulaDetailLinkupValue))
            {
              XElement xElement = IsEquation(entity1.FormulaDetailLinkupValue);
              if (xElement != null)
              {
                // MathMLToCSharp
                MathMLToCSharp.Entities.Math math = MathMLToCSharp.Parser.Parse(xElement);
                StringBuilder builder = new StringBuilder();
                ((MathMLToCSharp.Entities.IBuildable)math).Visit(builder,new BuildContext());
                entity1.FormulaDetailLinkupValue = builder.ToString();
              }
              else if (entity1.PropertyName != null && entity1.PropertyName.StartsWith("#") && (entity1.FormulaDetailLinkupValue != null && entity1.FormulaDetailLinkupValue.ToLower().StartsWith("getvaluesfromgl(")))
                entity1.FormulaDetailLinkupValue = FillGetValuesFromGLMethod(entity1.FormulaDetailLinkupValue, entity1.PropertyName);
            }
            else if (entity1.Condition != null)
            {
              foreach (ConditionResult conditionResult in entity1.Condition)
              {
                if (conditionResult.Results != null)
                {
                  foreach (CustomKeyValuePair result in conditionResult.Results)
                  {
                    XElement xElement = IsEquation(result.Value);
                    if (xElement != null)
                    {
                      // MathMLToCSharp
                      MathMLToCSharp.Entities.Math math = MathMLToCSharp.Parser.Parse(xElement);
                      StringBuilder builder = new StringBuilder();
                      ((MathMLToCSharp.Entities.IBuildable)math).Visit(builder, new BuildContext());
                      result.Value = builder.ToString();
                    }
                    else if (entity1.PropertyName != null && entity1.PropertyName.StartsWith("#") && (result.Value != null && result.Value.ToLower().StartsWith("getvaluesfromgl(")))
                      result.Value = FillGetValuesFromGLMethod(result.Value, entity1.PropertyName);
                  }
                }
              }
            }
          }
          collection.AddRange(formulaEntityList1);
        }
      }
      return collection;
    }

    /// <summary>
    /// 填充GetValuesFromGL方法的实参.如果没有指定成果中的合并上下限,则和原定义名相同
    /// </summary>
    private string FillGetValuesFromGLMethod(string methodStr, string propertyName)
    {
      string[] strArray = methodStr.Substring("GetValuesFromGL(".Length).Trim(new char[] { '(', ')', '\"' }).Split(new char[] { '\"' });
      propertyName = propertyName.TrimStart(new char[] { '#' });
      string[] nameStrs = propertyName.Split(new char[] { ',' });
      strArray = strArray.Where(o => o.Trim() != ",").ToArray();
      if (strArray.Length == 1)
        strArray = new string[] { strArray[0], propertyName };
      if (strArray.Length > 1 && !strArray[1].Contains<char>('<'))
      {
        string[] resultNameStrs = strArray[1].Split(new char[] { ',' });
        int givenCount = resultNameStrs.Length;
        if (givenCount < nameStrs.Length)
          Array.Resize(ref resultNameStrs, nameStrs.Length);
        for (int i = 0; i < nameStrs.Length; i++)
        {
          if (givenCount > i)
            resultNameStrs[i] = nameStrs[i] + "<" + resultNameStrs[i];
          else
            resultNameStrs[i] = nameStrs[i] + "<" + nameStrs[i];
        }
        strArray[1] = string.Join(",", resultNameStrs);
      }
      return string.Format("GetValuesFromGL(\"{0}\",\"{1}\"{2})", strArray[0], strArray[1], (strArray.Length > 2 ? string.Format(",\"{0}\"", strArray[2]) : string.Empty));
    }

    private XElement IsEquation(string formula)
    {
      if (formula == null || !formula.StartsWith("<"))
        return null;
      try
      {
        XElement xml = XElement.Parse(formula ?? "");
        if (xml.Name.LocalName.ToLower() == "math")
          return xml;
      }
      catch (Exception)
      {
      }
      return null;
    }

    private bool IsRemark(FormulaEntity entity)
    {
      bool flag = false;
      if (entity != null && (entity.PropertyName != null && entity.PropertyName.StartsWith("//") || string.IsNullOrEmpty(entity.PropertyName)))
        return true;
      EpdRangeInfoDto entity1;
      if (entity.IsPropFormula)
          entity1 = this.PropConfig;
        else
          entity1 = this.MainConfig;
      EpdColumnConfigDto ColumnConfig = entity1.ColumnInfoList.FirstOrDefault(p => p.IsIDColumn == 1);
      if (ColumnConfig == null)
          return flag;
      string Name = ColumnConfig.Name;
      string remark = string.Empty;
      if (ColumnConfig.IsCorrespondMember == 1)
      {
        PropertyInfo property = typeof (FormulaEntity).GetProperty(Name);
        if (property != null)
          remark = (string) property.GetValue(entity, null);
      }
      else
        entity.Data.TryGetValue(Name, out remark);
      if (SystemKey.IsRemark(remark))
        flag = true;
      return flag;
    }

    private List<FormulaEntity> DealFormularEntity(FormulaEntity entity)
    {
      List<FormulaEntity> formulaEntityList = null;
      string[] paras;
      if (this.IsMulitParas(entity.PropertyName,out paras))
        formulaEntityList = this.SplitMulitParaEntitys(entity, paras);
      else
        formulaEntityList = this.AssignmentForFormuladetail(entity);
      return formulaEntityList;
    }

    private List<FormulaEntity> AssignmentForFormuladetail(FormulaEntity entity)
    {
      List<FormulaEntity> list = new List<FormulaEntity>();
      EpdRangeInfoDto entity1;
      if (entity.IsPropFormula)
          entity1 = this.PropConfig;
        else
          entity1 = this.MainConfig;
      if (string.IsNullOrEmpty(entity.FormulaDetailLinkupValue))
      {
        foreach (string key in this.GetResultColumns(entity1.RangeCondition.ResultColumnNameList))
        {
          string str = string.Empty;
          if (entity.Data.TryGetValue(key, out str) && !string.IsNullOrEmpty(str))
          {
            entity.FormulaDetailLinkupValue = str;
            break;
          }
        }
      }
      list.Add(entity);
      return list;
    }

    public List<FormulaEntity> SplitMulitParaEntitys(FormulaEntity srcEntity, string[] paras)
    {
      List<FormulaEntity> list = new List<FormulaEntity>();
      EpdRangeInfoDto entity;
      if (srcEntity.IsPropFormula)
          entity = this.PropConfig;
        else
          entity = this.MainConfig;
      string[] strArray = this.GetResultColumns(entity.RangeCondition.ResultColumnNameList);
      for (int index = 0; index < paras.Length && index < strArray.Length; ++index)
      {
        FormulaEntity newEntity = new FormulaEntity();
        newEntity.PropertyName = paras[index];
        if (srcEntity.Condition != null && srcEntity.Condition.Count > 0)
        {
          newEntity.Condition = new List<ConditionResult>();
          int index2 = index;
          foreach (ConditionResult conditionResult1 in srcEntity.Condition)
          {
            ConditionResult conditionResult2 = new ConditionResult();
            conditionResult2.Conditions = conditionResult1.Conditions;
            string strID = conditionResult1.Results.SingleOrDefault(p => p.Key != null && p.Key.Trim().ToUpper() == strArray[index2].Trim().ToUpper()).Value;
            CustomKeyValuePair customKeyValuePair = new CustomKeyValuePair(CompileForFormula.FormulaValueConstStr, strID);
            conditionResult2.Results.Add(customKeyValuePair);
            newEntity.Condition.Add(conditionResult2);
          }
        }
        else
        {
          string str;
          if (srcEntity.Data.TryGetValue(strArray[index], out str))
            newEntity.FormulaDetailLinkupValue = str;
        }
        list.Add(newEntity);
      }
      return list;
    }

    public bool IsMulitParas(string paraName,out string[] paras)
    {
      if (string.IsNullOrWhiteSpace(paraName))
      {
        paras = null;
        return false;
      }
      if (paraName.StartsWith("#"))
      {
        paras = new string[1] { paraName };
        return false;
      }
      paraName = paraName.Trim(new char[2]
      {
        ',',
        ' '
      });
      paras = paraName.Split(new char[1] { ',' });
      if (paras != null && paras.Length > 1)
        return true;
      return false;
    }

    public string[] GetResultColumns(string resultColumnNameList)
    {
      resultColumnNameList = resultColumnNameList.Trim(new char[2]
      {
        ',',
        ' '
      });
      return resultColumnNameList.Split(new char[1] { ',' });
    }

    public override bool Compile(VBClass vbClassEntity)
    {
      if ((this.Formulas == null || this.Formulas.Count <= 0) && (this.propFoumlas == null || this.propFoumlas.Count <= 0))
        return true;
      if (this.FunctionList == null)
        this.FunctionList = new List<VBFunction>();
      List<VBFunction> conditions = new List<VBFunction>();
      ComplieConditionResultList conditionResultList = new ComplieConditionResultList();
      conditionResultList.ClassObject = vbClassEntity;
      VBFunction vbFunction1 = new VBFunction("Formula");
      vbFunction1.IsPublic = true;
      vbFunction1.IsSub = true;
      FormulaCompileResult formulaCompileResult = new FormulaCompileResult();
      FormulaTableSpecialCompile tableSpecialCompile = new FormulaTableSpecialCompile(formulaCompileResult);
      tableSpecialCompile.CheckReferenceParamList = this.CheckReferenceParamList;
      formulaCompileResult.CheckReferenceParamList = this.CheckReferenceParamList;
      formulaCompileResult.ClassObject = vbClassEntity;
      formulaCompileResult.AllVariables = this.AllVariables;
      formulaCompileResult.SpecialCompile = tableSpecialCompile;
      bool genFormulaFuncBodyFlag = false;
      foreach (FormulaEntity formula in this.Formulas)
      {
        ++CompileForFormula.loopIndex;
        if (string.IsNullOrWhiteSpace(formula.PropertyName))
          throw new Exception(LanguageHelper.GetString("CompileForPublic_FormulaRangeVariableNameColumnCanNotBeEmpty"));
        string str1 = "";
        if (formula.PropertyName.ToUpper() == "#DO WHILE")
        {
          str1 = "DoWhile_" + CompileForFormula.loopIndex;
          formula.PropertyName = str1;
          InternalParameterEntity entity = new InternalParameterEntity()
          {
            PropertyName = str1,
            ID = formula.RowIndex,
            AllowReCalculate = false,
            Flag = "",
            Data = new Dictionary<string, string>()
          };
          entity.Data["Type"] = "Yes/No";
          VBVariable vbVariable = this.AddVariableProperty(entity, false);
          this.AllVariables.Add(vbVariable);
          genFormulaFuncBodyFlag = true;
        }
        else if (formula.PropertyName.ToUpper() == "#LOOP")
        {
          vbFunction1.AddStatement(new VBStatementConst("Loop"));
          vbFunction1.AddStatement(new VBStatementConst(string.Format("TriggerRuntimeErrorEvent(New Jalnovik.EDS.ExcelAddIn.FunctionLibrary.FunctionErrorEventArgs(\"End Loop!\"))")));
          genFormulaFuncBodyFlag = true;
          continue;
        }
        else if (formula.PropertyName != null && formula.PropertyName.StartsWith("#") && formula.FormulaDetailLinkupValue != null && formula.FormulaDetailLinkupValue.ToLower().StartsWith("getvaluesfromgl("))
        {
          vbFunction1.AddStatement(new VBStatementConst(formula.FormulaDetailLinkupValue));
          genFormulaFuncBodyFlag = true;
          continue;
        }
        string index = "Assign" + formula.PropertyName + "_" + CompileForFormula.loopIndex;
        if (formula.PropertyName.StartsWith("#"))
          index = "Assign" + formula.PropertyName.TrimStart(new char[1]
          {
            '#'
          }).Replace(',', '_') + "_" + CompileForFormula.loopIndex;
        VBFunction vbFunction2 = new VBFunction(index);
        vbFunction2.ReturnType = new BooleanType();
        List<VBVariable> source = new List<VBVariable>();
        if (formula.PropertyName.StartsWith("#"))
          formulaCompileResult.PropertyName = formula.PropertyName;
        else
        {
          formulaCompileResult.VariableResult = this.FindVariableInAllVars(formula.PropertyName);
          if (formulaCompileResult.VariableResult is VBArrayVariable)
            (formulaCompileResult.VariableResult as VBArrayVariable).IndexerName = "index";
        }
        if (string.IsNullOrEmpty(formula.FormulaDetailLinkupValue))
        {
          if (formula.Condition == null || formula.Condition.Count == 0)
            throw new Exception(string.Format(LanguageHelper.GetString("CompileForPublic_FormulaRangeVariableNotAssignmentValue"), formula.PropertyName));
          vbFunction2 = null;
          foreach (CustomKeyValuePair conditions1 in formula.Condition[0].Conditions.Where(o => o.Key != null))
          {
            if (!(conditions1.Key.ToLower() == "#expression"))
            {
              VBVariable var = this.FindVariableInAllVars(conditions1.Key);
              source.Add(var);
            }
          }
          conditionResultList.DataList = formula.Condition;
          conditionResultList.VariableList = source;
          conditionResultList.FunctionNamePrefix = index;
          conditionResultList.ResultDealer = formulaCompileResult;
          formulaCompileResult.IsLoopValue = true;
          formulaCompileResult.IsSigleValue = false;
          bool flag = false;
          if (conditionResultList.DataList.Count > 0 && conditionResultList.DataList[0].Conditions.Count > 0)
            flag = conditionResultList.DataList[0].Conditions.ToList().TrueForAll(o => o.Key == null || o.Key.ToLower() != "#expression" && !conditionResultList.FindVariable(o.Key).Type.IsArray);
          conditionResultList.IsFormula3D = formulaCompileResult.VariableResult is VBArrayVariable && !flag;
          conditionResultList.Compile();
        }
        else if (SystemKey.Is_(formula.FormulaDetailLinkupValue))
          vbFunction2.Body.AddStatement(new VBReturnStatement("False"));
        else
        {
          formulaCompileResult.IsSigleValue = true;
          formulaCompileResult.GenAssignCode(vbFunction2.Body, formula.FormulaDetailLinkupValue, true);
        }
        if (vbFunction2 != null)
          conditions.Add(vbFunction2);
        if (vbFunction2 == null)
          vbFunction2 = conditionResultList.ResultDealer.CreatedFunction;
        VBStatementAnnotation statementAnnotation = new VBStatementAnnotation(new GenAnnotationInfoForEntity("Formula", formula).GenAnnotation());
        vbFunction2.Annotation = statementAnnotation;
        if (formula.PropertyName.StartsWith("#"))
        {
          vbFunction1.Body.AddStatement(new VBStatementConst(vbFunction2.GenCallString(new List<string>())));
          genFormulaFuncBodyFlag = true;
        }
        else
        {
          VBVariable varInAllVars = this.FindVariableInAllVars(formula.PropertyName);
          if (!string.IsNullOrEmpty(str1))
          {
            string str2 = "tempLevel" + CompileForFormula.loopIndex;
            vbFunction1.AddStatement(new VBStatementConst(string.Format("Dim {0} As Int32", str2)));
            vbFunction1.AddStatement(new VBStatementConst(string.Format("Do While ({1}() AndAlso {0})", str1, index)));
            vbFunction1.AddStatement(new VBStatementConst(string.Format("{0} = {0} + 1", str2)));
            vbFunction1.AddStatement(new VBStatementConst(string.Format("If ({0} < 2) Then", str2)));
            vbFunction1.AddStatement(new VBStatementConst(string.Format("TriggerRuntimeErrorEvent(New Jalnovik.EDS.ExcelAddIn.FunctionLibrary.FunctionErrorEventArgs(\"Enter {0} Loop!\"))", str1)));
            vbFunction1.AddStatement(new VBStatementConst("End If"));
            vbFunction1.AddStatement(new VBStatementConst(string.Format("If ({0} > " + Jalnovik.EDS.ExcelAddIn.Commons.Config.SystemOption.MaxDoWhileCount + ") Then", str2)));
            vbFunction1.AddStatement(new VBStatementConst(string.Format("TriggerRuntimeErrorEvent(New Jalnovik.EDS.ExcelAddIn.FunctionLibrary.FunctionErrorEventArgs(\"{0} LoopLevel > " + Jalnovik.EDS.ExcelAddIn.Commons.Config.SystemOption.MaxDoWhileCount + "!\"))", str1)));
            vbFunction1.AddStatement(new VBStatementConst("Exit Do"));
            vbFunction1.AddStatement(new VBStatementConst("End If"));
          }
          else if (this.InputParamType == 2 && !varInAllVars.AllowReCalculate)
          {
            VBIf vbIf = new VBIf();
            vbIf.LogicExpression = new VBLogicTextFactor(this.AddFuncStatement(vbIf, varInAllVars, vbFunction2.GenCallString(new List<string>())));
            vbFunction1.AddStatement(vbIf);
          }
          else
            this.AddFuncStatement(vbFunction1.Body, varInAllVars, vbFunction2.GenCallString(new List<string>()));
          genFormulaFuncBodyFlag = true;
        }
      }
      if (genFormulaFuncBodyFlag || this.propFoumlas != null && this.propFoumlas.Count > 0)
      {
        this.FunctionList.Add(vbFunction1);
        this.CreateFormulaFunc = vbFunction1;
        if (conditions.Count > 0)
          this.FunctionList.AddRange(conditions);
        foreach (FormulaEntity formulaEntity in this.propFoumlas)
        {
          if (formulaEntity.IsPropFormula)
          {
            string codeUnit = "GetParameterValueStr(" + formulaEntity.FormulaDetailLinkupValue + ")";
            VBIf vbIf = new VBIf()
            {
              LogicExpression = new VBLogicTextFactor(string.Format("Not(Me.__{0}isset)", formulaEntity.FormulaDetailLinkupValue))
            };
            vbIf.Statements.Add(new VBStatementConst(new VBBom().SetStandard("false", "USE_UNSTANDARD_PARAMTER", "\"" + formulaEntity.FormulaDetailLinkupValue + "\"")));
            vbFunction1.Body.AddStatement(vbIf);
            vbFunction1.Body.Statements.Add(new VBStatementConst(formulaEntity.PropertyName + "=" + codeUnit));
          }
          else
            vbFunction1.Body.AddStatement(new VBStatementConst(formulaEntity.PropertyName + "=" + formulaEntity.FormulaDetailLinkupValue));
        }
      }
      return base.Compile(vbClassEntity);
    }

    private string AddFuncStatement(VBCompoundStatement compoundState, VBVariable vbVari, string codeUnit)
    {
      VBFunctionLibrary.GetInputParamDic();
      string codes = string.Empty;
      if (vbVari.IsGenAssignFlag)
        codes = VBCodeGenMisc.Assigment(vbVari.AssignFlagProperty.VariableObj.Name, codeUnit);
      else
        codes = codeUnit;
      compoundState.AddStatement(new VBStatementConst(codes));
      return string.Format("IsNotInputParameter({0})", VBCodeGenMisc.StringLiteral(vbVari.Name));
    }

    private string AddFuncStatement2(VBCompoundStatement compoundState, VBVariable vbVari, string codeUnit)
    {
      VBDictionaryVariable inputParamDic = VBFunctionLibrary.GetInputParamDic();
      string codes = string.Empty;
      if (vbVari.IsGenAssignFlag)
        codes = VBCodeGenMisc.Assigment(vbVari.AssignFlagProperty.VariableObj.Name, codeUnit);
      else
        codes = codeUnit;
      compoundState.AddStatement(new VBStatementConst(codes));
      if (vbVari.Type.IsArray)
        return VBFunctionLibrary.IsAllNothing(vbVari.Name);
      return inputParamDic[VBCodeGenMisc.StringLiteral(vbVari.Name)] + "=\"NA\" OR " + VBCodeGenMisc.Assigment(inputParamDic[VBCodeGenMisc.StringLiteral(vbVari.Name)], "\"\"");
    }

    private VBVariable FindVariableInAllVars(string propName)
    {
      if (this.AllVariables == null)
        throw new Exception(LanguageHelper.GetString("CheckInputAndInternalRangeAndSystemParametersIsEmpty"));
      List<VBVariable> list = this.AllVariables.Where(p => string.Compare(p.Name.Trim(), propName.Trim(), true) == 0).ToList();
      if (list.Count < 1)
        throw new Exception(string.Format(LanguageHelper.GetString("UseNotStatementVariable"), propName));
      return list[0];
    }
  }
}
