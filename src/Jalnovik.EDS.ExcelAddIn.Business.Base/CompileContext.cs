/*
 * Holds compile state behind a process-wide singleton, with most of it kept separately for each
 * thread. Instance() creates the single CompileContext on first use. The list properties other
 * than PropertyList read and write a ContextData bucket keyed by the calling thread's managed id,
 * so two threads compiling at once see different InputParamList, RangeList and generator lists.
 * PropertyList is an ordinary instance property and is shared by all threads.
 * DbPropertyInfoGenerator holds one property's database mapping and emits the statements that
 * build a DBPropertyInfo object and add it to a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velririx.EDS.ExcelAddIn.DataCache;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using System.Threading;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class CompileContext
    {
        /// <summary>
        /// Per-thread bucket; its lists stay null until set, except DbPropertyInfoGeneratorList,
        /// which the outer getter creates on first read.
        /// </summary>
        private class ContextData
        {
            public List<VBVariable> InputParamList {get;set;}
            public List<VBVariable> InternalParamList { get; set; }
            public List<VBVariable> SystemVariable { get; set; }
            public List<EpdRangeInfoDto> RangeList { get; set; }
            public List<DbPropertyInfoGenerator> DbPropertyInfoGeneratorList { get; set; }
        }

        /// <summary>
        /// Keyed by ManagedThreadId as text; entries are created on demand and not removed here, so
        /// a thread id seen again finds the lists left by its earlier work.
        /// </summary>
        static Dictionary<string, ContextData> _contextData = new Dictionary<string, ContextData>();

        /// <summary>
        /// Builds a new list on every read, in the order input, internal, system variables,
        /// skipping null lists; changing the result does not change the context.
        /// </summary>
        public List<VBVariable> AllVariable
        {
            get
            {
                List<VBVariable> allvar = new List<VBVariable>();
                if (this.InputParamList != null)
                {
                    allvar.AddRange(InputParamList);
                }
                if (this.InternalParamList != null)
                {
                    allvar.AddRange(InternalParamList);
                }
                if (this.SystemVariable != null)
                {
                    allvar.AddRange(this.SystemVariable);
                }
                return allvar;
            }
        }

        static CompileContext _context = null;

        /// <summary>
        /// Creates the single instance on first call under the same lock that guards _contextData.
        /// </summary>
        public static CompileContext Instance()
        {
            lock (_contextData)
            {
                if (_context == null)
                {
                    _context = new CompileContext();
                }
            }

            return _context;
        }

        /// <summary>
        /// Reads and writes go to the calling thread's bucket, so a value set on one thread is not
        /// seen from another.
        /// </summary>
        public List<VBVariable> InputParamList
        {
            get
            {
                ContextData conData = FindContext();
                return conData.InputParamList;
            }
            set
            {
                ContextData conData = FindContext();
                conData.InputParamList = value;
            }
        }

        public List<VBVariable> InternalParamList
        {
            get
            {
                ContextData conData = FindContext();
                return conData.InternalParamList;
            }
            set
            {
                ContextData conData = FindContext();
                conData.InternalParamList = value;
            }
        }

        public List<VBVariable> SystemVariable
        {
            get
            {
                ContextData conData = FindContext();
                return conData.SystemVariable;
            }
            set
            {
                ContextData conData = FindContext();
                conData.SystemVariable = value;
            }
        }

        public List<EpdRangeInfoDto> RangeList
        {
            get
            {
                ContextData conData = FindContext();
                return conData.RangeList;
            }
            set
            {
                ContextData conData = FindContext();
                conData.RangeList = value;
            }
        }

        /// <summary>
        /// Read-only: the list is created on first read for the calling thread and then filled in
        /// place, e.g. by AttributeFinder.CollectDbPropertyInfo.
        /// </summary>
        public List<DbPropertyInfoGenerator> DbPropertyInfoGeneratorList
        {
            get
            {
                ContextData conData = FindContext();
                if (conData.DbPropertyInfoGeneratorList == null)
                    conData.DbPropertyInfoGeneratorList = new List<DbPropertyInfoGenerator>();
                return conData.DbPropertyInfoGeneratorList;
            }
        }

        /// <summary>
        /// A plain auto-property on the singleton, not stored per thread.
        /// </summary>
        public List<EpdDbPropertyDto> PropertyList
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the column list of the first range whose name matches, or null for an unknown
        /// range; RangeList must already be set on this thread.
        /// </summary>
        public List<EpdColumnConfigDto> GetRangeColumnConfig(string rangeName)
        {
            return RangeList.Where(pppppp => pppppp.RangeFullInfo.Name == rangeName).FirstOrDefault()?.ColumnInfoList;
        }

        /// <summary>
        /// Null when the range is unknown or has no condition.
        /// </summary>
        public string GetConditionColumnName(string rangeName)
        {
            EpdRangeInfoDto r = RangeList.Where(pppppp => pppppp.RangeFullInfo.Name == rangeName).FirstOrDefault();
            if (r != null && r.RangeCondition != null)
            {
                return r.RangeCondition.ColumnName;
            }
            return null;
        }

        /// <summary>
        /// Finds or creates the calling thread's bucket; the lock stops concurrent first calls from
        /// different threads from writing the dictionary at the same time.
        /// </summary>
        private ContextData FindContext()
        {
            lock (_contextData)
            {
                if (!_contextData.ContainsKey(Thread.CurrentThread.ManagedThreadId.ToString()))
                {
                    _contextData[Thread.CurrentThread.ManagedThreadId.ToString()] = new ContextData();
                }

                return _contextData[Thread.CurrentThread.ManagedThreadId.ToString()];
            }
        }
    }

    /// <summary>
    /// 生成数据容器 
    /// </summary>
    public class DbPropertyInfoGenerator
    {
        /// <summary>
        /// Names used in the emitted statements: item for the new object and list for the
        /// collection it is added to.
        /// </summary>
        public const string VariableName = "item";
        public const string VariableList = "list";
        public int Id { get; set; }
        public string BomMemberName { get; set; }
        public bool IsCorrespondMember { get; set; }
        public int MemberDataType { get; set; }
        public string DbColName { get; set; }
        public int MemberDbType { get; set; }

        /// <summary>
        /// Appends eight statements to stmts: create item as a new DBPropertyInfo, assign its six
        /// fields in turn, then add item to list. Numbers are turned into text by concatenation
        /// with an empty string and decorated with their PropDataType; e.g. Id 12 becomes the text
        /// 12 decorated as a Number.
        /// </summary>
        public void GenStmts(VBCompoundStatement stmts)
        {
            VBVariable tVar = new VBVariable();
            tVar.Name = VariableName;
            tVar.Type = new ClassType("DBPropertyInfo");
            string strStatement = VBCodeGenMisc.Assigment(tVar.Name, ((ClassType)tVar.Type).NewInstance());
            stmts.AddStatement(new VBStatementConst(strStatement));

            strStatement = VBCodeGenMisc.Assigment(tVar.GetProperty("Id"), ValueDecorator.Instance().DecorateBomValue(this.Id + "", PropDataType.Number));
            stmts.AddStatement(new VBStatementConst(strStatement));

            strStatement = VBCodeGenMisc.Assigment(tVar.GetProperty("BomMemberName"), ValueDecorator.Instance().DecorateBomValue(this.BomMemberName, PropDataType.String));
            stmts.AddStatement(new VBStatementConst(strStatement));

            strStatement = VBCodeGenMisc.Assigment(tVar.GetProperty("MemberDataType"), ValueDecorator.Instance().DecorateBomValue(this.MemberDataType + "", PropDataType.Number));
            stmts.AddStatement(new VBStatementConst(strStatement));

            // Concatenating a bool gives True or False, which DecorateBomValue receives as a
            // Boolean value.
            strStatement = VBCodeGenMisc.Assigment(tVar.GetProperty("IsCorrespondMember"), ValueDecorator.Instance().DecorateBomValue(this.IsCorrespondMember + "" , PropDataType.Boolean));
            stmts.AddStatement(new VBStatementConst(strStatement));

            strStatement = VBCodeGenMisc.Assigment(tVar.GetProperty("DbColName"), ValueDecorator.Instance().DecorateBomValue(this.DbColName, PropDataType.String));
            stmts.AddStatement(new VBStatementConst(strStatement));

            strStatement = VBCodeGenMisc.Assigment(tVar.GetProperty("MemberDbType"), ValueDecorator.Instance().DecorateBomValue(this.MemberDbType + "", PropDataType.Number));
            stmts.AddStatement(new VBStatementConst(strStatement));

            VBVariable listV = new VBVariable();
            listV.Name = VariableList;
            strStatement = listV.CallFunction("Add", tVar.Name);
            stmts.AddStatement(new VBStatementConst(strStatement));
        }
    }
}
