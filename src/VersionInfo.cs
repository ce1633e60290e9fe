/*
 * Exposes the major and minor parts of the running assembly's version, read through reflection
 * each time either property is accessed.
 */
using System.Reflection;

namespace Gateways
{
    //Assembly version info
    static class VersionInfo
    {
        public static int MajorVersion { get { return Version.Major; } }
        public static int MinorVersion { get { return Version.Minor; } }

        static System.Version Version
        {
            get
            {
                Assembly asm = Assembly.GetExecutingAssembly();
                AssemblyName name = asm.GetName();
                return name.Version;
            }
        }
    }
}
