/*
 * Compile result for limit functions: it installs the limit-variant standard-variable guard and
 * produces a Boolean function that returns False when all conditions fail, taking the loop indexer
 * as a parameter when one was set.
 */
using System;
using Jalnovik.EDS.ExcelAddIn.Core.Const;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class CompileLimitionResult : CompileResult
    {
        public CompileLimitionResult()
        {
            SpecialCompile = new CompileIsStandardUsingConditionForLimition(this);
        }

        public override void GenAllConditionFalseCode(VBCompoundStatement stmts)
        {
            stmts.AddStatement(new VBReturnStatement("False"));
        }

        public override VBFunction CreateFunction(String name)
        {
            _createdFunction = new VBFunction(name);
            if (Has3DLoop)
            {
                _createdFunction.AddParameter(LoopIndexer);
            }
            _createdFunction.ReturnType = new BooleanType();
            return _createdFunction;
        }
    }
}
