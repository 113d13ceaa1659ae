/*
 * Reads formula rows into FormulaEntity objects, adding remark rows, condition tables and formula
 * parameter lists to the base reading. A remark row keeps only its ID and remark cells. Any other
 * span fills properties and Data from its first row. When a condition column is present, the table
 * next to that cell is read through LogicTableReader. During a Report run, rows whose PropertyName
 * or Remark starts with COMMENT are dropped. Each kept entity gets ValueParams, the distinct
 * identifiers its formulas use.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Velririx.EDS.EPD.File.Data;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EDS.ExcelAddIn.Business.Base.LogicTable;
using Jalnovik.EGI.PlatformService.Contract.Dto;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class FormulaReader : DataReaderBaseForCondition<FormulaEntity>
    {
        public FormulaReader(EpdRangeInfoDto config) : base(config)
        {
        }

        #region Data

        /// <summary>
        /// 核心
        /// </summary>
        /// <param name="listRange"></param>
        protected override List<FormulaEntity> GetRealData(List<Point> listRange)
        {
            var list = new List<FormulaEntity>();

            foreach (var itr in listRange)
            {
                #region Properties

                // Keeps the last condition column found; its index locates the condition table.
                KeyValuePair<string, int> tmpColToFindTable = new KeyValuePair<string, int>();
                bool hasConditions = false;
                bool hasRemoveDeletedData = false;

                object tempEntity = System.Activator.CreateInstance(typeof(FormulaEntity));

                (tempEntity as EntityBase).RowRange = RangeToSheet(itr);
                _tempRowEntity = tempEntity;

                #endregion

                // A remark row skips all column reading and condition tables.
                if (IsRemark(itr.X))
                {//如果属性名称是R 这表示条件行，整个行的数据和之前一行的数据一样
                 //此处列用来判断依赖关系是否进行了正常循环递归的依据
                    if (!SetRemarkRowEntity(tempEntity, itr.X))
                    {
                        // Without a remark column config the span yields no entity.
                        continue;
                    }
                }
                else
                {
                    #region Column Set Label

                    foreach (KeyValuePair<String, Int32> column in ColumnNameCollections)
                    {


                        //区域对应列配置
                        var colConfig = this.FindColConfigByRangeColumnName(column.Key);
                        // Only the PropertyName and Remark columns can mark a row as deleted.
                        if (colConfig.Name == "PropertyName" || colConfig.Name == "Remark")
                        {
                            var cellDataValue = TempCache[itr.X, column.Value];
                            
                            // Checked only during a Report operation. The break stops reading the
                            // remaining columns, and the entity is left out of the list.
                            if (OperationData.Instance.CurrentOperation == OperationType.Report
                                    && cellDataValue != null
                                    && cellDataValue.StartsWith(COMMENT)) 
                            {
                                    hasRemoveDeletedData = true;
                                    break;
                            }
                        }

                        // A condition column is stored neither as a property nor in Data; the
                        // table that starts from it is read after the column loop.
                        if (IsRangeConditionColumn(column, itr.X))
                        {//如果是表字段
                            hasConditions = true; 
                            tmpColToFindTable = column; //保存公式列
                            continue;
                        }

                        
                        string cellData = TempCache[itr.X, column.Value];
                        if (colConfig.IsCorrespondMember == 1)
                        {
                            PropertyInfo fInfo = typeof(FormulaEntity).GetProperty(column.Key, (BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase));
                            if (fInfo != null)
                            {
                                fInfo.SetValue(tempEntity, Convert.ChangeType(cellData, fInfo.PropertyType), null);
                            }
                        }
                        else
                            (tempEntity as EntityBase).Data.Add(colConfig.Name, Convert.ToString(cellData));



                    }


                    #endregion

                    #region Check Table And Set Condition

                    // Skipped for dropped rows and for rows with no condition column, which leaves
                    // Condition unset.
                    if (hasConditions && !hasRemoveDeletedData)
                    {
                        object conditions = null;
                        int columnGap = 0;
                        int columns = GetConditionColumnFieldValue(ref columnGap);

                        var ltReader = new LogicTableReader(GetTableType(), InputParameterList, InternalParameterList, GetResultList(this.ColumnNameCollections));
                        #region 应急
                        this.SetTableReaderForPBomTable(ltReader);
                        #endregion

                        // The table's top-left cell lies TableOffset away from the span's first
                        // row and the condition column, and RangePosForSheet converts it to a
                        // sheet cell.
                        Point tablePoint = RangePosForSheet(new Point(itr.X + TableOffset.X, tmpColToFindTable.Value + TableOffset.Y));

                        // Height is the span's row count less TableOffset.X; e.g. span (3,7) with
                        // TableOffset.X of 1 gives 7-3+1-1 = 4 rows.
                        conditions = ltReader.GetTableConditions(tablePoint.X, tablePoint.Y,
                                itr.Y - itr.X + 1 - TableOffset.X,
                                columns, columnGap, TempCache);

                        (tempEntity as EntityBaseForCondition).Condition = conditions as List<ConditionResult>;

                        //因为这里为引用传递，直接改变了结果，不再返回值复制
                        DoingAfterPerRowReading(ltReader);
                       
                    }
                   
                    #endregion


                }

                // Dropped rows are neither added nor given ValueParams.
                if (!hasRemoveDeletedData)
                {
                    list.Add(tempEntity as FormulaEntity);
                    /*界面输入参数*/
                    FormulaEntity fEntity = tempEntity as FormulaEntity;
                    List<IList<string>> tmpEntityValueParams = new List<IList<string>>();

                    // Without conditions FormulaDetailLinkupValue takes priority. Only when it is
                    // empty is each Data entry whose key starts with "Formula" parsed into its own
                    // list.
                    if (fEntity.Condition == null)
                    {
                        if (!string.IsNullOrEmpty(fEntity.FormulaDetailLinkupValue))
                        {
                            tmpEntityValueParams.Add(ParseFormulaExp(fEntity.FormulaDetailLinkupValue));
                        }
                        else
                            foreach (var paramItem in fEntity.Data.Where(s => s.Key.StartsWith("Formula")))
                            {
                                string expression = paramItem.Value;
                                tmpEntityValueParams.Add(ParseFormulaExp(expression));
                            }
                    }
                    else
                        if (fEntity.Condition != null)
                        foreach (var conItem in fEntity.Condition)
                        {
                            // With conditions, list i collects the identifiers of result i from
                            // every condition item, plus the condition keys of each item.
                            for (int i = 0; i < conItem.Results.Count; i++)
                            {
                                string expression = conItem.Results[i].Value;
                                if (tmpEntityValueParams.Count <= i)
                                    tmpEntityValueParams.Add(new List<string>());

                                (tmpEntityValueParams[i] as List<string>).AddRange(
                                    ParseFormulaExp(expression));
                                (tmpEntityValueParams[i] as List<string>).AddRange(
                                    conItem.Conditions.Select(o => o.Key).ToList());
                            }

                        }
                    // Each list becomes one comma-joined string with duplicates removed. Example:
                    // items with keys x and y and single results whose identifiers are a,b and b,c
                    // give ValueParams ["a,b,x,c,y"].
                    fEntity.ValueParams = tmpEntityValueParams.Select(o => string.Join(",", o.Distinct().ToList())).ToArray();
                }
            }

            return list;
        }

        /// <summary>
        /// 仅针对代码
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        private string[] ParseFormulaExp(string content)
        {
            // Null or empty text gives an empty list; otherwise only identifier tokens are kept
            // and every other token type is dropped.
            if (string.IsNullOrEmpty(content))
                return new string[0];

            return new ExpressionTokenizer().Parser(content).Where(o => o.Key == TokenType.Identifier).Select(o => o.Value).ToArray();
        }
        #endregion
    }
}
