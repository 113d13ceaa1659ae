/*
 * Builds an If/ElseIf/Else chain that dispatches each entity row on its key property, comparing a
 * BOM value with the row's value and calling a Sub named from a prefix and the row range. Compile
 * looks up the range's single if-else key attribute and walks the list in order. For each row it
 * creates a Sub without adding any body statements, adds its call as a branch, and records it
 * under the key value. A final Else marks the BOM owner as not standard with NoMatchErrorEnum. The
 * returned map from key value to Sub lets the caller fill the bodies. Subclasses can override
 * IsNeedToDeal, GenLogicText, GetLeftOper, GetRightOper and GenElseStmt, and CurrentObject is set
 * before each of these runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using System.Reflection;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EDS.ExcelAddIn.Commons.Data;
using Jalnovik.EDS.ExcelAddIn.Commons.View;
using Jalnovik.EDS.ExcelAddIn.Commons.ViewException;
using Jalnovik.EDS.ExcelAddIn.AddIn;
using Velririx.EDS.ExcelAddIn.LanguagePackage;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 描元id for Row.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CompileForDrawingEntitySeem<T>
    {
        /// <summary>
        /// if else的key
        /// </summary>
        protected CompileAttribute _ifelseKey;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="rangeName">Excel范围名称</param>
        public CompileForDrawingEntitySeem(string rangeName, string noMatchErrorEnum)
        {
            // BomOwner always starts as a VBBomItem, so the VBBom branches below run only if a
            // subclass replaces it.
            BomOwner = new VBBomItem();
            ExcelRangeName = rangeName;
            NoMatchErrorEnum = noMatchErrorEnum;
        }

        /// <summary>
        /// 待处理的所有对象列表
        /// </summary>
        protected List<T> ValueList
        {
            get;
            set;
        }

        /// <summary>
        /// 生成函数的名称前缀
        /// </summary>
        public string FunPrefix
        {
            get;
            set;
        }

        /// <summary>
        /// 对于else的错误枚举
        /// </summary>
        protected string NoMatchErrorEnum
        {
            get;
            set;
        }


        /// <summary>
        /// 对应的Bom对象
        /// </summary>
        protected VBVariable BomOwner
        {
            get;
            set;
        }

        /// <summary>
        /// Excel范围名称
        /// </summary>
        protected string ExcelRangeName
        {
            get;
            set;
        }

        /// <summary>
        /// 当前处理的对象
        /// </summary>
        protected T CurrentObject
        {
            get;
            set;
        }

        /// <summary>
        /// 属性配置
        /// </summary>
        public CompileAttribute IfElseKey
        {
            get
            {
                return _ifelseKey;
            }
            protected set
            {
                _ifelseKey = value;
            }
        }

        /// <summary>
        /// If,ElseIf的代码生成.
        /// 处理每一个If(i)的核心是生成代码：
        /// If Bom.子件 = xxx
        ///    Call xxxFunction().
        /// 
        /// 因此
        /// 这一次生成的逻辑表达式是:
        /// 枚举描元参数项
        /// Bom.子件 = 对应属性值
        /// </summary>
        /// <param name="list">待处理的所有对象列表</param>
        /// <param name="stmts">代码生成的语句至该泛型集合。至外部可见。</param>
        /// <returns></returns>
        public virtual Dictionary<string, VBFunction> Compile(List<T> list, VBCompoundStatement stmts)
        {
            Dictionary<string, VBFunction> rangeMapFunction = new Dictionary<string, VBFunction>();
            // A null or empty list returns an empty map and emits nothing at all, not even the
            // Else.
            if (list == null || list.Count <= 0)
            {
                return rangeMapFunction;
            }
            ValueList = list;
            //Step0:
            CompileAttribute ifelsekey;
            // A missing key throws here, before any statement has been added to stmts.
            FindIfElseKey(out ifelsekey);
            this._ifelseKey = ifelsekey;
            //Step1:Enum all.
            bool first = true;
            VBIf _if = null;
            foreach (T temp in list)
            {
                // CurrentObject is set first because IsNeedToDeal and GetRightOper read it instead
                // of taking the object as an argument.
                this.CurrentObject = temp;
                if (this.IsNeedToDeal())
                {
                    // The key value serves both as the map key and as the argument to
                    // GenLogicText. The entity cast below requires T to derive from EntityBase.
                    string propValue = ifelsekey.FetchValue(temp) as string;
                    EntityBase entity = temp as EntityBase;
                    // The name is the prefix plus "r", the row range X, "to" and Y; for example
                    // prefix P with rows 3 to 7 gives Pr3to7.
                    VBFunction function = new VBFunction(string.Format("{0}r{1}to{2}", this.FunPrefix, entity.RowRange.X, entity.RowRange.Y));
                    function.IsSub = true;
                    VBStatement callStatement = function.GenCallStatement();
                    // The annotation combines the entity's range information with a marker such as
                    // " {Function:Pr3to7}".
                    function.Annotation = new VBStatementAnnotation(new GenAnnotationInfoForEntity(this.ExcelRangeName, entity).GenAnnotation(), new string[] { string.Format(" {1}Function:{0}{2}", function.Name, "{", "}") });
                    // The first handled object opens the If and adds it to stmts, and each later
                    // one becomes an ElseIf on that If, so list order decides the order of the
                    // tests.
                    if (first)
                    {
                        first = false;
                        //Step 1-(i)
                        _if = new VBIf();
                        // The default GenLogicText ignores propValue and reads the right side
                        // through GetRightOper from CurrentObject.
                        _if.LogicExpression = this.GenLogicText(propValue, ifelsekey);
                        stmts.AddStatement(_if);
                        _if.AddStatement(callStatement);
                    }
                    else
                    {
                        //Step 1-(ii)
                        VBElseIf elseif = new VBElseIf();
                        elseif.LogicExpression = this.GenLogicText(propValue, ifelsekey);
                        elseif.AddStatement(callStatement);
                        if (_if != null)
                        {
                            _if.AddElseIf(elseif);
                        }
                    }
                    // Two rows with the same key value raise an InputErrorsException that points
                    // at the second row's range with column -1. The branch for that row has
                    // already been added to the chain by then.
                    if (rangeMapFunction.ContainsKey(propValue))
                    {
                        List<ErrorInformation> info = new List<ErrorInformation>();
                        info.Add(new ErrorInformation(new ViewRange(new ViewRange(entity.RowRange.X, -1), new ViewRange(entity.RowRange.Y, -1)), propValue, string.Format("{0} 重复", propValue), null));
                        throw new InputErrorsException(Jalnovik.EDS.ExcelAddIn.AddIn.InformationType.Exception, info);
                    }
                    rangeMapFunction.Add(propValue, function);
                }
            }
            //Step2: else part of if-ni
            if (_if == null)
            {
                this.GenElseStmt(ifelsekey, stmts);
            }
            else
            {
                VBElse item = new VBElse();
                this.GenElseStmt(ifelsekey, item);
                _if.Else = item;
            }
            return rangeMapFunction;
        }

        /// <summary>
        /// 生成else Stmt
        /// </summary>
        /// <param name="stmts"></param>
        protected virtual void GenElseStmt(CompileAttribute compileInfo, VBCompoundStatement stmts)
        {
            //Step2: 生成else的代码:
            string seteCode;

            // The BOM item form of SetStandard also receives the key column's name as a string
            // constant, while the VBBom form takes only the flag and the enum.
            if (this.BomOwner is VBBomItem)
            {
                string errorValue = new StringDataType().GetContantSingleValueExpr(compileInfo.ColumnName);
                seteCode = (BomOwner as VBBomItem).SetStandard("false", errorValue, NoMatchErrorEnum, null);
            }
            else
            {
                seteCode = (BomOwner as VBBom).SetStandard("false", NoMatchErrorEnum, null);
            }
            stmts.AddStatement(new VBStatementConst(seteCode));
        }

        /// <summary>
        /// 是否需要处理
        /// 符合该条件则处理，否则则不处理。
        /// 比如：
        /// if propValue == "" then
        ///    continue;
        /// end if
        /// </summary>
        /// <returns></returns>
        protected virtual bool IsNeedToDeal()
        {
            // By default every object is handled.
            return true;
        }

        /// <summary>
        /// 生成判断条件: get_xxx() == key
        /// </summary>
        /// <returns></returns>
        protected virtual VBLogicFactor GenLogicText(string propValue, CompileAttribute compileInfo)
        {
            string left = GetLeftOper(compileInfo);
            string right = GetRightOper(compileInfo);

            // The result is Equal(left,right), with the BOM value on the left and the decorated
            // row value on the right.
            return new VBLogicTextFactor(VBCodeGenMisc.Equal(left, right));
        }

        /// <summary>
        /// 获取条件左侧
        /// </summary>
        /// <param name="compileInfo"></param>
        /// <returns></returns>
        protected virtual string GetLeftOper(CompileAttribute compileInfo)
        {
            string name = compileInfo.BomMemberName;
            string left;
            // A member column reads a BOM property and a dictionary column reads an item by its
            // quoted name. Any other column throws a localized exception naming the range and
            // column, because it has no BOM value to compare.
            if (compileInfo.IsInMember())
            {
                left = BomOwner.GetProperty(name);
            }
            else if (compileInfo.IsInDictionary())
            {
                if (BomOwner is VBBomItem)
                {
                    left = (BomOwner as VBBomItem).GetItem(VBCodeGenMisc.StringLiteral(name));
                }
                else
                {
                    left = (BomOwner as VBBom).GetItem(VBCodeGenMisc.StringLiteral(name));
                }
            }
            else
            {
                throw new Exception(string.Format(LanguageHelper.GetString("EntityCodeGen_RangeColumnNotExportBomProperty"), ExcelRangeName, compileInfo.ColumnName));
            }
            return left;
        }

        /// <summary>
        /// 获得逻辑右侧
        /// </summary>
        /// <param name="compileInfo"></param>
        /// <returns></returns>
        protected virtual string GetRightOper(CompileAttribute compileInfo)
        {
            // The row's raw text is decorated by BOM rules: an @-prefixed value passes through as
            // an expression, and string values are quoted.
            string RetValue = compileInfo.FetchValue(CurrentObject) as string;
            return ValueDecorator.Instance().DecorateBomValue(RetValue, compileInfo.DataType);
        }

        /// <summary>
        /// 查找作为if else判断依据的配置项。
        /// 找不到时抛出Exception,表示该行业务逻辑配置错误。
        /// </summary>
        /// <returns></returns>
        public void FindIfElseKey(out CompileAttribute item)
        {
            //首先收集相关实体关联的信息
            List<CompileAttribute> propCompileInfo = AttributeFinder.CollectCompileInfo(typeof(T), ExcelRangeName);
            // Only the first attribute flagged as the if-else key is used, and any others are
            // ignored.
            item = (from ppp in propCompileInfo
                    where ppp.IsIfElseKey()
                    select ppp).FirstOrDefault();
            if (item == null)
            {
                throw new Exception(string.Format(LanguageHelper.GetString("EntityCodeGen_RangeConfigurationNotExistBomUsageIsIfElseKeyUsedConfigurationItem"), this.ExcelRangeName));
            }
        }
    }
}
