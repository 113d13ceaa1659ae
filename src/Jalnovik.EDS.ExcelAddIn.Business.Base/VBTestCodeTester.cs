/*
 * Validates a batch of spreadsheet formula statements by compiling them as Visual Basic. Check
 * first scans each statement for illegal characters and unbalanced brackets and rewrites some
 * special-function calls. GenerateCode then resolves every referenced parameter through the shared
 * FileData.Instance.ParameterDic cache, filling the cache from the platform service. It emits one
 * Boolean function per statement plus one property per declared parameter and compiles the whole
 * class in memory. Problems from every stage go into one list, so a single FormulaCompileException
 * reports them together; the compiled assembly is only checked for errors here, never run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.CodeDom.Compiler;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.Commons.Map;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Jalnovik.EDS.ExcelAddIn.EDSSystem.File.Data;
using Velririx.EDS.EPD.File.Data;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Jalnovik.EGI.PlatformService.Contract;
using Velririx.EDS.Services.PlatformClient;
using Velririx.EDS.ExcelAddIn.LanguagePackage;
using System.IO;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// Test code.
    /// </summary>
    public static class VBTestCodeTester
    {
        /// <summary>
        /// 进行合法性检测，如果有其中一项非法则抛出.
        /// </summary>
        /// <param name="exps"></param>
        /// <param name="internaldic"></param>
        /// <returns></returns>
        public static Dictionary<FormulaValueStatement, List<string>> Check(IList<FormulaValueStatement> exps, Dictionary<string, string> internaldic)
        {
            // Shared error list. CheckBrackets, FindVariable and GenerateCode append to it by ref,
            // so bracket errors and compile errors end up in the same exception.
            IList<FormulaValueStatement> errorExpressions = new List<FormulaValueStatement>();
            foreach (var formulaValueStatement in exps)
            {
                //基本分析
                CheckBrackets(formulaValueStatement, ref errorExpressions);
                // Runs after the bracket check, so any quotes this adds to Content are not scanned
                // themselves; the rewritten Content is what GenerateCode later compiles.
                CheckSpecialFunction(formulaValueStatement);
            }

            // Code generation and compilation still run when bracket errors were found, so
            // undefined parameters and compile errors are reported in the same pass. The returned
            // map is handed back only when no error at all was collected.
            var result = GenerateCode(exps, internaldic, ref errorExpressions);

            if (errorExpressions != null && errorExpressions.Count > 0)
            {
                throw new FormulaCompileException(errorExpressions);
            }

            return result;
        }

        /// <summary>
        /// 特殊函数处理
        /// </summary>
        /// <param name="exp"></param>
        private static void CheckSpecialFunction(FormulaValueStatement exp)
        {
            // Only a statement whose Content begins with one of these names, compared
            // case-sensitively, is rewritten.
            var speFunList = new List<string>();
            speFunList.Add("CountRelease");
            speFunList.Add("CountPO");
            speFunList.Add("CountCover");
            speFunList.Add("UseConfig");

            foreach (var speFunEntity in speFunList)
            {
                if (exp.Content != null && exp.Content.StartsWith(speFunEntity))
                {
                    // Splitting on every comma and trimming each piece also drops the spaces after
                    // commas, e.g. "CountPO(A, K)" gives the pieces "CountPO(A" and "K)".
                    var paraList = exp.Content.Split(',').Select(p => p.Trim()).ToList();
                    if (paraList.Count >= 2)
                    {
                        // Only the second argument is examined. Trailing closing brackets are
                        // stripped, so a last argument such as "K)" is tested as "K".
                        var content = paraList[1].TrimEnd(')');
                        if (SystemKey.IsAll(content))
                        {
                            // When the second argument was also the last one, its closing bracket
                            // was stripped above and is put back after the quote: if
                            // SystemKey.IsAll accepts K, "CountPO(A, K)" becomes CountPO(A,"K").
                            if (paraList.Count == 2)
                            {
                                content = string.Format("\"{0}\")", content);
                            }
                            else
                            {
                                content = string.Format("\"{0}\"", content);
                            }

                            paraList[1] = content;
                            string newEx = string.Empty;
                            foreach (var para in paraList)
                            {
                                newEx = newEx + para + ",";
                            }

                            exp.Content = newEx.TrimEnd(',');
                        }

                        // Stops at the first name whose call has at least two arguments, whether
                        // or not it was rewritten. A matching name with only one argument lets the
                        // loop try the remaining names.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 进行括号检查.
        /// </summary>
        /// <param name="statement"></param>
        /// <param name="errorExpressions"></param>
        private static void CheckBrackets(FormulaValueStatement statement, ref IList<FormulaValueStatement> errorExpressions)
        {
            if (errorExpressions == null)
            {
                errorExpressions = new List<FormulaValueStatement>();
            }

            // Content must not be null here, since its Length is read below.
            var exp = statement.Content;
            var brackets = new Dictionary<char, char>();
            brackets.Add('(', ')');
            brackets.Add('[', ']');

            // Each bracket pair is counted in its own pass over the whole string, so one statement
            // can collect errors for both bracket kinds.
            foreach (var pairBrackets in brackets)
            {
                int leftNumber = 0;
                int firstBracket = 0; // 锁
                int last = 0;
                int count = 0;
                int rightcount = 0;
                bool inString = false;

                for (int index = 0; index < exp.Length; index++)
                {
                    if (index < 0)
                    {
                        index = 0;
                    }

                    var c = exp[index];

                    //是否进入换行状态
                    if (c == '"')
                    {
                        // A double quote toggles the string state. Characters between quotes skip
                        // the character and bracket checks, so brackets inside string literals are
                        // not counted.
                        inString = !inString;
                    }

                    if (!inString)
                    {
                        // Rejects any character other than ASCII letters, digits, underscore,
                        // space, the listed operators, comma, dot, quote and the two bracket
                        // kinds.
                        if ((c < 'a' || c > 'z') && (c < 'A' || c > 'Z') && c != '_'
                           && c != '+' && c != '-' && c != '*' && c != '/'
                           && c != ',' && c != '(' && c != ')' && c != '[' && c != ']'
                           && !char.IsDigit(c) && c != '"' && c != '.' && c != ' ' && c != '&'
                           && c != '=' && c != '|' && c != '>' && c != '<')
                        {
                            var errorMsg = string.Format(LanguageHelper.GetString("FormulaContainIllogalString"), exp, c);
                            errorExpressions.Add(new FormulaValueStatement(statement.RowIndex, statement.ColumnIndex, statement.Content, errorMsg));
                            // Returns at the first illegal character, so this statement gets no
                            // bracket errors and the remaining pair is not scanned.
                            return;
                        }

                        if (c == pairBrackets.Key)
                        {
                            leftNumber++;
                            if (firstBracket == 0)
                            {
                                firstBracket = 1;
                            }

                            // last records which kind of bracket was seen most recently. A value
                            // of 1 after the scan means the final bracket of this kind is an
                            // opening one, which nothing can close.
                            last = 1;
                            count++;
                        }
                        else if (c == pairBrackets.Value)
                        {
                            leftNumber--;
                            // A closing bracket before any opening one sets firstBracket to 2 and
                            // ends the scan for this pair.
                            if (firstBracket == 0)
                            {
                                firstBracket = 2;
                                break;
                            }

                            last = 2;
                            rightcount++;
                        }
                        else
                        {
                            continue;
                        }
                      
                        // Depth below zero means a closing bracket has no partner, e.g. "(a))"
                        // reaches -1 at its last character. The scan stops there, and because that
                        // leaves one opening and two closing brackets, the count check below adds
                        // a second error for the same statement.
                        if (leftNumber < 0)
                        {
                            errorExpressions.Add(new FormulaValueStatement(statement.RowIndex, statement.ColumnIndex, statement.Content, LanguageHelper.GetString("FormulaAllCorrespondBrackets")));
                            break;
                        }
                    }   // 如果是在字符串之内，就不考虑换行符是什么了.
                }

                // At most one of these three outcomes is reported per pair, checked in this order.
                if (firstBracket == 2)
                {
                    errorExpressions.Add(new FormulaValueStatement(statement.RowIndex, statement.ColumnIndex, statement.Content, LanguageHelper.GetString("FormulaRightBracketCannotStart")));
                } else if (last == 1)
                {
                    errorExpressions.Add(new FormulaValueStatement(statement.RowIndex, statement.ColumnIndex, statement.Content, LanguageHelper.GetString("FormulaLeftBracketCannotEnd")));
                }
                else if (count != rightcount)
                {
                    errorExpressions.Add(new FormulaValueStatement(statement.RowIndex, statement.ColumnIndex, statement.Content, LanguageHelper.GetString("FormulaLeftRightBracketsCountNotEqual")));
                }
            }
        }

        /// <summary>
        /// 寻找VBClass的Parameter.
        /// </summary>
        /// <param name="variable"></param>
        /// <param name="statement"></param>
        /// <param name="dataType"></param>
        /// <param name="errorExpressions"></param>
        /// <returns></returns>
        private static bool FindVariable(string variable, FormulaValueStatement statement, out DataType dataType, ref IList<FormulaValueStatement> errorExpressions)
        {
            if (errorExpressions == null)
            {
                errorExpressions = new List<FormulaValueStatement>();
            }

            EpdParameterDto pi;
            // ParameterDic is a cache keyed by parameter name. A name already fetched, including
            // one the service returned null for, is not requested again, and its null entry is
            // reported as undefined each time.
            if (FileData.Instance.ParameterDic.ContainsKey(variable))
            {
                pi = FileData.Instance.ParameterDic[variable];
            }
            else
            {
                pi = DBServiceClient.Instance.EGIPlatformService.GetParameter(FileData.Instance.CurrentEquipmentType.ToString(), variable);
                FileData.Instance.ParameterDic[variable] = pi;
            }

            // An unknown parameter still yields a NullableNumberDataType, so callers always
            // receive a type; only the error entry marks the failure.
            if (pi == null)
            {
                errorExpressions.Add(new FormulaValueStatement(statement.RowIndex, statement.ColumnIndex, statement.Content, string.Format(LanguageHelper.GetString("CannotUseNotDefinedParameters"), variable)));
                dataType = new NullableNumberDataType();
                return false;
            }

            // Type names are compared after trimming and upper-casing, so "number" and " Number "
            // both match. Each 3D variant maps to the same type with IsArray set.
            if (pi.DataType.ToUpper().Trim() == "Number".ToUpper() || pi.DataType.ToUpper().Trim() == "3DNumber".ToUpper())
            {
                dataType = new NullableNumberDataType();
                dataType.IsArray = pi.DataType.ToUpper().Trim() == "3DNumber".ToUpper();
            }
            else if (pi.DataType.ToUpper().Trim() == "YES/NO".ToUpper() || pi.DataType.ToUpper().Trim() == "3DYES/NO".ToUpper())
            {
                dataType = new NullableBooleanType();
                dataType.IsArray = pi.DataType.ToUpper().Trim() == "3DYES/NO".ToUpper();
            }
            else if (pi.DataType.ToUpper().Trim() == "Text".ToUpper() || pi.DataType.ToUpper().Trim() == "3DText".ToUpper())
            {
                dataType = new StringDataType();
                dataType.IsArray = pi.DataType.ToUpper().Trim() == "3DText".ToUpper();
            }
            else if (pi.DataType.ToUpper().Trim() == "List".ToUpper() || pi.DataType.ToUpper().Trim() == "3DList".ToUpper())
            {
                dataType = new ListDataType();
                dataType.IsArray = pi.DataType.ToUpper().Trim() == "3DList".ToUpper();
            }
            else
            {
                // Any other type name is reported and falls back to a number type, just as an
                // undefined parameter does.
                errorExpressions.Add(new FormulaValueStatement(statement.RowIndex, statement.ColumnIndex, statement.Content, string.Format(LanguageHelper.GetString("ParameterTypeUnknown"), variable)));
                dataType = new NullableNumberDataType();
                return false;
            }

            // Returns the parameter's Loop flag, or false when the flag is unset or the parameter
            // could not be typed.
            if (pi.Loop == null)
            {
                return false;
            }

            return pi.Loop.Value;
        }

        /// <summary>
        /// 生成代码
        /// </summary>
        /// <param name="expressions"></param>
        /// <param name="internaldic"></param>
        /// <param name="errorExpressions"></param>
        /// <returns></returns>
        private static Dictionary<FormulaValueStatement, List<string>> GenerateCode(IList<FormulaValueStatement> expressions, Dictionary<string, string> internaldic, ref IList<FormulaValueStatement> errorExpressions)
        {
            var resultExps = new Dictionary<FormulaValueStatement, List<string>>();
            var code = GetHeadCode();

            if (errorExpressions == null)
            {
                errorExpressions = new List<FormulaValueStatement>();
            }

            // 已经声明的变量.
            IList<string> parameters = new List<string>();

            // Gathers every name referenced by any statement plus every InternalParam. All
            // uncached names are then fetched in one GetParameterList call, so the FindVariable
            // calls below mostly hit the cache.
            List<string> pars = expressions.SelectMany(o => new ExpressionTokenizer(new FormulaSpecialAnalyze().Parse(o.Content)).GetParameters()).Distinct().ToList();
            pars = pars.Union(expressions.Select(p => p.InternalParam)).Distinct().ToList();
            pars = pars.Where(p => !FileData.Instance.ParameterDic.ContainsKey(p)).ToList();

            var paramList = CheckAvailabilityHelper.GetParameterList(FileData.Instance.CurrentEquipmentType.ToString(), pars);
            foreach (var item in paramList)
            {
                // Entries are cached under item.Name. A requested name the service does not return
                // stays uncached, and any later FindVariable call for it goes to the service
                // again.
                FileData.Instance.ParameterDic[item.Name] = item;
            }

            for (var i = 0; i < expressions.Count; i++)
            {
                var param = new FormulaValueStatement();
                var formula = expressions[i].Content;

                var analyze = new FormulaSpecialAnalyze();
                formula = analyze.Parse(formula);

                // A statement whose parsed formula is empty produces no function, no result entry
                // and no property.
                if (!string.IsNullOrEmpty(formula))
                {
                    var tokenizer = new ExpressionTokenizer(formula);
                    var parameterList = tokenizer.GetParameters();
                    DataType type = null;
                    // arrayType is reset for each statement. It records an array-typed leading
                    // argument of a CALCULATE3D or COMPARE3D call and selects which GetSubCode
                    // call is made below.
                    DataType arrayType = null;
                    foreach (var parmeter in parameterList)
                    {
                        type = null;
                        // 针对块输入, 只判断Calculate3D无法判断的变量是否存在;填写了Para但是数据个数没有问题数也能输出正确的
                        if ((formula.ToUpper().StartsWith("CALCULATE3D(") && formula.ToUpper().Remove(0, 12).IndexOf(parmeter.ToUpper()) == 0) || (formula.ToUpper().StartsWith("COMPARE3D(") && formula.ToUpper().Remove(0, 10).IndexOf(parmeter.ToUpper()) == 0))
                        {
                            FindVariable(parmeter, expressions[i], out type, ref errorExpressions);

                            if (type == null)
                            {
                                continue;
                            }

                            if (type.IsArray)
                            {
                                arrayType = type;
                            }
                        }

                        // Result entries are matched by row and column rather than by reference,
                        // so the first statement at a position collects the parameter names of
                        // every statement at that position.
                        var tvpArray = resultExps.Keys.FirstOrDefault(p => p.RowIndex == expressions[i].RowIndex && p.ColumnIndex == expressions[i].ColumnIndex);

                        if (tvpArray != null)
                        {
                            resultExps[tvpArray].Add(parmeter);
                        }
                        else
                        {
                            var tvp = new List<string>();
                            tvp.Add(parmeter);
                            resultExps.Add(expressions[i], tvp);
                        }

                        // parameters holds the names already emitted as properties, so each
                        // property is declared only once in the class.
                        if (!parameters.Contains(parmeter))
                        {
                            // Only names present in internaldic become properties of the generated
                            // class. Any other name is reported as undefined unless it is PARA or
                            // INDEX inside a 3D call, sits in a list-function statement, or is a
                            // VB keyword.
                            if (internaldic.ContainsKey(parmeter))
                            {
                                FindVariable(parmeter, expressions[i], out type, ref errorExpressions);
                                if (type != null)
                                {
                                    code += GetPropertyCode(parmeter, type);
                                    parameters.Add(parmeter);

                                    // Every statement that assigns to this name gets its VB type
                                    // string, which GetSubCode later reads through
                                    // InternalParamType.
                                    foreach (var formulaStatement in expressions.Where(o => o.InternalParam == parmeter).ToList())
                                    {
                                        formulaStatement.InternalParamType = type.GetTypeString();
                                    }
                                }
                            }
                            else if (!(formula.ToUpper().StartsWith("CALCULATE3D(") && (parmeter.ToUpper() == "PARA" || parmeter.ToUpper() == "INDEX")) && !(formula.ToUpper().StartsWith("COMPARE3D(") && (parmeter.ToUpper() == "PARA" || parmeter.ToUpper() == "INDEX")))
                            {
                                if (!formula.ToUpper().StartsWith("LISTFIND(") && !formula.ToUpper().StartsWith("LISTCOUNT(") && !formula.ToUpper().StartsWith("LISTFINDCOLUMNS(") && !formula.ToUpper().StartsWith("LISTFINDROWS(") && !formula.ToUpper().StartsWith("LISTFINDSINGLEVALUE(")
                                        && !SystemKey.IsVBKeyword(parmeter.ToUpper()))
                                {
                                    var row = expressions[i].RowIndex;
                                    var col = expressions[i].ColumnIndex;
                                    string content = expressions[i].Content;
                                    var errorMsg = string.Format(LanguageHelper.GetString("CannotUseNotDefinedParameters"), parmeter);
                                    // Undefined names are not added to parameters, so a name that
                                    // is used again is reported again at each occurrence.
                                    errorExpressions.Add(new FormulaValueStatement(row, col, content, errorMsg));
                                }
                            }
                        }
                    }

                    param.InternalParam = expressions[i].InternalParam;
                    // InternalParam must not be null here. For getvaluesfromgl statements, a
                    // leading # on the target is removed before the declaration lookup; Replace
                    // removes every # in the name, not just the first.
                    if (param.InternalParam.StartsWith("#") && expressions[i].Content.ToLower().StartsWith("getvaluesfromgl"))
                    {
                        param.InternalParam = param.InternalParam.Replace("#", "");
                    }
                    // The assignment target is declared the same way as a referenced name, so a
                    // target shared by several statements still yields only one property.
                    if (!parameters.Contains(param.InternalParam) && internaldic.ContainsKey(param.InternalParam))
                    {
                        type = null;
                        FindVariable(param.InternalParam, expressions[i], out type, ref errorExpressions);
                        if (type == null)
                        {
                            continue;
                        }

                        code += GetPropertyCode(param.InternalParam, type);
                        parameters.Add(param.InternalParam);

                        foreach (var formulaStatement in expressions.Where(o => o.InternalParam == param.InternalParam).ToList())
                        {
                            formulaStatement.InternalParamType = type.GetTypeString();
                        }
                    }

                    // The function name encodes the statement's position, e.g. row 5, column 3
                    // gives statement_5_3. The error mapping below parses this name back, so this
                    // format and GetSubCode's layout must change together.
                    var funName = string.Format("statement_{0}_{1}", expressions[i].RowIndex, expressions[i].ColumnIndex);
                    if (arrayType == null)
                    {
                        // InternalParamType is read from the original statement. It was set above
                        // only when the target came from internaldic; otherwise it keeps whatever
                        // the caller supplied.
                        code += GetSubCode(funName, formula, param.InternalParam, expressions[i].InternalParamType);
                    }
                    else
                    {
                        code += GetSubCode(funName, formula, param.InternalParam, expressions[i].InternalParamType, arrayType.GetTypeString().TrimEnd('(', ')'));
                    }
                    
                }
            }

            code += GetTailCode();

            var compileResult = CompileTestScript(code);

            if (compileResult.Errors.HasErrors)
            {
                // Splitting on '\n' keeps these line numbers aligned with the compiler's, which
                // counts both the \r\n of function code and the bare \n of property lines as one
                // line break each.
                var lines = code.Split('\n');
                foreach (CompilerError item in compileResult.Errors)
                {
                    // Compiler lines are 1-based, and an error in a statement's body lies two
                    // lines below its Function line, so Line - 3 is the zero-based index of that
                    // Function line. The bounds check skips errors too near the top of the code.
                    if (lines.Length > item.Line - 3 && item.Line - 3 >= 0)
                    {
                        // E.g. "    Function statement_5_3() As Boolean\r" reduces to "
                        // statement_5_3\r" and splits into three parts. Lines that are not
                        // function headers usually fail the length or number checks and are
                        // ignored.
                        var arrays = lines[item.Line - 3].Replace("Function ", "").Replace("() As Boolean", "").Split('_');
                        if (arrays.Length == 3)
                        {
                            var rowStr = arrays[1];
                            var colStr = arrays[2];
                            int rowIndex = 0;
                            int columnIndex = 0;

                            // int.TryParse accepts the trailing carriage return left on the column
                            // part.
                            if (int.TryParse(rowStr, out rowIndex) && int.TryParse(colStr, out columnIndex))
                            {
                                var exp = expressions.FirstOrDefault(o => o.RowIndex == rowIndex && o.ColumnIndex == columnIndex);
                                if (exp != null)
                                {
                                    // The caller's own statement object is flagged, so its
                                    // ErrorMsg is overwritten. It can be added once for each
                                    // compile error found in its function.
                                    exp.ErrorMsg = LanguageHelper.GetString("FormulaValueError");
                                    errorExpressions.Add(exp);
                                }
                            }
                        }
                    }
                }
            }

            return resultExps;
        }

        /// <summary>
        /// 获取代码的头部.
        /// </summary>
        /// <returns></returns>
        private static string GetHeadCode()
        {
            // Opens Class1, which inherits CRunItemBase, and declares a nullable Index field for
            // the generated code to use. Property and function text is appended after this header,
            // and GetTailCode closes the class.
            const string Code = "Imports System\r\nImports System.Collections\r\nImports System.Collections.Generic\r\nImports Jalnovik.EDS.ExcelAddIn.Business.RunItemBase\r\nImports Microsoft.VisualBasic.Information\r\nImports Jalnovik.EDS.ExcelAddIn.FunctionLibrary\r\nImports Microsoft.VisualBasic\r\n\r\nPublic Class Class1 : Inherits CRunItemBase\r\n\r\n    Private Index As Double?\r\n";
            return Code;
        }

        /// <summary>
        /// 获取代码的尾部.
        /// </summary>
        /// <returns></returns>
        private static string GetTailCode()
        {
            const string Code = "\r\nEnd Class";
            return Code;
        }

        /// <summary>
        /// 获取代码的主体部分(附加自定义属性).
        /// </summary>
        /// <param name="name"></param>
        /// <param name="exp"></param>
        /// <param name="internalParam"></param>
        /// <param name="internalParamType"></param>
        /// <param name="itemParamType"></param>
        /// <returns></returns>
        public static string GetSubCode(string name, string exp, string internalParam, string internalParamType, string itemParamType = null)
        {
            // The literal NA becomes VB's Nothing, so a not-available value compiles as an
            // assignment of Nothing.
            if (exp == "NA")
            {
                exp = "Nothing";
            }

            // A non-null target type without "()" always gives target = expression. Only when the
            // type is null or an array type is a getvaluesfromgl call, checked case-insensitively,
            // emitted bare without an assignment; anything else is still assigned. Every function
            // simply returns True, since only compilation is checked.
            if (internalParamType != null && !internalParamType.Contains("()"))
            {
                var code = "\r\n    Function " + name + "() As Boolean\r\n\r\n        " + internalParam + " = " + exp + "\r\n        Return True\r\n    End Function\r\n";
                return code;
            }
            else if (exp.ToLower().StartsWith("getvaluesfromgl"))
            {
                var code = "\r\n    Function " + name + "() As Boolean\r\n\r\n        " + exp + "\r\n        Return True\r\n    End Function\r\n";
                return code;
            }
            else
            {
                var code = "\r\n    Function " + name + "() As Boolean\r\n\r\n        " + internalParam + " = " + exp + "\r\n        Return True\r\n    End Function\r\n";
                return code;
            }
        }

        /// <summary>
        /// 获取代码的Property部分.
        /// </summary>
        /// <param name="parm"></param>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public static string GetPropertyCode(string parm, DataType dataType)
        {
            // Array parameters are declared As Object; all other parameters use their type's VB
            // type string. The bare \n line ending matters for the error-line mapping in
            // GenerateCode.
            if (dataType.IsArray)
            {
                return "Private Property " + parm + " As Object\n";
            }
            else
            {
                return "Private Property " + parm + " As " + dataType.GetTypeString() + "\n";
            }
        }

        /// <summary>
        /// 编译VBCode，并返回编译结果.
        /// </summary>
        /// <param name="script"></param>
        /// <returns></returns>
        private static CompilerResults CompileTestScript(string script)
        {
            var currentPath = AppDomain.CurrentDomain.BaseDirectory;
            // CompilerVersion v4.0 makes CodeDom use the .NET 4 VB compiler.
            var objProvider = new Microsoft.VisualBasic.VBCodeProvider(new Dictionary<string, string> { { "CompilerVersion", "v4.0" } });
            //编译(编译)参数
            var cp = new CompilerParameters();
            //是否生成可执行文件
            cp.GenerateExecutable = false;
            //编译时是否包含调试信息(DLL或exe肯定包含)
            cp.IncludeDebugInformation = true;
            //我们有许多自定义的程序集可供待编译的代码调用
            cp.ReferencedAssemblies.Add("System.dll");
            cp.ReferencedAssemblies.Add("System.Core.dll");
            cp.ReferencedAssemblies.Add("mscorlib.dll");
            cp.ReferencedAssemblies.Add("System.Xml.dll");
            cp.ReferencedAssemblies.Add("Microsoft.VisualBasic.dll");
            cp.ReferencedAssemblies.Add("System.Deployment.dll");
            // The two add-in assemblies are loaded from the application base directory and must be
            // present there, since the generated header imports their namespaces.
            cp.ReferencedAssemblies.Add(Path.Combine(currentPath, "Jalnovik.EDS.ExcelAddIn.Business.RunItemBase.dll"));
            cp.ReferencedAssemblies.Add(Path.Combine(currentPath, "Jalnovik.EDS.ExcelAddIn.FunctionLibrary.dll"));
            //如果我们希望编译的代码能输出到硬盘上的程序集上(即输出成DLL或EXE供他人使用)，则需将GenerateInMemory设为false
            //如果为true则编译后的程序集或可执行文件存在内存中而不在硬盘上
            cp.GenerateInMemory = true;
            //编译警告级别
            cp.WarningLevel = 3;
            //是否将"警告"信息视同为一种"错误"
            cp.TreatWarningsAsErrors = false;
            //编译选项 /optimize -优化代码
            cp.CompilerOptions = "/optimize";
            //开始正式编译并返回编译结果
            var cr = objProvider.CompileAssemblyFromSource(cp, new string[] { script });
            // The provider is disposed once compiling is done; GenerateCode inspects the returned
            // CompilerResults afterwards.
            objProvider.Dispose();
            return cr;
        }
    }
}
