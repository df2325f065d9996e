// Stand-in for the GOLD parser engine's helpers (com.calitha.commons), written for this project
// from the call of LogicRuleParser.
using System.Reflection;
using System.Resources;

namespace com.calitha.commons
{
    public static class ResourceUtil
    {
        /// <summary>
        /// The byte-array resource of the given name from the assembly's resources of the given
        /// base name.
        /// </summary>
        public static byte[] GetByteArrayResource(Assembly assembly, string baseName, string resourceName)
        {
            return (byte[])new ResourceManager(baseName, assembly).GetObject(resourceName);
        }
    }
}
