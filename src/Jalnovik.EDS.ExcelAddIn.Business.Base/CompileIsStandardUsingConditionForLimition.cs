/*
 * Limit-check variant of the standard-variable guard. It checks only variables that generate an
 * assign flag. If any of those flags is false, the generated code marks the BOM as non-standard,
 * listing the unassigned names, and the function returns False.
 */
using System.Collections.Generic;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Commons;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class CompileIsStandardUsingConditionForLimition : CompileIsStandardUsingCondition
    {
        public CompileIsStandardUsingConditionForLimition(CompileResult result)
            : base(result)
        {
        }

        public override void Compile(VBCompoundStatement ownerFunction, List<ConditionResult> dataList)
        {
            VBAnd ifNnot = new VBAnd();
            List<string> notFoundNames = new List<string>();
            foreach (var v in UsingVariableList)
            {
                // Variables without a generated assign flag are skipped, so a list with none of
                // them emits no guard.
                if (v.IsGenAssignFlag)
                {
                    ifNnot.AddItem(new VBLogicTextFactor(v.AssignFlagProperty.VariableObj.Name));
                    notFoundNames.Add(v.Name);
                }
            }
            if (ifNnot.ItemList.Count > 0)
            {
                VBIf ifFalse = new VBIf();
                ifFalse.LogicExpression = new VBNot(ifNnot);
                // Names are joined by commas into one quoted string literal, for example "a,b" for
                // variables a and b.
                ifFalse.AddStatement(new VBStatementConst(new VBBom().CallFunction("SetStandard", new string[] { "False", "USE_UNSTANDARD_PARAMTER", "\"" + string.Join(",", notFoundNames) + "\"" })));
                ifFalse.AddStatement(new VBReturnStatement("False"));
                ownerFunction.AddStatement(ifFalse);
            }
        }
    }
}
