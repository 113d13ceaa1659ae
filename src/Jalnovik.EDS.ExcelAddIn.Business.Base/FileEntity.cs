/*
 * Serves as the base for file objects that look up range configuration entries and read cached
 * range data. ConfigList must be assigned before the lookups give results, and each lookup returns
 * null while it is unset. It is marked NonSerialized, as is EgiClient, so a deserialized instance
 * has neither. The lookups match entries by trimmed Name or FindName. The attach checks compare
 * one entry's IDDependRange with other entries' names. The cache readers pass each entry's Name to
 * the CommonDataCache singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract;
using Velririx.EDS.Services.PlatformClient;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Velririx.EDS.ExcelAddIn.DataCache;
using System.Drawing;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    [Serializable]
    public abstract class FileEntity
    {
        [NonSerialized]
        private List<Jalnovik.EGI.PlatformService.Contract.Dto.EpdRangeInfoDto> _configList;

        /// <summary>
        /// 从机构设置文件转换成此类型，以获取更多的配置信息，以及规则的本地化支持，
        /// 客户端缓存配置信息
        /// </summary>
        public List<Jalnovik.EGI.PlatformService.Contract.Dto.EpdRangeInfoDto> ConfigList
        {
            get { return _configList; }
            set { _configList = value; }
        }

        /// <summary>
        /// 根据区域名称获取一个区域的配置信息
        /// </summary>
        /// <param name="rangeName"></param>
        /// <returns></returns>
        public virtual Jalnovik.EGI.PlatformService.Contract.Dto.EpdRangeInfoDto GetRangeConfigByName(string rangeName)
        {
            // Returns null, not an empty result, when no configuration is loaded; with a non-empty
            // list, a null rangeName throws on Trim.
            if (ConfigList == null)
            {
                return null;
            }
            return ConfigList.FirstOrDefault(p => p.RangeFullInfo.Name.Trim() == rangeName.Trim());
        }
        /// <summary>
        /// 根据区域名称获取一个区域的配置信息
        /// </summary>
        /// <param name="rangeFindName"></param>
        /// <returns></returns>
        public List<Jalnovik.EGI.PlatformService.Contract.Dto.EpdRangeInfoDto> GetRangeConfigByFindName(string rangeFindName)
        {
            if (ConfigList == null)
            {
                return null;
            }
            // Unlike GetRangeConfigListByFindName, hidden ranges (IsHide other than 0) are left
            // out; entries with a null FindName are skipped, and a new list, possibly empty, is
            // returned.
            return ConfigList.Where(p => p.RangeFullInfo.FindName != null && p.RangeFullInfo.FindName.Trim() == rangeFindName.Trim() && p.RangeFullInfo.IsHide == 0).ToList();
        }

        /// <summary>
        /// 获取RangeFindName == rangeFindName的所有配置文件.
        /// </summary>
        /// <param name="rangeFindName"></param>
        /// <returns></returns>
        public IList<Jalnovik.EGI.PlatformService.Contract.Dto.EpdRangeInfoDto> GetRangeConfigListByFindName(string rangeFindName)
        {
            if (ConfigList == null)
            {
                return null;
            }
            // Uses the same trimmed FindName match as GetRangeConfigByFindName but keeps hidden
            // ranges too.
            return ConfigList.Where(p => p.RangeFullInfo.FindName != null && p.RangeFullInfo.FindName.Trim() == rangeFindName.Trim()).ToList();
        }
        
        public bool CheckAttachRangeConfig(
            Jalnovik.EGI.PlatformService.Contract.Dto.EpdRangeInfoDto attach,
            List<Jalnovik.EGI.PlatformService.Contract.Dto.EpdRangeInfoDto> associate)
        {
            bool result = false;
            // Every entry is checked with no early exit, and an empty associate list gives false.
            associate.ForEach(o =>
            {
                result |= CheckAttachRangeConfig(attach, o);
            });
            return result;
        }

        public bool CheckAttachRangeConfig(
            Jalnovik.EGI.PlatformService.Contract.Dto.EpdRangeInfoDto attach,
            Jalnovik.EGI.PlatformService.Contract.Dto.EpdRangeInfoDto associate)
        {
            var nameDynRange = attach.RangeFullInfo.IDDependRange;
            var rangeName = associate.RangeFullInfo.Name;

            // An attach entry without a dependency name never matches. Otherwise the comparison is
            // ordinal and untrimmed: IDDependRange "R1" matches Name "R1" but not "r1" or "R1 ".
            if( string.IsNullOrWhiteSpace(nameDynRange))
            {
                return false;
            }
            if(!string.Equals(nameDynRange, rangeName))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 检查是否可以从缓存中获取一个区域的数据对象，
        /// </summary>
        /// <param name="infos"></param>
        /// <returns></returns>
        public List<object> GetEntityListFromCache(IList<Jalnovik.EGI.PlatformService.Contract.Dto.EpdRangeInfoDto> infos)
        {
            // Results keep the order of infos, and ranges that have no cached object are dropped.
            return infos.Select((info) => CommonDataCache.Instance().TryGetRealDataObj(info.RangeFullInfo.Name) ).Where( (o)=>o != null).ToList();
        }

        public List<T> GetEntityListFromCache<T>(EpdRangeInfoDto info)
        {
            return CommonDataCache.Instance().TryGetRealData<T>(info.RangeFullInfo.Name);
        }

        public List<T> GetEntityListFromCache<T>(IList<Jalnovik.EGI.PlatformService.Contract.Dto.EpdRangeInfoDto> infos) where T : class
        {
            // A range whose cache lookup returns null adds nothing; the lists are flattened in the
            // order of infos and null items are removed.
            return infos.SelectMany((info) => CommonDataCache.Instance().TryGetRealData<T>(info.RangeFullInfo.Name) ?? new List<T>() ).Where(o => o != null).ToList();
        }

        public static List<T> GetEntityListFromCache<T>(EpdRangeInfoDto info, Point sheetRowRange) where T : EntityBase
        {
            // X and Y of sheetRowRange are passed to the cache as the two row bounds of the
            // search.
            return CommonDataCache.Instance().FindEntitiesInRowRange<T>(info.RangeFullInfo.Name, sheetRowRange.X, sheetRowRange.Y);
        }

        public static List<T> GetEntityListFromCache<T>(IList<EpdRangeInfoDto> infos, Point sheetRowRange) where T : EntityBase
        {
            return infos.SelectMany((info) => CommonDataCache.Instance().FindEntitiesInRowRange<T>(info.RangeFullInfo.Name, sheetRowRange.X, sheetRowRange.Y))
                .Where(o => o != null).ToList();
        }

        /// <summary>
        /// Taken from the shared client instance when the object is constructed.
        /// </summary>
        [NonSerialized]
        public IPlatformService EgiClient = DBServiceClient.Instance.EGIPlatformService;
    }
}
