/*
 * Describes the VB types of generated variables. Each subclass returns its VB type name, with ()
 * appended when IsArray is set, except ClassType. Clone creates a fresh instance and fills it
 * through CopyTo, so ClassType can also copy its TypeName. By default, constants are emitted
 * verbatim, NA is tested with Is Nothing, and the type does not count as a string type.
 */
using System;
using System.Collections.Generic;
using Jalnovik.EDS.ExcelAddIn.Business.VBGen;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public abstract class DataType
    {
        public abstract string GetTypeString();
        /// <summary>
        /// 根据常量生成表达式
        /// </summary>
        /// <param name="contantItem"></param>
        /// <returns></returns>
        public virtual string GetContantSingleValueExpr(string contantItem)
        {
            // By default the constant text is returned unchanged, so 5 stays 5.
            return contantItem;
        }
        public bool IsArray { get; set; }
        /// <summary>
        /// 生成比较表达式，（NA的表达式，因为有些类型NA是使用自己的表达式生成的）
        /// </summary>
        /// <returns></returns>
        public virtual string GenEqualNA()
        {
            // Types whose NA check is not a Nothing comparison override this.
            return "Is Nothing";
        }
        /// <summary>
        /// 当前的类型是否String类型
        /// </summary>
        /// <returns></returns>
        public virtual bool IsStringType()
        {
            return false;
        }
        /// <summary>
        /// Only IsArray is copied here, so an override must call the base to keep it.
        /// </summary>
        protected virtual void CopyTo(DataType t)
        {
            t.IsArray = this.IsArray;
        }
        public abstract DataType Clone();
    }
    public class StringDataType : DataType
    {
        /// <summary>
        /// 根据常量生成表达式
        /// </summary>
        /// <param name="contantItem"></param>
        /// <returns></returns>
        public override string  GetContantSingleValueExpr(string contantItem)
        {
 	         // The constant is wrapped in double quotes, so abc becomes "abc".
 	         return string.Format("\"{0}\"",contantItem);
        }

        public override string GetTypeString()
        {
            // With IsArray set this gives String(), otherwise String.
            return IsArray ? "String()" : "String";
        }

        public override bool IsStringType()
        {
            return true;
        }

        public override DataType Clone()
        {
            StringDataType obj = new StringDataType();
            CopyTo(obj);
            return obj;
        }
	}
    public class ListDataType : DataType
    {
        public override string GetTypeString()
        {
            // EpdList is the element name; with IsArray set it becomes EpdList().
            return IsArray ? "EpdList()" : "EpdList";
        }

        public override DataType Clone()
        {
            ListDataType obj = new ListDataType();
            CopyTo(obj);
            return obj;
        }
    }
    public class NullableNumberDataType : DataType
    {
        public override string GetTypeString()
        {
            // A nullable Double, with () appended when IsArray is set.
            return IsArray ? "Double?()" : "Double?";
        }

        public override DataType Clone()
        {
            NullableNumberDataType obj = new NullableNumberDataType();
            CopyTo(obj);
            return obj;
        }
    }
    public class NullableBooleanType : DataType
    {
        public override string GetTypeString()
        {
            // A nullable Boolean, with () appended when IsArray is set.
            return IsArray ? "Boolean?()" : "Boolean?";
        }

        public override DataType Clone()
        {
            NullableBooleanType obj = new NullableBooleanType();
            CopyTo(obj);
            return obj;
        }
    }
    public class BooleanType : DataType
    {
        public override string GetTypeString()
        {
            return IsArray ? "Boolean()" : "Boolean";
        }

        public override DataType Clone()
        {
            BooleanType obj = new BooleanType();
            CopyTo(obj);
            return obj;
        }
    }
    public class IntegerDataType : DataType
    {
        public override string GetTypeString()
        {
            // Integer, with () appended when IsArray is set.
            return IsArray ? "Integer()" : "Integer";
        }

        public override DataType Clone()
        {
            IntegerDataType obj = new IntegerDataType();
            CopyTo(obj);
            return obj;
        }
    }
    /// <summary>
    /// GetTypeString returns TypeName verbatim and ignores IsArray. An example is Dictionary(Of
    /// String, String) as used for dictionary properties.
    /// </summary>
    public class ClassType : DataType
    {
        public ClassType()
        {
        }
        public ClassType(string typeName) : this()
        {
            TypeName = typeName;
        }
        public string TypeName { get; set; }
        public override string GetTypeString()
        {
            return TypeName;
        }

        protected override void CopyTo(DataType t)
        {
            (t as ClassType).TypeName = this.TypeName;
            base.CopyTo(t);
        }
        public override DataType Clone()
        {
            ClassType obj = new ClassType();
            CopyTo(obj);
            return obj;
        }
        public string NewInstance()
        {
            // The leading space is part of the output, for example " new Dictionary(Of String,
            // String)()".
            return string.Format(" new {0}()", TypeName);
        }
        public string NewInstance(string para)
        {
            // para is inserted verbatim between the parentheses.
            return string.Format(" new {0}({1})", TypeName, para);
        }
    }
}
