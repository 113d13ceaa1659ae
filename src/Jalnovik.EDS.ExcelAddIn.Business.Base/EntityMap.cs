/*
 * Pairs entities read from an identity range with entities from another range by row position.
 * MappingOne2Many reads both ranges through ExcelEntityRead using DataSaver's range configuration
 * and read cache, then groups under each identity item every other-range item whose rows lie
 * inside it. MappingOne2One builds on that grouping, pairing each key with its first match, or,
 * for table identities with several matches, pairing the key's own sub-entities with the matches
 * by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Velririx.EDS.ExcelAddIn.LanguagePackage;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 实体之间的映射类,用于(一对一,一对多)关系.
    /// </summary>
    public class EntityMap
    {
        /// <summary>
        /// 数据保存器.
        /// </summary>
        public EditorInterface DataSaver { get; set; }

        /// <summary>
        /// Name of the range whose entities become the keys of the mapping.
        /// </summary>
        public string IdentityRange { get; set; }

        public string OtherRange { get; set; }

        /// <summary>
        /// When true, a key with more than one match is expanded through its same-typed sub-entity
        /// list instead of being paired with its first match.
        /// </summary>
        public bool IdentityIsTable { get; set; }

        /// <summary>
        /// 返回一个实体的集合类型的属性.
        /// </summary>
        private static object GetSubPropty(EntityBase item)
        {
            //子实体的类型必须和自己的类型一样.
            foreach (var x in item.GetType().GetProperties().Where(p => p.GetValue(item, null) is System.Collections.IList).ToList())
            {
                var o = x.GetValue(item, null);
                //第一个元素是否满足条件.
                foreach (var t in o as System.Collections.IList)
                {
                    // Only the first element is inspected: if its runtime type differs from the
                    // item's, the whole property is skipped; an empty list yields no element, so
                    // the next property is tried.
                    if (t.GetType() != item.GetType()) 
                        break;

                    return o;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null rather than an empty list when the input has no elements, which every
        /// caller must handle.
        /// </summary>
        private static List<EntityBase> ConvertEntityBase(System.Collections.IList identList)
        {
            List<EntityBase> list = null;
            foreach (var o in identList)
            {
                if (list == null) list = new List<EntityBase>();

                list.Add((EntityBase)o);
            }

            return list;
        }

        public List<KeyValuePair<EntityBase, EntityBase>> MappingOne2One()
        {
            //实例化一个对象,toKeyValue
            var ret = new List<KeyValuePair<EntityBase, EntityBase>>();
            foreach (var kv in this.MappingOne2Many())
            {
                //如果是Table,应该相对应.
                if (this.IdentityIsTable && kv.Value.Count > 1)
                {
                    // A key without a same-typed sub-entity list adds no pair at all.
                    var entityList = GetSubPropty(kv.Key);
                    if (entityList != null)
                    {
                        // Sub-entities are matched to other-range items by index, so the counts
                        // must agree: 3 sub-entities and 3 matches give 3 pairs, while 3 and 2
                        // throw.
                        if ((entityList as System.Collections.IList).Count != kv.Value.Count)
                            throw new Exception(LanguageHelper.GetString("EntityMap_SubEntityNumberNotEqual"));

                        var i = 0;

                        foreach (var entity in entityList as System.Collections.IList)
                        {
                            //为每一项添加相应的属性.
                            ret.Add(new KeyValuePair<EntityBase, EntityBase>((EntityBase)entity, kv.Value[i++]));
                        }
                    }
                }
                else
                {
                    // Non-table keys, and keys with zero or one match, pair with the first match;
                    // with no match the value is null.
                    ret.Add(new KeyValuePair<EntityBase, EntityBase>(kv.Key, kv.Value.FirstOrDefault()));
                }
            }
            return ret;
        }


        /// <summary>
        /// 用于(一对多)的映射Mapping的key值是IdentRange返回类型的项,
        /// Value包含其它区域最接近于key的项FindClosedRange.
        /// </summary>
        public List<KeyValuePair<EntityBase, List<EntityBase>>> MappingOne2Many()
        {
            // Both ranges are read through one reader, so DataSaver with its RangeConfigInfo and
            // CacheReadedData must be set before this is called.
            var excelDataRead = new ExcelEntityRead(DataSaver.RangeConfigInfo, DataSaver.CacheReadedData);
            //标识区域读取出的数据.
            var entity = excelDataRead.GetDataEntity(this.IdentityRange);
            if (entity == null)
            {
                throw new Exception(string.Format(LanguageHelper.GetString("EntityMap_UnableRetrieveAnyDataFromRegional"), this.IdentityRange));
            }
            //有多个数据
            var identList = ConvertEntityBase(entity as System.Collections.IList);


            var otherRangeEntity = excelDataRead.GetDataEntity(OtherRange);
            if (otherRangeEntity == null)
            {
                throw new Exception(string.Format(LanguageHelper.GetString("EntityMap_UnableRetrieveAnyDataFromRegional"), this.OtherRange));
            }
            var otherRangeEntityCollection = otherRangeEntity as System.Collections.IList;
            // An empty other range becomes an empty list, so every key still appears in the result
            // with an empty value list.
            var otherList = ConvertEntityBase(otherRangeEntityCollection) ?? new List<EntityBase>();

            var ret = new List<KeyValuePair<EntityBase, List<EntityBase>>>();

            // An empty identity range leaves identList null, and the result is then empty.
            if (identList != null && otherRangeEntityCollection != null)
            {
                foreach (var ident in identList)
                {
                    //key:项.
                    //value:项是否包含其它项的Rang.
                    var entityValue = new List<EntityBase>();
                    foreach (var o in otherList)
                    {
                        //x代表此项的起始行, y代表此项的结束行.
                        if (o.RowRange.X >= ident.RowRange.X && o.RowRange.Y <= ident.RowRange.Y)
                        {
                            entityValue.Add(o);
                        }
                    }
                    ret.Add(new KeyValuePair<EntityBase, List<EntityBase>>(ident, entityValue));
                }
            }
            return ret;
        }
    }
}
