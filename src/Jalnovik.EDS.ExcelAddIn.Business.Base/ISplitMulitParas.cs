using System.Collections.Generic;

using Jalnovik.EDS.ExcelAddIn.DataEntityBase;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// IF-ELSE求解参数时，分割为多个参数
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface ISplitMulitParas<T> where T : EntityBase
    {
        /// <summary>
        /// 求解参数时，分割为多个参数
        /// 分割的新实体只有 PropertyName 不同， 其它属性都相同
        /// </summary>
        /// <param name="srcEntity">原始实体</param>
        /// <param name="paras">分割的（平级）名称集合</param>
        /// <returns></returns>
        List<T> SplitMulitParaEntitys(T srcEntity, string[] paras);

        /// <summary>
        /// 在求解时， 判断当前实体对应的属性（一般是if-else属性）名称是否能分割为多个
        /// </summary>
        /// <param name="paraName"></param>
        /// <param name="paras"></param>
        /// <returns></returns>
        bool IsMulitParas(string paraName, out string[] paras);

        /// <summary>
        /// 求解时需要返回的计算结果列（即if-else中的属性）
        /// </summary>
        /// <param name="resultColumnNameList">求解列名，以"||"分割，例如：Mode1||SEL_COMP_CHAR</param>
        /// <returns></returns>
        string[] GetResultColumns(string resultColumnNameList);
    }
}
