/*
 * Adds a lookup to CommonDataCache that returns the cached entities of one key whose row span lies
 * entirely inside a given sheet row range.
 */
using System.Collections.Generic;
using Velririx.EDS.ExcelAddIn.DataCache;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// CommonDataCacheExtend
    /// </summary>
    public static class CommonDataCacheExtend
    {
        public static List<T> FindEntitiesInRowRange<T>(this CommonDataCache cache, string key, int sheetRowStart, int sheetRowEnd)
            where T : EntityBase
        {
            var data = cache.TryGetRealData<T>(key);
            var result = new List<T>();
            if (null != data && data.Count > 0)
            {
                // The overall span runs from the first entity's start row to the last entity's end
                // row.
                var start = data[0].RowRange.X;
                var end = data[data.Count - 1].RowRange.Y;

                // Integer midpoints choose the scan direction. For data rows 10–50 (middle 30) and
                // sheet rows 40–60 (middle 50), the scan starts from the last entity, so results
                // come back in reverse list order.
                var dataMiddle = (start + end) / 2;
                var sheetMiddle = (sheetRowStart + sheetRowEnd) / 2;
                if (sheetMiddle > dataMiddle)// bootom->up
                {
                    for (int i = data.Count - 1; i >= 0; i--)
                    {
                        var dataRowRange = data[i].RowRange;
                        // An entity matches only if it is fully contained, meaning it starts at or
                        // after sheetRowStart and ends at or before sheetRowEnd.
                        if (sheetRowStart <= dataRowRange.X && sheetRowEnd >= dataRowRange.Y)
                        {
                            result.Add(data[i]);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < data.Count; i++) // up->bootom
                    {
                        var dataRowRange = data[i].RowRange;
                        if (sheetRowStart <= dataRowRange.X && sheetRowEnd >= dataRowRange.Y)
                        {
                            result.Add(data[i]);
                        }
                    }
                }
            }

            // The result is empty when the key has no data.
            return result;
        }
    }
}
