namespace Velririx.EDS.EPD.File.Data
{
    /// <summary>
    /// Options shared by the operations on the open document.
    /// </summary>
    public class ShareParameter
    {
        /// <summary>
        /// When true, errors while uploading the Excel data are only logged.
        /// </summary>
        public bool? IgnoreCheckout { get; set; }
    }
}
