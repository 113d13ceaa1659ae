// Stand-in for the EGI platform service contract (remote service in the real product).
using System.Collections.Generic;
using Jalnovik.EGI.PlatformService.Contract.Dto;

namespace Jalnovik.EGI.PlatformService.Contract
{
    /// <summary>
    /// Contract of the EGI platform service: parameter and DB property definitions, rule DLL and Excel data uploads.
    /// </summary>
    public interface IPlatformService
    {
        /// <summary>
        /// The definition of parameter <paramref name="name"/> for an equipment type, or null when not defined.
        /// </summary>
        EpdParameterDto GetParameter(string equipmentType, string name);

        /// <summary>
        /// The definitions of those of <paramref name="names"/> defined for an equipment type.
        /// </summary>
        List<EpdParameterDto> GetParameterList(string equipmentType, List<string> names);

        /// <summary>
        /// Every DB property definition.
        /// </summary>
        List<EpdDbPropertyDto> QueryAllDbProperty();

        /// <summary>
        /// The drawing numbers of those of <paramref name="partNumbers"/> the platform knows (part number → drawing number).
        /// </summary>
        Dictionary<string, string> GetPartDrawingDic(List<string> partNumbers);

        /// <summary>
        /// Stores a compiled rule DLL.
        /// </summary>
        void SaveDllInfo(EpdDllFileInfo dllInfo);

        /// <summary>
        /// Stores the Excel data of a document; returns the error texts (empty when saved).
        /// </summary>
        IList<string> SaveExcelData(string documentNo, string pcNo, int fileType, string documentType, string factoryName,
            int? isChildPartNo, string language, byte[] data);
    }
}
