/*
 * Gathers parameter names from the editor's visible input and internal ranges into
 * DataParameterList as RefParameter objects. SaveData reads each range whose FindName is Input,
 * InputBranch, Internal or InternalBranch through ExcelEntityRead over the editor's cached data.
 * It picks the usage code from ConstParameter by the kind of entity list and the range's
 * BranchType. A name already in the list is never added again, so entries passed to the
 * constructor and ranges read earlier take precedence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Jalnovik.EDS.ExcelAddIn.Business.Base.LogicTable;
using Jalnovik.EDS.ExcelAddIn.Business;
using Jalnovik.EDS.ExcelAddIn.Core.Const;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class InputParameterSave
    {
        public InputParameterSave() {}

        /// <summary>
        /// A null resultParam becomes an empty list; otherwise the caller's own list is kept, so
        /// names added by SaveData appear in it.
        /// </summary>
        public InputParameterSave(EditorInterface data, List<RefParameter> resultParam, KeyValuePair<int, List<string>> curFileTypeRange)
        {
            resultParam = resultParam ?? new List<RefParameter>();
            DataSaver = data;
            DataParameterList = resultParam;
            CurFileTypeRange = curFileTypeRange;
        }

        /// <summary>
        /// 输入参数类型集合
        /// </summary>
        private List<string> _inputInternalList =
            new List<string>() { "Input", "InputBranch", "Internal", "InternalBranch" };

        /// <summary>
        /// 用于数据保存的EditorInterface接口
        /// </summary>
        public EditorInterface DataSaver { get; set; }

        /// <summary>
        /// 输入参数集合
        /// </summary>
        public List<RefParameter> DataParameterList { get; set; }
        public KeyValuePair<int, List<string>> CurFileTypeRange { get; set; }

        /// <summary>
        /// Returns the Name of the first range whose FindName matches, an empty string when that
        /// range has IsHide other than 0, and null when no range matches.
        /// </summary>
        private string GetRangeName(string findName)
        {
            foreach (var item in DataSaver.RangeConfigInfo)
            {
                if (item.RangeFullInfo.FindName == findName)
                {
                    if (item.RangeFullInfo.IsHide == 0)
                    {
                        return item.RangeFullInfo.Name;
                    }
                    return string.Empty;
                }
            }
            return null;
        }
        /// <summary>
        /// 保存数据
        /// </summary>
        /// <returns></returns>
        public bool SaveData()
        {
            // The reader is built from the editor's range configuration and its CacheReadedData.
            ExcelEntityRead exlRead = new ExcelEntityRead(DataSaver.RangeConfigInfo, DataSaver.CacheReadedData);
            // Names are collected first, and each range is then looked up again by name through
            // FindRangeConfig.
            List<string> names = DataSaver.RangeConfigInfo.Select(r => r.RangeFullInfo.Name).ToList();
            foreach (var name in names)
            {
                EpdRangeInfoDto config = DataSaver.FindRangeConfig(name);
                // Only the four parameter range types listed in _inputInternalList are gathered.
                if (_inputInternalList.Where(p => p == config.RangeFullInfo.FindName).Count() > 0)
                {
                    // Ranges with IsHide equal to 1 are skipped; any other value is read.
                    if (config.RangeFullInfo.IsHide != 1)
                    {
                        object inPutInternalList = exlRead.GetDataEntity(config.RangeFullInfo.Name);
                        // A range without BranchType is skipped, and values other than Main and
                        // Branch match no case.
                        if (config.RangeFullInfo.BranchType != null)
                        {
                            switch (config.RangeFullInfo.BranchType.Value)
                            {
                                // Main ranges map input entities to InputParam (1) and internal
                                // ones to InternalParam (0), skipping null entries; a result of
                                // any other type adds nothing.
                                case (int)BranchType.Main:
                                    {
                                        if (inPutInternalList is List<InputParameterEntity>)
                                        {
                                            (inPutInternalList as List<InputParameterEntity>).ForEach(pe =>
                                            {
                                                if (pe != null)
                                                {
                                                    RefParameter param = new RefParameter();
                                                    param.Name = pe.PropertyName;
                                                    param.ValueRange = pe.ValueList;
                                                    param.UsageType = ConstParameter.InputParam;
                                                    param.OrderId = pe.ID;

                                                    // Names are compared exactly, so the same name from
                                                    // a later range, or of another kind, is ignored.
                                                    if (DataParameterList.Where(p => p.Name == param.Name).Count() == 0)
                                                    {
                                                        DataParameterList.Add(param);
                                                    }
                                                }
                                            });
                                        }
                                        else if (inPutInternalList is List<InternalParameterEntity>)
                                        {
                                            (inPutInternalList as List<InternalParameterEntity>).ForEach(pe =>
                                            {
                                                if (pe != null)
                                                {
                                                    RefParameter param = new RefParameter();
                                                    param.Name = pe.PropertyName;
                                                    param.ValueRange = pe.ValueList;
                                                   
                                                        param.UsageType = ConstParameter.InternalParam;
                                                   
                                                    param.OrderId = pe.ID;
                                                    if (DataParameterList.Where(p => p.Name == param.Name).Count() == 0)
                                                    {
                                                        DataParameterList.Add(param);
                                                    }
                                                }
                                            });
                                        }
                                        break;
                                    }
                                // Branch ranges map input entities to BranchInputParam (2) and
                                // internal ones to BranchInternalParam (3).
                                case (int)BranchType.Branch:
                                    {
                                        if (inPutInternalList is List<InputParameterEntity>)
                                        {
                                            (inPutInternalList as List<InputParameterEntity>).ForEach(pe =>
                                            {
                                                RefParameter param = new RefParameter();
                                                param.Name = pe.PropertyName;
                                                param.ValueRange = pe.ValueList;
                                                param.UsageType = ConstParameter.BranchInputParam;
                                                param.OrderId = pe.ID;
                                                if (DataParameterList.Where(p => p.Name == param.Name).Count() == 0)
                                                {
                                                    DataParameterList.Add(param);
                                                }
                                            });
                                        }
                                        else if (inPutInternalList is List<InternalParameterEntity>)
                                        {
                                            (inPutInternalList as List<InternalParameterEntity>).ForEach(pe =>
                                            {
                                                RefParameter param = new RefParameter();
                                                param.Name = pe.PropertyName;
                                                param.ValueRange = pe.ValueList;
                                                param.UsageType =ConstParameter.BranchInternalParam;
                                                param.OrderId = pe.ID;
                                                if (DataParameterList.Where(p => p.Name == param.Name).Count() == 0)
                                                {
                                                    DataParameterList.Add(param);
                                                }
                                            });
                                        }
                                        break;
                                    }
                            }
                        }
                    }
                }
            }
            // true means only that every range was gone through; an exception from reading
            // propagates to the caller instead.
            return true;
        }

    }
}
