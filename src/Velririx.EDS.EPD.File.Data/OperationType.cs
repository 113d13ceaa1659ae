namespace Velririx.EDS.EPD.File.Data
{
    /// <summary>
    /// Operation the add-in is running on the document.
    /// </summary>
    public enum OperationType
    {
        None,

        /// <summary>
        /// The workbook is being opened (commented rows are skipped).
        /// </summary>
        Open,

        /// <summary>
        /// A report is being generated (commented formula rows are skipped).
        /// </summary>
        Report
    }
}
