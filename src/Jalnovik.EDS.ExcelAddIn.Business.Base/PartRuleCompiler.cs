/*
 * Base for part-rule compilers: a subclass implements Compile for a file type, Initialize records
 * the DLL directory, and GetDll returns the bytes in _data, which stay null until a subclass
 * assigns them.
 */
using System.Collections.Generic;
using Jalnovik.EDS.ExcelAddIn.Commons.Data;
using Jalnovik.EDS.ExcelAddIn.Core.Const;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public abstract class PartRuleCompiler : IPartRuleCompiler
    {
        #region IPartRuleCompiler 成员

        protected string _dllDirectory;

        protected List<ErrorInformation> _errorInfo;

        protected byte[] _data;

        public abstract bool Compile(FileTypeFlag fileType);

        public void Initialize(string dllFileDir)
        {
            _dllDirectory = dllFileDir;
        }

        public string GetErrorInfo()
        {
            return null;
        }

        public byte[] GetDll()
        {
            return _data;
        }

        #endregion
    }
}
