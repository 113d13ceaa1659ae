/*
 * Turns a range's column configuration into a list of CompileAttribute descriptors that say how
 * each column's value is read and used during compilation. CollectCompileInfo reads the column
 * list and the property list from the shared CompileContext singleton. It builds one attribute per
 * computed column or per column with a positive BomUsage. For computed columns it also records a
 * DbPropertyInfoGenerator in the context through CollectDbPropertyInfo. Each attribute later
 * supplies a value through FetchValue, and GetConditionColumn and CollectNotTableResultCompileInfo
 * find a range's condition column and the attributes outside its result list. The context's
 * RangeList must be set before any of these lookups, and PropertyList too when a column is
 * computed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Velririx.EDS.ExcelAddIn.DataCache;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using System.Reflection;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Velririx.EDS.ExcelAddIn.LanguagePackage;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// Describes one configured column: its usage flags, its value type, its BOM member name, its
    /// compile order and where FetchValue reads its value from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class CompileAttribute : Attribute
    {
        /// <summary>
        /// The defaults make an unconfigured attribute a dictionary-held string with order 0, so a
        /// non-computed column whose BomDataType is empty stays a string.
        /// </summary>
        public CompileAttribute()
        {
            this.MemberUsage = PropUsage.InDictionary;
            this.DataType = PropDataType.String;
            this.BomMemberName = string.Empty;
            this.OrderId = 0;
        }

        /// <summary>
        /// True for any of the three string kinds; ConditionList and every other type give false.
        /// </summary>
        public bool IsStringType()
        {
            return this.DataType == PropDataType.String 
                || this.DataType == PropDataType.StringHasVariable 
                || this.DataType == PropDataType.StringVariableOnly;
        }

        /// <summary>
        /// MemberUsage is a flag set, so several of these checks can be true at once; e.g. with
        /// both the InDictionary and Qty bits set, IsInDictionary and IsQty both return true.
        /// </summary>
        public bool IsInDictionary()
        {
            return (this.MemberUsage & PropUsage.InDictionary) > 0;
        }

        public bool IsInMember()
        {
            return (this.MemberUsage & PropUsage.CorrespondMember) > 0;
        }

        public bool IsIfElseKey()
        {
            return (this.MemberUsage & PropUsage.IfElseKey) > 0;
        }

        /// <summary>
        /// Unlike the neighbouring checks this tests DataType, not the usage flags.
        /// </summary>
        public bool IsCondition()
        {
            return this.DataType == PropDataType.ConditionList;
        }

        public bool IsQty()
        {
            return (this.MemberUsage & PropUsage.Qty) > 0;
        }

        public bool IsParaTo()
        {
            return (this.MemberUsage & PropUsage.ParaTo) > 0;
        }

        /// <summary>
        /// DataSource selects FetchValue's branch; AttributeFinder sets MemberVariable when the
        /// column config's IsCorrespondMember is non-zero.
        /// </summary>
        public bool IsFetchValueFromMember()
        {
            return this.DataSource == DataSourceType.MemberVariable;
        }

        public string ColumnName { get; set; }
        public PropUsage MemberUsage { get; set; }
        public string BomMemberName { get; set; }
        public PropDataType DataType { get; set; }
        public int OrderId { get; set; }
        public DataSourceType DataSource { get; set; }
        /// <summary>
        /// Set only for MemberVariable sources, from t.GetProperty(column.Name); it is null when
        /// the entity type has no public property of that name, and FetchValue then ends in its
        /// wrapped exception.
        /// </summary>
        public PropertyInfo DataSourceProperty { get; set; }

        /// <summary>
        /// Returns the column's value for one entity: through reflection for MemberVariable
        /// sources, otherwise from the entity's Data dictionary keyed by ColumnName, giving null
        /// when the key is absent.
        /// </summary>
        public object FetchValue(object entObj)
        {
            if (this.DataSource == DataSourceType.MemberVariable)
            {
                try
                {
                    // The null binder, index and culture arguments read the property as a plain,
                    // non-indexed property.
                    object objValue = this.DataSourceProperty.GetValue(entObj, System.Reflection.BindingFlags.GetProperty, null, null, null);
                    return objValue;
                }
                catch (System.Exception)
                {
                    // Any reflection failure is replaced by a localized message naming the column
                    // and the entity; the original exception is not passed on as the inner
                    // exception.
                    throw new Exception(string.Format(LanguageHelper.GetString("CanNotAccessEntityObjectAttributesPleaseCheckConfigurationDefinitionOrEntityClassInformationIsError"),this.ColumnName,entObj.ToString()));
                }
            }
            else
            {
                // The dictionary branch treats the object as an EntityBase and reads its Data
                // entries.
                EntityBase ent = entObj as EntityBase;
                if (ent.Data.ContainsKey(this.ColumnName))
                {
                    return ent.Data[this.ColumnName];
                }
                else
                    return null;
            }
        }
    }

    public class AttributeFinder
    {
        /// <summary>
        /// Builds the attribute list for one range, using t to resolve member-backed columns by
        /// name; an unknown range or one without a column list yields an empty list.
        /// </summary>
        public static List<CompileAttribute> CollectCompileInfo(Type t, string rangeName)
        {
            List<EpdDbPropertyDto> properList = CompileContext.Instance().PropertyList;
            List<EpdColumnConfigDto> columnList = CompileContext.Instance().GetRangeColumnConfig(rangeName);
            List<CompileAttribute> attributeList = new List<CompileAttribute>();
            if (columnList != null)
            {
                // 首先遍历正常的属性
                foreach (EpdColumnConfigDto column in columnList)
                {

                    // ComputePropId greater than zero marks a computed column, which is always
                    // added and whose usage merges BomUsage with the referenced property's
                    // CorrespondVariable bits.
                    if (column.ComputePropId!= null && column.ComputePropId>0)
                    {
                        // 计算属性，必须依赖与已经定义的property，每个计算属性都是根据property自动计算编译
                        CompileAttribute attribute = new CompileAttribute();
                        // The entry is added before its fields are filled; if a later check
                        // throws, the whole call fails, so a partly filled entry is never
                        // returned.
                        attributeList.Add(attribute);
                        attribute.ColumnName = column.Name;

                        if (column.IsCorrespondMember != null && column.IsCorrespondMember != 0)
                        {
                            attribute.DataSourceProperty = t.GetProperty(column.Name);
                            attribute.DataSource = DataSourceType.MemberVariable;
                        }
                        else
                        {
                            // 默认的数据获取方式
                            attribute.DataSource = DataSourceType.DictionaryValue;
                        }

                        // A computed column must define both usage and data type, otherwise a
                        // localized error naming the range and column is thrown.
                        if (column.BomUsage == null || column.BomDataType == null )
                        {
                            throw new System.Exception(string.Format(LanguageHelper.GetString("RangeConfigurationErrorCalculateColumnNotFillBomUsage"),rangeName,column.Name));
                        }
                        attribute.DataType = (PropDataType)column.BomDataType;
                        if(column.CompileOrder != null)
                        {
                            attribute.OrderId = (int)column.CompileOrder ;
                        }

                        // Finds the property the column is computed from; a missing property or
                        // one without MemberName is reported as a configuration error.
                        EpdDbPropertyDto p = properList.Where(pp => pp.PropId == column.ComputePropId  ).FirstOrDefault();
                        if (p == null  || string.IsNullOrEmpty(p.MemberName ))
                            throw new System.Exception(string.Format(LanguageHelper.GetString("RangeConfigurationErrorColumnPropertyHasNotBomMembers"),rangeName,column.Name,column.ComputePropId ));
                        int iP = (int) p.CorrespondVariable;
                        // Example: BomUsage 1 and CorrespondVariable 2 give MemberUsage 3, the
                        // bitwise OR of both flag sets.
                        attribute.MemberUsage = (PropUsage) column.BomUsage | (PropUsage) iP;
                        attribute.BomMemberName = p.MemberName;

                        if (string.IsNullOrEmpty(attribute.BomMemberName))
                        {
                            attribute.BomMemberName = attribute.ColumnName;
                        }

                        // Reads DataType and BomMemberName from the attribute, so it must stay
                        // after those assignments.
                        CollectDbPropertyInfo(attribute, p);
                    }
                    else
                    {
                        // 非计算属性
                        if ((null != column.BomUsage) && column.BomUsage > 0)
                        {
                            CompileAttribute attribute = new CompileAttribute();
                            attributeList.Add(attribute);
                            attribute.ColumnName = column.Name;
                            attribute.MemberUsage = (PropUsage)column.BomUsage;

                            if (column.BomDataType != null)
                            {
                                attribute.DataType = (PropDataType)column.BomDataType;
                            }

                            if (column.IsCorrespondMember != null && column.IsCorrespondMember != 0)
                            {
                                attribute.DataSourceProperty = t.GetProperty(column.Name);
                                attribute.DataSource = DataSourceType.MemberVariable;
                            }
                            else
                            {
                                // 默认的数据获取方式
                                attribute.DataSource = DataSourceType.DictionaryValue;
                            }
                        }
                    }
                    
                }
            }

            // Higher OrderId comes first; e.g. orders 0, 5, 2 come out as 5, 2, 0, and because
            // OrderByDescending is stable, equal orders keep their column-list order.
            return attributeList.OrderByDescending(p => p.OrderId).ToList();
        }

        /// <summary>
        /// Records a computed column's property mapping in the calling thread's
        /// DbPropertyInfoGeneratorList, with IsCorrespondMember as the negation of the InDictionary
        /// flag. Entries are unique by PropId, so the first column that references a property
        /// decides its data type and member name; later ones are dropped.
        /// </summary>
        public static void CollectDbPropertyInfo(CompileAttribute attrib, EpdDbPropertyDto prop)
        {
            DbPropertyInfoGenerator obj = new DbPropertyInfoGenerator();
            obj.Id = prop.PropId;
            obj.DbColName = prop.DbColName;
            obj.MemberDbType = prop.PropType;
            obj.MemberDataType =(int) attrib.DataType;
            obj.IsCorrespondMember = !attrib.IsInDictionary() ;
            obj.BomMemberName = attrib.BomMemberName;
            List<DbPropertyInfoGenerator> dList = CompileContext.Instance().DbPropertyInfoGeneratorList;
            if (dList.Exists(ppp => ppp.Id == obj.Id) == false)
                dList.Add(obj);
        }

        /// <summary>
        /// Returns the first column config whose Name equals the range's condition column name, or
        /// null when the range is unknown or no column matches.
        /// </summary>
        public static EpdColumnConfigDto GetConditionColumn(string rangeName)
        {
            CompileContext context = CompileContext.Instance();
            string conditionColumnName = context.GetConditionColumnName(rangeName);
            return context.GetRangeColumnConfig(rangeName)?.Where(ppppp => ppppp.Name == conditionColumnName).FirstOrDefault();
        }

        /// <summary>
        /// 除了直接用于返回的字段，指示否则保留的字段
        /// </summary>
        public static List<CompileAttribute> CollectNotTableResultCompileInfo(string rangeName, List<CompileAttribute> allAttrib)
        {
            // Returns, in allAttrib order, the attributes that are neither the condition column
            // nor named in ResultColumnNameList; e.g. list "A,b", condition column C and
            // attributes A, B, C, D leave only D. A range without a condition gives an empty list.
            List<CompileAttribute> retAtt = new List<CompileAttribute>();
            EpdRangeInfoDto r = CompileContext.Instance().RangeList.Where(ppp => ppp.RangeFullInfo.Name == rangeName).FirstOrDefault();
            if (r.RangeCondition != null)
            {
                // The list is comma-separated; RemoveEmptyEntries drops the blank entries left by
                // doubled or trailing commas.
                List<string> resultColumn = r.RangeCondition.ResultColumnNameList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                foreach (CompileAttribute item in allAttrib)
                {
                    // The condition column is matched exactly and case-sensitively, while result
                    // names are compared after upper-casing both sides.
                    if (item.ColumnName != r.RangeCondition.ColumnName)
                    {
                        if (!resultColumn.Exists(pppp => pppp.ToUpper() == item.ColumnName.ToUpper()))
                        {
                            retAtt.Add(item);
                        }
                    }
                }
            }
            return retAtt;
        }
    }
}
