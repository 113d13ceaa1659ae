/*
 * Compile result for BOM table functions: it installs the standard-variable check as its special
 * compile step, returns the no-row-selected code when all conditions fail, and types the function
 * with the BOM result enum.
 */
using System;
using Jalnovik.EDS.ExcelAddIn.Core.Const;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class CompileBomResult : CompileResult
    {
        public CompileBomResult()
        {
            SpecialCompile = new CompileIsStandardUsingCondition(this);
        }

        public override void GenAllConditionFalseCode(VBCompoundStatement stmts)
        {
            stmts.AddStatement(new VBReturnStatement(EnumBomTableComputeResult.NONE_ROW_SELECTED));
        }

        public override VBFunction CreateFunction(String name)
        {
            _createdFunction = new VBFunction(name);
            // The loop indexer becomes a parameter only after SetLoopIndexer has received a
            // non-null value.
            if (Has3DLoop)
            {
                _createdFunction.AddParameter(LoopIndexer);
            }
            _createdFunction.ReturnType = EnumBomTableComputeResult.GetDataType();
            return _createdFunction;
        }


    }
}
