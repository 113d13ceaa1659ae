// Stand-in for the EGI platform service contract (remote service in the real product).
using System;

namespace Jalnovik.EGI.PlatformService.Contract
{
    /// <summary>
    /// A compiled rule DLL of a document, as uploaded to the platform.
    /// </summary>
    public class EpdDllFileInfo
    {
        public string ChildCop { get; set; }

        public byte[] DllFile { get; set; }

        public DateTime EffectStart { get; set; }

        public DateTime EffectEnd { get; set; }

        public string DrawingNumber { get; set; }

        public string PCNo { get; set; }

        public int DllType { get; set; }

        public DateTime ArchiveTime { get; set; }

        public int FileFlag { get; set; }

        /// <summary>
        /// VB source the DLL was compiled from.
        /// </summary>
        public string ProgramCode { get; set; }

        public string DocumentType { get; set; }
    }
}
