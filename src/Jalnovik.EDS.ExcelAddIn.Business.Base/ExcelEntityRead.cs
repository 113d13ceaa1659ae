/*
 * Resolves a named range's data by looking up its configuration, creating the configured reader
 * type through reflection, gathering the data of the ranges it depends on and then asking the
 * reader for its rows. Each non-null result is stored in a dictionary supplied by the caller and
 * reused for later requests with the same name. Names listed in the ID dependency list are located
 * as sheet row ranges through GetDependMarkItemsAll. Other dependencies are read recursively
 * through GetDataEntity. Readers are untyped objects, so every call on them goes through Invoke by
 * method name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MathMLToCSharp;
using Jalnovik.EDS.ExcelAddIn.Core;
using System.Reflection;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Velririx.EDS.ExcelAddIn.LanguagePackage;
using System.Drawing;


namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 表格读取类
    /// </summary>
    public class ExcelEntityRead
    {
        /// <summary>
        /// The configurations searched by name; the first entry whose RangeFullInfo.Name equals the
        /// requested name is used.
        /// </summary>
        private List<EpdRangeInfoDto> _allRangInfo;
        /// <summary>
        /// The dictionary passed in by the caller is kept and written to, so the caller and any
        /// other instance built on it see each read.
        /// </summary>
        private Dictionary<string, object> _cache;

        public ExcelEntityRead(List<EpdRangeInfoDto> allRangInfo, Dictionary<string, object> cache)
        {
            if (allRangInfo == null)
            {
                throw new ArgumentNullException("allRangInfo");
            }
            if (cache == null)
            {
                throw new ArgumentNullException("cache");
            }
            this._allRangInfo = allRangInfo;
            this._cache = cache;
        }


        /// <summary>
        /// 从缓存或读取中得到实体列表
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public object GetDataEntity(string name)
        {
            // A cached entry is returned as it is, so a range with a non-null result is read at
            // most once per cache.
            if (_cache.ContainsKey(name))
            {
                return _cache[name];
            }
            #region 从引擎中读取
            EpdRangeInfoDto rangeInfo = GetRangeFullInfo(name);
            // A missing range or one with IsHide equal to 1 yields null and is not cached, so the
            // lookup repeats on every request.
            if (rangeInfo == null || rangeInfo.RangeFullInfo.IsHide == 1)//do not to read
            {
                return null;
            }

            object reader = GetDataReader(rangeInfo);
            Dictionary<string, object> dependDataList = new Dictionary<string, object>();
            List<string> dependRangList = GetDepend(rangeInfo);//依赖的实体,如:用户,部门,维护计划
            foreach (string depend in dependRangList)
            {
                object item = null;
                // This splits without trimming or dropping empties, so a name counts as an ID
                // dependency only on an exact match: "A,B" matches "A" and "B" but not " B". A
                // name from the data list that also appears here is handled as an ID dependency.
                if ((rangeInfo.RangeFullInfo.IDDependRange ?? "").Split(',').Contains(depend))
                {
                    // For an ID dependency, the current reader is first given the row ranges of
                    // that range chain. Its FindEntitySheetRowRange result is then kept as the
                    // dependency's data.
                    Invoke(reader, "SetDependData", new object[] { GetDependMarkItemsAll(depend, reader) });
                    item = Invoke(reader, "FindEntitySheetRowRange", new object[] { });
                }
                else
                {
                    //递归取依赖的实体
                    item = GetDataEntity(depend);
                }
                // A null dependency result is left out of the dictionary rather than stored as
                // null.
                if (item != null)
                {
                    dependDataList[depend] = item;
                }
            }
            //将依赖列表传递到读取器
            Invoke(reader, "SetDependData", new object[] { dependDataList });
            //读取实体
            object result = Invoke(reader, "GetDataListWithFullRange", new object[] { });
            // Only a non-null result is cached; a null result is read again on the next request.
            if (result != null)
            {
                _cache[name] = result;
            }
            return result;
            #endregion
        }

        /// <summary>
        /// For each comma-separated, trimmed range name, a fresh reader is built and given the row
        /// ranges of its own ID dependencies, found recursively by following IDDependRange only.
        /// The reader's List&lt;Point&gt; row ranges are then stored under that name. For "A, B"
        /// the result has the keys "A" and "B".
        /// </summary>
        public Dictionary<string, object> GetDependMarkItemsAll(string dependMarkItems,object reader)
        {
            Dictionary<string, object> dict = new Dictionary<string,object>();
            foreach (var rangeName in dependMarkItems.Split(',').Select(p => p.Trim()).ToList())
            {
                EpdRangeInfoDto rangeInfo = GetRangeFullInfo(rangeName);
                object tmpreader = GetDataReader(rangeInfo);
                Dictionary<string, object> dependDataList = new Dictionary<string, object>();
                if (rangeInfo.RangeFullInfo.IDDependRange != null && rangeInfo.RangeFullInfo.IDDependRange.Length > 0)
                {
                    dependDataList = GetDependMarkItemsAll(rangeInfo.RangeFullInfo.IDDependRange, tmpreader);
                }
                CommonHelper.SetDependData(tmpreader, dependDataList);

                List<System.Drawing.Point> entitylist = CommonHelper.FindEntitySheetRowRange(tmpreader);
                dict[rangeName] = entitylist;
            }
            return dict;
        }

        /// <summary>
        /// ID dependencies come first, then data dependencies, with empty entries dropped and
        /// duplicates kept, so a name in both lists is processed twice by GetDataEntity. For
        /// example, "U,,D" and "P" give [U, D, P].
        /// </summary>
        private List<string> GetDepend(EpdRangeInfoDto rangeInfo)
        {
            List<string> dependency = new List<string>();
            if (rangeInfo.RangeFullInfo.IDDependRange != null)
            {
                string[] refers = rangeInfo.RangeFullInfo.IDDependRange.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                dependency.AddRange(refers);
            }
            if (rangeInfo.RangeFullInfo.DataDependRangeList != null)
            {
                string[] refers = rangeInfo.RangeFullInfo.DataDependRangeList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                dependency.AddRange(refers);
            }
            return dependency;
        }

        /// <summary>
        /// 取得范围传输对象
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private EpdRangeInfoDto GetRangeFullInfo(string name)
        {
            // A linear search using ordinal, case-sensitive string equality; it returns null when
            // no entry matches.
            foreach (EpdRangeInfoDto info in _allRangInfo)
            {
                if (info.RangeFullInfo.Name == name)
                {
                    return info;
                }
            }
            return null;
        }
        /// <summary>
        /// 得到数据读取器
        /// </summary>
        /// <param name="rangeInfo"></param>
        /// <returns></returns>
        private object GetDataReader(EpdRangeInfoDto rangeInfo)
        {
            // ReaderAssembly is loaded by assembly name and ReaderClass is looked up by full type
            // name. The type needs a public constructor that takes the EpdRangeInfoDto.
            Type t = Assembly.Load(rangeInfo.RangeFullInfo.ReaderAssembly).GetType(rangeInfo.RangeFullInfo.ReaderClass);
            if (t == null)
            {
                throw new Exception(string.Format(LanguageHelper.GetString("ClassNotFindNameIs"), rangeInfo.RangeFullInfo.ReaderClass));
            }
            return Activator.CreateInstance(t, new object[] { rangeInfo });
        }
        /// <summary>
        /// 执行方法
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="methodName"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private object Invoke(object reader, string methodName, object[] parameters)
        {
            // The method is matched by name and by the runtime types of the arguments, so an empty
            // array selects a parameterless overload. A missing method raises a localized error.
            MethodInfo m = reader.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public, null, Type.GetTypeArray(parameters), null);
            if (m == null)
            {
                throw new Exception(string.Format(LanguageHelper.GetString("MethodNotFindNameIs"), methodName));
            }
            return m.Invoke(reader, parameters);
        }
    }
}
