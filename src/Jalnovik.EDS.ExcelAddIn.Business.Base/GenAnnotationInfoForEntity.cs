/*
 * Builds annotation text that ties generated code to a source range, in the form "RangeName : N,
 * RowRange: X=a Y=b". CompileTool's regex reads that form back. An optional SpecialExplain is
 * appended after a comma with a label.
 */
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class GenAnnotationInfoForEntity
    {

        public string RangeName { get; set; }
        public EntityBase Entity { get; set; }
        public string SpecialExplain { get; set; }
        public GenAnnotationInfoForEntity(string rangeName, EntityBase entity)
        {
            RangeName = rangeName;
            if (entity != null)
            {
                Entity = entity;
            }

        }

        public string GenAnnotation()
        {
            string annotationText = string.Empty;
            if (Entity != null)
            {
                annotationText = string.Format("RangeName : {0}, RowRange: X={1} Y={2}", RangeName, Entity.RowRange.X, Entity.RowRange.Y);
            }
            if (!string.IsNullOrEmpty(SpecialExplain))
            {
                // With no Entity, the result starts with ", " followed by only the explain part.
                annotationText += string.Format(", 提示信息: {0}", SpecialExplain);
            }
            return annotationText;
        }
        /// <summary>
        /// Passing the braces as format arguments avoids escaping them. "CheckInputParaRange" gives
        /// " {Function:CheckInputParaRange}".
        /// </summary>
        public static string GenVBFunctionAnnotation(string funName)
        {
            return string.Format(" {1}Function:{0}{2}", funName, '{', '}');
        }

    }
}
