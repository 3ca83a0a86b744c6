/*
 * Pairs one line of a workspace component with its source line number.
 */
namespace UserLib
{
    public class ComponentLine
    {
        public int LineNumber { get; set; }

        public string Content { get; set; }
    }
}
