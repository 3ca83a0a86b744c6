/*
 * Declares a parser contract that exposes its parsed workspace sections as a settable list.
 */
using System.Collections.Generic;

namespace UserLib
{
    public interface IWorkspaceParser
    {
        List<WorkspaceSection> WorkspaceSections { get; set; }
    }
}
