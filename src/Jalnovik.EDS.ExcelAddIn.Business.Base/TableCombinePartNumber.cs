/*
 * Builds part-number strings for table entities paired with part-information entities. For each
 * pair it reads the part number from the value entity through the property named by
 * PartNoPropName, collects the distinct PN results from the key's conditions, and joins the part
 * number with each result. Pairs with a null value or a key without a TableType property are
 * skipped; when no PN result exists, the plain part number is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Velririx.EDS.ExcelAddIn.LanguagePackage;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// Table表的Key值和验证结果的Key值拼接为物料号.
    /// </summary>
    public class TableCombinePartNumber
    {
        /// <summary>
        /// 物料属性名，默认值为PartNo
        /// </summary>
        public string PartNoPropName { get; set; }

        /// <summary>
        /// Takes key/value entity pairs such as those from EntityMap.MappingOne2One; entries are
        /// appended in pair order, and the same string can occur more than once across pairs.
        /// </summary>
        public List<string> CollectTableCombinePartNumber(List<KeyValuePair<EntityBase, EntityBase>> tableInfoList)
        {
            var strList = new List<string>();

            if (tableInfoList == null)
            {
                throw new Exception(LanguageHelper.GetString("EntityMap_TableDataRegionAndPartInforRegionEmpty"));
            }
            foreach (KeyValuePair<EntityBase, EntityBase> item in tableInfoList)
            {
                if (item.Value != null)
                {
                    // TableType only gates processing: the key must expose such a property, but
                    // the value read from it is replaced by the part number read below.
                    System.Reflection.PropertyInfo tableType = item.Key.GetType().GetProperties().Where(p => p.Name == "TableType").FirstOrDefault();
                    if (tableType != null)
                    {
                        string strTablePn = tableType.GetValue(item.Key, null) as string;
                        // Checked per pair, so an unset name fails only once a pair with a value
                        // and a TableType property is reached.
                        if (string.IsNullOrEmpty(PartNoPropName))
                        {
                            throw new Exception(LanguageHelper.GetString("PartNoPropNamePropertyNotSet"));
                        }
                        tableType = item.Value.GetType().GetProperties().Where(p => p.Name == PartNoPropName).FirstOrDefault();
                        if (tableType == null)
                        {
                            //物料号属性名不存在, 指的以实体类中的属性名.
                            throw new Exception(string.Format(LanguageHelper.GetString("EntityMap_EnityNotContainPropertyName"), PartNoPropName));
                        }

                        strTablePn = (string)tableType.GetValue(item.Value, null);
                        var resultValues = new List<string>();
                        var cfValue = (item.Key as EntityBaseForCondition).Condition;
                        //提取验证的KEY值.
                        if (cfValue != null)
                        {
                            foreach (var cf in cfValue)
                            {
                                var eq = cf.Results.Where(o => o.Key != null);
                                foreach (var resultItem in eq)
                                {
                                    // Per condition only the first result keyed PN, compared
                                    // ignoring case and surrounding spaces, is considered; a null
                                    // or already collected value is dropped, keeping results
                                    // distinct in first-seen order.
                                    if (resultItem.Key.Trim().ToUpper() == "PN")
                                    {
                                        if (resultValues.Exists(p => p == resultItem.Value) || resultItem.Value == null)
                                            break;

                                        resultValues.Add(resultItem.Value);
                                        break;
                                    }
                                }
                            }
                        }

                        //如果没有验证则返回前部.
                        if (resultValues.Count == 0)
                        {
                            strList.Add(strTablePn);
                        }
                        else
                        {
                            var strArr = string.Empty;
                            foreach (string s in resultValues)
                            {
                                // NA and a lone underscore are skipped; if every collected result
                                // is one of them, the pair adds no entry at all.
                                if (s == "NA" || s == "_")
                                    continue;

                                //去掉连接处的_
                                strArr = (strTablePn ?? string.Empty).TrimEnd('_') + s.TrimStart('_');
                                strArr = strArr.Trim();
                                if (!string.IsNullOrWhiteSpace(strArr))
                                {
                                    strList.Add(strArr);
                                }
                            }
                        }
                    }
                }
            }
            return strList;
        }
    }
}
