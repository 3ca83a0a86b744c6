/*
 * Line source for the workspace parsers, with a settable line counter used in error reports.
 */
namespace UserLib
{
    public interface IWorkspaceFileReader
    {
        int LineNumber { get; set; }
        string ReadLine();
    }
}
