/*
 * Base compile result for generated VB functions. CreateFunction builds and stores the function,
 * adding the loop indexer as a parameter when SetLoopIndexer has set one. GenResultCode and
 * GenAllConditionFalseCode emit the returns for the matched and no-match cases. Subclasses
 * override these and place a guard object in SpecialCompile; the base leaves it null.
 */
using System;
using Jalnovik.EDS.ExcelAddIn.Commons;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 编译结果
    /// </summary>
    public class CompileResult
    {
        /// <summary>
        /// Set only by CreateFunction (here or in subclasses); CreatedFunction stays null until
        /// that call.
        /// </summary>
        protected VBFunction _createdFunction = null;
        bool _has3DLoop = false;

        /// <summary>
        /// 在等式右侧判断有否Bom的代表行号选择
        /// </summary>
        public CompileIsStandardUsingCondition SpecialCompile { get; set; }

        public CompileResult()
        {
            _createdFunction = null;
            SpecialCompile = null;
        }

        /// <summary>
        /// 最终生成的函数
        /// </summary>
        public VBFunction CreatedFunction
        {
            get { return _createdFunction; }
        }

        /// <summary>
        /// 编译的数据
        /// </summary>
        public ConditionResult Data
        {
            get;
            set;
        }

        /// <summary>
        /// 是否有3d循环
        /// </summary>
        public bool Has3DLoop
        {
            get { return _has3DLoop; }
        }

        public VBFunctionParam LoopIndexer
        {
            get { return _loopIndex; }
        }
        VBFunctionParam _loopIndex;

        /// <summary>
        /// Call before CreateFunction so the indexer is added as a parameter; once a non-null value
        /// is set, Has3DLoop stays true.
        /// </summary>
        public void SetLoopIndexer(VBFunctionParam param)
        {
            // A null argument is ignored, so an indexer set earlier is kept.
            if (param != null)
            {
                _loopIndex = param;
                _has3DLoop = true;
            }
        }

        /// <summary>
        /// 生成返回时的结果语句，一类为bom表找中，另一类则为用单位对应属性找行
        /// </summary>
        public virtual void GenResultCode(VBCompoundStatement stmts,bool isFormula3D)
        {
            stmts.AddStatement(new VBReturnStatement("True"));
        }

        public virtual void GenAllConditionFalseCode(VBCompoundStatement stmts)
        {
            stmts.AddStatement(new VBReturnStatement("False"));
        }

        /// <summary>
        /// Each call replaces the previously stored function.
        /// </summary>
        public virtual VBFunction CreateFunction(String name)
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
