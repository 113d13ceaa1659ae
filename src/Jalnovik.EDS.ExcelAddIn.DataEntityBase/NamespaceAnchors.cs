namespace Jalnovik.EDS.ExcelAddIn.DataEntityBase.BusinessEntity
{
    // Only named in a using directive of the first commit (Vb.cs); this placeholder makes the namespace exist.
    internal class NamespaceAnchor
    {
    }
}

namespace Jalnovik.EDS.ExcelAddIn.DataEntityBase.ExcelRelations
{
    // Only named in a using directive of the first commit (Vb.cs); this placeholder makes the namespace exist.
    internal class NamespaceAnchor
    {
    }
}
