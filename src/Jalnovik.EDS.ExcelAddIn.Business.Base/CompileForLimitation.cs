/*
 * Builds a public overriding Boolean VB function "CheckLimitation" that returns True when any
 * limitation's condition holds. Each limitation's condition is compiled by
 * ComplieConditionResultList into its own function, named CheckLimitation1, CheckLimitation2 and
 * so on, and annotated with the source row range. The calls to these functions are then chained
 * with OrElse into the single return expression. VariableList must be set before Compile, because
 * it is handed to every condition compile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.Core.VbComplier.VBModel;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Velririx.EDS.ExcelAddIn.LanguagePackage;
using Jalnovik.EDS.ExcelAddIn.Core.VbComplier.VariablesType;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class CompileForLimitation : CopmileClassBase
    {

        public List<LimitationEntity> Limitations { get; set; }

        public List<VBVariable> VariableList { get; set; }

        public CompileForLimitation(List<LimitationEntity> limitations)
        {
            Limitations = limitations;
        }

        public override bool Compile(VBClass vbClassEntity)
        {
            if (this.FunctionList == null)
            {
                this.FunctionList = new List<VBFunction>();
            }

            #region CreateLimitations Function

            VBFunction functionLimitation = new VBFunction("CheckLimitation");
            functionLimitation.IsOverride = true;
            functionLimitation.IsPublic = true;
            functionLimitation.IsSub = false;
            functionLimitation.ReturnType = new BooleanType();

            List<VBFunction> vbfuncList = new List<VBFunction>();

            int prefix = 1;


            // Limitations are processed in list order, so the numbering of the generated functions
            // follows the row order of the list.
            foreach (LimitationEntity limitation in Limitations)
            {
                if (limitation.Condition == null)
                {
                    // A limitation without a condition stops the whole compile with a localized
                    // error that reports its RowRange X and Y.
                    throw new Exception(string.Format(LanguageHelper.GetString("CompileForPublic_LocatedLineBetweenRecordNotSetConditions"), limitation.RowRange.X, limitation.RowRange.Y));
                }
                ComplieConditionResultList complieCondRes = new ComplieConditionResultList();
                complieCondRes.ClassObject = vbClassEntity;
                complieCondRes.DataList = limitation.Condition;
                // The post-increment starts at 1, so the first limitation yields prefix
                // "CheckLimitation1" and the second "CheckLimitation2".
                complieCondRes.FunctionNamePrefix = functionLimitation.Name + (prefix++);
                complieCondRes.ResultDealer = new CompileLimitionResult();
                complieCondRes.VariableList = VariableList;
                complieCondRes.Compile();
                complieCondRes.ResultDealer.CreatedFunction.Annotation = new VBStatementAnnotation(new GenAnnotationInfoForEntity("Limitation", limitation).GenAnnotation());
                vbfuncList.Add(complieCondRes.ResultDealer.CreatedFunction);
            }
            string subCall = string.Empty;
            string op = " OrElse ";
            // With functions A, B and C, the first pass sets subCall to A's call and combines it
            // with B. The second pass appends C, giving A OrElse B OrElse C. On the last pass next
            // is null, so nothing is added.
            for (int i = 0; i < vbfuncList.Count; i++)
            {
                VBFunction current = vbfuncList[i];
                VBFunction next = null;
                if (i + 1 < vbfuncList.Count)
                {
                    next = vbfuncList[i + 1];
                }
                if (string.IsNullOrEmpty(subCall))
                {
                    subCall = current.GenCallString();
                }

                if (next != null)
                {
                    subCall = VBCodeGenMisc.BinaryExp(subCall, op, next.GenCallString());
                }
                subCall.TrimEnd(op.ToArray());
            }

            // With no limitations, no call string is built, so CheckLimitation returns the literal
            // False.
            if (string.IsNullOrEmpty(subCall))
            {
                subCall = "False";
            }
            VBReturnStatement retStatement = new VBReturnStatement(subCall);
            functionLimitation.Body.AddStatement(retStatement);
            vbClassEntity.AddFucntion(functionLimitation);
            #endregion

            return true;
        }

    }
}
