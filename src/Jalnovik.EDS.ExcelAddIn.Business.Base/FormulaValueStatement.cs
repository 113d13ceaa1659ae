namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 表达式类.
    /// </summary>
    public class FormulaValueStatement
    {
        /// <summary>
        /// 表达式所在行
        /// </summary>
        public int RowIndex;

        /// <summary>
        /// 表达式所在列
        /// </summary>
        public int ColumnIndex;

        /// <summary>
        /// 表达式内容
        /// </summary>
        public string Content;

        /// <summary>
        /// 代码错误信息.
        /// </summary>
        public string ErrorMsg;

        /// <summary>
        /// 内部Param
        /// </summary>
        public string InternalParam;

        /// <summary>
        /// 内部Param变量类型
        /// </summary>
        public string InternalParamType;

        /// <summary>
        /// 构造.
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="columnIndex"></param>
        /// <param name="content"></param>
        /// <param name="errorMsg"></param>
        /// <param name="internalParam"></param>
        /// <param name="internalParamType"></param>
        public FormulaValueStatement(int rowIndex, int columnIndex, string content, string errorMsg, string internalParam, string internalParamType)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
            Content = content;
            ErrorMsg = errorMsg;
            InternalParam = internalParam;
            InternalParamType = internalParamType;
        }

        /// <summary>
        /// 构造.
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="columnIndex"></param>
        /// <param name="content"></param>
        /// <param name="errorMsg"></param>
        public FormulaValueStatement(int rowIndex, int columnIndex, string content, string errorMsg)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
            Content = content;
            ErrorMsg = errorMsg;
        }

        /// <summary>
        /// 构造
        /// </summary>
        public FormulaValueStatement()
        {
        }
    }
}
