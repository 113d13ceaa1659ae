// Stand-in for the client of the remote EGI platform service: an in-process service instead of the remote one.
using Jalnovik.EGI.PlatformService.Contract.Dto;

namespace Velririx.EDS.Services.PlatformClient
{
    /// <summary>
    /// A parameter definition held by the stand-in service, with the equipment type it belongs to.
    /// </summary>
    public class ParameterDefinition
    {
        public string EquipmentType { get; set; }

        public EpdParameterDto Parameter { get; set; }
    }
}
