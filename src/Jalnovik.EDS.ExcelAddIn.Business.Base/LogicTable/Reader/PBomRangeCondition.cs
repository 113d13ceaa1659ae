/*
 * Reads a PBom range, where a run of name/value row pairs at the top-left gives the conditions and
 * every row whose PN key column is filled gives one set of result values. GetTableConditions first
 * calls FindConditionRowsAndValidRows to count condition rows and collect value rows. It then
 * returns a single ConditionResult, or null if either count is zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Commons;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base.LogicTable.Reader
{
    class PBomRangeCondition : LogicTableReaderBase
    {
        /// <summary>
        /// Passes an empty table type to the base; a null result map becomes empty, which makes
        /// every later lookup of PNKeyColumn fail.
        /// </summary>
        public PBomRangeCondition(String pnKeyColumn,  Dictionary<string, int> additonalResult) : base(string.Empty)
        {
            if (additonalResult != null)
            {
                ResultRangeList = additonalResult;
            }
            else
            {
                ResultRangeList = new Dictionary<string, int>();             
            }
            ValidRowIndex = new List<int>();
            _totalConditionRowCount = 0;
            this.PNKeyColumn = pnKeyColumn;
        }

        /// <summary>
        /// Result-column name mapped to sheet column number.
        /// </summary>
        private Dictionary<string, int> ResultRangeList { get; set; }


        /// <summary>
        /// PN号所在的列
        /// </summary>
        public string PNKeyColumn { get; set; }

        /// <summary>
        /// Absolute sheet rows whose PN key cell is non-empty, filled by
        /// FindConditionRowsAndValidRows.
        /// </summary>
        public List<int> ValidRowIndex { get; set; }

        private int _totalConditionRowCount = 0;

        public override List<ConditionResult> GetTableConditions()
        {
            FindConditionRowsAndValidRows();

            if (_totalConditionRowCount < 1 || ValidRowIndex.Count < 1)
            {
                return null;
            }

            ConditionResult result = new ConditionResult();
            //添加所有的非PN的条件
            for (int i = TableLeftTopCornerRow; i < TableLeftTopCornerRow + _totalConditionRowCount; i += 2)
            {
                for (int j = TableLeftTopCornerColumn; j < TableLeftTopCornerColumn + MaxColumnCount; j += ColumnGap)
                {
                    string name = TempCache.GetCellDataBySheetPos(i, j);
                    if (string.IsNullOrEmpty(name))
                    {
                        // An empty name ends the current row pair, but the next pair is still
                        // read.
                        break;
                    }

                    string value = TempCache.GetCellDataBySheetPos(i + 1, j);
                    CustomKeyValuePair pair = new CustomKeyValuePair(name, value);
                    pair.KeyPoint = GetCoordInSelf(i, j);
                    pair.ValuePoint = GetCoordInSelf(i + 1, j);
                    result.Conditions.Add(pair);

                }
            }
            //添加条件值
            foreach (int rowIndex in ValidRowIndex)
            {
                // Each value row adds one pair per result column to the same result list, so rows
                // are told apart only by ValuePoint.
                foreach (var resultColumn in ResultRangeList)
                {
                    CustomKeyValuePair pair = new CustomKeyValuePair(resultColumn.Key,
                        TempCache.GetCellDataBySheetPos(rowIndex, resultColumn.Value));
                    pair.ValuePoint = GetCoordInSelf(rowIndex, resultColumn.Value);
                    result.Results.Add(pair);
                }
            }


            return new List<ConditionResult>() { result };
        }

        private void FindConditionRowsAndValidRows()
        {
            // Counts consecutive non-empty cells down the left column, stopping at the first empty
            // one or after MaxRowCount cells.
            int column = TableLeftTopCornerColumn;//名称列
            int row= TableLeftTopCornerRow;//逻辑表的左上角

            for (int j = 0; j < MaxRowCount; )
            {
                string name = TempCache.GetCellDataBySheetPos(row, column);
                if (string.IsNullOrEmpty(name))
                {
                    break;
                }
                else
                {
                    _totalConditionRowCount++;
                }
                j++;row++;
            }

            //填充ValidRowIndex
            if (!ResultRangeList.TryGetValue(PNKeyColumn, out column))
            {
                return;
            }
            row = TableLeftTopCornerRow;
            // Scans the same MaxRowCount rows from the top corner and collects every row with text
            // in the PN column, with gaps allowed.
            for (int j = 0; j < MaxRowCount; j++, row++)
            {
                string name = TempCache.GetCellDataBySheetPos(row, column);
                if (!string.IsNullOrEmpty(name))
                {
                    //索引是值的索引
                    ValidRowIndex.Add(row);
                }
            }
        }

       
    }
}
