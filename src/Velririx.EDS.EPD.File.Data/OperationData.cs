namespace Velririx.EDS.EPD.File.Data
{
    /// <summary>
    /// Current operation of the add-in; set by the host.
    /// </summary>
    public class OperationData
    {
        private static readonly OperationData _instance = new OperationData();

        public static OperationData Instance
        {
            get { return _instance; }
        }

        public OperationType CurrentOperation { get; set; }
    }
}
