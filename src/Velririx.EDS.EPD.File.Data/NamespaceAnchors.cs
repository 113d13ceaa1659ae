namespace Velririx.EDS.EPD.File
{
    // Only named in using directives of the first commit (CompilerMangaerBase.cs, FileSave.cs); this placeholder makes the namespace exist.
    internal class NamespaceAnchor
    {
    }
}

namespace Velririx.EDS.Common
{
    // Only named in using directives of the first commit (CompilerMangaerBase.cs, FileSave.cs); this placeholder makes the namespace exist.
    internal class NamespaceAnchor
    {
    }
}

namespace Jalnovik.EDS.ExcelAddIn.EDSSystem.File.Data
{
    // Only named in using directives of the first commit (CompilerMangaerBase.cs, VBTestCodeTester.cs); this placeholder makes the namespace exist.
    internal class NamespaceAnchor
    {
    }
}
