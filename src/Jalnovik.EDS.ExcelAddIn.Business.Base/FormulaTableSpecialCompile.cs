/*
 * Adds a guard to the function being compiled. When variables that are both in
 * CheckReferenceParamList and used by the condition carry assignment flags, the function returns
 * False unless all of those flags are set.
 */
using System.Collections.Generic;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Commons;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class FormulaTableSpecialCompile : CompileIsStandardUsingCondition
    {
        public FormulaTableSpecialCompile(CompileResult result)
            : base(result)
        {
        }

        public List<VBVariable> CheckReferenceParamList { get; set; }

        public override void Compile(VBCompoundStatement ownerFunction, List<ConditionResult> dataList)
        {
            //---------设计思路---------------
            //1.遍历使用变量列表，如果本方法中赋值了变量，产生的赋值标志变量则是原变量的赋值标志变量；
            //2.判断原变量赋值标志变量是否在CheckReferenceParamList中，包含则将原来变量替换为它的赋值标志变量。

            var referencedVariables = CheckReferenceParamList.Intersect(UsingVariableList);
            // CheckReferenceParamList must be assigned before Compile, or the Intersect above
            // throws; matched variables without an assignment flag add nothing.
            VBAnd and = new VBAnd();
            foreach (var v in referencedVariables)
            {
                if (v.IsGenAssignFlag)
                {
                    and.AddItem(new VBLogicTextFactor(v.AssignFlagProperty.VariableObj.Name));
                }
            }
            if (and.ItemList.Count > 0) // 如果查询变量被赋值过，则进行如下判断（表达式相等查询被判别为取值公式）
            {
                var ifStatement = new VBIf();
                ifStatement.LogicExpression = new VBNot(and);
                // With flag variables a and b, the guard tests Not (a And b) and returns False
                // when that holds.
                ifStatement.AddStatement(new VBReturnStatement("False"));
                ownerFunction.AddStatement(ifStatement);
            }
        }
    }
}
