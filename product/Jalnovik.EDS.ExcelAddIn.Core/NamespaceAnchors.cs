// These namespaces are only named in `using` lines of the library and must exist for it to compile;
// nothing in them is used, so each holds one empty internal type.
namespace Jalnovik.EDS.ExcelAddIn.Core.ExcelUtils
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Jalnovik.EDS.ExcelAddIn.Core.I18N
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Jalnovik.EDS.ExcelAddIn.Core.VbComplier.VBModel
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Jalnovik.EDS.ExcelAddIn.Core.VbComplier.VariablesType
{
    internal static class NamespaceAnchor
    {
    }
}
