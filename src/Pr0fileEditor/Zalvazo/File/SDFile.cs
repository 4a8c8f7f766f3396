/*
 * Reads and writes profile files using the schema classes' namespace.
 */
using TorvavoFile;
using TorvavoNode.Schema.SD;

namespace Zalvazo.File
{
    public class SDFile : NodeFile
    {
        public SDFile() : base(typeof(Profile).Namespace)
        {
        }
    }
}
