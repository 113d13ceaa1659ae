using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Velririx.EDS.ExcelAddIn.DataCache
{
    /// <summary>
    /// Cache of the entity lists read from the workbook, keyed by range name.
    /// </summary>
    public class CommonDataCache
    {
        private static readonly CommonDataCache _instance = new CommonDataCache();

        private readonly Dictionary<string, object> _data = new Dictionary<string, object>();

        private CommonDataCache()
        {
        }

        public static CommonDataCache Instance()
        {
            return _instance;
        }

        /// <summary>
        /// Stores the entity list read from a range; null removes the range.
        /// </summary>
        public void SetRealData(string rangeName, object entities)
        {
            if (entities == null)
                _data.Remove(rangeName);
            else
                _data[rangeName] = entities;
        }

        /// <summary>
        /// The entity list of a range, or null.
        /// </summary>
        public object TryGetRealDataObj(string rangeName)
        {
            object entities;
            _data.TryGetValue(rangeName, out entities);
            return entities;
        }

        /// <summary>
        /// The entity list of a range as List&lt;T&gt;, or null.
        /// </summary>
        public List<T> TryGetRealData<T>(string rangeName)
        {
            var entities = TryGetRealDataObj(rangeName);
            var list = entities as List<T>;
            if (list != null)
                return list;
            var items = entities as IEnumerable;
            return items == null ? null : items.OfType<T>().ToList();
        }

        /// <summary>
        /// All cached ranges: range name -> entity list.
        /// </summary>
        public Dictionary<string, object> GetAllCacheData()
        {
            return new Dictionary<string, object>(_data);
        }
    }
}
