/*
 * Compiles entity objects and result rows into BOM assignment statements. It pairs
 * CompileAttribute metadata, collected for the generic type and an Excel range name, with values
 * and hands each pair to BomAssignmentHelper. CompileEntityBase works on one entity at a time and
 * writes into OwnerFunction's body, which must be set before Compile is called.
 * XResultCompileResult takes the key/value results of the current Data row and matches each key to
 * an attribute by column name, ignoring case. It then appends the assignments to a statement list
 * the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.Core.Utils;
using Jalnovik.EDS.ExcelAddIn.Business.VBGen;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Velririx.EDS.ExcelAddIn.LanguagePackage;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 编译结果集每一行运算表达式
    /// </summary>
    public class CompileEntityBase<T>
    {
        protected List<CompileAttribute> PropCompileInfo;
        /// <summary>
        /// Attributes are collected once here, so every later Compile call reuses the same list.
        /// BomVariable starts as an empty VBVariable until a caller replaces it.
        /// </summary>
        public CompileEntityBase(string rangeName)
        {
            this.ExcelRangeName = rangeName;
            this.BomVariable = new VBVariable();
            PropCompileInfo = AttributeFinder.CollectCompileInfo(typeof(T),rangeName);
        }
        /// <summary>
        /// 当前要使用的Bom的成员。
        /// </summary>
        public VBVariable BomVariable { get; set; }
        /// <summary>
        /// 当前要操作的方法
        /// </summary>
        public VBFunction OwnerFunction { get; set; }
        protected T EntityObject { get; set; }
        protected string ExcelRangeName { get; set; }
        /// <summary>
        /// FetchValue's result is cast with as string, so a non-string value reaches the helper as
        /// null.
        /// </summary>
        public virtual void CompileForOneProp(CompileAttribute info)
        {
            if (info != null && !info.IsCondition())
            {
                BomAssignmentHelper.GenStatementForOnePropHelper(OwnerFunction.Body, BomVariable, info.FetchValue(EntityObject) as string,info);
            }
        }
        protected object GetPropValue(System.Reflection.PropertyInfo prop)
        {
            return prop.GetValue(this.EntityObject,
                        System.Reflection.BindingFlags.GetProperty, null, null, null);
        }
        public virtual void Compile(T obj)
        {
            // EntityObject is stored first because CompileForOneProp reads it. Entities derived
            // from EntityBase get an annotation statement ahead of their assignments.
            EntityObject = obj;
            if (obj is EntityBase)
            {
                VBStatement comment = new VBStatementAnnotation(new GenAnnotationInfoForEntity(ExcelRangeName, obj as EntityBase).GenAnnotation());
                OwnerFunction.Body.AddStatement(comment);
            }
            foreach (CompileAttribute info in PropCompileInfo)
            {
                this.CompileForOneProp(info);
            }
        }
    }

    /// <summary>
    /// Unlike CompileEntityBase, this class collects attributes at generation time rather than in
    /// the constructor. VBBomVariable must be set before GenResultCode is called.
    /// </summary>
    public class XResultCompileResult<T> : CompileBomResult
    {
        protected List<CompileAttribute> PropCompileInfo;
        public XResultCompileResult(string rangeName)
        {
            this.ExcelRangeName = rangeName;
        }
        protected string ExcelRangeName { get; set; }
        public VBVariable VBBomVariable { get; set; }
        public override void GenResultCode(VBCompoundStatement stmts, bool isFormula3D)
        {
            PropCompileInfo = AttributeFinder.CollectCompileInfo(typeof(T), ExcelRangeName);
            // Results are processed in MemberUsage order. Null keys, and keys with no matching
            // attribute, are dropped.
            List<CompileAttribute> resultCompileInfos = Data.Results.Where(o => o.Key != null).Select(this.CompileInfoExpression).Where(o => o != null).OrderBy(o => o.MemberUsage).ToList();
            foreach (CompileAttribute compileInfo in resultCompileInfos)
            {
                // When two result keys differ only in case, only the first key's value is used.
                CustomKeyValuePair resultItem = Data.Results.FirstOrDefault(o => o.Key != null && o.Key.ToUpper() == compileInfo.ColumnName.ToUpper());
                if (resultItem != null)
                {
                    BomAssignmentHelper.GenStatementForOnePropHelper(stmts, VBBomVariable, resultItem.Value, compileInfo);
                }
            }
            
            // The generated code always ends by returning ONE_ROW_SELECTED.
            stmts.AddStatement(new VBReturnStatement(EnumBomTableComputeResult.ONE_ROW_SELECTED));
        }

        private CompileAttribute CompileInfoExpression(CustomKeyValuePair o)
        {
            return PropCompileInfo.FirstOrDefault(ppp => ppp.ColumnName.ToUpper() == o.Key.ToUpper());
        }
    }
}
