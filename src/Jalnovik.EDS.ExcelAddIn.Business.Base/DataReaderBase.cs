/*
 * Reads a configured worksheet range into a list of T entities, working from a cached copy of the
 * range's cells. Row 1 of the range holds titles, which GetAreaTitle maps to configured column
 * names, and data starts at row 2. An entity can span several rows. Either a non-empty cell in the
 * ID column starts a new entity, or, without an ID column, the spans come from the owner ranges
 * passed to SetDependData. Spans are Points with X as first row and Y as last row, kept in range
 * rows and turned into sheet rows only when handed out. GetRealData builds one entity per span.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using  Jalnovik.EDS.ExcelAddIn.Commons.Interface;
using Velririx.EDS.ExcelAddIn.DataCache;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Velririx.EDS.ExcelAddIn.LanguagePackage;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// T must have a public parameterless constructor, because GetRealData creates it through
    /// Activator.CreateInstance.
    /// </summary>
    public abstract class DataReaderBase<T> : ExcelBasicOperator where T : EntityBase
    {
        protected object missing = System.Type.Missing;

        /// <summary>
        /// An ID cell holding exactly this text marks a remark row; IsRemark compares against it.
        /// </summary>
        protected const string RemarkFlag = "R";

        #region Fields
        /// <summary>
        /// Range settings: column list with ID and remark flags, sheet and range names, and the
        /// owner names read by SetDependData.
        /// </summary>
        protected EpdRangeInfoDto Config { get; set; }

        /// <summary>
        /// Maps configured column name to 1-based column index inside the range. GetAreaTitle fills
        /// it, and it must be built before GetRealData, IsRemark or SetRemarkRowEntity index into
        /// it.
        /// </summary>
        protected Dictionary<string, int> ColumnNameCollections { get; set; }

        /// <summary>
        /// Trimmed Name of the first column with IsIDColumn == 1. It is null when none is
        /// configured, which switches span finding to owner ranges.
        /// </summary>
        public string IDColumnName { get; set; }

        /// <summary>
        /// Cached cells of the range, indexed [row, column] from 1 in range coordinates.
        /// </summary>
        protected ExcelRangeShadow TempCache { get; set; }

        /// <summary>
        /// Sheet row of the range's first row; it stays 0 when no cached range was found.
        /// </summary>
        protected int StartRow { get; set; }

        protected int StartColumn { get; set; }

        /// <summary>
        /// Entity spans supplied by the owner range, stored in range rows; when set, span searches
        /// stay inside them.
        /// </summary>
        public List<Point> OwnerEntityRowRange { get; set; }
        #endregion

        #region Constructor

        public DataReaderBase(EpdRangeInfoDto config)
        {
            Config = config;

            //ID列
            var idColumn = Config.ColumnInfoList.FirstOrDefault(p => p.IsIDColumn == 1);
            if (idColumn != null) IDColumnName = idColumn.Name.Trim();
            // Looks up the cached range by sheet name and range name; if it is null, StartRow and
            // StartColumn keep their default of 0.
            TempCache = ExcelSheetShadow.Instance(Config.RangeFullInfo.SheetName).GetRange(Config.RangeFullInfo.Name);
            if (TempCache != null)
            {
                StartRow = TempCache.StartRow;
                StartColumn = TempCache.StartColumn;
            }
        }

        #endregion

        #region  Position Calc

        /// <summary>
        /// 区域坐标转换为表格坐标
        /// （Row不变，SheetRow=RangeRow+StartRow-1）
        /// </summary>
        /// <param name="ptRange"></param>
        /// <returns></returns>
        protected Point RangeToSheet(Point ptRange)
        {
            // Maps a row span, not a cell: X and Y are both rows, so both shift by StartRow.
            // Example: StartRow 5 and range span (2,4) give sheet rows (6,8).
            return new Point(StartRow + ptRange.X - 1, StartRow + ptRange.Y - 1);
        }

        /// <summary>
        /// posfor Sheet
        /// </summary>
        /// <param name="ptRange"></param>
        /// <returns></returns>
        protected Point RangePosForSheet(Point ptRange)
        {
            // Maps a single cell with X as row and Y as column. Example: StartRow 5, StartColumn 3
            // and range cell (2,4) give sheet cell (6,6).
            return new Point(StartRow + ptRange.X - 1, StartColumn + ptRange.Y - 1);
        }

        /// <summary>
        /// 表格坐标转换为区域坐标
        /// （Row不变，SheetRow=RangeRow+StartRow-1）
        /// </summary>
        /// <param name="ptSheet"></param>
        /// <returns></returns>
        protected Point SheetToRange(Point ptSheet)
        {
            // Inverse of RangeToSheet for a row span: with StartRow 5, sheet rows (6,8) become
            // range rows (2,4).
            return new Point(ptSheet.X - StartRow + 1, ptSheet.Y - StartRow + 1);
        }

        #endregion

        #region  Find Ranges

        /// <summary>
        /// 针对依赖型关系运算（ParameterReader.FindEntityRowRange后续设计可重载来处理这种情况
        /// 是用OwnerEntityRowRange内的范围而不是通过IDRange来进行范围索引
        /// </summary>
        /// <param name="dicDepend"></param>
        public virtual void SetDependData(Dictionary<string, object> dicDepend)
        {
            // A null dictionary leaves OwnerEntityRowRange as it was.
            if (dicDepend == null)
                return;


            // IDDependRange lists owner names separated by commas; each name is trimmed before the
            // lookup in dicDepend.
            var depRange = Config.RangeFullInfo.IDDependRange;
            if (string.IsNullOrWhiteSpace(depRange)) return;
           
            // One list collects the spans of every listed owner that has an entry, so several
            // owners add to the same OwnerEntityRowRange.
            var ownerRowRange = new List<Point>();
            foreach (var name in depRange.Split(',').Select(p => p.Trim()))
            {
                dicDepend.TryGetValue(name, out object results);
                if (results != null)
                {
                    // OwnerEntityRowRange is replaced only when some name has a non-null entry,
                    // otherwise any earlier value stays. An entry that is not a List<Point> still
                    // sets the list but adds no spans.
                    this.OwnerEntityRowRange = ownerRowRange;
                    if (results is List<Point>)
                    {
                        foreach (var pt in (List<Point>)results)
                        {
                            // Incoming spans are in sheet rows and are stored in range rows.
                            this.OwnerEntityRowRange.Add(SheetToRange(pt));
                        }
                    }
                }
            }
        }

        /// <summary>
        ///  获取参数名称所在的区域
        /// </summary>
        /// <param name="sheetRowIndex"></param>
        /// <returns></returns>
        public Point FindEntityRowRange(int sheetRowIndex)
        {
            // Sheet row to range row: with StartRow 5, sheet row 8 is range row 4.
            var tRangeRowIndex = sheetRowIndex - StartRow + 1;
            var cache = TempCache;
            // Returned unchanged when no span contains the row.
            var resultRange = new Point(-1, -1);

            var ownerRowRange = this.OwnerEntityRowRange;
            //首先尝试获取有效的Ownerrange 如果ownerrange是有效的直接使其等于RowIndex 
            if (string.IsNullOrEmpty(IDColumnName))
            {
                //直接写行是为了提高性能
                if (ownerRowRange != null)
                {
                    // Without an ID column only the owner spans can answer, so with no owner range
                    // the result stays (-1,-1).
                    int tStart = 0, tEnd = 0;
                    if (FindItemInRangeListByRow(ownerRowRange, tRangeRowIndex, ref tStart, ref tEnd))
                        resultRange = RangeToSheet(new Point(tStart, tEnd));
                }
            }
            else
            {
                var  idColumnIndex = FindIDColumnIndex(cache);
                // The ID column is configured, but no title cell matches its description.
                if (idColumnIndex < 0)
                    throw new Exception(string.Format(LanguageHelper.GetString("ChangeRecordReader_ReaderRangeNotFoundConfigSameAsDataColumn"), Config.RangeFullInfo.Name, IDColumnName));

                // Row 1 holds titles, so the search runs from row 2 to the last row. When an owner
                // span holds the row, the search is narrowed to that span.
                int start = 2, end = cache.RowCount;
                if (ownerRowRange != null)
                    FindItemInRangeListByRow(ownerRowRange, tRangeRowIndex, ref start, ref end);

               
                // X carries the row to look for; FindSingleEntityRange replaces the whole point
                // with the span it finds.
                var realEntityRange = new Point(tRangeRowIndex, tRangeRowIndex);
                if (FindSingleEntityRange(ref realEntityRange, cache, idColumnIndex, start, end))
                    resultRange = RangeToSheet(realEntityRange);
                
            }


            return resultRange;
        }


        /// <summary>
        /// Returns the first span, in list order, that contains rowIndex with both ends inclusive.
        /// When none does, start and end are left unchanged.
        /// </summary>
        private bool FindItemInRangeListByRow(List<Point> listDepend, int rowIndex, ref int start, ref int end)
        {
            foreach (var itr in listDepend)
            {
                if (IsContain(rowIndex, itr.X, itr.Y))
                {
                    start = itr.X;
                    end = itr.Y;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 根据数据区域中包含ID的Column去查找行区域范围
        /// </summary>
        /// <param name="pt">通过前后的SheetRow进行读取</param>
        protected virtual bool FindSingleEntityRange(ref Point pt, ExcelRangeShadow fullRange, int column, int start, int end)
        {
            // Each non-empty ID cell starts a span that ends the row before the next non-empty
            // cell, and the last span runs to end. Example: non-empty cells at rows 2, 5 and 9
            // with end 10 give (2,4), (5,8), (9,10), so looking up row 6 returns (5,8). Rows above
            // the first non-empty cell belong to no span.
            var realRow = new Point();
            var valid = false;
            for (int i = start; i <= end; i++)
            {//直接从缓存中读取
                if (string.IsNullOrEmpty(fullRange[i, column]))
                    continue;

                // The previous span is closed and checked only when the next ID cell appears,
                // before realRow.X moves to the new row.
                if (valid)
                {
                    realRow.Y = i - 1;
                    if (IsContain(pt.X, realRow.X, realRow.Y))
                    {
                        pt = realRow;
                        return true;
                    }
                }
                else
                    valid = true;
                realRow.X = i;
            }

            // Closes the last span at end; valid stays false when every ID cell in start..end is
            // empty.
            if (valid)
            {
                realRow.Y = end;
                if (IsContain(pt.X, realRow.X, realRow.Y))
                {
                    pt = realRow;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 查找包含ID列的列编号
        /// </summary>
        /// <param name="fullRange"></param>
        /// <returns></returns>
        private int FindIDColumnIndex(ExcelRangeShadow fullRange)
        {
            // Compares each row-1 title exactly, without trimming, with the ExcelChsDesc of the
            // column named IDColumnName. The first match wins, and -1 means none matched.
            for (int i = 1; i <= fullRange.ColumnCount; ++i)
            {
                var title = fullRange.GetCellDataByRangePos(1, i);
                var idColumnConfig = Config.ColumnInfoList.Where(s => s.Name == IDColumnName).FirstOrDefault();
                if (title == idColumnConfig.ExcelChsDesc)
                    return i;
            }
            return -1;
        }


        private bool IsContain(int row, int x, int y)
        {
            // Inclusive at both ends, so row 4 lies inside (4,4).
            return x <= row && y >= row;
        }

        #endregion

        #region Find All Entity Ranges

        /// <summary>
        /// 返回该区域中每一个参数所在的行的范围
        /// </summary>
        /// <returns></returns>
        public List<Point> FindEntitySheetRowRange()
        {
            // Stays -1 when there is no ID column; FindAllEntityRowRange then returns the owner
            // spans instead.
            int idColumnIndex = -1;

            if (!string.IsNullOrEmpty(IDColumnName))
            {
                idColumnIndex = FindIDColumnIndex(this.TempCache);
            }

            // Copied because FindAllEntityRowRange can return OwnerEntityRowRange itself. That
            // list must stay in range rows while this copy is converted in place.
            List<Point> list = new List<Point>(FindAllEntityRowRange(idColumnIndex));

            for (var i = 0; i < list.Count; ++i)
            {
                var itr = list[i];
                list[i] = RangeToSheet(itr);
            }

            return list;
        }

        /// <summary>
        /// 用RowRange的形式返回
        /// </summary>
        /// <param name="colIndexOfIDColumn"></param>
        /// <returns></returns>
        protected List<Point> FindAllEntityRowRange(int colIndexOfIDColumn)
        {
            var cache = this.TempCache;
            var ownerRowRange = this.OwnerEntityRowRange;

            // Without an ID column the owner spans are the entities, and the same list object is
            // returned, not a copy.
            if (string.IsNullOrEmpty(IDColumnName))
            {//没有标识列  完全依赖于上下的区域
                if (ownerRowRange == null)
                    throw new Exception(String.Format(LanguageHelper.GetString("DataReaderBase_ReaderRangeNoIdentityColumnNoDependTangeCannotRead"), Config.RangeFullInfo.Name));
                else
                    return ownerRowRange;
            }

            var datalist = new List<Point>();
            // An ID column is configured, but no title cell matched it.
            if (colIndexOfIDColumn < 0)
            {
                throw new Exception(string.Format(LanguageHelper.GetString("ChangeRecordReader_ReaderRangeNotFoundConfigSameAsDataColumn"), Config.RangeFullInfo.Name, IDColumnName));
                return datalist;
            }

            // Each owner span is split on its own, so an entity never crosses an owner boundary.
            if (ownerRowRange != null)
            {
                foreach (var itr in ownerRowRange)
                {
                    FindEntityRangeInOwner(datalist, colIndexOfIDColumn, cache, itr.X, itr.Y);
                }
            }
            else
            {
                // Scans from row 2, below the title row, to the last cached row.
                FindEntityRangeInOwner(datalist, colIndexOfIDColumn, cache, 2, cache.RowCount);

            }
            return datalist;
        }

        /// <summary>
        /// Splits rows the same way as FindSingleEntityRange but appends every span to list.
        /// Example: start 5, end 12 and non-empty ID cells at 5 and 8 append (5,7) and (8,12). A
        /// span whose ID cells are all empty adds nothing.
        /// </summary>
        protected virtual void FindEntityRangeInOwner(List<Point> list, int column, ExcelRangeShadow fullRange, int start, int end)
        {
            var realRow = new Point();
            var valid = false;

            for (int i = start; i <= end; i++)
            {//直接从缓存中读取
                if (string.IsNullOrEmpty(fullRange[i, column]))
                    continue;

                if (valid)
                {
                    realRow.Y = i - 1;
                    list.Add(realRow);
                    realRow = new Point();
                }
                else
                    valid = true;
                realRow.X = i;
            }

            if (valid)
            {
                realRow.Y = end;
                list.Add(realRow);
            }
        }


        #endregion

        #region Get Data List

        /// <summary>
        /// 获取数据列表With全局范围
        /// </summary>
        /// <returns></returns>
        public virtual List<T> GetDataListWithFullRange()
        {
            // Rebuilds the title map first, so the columns read below match the current range
            // headers.
            ColumnNameCollections = GetAreaTitle(this.TempCache);
            int idColumnIndex = -1;
            // The ID index comes from the title map. If the ID column has no title it stays -1,
            // and FindAllEntityRowRange then throws.
            if (!string.IsNullOrEmpty(IDColumnName)
                && ColumnNameCollections.ContainsKey(IDColumnName))
            {
                idColumnIndex = ColumnNameCollections[IDColumnName];
            }
            //获取所有参数的RowRange
            List<Point> rowRangeList = this.FindAllEntityRowRange(idColumnIndex);
            return GetRealData(rowRangeList);
        }

        /// <summary>
        /// 获取数据列表通过特定的区域
        /// </summary>
        /// <param name="listSheetRange"></param>
        /// <returns></returns>
        public virtual List<T> GetDataListByRowRange(List<Point> listSheetRange)
        {
            // Called to rebuild ColumnNameCollections; the returned map is not needed.
            GetAreaTitle(this.TempCache);
            // Converts the caller's list in place from sheet rows to range rows, so the caller
            // sees its list changed.
            for (var i = 0; i < listSheetRange.Count; ++i)
            {
                var itr = listSheetRange[i];
                listSheetRange[i] = SheetToRange(itr);
            }
            return GetRealData(listSheetRange);
        }

        /// <summary>
        /// 获取真真实的数据
        /// </summary>
        /// <returns></returns>
        protected virtual List<T> GetRealData(List<Point> listRange)
        {
            var list = new List<T>();
            foreach (var itr in listRange)
            {
                // Only the first row of each span is read into the entity.
                var rowIndex = itr.X;
                object tempEntity = System.Activator.CreateInstance(typeof(T));

                (tempEntity as EntityBase).RowRange = RangeToSheet(itr);
                // A column flagged IsCorrespondMember goes into the public property of the same
                // name, matched ignoring case; any other column goes into Data under its
                // configured name.
                foreach (var item in ColumnNameCollections)
                {
                    var colConfig = this.FindColConfigByRangeColumnName(item.Key);

                    string cellData = this.TempCache[rowIndex, item.Value];

                    if (colConfig.IsCorrespondMember == 1)
                    {

                        PropertyInfo fInfo = typeof(T).GetProperty(item.Key, (BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.IgnoreCase));
                        if (fInfo != null)
                        {
                            // Convert.ChangeType throws when the cell text cannot convert to the
                            // property type, e.g. "abc" into an int. A flagged column with no
                            // matching property is skipped.
                            fInfo.SetValue(tempEntity, Convert.ChangeType(cellData, fInfo.PropertyType), null);

                        }

                    }
                    else
                        (tempEntity as EntityBase).Data.Add(colConfig.Name, Convert.ToString(cellData));
                }

               
				list.Add(tempEntity as T);
               
            }
            return list;
        }


        #endregion

        #region  Special Row Technology --备注行原理：数据复制，左上角打上R，后面的单元格不做处理

        /// <summary>
        /// 覆盖操作
        /// </summary>
        /// <param name="rowRangeX"></param>
        /// <returns></returns>
        protected virtual bool IsRemark(int rowRangeX)
        {
            // Uses the first IsIDColumn column, and ColumnNameCollections must already be filled.
            var colConfig = Config.ColumnInfoList.FirstOrDefault(p => p.IsIDColumn == 1);
            //如果没有ID列，无法判断是否是合并行，直接返回错误
            if (colConfig == null)
            {
                return false;
            }
            if (!ColumnNameCollections.ContainsKey(colConfig.Name))
            {
                throw new Exception(String.Format(LanguageHelper.GetString("ChangeRecordReader_ReaderRangeNotFoundConfigSameAsDataColumn"), Config.RangeFullInfo.Name, IDColumnName));
            }
            var columnIndex = ColumnNameCollections[colConfig.Name];            

            // Exact, case-sensitive match with RemarkFlag, so "r" or " R" does not mark a remark
            // row.
            if (TempCache[rowRangeX, columnIndex] == RemarkFlag)
            {//判断备注标识是否正确
                return true;
            }
            return false;
        }

        /// <summary>
        /// 设置单行去讯实体
        /// </summary>
        /// <param name="tempEntity"></param>
        /// <param name="rowRangeX"></param>
        /// <returns></returns>
        protected virtual bool SetRemarkRowEntity(object tempEntity, int rowRangeX)
        {
            // Without a configured remark column false is returned, and callers such as
            // FormulaReader then drop the row.
            var colRemark = Config.ColumnInfoList.FirstOrDefault(p => p.IsRemark == 1);

            if (colRemark == null)
            {
                return false;
            }

            var colID = Config.ColumnInfoList.FirstOrDefault(p => p.IsIDColumn == 1);

            // The ID column must be in the title map, or the indexer throws KeyNotFoundException.
            var idColumnIndex = ColumnNameCollections[colID.Name];

            string idvalue = this.TempCache[rowRangeX, idColumnIndex];

            var entitytBase = tempEntity as EntityBase;

            // Only the ID cell and the remark cell are stored, both in Data; properties keep their
            // defaults.
            entitytBase.Data.Add(colID.Name, idvalue);

            if (ColumnNameCollections.ContainsKey(colRemark.Name))
            {
                var colIndex = ColumnNameCollections[colRemark.Name];
                string cellData = this.TempCache[rowRangeX, colIndex];
                entitytBase.Data.Add(colRemark.Name, cellData);
            }

            return true;

        }
        #endregion

        #region Column Config

        /// <summary>
        /// 通过区域显示的信息查找实际的配置
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        public EpdColumnConfigDto FindColConfigByRangeTitle(string title, bool currentType = true)
        {
            // With currentType true the title is matched against ExcelChsDesc, otherwise
            // ExcelEnDesc. Both sides are trimmed, the first match wins, and null means no match.
            EpdColumnConfigDto result = null;
            if (currentType)
            {
                result = Config.ColumnInfoList.FirstOrDefault(
                        p => p.ExcelChsDesc.Trim() == title.Trim());
            }
            else
                result = Config.ColumnInfoList.FirstOrDefault(
                       p => p.ExcelEnDesc.Trim() == title.Trim());

            return result;
        }

        /// <summary>
        /// 通过属性查找区域配置
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public EpdColumnConfigDto FindColConfigByRangeColumnName(string columnName)
        {
            // Trimmed, case-insensitive match through ToUpper, so " id " finds a column named
            // "ID".
            var result = Config.ColumnInfoList.FirstOrDefault(p => p.Name.Trim().ToUpper() == columnName.Trim().ToUpper());
            return result;
        }

        /// <summary>
        /// 通过实体列名查找区域配置的列显示名
        /// </summary>
        /// <param name="colConfig"></param>
        /// <param name="currentType"></param>
        /// <returns></returns>
        private string GetColumnConfigDesc(EpdColumnConfigDto colConfig, bool currentType = true)
        {
            if (currentType)
                return colConfig.ExcelChsDesc;
            return colConfig.ExcelEnDesc;
        }

        /// <summary> 
        /// 获取区域的配置
        /// </summary>
        /// <param name="fullRange"></param>
        /// <returns></returns>
        protected virtual Dictionary<string, int> GetAreaTitle(ExcelRangeShadow fullRange)
        {
            // Replaced even when fullRange is null, so a missing range yields an empty map.
            ColumnNameCollections = new Dictionary<string, int>();

            if (fullRange == null)
                return ColumnNameCollections;

            for (int j = 1; j <= fullRange.ColumnCount; j++)
            {
                // Row 1 holds the titles; blank cells and titles with no configured column are
                // skipped.
                var cellText = fullRange.GetCellDataByRangePos(1, j);
                if (string.IsNullOrEmpty(cellText) || cellText.Length <= 0)
                    continue;
                var col = FindColConfigByRangeTitle(cellText);
                if (col != null)
                {
                    // Add throws if two title cells resolve to the same configured column.
                    ColumnNameCollections.Add(col.Name, j);
                }
            }

            return ColumnNameCollections;

        }

		protected virtual List<T> SplitMulitParasPreRow(T entity, bool isRemark)
        {
            return null;
		}

		#endregion
	}
}
