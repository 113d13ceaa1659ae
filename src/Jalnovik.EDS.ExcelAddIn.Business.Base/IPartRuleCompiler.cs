/*
 * Compiler contract: set a DLL directory, compile per file type, return error text or DLL bytes.
 */
using Jalnovik.EDS.ExcelAddIn.Core.Const;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public interface IPartRuleCompiler
    {
        void Initialize(string dllFileDir);

        bool Compile(FileTypeFlag fileType);

        string GetErrorInfo();

        byte[] GetDll();
    }
}
