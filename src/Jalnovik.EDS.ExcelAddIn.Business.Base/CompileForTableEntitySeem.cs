/*
 * Compiles one table entity of type T into generated VB subs that are added to ClassObject, and
 * appends a call to the entity's main sub to OwnerFunct. Compile reads the entity's TableType,
 * condition list, Batch, Loop and Code properties by reflection. It then takes one of two paths: a
 * fixed part with no conditions (CompileForNoCondition) or a condition table (CompileTable), which
 * may be nested inside a batch sub or a per-element loop sub. When Batch is set, new BOM items go
 * into TempBom and the main sub ends with a copy back to Bom; Loop also writes to TempBom and
 * copies back whenever it leads to CompileTable. The shared Result carries the part-info sub, the
 * current BOM and the condition outputs back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class CompileForTableEntitySeem<T>
    {
        /// <summary>
        /// GetFunctionName combines each prefix with the entity's row range, so the prefixes give
        /// distinct sub names for one entity.
        /// </summary>
        public const string TABLE_ENTITY_FUNNAME_PREFIX = "SelectPart";
        public const string LOOP3D_FUNNAME_PREFIX = "SelectPartLoop";
        public const string SELECT_PARTINFO_FUNNAME_PREFIX = "PartInfo";

        public const string SELECT_PARTINFO_FOR_BATCH = "SelectPartBatch";

        /// <summary>
        /// Holds Bom after construction. Compile switches it to TempBom when Batch or Loop is set,
        /// and every new-item statement and the add-item statement target whichever BOM it holds at
        /// that moment.
        /// </summary>
        protected VBBom _currentBom;
        /// <summary>
        /// There is one Result per compiler instance; Compile and the helpers fill it in place, and
        /// Compile returns this same object.
        /// </summary>
        protected Result _result;

        protected List<CompileAttribute> PropCompileInfo;
        public CompileForTableEntitySeem(string rangeName)
        {
            // Holds the attributes collected for T and the range name; GetCondition and
            // CompileConditionList use them to locate the condition property.
            PropCompileInfo = AttributeFinder.CollectCompileInfo(typeof(T), rangeName);
            BomItem = new VBBomItem();
            Bom = new VBBom();
            TempBom = VBBom.CreateTempBom();
            _currentBom = Bom;
            _result = new Result();
            ExcelRangeName = rangeName;
        }

        //---------ConditionResult相关的变量
        public List<VBVariable> VariableList { get; set; }

        /// <summary>
        /// The main, batch, loop and part-info subs are added to this class, so it must be set
        /// before Compile.
        /// </summary>
        public VBClass ClassObject{get;set;}
       
        /// <summary>
        /// Receives the call to the entity's main sub, so it must be set before Compile.
        /// </summary>
        public VBFunction OwnerFunct { get; set; }

        /// <summary>
        /// Used only when the entity has conditions; CompileTable configures it and compiles it.
        /// </summary>
        public CompileForTableComputeResult ResultValueParser { get; set; }

        /// <summary>
        /// A single VBBomItem used for every generated assignment of this entity; NewBomItemStmt
        /// emits its reassignment at the start of each item.
        /// </summary>
        protected VBBomItem BomItem { get; set; }
        protected VBBom Bom { get; set; }
        /// <summary>
        /// Created once per compiler. The Batch path, and the Loop path when it reaches
        /// CompileTable, route items here, and the main sub copies them back at the end.
        /// </summary>
        protected VBBom TempBom { get; set; }

        public VBBom CurrentBom { get { return _currentBom; } }

        protected List<ConditionResult> ConditionListData { get; set; }
        protected T TableEntity { get; set; }
        protected string Code { get; set; }
        protected string Batch { get; set; }
        protected string Loop3D { get; set; }
        protected string TableTypeText { get; set; }
        protected VBFunction TableEntityFunction { get; set; }
        protected string ExcelRangeName { get; set; }

        /// <summary>
        /// Matches names case-insensitively by upper-casing both sides, so "floors" finds a
        /// variable named "Floors". When nothing matches it throws, and it adds the entity's row
        /// range to the message when the entity is an EntityBase.
        /// </summary>
        private VBVariable FindVariable(string name)
        {
            var v = VariableList.FirstOrDefault((ppppp) =>
            { return ppppp.Name.ToUpper() == name.ToUpper(); }
                );
            if (v == null)
            {
                string message = string.Format(Velririx.EDS.ExcelAddIn.LanguagePackage.LanguageHelper.GetString("TableEntityCompile_ComplieVarsNotDefine"), name, ExcelRangeName);
                
                if (TableEntity is EntityBase)
                { 
                   var eb = TableEntity as EntityBase;
                   message = string.Format(Velririx.EDS.ExcelAddIn.LanguagePackage.LanguageHelper.GetString("TableEntityCompile_ComplieVarsNotDefineRowRange"), name, ExcelRangeName, eb.RowRange.X, eb.RowRange.Y);
                }

               throw new Exception(message);
            }
            return v;
        }

        /// <summary>
        /// The steps run in a fixed order. TableEntity must be set before any property is read, and
        /// the main sub must exist before the batch declaration and the NA checks are added to it.
        /// Exactly one of CompileForNoCondition and CompileTable runs.
        /// </summary>
        public Result Compile(T tableEntity)
        {
            TableEntity = tableEntity;
            GetTableTypeText();
            GetCondition();
            // Stays null unless Loop is set; in that case Get3dLoopFunc sets it to the loop sub's
            // parameter.
            VBVariable LoopIndexer = null;
            bool compiledWithoutCondition = false;
            GetBatch();
            CreateTableEntityFunction();
            GetLoop3D();
            // Becomes the batch sub or the loop sub when either is created, so CompileTable writes
            // the table code there instead of into the main sub.
            VBFunction CurrentFunWhichExcuteCode = TableEntityFunction;
            // With a batch, the batch expression is stored in a local and the main sub returns
            // early when that local is NA. From this point, items go to TempBom.
            if (!string.IsNullOrWhiteSpace(Batch))
            {
                VBLocalVariablaDeclare loopIndexer = new VBLocalVariablaDeclare();
                loopIndexer.Data = new VBVariable("__batch_temp_", new NullableNumberDataType());
                loopIndexer.InitialValue = Batch;
                TableEntityFunction.AddStatement(loopIndexer);
                GenIfBatchOr3DLoopIsNA(loopIndexer.Data.Name);
                _currentBom = TempBom;
            }

            // A fixed part is compiled when the table type is empty or the condition list is null
            // or empty, and Loop is also empty. A Loop with no conditions still goes through
            // CompileTable.
            if (string.IsNullOrWhiteSpace(TableTypeText) || ConditionListData == null || ConditionListData.Count < 1)
            {
                if (string.IsNullOrWhiteSpace(Loop3D))
                {
                    CompileForNoCondition();
                    compiledWithoutCondition = true;
                }
            }
            if (!compiledWithoutCondition)
            {
                // Loop takes precedence over Batch when choosing the sub that holds the table
                // code. With both set, the batch checks stay in the main sub and the table code
                // goes into the loop sub.
                if (!string.IsNullOrWhiteSpace(Loop3D))
                {
                    Get3dLoopFunc(ref LoopIndexer, ref CurrentFunWhichExcuteCode);
                }
                else if (!string.IsNullOrWhiteSpace(Batch))
                {
                    // For a batch, the condition code goes into its own sub, which the main sub
                    // calls after the batch NA check.
                    var batchFun = new VBFunction(GetFunctionName(SELECT_PARTINFO_FOR_BATCH));
                    batchFun.IsSub = true;
                    batchFun.Annotation = CurrentFunWhichExcuteCode.Annotation;
                    ClassObject.AddFucntion(batchFun);
                    TableEntityFunction.AddStatement(batchFun.GenCallStatement());
                    CurrentFunWhichExcuteCode = batchFun;
                }

                CompileTable(CurrentFunWhichExcuteCode, LoopIndexer);
            }

            if (!string.IsNullOrWhiteSpace(Loop3D))
            {
                TableEntityFunction.AddStatement(new VBStatementConst(VBFunctionLibrary.Settle3DLoop()));
                // loop3=true,结束处理时,复制TempBom数据到Bom,并初始化TempBom
            }

            // The copy back from TempBom uses the batch expression when Batch is set, and
            // otherwise the literal "1" when only Loop is set. With neither, items were written
            // straight to Bom and nothing is copied.
            if (!string.IsNullOrWhiteSpace(Batch))
            {
                TableEntityFunction.AddStatement(new VBStatementConst(VBFunctionLibrary.CopyTempBomToBom(Batch)));
            }
            else if (!string.IsNullOrWhiteSpace(Loop3D))
            {
                TableEntityFunction.AddStatement(new VBStatementConst(VBFunctionLibrary.CopyTempBomToBom("1")));
            }

            // Reports which BOM the items were added to, so that the caller adds later statements
            // to the same one.
            _result.CurrentBom = _currentBom;
            return _result;
        }

        /// <summary>
        /// Called with the main sub as currentFun. On return, currentFun is the new loop sub, so
        /// CompileTable writes the table code inside it, and loopIndexer is the "index" variable
        /// that the loop sub receives as a parameter.
        /// </summary>
        private void Get3dLoopFunc(ref VBVariable loopIndexer,ref VBFunction currentFun)
        {
            _currentBom = TempBom;
            GenIfBatchOr3DLoopIsNA(Loop3D);
            ComputeDoorTypeProperty(currentFun);
           
             // The loop variable is declared in the main sub and passed into the loop sub on each
             // iteration.
             loopIndexer=new VBVariable("index",new IntegerDataType());
            TableEntityFunction.AddStatement(new VBLocalVariablaDeclare() { Data = loopIndexer});
            var loop3dFun = new VBFunction();
            loop3dFun.Name = GetFunctionName(LOOP3D_FUNNAME_PREFIX);
            loop3dFun.IsSub = true;
            loop3dFun.AddParameter(new VBFunctionParam(loopIndexer));
            loop3dFun.Annotation = currentFun.Annotation;
            ClassObject.AddFucntion(loop3dFun);
            // The For template starts at 0. Replacing its loop factor makes it iterate over
            // "index", and its end is the array length minus 1, so a length of 3 gives index 0 to
            // 2.
            VBFor loop = VBFor.GetFor_i_0();
            TableEntityFunction.AddStatement(loop);
            loop.LoopFactor = loopIndexer;
            // Throws when the Loop name refers to a variable that is not an array; FindVariable
            // has already thrown if no variable with that name exists.
            var arrayV   = FindVariable(Loop3D) as VBArrayVariable;
            if (arrayV == null)
            {
                throw new Exception(string.Format(Velririx.EDS.ExcelAddIn.LanguagePackage.LanguageHelper.GetString("TableEntityCompile_LoopVarNotArray"), Loop3D, ExcelRangeName));
            }
            // Set before GetFullName is called for the NA test below.
            arrayV.IndexerName = loopIndexer.Name;
            loop.LoopEndValue = VBCodeGenMisc.BinaryExp(arrayV.Length, "-", "1");
            VBIf ifNotNa = new VBIf();
            // Elements equal to NA are skipped, so the loop sub is called only for the other
            // elements.
            ifNotNa.LogicExpression = new VBLogicTextFactor(VBCodeGenMisc.NotEqualNA(arrayV.GetFullName(true)));
            ifNotNa.AddStatement(loop3dFun.GenCallStatement(loopIndexer.Name));
            loop.AddStatement(ifNotNa);
            currentFun = loop3dFun;
        }

        /// <summary>
        /// Emits, inside the loop sub, the floor number as index plus one and a position flag. For
        /// an array of length 3, index 0 gives floor 1 and bottom, index 1 gives floor 2 and
        /// middle, and index 2 gives floor 3 and top. With length 1 the first branch wins, so the
        /// only element is marked bottom.
        /// </summary>
        private void GenCurrentFloorAssignmentStmts( VBFunction currentFun,VBVariable loopIndexer )
        {
            if (string.IsNullOrWhiteSpace(Loop3D)) return;
            VBStatementConst floorIdAssi = new VBStatementConst();
            floorIdAssi.ConstStmt = VBCodeGenMisc.Assigment(BomItem.CurrentFloorId,
                VBCodeGenMisc.BinaryExp(loopIndexer.Name, "+", "1"));
            currentFun.AddStatement(floorIdAssi);
            var variable = FindVariable(Loop3D) as VBArrayVariable;
            VBIf currentFloorAssi = new VBIf();
            currentFloorAssi.LogicExpression = new VBLogicTextFactor(VBCodeGenMisc.Equal(loopIndexer.Name, "0"));
            currentFloorAssi.Statements.Add(new VBStatementConst(VBCodeGenMisc.Assigment(BomItem.CurrentFloor,
                VBFunctionLibrary.ISBOTTOM)));
            VBElseIf ifElse = new VBElseIf();
            ifElse.LogicExpression = new VBLogicTextFactor(VBCodeGenMisc.Equal(loopIndexer.Name,
                VBCodeGenMisc.BinaryExp(variable.Length,"-","1")));
            ifElse.Statements.Add(new VBStatementConst(VBCodeGenMisc.Assigment(BomItem.CurrentFloor,
                VBFunctionLibrary.ISTOP)));
            currentFloorAssi.AddElseIf(ifElse);
            VBElse ifMiddle = new VBElse();
            ifMiddle.Statements.Add(new VBStatementConst(VBCodeGenMisc.Assigment(BomItem.CurrentFloor,
                VBFunctionLibrary.ISMIDDLE)));
            currentFloorAssi.Else = ifMiddle;
            currentFun.AddStatement(currentFloorAssi);
        }

        /// <summary>
        /// Written into the main sub before the loop; GenDoorTypeAssignmentStmt later copies the
        /// same value into each item's DoorType inside the loop sub.
        /// </summary>
        private void ComputeDoorTypeProperty(VBFunction currentFun)
        {
            VBStatementConst stmt = new VBStatementConst(VBCodeGenMisc.Assigment(VBFunctionLibrary.Child_Is_FrontOrRear(),VBFunctionLibrary.IsFrontOrRear(Loop3D)));
            currentFun.AddStatement(stmt);
        }

        private void GenDoorTypeAssignmentStmt(VBFunction currentFun)
        {
            if (!string.IsNullOrWhiteSpace(Loop3D))
            {
                VBStatementConst doorTypeAssi = new VBStatementConst();
                doorTypeAssi.ConstStmt = VBCodeGenMisc.Assigment(BomItem.DoorType, VBFunctionLibrary.Child_Is_FrontOrRear());
                currentFun.AddStatement(doorTypeAssi);
            }
        }

        /// <summary>
        /// Always writes into the main sub, whichever sub later receives the table code, so an NA
        /// batch or loop value skips the rest of the main sub.
        /// </summary>
        protected void GenIfBatchOr3DLoopIsNA(string name)
        {
            VBIf ifBatOrLoop3D = new VBIf();
            ifBatOrLoop3D.LogicExpression = new VBLogicTextFactor(VBCodeGenMisc.EqualNA(name));
            ifBatOrLoop3D.AddStatement(new VBReturnStatement(""));
            TableEntityFunction.AddStatement(ifBatOrLoop3D);
        }

        /// <summary>
        /// On the fixed-part path, one item with IsFixed set to True is created in the main sub.
        /// With a batch, the Code and ReferencePartNumber assignments go into a separate part-info
        /// sub that the main sub calls.
        /// </summary>
        protected Result CompileForNoCondition()
        {
            _result.PartInfoFunction = TableEntityFunction;
            NewBomItemStmt(TableEntityFunction, _currentBom);
            var isfixAssi = VBCodeGenMisc.Assigment(BomItem.GetProperty("IsFixed"),
                ValueDecorator.Instance().DecorateBomValue("True", PropDataType.Boolean));
            TableEntityFunction.Body.Statements.Add(new VBStatementConst(isfixAssi));
            if (!string.IsNullOrWhiteSpace(Batch))
            {
                var newParifunc = new VBFunction(GetFunctionName(SELECT_PARTINFO_FUNNAME_PREFIX));
                newParifunc.IsSub = true;
                ClassObject.AddFucntion(newParifunc);
                TableEntityFunction.AddStatement(newParifunc.GenCallStatement());
                _result.PartInfoFunction = newParifunc;
            }
            GetCode();
            if (!string.IsNullOrWhiteSpace(Code))
            {
                CompileAttribute item = new CompileAttribute()
                                            { MemberUsage = PropUsage.CorrespondMember,BomMemberName="Code",DataType = PropDataType.String};
                BomAssignmentHelper.GenStatementForOnePropHelper(_result.PartInfoFunction.Body, BomItem,
                    Code, item);
                var refPartNumber = GetPropValue("ReferencePartNumber") as string;
                item = new CompileAttribute()
                           { MemberUsage = PropUsage.CorrespondMember, BomMemberName = "ReferencePartNumber", DataType = PropDataType.String };
                BomAssignmentHelper.GenStatementForOnePropHelper(_result.PartInfoFunction.Body, BomItem,
                  refPartNumber, item);

                // Only a non-empty Code clears IsContinueCompile; a fixed part without a Code
                // leaves it true.
                _result.IsContinueCompile = false;
            }
            _result.IsNoConditionTable = true;
            return _result;
        }

        /// <summary>
        /// Builds the condition sub, declares its parameters as locals in ownerFunction, calls the
        /// sub into a "ret" local and lets ResultValueParser emit assignments from that value. It
        /// then emits the door-type and floor statements and ends with a call to a new part-info
        /// sub.
        /// </summary>
        protected void CompileTable(VBFunction ownerFunction, VBVariable loopIndexer)
        {
            Dictionary<string, VBFunctionParam> dict;
            VBFunction compileConditionF = null;
            // compileConditionF stays null when there are no conditions; the later checks rely on
            // ConditionListData being tested first.
            if (ConditionListData != null && ConditionListData.Count > 0)
            {
                compileConditionF = CompileConditionList(loopIndexer, out dict, ownerFunction);
                _result.TableTypeDictionary = dict;
            }
            
            List<string> paramsName = new List<string>();
            List<string> ParamNamesWithoutLoop = new List<string>();
            _result.PartInfoFunction =  new VBFunction(GetFunctionName(SELECT_PARTINFO_FUNNAME_PREFIX));
            ClassObject.AddFucntion(_result.PartInfoFunction);
            _result.PartInfoFunction.IsSub = true;
            // compileConditionF.ParamList is read only after the condition list has been found to
            // be non-empty, so the null compileConditionF is never touched.
            if (ConditionListData != null &&ConditionListData.Count > 0 && compileConditionF.ParamList!=null)
            {

                foreach (var ps in compileConditionF.ParamList)
                {
                    // The loop indexer is already a parameter of the loop sub, so it is neither
                    // redeclared nor passed to the part-info sub. It is still passed to the
                    // condition sub through paramsName.
                    if (loopIndexer==null||loopIndexer.Name!=ps.VariableObj.Name )
                    {
                        VBLocalVariablaDeclare varD = new VBLocalVariablaDeclare();
                        varD.Data = ps.VariableObj;
                        // Nullable-number locals start at "1"; locals of other types are declared
                        // without a value.
                        if(varD.Data.Type is NullableNumberDataType)
                        varD.InitialValue = "1";
                        ownerFunction.AddStatement(varD);
                        _result.PartInfoFunction.AddParameter(ps.GetByValCopy());
                        ParamNamesWithoutLoop.Add(ps.VariableObj.Name);
                    }
                    paramsName.Add(ps.VariableObj.Name);
                }
            }
            
            NewBomItemStmt(ownerFunction, _currentBom);

            if (ConditionListData != null && ConditionListData.Count > 0)
            {
                VBVariable logValue = new VBVariable("log", new StringDataType());
                // Named "ret" plus the condition sub's name, so each entity's result variable has
                // a distinct name.
                VBVariable ValueOfReturn = new VBVariable("ret" + compileConditionF.Name, compileConditionF.ReturnType);
                VBLocalVariablaDeclare localVarDeclare = new VBLocalVariablaDeclare();
                localVarDeclare.Data = ValueOfReturn;
                localVarDeclare.InitialValue = compileConditionF.GenCallString(paramsName);
                ownerFunction.AddStatement(localVarDeclare);

                // A table type of "PN/QT" becomes ["PN", "QT"]. Empty parts from doubled or
                // trailing slashes are dropped, and null text gives an empty list.
                ResultValueParser.TableType =
                    TableTypeText != null
                        ? TableTypeText.Split(new char[] {'/'}, StringSplitOptions.RemoveEmptyEntries).ToList()
                        : new List<string>();
                ResultValueParser.RangeName = ExcelRangeName;
                ResultValueParser.ReturnValue = ValueOfReturn;
                ResultValueParser.LogValue = logValue;
                ResultValueParser.OwnerFunction = ownerFunction;
                ResultValueParser.SetRunTimeValue(_currentBom);
                ResultValueParser.Compile();
            }

            GenDoorTypeAssignmentStmt(ownerFunction);

            GenCurrentFloorAssignmentStmts(ownerFunction, loopIndexer);

            // Passes only the non-loop parameters, matching the part-info sub's parameter list
            // built above.
            ownerFunction.AddStatement(_result.PartInfoFunction.GenCallStatement(ParamNamesWithoutLoop));
        }

        /// <summary>
        /// Every item starts with BomItem assigned a new item of the given BOM; the Remark, Batch
        /// and Loop values are then copied onto it when present.
        /// </summary>
        private void NewBomItemStmt(VBFunction fun, VBBom bom)
        {
            VBStatementConst initBomItem = new VBStatementConst();
            initBomItem.ConstStmt = VBCodeGenMisc.Assigment(BomItem.GetFullName(true), bom.NewBomItem());
            fun.AddStatement(initBomItem);
            // GetDataValue returns "" for a null property value, so an empty Remark emits nothing.
            var remarkValue = GetDataValue("Remark");
            if (!string.IsNullOrEmpty(remarkValue))
            {
                var attrInfo = new CompileAttribute()
                                   {
                                       MemberUsage = PropUsage.CorrespondMember,
                                       BomMemberName = "Remark",
                                       DataType = PropDataType.String
                                   };
                BomAssignmentHelper.GenStatementForOnePropHelper(fun.Body, BomItem, remarkValue, attrInfo);
            }
            // Batch and Loop are written onto the item as text after GetPropValue has removed any
            // leading "@".
            var batchValue = GetPropValue("Batch");
            if (batchValue != null)
            {
                var attrInfo = new CompileAttribute()
                                   {
                                       MemberUsage = PropUsage.CorrespondMember,
                                       BomMemberName = "BatchParaName",
                                       DataType = PropDataType.String
                                   };
                BomAssignmentHelper.GenStatementForOnePropHelper(fun.Body, BomItem, batchValue.ToString(), attrInfo);
            }
            var loopValue = GetPropValue("Loop");
            if (loopValue != null)
            {
                var attrInfo = new CompileAttribute()
                {
                    MemberUsage = PropUsage.CorrespondMember,
                    BomMemberName = "LoopParaName",
                    DataType = PropDataType.String
                };
                BomAssignmentHelper.GenStatementForOnePropHelper(fun.Body, BomItem, loopValue.ToString(), attrInfo);
            }
        }

        /// <summary>
        /// Hands the variables, conditions, class and a name prefix to the condition compiler, and
        /// makes the condition property's BOM member a dictionary variable owned by BomItem. After
        /// compiling, it copies the result dealer's collected entries into pnQt and returns the sub
        /// the dealer created.
        /// </summary>
        private VBFunction CompileConditionList(VBVariable loopIndexer, out Dictionary<string, VBFunctionParam> pnQt, VBFunction fun)
        {
            ComplieConditionResultList condCompiler = new ComplieConditionResultList();
            // The generated if-statements get an entity annotation only when the owner sub has
            // one.
            if (fun.Annotation!=null)
             condCompiler.IfStmtsAnnotation = new VBStatementAnnotation(new GenAnnotationInfoForEntity(ExcelRangeName, TableEntity as EntityBase).GenAnnotation());
            condCompiler.VariableList = VariableList;
            condCompiler.DataList = ConditionListData;
            // For rows 3 to 7 the prefix becomes "ComputeTableEntityConditionr3tor7".
            condCompiler.FunctionNamePrefix = GetFunctionName("ComputeTableEntityCondition");
            condCompiler.ClassObject = ClassObject;
           
            //条件变量作为传入参数
            string propname;
            var conditionAttr = CompileForConditon<T>.FindCondition(ExcelRangeName, this.PropCompileInfo, out propname);
           
            // Typed as a VB Dictionary(Of String, String) and named after the condition
            // attribute's BOM member.
            var ptable = new VBDictionaryVariable(conditionAttr.BomMemberName, new ClassType("Dictionary(Of String, String)"));
            ptable.Owner = BomItem;
            ptable.IsBomMemberVariable = conditionAttr.IsInMember();
            condCompiler.ConditionParaList = ptable;

            var resultDealer = new TableEntityCompileResult(TableTypeText);
            if (loopIndexer!=null)
             resultDealer.SetLoopIndexer(new VBFunctionParam(loopIndexer));
            
            condCompiler.ResultDealer = resultDealer;
            condCompiler.Compile();
            pnQt = new Dictionary<string, VBFunctionParam>();
            resultDealer.CollectPnQt(pnQt);
            return resultDealer.CreatedFunction;
        }

        /// <summary>
        /// The call is appended to OwnerFunct, so main subs run in the order in which their
        /// entities are compiled.
        /// </summary>
        protected void CreateTableEntityFunction()
        {
            TableEntityFunction = new VBFunction(GetFunctionName(TABLE_ENTITY_FUNNAME_PREFIX));
            TableEntityFunction.IsSub = true;
            ClassObject.AddFucntion(TableEntityFunction);
            var stmtAnno = new VBStatementAnnotation(new GenAnnotationInfoForEntity(ExcelRangeName, TableEntity as EntityBase).GenAnnotation(), GenAnnotationInfoForEntity.GenVBFunctionAnnotation(TableEntityFunction.Name));
            TableEntityFunction.Annotation = stmtAnno;
            OwnerFunct.AddStatement(TableEntityFunction.GenCallStatement());
        }

        /// <summary>
        /// Uses the format "{prefix}r{X}tor{Y}", so rows 3 to 7 with the prefix "SelectPart" give
        /// "SelectPartr3tor7". TableEntity must be an EntityBase.
        /// </summary>
        protected string GetFunctionName(string prefix)
        {
            var te=TableEntity as EntityBase;
           string functionName = string.Format("{0}r{1}tor{2}", prefix, te.RowRange.X, te.RowRange.Y);
           return functionName;
        }

        protected virtual void GetBatch()
        {
            Batch = GetPropValue("Batch") as string;
        }

        protected virtual void GetLoop3D()
        {
            Loop3D = GetPropValue("Loop") as string;
        }

        protected virtual void GetTableTypeText()
        {
            TableTypeText = GetPropValue("TableType") as string;
        }

        protected virtual void GetCode()
        {
            Code = GetPropValue("Code") as string;
        }

        protected object GetPropValue(string name)
        {
            var prop1 = typeof(T).GetProperty(name);
            if (prop1 != null)
            {
                var v = prop1.GetValue(TableEntity, BindingFlags.Public | BindingFlags.GetProperty, null, null, null);
                if (v != null && v is string)
                {
                    string s = v as string;
                    if (s.StartsWith("@"))
                    {
                        v = s.Substring(1);
                    }
                }
                return v;
            }
            return null;
        }

        /// <summary>
        /// Looks the name up in the entity's "Data" dictionary first and falls back to a property
        /// with that name. The fallback concatenates with "", so a null value becomes "". Returns
        /// null when T has no Data property, or when neither the dictionary nor a property has the
        /// name.
        /// </summary>
        protected string GetDataValue(string name)
        {
            var t = typeof(T);
            var prop1 = t.GetProperty("Data");
            string str=null;
            if (prop1 != null)
            {
                var dict = prop1.GetValue(TableEntity, BindingFlags.Public | BindingFlags.GetProperty, null, null, null) as Dictionary<string, string>;
                if (!dict.TryGetValue(name,out str))
                {
                    prop1 = t.GetProperty(name);
                    if (prop1 != null)
                    {
                        str = prop1.GetValue(TableEntity, null) + "";
                    }
                }
       }
            return str;
        }

        /// <summary>
        /// The condition list is null when the property found does not hold a
        /// List&lt;ConditionResult&gt;.
        /// </summary>
        protected virtual void GetCondition()
        {
            string propName;
            CompileForConditon<T>.FindCondition(ExcelRangeName, PropCompileInfo, out propName);
            ConditionListData = GetPropValue(propName) as List<ConditionResult>;
        }

        /// <summary>
        /// The output of Compile: the BOM the items went to, the sub that receives part-info
        /// statements, the table-type entries, and the two flags IsContinueCompile (true by
        /// default) and IsNoConditionTable.
        /// </summary>
        public class Result
        {
            public Result()
            {
                IsContinueCompile = true;
                IsNoConditionTable = false;
            }

            public VBBom CurrentBom { get; set; }

            public VBFunction  PartInfoFunction { get; set; }

            public Dictionary<string, VBFunctionParam> TableTypeDictionary { get; set; }

            public bool IsContinueCompile { get; set; }

            public bool IsNoConditionTable { get; set; }

            public string Id{get;set;}

            /// <summary>
            /// Appends to PartInfoFunction an optional ID assignment, then the statement that adds
            /// the item to CurrentBom, then PN and DELETEID assignments taken from the table-type
            /// entries. A DELETEID entry clears IsContinueCompile. PartInfoFunction and CurrentBom
            /// must be set first, and Compile sets both.
            /// </summary>
            public void GenPNAssginment()
            {
                if (!string.IsNullOrEmpty(Id))
                {
                    PartInfoFunction.AddStatement(new VBStatementConst("BomItem.ID=" + Id));
                }
              VBStatementConst stmt1 = new VBStatementConst();
                stmt1.ConstStmt = CurrentBom.AddBomItem();
                PartInfoFunction.AddStatement(stmt1);
                if (TableTypeDictionary != null)
                {
                    //如果是整个表定义到一个规则表格的,要求数据独立在当前表格,没有从其他表格or配置取值的逻辑
                    VBBomItem biTemp = new VBBomItem();
                    // The PN and DELETEID assignments are generated against a fresh VBBomItem
                    // rather than the compiler's BomItem.
                    if (TableTypeDictionary.ContainsKey("PN"))
                    {
                        var vir1 = TableTypeDictionary["PN"];
                        var attrInfo = new CompileAttribute()
                                           {
                                               MemberUsage = PropUsage.CorrespondMember,
                                               DataType = PropDataType.StringVariableOnly,
                                               BomMemberName = "PN"
                                           };
                        BomAssignmentHelper.GenStatementForOnePropHelper(PartInfoFunction.Body, biTemp,
                                                                         vir1.VariableObj.GetFullName(true), attrInfo);
                    }
                    if(TableTypeDictionary.ContainsKey("DELETEID"))
                    {
                        var vir2=TableTypeDictionary["DELETEID"];
                        CompileAttribute ca = new CompileAttribute()
                                                  {
                                                      MemberUsage = PropUsage.CorrespondMember,
                                                      DataType = PropDataType.Number,
                                                      BomMemberName = "DELETEID"
                                                  };
                        BomAssignmentHelper.GenStatementForOnePropHelper(PartInfoFunction.Body, biTemp,
                                                                         vir2.VariableObj.GetFullName(true),ca);
                        IsContinueCompile = false;
                    }
                }
            }

        }
    }

   
}
