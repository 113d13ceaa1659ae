// Stand-in for the EGI platform service contract (remote service in the real product).

namespace Jalnovik.EGI.PlatformService.Contract.Dto
{
    /// <summary>
    /// Configuration of one column of an Excel range.
    /// </summary>
    public class EpdColumnConfigDto
    {
        public string Name { get; set; }

        public string ExcelChsDesc { get; set; }

        public string ExcelEnDesc { get; set; }

        public int OwnerRange { get; set; }

        public int? IsIDColumn { get; set; }

        public int? IsRemark { get; set; }

        public int? IsCorrespondMember { get; set; }

        public int? SavePropId { get; set; }

        public int? ComputePropId { get; set; }

        public int? BomUsage { get; set; }

        public int? BomDataType { get; set; }

        public int? CompileOrder { get; set; }
    }
}
