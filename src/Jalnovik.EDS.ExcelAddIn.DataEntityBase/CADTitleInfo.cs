using System;

namespace Jalnovik.EDS.ExcelAddIn.DataEntityBase
{
    /// <summary>
    /// Row of a CAD title range.
    /// RelevanceModel, EngineeringDrawing and ExpandedDrawing are kept in Data (null when the column is absent).
    /// </summary>
    [Serializable]
    public class CADTitleInfo : EntityBase
    {
        public string CadType { get; set; }

        public string ModelName { get; set; }

        public string ReferenceConfiguration { get; set; }

        public string RelevanceModel
        {
            get { return GetData("RelevanceModel"); }
            set { Data["RelevanceModel"] = value; }
        }

        public string EngineeringDrawing
        {
            get { return GetData("EngineeringDrawing"); }
            set { Data["EngineeringDrawing"] = value; }
        }

        public string ExpandedDrawing
        {
            get { return GetData("ExpandedDrawing"); }
            set { Data["ExpandedDrawing"] = value; }
        }

        private string GetData(string column)
        {
            string value;
            Data.TryGetValue(column, out value);
            return value;
        }
    }
}
