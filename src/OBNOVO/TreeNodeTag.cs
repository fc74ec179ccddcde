/*
 * Carries per-node data: a type string, a JSON string and two integers used for context handling.
 */
using System.Windows.Forms;

namespace OBNOVO
{   
    public class TreeNodeTag
    {
        public string type { get; set; }
        public string json { get; set; }
        public int moduleTypeForContext { get; set; }
        public int moduleModeForContext { get; set; }

        /// <summary>
        /// Returns a new tag with the same four values.
        /// </summary>
        public TreeNodeTag Clone()
        {
            return new TreeNodeTag
            {
                type = this.type,
                json = this.json,
                moduleTypeForContext = this.moduleTypeForContext,
                moduleModeForContext = this.moduleModeForContext
            };
        }
    }
}
