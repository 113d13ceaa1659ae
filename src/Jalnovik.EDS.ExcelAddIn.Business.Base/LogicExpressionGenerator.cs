/*
 * Builds the logic factor for a comma expression from its items. NormalGenerator gives each item
 * the shared Variable and Has3DLoop flag, asks the item for its own factor, and joins several
 * factors with VBOr. NotNormalGenerator negates that result. Both properties must be assigned
 * before Generate, because GenItem copies them onto every item.
 */
using System.Collections.Generic;
using Jalnovik.EDS.ExcelAddIn.Core.Utils;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 生成符合逻辑命题的表达式
    /// </summary>
    public abstract class LogicExpressionGenerator
    {
        public abstract VBLogicFactor Generate();

        /// <summary>
        /// 是否含有三维运算符 @ &
        /// </summary>
        public bool Has3DLoop { get; set; }

        /// <summary>
        /// 变量
        /// </summary>
        public VBVariable Variable { get; set; }

        /// <summary>
        /// 表达式列表
        /// </summary>
        public List<CommaExpressItem> ItemList { get; set; }

    }



    /// <summary>
    /// 逗号表达式计算类型为ComputeAllPass和ComputeOneFalse的情况
    /// </summary>
    public class NormalGenerator : LogicExpressionGenerator
    {
        public override VBLogicFactor Generate()
        {
            // A single item is returned without an OR wrapper, and an empty list yields an empty
            // VBOr.
            if (ItemList.Count == 1)
            {
                return GenItem(ItemList[0]);
            }

            VBOr vbOr = new VBOr();
            foreach (var item in ItemList)
            {
                vbOr.AddItem(GenItem(item));
            }
            return vbOr;
        }

        private VBLogicFactor GenItem(CommaExpressItem item)
        {
            // Writes to the item object itself, so an item used by several generators keeps the
            // settings of the last one.
            item.IsLoop3D = Has3DLoop;
            item.Variable = Variable;
            return item.GenLogicExpression();
        }


    }

    /// <summary>
    /// 逗号表达式计算类型为ComputeAllFalse和ComputeOneTrue的情况
    /// </summary>
    public class NotNormalGenerator : NormalGenerator
    {
        public override VBLogicFactor Generate()
        {
            return new VBNot(base.Generate());
        }
    }

}
