/*
 * Compiles one part-information entity into a generated Select function and a call to it inside
 * the owner function. Compile wires a CompileForBomTable to a new VBBomItem, an
 * XResultCompileResult that shares that item, and a TableOfPartInfoComputeResultParser, and names
 * the function from the range and the entity's row range. After running it, Compile annotates the
 * created function with the entity's information. Null data is stored and then ignored.
 */
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EDS.ExcelAddIn.Commons.Data;
using Jalnovik.EDS.ExcelAddIn.Commons;
namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 子件代码生成
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class PartInformationEntityCodeGen<T>
    {
        /// <summary>
        /// 是否不接收返回值.
        /// </summary>
        public bool NoRet;
        /// <summary>
        /// ExcelRange
        /// </summary>
        protected string ExcelRangeName;

        /// <summary>
        /// 本次生成的所有变量列表
        /// </summary>
        protected System.Collections.Generic.List<VBVariable> VariableList;
        /// <summary>
        /// 子件代码生成
        /// </summary>
        public PartInformationEntityCodeGen(VBClass classObj, VBFunction fun, string rangeName, System.Collections.Generic.List<VBVariable> varList)
        {
            ClassObject = classObj;
            OwnerFunction = fun;
            ExcelRangeName = rangeName;
            VariableList = varList;
        }

        /// <summary>
        /// 类对象
        /// </summary>
        protected VBClass ClassObject
        {
            get;
            set;
        }

        /// <summary>
        /// 函数对象
        /// </summary>
        protected VBFunction OwnerFunction
        {
            get;
            set;
        }

        /// <summary>
        /// 数据实体对象
        /// </summary>
        protected T Data
        {
            get;
            set;
        }

        /// <summary>
        /// 编译对象
        /// </summary>
        /// <param name="data">数据实体对象</param>
        public void Compile(T data)
        {
            // Data is assigned before the null check, so it is cleared when null is passed.
            Data = data;
            if (data == null)
            {
                return;
            }
            VBBomItem item = new VBBomItem();
            // The entity must derive from EntityBase, because its RowRange is read to build the
            // function name.
            EntityBase entity = data as EntityBase;
            // The function name is Select, the range name, "r", X, "to" and Y; for example range
            // Parts with rows 4 to 9 gives SelectPartsr4to9.
            CompileForBomTable<T> table = new CompileForBomTable<T>(ExcelRangeName)
            {
                BomVariable = item,
                VariableList = VariableList,
                FunctionName = string.Format("Select{0}r{1}to{2}", this.ExcelRangeName, entity.RowRange.X, entity.RowRange.Y),
            };
            XResultCompileResult<T> result = new XResultCompileResult<T>(ExcelRangeName);
            // The same VBBomItem is given to the table compiler and to the result compiler, so
            // both generate code against one BOM variable.
            result.VBBomVariable = item;
            table.ResultCompiler = result;
            table.OwnerClass = this.ClassObject;
            table.OwnerFunction = this.OwnerFunction;
            TableOfPartInfoComputeResultParser parser = new TableOfPartInfoComputeResultParser()
            {
                RangeName = ExcelRangeName
            };
            table.ReturnValueParser = parser;
            table.NoRet = this.NoRet;
            table.Compile(Data);
            //加注释信息
            if (table.ResultCompiler != null && table.ResultCompiler.CreatedFunction != null)
            {
                // The annotation is set after Compile because CreatedFunction exists only once the
                // result compiler has run.
                table.ResultCompiler.CreatedFunction.Annotation = new VBStatementAnnotation(new GenAnnotationInfoForEntity(ExcelRangeName, data as EntityBase).GenAnnotation());
            }
        }
    }
}
