/*
 * Generates VB code that loads every XY table's rows into DataDictionary. For each entity, a Sub
 * resets DataDictionary(TNo) to a new list and calls chunk Subs, each holding at most 1000 rows.
 * Every row becomes a tempList of key/value pairs, conditions first and then results, which is
 * added to the table's list. A public Sub XYTableFunction calls the per-table Subs in entity
 * order, and all the generated Subs go into FunctionList for base.Compile.
 */
using System;
using System.Collections.Generic;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.Commons.Exceptions;
using Jalnovik.EDS.ExcelAddIn.Core;
using Jalnovik.EDS.ExcelAddIn.Core.VbComplier.VariablesType;
using Jalnovik.EDS.ExcelAddIn.Core.VbComplier.VBModel;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{

    public class CompileForXYTable : CopmileClassBase
    {
        public List<VBVariable> AllVariables { get; set; }
        public List<XYTableEntity> Entities { get; set; }

        public VBFunction CreateFormulaFunc { get; set; }

        /// <summary>
        /// 当前行是公式的参数输入行：PropertyId 第三位 
        /// </summary>
        public int InputParamType { get; set; }

        /// <summary>
        /// 需要检验的函数内引用的参数对象
        /// </summary>
        public List<VBVariable> CheckReferenceParamList { get; set; }
        public Jalnovik.EGI.PlatformService.Contract.Dto.EpdRangeInfoDto MainConfig { get; set; }

        public CompileForXYTable(List<XYTableEntity> list, Jalnovik.EGI.PlatformService.Contract.Dto.EpdRangeInfoDto config)
        {
            MainConfig = config;
            Entities = list;
            // InputParamType defaults to 1 and is not read in this class.
            InputParamType = 1;
            CheckReferenceParamList = new List<VBVariable>();
        }

        /// <summary>
        /// 添加XYTable
        /// </summary>
        public override bool Compile(VBClass vbClassEntity)
        {
            if (Entities == null || Entities.Count <= 0)
            {
                return true;
            }
            if (this.FunctionList == null)
            {
                this.FunctionList = new List<VBFunction>();
            }

            List<VBFunction> funs = new List<VBFunction>();

            ComplieConditionResultList complieCondRes = new ComplieConditionResultList();
            complieCondRes.ClassObject = vbClassEntity;

            VBFunction XYTable = new VBFunction("XYTableFunction");
            XYTable.IsPublic = true;
            XYTable.IsSub = true;
            // XYTableFunction goes into FunctionList first. The per-table and chunk Subs are
            // appended only after the loop.
            FunctionList.Add(XYTable);
            CreateFormulaFunc = XYTable;
            foreach (XYTableEntity xyTableEntity in Entities)
            {
                // TNo "T1" with RowRange X=5 and Y=20 gives the name "AssignXYTableT1r5c20".
                string xyTableFunNamePrefix = string.Format("AssignXYTable{0}r{1}c{2}", xyTableEntity.TNo, xyTableEntity.RowRange.X, xyTableEntity.RowRange.Y);

                VBFunction xyTableFun = new VBFunction(xyTableFunNamePrefix);
                xyTableFun.IsSub = true;
                VBStatementAnnotation annWithEntity = new VBStatementAnnotation(new GenAnnotationInfoForEntity("XYTable", xyTableEntity) { SpecialExplain = xyTableEntity.TNo }.GenAnnotation());
                xyTableFun.Annotation = annWithEntity;

                // Assigning a new list resets the table, so running the Sub again replaces the
                // rows rather than adding to them.
                xyTableFun.AddStatement(new VBStatementConst(string.Format("DataDictionary(\"{0}\") = New List(Of IList(Of KeyValuePair(Of String, String)))", xyTableEntity.TNo)));
                xyTableFun.AddStatement(new VBStatementConst("Dim tempList As IList(Of KeyValuePair(Of String, String))"));

                #region generate xytable data

                // With a null Condition, the per-table Sub only resets the table to an empty list.
                if (xyTableEntity.Condition != null)
                {
                    VBFunction conditionFun = null;
                    for (int j = 0; j < xyTableEntity.Condition.Count; j++)
                    {
                        // A new chunk starts at rows 0, 1000, 2000 and so on. The name is built by
                        // string concatenation of j/1000 and a literal 1, so j=0 gives "_01",
                        // j=1000 gives "_11" and j=11000 gives "_111".
                        if (j % 1000 == 0)
                        {
                            conditionFun = new VBFunction(xyTableFunNamePrefix + '_' + (j / 1000) + (1)) { IsSub = true };
                            // Each chunk declares its own tempList, because a local declared in
                            // the per-table Sub is not visible inside another Sub.
                            conditionFun.AddStatement(new VBStatementConst("Dim tempList As IList(Of KeyValuePair(Of String, String))"));
                            xyTableFun.AddStatement(conditionFun.GenCallStatement());
                            // Chunk Subs are added to funs before their per-table Sub, which is
                            // added at the end of its loop pass.
                            funs.Add(conditionFun);
                        }

                        ConditionResult conditionResult = xyTableEntity.Condition[j];
                        // A fresh list is made for each row, so rows never share pairs.
                        conditionFun.AddStatement(new VBStatementConst("tempList = New List(Of KeyValuePair(Of String, String))"));

                        #region condition result data
                        if (conditionResult.Conditions != null)
                        {
                            CustomKeyValuePair customKeyValueConditionValue;
                            int conditionValueCount = conditionResult.Conditions.Count;
                            for (int m = 0; m < conditionValueCount; m++)
                            {
                                customKeyValueConditionValue = conditionResult.Conditions[m];
                                // Keys and values are emitted through StringLiteral, so every pair
                                // is stored as a string.
                                conditionFun.AddStatement(new VBStatementConst("tempList.Add(New KeyValuePair(Of String, String)(" + VBCodeGenMisc.StringLiteral(customKeyValueConditionValue.Key) + ", " + VBCodeGenMisc.StringLiteral(customKeyValueConditionValue.Value) + "))"));
                            }
                        }
                        #endregion
                        #region generate result data
                        if (conditionResult.Results != null)
                        {
                            CustomKeyValuePair customKeyValueConditionValue;
                            int conditionValueCount = conditionResult.Results.Count;
                            for (int m = 0; m < conditionValueCount; m++)
                            {
                                customKeyValueConditionValue = conditionResult.Results[m];
                                conditionFun.AddStatement(new VBStatementConst("tempList.Add(New KeyValuePair(Of String, String)(" + VBCodeGenMisc.StringLiteral(customKeyValueConditionValue.Key) + ", " + VBCodeGenMisc.StringLiteral(customKeyValueConditionValue.Value) + "))"));
                            }
                        }
                        #endregion

                        conditionFun.AddStatement(new VBStatementConst(string.Format("DataDictionary(\"{0}\").Add(tempList)", xyTableEntity.TNo)));
                    }
                }
                #endregion
                funs.Add(xyTableFun);
                XYTable.AddStatement(xyTableFun.GenCallStatement());
            }
            FunctionList.AddRange(funs);
            return base.Compile(vbClassEntity);
        }
    }
}
