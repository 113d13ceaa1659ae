/*
 * Turns a comma expression into a list of CommaExpressItem objects, choosing the item class from
 * the type reported by ExpressionParse. Each parse calls Init first, so IsFirstItem and the
 * compute type start fresh. When IsParserConditionValue is set, only the first item is passed
 * through ParseItemType, which can change ComputeType before the remaining items are read.
 * ParseStringExpr is the plain variant: it splits on commas itself and makes every item a
 * CommaSingleItem.
 */
using System;
using System.Collections.Generic;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Jalnovik.EDS.ExcelAddIn.Core.Utils;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class Parser
    {

        public Parser()
        {
            IsFirstItem = true;
            IsParserConditionValue = false;
            // ComputeOneFalse is the default, and LogicExpressionGeneratorSelector maps it to
            // NormalGenerator.
            _ItemType = CommaExpressItemComputeType.ComputeOneFalse;
        }

        private bool IsFirstItem { get; set; }

        private CommaExpressItemComputeType _ItemType;

        /// <summary>
        /// 逗号表达式计算的类型
        /// </summary>
        public CommaExpressItemComputeType ComputeType
        {
            get { return _ItemType; }
        }

        /// <summary>
        /// 是否按条件表达式解析
        /// </summary>
        public bool IsParserConditionValue { get; set; }

        private void Init()
        {
            IsFirstItem = true;
            _ItemType = CommaExpressItemComputeType.ComputeOneFalse;
        }

        /// <summary>
        /// 按照逗号进行解析，生成逗号表达式的元素列表
        /// </summary>
        /// <param name="commaExpr"></param>
        /// <returns></returns>
        public List<CommaExpressItem> ParseCommaExpr(string commaExpr)
        {
            var resList = new List<CommaExpressItem>();
            // Blank input returns before Init runs, so ComputeType keeps the value left by the
            // previous call.
            if (string.IsNullOrWhiteSpace(commaExpr))
            {
                return resList;
            }
            Init();
            var list = parser.ParseCommaExpr(commaExpr);
            foreach (var item in list)
            {
                resList.Add(ParseItem(item));
            }
            return resList;
        }

        /// <summary>
        /// 解析单项元素
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private CommaExpressItem ParseItem(string item)
        {
            string temp = item.Trim();
            // IsFirstItem is cleared here, so ParseItemType runs at most once per parse.
            if (IsParserConditionValue && IsFirstItem)
            {
                IsFirstItem = false;
                // ParseItemType may update _ItemType through ref. The text it returns is what the
                // item is typed by and stored with.
                temp = parser.ParseItemType(temp, ref _ItemType);
            }

            CommaExpressItem singleItem = null;
            var itemType = parser.ParseItem(temp);
            switch (itemType)
            {
                case CommaExpressItemType.SingleValueItem:
                    singleItem = new CommaSingleItem();
                    break;
                case CommaExpressItemType.ContinousRangeItem:
                    singleItem = new CommaContinousRangeItem();
                    break;
                case CommaExpressItemType.DiscreteRangeItem:
                    singleItem = new CommaDiscreteRangeItem();
                    break;
                // Unrecognized types fall back to a single-value item.
                default:
                    singleItem = new CommaSingleItem();
                    break;
            }
            // Only the text is stored here. CommaDiscreteRangeItem, for example, parses it again
            // in GenLogicExpression.
            singleItem.Text = temp;
            return singleItem;
        }


        #region 字符串逗号表达式

        /// <summary>
        /// Both parse paths share this field, and the field initializer creates it before the
        /// constructor body runs.
        /// </summary>
        private ExpressionParse parser = new ExpressionParse();

        /// <summary>
        /// 按照逗号进行解析，生成字符串逗号表达式的元素列表
        /// </summary>
        /// <param name="commaExpr"></param>
        /// <returns></returns>
        public List<CommaExpressItem> ParseStringExpr(string commaExpr)
        {
            List<CommaExpressItem> resList = new List<CommaExpressItem>();
            if (string.IsNullOrWhiteSpace(commaExpr))
            {
                return resList;
            }
            Init();
            // Empty pieces such as those from ',,' are dropped. Commas inside brackets are split
            // like any others, so no range items are produced here.
            string[] list = commaExpr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string item in list)
            {
                resList.Add(ParseStringItem(item));
            }
            return resList;
        }

        /// <summary>
        /// 解析单项元素
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private CommaExpressItem ParseStringItem(string item)
        {
            string temp = item.Trim();
            if (IsParserConditionValue && IsFirstItem)
            {
                IsFirstItem = false;
                temp = parser.ParseItemType(temp, ref _ItemType);
            }
            return new CommaSingleItem() { Text = temp };
        }
        #endregion


    }
}
