using System.Collections.Generic;

namespace Jalnovik.EDS.ExcelAddIn.Core.Data
{
    /// <summary>
    /// CAD commands of one CAD type, filled by the generated SetCADInfo and kept in CRunItemBase.CADCommandsList.
    /// </summary>
    public class CADCommands
    {
        public string CADType { get; set; }

        public string RelevanceModelEx { get; set; }

        public bool ExpandedDrawing { get; set; }

        public string ReferenceConfiguration { get; set; }

        public string EngineeringDrawingEx { get; set; }

        public string ModelName { get; set; }

        /// <summary>
        /// Options of the Commands tab (SetCADInfo adds key/value pairs).
        /// </summary>
        public List<KeyValuePair<string, object>> Commands { get; } = new List<KeyValuePair<string, object>>();
    }
}
