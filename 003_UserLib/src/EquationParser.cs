/*
 * Tokenises equation text, which may span several lines, and reorders it into postfix with a
 * shunting-yard scheme so that EquationCreator can build a tree from the queue. A character-level
 * state machine recognises numbers with an optional fraction and exponent, symbols and function
 * names, parentheses, and the operators + - * / ^. Operands go straight to the output queue.
 * Operators, '(' markers and function names wait on a stack until precedence or a ')' releases
 * them. Each token carries its line and column for WorkspaceFileException messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UserLib
{
    public static class EquationParser
    {
        /// <summary>
        /// Initial expects the start of an operand or '('. ParsingNumber, ParsingNumberExponent and
        /// ParsingSymbol build up the current token. AfterToken follows a finished operand or ')'
        /// and expects an operator, a ')' or whitespace.
        /// </summary>
        private enum State { Initial, ParsingNumber, ParsingNumberExponent, ParsingSymbol, AfterToken };

        public static Queue<EquationToken> Parse(string equation, int startingLine, int startingColumn)
        {
            return ParseEquation(new List<string> { equation }, startingLine, startingColumn);
        }

        public static Queue<EquationToken> ParseEquation(List<string> equationLines, int startingLine, int startingColumn)
        {
            // Example: for "2 * (x + 1)", the operands 2, x and 1 go straight to output and '*'
            // and '(' wait on the stack. '+' is stacked above '(' and released by ')', and '*' is
            // flushed at the end, giving 2 x 1 + *.
            Stack<EquationToken> operators = new Stack<EquationToken>();
            Queue<EquationToken> output = new Queue<EquationToken>();

            // Only the first line starts at startingColumn. Each later line restarts at column 0,
            // and the line counter rises by one for each list entry.
            int column = startingColumn;
            int line = startingLine;
            // tokenContents holds the operand being built and is reset to empty when that operand
            // is emitted, which the end-of-input check relies on.
            int tokenStartColumn = 0;
            string tokenContents = "";

            State state = State.Initial;

            foreach (string equationLine in equationLines)
            {
                for (int i = 0; i < equationLine.Length; ++i)
                {
                    char ch = equationLine[i];
                    switch (state)
                    {
                        case State.Initial:
                            // A '-' here starts a number, so a negative literal such as -4 is
                            // accepted after '(' or an operator. A minus before a letter, as in
                            // -x, is reported as invalid syntax once the letter arrives.
                            if (Char.IsDigit(ch) || ch == '-')
                            {
                                tokenContents = ch.ToString();
                                state = State.ParsingNumber;
                                tokenStartColumn = column;
                            }
                            else if (Char.IsLetter(ch))
                            {
                                tokenContents = ch.ToString();
                                state = State.ParsingSymbol;
                                tokenStartColumn = column;
                            }
                            else if (ch == '(')
                            {
                                operators.Push(new EquationToken(line, column, ch.ToString()));
                            }
                            else if (!Char.IsWhiteSpace(ch))
                            {
                                throw new WorkspaceFileException(line, column, "Invalid Syntax");
                            }
                            break;

                        case State.ParsingNumber:
                            // Digits and '.' are appended without any check here, and the text is
                            // only read as a number later, by EquationCreator.
                            if (Char.IsDigit(ch))
                            {
                                tokenContents += ch.ToString();
                            }
                            else if (ch == '.')
                            {
                                tokenContents += ch.ToString();
                            }
                            else if (Char.ToLower(ch) == 'e')
                            {
                                // An 'e' or 'E' switches to the exponent state, so a sign that
                                // follows it stays part of the number and is not read as an
                                // operator.
                                tokenContents += ch.ToString();
                                state = State.ParsingNumberExponent;
                            }
                            else if (Char.IsWhiteSpace(ch))
                            {
                                // Whitespace ends the number, and whatever follows must be an
                                // operator or ')'.
                                output.Enqueue(new EquationToken(line, tokenStartColumn, tokenContents));
                                tokenContents = "";
                                state = State.AfterToken;
                            }
                            else if (IsOperator(ch))
                            {
                                // The operand is emitted before the operator is handled, so the
                                // output keeps the operands in order. The operator may first flush
                                // stacked operators of equal or higher precedence.
                                output.Enqueue(new EquationToken(line, tokenStartColumn, tokenContents));
                                var newToken = new EquationToken(line, column, ch.ToString());
                                tokenContents = "";
                                ProcessOperatorToken(output, operators, newToken);
                                state = State.Initial;
                            }
                            else if (ch == ')')
                            {
                                output.Enqueue(new EquationToken(line, tokenStartColumn, tokenContents));
                                tokenContents = "";
                                ProcessClosedParen(output, operators, line, column);
                                state = State.AfterToken;
                            }
                            else
                            {
                                throw new WorkspaceFileException(line, column, "Invalid syntax");
                            }
                            break;

                        case State.ParsingNumberExponent:
                            // A sign directly after the 'e' belongs to the exponent, as in 1e-5.
                            if (Char.IsDigit(ch) || ((ch == '-' || ch == '+') && Char.ToLower(tokenContents.Last()) == 'e'))
                            {
                                tokenContents += ch.ToString();
                            }
                            else if (Char.IsWhiteSpace(ch))
                            {
                                output.Enqueue(new EquationToken(line, tokenStartColumn, tokenContents));
                                tokenContents = "";
                                state = State.AfterToken;
                            }
                            else if (IsOperator(ch))
                            {
                                output.Enqueue(new EquationToken(line, tokenStartColumn, tokenContents));
                                tokenContents = "";
                                var newToken = new EquationToken(line, column, ch.ToString());
                                ProcessOperatorToken(output, operators, newToken);
                                state = State.Initial;
                            }
                            else if (ch == ')')
                            {
                                output.Enqueue(new EquationToken(line, tokenStartColumn, tokenContents));
                                ProcessClosedParen(output, operators, line, column);
                                tokenContents = "";
                                state = State.AfterToken;
                            }
                            else
                            {
                                throw new WorkspaceFileException(line, column, "Invalid syntax");
                            }
                            break;

                        case State.ParsingSymbol:
                            // A symbol name starts with a letter and continues with letters,
                            // digits or underscores.
                            if (Char.IsLetterOrDigit(ch) || ch == '_')
                            {
                                tokenContents += ch.ToString();
                            }
                            else if (Char.IsWhiteSpace(ch))
                            {
                                output.Enqueue(new EquationToken(line, tokenStartColumn, tokenContents));
                                tokenContents = "";
                                state = State.AfterToken;
                            }
                            else if (IsOperator(ch))
                            {
                                output.Enqueue(new EquationToken(line, tokenStartColumn, tokenContents));
                                tokenContents = "";
                                var newToken = new EquationToken(line, column, ch.ToString());
                                ProcessOperatorToken(output, operators, newToken);
                                state = State.Initial;
                            }
                            else if (ch == '(')
                            {
                                // A name directly followed by '(' is a function call. The name
                                // goes onto the operator stack beneath its '(' instead of to the
                                // output, so it is emitted after its argument; for example, exp(x)
                                // becomes x exp.
                                operators.Push(new EquationToken(line, tokenStartColumn, tokenContents));
                                operators.Push(new EquationToken(line, column, ch.ToString()));
                                state = State.Initial;
                            }
                            else if (ch == ')')
                            {
                                output.Enqueue(new EquationToken(line, tokenStartColumn, tokenContents));
                                ProcessClosedParen(output, operators, line, column);
                                state = State.AfterToken;
                                tokenContents = "";
                            }
                            else
                                throw new WorkspaceFileException(line, column, "Invalid syntax");
                            break;

                        case State.AfterToken:
                            // After an operand or ')', a second operand or a '(' is rejected
                            // unless an operator comes between them, so forms such as 2 x or
                            // (a)(b) fail.
                            if (IsOperator(ch))
                            {
                                var newToken = new EquationToken(line, column, ch.ToString());
                                ProcessOperatorToken(output, operators, newToken);
                                state = State.Initial;
                            }
                            else if (ch == ')')
                            {
                                // The state stays AfterToken so that consecutive closes such as
                                // "))" are each handled in turn.
                                ProcessClosedParen(output, operators, line, column);
                            }
                            else if (!Char.IsWhiteSpace(ch))
                            {
                                throw new WorkspaceFileException(line, column, "Invalid syntax");
                            }
                            break;
                    }
                    column += 1;
                }
                column = 0;
                line += 1;
            }
            // A token still open at the end of the last line is emitted. In any other state, a
            // non-empty tokenContents means the input ended on a function name followed only by
            // '(', as in a trailing "exp(".
            if (tokenContents != "")
            {
                if (state == State.ParsingNumber || state == State.ParsingNumberExponent || state == State.ParsingSymbol)
                {
                    // The line counter has already moved past the last line.
                    output.Enqueue(new EquationToken(line - 1, tokenStartColumn, tokenContents));
                }
                else
                {
                    throw new WorkspaceFileException(line, column, "Invalid Syntax");
                }
            }
            // The remaining operators and function names are flushed in stack order. A '(' still
            // on the stack had no matching ')' and is reported at its own position.
            while (operators.Count > 0)
            {
                var t = operators.Peek();
                if (t.Contents == "(" || t.Contents == ")")
                {
                    throw new WorkspaceFileException(t.Line, t.Column, "Unbalanced parentheses");
                }
                output.Enqueue(operators.Pop());
            }
            return output;
        }

        private static bool IsOperator(char character)
        {
            string operators = "+-*/^";
            return operators.IndexOf(character) >= 0;
        }

        /// <summary>
        /// An exp or log on top of the stack is always released before a new binary operator, which
        /// binds it to the operand just finished. Other tokens are released while their precedence
        /// is equal or higher, which makes every operator left-associative, ^ included: 2 ^ 3 ^ 2
        /// gives 2 3 ^ 2 ^, that is (2 ^ 3) ^ 2. Popping stops at '(', so grouping is kept.
        /// </summary>
        private static void ProcessOperatorToken(Queue<EquationToken> outputQueue, Stack<EquationToken> operatorStack, EquationToken token)
        {
            List<string> functions = new List<string>() { "exp", "log" };
            if (operatorStack.Count == 0)
            {
                operatorStack.Push(token);
                return;
            }
            while ((operatorStack.Count > 0) &&
                (functions.Contains(operatorStack.Peek().Contents) ||
                operatorStack.Peek().OperatorPrecedence >= token.OperatorPrecedence) &&
                operatorStack.Peek().Contents != "(")
            {
                outputQueue.Enqueue(operatorStack.Pop());
            }
            operatorStack.Push(token);
        }

        /// <summary>
        /// Releases operators back to the nearest '(' and discards that '('. A ')' with no '(' left
        /// on the stack raises "Unbalanced parentheses". A function name beneath the '(' stays on
        /// the stack until the next operator or the end of input releases it.
        /// </summary>
        private static void ProcessClosedParen(Queue<EquationToken> outputQueue, Stack<EquationToken> operatorStack, int line, int column)
        {
            while (operatorStack.Count > 0 && operatorStack.Peek().Contents != "(")
            {
                outputQueue.Enqueue(operatorStack.Pop());
            }
            if (operatorStack.Count == 0)
            {
                throw new WorkspaceFileException(line, column, "Unbalanced parentheses");
            }
            operatorStack.Pop();
        }



    }


}
