/*
 * Reads a CAD command block from the cached range into a single CADCommandInfo whose condition
 * list holds key/value pairs laid out in alternating rows. The CAD type comes from the fourth
 * underscore-separated segment of the configured range name, and the command type joins the first
 * two cells of the first column.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;
using Velririx.EDS.ExcelAddIn.LanguagePackage;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class CADCommandReader : DataReaderBase<CADCommandInfo>
    {
        public CADCommandReader(EpdRangeInfoDto config)
            : base(config)
        {
        }

        public List<CADCommandInfo> GetDataListWithFullRange(int dataColumnPoint)
        {
            var dataList = new List<CADCommandInfo>();
            var commandInfo = new CADCommandInfo();
            commandInfo.CommandCondition = new List<CustomKeyValuePair>();
            // With a range name such as "a_b_c_d", the split gives four parts and CadType becomes
            // "d"; with three or fewer parts CadType stays unset.
            var configNameArray = Config.RangeFullInfo.Name.Split('_');
            if (configNameArray.Length > 3)
            {
                commandInfo.CadType = configNameArray[3];
            }
            // The base class's column-name dictionary is replaced with an empty one on every call.
            ColumnNameCollections = new Dictionary<string, int>();
            var str = string.Empty;
            str = TempCache.GetCellDataByRangePos(2, 1);

            // This concatenates the text of cell (1,1) and cell (2,1), the first column of the two
            // header rows.
            commandInfo.CommandTypeString = TempCache.GetCellDataByRangePos(1, 1) + str;
            // Rows go in steps of two: an odd row holds keys and the row below it holds their
            // values. With RowCount 4, rows 1 and 3 are read as keys and rows 2 and 4 as values.
            for (int rowIndex = 1; rowIndex <= TempCache.RowCount; rowIndex += 2)
            {
                // Columns also step by two from dataColumnPoint. With dataColumnPoint 2 and
                // ColumnCount 6, columns 2, 4 and 6 are read.
                for (int columnIndex = dataColumnPoint; columnIndex <= TempCache.ColumnCount; columnIndex += 2)
                {
                    string key = TempCache.GetCellDataByRangePos(rowIndex, columnIndex);
                    string value = TempCache.GetCellDataByRangePos(rowIndex + 1, columnIndex);
                    // A pair is kept when either its key or its value has text, and is dropped
                    // only when both are empty. KeyPoint and ValuePoint store the row as X and the
                    // column as Y.
                    if (!string.IsNullOrEmpty(key) || !string.IsNullOrEmpty(value))
                        commandInfo.CommandCondition.Add(new CustomKeyValuePair
                                                         {
                                                             Key = key,
                                                             Value = value,
                                                             RowIndex = rowIndex,
                                                             ColumnIndex = columnIndex,
                                                             KeyPoint = new System.Drawing.Point(rowIndex, columnIndex),
                                                             ValuePoint = new System.Drawing.Point(rowIndex + 1, columnIndex)
                                                         });
                }
            }

            // The list always holds exactly one entry, even when no conditions were found.
            dataList.Add(commandInfo);

            return dataList;
        }
    }
}
