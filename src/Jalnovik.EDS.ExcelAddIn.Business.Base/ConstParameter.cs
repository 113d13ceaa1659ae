namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 参数代码表中参数用途
    /// </summary>
    public class ConstParameter
    {
        ///<summary>输入参数</summary>
        public const int InputParam = 1;
        ///<summary>输入支线参数</summary>
        public const int BranchInputParam = 2;
        ///<summary>内部参数</summary>
        public const int InternalParam = 0;
        ///<summary>内部支线参数</summary>
        public const int BranchInternalParam = 3;

    }
}
