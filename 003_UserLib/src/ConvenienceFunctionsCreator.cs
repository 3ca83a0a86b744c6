/*
 * Turns each component of a convenience functions section into a named Symbol whose Equation comes
 * from "name = expression". The expression may continue over the component's later lines. The text
 * is tokenised to postfix by EquationParser and built into a tree by EquationCreator, and the
 * symbols each definition refers to are gathered in UsedSymbols.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UserLib
{
    public class ConvenienceFunctionsCreator
    {
        public List<Symbol> Definitions { get; set; }

        public List<Symbol> UsedSymbols;

        public ConvenienceFunctionsCreator(WorkspaceSection convenienceFunctionsSection)
        {
            Definitions = new List<Symbol>();
            UsedSymbols = new List<Symbol>();
            foreach (var component in convenienceFunctionsSection.SectionComponents)
            {
                var line = component.ComponentLines.First();
                var equationDefinition = line.Content.Split('=');
                // A first line without '=' cannot supply both a name and an expression.
                if (equationDefinition.Length < 2)
                {
                    throw new WorkspaceFileException(line.LineNumber, "Invalid format");
                }
                var name = equationDefinition[0].Trim();
                // Names must be unique within the section, and a repeated name is reported at the
                // line where it appears.
                if (Definitions.Find(x => x.Name == name) != null)
                {
                    throw new WorkspaceFileException(component.ComponentLines.First().LineNumber, "Duplicate definition");
                }
                List<string> equationLines = new List<string>();
                equationLines.Add(equationDefinition[1].Trim());
                for (int i = 1; i < component.ComponentLines.Count(); ++i)
                {
                    equationLines.Add(component.ComponentLines[i].Content);
                }
                var startLine = component.ComponentLines.First().LineNumber;
                // Columns are counted from 0, and line numbers run on from the component's first
                // line.
                var postFixEquation = EquationParser.ParseEquation(equationLines, startLine, 0);
                var equation = EquationCreator.CreateEquation(postFixEquation);
                Definitions.Add(new Symbol { Name = name, Equation = equation.Item1 });
                foreach (var sym in equation.Item2)
                {
                    // When a name was already seen in an earlier definition, the new occurrence's
                    // line numbers are appended to the first entry with that name, and the new
                    // symbol's Equation is pointed at that entry. In every case the new symbol is
                    // also added, so UsedSymbols can hold several entries with the same name.
                    var foundSym = UsedSymbols.Find(x => x.Name == sym.Name);
                    if (foundSym != null)
                    {
                        foreach (var l in sym.Lines)
                        {
                            foundSym.Lines.Add(l);
                            sym.Equation = foundSym;
                        }
                    }
                    UsedSymbols.Add(sym);
                }  
            }
        }
    }
}
