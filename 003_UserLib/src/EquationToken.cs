/*
 * Records a token's text and source position and, for the single-character operators, the
 * precedence that EquationParser compares. ^ is 2, * and / are 1, + and - are 0, and everything
 * else, including parentheses, numbers and names, is -1.
 */
using System;

namespace UserLib
{
    public class EquationToken
    {
        string operators = "*/+-^";
        public EquationToken(int line, int column, string contents)
        {
            Line = line;

            Column = column;

            Contents = contents;

            OperatorPrecedence = -1;
            if (operators.Contains(contents))
            {
                if (contents == "^")
                {
                    OperatorPrecedence = 2;
                }
                else if (contents == "*" || contents == "/")
                {
                    OperatorPrecedence = 1;
                }
                else
                {
                    OperatorPrecedence = 0;
                }
            }
        }

        public int Line { get; }

        public int Column { get; }

        public string Contents { get; }

        public int OperatorPrecedence { get; }
            
    }
}
