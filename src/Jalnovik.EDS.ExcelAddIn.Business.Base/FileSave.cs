/*
 * Holds shared types for moving sheet data into database-shaped objects. FileSave keeps file-type
 * state and an editor for subclasses, and DBPropertyInfo links a configured Excel column to a
 * database property. CommonMothed's static helpers work in a chain: GetColumnMap builds, for each
 * range name, the column-to-property list. SetConfigAreaValue then picks entities by row span, and
 * SetPropertys copies their cell values onto a target object by reflection. GetFixedName and
 * GetRelatedAreas resolve ranges by FindName, GetModifyFlag turns a change kind into a numeric
 * code, and MakeXML builds a parameter document.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Velririx.EDS.Services.PlatformClient;
using Velririx.EDS.Common;
using Velririx.EDS.ExcelAddIn.LanguagePackage;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Jalnovik.EDS.ExcelAddIn.Core;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EGI.PlatformService.Contract;
using Jalnovik.EGI.PlatformService.Contract.Dto;

using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Velririx.EDS.EPD.File;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 保存到计价文件
    /// </summary>
    public class FileSave
    {
        protected FileTypeFlag FileType;

        protected FileTypeFlag FileTypeSub;

        protected BranchType ChildCop;

        /// <summary>
        /// 划分好文件类型的区域名字
        /// </summary>
        protected Dictionary<int, List<string>> QueryRangeByFileType;

        protected EditorInterface Editor { get; set; }
    }
    /// <summary>
    /// Links one configured Excel column (ExcelColumn, ExcelChineseName) to a database property. ID
    /// is the property id, DBColumn is the column name that SetPropertys matches against target
    /// property names, and PropertyName is the member name.
    /// </summary>
    public class DBPropertyInfo
    {
        public int ID;
        public string DBColumn;
        public string ExcelColumn;
        public string PropertyName;
        public string ExcelChineseName;
    }
    public class CostType
    {
        public const string ABC = "CP1-A+BX+CY";
        public const string AB = "CP1-A+BX";
        public const string B = "CP1-BX";
        public const string SABC = "CP1-P-A+BX+CY";
        public const string SAB = "CP1-P-A+BX";
        public const string SB = "CP1-P-BX";

        public const string ACCOST = "CP2-AC";
        public const string BCCOST = "CP2-BC";
    }
    public class CommonMothed
    {
        /// <summary>
        /// 背景：增加主表区域小计
        /// </summary>
        public static Dictionary<string, List<DBPropertyInfo>> GetColumnMap(EditorInterface ed, int filetype, List<string> listAreas = null)
        {
            var map = new Dictionary<string, List<DBPropertyInfo>>();
            // 增加判断，主表的区域名称为TitleRange-大白话，不是findName
            foreach (var rangeInfoDto in ed.RangeConfigInfo)
            {
                // A null listAreas means every configured range; otherwise only ranges whose Name
                // is listed, matched exactly, are included.
                if (listAreas == null || listAreas.Contains(rangeInfoDto.RangeFullInfo.Name))
                {
                    var columnList = new List<DBPropertyInfo>();
                    foreach (var columnInfoDto in rangeInfoDto.ColumnInfoList)
                    {
                        // A column is mapped only when it belongs to this range, has a SavePropId
                        // other than -1, and the range is not the Title range. As a result, Title
                        // ranges end up with an empty list.
                        if (columnInfoDto.OwnerRange == rangeInfoDto.RangeFullInfo.RangeId &&
                            columnInfoDto.SavePropId != null &&
                            columnInfoDto.SavePropId != -1 &&
                            !("Title".Equals(rangeInfoDto.RangeFullInfo.FindName)))
                        {
                            DBPropertyInfo dbProperty = new DBPropertyInfo();
                            dbProperty.ID = columnInfoDto.SavePropId.Value;
                            // Every mapped SavePropId must exist in GetDbPropertyList, because
                            // with no match, indexing [0] throws ArgumentOutOfRangeException. The
                            // list is fetched again for each column.
                            var dbInfo =
                                ed.GetDbPropertyList().Where(p => p.PropId == dbProperty.ID).ToList()[0];
                            dbProperty.DBColumn = dbInfo.DbColName;
                            dbProperty.PropertyName = dbInfo.MemberName;
                            dbProperty.ExcelColumn = columnInfoDto.Name;
                            dbProperty.ExcelChineseName = columnInfoDto.ExcelChsDesc;
                            columnList.Add(dbProperty);
                        }
                        if ("Title".Equals(rangeInfoDto.RangeFullInfo.FindName) && columnInfoDto.SavePropId != null)
                        {
                            var dbProperty = new DBPropertyInfo();
                            dbProperty.ID = columnInfoDto.SavePropId.Value;
                            dbProperty.ExcelColumn = columnInfoDto.Name;
                            dbProperty.ExcelChineseName = columnInfoDto.ExcelChsDesc;
                        }
                    }

                    // Range names must be unique in RangeConfigInfo, since Add throws
                    // ArgumentException on a repeated key.
                    map.Add(rangeInfoDto.RangeFullInfo.Name, columnList);
                }
            }
            return map;
        }

        public static Dictionary<string, string> GetFixedName(string[] strarr, int filetype,
                                                              List<EpdRangeInfoDto> dicRangeInfo)
        {
            var dicRange = new Dictionary<string, string>();
            var result =
                dicRangeInfo.Where(p => strarr.Contains(p.RangeFullInfo.FindName));
            // Fails with a localized message when fewer ranges match than names were asked for:
            // strarr {"A","B"} with only a FindName "A" range gives 1 < 2 and throws. The query is
            // deferred, so it runs again in the loop below.
            if (result.Count() < strarr.Length)
            {
                throw new Exception(LanguageHelper.GetString("FailureGetRegional"));
            }

            foreach (EpdRangeInfoDto info in result)
            {
                foreach (string str in strarr)
                {
                    if (str.Equals(info.RangeFullInfo.FindName))
                    {
                        // Keys are the requested FindNames and values are the range Names; two
                        // ranges sharing one FindName make this Add throw ArgumentException.
                        dicRange.Add(str, info.RangeFullInfo.Name);
                    }
                }
            }
            return dicRange;
        }
        public static EpdRangeInfoDto[] GetRelatedAreas(List<EpdRangeInfoDto> dicConfig, string strArea, int filetype,
                                                        List<string> listEdit)
        {
            // With no edit list, every range whose FindName equals strArea is returned; otherwise
            // the range Name must also be in listEdit.
            if (listEdit == null)
            {
                return
                    dicConfig.Where(p => p.RangeFullInfo.FindName == strArea).ToArray();
            }
            else
            {
                return dicConfig.Where(p => p.RangeFullInfo.FindName == strArea && listEdit.Contains(p.RangeFullInfo.Name)).ToArray();
            }
        }
        /// <summary>
        /// 设置配置区域的值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="firstRow"></param>
        /// <param name="endrow"></param>
        /// <param name="bom"></param>
        /// <param name="dic"></param>
        /// <param name="dicDBProperty"></param>
        public static void SetConfigAreaValue<T>(int firstRow, int endrow, ref T bom, Dictionary<string, List<ConfigableEntity>> dic, Dictionary<string, List<DBPropertyInfo>> dicDBProperty)
        {
            foreach (string str in dic.Keys)
            {
                foreach (ConfigableEntity eb in dic[str])
                {
                    // An entity is used only if its rows lie wholly inside firstRow..endrow. With
                    // 5..10, entities at rows 3-4, 6-7 and 8-9 give only the 6-7 one, since the
                    // break stops at the first fit in each area.
                    if (eb.RowRange.X >= firstRow)
                    {
                        if (eb.RowRange.Y <= endrow)
                        {
                            SetPropertys(ref bom, eb, str, dicDBProperty);
                            break;
                        }
                    }
                }
            }
        }
        public static void SetPropertys<T>(ref T eds, EntityBase eb, string strArea, Dictionary<string, List<DBPropertyInfo>> dic)
        {
            List<DBPropertyInfo> dicArea;
            // An area with no column mapping leaves the target unchanged.
            if (!dic.TryGetValue(strArea, out dicArea))
            {
                return;
            }
            foreach (DBPropertyInfo di in dicArea)
            {
                foreach (var prop  in eds.GetType().GetProperties())
                {
                    // DBColumn is matched to the target's property names case-insensitively, so
                    // "PRICE" matches a property named Price.
                    if (di.DBColumn.ToLower() == prop.Name.ToLower())
                    {
                        try
                        {
                            // int, DateTime and double properties, nullable or not, get the cell
                            // value through Convert; any other type receives the raw value as is.
                            if (prop.PropertyType == typeof(int?) || prop.PropertyType == typeof(int))
                            {
                                prop.SetValue(eds, Convert.ToInt32(eb.Data[di.ExcelColumn]), null);
                            }
                            else if (prop.PropertyType == typeof(DateTime?) || prop.PropertyType == typeof(DateTime))
                            {
                                prop.SetValue(eds, Convert.ToDateTime(eb.Data[di.ExcelColumn]), null);
                            }
                            else if (prop.PropertyType == typeof(double?) || prop.PropertyType == typeof(double))
                            {
                                prop.SetValue(eds, Convert.ToDouble(eb.Data[di.ExcelColumn]), null);
                            }
                            else
                            {
                                prop.SetValue(eds, eb.Data[di.ExcelColumn], null);
                            }
                            // Only the first property with a matching name is tried for each
                            // mapping.
                            break;
                        }
                        catch
                        {
                            // Any exception from reading or converting the cell is swallowed,
                            // leaving that property as it was and moving to the next mapping.
                            break;
                        }
                    }
                }
            }
        }
        public static int GetModifyFlag(ModifyDetailInfo.ModifyFlag flag)
        {
            // Add maps to 100, Delete to 900 and Modify to 800; any other flag falls back to 100,
            // the same as Add.
            switch (flag)
            {
                case ModifyDetailInfo.ModifyFlag.Add:
                    return 100;
                case ModifyDetailInfo.ModifyFlag.Delete:
                    return 900;
                case ModifyDetailInfo.ModifyFlag.Modify:
                    return 800;
                default:
                    return 100;
            }

        }
        /// <summary>
        /// Element names used by MakeXML.
        /// </summary>
        private const string strRoot = "Root";
        private const string strName = "Name";
        private const string strValue = "Value";
        private const string strParam = "Param";
        /// <summary>
        /// 生成XML
        /// </summary>
        /// <param name="paramString"></param>
        /// <returns></returns>
        public static string MakeXML(string paramString)
        {
            // Each comma-separated piece is trimmed and becomes one Param: "a, b" gives
            // <Root><Param><Name>a</Name><Value /></Param><Param><Name>b</Name><Value
            // /></Param></Root>. An empty string still yields one Param with an empty Name.
            var paramList =
                paramString.Split(',').Select(p => p.Trim()).
                    ToList();
            var sb = new System.Text.StringBuilder();
            sb.Append("<" + strRoot + ">");
            foreach (string param in paramList)
            {
                sb.Append("<" + strParam + ">");
                sb.Append("<" + strName + ">" + param + "</" + strName + ">");
                sb.Append("<" + strValue + " />");
                sb.Append("</" + strParam + ">");
            }
            sb.Append("</" + strRoot + ">");
            return sb.ToString();
        }

    }
}
