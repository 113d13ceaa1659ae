/*
 * Extends the condition compiler so that, once the condition-result function exists, its call is
 * written into the owner function. DealReturnValue declares a local for each parameter of the
 * created function, skipping names already declared, and collects the names as call arguments. It
 * then either stores the call's result in a local and passes that local on to a table compute
 * result parser, or, when NoRet is set, writes the call as a bare statement. It runs from the base
 * Compile only after ResultCompiler has produced CreatedFunction.
 */
using System.Collections.Generic;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Core.Utils;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 生成执行以下步骤：
    /// Step1: 查询定义表(查询条件:行数)
    /// Step2: 根据结果Table型结果，生成相应的函数
    /// Step3: 在Select函数中，根据返回的行数Return相应的Function计算结果
    /// </summary>
    /// <typeparam name="T">参数对象类型</typeparam>
    public class CompileForBomTable<T> : CompileForConditon<T>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="rangeName"></param>
        public CompileForBomTable(string rangeName)
            : base(rangeName)
        {
        }

        /// <summary>
        /// 对返回值的处理
        /// </summary>
        protected override void DealReturnValue()
        {
            VBFunction func = ResultCompiler.CreatedFunction;
            List<string> paraList = new List<string>();
            // Each parameter of the generated function is redeclared in the owner function under
            // the same name, so the call's arguments resolve. Nullable number locals start at 1.
            if (ResultCompiler.CreatedFunction.ParamList != null && ResultCompiler.CreatedFunction.ParamList.Count > 0)
            {
                foreach (VBFunctionParam param in ResultCompiler.CreatedFunction.ParamList)
                {
                    VBLocalVariablaDeclare lvd = new VBLocalVariablaDeclare();
                    lvd.Data = param.VariableObj;
                    if (lvd.Data.Type is NullableNumberDataType)
                    {
                        lvd.InitialValue = "1";
                    }
                    // The name check against existing local declarations stops a second
                    // declaration when the same parameter appears again. The name is still added
                    // to paraList every time, which keeps the argument order.
                    if (OwnerFunction.Body.Statements.Any(o => o is VBLocalVariablaDeclare && (o as VBLocalVariablaDeclare).Data.Name == param.VariableObj.Name) == false)
                    {
                        OwnerFunction.AddStatement(lvd);
                    }
                    paraList.Add(param.VariableObj.Name);
                }
            }
            if (!NoRet)
            {
                VBLocalVariablaDeclare instance = new VBLocalVariablaDeclare();
                // The result local is "ret" plus the function name, for example retSelectAr2to5
                // for SelectAr2to5, and it is initialized with the call.
                instance.Data = new VBVariable("ret" + func.Name, func.ReturnType);
                instance.InitialValue = ResultCompiler.CreatedFunction.GenCallString(paraList.ToArray());
                OwnerFunction.AddStatement(instance);
                // Only a CompileForTableComputeResult parser is run here; other parser kinds get
                // no further code generation.
                if (ReturnValueParser is CompileForTableComputeResult)
                {
                    CompileForTableComputeResult typeFix = ReturnValueParser as CompileForTableComputeResult;
                    VBVariable log = new VBVariable("log", new StringDataType()); //var log as string
                    // The parser receives the range name, a new string variable named log, the
                    // owner function and the ret variable, which it reads the result from. All are
                    // assigned before Compile.
                    typeFix.RangeName = ExcelRangeName;
                    typeFix.LogValue = log;
                    typeFix.OwnerFunction = OwnerFunction;
                    typeFix.ReturnValue = instance.Data;
                    typeFix.Compile();
                }
            }
            else
            {
                // With NoRet the call is a standalone statement and its result is discarded.
                OwnerFunction.AddStatement(new VBStatementConst(ResultCompiler.CreatedFunction.GenCallString(paraList.ToArray())));
            }
        }
    }
}
