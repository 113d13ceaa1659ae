using System;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    [Serializable]
    public class CompilerException : Exception
    {
        /// <summary>
        /// 异常出现的地方
        /// </summary>
        public enum ExceptionOccurPlace
        {
            /// <summary>
            /// 读取数据失败
            /// </summary>
            ReadFailed,
            /// <summary>
            /// 生成代码失败
            /// </summary>
            GenCodeFailed,
            /// <summary>
            /// 生成DLL失败
            /// </summary>
            GenDllFailed,
            /// <summary>
            /// 保存DB失败
            /// </summary>
            SaveDBFailed,
            /// <summary>
            /// 程序错误
            /// </summary>
            Unknown
        }

        /// <summary>
        /// 异常出现的地方
        /// </summary>
        public ExceptionOccurPlace OccurPlace { get; set; }

        /// <summary>
        /// 出错的文件类型
        /// </summary>
        public Jalnovik.EDS.ExcelAddIn.Core.Const.FileTypeFlag FileType { get; set; }

        /// <summary>
        /// 日志信息
        /// </summary>
        public string LogMessage { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="message">异常信息</param>
        /// <param name="inner">内部异常</param>
        public CompilerException(string message, Exception inner)
            : base(message, inner)
        {
            OccurPlace = ExceptionOccurPlace.Unknown;  
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="place">出错地点</param>
        /// <param name="message">异常信息</param>
        /// <param name="inner">内部异常</param>
        /// <param name="fileType">出错的文件类型</param>
        /// <param name="logMessage">日志信息</param>
        public CompilerException(ExceptionOccurPlace place, string message, Exception inner, Jalnovik.EDS.ExcelAddIn.Core.Const.FileTypeFlag fileType, string logMessage)
            : base(message, inner)
        {
            OccurPlace = place;
            FileType = fileType;
            LogMessage = logMessage;
        }
    }
}
