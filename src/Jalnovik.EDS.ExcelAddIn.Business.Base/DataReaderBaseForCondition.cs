/*
 * Reads configured Excel ranges into entities of T, one entity per row span. Ordinary cells go
 * into same-named properties or into the entity's Data collection, and the condition column goes
 * to a LogicTableReader that builds the row's ConditionResult list. The input and internal
 * parameter lists given through SetDependData are handed to each LogicTableReader, so dependencies
 * should be set before reading. Reading stops after the row whose Condition cell holds the end
 * marker, and while a file is being opened, rows whose PropertyName or Remark starts with the
 * comment prefix are dropped. For rows that turn out to be Y-type logic tables,
 * DoingAfterPerRowReading splits the conditions into sub-entities, and virtual hooks let
 * subclasses supply the table type, column layout and reader set-up.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using Velririx.EDS.EPD.File.Data;
using Velririx.EDS.ExcelAddIn.LanguagePackage;
using Jalnovik.EDS.ExcelAddIn.Business.Base.LogicTable;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public abstract class DataReaderBaseForCondition<T> : DataReaderBase<T> where T : EntityBaseForCondition
    {
        /// <summary>
        /// Exact, case-sensitive text of a Condition cell that ends reading; the row carrying it is
        /// still read and added, and only the rows after it are skipped.
        /// </summary>
        public static readonly string ENDCALU = "End Caluclation";
        /// <summary>
        /// Prefix that marks a row as commented out; it is checked only in the PropertyName and
        /// Remark columns and only during the Open operation.
        /// </summary>
        public static readonly string COMMENT = "//";

        /// <summary>
        /// Entity of the row currently being read in GetRealData; it is set before the columns are
        /// read so that DoingAfterPerRowReading can update and split it.
        /// </summary>
        protected object _tempRowEntity;
        protected object TempRowEntity
        {
            get { return _tempRowEntity; }
        }

        /// <summary>
        /// With a RangeCondition configured, the start row of the condition table is shifted by
        /// Offset while the column stays the same, because X is used as the row and Y as the column
        /// when the start point is built.
        /// </summary>
        public DataReaderBaseForCondition(EpdRangeInfoDto config) : base(config)
        {
            if (Config.RangeCondition != null)
                TableOffset = new Point(Config.RangeCondition.Offset.Value, 0);
        }

        /// <summary>
        /// 表格起地位置相对于第1列条件的偏移离量（只考虑同一张Sheet的偏移，不考虑**表间偏移**）
        /// </summary>
        public Point TableOffset { get; set; }

        /// <summary>
        /// Set by SetDependData and passed into every LogicTableReader; it stays null when no such
        /// dependency was supplied.
        /// </summary>
        public List<InputParameterEntity> InputParameterList { get; set; }
        public List<InternalParameterEntity> InternalParameterList { get; set; }

        /// <summary>
        /// Each Point in listRange is a span of rows, X being the first and Y the last, and yields
        /// one entity in the result unless the row is commented out.
        /// </summary>
        protected override List<T> GetRealData(List<Point> listRange)
        {
            List<T> result = new List<T>();

            // Checked at the top of the next span, so the span holding the end marker is finished
            // first.
            bool isEnd = false;
            foreach (var pRange in listRange)
            {
                if (isEnd)
                    break;//遇到 "End Caluclation"就停止计算

                // Remembers the key and cache column of the condition column; its cells are not
                // stored on the entity but are read as a logic table once all columns are done.
                KeyValuePair<string, int> conditionColumn = new KeyValuePair<string, int>();//冗余条件列，根据Offset推算出来的，大部分情况下不是在读取的字段里面的
                bool existConditionCol = false;
                bool isCommented = false;

                // 新建 T 表示的实体,如果有子表，则保存在[0]位置
                object item = Activator.CreateInstance(typeof(T));//new T();
                (item as EntityBase).RowRange = RangeToSheet(pRange);
                _tempRowEntity = item;

                // 设置Item的属性
                foreach (var kvp in ColumnNameCollections)
                {
                    var colCfg = FindColConfigByRangeColumnName(kvp.Key);

                    // 判断是否终止循环
                    if (colCfg.Name == "Condition")
                    {
                        // TempCache is indexed as [row, column]; the end marker must match the
                        // cell text exactly.
                        if (TempCache[pRange.X, kvp.Value] == ENDCALU)
                            isEnd = true;
                    }
                    if (colCfg.Name == "PropertyName" || colCfg.Name == "Remark")
                    {
                        var value = TempCache[pRange.X, kvp.Value];
                        // The break leaves the column loop at once, so later columns of the row
                        // are not read, and isCommented makes the row drop out below.
                        if (OperationData.Instance.CurrentOperation == OperationType.Open && value != null && value.StartsWith(COMMENT))
                        {
                            isCommented = true;
                            break;//文件已经保存过一次的（即宏按钮“提取条件库”提取数据并更新save过后的本文件），加载时略过被注释的行
                        }
                    }

                    //单独直接读取（即使配置表里面ColumnName是Condition）
                    if (IsRangeConditionColumn(kvp, pRange.X))
                    {
                        existConditionCol = true;
                        conditionColumn = kvp;
                    }
                    else
                    {
                        var val = TempCache[pRange.X, kvp.Value];

                        // With IsCorrespondMember equal to 1, the value goes to a public property
                        // of T whose name matches the column name ignoring case, converted to that
                        // property's type; if T has no such property, the value is dropped. All
                        // other columns are stored as strings in Data under the configured column
                        // name.
                        if (colCfg.IsCorrespondMember != null && colCfg.IsCorrespondMember == 1)
                        {
                            // 以实体 T 类属性的形式，存储规则表取到的值（如Remark），为了更方便直接调用赋值，并且所有属性类型必须是string
                            System.Reflection.PropertyInfo p = typeof(T).GetProperty(kvp.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                            if (p != null)
                            {
                                p.SetValue(item, Convert.ChangeType(val, p.PropertyType), null);
                            }
                        }
                        else
                        {
                            // 以实体 T 类属性的形式，存储规则表取到的值（如Remark），为了更方便直接调用赋值，并且 所有属性类型必须是string）
                            (item as EntityBase).Data.Add(colCfg.Name, Convert.ToString(val));
                        }
                    }
                }

                // Commented rows are not added to the result.
                if (isCommented)
                    continue;

                //处理本行 Condition，现有的表只可能是一列，表的类型可能是水平逻辑表，使用ConditionManager来处理公共调用的方法
                // 特别注意：Condition、TableType都必须置null，不能是空字符串（如果是空字符串，AddToOriginalDataCache方法进行缓存匹配数据结果时候，会导致缓存结果出错！）
                if (existConditionCol)
                {
                    object conditionResult = null;
                    int columnGap = 0;
                    int columns = GetConditionColumnFieldValue(ref columnGap); //一条规则占据excel表格中列数的数量（如5列）
                    
                    // A new LogicTableReader is built for every row span, with the table type from
                    // GetTableType, the current parameter lists and the result columns from
                    // GetResultList.
                    LogicTableReader reader = new LogicTableReader(GetTableType(), InputParameterList, InternalParameterList, GetResultList(ColumnNameCollections));
                    SetTableReaderForPBomTable(reader);
                    // The table starts TableOffset.X rows below the span and the row count shrinks
                    // by the same amount. For example, a span from row 5 to row 9 with an offset
                    // of 1 starts at row 6 and passes 9 - 5 + 1 - 1 = 4 rows; the start point is
                    // converted to sheet position by RangePosForSheet.
                    Point pStart = RangePosForSheet(new Point(pRange.X + TableOffset.X,
                        conditionColumn.Value + TableOffset.Y));

                    // logic access interface
                    conditionResult = reader.GetTableConditions(pStart.X, 
                                                                pStart.Y, 
                                                                pRange.Y - pRange.X + 1 - TableOffset.X, 
                                                                columns, 
                                                                columnGap, 
                                                                TempCache);
                    (item as EntityBaseForCondition).Condition = conditionResult as List<ConditionResult>;

                    // Runs only for rows that have a condition column, after Condition has been
                    // set on the entity, because the split reads that list back.
                    DoingAfterPerRowReading(reader);//处理第1个支持垂直的配置合体表Y轴水平拆分
                }

                // Rows without a condition column are still added, with Condition left unset.
                result.Add(item as T);
            }
            return result;
        }


        /// <summary>
        /// Y轴水平拆分垂直逻辑表
        /// </summary>
        protected virtual void DoingAfterPerRowReading(LogicTableReader reader)
        {
            //把每一行规则的类型TableType赋值给TempRowEntity对象的属性TableType
            PropertyInfo tableTypeProp = typeof(T).GetProperty("LogicTableType", 
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            // If T has a LogicTableType property, every row gets the type the reader detected,
            // whatever that type is.
            if (tableTypeProp != null && TempRowEntity != null)
            {
                TableType currentType = reader.CurrentLogicTableType;
                tableTypeProp.SetValue(TempRowEntity, Convert.ChangeType(currentType, tableTypeProp.PropertyType), null);
            }

            // Only Y-type tables are split; every other type stops here.
            if (TableType.Y != reader.CurrentLogicTableType) // 垂直逻辑表
            {
                return;
            }

            T entity = (T)TempRowEntity;
            int i = 0;
            foreach (var col in ColumnNameCollections)
            {
                if ((col.Key).ToUpper().Contains("Condition"))
                {
                    i = col.Value;
                    break;
                }
            }
            Point p = new Point(0, i);
            p = RangeToSheet(p);//行列数变为1开始

            if (entity != null)
            {
                // 是垂直逻辑表
                //1、垂直逻辑表拆分
                object val = GetItemValue(entity, "Condition");
                Dictionary<int, List<ConditionResult>> newConditionRows = reader.SplitConditonForYLogicTable((List<ConditionResult>)val,
                    (((Point)GetItemValue(entity, "RowRange")).X + TableOffset.X));
                List<T> newrows = new List<T>();
                //2、按规则设置，按垂直逻辑表拆分的新规则，复制拆分数量的规则行数量的对象信息
                for (int k = 0; k < reader.YTableResultRows.Count; k++)
                {
                    // One new entity is made per start row in YTableResultRows, taking Batch,
                    // Loop, TableType, Data and Remark from the parent wherever T has those
                    // properties.
                    object newEntity = Activator.CreateInstance(typeof(T));
                    SetOldToNew(newEntity, entity, "Batch");
                    SetOldToNew(newEntity, entity, "Loop");
                    SetOldToNew(newEntity, entity, "TableType");
                    SetOldToNew(newEntity, entity, "Data");
                    SetOldToNew(newEntity, entity, "Remark");

                    // Each start row in YTableResultRows has to be a key of the split dictionary,
                    // otherwise the lookup throws.
                    SetNewValue(newEntity, newConditionRows[reader.YTableResultRows[k]], "Condition");
                    int start = reader.YTableResultRows[k];
                    int end = 0;
                    // Each part ends just above the next start row, and the last part ends at the
                    // parent's last row. For example, starts 10, 14 and 20 with a parent ending at
                    // 25 give rows 10 to 13, 14 to 19 and 20 to 25.
                    if (k + 1 >= reader.YTableResultRows.Count)//增加条件拆分导致的结束行格移动绑定起来
                    {
                        end = ((Point)GetItemValue(entity, "RowRange")).Y;
                    }
                    else
                    {
                        end = reader.YTableResultRows[k + 1] - 1;
                    }
                    Point pp = new Point(start, end);
                    SetNewValue(newEntity, pp, "RowRange");
                    newrows.Add((T)newEntity);
                }
                // The parent entity stays in the result and carries the parts in SubEntityList; T
                // must have that property or SetNewValue throws.
                SetNewValue(entity, newrows, "SubEntityList");
            }
        }

        /// <summary>
        /// Copies one property from the old entity to the new one, converted to the property's
        /// type, and does nothing if T has no such property.
        /// </summary>
        protected void SetOldToNew(object newItem, object oldItem, string prop)
        {
            var propInfo = typeof(T).GetProperty(prop, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (propInfo == null)
                return;
            var val = propInfo.GetValue(oldItem, null);
            propInfo.SetValue(newItem, Convert.ChangeType(val, propInfo.PropertyType), null);
        }

        /// <summary>
        /// Unlike SetOldToNew, a missing property throws an exception with a localized message
        /// naming the item and the property.
        /// </summary>
        protected void SetNewValue(object newItem, object values, string prop)
        {
            var propInfo = typeof(T).GetProperty(prop, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (propInfo == null)
                throw new Exception(string.Format(LanguageHelper.GetString("DataReaderBaseForCondition_ClassNotExsitMember"), newItem.ToString(), prop));
            propInfo.SetValue(newItem, Convert.ChangeType(values, propInfo.PropertyType), null);
        }

        /// <summary>
        /// Reads a public property of T by name, ignoring case; it throws with the same localized
        /// message when T lacks the property.
        /// </summary>
        protected object GetItemValue(object item, string prop)
        {
            var propInfo = typeof(T).GetProperty(prop, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (propInfo == null)
                throw new Exception(string.Format(LanguageHelper.GetString("DataReaderBaseForCondition_ClassNotExsitMember"), item.ToString(), prop));
            return propInfo.GetValue(item, null);
        }


        /// <summary>
        /// Table type given to each LogicTableReader; the base returns an empty string and
        /// subclasses override it.
        /// </summary>
        protected virtual string GetTableType()
        {
            return string.Empty;
        }


        /// <summary>
        /// 从规则表头中获取规则列数
        /// </summary>
        /// <returns></returns>
        protected virtual int GetConditionColumnFieldValue(ref int columnGap)
        {
            // columns is MaxPropCount times PerPropExcelCol and columnGap becomes PerPropExcelCol,
            // so 3 properties of 2 Excel columns each give 6 columns with a gap of 2; a product of
            // zero or less throws.
            int columns = 0;
            if (Config.RangeCondition != null)
            {
                columns = Config.RangeCondition.MaxPropCount.Value * Config.RangeCondition.PerPropExcelCol.Value;
                columnGap = Config.RangeCondition.PerPropExcelCol.Value;
            }

            if (columns <= 0)
            {
                throw new Exception(string.Format(LanguageHelper.GetString("DataReaderBase_ReaderRangeNoIdentityColumnNoDependTangeCannotRead"), Config.RangeFullInfo.Name,
                Config.RangeCondition.MaxPropCount.Value, Config.RangeCondition.PerPropExcelCol.Value));
            }

            return columns;
        }

        public virtual bool IsRangeConditionColumn(KeyValuePair<string, int> columnItem, int rowIndex)
        {
            // The column counts as the condition column when its key, trimmed and upper-cased,
            // equals the configured ColumnName upper-cased.
            if (Config.RangeCondition != null && Config.RangeCondition.ColumnName != null && columnItem.Key.Trim().ToUpper() == Config.RangeCondition.ColumnName.ToUpper())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parses ResultColumnNameList as comma-separated names and maps each one found in
        /// columnNameCollections to its sheet column, leaving out names that are not found. For
        /// example, " A, B ,C," is trimmed to "A, B ,C" and split into A, B and C. Returns null
        /// when there is no RangeCondition or no names, and a name listed twice makes Add throw.
        /// </summary>
        public virtual Dictionary<string, int> GetResultList(Dictionary<string, int> columnNameCollections)
        {
            if (Config.RangeCondition == null)
            {
                return null;
            }
            Dictionary<string, int> rst = null;
            if (!string.IsNullOrEmpty(Config.RangeCondition.ResultColumnNameList))
            {
                string resultNameList = Config.RangeCondition.ResultColumnNameList.Trim(new char[] { ',', ' ' });
                if (!string.IsNullOrWhiteSpace(resultNameList))
                {
                    rst = new Dictionary<string, int>();
                    List<string> resultsNames = resultNameList.Split(new char[] { ',' }).Select(p => p.Trim()).ToList();
                    foreach (var resultName in resultsNames)
                    {
                        if (columnNameCollections.ContainsKey(resultName))
                        {
                            rst.Add(resultName, RangePosForSheet(new Point(0, columnNameCollections[resultName])).Y);
                        }
                    }
                }
            }
            return rst;
        }


        /// <summary>
        /// 单独处理第1个水平垂直接体配置表
        /// </summary>
        /// <param name="reader"></param>
        public virtual void SetTableReaderForPBomTable(LogicTableReader reader)
        {
        }


        /// <summary>
        /// A null dictionary is ignored without calling the base. Otherwise the base handles it
        /// first, then any value that is a list of input or internal parameters replaces the
        /// matching list, with the last such value winning when there are several.
        /// </summary>
        public override void SetDependData(Dictionary<string, object> dicDepend)
        {
            if (dicDepend == null)
            {
                return;
            }

            base.SetDependData(dicDepend);
            foreach (var item in dicDepend)
            {
                object val = item.Value;
                // 根据依赖数据不同处理
                if (val is List<InputParameterEntity>)  // 依赖源是输入参数
                {
                    InputParameterList = val as List<InputParameterEntity>;
                }
                else if (val is List<InternalParameterEntity>)  // 依赖源是内部参数
                {
                    InternalParameterList = val as List<InternalParameterEntity>;
                }
            }
        }
    }
}
