/*
 * Annotation statements are VB comment lines: the text is prefixed with "'<Annotation>: " and any
 * extra messages are appended with no separator. Clone uses the private constructor, so the prefix
 * is copied once rather than added again.
 */
namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class VBStatementAnnotation : VBStatementConst
    {
        public const string AnnotationPrefix = "'<Annotation>: ";
        public VBStatementAnnotation(string annotation) : base(AnnotationPrefix + annotation)
        {
        }

        public VBStatementAnnotation(string annotation,params string[] otherMessages):this(annotation)
        {
            foreach (var str in otherMessages)
            {
                this.ConstStmt += str;
            }
        }

        private VBStatementAnnotation()
        {}

        public VBStatementAnnotation Clone()
        {
            return new VBStatementAnnotation()
                       {
                           ConstStmt = this.ConstStmt,
                           Annotation = Annotation
                       };
        }
    }

    
}
