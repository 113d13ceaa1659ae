/*
 * Turns a discrete range item, made of a lower bound, an upper bound and a step, into one VB
 * condition. Parse splits the item text and takes the step from after the last '/'.
 * GenLogicExpression parses Text again on every call and emits an IsInRatRange call for the item's
 * Variable, so Variable must already be set.
 */
using System.Collections.Generic;
using Jalnovik.EDS.ExcelAddIn.Core.Utils;
using Velririx.EDS.ExcelAddIn.LanguagePackage;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    ///  逗号隔开的中括号离散值域项
    ///  例：[5.5~100.2/2]
    /// </summary>
    public class CommaDiscreteRangeItem : CommaContinousRangeItem
    {
        public CommaDiscreteRangeItem()
        {
            ValueList = new List<string>();
        }

        /// <summary>
        /// 离散值列表
        /// </summary>
        public List<string> ValueList { get; set; }

        /// <summary>
        /// Holds the text after the last '/' with any leading '@' removed; it stays null until
        /// Parse runs.
        /// </summary>
        public string Step { get; set; }

        public override CommaExpressItemType GetItemType()
        {
            return CommaExpressItemType.DiscreteRangeItem;
        }

        /// <summary>
        /// Throws when the text has no '/' or when nothing follows it, so '5~10/' fails. A bound
        /// that is exactly '$' is wrapped in double quotes so it reaches VB as a string literal.
        /// Leading '@' markers are stripped from both bounds and from the step.
        /// </summary>
        protected override void Parse(string temp)
        {
            base.Parse(temp);

            ////获取步长
            int index = temp.LastIndexOf('/');

            if (index >= 0 && temp.Length > index + 1)
            {
                Step = temp.Substring(index + 1).Trim();
            }
            else
            {
                throw new System.Exception(string.Format(LanguageHelper.GetString("ParseExpression_IntervalStringFormatError"), temp, "the step after '/' is missing"));
            }

            if (Left.Trim() == "$")
            {
                Left = string.Format("\"{0}\"", Left);
            }
            Left = Left.TrimStart('@');

            if (Right.Trim() == "$")
            {
                Right = string.Format("\"{0}\"", Right);
            }
            Right = Right.TrimStart('@');

            Step = Step.TrimStart('@');
        }

        public override VBLogicFactor GenLogicExpression()
        {
            try
            {


                Parse(Text);

                VBOr or = new VBOr();


                VBLogicTextFactor left = new VBLogicTextFactor();
                // Each bound and the step are passed as VB lambdas to _ValueToString, so they may
                // be expressions evaluated at run time. The range string is assembled at run time
                // as '[' + left + ',' + right + ']/' + step and checked together with the
                // variable's full name from GetFullName(true).
                left.ExpressText = string.Format("IsInRatRange({1},\"[\" + _ValueToString(Function() {2}) + \",\" + _ValueToString(Function() {3})+ \"]/\" + _ValueToString(Function() {4}))", Variable.GetFullName(true), Variable.GetFullName(true), Left, Right, Step);


                or.AddItem(left);

                return or;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }
    }
}
