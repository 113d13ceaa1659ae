/*
 * Turns the formula rows of a range into VB code for a generated class. The constructor normalizes
 * the rows: it drops remark rows and splits rows that name several variables. It also turns MathML
 * values into expression text and fills in GetValuesFromGL arguments, then sets aside rows named
 * "PartPropAssignDic(". Compile builds a public Sub "Formula" that calls one Boolean assign
 * function per row, with special handling for #DO WHILE/#LOOP blocks and conditional rows, and
 * appends the set-aside rows last. Every variable lookup goes through AllVariables, and the static
 * loopIndex gives generated names their suffixes.
 */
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
  /// <summary>
  /// Rows left after normalization live in Formulas and the set-aside rows in propFoumlas; the
  /// constructor fills both lists and Compile reads them.
  /// </summary>
  public class CompileForFormula : CopmileClassBase, ISplitMulitParas<FormulaEntity>
  {

    /// <summary>
    /// Must be non-null before Compile, because FindVariableInAllVars throws on null and #DO WHILE
    /// rows add their generated Yes/No variable to this list.
    /// </summary>
    public List<VBVariable> AllVariables
    {
      get;
      set;
    }

    /// <summary>
    /// Rows whose property name starts with "PartPropAssignDic(", taken out of Formulas by the
    /// constructor and emitted as plain assignments at the end of the Formula sub.
    /// </summary>
    private List<FormulaEntity> propFoumlas;
    /// <summary>
    /// Key given to the single result of each condition row produced by SplitMulitParaEntitys.
    /// </summary>
    private const string FormulaValueConstStr = "FormulaDetailLinkupValue";
    /// <summary>
    /// Static, so it keeps counting across instances and Compile calls; each row of Compile bumps
    /// it, giving every assign function, DoWhile variable and loop counter a distinct numeric
    /// suffix.
    /// </summary>
    private static int loopIndex;

    public List<FormulaEntity> Formulas
    {
      get;
      set;
    }

    /// <summary>
    /// Set by Compile to the generated Formula sub, only when that sub is added to FunctionList.
    /// </summary>
    public VBFunction CreateFormulaFunc
    {
      get;
      set;
    }

    /// <summary>
    /// Compile reads 2 as a request to guard assignments of non-recalculable variables with
    /// IsNotInputParameter; the constructor sets 1, under which calls are emitted unguarded.
    /// </summary>
    public int InputParamType
    {
      get;
      set;
    }

    /// <summary>
    /// Compile hands this same list instance to FormulaTableSpecialCompile and
    /// FormulaCompileResult, so items they add show up here.
    /// </summary>
    public List<VBVariable> CheckReferenceParamList
    {
      get;
      set;
    }

    public EpdRangeInfoDto MainConfig { get; set; }

    public EpdRangeInfoDto PropConfig { get; set; }

    public CompileForFormula(List<FormulaEntity> FormulaList, EpdRangeInfoDto config, EpdRangeInfoDto propConfig)
    {
      // Only the main config is checked; PropConfig is read only for rows flagged IsPropFormula.
      if (config == null)
        throw new Exception(string.Format("{0}", LanguageHelper.GetString("FormulaRangeConfigurationEmptyOrNotFind")));
      this.MainConfig = config;
      this.PropConfig = propConfig;
      // Normalization comes first, because the PartPropAssignDic( filter below works on the split
      // and converted rows.
      this.Formulas = this.DealFormulas(FormulaList);
      this.propFoumlas = this.Formulas.Where(o => o.PropertyName.StartsWith("PartPropAssignDic(")).ToList();
      // propFoumlas is a separate list built by ToList, so removing from Formulas while walking it
      // is allowed.
      this.propFoumlas.ForEach(o => this.Formulas.Remove(o));
      this.InputParamType = 1;
      this.CheckReferenceParamList = new List<VBVariable>();
    }

    /// <summary>
    /// Remark rows are dropped and each other row is expanded by DealFormularEntity. A row with a
    /// direct value has only that value rewritten; only rows without one have each condition result
    /// rewritten the same way. Null input gives an empty list.
    /// </summary>
    private List<FormulaEntity> DealFormulas(List<FormulaEntity> formulas)
    {
      List<FormulaEntity> formulaEntityList = new List<FormulaEntity>();
      // This list only serves as the empty result for null input.
      if (formulas == null)
        return formulaEntityList;
      List<FormulaEntity> collection = new List<FormulaEntity>();
      foreach (FormulaEntity entity in formulas)
      {
        if (!IsRemark(entity))
        {
          List<FormulaEntity> dealtEntities = DealFormularEntity(entity);
          foreach (FormulaEntity dealtEntity in dealtEntities)
          {
            if (!string.IsNullOrEmpty(dealtEntity.FormulaDetailLinkupValue))
            {
              XElement xElement = IsEquation(dealtEntity.FormulaDetailLinkupValue);
              if (xElement != null)
              {
                // MathMLToCSharp
                MathMLToCSharp.Entities.Math math = MathMLToCSharp.Parser.Parse(xElement);
                // Visiting the parsed MathML tree writes expression text into the builder, which
                // then replaces the markup as the row's value.
                StringBuilder builder = new StringBuilder();
                ((MathMLToCSharp.Entities.IBuildable)math).Visit(builder,new BuildContext());
                dealtEntity.FormulaDetailLinkupValue = builder.ToString();
              }
              else if (dealtEntity.PropertyName != null && dealtEntity.PropertyName.StartsWith("#") && (dealtEntity.FormulaDetailLinkupValue != null && dealtEntity.FormulaDetailLinkupValue.ToLower().StartsWith("getvaluesfromgl(")))
                dealtEntity.FormulaDetailLinkupValue = FillGetValuesFromGLMethod(dealtEntity.FormulaDetailLinkupValue, dealtEntity.PropertyName);
            }
            else if (dealtEntity.Condition != null)
            {
              // Every result of every condition row is checked, while the #-name test still uses
              // the row's own property name.
              foreach (ConditionResult conditionResult in dealtEntity.Condition)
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
                    else if (dealtEntity.PropertyName != null && dealtEntity.PropertyName.StartsWith("#") && (result.Value != null && result.Value.ToLower().StartsWith("getvaluesfromgl(")))
                      result.Value = FillGetValuesFromGLMethod(result.Value, dealtEntity.PropertyName);
                  }
                }
              }
            }
          }
          // Rows are appended whether changed or not, so input order is kept.
          collection.AddRange(dealtEntities);
        }
      }
      return collection;
    }

    /// <summary>
    /// 填充GetValuesFromGL方法的实参.如果没有指定成果中的合并上下限,则和原定义名相同
    /// </summary>
    private string FillGetValuesFromGLMethod(string methodStr, string propertyName)
    {
      // The prefix is cut by length, so a lowercase call works too. Example:
      // GetValuesFromGL("T1","a,b") trims to T1","a,b and splits on quotes into T1, a lone comma
      // and a,b; the next line drops the comma.
      string[] strArray = methodStr.Substring("GetValuesFromGL(".Length).Trim(new char[] { '(', ')', '\"' }).Split(new char[] { '\"' });
      propertyName = propertyName.TrimStart(new char[] { '#' });
      string[] nameStrs = propertyName.Split(new char[] { ',' });
      strArray = strArray.Where(o => o.Trim() != ",").ToArray();
      // With only the table argument, result names default to the property names, e.g. "#x,y"
      // gives x,y here and x<x,y<y below.
      if (strArray.Length == 1)
        strArray = new string[] { strArray[0], propertyName };
      // A second argument that already holds '<' is taken as filled in and left as is.
      if (strArray.Length > 1 && !strArray[1].Contains<char>('<'))
      {
        string[] resultNameStrs = strArray[1].Split(new char[] { ',' });
        int givenCount = resultNameStrs.Length;
        // Example: property "#x,y" with given "a,b" gives x<a,y<b, while given "a" alone gives
        // x<a,y<y. Given names beyond the property count stay unprefixed.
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
      // Only the first three arguments survive, each re-quoted.
      return string.Format("GetValuesFromGL(\"{0}\",\"{1}\"{2})", strArray[0], strArray[1], (strArray.Length > 2 ? string.Format(",\"{0}\"", strArray[2]) : string.Empty));
    }

    /// <summary>
    /// Returns the parsed element only for text starting with '&lt;' whose root local name is math
    /// in any case; other text, and markup that fails to parse, gives null.
    /// </summary>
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

    /// <summary>
    /// True for rows with no property name, a name starting with "//", or an ID value that
    /// SystemKey.IsRemark accepts. The ID column is the first one flagged IsIDColumn == 1 in the
    /// row's config; with no such column the row is not a remark.
    /// </summary>
    private bool IsRemark(FormulaEntity entity)
    {
      bool isRemark = false;
      if (entity != null && (entity.PropertyName != null && entity.PropertyName.StartsWith("//") || string.IsNullOrEmpty(entity.PropertyName)))
        return true;
      EpdRangeInfoDto rangeConfig;
      if (entity.IsPropFormula)
          rangeConfig = this.PropConfig;
        else
          rangeConfig = this.MainConfig;
      EpdColumnConfigDto idColumn = rangeConfig.ColumnInfoList.FirstOrDefault(p => p.IsIDColumn == 1);
      if (idColumn == null)
          return isRemark;
      string idColumnName = idColumn.Name;
      string remark = string.Empty;
      if (idColumn.IsCorrespondMember == 1)
      {
        // The value is cast to string, so the named FormulaEntity member must be a string
        // property.
        PropertyInfo property = typeof (FormulaEntity).GetProperty(idColumnName);
        if (property != null)
          remark = (string) property.GetValue(entity, null);
      }
      else
        entity.Data.TryGetValue(idColumnName, out remark);
      if (SystemKey.IsRemark(remark))
        isRemark = true;
      return isRemark;
    }

    /// <summary>
    /// A name with several comma-separated parts becomes one row per part; any other name keeps the
    /// single row.
    /// </summary>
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

    /// <summary>
    /// Returns the same entity, not a copy. With no direct value, the first result column in
    /// ResultColumnNameList order whose Data value is non-empty supplies it; if none does, the
    /// value stays empty and Compile relies on the row's conditions.
    /// </summary>
    private List<FormulaEntity> AssignmentForFormuladetail(FormulaEntity entity)
    {
      List<FormulaEntity> list = new List<FormulaEntity>();
      EpdRangeInfoDto rangeConfig;
      if (entity.IsPropFormula)
          rangeConfig = this.PropConfig;
        else
          rangeConfig = this.MainConfig;
      if (string.IsNullOrEmpty(entity.FormulaDetailLinkupValue))
      {
        foreach (string key in this.GetResultColumns(rangeConfig.RangeCondition.ResultColumnNameList))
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

    /// <summary>
    /// Pairs paras[i] with the i-th result column and stops at the shorter list: names "A,B" over
    /// columns "R1,R2,R3" give A from R1 and B from R2. New rows carry only the name and the value
    /// or conditions.
    /// </summary>
    public List<FormulaEntity> SplitMulitParaEntitys(FormulaEntity srcEntity, string[] paras)
    {
      List<FormulaEntity> list = new List<FormulaEntity>();
      EpdRangeInfoDto rangeConfig;
      if (srcEntity.IsPropFormula)
          rangeConfig = this.PropConfig;
        else
          rangeConfig = this.MainConfig;
      string[] resultColumns = this.GetResultColumns(rangeConfig.RangeCondition.ResultColumnNameList);
      for (int index = 0; index < paras.Length && index < resultColumns.Length; ++index)
      {
        FormulaEntity newEntity = new FormulaEntity();
        newEntity.PropertyName = paras[index];
        if (srcEntity.Condition != null && srcEntity.Condition.Count > 0)
        {
          newEntity.Condition = new List<ConditionResult>();
          int index2 = index;
          foreach (ConditionResult srcConditionResult in srcEntity.Condition)
          {
            ConditionResult newConditionResult = new ConditionResult();
            // The condition list is shared with the source row, not copied.
            newConditionResult.Conditions = srcConditionResult.Conditions;
            // Result keys match the column after trimming, ignoring case.
            string formulaValue = srcConditionResult.Results.SingleOrDefault(p => p.Key != null && p.Key.Trim().ToUpper() == resultColumns[index2].Trim().ToUpper()).Value;
            CustomKeyValuePair customKeyValuePair = new CustomKeyValuePair(CompileForFormula.FormulaValueConstStr, formulaValue);
            newConditionResult.Results.Add(customKeyValuePair);
            newEntity.Condition.Add(newConditionResult);
          }
        }
        else
        {
          string str;
          if (srcEntity.Data.TryGetValue(resultColumns[index], out str))
            newEntity.FormulaDetailLinkupValue = str;
        }
        list.Add(newEntity);
      }
      return list;
    }

    /// <summary>
    /// Example: " A,B," trims to "A,B" and splits into A and B, returning true. "#A,B" returns
    /// false with the whole name as the only entry, so #-named rows are never split. Blank names
    /// give false and null.
    /// </summary>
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

    /// <summary>
    /// Only outer commas and spaces are removed, so inner spaces stay: "R1, R2" gives R1 and " R2".
    /// </summary>
    public string[] GetResultColumns(string resultColumnNameList)
    {
      resultColumnNameList = resultColumnNameList.Trim(new char[2]
      {
        ',',
        ' '
      });
      return resultColumnNameList.Split(new char[1] { ',' });
    }

    /// <summary>
    /// Returns true at once, without calling the base, when both lists are empty; otherwise builds
    /// the Formula sub and the assign functions, then hands off to the base Compile.
    /// </summary>
    public override bool Compile(VBClass vbClassEntity)
    {
      if ((this.Formulas == null || this.Formulas.Count <= 0) && (this.propFoumlas == null || this.propFoumlas.Count <= 0))
        return true;
      if (this.FunctionList == null)
        this.FunctionList = new List<VBFunction>();
      List<VBFunction> assignFunctions = new List<VBFunction>();
      // One condition compiler and one result builder serve every row, so PropertyName or
      // VariableResult set for one row stays until a later row overwrites it.
      ComplieConditionResultList conditionResultList = new ComplieConditionResultList();
      conditionResultList.ClassObject = vbClassEntity;
      VBFunction formulaFunction = new VBFunction("Formula");
      formulaFunction.IsPublic = true;
      formulaFunction.IsSub = true;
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
        // Bumped before the name checks, so #LOOP rows also consume a number.
        ++CompileForFormula.loopIndex;
        if (string.IsNullOrWhiteSpace(formula.PropertyName))
          throw new Exception(LanguageHelper.GetString("CompileForPublic_FormulaRangeVariableNameColumnCanNotBeEmpty"));
        string doWhileName = "";
        // The row is renamed DoWhile_N and gets a Yes/No internal variable of that name.
        // Processing then falls through, so its value or conditions compile into an assign
        // function like any row, and the Do While header is emitted further down.
        if (formula.PropertyName.ToUpper() == "#DO WHILE")
        {
          doWhileName = "DoWhile_" + CompileForFormula.loopIndex;
          formula.PropertyName = doWhileName;
          InternalParameterEntity entity = new InternalParameterEntity()
          {
            PropertyName = doWhileName,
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
          // Closes the Do opened by an earlier #DO WHILE row, then raises an "End Loop!" runtime
          // event.
          formulaFunction.AddStatement(new VBStatementConst("Loop"));
          formulaFunction.AddStatement(new VBStatementConst(string.Format("TriggerRuntimeErrorEvent(New Jalnovik.EDS.ExcelAddIn.FunctionLibrary.FunctionErrorEventArgs(\"End Loop!\"))")));
          genFormulaFuncBodyFlag = true;
          continue;
        }
        else if (formula.PropertyName != null && formula.PropertyName.StartsWith("#") && formula.FormulaDetailLinkupValue != null && formula.FormulaDetailLinkupValue.ToLower().StartsWith("getvaluesfromgl("))
        {
          // GetValuesFromGL calls, already filled in by DealFormulas, go into the sub as a plain
          // statement with no assign function.
          formulaFunction.AddStatement(new VBStatementConst(formula.FormulaDetailLinkupValue));
          genFormulaFuncBodyFlag = true;
          continue;
        }
        // Example: row "Len" at count 7 gives AssignLen_7, and "#x,y" at 7 gives Assignx_y_7.
        string assignFunctionName = "Assign" + formula.PropertyName + "_" + CompileForFormula.loopIndex;
        if (formula.PropertyName.StartsWith("#"))
          assignFunctionName = "Assign" + formula.PropertyName.TrimStart(new char[1]
          {
            '#'
          }).Replace(',', '_') + "_" + CompileForFormula.loopIndex;
        VBFunction assignFunction = new VBFunction(assignFunctionName);
        assignFunction.ReturnType = new BooleanType();
        List<VBVariable> conditionVariables = new List<VBVariable>();
        if (formula.PropertyName.StartsWith("#"))
          formulaCompileResult.PropertyName = formula.PropertyName;
        else
        {
          // Throws when the name is not declared in AllVariables; array variables are indexed by
          // "index".
          formulaCompileResult.VariableResult = this.FindVariableInAllVars(formula.PropertyName);
          if (formulaCompileResult.VariableResult is VBArrayVariable)
            (formulaCompileResult.VariableResult as VBArrayVariable).IndexerName = "index";
        }
        if (string.IsNullOrEmpty(formula.FormulaDetailLinkupValue))
        {
          // A row with neither a value nor conditions is an error.
          if (formula.Condition == null || formula.Condition.Count == 0)
            throw new Exception(string.Format(LanguageHelper.GetString("CompileForPublic_FormulaRangeVariableNotAssignmentValue"), formula.PropertyName));
          assignFunction = null;
          // Only the first condition row's keys define the condition variables, and #expression
          // keys are skipped.
          foreach (CustomKeyValuePair condition in formula.Condition[0].Conditions.Where(o => o.Key != null))
          {
            if (!(condition.Key.ToLower() == "#expression"))
            {
              VBVariable var = this.FindVariableInAllVars(condition.Key);
              conditionVariables.Add(var);
            }
          }
          conditionResultList.DataList = formula.Condition;
          conditionResultList.VariableList = conditionVariables;
          conditionResultList.FunctionNamePrefix = assignFunctionName;
          conditionResultList.ResultDealer = formulaCompileResult;
          formulaCompileResult.IsLoopValue = true;
          formulaCompileResult.IsSigleValue = false;
          bool noArrayCondition = false;
          // noArrayCondition holds when every key is null or names a non-array variable other than
          // #expression. The row compiles as 3D only for an array result with some #expression or
          // array key, or with no keys at all.
          if (conditionResultList.DataList.Count > 0 && conditionResultList.DataList[0].Conditions.Count > 0)
            noArrayCondition = conditionResultList.DataList[0].Conditions.ToList().TrueForAll(o => o.Key == null || o.Key.ToLower() != "#expression" && !conditionResultList.FindVariable(o.Key).Type.IsArray);
          conditionResultList.IsFormula3D = formulaCompileResult.VariableResult is VBArrayVariable && !noArrayCondition;
          // The condition compiler creates the assign function itself; it is fetched below from
          // ResultDealer.CreatedFunction and is not put in assignFunctions.
          conditionResultList.Compile();
        }
        else if (SystemKey.Is_(formula.FormulaDetailLinkupValue))
          assignFunction.Body.AddStatement(new VBReturnStatement("False"));
        else
        {
          // Values marked by SystemKey.Is_ get an assign function that just returns False; any
          // other value compiles as a single-value assignment.
          formulaCompileResult.IsSigleValue = true;
          formulaCompileResult.GenAssignCode(assignFunction.Body, formula.FormulaDetailLinkupValue, true);
        }
        if (assignFunction != null)
          assignFunctions.Add(assignFunction);
        if (assignFunction == null)
          assignFunction = conditionResultList.ResultDealer.CreatedFunction;
        VBStatementAnnotation statementAnnotation = new VBStatementAnnotation(new GenAnnotationInfoForEntity("Formula", formula).GenAnnotation());
        assignFunction.Annotation = statementAnnotation;
        // #-named rows are called without storing the result.
        if (formula.PropertyName.StartsWith("#"))
        {
          formulaFunction.Body.AddStatement(new VBStatementConst(assignFunction.GenCallString(new List<string>())));
          genFormulaFuncBodyFlag = true;
        }
        else
        {
          VBVariable varInAllVars = this.FindVariableInAllVars(formula.PropertyName);
          // Emits the Do While header. The assign function runs first, then DoWhile_N is tested; a
          // per-loop counter counts passes, the first pass raises an "Enter" event, and passing
          // SystemOption.MaxDoWhileCount raises an error and exits. Later rows land inside the
          // loop until a #LOOP row.
          if (!string.IsNullOrEmpty(doWhileName))
          {
            string loopLevelName = "tempLevel" + CompileForFormula.loopIndex;
            formulaFunction.AddStatement(new VBStatementConst(string.Format("Dim {0} As Int32", loopLevelName)));
            formulaFunction.AddStatement(new VBStatementConst(string.Format("Do While ({1}() AndAlso {0})", doWhileName, assignFunctionName)));
            formulaFunction.AddStatement(new VBStatementConst(string.Format("{0} = {0} + 1", loopLevelName)));
            formulaFunction.AddStatement(new VBStatementConst(string.Format("If ({0} < 2) Then", loopLevelName)));
            formulaFunction.AddStatement(new VBStatementConst(string.Format("TriggerRuntimeErrorEvent(New Jalnovik.EDS.ExcelAddIn.FunctionLibrary.FunctionErrorEventArgs(\"Enter {0} Loop!\"))", doWhileName)));
            formulaFunction.AddStatement(new VBStatementConst("End If"));
            formulaFunction.AddStatement(new VBStatementConst(string.Format("If ({0} > " + Jalnovik.EDS.ExcelAddIn.Commons.Config.SystemOption.MaxDoWhileCount + ") Then", loopLevelName)));
            formulaFunction.AddStatement(new VBStatementConst(string.Format("TriggerRuntimeErrorEvent(New Jalnovik.EDS.ExcelAddIn.FunctionLibrary.FunctionErrorEventArgs(\"{0} LoopLevel > " + Jalnovik.EDS.ExcelAddIn.Commons.Config.SystemOption.MaxDoWhileCount + "!\"))", doWhileName)));
            formulaFunction.AddStatement(new VBStatementConst("Exit Do"));
            formulaFunction.AddStatement(new VBStatementConst("End If"));
          }
          else if (this.InputParamType == 2 && !varInAllVars.AllowReCalculate)
          {
            // Under InputParamType 2, a variable that may not be recalculated is assigned only
            // inside If IsNotInputParameter("name"), keeping values supplied as input.
            VBIf vbIf = new VBIf();
            vbIf.LogicExpression = new VBLogicTextFactor(this.AddFuncStatement(vbIf, varInAllVars, assignFunction.GenCallString(new List<string>())));
            formulaFunction.AddStatement(vbIf);
          }
          else
            this.AddFuncStatement(formulaFunction.Body, varInAllVars, assignFunction.GenCallString(new List<string>()));
          genFormulaFuncBodyFlag = true;
        }
      }
      // The sub is kept when any row produced statements or set-aside rows exist; otherwise
      // nothing is added and CreateFormulaFunc is untouched.
      if (genFormulaFuncBodyFlag || this.propFoumlas != null && this.propFoumlas.Count > 0)
      {
        this.FunctionList.Add(formulaFunction);
        this.CreateFormulaFunc = formulaFunction;
        if (assignFunctions.Count > 0)
          this.FunctionList.AddRange(assignFunctions);
        // Set-aside rows go last. Rows flagged IsPropFormula read the parameter named by their
        // value through GetParameterValueStr, after a SetStandard statement guarded by
        // Not(Me.__<value>isset). Other rows assign their value text as is.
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
            formulaFunction.Body.AddStatement(vbIf);
            formulaFunction.Body.Statements.Add(new VBStatementConst(formulaEntity.PropertyName + "=" + codeUnit));
          }
          else
            formulaFunction.Body.AddStatement(new VBStatementConst(formulaEntity.PropertyName + "=" + formulaEntity.FormulaDetailLinkupValue));
        }
      }
      return base.Compile(vbClassEntity);
    }

    /// <summary>
    /// Writes the call into the block, or its assignment to the assign-flag property when
    /// IsGenAssignFlag is set. Returns the IsNotInputParameter test for the variable's name, for
    /// use as an If condition.
    /// </summary>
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

    /// <summary>
    /// Matches trimmed names ignoring case and returns the first; throws when AllVariables is null
    /// or holds no match.
    /// </summary>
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
