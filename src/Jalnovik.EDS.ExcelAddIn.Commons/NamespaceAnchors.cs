// The first commit names these namespaces in `using` lines but uses no type of them;
// each needs one type so that it exists.
namespace Jalnovik.EDS.ExcelAddIn.Commons.DTO
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Jalnovik.EDS.ExcelAddIn.Commons.Exceptions
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Jalnovik.EDS.ExcelAddIn.Commons.Map
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Jalnovik.EDS.ExcelAddIn.Business.VBGen
{
    internal static class NamespaceAnchor
    {
    }
}
