/*
 * Builds an expression tree from a postfix token queue, such as the one EquationParser produces,
 * by using a stack. Numbers become Literal nodes, "exp" and "log" wrap the top entry, binary
 * operators combine the top two entries, and any other token becomes a Symbol. It returns the root
 * together with the distinct symbols it met.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UserLib
{
    public class EquationCreator
    {
        private static string operatorTokens = "*/+-^";
        public static (IEquation, List<Symbol>) CreateEquation(Queue<EquationToken> postfixEquation)
        {
            var symbolStack = new Stack<IEquation>();
            List<Symbol> usedSymbols = new List<Symbol>();

            // The queue is consumed by this loop, so the caller cannot reuse it afterwards.
            while (postfixEquation.Count() > 0)
            {
                EquationToken token = postfixEquation.Dequeue();
                string tokenLabel = token.Contents;
                // The invariant culture keeps '.' as the decimal separator whatever the machine's
                // locale. NumberStyles.Float also accepts a leading sign and exponents, so "-4"
                // and "1e-5" both become literals.
                if (double.TryParse(tokenLabel, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                {
                    symbolStack.Push(new Literal(value));
                }
                else if (tokenLabel == "exp")
                {
                    symbolStack.Push(new ExponentialEquation(symbolStack.Pop()));
                }
                else if (tokenLabel == "log")
                {
                    symbolStack.Push(new LogEquation(symbolStack.Pop()));
                }
                else if (operatorTokens.Contains(tokenLabel))
                {
                    // The right operand was pushed last, so it is popped first. For the postfix 2
                    // x 1 + * this gives 2 * (x + 1).
                    var rhs = symbolStack.Pop();
                    var lhs = symbolStack.Pop();
                    switch (tokenLabel)
                    {
                        case "*":
                            symbolStack.Push(new MultiplyEquation(lhs, rhs));
                            break;
                        case "/":
                            symbolStack.Push(new DivideEquation(lhs, rhs));
                            break;
                        case "+":
                            symbolStack.Push(new AddEquation(lhs, rhs));
                            break;
                        case "-":
                            symbolStack.Push(new SubtractEquation(lhs, rhs));
                            break;
                        case "^":
                            symbolStack.Push(new PowerEquation(lhs, rhs));
                            break;
                        default:
                            throw new Exception("Unrecognized token");
                    }
                }
                else
                {
                    // Each name gets one Symbol per equation, which records only the line of its
                    // first occurrence. Later occurrences push the same instance.
                    Symbol symbol = usedSymbols.Find(x => x.Name == tokenLabel);
                    if (symbol == null)
                    {
                        symbol = new Symbol { Name = tokenLabel };
                        symbol.Lines.Add(token.Line);
                        usedSymbols.Add(symbol);
                        
                    }
                    symbolStack.Push(symbol);
                }
            }
            IEquation equation = symbolStack.Pop();
            return (equation, usedSymbols);
        }
    }
}
