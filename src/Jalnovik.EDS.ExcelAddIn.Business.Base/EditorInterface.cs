/*
 * Holds the per-file context that editing and saving code share: drawing, branch and PC
 * identifiers, designer and department, the list of range configurations, and caches of data
 * already read. FindRangeConfig resolves a named range against RangeConfigInfo, so that list must
 * be filled before any lookup. SaveData hands persistence to two collaborators, the cross-file
 * reference collector and the compile manager, which derived classes must assign.
 * GetDbPropertyList fetches the platform's database property definitions once per instance and
 * reuses them afterwards.
 */
using System;
using System.Collections.Generic;
using Velririx.EDS.Services.PlatformClient;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Jalnovik.EGI.PlatformService.Contract;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Jalnovik.EGI.PlatformService.Contract.Dto.BaseInfo;
using Jalnovik.EDS.ExcelAddIn.DataCache;
using Velririx.EDS.ExcelAddIn.LanguagePackage;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 需要操作的对象,数据及文件的基本信息...回调.
    /// </summary>
    public abstract class EditorInterface
    {
        /// <summary>
        /// true为子件规则；false为非子规则；null为未使用此标记.
        /// </summary>
        public int? IsChildPartNo { get; set; }

        /// <summary>
        /// 跨文件引用数据的收集器.
        /// </summary>
        protected CollectRefInfo CollectRefInfo { get; set; }

        /// <summary>
        /// 用于保存此文件的Dll.
        /// </summary>
        protected CompilerMangaerBase CompileManager { get; set; }

        /// <summary>
        /// 缓存读出的数据,用于优化读写效率.
        /// </summary>
        public Dictionary<string, object> CacheReadedData{ get; set; }

        /// <summary>
        /// 分支流程的标识.
        /// </summary>
        public Guid BranchFlowGuid { get; set; }

        /// <summary>
        /// 暂时保存所有缓存的数据.
        /// </summary>
        public Dictionary<string, object> AllCacheReadedData { get; set; }
        /// <summary>
        ///  图纸号.
        /// </summary>
        public string DrawingNo { get; set; }
        /// <summary>
        /// 枝节点名称
        /// </summary>
        public string BranchName { get; set; }

        /// <summary>
        /// PC号.
        /// </summary>
        public string PCNo{ get; set; }

        /// <summary>
        /// 设计者.
        /// </summary>
        public string Designer { get; set; }

        /// <summary>
        /// 部门.
        /// </summary>
        public string Depart { get; set; }

        /// <summary>
        /// 设计阶段的PCNo.
        /// </summary>
        public string DesignPCNo { get; set; }

        /// <summary>
        /// 所有Range的配置信息.
        /// </summary>
        public List<EpdRangeInfoDto> RangeConfigInfo { get; set; }

        /// <summary>
        /// 是否已解析过零部件,此属性为True之时则不再上传VLOOKUP.
        /// </summary>
        public bool? IsHasPartList { get; set; }

        /// <summary>
        /// 枝节点ID.
        /// </summary>
        public Guid? InstanceNodeID { get; set; }

        /// <summary>
        /// 是否紧急修订.
        /// </summary>
        public bool IsUrgent { get; set; }

        /// <summary>
        /// 文件类型.
        /// </summary>
        public int FileType { get; set; }

        /// <summary>
        /// 文档类型.
        /// </summary>
        public string DocumentType { get; set; }
        /// <summary>
        /// 查找区域
        /// </summary>
        /// <param name="rangeName"></param>
        /// <returns></returns>
        public EpdRangeInfoDto FindRangeConfig(string rangeName)
        {
            // Linear scan in list order: the first entry whose range name is exactly equal
            // (case-sensitive string comparison) wins, so a later entry with the same name is
            // never returned.
            foreach (var range in this.RangeConfigInfo)
            {
                if (range.RangeFullInfo.Name == rangeName)
                {
                    return range;
                }
            }
            // Reached only when no configured range carries the requested name; the localized
            // message includes that name.
            throw new Exception(string.Format(LanguageHelper.GetString("EditorInterface_NotFoundNameRangeConfigInformation"), rangeName));
        }

        /// <summary>
        /// 把数据Dll转换,保存到跨平台的,或者保存到数据库中.
        /// </summary>
        public void SaveData()
        {
            // Cross-file references are saved before the compiled data; both CollectRefInfo and
            // CompileManager must be assigned, or a NullReferenceException is thrown here.
            this.CollectRefInfo.SaveRefData();
            this.CompileManager.SaveData();
        }

        /// <summary>
        /// Cached result of GetDbPropertyList, null until the first query returns a list.
        /// </summary>
        private List<EpdDbPropertyDto> _dbPropertyList;
        public List<EpdDbPropertyDto> GetDbPropertyList()
        {
            // Lazy load: the service is called only while the cache is null, so later changes on
            // the platform are not seen by this instance, and a null reply makes the next call
            // query again.
            if (this._dbPropertyList == null)
            {
                //与EGI平台服务交互.
                var psCli = DBServiceClient.Instance.EGIPlatformService;

                //方案库-自定义规则-自定义数据 
                this._dbPropertyList = psCli.QueryAllDbProperty();
            }
            return this._dbPropertyList;
        }
    }
}
