// Stand-in for the client of the remote EGI platform service: an in-process service instead of the remote one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Jalnovik.EGI.PlatformService.Contract;
using Jalnovik.EGI.PlatformService.Contract.Dto;

namespace Velririx.EDS.Services.PlatformClient
{
    /// <summary>
    /// In-process platform service. It answers parameter and DB property queries from the definitions it holds
    /// (added to <see cref="Parameters"/>/<see cref="DbProperties"/>/<see cref="PartDrawings"/> or read by <see cref="Load"/>) and keeps
    /// what is uploaded to it. Its data file is this class written by DataContractSerializer (the definition lists and the drawing numbers).
    /// </summary>
    [DataContract(Name = "PlatformData", Namespace = "")]
    public class PlatformServiceStandIn : IPlatformService
    {
        public PlatformServiceStandIn()
        {
            Parameters = new List<ParameterDefinition>();
            DbProperties = new List<EpdDbPropertyDto>();
            PartDrawings = new Dictionary<string, string>();
            SavedDlls = new List<EpdDllFileInfo>();
            ExcelUploads = new List<ExcelDataUpload>();
        }

        /// <summary>
        /// Parameter definitions, per equipment type.
        /// </summary>
        [DataMember(Order = 0)]
        public List<ParameterDefinition> Parameters { get; set; }

        /// <summary>
        /// DB property definitions.
        /// </summary>
        [DataMember(Order = 1)]
        public List<EpdDbPropertyDto> DbProperties { get; set; }

        /// <summary>
        /// Drawing numbers by part number.
        /// </summary>
        [DataMember(Order = 2)]
        public Dictionary<string, string> PartDrawings { get; set; }

        /// <summary>
        /// Every DLL passed to <see cref="SaveDllInfo"/>.
        /// </summary>
        public List<EpdDllFileInfo> SavedDlls { get; private set; }

        /// <summary>
        /// Every Excel data upload accepted by <see cref="SaveExcelData"/>.
        /// </summary>
        public List<ExcelDataUpload> ExcelUploads { get; private set; }

        /// <summary>
        /// Adds the parameter and DB property definitions of a data file.
        /// </summary>
        public void Load(string path)
        {
            PlatformServiceStandIn data;
            using (FileStream stream = File.OpenRead(path))
            {
                data = (PlatformServiceStandIn)new DataContractSerializer(typeof(PlatformServiceStandIn)).ReadObject(stream);
            }

            if (data.Parameters != null)
            {
                Parameters.AddRange(data.Parameters);
            }

            if (data.DbProperties != null)
            {
                DbProperties.AddRange(data.DbProperties);
            }

            if (data.PartDrawings != null)
            {
                foreach (var pair in data.PartDrawings)
                {
                    PartDrawings[pair.Key] = pair.Value;
                }
            }
        }

        public EpdParameterDto GetParameter(string equipmentType, string name)
        {
            return FindParameters(equipmentType, new List<string> { name }).FirstOrDefault();
        }

        public List<EpdParameterDto> GetParameterList(string equipmentType, List<string> names)
        {
            return FindParameters(equipmentType, names).ToList();
        }

        public List<EpdDbPropertyDto> QueryAllDbProperty()
        {
            return new List<EpdDbPropertyDto>(DbProperties);
        }

        public Dictionary<string, string> GetPartDrawingDic(List<string> partNumbers)
        {
            return partNumbers.Where(PartDrawings.ContainsKey).Distinct().ToDictionary(p => p, p => PartDrawings[p]);
        }

        public void SaveDllInfo(EpdDllFileInfo dllInfo)
        {
            SavedDlls.Add(dllInfo);
        }

        public IList<string> SaveExcelData(string documentNo, string pcNo, int fileType, string documentType, string factoryName,
            int? isChildPartNo, string language, byte[] data)
        {
            List<string> errors = new List<string>();
            if (string.IsNullOrEmpty(documentNo))
            {
                errors.Add("The document number is missing.");
            }

            if (data == null || data.Length == 0)
            {
                errors.Add("There is no Excel data to save.");
            }

            if (errors.Count == 0)
            {
                ExcelUploads.Add(new ExcelDataUpload
                {
                    DocumentNo = documentNo,
                    PCNo = pcNo,
                    FileType = fileType,
                    DocumentType = documentType,
                    FactoryName = factoryName,
                    IsChildPartNo = isChildPartNo,
                    Language = language,
                    Data = data
                });
            }

            return errors;
        }

        /// <summary>
        /// The definitions of the named parameters for an equipment type (names and types compared ignoring case,
        /// as VB names are).
        /// </summary>
        private IEnumerable<EpdParameterDto> FindParameters(string equipmentType, List<string> names)
        {
            return Parameters.Where(p => string.Equals(p.EquipmentType, equipmentType, StringComparison.OrdinalIgnoreCase)
                && names.Any(n => string.Equals(p.Parameter.Name, n, StringComparison.OrdinalIgnoreCase)))
                .Select(p => p.Parameter);
        }
    }
}
