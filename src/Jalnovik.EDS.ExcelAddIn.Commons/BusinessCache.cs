using System.Collections.Generic;
using System.Linq;
using Velririx.EDS.Services.PlatformClient;

namespace Jalnovik.EDS.ExcelAddIn.Commons
{
    /// <summary>
    /// Cache of business data asked from the platform service (part number → drawing number).
    /// </summary>
    public static class BusinessCache
    {
        private static readonly Dictionary<string, string> partDrawingDic = new Dictionary<string, string>();

        /// <summary>
        /// Drawing numbers of the given part numbers; those not cached yet are asked from the platform, unknown ones are left out.
        /// </summary>
        public static Dictionary<string, string> GetPartDrawingDic(List<string> partNumberList)
        {
            var missing = partNumberList.Where(p => p != null && !partDrawingDic.ContainsKey(p)).ToList();
            if (missing.Count > 0)
            {
                foreach (var pair in DBServiceClient.Instance.EGIPlatformService.GetPartDrawingDic(missing))
                {
                    partDrawingDic[pair.Key] = pair.Value;
                }
            }
            return partNumberList.Where(p => p != null && partDrawingDic.ContainsKey(p)).Distinct().ToDictionary(p => p, p => partDrawingDic[p]);
        }
    }
}
