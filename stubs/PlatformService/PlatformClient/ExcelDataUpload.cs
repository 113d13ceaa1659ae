// Stand-in for the client of the remote EGI platform service: an in-process service instead of the remote one.

namespace Velririx.EDS.Services.PlatformClient
{
    /// <summary>
    /// One Excel data upload kept by the stand-in service (the arguments of SaveExcelData).
    /// </summary>
    public class ExcelDataUpload
    {
        public string DocumentNo { get; set; }

        public string PCNo { get; set; }

        public int FileType { get; set; }

        public string DocumentType { get; set; }

        public string FactoryName { get; set; }

        public int? IsChildPartNo { get; set; }

        public string Language { get; set; }

        public byte[] Data { get; set; }
    }
}
