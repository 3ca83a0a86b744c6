/*
 * Holds one comma-separated entry of a section as the list of lines it spans; the constructor
 * starts that list empty.
 */
using System.Collections.Generic;

namespace UserLib
{
    public class SectionComponent
    {
        public List<ComponentLine> ComponentLines { get; set; }

        public SectionComponent()
        {
            ComponentLines = new List<ComponentLine>();
        }
    }
}
