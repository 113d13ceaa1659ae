/*
 * Abstract base for readers that turn a block of worksheet cells into a list of condition results,
 * produced by each subclass's GetTableConditions. It holds settable state: the table's top-left
 * corner and size, a cached Excel range, and input, internal and system parameter lists. The
 * constructor's table type string may hold several types joined by '/'. Helpers map sheet cells to
 * 1-based table-local points and check whether a name is a known parameter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Jalnovik.EDS.ExcelAddIn.Core;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.Commons.Interface;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Velririx.EDS.ExcelAddIn.DataCache;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base.LogicTable.Reader
{
    /// <summary>
    /// 对表格数据进行解析的组件
    /// （TableReader派生类使用）
    /// </summary>
    public abstract class LogicTableReaderBase : ExcelBasicOperator
    {
        protected const int INVALID_LOOP_COUNT = 50;

        #region 属性

        public Core.Const.TableType TableLogicType { get; set; }

        public int ColumnGap = 2;

        /// <summary>
        /// 表格类型
        /// </summary>
        protected string CurrentTableType { get; set; }

        protected string[] CurrentTableTypes        
        {
            get
            {
                // Split again on every read, dropping empty pieces, so "A//B/" gives ["A", "B"].
                return CurrentTableType.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        /// <summary>
        /// 表格行数
        /// </summary>
        public int MaxRowCount { get; set; }

        /// <summary>
        /// 表格列数
        /// </summary>
        public int MaxColumnCount { get; set; }

        /// <summary>
        /// 表格左上角格子的行
        /// </summary>
        public int TableLeftTopCornerRow { get; set; }

        /// <summary>
        /// 表格左上角格子的列
        /// </summary>
        public int TableLeftTopCornerColumn { get; set; }
       
        /// <summary>
        /// Excel数据缓存
        /// </summary>
        public ExcelRangeShadow TempCache { get; set; }
    
        /// <summary>
        ///输入的参数列表
        /// </summary>
        public List<InputParameterEntity> InputParameterList { get; set; }
     
        /// <summary>
        /// 内部参数列表
        /// </summary>
        public List<InternalParameterEntity> InternalParameterList { get; set; }
        /// <summary>
        /// 系统参数列表
        /// </summary>
        public List<InputParameterEntity> SystemParameterList { get; set; }

        #endregion

        #region 构造

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="tableType">表格类型</param>
        public LogicTableReaderBase(string tableType)
        {
            // Kept as given; CurrentTableTypes splits it on demand.
            this.CurrentTableType = tableType;
        }

        #endregion

        #region 方法

        /// <summary>
        /// 获取表格条件集合
        /// </summary>
        /// <returns>表格条件(记录了单元格的坐标，所属页面列的名称，类型，具体值等信息)</returns>
        public abstract List<ConditionResult> GetTableConditions();

        /// <summary>
        /// 获取单元格对应的在当前数据域中的坐标
        /// </summary>
        /// <param name="row">单元格行数</param>
        /// <param name="column">单元格列数</param>
        /// <returns>坐标</returns>
        protected Point GetCoordInSelf(int row, int column)
        {
            // X is the column and Y the row, both 1-based from the corner: with the corner at row
            // 5, column 3, cell (7, 4) gives Point(2, 3), and the corner itself gives (1, 1).
            return new Point(column - this.TableLeftTopCornerColumn + 1, row - this.TableLeftTopCornerRow + 1);
        }

        public bool IsParameter(string name)
        {
            // Exact, case-sensitive match on PropertyName, tried in input, internal, then system
            // order and stopping at the first hit; all three lists must be assigned before
            // calling.
            return InputParameterList.Exists(s => s.PropertyName == name)
                || InternalParameterList.Exists(s => s.PropertyName == name)
                || SystemParameterList.Exists(s => s.PropertyName == name);
        }

        #endregion
    }
}
