// Stand-in for the EGI platform service contract (remote service in the real product).

namespace Jalnovik.EGI.PlatformService.Contract.Dto
{
    /// <summary>
    /// A parameter definition (DataType: Number, 3DNumber, YES/NO, 3DYES/NO, Text, 3DText, List, 3DList).
    /// </summary>
    public class EpdParameterDto
    {
        public string Name { get; set; }

        public string DataType { get; set; }

        public bool? Loop { get; set; }
    }
}
