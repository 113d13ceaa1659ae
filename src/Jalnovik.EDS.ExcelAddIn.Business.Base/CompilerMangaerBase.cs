/*
 * Runs one compile-and-save pass over the editor's data. SaveData copies the file type and
 * document type from the editor data, then calls DealCurrentFileType. That method has the subclass
 * read its data, set the range size and produce source text, and lets a BeforCompileCode handler
 * replace that text. It then compiles the text into DLL bytes and packs them, with the editor's
 * drawing number, PC number and branch name, into the record that SaveToDB sends to the platform
 * service. Subclasses supply ReadData, GetExpand and CompileCode and share their state through the
 * protected fields.
 */
using System;
using System.Collections.Generic;
using Jalnovik.EDS.ExcelAddIn.Commons.Data;
using Jalnovik.EDS.ExcelAddIn.Commons.DTO;
using Jalnovik.EDS.ExcelAddIn.Commons.ViewException;
using Jalnovik.EDS.ExcelAddIn.EDSSystem.File.Data;
using Jalnovik.EGI.PlatformService.Contract;
using Velririx.EDS.EPD.File;
using Velririx.EDS.Services.PlatformClient;
using Velririx.EDS.Common;
using Velririx.EDS.EPD.File.Data;
using Jalnovik.EDS.ExcelAddIn.AddIn;
using Jalnovik.EDS.ExcelAddIn.Core.Const;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 文件编译类基类
    /// </summary>
    public abstract class CompilerMangaerBase
    {
        #region 字段

        /// <summary>
        /// 生成 dll 的 内部异常
        /// </summary>
        protected List<ErrorInformation> _genDllError;

        /// <summary>
        /// 编译生成的Class
        /// </summary>
        protected string _VBCode;

        /// <summary>
        ///生成的 Dll 文件字节流.
        /// </summary>
        protected byte[] _dllContent;


        /// <summary>
        /// 向数据库写的数据.
        /// </summary>
        private EpdDllFileInfo _dbData = null;

        #endregion 字段

        #region 事件

        /// <summary>
        /// 预处理编译代码的扩展事件
        /// 用于在针对各种模块的定制时，不修改编译器的代码来实现没有覆盖到的功能定制
        /// </summary>
        public event Func<string, string> BeforCompileCode;

        /// <summary>
        /// 触发预处理编译代码的事件
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private string OnBeforCompileCode(string arg)
        {
            // Copying the delegate to a local means the null check and the call use the same
            // handler list, even if a subscriber detaches between them.
            var handler = BeforCompileCode;
            // With no subscriber this returns null, which the caller treats as keeping the
            // generated code; with several subscribers only the last handler's return value comes
            // back.
            return handler == null ? null : handler(arg);
        }

        #endregion 事件

        #region 属性

        /// <summary>
        ///向数据库写的内容.
        /// </summary>
        public EpdDllFileInfo DbData
        {
            get
            {
                return _dbData;
            }

            set
            {
                this._dbData = value;
            }
        }

        /// <summary>
        /// 获取当前参数集合.
        /// </summary>
        protected EditorInterface CompileData { get; set; }

        /// <summary>
        /// 文件类型
        /// </summary>
        public string CurrentDocumentType { get; set; }

        /// <summary>
        /// 文件类型
        /// </summary>
        public Jalnovik.EDS.ExcelAddIn.Core.Const.FileTypeFlag CurrentFileType { get; set; }

        /// <summary>
        /// 是否分块处理
        /// </summary>
        public bool IsBlock { get; set; }

        /// <summary>
        /// 循环 Range 边长
        /// </summary>
        protected int Expand { get; set; }

        #endregion 属性

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="compileData"></param>
        public CompilerMangaerBase(EditorInterface compileData)
        {
            // This editor data is the source for the file type, document type, branch, drawing
            // number and PC number read later in SaveData and DealCurrentFileType.
            CompileData = compileData;
        }

        /// <summary>
        /// 保存到数据库
        /// </summary>
        public void SaveToDB()
        {
            // Sends whatever DbData holds at this moment, so DealCurrentFileType has to have
            // filled it first.
            DBServiceClient.Instance.EGIPlatformService.SaveDllInfo(DbData);                        
        }

        /// <summary>
        /// 保存操作
        /// </summary>
        public virtual void SaveData()
        {
            FrmSavingLoad.GetInstance().StopProgress(2);
            FrmSavingLoad.GetInstance().StartProgress(3);
            // The editor's numeric file type becomes the enum here, and the same value is stored
            // as the record's DllType integer.
            CurrentFileType = (Jalnovik.EDS.ExcelAddIn.Core.Const.FileTypeFlag)CompileData.FileType;
            CurrentDocumentType = CompileData.DocumentType;
            DealCurrentFileType();

            // Runs only after DealCurrentFileType returns normally, so a compile error thrown
            // there means nothing is saved.
            SaveToDB();
            FrmSavingLoad.GetInstance().StopProgress(3);
        }


        /// <summary>
        /// Read data.
        /// </summary>
        public void DealCurrentFileType()
        {
            // The three abstract steps run in this fixed order, so data read in ReadData is in
            // place when GetExpand and CompileCode run.
            ReadData(); //读取数据
            GetExpand();
            
            _VBCode = CompileCode(); //生成代码
            // The branch name is stored on the saved record as ChildCop.
            string rChildCop = CompileData.BranchName;
            // 执行扩展接口
            var result = OnBeforCompileCode(_VBCode);
            // A null or empty handler result leaves the generated code as it is; any other text
            // fully replaces it and is both compiled and stored as ProgramCode.
            if (!string.IsNullOrEmpty(result))
            {
                _VBCode = result;
            }

            //生成Dll
            if (!CompileCodeToDll())
            {
                // The error list was filled by CompileCodeToDll, and DbData keeps its previous
                // value because the new record is never built.
                throw new InputErrorsException(Jalnovik.EDS.ExcelAddIn.AddIn.InformationType.CompilationError, _genDllError);
            }

            //保存
            DbData = new EpdDllFileInfo()
            {
                ChildCop = rChildCop,
                DllFile = _dllContent,
                EffectStart = DateTime.Now,
                EffectEnd = DateTime.Now,
                DrawingNumber = CompileData.DrawingNo,
                PCNo = CompileData.PCNo,
                DllType = (Int32)CurrentFileType,
                ArchiveTime = new DateTime(1000, 1, 1),
                FileFlag = CompileData.IsChildPartNo == null ? 0 : (int)CompileData.IsChildPartNo,
                ProgramCode = _VBCode,
                DocumentType = CurrentDocumentType
            };
        }

        /// <summary>
        /// 生成代码
        /// </summary>
        /// <returns></returns>
        protected abstract string CompileCode();

        /// <summary>
        /// 读取数据
        /// </summary>
        protected abstract void ReadData();

        /// <summary>
        /// 获取 循环 Range 边长
        /// </summary>
        protected abstract void GetExpand();

        /// <summary>
        /// Compile code. 
        /// </summary>
        /// <returns></returns>
        protected bool CompileCodeToDll()
        {
            // The compiler tool works from the application's base directory.
            var compilationToolDll = new CompileTool()
            {
                CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            // The out parameters write straight into _genDllError and _dllContent, and the
            // returned bool reports whether compilation succeeded.
            return compilationToolDll.ComplierAndGetDll(_VBCode, out _genDllError, out _dllContent);
        }
    }
}
