/*
 * Generates VB code for an entity whose configured condition column holds a list of condition
 * results. Compile finds that column and compiles the entity's non-table columns through the base
 * compiler. It then builds an If/ElseIf/Else structure over the results with
 * ComplieConditionResultList and finally either emits a plain call of the created function or
 * hands off to DealReturnValue. When no condition column or no results exist, the whole entity
 * goes through the base Compile instead. ResultCompiler, OwnerClass, VariableList, FunctionName
 * and optionally ReturnValueParser must be set before Compile, because they are copied into the
 * result compiler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.Commons.Data;
using Jalnovik.EDS.ExcelAddIn.Commons.ViewException;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Velririx.EDS.ExcelAddIn.LanguagePackage;
using Jalnovik.EDS.ExcelAddIn.AddIn;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 对一个对象，
    /// 1.其中一个属性存储了查询条件(比如省级,地级等)。
    /// 2.然后按照某种查询条件，查找符合条件的项。
    /// 3.使用查询结果(如:功能定义行数)或则调用剩下的属性的代码生成。
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CompileForConditon<T> : CompileEntityBase<T>
    {
        /// <summary>
        /// 是否不接收返回值.
        /// </summary>
        public bool NoRet;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="rangeName">Excel范围名称</param>
        public CompileForConditon(String rangeName)
            : base(rangeName)
        { }

        /// <summary>
        /// 结果处理者
        /// </summary>
        public CompileResult ResultCompiler
        {
            get;
            set;
        }

        /// <summary>
        /// 生成代码生成函数名称部分。
        /// </summary>
        public string FunctionName
        {
            get;
            set;
        }

        /// <summary>
        /// 代码生成函数所属的类。
        /// </summary>
        public VBClass OwnerClass
        {
            get;
            set;
        }

        /// <summary>
        /// 本次生成的所有变量列表
        /// </summary>
        public List<VBVariable> VariableList
        {
            get;
            set;
        }

        /// <summary>
        /// 对返回值处理的Parser
        /// </summary>
        public CompileForTableComputeReturnValue ReturnValueParser
        {
            get;
            set;
        }

        /// <summary>
        /// 编译对象
        /// </summary>
        /// <param name="obj"></param>
        public override void Compile(T obj)
        {
            EntityObject = obj;
            string columnName;
            //Step1: 查询条件代码生成
            CompileAttribute conditionAttribute = FindCondition(ExcelRangeName, PropCompileInfo, out columnName);
            List<ConditionResult> conditionResults = new List<ConditionResult>();
            // columnName is null when no condition column is configured. Otherwise the property of
            // that name is read and must be a List<ConditionResult>; any other type becomes null
            // through the as cast.
            conditionResults = (columnName == null) ? null : GetPropValue(typeof(T).GetProperty(columnName)) as List<ConditionResult>;
            // A null or empty result list falls back to compiling every column normally and skips
            // all the condition code below.
            if (conditionResults == null || conditionResults.Count < 1)
            {
                //Step1-1: 不满足查询条件
                base.Compile(obj);
                return;
            }
            //Step2: 不是Table型的生成。
            List<CompileAttribute> NotTableResult = AttributeFinder.CollectNotTableResultCompileInfo(ExcelRangeName, PropCompileInfo);
            if (NotTableResult != null && NotTableResult.Count > 0)
            {
                // PropCompileInfo is swapped out for the duration of base.Compile, so the base
                // compiler sees only the non-table columns, and then it is restored for later use.
                List<CompileAttribute> temporaryCompileInfo = this.PropCompileInfo;
                this.PropCompileInfo = NotTableResult;
                base.Compile(obj);
                this.PropCompileInfo = temporaryCompileInfo;
            }

            //Step3: 查询条件的If,ElseIF,Else返回代码生成
            ComplieConditionResultList resultCompiler = new ComplieConditionResultList();
            resultCompiler.ClassObject = this.OwnerClass;
            resultCompiler.DataList = conditionResults;
            resultCompiler.VariableList = this.VariableList;
            resultCompiler.FunctionNamePrefix = this.FunctionName;
            resultCompiler.ResultDealer = this.ResultCompiler;
            // Without a matching condition attribute, ConditionParaList is left unset on the
            // result compiler.
            if (conditionAttribute != null)
            {
                string dicName = conditionAttribute.BomMemberName;
                bool isMember = conditionAttribute.IsInMember();
                // The condition parameters live in a Dictionary(Of String, String) variable named
                // after the attribute's BOM member name and owned by BomVariable. Whether it is a
                // BOM member follows the attribute.
                resultCompiler.ConditionParaList = new VBDictionaryVariable(dicName, new ClassType("Dictionary(Of String, String)"));
                resultCompiler.ConditionParaList.Owner = this.BomVariable;
                resultCompiler.ConditionParaList.IsBomMemberVariable = isMember;
            }
            resultCompiler.Compile();
            //Step4: 处理返回值的情况。
            if (this.ReturnValueParser == null)
            {
                // With no parser the created function is called with an empty string literal as
                // its argument, and nothing receives its result.
                OwnerFunction.AddStatement(resultCompiler.ResultDealer.CreatedFunction.GenCallStatement("\"\""));
            }
            else
            {
                DealReturnValue();
            }
        }

        /// <summary>
        /// 对返回值的处理.
        /// </summary>
        protected virtual void DealReturnValue()
        {

        }

        /// <summary>
        /// 查询条件代码生成
        /// </summary>
        /// <param name="rangeName"></param>
        /// <param name="propCompileInfo"></param>
        /// <param name="columnName">查询条件对应的配置名称</param>
        /// <returns></returns>
        public static CompileAttribute FindCondition(string rangeName, List<CompileAttribute> propCompileInfo, out string columnName)
        {
            //Step1: 查询条件代码生成
            EpdColumnConfigDto column = AttributeFinder.GetConditionColumn(rangeName);
            if (column == null)
            {
                columnName = null;
                // A missing column configuration is logged with a timestamp and the range name
                // rather than thrown, and the null return makes Compile fall back to the base
                // path.
                EdsLoggers.Error("EdsLogger", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + rangeName + "，" + string.Format(LanguageHelper.GetString("EntityCodeGen_RangeConfigNotExsitTableColumnConfig")), false);
                return null;
            }
            columnName = column.Name;
            // This returns the first attribute whose ColumnName equals the configured column, or
            // null when none matches, while columnName is still set to the column's name.
            return (from ppppp in propCompileInfo
                    where ppppp.ColumnName == column.Name
                    select ppppp).FirstOrDefault();
        }
    }
}
