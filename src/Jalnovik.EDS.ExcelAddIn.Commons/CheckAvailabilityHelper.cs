using System.Collections.Generic;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Velririx.EDS.Services.PlatformClient;

namespace Jalnovik.EDS.ExcelAddIn.Commons
{
    /// <summary>
    /// Looks up parameter definitions on the platform service.
    /// </summary>
    public static class CheckAvailabilityHelper
    {
        /// <summary>
        /// Definitions of the named parameters of an equipment type.
        /// </summary>
        public static List<EpdParameterDto> GetParameterList(string equipmentType, List<string> names)
        {
            return DBServiceClient.Instance.EGIPlatformService.GetParameterList(equipmentType, names);
        }
    }
}
