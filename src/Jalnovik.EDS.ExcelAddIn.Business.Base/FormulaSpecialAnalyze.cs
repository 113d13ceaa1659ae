/*
 * Rewrites formula text so that the second argument of calls to seven list and 3D functions starts
 * with a lambda-style header token. Parse tokenizes the text and uses ReverseFindToken to walk
 * back to each such function name. It finds where that call's second argument begins by counting
 * brackets and commas, then inserts a marker token whose parameter names depend on the function.
 * Working from the end means each insertion shifts only tokens already handled. The tokens are
 * then joined back into text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class FormulaSpecialAnalyze
    {
        private const string FunctionPrefix = "ExpressionSubFunc";

        private int _subFuncIndex = 1;

        private string _functionName;

        /// <summary>
        /// Token list of the expression being parsed; Parse replaces it on each call, and the
        /// helper methods read it.
        /// </summary>
        private List<KeyValuePair<TokenType, string>> TokenList { get; set; }

        public VBClass ClassObject { get; set; }
        public DataType VariableType { get; set; }
        public DataType ReturnType { get; set; }

        public string Parse(string exp)
        {
            if (string.IsNullOrEmpty(exp))
            {
                return exp;
            }
            // The name check is case-insensitive, and text containing none of the seven names is
            // returned untouched without tokenizing.
            if (exp.ToUpper().IndexOf("CALCULATE3D") < 0 && exp.ToUpper().IndexOf("COMPARE3D") < 0 &&
                exp.ToUpper().IndexOf("LISTFIND") < 0 && exp.ToUpper().IndexOf("LISTCOUNT") < 0 &&
                exp.ToUpper().IndexOf("LISTFINDCOLUMNS") < 0 && exp.ToUpper().IndexOf("LISTFINDROWS") < 0 &&
                exp.ToUpper().IndexOf("LISTFINDSINGLEVALUE") < 0)
            {
                return exp;
            }

            var analyzer = new ExpressionTokenizer();
            TokenList = analyzer.Parser(exp);

            int reverseTokenPosition = TokenList.Count - 1;
            int pos;
            int leftBracketCount, isHandlePara;

            var expParamTokenPos = new List<int>();

            while ((reverseTokenPosition = ReverseFindToken(reverseTokenPosition)) >= 0)
            {
                expParamTokenPos.Clear();
                leftBracketCount = 0;
                isHandlePara = 0;
                // Scanning starts two tokens past the name, skipping the token right after it,
                // with depth 0 standing for the call's own argument list.
                for (pos = reverseTokenPosition + 2; pos < TokenList.Count; pos++)
                {

                    // Positions are collected only after the first depth-0 comma, so the comma
                    // itself is not included.
                    if (isHandlePara == 1)
                    {
                        expParamTokenPos.Add(pos);
                    }


                    switch (TokenList[pos].Key)
                    {
                        case TokenType.Rp:
                            leftBracketCount--;
                            // The closing bracket that drops depth below 0 ends the argument and
                            // is removed from the collected positions. For LISTFIND(A,B>1), the
                            // tokens LISTFIND ( A , B > 1 ) collect the positions of B, > and 1,
                            // so pos becomes the index of B.
                            if (leftBracketCount < 0 && isHandlePara == 1)
                            {
                                expParamTokenPos.RemoveAt(expParamTokenPos.Count - 1);
                                isHandlePara = 0;
                            }
                            break;
                        case TokenType.Lp:
                            leftBracketCount++;
                            break;
                        case TokenType.Comma:
                            if (leftBracketCount == 0 && isHandlePara == 0)
                            {
                                isHandlePara = 1;
                            }
                            break;
                    }
                }
                if (expParamTokenPos.Count > 0)
                {
                    pos = expParamTokenPos[0];
                    var tokenPara = false;
                    KeyValuePair<TokenType, string> kvFunc = new KeyValuePair<TokenType, string>( TokenType.Other,"");
                    // Searches backward for the function that owns this argument. Each marker met
                    // on the way means the next lambda name found belongs to that inner call, so
                    // that name is skipped.
                    for (int i = pos - 1; i >= 0; i--)
                    {
                        if (TokenList[i].Key == TokenType.Other && (TokenList[i].Value == "Function(PARA,INDEX)" || TokenList[i].Value == "Function(ITEM,INDEX)"))
                        {
                            tokenPara = true;
                            continue;
                        }
                        if (TokenList[i].Key == TokenType.Identifier && IsLambdaFunction(TokenList[i].Value.ToUpper()))
                        {
                            if (tokenPara)
                            {
                                tokenPara = false;
                                continue;
                            }
                            else
                            {
                                kvFunc = TokenList[i];
                                break;
                            }
                        }
                    }
                    // The marker's parameters follow the owning function: CALCULATE3D and
                    // COMPARE3D get PARA,INDEX; LISTFIND, LISTCOUNT and LISTFINDSINGLEVALUE get
                    // ITEM,INDEX; LISTFINDCOLUMNS and LISTFINDROWS get ITEM,INDEX,COLUMN.
                    // PARA,INDEX is used when no owner is found. In the trace above, B>1 becomes
                    // Function(ITEM,INDEX) B>1.
                    if (kvFunc.Key == TokenType.Identifier)
                    {
                        if (kvFunc.Value.ToUpper() == "CALCULATE3D" || kvFunc.Value.ToUpper() == "COMPARE3D")
                        {
                            TokenList.Insert(pos, new KeyValuePair<TokenType, string>(TokenType.Other, "Function(PARA,INDEX)"));
                        }
                        else if (kvFunc.Value.ToUpper() == "LISTFIND" || kvFunc.Value.ToUpper() == "LISTCOUNT" || kvFunc.Value.ToUpper() == "LISTFINDSINGLEVALUE")
                        {
                            TokenList.Insert(pos, new KeyValuePair<TokenType, string>(TokenType.Other, "Function(ITEM,INDEX)"));
                        }
                        else if (kvFunc.Value.ToUpper() == "LISTFINDCOLUMNS" || kvFunc.Value.ToUpper() == "LISTFINDROWS")
                        {
                            TokenList.Insert(pos, new KeyValuePair<TokenType, string>(TokenType.Other, "Function(ITEM,INDEX,COLUMN)"));
                        }
                        else
                        {
                            TokenList.Insert(pos, new KeyValuePair<TokenType, string>(TokenType.Other, "Function(PARA,INDEX)"));
                        }
                    }
                    else
                    {
                        TokenList.Insert(pos, new KeyValuePair<TokenType, string>(TokenType.Other, "Function(PARA,INDEX)"));
                    }
                }

                // The next search starts just before the current name; inserted tokens lie after
                // it, so earlier indices stay valid.
                reverseTokenPosition--;
            }

            return analyzer.ConnectToken(TokenList);
        }

        /// <summary>
        /// 从列表List中的pos向逆向查找标签。
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        private int ReverseFindToken(int pos)
        {
            // A start of 0 or less returns -1 at once, which ends Parse's loop.
            if (pos <= 0)
            {
                return -1;
            }
            for (int i = pos; i >= 0; i--)
            {
                if (TokenList[i].Value != null)
                {
                    if (IsLambdaFunction(TokenList[i].Value.ToUpper()))
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        private bool IsLambdaFunction(string funcName)
        {
            // Expects the name already upper-cased, and only exact matches of the seven names
            // count.
            if (funcName == "CALCULATE3D" || funcName == "COMPARE3D" || funcName == "LISTFIND" || funcName == "LISTCOUNT" ||
                funcName == "LISTFINDCOLUMNS" || funcName == "LISTFINDROWS" || funcName == "LISTFINDSINGLEVALUE")
            {
                return true;
            }

            return false;
        }

        private void DealExpressionToken(List<int> expParamTokenPos)
        {
            if (expParamTokenPos.Count <= 0)
            {
                return;
            }

            // 表达式参数
            string param = string.Empty;
            foreach (var index in expParamTokenPos)
            {
                string valueStr = TokenList[index].Value;

                // Other tokens are padded with a space on each side before being appended.
                if (TokenList[index].Key == TokenType.Other)
                {
                    valueStr = string.Format(" {0} ", valueStr);
                }

                param += valueStr;
            }

            // Each call takes the next name for this instance: ExpressionSubFunc1, then
            // ExpressionSubFunc2, and so on.
            _functionName = FunctionPrefix + (_subFuncIndex++);
            // 创建函数
            var func = new VBFunction(_functionName);
            func.ReturnType = ReturnType;
            // The generated function takes one parameter named para of VariableType and returns
            // the joined text as ReturnType. It is added to ClassObject, which must be set first.
            func.ParamList = new List<VBFunctionParam>
                                 {
                                     new VBFunctionParam(new VBVariable( "para",VariableType) )
                                 };

            func.Body.AddStatement(new VBReturnStatement(param));

            ClassObject.AddFucntion(func);
        }
    }
}
