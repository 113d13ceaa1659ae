/*
 * A statement model that renders VB source text. A const, If, ElseIf or For statement writes any
 * attached annotation on its own line first. Compound statements render their children one per
 * line and skip nulls, and If, ElseIf, Else and For wrap that body with their keywords. An If
 * renders its ElseIf and Else parts and the single End If.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public abstract class VBStatement : CodeGenUnit
    {
        public VBStatementAnnotation Annotation { get; set; }

        /// <summary>
        /// Returns the generated code, so a statement can be used directly wherever text is
        /// expected.
        /// </summary>
        public override string ToString()
        {
            return GenCode();
        }
    }

    /// <summary>
    /// 紧凑的单行表达式语句，如break
    /// </summary>
    public class VBStatementConst : VBStatement
    {
        public VBStatementConst()
        {
        }

        public VBStatementConst(string stmt) : this()
        {
            this.ConstStmt = stmt;
        }

        public string ConstStmt { get; set; }

        public override string GenCode()
        {
            
            StringBuilder sb = new StringBuilder();
            if (Annotation!=null)
            {
                // The annotation text is followed by CRLF, so the statement starts on the next
                // line.
                sb.AppendFormat("{0}\r\n", Annotation.GenCode());
            }
            sb.Append(ConstStmt);
            return sb.ToString();
        }
    }

    public class VBReturnStatement : VBStatementConst
    {
        /// <summary>
        /// An empty retText gives "Return ", which the NA early exits use.
        /// </summary>
        public VBReturnStatement(string retText)
            : base("Return " + retText)
        {

        }
    }

    /// <summary>
    /// 复合语句： if else,for loop等
    /// </summary>
    public class VBCompoundStatement : VBStatement
    {
        public VBCompoundStatement()
        {
            this.Statements=new List<VBStatement>();
        }

        public List<VBStatement> Statements { get; set; }

        public void AddStatement(VBStatement stmt)
        {
            Statements.Add(stmt);
        }

        /// <summary>
        /// Each child is followed by a line break, and null children are skipped.
        /// </summary>
        public override string GenCode()
        {
            return Helper<VBStatement>.GenCode(Statements);
        }
    }

    public class VBIf : VBCompoundStatement
    {
        public VBIf():base()
        {
            ElseIfList=new List<VBElseIf>();
        }

        public VBLogicFactor LogicExpression { get; set; }

        public List<VBElseIf> ElseIfList { get; set; }

        public VBElse Else { get; set; }

        /// <summary>
        /// For logic "x = 1" with one body line "y = 2" and no ElseIf or Else, this renders "If (x
        /// = 1) Then", "y = 2" and "End If" on three lines. LogicExpression must be set.
        /// </summary>
        public override string GenCode()
        {
            var logic = LogicExpression.GenCode();
            StringBuilder sb=new StringBuilder();
            if (Annotation != null)
            {
                sb.AppendFormat("{0}\r\n", Annotation.GenCode());
            }
            sb.AppendFormat("If ({0}) Then\r\n", logic);
            sb.Append(base.GenCode());
            sb.Append(Helper<VBElseIf>.GenCode(ElseIfList));
            if (Else!=null)
            {
                sb.Append(Else.GenCode());
            }
            sb.AppendLine("End If");

            return sb.ToString();
        }

        public void AddElseIf(VBElseIf elseif)
        {
            ElseIfList.Add(elseif);
        }
    }

    public class VBElseIf : VBCompoundStatement
    {
        public VBLogicFactor LogicExpression { get; set; }

        /// <summary>
        /// Renders only its header and body; the enclosing VBIf closes the block with End If.
        /// </summary>
        public override string GenCode()
        {
            string logic = LogicExpression.GenCode();
            StringBuilder sb = new StringBuilder();
            
            if (Annotation != null)
            {
                sb.AppendFormat("{0}\r\n", Annotation.GenCode());
            }
            sb.AppendFormat("ElseIf ({0}) Then\r\n", logic);
            sb.Append(base.GenCode());
            return sb.ToString();
        }
    }

    public class VBElse : VBCompoundStatement
    {
        /// <summary>
        /// Renders "Else" and its body; an Else writes no annotation.
        /// </summary>
        public override string GenCode()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Else");
            sb.Append(base.GenCode());
            return sb.ToString();
        }
    }

    public  class VBFor:VBCompoundStatement
    {
        public VBFor()
        {
        }

        /// <summary>
        /// Returns a loop over an Integer "i" that starts at "0". LoopEndValue is left null and
        /// must be set before GenCode, and callers may replace LoopFactor, as Get3dLoopFunc does.
        /// </summary>
        public static VBFor GetFor_i_0()
        {
            VBFor ret = new VBFor();
            ret.LoopFactor = new VBVariable();
            ret.LoopFactor.Type = new IntegerDataType();
            ret.LoopFactor.Name = "i";
            ret.LoopStartValue = "0";
            return ret;
        }

        public VBVariable LoopFactor  { get; set; }

        public string LoopStartValue { get; set; }

        public string LoopEndValue { get; set; }

        public override string GenCode()
        {
           StringBuilder sb=new StringBuilder();
            if (Annotation != null)
            {
                sb.AppendFormat("{0}\r\n", Annotation.GenCode());
            }
            // With the factor "index", start "0" and end "n-1", this gives "For index=0 To n-1",
            // and the loop closes with a bare "Next".
            sb.AppendFormat("For {0}={1} To {2}", LoopFactor.Name,LoopStartValue,LoopEndValue);
            sb.AppendLine();
            sb.Append(base.GenCode());
            sb.AppendLine("Next");
            return sb.ToString();
        }
    }
}
