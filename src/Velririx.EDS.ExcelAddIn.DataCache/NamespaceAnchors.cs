namespace Jalnovik.EDS.ExcelAddIn.DataCache
{
    // Only named in a using directive of the first commit (EditorInterface.cs); this placeholder makes the namespace exist.
    internal class NamespaceAnchor
    {
    }
}
