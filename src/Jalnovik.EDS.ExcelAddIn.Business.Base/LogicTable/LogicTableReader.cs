/*
 * Reads the conditions of a logic table whose top-left cell sits at a given sheet position in an
 * ExcelRangeShadow cache. The constructor fixes the parameter lists and the result columns.
 * GetTableConditions picks a concrete reader from the cell flag at that position, copies its
 * settings into the reader, runs it, and keeps the row bookkeeping the reader produced. For Y
 * tables and PBom ranges that bookkeeping (ValidRowIndex2, YGroupCount) is what
 * SplitConditonForYLogicTable reads, so it needs a prior GetTableConditions call on the same
 * instance to do anything.
 */
using System;
using System.Collections.Generic;
using Jalnovik.EDS.ExcelAddIn.Commons.Interface;
using Jalnovik.EDS.ExcelAddIn.Business.Base.LogicTable.Reader;
using Velririx.EDS.ExcelAddIn.DataCache;
using Jalnovik.EDS.ExcelAddIn.Commons;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Jalnovik.EDS.ExcelAddIn.Core.ExcelUtils;
using System.Xml.Linq;
using LogicType = Jalnovik.EDS.ExcelAddIn.Core.Const.TableType;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base.LogicTable
{
    public class LogicTableReader : ExcelBasicOperator
    {
        protected const string _DeleteIdString = "DELETEID";

        /// <summary>
        /// Raw table type string, passed unchanged to each created reader; the constructor splits
        /// it on '/' to drop matching system parameters.
        /// </summary>
        private string TableType { get; set; }

        /// <summary>
        /// Maps result column names to sheet column numbers and is handed to the X, routing, filter
        /// and PBom readers; it is never null after construction.
        /// </summary>
        private Dictionary<string, int> ResultList { get; set; }

        /// <summary>
        /// Setting this to PBomRange before GetTableConditions is the only way to get a
        /// PBomRangeCondition reader; after a reader is picked, it holds that reader's
        /// TableLogicType.
        /// </summary>
        public TableType CurrentLogicTableType
        {
            get { return logicTableType; }
            set { logicTableType = value; }
        }

        /// <summary>
        /// Group count reported by the Y reader's SmallCount; it starts at 1 and splits
        /// ValidRowIndex2 into groups of equal length.
        /// </summary>
        public int YGroupCount { get; set; }

        /// <summary>
        /// Sheet rows holding values: either the distinct rows from the Y reader's ValueList, or
        /// the PBom reader's ValidRowIndex list itself.
        /// </summary>
        public List<int> ValidRowIndex2 { get; set; }


        /// <summary>
        /// Rows of the last Y group, or the PBom valid rows.
        /// </summary>
        public List<int> YTableResultRows { get { return yTableResultRows; } }


        public int TableLeftCornerRow { get; set; }


        public int TableLeftCornerColumn { get; set; }


        /// <summary>
        /// Result-column name whose column decides which rows count as PBom value rows; it is
        /// looked up in ResultList.
        /// </summary>
        public string PBomPNKeyColumn { get; set; }
        /// <summary>
        /// 得到逻辑表的条件
        /// </summary>
        /// <param name="tableLeftCornerRow">逻辑表左上角的坐标行</param>
        /// <param name="tableLeftCornerColumn">逻辑表左上角的坐标列</param>
        /// <param name="limitMaxRowCount">逻辑表和下面表格的最小行数</param>
        /// <param name="limitMaxColumnCount">逻辑表和后面表格的最小列数</param>
        /// <param name="columnGap">条件的列间距</param>
        public List<ConditionResult> GetTableConditions(int tableLeftCornerRow, int tableLeftCornerColumn,
            int limitMaxRowCount, int limitMaxColumnCount, int columnGap, ExcelRangeShadow tempCache)
        {
            this.TableLeftCornerRow = tableLeftCornerRow;
            this.TableLeftCornerColumn = tableLeftCornerColumn;
            // A null reader means the top-left cell carries no recognized flag, and the caller
            // gets null.
            LogicTableReaderBase reader = GetLogicTableReader(tableLeftCornerRow, tableLeftCornerColumn,
                limitMaxRowCount, limitMaxColumnCount,columnGap,tempCache);
            if (reader != null)
            {
                reader.MaxColumnCount = limitMaxColumnCount;
                // RoutingLogicTableReader derives from XLogicTableReader, so routing readers also
                // take this branch.
                if (reader is XLogicTableReader)
                {
                    logicTableType = LogicType.XLogicTable;
                }
                else if (reader is YLogicTableReader)
                {
                    logicTableType = LogicType.YLogicTable;
                    // Y readers scan columnGap fewer columns, so a limit of 20 and a gap of 2 give
                    // 18.
                    reader.MaxColumnCount = limitMaxColumnCount - columnGap;

                }
                else if (reader is CrossLogicTableReader)
                {
                    logicTableType = LogicType.CrossLogicTable;
                }
                else if (reader is PBomRangeCondition)
                {
                    logicTableType = LogicType.PBomRange;
                }
                else
                {
                    // Any other reader type is rejected with null.
                    logicTableType = LogicType.OtherTable;
                    return null;
                }
                // The reader's own TableLogicType overrides the branch choice above, so a routing
                // reader ends as OtherTable and a data filter as FilterTable.
                logicTableType = reader.TableLogicType;
                // The reader works from these values when it runs; PBomRangeCondition, for
                // example, scans from the corner within MaxRowCount rows and ColumnGap steps.
                reader.InputParameterList = InputParameterList;
                reader.InternalParameterList = InternalParameterList;
                reader.SystemParameterList = SystemParameterList;
                reader.MaxRowCount = limitMaxRowCount;
                reader.ColumnGap = columnGap;
                reader.TableLeftTopCornerRow = tableLeftCornerRow;
                reader.TableLeftTopCornerColumn = tableLeftCornerColumn;
                reader.TempCache = tempCache;
                List<ConditionResult> list = reader.GetTableConditions();
                if (logicTableType == LogicType.YLogicTable)
                {
                    // Duplicate rows are removed, so each value row appears once, in the order
                    // first met.
                    ValidRowIndex2 = ((YLogicTableReader)reader).ValueList.Select(o => o.Value).Distinct().ToList();
                    YGroupCount = ((YLogicTableReader)reader).SmallCount;
                    int rowStepForY = 0;
                    if (YGroupCount != 0)
                    {
                        // Integer division gives the rows per group; a YGroupCount of 0, or fewer
                        // rows than groups, leaves the step at 0 and records no result rows.
                        rowStepForY = ValidRowIndex2.Count / YGroupCount;
                    }
                    // Adds the last rowStepForY rows in order: 6 rows and 2 groups give a step of
                    // 3, so the entries at indexes 3, 4 and 5 are added.
                    while (rowStepForY > 0)
                    {
                        int index = ValidRowIndex2.Count - rowStepForY;
                        yTableResultRows.Add(ValidRowIndex2[index]);
                        rowStepForY--;
                    }
                }
                else if (CurrentLogicTableType == LogicType.PBomRange)
                {
                    // Both properties refer to the same list instance owned by the reader.
                    ValidRowIndex2 = ((PBomRangeCondition)reader).ValidRowIndex;
                    yTableResultRows = ((PBomRangeCondition)reader).ValidRowIndex;
                }


                return list;
            }
            else
            {
                return null;
            }
        }


        private List<InputParameterEntity> InputParameterList { get; set; }

        private List<InternalParameterEntity> InternalParameterList { get; set; }

        /// <summary>
        /// Copy of the system parameters minus those named in TableType; it is given to every
        /// reader.
        /// </summary>
        private List<InputParameterEntity> SystemParameterList { get; set; }

        private TableType logicTableType;

        private List<int> yTableResultRows = new List<int>();

        public LogicTableReader(string tableType, List<InputParameterEntity> inputParameterList, List<InternalParameterEntity> internalParameterList,
            Dictionary<string, int> resultList)
        {
            // Null parameter and result lists become empty ones, so readers never receive null;
            // the system list is a fresh ToList copy, so removing entries does not touch its
            // source.
            InputParameterList = inputParameterList;
            InternalParameterList = internalParameterList;
            SystemParameterList = SystemParams.GetSystemParams().ToList();
            TableType = tableType;
            YGroupCount = 1;
            ValidRowIndex2 = new List<int>();
            yTableResultRows = new List<int>();

            if (InputParameterList == null)
            {
                InputParameterList = new List<InputParameterEntity>();
            }
            if (InternalParameterList == null)
            {
                InternalParameterList = new List<InternalParameterEntity>();
            }
            if (resultList != null)
            {
                ResultList = resultList;
            }
            else
            {
                ResultList = new Dictionary<string, int>();
            }
            logicTableType = LogicType.OtherTable;
            if (!string.IsNullOrWhiteSpace(TableType))
            {
                string[] types = TableType.Split('/');
                foreach (string tType in types)
                {
                    // Matching trims and ignores case, and SingleOrDefault allows at most one
                    // system parameter per normalized name; a type string "A / b" removes
                    // parameters named "a" and "B ".
                    InputParameterEntity parameter = SystemParameterList.SingleOrDefault(p => p.PropertyName.Trim().ToUpper() == tType.Trim().ToUpper());
                    if (parameter != null)
                    {
                        SystemParameterList.Remove(parameter);
                    }
                }
            }
        }

        #region private methods

        private LogicTableReaderBase GetLogicTableReader(int startRangeRow, int startRangeColumn,
            int limitMaxRowCount, int limitMaxColummCount, int columnGap,ExcelRangeShadow tempCache)
        {
            // Chooses the reader from the prefix of the flag stored for the top-left cell; the
            // row, column and gap limits are not used here.
            LogicTableReaderBase result = null;
            // The PBom path ignores the cell flag entirely.
            if (CurrentLogicTableType == LogicType.PBomRange)
            {
                return new PBomRangeCondition(PBomPNKeyColumn, ResultList);
            }
            String range = tempCache.GetCellFlagBySheetPos(startRangeRow, startRangeColumn);
            // A missing flag becomes empty, so every prefix test fails and null is returned.
            if (range == null)
            {
                range = "";
            }

            // Prefixes are tested in this order and the first match wins.
            if (range.StartsWith(ConditionRangeNamePrefix.CrossLogic.ToString()))
            {
                result = new CrossLogicTableReader(TableType);
                result.TableLogicType = LogicType.CrossLogicTable;
            }
            else if (range.StartsWith(ConditionRangeNamePrefix.YLogic.ToString()))
            {
                result = new YLogicTableReader(TableType);
                result.TableLogicType = LogicType.YLogicTable;
            }
            else if (range.StartsWith(ConditionRangeNamePrefix.XLogic.ToString()) || range.StartsWith(ConditionRangeNamePrefix.MergedXLogic.ToString()))
            {
                result = new XLogicTableReader(TableType, ResultList);
                result.TableLogicType = LogicType.XLogicTable;
            }
            else if (range.StartsWith(ConditionRangeNamePrefix.Routing.ToString()))
            {
                result = new RoutingLogicTableReader(TableType, ResultList);
                result.TableLogicType = LogicType.OtherTable;
            }
            else if (range.StartsWith(ConditionRangeNamePrefix.DataFilter.ToString()))
            {
                // Data filter ranges reuse the X reader but are tagged FilterTable.
                result = new XLogicTableReader(TableType, ResultList);
                result.TableLogicType = LogicType.FilterTable;
            }
           


            return result;
        }


        #endregion


        /*
         * 根据Y逻辑表的原始记录分离出特定的组条件表，每组条件表包含ValidRowIndex.Count条记录
         * 其中每组条件表仅包含与其对应的Y方向的条件值
         */
        public Dictionary<int, List<ConditionResult>> SplitConditonForYLogicTable(List<ConditionResult> totalList,
            int tableLeftTopCornerRow)
        {
            // Builds one list per value row: each condition result is copied with its Conditions
            // shared by reference, keeping only the results whose value lies in that row.
            // ValuePoint.Y counts from 1 within the table, so Y 3 with a corner at row 10 maps to
            // sheet row 12.
            Dictionary<int, List<ConditionResult>> dic = new Dictionary<int, List<ConditionResult>>();

            foreach (int index in ValidRowIndex2)
            {
                List<ConditionResult> list = new List<ConditionResult>();
                if (totalList != null)
                {
                    foreach (ConditionResult conditionResult in totalList)
                    {
                        ConditionResult result = new ConditionResult();
                        result.Conditions = conditionResult.Conditions;
                        foreach (CustomKeyValuePair pair in conditionResult.Results)
                        {
                            if (pair.ValuePoint.Y + tableLeftTopCornerRow - 1 == index)
                            {
                                result.Results.Add(pair);
                            }
                        }
                        // Condition results with no value in this row are left out, so a row's
                        // list can be empty.
                        if (result.Results.Count != 0)
                        {
                            list.Add(result);
                        }
                    }
                }
                // Keys follow ValidRowIndex2 order, and a repeated row would make Add throw.
                dic.Add(index, list);
            }

            //当YGroupCount 大于1时，分组处理数据,将行和字段重新合并成
            /*例如
                 * 人体部位 v1 v1 v1 v1 v2 v2 v2 v2
                 * 强度等级 1  1  2  2  1   1  2  2
                 * material A  B
            合并成对于的值集合如下
                材质编号  人体部位   强度等级
                  A        v1        1
                  A        v1        2
                  A        V2        1
                  A        v2        2
                  B        v1        1
                  B        v1        2
                  B        v2        1
                  B        v2        2
            */
            if (YGroupCount > 1)
            {
                Dictionary<int, List<ConditionResult>> resultDic = new Dictionary<int, List<ConditionResult>>();
                // The step must be nonzero for the modulo below, so at least YGroupCount rows are
                // required.
                int rowStepForY = ValidRowIndex2.Count / YGroupCount;
                while (rowStepForY > 0)
                {
                    int index = ValidRowIndex2.Count - rowStepForY;
                    // Keys are the rows of the last group, the same rows GetTableConditions puts
                    // in YTableResultRows.
                    resultDic.Add(ValidRowIndex2[index], new List<ConditionResult>());
                    rowStepForY--;
                }
                rowStepForY = ValidRowIndex2.Count / YGroupCount;
                for (int i = 0; i < dic.Count; i++)
                {
                    // Row i is folded into key i mod step, relying on both dictionaries
                    // enumerating in insertion order. Rows 10 to 15 with 2 groups give keys 13, 14
                    // and 15, and rows 10 and 13 both land under 13.
                    resultDic.ElementAt(i % rowStepForY).Value.AddRange(dic.ElementAt(i).Value);
                }

                dic = resultDic;
            }



            return dic;
        }
        private bool IsParameter(string name)
        {
            // Exact, case-sensitive name match across all three lists; system parameters removed
            // in the constructor no longer count.
            return InputParameterList.Exists(s => s.PropertyName == name) || InternalParameterList.Exists(s => s.PropertyName == name)
                || SystemParameterList.Exists(s => s.PropertyName == name);
        }
    }


}
