using System;
using System.Collections.Generic;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 语法分析后的单词的类型
    /// </summary>
    public enum TokenType
    {
        Identifier, //识别符
        Lp,//左括号
        Rp,//右括号
        Comma,//逗号
        Number,//数字
        Text,//文本
        Other,//其它符号
        Dot,//点号
        Space//表示空格
    }

    //数据类型
    public enum DataSourceType
    { 
        /// <summary>
        /// Numbering starts at 1, so the default value 0 matches no member.
        /// </summary>
        MemberVariable = 1, //内部变量
        DictionaryValue = 2 //字典值
    }

    /// <summary>
    /// PartSolution属性类型
    /// </summary>
    public enum PropDataType
    {
        Boolean = 1,            //布尔
        Number = 2,             //数字
        String = 3,             //字符串
        ConditionList = 4,      //多个条件（每个条件用换行符分割）
        Dictionary = 5,         //字典
        StringVariableOnly = 6, //纯变量文本
        StringHasVariable = 7   //带变量文本
    }

    /// <summary>
    /// PartSolution属性的用途类型
    /// </summary>
    public enum PropUsage
    {
        /// <summary>
        /// Values are distinct powers of two, so several usages can be combined with | and tested
        /// with &amp;.
        /// </summary>
        InDictionary = 1,   //可放在字典中
        CorrespondMember = 2,   //对应实体成员
        IfElseKey = 4,  //是否IfElse属性
        Qty = 8,        //数量汇总
        ParaTo = 16     //参数传递
    }
}
