using System;
using System.Collections.Generic;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 编译出错的异常
    /// </summary>
    public class FormulaCompileException : Exception
    {
        /// <summary>
        /// 公式与位置对应表.
        /// </summary>
        public readonly IList<FormulaValueStatement> ErrorValues;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="statements"></param>
        public FormulaCompileException(IList<FormulaValueStatement> statements)
        {
            ErrorValues = statements;
        }
    }
}
