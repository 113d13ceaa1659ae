// Stand-in for the EGI platform service contract (remote service in the real product).

namespace Jalnovik.EGI.PlatformService.Contract.Dto
{
    /// <summary>
    /// Main part of a range configuration.
    /// </summary>
    public class EpdRangeFullInfoDto
    {
        public int RangeId { get; set; }

        public string Name { get; set; }

        public string FindName { get; set; }

        public string SheetName { get; set; }

        public string AssociateRange { get; set; }

        public string DataDependRangeList { get; set; }

        public string IDDependRange { get; set; }

        public int? IsFix { get; set; }

        public int? IsHide { get; set; }

        public int? BranchType { get; set; }

        public string ReaderAssembly { get; set; }

        public string ReaderClass { get; set; }
    }
}
