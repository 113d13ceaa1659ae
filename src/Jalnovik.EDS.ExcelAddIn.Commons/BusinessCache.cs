using System.Collections.Generic;

namespace Jalnovik.EDS.ExcelAddIn.Commons
{
    /// <summary>
    /// In-memory cache of business data that the host fills (part number → drawing number).
    /// </summary>
    public static class BusinessCache
    {
        private static readonly Dictionary<string, string> partDrawingDic = new Dictionary<string, string>();

        /// <summary>
        /// Records the drawing number of a part number.
        /// </summary>
        public static void AddPartDrawing(string partNumber, string drawingNumber)
        {
            partDrawingDic[partNumber] = drawingNumber;
        }

        /// <summary>
        /// Drawing numbers of the given part numbers; unknown part numbers are left out.
        /// </summary>
        public static Dictionary<string, string> GetPartDrawingDic(List<string> partNumberList)
        {
            var result = new Dictionary<string, string>();
            foreach (var partNumber in partNumberList)
            {
                string drawingNumber;
                if (partNumber != null && partDrawingDic.TryGetValue(partNumber, out drawingNumber))
                {
                    result[partNumber] = drawingNumber;
                }
            }
            return result;
        }
    }
}
