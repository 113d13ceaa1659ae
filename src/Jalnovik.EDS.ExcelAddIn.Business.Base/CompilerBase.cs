/*
 * Abstract base for compilers that turn parsed spreadsheet data into a generated VB class, built
 * as VBFunction and statement objects added to ClassObject. Initialize reads the input and
 * internal parameter lists from the data object by reflection and compiles them into variables. It
 * then emits an Initialize sub that assigns defaults, merges all variables into AllVariables, and
 * publishes the lists to the CompileContext singleton. The formula, XY table, script, limitation,
 * BOM range, CAD and output-property helpers all read AllVariables or RangeConfigList and add
 * functions to ClassObject, so they belong after Initialize. ClassObject must already hold a
 * VBClass when any of them runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Velririx.EDS.EPD.File.Data;
using Velririx.EDS.ExcelAddIn.LanguagePackage;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// Callers set DbPropertyList, RangeConfigList, CANo and FileType before compiling. The
    /// protected Compile properties hold state that Initialize builds and that the generator
    /// helpers below share.
    /// </summary>
    public abstract class CompilerBase
    {
        /// <summary>
        /// 编译
        /// </summary>
        /// <returns>返回编译之后的字符串</returns>
        public abstract string Compile();

        public bool IsBlock { get; set; }

        /// <summary>
        /// 属性列表
        /// </summary>
        public List<EpdDbPropertyDto> DbPropertyList { get; set; }

        /// <summary>
        /// 范围信息
        /// </summary>
        public List<EpdRangeInfoDto> RangeConfigList { get; set; }

        /// <summary>
        /// 工程权限的代码
        /// </summary>
        public string CANo { get; set; }

        /// <summary>
        /// 文件类型
        /// </summary>
        public FileTypeFlag FileType { get; set; }

        #region Compile Prorperty

        /// <summary>
        /// 所有的属性列表
        /// </summary>
        protected List<VBVariable> AllVariables { get; set; }

        /// <summary>
        /// 输入的属性列表
        /// </summary>
        protected List<VBVariable> InputVariables { get; set; }

        /// <summary>
        /// 公式参数属性列表
        /// </summary>
        protected List<VBVariable> InternalVariables { get; set; }

        /// <summary>
        /// 系统变量
        /// </summary>
        protected List<VBVariable> SystemVariables { get; set; }

        /// <summary>
        /// 输入参数列表
        /// </summary>
        protected List<InputParameterEntity> InputParameters { get; set; }

        /// <summary>
        /// 内部参数列表
        /// </summary>
        protected List<InternalParameterEntity> InternalParameters { get; set; }

        /// <summary>
        /// 参数类型，1：普通，2：BOM
        /// </summary>
        protected int InputParamType { get; set; }

        /// <summary>
        /// 编译后的类结构
        /// </summary>
        protected VBClass ClassObject { get; set; }

        #endregion

        /// <summary>
        /// Adds output-parameter statements to item's function body for every compile attribute of
        /// T under the range's name that has a non-empty BomMemberName. Only the first element of
        /// findedList is read, so the list must hold at least one row. A value that is not a string
        /// becomes null through the as cast and is skipped, as is an empty one. A name produces a
        /// statement only if some internal parameter has that PropertyName.
        /// </summary>
        protected void CompilePropParamCheck<T>(EpdRangeInfoDto rangeInfo, List<T> findedList, KeyValuePair<string, VBFunction> item)
        {
            var compileAttributes = AttributeFinder.CollectCompileInfo(typeof(T), rangeInfo.RangeFullInfo.Name).Where(p => p.BomMemberName != "").ToList();
            foreach (var compileAttribute in compileAttributes)
            {
                // Indexing element 0 throws on an empty list. Values from any later rows are
                // ignored.
                string temp = compileAttribute.FetchValue(findedList[0]) as string;
                if (!string.IsNullOrEmpty(temp))
                {
                    // A Dictionary-typed value holds several names separated by commas, and each
                    // piece is checked on its own. For example, "A,B" yields two lookups, one for
                    // A and one for B. Any other type is treated as a single name.
                    if (compileAttribute.DataType == PropDataType.Dictionary)
                    {
                        var temps = temp.Split(',');
                        foreach (var t in temps)
                        {
                            string varName = t;
                            // When the shared RegexMethod pattern matches a piece, capture group 1
                            // replaces the piece as the variable name. Otherwise the piece is used
                            // exactly as split, with no trimming.
                            Match match = OutputParamListGenerator.RegexMethod.Match(varName);
                            if (match.Success)
                            {
                                varName = match.Groups[1].Value;
                            }
                            if (InternalParameters.Any(p => p.PropertyName == varName))
                            {
                                // FirstOrDefault yields null when no compiled internal variable
                                // has this name. That null is passed on to the helper unchanged.
                                VBVariable getPropVariable = InternalVariables.FirstOrDefault(p => p.Name == varName);
                                item.Value.Body.Statements.Add(BomAssignmentHelper.GenColorStyleAndOutputParamList(new VBBom(), getPropVariable));
                            }
                        }
                    }
                    else
                    {

                        if (InternalParameters.Any(p => p.PropertyName == temp))
                        {
                            // Same lookup as in the dictionary branch, but using the whole value
                            // as the name.
                            VBVariable getPropVariable = InternalVariables.FirstOrDefault(p => p.Name == temp);
                            item.Value.Body.Statements.Add(BomAssignmentHelper.GenColorStyleAndOutputParamList(new VBBom(), getPropVariable));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the first range whose trimmed name equals the trimmed argument. It returns null
        /// when RangeConfigList is null or nothing matches. A null rangeName throws once the list
        /// is non-empty. The method is virtual so derived compilers can change how ranges are
        /// resolved.
        /// </summary>
        protected virtual EpdRangeInfoDto GetRangeConfigByName(string rangeName)
        {
            if (RangeConfigList == null) return null;
            return RangeConfigList.FirstOrDefault(p => p.RangeFullInfo.Name.Trim() == rangeName.Trim());
        }

        /// <summary>
        /// 生成图号
        /// </summary>
        /// <param name="partNumberList"></param>
        /// <param name="partInfoFun"></param>
        public void GenDrawingNumber(List<string> partNumberList, VBFunction partInfoFun)
        {
            // Builds a single If/ElseIf chain that assigns BomItem.DrawingNumber by part number.
            // isFirst stays true until the first part that has a drawing, which then becomes the
            // If condition. Every later part with a drawing becomes an ElseIf, and parts without
            // one are skipped. For parts [P1, P2, P1, P3] with drawings only for P2 and P3, the
            // result is If PartNumber = "P2" … ElseIf PartNumber = "P3".
            bool isFirst = true;
            VBIf ifStmt = new VBIf();
            // Removing duplicates keeps the same part number from producing two identical
            // branches.
            partNumberList = partNumberList.Distinct().ToList();
            var drawingDic = BusinessCache.GetPartDrawingDic(partNumberList);
            foreach (var partNumber in partNumberList)
            {
                if (isFirst)
                {
                    if (drawingDic.Keys.Contains(partNumber))
                    {
                        ifStmt.LogicExpression = new VBLogicTextFactor(string.Format("BomItem.PartNumber = \"{0}\"", partNumber));
                        ifStmt.Statements.Add(new VBStatementConst(string.Format("BomItem.DrawingNumber = \"{0}\"", drawingDic[partNumber])));
                        isFirst = false;
                    }
                }
                else
                {
                    // A fresh ElseIf is built on every pass, but it is attached only when the part
                    // has a drawing.
                    VBElseIf elseIfStmt = new VBElseIf();
                    if (drawingDic.Keys.Contains(partNumber))
                    {
                        elseIfStmt.LogicExpression = new VBLogicTextFactor(string.Format("BomItem.PartNumber = \"{0}\"", partNumber));
                        elseIfStmt.Statements.Add(new VBStatementConst(string.Format("BomItem.DrawingNumber = \"{0}\"", drawingDic[partNumber])));
                        ifStmt.AddElseIf(elseIfStmt);
                    }
                }
            }
            // Reached only when at least one branch exists. These lines are added before the
            // chain, so PartNumber is rebuilt before it is compared. Trailing underscores are
            // trimmed from PartNumber, leading underscores from PN, and the two are joined. For
            // example, "ABC_" and "_01" become "ABC01".
            if (!isFirst)
            {
                partInfoFun.AddStatement(new VBStatementConst("If(BomItem.PN <> Nothing)"));
                partInfoFun.AddStatement(new VBStatementConst("BomItem.PartNumber= BomItem.PartNumber.TrimEnd(CChar(\"_\"))+BomItem.PN.TrimStart(CChar(\"_\"))"));
                partInfoFun.AddStatement(new VBStatementConst("End If"));
            }
            // LogicExpression is set only with the first branch, so this matches !isFirst. When no
            // part has a drawing, nothing is added to partInfoFun.
            if (ifStmt.LogicExpression != null)
            {
                partInfoFun.AddStatement(ifStmt);
            }
        }

        /// <summary>
        /// 生成CAD标题栏表的数据
        /// </summary>
        /// <param name="cadInfos">CAD标题栏表的数据</param>
        protected void GenCADInfo(IDictionary<CADTitleInfo, IDictionary<string, CADCommandInfo>> cadInfos)
        {
            // A null dictionary skips generation entirely, so no SetCADInfo override is emitted.
            // An empty dictionary still emits an empty sub.
            if (cadInfos != null)
            {
                VBFunction func = new VBFunction("SetCADInfo");
                func.IsOverride = true;
                func.IsPublic = true;
                func.IsSub = true;
                foreach (KeyValuePair<CADTitleInfo, IDictionary<string, CADCommandInfo>> item in cadInfos)
                {
                    CADTitleInfo key = item.Key;
                    IDictionary<string, CADCommandInfo> cadcommandlist = item.Value;
                    string relevance;
                    string engineeringdrawing;
                    string expandeddrawing;
                    // A failure in any of the three getters leaves all three values null.
                    // Relevance and engineering drawing are then omitted, and ExpandedDrawing is
                    // emitted as False.
                    try
                    {
                        relevance = key.RelevanceModel;
                        engineeringdrawing = key.EngineeringDrawing;
                        expandeddrawing = key.ExpandedDrawing;
                    }
                    catch (System.Exception)
                    {
                        relevance = null;
                        engineeringdrawing = null;
                        expandeddrawing = null;
                    }
                    ClassType classType = new ClassType("Jalnovik.EDS.ExcelAddIn.Core.Data.CADCommands");
                    // Each local is named cadCommand_ plus the CadType, so local names stay
                    // distinct only while keys have distinct CadType values.
                    VBVariable variable = new VBVariable(string.Format("cadCommand_{0}", key.CadType), classType);
                    func.AddStatement(new VBLocalVariablaDeclare()
                    {
                        Data = variable,
                        InitialValue = classType.NewInstance()
                    });
                    func.AddStatement(new VBStatementConst(string.Format("CADCommandsList.Add({0})", variable.Name)));
                    func.AddStatement(new VBStatementConst(string.Format("{1}.CADType = \"{0}\"", key.CadType, variable.Name)));
                    if (relevance != null)
                    {
                        string relevanceValue = ValueDecorator.Instance().DecorateConditionValue(relevance, new StringDataType());
                        func.AddStatement(new VBStatementConst(string.Format("{1}.RelevanceModelEx = {0}", relevanceValue, variable.Name)));
                    }
                    // The C# bool is formatted as True or False, which are valid VB literals. The
                    // result is True only for "YES" in any letter case or for "是".
                    func.AddStatement(new VBStatementConst(string.Format("{1}.ExpandedDrawing = {0}", expandeddrawing != null && (expandeddrawing.ToUpper().Equals("YES") || expandeddrawing.Equals("是")), variable.Name)));
                    if(key.ReferenceConfiguration != null)
                    {
                        string referenceConfigurationValue = ValueDecorator.Instance().DecorateConditionValue(key.ReferenceConfiguration, new StringDataType());
                        func.AddStatement(new VBStatementConst(string.Format("{1}.ReferenceConfiguration = {0}", referenceConfigurationValue, variable.Name)));
                    }
                    if (engineeringdrawing != null)
                    {
                        string engineeringDrawingValue = ValueDecorator.Instance().DecorateConditionValue(engineeringdrawing, new StringDataType());
                        func.AddStatement(new VBStatementConst(string.Format("{1}.EngineeringDrawingEx = {0}", engineeringDrawingValue, variable.Name)));
                    }
                    string modelNameValue = ValueDecorator.Instance().DecorateConditionValue(key.ModelName, new StringDataType());
                    func.AddStatement(new VBStatementConst(string.Format("{1}.ModelName = {0}", modelNameValue, variable.Name)));

                    // The whole command dictionary is scanned for every title key, and only
                    // commands whose CadType equals the key's are emitted. The dictionary key is
                    // used as a member name on the local. For example, key "Tab1" gives
                    // cadCommand_X.Tab1.Add(New KeyValuePair(Of String, Object)("k", value)).
                    foreach (KeyValuePair<string, CADCommandInfo> commandItem in cadcommandlist)
                    {
                        string conditionName = commandItem.Key;//选项卡名称  
                        CADCommandInfo cadCommandInfo = commandItem.Value;
                        if (cadCommandInfo.CadType == key.CadType)
                        {
                            foreach (CustomKeyValuePair customKeyValue in cadCommandInfo.CommandCondition)
                            {
                                func.AddStatement(new VBStatementConst(string.Format("{0}.{1}.Add(New KeyValuePair(Of String, Object)(\"{2}\", {3}))", variable.Name, conditionName, customKeyValue.Key, ValueDecorator.Instance().DecorateConditionValue(customKeyValue.Value, new StringDataType()))));
                            }
                        }
                    }

                }
                this.ClassObject.AddFucntion(func);
            }
        }

        /// <summary>
        /// 生成CAD标题栏表的数据
        /// </summary>
        /// <param name="cadTitleInfo">CAD标题栏表的数据</param>
        protected void GenCADTitleInfo(CADTitleInfo cadTitleInfo)
        {
            // Unlike GenCADInfo, this function is always added to the class. A null cadTitleInfo
            // leaves SetCADTitleInfo as an empty override.
            VBFunction func = new VBFunction("SetCADTitleInfo");
            func.IsOverride = true;
            func.IsPublic = true;
            func.IsSub = true;
            if (cadTitleInfo != null)
            {
                string relevance;
                string engineeringdrawing;
                string expandeddrawing;
                // Getter failures are handled as in GenCADInfo: all three values fall back to
                // null.
                try
                {
                    relevance = cadTitleInfo.RelevanceModel;
                    engineeringdrawing = cadTitleInfo.EngineeringDrawing;
                    expandeddrawing = cadTitleInfo.ExpandedDrawing;
                }
                catch (System.Exception)
                {
                    relevance = null;
                    engineeringdrawing = null;
                    expandeddrawing = null;
                }

                // Here RelevanceModel is emitted as a True/False flag using the same YES/是 test.
                // GenCADInfo instead writes the decorated string to RelevanceModelEx.
                func.AddStatement(new VBStatementConst(string.Format("RelevanceModel = {0}", relevance != null && (relevance.ToUpper().Equals("YES") || relevance.Equals("是")))));
                func.AddStatement(new VBStatementConst(string.Format("ExpandedDrawing = {0}", expandeddrawing != null && (expandeddrawing.ToUpper().Equals("YES") || expandeddrawing.Equals("是")))));
                if (cadTitleInfo.ReferenceConfiguration != null)
                {
                    string referenceConfigurationValue = ValueDecorator.Instance().DecorateConditionValue(cadTitleInfo.ReferenceConfiguration, new StringDataType());
                    func.AddStatement(new VBStatementConst(string.Format("ReferenceConfiguration = {0}", referenceConfigurationValue)));
                }
                if (engineeringdrawing != null)
                {
                    string engineeringDrawingValue = ValueDecorator.Instance().DecorateConditionValue(engineeringdrawing, new StringDataType());
                    func.AddStatement(new VBStatementConst(string.Format("EngineeringDrawingEx = {0}", engineeringDrawingValue)));
                }

                string modelNameValue = ValueDecorator.Instance().DecorateConditionValue(cadTitleInfo.ModelName, new StringDataType());
                func.AddStatement(new VBStatementConst(string.Format("ModelName = {0}", modelNameValue)));
            }

            this.ClassObject.AddFucntion(func);
        }

        /// <summary>
        /// 生成输出配置页面隐藏参数信息函数
        /// </summary>
        /// <param name="funcationName">函数名称</param>
        /// <param name="tempList">范围信息</param>
        protected void GenOutputCADProertyFunction(string funcationName, CADCommandInfo tempList)
        {
            // Emits an override returning List(Of KeyValuePair(Of String, Object)) that holds one
            // entry per command condition, in order. When tempList is null, the generated function
            // returns an empty list.
            VBFunction func = new VBFunction(funcationName);
            func.IsOverride = true;
            func.IsPublic = true;
            func.ReturnType = new ClassType("List(Of KeyValuePair(Of String, Object))");
            func.Annotation = new VBStatementAnnotation(string.Format("此代码由系统属性信息生成,请查看系统属性!"));
            ClassObject.AddFucntion(func);
            VBLocalVariablaDeclare localDefine = new VBLocalVariablaDeclare();
            localDefine.Data = new VBVariable("list", func.ReturnType);
            localDefine.InitialValue = (localDefine.Data.Type as ClassType).NewInstance();
            func.AddStatement(localDefine);
            if (tempList != null)
            {
                foreach (var customKeyValue in tempList.CommandCondition)
                {
                    VBLocalVariablaDeclare name = new VBLocalVariablaDeclare();
                    // Local names come from the condition's key point. For example, KeyPoint (3,5)
                    // gives item3_5, so names are distinct only while key points are distinct.
                    string itemName = "item" + customKeyValue.KeyPoint.X + "_" + customKeyValue.KeyPoint.Y;
                    name.Data = new VBVariable(itemName, new ClassType("KeyValuePair(Of String, Object)"));
                    name.InitialValue = new ClassType("KeyValuePair(Of String, Object)").NewInstance(string.Format("\"{0}\", {1}", customKeyValue.Key, ValueDecorator.Instance().DecorateConditionValue(customKeyValue.Value, new StringDataType())));
                    func.AddStatement(name);
                    func.AddStatement(new VBStatementConst(string.Format("list.Add({0})", itemName)));
                }
            }
            func.AddStatement(new VBReturnStatement(localDefine.Data.Name));
        }

        /// <summary>
        /// 通过范围资料FineName查询
        /// </summary>
        /// <param name="rangeFindName">范围资料FindName名字</param>
        /// <returns></returns>
        protected EpdRangeInfoDto GetRangeConfigByFindName(string rangeFindName)
        {
            // Searches RangeConfigList first and then the document's original range
            // configurations. A hit from the fallback is appended to RangeConfigList, so later
            // lookups find it directly. Entries with a null FindName are skipped. When
            // RangeConfigList is null, the result is null and the fallback is not tried.
            if (RangeConfigList == null) return null;
            EpdRangeInfoDto result = RangeConfigList.FirstOrDefault(p => p.RangeFullInfo.FindName != null && p.RangeFullInfo.FindName.Trim() == rangeFindName.Trim());
            if (result == null)
            {
                result = FileData.Instance.OriginalDocumentConfigCollections.Values.FirstOrDefault(p => p.RangeFullInfo.FindName != null && p.RangeFullInfo.FindName.Trim() == rangeFindName.Trim());
                if (result != null)
                {
                    RangeConfigList.Add(result);
                }
            }
            return result;
        }

        /// <summary>
        /// 根据范围Name查询出依赖于它的范围
        /// </summary>
        /// <param name="rangeName"></param>
        /// <returns></returns>
        protected List<EpdRangeInfoDto> GetAssociateConfigableRange(string rangeName)
        {
            // Uses exact string equality with no trimming, unlike the lookups above, and keeps
            // only ranges whose IsFix is 0. RangeConfigList must be non-null here, because Where
            // throws on a null source.
            return RangeConfigList.Where(p => p.RangeFullInfo.AssociateRange == rangeName && p.RangeFullInfo.IsFix == 0).ToList();
        }

        /// <summary>
        /// 合并多个列表
        /// </summary>
        /// <typeparam name="T">列表的数据类型</typeparam>
        /// <param name="arr"></param>
        /// <returns></returns>
        protected List<T> MergePartialList<T>(params List<T>[] arr)
        {
            // Concatenates the lists in argument order and skips null ones. The result is always a
            // new list. For example, ([a,b], null, [c]) gives [a,b,c], and all-null input gives an
            // empty list.
            List<T> result = new List<T>();
            foreach (var temp in arr)
            {
                if (temp != null)
                {
                    result.AddRange(temp);
                }
            }
            return result;
        }

        /// <summary>
        /// Fills InputParameters and InternalParameters from the data object. Both steps must
        /// finish before the parameters are compiled in Initialize.
        /// </summary>
        protected virtual void InitialzieForParams(object excelData)
        {
            MergeInputParamEntity(excelData);
            MergeInternalParameterEntity(excelData);            
        }

        /// <summary>
        /// The order matters. Parameters are merged before they are compiled. CompileInitialize
        /// reads the variable lists that the two compile calls produce. AllVariables is merged only
        /// after all three lists exist, so CompileFormula, CompileXYTable, CompileScript and the
        /// range compilers must run after this method.
        /// </summary>
        protected virtual void Initialize(object excelData)
        {
            CompileContext.Instance().PropertyList = DbPropertyList;
            CompileContext.Instance().RangeList = RangeConfigList;
            InitialzieForParams(excelData);
            // Fixed at 2, the BOM kind according to the property's comment. The value is later
            // copied into the formula, XY table and parameter-operation compilers.
            InputParamType = 2;
            SystemVariables = SystemVariableList.GetSystemVariableList();
            this.CompileInputParas(this.InputParameters);
            this.CompileInternalParas(this.InternalParameters);
            this.CompileInitialize();

            AllVariables = this.MergePartialList(this.InputVariables, InternalVariables, SystemVariables);
            CompileContext.Instance().InputParamList = InputVariables;
            CompileContext.Instance().InternalParamList = InternalVariables;
            CompileContext.Instance().SystemVariable = SystemVariables;
        }

        /// <summary>
        /// Emits an Initialize override that assigns each variable's default. Input variables come
        /// first, then internal ones. A default that is empty or equal to NA is skipped; the NA
        /// test trims and ignores case.
        /// </summary>
        private void CompileInitialize()
        {
            VBFunction func = new VBFunction("Initialize");
            func.IsOverride = true;
            func.IsSub = true;
            
            if (InputVariables != null)
            {
                foreach (VBVariable variable in InputVariables)
                {
                    // The test trims the default, but the emitted text uses the untrimmed value.
                    // String types are quoted and other types are inserted raw. For example, a
                    // string Color with default Red gives Color = "Red", and a numeric array Len
                    // with default 5 gives Len = Fill3DParam(5, Me.CurArrayLength).
                    if (!string.IsNullOrEmpty(variable.Default) && variable.Default.Trim().ToUpper() != "NA")
                    {
                        if (!variable.Type.IsArray)
                        {
                            if (variable.Type is StringDataType)
                            {
                                func.AddStatement(new VBStatementConst(string.Format("{0} = \"{1}\"", variable.Name, variable.Default)));
                            }
                            else
                            {
                                func.AddStatement(new VBStatementConst(string.Format("{0} = {1}", variable.Name, variable.Default)));
                            }
                        }
                        else
                        {
                            if (variable.Type is StringDataType)
                            {
                                func.AddStatement(new VBStatementConst(string.Format("{0} = Fill3DParam(\"{1}\", Me.CurArrayLength)", variable.Name, variable.Default)));
                            }
                            else
                            {
                                func.AddStatement(new VBStatementConst(string.Format("{0} = Fill3DParam({1}, Me.CurArrayLength)", variable.Name, variable.Default)));
                            }
                        }
                    }
                }
            }
            // Applies the same default rules to internal variables. Their assignments follow the
            // input assignments in the generated sub.
            if (InternalVariables != null)
            {
                foreach (VBVariable variable in InternalVariables)
                {
                    if (!string.IsNullOrEmpty(variable.Default) && variable.Default.Trim().ToUpper() != "NA")
                    {
                        if (!variable.Type.IsArray)
                        {
                            if (variable.Type is StringDataType)
                            {
                                func.AddStatement(new VBStatementConst(string.Format("{0} = \"{1}\"", variable.Name, variable.Default)));
                            }
                            else
                            {
                                func.AddStatement(new VBStatementConst(string.Format("{0} = {1}", variable.Name, variable.Default)));
                            }
                        }
                        else
                        {
                            if (variable.Type is StringDataType)
                            {
                                func.AddStatement(new VBStatementConst(string.Format("{0} = Fill3DParam(\"{1}\", Me.CurArrayLength)", variable.Name, variable.Default)));
                            }
                            else
                            {
                                func.AddStatement(new VBStatementConst(string.Format("{0} = Fill3DParam({1}, Me.CurArrayLength)", variable.Name, variable.Default)));
                            }
                        }
                    }
                }
            }
            ClassObject.AddFucntion(func);
        }

        /// <summary>
        /// 合并内部参数列表
        /// </summary>
        /// <param name="excelData"></param>
        protected void MergeInternalParameterEntity(object excelData)
        {
            // Reads three lists by reflection and merges them in a fixed order: main, main branch,
            // then branch. GetPropValue throws if any of the three properties is missing, so
            // excelData must declare all of them. A property of another type becomes null through
            // the as cast and is skipped.
            List<InternalParameterEntity> internalParameterEntity = GetPropValue(excelData, "InternalParameters") as List<InternalParameterEntity>;
            List<InternalParameterEntity> internalParameterMainBranchEntity = GetPropValue(excelData, "InternalParametersMainBranch") as List<InternalParameterEntity>;
            List<InternalParameterEntity> internalParameterBranchEntity = GetPropValue(excelData, "InternalParametersBranch") as List<InternalParameterEntity>;
            InternalParameters = this.MergePartialList(internalParameterEntity, internalParameterMainBranchEntity, internalParameterBranchEntity);
        }
        /// <summary>
        /// 合并输入参数列表
        /// </summary>
        /// <param name="excelData"></param>
        protected void MergeInputParamEntity(object excelData)
        {
            // Follows the same pattern and rules as MergeInternalParameterEntity, but for input
            // parameters.
            List<InputParameterEntity> inputParameterEntity = GetPropValue(excelData, "InputParameters") as List<InputParameterEntity>;
            List<InputParameterEntity> inputParameterMainBranchEntity = GetPropValue(excelData, "InputParametersMainBranch") as List<InputParameterEntity>;
            List<InputParameterEntity> inputParameterBranchEntity = GetPropValue(excelData, "InputParametersBranch") as List<InputParameterEntity>;
            InputParameters = MergePartialList(inputParameterEntity, inputParameterMainBranchEntity, inputParameterBranchEntity);
        }

        /// <summary>
        /// 获取对象某属性的值
        /// </summary>
        /// <param name="obj">要获取值的对象</param>
        /// <param name="name">要获取值的属性名称</param>
        /// <returns>返回某属性的值</returns>
        protected object GetPropValue(object obj, string name)
        {
            // Looks up a public property by exact name on the object's runtime type. A missing
            // property raises an exception with a localized message that includes the name. A null
            // obj throws before the lookup.
            PropertyInfo property = obj.GetType().GetProperty(name);
            if (property != null)
            {
                return property.GetValue(obj, BindingFlags.GetProperty | BindingFlags.Public, null, null, null);
            }
            else
            {
                throw new System.Exception(string.Format(LanguageHelper.GetString("CompilerBase_GetPropValueNotFindPropertyValue"), name));
            }
        }

        /// <summary>
        /// The sub-compiler adds its members to ClassObject and exposes the compiled variables,
        /// which replace InputVariables.
        /// </summary>
        protected void CompileInputParas(List<InputParameterEntity> list)
        {
            CompileForInputParam compile = new CompileForInputParam(list);
            compile.Compile(this.ClassObject);
            this.InputVariables = compile.PropertyList;
        }

        /// <summary>
        /// Same as CompileInputParas, but the results replace InternalVariables.
        /// </summary>
        protected void CompileInternalParas(List<InternalParameterEntity> list)
        {
            CompileForInternalParam compile = new CompileForInternalParam(list);
            compile.Compile(this.ClassObject);
            this.InternalVariables = compile.PropertyList;
        }

        protected void GenSetInputParameterFunc()
        {
            CompileForParamOperate compile = new CompileForParamOperate(this.ClassObject);
            // A null InputVariables is replaced with an empty list, while InternalVariables is
            // passed through as is. The setter and getter functions are generated in that order.
            compile.InputVariableList = this.InputVariables == null ? new List<VBVariable>() : this.InputVariables;
            compile.InternalVariableList = this.InternalVariables;
            compile.InputParamsType = this.InputParamType;
            compile.GenSetInputParameterValue();
            compile.GenGetInputParams();
        }

        /// <summary>
        /// Both ranges are looked up, and either can be null. Unlike CompileXYTable, the formula
        /// compiler still runs when a range is missing. The returned function can be passed to
        /// GenComputInternalPara.
        /// </summary>
        protected VBFunction CompileFormula(List<FormulaEntity> list)
        {
            EpdRangeInfoDto formulaRangeInfo = GetRangeConfigByFindName("Formula");
            EpdRangeInfoDto propFormulaRangeInfo = GetRangeConfigByFindName("PropFormula");
            CompileForFormula compile = new CompileForFormula(list, formulaRangeInfo, propFormulaRangeInfo);
            compile.AllVariables = this.AllVariables;
            compile.InputParamType = this.InputParamType;
            compile.Compile(this.ClassObject);
            return compile.CreateFormulaFunc;
        }

        protected VBFunction CompileXYTable(List<XYTableEntity> list)
        {
            EpdRangeInfoDto rangeInfo = GetRangeConfigByFindName("XYTable");
            // Returns null when no XYTable range exists. GenComputInternalPara ignores null
            // entries, so the result can be passed on unchecked.
            if (rangeInfo == null) return null;
            CompileForXYTable compile = new CompileForXYTable(list, rangeInfo);
            compile.AllVariables = this.AllVariables;
            compile.InputParamType = this.InputParamType;
            compile.Compile(this.ClassObject);
            return compile.CreateFormulaFunc;
        }

        /// <summary>
        /// The script range may be null here too. It is passed to the compiler without a check.
        /// </summary>
        protected VBFunction CompileScript(List<ScriptEntity> list)
        {
            EpdRangeInfoDto rangeInfo = GetRangeConfigByFindName("Script");
            CompileForScript compile = new CompileForScript(list, rangeInfo);
            compile.AllVariables = this.AllVariables;
            compile.Compile(this.ClassObject);
            return compile.CreateScriptFunc;
        }

        protected void GenXYTableFunc(VBFunction subfun)
        {
        }

        protected void GenComputInternalPara(params VBFunction[] subfun)
        {
            // Emits a ComputeInternalParameter override that calls each non-null sub-function in
            // argument order. For example, (formula, null, xy) gives two calls: formula first,
            // then xy.
            VBFunction func = new VBFunction("ComputeInternalParameter");
            func.IsOverride = true;
            func.IsPublic = true;
            func.IsSub = true;
            if (subfun != null)
            {
                foreach (VBFunction callfun in subfun)
                {
                    if (callfun != null)
                    {
                        func.AddStatement(callfun.GenCallStatement());
                    }
                }
            }
            ClassObject.AddFucntion(func);
        }

        /// <summary>
        /// Behaves like the params overload, but takes a list. Both emit a function named
        /// ComputeInternalParameter.
        /// </summary>
        protected void GenComputInternalPara(List<VBFunction> subfuns)
        {
            VBFunction func = new VBFunction("ComputeInternalParameter");
            func.IsOverride = true;
            func.IsPublic = true;
            func.IsSub = true;
            if (subfuns != null)
            {
                foreach (VBFunction callfun in subfuns)
                {
                    if (callfun != null)
                    {
                        func.AddStatement(callfun.GenCallStatement());
                    }
                }
            }
            ClassObject.AddFucntion(func);
        }

        protected virtual void CompileLimitation(List<LimitationEntity> list)
        {
            // The limitation compiler resolves names against AllVariables, so this must run after
            // Initialize.
            new CompileForLimitation(list) { VariableList = this.AllVariables }.Compile(this.ClassObject);
        }

        protected void SaveAllParaList(VBFunction ownerFun)
        {
            VBFunction saveFun;
            // A call is added to ownerFun only when no SetParaValueShow function existed before.
            // When an existing one was removed, a fresh one replaces it and no second call is
            // added. In both cases the new function's body is filled by the generator below.
            if (!this.ClassObject.RemoveFunction("SetParaValueShow"))
            {
                saveFun = CreateSetParaValueShowFunction();
                ownerFun.AddStatement(saveFun.GenCallStatement());
            }
            else
            {
                saveFun = CreateSetParaValueShowFunction();
            }

            BomBaseAllParamListGenerator  compiler = new BomBaseAllParamListGenerator(this.InputVariables, this.InternalVariables, this.SystemVariables);
            compiler.Compile(saveFun);
        }

        private VBFunction CreateSetParaValueShowFunction()
        {
            // Creates the SetParaValueShow function and registers it on ClassObject. The caller
            // then adds statements to it.
            VBFunction saveFun = new VBFunction("SetParaValueShow");
            saveFun.IsPublic = true;
            saveFun.IsOverride = true;
            saveFun.IsSub = true;
            this.ClassObject.AddFucntion(saveFun);
            return saveFun;
        }

        protected void CompileDrawingInfo<T>(T drawing, string rangeName, VBFunction ownerFun)
        {
            // Compiles one drawing entity into statements on ownerFun, using a BOM item variable
            // and the given range name.
            CompileEntityBase<T> compiler = new CompileEntityBase<T>(rangeName) { BomVariable = new VBBomItem(), OwnerFunction = ownerFun };
            compiler.Compile(drawing);
        }

        protected void CompileBomAssociateRange(Dictionary<string, ConfigableEntity> list, VBFunction ownerFun)
        {
            // A null dictionary does nothing, and keys that match no range are skipped. A range
            // that has a RangeCondition gets conditional code generation. When that range's
            // FindName is PackageCondition, NoRet is set on the compiler. A range without a
            // condition is compiled directly against a BOM item variable.
            if (list == null) return;
            foreach (var item in list)
            {
                EpdRangeInfoDto rangeInfo = GetRangeConfigByName(item.Key);
                if (rangeInfo != null)
                {
                    if (rangeInfo.RangeCondition != null)
                    {
                        var compiler = new PartInformationEntityCodeGen<ConfigableEntity>(this.ClassObject, ownerFun, item.Key, this.AllVariables);
                        if(rangeInfo.RangeFullInfo.FindName == "PackageCondition")
                        {
                            compiler.NoRet = true;
                        }
                        compiler.Compile(item.Value);
                    }
                    else
                    {
                        CompileEntityBase<ConfigableEntity> compiler = new CompileEntityBase<ConfigableEntity>(item.Key) { BomVariable = new VBBomItem(), OwnerFunction = ownerFun };
                        compiler.Compile(item.Value);
                    }
                }
            }
        }

        protected void CompileFormulaAssociate(List<ConfigableEntity> dataList, EpdRangeInfoDto rangeConfig, VBFunction fun)
        {
            // A missing configuration or missing full info generates nothing. Otherwise every row
            // is compiled into fun, so dataList must be non-null.
            if (rangeConfig == null || rangeConfig.RangeFullInfo == null)
            {
                return;
            }

            string rangeFullName = rangeConfig.RangeFullInfo.Name;
            foreach (ConfigableEntity rowData in dataList)
            {
                if (rangeConfig.RangeCondition != null)
                {
                    CompileForBomTable<ConfigableEntity> compiler = new CompileForBomTable<ConfigableEntity>(rangeFullName);
                    compiler.BomVariable = new VBBom();
                    compiler.OwnerClass = this.ClassObject;
                    compiler.OwnerFunction = fun;
                    // Each row gets its own function name built from the range and its row span.
                    // For example, range Parts with X=3 and Y=7 gives SelectPartsr3to7.
                    compiler.FunctionName = "Select" + rangeFullName + "r" + rowData.RowRange.X + "to" + rowData.RowRange.Y;
                    XResultCompileResult<ConfigableEntity> resultCompiler = new XResultCompileResult<ConfigableEntity>(rangeFullName);
                    // The result compiler shares the table compiler's VBBom variable, so both
                    // write to the same BOM object.
                    resultCompiler.VBBomVariable = compiler.BomVariable;
                    compiler.ResultCompiler = resultCompiler;
                    compiler.VariableList = this.AllVariables;
                    compiler.Compile(rowData);
                }
                else
				{
                    // Rows of a range without a condition are compiled straight into fun. They use
                    // a VBBom variable rather than the VBBomItem used in CompileBomAssociateRange.
                    CompileEntityBase<ConfigableEntity> compiler = new CompileEntityBase<ConfigableEntity>(rangeConfig.RangeFullInfo.Name) { BomVariable = new VBBom(), OwnerFunction = fun };
                    compiler.Compile(rowData);
                }
            }
        }

        /// <summary>
        /// 输出DB参数信息列表
        /// </summary>
        protected void GenOutputProertyListFunction()
        {
            // Emits GetOutputPropertyList, which builds and returns a List(Of DbPropertyInfo). It
            // declares the list and an uninitialized item local for the statements that the
            // generators append. Only generators already queued in CompileContext when this runs
            // are emitted.
            VBFunction func = new VBFunction("GetOutputPropertyList");
            func.IsOverride = true;
            func.IsPublic = true;
            func.ReturnType = new ClassType("List(Of DbPropertyInfo)");
            func.Annotation = new VBStatementAnnotation(string.Format("此代码由系统属性信息生成,请查看系统属性!"));

            this.ClassObject.AddFucntion(func);

            VBVariable funcVar = new VBVariable("list", func.ReturnType);
            VBLocalVariablaDeclare localDefine = new VBLocalVariablaDeclare();
            localDefine.Data = funcVar;
            localDefine.InitialValue = ((ClassType)funcVar.Type).NewInstance();
            VBLocalVariablaDeclare itemDefine = new VBLocalVariablaDeclare();
            itemDefine.Data = new VBVariable("item", new ClassType("DbPropertyInfo"));
            func.AddStatement(localDefine);
            func.AddStatement(itemDefine);

            foreach (DbPropertyInfoGenerator item in CompileContext.Instance().DbPropertyInfoGeneratorList)
            {
                item.GenStmts(func.Body);
            }
            func.AddStatement(new VBReturnStatement(funcVar.Name));
            // Clearing the queue after emitting keeps the same generators from being emitted again
            // by a later call or compile run.
            CompileContext.Instance().DbPropertyInfoGeneratorList.Clear();
        }
    }
}
