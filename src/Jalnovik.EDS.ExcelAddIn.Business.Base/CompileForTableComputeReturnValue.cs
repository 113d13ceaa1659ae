/*
 * Base holder for a table-compute return-value compile step: it keeps the owning generated
 * function and the chosen return variable, and its Compile does nothing unless a subclass
 * overrides it.
 */
namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class CompileForTableComputeReturnValue
    {
        /// <summary>
        /// 编译函数
        /// </summary>
        /// <returns></returns>
        public virtual void Compile()
        {
        }

        /// <summary>
        /// 编译主函数
        /// </summary>
        public VBFunction OwnerFunction
        {
            get;
            set;
        }

        /// <summary>
        /// 编译后的有效返回值
        /// </summary>
        public VBVariable ReturnValue
        {
            get;
            set;
        }
    }
}
