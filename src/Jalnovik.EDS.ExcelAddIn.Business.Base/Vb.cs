/*
 * Builds VB source text from an object model in which variables, parameters, functions, properties
 * and classes each render themselves as strings. Variables form an Owner chain, and every
 * reference they emit is prefixed by GetFullName walking that chain at call time: member access,
 * calls, assignments, array and dictionary access. Because of this, renaming a parent changes
 * every child reference produced afterwards. A VBVariable can add to a VBClass a wrapping property
 * and an Is<Name>InRange check function built from its range text, and GenCallInRangeFunction
 * needs that function to exist first. CompileForTableComputeResult appends one If/ElseIf chain to
 * its owner function, testing a return value against the CRunItemBase result texts, while VBBom
 * and VBBomItem emit calls on the generated Bom and BomItem objects.
 */
namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    using Velririx.EDS.ExcelAddIn.LanguagePackage;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Jalnovik.EDS.ExcelAddIn.Commons.Config;
    using Jalnovik.EDS.ExcelAddIn.Core.Const;
    using Jalnovik.EDS.ExcelAddIn.DataEntityBase.BusinessEntity;
    using Jalnovik.EDS.ExcelAddIn.DataEntityBase.ExcelRelations;
    
    /// <summary>
    /// 表示一个变量的声明，定义，取值及其他行为
    /// </summary>
    public class VBVariable
    {
        public string Flag { get; set; }
        public bool AllowReCalculate { get; set; }
        public int PropertyId { get; set; }
        public string Default { get; set; }
        public VBVariable()
        {
            // Both flags start false, so a variable produces no assign-flag property and is not
            // treated as a system variable unless a caller sets them.
            this.IsGenAssignFlag = false;
            this.IsSystemVariable = false;
        }

        public VBVariable(string name, DataType typeObj)
            : this()
        {
            this.Name = name;
            this.Type = typeObj;
        }

        /// <summary>
        /// Copies only name, type, owner, range text and the assign-flag setting. Alias,
        /// annotation, property references and the other settable members keep their defaults in
        /// the copy.
        /// </summary>
        public VBVariable(VBVariable Obj)
            : this()
        {
            this.Name = Obj.Name;
            this.Type = Obj.Type;
            this.Owner = Obj.Owner;
            this.ValueRangeText = Obj.ValueRangeText;
            this.IsGenAssignFlag = Obj.IsGenAssignFlag;
        }

        /// <summary>
        /// Parent variable in the reference chain. GetFullName recurses through Owner until it
        /// reaches null, so a variable "Width" owned by "Bom" renders as "Bom.Width".
        /// </summary>
        public VBVariable Owner { get; set; }

        /// <summary>
        /// 返回该属性的类型，用于声明变量时使用
        /// </summary>
        public DataType Type { get; set; }   
        /// <summary>
        /// 变量的名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 在VB类中声明变量时使用的名称
        /// </summary>
        public string Alias { get; set; }

        public string OutPutName { get; set; }

        /// <summary>
        /// Assigned by CreateNameInRangeFunction and stays null until then, so
        /// GenCallInRangeFunction fails if it is called earlier.
        /// </summary>
        public VBFunction NameForInRangeFunction { get; set; }

        public VBProperty ClassProperty
        {
            get; set;
        }

        public VBProperty AssignFlagProperty
        {
            get; set;
        }

        public string ValueRangeText
        {
            get; set;
        }   
        /// <summary>
        /// 是否生成AssignFlag属性，取消默认参数设置。后续验证机制发生变化后，需替换。
        /// </summary>
        public bool IsGenAssignFlag
        {
            get; set;
        }

        public bool IsSystemVariable
        {
            get; set;
        }

        /// <summary>
        /// When set, the same annotation is emitted above the generated property and is also copied
        /// onto the in-range function.
        /// </summary>
        public VBStatementAnnotation AnnotationForProperty { get; set; }

        /// <summary>
        /// 返回变量的全称
        /// </summary>
        /// <returns></returns>
        public virtual string GetFullName(bool isFormula3D = true)
        {
            // The isFormula3D argument is not consulted here, and the owner is always asked for
            // its name with true. An owner that is itself an array variable therefore renders with
            // its GetArray(...) accessor.
            if (this.Owner != null)
            {
                return this.Owner.GetFullName(true) + "." + this.Name;
            }
            else
            {
                return this.Name;
            }
        }
        
        /// <summary>
        /// 返回对变量属性的引用
        /// </summary>
        /// <param name="name">属性名称</param>
        /// <returns>属性引用字符串</returns>
        public string GetProperty(string name)
        {
            // Example: a variable "Bom" with name "IsStandard" gives "Bom.IsStandard". An array
            // variable goes through its overridden GetFullName, so the property is read on the
            // indexed element.
            return this.GetFullName() + "." + name;
        }   

        /// <summary>
        /// 返回对变量方法的引用
        /// </summary>
        /// <param name="funName">方法名称</param>
        /// <param name="param">调用方法传递的参数</param>
        /// <returns></returns>
        public string CallFunction(string funName, params string[] param)
        {
            // Produces "<fullName>.<funName>(<p1>,<p2>)" with bare commas and no spaces. For
            // example, Add on "Bom.InputParamList" with "k" and "v" gives
            // "Bom.InputParamList.Add(k,v)", and no parameters give "...Add()".
            StringBuilder sb = new StringBuilder();
            sb.Append(this.GetFullName());
            sb.Append(".");
            sb.Append(funName);
            sb.Append("(");

            for (int i = 0; i < param.Length; i++)
            {
                // The last parameter is written without a trailing comma, so no cleanup is needed
                // afterwards. Parameters are inserted as given, with no quoting.
                if (i == param.Length - 1)
                {
                    sb.AppendFormat("{0}", param[i]);
                }
                else
                {
                    sb.AppendFormat("{0},", param[i]);
                }
            }
            sb.Append(")");
            return sb.ToString();
        }
        
        /// <summary>
        /// Adds to classObj a Boolean function Is&lt;Name&gt;InRange(ByVal val As T). Its body
        /// either returns True outright, or returns True when the generated condition holds and
        /// otherwise calls NotifyNotInRange and returns False.
        /// </summary>
        public void GenInValueRangeFunction(VBClass classObj)
        {
            try
            {
                // The function object and its single "val" parameter must exist before the early
                // return below, because both paths add NameForInRangeFunction to the class.
                VBFunctionParam valParam = CreateNameInRangeFunction();

                Parser paser = new Parser();
                //逗号分割开来
                var vars = paser.ParseCommaExpr(this.ValueRangeText);

                //"X"条件，返回为true.  无表数据取消限制
                if (vars.Count < 1 || vars.Exists(o=> SystemKey.IsAny(o.Text)))
                {
                    // No items at all, or any item the SystemKey.IsAny check accepts, produces an
                    // unconditional "Return True", so every value passes.
                    NameForInRangeFunction.AddStatement(new VBReturnStatement("True"));
                    classObj.AddFucntion(NameForInRangeFunction);
                    return;
                }

                // The generator is chosen according to the parser that produced the items. It
                // builds its condition against the "val" parameter, not against this variable's
                // full name.
                LogicExpressionGenerator logGen = LogicExpressionGeneratorSelector.Select(paser);

                logGen.ItemList = vars;

                logGen.Variable = valParam.VariableObj;

                VBIf genIf = new VBIf();

                genIf.LogicExpression = logGen.Generate();

                genIf.AddStatement(new VBReturnStatement("True"));

                NameForInRangeFunction.AddStatement(genIf);

                VBFunction fun = new VBFunction("NotifyNotInRange");

                // Emits NotifyNotInRange("<Name>", <this variable as text>). The name is wrapped
                // in literal double quotes so it reaches the generated code as a VB string.
                NameForInRangeFunction.AddStatement(fun.GenCallStatement(new string[] { "\"" + this.Name + "\"", VBFunctionLibrary.VariableToString(this) }));

                NameForInRangeFunction.AddStatement(new VBReturnStatement("False"));


                classObj.AddFucntion(NameForInRangeFunction);
            }
            catch (Exception e)
            {
                // Any failure while parsing or generating is rethrown as a plain Exception that
                // carries a localized message with the variable name and the original message
                // text.
                throw new Exception(string.Format(LanguageHelper.GetString("VBCodeFormator_ComplieParametersRangeError"), this.Name, e.Message));
            }

        }

        /// <summary>
        /// Example: a variable named " Width " yields a function named "IsWidthInRange", since Name
        /// is trimmed first. A null Name throws here.
        /// </summary>
        internal VBFunctionParam CreateNameInRangeFunction()
        {
            NameForInRangeFunction = new VBFunction("Is" + this.Name.Trim() + "InRange");
            NameForInRangeFunction.ReturnType = new BooleanType();

            if (this.AnnotationForProperty != null)
            {
                NameForInRangeFunction.Annotation = this.AnnotationForProperty;
            }

            VBFunctionParam valParam = new VBFunctionParam();
            // The type is cloned and then forced non-array, so the check takes one element even
            // for an array variable, and the variable's own Type object is left unchanged.
            DataType copyType = this.Type.Clone();
            copyType.IsArray = false;
            valParam.VariableObj = new VBVariable(
                 "val",
                 copyType);

            NameForInRangeFunction.AddParameter(valParam);
            
            return valParam;
        }

        public string GenCallInRangeFunction(string param)
        { 
              // Gives "Is<Name>InRange(<param>)" as code text, for example
              // "IsWidthInRange(Bom.Width)".
              return NameForInRangeFunction.GenCallStatement( new string[] {param}).GenCode();
        }
        public string AssignInTable(string rightExp)
        {
            // The right-hand expression is passed through ValueDecorator for this variable's Type
            // before the assignment is built. AssignNotInTable below uses the expression exactly
            // as given.
            string val = ValueDecorator.Instance().DecorateConditionValue(rightExp, this.Type);
            return VBCodeGenMisc.Assigment(this.GetFullName(), val);
        }
        public string AssignNotInTable(string rightExp)
        {
            return VBCodeGenMisc.Assigment(this.GetFullName(), rightExp);
        }

        public void GenProperty(VBClass classObj)
        {
            // Keeps the created property in ClassProperty so later code can reach the same object
            // that was added to the class.
            this.ClassProperty = new VBProperty(this);
            classObj.AddProperty(this.ClassProperty);
        }

        /// <summary>
        /// 不需要选项未设置检验功能，去掉isset
        /// </summary>
        /// <param name="classObj"></param>
        public void GenAssignFlagProperty(VBClass classObj)
        {
            // Builds a Boolean property for "Me.__<Name>isset" and stores it in AssignFlagProperty
            // only. The classObj argument is not used, so nothing is added to the class here.
            var propName = "Me.__" + Name + "isset";
            this.AssignFlagProperty = new VBProperty(new VBVariable(propName, new BooleanType()));
        }
        
    }

    /// <summary>
    /// VB变量中的数组变量
    /// </summary>
    public class VBArrayVariable : VBVariable
    {
        /// <summary>
        /// Index expression text placed inside the element accessors, such as "i" in
        /// "GetArray(Doors,i)".
        /// </summary>
        public string IndexerName { get; set; }

        public VBArrayVariable()
            : base()
        {
        }

        public VBArrayVariable(string name, DataType dataType, string indexer)
            : this()
        {
            this.Name = name;
            this.Type = dataType;
            this.IndexerName = indexer;
        }

        /// <summary>
        /// When false, GetFullName falls back to the plain dotted name. The Length getter switches
        /// it off only for the duration of one call.
        /// </summary>
        private bool _useIndexer = true;
        public string Length
        {
            get
            {
                // Turning the indexer off makes GetProperty build "Bom.Doors.Length" rather than
                // the length of a single element. The flag is restored before returning.
                this._useIndexer = false;
                string ret = this.GetProperty("Length");
                this._useIndexer = true;
                return ret;
            }
        }

        public override string GetFullName(bool isFormula3D = true)
        {
            // Example with owner "Bom", name "Doors" and indexer "i": this returns
            // "Bom.GetArray(Doors,i)", or "Bom.Doors" when the indexer is off or isFormula3D is
            // false.
            if (!this._useIndexer || !isFormula3D)
            {
                return base.GetFullName(isFormula3D);
            }

            if (this.Owner != null)
            {
                // Unlike the base class, the owner is asked for its name through the default
                // argument, which is also true.
                return this.Owner.GetFullName() + "." + this.GetArrayVisitor();
            }
            else
            {
                return this.GetArrayVisitor();
            }
        }

        /// <summary>
        /// Always returns the unindexed dotted name, such as "Bom.Doors", without touching the
        /// indexer flag.
        /// </summary>
        public string GetFullNameNoIndexer()
        {
            return base.GetFullName();
        }

        public string GetShortVisitor(bool isFormula3D = true)
        {
            // Both conditions must hold for the element form "Doors(i)". Otherwise only the bare
            // name is returned, without the owner prefix.
            if (this._useIndexer & isFormula3D)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("{0}({1})", this.Name, this.IndexerName);
                return sb.ToString();
            }
            return this.Name;
        }

        public string GetArrayVisitor()
        {
            return string.Format("GetArray({0},{1})", this.Name, this.IndexerName);
        }

        public string GetRunArrayName()
        {
            StringBuilder sb = new StringBuilder();
            // Produces VB source for a string expression. With name "Doors" and indexer "i" the
            // text is "Doors("+i.ToString()+")", which at run time evaluates to something like
            // Doors(3).
            sb.AppendFormat("\"{0}(\"+{1}.ToString()+\")\"", this.Name, this.IndexerName);
            return sb.ToString();
        }

    }


    /// <summary>
    /// One parameter of a generated function, rendered as "ByVal val As &lt;type&gt;" or "ByRef
    /// ..." and passed by value unless ByVal is cleared.
    /// </summary>
    public class VBFunctionParam : CodeGenUnit
    {
        public VBFunctionParam()
        {
            this.ByVal = true;
        }
        public VBFunctionParam(VBVariable varia)
            : this()
        {
            this.VariableObj = varia;
        }

        public VBVariable VariableObj { get; set; }
        public Boolean ByVal { get; set; }

        public override string GenCode()
        {
            string tag = "ByVal";
            if (!this.ByVal)
            {
                tag = "ByRef";
            }
            // The parameter name and type come from the wrapped variable, so VariableObj must be
            // set before GenCode runs.
            return string.Format("{0} {1} As {2}",
                 tag, this.VariableObj.Name,
                 this.VariableObj.Type.GetTypeString());
        }

        public VBFunctionParam GetByValCopy()
        {
            // The copy wraps the same VariableObj instance and has ByVal reset to true, whatever
            // this parameter's setting is.
            return new VBFunctionParam(this.VariableObj);
        }

    }

    /// <summary>
    /// 代表一个VB的方法
    /// </summary>
    public class VBFunction : CodeGenUnit
    {

        public VBFunction(string name)
            : this()
        {
            this.Name = name;
        }

        /// <summary>
        /// New functions are private, non-overriding Functions with an empty parameter list and
        /// body. A Function, unlike a Sub, needs ReturnType set before GenCode.
        /// </summary>
        public VBFunction()
        {
            this.IsSub = false;
            this.IsPublic = false;
            this.IsOverride = false;
            this.ParamList = new List<VBFunctionParam>();
            this.Body = new VBCompoundStatement();

        }

        /// <summary>
        /// 函数的名字
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 函数的参数
        /// </summary>
        public List<VBFunctionParam> ParamList { get; set; }
        /// <summary>
        /// 函数的返回值
        /// </summary>
        public DataType ReturnType { get; set; }
        /// <summary>
        /// 函数中包含的表达式
        /// </summary>
        public VBCompoundStatement Body { get; set; }
        /// <summary>
        /// 该方法是否是基类的重载方法
        /// </summary>
        public Boolean IsOverride { get; set; }
        /// <summary>
        /// 该方法是否为公有方法
        /// </summary>
        public Boolean IsPublic { get; set; }

        public Boolean IsSub { get; set; }

        public VBStatementAnnotation Annotation { get; set; }

        private string GenParam()
        {
            // ParamString appends a comma to each parameter's code, and TrimEnd then removes the
            // trailing one, giving "ByVal a As X,ByVal b As Y" with no spaces.
            return Helper<VBFunctionParam>
                        .GenCode(this.ParamList,
                            new ParamString())
                        .TrimEnd(',');
        }

        /// <summary>
        /// 返回该方法生成代码后的字符串
        /// </summary>
        /// <returns></returns>
        public override string GenCode()
        {
            // Modifier order is fixed: "Public " and then "Overrides ", each followed by a space
            // so they join directly with Sub or Function.
            string tags = "";
            if (this.IsPublic)
            {
                tags += "Public ";
            }
            if (this.IsOverride)
            {
                tags += "Overrides ";
            }

            string param = this.GenParam();
            string stmtString = string.Empty;
            if (this.Body != null)
            {
                stmtString = this.Body.GenCode();
            }

            // Without an annotation the output still begins with an empty line, because the format
            // always writes the annotation slot followed by a line break.
            string annotation = this.Annotation == null ? string.Empty : this.Annotation.GenCode();

            if (this.IsSub)
            {
                return string.Format("{4}\r\n{0}Sub {1}({2})\r\n{3}End Sub\r\n",
                  tags, this.Name, param,
                  stmtString, annotation);
            }
            else
            {
                // ReturnType is read unconditionally on this path, so a Function without one fails
                // when rendered.
                return string.Format("{5}\r\n{0}Function {1}({2}) As {3}\r\n{4}End Function\r\n",
                   tags, this.Name, param,
                   this.ReturnType.GetTypeString(),
                   stmtString, annotation);
            }

        }

        private class ParamString : StringAfterEffect
        {
            public override string DoForItem(string input)
            {
                return input + ",";
            }
        }

        /// <summary>
        /// 添加一个参数到参数列表尾部
        /// </summary>
        /// <param name="param"></param>
        public void AddParameter(VBFunctionParam param)
        {
            this.ParamList.Add(param);
        }

        /// <summary>
        /// 往函数的语句块末尾添加语句
        /// </summary>
        /// <param name="stmt"></param>
        public void AddStatement(VBStatement stmt)
        {
            this.Body.AddStatement(stmt);
        }


        /// <summary>
        /// Wraps the call text in a constant statement so it can be added to a statement body. The
        /// text itself comes from GenCallString.
        /// </summary>
        public VBStatement GenCallStatement(params string[] paraList)
        {
            return new VBStatementConst()
                   {
                       ConstStmt = GenCallString(paraList)
                   };

        }

        public VBStatement GenCallStatement(List<string> paraList)
        {
            return GenCallStatement(paraList.ToArray());
        }

        public string GenCallString(params string[] paraList)
        {
            // Arguments are joined with ", ", with a space, unlike VBVariable.CallFunction.
            // NotifyNotInRange with two arguments gives NotifyNotInRange("Width", x).
            string paramStr = String.Join(", ", paraList);

            return string.Format("{0}({1})", Name, paramStr);
        }

        public string GenCallString(List<string> paraList)
        {
            return GenCallString(paraList.ToArray());
        }

    }

    /// <summary>
    /// Renders a variable as a VB property: either a one-line declaration or a full property with a
    /// backing field and an isset flag.
    /// </summary>
    public class VBProperty : CodeGenUnit
    {
        public VBProperty()
        {
            this.IsNewDeclare = false;
        }

        public VBProperty(VBVariable varia)
            : this()
        {
            this.VariableObj = varia;
        }

        public VBVariable VariableObj { get; set; }

        public Boolean IsSimpleDeclare { get; set; }

        public bool IsNewDeclare { get; set; }

        ///<summary>
        ///返回一个让类实现该属性时使用的代码。
        ///当有的属性需要验证时，它的格式如下：
        ///<example>Public Property Quantity As Integer
        ///          Get
        ///            CheckUnstandardPara(Me.__Quantityisset, "Quantity")
        ///            Return Me.__Quantity
        ///          End Get
        ///          Set(ByVal value As Integer)
        ///              Me.__Quantityisset = True
        ///              Me.__Quantity = value
        ///          End Set
        ///       End Property
        ///</example>
        ///<para>
        ///    &#160;
        ///</para>
        ///<para>
        ///    &#160;
        ///</para>
        ///<para>
        ///    &#160;
        ///</para>
        ///<para>
        ///    &#160;
        ///</para>
        ///<para>
        ///    &#160;
        ///</para>
        ///<para>
        ///    &#160;
        ///</para>
        ///<para>
        ///     Public __Quantityisset As Boolean = False
        ///</para>
        ///</summary>

        public override string GenCode()
        {
            
            // 获取变量注释
            string annotation = (this.VariableObj == null || this.VariableObj.AnnotationForProperty == null) ? string.Empty : this.VariableObj.AnnotationForProperty.GenCode();

            // When both declaration flags are set, IsNewDeclare wins and the type is written with
            // New, as in "Property Bom As New T".
            if (this.IsSimpleDeclare || this.IsNewDeclare)
            {
                string format = "{2}\r\nProperty {0} As {1}";
                if (this.IsNewDeclare)
                {
                    format = "{2}\r\nProperty {0} As New {1}";
                }
                return string.Format(format,
                        this.VariableObj.Name,
                        this.VariableObj.Type.GetTypeString(), annotation);
            }
            else
            {
                // The backing field is Alias, or "__<Name>" when Alias is empty or equal to Name.
                // For Name "Quantity" with no alias, the getter checks Me.__Quantityisset and
                // returns Me.__Quantity. The setter sets the flag and then stores the value.
                return string.Format(@"
      {2}
       Public Property {0} As {1}
            Get
                CheckUnstandardPara(Me.__{0}isset, ""{0}"")
                Return Me.{3}
            End Get
            Set(ByVal value As {1})
                Me.__{0}isset = True
                Me.{3} = value
            End Set
        End Property



        Public __{0}isset As Boolean = False
        Private {3} As {1}",
                    this.VariableObj.Name,
                    this.VariableObj.Type.GetTypeString(), annotation,
                    string.IsNullOrEmpty(this.VariableObj.Alias) || this.VariableObj.Alias == this.VariableObj.Name ? "__" + this.VariableObj.Name : this.VariableObj.Alias);
            }
        }
    }


    public class VBClass : CodeGenUnit
    {

        /// <summary>
        /// Each new class starts as public with the name "SheetRunItem", IsBlock false, and an
        /// "Imports Microsoft.VisualBasic" entry ahead of any added imports.
        /// </summary>
        public VBClass()
        {
            this.Name = "SheetRunItem";
            this.FunctionList = new List<VBFunction>();
            this.PropertyList = new List<VBProperty>();
            this.UsingNameSpaceList = new List<VBClass.VBStatementUsing>();
            AddUsing("Microsoft.VisualBasic");
            IsPublic = true;
            IsBlock = false;
        }

        public bool IsBlock { get; set; }
        public bool IsPublic { get; set; }

        public string Namespace { get; set; }
        /// <summary>
        /// 需要继承的基类
        /// </summary>
        public string BaseClass { get; set; }
        /// <summary>
        /// 类的名字
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 属方法列表
        /// </summary>
        protected List<VBFunction> FunctionList { get; set; }
        /// <summary>
        /// 属性列表
        /// </summary>
        protected List<VBProperty> PropertyList { get; set; }

        protected List<VBClass.VBStatementUsing> UsingNameSpaceList { get; set; }

        /// <summary>
        ///   添加一个方法到方法列表尾部
        /// </summary>
        /// <param name="fun">添加到类中的方法</param>
        public void AddFucntion(VBFunction fun)
        {
            this.FunctionList.Add(fun);
        }
        /// <summary>
        ///   将方法从方法列表中移除
        /// </summary>
        /// <param name="func"></param>
        /// <returns></returns>
        public bool RemoveFunction(VBFunction func)
        {
            // Removes only the first matching entry and reports whether one was found.
            return this.FunctionList.Remove(func);
        }

        /// <summary>
        ///   将方法从方法列表中移除
        /// </summary>
        /// <param name="func"></param>
        /// <returns></returns>
        public bool RemoveFunction(string func)
        {
            // Removes every function with that exact name, and returns true when at least one was
            // removed.
            return this.FunctionList.RemoveAll(o => o.Name == func) > 0;
        }


        /// <summary>
        /// 添加一个属性到属性列表尾部
        /// </summary>
        /// <param name="prop"></param>
        public void AddProperty(VBProperty prop)
        {
            this.PropertyList.Add(prop);
        }

        public void AddUsing(string nameSpace)
        {
            this.UsingNameSpaceList.Add(new VBClass.VBStatementUsing(nameSpace));
        }

        /// <summary>
        /// 对象转换为VB类的代码的字符串格式
        /// </summary>
        /// <returns></returns>
        public override string GenCode()
        {
            // Each part is rendered before the output is assembled, so the generated text follows
            // the fixed order set out below rather than the order in which parts were added.
            string usingString = Helper<VBClass.VBStatementUsing>.GenCode(this.UsingNameSpaceList);

            string inherits = "";
            if (!string.IsNullOrEmpty(this.BaseClass))
            {
                // Written on its own line after the class header. VB accepts ":" as a statement
                // separator, so the class line and the Inherits clause stay valid.
                inherits = string.Format(" : Inherits {0}", this.BaseClass);
            }

            string propString = Helper<VBProperty>.GenCode(this.PropertyList);
            string funString = Helper<VBFunction>.GenCode(this.FunctionList);

            StringBuilder sb = new StringBuilder();

            sb.Append(usingString);

            if (!string.IsNullOrEmpty(this.Namespace))
            {
                sb.AppendFormat("Namespace {0}", this.Namespace);
                sb.AppendLine();
            }

            if (IsPublic)
            {
                sb.Append("Public ");
            }
            sb.AppendFormat("Class {0}", this.Name);
            sb.AppendLine();
            sb.AppendLine(inherits);
            // Because this property is always emitted with Overrides, the generated class compiles
            // only when BaseClass names a type with an overridable IsBlock property. Its value is
            // fixed at generation time from IsBlock.
            sb.AppendLine("Public Overrides ReadOnly Property IsBlock As Boolean?" + "\r\n" + "Get" + "\r\n" + "Return " + (IsBlock ? "True" : "False") + "\r\n" + "End Get" + "\r\n" + "End Property");
            sb.AppendLine(propString);
            sb.Append(funString);
            sb.AppendLine("End Class");

            // The closing "End Namespace" is emitted under the same condition as the opening line,
            // which keeps the block balanced.
            if (!string.IsNullOrEmpty(this.Namespace))
            {
                sb.AppendFormat("End Namespace", this.Name);
                sb.AppendLine();
            }

            return sb.ToString();

        }

        public class VBStatementUsing : VBStatement
        {
            private string NameSpace { get; set; }

            public VBStatementUsing(string nameSpace)
            {
                this.NameSpace = nameSpace;
            }

            public override string GenCode()
            {
                // Example: "System.Text" becomes "Imports System.Text". Each entry contributes one
                // such line to the class header.
                return "Imports " + this.NameSpace;
            }
        }
    }

    /// <summary>
    /// BomTable计算报告的表全为NA,或者一行或者没有选中时返回的结果值
    /// </summary>
    public class EnumBomTableComputeResult
    {
        public static string USING_NOT_BE_ASSIGNMENTED_VAR
        {
            get
            {
                // Each property returns VB source text naming a member of CRunItemBase, not a
                // value. The compile step compares the return value with these texts in generated
                // code.
                return "CRunItemBase.USING_NOT_BE_ASSIGNMENTED_VAR";
            }
        }
        public static string NONE_ROW_SELECTED_PN
        {
            get
            {
                return "CRunItemBase.NONE_ROW_SELECTED_PN";
            }
        }
        public static string NONE_ROW_SELECTED_QT
        {
            get
            {
                return "CRunItemBase.NONE_ROW_SELECTED_QT";
            }
        }
        public static string NONE_ROW_SELECTED
        {
            get
            {
                return "CRunItemBase.NONE_ROW_SELECTED";
            }
        }
        public static string ONE_ROW_SELECTED
        {
            get
            {
                return "CRunItemBase.ONE_ROW_SELECTED";
            }
        }
        public static string NA_ROW_SELECTED
        {
            get
            {
                return "CRunItemBase.NA_ROW_SELECTED";
            }
        }
        public static string DRAWING_NOT_MATCH
        {
            get
            {
                return "CRunItemBase.DRAWING_NOT_MATCH";
            }
        }
        public static string PARTNO_NOT_MATCH
        {
            get
            {
                return "CRunItemBase.PARTNO_NOT_MATCH";
            }
        }
        public static DataType GetDataType()
        {
            // The return values being compared are declared with the VB type Integer.
            return new ClassType("Integer");
        }
    }


    /// <summary>
    /// BOM表计算报告的表全为NA,或者一行或者没有选中时相关的非标准化代码
    /// </summary>
    public class BomBaseNonStandardCodeConst
    {
        public static string UNSTANDARD_PARTNO_NOMATCH
        {
            get
            {
                // Reason text handed to SetStandard calls, as CRunItemBase source text.
                return "CRunItemBase.UNSTANDARD_PARTNO_NOMATCH";
            }
        }
    }

    /// <summary>
    /// 添加电梯门类型枚举
    /// </summary>
    public class EnumElevatorDoorType
    {
        public static DataType GetDataType()
        {
            // Type used when declaring variables of the generated ElevatorDoorType kind.
            return new ClassType("ElevatorDoorType");
        }
    }

    /// <summary>
    /// 用于生成对TABLE表空间、一行选中、多行选中时的结果进行验证和赋值的语句
    /// </summary>
    public class CompileForTableComputeResult : CompileForTableComputeReturnValue
    {
        #region BomBase类中GenCheckResultVB使用
        /// <summary>
        /// The bits are 1, 2, 4 and 8. SELECT_NORMAL (7) sets the unassigned, none-row and NA bits,
        /// while SELECT_SIMPLE (3) sets only the unassigned and none-row bits. Compile tests only
        /// bits 1, 2 and 4.
        /// </summary>
        public const int GEN_USING_NOT_BE_ASSIGNMENTED_VAR = 1;
        public const int GEN_NONE_ROW_SELECTED = (1 << 1);
        public const int GEN_NA_ROW_SELECTED = (1 << 2);
        public const int GEN_ONE_ROW_SELECTED = (1 << 3);
        /// <summary>
        /// 包含下列三个种情况的验证
        /// </summary>
        public const int SELECT_NORMAL = 7;
        /// <summary>
        /// 简单的验证，只包含对一行选中的处理情况
        /// </summary>
        public const int SELECT_SIMPLE = 3;
        #endregion

        /// <summary>
        /// 使用此变量标识生成的语句类型是哪种类型
        /// </summary>
        public int GenStmtSelector { get; set; }

        /// <summary>
        /// 记录要为标准化为的条件名
        /// </summary>
        public string RangeName { get; set; }

        /// <summary>
        /// Starts as an empty list, so with no table types recorded the none-row branch compares
        /// with the generic NONE_ROW_SELECTED text.
        /// </summary>
        private List<string> _tableType = new List<string>();
        /// <summary>
        /// 记录当前验证的计算报告涉及表的类型，QT or PN
        /// </summary>
        public List<string> TableType
        {
            get
            {
                return _tableType;
            }
            set
            {
                this._tableType = value;
            }
        }

        /// <summary>
        /// 验证被触发时的判断条件
        /// </summary>
        public VBVariable LogValue { get; set; }

        /// <summary>
        /// 生成代码
        /// </summary>
        public override void Compile()
        {

            //当前要生成的语句块
            VBIf genStatement = new VBIf();

            //是否已经生成了一部分的判断
            bool isGen = false;

            //TableAllNA判断
            if ((this.GenStmtSelector & GEN_NA_ROW_SELECTED) > 0)
            {
                // Checks are added in a fixed order (NA, then none-row, then unassigned). The
                // first selected one becomes the If condition and each later one becomes an
                // ElseIf, so at most one branch runs.
                genStatement.LogicExpression = new VBLogicTextFactor(
                    VBCodeGenMisc.Equal(ReturnValue.GetFullName(true), EnumBomTableComputeResult.NA_ROW_SELECTED));
                this.GenNaRowSelected(genStatement);

                isGen = true;
            }


            //一行未选中判断
            if ((this.GenStmtSelector & GEN_NONE_ROW_SELECTED) > 0)
            {
                VBLogicTextFactor noRowSelected;
                // PN is tested before QT, so a list holding both types yields the PN-specific
                // constant.
                if (this.TableType.Exists(pp => SystemKey.IsPN(pp)))
                {
                    noRowSelected = new VBLogicTextFactor(
                     VBCodeGenMisc.Equal(ReturnValue.GetFullName(true), EnumBomTableComputeResult.NONE_ROW_SELECTED_PN));
                }
                else if (this.TableType.Exists(pp => SystemKey.IsQT(pp)))
                {
                    noRowSelected = new VBLogicTextFactor(
                    VBCodeGenMisc.Equal(ReturnValue.GetFullName(true), EnumBomTableComputeResult.NONE_ROW_SELECTED_QT));
                }
                else
                {
                    noRowSelected = new VBLogicTextFactor(
                      VBCodeGenMisc.Equal(ReturnValue.GetFullName(true), EnumBomTableComputeResult.NONE_ROW_SELECTED));
                }

                VBCompoundStatement if2Body;

                // isGen tells whether the If already has a condition. Example: selector 3 gives
                // "If ret = NONE_ROW_SELECTED_* ... ElseIf ret = USING_NOT_BE_ASSIGNMENTED_VAR".
                if (isGen)
                {
                    VBElseIf elseif = new VBElseIf();
                    elseif.LogicExpression = noRowSelected;
                    genStatement.AddElseIf(elseif);
                    if2Body = elseif;
                }
                else
                {
                    genStatement.LogicExpression = noRowSelected;
                    if2Body = genStatement;
                    isGen = true;
                }
                // The body passed in is either the If itself or the new ElseIf, so the hook adds
                // statements to the correct branch.
                this.GenNoneRowSelected(if2Body);

            }

            //表格变量为引用时的判断
            if ((this.GenStmtSelector & GEN_USING_NOT_BE_ASSIGNMENTED_VAR) > 0)
            {
                var rangEx = new VBLogicTextFactor(
                    VBCodeGenMisc.Equal(ReturnValue.GetFullName(true), EnumBomTableComputeResult.USING_NOT_BE_ASSIGNMENTED_VAR));

                VBCompoundStatement if3Body;

                if (isGen)
                {
                    VBElseIf elseif = new VBElseIf();
                    elseif.LogicExpression = rangEx;
                    genStatement.AddElseIf(elseif);
                    if3Body = elseif;
                }
                else
                {
                    genStatement.LogicExpression = rangEx;
                    if3Body = genStatement;
                    isGen = true;
                }
                this.GenUsingNotBeAssignedVar(if3Body);
            }

            //如果最后条件加入，就在函数语句末尾加入判断语句块
            if (isGen)
            {
                // With a selector that sets none of the tested bits, nothing is appended to the
                // owner function.
                this.OwnerFunction.AddStatement(genStatement);
            }
        }

        /// <summary>
        /// The three hooks do nothing here, so each branch stays empty unless a derived class fills
        /// it.
        /// </summary>
        protected virtual void GenNaRowSelected(VBCompoundStatement compoundStmt)
        {

        }

        protected virtual void GenNoneRowSelected(VBCompoundStatement compoundStmt)
        {

        }

        protected virtual void GenUsingNotBeAssignedVar(VBCompoundStatement compoundStmt)
        {

        }

        #region GenStandardAssignStmtSimple虚函数
        protected void AddSetStandardStmt(VBBomItem item, VBCompoundStatement compoundStmt, string reason, VBVariable logValue = null)
        {
            // RangeName is turned into a string constant expression by StringDataType and passed
            // as the item-level key argument.
            var reasonFullName = new StringDataType().GetContantSingleValueExpr(RangeName);
            // Example: with no logValue this emits
            // BomItem.SetStandard(false,<rangeName>,<reason>). With a logValue, that variable's
            // full name is added as a fourth argument.
            compoundStmt.AddStatement(new VBStatementConst(item.SetStandard("false", reasonFullName, reason, logValue != null ? logValue.GetFullName(true) : null)));
        }
        protected void AddSetStandardStmtForBom(VBBom item, VBCompoundStatement compoundStmt, string reason, VBVariable logValue = null)
        {
            if (logValue == null)
            {
                // The Bom-level form has no key argument: Bom.SetStandard(false,<reason>), or the
                // same with the log value's full name appended.
                compoundStmt.AddStatement(new VBStatementConst(item.SetStandard("false", reason)));
            }
            else
            {
                compoundStmt.AddStatement(new VBStatementConst(item.SetStandard("false", reason, logValue.GetFullName(true))));
            }
        }
        #endregion

        /// <summary>
        /// Has no effect in this class. Derived classes may override it to take a runtime value.
        /// </summary>
        public virtual void SetRunTimeValue(object obj)
        {

        }
    }

    /// <summary>
    /// VB中的字典类型变量变量
    /// </summary>
    public class VBDictionaryVariable : VBVariable
    {
        /// <summary>
        /// The default constructor marks the dictionary as a Bom member, which makes Add call its
        /// own Add method. The named constructor leaves the flag false, which makes Add go through
        /// the owner.
        /// </summary>
        public VBDictionaryVariable()
        {
            this.IsBomMemberVariable = true;
        }

        public VBDictionaryVariable(string name, DataType type)
            : base(name, type)
        {
        }

        public string Add(string key, string value)
        {
            if (this.IsBomMemberVariable)
            {
                // Example: "Bom.InputParamList.Add(k,v)".
                return this.CallFunction("Add", key, value);
            }
            else //为表格脚本添加表格参数列表
            {
                // Requires Owner to be set. The result is something like
                // "Bom.AddToTableParamListContainer(<name>,k,v)", with this dictionary's name
                // passed as a string constant.
                return AddToTableParamListContainer(key, value);
            }
        }

        public string this[string key]
        {
            get
            {
                // Indexing uses VB parentheses, so key "k" on InputParamList gives
                // "Bom.InputParamList(k)".
                return string.Format("{0}({1})", this.GetFullName(), key);
            }
        }

        public string ContainsKey(string key)
        {
            return this.CallFunction("ContainsKey", key);
        }

        public string ContainsValue(string value)
        {
            return this.CallFunction("ContainsValue", value);
        }

        private string AddToTableParamListContainer(string key, string value)
        {
            var colIndexFullName = new StringDataType().GetContantSingleValueExpr(this.Name);
            return this.Owner.CallFunction("AddToTableParamListContainer", colIndexFullName, key, value);
        }

        public bool IsBomMemberVariable { get; set; }

    }

    /// <summary>
    /// VB中对象
    /// </summary>
    public class VBBom : VBVariable
    {
        public VBBom()
        {
            // The four dictionaries are owned by this object and are created with the default
            // constructor, so they count as Bom members and render as "Bom.InputParamList" and so
            // on.
            this.Name = "Bom";
            this.InputParaList = new VBDictionaryVariable();
            this.InputParaList.Name = "InputParamList";
            this.InputParaList.Owner = this;

            this.InternalParaList = new VBDictionaryVariable();
            this.InternalParaList.Name = "InternalParamList";
            this.InternalParaList.Owner = this;

            this.SystemParaList = new VBDictionaryVariable();
            this.SystemParaList.Name = "SystemParamList";
            this.SystemParaList.Owner = this;

            this.ParamFlags = new VBDictionaryVariable();
            this.ParamFlags.Name = "ParamFlags";
            this.ParamFlags.Owner = this;
        }

        public VBDictionaryVariable ParamFlags
        {
            get;
            set;
        }

        /// <summary>
        /// 返回对输入参数的引用
        /// </summary>
        public VBDictionaryVariable InputParaList
        {
            get; set;
        }

        /// <summary>
        /// 返回对内部参数的引用
        /// </summary>
        public VBDictionaryVariable InternalParaList
        {
            get; set;
        }

        /// <summary>
        /// 返回对系统参数的引用
        /// </summary>
        public VBDictionaryVariable SystemParaList
        {
            get; set;
        }

        /// <summary>
        /// The name is replaced after construction. Because children resolve their prefix through
        /// Owner when called, they render as "TempBom.InputParamList" etc.
        /// </summary>
        public static VBBom CreateTempBom()
        {
            return new VBBom()
            {
                 Name = "TempBom"
            };
        }

        public string IsStandard()
        {
            return this.GetProperty("IsStandard");
        }

        public string SetInputParamStandard(string logicText)
        {
            // The reason is passed as bare text, so the result is
            // "Bom.SetStandard(<logic>,UNSTANDARD_INPUTPARAM)" and the name must resolve in the
            // generated code.
            return this.SetStandard(logicText, "UNSTANDARD_INPUTPARAM");
        }

        public string SetOtherStandard(string logicText)
        {
            return this.SetStandard(logicText, "UNSTANDARD_UNKNOWN");
        }

        public string SetStandard(string logicExpText, string reason, string args = null)
        {
            // A null args gives the two-argument call. Any other value, including an empty string,
            // adds a third argument.
            if (args == null)
                return this.CallFunction("SetStandard", logicExpText, reason);
            else
                return this.CallFunction("SetStandard", logicExpText, reason, args);
        }

        public string NewBomItem()
        {
            return this.CallFunction("NewBomItem");
        }

        public string AddBomItem()
        {
            // Passes the literal text BomItem as the argument, not this object's name.
            return this.CallFunction("AddBomItem", "BomItem");        
        }

        public string Clear()
        {
            return this.CallFunction("Clear");
        }

        public string AddItem(string key, string val)
        {
            return this.CallFunction("AddItem", key, val);
        }

        public string GetItem(string key)
        {
            return this.CallFunction("GetItem", key);
        }
    }

    /// <summary>
    /// VB中BomItem类
    /// </summary>
    public class VBBomItem : VBVariable
    {
        public VBBomItem()
        {
            // Default name used by every reference this item emits, for example
            // "BomItem.DoorType".
            this.Name = "BomItem";            
        }        

        public string AddItem(string key, string val)
        {
            return this.CallFunction("AddItem", key, val);
        }       

        public string GetItem(string key)
        {
            return this.CallFunction("GetItem", key);
        }

        public string SetStandard(string logicExpText, string key, string enumReason, string args = null)
        {
            // The same null-versus-present rule as the Bom form decides whether a fourth argument
            // is added.
            if (args == null)
                return this.CallFunction("SetStandard", logicExpText, key, enumReason);
            else
                return this.CallFunction("SetStandard", logicExpText, key, enumReason, args);
        }

        public void GenComputePartNumberCodeSnap(VBFunction ownerFun, string unStdRetText, Func<string> insertStatement = null)
        {
            VBIf ifStmt = new VBIf();
            // Emits "If Not BomItem.ComputePartNumber(<option>) ..."; the
            // SystemOption.ForceSelectOneResult value is read and written in when this method
            // runs, not at run time.
            ifStmt.LogicExpression = new VBNot(
                        new VBLogicTextFactor(
                            this.CallFunction("ComputePartNumber", SystemOption.ForceSelectOneResult.ToString())));
            if (insertStatement != null)
            {
                // The callback runs once, while the code is generated, and its text is placed
                // before the return.
                ifStmt.AddStatement(new VBStatementConst(insertStatement()));
            }
            // The failure branch always ends by returning the given text, and the block is
            // appended at the end of the owner function's body.
            ifStmt.AddStatement(new VBReturnStatement(unStdRetText));
            ownerFun.AddStatement(ifStmt);
        }

        public static string GetIDFieldName()
        {
            return "ID";
        }

        public string DoorType
        {
            get
            {
                return this.GetProperty("DoorType");
            }
        }

        public string CurrentFloor
        {
            get
            {
                return this.GetProperty("CurrentFloor");
            }
        }

        /// <summary>
        /// 标准化返回结果中当前楼层ID为0，产生错误，eg: BF
        /// </summary>
        public string CurrentFloorId
        {
            get
            {
                // Like DoorType and CurrentFloor, this only builds the reference text
                // "BomItem.CurrentFloorId" and reads no value.
                return this.GetProperty("CurrentFloorId");
            }
        }
    }
}
