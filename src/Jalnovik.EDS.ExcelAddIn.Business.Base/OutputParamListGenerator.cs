/*
 * Emits VB statements that add output parameters to a dictionary variable, and optionally their
 * read/write flags to a second dictionary. Names come from ParamsListString, which is parsed as a
 * comma expression, matched against AllVariables ignoring case and spaces, and appended to
 * UsingVariableList. Every variable in that list then gets an Add statement. Array variables are
 * keyed by their runtime element name with ArrayIndexerName inside multi-level loops, or by their
 * name without indexer otherwise. With IshasMethod, an item written as name(text) is split, and
 * the text in parentheses becomes the dictionary key.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Jalnovik.EDS.ExcelAddIn.Core.I18N;
using Jalnovik.EDS.ExcelAddIn.Core.Utils;
using Velririx.EDS.ExcelAddIn.LanguagePackage;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 用于输出参数的集合生成器。
    /// </summary>
    public class OutputParamListGenerator
    {
        /// <summary>
        /// 所使用的变量信息。
        /// </summary>
        public List<VBVariable> AllVariables
        {
            get; set;
        }

        /// <summary>
        /// 字典变量
        /// </summary>
        public VBDictionaryVariable DictionaryVar
        {
            get; set;
        }
        /// <summary>
        /// 参数只读只写标识
        /// </summary>
        public VBDictionaryVariable ParaFlagsVar
        {
            get; set;
        }

        /// <summary>
        /// 引用变量集合
        /// </summary>
        public List<VBVariable> UsingVariableList
        {
            get; set;
        }

        /// <summary>
        /// 变量列表
        /// </summary>
        public string ParamsListString
        {
            get; set;
        }
        /// <summary>
        /// ArrayIndexer名称.
        /// </summary>
        public string ArrayIndexerName
        {
            get; set;
        }

        /// <summary>
        /// 函数参数列表.
        /// </summary>
        /// <param name="variableList">变量</param>
        /// <param name="dictionaryVar">字典变量</param>
        public OutputParamListGenerator(List<VBVariable> variableList, VBDictionaryVariable dictionaryVar, VBDictionaryVariable paramFlags = null)
        {
            AllVariables = variableList;
            DictionaryVar = dictionaryVar;
            ParaFlagsVar = paramFlags;
        }

        /// <summary>
        /// 获取对应参数  字母大小写忽略，空格忽略
        /// </summary>
        /// <param name="variable">参数</param>
        /// <returns>命中参数</returns>
        protected VBVariable GetVarialbe(string variable)
        {
            // Both sides are upper-cased and trimmed, and the first match wins. The result is null
            // when nothing matches, which the caller turns into an exception.
            foreach (VBVariable temp in this.AllVariables)
            {
                if (variable.ToUpper().Trim() == temp.Name.ToUpper().Trim())
                {
                    return temp;
                }
            }
            return null;
        }

        /// <summary>
        /// 创建函数
        /// </summary>
        /// <param name="funcName">函数名</param>
        /// <param name="has3DLoop">是否多指针</param>
        /// <returns></returns>
        public VBFunction CreateFunction(string funcName, bool has3DLoop)
        {
            VBFunction fun = new VBFunction(funcName);
            // The new function gets its body filled through AddFunctionBodyStatement and is
            // returned even though the bool result is dropped.
            this.AddFunctionStatement(fun, has3DLoop);
            return fun;
        }

        /// <summary>
        /// AddFunctionStatement
        /// </summary>
        /// <param name="func">函数</param>
        /// <param name="has3DLoop">是否多指针</param>
        /// <returns></returns>
        public bool AddFunctionStatement(VBFunction func, bool has3DLoop)
        {
            return this.AddFunctionBodyStatement(func.Body, has3DLoop);
        }

        /// <summary>
        /// 生成将输出参数加入参数字典（以及参数标识字典）的语句。
        /// </summary>
        /// <param name="stmts"></param>
        /// <param name="has3DLoop"></param>
        /// <param name="IshasMethod">参数是否带有方法</param>
        /// <returns></returns>
        public bool AddFunctionBodyStatement(VBCompoundStatement stmts, bool has3DLoop,bool IshasMethod=false)
        {
            Parser parser = new Parser();
            // A blank ParamsListString skips parsing, and only variables already in
            // UsingVariableList are emitted.
            if (!String.IsNullOrWhiteSpace(this.ParamsListString))
            {
                List<CommaExpressItem> items = parser.ParseCommaExpr(this.ParamsListString);
                // An existing UsingVariableList is kept and appended to, so a second call with the
                // same ParamsListString adds the same variables again and emits their Add
                // statements twice.
                if (this.UsingVariableList == null)
                {
                    this.UsingVariableList = new List<VBVariable>();
                }
                VBVariable variable = null;
                foreach (var item in items)
                {
                    string parameterStr = item.Text;
                    string methodStr = null;
                    if (IshasMethod) //针对存在方法的情况，进行支持。
                    {
                        // Example: for "Len(ID)" group 1 is "Len", which becomes the parameter
                        // name, and group 2 is "ID", which becomes the key. Text without
                        // parentheses does not match and is used whole.
                        Match match = RegexMethod.Match(item.Text);
                        if (match.Success)
                        {
                            parameterStr = match.Groups[1].Value;
                            methodStr = match.Groups[2].Value;
                        }
                    }
                    variable = this.GetVarialbe(parameterStr);
                    if (variable == null)
                    {
                        // An unknown name aborts generation with a localized exception naming it.
                        throw new Exception(String.Format(LanguageHelper.GetString("OutputParamListGenerator_NotExsitNameIsPara"), parameterStr));
                    }
                    // OutPutName is written on the shared variable object each time, and it
                    // becomes null when no method text was found.
                    variable.OutPutName = methodStr;
                    this.UsingVariableList.Add(variable);
                }
            }
            else if (this.UsingVariableList == null)
            {
                this.UsingVariableList = new List<VBVariable>();
            }

            foreach (var temp in this.UsingVariableList)
            {
                // By default the key is the quoted full name, and the value expression comes from
                // VBFunctionLibrary.
                string variableText = VBCodeGenMisc.StringLiteral(temp.GetFullName(true));
                string variableName = VBFunctionLibrary.VariableToStringHaveUnstandrd(temp);
                if (temp.Type.IsArray)
                {
                    if (has3DLoop)
                    {
                        //多层循环下将数组变量加入输出参数表
                        (temp as VBArrayVariable).IndexerName = ArrayIndexerName;
                        VBArrayVariable arr = temp as VBArrayVariable;
                        variableText = arr.GetRunArrayName();
                        variableName = VBFunctionLibrary.ArrayVariableSingleToString(arr);
                    }
                    else
                    {
                        variableText = VBCodeGenMisc.StringLiteral((temp as VBArrayVariable).GetFullNameNoIndexer());
                    }
                }
                if (IshasMethod) //如果该变量存在方法，强制替换为ID.
                {
                    // The method text replaces the key only when IshasMethod is set and OutPutName
                    // is non-empty.
                    if (!string.IsNullOrEmpty(temp.OutPutName))
                    {
                        variableText = VBCodeGenMisc.StringLiteral(temp.OutPutName);
                    }
                }
                VBStatement addVariable = new VBStatementConst(this.DictionaryVar.Add(variableText, variableName));
                if (temp.AnnotationForProperty != null)
                {
                    addVariable.Annotation = temp.AnnotationForProperty;
                }
                stmts.AddStatement(addVariable);
                if (ParaFlagsVar != null)
                {
                    // The flag uses the same key, and its value is the variable's Flag wrapped in
                    // quotes.
                    VBStatement statement = new VBStatementConst(ParaFlagsVar.Add(variableText, "\"" + temp.Flag + "\""));
                    stmts.AddStatement(statement);
                }
            }
            // The result is always true, and failures surface only as exceptions.
            return true;
        }

        /// <summary>
        /// 处理方法类型Regex
        /// </summary>
        public static Regex RegexMethod = new Regex(@"([^\(]+)\(([^\(]+)\)",System.Text.RegularExpressions.RegexOptions.None);
    }
}
