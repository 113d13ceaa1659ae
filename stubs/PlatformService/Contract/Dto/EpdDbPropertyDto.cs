// Stand-in for the EGI platform service contract (remote service in the real product).

namespace Jalnovik.EGI.PlatformService.Contract.Dto
{
    /// <summary>
    /// A DB property definition.
    /// </summary>
    public class EpdDbPropertyDto
    {
        public int PropId { get; set; }

        public string DbColName { get; set; }

        public string MemberName { get; set; }

        public int PropType { get; set; }

        public int? CorrespondVariable { get; set; }
    }
}
