/*
 * Leaf logic factors for generated VB conditions. VBLogicTextFactor emits its ExpressText
 * unchanged, and VBNot wraps its inner factor's code, so "a = 1" becomes "Not(a = 1)". Both have a
 * parameterless constructor, so VBNot's factor must be assigned before GenCode.
 */
namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 表达式因子
    /// </summary>
    public abstract class VBLogicFactor : CodeGenUnit
    {
    }

    public class VBLogicTextFactor : VBLogicFactor
    {
        public VBLogicTextFactor()
        {
        }

        public VBLogicTextFactor(string text) : this()
        {
            this.ExpressText = text;
        }

        public string ExpressText { get; set; }

        public override string GenCode()
        {
            return ExpressText;
        }
    }

    public class VBNot : VBLogicFactor
    {
        public VBNot()
        {
        }

        public VBNot(VBLogicFactor factor) : this()
        {
            this.LogicFactor = factor;
        }

        public VBLogicFactor LogicFactor { get; set; }

        public override string GenCode()
        {
            return string.Format("Not({0})", LogicFactor.GenCode());
        }
    }
}
