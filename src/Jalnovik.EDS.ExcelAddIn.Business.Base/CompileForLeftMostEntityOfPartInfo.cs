/*
 * Changes how a single property is compiled for this entity kind. A quantity property is assigned
 * from the variable stored under the "QT" key of TableTypeDictionary, and the assignment is
 * written into OwnerFunction's body on BomVariable. When the dictionary is missing, the key is
 * absent or the attribute is not a quantity, the base class compiles the property.
 */
using System.Collections.Generic;
using Jalnovik.EDS.ExcelAddIn.Commons;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
/// <summary>
/// Bom元素的属性，由一堆p开头的Range所定义，后面模式是p.text.order1.order2, order1和order2都可以按先后定义该p开头的配置
/// </summary>
/// <typeparam name="T"></typeparam>
    public class CompileForLeftMostEntityOfPartInfo<T>:CompileEntityBase<T>
    {
        public CompileForLeftMostEntityOfPartInfo(string rangeName):base(rangeName)
        {
        }

        /// <summary>
        /// Set by the caller; while it is null, every property uses the base compilation.
        /// </summary>
        public Dictionary<string, VBFunctionParam> TableTypeDictionary{get;set;}

        public override void CompileForOneProp(CompileAttribute info)
        {
            if(TableTypeDictionary!=null && info!=null && info.IsQty() && TableTypeDictionary.ContainsKey("QT"))
            {
                var vv = TableTypeDictionary["QT"];
                BomAssignmentHelper.GenStatementForOnePropHelper(OwnerFunction.Body, BomVariable,
                  vv.VariableObj.GetFullName(true), info);
            }
            else
            base.CompileForOneProp(info);
         }
    }
}
