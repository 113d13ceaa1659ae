namespace Jalnovik.EDS.ExcelAddIn.Core.Data
{
    /// <summary>
    /// How one BOM member is saved to the database; the generated GetOutputPropertyList returns a list of them.
    /// </summary>
    public class DBPropertyInfo
    {
        public int Id { get; set; }

        public string BomMemberName { get; set; }

        public int MemberDataType { get; set; }

        public bool IsCorrespondMember { get; set; }

        public string DbColName { get; set; }

        public int MemberDbType { get; set; }
    }
}
