/*
 * Logic expressions hold a list of factors and join them into one VB condition, each factor in
 * parentheses: VBAnd joins with AndAlso and VBOr with OrElse. Both call Helper with a transform
 * that appends the operator after every item, then cut the text after the last closing parenthesis
 * to drop the trailing operator.
 */
using System;
using System.Collections.Generic;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 逻辑表达式
    /// </summary>
    public abstract class VBLogicExpression : VBLogicFactor
    {
        public VBLogicExpression()
        {
            this.ItemList=new List<VBLogicFactor>();
        }

        public void AddItem(VBLogicFactor item)
        {
            this.ItemList.Add(item);
        }

        public List<VBLogicFactor> ItemList { get; set; }
    }

    public class VBAnd : VBLogicExpression
    {
        public override string GenCode()
        {
            string s=Helper<VBLogicFactor>.GenCode(ItemList,new AndString());
            // Items "a" and "b" give "(a) AndAlso (b) AndAlso ", and the cut keeps "(a) AndAlso
            // (b)". An empty list gives "" because LastIndexOf returns -1, so the length becomes
            // 0.
            return s.Substring(0, s.LastIndexOf(") AndAlso ")+1);
        }

        class AndString:StringAfterEffect
        {
            public override string DoForItem(string input)
            {
                return "("+input + ") AndAlso ";
            }
        }
    }

    public class VBOr : VBLogicExpression
    {
        public override string GenCode()
        {
            string s=Helper<VBLogicFactor>.GenCode(ItemList, new OrString());
            return s.Substring(0,s.LastIndexOf(") OrElse ")+1);
        }
        class OrString : StringAfterEffect
        {
            public override string DoForItem(string input)
            {
                return  "("+input + ") OrElse ";
            }
        }
    }
}
