/*
 * Collects the references a spreadsheet document makes (input parameters, part numbers and drawing
 * numbers) into three lists that skip duplicates, and posts the document's cached data to the
 * platform service. The lookup helpers find a range first by its FindName flag in the Editor's
 * range configuration and then read the data the Editor has already cached under that range's
 * Name. Formula ranges are scanned for cell values that IsGetValueFromGL parses, and the
 * FirstParameter of each becomes a referenced drawing number, typed from the column's property
 * ids. SaveRefData sends the common data cache with the current file's metadata, and the
 * IgnoreCheckout flag decides whether a failure is raised or dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velririx.EDS.ExcelAddIn.DataCache;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.Core.Exception;
using Jalnovik.EDS.ExcelAddIn.Core.Utils;
using Velririx.EDS.ExcelAddIn.LanguagePackage;
using Velririx.EDS.EPD.File.Data;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Velririx.EDS.Services.PlatformClient;
using Jalnovik.EGI.PlatformService.Contract;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// Base for the per-file-type collectors; the protected Add methods keep the public collections
    /// free of duplicates, so derived classes should add through them rather than to the lists
    /// directly.
    /// </summary>
    public abstract class CollectRefInfo
    {
        public List<RefParameter> RefParas { get; set; }
        /// <summary>
        /// Keyed by part number, so each part number appears once; the branch type stored is the
        /// one given on the first add.
        /// </summary>
        public Dictionary<string, BranchType> RefPartNo { get; set; }
        public List<RefDrawingNo> RefDrawingNo { get; set; }

        public int SaveFileType { get; set; }

        public EditorInterface Editor { get; set; }

        protected Dictionary<int, List<string>> QueryRangeByFileType { get; set; }
        protected KeyValuePair<int, List<string>> CurFileTypeRange { get; set; }
        protected List<string> QueryRangeByChildCop { get; set; }

        /// <summary>
        /// Taken from the service client singleton when each instance is constructed; SaveRefData
        /// calls it.
        /// </summary>
        public IPlatformService EgiSvrClient = DBServiceClient.Instance.EGIPlatformService;

        /// <summary>
        /// Leaves Editor and the three collections null, so a caller using this constructor must
        /// assign them before any Add or Find method runs.
        /// </summary>
        public CollectRefInfo()
        {
        }

        public CollectRefInfo(EditorInterface editor)
        {
            Editor = editor;
            RefParas = new List<RefParameter>();
            RefPartNo = new Dictionary<string, BranchType>();
            RefDrawingNo = new List<RefDrawingNo>();
        }

        /// <summary>
        /// Adds a drawing reference unless one already matches on drawing number, type id and the
        /// five list strings; WorkStationNo, ECAssemblyNo, part number and branch type are not
        /// compared, so an entry differing only in those is dropped and the first one kept.
        /// </summary>
        public virtual void AddDrawingNoForConfigableEntity(string drawingNo, int? drawingTypeId, string MFGAssemblyListString, string MFGMPListString,
            string MFGEnterAssemblyListString, string PackageMPListString, string PackageNoListString, string WorkStationNoString,
            string ECAssemblyNoString, string partNumber, BranchType branchType)
        {
            if (!RefDrawingNo.Exists(p =>
            {
                if (p.ChildDrawing == drawingNo)
                {
                    if (p.ChildDrawingTypeId == drawingTypeId && p.MFGAssemblyNoList == MFGAssemblyListString && p.MFGMPList == MFGMPListString
                    && p.EnterNoList == MFGEnterAssemblyListString && p.PackageNoList == PackageNoListString && p.PartMPList == PackageMPListString)
                    {
                        return true;
                    }
                }
                return false;
            }))
            {
                RefDrawingNo tmpRef = new RefDrawingNo();
                tmpRef.ChildDrawing = drawingNo;
                tmpRef.ChildDrawingTypeId = drawingTypeId;
                tmpRef.MFGAssemblyNoList = MFGAssemblyListString;
                tmpRef.MFGMPList = MFGMPListString;
                tmpRef.EnterNoList = MFGEnterAssemblyListString;
                tmpRef.PackageNoList = PackageNoListString;
                // PackageMPListString is stored in PartMPList and PackageNoListString in
                // PackageNoList, matching the comparison above.
                tmpRef.PartMPList = PackageMPListString;
                tmpRef.WorkStationNo = WorkStationNoString;
                tmpRef.ECAssemblyNo = ECAssemblyNoString;
                tmpRef.ChildPartNo = partNumber;
                tmpRef.BranchType = (int)branchType;
                RefDrawingNo.Add(tmpRef);
            }
        }

        /// <summary>
        /// Sends the document number, PC number, file type, document type, factory, child-part
        /// flag, language and the whole serialized cache in one call; the service answers with a
        /// list of error messages.
        /// </summary>
        public void SaveRefData()
        {
            IList<string> errors = null;
            //导入公式参数变量的返回信息
            try
            {
                var allData = CommonDataCache.Instance().GetAllCacheData();
                errors = EgiSvrClient.SaveExcelData(FileData.Instance.GetDocumentNo(), FileData.Instance.GetPCNo(), (int)FileData.Instance.FileType,
                FileData.Instance.GetDocumentType(), FileData.Instance.GetFactoryName(), FileData.Instance.GetIsChildPartNo(), FileData.Instance.FileLanguage, allData.SerializeToJsonBuf());
            }
            catch (Exception ex)
            {
                // When IgnoreCheckout is set and true a thrown exception is only logged and the
                // save ends quietly; if the flag is unset or false it is rethrown.
                if (FileData.Instance.ShareParameter.IgnoreCheckout.HasValue)
                {
                    if (FileData.Instance.ShareParameter.IgnoreCheckout.Value)
                    {
                        EdsLoggers.Error("EdsLogger", ex);
                        return;
                    }
                }

                throw ex;
            }

            // Returned errors follow the same flag, but in ignore mode they are not logged;
            // otherwise they become one exception, so ["A","B"] gives the message "A,B".
            if (errors != null && errors.Any())
            {
                if (FileData.Instance.ShareParameter.IgnoreCheckout.HasValue)
                {
                    if (FileData.Instance.ShareParameter.IgnoreCheckout.Value)
                    {
                        return;
                    }
                }
                throw new EpdBusinessException(string.Join(",", errors));
            }
        }

        /// <summary>
        /// Returns the cached data object for the first range whose FindName equals fixRangeFlag,
        /// and hands its config back through outConfig; a null config means the range is not
        /// configured and the caller should stop.
        /// </summary>
        protected object FindReadedDataForFixRange(FileTypeFlag fileType, string fixRangeFlag, out EpdRangeInfoDto outConfig)
        {
            object readedData = null;
            outConfig = null;
            // Throws when the Editor has no range configs or is working on a different file type
            // than requested.
            if (Editor.RangeConfigInfo.Count <= 0 || Editor.FileType != (int)fileType)
            {
                throw new Exception(string.Format(LanguageHelper.GetString("CollectRefInfo_RangeNotContainFileType"), fileType.ToString()));
            }
            var config = Editor.RangeConfigInfo.FirstOrDefault(p => p.RangeFullInfo.FindName == fixRangeFlag);
            if (config == null)
            {
                return readedData;
            }
            outConfig = config;
            // SingleOrDefault throws if two configs share this Name, so range names must be unique
            // within the Editor's configuration.
            var rangePartInfo = Editor.RangeConfigInfo.SingleOrDefault(p => p.RangeFullInfo.Name == config.RangeFullInfo.Name).RangeFullInfo.Name;
            // The emptiness check is on CacheReadedData while the value is read from
            // AllCacheReadedData; a name with no entry there yields the default value of the pair.
            if (Editor.CacheReadedData == null || Editor.CacheReadedData.Count <= 0)
            {
                throw new Exception(LanguageHelper.GetString("CollectRefInfo_DataCacheIsEmpty"));
            }
            readedData = Editor.AllCacheReadedData.SingleOrDefault(p => p.Key == rangePartInfo).Value;
            return readedData;
        }

        /// <summary>
        /// Like FindReadedDataForFixRange, but gathers every range with the given FindName and
        /// concatenates their cached FormulaEntity lists; outConfig is the first matching config,
        /// so all matching ranges are treated with that one config by the caller.
        /// </summary>
        protected List<FormulaEntity> FindReadedFormulaDataForFixRange(FileTypeFlag fileType, string fixRangeFlag, out EpdRangeInfoDto outConfig)
        {
            List<FormulaEntity> formulaList = new List<FormulaEntity>();
            outConfig = null;
            if (Editor.RangeConfigInfo.Count <= 0 || Editor.FileType != (int)fileType)
            {
                throw new Exception(string.Format(LanguageHelper.GetString("CollectRefInfo_RangeNotContainFileType"), fileType.ToString()));
            }
            // No match gives an empty sequence, so the loop below does not run, an empty list is
            // returned and outConfig stays null.
            var configs = Editor.RangeConfigInfo.Where(p => p.RangeFullInfo.FindName == fixRangeFlag);
            if (configs == null)
            {
                return formulaList;
            }
            outConfig = configs.FirstOrDefault();
            foreach (var item in configs)
            {
                var rangePartInfo = Editor.RangeConfigInfo.SingleOrDefault(p => p.RangeFullInfo.Name == item.RangeFullInfo.Name).RangeFullInfo.Name;
                if (Editor.CacheReadedData == null || Editor.CacheReadedData.Count <= 0)
                {
                    throw new Exception(LanguageHelper.GetString("CollectRefInfo_DataCacheIsEmpty"));
                }
                var formulaData = Editor.AllCacheReadedData.SingleOrDefault(p => p.Key == rangePartInfo).Value;
                // Cached values that are not a List<FormulaEntity> are skipped rather than
                // reported.
                if (formulaData != null && formulaData is List<FormulaEntity>)
                {
                    var cacheFormula = formulaData as List<FormulaEntity>;
                    formulaList.AddRange(cacheFormula);
                }
            }
            return formulaList;
        }

        /// <summary>
        /// Pairs each row of a table range with its entry in a part range and records the part
        /// numbers that TableCombinePartNumber builds from those pairs, reading each part number
        /// from the property named partPropName.
        /// </summary>
        protected List<KeyValuePair<EntityBase, EntityBase>> CollectTablePartCombinePartNo(FileTypeFlag fileType, string tableRange, string partRange, string partPropName)
        {
            EntityMap mapEntity = new EntityMap
            {
                DataSaver = Editor
            };
            EpdRangeInfoDto tableRangeConfig;
            TableCombinePartNumber tableOper = new TableCombinePartNumber();
            tableOper.PartNoPropName = partPropName;
            var readedTableData = FindReadedDataForFixRange(fileType, tableRange, out tableRangeConfig);
            // If either range is not configured, an empty list is returned and no part numbers are
            // added.
            if (tableRangeConfig == null)
            {
                return new List<KeyValuePair<EntityBase, EntityBase>>();
            }
            mapEntity.IdentityRange = tableRangeConfig.RangeFullInfo.Name;

            // The second lookup reuses the out variable, so from here on tableRangeConfig is the
            // part range's config.
            var readedPartData = FindReadedDataForFixRange(fileType, partRange, out tableRangeConfig);
            if (tableRangeConfig == null)
            {
                return new List<KeyValuePair<EntityBase, EntityBase>>();
            }
            mapEntity.OtherRange = tableRangeConfig.RangeFullInfo.Name;

            // With IdentityIsTable set, the table range is the identity side of the one-to-one
            // mapping and the part range the other side.
            mapEntity.IdentityIsTable = true;

            var ids = mapEntity.MappingOne2One();

            // The branch type comes from the part range's config; BranchType.Value throws if that
            // config has none.
            BranchType branchType = (BranchType)tableRangeConfig.RangeFullInfo.BranchType.Value;
            if (ids != null && ids.Count > 0)
            {
                var partNoList = tableOper.CollectTableCombinePartNumber(ids);
                if (partNoList.Count > 0)
                {
                    AddPartNo(partNoList, branchType);
                }
            }
            // Returns the mapped pairs themselves, not the part numbers, so a caller can go on
            // using the matched entities.
            return ids;
        }

        /// <summary>
        /// Rebuilds RefParas from scratch; CurFileTypeRange must already hold a non-null list, as
        /// the default pair has a null Value.
        /// </summary>
        protected virtual void GetParasRefInfo()
        {
            RefParas = new List<RefParameter>();

            //从配置表读取对应的Input参数range
            var curFileTypeRange = CurFileTypeRange.Key;
            // Appends every range whose FindName contains "Input" to the shared list for the
            // current file type, then deduplicates it in place: Distinct keeps first occurrences
            // in order, so [A, B] plus [B, C] becomes [A, B, C].
            CurFileTypeRange.Value.AddRange(Editor.RangeConfigInfo.Where(o => o.RangeFullInfo.FindName.Contains("Input")).Select(o => o.RangeFullInfo.Name));
            var curFileTypeRangeValue = CurFileTypeRange.Value.Distinct().ToList();
            // The list is changed in place rather than replaced because the pair is a struct and
            // its Value is the list object that other code also holds.
            CurFileTypeRange.Value.Clear();
            CurFileTypeRange.Value.AddRange(curFileTypeRangeValue);

            InputParameterSave inputPara = new InputParameterSave(Editor, RefParas, CurFileTypeRange);
            // The parameters are added only when SaveData reports success.
            if (inputPara.SaveData())
            {
                AddParameter(inputPara.DataParameterList);
            }
        }

        /// <summary>
        /// Adds a drawing reference unless one with the same drawing number and type id exists; a
        /// null type id matches only another null.
        /// </summary>
        protected void AddDrawingNo(string drawingNo, int? drawingTypeId, BranchType branchType)
        {
            if (!RefDrawingNo.Exists(p =>
            {
                if (p.ChildDrawing == drawingNo)
                {
                    if (p.ChildDrawingTypeId == drawingTypeId)
                        return true;
                }
                return false;
            }))
            {
                RefDrawingNo tmpRef = new RefDrawingNo();
                tmpRef.ChildDrawing = drawingNo;
                tmpRef.ChildDrawingTypeId = drawingTypeId;
                tmpRef.BranchType = (int)branchType;
                RefDrawingNo.Add(tmpRef);
            }
        }

        /// <summary>
        /// Null, empty and whitespace part numbers are ignored; for a repeated part number the
        /// branch type stored first is kept.
        /// </summary>
        protected void AddPartNo(string partNo, BranchType branchType)
        {
            if (!String.IsNullOrWhiteSpace(partNo))
            {
                if (!RefPartNo.ContainsKey(partNo))
                {
                    RefPartNo.Add(partNo, branchType);
                }
            }
        }

        protected void AddPartNo(List<string> partNoList, BranchType branchType)
        {
            foreach (string s in partNoList)
            {
                AddPartNo(s, branchType);
            }
        }

        /// <summary>
        /// Skips null items and keeps the first parameter seen for each Name, so a later one with
        /// the same name is dropped even if its other values differ.
        /// </summary>
        protected void AddParameter(List<RefParameter> paramList)
        {
            foreach (RefParameter item in paramList)
            {
                if (item != null)
                {
                    if (!RefParas.Exists(p => p.Name == item.Name))
                        RefParas.Add(item);
                }
            }
        }

        /// <summary>
        /// Returns null for a null or empty column name, or when no column has that name; config
        /// must not be null.
        /// </summary>
        public EpdColumnConfigDto FindColConfigInConfig(EpdRangeInfoDto config, string colName)
        {
            EpdColumnConfigDto colConfig = null;
            if (!string.IsNullOrEmpty(colName))
            {
                colConfig = config.ColumnInfoList.FirstOrDefault(p => p.Name == colName);
            }
            return colConfig;
        }

        /// <summary>
        /// Collects drawing references from the "Formula" and "PropFormula" ranges of the current
        /// file type; the file type used is CurFileTypeRange.Key, not the fileType argument.
        /// </summary>
        public virtual void GetFormulaRefInfo(FileTypeFlag fileType)
        {
            try
            {
                EpdRangeInfoDto formulConfig;
                EpdRangeInfoDto propFormulConfig;
                var readedFormulaData = FindReadedFormulaDataForFixRange((FileTypeFlag)CurFileTypeRange.Key, "Formula", out formulConfig);
                var readedFormulaDataForPropSave = FindReadedFormulaDataForFixRange((FileTypeFlag)CurFileTypeRange.Key, "PropFormula", out propFormulConfig);
                if (readedFormulaData != null)
                {
                    foreach (var formulaEntity in readedFormulaData)
                    {
                        if (formulaEntity.PropertyName != null)
                        {
                            // A range with exactly one column whose name contains "Formula" holds
                            // one value per row; for example, columns Formula1 to Formula3 give a
                            // count of 3 and take the multiple-assignment path.
                            if (formulConfig.ColumnInfoList.Count(s => s.Name.Contains("Formula")) == 1)
                            {
                                GetFormulaInfoForSingleAssignment(formulConfig, formulaEntity);
                            }
                            else
                            {
                                GetFormulaInfoForMultipleAssignment(formulConfig, formulaEntity);
                            }
                        }
                    }
                }
                if (readedFormulaDataForPropSave != null)
                {
                    foreach (var formulaEntity in readedFormulaDataForPropSave)
                    {
                        if (formulaEntity.PropertyName != null)
                        {
                            if (propFormulConfig.ColumnInfoList.Count(s => s.Name.Contains("Formula")) == 1)
                            {
                                GetFormulaInfoForSingleAssignment(propFormulConfig, formulaEntity);
                            }
                            else
                            {
                                GetFormulaInfoForMultipleAssignment(propFormulConfig, formulaEntity);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EdsLoggers.Error("EdsLogger", LanguageHelper.GetString("SaveFunctionDrawReferenceError") + ex.ToString());
            }
        }

        /// <summary>
        /// PropertyName lists the assigned variables separated by commas, and each maps by position
        /// to a column Formula1, Formula2 and so on.
        /// </summary>
        private void GetFormulaInfoForMultipleAssignment(EpdRangeInfoDto formulConfig, FormulaEntity formulaEntity)
        {
            var formulaVarAssign = formulaEntity.PropertyName.Split(',').Select(p => p.Trim()).ToList();
            // At most 12 positions are read; for example, "A, B, C" gives 3, so columns Formula1
            // to Formula3 are checked.
            var formulaCount = formulaVarAssign.Count > 12 ? 12 : formulaVarAssign.Count;
            BranchType branchType = (BranchType)formulConfig.RangeFullInfo.BranchType.Value;
            if (formulaEntity.Condition == null)
            {
                for (var i = 0; i < formulaCount; i++)
                {
                    var formulaN = string.Format("Formula{0}", (i + 1).ToString());
                    // The range must have a column named FormulaN for every counted position,
                    // because its SavePropId and ComputePropId set the drawing type id.
                    var colConfig = formulConfig.ColumnInfoList.SingleOrDefault(p => p.Name == formulaN);
                    if (formulaEntity.Data[formulaN] != null)
                    {
                        // IsGetValueFromGL parses a cell value into named parameters; only a
                        // result with FirstParameter counts, and that parameter is taken as the
                        // drawing number.
                        var funParameters = formulaEntity.Data[formulaN].IsGetValueFromGL();
                        if (funParameters != null && funParameters.Keys.Contains("FirstParameter"))
                        {
                            AddDrawingNo(funParameters["FirstParameter"], ParseForCollectRefInfo.ParseDrawingTypeId(colConfig.SavePropId, colConfig.ComputePropId), branchType);
                        }
                    }
                }
            }
            else if (formulaEntity.Condition != null && formulaEntity.Condition.Count != 0)
            {
                // With conditions, each condition's Results are read by the same positions, so
                // every condition needs at least formulaCount results; a shorter list throws and
                // is caught in GetFormulaRefInfo.
                for (var conditionNum = 0; conditionNum < formulaEntity.Condition.Count; conditionNum++)
                {
                    var judgePositive = formulaEntity.Condition[conditionNum].Results.Where(p => p.Value != null).Count();
                    for (var i = 0; i < formulaCount; i++)
                    {
                        var formulaN = string.Format("Formula{0}", (i + 1).ToString());
                        var colConfig = formulConfig.ColumnInfoList.SingleOrDefault(p => p.Name == formulaN);
                        if (formulaEntity.Condition[conditionNum].Results[i].Value != null)
                        {
                            var funParameters = formulaEntity.Condition[conditionNum].Results[i].Value.IsGetValueFromGL();
                            if (funParameters != null && funParameters.Keys.Contains("FirstParameter"))
                            {
                                AddDrawingNo(funParameters["FirstParameter"], ParseForCollectRefInfo.ParseDrawingTypeId(colConfig.SavePropId, colConfig.ComputePropId), branchType);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One-value formulas store the value in FormulaDetailLinkupValue, and that column's
        /// property ids give the drawing type id.
        /// </summary>
        private void GetFormulaInfoForSingleAssignment(EpdRangeInfoDto formulConfig, FormulaEntity formulaEntity)
        {
            BranchType branchType = (BranchType)formulConfig.RangeFullInfo.BranchType.Value;
            if (formulaEntity.PropertyName != null)
            {
                var formulaN = "FormulaDetailLinkupValue";
                if (formulaEntity.Condition == null)
                {
                    // Without conditions only the entity's own FormulaDetailLinkupValue is parsed.
                    if (formulaEntity.FormulaDetailLinkupValue != null)
                    {
                        var colConfig = formulConfig.ColumnInfoList.SingleOrDefault(p => p.Name == formulaN);
                        var funParameters = formulaEntity.FormulaDetailLinkupValue.IsGetValueFromGL();
                        if (funParameters != null && funParameters.Keys.Contains("FirstParameter"))
                        {
                            AddDrawingNo(funParameters["FirstParameter"], ParseForCollectRefInfo.ParseDrawingTypeId(colConfig.SavePropId, colConfig.ComputePropId), branchType);
                        }
                    }
                }
                else if (formulaEntity.Condition != null && formulaEntity.Condition.Count != 0)
                {
                    var colConfig = formulConfig.ColumnInfoList.SingleOrDefault(p => p.Name == formulaN);
                    for (var conditionNum = 0; conditionNum < formulaEntity.Condition.Count; conditionNum++)
                    {
                        // Only the first result of each condition is read, so every condition must
                        // have at least one result or First throws.
                        if (formulaEntity.Condition[conditionNum].Results.First().Value != null)
                        {
                            var funParameters = formulaEntity.Condition[conditionNum].Results.First().Value.IsGetValueFromGL();
                            if (funParameters != null && funParameters.Keys.Contains("FirstParameter"))
                            {
                                AddDrawingNo(funParameters["FirstParameter"], ParseForCollectRefInfo.ParseDrawingTypeId(colConfig.SavePropId, colConfig.ComputePropId), branchType);
                            }
                        }
                    }
                }
            }
        }
    }
}
