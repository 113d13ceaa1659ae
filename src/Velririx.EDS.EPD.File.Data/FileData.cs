using System.Collections.Generic;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Jalnovik.EGI.PlatformService.Contract.Dto;

namespace Velririx.EDS.EPD.File.Data
{
    /// <summary>
    /// State of the open design file; filled by the host when the document is opened.
    /// </summary>
    public class FileData
    {
        private static readonly FileData _instance = new FileData();

        private FileData()
        {
            ParameterDic = new Dictionary<string, EpdParameterDto>();
            OriginalDocumentConfigCollections = new Dictionary<string, EpdRangeInfoDto>();
            ShareParameter = new ShareParameter();
        }

        public static FileData Instance
        {
            get { return _instance; }
        }

        public string DocumentNo { get; set; }

        public string PCNo { get; set; }

        public string DocumentType { get; set; }

        public string FactoryName { get; set; }

        /// <summary>
        /// 1 for a child-part rule, 0 otherwise, null when not used.
        /// </summary>
        public int? IsChildPartNo { get; set; }

        public FileTypeFlag FileType { get; set; }

        public string FileLanguage { get; set; }

        /// <summary>
        /// Equipment type of the document; its text is the key of the platform parameter queries.
        /// </summary>
        public string CurrentEquipmentType { get; set; }

        /// <summary>
        /// Cache of parameter definitions fetched from the platform, by parameter name.
        /// </summary>
        public Dictionary<string, EpdParameterDto> ParameterDic { get; private set; }

        /// <summary>
        /// Range configurations of the original document, by range name.
        /// </summary>
        public Dictionary<string, EpdRangeInfoDto> OriginalDocumentConfigCollections { get; private set; }

        public ShareParameter ShareParameter { get; private set; }

        public string GetDocumentNo()
        {
            return DocumentNo;
        }

        public string GetPCNo()
        {
            return PCNo;
        }

        public string GetDocumentType()
        {
            return DocumentType;
        }

        public string GetFactoryName()
        {
            return FactoryName;
        }

        public int? GetIsChildPartNo()
        {
            return IsChildPartNo;
        }
    }
}
