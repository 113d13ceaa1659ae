/*
 * Splits an expression string into typed tokens and pulls out the names it treats as parameters.
 * Parser walks the string once and dispatches on each character to Number, Identifier or Text;
 * each of these consumes a run and returns the index after it. Every token goes through AddToList
 * into _resList, which is rebuilt on each parse. GetParameters parses the stored Expression, drops
 * identifiers followed by '(' or '.', and filters out boolean-like keywords and duplicates.
 * ConnectToken joins token values back into text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalnovik.EDS.ExcelAddIn.Core.Utils;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class ExpressionTokenizer
    {
        private List<KeyValuePair<TokenType, string>> _resList;

        /// <summary>
        /// Names are compared here after upper-casing, so 'true' or 'IsTop' are not reported as
        /// parameters.
        /// </summary>
        private string[] _ignoreVariables = new string[] { "TRUE", "FALSE", "NA", "NOTHING", "YES", "NO" ,"ISTOP" , "ISMIDDLE" , "ISBOTTOM"};

        public ExpressionTokenizer(string exp)
        {
            this.Expression = exp;
        }

        public ExpressionTokenizer()
        {

        }

        /// <summary>
        /// 表达式
        /// </summary>
        public string Expression { get; private set; }

        /// <summary>
        /// 获取表达式中的参数
        /// </summary>
        /// <returns></returns>
        public IList<string> GetParameters()
        {
            this.Parser();

            //获得所有标识符
            var resList = _resList.Where(o => o.Key == TokenType.Identifier).ToList();

            //如果后一位是'.'或'(',则是函数
            foreach (var index in Enumerable.Range(0, _resList.Count).Where(i => _resList[i].Key == TokenType.Identifier).ToList())
            {
                // An identifier directly before '(' is a call, and one directly before '.' is a
                // qualifier, so in 'Obj.Prop' only 'Prop' survives. Remove deletes only the first
                // equal token pair. In 'Sum(x)+Sum', one 'Sum' is dropped and the plain 'Sum' is
                // still reported.
                if (index != (_resList.Count - 1) && (_resList[index + 1].Key == TokenType.Lp || _resList[index + 1].Key == TokenType.Dot))
                {
                    resList.Remove(_resList[index]);
                }
            }

            // Trims each name, which may carry trailing spaces picked up by Identifier, and then
            // removes duplicates.
            return resList.Where(p => !_ignoreVariables.Contains(p.Value.ToUpper())).Select(o => o.Value.Trim()).Distinct().ToList();
        }

        /// <summary>
        /// Replaces Expression and returns the freshly built token list. A new list object is
        /// created on each parse, so a list returned earlier is not changed by later calls.
        /// </summary>
        public List<KeyValuePair<TokenType, string>> Parser(string exp)
        {
            this.Expression = exp;
            this.Parser();
            return this._resList;
        }

        private void Parser()
        {
            _resList = new List<KeyValuePair<TokenType, string>>();
            var i = 0;
            while (i < Expression.Length)
            {
                var ch = Expression[i];
                // Operators become Other tokens. Characters matched by no branch, such as '[' or
                // '@', are skipped without a token. Tabs and spaces both become a single ' ' Space
                // token.
                switch (ch)
                {
                    case '+':
                    case '-':
                    case '*':
                    case '/':
                    case '<':
                    case '=':
                    case '>':
                    case '&':
                    case '|':
                        AddToList(TokenType.Other, ch.ToString());
                        i++;
                        break;
                    default:
                        // A leading digit starts Number, so '3D' becomes one identifier rather
                        // than a number followed by a name.
                        if (char.IsDigit(ch))
                            i = Number(i);
                        else if (IsAtoZ(ch))
                            i = Identifier(i);
                        else if (ch == '\"')
                            i = Text(i);
                        else if (ch == ',')
                        {
                            AddToList(TokenType.Comma, ch.ToString());
                            i++;
                        }
                        else if (ch == ')')
                        {
                            AddToList(TokenType.Rp, ch.ToString());
                            i++;
                        }
                        else if (ch == '(')
                        {
                            AddToList(TokenType.Lp, ch.ToString());
                            i++;
                        }
                        else if (ch == '\t' || ch == ' ')
                        {
                            AddToList(TokenType.Space, " ");
                            i++;
                        }
                        else if (ch == '.')
                        {
                            AddToList(TokenType.Dot, ch.ToString());
                            i++;
                        }
                        else
                            i++;

                        break;
                }
            }
        }

        private bool IsAtoZ(char ch)
        {
            // Underscore counts as a letter, so a name such as _x starts an identifier.
            return (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') || ch == '_';
        }

        private int Identifier(int pos)
        {
            var old = pos;
            while (pos < Expression.Length)
            {
                // Spaces are accepted inside the run, so 'Total Weight' becomes one identifier.
                // For 'a + b', the first identifier is 'a ' with a trailing space.
                if (char.IsDigit(Expression[pos]) || IsAtoZ(Expression[pos]) || Expression[pos] == ' ')
                    pos++;
                else
                    break;
            }
            var id = Expression.Substring(old, pos - old);
            AddToList(TokenType.Identifier, id);
            return pos;
        }

        private int Number(int pos)
        {
            var old = pos;
            bool isNum = true;
            while (pos < Expression.Length)
            {
                if (char.IsDigit(Expression[pos]) || Expression[pos] == '.')
                    pos++;
                else
                {
                    // Digits and dots continue a number. A letter marks the run as an identifier
                    // but scanning keeps going, so '1.5' is a Number and '2nd' is an Identifier.
                    if (!IsAtoZ(Expression[pos]))
                        break;
                    isNum = false;
                    pos++;
                }
            }
            var num = Expression.Substring(old, pos - old);

            if (isNum)
                AddToList(TokenType.Number, num);
            else
                AddToList(TokenType.Identifier, num);

            return pos;
        }

        private int Text(int pos)
        {
            var old = pos;
            var i = 0;
            //end是否已经存在一个"
            var end = false;
            //从pos+1开始，遇到的第一个"作为结尾
            //字符串中的""表示一个"
            for (i = pos + 1; i < Expression.Length; i++)
            {
                // A quote seen while end is false closes the string tentatively. If the next
                // character is also a quote, the pair is an escaped quote and scanning resumes.
                // For "a""b" x, the token is "a""b" and i stops at the space. An unterminated
                // string runs to the end of the expression.
                if (!end)
                {
                    if (Expression[i] == '\"')
                        end = true;
                    continue;
                }
                if (Expression[i] != '\"')
                {
                    break;
                }
                end = false;
            }
            // The token keeps its surrounding quotes and its doubled inner quotes unchanged.
            var str = Expression.Substring(old, i - old);

            AddToList(TokenType.Text, str);
            return i;
        }

        private void AddToList(TokenType t, string text)
        {
            _resList.Add(new KeyValuePair<TokenType, string>(t, text));
        }

        /// <summary>
        /// Rebuilds text from token values. Skipped characters are lost and tabs come back as
        /// spaces.
        /// </summary>
        public string ConnectToken(List<KeyValuePair<TokenType, string>> list)
        {
            var sb = new StringBuilder();
            foreach (var p in list)
            {
                sb.Append(p.Value);
            }
            return sb.ToString();
        }
    }
}
