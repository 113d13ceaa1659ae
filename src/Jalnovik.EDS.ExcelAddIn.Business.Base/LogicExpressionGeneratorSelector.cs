/*
 * Maps the parser's compute type to a generator. ComputeAllPass and ComputeOneFalse get the plain
 * OR of the items. ComputeAllFalse, ComputeOneTrue and any other value get the negated form from
 * NotNormalGenerator.
 */
namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class LogicExpressionGeneratorSelector
    {

        public static LogicExpressionGenerator Select(Parser parser)
        {
            LogicExpressionGenerator generator;
            switch (parser.ComputeType)
            {
                case Core.Utils.CommaExpressItemComputeType.ComputeAllPass:
                case Core.Utils.CommaExpressItemComputeType.ComputeOneFalse:
                    generator = new NormalGenerator();
                    break;

                case Core.Utils.CommaExpressItemComputeType.ComputeAllFalse:
                case Core.Utils.CommaExpressItemComputeType.ComputeOneTrue:
                default:
                    generator = new NotNormalGenerator();
                    break;
            }
            return generator;
        }

    }
}
